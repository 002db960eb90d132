/*
 * Runs an NPC's attraction toward a player-controlled sim through three daily alarms tied to one
 * Relationship: a date phone call, a mailed gift and a love letter. The constructor schedules all
 * three for the next day. Each handler first checks IsValidRelationship and disposes the
 * controller if the pair no longer qualifies. Otherwise it rolls its chance and schedules itself
 * again for the following day. Rejected date calls are counted through
 * IncrementAndCheckDateCounter, and reaching kAttractionDateRejectThreshold stops only the date
 * alarm, while gifts and letters carry on.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
    [Persistable]
    public class AttractionNPCBehaviorController : IAlarmOwner
    {
        #region Tuning

        /// <summary>
        /// A percentage handed to RandomUtil.RandomChance, rolled once each time the date alarm
        /// fires, so once per day.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - 100  Description: Chance per day of an attraction call from an NPC to a selectable sim asking for a date")]
        static float kAttractionPhoneCallChance = 10f;

        /// <summary>
        /// Shared by the gift and love-letter rolls, which are evaluated against the relationship's
        /// LTR liking: index 0 is the lower bound and index 1 the upper bound of the interpolation.
        /// </summary>
        [Tunable]
        [TunableComment("Range: -100.0 - 100.0  Description: LTR range for an attraction gift/love letter to be sent from an NPC to a selectable sim, [0] is the minimum value needed to consider it, [1] is the LTR where it hits the max value specified by kAttractionGiftLetterMaxChancePerDay")]
        static float[] kAttractionLTRThresholds = new float[] { -10, 100 };

        /// <summary>
        /// Upper end of the interpolated chance for both gifts and letters; each has its own alarm
        /// and roll, so one day can produce both.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - 100  Description: Max chance per day for an NPC to send an attraction gift/love letter.")]
        static float kAttractionGiftLetterMaxChancePerDay = 20f;

        /// <summary>
        /// Both values are added to the career's FinishTime; with a finish time of 17 the call
        /// lands at a random hour between 18 and 22.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - 100  Description: For date calls during work days, the time after the selectable sim leaves work in hours for the call to occur. Both in hours after finish time.")]
        static float[] kDateHoursToCallAfterWork = new float[] { 1, 5 };

        /// <summary>
        /// Compared with &gt;= in both IncrementAndCheckDateCounter and SetDateAlarm, so with a
        /// value of 3 the third rejection ends date calls from this NPC.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 0 - inf  Description: How many times the player has to reject attraction date calls from the same NPC sim before that NPC sim will give up calling.")]
        static int kAttractionDateRejectThreshold = 3;

        #endregion

        /// <summary>
        /// Source of both sims and of the liking value; its AttractionNPCController must point back
        /// at this instance for the alarm handlers to keep acting.
        /// </summary>
        Relationship mParentRelationship;

        /// <summary>
        /// Handles start invalid so the Remove methods can tell whether an alarm is outstanding;
        /// they are reset to invalid after removal, so removing twice does nothing.
        /// </summary>
        AlarmHandle mDateAlarmHandle = AlarmHandle.kInvalidHandle;
        AlarmHandle mGiftAlarmHandle = AlarmHandle.kInvalidHandle;
        AlarmHandle mLoveLetterAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Number of date calls the player turned down; nothing in this class lowers it.
        /// </summary>
        int mDateCallRejectCounter;

        /// <summary>
        /// Schedules nothing and leaves mParentRelationship null.
        /// </summary>
        private AttractionNPCBehaviorController() { }

        /// <summary>
        /// parentRel must already have a selectable sim, because SetDateAlarm reads that sim's
        /// occupation immediately.
        /// </summary>
        public AttractionNPCBehaviorController(Relationship parentRel)
        {
            mParentRelationship = parentRel;

            SetDateAlarm();
            SetGiftAlarm();
            SetLoveLetterAlarm();
        }

        /// <summary>
        /// The back-reference is cleared only if it still points here, so a different controller
        /// already attached to the relationship is left in place.
        /// </summary>
        public void Dispose()
        {
            RemoveDateAlarm();
            RemoveGiftAlarm();
            RemoveLoveLetterAlarm();

            if (mParentRelationship != null && mParentRelationship.AttractionNPCController == this)
            {
                mParentRelationship.AttractionNPCController = null;
            }
        }

        /// <summary>
        /// Passes only when this instance is still the relationship's controller, both sims are
        /// valid and alive, one side is selectable, and the other side is not a selectable sim; a
        /// null other sim still passes.
        /// </summary>
        private bool IsValidRelationship()
        {
            AttractionNPCBehaviorController controller = mParentRelationship.AttractionNPCController;
            if (controller != this)
            {
                return false;
            }

            Relationship rel = controller.mParentRelationship;
            if (rel == null)
            {
                return false;
            }

            SimDescription simDescA = rel.SimDescriptionA;
            SimDescription simDescB = rel.SimDescriptionB;
            if (!simDescA.IsValid || simDescA.IsDead || !simDescB.IsValid || simDescB.IsDead)
            {
                return false;
            }

            Sim selectableSim = rel.GetASelectableSimIfAny();
            if (selectableSim == null)
            {
                return false;
            }

            Sim otherSim = rel.GetOtherSim(selectableSim);
            if (otherSim != null && otherSim.IsSelectable)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each call adds one rejection; at the threshold the pending date alarm is cancelled, and
        /// the guard in SetDateAlarm prevents another from being scheduled.
        /// </summary>
        public void IncrementAndCheckDateCounter()
        {
            ++mDateCallRejectCounter;
            if (mDateCallRejectCounter >= kAttractionDateRejectThreshold)
            {
                RemoveDateAlarm();
            }
        }

        #region Dates

        /// <summary>
        /// Schedules a single non-repeating alarm on the next day; the hour depends on whether the
        /// selectable sim's career check passes for today.
        /// </summary>
        private void SetDateAlarm()
        {
            if (mDateCallRejectCounter >= kAttractionDateRejectThreshold)
            {
                // Don't bother setting the alarm.
                return;
            }

            Sim simA = mParentRelationship.GetASelectableSimIfAny();

            DaysOfTheWeek currentDay = SimClock.CurrentDayOfWeek;
            DaysOfTheWeek nextDay = SimClock.DayAfter(currentDay);
            float time = 0f;
            Occupation career = simA.Occupation;
            // When the career check passes, the call is timed after FinishTime; otherwise it falls
            // anywhere between PhoneService's too-early and too-late hours.
            if (career != null && career.IsFollowingDayInTheWorkDayList(currentDay))
            {
                float workFinishTime = career.FinishTime;
                time = RandomUtil.GetFloat(workFinishTime + kDateHoursToCallAfterWork[0], workFinishTime + kDateHoursToCallAfterWork[1]);
            }
            else
            {
                time = RandomUtil.GetFloat(PhoneService.HourItsTooEarlyToCall, PhoneService.HourItsTooLateToCall);
            }

            // AlwaysPersisted keeps the alarm across saves; the handle is stored so Dispose and
            // the reject threshold can cancel it.
            mDateAlarmHandle = AlarmManager.Global.AddAlarmDayNonRepeating(time, nextDay, AttractionDateAlarm, "Attraction Date Alarm", AlarmType.AlwaysPersisted, this);
        }

        private void RemoveDateAlarm()
        {
            if (mDateAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mDateAlarmHandle);
                mDateAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        private void AttractionDateAlarm()
        {
            if (!IsValidRelationship())
            {
                Dispose();
                return;
            }

            if (RandomUtil.RandomChance(kAttractionPhoneCallChance))
            {
                Sim simA = mParentRelationship.GetASelectableSimIfAny();
                Sim simB = mParentRelationship.GetOtherSim(simA);
                // The same-lot branch schedules the next alarm and returns, so the reschedule at
                // the end is not reached a second time.
                if (simB != null && simA.LotCurrent == simB.LotCurrent)
                {
                    // If the sims are already close together, don't bother with the phone call.

                    SetDateAlarm();
                    return;
                }

                // Candidates are residential lots from AllLotsWithoutCommonExceptions; if there
                // are none, no call is placed but the alarm is still rescheduled below.
                List<Lot> possibleLots = new List<Lot>();
                foreach (Lot lot in LotManager.AllLotsWithoutCommonExceptions)
                {
                    if (lot.LotType == LotType.Residential)
                    {
                        possibleLots.Add(lot);
                    }
                }

                if (possibleLots.Count > 0)
                {
                    Lot lot = RandomUtil.GetRandomObjectFromList(possibleLots);
                    SimDescription simDesc = mParentRelationship.GetOtherSimDescription(simA.SimDescription);
                    // The text is localized using simA's gender and is filled with the selectable
                    // sim, the NPC's description and the chosen lot's name.
                    string text = Localization.LocalizeString(simA.IsFemale, "Gameplay/Controllers/AttractionDateManager:AcceptCancelText", simA, simDesc, lot.Name);
                    // The call is given this controller along with both sims and the lot.
                    AttractionDateCall call = new AttractionDateCall(text, simA, simDesc, lot, this);
                    PhoneService.PlaceCall(call, OpportunityManager.PhoneCallTimeout);
                }
            }

            // Runs whether or not the chance succeeded, so exactly one date alarm stays pending
            // per day until the threshold is reached.
            SetDateAlarm();
        }

        #endregion

        #region Gifts

        /// <summary>
        /// Always hour 4 of the next day; unlike the date alarm, it ignores the reject counter.
        /// </summary>
        private void SetGiftAlarm()
        {
            mGiftAlarmHandle = AlarmManager.Global.AddAlarmDayNonRepeating(4f, SimClock.DayAfter(SimClock.CurrentDayOfWeek), AttractionGiftAlarm, "Attraction Gift Alarm", AlarmType.AlwaysPersisted, this);
        }

        private void RemoveGiftAlarm()
        {
            if (mGiftAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mGiftAlarmHandle);
                mGiftAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        private void AttractionGiftAlarm()
        {
            if (!IsValidRelationship())
            {
                Dispose();
                return;
            }

            // The chance follows the relationship's liking between the two thresholds, as the
            // tuning comments describe.
            if (RandomUtil.InterpolatedChance(kAttractionLTRThresholds[0], kAttractionLTRThresholds[1], 0f, kAttractionGiftLetterMaxChancePerDay, mParentRelationship.LTR.Liking))
            {
                Sim simA = mParentRelationship.GetASelectableSimIfAny();
                SimDescription simDesc = mParentRelationship.GetOtherSimDescription(simA.SimDescription);

                // A one-element recipient list holding the NPC's sim description id.
                List<ulong> recipients = new List<ulong>();
                recipients.Add(simDesc.SimDescriptionId);

                // Created out of the world; it only enters play if the mailbox step below
                // succeeds.
                AttractionGift gift = GlobalFunctions.CreateObjectOutOfWorld("Package", "Sims3.Gameplay.Objects.Misc.AttractionGift", null) as AttractionGift;
                // The selectable sim's description and the recipient list are passed in; if setup
                // or mailing fails, the object is destroyed so it does not stay out of the world.
                if (!gift.SetGiftParametersAndPutInMailbox(simA.SimDescription, recipients))
                {
                    gift.Destroy();
                }
            }

            SetGiftAlarm();
        }

        #endregion

        #region Love letters

        /// <summary>
        /// Schedules only when ProductVersion.EP8 is installed; otherwise the handle stays invalid
        /// and no letter alarms run.
        /// </summary>
        private void SetLoveLetterAlarm()
        {
            if (GameUtils.IsInstalled(ProductVersion.EP8))
            {
                mLoveLetterAlarmHandle = AlarmManager.Global.AddAlarmDayNonRepeating(4f, SimClock.DayAfter(SimClock.CurrentDayOfWeek), AttractionLoveLetterAlarm, "Attraction Love Letter Alarm", AlarmType.AlwaysPersisted, this);
            }
        }

        private void RemoveLoveLetterAlarm()
        {
            if (mLoveLetterAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mLoveLetterAlarmHandle);
                mLoveLetterAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        private void AttractionLoveLetterAlarm()
        {
            // Checked again when the alarm fires; returning here skips SetLoveLetterAlarm, which
            // ends the letter alarms.
            if (!GameUtils.IsInstalled(ProductVersion.EP8))
            {
                return;
            }

            if (!IsValidRelationship())
            {
                Dispose();
                return;
            }

            // The same liking-based roll as gifts, but rolled on its own.
            if (RandomUtil.InterpolatedChance(kAttractionLTRThresholds[0], kAttractionLTRThresholds[1], 0f, kAttractionGiftLetterMaxChancePerDay, mParentRelationship.LTR.Liking))
            {
                Sim simA = mParentRelationship.GetASelectableSimIfAny();
                SimDescription simDesc = mParentRelationship.GetOtherSimDescription(simA.SimDescription);

                // Passes the selectable sim, the NPC's id and false as the third argument.
                LoveLetter.CreateLetterAndPlaceInMailbox(simA, simDesc.SimDescriptionId, false);
            }

            SetLoveLetterAlarm();
        }

        #endregion
    }
}
