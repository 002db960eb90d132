// Stand-in for the engine UI's view of a resort review.
using System.Collections.Generic;

namespace Sims3.UI.Resort
{
    public interface IResortReviewData
    {
        List<IResortReviewPoint> ReviewPoints { get; }
    }
}
