/*
 * Makes this buff accumulate on repeat instead of resetting. When it is added again, the existing
 * instance takes the new origin and adds the new instance's timeout and effect value to its own.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMissingAppointment : Buff
    {
        public BuffMissingAppointment(BuffData info)
            : base(info)
        {
        }

        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            existingBuff.mBuffOrigin = origin;
            // For example, 60 minutes left plus a new 120-minute instance gives 180 minutes, and
            // effect values of 10 and 10 give 20.
            existingBuff.mTimeoutCount += newBuff.TimeoutCount;
            existingBuff.mEffectValue += newBuff.EffectValue;

            return true;
        }
    }
}
