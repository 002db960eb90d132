// Stand-in for the engine's SACS (animation driver) DriverRequestFlags: options of a state request, as flags.
using System;

namespace Sims3.SimIFace.SACS
{
    [Flags]
    public enum DriverRequestFlags : uint
    {
        None = 0x0u,
        kRun = 0x1u,
        LockDown = 0x2u,
        Immediate = 0x4u,
        kEnqueue = 0x8u,
        PersistStateUntilExplicitlyReset = 0x10u,
        MaintainPreviousStateEntries = 0x20u,
        ArbWaitOnYield = 0x40u,
        UseFallbackOnInvalidState = 0x80u,
        PreemptDriver = 0x100u,
        PersistToSim = 0x200u,
        PlayOnceAndReturn = 0x400u,
        Skippable = 0x800u,
        Force = 0x1000u,
        PersistableNow = 0x2000u,
        FullStateChain = 0x4000u,
        DefaultBlocking = 0x8000u,
        kTransitionStop = 0x10000u,
        HandleCancelEvents = 0x20000u,
        Blocking = 0x40000u,
        Resume = 0x80000u,
        ResetCommodityContext = 0x100000u,
        ImmediateStateEntry = 0x200000u,
        HighPriority = 0x400000u,
        TurnToFaceActorOnResume = 0x800000u,
        SuppressStandingCheck = 0x1000000u,
        DefaultTimeout = 0x2000000u,
        LockOnCompleted = 0x4000000u,
        IdleWhenNotPossible = 0x8000000u
    }
}
