// Stand-in for the engine's MinorPetTypes: the kinds of minor pets.
namespace Sims3.SimIFace.Enums
{
    public enum MinorPetTypes
    {
        SmallBird = 0,
        LargeBird = 1,
        Lizard = 2,
        Turtle = 3,
        Snake = 4,
        Parrot = 5,
        Rodent = 6,
        Wildflower = 7,
        Bird = 8
    }
}
