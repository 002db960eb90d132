/*
 * Grants the excited buff only to Sims with the Excitable trait, after the base checks pass. Each
 * addition queues an excited reaction that plays after the Sim's current interaction.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffExcited : Buff
    {
        public BuffExcited(BuffData info) : base(info)
        {
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
            {
                return false;
            }

            return bm.Actor.TraitManager.HasElement(TraitNames.Excitable);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            base.OnAddition(bm, bi, travelReaddition);
            bm.Actor.PlayReaction(ReactionTypes.Excited, ReactionSpeed.AfterInteraction);
        }
    }
}
