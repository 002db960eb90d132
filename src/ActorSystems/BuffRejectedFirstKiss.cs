/*
 * Allows Rejected First Kiss only after the base checks pass, for Sims who aren't Stone Hearted
 * and haven't yet had their first kiss.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffRejectedFirstKiss : Buff
    {
        public BuffRejectedFirstKiss(BuffData info)
            : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }
            if (bm.Actor.HasTrait(TraitNames.StoneHearted))
            {
                return false;
            }
            return !bm.Actor.SimDescription.HadFirstKiss;
        }
    }
}
