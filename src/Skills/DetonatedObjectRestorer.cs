/*
 * Brings back an object that was removed from the world after being detonated. The constructor
 * records when the detonation happened and sets an alarm on the object. When the alarm fires, the
 * callback clears the charred flag. If placement succeeds, it re-adds and fades in the object and
 * restores the saved interactions; otherwise it re-arms the alarm until the retry window ends.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    [Persistable]
    public class DetonatedObjectRestorer
    {
        [Tunable, TunableComment("Range: Time of day.  Description:  Time of day at which objects detonated on a community or NPC lot will get restored.")]
        private static float kDetonateRestoreObjectTime = 02;

        [Tunable, TunableComment("Number of days until a Detonated object is respawned if it is a NPC or community lot.")]
        private static float kRespawnTimeDays = 1;

        [Tunable, TunableComment("Number of Sim days to keep trying to replace an object that was detonated or set afire on a community or NPC lot.")]
        public static float kDaysToTryReplaceObject = 14;

        GameObject mObj = null;
        DateAndTime mTimeDetonated;
        AlarmHandle mRestoreAlarm = AlarmHandle.kInvalidHandle;
        List<InteractionObjectPair> mInteractionsToRestore;

        public DetonatedObjectRestorer()
        { }

        public DetonatedObjectRestorer(GameObject obj, List<InteractionObjectPair> interactionsToRestore)
        {
            mObj = obj;
            mTimeDetonated = SimClock.CurrentTime();
            mInteractionsToRestore = interactionsToRestore;

            // The delay is the hours left until kDetonateRestoreObjectTime, plus kRespawnTimeDays
            // converted to hours; at 22:00 with the defaults that is 4 + 24 = 28 hours.
            mRestoreAlarm = obj.AddAlarm(SimClock.HoursUntil(kDetonateRestoreObjectTime) + (kRespawnTimeDays * 24),
                TimeUnit.Hours, RestoreCallback, "Alarm for restoring detonated objects", AlarmType.DeleteOnReset);
        }

        public void RestoreCallback()
        {
            // The fired alarm is no longer valid, so the handle is cleared first and replaced only
            // if a retry is scheduled below.
            mRestoreAlarm = AlarmHandle.kInvalidHandle;
            mObj.Charred = false;

            // An object that is already back in the world only has its charred flag cleared.
            if (mObj.InWorld == false)
            {
                if (World.TestObjectPlacement(mObj.ObjectId, TestObjectPlacementBooleans.MustBeInActiveZone, mObj.Position, mObj.ForwardVector))                
                {
                    mObj.AddToWorld();
                    mObj.FadeIn();

                    // A null list means there are no interactions to give back.
                    if (mInteractionsToRestore != null)
                        mObj.AddInteractionList(mInteractionsToRestore);
                }
                else if (SimClock.ElapsedTime(TimeUnit.Days, mTimeDetonated) < kDaysToTryReplaceObject)
                {
                    // Retries with the same delay while fewer than kDaysToTryReplaceObject days
                    // (14 by default) have passed since detonation; after that no new alarm is
                    // set.
                    mRestoreAlarm = mObj.AddAlarm(SimClock.HoursUntil(kDetonateRestoreObjectTime) + (kRespawnTimeDays * 24),
                        TimeUnit.Hours, RestoreCallback, "Alarm for restoring detonated objects", AlarmType.DeleteOnReset);
                    
                }
            }
        }
    }
}
