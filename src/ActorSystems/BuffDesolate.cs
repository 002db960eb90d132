/*
 * Pairs addition and removal of a social-distress buff. Addition starts social crying for
 * toddler-or-younger non-pets, schedules a non-distress idle for everyone else, and creates a
 * desperate-social motive. Removal stops that crying for non-pets and removes the motive.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
    #region BuffDesolate - Buff
    public class BuffDesolate : Buff
    {
        public BuffDesolate(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            // Pets are excluded even when young, so they fall through to the idle branch.
            if (actor.SimDescription.ToddlerOrBelow && !actor.IsPet)
            {
                actor.IdleManager.StartCrying(IdleManager.CryingReasons.Social);
            }
            else
            {
                actor.IdleManager.ScheduleIdle(IdleAnimationPriority.NonDistress, bi);
            }
            // Every holder of the buff gets the motive, whichever branch ran above.
            actor.Motives.CreateMotive(actor, actor.Autonomy.InteractionScorer, CommodityKind.DesperateSocial);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            // The stop is attempted for every non-pet, including older Sims that only got an idle
            // and never started crying here.
            if (!actor.IsPet)
            {
                actor.IdleManager.StopCrying(IdleManager.CryingReasons.Social);
            }
            actor.Motives.RemoveMotive(CommodityKind.DesperateSocial);
        }
    }
    #endregion
}
