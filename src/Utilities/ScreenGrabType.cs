namespace Sims3.Gameplay.Utilities
{
    // What a screen grab captures and what for. The low bits say what goes into the picture (the
    // game view, with lighting and effects, centred on the subject) and may be combined; the
    // ScreenGrabType_ values name the purposes a grab is taken for (each a distinct value that
    // also carries the parts it captures), so a grab can be told apart by its purpose. The
    // engine's capture takes the value as a number.
    [System.Flags]
    public enum ScreenGrabType : uint
    {
        None = 0x0,
        Game = 0x1,
        Lighting_VFX = 0x2,
        Centered = 0x4,

        ScreenGrabType_Photography = 0x10 | Game | Lighting_VFX,
        ScreenGrabType_SmartPhone = 0x20 | Game | Lighting_VFX,
        ScreenGrabType_Portrait = 0x40 | Game | Lighting_VFX | Centered,
        ScreenGrabType_TestInspget = 0x80 | Game
    }
}
