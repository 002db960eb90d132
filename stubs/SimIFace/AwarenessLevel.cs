// Stand-in for the engine's AwarenessLevel: how much of a sim an overlay animation may take over, and how aware the sim stays.
namespace Sims3.SimIFace
{
    public enum AwarenessLevel
    {
        None = 0,
        Head = 1,
        UpperBody = 2,
        ArmsAndHead = 3,
        Face = 4,
        Engaged = 5,
        Unset = 6,
        PartialLow = 7,
        Partial = 8,
        High = 9,
        FullBody = 10,
        BothArms = 11,
        Auto = 12,
        UninterruptableView = 13,
        ThoughtBubble = 14,
        PersistantIconsBalloonsAndAnimation = 15,
        OverlayUpperbody = 16,
        OverlayNone = 17,
        Awake = 18
    }
}
