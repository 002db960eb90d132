/*
 * Applies the final hunger stage. It replaces Hungry, VeryHungry and Stuffed, then starts a cry
 * for toddlers and babies or a distress idle for older Sims. It plays a failure sting for
 * selectable children and younger Sims and looks for an unrelated evil Sim to laugh. Removal stops
 * the Hungry cry.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffStarving : Buff
    {
        public BuffStarving(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            actor.BuffManager.RemoveElement(BuffNames.Hungry);
            actor.BuffManager.RemoveElement(BuffNames.VeryHungry);
            actor.BuffManager.RemoveElement(BuffNames.Stuffed);
            // Toddlers and babies cry instead of playing the idle; everyone older gets the idle at
            // the instance's distress priority.
            if (actor.SimDescription.ToddlerOrBelow)
            {
                actor.IdleManager.StartCrying(IdleManager.CryingReasons.Hungry);
            }
            else
            {
                actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);
            }
            if (actor.IsSelectable && actor.SimDescription.ChildOrBelow)
            {
                // Selectable Sims who are child or younger get the sting sound; older Sims do not.
                Audio.StartObjectSound(actor.ObjectId, "sting_motive_failure", false);
            }
            TraitFunctions.SearchForUnrelatedEvilSimToTriggerLaugh(bm.Actor);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            // The stop uses the Hungry reason; Sims who never started crying are still passed
            // through this call.
            actor.IdleManager.StopCrying(IdleManager.CryingReasons.Hungry);
        }

        /// <summary>
        /// Returns DistressHigh whatever the timeout count passed in.
        /// </summary>
        public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.DistressHigh;
        }
    }
}
