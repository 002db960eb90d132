/*
 * Starts a sim crying for a reason and sets a named alarm that stops that reason after the given
 * sim minutes.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
    // Makes a sim cry for a given number of sim minutes, then stop.
    public static class TimedCry
    {
        public static void StartCrying(Sim sim, string alarmName, float minutes, IdleManager.CryingReasons reason)
        {
            if (sim == null || sim.HasBeenDestroyed || sim.IdleManager == null)
            {
                return;
            }
            sim.IdleManager.StartCrying(reason);
            // The callback checks the sim again, since it may be destroyed or lose its idle
            // manager before the alarm fires.
            sim.AddAlarm(minutes, TimeUnit.Minutes, delegate
            {
                if (!sim.HasBeenDestroyed && sim.IdleManager != null)
                {
                    sim.IdleManager.StopCrying(reason);
                }
            }, alarmName, AlarmType.DeleteOnReset);
        }
    }
}
