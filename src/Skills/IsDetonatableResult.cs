namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// CanDetonate is the only success value, and it is 0.
    /// </summary>
    public enum IsDetonatableResult
    {
        CanDetonate,
        CantDetonate,
        CantDetonateContainedObject,
        CantDetonateToddlerOrBelow,
        CantDetonateInTombRoom,
        CantDetonateJunkPileAtThisTime,
        CantDetonatePet
    }

    /// <summary>
    /// The sizes rise in declaration order from ExtraSmall = 0.
    /// </summary>
    public enum DetonateEffectSize
    {
        // No size set: the blast burns only the object's own tile, like a small one.
        None = -1,
        ExtraSmall,
        Small,
        Medium,
        Large,
        ExtraLarge
    }
}
