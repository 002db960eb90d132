/*
 * Declares a box-stall posture contract: routing to a sleep spot through a jig passed by
 * reference, so the callee may replace it, a callback for peeing in the stall, and access to the
 * stall object.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IInBoxStallPosture
    {
        bool RouteToSleepSpot(ref SocialJigOnePerson jig);

        void OnPeedInBoxStall();

        IBoxStall GetBoxStallObject();
    }
}
