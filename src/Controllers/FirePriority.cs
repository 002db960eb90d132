/*
 * Orders fire reactions by number. ExtinguishSim and CallFireFighters share 6, and ExtinguishSelf
 * and OnFireCallFireFighters share 10, so each pair compares equal.
 */
namespace Sims3.Gameplay.Controllers
{
    public enum FirePriority
    {
        ReactToFire = 0,

        PushedByFire = 1,

        GoHere = 3,

        ExtinguishFire = 5,

        ExtinguishSim = 6,
        CallFireFighters = 6,

        OnFire = 7,

        OnFireGoHere = 9,

        ExtinguishSelf = 10,
        OnFireCallFireFighters = 10,
    }
}
