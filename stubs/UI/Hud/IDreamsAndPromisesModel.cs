// Stand-in for the engine UI's wishes panel model: the screen's view of the gameplay's wishes model.
namespace Sims3.UI.Hud
{
    public interface IDreamsAndPromisesModel
    {
    }
}
