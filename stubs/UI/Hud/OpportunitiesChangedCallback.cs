// Stand-in for the engine UI's opportunity panel callback: the opportunities to show changed.
namespace Sims3.UI.Hud
{
    public delegate void OpportunitiesChangedCallback();
}
