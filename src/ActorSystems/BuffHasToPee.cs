/*
 * Handles the bladder-warning buff, including toddlers wetting themselves and Sims peeing in a
 * pool. ToddlerPeeSelf is shared with BuffReallyHasToPee. It empties a toddler's bladder and sets
 * hygiene to -100 unless the current interaction is already relieving the bladder or potty
 * training passes. OnAddition runs it for Sims who are not pets and are out of the pool. While
 * swimming, only Sims with the Inappropriate trait pee in the pool. ShouldAdd refuses the buff
 * inside a rabbit hole and fills the bladder there instead.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHasToPee : Buff
    {
        public BuffHasToPee(Buff.BuffData info) : base(info)
        {
        }

        public static void ToddlerPeeSelf(BuffManager bm, bool useSkillCheck)
        {
            if (bm.Actor.SimDescription.ToddlerOrBelow)
            {
                if (bm.Actor.CurrentInteraction != null)
                {
                    // If the current interaction has an enabled bladder delta that is rising, the
                    // toddler is already relieving themselves, so nothing happens.
                    foreach (MotiveDelta motiveDelta in bm.Actor.CurrentInteraction.MotiveDeltas)
                    {
                        if (motiveDelta.Motive == CommodityKind.Bladder && motiveDelta.ChangePerHour > 0f && motiveDelta.Enabled)
                        {
                            return;
                        }
                    }
                }
                Skill element = bm.Actor.SkillManager.GetElement(SkillNames.PottyTrain);
                // Passing useSkillCheck as false skips training. Otherwise, a missing PottyTrain
                // skill or level 0 still leads to an accident, and level 1 or higher prevents it.
                if (!useSkillCheck || element == null || element.SkillLevel < 1)
                {
                    bm.Actor.Motives.SetMax(CommodityKind.Bladder);
                    bm.Actor.Motives.SetValue(CommodityKind.Hygiene, -100f);
                }
            }
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            if (!bm.Actor.IsPet)
            {
                // A swimming Sim never reaches ToddlerPeeSelf; the early return keeps land and
                // pool handling separate.
                SwimmingInPool swimmingInPool = bm.Actor.Posture as SwimmingInPool;
                if (swimmingInPool == null)
                {
                    BuffHasToPee.ToddlerPeeSelf(bm, true);
                    return;
                }
                if (bm.Actor.HasTrait(TraitNames.Inappropriate))
                {
                    swimmingInPool.ContainerPool.PeeInPool(bm.Actor);
                }
            }
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.CurrentInteraction != null)
            {
                RabbitHole rabbitHole = bm.Actor.CurrentInteraction.Target as RabbitHole;
                // Being inside a rabbit hole counts as having access to a toilet: the bladder is
                // topped up and the buff is not added.
                if (rabbitHole != null && rabbitHole.ActorsUsingMe.Contains(bm.Actor))
                {
                    bm.Actor.Motives.SetMax(CommodityKind.Bladder);
                    return false;
                }
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }
    }
}
