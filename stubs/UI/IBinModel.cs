// Stand-in for the engine UI's bin model: the screen's view of the gameplay model that implements it.
namespace Sims3.UI
{
    public interface IBinModel
    {
    }
}
