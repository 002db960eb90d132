/*
 * Counts down a vampire bite and turns the Sim into a vampire when the buff is removed. Adding it
 * schedules a persisted alarm: normally after the first update time, or after one minute when the
 * buff is re-added after travel. Each update shows a progress notice to Sims with no occult type
 * and reschedules itself until the time table runs out, then removes the buff. The travel alarm
 * shows a turned-while-traveling notice and removes the buff. OnRemoval transforms Sims with no
 * occult type, reports the biter through a lifetime event, and cancels any pending alarm.
 */
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffVampireBite : Buff
    {
        public class BuffInstanceBuffVampireBite : BuffInstance
        {
            public BuffInstanceBuffVampireBite()
            {
            }

            public BuffInstanceBuffVampireBite(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override void SetTargetSim(CAS.SimDescription targetSim)
            {
                mTargetSim = targetSim;
            }

            public override SimDescription TargetSim
            {
                get
                {
                    return mTargetSim;
                }
            }

            /// <summary>
            /// Set by outside code. OnRemoval sends the lifetime event only when this is not null.
            /// </summary>
            public SimDescription BiterVampire
            {
                get
                {
                    return mBiter;
                }
                set
                {
                    mBiter = value;
                }
            }

            private SimDescription mBiter;
            private SimDescription mTargetSim;
            /// <summary>
            /// Holds the single pending alarm, or kInvalidHandle when there is none. Each update
            /// callback replaces it with the next alarm's handle.
            /// </summary>
            public AlarmHandle VampireBiteAlarm = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// Number of update callbacks run so far. It is also the index of the next delay in
            /// kVampireBiteTNSUpdateTimes and the suffix of the notification key.
            /// </summary>
            public int CurrentUpdate;

            public override BuffInstance Clone()
            {
                return new BuffInstanceBuffVampireBite(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                // The alarm is removed through TargetSim.CreatedSim, so this relies on TargetSim
                // being set whenever an alarm is pending.
                if (VampireBiteAlarm != AlarmHandle.kInvalidHandle)
                {
                    Sim ghoul = TargetSim.CreatedSim;
                    ghoul.RemoveAlarm(VampireBiteAlarm);
                    VampireBiteAlarm = AlarmHandle.kInvalidHandle;
                }
                base.Dispose(bm);
            }

            public void VampireBiteAlarmCallback()
            {
                // If the target Sim is not instantiated, the callback does nothing and schedules
                // no further alarm.
                Sim psi = TargetSim.CreatedSim;
                if (psi != null)
                {
                    // Incremented before use, so the first callback shows key ...Update1 and the
                    // nth shows ...Updaten.
                    CurrentUpdate++;
                    // Sims that already have an occult type get no notice, but the count still
                    // advances.
                    if (psi.OccultManager.CurrentOccultTypes == OccultTypes.None)
                    {
                        psi.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire/Buffs:BuffVampireBiteUpdate" + CurrentUpdate, new object[] { psi }), StyledNotification.NotificationStyle.kGameMessagePositive, psi.ObjectId);
                    }

                    // With the default table, callback 1 fires 360 minutes after addition and
                    // schedules 1080 more, and callback 2 schedules 1440 more. Callback 3 reaches
                    // the table length and removes the buff, 2880 minutes in all.
                    if (CurrentUpdate >= kVampireBiteTNSUpdateTimes.Length)
                    {
                        // No more updates, end
                        psi.RemoveAlarm(VampireBiteAlarm);
                        // The handle is invalidated before the buff is removed, so OnRemoval finds
                        // no alarm left to cancel.
                        VampireBiteAlarm = AlarmHandle.kInvalidHandle;
                        psi.BuffManager.RemoveElement(BuffNames.VampireBite);
                    }
                    else
                    {
                        // Get ready for the next update
                        VampireBiteAlarm = psi.AddAlarm(kVampireBiteTNSUpdateTimes[CurrentUpdate], TimeUnit.Minutes, VampireBiteAlarmCallback, psi.FullName + "'s Vampire Bite Alarm", AlarmType.AlwaysPersisted);
                    }
                }
            }

            public void ReturnFromTravelCallback()
            {
                // Used only after travel: a Sim with no occult type sees the
                // turned-while-traveling notice, and removing the buff then runs the
                // transformation in OnRemoval.
                Sim psi = TargetSim.CreatedSim;
                if (psi.OccultManager.CurrentOccultTypes == OccultTypes.None)
                {
                    psi.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire:TurnedWhileTravelingTNS", new object[] { psi }), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, psi.ObjectId);
                }

                psi.BuffManager.RemoveElement(BuffNames.VampireBite);
            }
        }

        /// <summary>
        /// Each entry is a delay in minutes from the previous alarm, not a time measured from when
        /// the buff was added.
        /// </summary>
        [TunableComment("Update TNSs that will be shown at the defined times of the buff.  Make sure there are as many localization entries under 'Gameplay/ActorSystems/OccultVampire/Buffs:BuffVampireBiteUpdateX' as there are times.")]
        [Tunable]
        public static float[] kVampireBiteTNSUpdateTimes = new float[] { 360f, 1080f, 1440f };

        public BuffVampireBite(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBuffVampireBite(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // A Sim serving as the Grim Reaper never receives the bite.
            if (bm.Actor.Service is GrimReaper)
            {
                return false;
            }
            return base.ShouldAdd(bm, axisEffected, moodValue);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim ghoul = bm.Actor;
            BuffInstanceBuffVampireBite biteBuff = bi as BuffVampireBite.BuffInstanceBuffVampireBite;
            // After travel, the target is set to the bitten Sim itself, and the countdown is
            // replaced by a one-minute alarm that ends the buff.
            if (travelReaddition)
            {
                biteBuff.SetTargetSim(ghoul.SimDescription);
                biteBuff.VampireBiteAlarm = ghoul.AddAlarm(1, TimeUnit.Minutes, biteBuff.ReturnFromTravelCallback, ghoul.FullName + "'s Vampire Bite Return From Travel Alarm", AlarmType.AlwaysPersisted);
            }
            else
            {
                // The normal path starts the countdown at the first table entry, 360 minutes by
                // default.
                biteBuff.VampireBiteAlarm = ghoul.AddAlarm(kVampireBiteTNSUpdateTimes[0], TimeUnit.Minutes, biteBuff.VampireBiteAlarmCallback, ghoul.FullName + "'s Vampire Bite Alarm", AlarmType.AlwaysPersisted);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceBuffVampireBite bite = bi as BuffVampireBite.BuffInstanceBuffVampireBite;

            Sim psi = bm.Actor;
            // Only Sims with no occult type are transformed. Others just lose the buff and its
            // alarm.
            if (psi.OccultManager.CurrentOccultTypes == OccultTypes.None)
            {
                // A Sim whose object is not valid and who belongs to a tourist household gets the
                // vampire added through the pre-pack path instead of an interaction.
                if (!SimIFace.Objects.IsValid(psi.ObjectId) && psi.Household != null && psi.Household.IsTouristHousehold)
                {
                    psi.OccultManager.PrePackAddVampire();
                }
                else
                {
                    InteractionInstance tivII = OccultVampire.TurnIntoVampire.Singleton.CreateInstance(psi, psi, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false);
                    // If the transformation interaction cannot be queued, the vampire occult type
                    // is added directly so the bite still takes effect.
                    if (!psi.InteractionQueue.AddNext(tivII))
                    {
                        psi.OccultManager.AddOccultType(OccultTypes.Vampire, true, false, false);
                    }
                }

                if (bite != null && bite.BiterVampire != null)
                {
                    // The event names the biting vampire and carries the bitten Sim's description
                    // id.
                    EventTracker.SendEvent(new VampireLifetimeEvent(EventTypeId.kVampireLifetimeEvent, bite.BiterVampire, true, psi.SimDescription.SimDescriptionId));
                }
            }

            // Cancels an alarm that is still pending when the buff ends before its countdown does.
            if (bite.VampireBiteAlarm != AlarmHandle.kInvalidHandle)
            {
                psi.RemoveAlarm(bite.VampireBiteAlarm);
                bite.VampireBiteAlarm = AlarmHandle.kInvalidHandle;
            }

            base.OnRemoval(bm, bi);
        }
    }
}
