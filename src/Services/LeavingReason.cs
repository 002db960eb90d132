namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// Describes the reason that an NPC Service Sims leaves a lot.
    /// </summary>
    public enum LeavingReason
    {
        NPCJobDone,
        NPCDismissed,
        NPCFired,
        NPCSelfTerminated,
    }
}
