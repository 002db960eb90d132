/*
 * Base class for victory buffs. Each addition first queues a fist-pump reaction to play after the
 * Sim's current interaction, then runs the base addition.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffWinner : Buff
    {
        public BuffWinner(Buff.BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.PlayReaction(ReactionTypes.PumpFist, ReactionSpeed.AfterInteraction);
            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
