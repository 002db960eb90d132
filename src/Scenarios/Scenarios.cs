/*
 * Five scenario kinds, numbered implicitly from 0 (BurialGround) to 4 (Rodents).
 */
namespace Sims3.Gameplay.Scenarios
{
    public enum Scenarios
    {
        BurialGround,
        FireDamage,
        Flooding,
        InsectSwarms,
        Rodents
    }
}
