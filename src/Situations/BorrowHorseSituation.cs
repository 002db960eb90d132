/*
 * Tracks a sim's permission to ride a horse from another household, and walks the rider through
 * escalating stages until the horse is back on its home lot. Create ends any earlier borrow for
 * either sim, assigns both sims roles and starts in RiderOnHorseHomeLotOrInGroup. Lot-change
 * events, grouping-situation callbacks and daily alarms move the situation into
 * RiderOffHorseHomeLot and then RiderReturnHorse. In the last stage, repeating alarms push the
 * horse home and lower the rider's liking with the horse's household. The nested interactions ask
 * for or give permission, return or dismount the horse, and grant permission directly; each of
 * them ends in Create.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;
using ObjectPicker = Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Situations
{
    public class BorrowHorseSituation : RootSituation
    {
        /// <summary>
        /// Base localization path for this situation; LocalizeString below builds the same prefix
        /// inline and adds a colon and the entry name.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Situations/BorrowHorseSituation";

        protected virtual string LocalizeString(string name, params object[] parameters)
        {
            // For example, name "SuccessfullyReturnedHorse" resolves the key
            // "Gameplay/Situations/BorrowHorseSituation:SuccessfullyReturnedHorse".
            return Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation" + ":" + name, parameters);
        }

        public virtual string GetLocalizeKey()
        {
            return sLocalizationKey;
        }

        /// <summary>
        /// Hour of the day on the 24-hour clock; RiderOffHorseHomeLot schedules the final warning
        /// and the switch to the return stage at this hour.
        /// </summary>
        [Tunable, TunableComment("Time each day that the horse has to be returned by.")]
        private static float kHorseReturnTime = 23f;

        /// <summary>
        /// Hour of the day for the first warning; it must come before kHorseReturnTime, because the
        /// warning handler is what schedules the deadline alarm.
        /// </summary>
        [Tunable, TunableComment("Time that the TNS should show warning the player to return the horse by the tunable time.")]
        private static float kHorseReturnTNSTime = 20f;

        /// <summary>
        /// Used as both the first delay and the repeat period of RiderReturnHorse's push-home
        /// alarm.
        /// </summary>
        [Tunable, TunableComment("Time in sim minutes that a horse will be pushed to return home if not being ridden.")]
        private static float kHorseReturnHomeInterval = 30f;

        [Tunable, TunableComment("Interval in sim minutes where a sim will lose LTR with the horse's household's family members.")]
        private static float kHorseReturnLTRHitInterval = 30f;

        /// <summary>
        /// Applied once per alarm tick to each member of the horse's household. Three ticks at the
        /// default 30-minute interval cost 15 liking per member after 90 overdue minutes.
        /// </summary>
        [Tunable, TunableComment("LTR Delta per interval that the rider will receive when the horse is not returned.")]
        private static float kHorseReturnLTRDelta = -5f;

        /// <summary>
        /// Both sims are fixed for the situation's lifetime; every lookup and every stage reads
        /// them through Rider and Horse.
        /// </summary>
        private Sim mRider;
        private Sim mHorse;

        public Sim Rider
        {
            get { return mRider; }
        }

        public Sim Horse
        {
            get { return mHorse; }
        }

        /// <summary>
        /// One listener per sim, both on kEventSimMovedToLot; the fields let AddListeners and
        /// CleanUp unregister them.
        /// </summary>
        private EventListener mRiderChangedLotsListener;
        private EventListener mHorseChangedLotsListener;

        protected BorrowHorseSituation()
        { }
        /// <summary>
        /// The situation's Lot is the horse's home lot, and every "returned" check compares against
        /// it.
        /// </summary>
        protected BorrowHorseSituation(Sim rider, Sim horse)
            : base(horse.LotHome)
        {
            mRider = rider;
            mHorse = horse;

            // Passing true allows a rider-horse relationship to be created when none exists yet.
            mRider.GetRelationship(mHorse, true);

            // Both sims receive the same situation as a role, so a lookup from either sim can find
            // it.
            mRider.AssignRole(this);
            mHorse.AssignRole(this);

            AddListeners();

            // Starts in the state with no deadline; the rider only falls behind once they leave
            // this lot outside a group.
            SetState(new RiderOnHorseHomeLotOrInGroup(this));
        }

        /// <summary>
        /// Entry point for every permission path. It frees the horse if another sim is riding it,
        /// ends any borrow already held by the rider or the horse, and then builds the new
        /// situation.
        /// </summary>
        public static BorrowHorseSituation Create(Sim rider, Sim horse)
        {
            BeingRiddenPosture posture = horse.BeingRiddenPosture;
            // A horse ridden by its own future rider is left alone; only a different rider is made
            // to dismount, queued next at critical NPC priority.
            if (posture != null && posture.Rider != rider) // If the horse is occupied with something else, we need to stop them.
            {
                InteractionInstance standingTransition = posture.GetStandingTransition();
                standingTransition.SetPriority(InteractionPriorityLevel.CriticalNPCBehavior);
                horse.InteractionQueue.AddNext(standingTransition);
            }

            // clean up existing BorrowHorseSituations
            BorrowHorseSituation borrowSituation = GetBorrowHorseSituation(rider);
            // A rider or horse is kept in at most one borrow at a time, so the earlier situation
            // is exited before the new one takes its roles.
            if (borrowSituation != null)
            {
                borrowSituation.Exit();
            }

            // The horse is looked up separately because it may be borrowed by a different rider
            // than the one in the previous lookup.
            borrowSituation = GetBorrowHorseSituation(horse);
            if (borrowSituation != null)
            {
                borrowSituation.Exit();
            }

            return new BorrowHorseSituation(rider, horse);
        }

        /// <summary>
        /// Finds the borrow that simA takes part in, whether as rider or as horse.
        /// </summary>
        public static BorrowHorseSituation GetBorrowHorseSituation(Sim simA)
        {
            return GetBorrowHorseSituation(simA, null);
        }

        /// <summary>
        /// Scans simA's situation list for a BorrowHorseSituation. With simB null, the first one
        /// where simA is rider or horse wins. Otherwise the pair must match in either role order:
        /// (rider simA, horse simB) or (horse simA, rider simB). If nothing matches, the result is
        /// null.
        /// </summary>
        public static BorrowHorseSituation GetBorrowHorseSituation(Sim simA, Sim simB)
        {
            BorrowHorseSituation result = null;
            List<Situation> situations = simA.Autonomy.SituationComponent.Situations;
            foreach (Situation situation in situations)
            {
                result = situation as BorrowHorseSituation;
                if (result != null)
                {
                    if (simB == null)
                    {
                        // A BorrowHorseSituation in the list that names neither role for simA is
                        // skipped instead of returned.
                        if (result.Rider != simA && result.Horse != simA)
                        {
                            continue;
                        }
                        return result;
                    }
                    else
                    {
                        // Rider simA paired with a different horse is skipped, so a search for a
                        // specific pair never returns another borrow.
                        if (result.Rider == simA)
                        {
                            if (result.Horse != simB)
                            {
                                continue;
                            }
                            return result;
                        }
                        else if (result.Horse == simA && result.Rider == simB)
                        {
                            return result;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Riding is allowed either by shared household or by an active borrow for exactly this
        /// rider-horse pair.
        /// </summary>
        public static bool IsPermittedToRide(Sim rider, Sim horse)
        {
            if (rider.Household == horse.Household) // Household members always allowed.
            {
                return true;
            }
            if (GetBorrowHorseSituation(rider, horse) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fallback move for a horse that cannot walk home. It looks for a free spot near the
        /// mailbox on the horse's home lot and queues a teleport there. It returns false when there
        /// is no mailbox or no spot is found; otherwise it returns whether the teleport was queued.
        /// </summary>
        public static bool TryTeleportHorseHome(Sim horse)
        {
            Mailbox mailbox = Mailbox.GetMailboxOnHomeLot(horse);
            if (mailbox != null)
            {
                Vector3 kInvalidPosition = Vector3.Zero;
                Vector3 forward = Vector3.Zero;
                // The search starts at the mailbox's position and prefers empty tiles.
                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(mailbox.Position);
                fglParams.BooleanConstraints |= FindGoodLocationBooleans.PreferEmptyTiles;
                // A random start direction out of eight, 0 to 7, spreads out where horses land.
                fglParams.InitialSearchDirection = RandomUtil.GetInt(0, 7);
                // On success the chosen position is written into kInvalidPosition, which the
                // teleport then reserves as its destination.
                if (GlobalFunctions.FindGoodLocation(horse, fglParams, out kInvalidPosition, out forward))
                {
                    Terrain.TeleportMeHere teleport = Terrain.TeleportMeHere.Singleton.CreateInstance(Terrain.Singleton, horse, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false) as Terrain.TeleportMeHere;
                    teleport.SetAndReserveDestination(kInvalidPosition);
                    return horse.InteractionQueue.AddNext(teleport);
                }
            }
            return false;
        }

        /// <summary>
        /// Removes existing listeners first, so calling this again after a load does not register
        /// each sim twice.
        /// </summary>
        private void AddListeners()
        {
            RemoveListeners();
            // Both listeners share OnEventChangedLots; the sim passed as the last argument limits
            // which moves are reported.
            mRiderChangedLotsListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, OnEventChangedLots, mRider);
            mHorseChangedLotsListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, OnEventChangedLots, mHorse);
        }

        private void RemoveListeners()
        {
            if (mRiderChangedLotsListener != null)
            {
                EventTracker.RemoveListener(mRiderChangedLotsListener);
                mRiderChangedLotsListener = null;
            }

            if (mHorseChangedLotsListener != null)
            {
                EventTracker.RemoveListener(mHorseChangedLotsListener);
                mHorseChangedLotsListener = null;
            }
        }

        /// <summary>
        /// The success notice appears only when the rider had reached the overdue return stage;
        /// endings in earlier states end quietly.
        /// </summary>
        public void ShowReturnedHorseTNS()
        {
            if (Child is RiderReturnHorse) // Only show TNS about important.
            {
                Rider.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:SuccessfullyReturnedHorse", new object[] { Rider, Horse }), StyledNotification.NotificationStyle.kCelebrityUpdate, Rider.ObjectId, Horse.ObjectId);
            }
        }

        /// <summary>
        /// Ends the borrow when the horse is back on its home lot, is not being ridden by this
        /// rider, and the rider is not grouped with anyone from the horse's household. A move by
        /// either sim can trigger it.
        /// </summary>
        private ListenerAction OnEventChangedLots(Event e)
        {
            // Once the situation has exited, returning Remove drops the listener on its next
            // event.
            if (SituationExited)
            {
                return ListenerAction.Remove;
            }
            if (e.Actor == Rider || e.Actor == Horse)
            {
                if (!IsInGroupingSituationWithMemberOfHousehold(Rider, Horse) && !Horse.IsBeingRiddenBy(Rider) && Horse.LotCurrent == Lot)
                {
                    ShowReturnedHorseTNS();
                    Exit();
                }
            }
            return ListenerAction.Keep;
        }

        /// <summary>
        /// True if the rider's grouping situation includes any sim from the horse's household.
        /// While such a group exists the borrow stays in its first state.
        /// </summary>
        public static bool IsInGroupingSituationWithMemberOfHousehold(Sim rider, Sim horse)
        {
            GroupingSituation groupingSituation = rider.GetSituationOfType<GroupingSituation>();
            if (groupingSituation != null)
            {
                Household householdToCheck = horse.Household;
                foreach (Sim sim in groupingSituation.Participants)
                {
                    if (sim.Household == householdToCheck)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called when the rider joins a group. Every horse in the leader's household that the
        /// rider is currently borrowing puts its situation back into the first state,
        /// RiderOnHorseHomeLotOrInGroup.
        /// </summary>
        public static void OnAddedToGroupingSituation(Sim rider, Sim leader)
        {
            List<Sim> horsesToCheck = leader.Household.GetSimsOfType(CASAGSAvailabilityFlags.Horse);
            if (horsesToCheck.Count > 0)
            {
                foreach (Sim horse in horsesToCheck)
                {
                    BorrowHorseSituation borrowHorseSituation = BorrowHorseSituation.GetBorrowHorseSituation(rider, horse);
                    if (borrowHorseSituation != null)
                    {
                        borrowHorseSituation.SetState(new RiderOnHorseHomeLotOrInGroup(borrowHorseSituation));
                    }
                }
            }
        }

        /// <summary>
        /// Called when the rider leaves a group. If the rider's borrow concerns a horse from the
        /// leader's household, an NPC rider's borrow ends, while a non-NPC rider enters the
        /// warning-and-deadline stage.
        /// </summary>
        public static void OnRemovedFromGroupingSituation(Sim rider, Sim leader)
        {
            Household householdToCheck = leader.Household;
            // A leader without a household is looked up as a ghost, and the household from their
            // grave is used instead.
            if (householdToCheck == null)
            {
                Urnstone ghostGrave = Urnstone.FindGhostsGrave(leader);
                if (ghostGrave != null)
                {
                    householdToCheck = ghostGrave.OriginalHousehold;
                }
            }

            if (householdToCheck != null)
            {
                // Only the rider's first borrow is checked, and it must belong to the leader's
                // household.
                BorrowHorseSituation borrowHorseSituation = BorrowHorseSituation.GetBorrowHorseSituation(rider);
                if (borrowHorseSituation != null && borrowHorseSituation.Horse.Household == householdToCheck)
                {
                    if (rider.IsNPC)
                    {
                        borrowHorseSituation.Exit();
                    }
                    else
                    {
                        borrowHorseSituation.SetState(new RiderOffHorseHomeLot(borrowHorseSituation));
                    }
                }
            }
        }

        /// <summary>
        /// Called when the rider dismounts. It acts only when the horse is standing on its home lot
        /// at that moment.
        /// </summary>
        public static void OnExitRidingPosture(Sim rider, Sim horse)
        {
            BorrowHorseSituation borrowHorseSituation = BorrowHorseSituation.GetBorrowHorseSituation(rider, horse);
            if (borrowHorseSituation != null && horse.LotCurrent == borrowHorseSituation.Lot)
            {
                // Dismounting at home before the deadline resets the borrow to its first state;
                // dismounting at home during the return stage counts as returning the horse.
                if (borrowHorseSituation.Child is RiderOffHorseHomeLot)
                {
                    borrowHorseSituation.SetState(new RiderOnHorseHomeLotOrInGroup(borrowHorseSituation));
                }
                else if (borrowHorseSituation.Child is RiderReturnHorse)
                {
                    borrowHorseSituation.ShowReturnedHorseTNS();
                    borrowHorseSituation.Exit();
                }
            }
        }

        /// <summary>
        /// Removes the Rustlin buff that the return stage adds, then the lot listeners and both
        /// roles, before the base cleanup.
        /// </summary>
        protected override void CleanUp()
        {
            if (mRider.BuffManager.HasElement(BuffNames.Rustlin))
            {
                mRider.BuffManager.RemoveElement(BuffNames.Rustlin);
            }

            EventTracker.RemoveListener(mRiderChangedLotsListener);
            EventTracker.RemoveListener(mHorseChangedLotsListener);

            mRider.RemoveRole(this);
            mHorse.RemoveRole(this);

            base.CleanUp();
        }

        /// <summary>
        /// If either participant is deleted, the borrow cannot continue, so it ends.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (participant == Rider || participant == Horse)
            {
                Exit();
            }
        }

        /// <summary>
        /// Blocks the horse's age-up only while the borrow is active; the rider may age up as
        /// usual.
        /// </summary>
        public override bool CanSimAgeUp(Sim s)
        {
            if (s == Horse) // The horse can't age up.
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Listeners are registered only in the constructor and here, so a loaded situation gets
        /// them back at this point.
        /// </summary>
        public override void PostLoad()
        {
            base.PostLoad();
            AddListeners();
        }

        /// <summary>
        /// First state: the rider is on the horse's home lot or grouped with its household. It
        /// watches the rider's lot changes and moves to RiderOffHorseHomeLot once the rider leaves
        /// without such a group.
        /// </summary>
        public class RiderOnHorseHomeLotOrInGroup : ChildSituation<BorrowHorseSituation>
        {
            private EventListener mRiderChangedLotsListener;

            protected RiderOnHorseHomeLotOrInGroup()
            { }
            public RiderOnHorseHomeLotOrInGroup(BorrowHorseSituation parent)
                : base(parent)
            { }

            /// <summary>
            /// Init and PostLoad both register the listener; CleanUp removes it.
            /// </summary>
            public override void Init(BorrowHorseSituation parent)
            {
                AddListener();
            }

            protected override void CleanUp()
            {
                RemoveListener();
                base.CleanUp();
            }

            public override void PostLoad()
            {
                base.PostLoad();
                AddListener();
            }

            private void AddListener()
            {
                RemoveListener();
                mRiderChangedLotsListener = EventTracker.AddListener(EventTypeId.kEventSimMovedToLot, OnRiderChangedLots, Parent.Rider);
            }

            private void RemoveListener()
            {
                if (mRiderChangedLotsListener != null)
                {
                    EventTracker.RemoveListener(mRiderChangedLotsListener);
                    mRiderChangedLotsListener = null;
                }
            }

            /// <summary>
            /// A rider who changes lots while grouped with a member of the horse's household stays
            /// in this state.
            /// </summary>
            private ListenerAction OnRiderChangedLots(Event e)
            {
                if (SituationExited)
                {
                    return ListenerAction.Remove;
                }
                if (e.Actor == Parent.Rider)
                {
                    if (!IsInGroupingSituationWithMemberOfHousehold(Parent.Rider, Parent.Horse) && Parent.Rider.LotCurrent != Lot)
                    {
                        Parent.SetState(new RiderOffHorseHomeLot(Parent));
                    }
                }
                return ListenerAction.Keep;
            }
        }

        /// <summary>
        /// Second state: the rider is away with the horse. It offers ReturnHorse and uses daily
        /// alarms, first at kHorseReturnTNSTime to warn and then at kHorseReturnTime to escalate.
        /// </summary>
        public class RiderOffHorseHomeLot : ChildSituation<BorrowHorseSituation>
        {
            /// <summary>
            /// Holds either the warning alarm or the deadline alarm, never both; CleanUp removes
            /// whichever one is stored.
            /// </summary>
            private AlarmHandle mReturnHorseAlarm = AlarmHandle.kInvalidHandle;

            protected RiderOffHorseHomeLot()
            { }
            public RiderOffHorseHomeLot(BorrowHorseSituation parent)
                : base(parent)
            { }

            public override void Init(BorrowHorseSituation parent)
            {
                // Gives the rider a ReturnHorse interaction on the horse while this state lasts.
                AddSituationSpecificInteraction(Parent.Horse, Parent.Rider, ReturnHorse.Singleton, null, null, null, "Sims3.Gameplay.Situations.BorrowHorseSituation+ReturnHorse+Definition");

                // Leaving after the warning hour shows the warning at once. For example, leaving
                // at 21:30 warns immediately and sets the 23:00 deadline, while leaving at 10:00
                // waits for the 20:00 alarm.
                if (SimClock.Hours24 > BorrowHorseSituation.kHorseReturnTNSTime)
                {
                    ShowWarningTNS();
                }
                else
                {
                    mReturnHorseAlarm = AlarmManager.AddAlarmDay(BorrowHorseSituation.kHorseReturnTNSTime, DaysOfTheWeek.All, ShowWarningTNS, "", AlarmType.AlwaysPersisted, Parent.Rider);
                }
            }

            /// <summary>
            /// Runs from Init or from the warning alarm. It removes the stored alarm, since an
            /// AddAlarmDay alarm set for all days would fire again each day, and replaces it with
            /// the deadline alarm.
            /// </summary>
            private void ShowWarningTNS()
            {
                AlarmManager.RemoveAlarm(mReturnHorseAlarm);

                Parent.Rider.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:ReturnHorseWarningTNS", Parent.Rider, Parent.Horse, BorrowHorseSituation.kHorseReturnTime), StyledNotification.NotificationStyle.kSystemMessage, Parent.Rider.ObjectId, Parent.Horse.ObjectId);
                mReturnHorseAlarm = AlarmManager.AddAlarmDay(BorrowHorseSituation.kHorseReturnTime, DaysOfTheWeek.All, TriggerReturnHorseStage, "", AlarmType.AlwaysPersisted, Parent.Rider);
            }

            /// <summary>
            /// Deadline reached: shows the final notice and escalates the borrow to the overdue
            /// return stage.
            /// </summary>
            private void TriggerReturnHorseStage()
            {
                Parent.Rider.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:ReturnHorseFinalWarningTNS", Parent.Rider, Parent.Horse, BorrowHorseSituation.kHorseReturnTime), StyledNotification.NotificationStyle.kSystemMessage, Parent.Rider.ObjectId, Parent.Horse.ObjectId);
                Parent.SetState(new RiderReturnHorse(Parent));
            }

            protected override void CleanUp()
            {
                if (mReturnHorseAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mReturnHorseAlarm);
                    mReturnHorseAlarm = AlarmHandle.kInvalidHandle;
                }
                base.CleanUp();
            }
        }

        /// <summary>
        /// Overdue state. It keeps ReturnHorse available, and two repeating alarms push the horse
        /// home and apply the liking penalty and Rustlin buff until the borrow ends.
        /// </summary>
        private class RiderReturnHorse : ChildSituation<BorrowHorseSituation>
        {
            private AlarmHandle mHorseReturnHomeAlarm = AlarmHandle.kInvalidHandle;
            private AlarmHandle mHorseHouseholdLTRAlarm = AlarmHandle.kInvalidHandle;

            protected RiderReturnHorse()
            { }
            public RiderReturnHorse(BorrowHorseSituation parent)
                : base(parent)
            { }

            public override void Init(BorrowHorseSituation parent)
            {
                AddSituationSpecificInteraction(Parent.Horse, Parent.Rider, ReturnHorse.Singleton, null, null, null, "Sims3.Gameplay.Situations.BorrowHorseSituation+ReturnHorse+Definition");
                // The first tick comes one interval after entering this state, then one every
                // interval, 30 sim minutes by default.
                mHorseReturnHomeAlarm = AlarmManager.AddAlarmRepeating(BorrowHorseSituation.kHorseReturnHomeInterval, TimeUnit.Minutes, PushReturnHome, BorrowHorseSituation.kHorseReturnHomeInterval, TimeUnit.Minutes, "Push Horse Return Home Alarm", AlarmType.AlwaysPersisted, Parent.Rider);
                mHorseHouseholdLTRAlarm = AlarmManager.AddAlarmRepeating(BorrowHorseSituation.kHorseReturnLTRHitInterval, TimeUnit.Minutes, HandleHouseholdLTRHit, BorrowHorseSituation.kHorseReturnLTRHitInterval, TimeUnit.Minutes, "Handle Horse Household LTR hit", AlarmType.AlwaysPersisted, Parent.Rider);
            }

            protected override void CleanUp()
            {
                if (mHorseReturnHomeAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mHorseReturnHomeAlarm);
                    mHorseReturnHomeAlarm = AlarmHandle.kInvalidHandle;
                }

                if (mHorseHouseholdLTRAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mHorseHouseholdLTRAlarm);
                    mHorseHouseholdLTRAlarm = AlarmHandle.kInvalidHandle;
                }

                base.CleanUp();
            }

            /// <summary>
            /// A horse in motive distress is teleported home. A standing horse is sent home at high
            /// priority. In any other posture, such as being ridden, nothing is done this tick.
            /// </summary>
            private void PushReturnHome()
            {
                if (Parent.Horse.Motives.InMotiveDistress)
                {
                    TryTeleportHorseHome(Parent.Horse);
                }
                else if (Parent.Horse.Posture is Sim.StandingPosture)
                {
                    Sim.MakeSimGoHome(Parent.Horse, false, new InteractionPriority(InteractionPriorityLevel.High));
                }
            }

            /// <summary>
            /// Every member of the horse's household, including the horse itself, loses
            /// kHorseReturnLTRDelta liking with the rider, and Rustlin is added to the rider on
            /// each tick.
            /// </summary>
            private void HandleHouseholdLTRHit()
            {
                foreach (Sim sim in Parent.Horse.Household.Sims)
                {
                    Relationship relationship = Parent.Rider.GetRelationship(sim, true);
                    relationship.LTR.UpdateLiking(BorrowHorseSituation.kHorseReturnLTRDelta);
                }
                Parent.Rider.BuffManager.AddElement(BuffNames.Rustlin, Origin.FromNotReturningHorse);
            }
        }

        /// <summary>
        /// Rider-initiated request. The rider targets the horse, and the closest eligible owner in
        /// the horse's household is found. The rider then continues into a social ask directed at
        /// that owner.
        /// </summary>
        public sealed class AskForPermissionToRideHorse : Interaction<Sim, Sim>, ICannotStartInPool
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Fails without acting when no teen-or-older household member shares the horse's
                // lot.
                Sim householdMember = GetClosestSimInHorseHousehold(Actor, Target);
                if (householdMember == null)
                {
                    return false;
                }

                // The new interaction targets the household member. Setting Horse in advance lets
                // its Run skip the picker.
                AskSimForPermissionToRideHorse askForPermission = AskSimForPermissionToRideHorse.Singleton.CreateInstance(householdMember, Actor, GetPriority(), Autonomous, CancellableByPlayer) as AskSimForPermissionToRideHorse;
                askForPermission.Horse = Target;
                return Actor.InteractionQueue.TryPushAsContinuation(this, askForPermission);
            }

            /// <summary>
            /// Uses squared distance, which ranks sims the same as true distance. It returns null
            /// when the horse's household has no teen or older sim on the horse's current lot.
            /// </summary>
            private static Sim GetClosestSimInHorseHousehold(Sim rider, Sim horse)
            {
                Sim closest = null;
                float closestDistance = float.MaxValue;
                foreach (Sim householdMember in horse.Household.Sims)
                {
                    if (householdMember.LotCurrent == horse.LotCurrent && householdMember.SimDescription.TeenOrAbove)
                    {
                        float distance = rider.GetDistanceToObjectSquared(householdMember);
                        if (distance < closestDistance)
                        {
                            closest = householdMember;
                            closestDistance = distance;
                        }
                    }
                }
                return closest;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, AskForPermissionToRideHorse>
            {
                /// <summary>
                /// The checks run in order. Hidden failures come first: not an adult horse, already
                /// permitted, a wild horse topic, not standing, or no household or a special one.
                /// Greyed-out failures with tooltips follow: an untrained horse, Rustlin, an active
                /// borrow, or no one to ask.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsHorse || target.IsFoal)
                    {
                        return false;
                    }

                    if (IsPermittedToRide(a, target))
                    {
                        return false;
                    }

                    if (target.SocialComponent.HasActiveTopic("Wild Horse"))
                    {
                        return false;
                    }

                    if (!(target.Posture is Sim.StandingPosture))
                    {
                        return false;
                    }

                    Household petHousheld = target.Household;
                    if (petHousheld == null || petHousheld.IsSpecialHousehold)
                    {
                        return false;
                    }

                    if (target.HasTrait(TraitNames.UntrainedHorse))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:UntrainedHorse", target));
                        return false;
                    }

                    // A rider under Rustlin is greyed out with the same tooltip as the case where
                    // no one is around to ask.
                    if (a.BuffManager.HasElement(BuffNames.Rustlin))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:NoSimsAroundToAsk", a));
                        return false;
                    }

                    BorrowHorseSituation borrowHorseSituation = BorrowHorseSituation.GetBorrowHorseSituation(a);
                    if (borrowHorseSituation != null)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:AlreadyBorrowingAHorse", borrowHorseSituation.Rider, borrowHorseSituation.Horse));
                        return false;
                    }

                    if (GetClosestSimInHorseHousehold(a, target) == null)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:NoSimsAroundToAsk", a));
                        return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Social ask from the rider to an owner. Permission depends on the rider's liking with
        /// that owner, and on success the borrow is created and the rider mounts.
        /// </summary>
        public sealed class AskSimForPermissionToRideHorse : SocialInteraction, ICannotStartInPool
        {
            /// <summary>
            /// With the default of 0, a liking of exactly 0 is granted and -1 is denied.
            /// </summary>
            [Tunable, TunableComment("The LTR threshold the initiating sim has to have with the family member to be able to ride the horse.")]
            private static float kLTRThresholdToGivePermission = 0f;

            public Sim Horse;

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // When the interaction comes from the pie menu rather than
                // AskForPermissionToRideHorse, the horse comes from the picker.
                if (Horse == null)
                {
                    Horse = GetSelectedObject() as Sim;
                }

                if (!SafeToSync())
                {
                    return false;
                }

                if (!BeginSocialInteraction(new SocialInteractionB.NoAgeOrClosedVenueCheckDefinition(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation/AskSimForPermissionToRideHorse:SocialInteractionBName", new object[0]), false), true, true))
                {
                    return false;
                }
                EnterStateMachine("social_askFor", "Enter", new string[] { "x", "y" });
                AnimateJoinSims("AskFor");

                bool wasGranted = false;

                // Passing true allows a missing relationship to be created, so a first meeting
                // compares a fresh liking value.
                Relationship relationship = Actor.GetRelationship(Target, true);
                if (relationship.CurrentLTRLiking >= kLTRThresholdToGivePermission)
                {
                    AnimateSim("Friendly");
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:PermissionToRideGranted", new object[] { Actor, Target, Horse }), StyledNotification.NotificationStyle.kGameMessagePositive, Target.ObjectId);

                    BorrowHorseSituation.Create(Actor, Horse);

                    wasGranted = true;
                }
                else
                {
                    AnimateSim("Bad");
                    Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:PermissionToRideDenied", new object[] { Actor, Target, Horse }), StyledNotification.NotificationStyle.kGameMessageNegative, Target.ObjectId);
                }

                // Synchronization with the owner is cleared before any mount is queued, so the
                // mount is not tied to the social.
                Actor.ClearSynchronizationData();

                if (wasGranted)
                {
                    InteractionInstance mountInteraction = Sim.Mount.Singleton.CreateInstance(Horse, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    Actor.InteractionQueue.TryPushAsContinuation(this, mountInteraction);
                }
                // Returns true whether or not permission was granted; a refusal still counts as a
                // completed social.
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, AskSimForPermissionToRideHorse>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Shows only for adult-enough owners, outside pools, and when at least one of
                    // the owner's horses is rideable by the actor here and now.
                    if (target.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }

                    if (a.Posture is SwimmingInPool || target.Posture is SwimmingInPool)
                    {
                        return false;
                    }

                    // Here a is the rider and target is the owner, matching GetHorsesToRide's
                    // order of rider, then owner.
                    if (BorrowHorseSituation.GivePermissionToRideHorse.GetHorsesToRide(a, target).Count == 0)
                    {
                        return false;
                    }

                    BorrowHorseSituation borrowHorseSituation = BorrowHorseSituation.GetBorrowHorseSituation(a);
                    if (borrowHorseSituation != null)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation:AlreadyBorrowingAHorse", borrowHorseSituation.Rider, borrowHorseSituation.Horse));
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Lists the eligible horses for a single choice; with none, the picker receives
                /// nulls and zero rows.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    List<Sim> horsesToRide = BorrowHorseSituation.GivePermissionToRideHorse.GetHorsesToRide(parameters.Actor as Sim, parameters.Target as Sim);
                    if (horsesToRide.Count > 0)
                    {
                        NumSelectableRows = 1;
                        PopulateSimPicker(ref parameters, out listObjs, out headers, horsesToRide, false);
                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Owner-initiated offer to an NPC. The chosen horse is lent, the owner and rider are
        /// grouped, and the rider is queued to mount.
        /// </summary>
        public sealed class GivePermissionToRideHorse : SocialInteraction, ICannotStartInPool
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Horses from the owner's household that are trained, on the rider's lot, standing,
            /// not pregnant, and not already rideable by this rider. Household horses and horses
            /// with an active borrow are excluded through IsPermittedToRide.
            /// </summary>
            public static List<Sim> GetHorsesToRide(Sim rider, Sim owner)
            {
                List<Sim> result = new List<Sim>();
                foreach (Sim sim in owner.Household.GetSimsOfType(CASAGSAvailabilityFlags.Horse))
                {
                    if (!sim.HasTrait(TraitNames.UntrainedHorse) && rider.LotCurrent == sim.LotCurrent && sim.Posture is Sim.StandingPosture && !BorrowHorseSituation.IsPermittedToRide(rider, sim) && !sim.SimDescription.IsPregnant)
                    {
                        result.Add(sim);
                    }
                }
                return result;
            }

            protected override bool Run()
            {
                Sim horse = GetSelectedObject() as Sim;
                if (horse == null)
                {
                    return false;
                }

                if (!SafeToSync())
                {
                    return false;
                }
                if (!base.BeginSocialInteraction(new SocialInteractionB.NoAgeOrClosedVenueCheckDefinition(Localization.LocalizeString("Gameplay/Situations/BorrowHorseSituation/GivePermissionToRideHorse:SocialInteractionBName", new object[0]), false), true, true))
                {
                    return false;
                }
                base.EnterStateMachine("social_askFor", "Enter", new string[] { "x", "y" });
                base.AnimateJoinSims("AskFor");
                AnimateSim("Friendly");

                // The target becomes the rider. Create runs before grouping, so the situation
                // already exists when the grouping callbacks check for it.
                BorrowHorseSituation.Create(Target, horse);

                Actor.ClearSynchronizationData();
                // Grouping the owner with the rider keeps the borrow in its first state while the
                // two travel together.
                GroupingSituation.StartGroupingSituation(Actor, Target, false);
                InteractionInstance mount = Sim.Mount.Singleton.CreateInstance(horse, Target, GetPriority(), Autonomous, CancellableByPlayer);
                // The mount goes on the rider's own queue with AddNext, because the rider is not
                // the actor of this interaction.
                Target.InteractionQueue.AddNext(mount);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, GivePermissionToRideHorse>
            {
                /// <summary>
                /// Hides the offer unless the target is an NPC, older than a child, not swimming,
                /// not a service sim, and not an imaginary friend that isn't real. At least one of
                /// the actor's horses must also be rideable by the target.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsNPC || target.SimDescription.ChildOrBelow)
                    {
                        return false;
                    }
                    if (a.Posture is SwimmingInPool || target.Posture is SwimmingInPool)
                    {
                        return false;
                    }
                    if (target.Service != null)
                    {
                        return false;
                    }
                    OccultImaginaryFriend imaginaryFriend;
                    if (OccultImaginaryFriend.TryGetOccultFromSim(target, out imaginaryFriend) && !imaginaryFriend.IsReal)
                    {
                        return false;
                    }

                    // The arguments are swapped relative to the ask: the target is the rider and a
                    // is the owner.
                    if (GetHorsesToRide(target, a).Count == 0)
                    {
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Builds the horse list with the target as rider and the actor as owner, matching
                /// Test.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
                {
                    List<Sim> horsesToRide = BorrowHorseSituation.GivePermissionToRideHorse.GetHorsesToRide(parameters.Target as Sim, parameters.Actor as Sim);
                    if (horsesToRide.Count > 0)
                    {
                        NumSelectableRows = 1;
                        PopulateSimPicker(ref parameters, out listObjs, out headers, horsesToRide, false);
                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Rider's interaction on the horse. Both sims travel to the horse's home lot, and the
        /// borrow ends when the rider then dismounts there.
        /// </summary>
        private sealed class ReturnHorse : MountedInteraction
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if(!StartMountedSync())
                {
                    return false;
                }

                Sim syncTarget = GetSyncTarget();
                // The route is built for the sync target and planned to its home lot; on planning
                // or routing failure the actor plays the route-failure reaction and the
                // interaction fails.
                Route route = syncTarget.CreateRoute();
                route.ExecutionFromNonSimTaskIsSafe = true;
                syncTarget.LotHome.PlanToLotEx(route);
                route.DoRouteFail = false;
                if (!route.PlanResult.Succeeded() || !syncTarget.DoRoute(route))
                {
                    Actor.PlayRouteFailure();
                    return false;
                }

                // The entry and exit steps run with no waiting between them; commodity updates
                // start and end immediately.
                StandardEntry(false);
                BeginCommodityUpdates();
                EndCommodityUpdates(true);
                StandardExit(false, false);

                // Completes only if the rider arrived on the home lot while still mounted. The
                // dismount cannot be cancelled by the player, and the borrow ends only if that
                // dismount was pushed.
                if (Actor.LotCurrent == syncTarget.LotHome && Actor.IsInRidingPosture)
                {
                    InteractionInstance standingTransition = Actor.Posture.GetStandingTransition();
                    standingTransition.SetPriority(InteractionPriorityLevel.CriticalNPCBehavior);
                    standingTransition.CancellableByPlayer = false;
                    if (Actor.InteractionQueue.TryPushAsContinuation(this, standingTransition))
                    {
                        BorrowHorseSituation borrowHorseSituation = BorrowHorseSituation.GetBorrowHorseSituation(Actor, syncTarget);
                        if (borrowHorseSituation != null)
                        {
                            // The notice shows only if the borrow was in the overdue stage;
                            // earlier stages end quietly.
                            borrowHorseSituation.ShowReturnedHorseTNS();
                            borrowHorseSituation.Exit();
                        }
                    }
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, ReturnHorse>
            {
                /// <summary>
                /// Greyed out only while the target sleeps; availability is otherwise controlled by
                /// the states that add this interaction.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.IsSleeping)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Lets a member of the rider's household make an NPC target with a riding posture get
        /// down, queued next at high priority.
        /// </summary>
        public sealed class AskToDismount : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                RidingPosture ridingPosture = Target.RidingPosture;
                if (ridingPosture != null)
                {
                    InteractionInstance standingTransition = ridingPosture.GetStandingTransition();
                    standingTransition.SetPriority(InteractionPriorityLevel.High);
                    Target.InteractionQueue.AddNext(standingTransition);
                }
                return true;
            }

            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, AskToDismount>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!target.IsNPC)
                    {
                        return false;
                    }

                    RidingPosture ridingPosture = target.RidingPosture;
                    if (ridingPosture == null)
                    {
                        return false;
                    }

                    // The posture's container must be a sim from the actor's household; otherwise
                    // the option is hidden.
                    Sim rider = ridingPosture.Container as Sim;
                    if (rider == null || rider.Household != a.Household)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Direct grant with no social. It ends the actor's current borrow and makes the actor the
        /// borrower of the target horse.
        /// </summary>
        public sealed class GrantPermissionToRide : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                BorrowHorseSituation borrowHorseSituation = BorrowHorseSituation.GetBorrowHorseSituation(Actor);
                if (borrowHorseSituation != null)
                {
                    borrowHorseSituation.Exit();
                }

                BorrowHorseSituation.Create(Actor, Target);
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, GrantPermissionToRide>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/ActorSystems/RidingPermissions:GrantPermissionToRide", new object[] { actor });
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to a human actor from another household than the target, an
                    // adult horse.
                    if (a.Household == target.Household)
                    {
                        return false;
                    }

                    if (!a.IsHuman)
                    {
                        return false;
                    }

                    if (!target.IsHorse || target.IsFoal)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
    }
}
