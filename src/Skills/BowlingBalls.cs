namespace Sims3.Gameplay.Skills
{
    // The bowling ball a Sim has chosen, kept by BowlingSkill and saved as its value. Nothing in
    // the game picks another ball yet, so every Sim bowls with the default one.
    public enum BowlingBalls : uint
    {
        Default = 0,
    }
}
