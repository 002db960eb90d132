/*
 * Schedules a prom at a school building and runs it for teen Sims. A daily alarm rolls whether to
 * announce one. The announced situation then sets day-of alarms that push prom dates to the active
 * household, push NPC teens to the venue, show a reminder and end the event, and it also books a
 * limo carpool. Arriving Sims run GoToProm, which takes a prom picture, joins the situation and,
 * for selectable Sims, keeps rolling weighted random prom events. The static sInstance is the
 * shared state: static helpers do nothing or return null or false while it is null, and CleanUp
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Metadata;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// Situation rooted on the school's lot. Both scheduling paths (the daily roll and the debug
    /// interaction) first check HasValidConditionsToThrow, which refuses while sInstance is set, so
    /// only one prom is live at a time.
    /// </summary>
    public class PromSituation : RootSituation
    {
        #region Data
        /// <summary>
        /// Object instance names for the prom picture backdrop; SetBackdrop picks one at random.
        /// </summary>
        private static readonly string[] kBackdropInstances = new string[] { "backdropPromVar1", "backdropPromVar2" };

        /// <summary>
        /// Displacements applied to the thumbnail scene; SetBackdrop picks one entry at random,
        /// independently of the backdrop name.
        /// </summary>
        private static readonly Vector3[] kBackdropOffsets = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), };

        [Tunable, TunableComment("Range:  0 - 6  Description:  The number of Sim days between announcing Prom and the actual event occuring")]
        private static float kNumberOfDaysForAnnouncement = 3.0f;

        [Tunable, TunableComment("Range:  0 - 1  Description:  The chance, per day, that Prom is scheduled")]
        private static float kChanceOfSchedulingProm = 0.15f;

        [Tunable, TunableComment("Range:  0+  Description:  The cooldown, in Sim days, between Proms")]
        private static float kCooldownTime = 4.0f;

        [Tunable, TunableComment("Range:  0 - 24  Description:  The time at which Prom is announced")]
        private static float kTimeOfEventAnnouncement = 13f;

        [Tunable, TunableComment("Range:  0 - 24  Description:  The time at which Prom starts")]
        private static float kTimeOfEventStart = 18f;

        [Tunable, TunableComment("Range:  0 - 24  Description:  The time at which Prom ends")]
        private static float kTimeOfEventEnd = 22f;

        [Tunable, TunableComment("Range:  0+  Description:  The time, in hours, before the event start when the Limo picks up Sims")]
        private static float kTimeForCarpoolPickup = 1f;

        [Tunable, TunableComment("Range:  0+  Description:  The time, in hours, before the event start when dates are pushed to the active houehold's lot")]
        private static float kTimeToPushDates = 2f;

        [Tunable, TunableComment("Range:  0+  Description:  The time, in hours, before the event start when a reminder TNS is shown")]
        private static float kTimeToShowReminder = 3f;

        [Tunable, TunableComment("Range:  NpcCars  Description:  The type of car that will pick up Sims for Prom")]
        private static CarNpcManager.NpcCars kCarpoolType = CarNpcManager.NpcCars.CarLimoWhite;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the New Romance event")]
        private static float kEventWeightNewRomance = 5.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the Seal the Deal event")]
        private static float kEventWeightSealTheDeal = 5.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The multiplier applied per Rel point for the Seal the Deal event")]
        private static float kEventWeightSealTheDealLtrMultiplier = 0.25f;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the First Kiss event")]
        private static float kEventWeightFirstKiss = 2.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the Prom King and Prom Queen events")]
        private static float kEventWeightPromKingOrQueen = 1.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The multiplier applied to the number of Friends for the Prom King/Queen event")]
        private static float kEventWeightPromKingOrQueenFriendMultiplier = 2.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the Denied event")]
        private static float kEventWeightDenied = 5.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the Ditched event")]
        private static float kEventWeightDitched = 5.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The multiplier applied per Rel point for the Ditched event")]
        private static float kEventWeightDitchedLtrMultiplier = -0.25f;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the Fight event")]
        private static float kEventWeightFight = 2.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The weight of the Various event")]
        private static float kEventWeightVarious = 20.0f;

        [Tunable, TunableComment("Range:  TraitNames[]  Description:  The traits that increase the weight of the Romantic events")]
        private static TraitNames[] kEventRomanticSuccessTraits = new TraitNames[] { TraitNames.GreatKisser, TraitNames.Flirty, TraitNames.Charismatic, TraitNames.Attractive, };

        [Tunable, TunableComment("Range:  TraitNames[]  Description:  The traits that increase the weight of the Prom King or Queen events")]
        private static TraitNames[] kEventPromKingOrQueenTraits = new TraitNames[] { TraitNames.Charismatic, TraitNames.Ambitious, TraitNames.Eccentric, TraitNames.Dramatic, };

        [Tunable, TunableComment("Range:  TraitNames[]  Description:  The traits that increase the weight of the Ditched/Denied events")]
        private static TraitNames[] kEventRomanticUnsuccessTraits = new TraitNames[] { TraitNames.Loser, TraitNames.Unflirty, TraitNames.Unlucky, };

        [Tunable, TunableComment("Range:  TraitNames[]  Description:  The traits that increase the weight of the Fight event")]
        private static TraitNames[] kEventFightsTraits = new TraitNames[] { TraitNames.HotHeaded, TraitNames.Insane, TraitNames.MeanSpirited, };

        [Tunable, TunableComment("Range:  0+  Description:  The weight increase per trait")]
        private static float kEventWeightTraitBonus = 2.0f;

        [Tunable, TunableComment("Range:  -100 - 100  Description:  LTR change when running the Ditched event")]
        private static float kEventLtrChangeDitched = -25.0f;

        [Tunable, TunableComment("Range:  -100 - 100  Description:  LTR change when running the New Romance event")]
        private static float kEventLtrChangeNewRomance = 10.0f;

        [Tunable, TunableComment("Range:  -100 - 100  Description:  LTR change when accepting the Seal the Deal event")]
        private static float kEventLtrChangeSealTheDealAccept = 15.0f;

        [Tunable, TunableComment("Range:  -100 - 100  Description:  LTR change when rejecting the Seal the Deal event")]
        private static float kEventLtrChangeSealTheDealReject = -20.0f;

        [Tunable, TunableComment("Range:  -100 - 100  Description:  LTR change when running the First Kiss event")]
        private static float kEventLtrChangeFirstKiss = 30.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The interval, in Sim minutes, between events, per Actor")]
        private static float kEventInterval = 20.0f;

        [Tunable, TunableComment("Range:  -100 - 100  Description:  The LTR change when accepting an NPC date")]
        private static float kPromptLtrChangeAccept = 20.0f;

        [Tunable, TunableComment("Range:  -100 - 100  Description:  The LTR change when rejecting an NPC date")]
        private static float kPromptLtrChangeReject = -15.0f;

        [Tunable, TunableComment("Range:  0+  Description:  The number of solo poses for prom pictures")]
        private static int kNumberOfPosesSolo = 3;

        [Tunable, TunableComment("Range:  0+  Description:  The number of couple poses for prom pictures")]
        private static int kNumberOfPosesCouple = 3;

        [Tunable, TunableComment("Range:  0+  Description:  The LTR level required for the comfortable pose")]
        private static float kPoseLtrComfortable = 75f;

        [Tunable, TunableComment("Range:  0+  Description:  The LTR level required for the too comfortable pose")]
        private static float kPoseLtrTooComfortable = 90f;

        [Tunable, TunableComment("Range:  0+  Description:  The time, in hours before the prom starts, to push NPC Teens to the prom's location")]
        private static float kTimeToPushNpcs = 1f;

        [Tunable, TunableComment("Range:  0+  Description:  How many NPC Teens are pushed to prom, per batch")]
        private static int kNpcsPushedPerBatch = 6;

        [Tunable, TunableComment("Range:  0+  Description:  The time, in Sim minutes, between batches of NPC Teens being pushed to prom")]
        private static float kNpcsPushedInterval = 20f;
        #endregion

        #region Prom Events

        /// <summary>
        /// Candidate events. GetEventForActor weights every value of this enum. A new value needs
        /// its own case in GetEventWeightForActor, because without one it falls through with weight
        /// 0 and no trait bonus. It also needs a case in ExecuteEventForActor.
        /// </summary>
        private enum PromEvent
        {
            NewRomance,
            SealTheDeal,
            FirstKiss,
            PromKing,
            PromQueen,
            Denied,
            Ditched,
            Fight,
            Various
        }

        /// <summary>
        /// Interaction name key passed to ScheduleCarpool.
        /// </summary>
        private const string kInteractionNameGoToProm = "Gameplay/Abstracts/RabbitHole/GoToProm:InteractionName";

        /// <summary>
        /// Prefix for every string the LocalizeString helpers look up; "AnnouncementNotification"
        /// becomes "Gameplay/Situations/PromSituation:AnnouncementNotification".
        /// </summary>
        private const string kLocalizationKey = "Gameplay/Situations/PromSituation";

        [PersistableStatic(false)]
        private static PromSituation sInstance = null;

        [PersistableStatic(false)]
        private static DateAndTime sLastScheduledTime;

        /// <summary>
        /// Handle of the daily roll alarm. The alarm is NeverPersisted, so Startup adds it again.
        /// </summary>
        private static AlarmHandle sAlarm;

        /// <summary>
        /// Kept symmetric: AddPromDate writes both directions and RemoveDate deletes both keys.
        /// </summary>
        private PairedListDictionary<SimDescription, SimDescription> mDates;
        /// <summary>
        /// Created lazily by AddSimAskedToSealTheDeal; null means nobody has been asked yet.
        /// </summary>
        private List<SimDescription> mSimsAskedToSealTheDeal;
        /// <summary>
        /// Day-of alarms created in AddAlarmsAndCarpool and removed in CleanUp.
        /// </summary>
        private AlarmHandle mAlarmPushDates;
        private AlarmHandle mAlarmPushNpcs;
        private AlarmHandle mAlarmShowReminder;
        private AlarmHandle mAlarmCleanup;
        /// <summary>
        /// Looping venue sounds started by StartSound and stopped by StopStound.
        /// </summary>
        private ObjectSound mSoundMusic = null;
        private ObjectSound mSoundCrowd = null;
        /// <summary>
        /// Only a day of the week is stored; IsToday compares it with the current day.
        /// </summary>
        private DaysOfTheWeek mDay;
        private CarpoolManager.CarpoolData mCarpool;
        private RabbitHole mLocation;
        /// <summary>
        /// Sims that joined through AddPerson. Cleanup sends the ones still on the lot home and
        /// removes their role.
        /// </summary>
        private List<Sim> mParticipants;
        /// <summary>
        /// Set once a King or Queen is crowned, which makes that event weigh 0 for everyone
        /// afterwards.
        /// </summary>
        private bool mHasPromKing = false;
        private bool mHasPromQueen = false;
        /// <summary>
        /// Non-null while the NPC push one-shot is queued or running; it guards against starting a
        /// second one.
        /// </summary>
        private OneShotFunction mPushNpcsOneShot = null;
        #endregion

        #region Constructor & Public Methods
        private PromSituation()
        {
        }

        /// <summary>
        /// Order matters here. mDay must be set before AddAlarmsAndCarpool, because that method
        /// schedules every alarm and the carpool on that day. The announcement then shows the day,
        /// the start hour and the venue name.
        /// </summary>
        private PromSituation(RabbitHole location)
            : base(location.LotCurrent)
        {
            mLocation = location;
            mParticipants = new List<Sim>();
            mDates = new PairedListDictionary<SimDescription, SimDescription>();
            mDay = GetDayOfScheduledProm();
            AddAlarmsAndCarpool();

            StyledNotification.Format format = new StyledNotification.Format(LocalizeString("AnnouncementNotification", SimClockUtils.GetDayAsText(mDay), kTimeOfEventStart, mLocation.GetLocalizedName()), mLocation.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
            StyledNotification.Show(format);

            Tutorialette.TriggerLesson(Lessons.Prom, null);
        }

        /// <summary>
        /// Public entry used by the daily roll. It picks a random school, and Create does nothing
        /// when FindValidLocation returns null.
        /// </summary>
        public static void Create()
        {
            Create(FindValidLocation());
        }

        /// <summary>
        /// Records the announcement time for the cooldown and replaces sInstance. Callers check
        /// HasValidConditionsToThrow before calling it.
        /// </summary>
        private static void Create(RabbitHole location)
        {
            if (location != null)
            {
                sLastScheduledTime = SimClock.CurrentTime();
                sInstance = new PromSituation(location);
            }
        }

        /// <summary>
        /// Daily alarm callback. Three checks run in order: no live prom and an instantiated teen
        /// in the active household, then the cooldown, then the random chance.
        /// </summary>
        private static void CreateIfNecessary()
        {
            if (HasValidConditionsToThrow())
            {
                float cooldown = SimClock.ElapsedTime(TimeUnit.Days, sLastScheduledTime);
                // A negative elapsed time means sLastScheduledTime lies ahead of the clock. It is
                // moved back to now minus the cooldown, so today's roll goes ahead and later
                // elapsed values count from there; with 4 days it becomes four days ago.
                if (cooldown < 0)
                {
                    cooldown = kCooldownTime;
                    sLastScheduledTime = SimClock.Subtract(SimClock.CurrentTime(), TimeUnit.Days, kCooldownTime);
                }

                if (cooldown >= kCooldownTime)
                {
                    if (RandomUtil.RandomChance01(kChanceOfSchedulingProm))
                    {
                        Create();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the daily roll alarm at kTimeOfEventAnnouncement for every day of the week, but
        /// only when not on vacation.
        /// </summary>
        public static void Startup()
        {
            if (!GameUtils.IsOnVacation())
            {
                sAlarm = AlarmManager.Global.AddAlarmDay(kTimeOfEventAnnouncement, DaysOfTheWeek.All, CreateIfNecessary, "Prom - Daily Roll", AlarmType.NeverPersisted, null);
            }
        }

        public static void Shutdown()
        {
            AlarmManager.Global.RemoveAlarm(sAlarm);
        }

        /// <summary>
        /// Lookups under kLocalizationKey. The overloads differ only in the gender argument they
        /// forward: a single flag, an array of flags, none, or the gender-string variant that takes
        /// Sims as parameters.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(bool[] isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
        }

        private static string LocalizeGenderString(string name, params object[] parameters)
        {
            return Localization.LocalizeGenderString(kLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Writes both directions so that either Sim finds the other. Does nothing when no prom is
        /// live.
        /// </summary>
        public static void AddPromDate(SimDescription a, SimDescription b)
        {
            if (sInstance != null)
            {
                sInstance.mDates[a] = b;
                sInstance.mDates[b] = a;
            }
        }

        private static SimDescription GetPromDate(Sim sim)
        {
            return GetPromDate(sim.SimDescription);
        }

        /// <summary>
        /// Returns the stored date only if one exists and is not dead. A dead date reads as no
        /// date, so HasPromDate becomes false for the survivor.
        /// </summary>
        private static SimDescription GetPromDate(SimDescription sim)
        {
            if (sInstance != null)
            {
                SimDescription date;
                if (sInstance.mDates.TryGetValue(sim, out date) && date != null && !date.IsDead)
                {
                    return date;
                }
            }

            return null;
        }

        private static bool HasAnyRomanticRelationship(Sim sim)
        {
            return HasAnyRomanticRelationship(sim.SimDescription);
        }

        /// <summary>
        /// True if any of the Sim's relationships is romantic. NewRomance and the candidate search
        /// use it to keep to romantically free teens.
        /// </summary>
        private static bool HasAnyRomanticRelationship(SimDescription sim)
        {
            foreach (Relationship relationship in Relationship.Get(sim))
            {
                if (relationship.AreRomantic())
                {
                    return true;
                }
            }

            return false;
        }

        public static bool HasPromDate(Sim sim)
        {
            return HasPromDate(sim.SimDescription);
        }

        public static bool HasPromDate(SimDescription sim)
        {
            return GetPromDate(sim) != null;
        }

        /// <summary>
        /// False before the list exists.
        /// </summary>
        private bool HasBeenAskedToSealTheDeal(Sim sim)
        {
            return (mSimsAskedToSealTheDeal != null) && mSimsAskedToSealTheDeal.Contains(sim.SimDescription);
        }

        private static void RemoveDate(Sim sim)
        {
            RemoveDate(sim.SimDescription);
        }

        /// <summary>
        /// Removes both keys of the pair. A Sim whose date is dead is left untouched, because
        /// GetPromDate returns null in that case.
        /// </summary>
        private static void RemoveDate(SimDescription sim)
        {
            if (sInstance != null)
            {
                SimDescription date = GetPromDate(sim);
                if (date != null)
                {
                    sInstance.mDates.Remove(sim);
                    sInstance.mDates.Remove(date);
                }
            }
        }

        /// <summary>
        /// Phone call in which the actor asks the target to prom. The target is an instantiated
        /// Sim, while the asker is only a SimDescription.
        /// </summary>
        public class PhoneCallAskToProm : PhoneCall
        {
            private SimDescription mActor;
            private Sim mTarget;

            public override Sim TargetSim
            {
                get { return mTarget; }
            }

            private PhoneCallAskToProm()
            {

            }

            public PhoneCallAskToProm(Sim target, SimDescription actor)
            {
                mActor = actor;
                mTarget = target;
            }

            public override PhoneCall.AnswerType GetAnswerType()
            {
                return AnswerType.Chat;
            }

            /// <summary>
            /// Only a selectable target without a living date is prompted. Accepting pairs the two
            /// via AddPromDate and raises Liking by kPromptLtrChangeAccept; declining lowers it by
            /// kPromptLtrChangeReject. Any other target gets no change at all.
            /// </summary>
            protected override void OnAnswered()
            {
                if ((mTarget.IsSelectable) && !HasPromDate(mTarget))
                {
                    if (AcceptCancelDialog.Show(LocalizeGenderString("PromDatePrompt", mTarget, mActor)))
                    {
                        PromSituation.AddPromDate(mTarget.SimDescription, mActor);
                        LongTermRelationship.UpdateLiking(mTarget.SimDescription, mActor, kPromptLtrChangeAccept);
                    }
                    else
                    {
                        LongTermRelationship.UpdateLiking(mTarget.SimDescription, mActor, kPromptLtrChangeReject);
                    }
                }
            }
        }

        /// <summary>
        /// Carpool riders: every teen Sim currently on the active household's home lot, in the
        /// order that lot returns them.
        /// </summary>
        private static List<Sim> GetSimsRequiringCarpool(Lot start, Lot destination, bool checkCurrentLot)
        {
            List<Sim> participants = new List<Sim>();

            foreach (Sim actor in Household.ActiveHousehold.LotHome.GetSims())
            {
                if (actor.SimDescription.Teen)
                {
                    participants.Add(actor);
                }
            }

            return participants;
        }

        /// <summary>
        /// Called by the carpool on arrival. It first triggers the NPC push, which also starts the
        /// venue sounds once. It then queues GoToProm on the venue unless the Sim already has one,
        /// and returns true only when it queued it.
        /// </summary>
        private bool OnArrivedDelegate(Sim actor, Lot lot, bool fromOnEntered)
        {
            PushAllNpcTeensToLocation();

            if (!actor.InteractionQueue.HasInteractionOfType(GoToProm.Singleton))
            {
                ForceSituationSpecificInteraction(mLocation, actor, GoToProm.Singleton, null, null, null);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Fires kTimeToShowReminder hours before the start, and shows only if the household still
        /// has an instantiated teen.
        /// </summary>
        private void OnShowReminderTns()
        {
            if (HasTeensInActiveHousehold())
            {
                StyledNotification.Format format = new StyledNotification.Format(LocalizeString("ReminderNotification", SimClockUtils.GetDayAsText(mDay), kTimeOfEventStart, mLocation.GetLocalizedName()), mLocation.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
                StyledNotification.Show(format);
            }
        }

        /// <summary>
        /// End-of-prom alarm. It notifies if the household has teens, sends participants still on
        /// the situation's lot home, and then exits the situation.
        /// </summary>
        private void OnCleanup()
        {
            if (HasTeensInActiveHousehold())
            {
                StyledNotification.Format format = new StyledNotification.Format(LocalizeString("EndNotification"), mLocation.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
                StyledNotification.Show(format);
            }

            foreach (Sim participant in mParticipants)
            {
                if (participant.LotCurrent == Lot)
                {
                    Sim.MakeSimGoHome(participant, false);
                }
            }
           
            Exit();
        }

        /// <summary>
        /// For each teen household member with a living date, instantiates the date at the date's
        /// own home lot if needed. It then forces a VisitLot to the household's home lot, which
        /// with the defaults happens an hour before the limo pickup.
        /// </summary>
        private void OnPushDatesToActiveHousehold()
        {
            Household household = Household.ActiveHousehold;

            if (household != null)
            {
                foreach (SimDescription member in household.SimDescriptions)
                {
                    if (member.Teen)
                    {
                        SimDescription date = GetPromDate(member);

                        if (date != null)
                        {
                            if (date.CreatedSim == null)
                            {
                                date.InstantiateOffScreen(date.LotHome);
                            }

                            ForceSituationSpecificInteraction(household.LotHome, date.CreatedSim, VisitLot.Singleton, null, null, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each alarm is non-repeating on mDay, owned by this situation, AlwaysPersisted, and
        /// removed in CleanUp. The carpool runs from the active household's home lot to this
        /// situation's lot, picking up at start minus kTimeForCarpoolPickup.
        /// </summary>
        private void AddAlarmsAndCarpool()
        {
            mAlarmPushDates = AlarmManager.Global.AddAlarmDayNonRepeating(kTimeOfEventStart - kTimeToPushDates, mDay, OnPushDatesToActiveHousehold, "Prom - Push Dates", AlarmType.AlwaysPersisted, this);
            AlarmManager.Global.AlarmWillYield(mAlarmPushDates);

            mAlarmPushNpcs = AlarmManager.Global.AddAlarmDayNonRepeating(kTimeOfEventStart - kTimeToPushNpcs, mDay, PushAllNpcTeensToLocation, "Prom - Push Npcs", AlarmType.AlwaysPersisted, this);

            mAlarmShowReminder = AlarmManager.Global.AddAlarmDayNonRepeating(kTimeOfEventStart - kTimeToShowReminder, mDay, OnShowReminderTns, "Prom - Show Reminder", AlarmType.AlwaysPersisted, this);

            mAlarmCleanup = AlarmManager.Global.AddAlarmDayNonRepeating(kTimeOfEventEnd, mDay, OnCleanup, "Prom - Cleanup", AlarmType.AlwaysPersisted, this);

            CarpoolManager.CarpoolTuning tuning = new CarpoolManager.CarpoolTuning();
            tuning.TimeOfPickUp = kTimeOfEventStart - kTimeForCarpoolPickup;
            tuning.TimeOfDropOff = kTimeOfEventStart;
            mCarpool = CarpoolManager.Singleton.ScheduleCarpool(kCarpoolType, mDay, GetSimsRequiringCarpool, tuning, Household.ActiveHousehold.LotHome, Lot, OnArrivedDelegate, kInteractionNameGoToProm);
        }

        /// <summary>
        /// Dereferences sInstance directly; its only caller, ExecuteRandomEvent, checks for null
        /// first.
        /// </summary>
        private static PromEvent GetEvent(Sim actor)
        {
            return sInstance.GetEventForActor(actor);
        }

        /// <summary>
        /// Builds parallel lists of every PromEvent and its weight, then draws one at weighted
        /// random. For example, a dateless, partnerless, romance-free boy with no friends, no
        /// listed traits and a dream modifier of 0 gets NewRomance 5, Denied 5, Fight 2, PromKing
        /// 1, Various 20 and 0 for the rest, so Various holds 20 of 33.
        /// </summary>
        private PromEvent GetEventForActor(Sim actor)
        {
            List<PromEvent> promEvents = new List<PromEvent>();
            List<float> eventWeights = new List<float>();

            foreach (PromEvent promEvent in Enum.GetValues(typeof(PromEvent)))
            {
                promEvents.Add(promEvent);
                eventWeights.Add(GetEventWeightForActor(promEvent, actor));
            }

            float result;
            return RandomUtil.GetWeightedRandomObjectFromList<PromEvent>(eventWeights, promEvents, out result);
        }

        /// <summary>
        /// Returns 0 for events the actor cannot get. Otherwise the weight is the base weight plus
        /// any event-specific term, plus kEventWeightTraitBonus for each trait in the event's list
        /// that the actor has.
        /// </summary>
        private float GetEventWeightForActor(PromEvent promEvent, Sim actor)
        {
            float weight = 0f;
            TraitNames[] bonusTraits = null;
            Relationship relationship;

            switch (promEvent)
            {
                case PromEvent.Denied:
                    // Denied requires having no date; Ditched, below, requires having one.
                    if (HasPromDate(actor))
                    {
                        return 0f;
                    }

                    weight = kEventWeightDenied;
                    bonusTraits = kEventRomanticUnsuccessTraits;
                    break;

                case PromEvent.Ditched:
                    if (!HasPromDate(actor))
                    {
                        return 0f;
                    }

                    weight = kEventWeightDitched;
                    bonusTraits = kEventRomanticUnsuccessTraits;
                    relationship = Relationship.Get(actor.SimDescription, GetPromDate(actor), false);

                    if (relationship != null)
                    {
                        // With a Liking of 20: 5 + 20 × -0.25 = 0, before trait bonuses.
                        weight += relationship.LTR.Liking * kEventWeightDitchedLtrMultiplier;
                    }
                    break;

                case PromEvent.Fight:
                    weight = kEventWeightFight;
                    bonusTraits = kEventFightsTraits;
                    break;

                case PromEvent.FirstKiss:
                    if (actor.SimDescription.HadFirstKiss)
                    {
                        return 0f;
                    }

                    // FirstKiss requires a date who is either the partner, or a date while the
                    // actor has no partner at all.
                    if (HasNoDateOrDateIsNotPartner(actor))
                    {
                        return 0f;
                    }

                    weight = kEventWeightFirstKiss;
                    bonusTraits = kEventRomanticSuccessTraits;
                    break;

                case PromEvent.NewRomance:
                    // NewRomance is only for a Sim with no date, no partner and no romantic
                    // relationship of any kind.
                    if (HasPromDate(actor) || (actor.SimDescription.Partner != null))
                    {
                        return 0f;
                    }

                    if (HasAnyRomanticRelationship(actor))
                    {
                        return 0f;
                    }

                    weight = kEventWeightNewRomance;
                    bonusTraits = kEventRomanticSuccessTraits;
                    break;

                case PromEvent.PromKing:
                case PromEvent.PromQueen:
                    // King is only for males and Queen only for females, and each is available
                    // only until one is crowned.
                    if (((promEvent == PromEvent.PromKing) && (mHasPromKing || actor.IsFemale)) || ((promEvent == PromEvent.PromQueen) && (mHasPromQueen || !actor.IsFemale)))
                    {
                        return 0f;
                    }

                    // With 3 friend Sims, a dream modifier of 0 and the Charismatic trait: 1 + 0 +
                    // 3 × 2 + 2 = 9.
                    weight = kEventWeightPromKingOrQueen + SleepDreamManager.GetPromKingQueenModifierForSim(actor);
                    bonusTraits = kEventPromKingOrQueenTraits;
                    weight += actor.SimDescription.CharismaStats.FriendSims * kEventWeightPromKingOrQueenFriendMultiplier;
                    break;

                case PromEvent.SealTheDeal:
                    // SealTheDeal is offered once per Sim, and never to a pair whose relationship
                    // already has the MakeCommitment bit.
                    if (HasBeenAskedToSealTheDeal(actor))
                    {
                        return 0f;
                    }

                    if (HasNoDateOrDateIsNotPartner(actor))
                    {
                        return 0f;
                    }

                    weight = kEventWeightSealTheDeal;
                    bonusTraits = kEventRomanticSuccessTraits;
                    relationship = Relationship.Get(actor.SimDescription, GetPromDate(actor), false);

                    if (relationship != null)
                    {
                        if (relationship.HasInteractionBitSet(LongTermRelationship.InteractionBits.MakeCommitment))
                        {
                            return 0f;
                        }

                        // With a Liking of 60 and the Flirty trait: 5 + 60 × 0.25 + 2 = 22.
                        weight += relationship.LTR.Liking * kEventWeightSealTheDealLtrMultiplier;
                    }
                    break;

                case PromEvent.Various:
                    weight = kEventWeightVarious;
                    break;
            }

            if (bonusTraits != null)
            {
                foreach (TraitNames trait in bonusTraits)
                {
                    if (actor.HasTrait(trait))
                    {
                        weight += kEventWeightTraitBonus;
                    }
                }
            }

            return weight;
        }

        /// <summary>
        /// Returns the actor's date if there is one. Otherwise it considers participants with no
        /// partner, no date and no romantic relationship who pass the actor's romance and
        /// gender-preference checks. Each is weighted by Liking + 101, or 1 with no relationship,
        /// so Liking -100 weighs 1 and Liking 50 weighs 151. Returns null when no candidate
        /// qualifies.
        /// </summary>
        private SimDescription GetDateOrRandomRomanticInterestForSim(SimDescription simDescription)
        {
            SimDescription date = GetPromDate(simDescription);

            if (date != null)
            {
                return date;
            }

            List<SimDescription> simsCandidate = new List<SimDescription>();
            List<float> likingCandidate = new List<float>();

            foreach (Sim actor in mParticipants)
            {
                SimDescription other = actor.SimDescription;

                if ((other.Partner == null) && !HasPromDate(other) && simDescription.CanHaveRomanceWith(other) && simDescription.CheckAutonomousGenderPreference(other) && !HasAnyRomanticRelationship(other))
                {
                    simsCandidate.Add(other);

                    Relationship relationship = Relationship.Get(simDescription, other, false);

                    if (relationship != null)
                    {
                        likingCandidate.Add(relationship.LTR.Liking + 101f);
                    }
                    else
                    {
                        likingCandidate.Add(1f);
                    }
                }
            }

            float result;
            return (simsCandidate.Count > 0) ? RandomUtil.GetWeightedRandomObjectFromList<SimDescription>(likingCandidate, simsCandidate, out result) : null;
        }

        /// <summary>
        /// True when there is no date, or when the actor has a partner who is not the date. A Sim
        /// with a date and no partner gets false, which lets FirstKiss and SealTheDeal proceed.
        /// </summary>
        private static bool HasNoDateOrDateIsNotPartner(Sim actor)
        {
            SimDescription date = GetPromDate(actor);                   
            return (date == null) || ((actor.SimDescription.Partner != null) && (actor.SimDescription.Partner != date));
        }

        /// <summary>
        /// Does nothing when no prom is live.
        /// </summary>
        private static void ExecuteRandomEvent(Sim actor)
        {
            if (sInstance != null)
            {
                sInstance.ExecuteEventForActor(GetEvent(actor), actor);
            }
        }

        /// <summary>
        /// Applies the chosen event and builds its notification text. Ditched, FirstKiss and
        /// NewRomance leave result empty when no other Sim is found, and SealTheDeal never sets it.
        /// The TNS and sting are shown only when result is non-empty.
        /// </summary>
        private void ExecuteEventForActor(PromEvent promEvent, Sim actor)
        {
            string result = string.Empty;
            string soundName = string.Empty;

            switch (promEvent)
            {
                case PromEvent.Denied:
                    actor.BuffManager.AddElement(BuffNames.Denied, Origin.None);
                    result = LocalizeString(actor.IsFemale, "DeniedNotification", actor);
                    soundName = "sting_epfour_generic_bad";
                    break;

                case PromEvent.Ditched:
                    SimDescription date = GetPromDate(actor);

                    if (date != null)
                    {
                        LongTermRelationship.UpdateLiking(actor.SimDescription, date, kEventLtrChangeDitched);
                        RemoveDate(actor);
                        actor.BuffManager.AddElement(BuffNames.Ditched, Origin.None);
                        result = LocalizeGenderString("DitchedNotification", actor, date);
                        soundName = "sting_epfour_generic_bad";
                    }
                    break;

                case PromEvent.Fight:
                    actor.BuffManager.AddElement(BuffNames.GotInAFight, Origin.None);
                    result = LocalizeString(actor.IsFemale, "FightNotification", actor);
                    soundName = "sting_epfour_generic_bad";
                    break;

                case PromEvent.FirstKiss:
                    SimDescription simKiss = GetDateOrRandomRomanticInterestForSim(actor.SimDescription);

                    if (simKiss != null)
                    {
                        LongTermRelationship.UpdateLiking(actor.SimDescription, simKiss, kEventLtrChangeFirstKiss);
                        LongTermRelationship.ForceIncreaseState(actor.SimDescription, simKiss, LongTermRelationshipTypes.RomanticInterest);
                        actor.BuffManager.AddElement(BuffNames.FirstKiss, Origin.None);
                        actor.SimDescription.SetFirstKiss(simKiss);
                        simKiss.SetFirstKiss(actor.SimDescription);
                        result = LocalizeGenderString("FirstKissNotification", actor, simKiss);
                        soundName = "sting_first_kiss";
                    }
                    break;

                case PromEvent.NewRomance:
                    SimDescription simRomance = GetDateOrRandomRomanticInterestForSim(actor.SimDescription);

                    if (simRomance != null)
                    {
                        LongTermRelationship.UpdateLiking(actor.SimDescription, simRomance, kEventLtrChangeNewRomance);
                        LongTermRelationship.ForceIncreaseState(actor.SimDescription, simRomance, LongTermRelationshipTypes.RomanticInterest);
                        result = LocalizeGenderString("NewRomanceNotification", actor, simRomance);
                    }
                    break;

                case PromEvent.SealTheDeal:
                    SimDescription dateSeal = GetPromDate(actor);

                    if (dateSeal != null)
                    {
                        // Recorded before the dialog, so SealTheDeal weighs 0 for this Sim
                        // afterwards whatever the answer.
                        AddSimAskedToSealTheDeal(actor);

                        if (AcceptCancelDialog.Show(LocalizeGenderString("SealTheDealPrompt", actor, dateSeal)))
                        {
                            LongTermRelationship.UpdateLiking(actor.SimDescription, dateSeal, kEventLtrChangeSealTheDealAccept);
                            // Accepting makes the date the partner and sets MakeCommitment on
                            // their relationship, which also keeps SealTheDeal at 0 for this pair.
                            actor.SimDescription.SetPartner(dateSeal);

                            Relationship relationship = Relationship.Get(actor.SimDescription, dateSeal, true);

                            if (relationship != null)
                            {
                                relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.MakeCommitment);
                            }
                        }
                        else
                        {
                            LongTermRelationship.UpdateLiking(actor.SimDescription, dateSeal, kEventLtrChangeSealTheDealReject);
                        }
                    }
                    break;

                case PromEvent.PromQueen:
                    actor.BuffManager.AddElement(BuffNames.PromQueen, Origin.None);
                    actor.TryAddObjectToInventory("sculptureCrownQueen", ProductVersion.EP4);
                    // The flag stops any further Queen; the King case below works the same way
                    // with mHasPromKing.
                    mHasPromQueen = true;
                    result = LocalizeString(actor.IsFemale, "PromQueenNotification", actor);
                    soundName = "sting_prom_king_queen";
                    HandleDreamComeTrue(actor);
                    break;

                case PromEvent.PromKing:
                    actor.BuffManager.AddElement(BuffNames.PromKing, Origin.None);
                    actor.TryAddObjectToInventory("sculptureCrownKing", ProductVersion.EP4);
                    mHasPromKing = true;
                    result = LocalizeString(actor.IsFemale, "PromKingNotification", actor);
                    soundName = "sting_prom_king_queen";
                    HandleDreamComeTrue(actor);
                    break;

                case PromEvent.Various:
                    result = LocalizeString(actor.IsFemale, "GenericNotification", actor);
                    break;
            }

            if (!string.IsNullOrEmpty(result))
            {
                actor.ShowTNSAndPlayStingIfSelectable(result, StyledNotification.NotificationStyle.kGameMessageNegative, mLocation.ObjectId, actor.ObjectId, soundName);
            }
        }

        /// <summary>
        /// Shared by the arrival delegate and the NPC alarm. Only a call made while no push is
        /// running starts the sounds and queues the one-shot, and StartSound skips any sound that
        /// is already playing.
        /// </summary>
        private void PushAllNpcTeensToLocation()
        {
            if (mPushNpcsOneShot == null)
            {
                StartSound();

                mPushNpcsOneShot = new OneShotFunction(PushAllNpcTeensToLocationOneShot);
                Simulator.AddObject(mPushNpcsOneShot);
            }
        }

        /// <summary>
        /// Walks every human SimDescription and forces GoToProm on teens not enrolled in boarding
        /// school who are not selectable. It skips NPCs whose date is a selectable Sim. Pushes come
        /// in batches with sleeps between them.
        /// </summary>
        private void PushAllNpcTeensToLocationOneShot()
        {
            int npcsPushedThisBatch = 0;
            List<SimDescription> allHuman = Household.EveryHumanSimDescription();

            for (int i = 0; i < allHuman.Count; ++i)
            {
                // The sleeps below let game time pass, so the prom may have been cleaned up in the
                // meantime; this check stops the pushing when that happens.
                if (sInstance == null)
                {
                    break;
                }

                SimDescription npc = allHuman[i];

                if (npc.Teen && !npc.IsEnrolledInBoardingSchool())
                {
                    if (npc.CreatedSim == null)
                    {
                        npc.InstantiateOffScreen(npc.LotHome);
                        // Yields once after the offscreen instantiation, before the new Sim is
                        // read through CreatedSim.
                        Simulator.Sleep(0);
                    }

                    Sim npcAsSim = npc.CreatedSim;

                    if (!npcAsSim.IsSelectable)
                    {
                        SimDescription date = GetPromDate(npcAsSim);

                        if ((date == null) || (date.CreatedSim == null) || !date.CreatedSim.IsSelectable)
                        {
                            ForceSituationSpecificInteraction(mLocation, npcAsSim, GoToProm.Singleton, null, null, null);

                            // With 6 per batch, the 6th, 12th, 18th and later pushes each sleep 20
                            // Sim minutes.
                            if (++npcsPushedThisBatch == kNpcsPushedPerBatch)
                            {
                                npcsPushedThisBatch = 0;
                                Simulator.Sleep((uint)SimClock.ConvertToTicks(kNpcsPushedInterval, TimeUnit.Minutes));
                            }
                        }
                    }
                }
            }

            // Releases the one-shot and clears the guard, so a later PushAllNpcTeensToLocation
            // call can run again.
            if (mPushNpcsOneShot != null)
            {
                Simulator.DestroyObject(mPushNpcsOneShot.ObjectId);
                mPushNpcsOneShot.Dispose();
                mPushNpcsOneShot = null;
            }
        }

        /// <summary>
        /// Chooses a couple pose from Liking: 90 or more gives tooComfortable, 75 or more gives
        /// comfortable, and anything lower or no relationship gives awkward. simA gets the x pose
        /// at the origin; simB gets the y pose offset by 0.7 and turned by π. Liking 80 and a roll
        /// of 2 give "t2t_promPictures_comfortable2_pose_x" and "..._y".
        /// </summary>
        public static void SetPosesForCouple(Hashtable poses, SimDescription simA, SimDescription simB)
        {
            string vibe = "awkward";

            Relationship relationship = Relationship.Get(simA, simB, false);

            if (relationship != null)
            {
                if (relationship.LTR.Liking >= kPoseLtrTooComfortable)
                {
                    vibe = "tooComfortable";
                }
                else if (relationship.LTR.Liking >= kPoseLtrComfortable)
                {
                    vibe = "comfortable";
                }
            }

            string rootString = string.Format("t2t_promPictures_{0}{1}_pose_", vibe, RandomUtil.GetInt(1, kNumberOfPosesCouple));
            poses[simA] = new ThumbnailHelper.PoseInfo(rootString + "x", ProductVersion.EP4, Vector2.Zero, 0f, 1U);
            poses[simB] = new ThumbnailHelper.PoseInfo(rootString + "y", ProductVersion.EP4, new Vector2(0f, 0.7f), (float)Math.PI, 1U);
        }

        /// <summary>
        /// A roll of 1 gives "t_promPictures_solo1_pose_x".
        /// </summary>
        public static void SetPosesForSolo(Hashtable poses, SimDescription sim)
        {
            string root = string.Format("t_promPictures_solo{0}_pose_x", RandomUtil.GetInt(1, kNumberOfPosesSolo));
            poses[sim] = new ThumbnailHelper.PoseInfo(root, ProductVersion.EP4, Vector2.Zero, 0f, 0U);
        }

        /// <summary>
        /// Builds the thumbnail scene in this order: create a random backdrop out of world, add the
        /// chosen displacement and a π/4 rotation, set the object as the scene object, then destroy
        /// the created object.
        /// </summary>
        public static void SetBackdrop()
        {
            string backdropInstance = RandomUtil.GetRandomStringFromList(kBackdropInstances);
            Vector3 backdropOffset = RandomUtil.GetRandomObjectFromList<Vector3>(kBackdropOffsets);
            IGameObject backDrop = GlobalFunctions.CreateObjectOutOfWorld(backdropInstance, ProductVersion.EP4);
            ThumbnailManager.AddDisplacement(backdropOffset.x, backdropOffset.y, backdropOffset.z);
            ThumbnailManager.AddRotation(((float)Math.PI / 4f));
            ThumbnailManager.SetSceneObject(backDrop.ObjectId);
            backDrop.Destroy();
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Removes all four day-of alarms, the participants' roles, the sounds and any running NPC
        /// push. It then clears sInstance so a new prom can be rolled, and runs the base cleanup
        /// last.
        /// </summary>
        protected override void CleanUp()
        {
            AlarmManager.Global.RemoveAlarm(mAlarmCleanup);
            AlarmManager.Global.RemoveAlarm(mAlarmPushDates);
            AlarmManager.Global.RemoveAlarm(mAlarmPushNpcs);
            AlarmManager.Global.RemoveAlarm(mAlarmShowReminder);

            foreach (Sim participant in mParticipants)
            {
                participant.RemoveRole(this);
            }

            StopStound();

            if (mPushNpcsOneShot != null)
            {
                Simulator.DestroyObject(mPushNpcsOneShot.ObjectId);
                mPushNpcsOneShot.Dispose();
                mPushNpcsOneShot = null;
            }

            sInstance = null;

            base.CleanUp();
        }

        /// <summary>
        /// Drops a deleted Sim so that OnCleanup and CleanUp no longer iterate over it.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            mParticipants.Remove(participant);
        }
        #endregion

        #region Daily Events Controller
        /// <summary>
        /// Debug interaction on a rabbit hole that creates a prom at that target. It is greyed out
        /// while a prom is live or when no household teen is instantiated.
        /// </summary>
        public class DEBUG_ThrowProm : ImmediateInteraction<Sim, RabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, RabbitHole, DEBUG_ThrowProm>
            {
                protected override string GetInteractionName(Sim a, RabbitHole target, InteractionObjectPair interaction)
                {
                    return "Debug: Throw Prom";
                }

                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!PromSituation.HasValidConditionsToThrow())
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback("The conditions to throw a Prom are not met");
                        return false;
                    }

                    return true;
                }
            }

            protected override bool Run()
            {
                Create(Target);
                return true;
            }
        }
        #endregion

        #region Go To Prom Interaction
        /// <summary>
        /// Rabbit hole visit that lasts until kTimeOfEventEnd, rolling prom events while inside.
        /// </summary>
        public class GoToProm : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
   

            public override void ConfigureInteraction()
            {
                // The stage length in minutes is the hours left until the end hour; entering at
                // 18:30 gives (22 - 18.5) × 60 = 210.
                TimedStage stage = new TimedStage(GetInteractionName(), (PromSituation.kTimeOfEventEnd - SimClock.HoursPassedOfDay) * 60f, false, true, true);
                Stages = new List<Stage>(new Stage[] { stage });
                ActiveStage = stage;
            }

            private sealed class Definition : InteractionDefinition<Sim, RabbitHole, GoToProm>
            {
                protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Available only on prom day, from the pickup hour onward (17:00 with the
                    // defaults). With no live prom it fails without a tooltip.
                    if (sInstance != null)
                    {
                        if (!sInstance.IsToday())
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("NotTheRightDayTooltip", SimClockUtils.GetDayAsText(sInstance.mDay), kTimeOfEventStart));
                            return false;
                        }

                        if (SimClock.HoursPassedOfDay < kTimeOfEventStart - kTimeForCarpoolPickup)
                        {
                            greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("TooEarlyGreyedOutTooltip", kTimeOfEventStart));
                            return false;
                        }

                        return true;
                    }

                    return false;
                }
            }

            protected override bool RouteNearEntranceAndIntoBuilding(bool canUseCar, Route.RouteMetaType routeMetaType)
            {
                return base.RouteNearEntranceAndIntoBuilding(canUseCar, routeMetaType);
            }

            /// <summary>
            /// Not persisted; OnLoadFixup queues a new one-shot if the picture step has not run.
            /// </summary>
            [PersistableAttribute(false)]
            private OneShotFunction mTakePromPictureOneShot;
            /// <summary>
            /// Set once the picture step has run, whether or not a picture was produced.
            /// </summary>
            private bool mWasPictureTaken;

            /// <summary>
            /// Re-tests, queues the picture, starts the timed stage and joins the Sim to the
            /// situation. NPCs also have Hunger, Energy and Bladder set to max. It then loops
            /// Update every kEventInterval minutes.
            /// </summary>
            protected override bool InRabbitHole()
            {
                if (!Test())
                {
                    return false;
                }

                TakePromPicture();
                StartStages();
                PromSituation.AddSim(Actor);

                if (!Actor.IsSelectable)
                {
                    Motives motives = Actor.Motives;

                    if (motives != null)
                    {
                        motives.SetMax(CommodityKind.Hunger);
                        motives.SetMax(CommodityKind.Energy);
                        motives.SetMax(CommodityKind.Bladder);
                    }
                }

                DoLoop(ExitReason.Default, Update, mCurrentStateMachine, kEventInterval);

                return true;
            }

            private void TakePromPicture()
            {
                mTakePromPictureOneShot = new OneShotFunction(TakePromPictureOneShot);
                mTakePromPictureOneShot.Dispose();
                Simulator.AddObject(mTakePromPictureOneShot);
            }

            [TaskSaveSafeAttribute(false)]
            private void TakePromPictureOneShot()
            {
                // Captured first because the field is cleared at the end of this method.
                ObjectGuid oneShotGuid = mTakePromPictureOneShot.ObjectId;
                Sim datePrivate = null;

                if (PromSituation.HasPromDate(Actor))
                {
                    datePrivate = PromSituation.GetPromDate(Actor).CreatedSim;
                }

                bool successfullyTakenPromPicture = false;

                // Only selectable Sims get a picture. The date's object id is passed in, or 0 when
                // there is no instantiated date. On success a WentToProm event with the screenshot
                // is sent and a framed picture goes to the inventory, or the frame is destroyed if
                // it does not fit; on failure a plain WentToProm event is sent.
                if (Actor.IsSelectable)
                {
                    ulong dateGuid = 0L;
                    
                    if (datePrivate != null)
                    {
                        ObjectGuid objectId = datePrivate.ObjectId;
                        dateGuid = objectId.Value;
                    }

                    ResourceKey imageKey;

                    if (ThumbnailManager.GeneratePromPicture(Actor.ObjectId.Value, dateGuid, ThumbnailSizeMask.ExtraLarge, out imageKey))
                    {
                        EventTracker.SendEvent(new LifeEventManager.EventWithScreenshot(EventTypeId.kWentToProm, Actor, datePrivate, imageKey));
                        successfullyTakenPromPicture = true;

                        PictureFrameInitParameters parms = new PictureFrameInitParameters(Actor, imageKey);
                        IGameObject frame = GlobalFunctions.CreateObjectOutOfWorld("frameSmallProm", ProductVersion.EP4, "Sims3.Gameplay.Objects.Miscellaneous.PromPictureFrame", parms);

                        if (!Actor.Inventory.TryToAdd(frame))
                        {
                            frame.Destroy();
                        }
                    }

                    if (!successfullyTakenPromPicture)
                    {
                        EventTracker.SendEvent(EventTypeId.kWentToProm, Actor, datePrivate);
                    }
                }

                // Set for NPCs and failed pictures too, so OnLoadFixup does not retry.
                mWasPictureTaken = true;
                Simulator.DestroyObject(oneShotGuid);
                mTakePromPictureOneShot = null;
            }

            /// <summary>
            /// Fails the load fixup when EP4 is not installed. Otherwise it re-queues the picture
            /// if entry already happened but the picture step never finished.
            /// </summary>
            public override bool OnLoadFixup()
            {
                if (!GameUtils.IsInstalled(ProductVersion.EP4))
                {
                    return false;
                }

                if (this.StandardEntryCalled && !this.mWasPictureTaken)
                {
                    this.TakePromPicture();
                }

                return base.OnLoadFixup();
            }

            /// <summary>
            /// Loop callback. It ends the interaction once the timed stage completes; otherwise
            /// only selectable Sims roll an event, so NPCs simply wait out the stage.
            /// </summary>
            private void Update(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                if (ActiveStage.IsComplete(this))
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                if (Actor.IsSelectable)
                {
                    ExecuteRandomEvent(Actor);
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts each looping venue sound only if it is not already running; the NPC push calls
        /// this.
        /// </summary>
        private void StartSound()
        {
            if (mSoundCrowd == null)
            {
                mSoundCrowd = new ObjectSound(mLocation.ObjectId, "rhole_school_prom_loop");
                mSoundCrowd.StartLoop();
            }

            if (mSoundMusic == null)
            {
                mSoundMusic = new ObjectSound(mLocation.ObjectId, "rhole_school_prom_music");
                mSoundMusic.StartLoop();
            }
        }

        /// <summary>
        /// Stops and disposes each sound and clears its field, so StartSound can start it again.
        /// </summary>
        private void StopStound()
        {
            if (mSoundCrowd != null)
            {
                mSoundCrowd.Stop();
                mSoundCrowd.Dispose();
                mSoundCrowd = null;
            }

            if (mSoundMusic != null)
            {
                mSoundMusic.Stop();
                mSoundMusic.Dispose();
                mSoundMusic = null;
            }
        }

        /// <summary>
        /// Assigns this situation's role to the Sim and records it as a participant.
        /// </summary>
        public override void AddPerson(Sim s)
        {
            s.AssignRole(this);
            mParticipants.Add(s);
        }

        /// <summary>
        /// Dereferences sInstance directly; GoToProm calls it only after its Test has passed.
        /// </summary>
        private static void AddSim(Sim sim)
        {
            sInstance.AddPerson(sim);
        }

        /// <summary>
        /// Creates the list on first use; a Sim asked twice would be added twice, which Contains
        /// tolerates.
        /// </summary>
        private void AddSimAskedToSealTheDeal(Sim sim)
        {
            if (mSimsAskedToSealTheDeal == null)
            {
                mSimsAskedToSealTheDeal = new List<SimDescription>();
            }

            mSimsAskedToSealTheDeal.Add(sim.SimDescription);
        }

        /// <summary>
        /// Picks a random school rabbit hole and returns its RabbitHoleProxy. Returns null when no
        /// school exists or the pick is not a RabbitHole.
        /// </summary>
        public static RabbitHole FindValidLocation()
        {
            ISchoolRabbitHole[] validLocations = Queries.GetObjects<ISchoolRabbitHole>();

            if (validLocations.Length > 0)
            {
                RabbitHole value = RandomUtil.GetRandomObjectFromList(validLocations) as RabbitHole;

                if (value != null)
                {
                    return value.RabbitHoleProxy as RabbitHole;
                } 
            }

            return null;
        }

        private static DaysOfTheWeek GetDayOfScheduledProm()
        {
            return SimClock.Add(SimClock.CurrentTime(), TimeUnit.Days, kNumberOfDaysForAnnouncement).DayOfWeek;
        }

        /// <summary>
        /// Also used by the debug interaction's Test.
        /// </summary>
        public static bool HasValidConditionsToThrow()
        {
            return (sInstance == null) && HasTeensInActiveHousehold();
        }

        /// <summary>
        /// Counts only teens that have an instantiated Sim.
        /// </summary>
        public static bool HasTeensInActiveHousehold()
        {
            if (Household.ActiveHousehold != null)
            {
                foreach (SimDescription member in Household.ActiveHousehold.SimDescriptions)
                {
                    if (member.Teen && (member.CreatedSim != null))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool IsGoingToProm(Sim actor)
        {
            return IsGoingToProm(actor.SimDescription);
        }

        /// <summary>
        /// True for every teen while a prom is live, whether or not the Sim will attend.
        /// </summary>
        public static bool IsGoingToProm(SimDescription actor)
        {
            if (actor.Teen && sInstance != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Narrows IsGoingToProm to prom day at or after the pickup hour, which is 17:00 onward
        /// with the defaults.
        /// </summary>
        public static bool IsHeadedToProm(Sim actor)
        {
            return IsGoingToProm(actor) && ((sInstance.IsToday() && (SimClock.HoursPassedOfDay >= (kTimeOfEventStart - kTimeForCarpoolPickup))));
        }

        /// <summary>
        /// Compares only the day of the week, not the date.
        /// </summary>
        private bool IsToday()
        {
            return mDay == SimClock.CurrentDayOfWeek;
        }

        public static void SwitchIntoPromOutfit(Sim actor)
        {
            actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToRabbitHole, OutfitCategories.Formal);
        }

        /// <summary>
        /// Tries to complete a Prom King/Queen dream, but only if the Sim has a dream manager.
        /// </summary>
        private static void HandleDreamComeTrue(Sim actor)
        {
            SleepDreamManager dreamManager = SleepDreamManager.GetSleepDreamManagerForSim(actor);

            if (dreamManager != null)
            {
                dreamManager.TryForDreamComeTrue(SleepDreamManager.DreamType.BeingPromKingQueen);
            }
        }
    }
}
