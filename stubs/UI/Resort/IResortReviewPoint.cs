// Stand-in for the engine UI's view of one point of a resort review.
namespace Sims3.UI.Resort
{
    public interface IResortReviewPoint
    {
        string BaseString { get; }
        uint Index { get; }
    }
}
