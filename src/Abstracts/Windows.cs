/*
 * Gives window objects their look-out, peep-in, look-through and rain-watching interactions, plus
 * a fire lifecycle that can spread between windows on a lot. Every look interaction first calls
 * RouteToWindow. That picks either a pet's paws-on-wall spot or a cone in front of one face of the
 * window, and the interaction's result depends on that route. The look-out, peep-in and rain
 * interactions then run their loop between WindowLookPreLoop and WindowLookPostLoop, which must
 * receive the same paws flag. The fire state moves from None to Smoking or OnFire and ends at
 * PutOut, driven by three alarms whose handles are shared fields. CleanUp clears all three alarms,
 * both when a fire is extinguished and on Dispose, and the lot's FireManager is told when a window
 * fire starts and stops.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.Controller;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Abstract base for windows. Through IExtinguishable, generic extinguish code (such as
    /// ExtinguishWindow below) can ask it for timing, animation and reachability.
    /// </summary>
    public abstract class Windows : RoomConnectionObject, IExtinguishable, IStayInCommonSeason
    {
        /// <summary>
        /// PutOut ends the cycle: StartOnFire and TestCanBeSetOnFire both accept only None, so a
        /// window that was put out cannot catch fire again. IsOnFire counts both Smoking and OnFire
        /// as burning.
        /// </summary>
        public enum FireStates
        {
            None,
            Smoking,
            OnFire,
            PutOut
        }
        private const string kFirstFloorExtinguishEffectName = "ep2fireextinguisherfloor1";
        private const string kSecondFloorExtinguishEffectName = "ep2fireextinguisherfloor2";
        /// <summary>
        /// Levels 0 and 1 can burn and be extinguished. A window at level 2 or higher is skipped by
        /// TestCanBeSetOnFire, CanExtinguish and the ExtinguishWindow test.
        /// </summary>
        private const int kMaxLevelFireHeight = 2;
        #region Tuning
        /// <summary>
        /// 0x1e is 30. LookOutWindow.Run passes it to SetInteractionLookAt, well below the 90 that
        /// LookThrough uses.
        /// </summary>
        [Tunable, TunableComment("Range: 0 to 100. Description: How important to look at a Window when performing the autonomous interaction 'Look out of window'")]
        private static int kLookAtPriorityToLookOutOfWindow = 0x1e;
        /// <summary>
        /// RouteToFrontOfWindow adds the window depth (Dimensions.z) to this value, so a window 0.3
        /// deep gives a routing ring from 1.55 to 2.0.
        /// </summary>
        [Tunable, TunableComment("Minimum distance between a sim and the window with which he/she is interacting. Positive float.")]
        private static float kMinConeDistanceBetweenSimAndWindow = 1.25f;
        [Tunable, TunableComment("Maximum distance between a sim and the window with which he/she is interacting. Positive float. At least greater than its min counterpart.")]
        private static float kMaxConeDistanceBetweenSimAndWindow = 2f;
        /// <summary>
        /// Passed straight through GetRouteToCone to PlanToPointRadialRange as the cone width
        /// around the chosen face direction.
        /// </summary>
        [Tunable, TunableComment("Angle of the cone in front of the window. Positive float between 0 and 180.")]
        private static float kConeAngleToViewWindow = 45f;
        /// <summary>
        /// RouteToSimOutside uses this and kMaxDistanceFromPeepingSim as the ring where the shooing
        /// sim stops around the peeper.
        /// </summary>
        [Tunable, TunableComment("Minimum distance between you and the ungreeted sim 'Looking into Window'. Positive float.")]
        private static float kMinDistanceFromPeepingSim = 1f;
        [Tunable, TunableComment("Maximum distance between shooing sim and the ungreeted sim that is 'Looking into Window'. Positive float just above kMinDistanceFromPeepingSim")]
        private static float kMaxDistanceFromPeepingSim = 1.5f;
        [Tunable, TunableComment("Added to tune look-at threshold.  Also used to tune interestingness.")]
        private static LookAtTuning kLookAtTuning = LookAtTuning.DefaultHighThreshold();

        /// <summary>
        /// TimeToExtinguish returns this for a Smoking window, and kExtinguishTimeForFire
        /// otherwise, each scaled by a firefighter's multiplier.
        /// </summary>
        [Tunable, TunableComment("Length in minutes of time before smoldering fire is extinguished.")]
        private static float kExtinguishTimeForSmolder = 5f;
        [Tunable, TunableComment("Length in minutes of time before full fire is extinguished.")]
        private static float kExtinguishTimeForFire = 15f;
        /// <summary>
        /// Used both as the first delay and as the repeat interval of the spread alarm set in
        /// StartSpreadableAlarm.
        /// </summary>
        [Tunable, TunableComment("Length in minutes before trying to spread to more windows")]
        private static float kSpreadFrequency = 5f;
        /// <summary>
        /// Delay after StartOnFire(Smoking) before the one-shot alarm calls TryBurstIntoFlames.
        /// </summary>
        [Tunable, TunableComment("Length in minutes of smolder before real fire starts.")]
        private static float kSmolderTime = 15f;

        #region ExtinguishWindow Tuning
        /// <summary>
        /// PlanRouteToExtinguish uses the min and max values below as the radial range around the
        /// fire spot. kConeAngle is converted from degrees to radians there.
        /// </summary>
        [Tunable, TunableComment("Description:  Min Distance sim must be to extinguish a fire")]
        private static float kMinExtinguishDistance = 4f;
        [Tunable, TunableComment("Description:  Max Distance sim must be to extinguish a fire")]
        private static float kMaxExtinguishDistance = 6f;
        [Tunable, TunableComment("Range: degrees  Description:  Cone Angle Sim must be to extinguish a large fire")]
        private static float kConeAngle = 65f;
        /// <summary>
        /// Delay between the first StartExtinguishAlarm call and ExtinguishFire running.
        /// </summary>
        [Tunable, TunableComment("Description:  Minutes till Window Fire goes out after attempting to extinguish fire")]
        private static float kMinTillExtinguish = 15f;
        /// <summary>
        /// Height difference threshold shared by GetExtinguishEffectName and ExtinguishAnimName. A
        /// window more than 2 above the actor counts as high.
        /// </summary>
        [Tunable, TunableComment("Range:  float  Description:  Height to start high extinguish animations")]
        private static float kPlayHighAnimation = 2f;
        #endregion // ExtinguishWindow Tuning

        /// <summary>
        /// ShouldPutPawsOnWindow requires the bounding box bottom to lie strictly between this and
        /// kMaxHeightForPawsOnWall.
        /// </summary>
        [Tunable, TunableComment("Height at which pets will put paws on the wall when performing look out window.  Make sure this is high enough that pets do not put their paws on the window itself.")]
        private static float kMinHeightForPawsOnWall = 0.65f;
        [Tunable, TunableComment("Max height at which pets will put paws on the wall when performing look out window.  Make sure this is low enough that pets could plausibly look out the window.")]
        private static float kMaxHeightForPawsOnWall = 1.25f;
        /// <summary>
        /// CheckForProtrusion compares the padded bounding box depth against this on the side the
        /// sim is standing.
        /// </summary>
        [Tunable, TunableComment("Max distance that window comes out of the wall at which pets will put paws on the wall when performing look out window.  Make sure this is low enough to exclude being on the wrong side of window that comes out of the wall (like a bay window) such that the pet's head might clip with the window.")]
        private static float kMaxDepthForPawsOnWall = 0.5f;
        /// <summary>
        /// Applied in LookOutWindow.Definition.CalculateScore to pet scores only.
        /// ShouldPutPawsOnWindow picks this multiplier or the one below.
        /// </summary>
        [Tunable, TunableComment("Autonomy score multiplier for windows that are low enough for pets to put their paws on the wall.  This is to encourage them to choose these windows over the higher up windows.")]
        private static float kInteractionScoreMultiplierPawsOnWall = 1.05f;
        [Tunable, TunableComment("Autonomy score multiplier for windows that are too high for pets to put their paws on the wall.  This is to discourage pets from choosing higher up windows.")]
        private static float kInteractionScoreMultiplierPawsOnWallNotAllowed = 0.5f;
        #endregion

        #region sInteractionDefinitions
        /// <summary>
        /// LookThrough and ExtinguishWindow are not added in OnStartup. They reach actors through
        /// this array, which GetAllInteractionsForActor and HasAnyInteraction merge in.
        /// </summary>
        static InteractionDefinition[] sInteractionDefinitions =
            new InteractionDefinition[] {
						LookThrough.Singleton,
						ExtinguishWindow.Singleton
					};
        #endregion

        #region fields
        /// <summary>
        /// Each handle is kInvalidHandle while its alarm is not scheduled. StartExtinguishAlarm
        /// relies on that to schedule the extinguish alarm only once, and CleanUp resets all three.
        /// </summary>
        AlarmHandle mStartFireAlarm      = AlarmHandle.kInvalidHandle;
        AlarmHandle mSpreadAlarm      = AlarmHandle.kInvalidHandle;
        AlarmHandle mExtinguishAlarm  = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Holds the single smolder or fire effect. StopEffect stops and disposes it before a new
        /// one is created.
        /// </summary>
        private VisualEffect mFireVfx;
        protected FireStates mFireState = FireStates.None;

        /// <summary>
        /// Set by StartOnFire and cleared at the end of ExtinguishFire. When true, the spread alarm
        /// may start. When false, ExtinguishFire also puts out ground fires at GetFirePositions.
        /// </summary>
        public bool bSpreadable = false;
        /// <summary>
        /// Checked on every spread tick, so clearing it stops this window spreading fire without
        /// removing the repeating alarm.
        /// </summary>
        protected bool mbAllowSpread = true;

        /// <summary>
        /// Stamped by LookAtPrecipitation.Run. Its Test refuses a window stamped after the current
        /// weather began, which allows one watch per window per spell of weather.
        /// </summary>
        private DateAndTime mTimeLastLookedAtPrecipitation = DateAndTime.Invalid;
        #endregion

        #region LookAtStuff
        // Now we can have different look-at tuning per object - unless it needs custom stuff
        public override LookAtTuning LookAtTuning
        {
            get
            {
                // All windows share this one static tuning unless a subclass overrides the
                // property.
                return kLookAtTuning;
            }
        }
        #endregion

        #region interactions
        #region lookOutWindowInteraction
        /// <summary>
        /// Extra distance from the wall for pets using the paws-on-wall spot. Full-size dogs use
        /// kOffsetRoutingSlot_BigDog. RouteToWindowPawsOnWallPosition adds 0.5 to either value, so
        /// a big dog targets 0.8 from the window centre along the facing axis.
        /// </summary>
        private static float kOffsetRoutingSlot = 0.0f;
        private static float kOffsetRoutingSlot_BigDog = 0.30f;

        /// <summary>
        /// Timed look-out interaction added in OnStartup. ConfigureInteraction resolves which side
        /// to stand on, Run routes there and loops, and its Definition limits humans to autonomous
        /// use from an interior room.
        /// </summary>
        public sealed class LookOutWindow : InteractionGameObjectHit<Sim, Windows>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            /// <summary>
            /// Computed in ConfigureInteraction before Run. World.kInvalidRoomId lets
            /// RouteToFrontOfWindow choose whichever side is reachable.
            /// </summary>
            int mRoomIdForLookThrough;

            [Tunable]
            private static float kInteractionTimeLength = 8f;

            // Figures out the room to look through for this interaction, which depends on whether
            // the sim was directed to the window by the player or chose it autonomously.
            static int GetRoomIdForLookThrough(Sim actor, Windows window, GameObjectHit hit, bool bAutonomous)
            {
                int nRoomId;

                // A sim whose autonomy chose to look out window
                if (bAutonomous)
                {
                    // A sim in a room the window doesn't border gets kInvalidRoomId, so routing
                    // may use either face.
                    if (window.ConnectsToRoom(actor.RoomId))
                        nRoomId = actor.RoomId;
                    else
                        nRoomId = World.kInvalidRoomId;
                }
                else // A sim directed by the player to look out the window
                {
                    nRoomId = window.GetRoomIdForHitPoint(hit.mPoint);
                }
                return nRoomId;
            }

            #region Public functions
            /// <summary>
            /// Runs before Run. It builds the single timed stage and fixes the look-through room,
            /// which Run later passes to RouteToWindow.
            /// </summary>
            public override void ConfigureInteraction()
            {
                TimedStage stingStage = new TimedStage(GetInteractionName(),
                                                        kInteractionTimeLength,
                                                        false, true, false);
                Stages = new List<Stage>(new Stage[] { stingStage });

                // Figure out variables that depend on who the actor is.
                mRoomIdForLookThrough = GetRoomIdForLookThrough(Actor, Target, Hit, Autonomous);
            }

            /// <summary>
            /// The order matters. StandardEntry, then routing, then commodity updates and stages,
            /// the look-at, the pre-loop, the loop and the post-loop, then teardown in reverse.
            /// Every exit path calls StandardExit.
            /// </summary>
            protected override bool Run()
            {
                // Insane sims run to the window. InsaneDelegate below also makes them wander
                // during the loop.
                if (Actor.HasTrait(TraitNames.Insane))
                    RequestWalkStyle(Sim.WalkStyle.Run);

                // for pets
                bool bPutPawsOnWindow = false;

                StandardEntry();

                // If routing fails, the interaction ends here with false, before commodity updates
                // or stages start.
                if (!Target.RouteToWindow(Actor, mRoomIdForLookThrough, RouteDistancePreference.PreferNearestToRouteDestination, out bPutPawsOnWindow))
                {
                    StandardExit();
                    return false;
                }

                // Updates and stages start only once the sim has reached the window, so the time
                // walking there does not count.
                BeginCommodityUpdates();
                StartStages();

                bool bSuccess = true;
                // Head and torso bones track the window for the whole loop. The look-at is cleared
                // right after the post-loop.
                Actor.LookAtManager.SetInteractionLookAt(Target, kLookAtPriorityToLookOutOfWindow, LookAtJointFilter.HeadBones | LookAtJointFilter.TorsoBones);

                // Loop to animate the sim looking through the window.
                Target.WindowLookPreLoop(this, bPutPawsOnWindow);
                // Insane sims get a per-loop callback that may re-route them. Everyone else runs a
                // plain loop until the default exit reason.
                if (Actor.HasTrait(TraitNames.Insane))
                {
                    DoLoop(ExitReason.Default, new InsideLoopFunction(InsaneDelegate), null);
                }
                else
                {
                    DoLoop(ExitReason.Default);
                }
                // Must receive the same paws flag as WindowLookPreLoop. The paws branch plays Exit
                // on the state machine that the pre-loop acquired.
                Target.WindowLookPostLoop(this, bPutPawsOnWindow);

                Actor.LookAtManager.ClearInteractionLookAt();

                EndCommodityUpdates(bSuccess);
                StandardExit();
                return true;
            }

            /// <summary>
            /// Loop callback. On each call, with chance
            /// TraitTuning.InsaneTraitSimChanceToWanderAround, the sim re-routes to this window in
            /// its current room, preferring the spot furthest from where it stands. The route
            /// result and the paws flag are ignored.
            /// </summary>
            void InsaneDelegate(StateMachineClient smc, LoopData loopData)
            {
                if (RandomUtil.RandomChance01(TraitTuning.InsaneTraitSimChanceToWanderAround) == true)
                {
                    bool PutPawsOnWindow = false;
                    Target.RouteToWindow(Actor, Actor.RoomId, RouteDistancePreference.PreferFurthestFromRouteOrigin, out PutPawsOnWindow);
                }
            }
            #endregion

            #region Definition
            /// <summary>
            /// Implements IOverridesCalculateScore so that CalculateScore can reweight autonomous
            /// pet scores.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Windows, LookOutWindow>, IOverridesCalculateScore
            {
                /// <summary>
                /// Humans pass only when autonomous, on the window's lot, in a real interior room
                /// that one side of an exterior-facing window belongs to. Pets always pass when
                /// directed and, when autonomous, only at the window's own level.
                /// </summary>
                protected override bool Test(Sim actor, Windows target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!actor.IsPet)
                    {
                        // Humans only look out autonomously, from a room on either side of an outside window.
                        if (!isAutonomous)
                        {
                            return false;
                        }

                        // A RoomId of -1 or the exterior room id fails here, so humans outside
                        // never pick this autonomously.
                        if ((actor.LotCurrent == target.mLotCurrent) && (actor.RoomId != -1) &&
                             (actor.RoomId != World.kExteriorRoomId))
                        {
                            int[] rooms = target.GetRoomConnections();
                            int currentRoomId = actor.RoomId;

                            // Both sides in one room means nothing to look out to. Because the
                            // actor is not exterior, matching either entry puts it on the interior
                            // side.
                            if ((rooms[0] != rooms[1]) && target.ConnectsToRoom(World.kExteriorRoomId))
                            {
                                return (currentRoomId == rooms[0]) || (currentRoomId == rooms[1]);
                            }
                        }
                        return false;
                    }

                    // Pets only look out of windows on their own level when autonomous.
                    return !isAutonomous || target.Level == actor.Level;
                }

                [ScoringFunction]
                public static float LookOutWindowFunScoring(Sim actor, InteractionObjectPair interactionObjectPair)
                {
                    if (actor != null && actor.IsPet)
                    {
                        return 1f;
                    }
                    return 0f;
                }

                /// <summary>
                /// Picks the label shown for the interaction. A window that doesn't separate an
                /// interior room from the exterior reads as LookThroughWindow. If the resolved room
                /// is the exterior, it reads as LookInWindow. Otherwise the default name is used.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    Windows window = parameters.Target as Windows;
                    int[] rooms = window.GetRoomConnections();
                    int roomId = GetRoomIdForLookThrough(parameters.Actor as Sim, window, parameters.Hit, parameters.Autonomous);

                    // Example: a window between a kitchen and a hall has neither side exterior, so
                    // it takes the look-through label.
                    if ((rooms[0] == rooms[1]) || ((rooms[0] != World.kExteriorRoomId) && (rooms[1] != World.kExteriorRoomId)))
                    {
                        return Localization.LocalizeSpeciesString(parameters.Actor, parameters.Actor.IsFemale, "Gameplay/Abstracts/Windows/LookThroughWindow:InteractionName", new object[0]);
                    }

                    // For a player-directed sim, roomId comes from the camera side, so a camera
                    // outside an exterior window gives the look-in label.
                    if (roomId == World.kExteriorRoomId)
                    {
                        return Localization.LocalizeSpeciesString(parameters.Actor, parameters.Actor.IsFemale, "Gameplay/Abstracts/Windows/LookInWindow:InteractionName", new object[0]);
                    }

                    return base.GetInteractionName(ref parameters);
                }

                /// <summary>
                /// Takes the normal autonomy score, then scales it for pets only. A base of 10
                /// becomes 10.5 for a window low enough for paws and 5 for a higher or curtained
                /// one.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
                {
                    float score = autonomy.CalculateScoreForObjectInteraction(interactionObjectPair);
                    if (autonomy.Actor.IsPet)
                    {
                        // Prefer windows low enough for pets to put their paws on the wall.
                        Windows window = interactionObjectPair.Target as Windows;
                        if (window.ShouldPutPawsOnWindow(autonomy.Actor))
                        {
                            return score * kInteractionScoreMultiplierPawsOnWall;
                        }
                        return score * kInteractionScoreMultiplierPawsOnWallNotAllowed;
                    }
                    return score;
                }
            }
            #endregion
        }
        #endregion

        #region lookInWindowInteraction - Peeping
        /// <summary>
        /// The peeping sim goes to the window he is peeping through; a sim from
        /// the household on the lot may come out and shoo him away.
        /// </summary>
        public sealed class LookInWindow : Interaction<Sim, Windows>
        {
            /// <summary>
            /// Added in OnStartup. Run routes the peeper to the window and may queue a shoo
            /// interaction on another sim on the lot.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// True only while a player-directed peep runs, from after routing until just before
            /// StandardExit.
            /// </summary>
            public bool IsPeeping = false;

            /// <summary>
            /// Rolled once per run, and only if the peeper lacks the BeSuspicious motive.
            /// </summary>
            [Tunable, TunableComment("Chance of a sim (from the intruded household) coming out and shooing the intruding sim away. Positive float between 0 and 0.99")]
            private static float kProbabilityOfSomeoneShooingAway = 0.75f;

            [Tunable]
            private static float kInteractionTimeLength = 10f;

            #region Public functions
            public override void ConfigureInteraction()
            {
                TimedStage stingStage = new TimedStage(GetInteractionName(),
                                                        kInteractionTimeLength,
                                                        false, true, false);
                Stages = new List<Stage>(new Stage[] { stingStage });

            }

            /// <summary>
            /// Returns bSlamDoor. It is true only if a shoo interaction was queued and the loop
            /// then finished, and that same value goes to EndCommodityUpdates.
            /// </summary>
            protected override bool Run()
            {
                bool bSlamDoor = false;

                // Burglars sneak to the window.
                if (Actor.TraitManager.HasElement(TraitNames.Burglar))
                    RequestWalkStyle(Sim.WalkStyle.Sneak);

                // for pets
                bool bPutPawsOnWindow = false;

                StandardEntry();

                // Routes on the side matching the actor's current room, normally the exterior for
                // a valid peep.
                if (!Target.RouteToWindow(Actor, Actor.RoomId, RouteDistancePreference.PreferNearestToRouteDestination, out bPutPawsOnWindow))
                {
                    StandardExit();
                    return false;
                }

                // For a player-directed peep, makes the actor's lot active (for the active sim)
                // and shows the target's floor level. RoofUp below restores the roof afterwards.
                if (!Autonomous)
                {
                    IsPeeping = true;
                    if (Actor.IsActiveSim)
                    {
                        LotManager.ActiveLot = Actor.LotCurrent;
                    }
                    World.LotSetDisplayLevel(Target.mLotCurrent.LotId, Target.Level);
                }

                //Perform the animation
                StartStages();

                BeginCommodityUpdates();

                if (!Actor.Motives.HasMotive(CommodityKind.BeSuspicious) && RandomUtil.RandomChance01(kProbabilityOfSomeoneShooingAway))
                {
                    // A lot without a household never sends anyone to shoo.
                    Household household = Target.mLotCurrent.Household;
                    if (null != household)
                    {
                        // Copies the lot's sims and drops the peeper. The first one left gets a
                        // user-directed RunTowardsPeepingSimAndShooAway that targets the peeper.
                        List<Sim> shooSims = new List<Sim>(Target.mLotCurrent.GetSims());
                        shooSims.Remove(Actor);
                        if (shooSims.Count > 0)
                        {
                            shooSims[0].InteractionQueue.Add(RunTowardsPeepingSimAndShooAway.Singleton.CreateInstance(Actor, shooSims[0],
                                new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
                            bSlamDoor = true;
                        }
                    }

                }

                Target.WindowLookPreLoop(this, bPutPawsOnWindow);
                // The &= keeps bSlamDoor false when no shooer was queued, and clears it if the
                // loop ends early.
                bSlamDoor &= DoLoop(ExitReason.Default);
                Target.WindowLookPostLoop(this, bPutPawsOnWindow);

                EndCommodityUpdates(bSlamDoor);
                // Undoes the view changes made at the start, only for player-directed peeps.
                if (!Autonomous)
                {
                    Target.mLotCurrent.RoofUp();
                    IsPeeping = false;
                }
                StandardExit();
                return bSlamDoor;
            }

            #endregion

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Windows, LookInWindow>
            {
                /// <summary>
                /// Rejects autonomous selectable sims and sims with no current lot. Then ret
                /// becomes true only for an ungreeted visitor away from home on a residential lot
                /// who is outside the window's rooms. After that, autonomous peeps are vetoed when
                /// a household member shares the actor's room.
                /// </summary>
                protected override bool Test(Sim actor, Windows target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool ret = false;

                    // Autonomy will never look in for selectable sims,
                    // and we don't want players nosing into their sim's private lives.
                    if (isAutonomous && actor.IsSelectable)
                    {
                        return false;
                    }
                    if (actor.LotCurrent == null)
                        return false;

                    int[] rooms;
                    // Covers an actor whose home is not the window's lot, standing on a
                    // residential lot it is not greeted on.
                    if ((actor.LotHome != target.mLotCurrent && actor.LotCurrent.IsResidentialLot && !actor.IsOnAGreetedLot))
                    {
                        if (actor.LotCurrent != target.mLotCurrent)
                        {
                            // On a different lot from the window, the test passes only when that
                            // lot's LotId equals ulong.MaxValue and the actor's RoomId is -1.
                            if (actor.LotCurrent.LotId == ulong.MaxValue)
                            {
                                ret = actor.RoomId == -1;
                            }
                        }
                        else
                        {
                            // On the window's own lot, the window must separate two rooms, one of
                            // them the exterior, and the actor must be standing in the exterior.
                            rooms = target.GetRoomConnections();
                            if (rooms[0] != rooms[1])
                            {
                                if (target.ConnectsToRoom(World.kExteriorRoomId))
                                {
                                    ret = actor.RoomId == World.kExteriorRoomId;
                                }
                            }
                        }
                    }

                    // Checks each sim of the household on the actor's current lot. If any of them
                    // is on that lot in the actor's room, the autonomous peep is blocked.
                    if (isAutonomous && actor.LotCurrent.Household != null)
                    {
                        if (actor.LotCurrent.Household != null && actor.LotCurrent.Household.AllActors != null)
                        {
                            foreach (Sim simLookingIn in actor.LotCurrent.Household.Sims)
                            {
                                if (simLookingIn.LotCurrent == actor.LotCurrent &&
                                     simLookingIn.RoomId == actor.RoomId)
                                {
                                    return false;
                                }
                            }
                        }
                        else
                            return false; // Disallow - Invalid household.

                    }

                    return ret;
                }
            }
            #endregion
        }
        #endregion

        #region LookThroughInteraction
        /// <summary>
        /// Reached only through sInteractionDefinitions. Watching through the window for
        /// kTimeNecessaryToUnfog unfogs the adjoining tomb room and lets its sliding bookcases
        /// open.
        /// </summary>
        sealed class LookThrough : Interaction<Sim, Windows>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable, TunableComment("Range:  0+  Description:  The time necessary, in Sim minutes, before looking into a room unfogs it")]
            static float kTimeNecessaryToUnfog = 15;
            [Tunable, TunableComment("Range:  0 - 100  Description:  The Look At priority for the window when performing this interaction")]
            static int kLookAtPriority = 90;

            /// <summary>
            /// Unlike the other look interactions, this one uses no pre-loop or post-loop, so pets
            /// never put their paws up here.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();

                bool bIgnoredResult;
                if (!Target.RouteToWindow(Actor, Actor.RoomId, RouteDistancePreference.PreferNearestToRouteDestination, out bIgnoredResult))
                {
                    StandardExit();
                    return false;
                }

                BeginCommodityUpdates();

                Actor.LookAtManager.SetInteractionLookAt(Target, kLookAtPriority, LookAtJointFilter.HeadBones | LookAtJointFilter.TorsoBones);
                // The idle starts before the timed loop, so the sim idles while watching.
                Actor.LoopIdle();

                // The room is unfogged only if the full timed loop completes. An interrupted loop
                // returns false and changes nothing.
                bool result = DoTimedLoop(kTimeNecessaryToUnfog);
                if (result)
                {
                    // Unfog the room on the other side of the window.
                    LotLocation location = new LotLocation();
                    // Finds the room under the actor using light-blocking room definitions, then
                    // asks for the room on the far side of the window using the same definition.
                    World.GetLotLocation(Actor.Position, ref location, eRoomDefinition.LightBlocking);
                    int roomId = Target.GetAdjoiningRoom(location.mRoom, eRoomDefinition.LightBlocking);
                    if (Target.LotCurrent.TombRoomManager != null)
                    {
                        Target.LotCurrent.TombRoomManager.UnfogRoom((short)roomId, Actor);
                    }

                    // Every sliding bookcase in that room on the actor's lot is forced able to
                    // open for this actor.
                    List<ISlidingBookcase> bookcases = Actor.LotCurrent.GetObjectsInRoom<ISlidingBookcase>(roomId);
                    foreach (ISlidingBookcase bookcase in bookcases)
                    {
                        bookcase.ForceCanOpen(Actor);
                    }
                }

                Actor.LookAtManager.ClearInteractionLookAt();

                EndCommodityUpdates(result);
                StandardExit();

                return result;
            }

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Windows, LookThrough>
            {
                /// <summary>
                /// Offered when the window's lot has a tomb room manager that reports this window
                /// linking a fogged room to an unfogged one, or when the lot contains any sliding
                /// bookcase.
                /// </summary>
                protected override bool Test(Sim actor, Windows target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return target.LotCurrent != null &&
                        ((target.LotCurrent.TombRoomManager != null && target.LotCurrent.TombRoomManager.DoesObjectConnectAFoggedRoomToAnUnfoggedRoom(target, false)) ||
                         target.LotCurrent.CountObjects<ISlidingBookcase>() != 0);
                }
            }
            #endregion
        }
        #endregion

        #region extinguish window interactions
        /// <summary>
        /// Window version of the shared extinguish interaction, offered through
        /// sInteractionDefinitions. It supplies windows as the candidates, picks spray effects by
        /// height, and decides when to stop chaining.
        /// </summary>
        public class ExtinguishWindow : ExtinguishBase
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            public class Definition : InteractionDefinition<Sim, Windows, ExtinguishWindow>,
                                                                          IUsableDuringBirthSequence, IUsableWhileOnFire, IUsableDuringFire
            {
                protected override bool Test(Sim actor, Windows target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only smoking or burning windows below level 2 pass.
                    if (target.IsOnFire() && target.Level < kMaxLevelFireHeight)
                        return true;
                    else
                        return false;
                }
            }
            /// <summary>
            /// Every window on the lot is a candidate for the extinguish logic.
            /// </summary>
            protected override IExtinguishable[] GetObjects(Lot lot)
            {
                return lot.GetObjects<Windows>();
            }

            protected override string GetExtinguishEffectName(IExtinguishable extinguishable)
            {
                // Example: a window 2.5 above the actor's floor gets the second-floor effect, and
                // one at 1.0 gets the first-floor effect. A window at or below the actor falls
                // back to the base effect.
                float heightDiff = ((IGameObject)extinguishable).PositionOnFloor.y - Actor.PositionOnFloor.y;

                if(heightDiff > kPlayHighAnimation)
                    return kSecondFloorExtinguishEffectName;
                else if (heightDiff > 0)
                    return kFirstFloorExtinguishEffectName;
                else
                    return base.GetExtinguishEffectName(extinguishable);
            }

            /// <summary>
            /// Left empty on purpose, so the base start behaviour does not run for windows.
            /// </summary>
            protected override void InteractionStarted()
            {
                //Ignore base version.
            }

            /// <summary>
            /// Returns false when the actor's next queued interaction is already another
            /// ExtinguishWindow, and true otherwise.
            /// </summary>
            protected override bool LookForNextExguishable()
            {
                Sim actor = Actor;
                InteractionInstance nextInteraction = actor.InteractionQueue.GetNextInteraction();
                if (nextInteraction is ExtinguishWindow)
                    return false;
                return true;
            }
        }
        #endregion

        #region RunTowardsPeepingSimAndShooAway interaction
        /// <summary>
        /// Queued by LookInWindow.Run, with the shooing sim as Actor and the peeper as Target. It
        /// has no tuning gate of its own.
        /// </summary>
        sealed class RunTowardsPeepingSimAndShooAway : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("Amount of loss in LTR after someone from house has shooed the peeping sim away. Should be a small negative float. Bounds -100.0 and 100.0")]
            private static float kLossInLTRLiking = -4f;

            /// <summary>
            /// Routing happens before StandardEntry, with the run walk style active only while
            /// routing. The turn to face the peeper happens even if the route failed.
            /// </summary>
            protected override bool Run()
            {
                RequestWalkStyle(Sim.WalkStyle.Run);
                bool bSuccess = RouteToSimOutside(Actor, Target);
                Actor.RouteTurnToFace(Target.Position);
                UnrequestWalkStyle(Sim.WalkStyle.Run);

                StandardEntry();

                BeginCommodityUpdates();

                // The shoo animation, the trip home and the relationship changes happen only if
                // the shooer reached the peeper.
                if (bSuccess)
                {
                    Actor.PlaySoloAnimation("a_neutral_shoo_x", true);

                    // Uses the peeper's home lot. If the peeper has none, it takes the first lot
                    // in LotManager.AllLots that is neither the shooer's current lot nor a world
                    // lot.
                    Lot toLot = Target.LotHome;
                    if (toLot == null)
                    {
                        foreach (Lot lot in LotManager.AllLots)
                        {
                            if (lot != Actor.LotCurrent && !lot.IsWorldLot)
                            {
                                toLot = lot;
                                break;
                            }
                        }
                    }

                    // The peeper gets GoHome at user-directed priority, so the shoo sends it off
                    // the lot.
                    Target.InteractionQueue.Add(GoHome.Singleton.CreateInstance(toLot, Target,
                                new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
                    Relationship relationship = Relationship.Get(Actor, Target, true);
                    // Adds a 40 Chatty short-term change from the peeper's side, then applies the
                    // negative liking change from kLossInLTRLiking.
                    relationship.UpdateSTCFromOutsideConversation(Target, Actor, CommodityTypes.Chatty, 40f);
                    relationship.LTR.UpdateLiking(kLossInLTRLiking);
                }
                EndCommodityUpdates(bSuccess);
                StandardExit();
                return bSuccess;
            }

            /// <summary>
            /// The closest door on the peeper's lot acts only as a gate and as the source of the
            /// lot id. The route itself targets a ring around the peeper, limited to the peeper's
            /// room. With no door on that lot, it returns false without routing.
            /// </summary>
            bool RouteToSimOutside(Sim simThatRoutes, Sim simToReach)
            {
                // Find the closest door on the peeping sim's lot.
                List<Door> connectedObjects = new List<Door>(simToReach.LotCurrent.GetObjects<Door>());
                Door closeObject = GlobalFunctions.GetClosestObject<Door>(connectedObjects, simToReach);
                int validRoomId = simToReach.RoomId;

                if (closeObject != null)
                {
                    // Route near the peeping sim, within his room.
                    Route route = simThatRoutes.CreateRoute();
                    route.PlanToPointRadialRange(
                        simToReach.Position,
                        kMinDistanceFromPeepingSim,
                        kMaxDistanceFromPeepingSim,
                        RouteDistancePreference.PreferNearestToRouteOrigin,
                        RouteOrientationPreference.TowardsObject,
                        closeObject.LotCurrent.LotId,
                        new int[] { validRoomId });

                    return simThatRoutes.DoRoute(route);
                }
                return false;
            }

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Sim, RunTowardsPeepingSimAndShooAway>
            {
                /// <summary>
                /// Always passes. LookInWindow.Run already decides who gets this interaction.
                /// </summary>
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            #endregion
        }
        #endregion

        #region lookAtPrecipitationInteraction
        /// <summary>
        /// Added in OnStartup. It is offered while precipitation falls, and only once per window
        /// for each spell of weather.
        /// </summary>
        public class LookAtPrecipitation : Interaction<Sim, Windows>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable, TunableComment("How long in minutes a Sim will look through a window at precipitation.")]
            static float kWatchTime = 5f;

            #region Public functions
            protected override bool Run()
            {
                bool result = false;

                // for pets
                bool bPutPawsOnWindow = false;

                StandardEntry();

                if (!Target.RouteToWindow(Actor, Actor.RoomId, RouteDistancePreference.PreferNearestToRouteDestination, out bPutPawsOnWindow))
                {
                    StandardExit();
                    return false;
                }

                // The stamp is set right after routing succeeds and before the loop. An
                // interrupted watch still blocks this window until the weather changes.
                Target.mTimeLastLookedAtPrecipitation = SimClock.CurrentTime();

                BeginCommodityUpdates();

                Target.WindowLookPreLoop(this, bPutPawsOnWindow);
                result = DoTimedLoop(kWatchTime);
                Target.WindowLookPostLoop(this, bPutPawsOnWindow);

                EndCommodityUpdates(result);
                StandardExit();

                return result;
            }
            #endregion

            #region Definition
            private sealed class Definition : InteractionDefinition<Sim, Windows, LookAtPrecipitation>
            {
                /// <summary>
                /// Requires Seasons to be enabled and the actor to be indoors. An actor in an
                /// interior room on the window's lot must be in one of the rooms of an
                /// exterior-facing window. Then the weather must be rain, thunderstorm or blizzard,
                /// and the window must not be stamped after that weather began.
                /// </summary>
                protected override bool Test(Sim actor, Windows target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!SeasonsManager.Enabled)
                    {
                        return false;
                    }

                    if (actor.IsOutside)
                    {
                        return false;
                    }

                    // This check is skipped for actors on another lot or with an invalid room, so
                    // those actors reach the weather checks directly.
                    if ((actor.LotCurrent == target.mLotCurrent) && (actor.RoomId != -1) && 
                         (actor.RoomId != World.kExteriorRoomId))
                    {
                        int[] rooms = target.GetRoomConnections();
                        int currentRoomId = actor.RoomId;

                        if ((rooms[0] != rooms[1]) &&
                            (target.ConnectsToRoom(World.kExteriorRoomId)) &&
                            (currentRoomId != rooms[0]) &&
                            (currentRoomId != rooms[1]))
                        {
                            return false;
                        }
                    }

                    switch (SeasonsManager.CurrentWeather)
                    {
                        case Weather.Raining:
                        case Weather.Thunderstorm:
                        case Weather.Blizzard:
                            // Example: weather started at 14:00 and a sim watched at 14:30, so the
                            // window is refused until the weather changes. A watch from before
                            // 14:00 does not block it.
                            if ((target.mTimeLastLookedAtPrecipitation != DateAndTime.Invalid) &&
                                (target.mTimeLastLookedAtPrecipitation > SeasonsManager.CurrentWeatherStartTime))
                            {
                                return false;
                            }
                            return true;

                        default:
                            return false;
                    }
                }
            }
            #endregion
        }
        #endregion

        #endregion

        #region Methods
        #region General Methods
        /// <summary>
        /// Registers the three interactions that are not in sInteractionDefinitions.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(LookInWindow.Singleton);
            AddInteraction(LookOutWindow.Singleton);
            AddInteraction(LookAtPrecipitation.Singleton);
        }

        /// <summary>
        /// Combines the base list with LookThrough and ExtinguishWindow built for this actor.
        /// </summary>
        public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            return BuildInteractions(s, base.GetAllInteractionsForActor(s), sInteractionDefinitions);
        }

        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
        {
            // Tests the two array interactions first and falls back to the base check only if
            // neither is available.
            if (this.TestInteractions(actor, ref parameters, sInteractionDefinitions))
                return true;

            else
                return base.HasAnyInteraction(actor, ref parameters);
        }

        public override void Dispose()
        {
            // Removes the alarms and the fire effect before base disposal, so no fire callback
            // runs on a disposed window.
            CleanUp();
            base.Dispose();
        }

        /// <summary>
        /// Searches curtains within 2.25 of the window and keeps the first two that PlacedOn
        /// reports as on this window. Any more are ignored, and both outputs stay null if none
        /// match.
        /// </summary>
        public void GetCurtains(out ICurtain c0, out ICurtain c1)
        {
            c0 = null;
            c1 = null;

            // Find curtains in close proximity.
            IEnumerable<ICurtain> objs = Queries.GetObjects<ICurtain>(this.Position, 2.25f);
            foreach (ICurtain curtain in objs)
            {
                if (curtain.PlacedOn(this))
                {
                    if (c0 == null)
                    {
                        c0 = curtain;
                    }
                    else
                    {
                        if (c1 == null)
                        {
                            c1 = curtain;
                        }
                    }
                }
            }
        }

        #region Routing Methods

        /// <summary>
        /// Only plans the route. Callers either compare PlanResult and GetDistanceRemaining on it
        /// or pass it to DoRoute. The ring is centred on GetCenteredWindowPosition, not on the
        /// object origin.
        /// </summary>
        Sims3.SimIFace.Route GetRouteToCone(Sim actor, float minRadius, float maxRadius, Vector3 direction, float coneAngle,
            RouteDistancePreference distancePreference, RouteOrientationPreference orientationPreference, ulong lotId, int[] validRoomIds)
        {
            // Plan route to interact with windows.
            Route route = actor.CreateRoute();
            Vector3 p = this.GetCenteredWindowPosition();
            route.PlanToPointRadialRange(p, minRadius, maxRadius, direction, coneAngle,
                                              distancePreference, orientationPreference, lotId, validRoomIds);
            return route;
        }

        /// <summary>
        /// Returns false only when the front-of-window route fails, because a failed paws route
        /// falls back to the front route. The paws flag ends true only for a pet with no curtains,
        /// at a suitable height, whose wall route succeeded and whose window does not protrude.
        /// </summary>
        bool RouteToWindow(Sim actor, int validRoomId, RouteDistancePreference routeDistancePreference, out bool bPutPawsOnWindow)
        {
            // Should the pets stand on the window?
            bPutPawsOnWindow = ShouldPutPawsOnWindow(actor);
            if (bPutPawsOnWindow)
            {
                // Route to the wall below the window.
                if (!RouteToWindowPawsOnWallPosition(actor, validRoomId, routeDistancePreference))
                    bPutPawsOnWindow = false;
            }

            if (!bPutPawsOnWindow)
            {
                // Route to front of window.
                if (!RouteToFrontOfWindow(actor, validRoomId, routeDistancePreference))
                    return false;
            }

            // Is the model really wide/tall, like a bay window that protudes from the wall and pans ower the intended
            // "routeable" positions of the sims?
            if (bPutPawsOnWindow)
            {
                // This runs after the pet already reached the wall spot. A protruding window only
                // turns off the paws animation and leaves the sim where it stands.
                if (CheckForProtrusion(actor))
                {
                    bPutPawsOnWindow = false;
                }
            }

            return true;

        }

        // Route to a cone in front of either side of the window.
        bool RouteToFrontOfWindow(Sim actor, int validRoomId, RouteDistancePreference routeDistancePreference)
        {
            // The front room comes from the tile in front of the window, and the back room is
            // whatever adjoins it.
            int roomIdContainingWindowFront = GetRoomIdContainingFrontTile();
            int roomIdContainingWindowBack = GetAdjoiningRoom(roomIdContainingWindowFront);
            Sims3.SimIFace.Vector3 forwardVector = this.ForwardVector;

            // With a usable room and two distinct sides, the sim must approach from the matching
            // face. If validRoomId is neither side, the method fails without routing.
            if ((validRoomId != World.kInvalidRoomId) && (roomIdContainingWindowFront != roomIdContainingWindowBack))
            {
                // Window is in a different room than the Sim is in and validRoomId is valid

                Vector3 direction;
                if (roomIdContainingWindowFront == validRoomId)
                    direction = forwardVector;
                else if (roomIdContainingWindowBack == validRoomId)
                    direction = -forwardVector;
                else
                    return false;

                Sims3.SimIFace.Route route = GetRouteToCone(actor, kMinConeDistanceBetweenSimAndWindow + Dimensions.z, kMaxConeDistanceBetweenSimAndWindow,
                    direction, kConeAngleToViewWindow, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.TowardsObject,
                    this.LotCurrent.LotId, new int[] { validRoomId });

                return actor.DoRoute(route);
            }
            else
            {
                // Window is in the same room as the Sim or else validRoomId is invalid

                Vector3 direction = forwardVector;
                // Same room on both sides, or no room requested: plan a cone on each face, each
                // limited to its own room, and compare them.
                Sims3.SimIFace.Route routeToRoomInFrontOfWindow = GetRouteToCone(actor, kMinConeDistanceBetweenSimAndWindow + Dimensions.z, kMaxConeDistanceBetweenSimAndWindow,
                    direction, kConeAngleToViewWindow, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.TowardsObject,
                    this.LotCurrent.LotId, new int[] { roomIdContainingWindowFront });

                direction = -direction;
                Sims3.SimIFace.Route routeToRoomInFrontBackWindow = GetRouteToCone(actor, kMinConeDistanceBetweenSimAndWindow + Dimensions.z, kMaxConeDistanceBetweenSimAndWindow,
                    direction, kConeAngleToViewWindow, RouteDistancePreference.PreferNearestToRouteDestination, RouteOrientationPreference.TowardsObject,
                    this.LotCurrent.LotId, new int[] { roomIdContainingWindowBack });

                // Pick the Sim's route with the shortest unplanned distance.
                Sims3.SimIFace.Route finalRoute;
                // The shorter remaining distance wins, and ties go to the front face. If neither
                // plan succeeded, the back route is still passed to DoRoute.
                if (routeToRoomInFrontOfWindow.PlanResult.Succeeded() && routeToRoomInFrontBackWindow.PlanResult.Succeeded())
                {
                    if (routeToRoomInFrontOfWindow.GetDistanceRemaining() <= routeToRoomInFrontBackWindow.GetDistanceRemaining())
                        finalRoute = routeToRoomInFrontOfWindow;
                    else
                        finalRoute = routeToRoomInFrontBackWindow;
                }
                else if (routeToRoomInFrontOfWindow.PlanResult.Succeeded())
                    finalRoute = routeToRoomInFrontOfWindow;
                else
                    finalRoute = routeToRoomInFrontBackWindow;

                return actor.DoRoute(finalRoute);
            }
        }

        // Determine if the pet should put it's paws on the window sill.
        bool ShouldPutPawsOnWindow(Sim actor)
        {
            // Return false if the sim performing this interacion is human.
            // only pets.
            if (actor.IsPet == false)
                return false;

            ICurtain c0;
            ICurtain c1;
            // Any curtain placed on the window rules out the paws animation, even for a low
            // window.
            GetCurtains(out c0, out c1);
            if ((c0 != null) || (c1 != null))
            {
                // No curtain interaction for pets :)
                return false;
            }

            BoundingBox boundingBox = this.BoundingBox;
            // Example: a bounding box bottom of 0.9 lies in the open range (0.65, 1.25) and allows
            // paws. A bottom of exactly 0.65 does not.
            float heightAboveGround = boundingBox.min.y;
            if ((heightAboveGround > kMinHeightForPawsOnWall) && (heightAboveGround < kMaxHeightForPawsOnWall))
            {
                return true;
            }

            return false;
        }

        // Determine if the window or door protrudes far enough from the wall for the Sim routing position to be unavailable.
        bool CheckForProtrusion(Sim actor)
        {
            // Find center of window.
            Vector3 centerOfWindow = this.GetCenteredWindowPosition();

            // Find vector from window to actor.
            Vector3 toSim = actor.Position - centerOfWindow;
            // A non-negative dot product with ForwardVector means the sim stands on the front
            // side.
            float projToSim = toSim * this.ForwardVector;
            if (projToSim >= 0.0f)
            {
                // The sim is in front of the window: check how far it comes out of the wall.
                BoundingBox boundingBox = this.BoundingBox;
                // Example: max.z of 0.2 gives 0.7, which exceeds 0.5 and counts as protruding. A
                // max.z of -0.1 gives 0.4 and does not.
                float protrusion = boundingBox.max.z + 0.5f;
                return (protrusion > kMaxDepthForPawsOnWall);
            }
            else
            {
                // The sim is behind the window: check how far it goes into the wall.
                BoundingBox boundingBox = this.BoundingBox;
                // Mirror of the front test. Example: min.z of -1.2 gives -0.7, which is below -0.5
                // and counts as protruding behind.
                float retraction = boundingBox.min.z + 0.5f;
                return (retraction < -kMaxDepthForPawsOnWall);
            }
        }

        // Pets route to this position to reach the wall to allow placing paws.
        bool RouteToWindowPawsOnWallPosition(Sim actor, int validRoomId, RouteDistancePreference routeDistancePreference)
        {
            // Find the direction the window is facing.
            Vector3 forwardVector = this.ForwardVector;

            // Find center of window.
            Vector3 centeredWindowPosition = this.GetCenteredWindowPosition();

            // Find positions away from wall.
            float fRoutingOffset = (actor.IsFullSizeDog == true) ? kOffsetRoutingSlot_BigDog : kOffsetRoutingSlot;
            // pos0 lies on the front side and pos1 on the back side, each (offset + 0.5) from the
            // centre point along the facing axis.
            Vector3 pos0 = centeredWindowPosition + (fRoutingOffset * forwardVector) + (0.5f * forwardVector);
            Vector3 pos1 = centeredWindowPosition + (fRoutingOffset * -forwardVector) + (0.5f * -forwardVector);

            // Validate that these positions are indoors and/or relative to the correct window.
            LotLocation locationPos0 = new LotLocation();
            LotLocation locationPos1 = new LotLocation();
            // Looks up the room at each candidate spot with the Winding room definition, on its
            // floor.
            World.GetLotLocationAtFloor(pos0, ref locationPos0, eRoomDefinition.Winding);
            World.GetLotLocationAtFloor(pos1, ref locationPos1, eRoomDefinition.Winding);
            Vector3 routingPos;
            Vector3 routingFwd;
            Route route;

            // The two spots are in different rooms and a room was requested: use the spot in that
            // room, facing back toward the window. If neither spot matches, fail.
            if ((locationPos0.mRoom != locationPos1.mRoom) && (validRoomId != World.kInvalidRoomId))
            {
                // The spot in front of the window is in a different room than the spot in front of the back of the wall.

                if (locationPos0.mRoom == validRoomId)
                {
                    // Front of the window.
                    routingPos = pos0;
                    routingFwd = -forwardVector;
                }
                else if (locationPos1.mRoom == validRoomId)
                {
                    // Back of the window.
                    routingPos = pos1;
                    routingFwd = forwardVector;
                }
                else
                    return false;

                route = GetRouteToPositionWithLosCheck(actor, routingPos, routingFwd, fRoutingOffset);
            }
            else if (locationPos0.mRoom == validRoomId || validRoomId == World.kInvalidRoomId)
            {
                // The spot in front of the window is in the same room as the spot in front of the back of the wall.

                // Route to front of window.
                route = GetRouteToPositionWithLosCheck(actor, pos0, -forwardVector, fRoutingOffset);

                // Route to back of window.
                Route route1 = GetRouteToPositionWithLosCheck(actor, pos1, forwardVector, fRoutingOffset);

                // Pick the Sim's route with the shortest unplanned distance.
                if (route.PlanResult.Succeeded() && route1.PlanResult.Succeeded())
                {
                    // A strict < sends ties to the back spot, unlike RouteToFrontOfWindow, which
                    // keeps ties on the front.
                    if (route.GetDistanceRemaining() < route1.GetDistanceRemaining())
                        route = route;
                    else
                        route = route1;
                }
                else if (route.PlanResult.Succeeded())
                    route = route;
                else
                    route = route1;
            }
            else
            {
                // The specified room id is not one of the room ids this is on the border of
                return false;
            }

            return actor.DoRoute(route);
        }

        /// <summary>
        /// Plans to an exact position and facing only when World.CanSeePoint finds a clear line
        /// from routingPos to a point 0.4 plus the offset ahead. Otherwise the route is returned
        /// unplanned.
        /// </summary>
        Route GetRouteToPositionWithLosCheck(Sim actor, Vector3 routingPos, Vector3 routingFwd, float fRoutingOffset)
        {
            // Route to front of window.
            Route route0 = actor.CreateRoute();

            // Check that origin of ray from SIM is not occluded by object.
            Vector3 vTest = routingPos + ((0.4f + fRoutingOffset) * routingFwd);
            if (World.CanSeePoint(routingPos, vTest, this.ObjectId) == true)
            {
                // Rotate Sim to face the window.
                Sims3.SimIFace.Vector4 vForward = routingFwd.V4;
                // Builds the facing matrix: right is Y cross forward, up is forward cross right,
                // and the translation is routingPos.
                Sims3.SimIFace.Vector4 vRight = Sims3.SimIFace.Vector4.CrossProduct(Vector4.UnitY, vForward);
                Sims3.SimIFace.Vector4 vUp = Sims3.SimIFace.Vector4.CrossProduct(vForward, vRight);
                Sims3.SimIFace.Matrix44 transform = new Sims3.SimIFace.Matrix44(vRight, vUp, vForward, routingPos.P4);

                // Keeps the route from passing through objects on its way to the exact spot.
                route0.SetOption(Route.RouteOption.AllowPathThroughObject, false);

                route0.PlanToMatrix(ref transform);
            }

            return route0;
        }

        // Get the position of the center of the window.
        Vector3 GetCenteredWindowPosition()
        {
            // Get bounding box of window in object space.
            BoundingBox boundingBox = this.BoundingBox;

            // Calculate center of window in object space.
            Vector3 centerOfWindow = Vector3.Zero;
            // Only x is centred. y and z stay at the object origin, so the point is at floor
            // height on the object's plane before it is moved to world space.
            centerOfWindow.x = (boundingBox.min.x + boundingBox.max.x) * 0.5f;

            // Convert center of window to world space.
            Vector3 centeredWindowPosition = (this.Transform * centerOfWindow);

            // Moves the point half a unit against ForwardVector. RouteToWindowPawsOnWallPosition
            // and CheckForProtrusion both measure from this shifted point.
            centeredWindowPosition -= 0.5f * this.ForwardVector;

            return centeredWindowPosition;
        }
        #endregion

        #region LookOutWindow

        // Called when loop performed to look into window.
        void WindowLookPreLoop(InteractionInstance instance, bool bPutPawsOnWindow)
        {
            // Without paws, the sim just starts its looping idle for the loop that follows.
            if (!bPutPawsOnWindow)
            {
                instance.InstanceActor.LoopIdle();
                return;
            }

            // Sim places paws on window.
            instance.AcquireStateMachine("LookOutWindow");
            // The paws path needs the LookOutWindow state machine. AnimateSimNoYield lets the
            // caller's loop begin while the sim holds the look pose.
            instance.SetActorAndEnter("x", instance.InstanceActor, "Enter");
            instance.AnimateSimNoYield("Look Out Window");
        }

        // Called after completion of loop performed to look into window.
        void WindowLookPostLoop(InteractionInstance instance, bool bPutPawsOnWindow)
        {
            // The paws path plays Exit on the same state machine. Otherwise, a human child or a
            // sim with the Childish trait cheers as it finishes looking.
            Sim simPerformingActivity = instance.InstanceActor;
            Sims3.Gameplay.CAS.SimDescription sd = simPerformingActivity.SimDescription;

            if (bPutPawsOnWindow)
            {
                // Hand-off to pet's idle.
                instance.AnimateSim("Exit");
                return;
            }
            else
            {
                if (sd.IsHuman)
                {
                    if (sd.Child || simPerformingActivity.HasTrait(TraitNames.Childish))
                    {
                        simPerformingActivity.PlayReaction(ReactionTypes.Cheer, ReactionSpeed.Immediate);
                    }
                }
            }
        }
        #endregion

        #region LookThroughWindow
        /// <summary>
        /// Chooses a side by where the camera is relative to the window.
        /// </summary>
        private int GetRoomIdForHitPoint(Vector3 hitPoint)
        {
            int[] connectedRooms = GetRoomConnections();

            // hitPoint is not used: it is always aligned with the actor,
            // not at the point actually clicked on, and using the actual
            // position of the window/door leads to wrong behavior with
            // bay windows and similar items
            Vector3 position = this.GetCenteredWindowPosition();
            Vector3 vectorTowardsCamera = CameraController.GetPosition() - position;

            float projection = vectorTowardsCamera * ForwardVector;
            // With the camera on the ForwardVector side (projection of zero or more), the first
            // connected room is returned. Otherwise the second one is.
            if (projection >= 0.0f)
            {
                return connectedRooms[0];
            }
            else
            {
                return connectedRooms[1];
            }
        }
        #endregion

        #endregion
        #endregion

        #region fire stuff
        /// <summary>
        /// Subclasses can override the effect names used for the full fire and the smolder.
        /// </summary>
        protected virtual String EffectFireName
        {
            get { return "ep2windowfire1x1fx"; }
        }

        protected virtual String EffectSmolderName
        {
            get { return "ep2windowfire1x1smolderfx"; }
        }

        /// <summary>
        /// Only the change to charred updates the window visually. Clearing Charred does nothing
        /// here.
        /// </summary>
        protected override void OnCharredChanged(bool charred)
        {
            if (charred)
            {
                SimIFace.World.BurninateWindow(ObjectId);
            }
        }

        public bool IsOnFire()
        {
            return mFireState == FireStates.OnFire || mFireState == FireStates.Smoking;
        }

        /// <summary>
        /// Returns the floor point under the window and a point one unit behind it. ExtinguishFire
        /// looks up ground fires at both.
        /// </summary>
        public override Vector3[] GetFirePositions()
        {
            return new Vector3[] { PositionOnFloor, PositionOnFloor - ForwardVector };
        }

        /// <summary>
        /// Plans a route to a ring 4 to 6 from the fire, on exterior tiles only. It returns the
        /// route even when planning failed, and callers check PlanResult.
        /// </summary>
        public Route PlanRouteToExtinguish(Sim actor)
        {
            int roomIdFront = GetRoomIdContainingFrontTile();
            Vector3 cone = ForwardVector;
            Vector3 center;
            Vector3 fireSpot = PositionOnFloor - ForwardVector;
            // An actor in the front room aims the cone forward from the floor point. Any other
            // actor aims it backward from the spot one unit behind.
            if (roomIdFront != World.kInvalidRoomId && roomIdFront == actor.RoomId)
            {
                cone = ForwardVector;
                center = PositionOnFloor;
            }
            else
            {
                cone = ForwardVector * -1f;
                center = fireSpot;
            }
            RouteDestinations.RadialRangeDestination dest = new RouteDestinations.RadialRangeDestination();
            dest.mTargetObject = this;
            dest.mCenterPoint = center;
            dest.mConeVector = cone;
            // Converts degrees for the destination. 65 degrees is about 1.13 radians.
            dest.mfConeAngle = MathUtils.Degree2Radian(kConeAngle);
            dest.mfMinRadius = kMinExtinguishDistance;
            dest.mfMaxRadius = kMaxExtinguishDistance;
            dest.mFacingPreference = RouteOrientationPreference.TowardsObject;
            dest.ScoreFunctionWeights[(int)RouteDestination.DestinationScore.FoundationNearToTarget] = 1.0f;
            dest.mfRayCastVerticalOffset = 1.6f;

            Route route = actor.CreateRoute();
            route.AddDestination(dest);
            route.SetOption(Route.RouteOption.HackForUseWhileInOutfit, true);
            route.SetOption(Route.RouteOption.ComputeRotationInPlan, true);
            route.SetValidRooms(LotCurrent.LotId, new int[] { World.kExteriorRoomId });
            // On failure, the plan is retried once with the centre height set to the terrain
            // height under the window.
            if(!route.Plan().Succeeded())
            {
                route.ClearDestinationList();
                dest.mCenterPoint.y = World.GetTerrainHeight(this.Position.x, this.Position.z);
                route.AddDestination(dest);
                route.Plan();
            }
            return route;
        }

        /// <summary>
        /// Does nothing unless the window has never burned.
        /// </summary>
        public void StartOnFire(FireStates state, bool spreadable)
        {
            if (mFireState != FireStates.None) return;

            // A window with no exterior side never shows fire. It is marked put out and charred at
            // once, with no effect, alarm or FireManager registration.
            if (!ConnectsToRoom(World.kExteriorRoomId))
            {
                mFireState = FireStates.PutOut;
                Charred = true;
                return;
            }

            mFireState = state;
            bSpreadable = spreadable;

            String effect = null;
            if (mFireState == FireStates.Smoking)
            {
                // Smoldering schedules the one-shot switch to full fire. StartOnFire itself never
                // starts the spread alarm; within this class that happens in TryBurstIntoFlames.
                mStartFireAlarm=AddAlarm(kSmolderTime, TimeUnit.Minutes, TryBurstIntoFlames, "Start Window Fire", AlarmType.AlwaysPersisted);
                effect = EffectSmolderName;
            }
            else
            {
                effect = EffectFireName;
            }

            StartFireEffect(effect);

            // Registration happens only for windows that actually start a fire effect.
            LotCurrent.FireManager.RegisterWindowFire(this);
        }

        /// <summary>
        /// Alarm callback. A window that is not already OnFire and has no actors using it becomes a
        /// full fire: the smolder effect is replaced and the spread alarm may start. If someone is
        /// using the window, it stays smoking and nothing here retries.
        /// </summary>
        public void TryBurstIntoFlames()
        {
            if ( mFireState != FireStates.OnFire && mActorsUsingMe.Count == 0)
            {
                mFireState = FireStates.OnFire;
                StopEffect();
                StartFireEffect(EffectFireName);
                StartSpreadableAlarm();
            }
        }

        /// <summary>
        /// When the state is already OnFire, the window is charred visually before the effect
        /// starts. The effect is parented to FXJoint_0. Callers must stop any previous effect
        /// first, because mFireVfx is overwritten.
        /// </summary>
        void StartFireEffect(String effectName)
        {
            if (mFireState == FireStates.OnFire)
            {
                World.BurninateWindow(ObjectId);
            }

            mFireVfx = VisualEffect.Create(effectName);
            mFireVfx.SetUseBoneParenting(true);
            mFireVfx.ParentTo((IHasScriptProxy)this, Slot.FXJoint_0);
            mFireVfx.Start();
        }

        void StopEffect()
        {
            if (mFireVfx != null)
            {
                mFireVfx.Stop();
                mFireVfx.Dispose();
                mFireVfx = null;
            }
        }

        public void StartSpreadableAlarm()
        {
            // Only spreadable fires start the repeating spread timer.
            if (bSpreadable)
            {
                mSpreadAlarm = AddAlarmRepeating(kSpreadFrequency, TimeUnit.Minutes, SpreadWindowFire, kSpreadFrequency, TimeUnit.Minutes, "Spread Window Fire", AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// On each tick, when the lot reports major window fires, it ignites the first window on
        /// the lot that passes TestCanBeSetOnFire. That window starts smoking and spreadable, and
        /// at most one window is lit per tick.
        /// </summary>
        void SpreadWindowFire()
        {
            // The handle is kept while the alarm repeats, so StartExtinguishAlarm and CleanUp
            // can remove this repeating alarm.
            if (mbAllowSpread)
            {
                if (LotCurrent.FireManager.HasMajorWindowFires())
                {
                    Windows[] windows = LotCurrent.GetObjects<Windows>();
                    foreach (Windows window in windows)
                    {
                        if (window.TestCanBeSetOnFire())
                        {
                            window.StartOnFire(FireStates.Smoking, true);
                            return;
                        }
                    }
                }
            }
        }

        public bool TestCanBeSetOnFire()
        {
            // Checks are cheapest first. The state must be None, the level below 2, the window
            // must touch the exterior, and its tile must be valid and not on a diagonal wall.
            if (mFireState != FireStates.None) return false;

            if (Level >= kMaxLevelFireHeight) return false;

            if (!ConnectsToRoom(World.kExteriorRoomId)) return false;

            LotLocation location = LotLocation.Invalid;
            World.GetLotLocation(PositionOnFloor, ref location);
            if (location == LotLocation.Invalid || World.HasDiagonalWall(LotCurrent.LotId, location)) return false;

            // A window is lit only if the active actor could plan a route to extinguish it.
            Route route = PlanRouteToExtinguish(Sim.ActiveActor);
            if (route.PlanResult.Succeeded() == false)
                return false;

            return true;
        }

        /// <summary>
        /// The first call schedules ExtinguishFire and removes the spread alarm. Later calls skip
        /// scheduling. Every call unregisters the window from the FireManager.
        /// </summary>
        public void StartExtinguishAlarm()
        {
            if (mExtinguishAlarm == AlarmHandle.kInvalidHandle)
            {
                mExtinguishAlarm = AddAlarm(kMinTillExtinguish, TimeUnit.Minutes, ExtinguishFire,
                                            "Extinguish Window Fire", AlarmType.AlwaysPersisted);
            	RemoveAlarm(mSpreadAlarm);
            	mSpreadAlarm = AlarmHandle.kInvalidHandle;
            }

            LotCurrent.FireManager.UnRegisterWindowFire(this);
        }

        /// <summary>
        /// Stops the effect and removes all three alarms, then resets the handles so
        /// StartExtinguishAlarm can schedule again.
        /// </summary>
        private void CleanUp()
        {
            StopEffect();

            RemoveAlarm(mStartFireAlarm);
            RemoveAlarm(mSpreadAlarm);
            RemoveAlarm(mExtinguishAlarm);
            mStartFireAlarm = AlarmHandle.kInvalidHandle;
            mSpreadAlarm = AlarmHandle.kInvalidHandle;
            mExtinguishAlarm = AlarmHandle.kInvalidHandle;
        }

        /// <summary>
        /// Runs CleanUp first, so pending smolder, spread and extinguish alarms cannot fire
        /// afterwards. Only a window that is smoking or burning changes state here.
        /// </summary>
        public void ExtinguishFire()
        {
            CleanUp();

            if ((mFireState != FireStates.None) && (mFireState != FireStates.PutOut))
            {
                // Only a full fire leaves the window charred; a smolder does not.
                if (FireStates.OnFire == mFireState)
                {
                    Charred = true;
                }

                mFireState = FireStates.PutOut;
                FireManager fireManager = LotManager.GetLot(LotCurrent.LotId).FireManager;

                // A non-spreadable window fire also puts out any ground fire found at the two
                // positions from GetFirePositions.
                if (!bSpreadable)
                {
                    Vector3[] firePositions = GetFirePositions();
                    foreach (Vector3 position in firePositions)
                    {
                        LotLocation location = LotLocation.Invalid;
                        World.GetLotLocation(position, ref location);
                        Fire fire = fireManager.GetFire(location);
                        if (null != fire)
                        {
                            fire.ExtinguishFire();
                        }
                    }
                }

                LotCurrent.FireManager.UnRegisterWindowFire(this);
            }
            // Cleared in every case, even for windows that were not burning.
            bSpreadable = false;
        }
        #endregion

        #region IExtinguishable Members
        /// <summary>
        /// The multiplier is min(1, ExtinguishMultiplier), so a firefighter can only speed things
        /// up. Example: 0.5 gives 2.5 for a smolder and 7.5 for a fire, while 1.5 leaves 5 and 15.
        /// </summary>
        public float TimeToExtinguish(Sim actor)
        {
            //return 1.0f by default
            float mult = 1.0f;

            ActiveFireFighter AFF = actor.Occupation as ActiveFireFighter;
            if (AFF != null)
                mult = Math.Min(mult, AFF.ExtinguishMultiplier);

            if (mFireState == FireStates.Smoking) return kExtinguishTimeForSmolder * mult;
            return kExtinguishTimeForFire * mult;
        }

        public bool CanExtinguish()
        {
            // Requires that nobody is using the window, that it is burning, and that it is below
            // level 2.
            return (UseCount == 0 && IsOnFire() && Level < kMaxLevelFireHeight);
        }

        public string ExtinguishAnimName(Sim s, bool isFirefighter)
        {
            // Example: a window 1.0 above the sim uses Medium, one exactly 2 above also uses
            // Medium, 2.5 uses High, and any window below the sim's floor uses Low.
            float heightDiff = PositionOnFloor.y - s.PositionOnFloor.y;
            String animName = "Medium";
            if (heightDiff < 0)
            {
                animName = "Low";
            }
            else if (heightDiff > kPlayHighAnimation)
            {
                animName = "High";
            }
            return animName;
        }

        public string JazzGraphName(bool isFireFighter)
        {
            // Firefighters and regular sims use the same graph.
            return "ExtinguishWindow";
        }

        public bool AddExtinguishEventHandle(bool isFirefighter)
        {
            return true;
        }

        /// <summary>
        /// Windows always use the fire hose prop and never check for burning sims.
        /// </summary>
        public bool UsesFireHoseProp
        {
            get { return true; }
        }

        public bool CheckForBurningSims
        {
            get { return false; }
        }
        #endregion
    }
}
