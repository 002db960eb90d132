// Stand-in for the engine UI's view of a sim's trait list.
namespace Sims3.UI.CAS
{
    public interface ITraitManager
    {
    }
}
