/*
 * A winner buff that keeps BuffWinner's fist-pump reaction unchanged.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public class BuffVRVictory : BuffWinner
    {
        public BuffVRVictory(Buff.BuffData info) : base(info)
        {
        }
    }
}
