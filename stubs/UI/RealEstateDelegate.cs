// Stand-in for the engine UI's real estate callback: a property was bought, sold or changed venue level.
namespace Sims3.UI
{
    public delegate void RealEstateDelegate(IPropertyData property);
}
