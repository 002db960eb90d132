/*
 * Removes every occult type and the zombie, toad, plague and sickness buffs from the Sim. This
 * runs both when the buff is first added and each time it is re-added; on re-addition it runs
 * before the base re-addition logic.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFeelingCured : Buff
    {

        public BuffFeelingCured(Buff.BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            CureTheSim(bm);
        }

        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, 
            BuffNames guid, Origin origin, bool timeoutPaused)
        {
            CureTheSim(bm);

            return base.OnReAddition(bm, existingBuff, newBuff, guid, origin, timeoutPaused);
        }

        public void CureTheSim(BuffManager bm)
        {
            // The occult step is skipped when there is no actor or no occult manager.
            if (bm.Actor != null && bm.Actor.OccultManager != null)
            {
                bm.Actor.OccultManager.RemoveAllOccultTypes();
            }

            // Each of these removals is requested without first checking HasElement.
            bm.Actor.BuffManager.RemoveElement(BuffNames.Zombie);
            bm.Actor.BuffManager.RemoveElement(BuffNames.PermaZombie);
            bm.Actor.BuffManager.RemoveElement(BuffNames.ToadSim);
            bm.Actor.BuffManager.RemoveElement(BuffNames.PestilencePlague);
            bm.Actor.BuffManager.RemoveElement(BuffNames.SickAndTired);
        }
    }
}
