/*
 * Plays a smoke detector alarm effect for a limited number of sim minutes, and on the first alarm
 * of a fire also calls the firefighter service and makes the Sims on the lot react. FireManager
 * calls StartAlarm for each detector in the burning room, and a persisted alarm later calls
 * StopAlarm, which Dispose also calls before disposing the object.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Metadata;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Controllers
{
    public class SmokeDetector : GameObject
    {
        [Tunable]
        static float kSimMinutesAlarmSoundsFor = 10f;

        VisualEffect mAlarmEffect;

        AlarmHandle mStopAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Each call replaces the earlier effect and stop alarm, so the sound stops
        /// kSimMinutesAlarmSoundsFor minutes after the latest call.
        /// </summary>
        public void StartAlarm(bool firstInRoomToGoOff)
        {
            if (mStopAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                base.RemoveAlarm(mStopAlarmHandle);
            }
            // Stops and disposes any effect still playing before a new one is created.
            StopAlarm();
            mStopAlarmHandle = base.AddAlarm(kSimMinutesAlarmSoundsFor, TimeUnit.Minutes, new AlarmTimerCallback(StopAlarm), "Stop Smoke Detector Sound", AlarmType.AlwaysPersisted);
            mAlarmEffect = VisualEffect.Create("smokeDetector");
            mAlarmEffect.ParentTo(this, (Slot)831137836);
            mAlarmEffect.Start();
            if (firstInRoomToGoOff)
            {
                Lot lot = LotCurrent;
                Firefighter firefighterService = Firefighter.Instance;
                if (firefighterService != null)
                {
                    firefighterService.MakeServiceRequest(lot, true, ObjectGuid.InvalidObjectGuid);
                }
                List<Sim> actorsToReact = lot.GetAllActors();
                foreach (Sim actor in actorsToReact)
                {
                    // Sleeping Sims are interrupted unless they have the HeavySleeper trait or the
                    // TurboSleep buff; every actor on the lot still plays the bad noise reaction.
                    if (actor.IsSleeping 
                        && !actor.TraitManager.HasElement(ActorSystems.TraitNames.HeavySleeper) 
                        && !actor.BuffManager.HasElement(BuffNames.TurboSleep))
                    {
                        actor.AddExitReason(ExitReason.HigherPriorityNext);
                    }
                    actor.PlayReaction(ReactionTypes.BadNoise, this, ReactionSpeed.NowOrLater);
                }
            }
        }

        public void StopAlarm()
        {
            if (mAlarmEffect != null)
            {
                mAlarmEffect.Stop();
                mAlarmEffect.Dispose();
                mAlarmEffect = null;
            }
        }

        public override void Dispose()
        {
            StopAlarm();
            base.Dispose();
        }
    }
}
