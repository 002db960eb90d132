// Stand-in for the engine UI's build mode model.
namespace Sims3.UI
{
    public interface IBuildModel
    {
        bool FromGameEntry { get; }
        void EnterBuildMode(ulong lotId);
    }
}
