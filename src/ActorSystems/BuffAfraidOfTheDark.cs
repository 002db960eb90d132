/*
 * Decides whether a Sim may get the afraid-of-the-dark buff, and shows a trait tip to cowardly
 * Sims once it is added. The base check runs first, then two buff-based exclusions.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffAfraidOfTheDark : Buff
    {
        public BuffAfraidOfTheDark(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Refuses the buff in three cases: the base check fails; the actor has
        /// SomeoneToWatchOverMe while another Sim on its current lot holds PromiseToProtect; or the
        /// actor has OneWithNature.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }

            if (bm.HasElement(BuffNames.SomeoneToWatchOverMe))
            {
                // If Promise To Protect is active, there's no need to be afraid in the dark
                foreach (Sim sim in bm.Actor.LotCurrent.GetSims())
                {
                    // The actor itself is skipped, so only a different Sim's PromiseToProtect can
                    // cancel the fear.
                    if ((sim != bm.Actor) &&
                        (sim.BuffManager.HasElement(BuffNames.PromiseToProtect)))
                    {
                        return false;
                    }
                }
            }

            return !bm.HasElement(BuffNames.OneWithNature);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);

            if (bm.Actor.TraitManager.HasElement(TraitNames.Coward))
            {
                // Shows the Coward tip for this actor, passing the tip id, the Coward counter slot
                // and a count from tuning.
                TraitTipsManager.ShowTraitTip(13271263770231521840UL, bm.Actor, TraitTipsManager.TraitTipCounterIndex.Coward, TraitTipsManager.kCowardCountOfAfraidOfTheDarkBuffsAdded);
            }
        }
    }
}
