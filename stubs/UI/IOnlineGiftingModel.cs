// Stand-in for the engine UI's online gifting model: the screen's view of the gameplay model that implements it.
namespace Sims3.UI
{
    public interface IOnlineGiftingModel
    {
    }
}
