// Stand-in for the engine's eVisualOverrideTypes: the visual overrides that change how a sim's skin and features look.
namespace Sims3.SimIFace
{
    public enum eVisualOverrideTypes
    {
        None = 0,
        kVisualOverride_None = 0,
        Unk2 = 1,
        Pearlescence2 = 2,
        Pearlescence = 3,
        DefaultLookItCameFrom = 4,
        kVisualOverride_Genie = Genie,
        Vampire = 6,
        SnowColor = 7,
        Alien = 8,
        kVisualOverride_Werewolf = Werewolf,
        kVisualOverride_Vampire = Vampire,
        kVisualOverride_Alien = Alien,
        Werewolf = 12,
        VampireSkin = 13,
        VampireFangs = 14,
        Unk1 = 15,
        Shadow = 16,
        MaleRednessUvOffsetScale = 17,
        Genie = 18,
        FemaleRednessUvOffsetScale = 19,
        Facade = 20,
        AlienEyes = 21
    }
}
