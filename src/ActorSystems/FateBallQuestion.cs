/*
 * Question ids stored as ulong: zero is Invalid, then Heads and CAREER.
 */
namespace Sims3.Gameplay.ActorSystems
{
    public enum FateBallQuestion : ulong
    {
        Invalid = 0,
        Heads = 1,
        CAREER = 2
    }
}
