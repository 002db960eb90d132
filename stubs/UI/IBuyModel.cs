// Stand-in for the engine UI's buy mode model.
namespace Sims3.UI
{
    public interface IBuyModel
    {
        bool IsInShopMode();
        void SimPointsChanged();
        void EnterBuyMode(ulong lotId);
    }
}
