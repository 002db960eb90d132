// Stand-in for the engine UI's view of a visitor shown by the visitor tracker.
namespace Sims3.UI.Hud
{
    public interface IVisitor
    {
    }
}
