// Stand-in for the engine UI's view of a cause-and-effect record of the future world.
namespace Sims3.UI.Dialogs
{
    public interface ICauseEffectUiData
    {
    }
}
