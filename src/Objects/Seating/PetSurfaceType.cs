namespace Sims3.Gameplay.Objects.Seating
{
    /// <summary>
    /// What a pet lies or sits on, passed to the pet's surface animations ("petSurfaceType") so
    /// they match the surface: any ordinary surface, a pet bed, or a rug.
    /// </summary>
    public enum PetSurfaceType
    {
        Generic,
        Bed,
        Rug
    }
}
