// Stand-in for the engine's CASAgeGenderFlags: a sim's age (one bit each), gender (one bit each) and species (a value
// under SpeciesMask), packed in one word.
using System;

namespace Sims3.SimIFace.CAS
{
    [Flags]
    public enum CASAgeGenderFlags : uint
    {
        None = 0x0u,
        Baby = 0x1u,
        Toddler = 0x2u,
        Child = 0x4u,
        Teen = 0x8u,
        YoungAdult = 0x10u,
        Adult = 0x20u,
        Elder = 0x40u,
        LittleKid = Toddler | Child,
        AgeMask = 0x7Fu,
        Ages = AgeMask,
        Human = 0x100u,
        Horse = 0x200u,
        Cat = 0x300u,
        Dog = 0x400u,
        LargeDog = Dog,
        LittleDog = 0x500u,
        SmallDog = LittleDog,
        Deer = 0x600u,
        Raccoon = 0x700u,
        Pet = 0x800u,
        SpeciesMask = 0xF00u,
        SpeciesFilter = SpeciesMask,
        Male = 0x1000u,
        Female = 0x2000u,
        GenderMask = 0x3000u,
        Genders = GenderMask
    }
}
