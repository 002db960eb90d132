/*
 * Lets the buff be added only while the Sim is in a negative mood, and only after the base add
 * checks pass.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffComforted : Buff
    {
        public BuffComforted(BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }

            return bm.Actor.MoodManager.IsInNegativeMood;
        }
    }
}
