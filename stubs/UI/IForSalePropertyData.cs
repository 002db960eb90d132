// Stand-in for the engine UI's view of a property offered for sale in the real estate panel.
namespace Sims3.UI
{
    public interface IForSalePropertyData
    {
    }
}
