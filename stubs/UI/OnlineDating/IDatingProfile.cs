// Stand-in for the engine UI's view of an online dating profile.
namespace Sims3.UI.OnlineDating
{
    public interface IDatingProfile
    {
        ulong OwnerId { get; }
    }
}
