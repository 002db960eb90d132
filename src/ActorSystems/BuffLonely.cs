/*
 * Handles a lonely buff by age and species. Children and older, and every pet, get a non-distress
 * idle. Younger non-pet Sims get a low-distress idle and start crying with a social-warning
 * reason, which removal stops.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffLonely - Buff
    public class BuffLonely : Buff
    {
        public BuffLonely(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            // Pets always take this branch, so the crying below never starts for them, matching
            // the pet check in OnRemoval.
            if ((actor.SimDescription.ChildOrAbove) || actor.IsPet)
            {
                actor.IdleManager.ScheduleIdle(IdleAnimationPriority.NonDistress, bi);
            }
            else
            {
                // Younger Sims get both a low-distress idle and the social-warning crying reason.
                actor.IdleManager.ScheduleIdle(IdleAnimationPriority.LowestDistressPriority, bi);
                actor.IdleManager.StartCrying(IdleManager.CryingReasons.SocialWarning);
            }
            // The base hook runs after the custom work, here and in OnRemoval.
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // The stop is attempted for any non-pet, including children and older who never
            // started crying here.
            if (!bm.Actor.IsPet)
            {
                bm.Actor.IdleManager.StopCrying(IdleManager.CryingReasons.SocialWarning);
            }
            base.OnRemoval(bm, bi);
        }
    }
    #endregion
}
