/*
 * A winner buff that keeps BuffWinner's fist-pump reaction unchanged.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffIAmTheGreatest : BuffWinner
    {
        public BuffIAmTheGreatest(Buff.BuffData info) : base(info)
        {
        }
    }
}
