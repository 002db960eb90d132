/*
 * Tracks a hidden skill for teen driving lessons and runs each lesson as an interaction in which
 * the actor drives a car along a route while the target follows. TryGetCarForLearnToDrive picks a
 * usable car belonging to the teen or the adult. Run reserves that car and moves it into the
 * actor's inventory when needed. It then adds the skill and a relationship update and plans a
 * route to a random off-screen road point. A repeating one-minute alarm runs the lesson: it varies
 * the car's speed by skill level and extends the route shortly before its end. Once the actor can
 * drive or must exit, it routes back near the starting point and stops. Cleanup undoes the
 * reservation, car tuning, motive deltas and inventory move.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.UI;
namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill that is never shown in the UI; its static helpers choose the lesson car and report
    /// whether a Sim has reached the top level.
    /// </summary>
    public class LearnToDriveSkill : Skill
    {
        private const string sLocalizationKey = "Gameplay/Skills/LearnToDriveSkill";
        #region Localization
        /// <summary>
        /// Builds the full key by joining the skill path, a colon and the name, e.g. "Foo" becomes
        /// "Gameplay/Skills/LearnToDriveSkill:Foo".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Skills/LearnToDriveSkill:" + name, parameters);
        }
        #endregion
        public LearnToDriveSkill(SkillNames guid)
            : base(guid)
        {

        }
        private LearnToDriveSkill()
        {

        }
        /// <summary>
        /// Returning false keeps this skill out of the skill UI.
        /// </summary>
        public override bool IsVisibleInUI()
        {
            return false;
        }
        /// <summary>
        /// Picks roles from the actor's age: a young-adult-or-older actor is the adult and the
        /// target the teen, otherwise the roles are swapped. Returns false unless the adult really
        /// is young adult or older and the teen really is a teen. For example, with two teens the
        /// actor becomes teen and the other teen becomes adult, which fails. The out values are set
        /// even when it returns false.
        /// </summary>
        private static bool DetermineAdultAndTeen(Sim actor, Sim target, out Sim adult, out Sim teen)
        {
            if (actor.SimDescription.YoungAdultOrAbove)
            {
                adult = actor;
                teen = target;
            }
            else
            {
                teen = actor;
                adult = target;
            }
            if (!adult.SimDescription.YoungAdultOrAbove || !teen.SimDescription.Teen)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Keeps the two Sims and the key suffix so the greyed-out tooltip text can be built later,
        /// when Callback runs.
        /// </summary>
        [Persistable]
        private class GreyedOutTooltipHelper
        {
            public Sim Actor;
            public Sim Target;
            public string TextKey;

            /// <summary>
            /// Localizes with gender, passing Actor first and Target second as parameters.
            /// </summary>
            public string Callback()
            {
                return Localization.LocalizeGenderString("Gameplay/Skills/LearnToDriveSkill:" + TextKey, new object[]
                {
                    this.Actor,
                    this.Target
                });
            }
        }
        /// <summary>
        /// Tries cars in this order: the teen's preferred usable car, the adult's preferred one,
        /// any usable car of the teen, then any of the adult. Both lookups use the target's current
        /// lot. It returns false with no tooltip when the roles are invalid. When neither Sim has a
        /// car, it returns false with a tooltip chosen by household and role.
        /// </summary>
        public static bool TryGetCarForLearnToDrive(Sim actor, Sim target, bool setPendingUse, out Vehicle car, ref GreyedOutTooltipCallback greyedOutTooltipCallback
            )
        {
            Sim sim, sim2;
            if (!DetermineAdultAndTeen(actor, target, out sim, out sim2))
            {
                car = null;
                return false;
            }
            Vehicle vehicle = null;
            Vehicle vehicle2 = null;
            Lot lotCurrent = target.LotCurrent;
            // setPendingUse is passed through to the lookup; ChooseVehicle clears PendingUse on
            // the car that was not chosen.
            vehicle = sim2.GetOwnedAndUsableVehicle(lotCurrent, setPendingUse, false, true, false);
            if (vehicle != null && vehicle == sim2.GetPreferredVehicle())
            {
                // On this early exit the adult's lookup has not run yet, so vehicle2 is still null
                // and there is nothing to release.
                ChooseVehicle(vehicle, vehicle2, setPendingUse, out car);
                return true;
            }
            // The adult's car is looked up only when the teen has no usable preferred car.
            vehicle2 = sim.GetOwnedAndUsableVehicle(lotCurrent, setPendingUse, false, true, false);
            if (vehicle2 != null && vehicle2 == sim.GetPreferredVehicle())
            {
                ChooseVehicle(vehicle2, vehicle, setPendingUse, out car);
                return true;
            }
            // Neither car is preferred, so the teen's usable car wins over the adult's.
            if (vehicle != null)
            {
                ChooseVehicle(vehicle, vehicle2, setPendingUse, out car);
                return true;
            }
            if (vehicle2 != null)
            {
                ChooseVehicle(vehicle2, vehicle, setPendingUse, out car);
                return true;
            }
            GreyedOutTooltipHelper greyedOutTooltipHelper = new GreyedOutTooltipHelper();
            greyedOutTooltipHelper.Actor = actor;
            greyedOutTooltipHelper.Target = target;
            // Builds the key from the household relation and from who started the interaction. For
            // example, an adult actor from another household gives
            // "NoCarForLearnToDriveTooltipDifferentHouseholdAdultActor".
            bool flag = sim.Household == sim2.Household;
            string text = flag ? "Same" : "Different";
            string str = sim == actor ? "Adult" : "Teen";
            greyedOutTooltipHelper.TextKey = "NoCarForLearnToDriveTooltip" + text + "Household" + str + "Actor";
            greyedOutTooltipCallback = new GreyedOutTooltipCallback(greyedOutTooltipHelper.Callback);
            car = null;
            return false;
        }
        /// <summary>
        /// Always outputs chosenVehicle. When setPendingUse is true, it also clears PendingUse on
        /// the other car, if there is one, it differs and it is an IOwnableVehicle.
        /// </summary>
        private static void ChooseVehicle(Vehicle chosenVehicle, Vehicle otherVehicle, bool setPendingUse, out Vehicle car
            )
        {
            if (setPendingUse && otherVehicle != null && otherVehicle != chosenVehicle)
            {
                IOwnableVehicle ownableVehicle = otherVehicle as IOwnableVehicle;
                if (ownableVehicle != null)
                {
                    ownableVehicle.PendingUse = false;
                }
            }
            car = chosenVehicle;
        }
        /// <summary>
        /// A Sim counts as having learned once the skill level reaches the maximum supported level
        /// for LearnToDrive.
        /// </summary>
        public static bool SimHasLearnedToDrive(SimDescription simDescription)
        {
            return simDescription.SkillManager.GetSkillLevel(SkillNames.LearnToDrive) >= SkillManager.GetMaximumSupportedSkillLevel(SkillNames.LearnToDrive);
        }
        /// <summary>
        /// Localized text for when the skill must be learned first; it takes no parameters.
        /// </summary>
        public static string NeedSkillFirstTooltip()
        {
            return Localization.LocalizeString("Gameplay/Skills/LearnToDriveSkill:NeedSkillFirst", new object[0]);

        }
        /// <summary>
        /// Lesson interaction: the Actor drives and the Target follows. SelectedVehicle exposes the
        /// chosen car through Sim.ISelectVehicleInteraction.
        /// </summary>
        public class LearnToDrive : Interaction<Sim, Sim>, Sim.ISelectVehicleInteraction
        {
            private const string sLocalizationKey = "Gameplay/Skills/LearnToDriveSkill/LearnToDrive";
            #region Localization
            /// <summary>
            /// Builds the key from the interaction's own path, a colon and the name.
            /// </summary>
            private static string LocalizeGenderString(string name, params object[] parameters)
            {
                return Localization.LocalizeGenderString("Gameplay/Skills/LearnToDriveSkill/LearnToDrive:" + name, parameters);
            }
            #endregion
            /// <summary>
            /// Mean minutes until the next speed change, indexed by skill level clamped to 0..2;
            /// higher levels change speed less often.
            /// </summary>
            [TunableComment("Time between speed changes at each skill level.")]
            [Tunable]
            private static float[] kMeanTimeBetweenSpeedChange = new float[]
            {
                2,
                4,
                6
            };
            /// <summary>
            /// Indexed by mDrivingState, which AlarmCallback keeps within one of the skill level
            /// and inside 0..3.
            /// </summary>
            [TunableComment("Driving speeds.  A group of three moving up with skill level is used.")]
            [Tunable]
            private static float[] kDrivingSpeeds = new float[]
            {
                1,
                4,
                10,
                15
            };
            /// <summary>
            /// Read at the same index as kDrivingSpeeds, so the two arrays must line up.
            /// </summary>
            [Tunable]
            [TunableComment("Driving accelerations.  A group of three moving up with skill level is used.")]
            private static float[] kDrivingAccels = new float[]
            {
                100,
                20,
                10,
                10
            };
            /// <summary>
            /// Read at the same index as speed and used as the suffix of the "veh_learn_loop_"
            /// sound name.
            /// </summary>
            [TunableComment("Driving sounds.  These should match up with the tunables speeds & accelerations.")]
            [Tunable]
            private static string[] kDrivingSounds = new string[]
            {
                "low",
                "low",
                "med",
                "med",
                "high"
            };
            /// <summary>
            /// Relationship update the target applies toward the actor while the lesson runs,
            /// removed in RemoveSocialMotiveDelta.
            /// </summary>
            [TunableComment("Social STC for this interaction.")]
            [Tunable]
            private static CommodityTypes kRelationshipSTC = CommodityTypes.Friendly;
            [TunableComment("STC delta per Sim hour.")]
            [Tunable]
            private static float kRelationshipDeltaSTC = 50;
            [TunableComment("LTR delta per Sim hour.")]
            [Tunable]
            private static float kRelationshipDeltaLTR = 8;
            /// <summary>
            /// Added as a Social delta, and kStressChange as a negative Fun delta, on whatever
            /// interaction the target is running.
            /// </summary>
            [TunableComment("Social gain for adult.")]
            [Tunable]
            private static float kSocialChange = 10f;
            [TunableComment("Stress gain for adult.")]
            [Tunable]
            private static float kStressChange = 10f;
            /// <summary>
            /// Plan draws each new leg's distance uniformly between this and
            /// kMaximumDistancePerSegment.
            /// </summary>
            [Tunable]
            [TunableComment("Must be large enough that route planner chooses to use a car!  Minimum is currently 110m.")]
            private static float kMinimumDistancePerSegment = 150f;
            [TunableComment("Must be large enough that route planner chooses to use a car!  Minimum is currently 110m.")]
            [Tunable]
            private static float kMaximumDistancePerSegment = 300f;
            [TunableComment("Minimum LTR for non-household Sims for Teach to Drive. (Adult offering to Teen)")]
            [Tunable]
            public static float kTeachToDriveNonHouseholdSimsMinimumLTR = 50;
            [TunableComment("Minimum LTR for non-household Sims for Learn to Drive. (Teen asking Adult)")]
            [Tunable]
            public static float kLearnToDriveNonHouseholdSimsMinimumLTR = 50;
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, Sim, LearnToDrive>
            {

                /// <summary>
                /// Availability is decided entirely by SocialTest.TestCanLearnToDrive, with null as
                /// its third argument.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return SocialTest.TestCanLearnToDrive(a, target, null, isAutonomous, ref greyedOutTooltipCallback);
                }
            }
            private Vehicle mSelectedVehicle;
            /// <summary>
            /// Set only when the car came from another Sim's inventory, together with
            /// mOriginalInventory, so Cleanup can move it back.
            /// </summary>
            private IGameObject mOriginalVehicle;
            private Inventory mOriginalInventory;
            /// <summary>
            /// Actor position when the lesson starts; the return leg heads for a road spot near it.
            /// </summary>
            private Vector3 mOrigin;
            private bool mSetReservedVehicle;
            private MotiveDelta mSocialMotive;
            private MotiveDelta mStressMotive;
            private InteractionInstance mMotiveDeltaInteraction;
            /// <summary>
            /// Car whose speed and acceleration were overridden; ResetCarTuning restores that car's
            /// own values.
            /// </summary>
            private Vehicle mCarTuningChangedVehicle;
            private bool mRelationshipUpdateActive;
            private AlarmHandle mAlarmHandle;
            /// <summary>
            /// Index into the speed, acceleration and sound arrays; it starts at 0 and moves one
            /// step per speed change.
            /// </summary>
            private int mDrivingState;
            /// <summary>
            /// True while a route callback is registered near the end of the current route, so each
            /// plan gets only one.
            /// </summary>
            private bool mCallbackRegistered;
            /// <summary>
            /// Time after which the next speed change may happen; its default lets the first
            /// driving tick change speed.
            /// </summary>
            private DateAndTime mSpeedChangeTime;
            private bool mSentCompletionEvent;
            private ObjectSound mSpeedUpSlowDownSound;
            /// <summary>
            /// Main route built in Run; OnRouteFinished compares against it.
            /// </summary>
            private Route mRoute;

            /// <summary>
            /// The car that the Sim is going to drive.
            /// </summary>
            public Vehicle SelectedVehicle
            {
                get
                {
                    return mSelectedVehicle;
                }
            }
            /// <summary>
            /// Clears the selected car only when the finished route is the lesson's own route,
            /// whatever the result.
            /// </summary>
            public void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
            {
                if (r == mRoute)
                {
                    mSelectedVehicle = null;
                }
            }

            protected override bool Run()
            {
                int maximumSupportedSkillLevel = SkillManager.GetMaximumSupportedSkillLevel(SkillNames.LearnToDrive);
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                // Passing true marks the chosen car pending use; Cleanup clears that flag again.
                if (!LearnToDriveSkill.TryGetCarForLearnToDrive(Actor, Target, true, out mSelectedVehicle, ref greyedOutTooltipCallback))
                {
                    NotificationSystem.ShowWithAutomaticGender(TNSNames.LearnToDriveNoCarAvailable, new object[]
                    {
                        Target,
                        Actor
                    });
                    return false;
                }
                // mSetReservedVehicle records the reservation so Cleanup releases it even if Run
                // returns early.
                Actor.SetReservedVehicle(mSelectedVehicle);
                Route.SetRouteSoundSpec(mSelectedVehicle.ObjectId, new RouteSoundSpec("veh_learn_start_loop", "veh_learn_stop"));
                mSetReservedVehicle = true;
                // A car that is not in an inventory and not on the actor's home lot must fit into
                // the target's inventory, or the lesson fails.
                if (!mSelectedVehicle.InInventory && mSelectedVehicle.GetOwnerLot() != Actor.LotHome && !Target.Inventory.TryToAdd(mSelectedVehicle))
                {
                    return false;
                }
                // A car in an inventory other than the actor's is moved there, and its source is
                // remembered so Cleanup can return it.
                if (mSelectedVehicle.InInventory && !Actor.Inventory.Contains(mSelectedVehicle))
                {
                    mOriginalVehicle = mSelectedVehicle;
                    mOriginalInventory = mSelectedVehicle.ItemComp.InventoryParent;
                    if (!Actor.Inventory.TryToMove(mSelectedVehicle))
                    {
                        return false;
                    }
                }
                // Recorded before any driving so the return leg can aim back here.
                mOrigin = Actor.Position;
                // Makes sure the skill element exists before the level is read or gained during
                // the lesson.
                Actor.SkillManager.AddElement(SkillNames.LearnToDrive);
                base.StandardEntry();
                BeginCommodityUpdates();
                // The meter stays hidden until AlarmCallback finds the actor in a vehicle and
                // shows it again.
                if (Actor.SkillManager.SkillMeter != null)
                {
                    Actor.SkillManager.SkillMeter.RemoveFromWorld();
                }
                AddSocialMotiveDelta();
                StartAlarm();
                // An interrupt mask of 0 keeps exit reasons from cutting the route; AlarmCallback
                // sets a mask when the lesson should end.
                mRoute = Actor.CreateRoute();
                mRoute.ExitReasonsInterrupt = 0;
                Plan(mRoute, false, false);
                List<Sim> list = new List<Sim>();
                list.Add(Target);
                // Blocks until the route ends, with the target following. The teardown then runs
                // in reverse order of setup.
                Actor.DoRouteWithFollowers(mRoute, list);
                StopAlarm();
                RemoveSocialMotiveDelta();
                EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }
            [Conditional("EA_DEBUG_RELEASE"), Conditional("EA_DEBUG")]
            private void ValidateTuning(Array tunable, string tunableName, int expectedLength)
            {
            }

            private void StartAlarm()
            {
                // The guard keeps a second alarm from being added. The alarm fires every Sim
                // minute, starting one minute in, and is owned by the actor.
                if (mAlarmHandle == AlarmHandle.kInvalidHandle)
                {
                    mAlarmHandle = AlarmManager.Global.AddAlarmRepeating(1f, TimeUnit.Minutes, AlarmCallback,
                        1f, TimeUnit.Minutes, "Learn to Drive Speed Adjustment", AlarmType.DeleteOnReset, Actor);
                }
            }
            private void StopAlarm()
            {
                // Can be called repeatedly from AlarmCallback, Run and Cleanup; the handle is
                // reset so later calls do nothing.
                if (mAlarmHandle != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mAlarmHandle);
                    mAlarmHandle = AlarmHandle.kInvalidHandle;
                }
            }
            /// <summary>
            /// Per-minute tick: it checks completion and keeps the follower situation alive. It
            /// then either steers the route toward the end of the lesson or changes the car's speed
            /// and keeps the route extending.
            /// </summary>
            private void AlarmCallback()
            {
                this.UpdateLoop();
                TrySendCompletionEvent();
                FollowerMeetUpAtPoint followerMeetUpAtPoint;
                // Without the target's GoHereWithSituation, the follower is gone and the lesson is
                // canceled.
                GoHereWithSituation situationOfType = Target.GetSituationOfType<GoHereWithSituation>();
                if (situationOfType != null)
                {
                    // Every tick renames the follower interaction, blocks its exit reasons and
                    // resets the situation timeout so it does not lapse.
                    situationOfType.FollowerInteractionName = new GreyedOutTooltipCallback(GetInteractionNameForAdult);
                    situationOfType.FollowerExitReasons = ExitReason.None;
                    situationOfType.ResetTimeoutTimer();
                    // If the target, while running its meet-up interaction, has been asked to
                    // exit, the actor's lesson is canceled too.
                    if (situationOfType.FollowerInteractions.TryGetValue(Target, out followerMeetUpAtPoint) && Target.CurrentInteraction == followerMeetUpAtPoint && Target.HasExitReason(ExitReason.Default))
                    {
                        Actor.AddExitReason(ExitReason.CanceledByScript);
                    }
                    // Motive deltas attach to the target's current interaction, so new ones are
                    // added whenever that interaction changes.
                    if (Target.CurrentInteraction != mMotiveDeltaInteraction)
                    {
                        mMotiveDeltaInteraction = Target.CurrentInteraction;
                        if (mMotiveDeltaInteraction != null)
                        {
                            mSocialMotive = mMotiveDeltaInteraction.AddMotiveDelta(CommodityKind.Social, kSocialChange);
                            mStressMotive = mMotiveDeltaInteraction.AddMotiveDelta(CommodityKind.Fun, -kStressChange);
                        }
                    }
                }
                else
                {
                    Actor.AddExitReason(ExitReason.CanceledByScript);
                }
                Route currentRoute = base.Actor.RoutingComponent.GetCurrentRoute();
                Vehicle vehicle = base.Actor.Parent as Vehicle;
                // Ending branch: the actor can drive now, or has been asked to exit.
                if (Actor.SimDescription.CanDrive || Actor.HasExitReason(ExitReason.Default))
                {
                    StopAlarm();
                    if (currentRoute != null)
                    {
                        if (vehicle != null)
                        {
                            if (mCallbackRegistered)
                            {
                                // Drops the extend callback so the route stops growing.
                                currentRoute.UnregisterCallback(RouteCallbackContinue);
                            }
                            // Walks paths from the last backward, subtracting each length from the
                            // remaining distance until the remainder fits within 10 m of one path.
                            // For example, with 250 m left over paths of 100 and 200 m: after the
                            // 200 m path 50 remains, and 50-100 ≤ 10, so num becomes 100-50=50 and
                            // the callback sits on the segment found 40 m before the end.
                            float num = currentRoute.GetDistanceRemaining();
                            for (uint num2 = currentRoute.GetNumPaths(); num2 > 0u; num2 -= 1u)
                            {
                                float pathLength = currentRoute.GetPathLength(num2 - 1u);
                                if (num - pathLength <= 10f)
                                {
                                    num = pathLength - num;
                                    uint segmentAtDistanceBeforeEnd = currentRoute.GetSegmentAtDistanceBeforeEnd(num - 10f, true);
                                    currentRoute.RegisterCallback(RouteCallbackGoHome, RouteCallbackType.None, RouteCallbackConditions.EnteringSegment(segmentAtDistanceBeforeEnd));
                                    mCallbackRegistered = true;
                                    break;
                                }
                                num -= pathLength;
                            }
                            // No suitable segment was found, so the car stops smoothly right away.
                            if (!mCallbackRegistered)
                            {
                                RouteCallbackGetOut(currentRoute, null);
                            }
                            // Returns without Finished so the car can drive the return leg; only
                            // the speed override is undone here.
                            ResetCarTuning();
                            return;
                        }
                        // Not in a vehicle: a nonzero interrupt mask lets the Finished exit reason
                        // end the route.
                        currentRoute.ExitReasonsInterrupt = -5652481;
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
                else if (vehicle != null)
                {
                    if (currentRoute != null)
                    {
                        // While driving, the mask is set back to 0 every tick so exit reasons do
                        // not interrupt the route.
                        currentRoute.ExitReasonsInterrupt = 0;
                    }
                    if (Actor.SkillManager.SkillMeter != null)
                    {
                        Actor.SkillManager.SkillMeter.AddToWorld();
                    }
                    // Progress events are sent every minute the actor spends in a vehicle.
                    EventTracker.SendEvent(EventTypeId.kTeachingTeenToDrive, Target, Actor);
                    EventTracker.SendEvent(EventTypeId.kTeenLearningToDrive, Actor, Target);
                    DateAndTime dateAndTime = SimClock.CurrentTime();
                    if (dateAndTime > mSpeedChangeTime)
                    {
                        // If the actor's vehicle changed, the old car's tuning is restored before
                        // the new car is tuned.
                        if (vehicle != mCarTuningChangedVehicle)
                        {
                            this.ResetCarTuning();
                            mCarTuningChangedVehicle = vehicle;
                        }
                        int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.LearnToDrive);
                        // Clamps the skill level to the array; e.g. level 5 uses index 2, a mean
                        // of 6.
                        float num3 = kMeanTimeBetweenSpeedChange[MathUtils.Clamp(skillLevel, 0, kMeanTimeBetweenSpeedChange.Length - 1)];
                        // The delay lies between half and one and a half times the mean, e.g. mean
                        // 4 gives 2..6, added below as minutes.
                        float secondsFromNow = RandomUtil.RandomFloatGaussianDistribution(num3 - num3 / 2f, num3 + num3 / 2f);
                        mSpeedChangeTime = SimClock.Add(dateAndTime, TimeUnit.Minutes, secondsFromNow);
                        int num4 = RandomUtil.CoinFlip() ? -1 : 1;
                        this.mDrivingState += num4;
                        // A random step of ±1 is clamped to skill ±1, then to 0..3. For example,
                        // at skill 0 the state is 0 or 1; at skill 2, a step from 3 to 4 clamps
                        // back to 3.
                        this.mDrivingState = MathUtils.Clamp(this.mDrivingState, skillLevel - 1, skillLevel + 1);
                        this.mDrivingState = MathUtils.Clamp(this.mDrivingState, 0, kDrivingSpeeds.Length - 1);
                        float carSpeed = kDrivingSpeeds[this.mDrivingState];
                        float carAcceleration = kDrivingAccels[this.mDrivingState];
                        string text = kDrivingSounds[this.mDrivingState];
                        Route.SetCarAcceleration(vehicle.ObjectId, carAcceleration);
                        Route.SetCarSpeed(vehicle.ObjectId, carSpeed);
                        Vector3 empty;
                        // Sounds change only when the car is away from its current segment's start
                        // point. The loop follows the state, and a one-shot plays for speeding up
                        // or slowing down, replacing the previous one.
                        if (currentRoute != null && currentRoute.GetSegmentStartPoint(currentRoute.GetCurrentSegment(), out empty) && !empty.IsSimilarTo(vehicle.Position))
                        {
                            Route.SetRouteSoundSpec(vehicle.ObjectId, new RouteSoundSpec("veh_learn_loop_" + text, "veh_learn_stop"));
                            if (mSpeedUpSlowDownSound != null)
                            {
                                mSpeedUpSlowDownSound.Dispose();
                            }
                            mSpeedUpSlowDownSound = new ObjectSound(vehicle.ObjectId, (num4 == -1) ? "veh_learn_slowdown" : "veh_learn_speedup");
                            mSpeedUpSlowDownSound.Start();
                        }
                    }
                    // Registers a callback about 10 m before the route ends that replans onward.
                    // Plan clears the flag after splicing, so the extended route gets a fresh one.
                    if (!mCallbackRegistered && currentRoute != null)
                    {
                        uint segmentAtDistanceBeforeEnd2 = currentRoute.GetSegmentAtDistanceBeforeEnd(10f, true);
                        currentRoute.RegisterCallback(RouteCallbackContinue, RouteCallbackType.None, RouteCallbackConditions.EnteringSegment(segmentAtDistanceBeforeEnd2));
                        mCallbackRegistered = true;
                    }
                }
            }
            /// <summary>
            /// Name shown for the target's follower interaction, with target and actor as
            /// parameters.
            /// </summary>
            private string GetInteractionNameForAdult()
            {
                return LocalizeGenderString("AdultInteractionName", new object[]
                {
                    Target,
                    Actor
                });
            }
            /// <summary>
            /// Extends the route toward a new random road point.
            /// </summary>
            private void RouteCallbackContinue(Route r, RouteEvent re)
            {
                Plan(r, true, false);
            }
            /// <summary>
            /// Replans toward a road spot near mOrigin.
            /// </summary>
            private void RouteCallbackGoHome(Route r, RouteEvent re)
            {
                Plan(r, true, true);
            }
            /// <summary>
            /// Stops the car smoothly at the end of the return leg.
            /// </summary>
            private void RouteCallbackGetOut(Route r, RouteEvent re)
            {
                r.Stop(StopMode.Smooth);
            }
            /// <summary>
            /// An initial plan routes r in place. A replan builds a new route from the end of the
            /// current segment and splices it into the original after that segment. Destinations go
            /// into both routes. If planning fails or no GoHere path results, the actor gets
            /// RouteFailed.
            /// </summary>
            private void Plan(Route r, bool replan, bool goHome)
            {
                Route route = r;
                // Clears the original's destinations so old targets do not stay on the route being
                // extended.
                route.ClearDestinationList();
                if (replan)
                {
                    r = base.Actor.CreateRoute();
                }
                if (goHome)
                {
                    Vector3 vector = Vector3.Empty;
                    Quaternion identity = Quaternion.Identity;
                    // If no road spot is found near the origin, no destination is added before
                    // planning.
                    if (World.FindPlaceOnRoad(null, mOrigin, 4u, ref vector, ref identity))
                    {
                        RouteDestinations.RadialRangeDestination item = new RouteDestinations.RadialRangeDestination();
                        item.mCenterPoint = vector;
                        item.mfMinRadius = 0f;
                        item.mfMaxRadius = 10f;
                        r.AddDestination(item);
                        route.AddDestination(item);
                    }
                }
                else
                {
                    // Random leg distance, e.g. between 150 and 300 with the default tuning.
                    float @float = RandomUtil.GetFloat(kMinimumDistancePerSegment, kMaximumDistancePerSegment);
                    Vector3[] array;
                    Quaternion[] array2;
                    if (World.FindPlaceOnRoadOffScreen(null, Actor.Position, FindPlaceOnRoadOption.DEFAULT, @float, out array, out array2) && array != null)
                    {
                        Vector3[] array3 = array;
                        for (int i = 0; i < array3.Length; i++)
                        {
                            Vector3 center = array3[i];
                            RouteDestinations.RadialRangeDestination item = new RouteDestinations.RadialRangeDestination();
                            item.mCenterPoint = center;
                            item.mfMinRadius = 0f;
                            item.mfMaxRadius = 10f;
                            r.AddDestination(item);
                            route.AddDestination(item);
                        }
                    }
                }
                Vector3 startPoint;
                if (replan)
                {
                    // Starting from the end of the current segment lets the new part join where
                    // the car will be.
                    route.GetSegmentEndPoint(route.GetCurrentSegment(), out startPoint);
                    r.ReplanFromPoint(startPoint);
                }
                else
                {
                    r.Plan();
                }
                bool flag = false;
                if (r.PlanResult.Succeeded())
                {
                    if (replan)
                    {
                        // Splices after the current segment, then points r back at the original so
                        // the checks below act on the route being driven.
                        route.Replace(route.GetCurrentSegment() + 1u, r);
                        mCallbackRegistered = false;
                        r = route;
                    }
                    if (goHome)
                    {
                        // On the return leg the car stops about 10 m before the end.
                        uint segmentAtDistanceBeforeEnd = r.GetSegmentAtDistanceBeforeEnd(10f, true);
                        r.RegisterCallback(RouteCallbackGetOut, RouteCallbackType.None, RouteCallbackConditions.EnteringSegment(segmentAtDistanceBeforeEnd));
                    }
                    // Without a GoHere path the plan is treated as failed.
                    for (uint num = r.GetNumPaths(); num > 0u; num -= 1u)
                    {
                        if (r.GetPathData(num - 1u).PathType == PathType.GoHere)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                if (!flag)
                {
                    base.Actor.AddExitReason(ExitReason.RouteFailed);
                }
            }
            /// <summary>
            /// Sends the learned events at most once per instance, only after StandardEntry and
            /// once the actor can drive; it is called from each tick and from Cleanup.
            /// </summary>
            private void TrySendCompletionEvent()
            {
                if (base.StandardEntryCalled && !mSentCompletionEvent && Actor.SimDescription.CanDrive)
                {
                    mSentCompletionEvent = true;
                    EventTracker.SendEvent(EventTypeId.kTaughtTeenToDrive, Target, Actor);
                    EventTracker.SendEvent(EventTypeId.kTeenLearnedToDrive, Actor, Target);
                }
            }
            /// <summary>
            /// Restores the tuned car's own acceleration and speed and refreshes its sound spec;
            /// the cast requires the tuned vehicle to be a Car.
            /// </summary>
            private void ResetCarTuning()
            {
                if (mCarTuningChangedVehicle != null)
                {
                    Route.SetCarAcceleration(this.mCarTuningChangedVehicle.ObjectId, this.mCarTuningChangedVehicle.CarAcceleration);
                    Route.SetCarSpeed(this.mCarTuningChangedVehicle.ObjectId, this.mCarTuningChangedVehicle.CarSpeed);
                    ((Car)this.mCarTuningChangedVehicle).UpdateCarSoundSpec();
                }
            }
            /// <summary>
            /// Starts the target's relationship update toward the actor; the flag lets the removal
            /// run only after this was added.
            /// </summary>
            private void AddSocialMotiveDelta()
            {
                Target.SocialComponent.AddRelationshipUpdate(Actor, kRelationshipSTC, kRelationshipDeltaSTC, kRelationshipDeltaLTR);
                mRelationshipUpdateActive = true;
            }
            /// <summary>
            /// Removes the deltas and the update, then clears every field, so a second call does
            /// nothing.
            /// </summary>
            private void RemoveSocialMotiveDelta()
            {
                if (mMotiveDeltaInteraction != null)
                {
                    mMotiveDeltaInteraction.RemoveMotiveDelta(mSocialMotive);
                    mMotiveDeltaInteraction.RemoveMotiveDelta(mStressMotive);
                }
                if (mRelationshipUpdateActive && Target != null && Target.SocialComponent != null)
                {
                    Target.SocialComponent.RemoveRelationshipUpdate(Actor);
                }
                mMotiveDeltaInteraction = null;
                mSocialMotive = null;
                mStressMotive = null;
                mRelationshipUpdateActive = false;
            }
            /// <summary>
            /// Runs whether or not Run completed; each step checks its own field. The alarm stops
            /// first so no tick changes state during teardown.
            /// </summary>
            public override void Cleanup()
            {
                StopAlarm();
                RemoveSocialMotiveDelta();
                TrySendCompletionEvent();
                ResetCarTuning();
                if (mSpeedUpSlowDownSound != null)
                {
                    mSpeedUpSlowDownSound.Dispose();
                    mSpeedUpSlowDownSound = null;
                }
                if (mSetReservedVehicle)
                {
                    Actor.SetReservedVehicle(null);
                }
                // Clears the pending-use mark set when the car was chosen.
                IOwnableVehicle ownableVehicle = mSelectedVehicle as IOwnableVehicle;
                if (ownableVehicle != null)
                {
                    ownableVehicle.PendingUse = false;
                }
                // Returns a borrowed car to its original inventory unless it is already there.
                if (mOriginalInventory != null && !mOriginalInventory.Contains(mOriginalVehicle))
                {
                    mOriginalInventory.TryToMove(mOriginalVehicle);
                }
                base.Cleanup();
            }
        }
    }
}
