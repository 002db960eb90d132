// Stand-in for the engine UI's states of an online gift post.
namespace Sims3.UI
{
    public enum GiftState
    {
        Pending,
        Accepted
    }
}
