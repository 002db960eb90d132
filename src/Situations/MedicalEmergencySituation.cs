/*
 * Runs a single medical emergency on a lot at a time: a victim Sim plays a hurt loop while the
 * lot's qualifying doctors can give it medical attention and nearby Sims gather around it. The
 * constructor assigns roles and enters StartPanic, which forces the victim into MedicalEmergency;
 * that interaction routes the victim to a free spot, calls Start to begin the situation and loops
 * a hurt animation. If the loop runs its full length, FailSequence calls Finish to settle the
 * doctors' career performance and then Exit. Meanwhile a broadcaster around the victim pulls
 * eligible onlookers into MedicalEmergencyPanic, and a one-minute alarm armed from
 * MedicalEmergency.Cleanup re-forces the emergency whenever the victim drifts into an unrelated
 * interaction while the situation is running.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using static Sims3.Gameplay.PetSystems.PetReactions;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using SocialInteraction = Sims3.Gameplay.Socializing.SocialInteraction;

namespace Sims3.Gameplay.Situations
{
    public class MedicalEmergencySituation : RootSituation
    {
        private const string sLocalizationKey = "Gameplay/Situations/MedicalEmergencySituation";

        /// <summary>
        /// Builds the full key by joining the situation's localization path and the entry name with
        /// a colon, then passes any parameters through for substitution.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Situations/MedicalEmergencySituation:" + name, parameters);
        }

        /// <summary>
        /// State the constructor enters; it starts the victim's emergency interaction and owns the
        /// broadcaster callback that recruits onlookers.
        /// </summary>
        private class StartPanic : ChildSituation<MedicalEmergencySituation>
        {
            protected StartPanic()
            {
            }

            public StartPanic(MedicalEmergencySituation parent)
                : base(parent)
            {
            }

            public override void Init(MedicalEmergencySituation parent)
            {
                // The interaction below is aimed at mDoctors[0], so without a lot or at least one
                // qualifying doctor the state exits at once.
                if (Lot == null || Parent.mDoctors.Count == 0)
                {
                    Exit();
                    return;
                }

                // The broadcaster is stored on the parent so that CleanUp can dispose it; each Sim
                // entering its range is passed to OnEnterBroadcaster.
                parent.MedicalEmergencySituationBroadcaster = new ReactionBroadcaster(Parent.Victim, kMedicalEmergencyPanicBroadcasterParams, OnEnterBroadcaster);
                // Clears the victim's queue so the forced MedicalEmergency interaction, with the
                // victim as actor and the first doctor as target, runs next.
                Parent.Victim.InteractionQueue.CancelAllInteractions();
                ForceSituationSpecificInteraction(Parent.mDoctors[0], Parent.Victim, MedicalEmergency.Singleton, null, null, null, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
            }

            /// <summary>
            /// Gate for non-pet Sims entering the broadcaster; the first failing check refuses. The
            /// cap check refuses once the list holds kPanickingSims entries, so with the default of
            /// 4 a fifth Sim is turned away. The last check means onlookers are recruited only
            /// while mRunning is set, that is after Start and before Finish or GetSickAgainAlarm
            /// clears it.
            /// </summary>
            private bool ValidTest(Sim sim)
            {
                if (sim == Parent.Victim)
                {
                    return false;
                }
                if (sim.IsSelectable)
                {
                    return false;
                }
                if (sim.SimDescription.ToddlerOrBelow)
                {
                    return false;
                }
                if (sim.IsPerformingAService)
                {
                    return false;
                }
                if (CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(sim))
                {
                    return false;
                }
                if (Parent.IsAlreadyPanicking(sim))
                {
                    return false;
                }
                if (Parent.mPanickers != null && Parent.mPanickers.Count >= kPanickingSims)
                {
                    return false;
                }
                if (!Parent.mRunning)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Pets skip ValidTest and the panicker cap; they get a neutral pet reaction queued
            /// next at High priority and are never added to mPanickers.
            /// </summary>
            private void OnEnterBroadcaster(Sim s, ReactionBroadcaster broadcaster)
            {
                if (!s.IsPet)
                {
                    if (ValidTest(s))
                    {
                        Parent.PushPanicInteraction(s);
                    }
                }
                else
                {
                    InteractionInstance reaction = ReactNeutralPet.Singleton.CreateInstance(broadcaster.BroadcastingObject as GameObject, s, new InteractionPriority(InteractionPriorityLevel.High), true, false);
                    s.InteractionQueue.AddNext(reaction);
                }
            }

            /// <summary>
            /// Onlooker interaction: the actor is the panicking Sim and the target is the victim.
            /// </summary>
            public class MedicalEmergencyPanic : Interaction<Sim, Sim>
            {
                private sealed class Definition : InteractionDefinition<Sim, Sim, MedicalEmergencyPanic>
                {
                    protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        // Offered only while the target belongs to a MedicalEmergencySituation.
                        return GetMedicalEmergencySituation(target) != null;
                    }
                }

                /// <summary>
                /// Index 0 is the minimum and index 1 the maximum radius passed to
                /// RouteToDynamicObjectRadius in SingleLoop; index 1 is also the distance beyond
                /// which the Sim re-routes.
                /// </summary>
                [Tunable]
                [TunableComment("Route range (in tiles) that each Sim in the crowd will use when routing closer to the Victim when their distance apart exceeds the Tether distance.  Format: (MinDistance, MaxDistance).")]
                private static float[] kRouteRange = new float[2]
                {
                    2f,
                    3f
                };

                [Tunable]
                [TunableComment("Range: 0 to 100.  Description: How interesting sims think the Victim Sim is to look at.")]
                private static int kLookAtInterestingnessForVictim = 70;

                [Tunable]
                [TunableComment("Animations to use while watching the emergency")]
                private static string[] kAnims = new string[5]
                {
                    "a_react_shocked2_x",
                    "a_react_shocked_standing_x",
                    "a_react_watch_distressed_standing_x",
                    "a_trait_paranoid2_x",
                    "a_trait_coward3_x"
                };

                /// <summary>
                /// Drops the actor from the panicker list; if CleanUp has already nulled the list,
                /// RemovePanicker does nothing.
                /// </summary>
                public override void Cleanup()
                {
                    MedicalEmergencySituation medicalEmergencySituation = GetMedicalEmergencySituation(Actor);
                    if (medicalEmergencySituation != null)
                    {
                        medicalEmergencySituation.RemovePanicker(Actor);
                    }
                    base.Cleanup();
                }

                protected override bool Run()
                {
                    Actor.LookAtManager.SetInteractionLookAt(Target, kLookAtInterestingnessForVictim, LookAtJointFilter.TorsoBones);
                    BeginCommodityUpdates();

                    // Repeats until the interaction gets an exit reason, such as the
                    // CanceledByScript reason added by NotifyPanickerToStopPanicking.
                    while (!Actor.HasExitReason())
                    {
                        SingleLoop();
                    }

                    EndCommodityUpdates(true);
                    return true;
                }

                private void SingleLoop()
                {
                    string text;
                    // With the default range, a Sim 5 tiles away runs back to within 2 to 3 tiles
                    // of the victim; at 3 tiles or less it stays put and only turns and reacts.
                    if (Actor.GetDistanceToObject(Target) > kRouteRange[1])
                    {
                        RequestWalkStyle(Sim.WalkStyle.Run);
                        Actor.RouteToDynamicObjectRadius(Target, kRouteRange[0], kRouteRange[1], null, new Route.RouteOption[1]);
                        UnrequestWalkStyle(Sim.WalkStyle.Run);
                    }

                    Actor.RouteTurnToFace(Target.Position);

                    // One random clip from kAnims per pass, so each iteration ends with a single
                    // reaction animation.
                    text = RandomUtil.GetRandomStringFromList(kAnims);
                    Actor.PlaySoloAnimation(text, true);
                }

                public static readonly InteractionDefinition Singleton = new MedicalEmergencySituation.StartPanic.MedicalEmergencyPanic.Definition();
            }

            /// <summary>
            /// Victim's interaction: the actor is the victim and the target is the first doctor. It
            /// drives the emergency from Start to either Finish or the alarm-based restart.
            /// </summary>
            public class MedicalEmergency : Interaction<Sim, Sim>
            {
                /// <summary>
                /// The two values are passed as the bounds of RandomFloatGaussianDistribution in
                /// Run to pick the length of the hurt loop.
                /// </summary>
                [TunableComment("Time (in Sim minutes) that Sim entering 'MedicalEmergency' will stay before vomiting in Format: (MinTime, MaxTime).  A random number (gaussian) in this range is chosen for each new 'Ask for Vaccination' interaction.")]
                [Tunable]
                private static float[] kState0Duration = new float[2]
                {
                    30f,
                    50f
                };

                [Tunable]
                [TunableComment("Sim minutes between when each thought balloon of asking for a medical assistance appears.")]
                private static float kTimerToShowBalloonAgain = 7f;

                public static readonly InteractionDefinition Singleton = new MedicalEmergencySituation.StartPanic.MedicalEmergency.Definition();

                private MedicalEmergencySituation mSituation;

                /// <summary>
                /// Handle of the self-renewing thought-balloon alarm; kept so both Run and Cleanup
                /// can cancel it.
                /// </summary>
                private AlarmHandle mMedicalEmergencyThoughtBalloonTimer = AlarmHandle.kInvalidHandle;

                private sealed class Definition : InteractionDefinition<Sim, Sim, MedicalEmergency>
                {
                    protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                    {
                        return GetMedicalEmergencySituation(target) != null;
                    }
                }

                /// <summary>
                /// Stops the balloon timer, then asks the situation whether the victim must be
                /// pushed back into the emergency; that check also arms the one-minute
                /// GetSickAgainAlarm.
                /// </summary>
                public override void Cleanup()
                {
                    RemoveTimer(ref mMedicalEmergencyThoughtBalloonTimer);

                    if (mSituation != null)
                    {
                        mSituation.GetSickAgainAlarm();
                    }
                    base.Cleanup();
                }

                protected override bool Run()
                {
                    // Looked up once; every later step and Cleanup use this reference.
                    mSituation = GetMedicalEmergencySituation(Actor);
                    InitInternal();
                    RequestWalkStyle(Sim.WalkStyle.Run);
                    // Searches near the victim for a spot, preferring empty tiles, and places a
                    // temporary ReservedTile object there to mark the destination.
                    World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(Actor.Position);
                    fglParams.BooleanConstraints |= FindGoodLocationBooleans.PreferEmptyTiles;

                    IGameObject reservedTile = GlobalFunctions.CreateAtGoodLocation("ReservedTile", null, fglParams);
                                
                    if (reservedTile != null)
                    {
                        // The route ignores the marker object itself so the victim can stand on
                        // its exact position with radius 0; the marker is destroyed once the route
                        // finishes.
                        Route route = Actor.CreateRoute();
                        route.AddObjectToIgnoreForRoute(reservedTile.ObjectId);
                        route.PlanToPointRadialRange(reservedTile, reservedTile.Position, 0f, 0f);
                        Actor.DoRoute(route);
                        reservedTile.Destroy();
                        reservedTile = null;
                    }

                    if (mSituation != null)
                    {
                        // Start runs only after the victim has routed, so onlookers are not
                        // recruited and doctors are not notified while it is still moving.
                        mSituation.Start();
                    }

                    EnterStateMachine("Medical", "enterHurt", "x");
                    AnimateSim("hurt");

                    float duration = RandomUtil.RandomFloatGaussianDistribution(kState0Duration[0], kState0Duration[1]);
                    // Only a true result from DoTimedLoop leads to FailSequence; otherwise Run
                    // returns without finishing the situation, leaving mRunning set so Cleanup's
                    // GetSickAgainAlarm call can restart the emergency.
                    bool toContinue = DoTimedLoop(duration);

                    AnimateSim("exitHurt");
                    RemoveTimer(ref mMedicalEmergencyThoughtBalloonTimer);

                    if (toContinue)
                    {
                        FailSequence();
                    }
                    return true;
                }

                private void InitInternal()
                {
                    MaximizeMotives();
                    EmergencyThoughtBalloon();
                }

                /// <summary>
                /// Shows a balloon pairing the nearest doctor's thumbnail with a caduceus icon,
                /// then re-arms itself every kTimerToShowBalloonAgain (default 7) minutes; each new
                /// handle replaces the stored one, so RemoveTimer cancels the latest alarm.
                /// </summary>
                private void EmergencyThoughtBalloon()
                {   
                    Sim closestSim = GlobalFunctions.GetClosestObject<Sim>(mSituation.Doctors, Actor);
                    ThoughtBalloonManager.BalloonData thoughtBalloonData = new ThoughtBalloonManager.DoubleBalloonData(closestSim.GetThoughtBalloonThumbnailKey(), "balloon_caduceus");

                    thoughtBalloonData.mPriority = ThoughtBalloonPriority.Low;
                    Actor.ThoughtBalloonManager.ShowBalloon(thoughtBalloonData);
                    string timerName = string.Format("Emergency thought balloon - Actor: {0}, Target: {1}", Actor, Target);
                    mMedicalEmergencyThoughtBalloonTimer = Actor.AddAlarm(kTimerToShowBalloonAgain, TimeUnit.Minutes, EmergencyThoughtBalloon, timerName, AlarmType.DeleteOnReset);
                }

                /// <summary>
                /// Resets the handle after removal so Run and Cleanup can both call this in turn.
                /// </summary>
                private void RemoveTimer(ref AlarmHandle timer)
                {
                    Actor.RemoveAlarm(timer);
                    timer = AlarmHandle.kInvalidHandle;
                }

                /// <summary>
                /// Only non-selectable victims get these six motives forced to maximum; a
                /// player-controlled victim keeps its own values.
                /// </summary>
                private void MaximizeMotives()
                {
                    if (!Actor.IsSelectable)
                    {
                        Actor.Motives.ForceSetMax(CommodityKind.Bladder);
                        Actor.Motives.ForceSetMax(CommodityKind.Hunger);
                        Actor.Motives.ForceSetMax(CommodityKind.Energy);
                        Actor.Motives.ForceSetMax(CommodityKind.Hygiene);
                        Actor.Motives.ForceSetMax(CommodityKind.Fun);
                        Actor.Motives.ForceSetMax(CommodityKind.Temperature);
                    }
                }

                /// <summary>
                /// Settles the outcome: Finish applies the failure branch unless SuccessfulDoctor
                /// was set, the victim plays the throw-up reaction with a repel broadcaster active
                /// only for its duration, and Exit ends the situation, which runs CleanUp.
                /// </summary>
                private void FailSequence()
                {
                    if (mSituation != null)
                    {
                        mSituation.Finish();
                        Actor.LoopIdle();
                        Simulator.Sleep(19u);
                        Actor.OverlayComponent.UpdateInteractionFreeParts(AwarenessLevel.OverlayNone);
                        ReactionBroadcaster repelBroadcaster = new ReactionBroadcaster(Actor, BuffNauseous.RepelBroadcasterParams, BuffNauseous.AddRepelReaction);
                        Actor.PlayReaction(ReactionTypes.ThrowUp, new InteractionPriority(InteractionPriorityLevel.High)
                                               , null, ReactionSpeed.ImmediateWithoutOverlay);
                        repelBroadcaster.Dispose();
                        mSituation.Exit();
                    }
                }
            }
        }

        [Tunable]
        [TunableComment("Broadcaster for pushing Sims into 'Medical Emergency Panic' interaction.")]
        public static ReactionBroadcasterParams kMedicalEmergencyPanicBroadcasterParams = new ReactionBroadcasterParams();

        [Tunable]
        [TunableComment("Career performance change on success")]
        private static float kPerformanceSuccessChange = 10f;

        [Tunable]
        [TunableComment("Career performance change on success")]
        private static float kPerformanceFailureChange = -10f;

        /// <summary>
        /// Checked only in ValidTest; AddPanicker itself has no cap.
        /// </summary>
        [TunableComment("Max number of panicking sims")]
        [Tunable]
        private static int kPanickingSims = 4;

        /// <summary>
        /// Shared by all instances: set by the constructor and cleared in CleanUp, so Create
        /// refuses a second emergency while one exists.
        /// </summary>
        private static bool sEmergencyInProgress = false;

        public Sim Victim;

        public ReactionBroadcaster MedicalEmergencySituationBroadcaster;

        /// <summary>
        /// Created lazily by AddPanicker; null until the first panicker joins and set back to null
        /// by CleanUp.
        /// </summary>
        private List<Sim> mPanickers;

        /// <summary>
        /// Filled once in the constructor from the Sims on the lot and never refreshed.
        /// </summary>
        private List<Sim> mDoctors;

        /// <summary>
        /// Read by Finish to choose between the success and failure outcomes.
        /// </summary>
        public Sim SuccessfulDoctor;

        /// <summary>
        /// True between Start and Finish, or until GetSickAgainAlarm clears it before a restart; it
        /// gates AddPanicker, ValidTest and the re-check alarm.
        /// </summary>
        public bool mRunning;

        /// <summary>
        /// Makes Start's notification and social setup happen once, even when the emergency is
        /// restarted.
        /// </summary>
        private bool mRanFirstTime;

        /// <summary>
        /// Handle for the one-minute alarm that keeps re-checking the victim's queue while the
        /// emergency runs.
        /// </summary>
        private AlarmHandle mGetSickAgainAlarm = AlarmHandle.kInvalidHandle;

        protected MedicalEmergencySituation()
        {
        }

        /// <summary>
        /// Assigns the situation role to the victim and to every qualifying doctor on the lot at
        /// this moment, marks an emergency as in progress, then enters StartPanic, whose Init exits
        /// at once if no doctor was found.
        /// </summary>
        protected MedicalEmergencySituation(Lot lot, Sim victim)
            : base(lot)
        {
            Victim = victim;
            Victim.AssignRole(this);
            mDoctors = Lot.GetSims(DoctorTest);
            foreach (Sim mDoctor in mDoctors)
            {
                mDoctor.AssignRole(this);
            }

            sEmergencyInProgress = true;
            SetState(new StartPanic(this));
        }

        /// <summary>
        /// Returns null whenever another emergency already exists, so callers must check the
        /// result.
        /// </summary>
        public static MedicalEmergencySituation Create(Lot lot, Sim victim)
        {
            if (!sEmergencyInProgress)
            {
                return new MedicalEmergencySituation(lot, victim);
            }

            return null;
        }

        /// <summary>
        /// Cancels the re-check alarm and disposes the broadcaster first so no restart or new
        /// panicker can begin, then lifts the victim's social restriction and role, stops every
        /// panicker, removes doctor roles and finally clears the static flag so a new emergency may
        /// be created.
        /// </summary>
        protected override void CleanUp()
        {
            if (mGetSickAgainAlarm != AlarmHandle.kInvalidHandle)
            {
                Victim.RemoveAlarm(mGetSickAgainAlarm);
                mGetSickAgainAlarm = AlarmHandle.kInvalidHandle;
            }

            if (MedicalEmergencySituationBroadcaster != null)
            {
                MedicalEmergencySituationBroadcaster.Dispose();
                MedicalEmergencySituationBroadcaster = null;
            }
            Victim.SocialComponent.OnlyAllowedSocial = null;
            Victim.RemoveRole(this);
            if (mPanickers != null)
            {
                // Always takes index 0 because RemovePanicker deletes that entry, so the list
                // shrinks by one each pass until empty.
                while (mPanickers.Count > 0)
                {
                    Sim sim = mPanickers[0];
                    NotifyPanickerToStopPanicking(sim);
                    RemovePanicker(sim);
                }
            }

            foreach (Sim mDoctor in mDoctors)
            {
                mDoctor.RemoveRole(this);
            }
            mPanickers = null;
            sEmergencyInProgress = false;
            base.CleanUp();
        }

        /// <summary>
        /// Deleting the victim ends the whole situation; a deleted panicker is stopped and removed.
        /// Both checks run, so the panicker check still happens after Exit.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (participant == Victim)
            {
                Exit();
            }
            if (IsInPanickersList(participant))
            {
                NotifyPanickerToStopPanicking(participant);
                RemovePanicker(participant);
            }
        }

        /// <summary>
        /// Only selectable Sims in the Medical occupation at or above
        /// kMinimumCareerLevelForEmergency qualify, so every doctor here is player-controlled.
        /// </summary>
        private bool DoctorTest(Sim s)
        {
            return s.IsSelectable && s.CareerManager != null && s.CareerManager.Occupation is Medical 
                && s.CareerManager.Occupation.Level >= Medical.kMinimumCareerLevelForEmergency;
        }

        /// <summary>
        /// Returns the first MedicalEmergencySituation in the Sim's situation list, or null if
        /// there is none.
        /// </summary>
        public static MedicalEmergencySituation GetMedicalEmergencySituation(Sim sim)
        {
            MedicalEmergencySituation medicalEmergencySituation = null;
            List<Situation> situations = sim.Autonomy.SituationComponent.Situations;
            foreach (Situation item in situations)
            {
                medicalEmergencySituation = item as MedicalEmergencySituation;
                if (medicalEmergencySituation != null)
                {
                    return medicalEmergencySituation;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing unless the situation is running; a Sim already in the list is skipped, so
        /// it is added and given the role only once.
        /// </summary>
        public void AddPanicker(Sim sim)
        {
            if (mRunning)
            {
                if (mPanickers == null)
                {
                    mPanickers = new List<Sim>();
                }

                if (!mPanickers.Contains(sim))
                {
                    mPanickers.Add(sim);
                    sim.AssignRole(this);
                }
            }
        }

        public bool IsInPanickersList(Sim sim)
        {
            return mPanickers != null && mPanickers.Contains(sim);
        }

        public bool IsPossibleDoctor(Sim sim)
        {
            return mDoctors != null && mDoctors.Contains(sim);
        }

        /// <summary>
        /// Does nothing once CleanUp has nulled the list; otherwise removes the role and the entry,
        /// and removing a Sim not in the list leaves it unchanged.
        /// </summary>
        public void RemovePanicker(Sim sim)
        {
            if (mPanickers != null)
            {
                sim.RemoveRole(this);
                mPanickers.Remove(sim);
            }
        }

        /// <summary>
        /// Has no effect while already running. On the first run only, the first doctor is
        /// notified, the victim is limited to the "Give Medical Attention" social, and each doctor
        /// gets that social as a situation-specific interaction toward the victim.
        /// </summary>
        public void Start()
        {
            if (!mRunning)
            {
                mRunning = true;
                if (!mRanFirstTime)
                {
                    mRanFirstTime = true;
                    string text = LocalizeString("MedicalEmergencyStartTNS", Victim);
                    mDoctors[0].ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessageNegative
                        , Victim.ObjectId, ObjectGuid.InvalidObjectGuid);
                    Victim.SocialComponent.OnlyAllowedSocial = "Give Medical Attention";
                    SituationSocial.Definition definition = new SituationSocial.Definition(
                        "Give Medical Attention"
                        , new string[0], null, false);
                    foreach (Sim item in mDoctors)
                    {
                        AddSituationSpecificInteraction(Victim, item, definition, null
                            , null, null, "Sims3.Gameplay.Autonomy.GiveMedicalAttention+Definition");
                    }
                }
            }
        }

        /// <summary>
        /// Clears mRunning first so the outcome is settled only once per run. With a
        /// SuccessfulDoctor, that doctor gains kPerformanceSuccessChange (default 10) and the
        /// success event fires; otherwise each listed doctor gets kPerformanceFailureChange
        /// (default -10) and a failure notice.
        /// </summary>
        public void Finish()
        {
            if (mRunning)
            {
                mRunning = false;
                if (SuccessfulDoctor != null)
                {
                    EventTracker.SendEvent(EventTypeId.kDoctorHelpedSimInMedicalEmergency, SuccessfulDoctor, Victim);
                    SuccessfulDoctor.CareerManager.Occupation.UpdatePerformanceOrExperience(kPerformanceSuccessChange);
                    SuccessfulDoctor.CareerManager.UpdatePerformanceUI(SuccessfulDoctor.CareerManager.Occupation);
                    SuccessfulDoctor.ShowTNSIfSelectable(TNSNames.GiveMedicalAttentionSuccess, Victim
                        , SuccessfulDoctor, null, SuccessfulDoctor.IsFemale, SuccessfulDoctor.IsFemale, SuccessfulDoctor);
                }
                else
                {
                    foreach (Sim mDoctor in mDoctors)
                    {
                        mDoctor.ShowTNSIfSelectable(TNSNames.GiveMedicalAttentionFailure
                            , null, mDoctor, null, mDoctor.IsFemale, mDoctor.IsFemale, mDoctor, Victim);
                        mDoctor.CareerManager.Occupation.UpdatePerformanceOrExperience(kPerformanceFailureChange);
                        mDoctor.CareerManager.UpdatePerformanceUI(mDoctor.CareerManager.Occupation);
                    }
                }
            }
        }

        public bool Running
        {
            get
            {
                return mRunning;
            }
        }

        /// <summary>
        /// Returns the situation's own list rather than a copy.
        /// </summary>
        public List<Sim> Doctors
        {
            get
            {
                return mDoctors;
            }
        }

        /// <summary>
        /// Only a Sim whose current interaction is the panic interaction gets an exit reason; its
        /// panic loop then ends and its Cleanup calls RemovePanicker.
        /// </summary>
        private void NotifyPanickerToStopPanicking(Sim sim)
        {
            if (sim.CurrentInteraction is StartPanic.MedicalEmergencyPanic)
            {
                sim.AddExitReason(ExitReason.CanceledByScript);
            }
        }

        /// <summary>
        /// Cancels the Sim's queue, forces the panic interaction aimed at the victim, then
        /// registers the Sim as a panicker.
        /// </summary>
        protected void PushPanicInteraction(Sim s)
        {
            s.InteractionQueue.CancelAllInteractions();
            ForceSituationSpecificInteraction(Victim, s, StartPanic.MedicalEmergencyPanic.Singleton, null, null, null);
            AddPanicker(s);
        }

        /// <summary>
        /// Checks the Sim's interaction queue rather than mPanickers.
        /// </summary>
        protected bool IsAlreadyPanicking(Sim sim)
        {
            return sim.InteractionQueue.HasInteractionOfType(StartPanic.MedicalEmergencyPanic.Singleton);
        }

        /// <summary>
        /// Called from MedicalEmergency.Cleanup and then by its own alarm once a minute while
        /// mRunning is true. If the victim's head interaction is neither a social nor the
        /// emergency, it clears mRunning, forces a fresh MedicalEmergency whose Run calls Start
        /// again, and sends off all panickers. When it fires with mRunning false, the alarm is
        /// removed and not re-armed.
        /// </summary>
        private void GetSickAgainAlarm()
        {
            InteractionInstance headInteraction = Victim.InteractionQueue.GetHeadInteraction();
            if (mRunning)
            {
                if (!(headInteraction is SocialInteraction) && !(headInteraction is StartPanic.MedicalEmergency))
                {
                    mRunning = false;
                    Victim.InteractionQueue.CancelAllInteractions();
                    ForceSituationSpecificInteraction(mDoctors[0], Victim, StartPanic.MedicalEmergency.Singleton, null, null, null, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior));
                    if (mPanickers != null)
                    {
                        while (mPanickers.Count > 0)
                        {
                            Sim sim = mPanickers[0];
                            NotifyPanickerToStopPanicking(sim);
                            RemovePanicker(sim);
                        }
                    }
                }
                // The old alarm is removed before a new one is added, so only one re-check is
                // pending.
                Victim.RemoveAlarm(mGetSickAgainAlarm);
                mGetSickAgainAlarm = Victim.AddAlarm(1f, TimeUnit.Minutes, GetSickAgainAlarm, "MedicalEmergency:GetSickAgainAlarm", AlarmType.DeleteOnReset);
            }
            else
            {
                Victim.RemoveAlarm(mGetSickAgainAlarm);
                mGetSickAgainAlarm = AlarmHandle.kInvalidHandle;
            }
        }
    }
}
