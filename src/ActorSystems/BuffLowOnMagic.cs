/*
 * When this buff is added, removes the DangerouslyLowOnMagic and DepletedMagic buffs, so of the
 * three only this one remains on the Sim.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;


namespace Sims3.Gameplay.ActorSystems
{
    public class BuffLowOnMagic : Buff
    {
        public BuffLowOnMagic(Buff.BuffData info) 
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            actor.BuffManager.RemoveElement(BuffNames.DangerouslyLowOnMagic);
            actor.BuffManager.RemoveElement(BuffNames.DepletedMagic);
        }
    }
}
