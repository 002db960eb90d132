// Stand-in for the engine UI's view of an interaction tone shown in the tone menu.
namespace Sims3.UI.Hud
{
    public interface ITone
    {
    }
}
