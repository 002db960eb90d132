namespace Sims3.Gameplay.Objects.Seating
{
    // What a pet lies or sits on, passed to the pet's surface animations ("petSurfaceType") so
    // they match the surface: any ordinary surface, a pet bed, or a rug.
    public enum PetSurfaceType
    {
        Generic,
        Bed,
        Rug
    }
}
