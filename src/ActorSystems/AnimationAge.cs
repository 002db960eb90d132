namespace Sims3.Gameplay.ActorSystems
{
    // The age a clip is made for, as Animation.GetClipInstanceIdForAges takes it. Each value is
    // the 32-bit FNV hash of the lower-case age name the clips are filed under: "adult" for
    // Adult, "baby_horse" for Foal, and so on. PetManager picks one from a Sim's age and species.
    public enum AnimationAge : uint
    {
        Baby = 0x5BF9CDE9,          // "baby"
        Toddler = 0x9F4202B7,       // "todler", the spelling the clips use
        Child = 0xFFF75A95,         // "child"
        Teen = 0xC62C1B35,          // "teen"
        YoungAdult = 0x9994B2AE,    // "young_adult"
        Adult = 0xA4135FF7,         // "adult"
        Elder = 0x3A256B2B,         // "elder"
        Kitten = 0x76ECBD50,        // "kitten"
        AdultCat = 0x2410DB06,      // "adult_cat"
        Puppy = 0x435695E1,         // "puppy", young dogs and young little dogs
        AdultDog = 0x260A22B4,      // "adult_dog"
        AdultLittleDog = 0x126D9995, // "adult_little_dog"
        Foal = 0x85B7E893,          // "baby_horse"
        AdultHorse = 0x17E230A1,    // "adult_horse"
        AdultDeer = 0x940E366E,     // "adult_deer"
        AdultRaccoon = 0xCBAFD7FD,  // "adult_raccoon"
    }
}
