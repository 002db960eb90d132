/*
 * Runs the Exhausted buff and the pass-out interaction it can force. When the buff is added to an
 * older Sim, a pass-out alarm is set for a random Gaussian delay between 20 and 200 minutes. Each
 * time the alarm fires it queues PassOut unless the Sim is at work, and then sets a new alarm,
 * until disposing the instance removes it. PassOut routes the Sim to a sleeping jig, plays the
 * collapse and sleep loop with a Zzz effect and snores, and ends after the pass-out time or an
 * exit reason. Toddlers cry and may be queued to sleep instead. Vampires of young adult age or
 * older see the Drained name.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.CelebritySystem;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffExhausted : Buff
    {
        /// <summary>
        /// Name and description keys that replace the normal text for adult vampires, both in
        /// OnAddition and in the instance's BuffName and Description overrides.
        /// </summary>
        public const string kDrainedBuffName = "Gameplay/ActorSystems/OccultVampire/Buffs:Drained";
        public const string kDrainedBuffDescription = "Gameplay/ActorSystems/OccultVampire/Buffs:DrainedDescription";

        [Tunable, TunableComment("Range:  Sim minutes.  Description:  Starting range of gaussian distribution for number of minutes for alarm to fire to force Sim to pass out.")]
        private static float kPassOutMinutesStart = 20.0f;

        [Tunable, TunableComment("Range:  Sim minutes.  Description:  End range of gaussian distribution for number of minutes for alarm to fire to force Sim to pass out.")]
        private static float kPassOutMinutesEnd = 200.0f;

        public class PassOut : Interaction<Sim, Sim>
        {
            protected sealed class Definition : InteractionDefinition<Sim, Sim, PassOut>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return PassOut.LocalizeString(a.IsFemale, "InteractionName", new object[0]);
                }

                /// <summary>
                /// Available only to a Sim who is awake, hasn't already queued PassOut and isn't on
                /// fire.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return !a.IsSleeping && !a.InteractionQueue.HasInteractionOfType(PassOut.Singleton) && !FirefighterSituation.IsSimOnFire(a);
                }
            }


            protected sealed class SleepOnFloorDefinition : InteractionDefinition<Sim, Sim, PassOut>
            {
                protected override string GetInteractionName(Sim a, Sim target, Autonomy.InteractionObjectPair interaction)
                {
                    return PassOut.LocalizeString(a.IsFemale, "SleepOnFloor", new object[0]);
                }
                /// <summary>
                /// Sleep-on-floor is a self-targeted choice offered only while the Sim is in a Wild
                /// Party that has started, with the same awake, not-queued and not-on-fire checks
                /// as PassOut.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    WildParty situationOfType = a.GetSituationOfType<WildParty>();
                    return situationOfType != null && situationOfType.Started && a == target && (!a.IsSleeping && !a.InteractionQueue.HasInteractionOfType(PassOut.SleepOnFloorSingleton) && !FirefighterSituation.IsSimOnFire(a));
                }
            }

            public class Jig : SocialJigOnePerson
            {
            }

            private const string sLocalizationKey = "Gameplay/ActorSystems/BuffExhausted/PassOut";

            public static readonly InteractionDefinition Singleton = new Definition();

            public static readonly InteractionDefinition SleepOnFloorSingleton = new SleepOnFloorDefinition();

            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_passedout");

            /// <summary>
            /// Lets Test and the route-failure path run without the Exhausted buff; when routing
            /// then fails, this flag also triggers the energy penalty.
            /// </summary>
            public bool IgnoreExhaustedBuff;
            public bool IsKnockedOut;
            /// <summary>
            /// When set, Run skips the jig and routing and goes straight into the pass-out
            /// animation, and SetIsSleeping gets false as its second argument.
            /// </summary>
            public bool SkipCollapseJig;

            [Tunable, TunableComment("Range:  Sim minutes.  Description:  Number of minutes to pass out when motive failing for energy.")]
            private static float kPassOutMinutes = 60.0f;

            [Tunable, TunableComment("Range:  Distance.  Description:  Distance at which Sims react to another Sim passing out.")]
            private static float kDistanceToReact = 10.0f;

            [Tunable,  TunableComment("Energy hit for when a sim fails to be knocked out.")]
            private static float kEnergyHitOnFailToKnockOut = 20;


            private VisualEffect mZzz;

            public bool BeingDramatic;

            /// <summary>
            /// Any value above zero replaces kPassOutMinutes as the sleep length; the default -1
            /// keeps the tunable.
            /// </summary>
            public float PassOutMinutesOverride = -1.0f;

            private SocialJigOnePerson mJig;


            private static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, "Gameplay/ActorSystems/BuffExhausted/PassOut:" + name, parameters);
            }

            /// <summary>
            /// An already sleeping Sim, or one whose current interaction is a sleep, can't pass
            /// out. Normal pass-out needs Exhausted or ExhaustedPet unless IgnoreExhaustedBuff is
            /// set; sleep-on-floor needs neither.
            /// </summary>
            public override bool Test()
            {
                if (Actor.IsSleeping || (null != Actor.CurrentInteraction && Actor.CurrentInteraction is ISleeping))
                    return false;

                if (!(InteractionDefinition is SleepOnFloorDefinition) && !IgnoreExhaustedBuff)
                {
                    if (!Actor.BuffManager.HasAnyElement(new BuffNames[]
					{
						BuffNames.Exhausted,
						BuffNames.ExhaustedPet
					}))
                        return false;
                }

                return true;
            }

            protected override bool Run()
            {
                bool isSleepOnFloor = InteractionDefinition is SleepOnFloorDefinition;
                if (!SkipCollapseJig)
                {
                    // Humans, horses and adult Sims use a jig; for Sims that are none of these,
                    // the route is skipped and the collapse plays where they stand.
                    bool colJig = (Actor.IsHuman || Actor.IsHorse || Actor.SimDescription.AdultOrAbove);

                    if (colJig)
                    {
                        mJig = CreateSleepingJig();
                        // CreateSleepingJig gives null for species it doesn't handle, and the
                        // interaction fails before anything is placed.
                        if (mJig == null)
                        {
                            return false;
                        }

                        PreProcessBeforeRoute();

                        mJig.RegisterParticipants(Actor, null);

                        mJig.AddToWorld();
                        // The jig is put in the world but made fully transparent, so it only
                        // serves for placement and routing.
                        mJig.SetOpacity(0f, 0f);
                        // Up to three tries. First pass: num 2, try a spot near the Sim. Second
                        // pass: num 1, try again, and if still not routed, yawn and walk to a
                        // point 2 to 10 away. Third pass: num 0, one last try from the new spot,
                        // then the loop ends. A path-planning failure stops the retries at once.
                        int num = 3;
                        bool routeSucceeded = false;
                        do
                        {
                            num--;
                            Vector3 position = Actor.Position;
                            Vector3 forwardVector = Actor.ForwardVector;
                            if (GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector))
                            {
                                mJig.SetPosition(position);
                                mJig.SetForward(forwardVector);
                                Route route = Actor.CreateRoute();
                                route.DoRouteFail = false;
                                // Both the jig and the Sim are ignored as obstacles, or the route
                                // would be blocked by the very footprint it targets.
                                route.AddObjectToIgnoreForRoute(mJig.ObjectId);
                                route.AddObjectToIgnoreForRoute(Actor.ObjectId);
                                route.PlanToSlot(mJig, mJig.GetRoutingSlots());
                                routeSucceeded = Actor.DoRoute(route);
                                if (Actor.HasExitReason(ExitReason.PlanPathFailure))
                                    break; // from route loop.
                                // Clears the exit reason left by a failed attempt so the next try
                                // and the sleep loop don't see it.
                                Actor.ClearExitReasons();
                            }
                            if (!routeSucceeded && num == 1)
                            {
                                Actor.PlayReaction(ReactionTypes.Yawn, ReactionSpeed.ImmediateWithoutOverlay);
                                Route route = Actor.CreateRoute();
                                route.DoRouteFail = false;
                                route.PlanToPointRadialRange(Actor.Position, 2f, 10f);
                                Actor.DoRoute(route);
                                if (Actor.HasExitReason(ExitReason.PlanPathFailure))
                                    break; // from route loop.
                                Actor.ClearExitReasons();
                            }
                        }
                        while (!routeSucceeded && num > 0);

                        // No route after all tries. For knock-outs with no pending exit reason the
                        // Sim loses energy anyway, e.g. 30 becomes 10 with the default hit of 20,
                        // and the KnockedOut buff is removed; sleep-on-floor just fails.
                        if (!routeSucceeded)
                        {
                            if (!isSleepOnFloor)
                            {
                                if (IgnoreExhaustedBuff && Actor.HasNoExitReason())
                                {
                                    Actor.Motives.SetValue(CommodityKind.Energy, Actor.Motives.GetValue(CommodityKind.Energy) - kEnergyHitOnFailToKnockOut);
                                }

                                Actor.BuffManager.RemoveElement(BuffNames.KnockedOut);
                            }

                            return false;
                        }
                    }
                }

                StandardEntry();
                // Passing out on a community lot counts as a disgraceful act for humans; pets and
                // sleep-on-floor are exempt.
                if (!isSleepOnFloor && Actor.LotCurrent.IsCommunityLot && !Actor.IsPet)
                {
                    DisgracefulActionEvent evt = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, Actor, DisgracefulActionType.MotiveFoundEmbarrassing);
                    EventTracker.SendEvent(evt);
                }
                BeginCommodityUpdates();
                // Horses get their own Zzz effect on the head joint; other Sims use their occult
                // sleep effect at the mouth slot.
                string loopFXName = (Actor.IsHorse) ? "ep5zzzHorse" : Actor.OccultManager.GetSleepFXName();
                Slot fxJointHash = (Actor.IsHorse) ? Sim.FXJoints.Head : Sim.ContainmentSlots.Mouth;
                this.mZzz = VisualEffect.Create(loopFXName);
                this.mZzz.ParentTo(Actor, fxJointHash);
                this.mZzz.Start();
                Actor.SetIsSleeping(true, !SkipCollapseJig);

                if (!isSleepOnFloor)
                {
                    EventTracker.SendEvent(EventTypeId.kSimPassedOut, Actor);
                }
                SetStateMachine(isSleepOnFloor);

                // Dogs and cats go straight into the pass-out loop. Others play the collapse
                // first, let nearby Sims react and play the failure sting for a selectable child
                // or younger Sim, then enter the sleep loop.
                if (Actor.IsADogSpecies || Actor.IsCat)
                {
                    AnimateSim("PassOutLoop");
                }
                else
                {
                    AnimateSim("PassOut");

                    if (!isSleepOnFloor)
                    {
                        List<Sim> excluded = new List<Sim>();
                        excluded.Add(Actor);
                        // The Sim itself is excluded so it doesn't react to its own collapse.
                        ReactionInteraction.CriticalOneShotReaction(Actor, kDistanceToReact, true, excluded);

                        if (Actor.IsSelectable && Actor.SimDescription.ChildOrBelow)
                        {
                            Audio.StartObjectSound(Actor.ObjectId, "sting_motive_failure", false);

                        }

                    }
                    AnimateSim("SleepLoop");
                }

                string snoreCue = Actor.SimDescription.Child ? "vo_snoreC" : "vo_snoreA";
                float numMinutesToPassOut = this.PassOutMinutesOverride > 0f ? PassOutMinutesOverride : kPassOutMinutes;
                bool passedOutAndTimedOut = false;
                // Any of these exit reasons ends the sleep loop early, and Run then returns false.
                ExitReason loopExitReasons = ExitReason.AnimationSpeedIsZero | ExitReason.CanceledByScript | ExitReason.DoubleSimoleonJumpQuit | ExitReason.FullCleanup | ExitReason.ForceExitInstantly | ExitReason.ForceMovementToGoThroughThis | ExitReason.ForcedByUI | ExitReason.OutOfRetryAttempts | ExitReason.PlanPathFailure | ExitReason.PropNotFound | ExitReason.ReservationFailed | ExitReason.ReservationReleaseTimeLimit | ExitReason.ResetCommandSent | ExitReason.Sim1Destroyed | ExitReason.Sim1Driving | ExitReason.Sim1LinkAddedFail | ExitReason.Sim1PlexerDestroyed | ExitReason.Sim1RouteFailure | ExitReason.Sim1Sat | ExitReason.SimLinkRemoved | ExitReason.TimedOut | ExitReason.UserCanceled;

                float timeSoFar = SimClock.ElapsedTime(TimeUnit.Minutes);
                float nextSnoreEvent = timeSoFar;
                // Each wait step checks the time and the snore schedule. The first snore plays at
                // once and then every 4 minutes. With the default 60 minutes, the loop ends on the
                // first check past 60 elapsed minutes.
                while (!Actor.WaitForExitReason(1f, loopExitReasons))
                {
                    float currentTime = SimClock.ElapsedTime(TimeUnit.Minutes);
                    if (currentTime - timeSoFar > numMinutesToPassOut)
                    {
                        passedOutAndTimedOut = true;
                        break;
                    }
                    if (currentTime >= nextSnoreEvent)
                    {
                        Audio.StartObjectSound(Actor.ObjectId, snoreCue, false);
                        nextSnoreEvent += 4f;
                    }
                    UpdateLoop();
                }

                AnimateSim("Exit");
                // Only a full, timed-out sleep counts as a successful end for the commodity
                // updates.
                EndCommodityUpdates(passedOutAndTimedOut);

                DestroyJig();

                Actor.SetIsSleeping(false, !SkipCollapseJig);
                mZzz.Stop();
                mZzz.Dispose();
                // Nulling the effect here keeps Cleanup from stopping and disposing it again.
                mZzz = null;
                StandardExit();
                // Waking in a tomb room sets off a danger reaction unless the pass-out was faked;
                // a faked one earns the Thespian buff instead.
                if (!isSleepOnFloor && (!BeingDramatic && TombRoomManager.IsObjectInATombRoom(Actor)))
                {
                    TraitFunctions.TraitReactionToDanger(Actor, ReactionSpeed.NowOrLater);
                }
                if (BeingDramatic)
                {
                    Actor.BuffManager.AddElement(BuffNames.Thespian, Origin.FromFakingPassout);
                }
                // True only when the sleep ran its full time; early exits give false.
                return passedOutAndTimedOut;
            }

            /// <summary>
            /// Repeats the wake-up, effect and jig teardown so they are released even if Run stops
            /// before its own teardown. Each step checks for null, so running it after a normal Run
            /// does no harm.
            /// </summary>
            public override void Cleanup()
            {
                Actor.SetIsSleeping(false);

                if (this.mZzz != null)
                {
                    this.mZzz.Stop();
                    this.mZzz.Dispose();
                    this.mZzz = null;
                }

                DestroyJig();

                base.Cleanup();
            }

            private void DestroyJig()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }
            }



            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(PassOut.kIconNameHash, 0x2F7D0004u, 0u), ThumbnailSize.Medium);
            }

            private SocialJigOnePerson CreateSleepingJig()
            {
                SimDescription sd = Actor.SimDescription;

                // Humans use the human sleeping jig; dogs, small dogs, cats and horses use their
                // own jigs, and any other species gets null.
                if (sd.IsHuman)
                    return GlobalFunctions.CreateObjectOutOfWorld("SleepingJig") as SocialJigOnePerson;

                switch (sd.Species)
                {
                    case CASAgeGenderFlags.Dog:
                        return GlobalFunctions.CreateObjectOutOfWorld("dogGenericIdleJig", ProductVersion.EP5) as SocialJigOnePerson;
                    case CASAgeGenderFlags.Cat:
                    case CASAgeGenderFlags.LittleDog:
                        return GlobalFunctions.CreateObjectOutOfWorld("smallPetGenericIdleJig", ProductVersion.EP5) as SocialJigOnePerson;
                    case CASAgeGenderFlags.Horse:
                        return GlobalFunctions.CreateObjectOutOfWorld("horsePassOutJig", ProductVersion.EP5) as SocialJigOnePerson;
                    default:
                        return null;
                }
            }


            /// <summary>
            /// Turns on the adult or child footprint to fit the human Sim's age, so placement and
            /// routing allow for the right body size; pet jigs keep their footprint as created.
            /// </summary>
            private void PreProcessBeforeRoute()
            {
                if (Actor.SimDescription.IsHuman)
                {
                    if (Actor.SimDescription.TeenOrAbove)
                    {
                        mJig.EnableFootprint("adultShape");
                        mJig.DisableFootprint("childShape");
                    }
                    else
                    {
                        mJig.DisableFootprint("adultShape");
                        mJig.EnableFootprint("childShape");
                    }
                }
            }

            private void SetStateMachine(bool isSleepOnFloor)
            {
                SimDescription sd = Actor.SimDescription;

                if (sd.IsHuman)
                {
                    this.EnterStateMachine("PassOut", "Enter", "x");
                    // Sleep-on-floor never uses the knocked-out animation, whatever the caller
                    // set.
                    if (isSleepOnFloor)
                    {
                        IsKnockedOut = false;
                    }
                    this.SetParameter("isKnockedOut", IsKnockedOut);
                    this.SetParameter("skipCollapse", SkipCollapseJig);
                    return;
                }

                // Dogs, small dogs and cats share the pet machine, horses use their own, and other
                // species enter none.
                switch (sd.Species)
                {
                    case CASAgeGenderFlags.Dog:
                    case CASAgeGenderFlags.LittleDog:
                    case CASAgeGenderFlags.Cat:
                        this.EnterStateMachine("PetPassOut", "Enter", "x");
                        return;
                    case CASAgeGenderFlags.Horse:
                        this.EnterStateMachine("HorseSleep", "Enter", "x");
                        return;
                    default:
                        return;
                }
            }
        }

        public class BuffInstanceExhausted : BuffInstance
        {
            /// <summary>
            /// Sim whose alarm is set and who gets PassOut pushed; OnAddition sets it before the
            /// first alarm.
            /// </summary>
            public Sim AlarmOwner;
            private SimDescription mTargetSim;
            /// <summary>
            /// Holds the pending pass-out alarm; kInvalidHandle means none is set, and OnAddition
            /// checks for it so it never arms a second alarm.
            /// </summary>
            public AlarmHandle PassOutAlarm = AlarmHandle.kInvalidHandle;

            public BuffInstanceExhausted()
            { }

            public BuffInstanceExhausted(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return new BuffInstanceExhausted(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Removing the alarm here is what stops the pass-out cycle when the buff ends.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                bm.Actor.RemoveAlarm(PassOutAlarm);
                PassOutAlarm = AlarmHandle.kInvalidHandle;
                base.Dispose(bm);
            }

            public override void SetTargetSim(SimDescription targetSim)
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

            public override string BuffName
            {
                get
                {
                    // A set target Sim who is an adult vampire turns the name into Drained;
                    // otherwise the base name is used.
                    if (TargetSim != null && TargetSim.IsVampire && TargetSim.YoungAdultOrAbove)
                    {
                        return kDrainedBuffName;
                    }
                    return base.BuffName;
                }
            }

            public override string Description
            {
                get
                {
                    if (TargetSim != null && TargetSim.IsVampire && TargetSim.YoungAdultOrAbove)
                    {
                        return kDrainedBuffDescription;
                    }
                    return base.Description;
                }
            }

            /// <summary>
            /// Pushes PassOut at high priority, or a short-out for Frankenstein Sims, unless the
            /// Sim is at work or has PassOut queued already. The alarm is reset in every case, so
            /// the Sim keeps getting new chances to pass out while the buff lasts.
            /// </summary>
            public void PassOutDelegate()
            {
                if (AlarmOwner.Occupation == null || !AlarmOwner.Occupation.IsAtWork)
                {
                    if (AlarmOwner.SimDescription.IsFrankenstein)
                    {
                        OccultFrankenstein.PushFrankensteinShortOut(AlarmOwner);
                    }
                    else if (!AlarmOwner.InteractionQueue.HasInteractionOfType(PassOut.Singleton))
                    {
                        InteractionInstance passOut = PassOut.Singleton.CreateInstance(AlarmOwner, AlarmOwner, new InteractionPriority(InteractionPriorityLevel.High), false, false);
                        AlarmOwner.InteractionQueue.AddNext(passOut);
                    }
                }
                BuffExhausted.ResetPassOutAlarm(this, AlarmOwner);
            }
        }

        public BuffExhausted(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceExhausted(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (!base.ShouldAdd(bm, axisEffected, moodValue))
                return false;

            // Sims with any buff that stops sleepiness never get Exhausted.
            if (bm.Actor.HasBuffsToPreventSleepiness())
                return false;

            return true;
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            TraitFunctions.SearchForEvilSimToTriggerLaugh(bm.Actor);

            // Being exhausted while swimming adds the Drowning buff.
            SwimmingInPool spf = bm.Actor.Posture as SwimmingInPool;
            if (null != spf)
            {
                bm.AddElement(BuffNames.Drowning, Origin.FromSwimming);
            }

            Sim actor = bm.Actor;
            //Exhausted Vampire
            if (actor.SimDescription.IsVampire && actor.SimDescription.YoungAdultOrAbove)
            {
                bi.mBuffName = kDrainedBuffName;
                bi.mDescription = kDrainedBuffDescription;
                bi.mThumbKey = ResourceKey.CreatePNGKey("moodlet_drained", 0);
            }

            // Toddlers and younger cry and, for a standing toddler, get a sleep queued; they
            // return early, so they get no pass-out alarm, distress idle or riding logic.
            if (actor.SimDescription.ToddlerOrBelow)
            {
                if (actor.SimDescription.Age == CASAgeGenderFlags.Toddler)
                {
                    if (actor.Posture.Satisfies(CommodityKind.Standing, null) && !actor.InteractionQueue.HasInteractionOfType(Children.Sleep.Singleton))
                    {
                        InteractionInstance sleepInteraction = Children.Sleep.Singleton.CreateInstance(actor, actor, new InteractionPriority(InteractionPriorityLevel.Zero), false, false);
                        actor.InteractionQueue.Add(sleepInteraction);
                    }
                }
                actor.IdleManager.StartCrying(IdleManager.CryingReasons.Energy);
                return;
            }

            BuffInstanceExhausted buffInstanceExhausted = bi as BuffInstanceExhausted;
            // Re-adding to an instance that still has an alarm keeps the existing alarm rather
            // than starting another.
            if (buffInstanceExhausted.PassOutAlarm == AlarmHandle.kInvalidHandle)
            {
                buffInstanceExhausted.AlarmOwner = actor;
                ResetPassOutAlarm(buffInstanceExhausted, actor);
            }
            actor.IdleManager.ScheduleIdle(bi.GetDistressIdlePriority(), bi);

            //start throw off alarm for ride.
            if (actor.IsPet)
            {
                BeingRiddenPosture beingRidden = actor.BeingRiddenPosture;
                if (beingRidden != null)
                {
                    Sim rider = beingRidden.Rider;
                    string throwMessage = BeingRiddenPosture.LocalizeString(rider.IsFemale, "ExhaustedThrowWarning", new object[]{
						actor,
						rider
					});
                    rider.ShowTNSIfSelectable(throwMessage, StyledNotification.NotificationStyle.kGameMessagePositive, rider.ObjectId, actor.ObjectId);
                    rider.RidingPosture.PushRiderToDismount();
                    beingRidden.AddThrowAlarm();
                }
            }
        }

        private static void ResetPassOutAlarm(BuffExhausted.BuffInstanceExhausted instance, Sim s)
        {
            // Gaussian draw between the start and end tunables, 20 and 200 minutes by default, so
            // most delays fall near the middle.
            float timeToPassOut = RandomUtil.RandomFloatGaussianDistribution(BuffExhausted.kPassOutMinutesStart, BuffExhausted.kPassOutMinutesEnd);
            instance.PassOutAlarm = s.AddAlarm(timeToPassOut, TimeUnit.Minutes, new AlarmTimerCallback(instance.PassOutDelegate), "Buff Exhausted: Pass Out", AlarmType.DeleteOnReset);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            // Non-pets stop the energy crying that toddlers start; for a pet still being ridden,
            // the throw-off alarm is removed. Disposing the instance then clears the pass-out
            // alarm.
            if (!actor.IsPet)
            {
                actor.IdleManager.StopCrying(IdleManager.CryingReasons.Energy);
            }
            else if (actor.BeingRiddenPosture != null)
            {
                //Now that the pet is OK, remove throw off alarm.
                actor.BeingRiddenPosture.RemoveThrowAlarm();
            }
            bi.Dispose(bm);
        }

        public override IdleAnimationPriority GetDistressIdlePriority(float timeoutCount)
        {
            return IdleAnimationPriority.DistressHigh;
        }
    }
}
