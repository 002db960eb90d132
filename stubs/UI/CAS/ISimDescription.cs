// Stand-in for the engine UI's view of a live sim's description.
namespace Sims3.UI.CAS
{
    public interface ISimDescription : IMiniSimDescription
    {
        void SetPartner(ISimDescription partner);
    }
}
