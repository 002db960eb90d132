namespace Sims3.Gameplay.Abstracts
{
    // The species a Sim is animated as, passed to the animation state machines (e.g. the
    // "x:Species" parameter of the create-a-sim preview) so they pick that species' clips.
    public enum Species
    {
        Human,
        Horse,
        Dog,
        Cat,
        LittleDog,
        Deer,
        Raccoon
    }
}
