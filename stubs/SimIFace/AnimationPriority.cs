// Stand-in for the engine's AnimationPriority: the priority of an animation request.
namespace Sims3.SimIFace
{
    public enum AnimationPriority
    {
        kAPDefault = 0,
        kAPNormal = 6,
        kAPSpecial = 16,
        kAPInteraction = 9,
        kAPIdleMax = 3,
        kAP_High = 17,
        kAPVeryHigh = 18,
        kAPUse = 8,
        kAPReaction = 12,
        kAPPosture = 7,
        kAPOverlayReaction = 13,
        kAPObjectControlLow = 11,
        kAPNone = -1,
        kAPMinus2 = -2,
        kAPKiller = 22,
        kAPInstantAction = 20,
        kAPIdleBase = 2,
        kAPHuge = 19,
        kAPGameplayEffectSmallGestureRoot = 14,
        kAPGameplayEffectNoGestureRoot = 15,
        kAPFacial_Idle = 5,
        kAPEventDrivenAutonomous = 10,
        kAPCriticalNpcIdle = 4,
        kAPCritical = 21,
        Ambient = 1
    }
}
