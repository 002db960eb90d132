/*
 * Runs a wedding as a root situation that moves through a chain of child states. The constructor
 * assigns roles, registers event listeners and picks a start: with a wedding arch it goes to
 * RouteToWeddingArch, otherwise it goes through CallOut to GatherRound. Both paths reach
 * ExchangeRings. From there the ceremony moves either to AfterCeremony, with an optional
 * HaveWeddingCake step, or to WeddingCanceled. The child states share the parent's RingGiver,
 * RingReceiver, Audience, WeddingArch and WeddingCake fields through Parent, and each state
 * removes its own alarms in its CleanUp. The two EventTracker listeners are re-registered in
 * PostLoad and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// The static tunables below set timing and spacing for the child states. The hour values
    /// become AlarmManager delays with TimeUnit.Hours, so a value of 2 means two sim hours.
    /// </summary>
    public class WeddingCeremony : RootSituation
    {
        // Units in hours
        [Tunable]
        [TunableComment("How long to wait (in hours) until guests are gathered around (before proceeding anyway)")]
        static float sWaitUntilGatheredRound = 2;

        /// <summary>
        /// ExchangeRings reads this for its impatience alarm. When that alarm fires, the ceremony
        /// moves to WeddingCanceled with no jilter.
        /// </summary>
        [Tunable]
        [TunableComment("How long to wait (in hours) before the exchange of rings before getting impatient and giving up")]
        static float sWaitBeforeImpatienceAtNoRingsExchanged = 1;

        /// <summary>
        /// AfterCeremony waits this long, while guests throw rice, before it looks for a wedding
        /// cake.
        /// </summary>
        [Tunable]
        [TunableComment("How long to applause (in hours) after the exchange of rings ")]
        static float sApplauseTimeAfterCeremony = 1;

        /// <summary>
        /// After a cancellation, WeddingCanceled waits this long before it exits.
        /// </summary>
        [Tunable]
        [TunableComment("How long to wait (in hours) after wedding cancelation before going off")]
        static float sWaitTimeAfterWeddingCanceled = 1;

        // Units in meters
        [Tunable]
        [TunableComment("Min distance (in meters) between the audience and the happy couple")]
        static float sMinDistanceBetweenAudienceAndCouple = 4;

        /// <summary>
        /// This is the upper bound paired with the minimum above. In this file it is read only
        /// through MaxDistanceBetweenAudienceAndCouple.
        /// </summary>
        [Tunable]
        [TunableComment("Min distance (in meters) between the audience and the happy couple")]
        static float sMaxDistanceBetweenAudienceAndCouple = 20;

        // Units in radians
        [Tunable]
        [TunableComment("Cone in front of Wedding Arch for audience to stand if there is a wedding arch")]
        static float sWeddingArchConeAngle = 2.3561945f;

        // Elements for reactions
        private static string[] sReactionTypes = new string[] { "HappyCry", "Watch", "HappyLook", "Cry" };
        /// <summary>
        /// If the attendee has any one of these traits, ChooseReactionForAttendee always returns
        /// "HappyCry" instead of a random pick.
        /// </summary>
        private static TraitNames[] mCryingTraits = new TraitNames[] { TraitNames.OverEmotional, TraitNames.Neurotic, TraitNames.FamilyOriented };

        [Tunable]
        [TunableComment("Range: float 0 - x. Delay range for starting animations. This number will determine the range of waiting for wedding seated reactions to start.")]
        public static readonly float sWeddingReactionDelayRange = 3.0f;
        [Tunable]
        [TunableComment("Range: float 0 - 1 . Random Chance for looped animations to stop and go to an idle animation for a single loop")]
        public static readonly float sChanceToPlayIdle = 0.2f;

        /// <summary>
        /// RouteToWeddingArch reads this directly. It is the wait after both partners reach the
        /// arch, used only when at least one guest was sent to a seat.
        /// </summary>
        [Tunable]
        [TunableComment("How long to wait (in sim hours) to wait for guests under wedding arch, before proceding anyways)")]
        private static float sWaitForGuestsUnderWeddingArch = 0.65f;

        [Tunable]
        [TunableComment("Range:  0 - 3  Description: Days of PTO given after wedding ceremony or wedding.")]
        private static int sDaysOffAfterWedding = 2;

        /// <summary>
        /// These read-only accessors expose the private tunables. This file reads the fields
        /// directly instead.
        /// </summary>
        public static float WaitUntilGatheredRound
        {
            get { return sWaitUntilGatheredRound; }
        }
        public static float MinDistanceBetweenAudienceAndCouple
        {
            get { return sMinDistanceBetweenAudienceAndCouple; }
        }

        public static float MaxDistanceBetweenAudienceAndCouple
        {
            get { return sMaxDistanceBetweenAudienceAndCouple; }
        }

        public static float WeddingArchConeAngle
        {
            get { return sWeddingArchConeAngle; }
        }

        public static float WaitForGuestsUnderWeddingArch
        {
            get { return sWaitForGuestsUnderWeddingArch; }
        }

        public static int DaysOffAfterWedding
        {
            get { return sDaysOffAfterWedding; }
        }


        /// <summary>
        /// Both partner fields hold the value returned by AssignRole, not the argument passed in.
        /// They are readonly, so no state can swap the couple.
        /// </summary>
        public readonly Sim RingGiver;
        public readonly Sim RingReceiver;
        /// <summary>
        /// This holds the caller's list itself, not a copy. Removals made by OnParticipantDeleted
        /// are therefore seen by anyone else holding that list.
        /// </summary>
        public readonly List<Sim> Audience;
        /// <summary>
        /// OnArchDisposed sets this to null, so the states and CleanUp check it before each use.
        /// AfterCeremony fills WeddingCake just before HaveWeddingCake runs.
        /// </summary>
        public IWeddingArch WeddingArch;
        public IWeddingCake WeddingCake;

        /// <summary>
        /// Both fields hold EventTracker registrations. Dispose removes each one and sets it to
        /// null, so a second Dispose call does nothing.
        /// </summary>
        [Persistable(false)]
        private EventListener mListenerArchDisposed;
        [Persistable(false)]
        private EventListener mListenerSimDied;

        public WeddingCeremony()
        { }

        /// <summary>
        /// Every participant gets this situation's role. Only the partners' topic is set to
        /// "Wedding"; the audience members keep their existing references while their role is
        /// assigned.
        /// </summary>
        public WeddingCeremony(Sim ringGiver, Sim ringReceiver, List<Sim> audience, Lot lot, IWeddingArch preferredWeddingArch)
            : base(lot)
        {
            RingGiver = ringGiver.AssignRole(this);
            RingReceiver = ringReceiver.AssignRole(this);
            Audience = audience;
            foreach (Sim participant in audience)
                participant.AssignRole(this);

            ActiveTopic.AddToSim(RingGiver, "Wedding");
            ActiveTopic.AddToSim(RingReceiver, "Wedding");

            mListenerSimDied = EventTracker.AddListener(EventTypeId.kSelectableSimDied, new ProcessEventDelegate(OnSimDied));

            // A preferred arch wins. The lot search runs only when none was passed, because of the
            // short-circuit ||. The disposal listener is filtered to this arch object, so other
            // disposed objects do not call OnArchDisposed.
            WeddingArch = preferredWeddingArch;
            // If we didn't find a wedding arch, use current lot instead (e.g. player homelots)
            if (WeddingArch != null || TryFindWeddingArchInLot(RingGiver, RingGiver.LotCurrent, out WeddingArch))
            {
                mListenerArchDisposed = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, new ProcessEventDelegate(OnArchDisposed),
                    null, WeddingArch as GameObject);
                SetState(new RouteToWeddingArch(this));
            }
            else
            {
                // With no arch, the ceremony skips routing and starts by calling the guests over.
                SetState(new CallOut(this));
            }
        }

        public override void PostLoad()
        {
            // Base state is restored first, so the listeners below are registered against a fully
            // loaded situation.
            base.PostLoad();

            // Event listeners are not saved (Persistable false), so after a load they are
            // registered again. The arch listener is only needed while an arch is still set.
            if (mListenerArchDisposed == null && WeddingArch != null)
                mListenerArchDisposed = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, new ProcessEventDelegate(OnArchDisposed),
                null, WeddingArch as GameObject);

            if (mListenerSimDied == null)
                mListenerSimDied = EventTracker.AddListener(EventTypeId.kSelectableSimDied, new ProcessEventDelegate(OnSimDied));
        }

        /// <summary>
        /// Listeners are removed before base.Dispose, so no arch or death event can reach a
        /// half-disposed ceremony.
        /// </summary>
        public override void Dispose()
        {
            if (mListenerArchDisposed != null)
            {
                EventTracker.RemoveListener(mListenerArchDisposed);
                mListenerArchDisposed = null;
            }

            if (mListenerSimDied != null)
            {
                EventTracker.RemoveListener(mListenerSimDied);
                mListenerSimDied = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Clearing WeddingArch makes later steps skip arch work: petals, seated reactions and arch
        /// cleanup. Removing the listener after the first disposal keeps the callback from running
        /// again. During game shutdown the field and the listener are both left as they are.
        /// </summary>
        private EventSystem.ListenerAction OnArchDisposed(Event e)
        {
            if (!GameStates.IsGameShuttingDown)
            {
                WeddingArch = null;
                return ListenerAction.Remove;
            }
            else
                return ListenerAction.Keep;
        }

        /// <summary>
        /// Only the death of a partner ends the ceremony. Audience deaths leave the listener in
        /// place.
        /// </summary>
        private EventSystem.ListenerAction OnSimDied(Event e)
        {
            if (e.Actor == RingGiver || e.Actor == RingReceiver)
            {
                Exit();
                return ListenerAction.Remove;
            }
            else
                return ListenerAction.Keep;
        }

        /// <summary>
        /// The buff depends on the sexes of both sims. For example, a male parent of a female child
        /// gets FatherOfTheBride. RingsExchanged calls this with each partner as the child, and
        /// CancelWeddingBuffs undoes it with the same choice.
        /// </summary>
        public static void GiveWeddingBuffs(Sim parent, Sim child)
        {
            if (parent.IsFemale)
            {
                if (child.IsFemale)
                    parent.BuffManager.AddElement(BuffNames.MotherOfTheBride, Origin.FromWedding);
                else
                    parent.BuffManager.AddElement(BuffNames.MotherOfTheGroom, Origin.FromWedding);
            }
            else
            {
                if (child.IsFemale)
                    parent.BuffManager.AddElement(BuffNames.FatherOfTheBride, Origin.FromWedding);
                else
                    parent.BuffManager.AddElement(BuffNames.FatherOfTheGroom, Origin.FromWedding);
            }
        }

        // This method prevents a problem where the invite to the wedding stays a participant after leaving the lot
        public bool IsAudienceMemberValid(Sim sim)
        {
            // A missing partner makes every guest invalid. This protects callers that run after a
            // partner has been cleared.
            if (sim == null || RingGiver == null || RingReceiver == null)
                return false;

            // The reference is RingGiver's current lot. A guest counts as present only while
            // standing on the same lot as the giver.
            if (sim.LotCurrent != RingGiver.LotCurrent)
                return false;

            return true;
        }

        // This method prevents errors in pushing interations to Sims after they leave the lot
        public bool IsAudienceMemberValidToPushInteractions(Sim sim)
        {
            if (!IsAudienceMemberValid(sim))
                return false;

            // The type is looked up by assembly-qualified name through reflection on every call. A
            // guest with such an interaction queued is treated as busy, so no state pushes
            // ceremony interactions onto them.
            Type takeHomeVideoType = Type.GetType("Sims3.Gameplay.Objects.Electronics.VideoCamera+TakeHomeVideo,Sims3GameplayObjects");
            if (sim.InteractionQueue.HasInteractionOfType(takeHomeVideoType))
                return false;

            return true;
        }

        /// <summary>
        /// Losing a partner ends the whole ceremony. A deleted guest loses the role and leaves
        /// Audience, so later loops no longer see them.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (participant == RingGiver || participant == RingReceiver)
                Exit();
            else if (Audience.Contains(participant))
            {
                participant.RemoveRole(this);
                Audience.Remove(participant);
            }
        }

        /// <summary>
        /// Each partner is released from the role and from the arch's use list. Their routing
        /// interaction is then canceled: the true definition for the giver and the false one for
        /// the receiver, matching what RouteToWeddingArch pushed to each.
        /// </summary>
        protected override void CleanUp()
        {
            if (RingGiver != null)
            {
                RingGiver.RemoveRole(this);
                if (WeddingArch != null)
                {
                    if (WeddingArch.IsActorUsingMe(RingGiver))
                        WeddingArch.RemoveFromUseList(RingGiver);

                    InteractionDefinition pathToWeddingInteraction = WeddingArch.GetRouteToWeddingArchDefinition(true);
                    RingGiver.InteractionQueue.CancelAllInteractionsByType(pathToWeddingInteraction);
                }
            }
            if (RingReceiver != null)
            {
                RingReceiver.RemoveRole(this);
                if (WeddingArch != null)
                {
                    if (WeddingArch.IsActorUsingMe(RingReceiver))
                        WeddingArch.RemoveFromUseList(RingReceiver);

                    InteractionDefinition pathToWeddingInteraction = WeddingArch.GetRouteToWeddingArchDefinition(false);
                    RingReceiver.InteractionQueue.CancelAllInteractionsByType(pathToWeddingInteraction);
                }
            }

            // Null entries are skipped. Seated and standing watch reactions are both canceled,
            // because ExchangeRings may have pushed either one.
            foreach (Sim participant in Audience)
            {
                if (participant != null)
                {
                    participant.RemoveRole(this);

                    participant.InteractionQueue.CancelAllInteractionsByType(WatchAndReactFromSeat.Singleton);
                    participant.InteractionQueue.CancelAllInteractionsByType(WatchAndReactStanding.Singleton);
                }
            }

            base.CleanUp();
        }

        /// <summary>
        /// The result comes from GlobalFunctions.GetClosestObject relative to the ring giver. When
        /// nothing is found, the out value is null and the method returns false, so the constructor
        /// falls back to CallOut.
        /// </summary>
        protected static bool TryFindWeddingArchInLot(Sim ringGiver, Lot lot, out IWeddingArch weddingArch)
        {
            IWeddingArch closestArch = GlobalFunctions.GetClosestObject<IWeddingArch>(ringGiver, true, true);
            if (closestArch == null)
            {
                weddingArch = null;
                return false;
            }

            weddingArch = closestArch;
            return true;
        }

        /// <summary>
        /// The crying traits force "HappyCry". Other sims pick one of the four strings at random,
        /// so "HappyCry" can still come up for them about one time in four.
        /// </summary>
        public static string ChooseReactionForAttendee(Sim sim)
        {
            if (sim.TraitManager.HasAnyElement(mCryingTraits))
                return "HappyCry";
            else
                return RandomUtil.GetRandomStringFromList(sReactionTypes);
        }

        /// <summary>
        /// The signature matches a state-machine event handler. It shows petals only while the arch
        /// still exists.
        /// </summary>
        public void CallWeddingArchEffect(StateMachineClient sender, IEvent evt)
        {
            if (WeddingArch != null)
                WeddingArch.ShowPetals();
        }

        /// <summary>
        /// This is the state used when there is no arch: each partner calls the guests over, and
        /// then GatherRound takes over.
        /// </summary>
        public class CallOut : ChildSituation<WeddingCeremony>
        {
            protected CallOut()
            { }

            public CallOut(WeddingCeremony parent)
                : base(parent)
            { }

            public override void Init(WeddingCeremony parent)
            {
                // With no guests, calling out is pointless, so the state moves straight to
                // GatherRound.
                if (parent.Audience.Count == 0)
                    parent.SetState(new GatherRound(parent));
                else
                {
                    // Each partner runs CallOver on itself. The success and failure callbacks of
                    // both sims all call TimeToGatherRound, so a failed call-over still moves the
                    // ceremony on.
                    ForceSituationSpecificInteraction(parent.RingGiver, parent.RingGiver, CallOver.Singleton,
                        null, new Callback(TimeToGatherRound), new Callback(TimeToGatherRound));
                    ForceSituationSpecificInteraction(parent.RingReceiver, parent.RingReceiver, CallOver.Singleton,
                        null, new Callback(TimeToGatherRound), new Callback(TimeToGatherRound));
                }
            }

            /// <summary>
            /// The sim and float arguments are ignored. They exist only to match the Callback
            /// signature.
            /// </summary>
            private void TimeToGatherRound(Sim actor, float x)
            {
                Parent.SetState(new GatherRound(Parent));
            }
        }

        /// <summary>
        /// Sends the couple to the arch and seats the guests. It moves to ExchangeRings once both
        /// partners have reported arriving.
        /// </summary>
        public class RouteToWeddingArch : ChildSituation<WeddingCeremony>
        {
            /// <summary>
            /// mSimsUnderWeddingArch counts partner arrivals reported through SimUnderWeddingArch.
            /// mValidAudiencePushed decides whether to wait for guests.
            /// </summary>
            protected int mSimsUnderWeddingArch;
            protected int mValidAudiencePushed;
            protected RouteToWeddingArch()
            { }

            public RouteToWeddingArch(WeddingCeremony parent)
                : base(parent)
            { }

            /// <summary>
            /// If WeddingArch is null here, nothing is pushed and no transition is set up by this
            /// method.
            /// </summary>
            public override void Init(WeddingCeremony parent)
            {
                if (parent.WeddingArch != null)
                {
                    // Autonomy is disabled so the partners don't wander off while routing. CleanUp
                    // decrements the same counters.
                    parent.RingGiver.Autonomy.IncrementAutonomyDisabled();
                    parent.RingReceiver.Autonomy.IncrementAutonomyDisabled();

                    InteractionDefinition pathToWedding = parent.WeddingArch.GetRouteToWeddingArchDefinition(true);
                    InteractionDefinition pathFromWedding = parent.WeddingArch.GetRouteToWeddingArchDefinition(false);

                    // The giver uses the definition for true and the receiver the one for false. A
                    // routing failure for either one calls OnRouteFailed and ends the ceremony.
                    this.ForceSituationSpecificInteraction(parent.WeddingArch, parent.RingGiver, pathToWedding, null, null, new Callback(OnRouteFailed));
                    this.ForceSituationSpecificInteraction(parent.WeddingArch, parent.RingReceiver, pathFromWedding, null, null, new Callback(OnRouteFailed));

                    List<Sim> validAudience = new List<Sim>();

                    // Push seat-facing interactions in parallel to bride/groom path-players
                    foreach (Sim sim in parent.Audience)
                    {
                        // Every guest is incremented, valid or not, matching the decrement loop in
                        // CleanUp. Only valid guests are collected for seating.
                        sim.Autonomy.IncrementAutonomyDisabled();
                        if (parent.IsAudienceMemberValidToPushInteractions(sim))
                            validAudience.Add(sim);
                    }

                    mValidAudiencePushed = validAudience.Count;
                    if (mValidAudiencePushed > 0)
                        parent.WeddingArch.PushAudienceToSitInFacingSeats(validAudience, parent.RingReceiver);
                }
            }

            /// <summary>
            /// The first call raises the count to 1 and does nothing. The second raises it to 2 and
            /// starts the exchange: after a 0.65-hour alarm if guests were seated, otherwise at
            /// once. Any further call skips the == 2 check.
            /// </summary>
            public void SimUnderWeddingArch()
            {
                mSimsUnderWeddingArch++;
                if (mSimsUnderWeddingArch == 2)
                {
                    if (mValidAudiencePushed > 0)
                        mAlarmHandle = AlarmManager.AddAlarm(WeddingCeremony.sWaitForGuestsUnderWeddingArch, TimeUnit.Hours, TimeToExchangeRings, "Waiting for audience to gather round", AlarmType.AlwaysPersisted, Parent.RingGiver);
                    else
                        TimeToExchangeRings();
                }
            }
            

            /// <summary>
            /// The pending arrival alarm is removed first, so it cannot fire TimeToExchangeRings
            /// after the ceremony has exited.
            /// </summary>
            public void OnRouteFailed(Sim s, float f)
            {
                if (mAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.RemoveAlarm(mAlarmHandle);
                    mAlarmHandle = AlarmHandle.kInvalidHandle;
                }

                Parent.Exit();
            }

            /// <summary>
            /// Set only by SimUnderWeddingArch. TimeToExchangeRings and OnRouteFailed reset it to
            /// kInvalidHandle.
            /// </summary>
            Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle;

            /// <summary>
            /// The handle is cleared because the alarm has already fired, or was never set. The
            /// Finished exit reason ends the partners' routing interactions before ExchangeRings
            /// starts.
            /// </summary>
            private void TimeToExchangeRings()
            {
                mAlarmHandle = AlarmHandle.kInvalidHandle;

                Parent.RingGiver.AddExitReason(ExitReason.Finished);
                Parent.RingReceiver.AddExitReason(ExitReason.Finished);

                Parent.SetState(new ExchangeRings(Parent));
            }

            /// <summary>
            /// This reverses the autonomy increments from Init. RemoveAlarm also runs when the
            /// handle is invalid or the alarm has already fired.
            /// </summary>
            protected override void CleanUp()
            {
                Parent.RingGiver.Autonomy.DecrementAutonomyDisabled();
                Parent.RingReceiver.Autonomy.DecrementAutonomyDisabled();

                AlarmManager.RemoveAlarm(mAlarmHandle);

                foreach (Sim sim in Parent.Audience)
                {
                    sim.Autonomy.DecrementAutonomyDisabled();
                    if (Parent.IsAudienceMemberValidToPushInteractions(sim))
                        sim.AddExitReason(ExitReason.Finished);
                }
            }
        }

        /// <summary>
        /// Gathers guests around the receiver. A periodic check advances early once they have
        /// gathered, and a fallback alarm advances after sWaitUntilGatheredRound hours.
        /// </summary>
        public class GatherRound : ChildSituation<WeddingCeremony>
        {

            protected GatherRound()
            { }

            public GatherRound(WeddingCeremony parent)
                : base(parent)
            { }

            Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle;
            Sims3.Gameplay.Utilities.AlarmHandle mPulse;

            public override void Init(WeddingCeremony parent)
            {
                foreach (Sim audienceMember in parent.Audience)
                {
                    if (parent.IsAudienceMemberValidToPushInteractions(audienceMember))
                        ForceSituationSpecificInteraction(parent.RingReceiver, audienceMember, GatherRoundInteraction.Singleton,
                            null, null, null);
                }
                // The repeating pulse is tied to the receiver and runs
                // CheckIfAudienceIsGatheredRound. The one-shot alarm below moves on regardless.
                mPulse = parent.RingReceiver.AddAlarmRepeating(1, TimeUnit.Minutes, CheckIfAudienceIsGatheredRound, 5, TimeUnit.Minutes,"Gather Round / Pulse ", AlarmType.AlwaysPersisted);
                mAlarmHandle = AlarmManager.AddAlarm(WeddingCeremony.sWaitUntilGatheredRound, TimeUnit.Hours, TimeToExchangeRings, "Waiting for audience to gather round", AlarmType.AlwaysPersisted, Parent.RingGiver);
            }

            private void TimeToExchangeRings()
            {
                Parent.SetState(new ExchangeRings(Parent));
            }

            /// <summary>
            /// Only valid guests in the receiver's room are counted, but the count is compared
            /// against all of Audience. For example, with 3 guests where one has left the lot, the
            /// most it can reach is 2, so only the timeout advances. With an empty audience, 0 == 0
            /// passes on the first pulse.
            /// </summary>
            private void CheckIfAudienceIsGatheredRound()
            {
                int gatheredCount = 0;
                foreach (Sim audienceMember in Parent.Audience)
                    if (Parent.IsAudienceMemberValid(audienceMember))
                        if (audienceMember.RoomId == Parent.RingReceiver.RoomId)
                            gatheredCount++;

                if (gatheredCount == Parent.Audience.Count)
                    Parent.SetState(new ExchangeRings(Parent));
            }

            /// <summary>
            /// Both alarms are removed so neither can set a state after this one ends. Gathering
            /// guests are stopped with CanceledByScript.
            /// </summary>
            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mPulse);
                AlarmManager.RemoveAlarm(mAlarmHandle);

                foreach (Sim audienceMember in Parent.Audience)
                {
                    if (Parent.IsAudienceMemberValidToPushInteractions(audienceMember))
                        audienceMember.AddExitReason(ExitReason.CanceledByScript);
                }
            }
        }

        /// <summary>
        /// Offers the ring exchange and cancellation socials to both partners, sets up audience
        /// reactions, and forces the exchange. It branches to AfterCeremony or WeddingCanceled.
        /// </summary>
        public class ExchangeRings : ChildSituation<WeddingCeremony>
        {
            Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle;
            protected ExchangeRings()
            { }

            public ExchangeRings(WeddingCeremony parent)
                : base(parent)
            { }

            public override void Init(WeddingCeremony parent)
            {
                // The exchange social and the cancel social are each added in both directions, so
                // either partner can start them from either side.
                SituationSocial.Definition exchangeRings = new SituationSocial.Definition("Exchange Rings", new string[0], null, false);
                SituationSocial.Definition cancelWedding = new NotAutonomousForSelectableSims("Cancel Wedding", new string[0], null, false);

                // Both the success and the failure callback run RingsExchanged, so either outcome
                // of the exchange leads into AfterCeremony.
                AddSituationSpecificInteraction(parent.RingGiver, parent.RingReceiver, exchangeRings, null, new Callback(RingsExchanged), new Callback(RingsExchanged), "Sims3.Gameplay.Autonomy.ExchangeRings+Definition");
                AddSituationSpecificInteraction(parent.RingReceiver, parent.RingGiver, exchangeRings, null, new Callback(RingsExchanged), new Callback(RingsExchanged), "Sims3.Gameplay.Autonomy.ExchangeRings+Definition");

                // Cancellation has only a success callback. The sim who completes it becomes the
                // jilter.
                AddSituationSpecificInteraction(parent.RingGiver, parent.RingReceiver, cancelWedding, null, new Callback(WeddingCanceled), null, "Sims3.Gameplay.Autonomy.CancelWedding+Definition");
                AddSituationSpecificInteraction(parent.RingReceiver, parent.RingGiver, cancelWedding, null, new Callback(WeddingCanceled), null, "Sims3.Gameplay.Autonomy.CancelWedding+Definition");

                // If no rings have been exchanged within sWaitBeforeImpatienceAtNoRingsExchanged
                // hours, the wedding is cancelled with no jilter. In that case
                // WeddingCanceled.Init skips the jilt consequences and only sets the end alarm.
                mAlarmHandle = AlarmManager.AddAlarm(WeddingCeremony.sWaitBeforeImpatienceAtNoRingsExchanged, TimeUnit.Hours, ImpatienceAtNoRingsExchanged, "ImpatienceAtNoRingsExchanged", AlarmType.DeleteOnReset, Parent.RingGiver);

                // Partners stay non-autonomous during the exchange. CleanUp reverses this.
                parent.RingGiver.Autonomy.IncrementAutonomyDisabled();
                parent.RingReceiver.Autonomy.IncrementAutonomyDisabled();

                foreach (Sim audienceMember in parent.Audience)
                {
                    if (parent.IsAudienceMemberValidToPushInteractions(audienceMember))
                    {
                        // Seated reactions need both an arch and a guest already sitting. Every
                        // other valid guest gets a standing reaction.
                        if (parent.WeddingArch != null && audienceMember.Posture is SittingPosture)
                            ForceSituationSpecificInteraction(parent.RingReceiver, audienceMember, WatchAndReactFromSeat.Singleton,
                                null, null, null);
                        else
                        {
                            // Fallback - facing the Wedding Arch (if there is one) was not possible, find a point facing the receiver
                            WatchAndReactStanding watchAndReact = WatchAndReactStanding.Singleton.CreateInstance(parent.RingReceiver, audienceMember,
                                new InteractionPriority(InteractionPriorityLevel.Autonomous), false, true) as WatchAndReactStanding;
                            // The standing instance is built by hand so its WeddingArch can be set
                            // before it is pushed. Without an arch, it reacts facing the receiver.
                            if (parent.WeddingArch != null)
                                watchAndReact.WeddingArch = parent.WeddingArch;
                            ForceSituationSpecificInteraction(audienceMember, watchAndReact);
                        }
                    }
                }

                // This interaction is an easy way to trigger ringsExchanged()-related buffs early
                base.ForceSituationSpecificInteraction(parent.RingReceiver, parent.RingGiver, exchangeRings,
                    null, new Callback(RingsExchanged), null, InteractionPriorityLevel.High);
            }
            /// <summary>
            /// The partners' autonomy is restored, reacting guests are stopped, and the impatience
            /// alarm is removed so it cannot cancel a wedding that has finished.
            /// </summary>
            protected override void CleanUp()
            {
                Parent.RingGiver.Autonomy.DecrementAutonomyDisabled();
                Parent.RingReceiver.Autonomy.DecrementAutonomyDisabled();

                foreach (Sim sim in Parent.Audience)
                    if (Parent.IsAudienceMemberValidToPushInteractions(sim))
                        sim.AddExitReason(ExitReason.CanceledByScript);

                AlarmManager.RemoveAlarm(mAlarmHandle);

                base.CleanUp();
            }

            /// <summary>
            /// A null jilter tells WeddingCanceled to skip the jilt consequences.
            /// </summary>
            private void ImpatienceAtNoRingsExchanged()
            {
                Parent.SetState(new WeddingCanceled(Parent, null));
            }

            /// <summary>
            /// Each valid guest who is a parent or step-parent of a partner gets the matching buff.
            /// A guest who is a parent of both partners gets two buffs. It then moves to
            /// AfterCeremony.
            /// </summary>
            private void RingsExchanged(Sim actor, float x)
            {
                foreach (Sim audienceMember in Parent.Audience)
                {
                    if (Parent.IsAudienceMemberValid(audienceMember))
                    {
                        if (Parent.RingGiver.Genealogy.IsParentOrStepParent(audienceMember.Genealogy))
                            GiveWeddingBuffs(audienceMember, Parent.RingGiver);
                        if (Parent.RingReceiver.Genealogy.IsParentOrStepParent(audienceMember.Genealogy))
                            GiveWeddingBuffs(audienceMember, Parent.RingReceiver);
                    }
                }

                Parent.SetState(new AfterCeremony(Parent));
            }

            /// <summary>
            /// The acting sim is passed on as the jilter. WeddingCanceled treats the other partner
            /// as the victim.
            /// </summary>
            private void WeddingCanceled(Sim actor, float value)
            {
                Parent.SetState(new WeddingCanceled(Parent, actor));
            }
        }

        /// <summary>
        /// Guests throw rice for sApplauseTimeAfterCeremony hours. Afterwards the ceremony either
        /// moves to cake cutting or exits.
        /// </summary>
        public class AfterCeremony : ChildSituation<WeddingCeremony>
        {
            Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle;
            protected AfterCeremony()
            { }

            public AfterCeremony(WeddingCeremony parent)
                : base(parent)
            { }

            public override void Init(WeddingCeremony parent)
            {
                mAlarmHandle = AlarmManager.AddAlarm(WeddingCeremony.sApplauseTimeAfterCeremony, TimeUnit.Hours, AfterClap, "Wait For Wedding Ceremoney to Finish", AlarmType.AlwaysPersisted, Parent.RingGiver);
                foreach (Sim audienceMember in parent.Audience)
                {
                    if (parent.IsAudienceMemberValidToPushInteractions(audienceMember))
                        ForceSituationSpecificInteraction(parent.RingReceiver, audienceMember, ThrowRice.Singleton,
                            null, null, null);
                }
            }

            /// <summary>
            /// The first cake returned by Lot.GetObjects is used, with no distance ordering. It is
            /// stored on the parent because HaveWeddingCake reads it from there. With no cake, this
            /// state exits.
            /// </summary>
            private void AfterClap()
            {
                IWeddingCake[] weddingCakeArray = Lot.GetObjects<IWeddingCake>();
                if (weddingCakeArray != null && weddingCakeArray.Length > 0)
                {
                    Parent.WeddingCake = weddingCakeArray[0];
                    Parent.SetState(new HaveWeddingCake(Parent));
                }
                else
                    Exit();
            }

            /// <summary>
            /// Only guests whose current interaction is ThrowRice are interrupted, whether or not
            /// they are still valid.
            /// </summary>
            protected override void CleanUp()
            {
                foreach (Sim audienceMember in Parent.Audience)
                {
                    if (audienceMember.CurrentInteraction is ThrowRice)
                        audienceMember.AddExitReason(ExitReason.CanceledByScript);
                }
                AlarmManager.RemoveAlarm(mAlarmHandle);

                base.CleanUp();
            }
        }

        /// <summary>
        /// The giver cuts the cake that AfterCeremony stored. Init relies on WeddingCake being
        /// non-null, which AfterClap ensures.
        /// </summary>
        public class HaveWeddingCake : ChildSituation<WeddingCeremony>
        {
            protected HaveWeddingCake()
            { }

            public HaveWeddingCake(WeddingCeremony parent)
                : base(parent)
            { }

            public override void Init(WeddingCeremony parent)
            {
                IWeddingCake weddingCake = parent.WeddingCake;

                InteractionDefinition doCut = weddingCake.GetCutWeddingCakeDefinition();
                // UserDirected priority puts the cut ahead of the giver's other queued actions.
                // Both success and failure end the state.
                this.ForceSituationSpecificInteraction(weddingCake, parent.RingGiver, doCut, null, new Callback(EndOfCeremony),
                    new Callback(EndOfCeremony), InteractionPriorityLevel.UserDirected);
            }

            private void EndOfCeremony(Sim s, float f)
            {
                Exit();
            }
        }

        /// <summary>
        /// Applies the jilt consequences when a jilter exists, then waits
        /// sWaitTimeAfterWeddingCanceled hours and exits.
        /// </summary>
        public class WeddingCanceled : ChildSituation<WeddingCeremony>
        {
            /// <summary>
            /// A null value means the wedding timed out instead of being called off by a partner.
            /// </summary>
            Sim mJilter;
            Sims3.Gameplay.Utilities.AlarmHandle mAlarmHandle;
            protected WeddingCanceled()
            { }

            public WeddingCanceled(WeddingCeremony parent, Sim jilter)
                : base(parent)
            {
                mJilter = jilter;
            }

            /// <summary>
            /// The victim is the other partner. For example, jilter RingReceiver gives victim
            /// RingGiver, and any sim other than RingGiver also maps to RingGiver. The end alarm is
            /// set whether or not there is a jilter.
            /// </summary>
            public override void Init(WeddingCeremony parent)
            {
                if (mJilter != null)
                {
                    Sim victim = null;
                    if (mJilter == parent.RingGiver)
                        victim = parent.RingReceiver;
                    else
                        victim = parent.RingGiver;

                    // The WeddingDay check is made only on the jilter. When it passes, both
                    // partners lose the buff and only the victim gets MissedWedding.
                    if (mJilter.BuffManager.HasElement(BuffNames.WeddingDay))
                    {
                        mJilter.BuffManager.RemoveElement(BuffNames.WeddingDay);
                        victim.BuffManager.RemoveElement(BuffNames.WeddingDay);
                        victim.BuffManager.AddElement(BuffNames.MissedWedding, Origin.FromWedding);
                    }
                    RemoveWeddingBuffs(victim);
                    RemoveWeddingBuffs(mJilter);
                    // The jilter-victim relationship is created if missing. Its Hostile commodity
                    // is then set to 150.
                    Relationship victimRelMJ = Relationship.Get(mJilter, victim, true);
                    victimRelMJ.STC.Set(mJilter, victim, CommodityTypes.Hostile, 150);

                    // A valid guest whose long-term relationship with the victim is positive also
                    // becomes Hostile, at 150, toward the jilter.
                    foreach (Sim audienceMember in parent.Audience)
                    {
                        if (parent.IsAudienceMemberValid(audienceMember))
                        {
                            Relationship victimRelA = Relationship.Get(victim, audienceMember, true);
                            if (victimRelA.LTR.IsPositive)
                            {
                                Relationship relA = Relationship.Get(mJilter, audienceMember, true);
                                relA.STC.Set(mJilter, audienceMember, CommodityTypes.Hostile, 150);
                            }
                        }
                    }

                    ActiveTopic.AddToSim(mJilter, "Wedding Canceled");

                    // Valid guests play cancellation reactions until CleanUp stops them with
                    // CanceledByScript.
                    foreach (Sim audienceMember in parent.Audience)
                    {
                        if (parent.IsAudienceMemberValidToPushInteractions(audienceMember))
                            ForceSituationSpecificInteraction(parent.RingReceiver, audienceMember, PlayWeddingCanceledReactionsIndefinitely.Singleton,
                                null, null, null);
                    }

                }

                mAlarmHandle = AlarmManager.AddAlarm(WeddingCeremony.sWaitTimeAfterWeddingCanceled, TimeUnit.Hours, EndOfCeremony, "Wait For Wedding Ceremoney to Finish", AlarmType.AlwaysPersisted, Parent.RingGiver);
            }

            /// <summary>
            /// Parents without an instantiated sim are skipped, since buffs can only be removed
            /// from a created Sim.
            /// </summary>
            protected void RemoveWeddingBuffs(Sim weddingSim)
            {
                foreach (Genealogy g in weddingSim.Genealogy.Parents)
                {
                    if (g.SimDescription != null && g.SimDescription.CreatedSim != null)
                    {
                        Sim parent = g.SimDescription.CreatedSim;
                        CancelWeddingBuffs(parent, weddingSim);
                    }
                }
            }

            /// <summary>
            /// This mirrors GiveWeddingBuffs. The same sex pairing picks which of the four buffs to
            /// remove.
            /// </summary>
            private void CancelWeddingBuffs(Sim parent, Sim child)
            {
                if (parent.IsFemale)
                {
                    if (child.IsFemale)
                        parent.BuffManager.RemoveElement(BuffNames.MotherOfTheBride);
                    else
                        parent.BuffManager.RemoveElement(BuffNames.MotherOfTheGroom);
                }
                else
                {
                    if (child.IsFemale)
                        parent.BuffManager.RemoveElement(BuffNames.FatherOfTheBride);
                    else
                        parent.BuffManager.RemoveElement(BuffNames.FatherOfTheGroom);
                }
            }

            /// <summary>
            /// Every audience member gets CanceledByScript here, with no validity check. This stops
            /// the reactions pushed in Init.
            /// </summary>
            protected override void CleanUp()
            {
                foreach (Sim sim in Parent.Audience)
                    sim.AddExitReason(ExitReason.CanceledByScript);

                AlarmManager.RemoveAlarm(mAlarmHandle);

                base.CleanUp();
            }

            /// <summary>
            /// Runs from the end alarm and closes this state.
            /// </summary>
            private void EndOfCeremony()
            {
                Exit();
            }
        }

        #region Wedding Interactions

        /// <summary>
        /// The Definition carries a PreferredWeddingArch next to the social name. This matches the
        /// preferredWeddingArch parameter of the WeddingCeremony constructor.
        /// </summary>
        public class GetMarriedUsingArch : SocialInteractionA
        {
            [DoesntRequireTuning]
            public class Definition : SocialInteractionA.Definition
            {
                public IWeddingArch PreferredWeddingArch;

                private Definition()
                { }

                public Definition(string social, IWeddingArch preferredWeddingArch)
                    : base(social, new string[0], null, false)
                {
                    PreferredWeddingArch = preferredWeddingArch;
                }
            }
        }
        #endregion
    }
}
