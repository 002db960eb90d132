/*
 * Implements a pool lounge chair that a Sim carries in inventory, places in a pool and lies on
 * while it drifts. EnterRelaxing first gets the Sim into a pool if needed. It then places an
 * invisible jig object in the water, moves the lounger onto it, and gives the Sim a
 * RelaxingPosture built on a state machine that the interaction, the posture and the lounger's
 * StateMachine field share. A second state machine loops a float animation and raises script event
 * 101, on which DriftLoop picks a next drift direction from those whose footprint fits and moves
 * the jig along. GetOutOfLounger, resets and interaction cleanup stop that loop, destroy the jig,
 * and return the lounger to inventory or move it nearby.
 */
namespace Sims3.Gameplay.Pools
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Objects.Miscellaneous;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.Enums;
    using Sims3.Gameplay.Socializing;
    using System;
    using System.Collections.Generic;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.UI;

    /// <summary>
    /// Swimming Pool Lounge Chair
    /// </summary>
    public class PoolLounger : GameObject
    {
        #region Resources
        /// <summary>
        /// Chance per drift event that a lounger which is currently drifting stops and floats in
        /// place. DriftLoop checks it only when mCurrentDriftType is not Stationary. At 0.1, about
        /// one event in ten returns the lounger to the bobbing animation.
        /// </summary>
        [Tunable, TunableComment("odds of switching to floating in place 0-1")]
        static float kSwitchToFloatInPlace = 0.1f;

        /// <summary>
        /// Chance per drift event that a stationary lounger starts turning, about one event in five
        /// at 0.2. When it fires, DriftLoop picks a direction by coin flip and UpdateCanPlace
        /// decides which turn states fit.
        /// </summary>
        [Tunable, TunableComment("odds of switching to a turn from floating in place")]
        static float kSwitchToTurn = 0.2f;

        /// <summary>
        /// Enabled on the jig only during InitJig's first location search, so the spot found leaves
        /// extra room. If no spot fits it, the search is retried with it disabled.
        /// </summary>
        static string kOversizedTestFootprint = "poolLounger_jig_ftp_placementLargeShape";

        /// <summary>
        /// Indexed by (int)DriftType. Index 0 is the stationary bobbing shape and 1 to 7 follow the
        /// DriftType values. SetFootprint enables the entry at the current index and disables the
        /// rest. This list and kCCWFootprints hold the same names in the same order, so the
        /// footprint for a drift type does not depend on the direction.
        /// </summary>
        static string[] kCWFootprints = new string[]
        {
            "poolLounger_jig_ftp_bobbingShape",
            "poolLounger_jig_ftp_float7_forwardRightShape",
            "poolLounger_jig_ftp_float1_forwardShape",
            "poolLounger_jig_ftp_float3_forwardLeftShape",
            "poolLounger_jig_ftp_float2_leftShape",
            "poolLounger_jig_ftp_float6_backwardLeftShape",
            "poolLounger_jig_ftp_float4_backwardShape",
            "poolLounger_jig_ftp_float5_backwardRightShape",
        };

        /// <summary>
        /// Clockwise clips, indexed by (int)DriftType in step with kCWFootprints. DriftLoop writes
        /// the chosen entry into the drift state machine's AnimationClip parameter. InitDrift
        /// starts with entry 0, the bobbing clip.
        /// </summary>
        static string[] kCWAnimations = new string[]
        {
            "o_poolLounger_float8_bobbinginPlace_poolLounger",
            "o_poolLounger_float7_CW_forwardRight_poolLounger",
            "o_poolLounger_float1_CW_forward_poolLounger",
            "o_poolLounger_float3_CW_forwardLeft_poolLounger",
            "o_poolLounger_float2_CW_Left_poolLounger",
            "o_poolLounger_float6_CW_backwardLeft_poolLounger",
            "o_poolLounger_float4_CW_backward_poolLounger",
            "o_poolLounger_float5_CW_backwardRight_poolLounger"
        };

        /// <summary>
        /// Footprints that SetFootprint enables from when mDriftIsClockwise is false. They are
        /// indexed by (int)DriftType, like the clockwise list.
        /// </summary>
        static string[] kCCWFootprints = new string[]
        {
            "poolLounger_jig_ftp_bobbingShape",
            "poolLounger_jig_ftp_float7_forwardRightShape",
            "poolLounger_jig_ftp_float1_forwardShape",
            "poolLounger_jig_ftp_float3_forwardLeftShape",
            "poolLounger_jig_ftp_float2_leftShape",
            "poolLounger_jig_ftp_float6_backwardLeftShape",
            "poolLounger_jig_ftp_float4_backwardShape",
            "poolLounger_jig_ftp_float5_backwardRightShape",
        };

        /// <summary>
        /// Clips that DriftLoop picks when mDriftIsClockwise is false. Entry 0 is the same bobbing
        /// clip as in the clockwise list, so floating in place is shared by both directions.
        /// </summary>
        static string[] kCCWAnimations = new string[]
        {
            "o_poolLounger_float8_bobbinginPlace_poolLounger",
            "o_poolLounger_float7_CCW_forwardRight_poolLounger",
            "o_poolLounger_float1_CCW_forward_poolLounger",
            "o_poolLounger_float3_CCW_forwardLeft_poolLounger",
            "o_poolLounger_float2_CCW_Left_poolLounger",
            "o_poolLounger_float6_CCW_backwardLeft_poolLounger",
            "o_poolLounger_float4_CCW_backward_poolLounger",
            "o_poolLounger_float5_CCW_backwardRight_poolLounger"
       };

        /// <summary>
        /// Relaxing posture you can use while in a Pool Lounger
        /// </summary>        
        public class RelaxingPosture : Posture, IRelaxingPosture, ISeatedSocialPosture, IWaterPosture
        {
            /// <summary>
            /// The lounger whose state machine this posture plays on and which it reports as its
            /// Container. mSim is the Sim lying on it, used for the stand-up transition and for
            /// reset cleanup.
            /// </summary>
            private PoolLounger mLounger;
            private Sim mSim;
            private RelaxingPosture() { }
            /// <summary>
            /// The base posture takes lounger.StateMachine, so that field must already be set.
            /// EnterRelaxing assigns it just before creating this posture.
            /// </summary>
            public RelaxingPosture(PoolLounger lounger, Sim sim)
                : base(lounger.StateMachine)
            {
                mSim = sim;
                mLounger = lounger;
            }

            #region Posture
            /// <summary>
            /// Looks up the pool nearest the lounger's position. It gives null only when there is
            /// no container.
            /// </summary>
            public ISwimLocation ContainerPool
            {
                get
                {
                    if (Container != null)
                        return Pool.GetPoolNearestPoint(Container.Position);
                    return null;
                }
            }
            public override IGameObject Container
            {
                get
                {
                    return mLounger;
                }
            }
            /// <summary>
            /// Reports that this posture does not use idle logic; idling is driven by Idle, which
            /// requests the relax state directly.
            /// </summary>
            public override bool PerformIdleLogic
            {
                get
                {
                    return false;
                }
            }
            /// <summary>
            /// Reaction overlays, normal socials and routing are all refused while lying on the
            /// lounger. Anything that needs them has to go through GetTransition, which yields
            /// GetOutOfLounger.
            /// </summary>
            public override bool AllowsReactionOverlay()
            {
                return false;
            }
            public override bool AllowsNormalSocials()
            {
                return false;
            }
            public override bool AllowsRouting()
            {
                return false;
            }
            public override string Name
            {
                get
                {
                    return Localization.LocalizeString("Gameplay/Actors/Postures:Relaxing");
                }
            }
            /// <summary>
            /// Scores how well this posture meets a commodity check against a target: 1 means it
            /// does, 0 means it does not.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    // Relaxing is met on this lounger and on any target that is not a lounger. A
                    // different lounger scores 0, so relaxing there does not count as already met
                    // by the current one.
                    case CommodityKind.Relaxing:
                        if (target is PoolLounger && target != mLounger)
                            return 0;
                        else
                            return 1;

                    // Only this lounger counts as the target.
                    case CommodityKind.IsTarget:
                        if (target == mLounger)
                            return 1;
                        else
                            return 0;

                    case CommodityKind.MutualFacing:
                        return PoolLounger.MutuallyFacing(Container, target);

                    // Group chat scores 1 when the other Sim sits on the same container. Otherwise
                    // both must be in the same room, closer than the group-talk distance minus 2,
                    // and each must be inside the other's vision cone. A target that is not a Sim
                    // leaves containerObject null and is judged by the room, distance and vision
                    // tests.
                    case CommodityKind.CanGroupChat:
                        IGameObject containerObject = null;
                        Sim simObject = (target as Sim);
                        if (simObject != null)
                        {
                            containerObject = simObject.Posture.Container;
                        }
                        // If the two Sims are sitting on the same seat, then high
                        // satisfaction.
                        if (containerObject == Container)
                            return 1;
                        // The margin of 2 makes the lounger's limit 2 units shorter than
                        // Sim.MaxDistanceForGroupTalk.
                        if (Container.RoomId == target.RoomId &&
                            Container.GetDistanceToObject(target) < Sim.MaxDistanceForGroupTalk - 2 &&
                            Container.PointIsInVisionCone(target.Position) && target.PointIsInVisionCone(Container.Position))
                            return 1;
                        else
                            return 0.0f;

                    // Scoring is left entirely to the target interaction.
                    case CommodityKind.ScoredByTargetInteraction:
                        return 1;

                    // Always 0: this posture never counts as meeting a two-seat group target.
                    case CommodityKind.IsTargetGroupAndHasTwoSeats:
                        return 0;

                    default:
                        return 0;
                }
            }
            /// <summary>
            /// Returns null when the interaction's posture preconditions are already met on this
            /// lounger, so the interaction runs in place. Otherwise the Sim first runs
            /// GetOutOfLounger.
            /// </summary>
            public override InteractionInstance GetTransition(InteractionInstance interaction)
            {
                PreconditionOptions targetPos = interaction.PosturePreconditions;
                IGameObject target = interaction.Target;
                if (Satisfies(targetPos, target, CommodityKind.None))
                    return null;

                return GetStandingTransition();
            }
            public override InteractionInstance GetStandingTransition()
            {
                // Creates GetOutOfLounger with the Sim's inherited priority. It is not autonomous
                // and can be cancelled by the player, matching the flag order used elsewhere in
                // this file.
                return GetOutOfLounger.Singleton.CreateInstance(mLounger, mSim, mSim.InheritedPriority(), false, true);
            }
            /// <summary>
            /// Requests the relax state with LockOnCompleted, so the Sim stays in it. Other posture
            /// work bridges from liedownstart, which is the state returned here.
            /// </summary>
            public override BridgeOrigin Idle()
            {
                CurrentStateMachine.RequestState(false, "x", "relax", SACS.DriverRequestFlags.LockOnCompleted, -1);
                return new BridgeOrigin(CurrentStateMachine, "x", "liedownstart");
            }
            /// <summary>
            /// The SACS posture parameter reports Sitting for this lying posture.
            /// </summary>
            public override ScriptPosture GetSacsPostureParameter()
            {
                return ScriptPosture.Sitting;
            }
            /// <summary>
            /// Only a Sim swimming in a pool can move into this posture.
            /// </summary>
            public override bool Compatible(Posture currentPosture)
            {
                return (currentPosture is SwimmingInPool);
            }
            public override void Shoo(bool yield, List<Sim> shooedSims)
            { }
            protected override void PopulateInteractions()
            { }
            /// <summary>
            /// Nap is offered only when the actor targets itself, and it is paired with this
            /// lounger. Seated socials are added only when both this posture and the actor's
            /// posture allow normal socials.
            /// </summary>
            public override void AddInteractions(IActor actor, IActor target, List<InteractionObjectPair> results)
            {
                if (actor == target) //Can only do this to yourself
                    results.Add(new InteractionObjectPair(LoungerNap.Singleton, mLounger));

                if (AllowsNormalSocials() && actor.Posture.AllowsNormalSocials())
                {
                    SocialComponent.AddInteractionsForSeatedSocialPosture(actor, target, results, Interactions);
                }
            }
            /// <summary>
            /// Reading a book and restoring brain power run on this posture's own state machine.
            /// Every other posture interaction falls through to the base lookup.
            /// </summary>
            public override StateMachineClient GetPostureStateMachine(PostureInteractions interaction, GetStateMachineDelegate GetDefaultStateMachine)
            {
                PostureInteractions personalChoice = interaction;
                switch (personalChoice)
                {
                    case PostureInteractions.ReadBook:
                        return CurrentStateMachine;

                    case PostureInteractions.RestoreBrainPower:
                        return CurrentStateMachine;

                    default:
                        return base.GetPostureStateMachine(interaction, GetDefaultStateMachine);
                }
            }
            /// <summary>
            /// Called on reset. It stops the drift and destroys the jig, takes the Sim off the use
            /// list, removes the reset object from the state machine, then moves the lounger to a
            /// free spot. It returns null rather than a replacement posture.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                mLounger.CleanupDrift();

                if (Container != null && Container.IsActorUsingMe(mSim))
                {
                    Container.RemoveFromUseList(mSim);
                }

                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.RemoveActor(objectBeingReset);
                }

                //Moves the lounger to a good location nearby on the same lot
                Vector3 pos = mLounger.Position;
                Vector3 fwd = mLounger.ForwardVector;
                GlobalFunctions.FindGoodLocationStrategies strats2 = GlobalFunctions.FindGoodLocationStrategies.SameLot;
                // Searches from the lounger's current position using the SameLot strategy with
                // collision checks and off-lot allowance. Position and facing change only when a
                // spot is found; otherwise the lounger stays where it was.
                if (GlobalFunctions.FindGoodLocationNearby(mLounger, ref pos, ref fwd, 0f, strats2, FindGoodLocationBooleans.Collisions | FindGoodLocationBooleans.AllowOffLot))
                {
                    mLounger.SetPosition(pos);
                    mLounger.SetForward(fwd);
                }

                return null;
            }
            public override string ToString()
            {
                return "Relaxing on " + mLounger;
            }
            #endregion
        }
        #endregion

        #region Private Members
        /// <summary>
        /// State machine the Sim lies on. EnterRelaxing hands it over, RelaxingPosture's
        /// constructor reads it, and GetOutOfLounger disposes it and sets this back to null.
        /// </summary>
        StateMachineClient StateMachine;
        /// <summary>
        /// Invisible helper object that carries the drift footprints in the world. InitJig creates
        /// it, DriftLoop keeps it on the lounger, and CleanupDrift destroys it.
        /// </summary>
        JigHasFootprintOnWorldLot mDriftJig;
        /// <summary>
        /// Drives the looping float animation and raises event 101, which CallDriftLoop handles. It
        /// is null when no drift is running, which makes DriftLoop return early.
        /// </summary>
        StateMachineClient mDriftStateMachine;
        /// <summary>
        /// Current drift step. It indexes the footprint and clip arrays and is the base for
        /// UpdateCanPlace's neighbour tests.
        /// </summary>
        DriftType mCurrentDriftType;
        StyledNotification mDebugNotification;
        /// <summary>
        /// Chooses which clip array DriftLoop reads and which footprint list SetFootprint enables
        /// from.
        /// </summary>
        bool mDriftIsClockwise = true;
        string mPreviousDriftAnim = string.Empty;
        /// <summary>
        /// Compared with (int)DriftType.EndTurn, which is 7, before UpdateCanPlace wraps from the
        /// last turn state to the first or back. With the value 7, the test 7 &gt; 7 is false, so
        /// no wrapped state is added.
        /// </summary>
        int kNumberOfTurnAnims = 7;

        //Localization key for this class
        static readonly string sLocalizationKey = "Sims3.Gameplay.Pools".Substring(6).Replace('.', '/')
                                                  + @"/" + "PoolLounger";

        // Get the correct localized string for this class
        private static string LocalizeString(string name, params object[] parameters)
        {
            // The key is built as follows: "Sims3.Gameplay.Pools".Substring(6) is
            // "Gameplay.Pools", dots become slashes, and "/PoolLounger" is appended, giving
            // "Gameplay/Pools/PoolLounger". The entry follows a colon, as in
            // "Gameplay/Pools/PoolLounger:NoPoolsTooltip".
            return Localization.LocalizeString(PoolLounger.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Drift steps, whose values double as array indexes 0 to 7. StartTurn and EndTurn share
        /// the values of ForwardRight (1) and BackwardRight (7) and bound the turning states that
        /// UpdateCanPlace loops over and wraps at. Stationary (0) is bobbing in place.
        /// </summary>
        public enum DriftType : int
        {
            Stationary = 0,
            ForwardRight = 1,
            StartTurn = 1,
            Forward = 2,
            ForwardLeft = 3,
            Left = 4,
            BackwardLeft = 5,
            Backward = 6,
            BackwardRight = 7,
            EndTurn = 7,
        }

        #endregion

        #region Object Setup

        /// <summary>
        /// Auto-called on arriving in world.
        /// </summary>
        public override void OnStartup()
        {
            // Makes the lounger an item a Sim can hold. EnterRelaxing, PickUp and GetOutOfLounger
            // all move it in and out of the Sim's inventory.
            AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);

            AddInteraction(EnterRelaxing.Singleton);
            AddInteraction(LoungerNap.Singleton);
            AddInteraction(LoungerRelax.Singleton);
            AddInteraction(PickUp.Singleton);

            // EnterRelaxing is also offered on the inventory item, where it starts at
            // RunFromInventory.
            AddInventoryInteraction(EnterRelaxing.Singleton);
        }

        /// <summary>
        /// The drift is torn down before the base reset, so the jig and the drift state machine do
        /// not outlive the reset.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            CleanupDrift();

            base.DoReset(resetInformation);
        }

        #endregion

        #region Drift management

        /// <summary>
        /// Enables the footprint for driftType on the jig, then asks the world whether the jig fits
        /// at the given position and facing, ignoring the Sim and the lounger. The jig is left with
        /// the tested footprint enabled, so DriftLoop sets the chosen one again afterwards.
        /// </summary>
        private bool TestCanPlace(Sim sim, Vector3 position, Vector3 forwardVector, DriftType driftType)
        {
            SetFootprint(driftType);
            return World.TestObjectPlacement(mDriftJig.ObjectId, 0, new ObjectGuid[] { sim.ObjectId, ObjectId }, position, forwardVector);
        }

        /// <summary>
        /// Test each driftType and return a list of those that will fit
        /// </summary>
        /// <param name="sim"></param>
        /// <returns></returns>
        private List<DriftType> UpdateCanPlace(Sim sim)
        {
            Vector3 position = Position;
            Vector3 forwardVector = ForwardVector;

            List<DriftType> kCanPlaceDriftTypes = new List<DriftType>();

            // From Stationary, every turn state from 1 to 7 is tested, so any of them can start
            // the drift. For example, if only Forward (2) and Left (4) fit, the result is
            // [Forward, Left].
            if (mCurrentDriftType == DriftType.Stationary)// if this is true we have to set all the test states.
            {
                for (DriftType driftType = DriftType.ForwardRight; driftType <= DriftType.EndTurn; driftType++) //Test forward and turn states
                {
                    if (TestCanPlace(sim, position, forwardVector, driftType))
                    {
                        kCanPlaceDriftTypes.Add(driftType);
                    }
                }
            }
            else
            {
                // Test current
                if (TestCanPlace(sim, position, forwardVector, mCurrentDriftType))
                {
                    kCanPlaceDriftTypes.Add(mCurrentDriftType);
                }

                //Test next state in rotation
                //If rotation is full, test for the first turn state
                DriftType nextState = (DriftType)(mCurrentDriftType + 1);
                // From a moving state, only the current step and its two neighbours are tested.
                // For Forward (2), the list can hold 2, then 3, then 1. Past BackwardRight (7) the
                // next step would be 8, so ForwardRight is considered instead, gated by
                // kNumberOfTurnAnims.
                if (nextState > DriftType.EndTurn)
                {
                    if (kNumberOfTurnAnims > (int)DriftType.EndTurn && TestCanPlace(sim, position, forwardVector, DriftType.ForwardRight))
                    {
                        kCanPlaceDriftTypes.Add(DriftType.ForwardRight);
                    }
                }
                else
                {
                    if (TestCanPlace(sim, position, forwardVector, nextState))
                    {
                        kCanPlaceDriftTypes.Add(nextState);
                    }
                }

                //Opposite of above logic for ccw
                nextState = (DriftType)(mCurrentDriftType - 1);
                // Below ForwardRight the previous step would be Stationary (0), so BackwardRight
                // is considered instead, gated the same way.
                if (nextState < DriftType.ForwardRight)
                {
                    if (kNumberOfTurnAnims > (int)DriftType.EndTurn && TestCanPlace(sim, position, forwardVector, DriftType.BackwardRight))
                    {
                        kCanPlaceDriftTypes.Add(DriftType.BackwardRight);
                    }
                }
                else
                {
                    if (TestCanPlace(sim, position, forwardVector, nextState))
                    {
                        kCanPlaceDriftTypes.Add(nextState);
                    }
                }
            }

            // Empty when nothing fits; DriftLoop then sets the lounger back to Stationary.
            return kCanPlaceDriftTypes;
        }

        /// <summary>
        /// Enable one drifting position and disable all others
        /// </summary>
        /// <param name="driftType"></param>
        private void SetFootprint(DriftType driftType)
        {
            // Both lists are walked with a counter that matches the drift type's index. The entry
            // at that index is enabled only in the list for the current direction, and every other
            // entry is disabled.
            int cwFTPMatch = 0;
            // Remembers the enabled name because both lists share names. Without this check, the
            // second loop would disable the footprint the first loop just enabled. Example:
            // clockwise Left (4) enables float2_leftShape in the first loop, and the second loop
            // skips that name at index 4.
            string enabledFootprint = string.Empty;

            foreach (string footprint in kCWFootprints)
            {
                if (cwFTPMatch++ == (int)driftType && mDriftIsClockwise)
                {
                    enabledFootprint = footprint;
                    mDriftJig.EnableFootprint(footprint);
                }
                else if (footprint != enabledFootprint)
                {
                    mDriftJig.DisableFootprint(footprint);
                }
            }

            int ccwFTPMatch = 0;
            foreach (string footprint in kCCWFootprints)
            {
                if (ccwFTPMatch++ == (int)driftType && !mDriftIsClockwise)
                {
                    enabledFootprint = footprint;
                    mDriftJig.EnableFootprint(footprint);
                }
                else if (footprint != enabledFootprint)
                {
                    mDriftJig.DisableFootprint(footprint);
                }
            }
        }

        /// <summary>
        /// Put the drift footprint in the world
        /// </summary>
        /// <returns></returns>
        private bool InitJig(Sim sim)
        {
            // The jig is created out of the world, so its footprint can be set and a location
            // found before AddToWorld.
            mDriftJig = GlobalFunctions.CreateObjectOutOfWorld("poolLounger_jig", ProductVersion.SP4) as JigHasFootprintOnWorldLot;
            Vector3 fgoPosition, fgoForward;

            World.FindGoodLocationParams fgp = new World.FindGoodLocationParams(sim.Position);
            // Collisions are dropped from the constraints for this search around the Sim's
            // position.
            fgp.BooleanConstraints &= ~FindGoodLocationBooleans.Collisions;
            // The first search uses the oversized footprint to leave room for drifting. If it
            // fails, the footprint is disabled and the search is retried. If that also fails,
            // InitJig returns false and EnterRelaxing stops.
            mDriftJig.EnableFootprint(kOversizedTestFootprint);

            if (!World.FindGoodLocation(mDriftJig.ObjectId, fgp, new ObjectGuid[] { sim.ObjectId }, out fgoPosition, out fgoForward))
            {
                mDriftJig.DisableFootprint(kOversizedTestFootprint);
                if (!World.FindGoodLocation(mDriftJig.ObjectId, fgp, new ObjectGuid[] { sim.ObjectId }, out fgoPosition, out fgoForward))
                {
                    return false;
                }
            }
            // Disabled on both paths, so only drift footprints are active once the jig is placed.
            mDriftJig.DisableFootprint(kOversizedTestFootprint);

            //Use the jig's footprint to find a location, then
            //set the y value to the same as the sim to keep the object from floating
            fgoPosition.y = sim.Position.y;
            // The height of both position and facing is taken from the Sim, so the jig sits level
            // with it in the water.
            fgoForward.y = sim.ForwardVector.y;

            mDriftJig.SetPosition(fgoPosition);
            mDriftJig.SetForward(fgoForward);
            // The jig enters the world only after its position and facing are final.
            mDriftJig.AddToWorld();
            return true;
        }

        /// <summary>
        /// Load the drifting state machine and enter it, set the animation to the stationary anim
        /// </summary>
        private void InitDrift()
        {
            // Acquired at reaction priority for the lounger itself, not for the Sim.
            mDriftStateMachine = StateMachineClient.Acquire(this, "LoungeDrift", AnimationPriority.kAPReaction);
            mDriftStateMachine.SetProductVersion(ProductVersion.SP4);
            // Registered as persistent, so every event 101 raised by the loop reaches
            // CallDriftLoop, not just the first one.
            mDriftStateMachine.AddPersistentScriptEventHandler(101u, new SacsEventHandler(CallDriftLoop));
            mDriftStateMachine.SetActor("x", this);
            // Entering Enter and then Animate with the stationary clip starts the bobbing loop.
            // DriftLoop later changes only the AnimationClip parameter.
            mDriftStateMachine.SetParameter("AnimationClip", kCWAnimations[0]); // set the animation to kCWAnimations[0], stationary anim
            mDriftStateMachine.EnterState("x", "Enter");
            mDriftStateMachine.EnterState("x", "Animate"); // Sets the floating animation in motion
            mCurrentDriftType = DriftType.Stationary; // Current DriftType is Stationary
        }

        /// <summary>
        /// Reads the first entry of ActorsUsingMe as the Sim lying on the lounger and hands it to
        /// DriftLoop.
        /// </summary>
        void CallDriftLoop(StateMachineClient sender, IEvent evt)
        {
            DriftLoop(ActorsUsingMe[0]);
        }

        /// <summary>
        /// Picks the next drift step on each drift event. It returns at once after the jig or the
        /// drift state machine has been cleaned up, or when the Sim has no posture.
        /// </summary>
        private void DriftLoop(Sim sim)
        {
            if (mDriftJig == null || mDriftStateMachine == null || sim.Posture == null)
                return;

            List<DriftType> kCanPlaceDriftType = new List<DriftType>();

            // Stationary: with chance kSwitchToTurn, a random direction is chosen and tested; if
            // nothing fits, the other direction is tried. If the roll fails, the list stays empty
            // and the lounger keeps bobbing.
            if (mCurrentDriftType == DriftType.Stationary) // Floating in Place
            {
                if (RandomUtil.RandomChance01(kSwitchToTurn))// chance to start turning
                {
                    mDriftIsClockwise = RandomUtil.CoinFlip();// flip the turn direction
                    kCanPlaceDriftType = UpdateCanPlace(sim); // test which animations will fit
                    if (kCanPlaceDriftType.Count == 0)// if none of the animations in this direction will fit
                    {
                        mDriftIsClockwise = !mDriftIsClockwise; // reverse the direction
                        kCanPlaceDriftType = UpdateCanPlace(sim);// test again
                    }
                }
            }
            else if (RandomUtil.RandomChance01(kSwitchToFloatInPlace))// chance to float in place
            {
                // nothing to do in the loop, but necessary to avoid the update can place at the bottom of the loop
            }
            else
            {
                // Reached only when moving and the kSwitchToFloatInPlace roll failed. The empty
                // branch above leaves the list empty, which drops the lounger to Stationary below.
                kCanPlaceDriftType = UpdateCanPlace(sim); //test which animations will fit
            }

            // If you are spinning and run out of available anims, float in place
            if (kCanPlaceDriftType.Count == 0)
            {
                mCurrentDriftType = DriftType.Stationary; // Floating in place
            }
            // Otherwise pick a random available animation
            else
            {
                // Each fitting step has equal odds. For example, moving Forward with [Forward,
                // ForwardLeft, ForwardRight] keeps the lounger going straight or turns it either
                // way, one chance in three each.
                mCurrentDriftType = RandomUtil.GetRandomObjectFromList(kCanPlaceDriftType);
            }

            // ApplyChanges
            SetFootprint(mCurrentDriftType); // Adjusts the position of the physical jig to match the position of the test jig

            // Before this, the chosen footprint is enabled again, because TestCanPlace left the
            // last tested one on. The jig is then moved onto the lounger's own position and
            // facing.
            mDriftJig.SetPosition(Position); // used to keep the jig with the sim
            mDriftJig.SetForward(ForwardVector);

            // SetAnimationState for current anim
            string animState = string.Empty;
            // The clip index is the drift type. For clockwise Left (4), the clip is
            // o_poolLounger_float2_CW_Left_poolLounger.
            if (mDriftIsClockwise)
            {
                animState = kCWAnimations[(int)mCurrentDriftType];

            }
            else
            {
                animState = kCCWAnimations[(int)mCurrentDriftType];
            }

            // Only the clip parameter changes; the state machine keeps looping in Animate.
            mDriftStateMachine.SetParameter("AnimationClip", animState);
        }

        /// <summary>
        /// Resets and drops the drift state machine, which makes later DriftLoop calls return
        /// early, and closes the debug notification if one is set. The jig is left alone;
        /// CleanupDrift handles both.
        /// </summary>
        private void StopDrift()
        {
            if (mDriftStateMachine != null)
            {
                mDriftStateMachine.Reset();
                mDriftStateMachine = null;
            }

            if (mDebugNotification != null)
            {
                mDebugNotification.CloseNow();
            }
        }

        /// <summary>
        /// Destroys the jig unless it is already destroyed, then stops the drift. HasBeenDestroyed
        /// lets repeated calls from reset, posture reset and interaction cleanup skip the second
        /// Destroy.
        /// </summary>
        private void CleanupDrift()
        {
            if (mDriftJig != null && !mDriftJig.HasBeenDestroyed)
            {
                mDriftJig.Destroy();
            }
            StopDrift();
        }

        #endregion

        #region Interactions

        // Enter (relax on the lounge)
        internal class EnterRelaxing : Interaction<Sim, PoolLounger>
        {
            /// <summary>
            /// Set once InitJig succeeds. Cleanup uses it to tell a run that got as far as the jig
            /// from one that stopped before.
            /// </summary>
            bool mJigInited;

            private sealed class Definition : InteractionDefinition<Sim, PoolLounger, EnterRelaxing>
            {
                /// <summary>
                /// Rejects the following: a Sim already on a lounger or at a pool bar, a lounger in
                /// use, autonomous SimBots or hydrophobic Sims, autonomous Sims outside a pool who
                /// are fatigued or drowning, duplicate runs, lots without a pool for a Sim not
                /// swimming, and naked Sims.
                /// </summary>
                protected override bool Test(Sim a, PoolLounger target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Sim already using a lounger
                    if (a.Posture is RelaxingPosture)
                    {
                        return false;
                    }

                    // Sim using a pool bar
                    if (a.Posture is IPoolBarPosture)
                    {
                        return false;
                    }

                    // Object in use
                    if (target.InUse)
                    {
                        return false;
                    }

                    // Sim autonomous and hydrophobic
                    if (isAutonomous )
                    {
                        if (a.IsSimBot || a.HasTrait(TraitNames.Hydrophobic))
                        {
                            return false;
                        }
                        // Sim autonomous, not swimming, and tired or drowning
                        SwimmingInPool swimmingInPool = a.Posture as SwimmingInPool;
                        if (swimmingInPool == null)
                        {
                            if (a.BuffManager.HasAnyElement(BuffNames.Fatigued, BuffNames.Drowning))
                            {
                                return false;
                            }
                        }
                    }

                    // Sim already relaxing
                    if (Posture.TestForRunningDuplicateInteraction(this, a, target))
                    {
                        return false;
                    }

                    //If Target is not in Sim's inventory, make sure there's at least one pool in the lot where
                    //the lounger is.  If it's in the Sim's inventory, make sure that their current lot has a
                    //pool.
                    Lot lot = target.LotCurrent;

                    // When the lounger is carried, the pool check uses the Sim's lot instead of
                    // the lounger's.
                    if (a.Inventory.Contains(target))
                    {
                        lot = a.LotCurrent;
                    }

                    // A Sim already swimming passes whatever the lot's pool count. The others get
                    // the NoPoolsTooltip greyed-out message.
                    if (lot.GetSwimmingPoolCount() <= 0 && (!(a.Posture is SwimmingInPool)))
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(PoolLounger.LocalizeString("NoPoolsTooltip"));
                        return false;
                    }
                    
                    if ( a.CurrentOutfitCategory == OutfitCategories.Naked )
                    {
                        greyedOutTooltipCallback = new GrayedOutTooltipHelper(a.IsFemale,"ClothesStolenTooltip", null).GetTooltip;
                        return false;
                    }
                    
                    return true;

                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            public override bool ShouldReplace(InteractionInstance interaction)
            {
                return Posture.TestForShouldReplace(this, interaction);
            }

            // Returns false if the interaction was broken.
            protected override bool Run()
            {
                // I'm already seated, join current
                PoolLounger.RelaxingPosture posture = (this.Actor.Posture as PoolLounger.RelaxingPosture);
                // Already lying on this lounger: only a relax is queued, and only if nothing else
                // waits.
                if (posture != null && posture.Container == this.Target)
                {
                    this.MaybePushRelax();
                    return true;
                }

                //Otherwise walk to the lounger and enter
                if (Actor.RouteToObjectRadiusAndCheckInUse(Target, 1.0f) == false)
                {
                    return false;
                }

                // The lounger is marked in use while it is picked up, which fails the InUse tests
                // in Test and PickUp. It is taken off the list again before RunFromInventory.
                Target.AddToUseList(Actor);

                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

                Target.FadeOut(true);

                // Stored as a temporary inventory item, unlike PickUp's permanent add. It is
                // removed from the world only when the add succeeded.
                bool success = Actor.Inventory.TryToAddTemporary(Target);
                if (success)
                {
                    Target.RemoveFromWorld();
                }
                
                // Opacity is restored after the fade, so the item is fully visible when placed
                // again. RunFromInventory sets it to 0 before adding the lounger back to the
                // world.
                Target.SetOpacity(1f, 0f);
                Target.RemoveFromUseList(Actor);
                // On success, continues into the same steps used when starting from inventory.
                return success && RunFromInventory();
            }
            /// <summary>
            /// Works in two passes. A Sim not yet swimming enters the nearest pool that is not a
            /// fountain, and this interaction is pushed again. That second pass, now swimming,
            /// places the jig and the lounger, sets up the posture and starts the drift.
            /// </summary>
            protected override bool RunFromInventory()
            {
                if (!(Actor.Posture is SwimmingInPool) )
                {
                    Pool closestPool = GlobalFunctions.GetClosestObject<Pool>(Actor, false, true, null,
                                                                              new GlobalFunctions.FindObjectValidityTest(
                                                                                  IsValidPool));
                    if (closestPool == null)
                    {
                        return false;
                    }

                    InteractionInstance getInPoolPush = GetInPool.Singleton.CreateInstance
                        (closestPool, Actor, GetPriority(), Autonomous,CancellableByPlayer);

                    if (getInPoolPush == null)
                    {
                        return false;
                    }

                    if (getInPoolPush.RunInteraction())
                    {
                        // Pushed as a continuation, so the second pass follows GetInPool directly
                        // with the same priority and flags.
                        return Actor.InteractionQueue.PushAsContinuation
                            (PoolLounger.EnterRelaxing.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous,CancellableByPlayer),false);
                    }

                   return false;
                }

                //Drift the lounger
                if (!Target.InitJig(Actor))
                {
                    return false;
                }
                mJigInited = true;

                //Create a route that will collide with the jig instead of with the chair (has an effect when at a long distance)
                Route routeObject = Actor.CreateRoute();
                // The route ignores the jig and plans to its routing slot, so the Sim swims to
                // where the lounger will appear.
                routeObject.AddObjectToIgnoreForRoute(Target.mDriftJig.ObjectId);
                routeObject.PlanToSlot(Target.mDriftJig, Slot.RoutingSlot_0);

                StandardEntry();

                if (!Actor.DoRoute(routeObject))
                {
                    StandardExit();
                    return false;
                }

                // The lounger leaves the inventory only after the route succeeds. On either
                // failure, StandardExit leads to Cleanup, which destroys the jig.
                if (!Actor.Inventory.TryToRemove(Target))
                {
                    StandardExit();
                    return false;
                }
                // Placed on the jig at zero opacity. The one-shot handler for event 110 makes it
                // visible during the enter animation.
                Target.SetPosition(Target.mDriftJig.Position);
                Target.SetForward(Target.mDriftJig.ForwardVector);
                Target.SetOpacity(0f, 0f);
                Target.AddToWorld();

                // Kept so a mermaid's tail can be removed and so swimming updates can be paused
                // while lying down. GetOutOfLounger restarts them.
                SwimmingInPool mSwimmingPosture = Actor.Posture as SwimmingInPool;
                if (mSwimmingPosture != null)
                    mSwimmingPosture.IfMermaidTakeOffTailWithSpin();

                // This state machine becomes the lounger's shared one below and is later disposed
                // by GetOutOfLounger.
                EnterStateMachine("poolLounge", "Enter", "x");

                //Unhide the lounger on the fade-in event
                AddOneShotScriptEventHandler(110u, new SacsEventHandler(UnhideLounger));

                //Stop the swimming updates while on the lounger
                if (mSwimmingPosture != null) mSwimmingPosture.StopSwimmingUpdates(true);

                // Step 3, share ownership of the state machine with the target
                Target.StateMachine = mCurrentStateMachine;

                // Step 4, replace the actor's posture by one with the ownable
                // mCurrentStateMachine, which should also remove the state machine
                // from this interaction.
                RelaxingPosture posture = new RelaxingPosture(Target, Actor);
                // RelaxingPosture's constructor reads Target.StateMachine, so the assignment just
                // above must come first; otherwise the posture would be built on a null state
                // machine.
                Actor.Posture = posture;
                // Adds the lounger to the state machine as the PoolLounger actor, alongside the
                // Sim.
                SetActor("PoolLounger", Target);

                //Sit down on the lounger
                AnimateSim("liedownstart");
                EventTracker.SendEvent(EventTypeId.kRelaxInPoolLounger, this.Actor);

                //Sim relax for liedownstart to finish
                AnimateSim("relax");

                //Stop here if the player clicked cancel (instead of entering the relax animation state)  
                if (Actor.HasExitReason(ExitReason.UserCanceled))
                {
                    // A player cancel during the lie-down ends the run here with
                    // CancelledByPosture, before InitDrift, so no drift loop starts.
                    Actor.AddExitReason(ExitReason.CancelledByPosture);
                    StandardExit(false, false);

                    return false;
                }

                //Start the lounger drifting
                Target.InitDrift();

                DoCommodityUpdates();

                MaybePushRelax();

                StandardExit(false, false);

                return true;
            }

            /// <summary>
            /// Pushes LoungerRelax only when nothing is queued after this interaction. Lowering
            /// priority first gives the relax the lowered value, and the original is then restored.
            /// The relax is queued as autonomous and cancellable.
            /// </summary>
            private void MaybePushRelax()
            {
                // if the player didn't aggressively say to do something else:
                // if our interaction queue is empty, push the lounger relax directly (doesn't go through a route)
                if (Actor.InteractionQueue.QueueEmptyAfter(this))
                {
                    LowerPriority();
                    Actor.InteractionQueue.Add(LoungerRelax.Singleton.CreateInstance(Target, Actor, GetPriority(), true, true));
                    RaisePriority();
                }
            }

            /// <summary>
            /// Runs on StandardExit and also when the Sim switches away early. The drift is torn
            /// down and the lounger made visible only when the jig was never set up or the Sim did
            /// not end up on this lounger. A Sim already lying on it keeps drifting.
            /// </summary>
            public override void Cleanup()
            {
                //This cleanup gets called on StandardExit
                //Don't need to cleanup again, plus cleanup is also called when a player moves on to another interaction
                //before finishing routing.  Want to let sim continue if they've started using the lounger.
                if (!mJigInited || Actor.Posture.Container != Target)
                {
                    Target.CleanupDrift();
                    Target.SetOpacity(1f, 0f);
                }

                base.Cleanup();
            }

            /// <summary>
            /// Filters the closest-pool search: buildable fountains are rejected and every other
            /// candidate is accepted, with its score untouched.
            /// </summary>
            private static bool IsValidPool(IGameObject obj, ref float score)
            {
                if (obj is IBuildableFountain)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// A callback used to unhide the lounger during a fade-in event
            /// </summary>
            /// <param name="smc"></param>
            /// <param name="evt"></param>
            void UnhideLounger(StateMachineClient smc, IEvent evt)
            {
                Target.SetOpacity(1f, 0f);
            }
        }

        internal class GetOutOfLounger : Interaction<Sim, PoolLounger>
        {
            private sealed class Definition : InteractionDefinition<Sim, PoolLounger, GetOutOfLounger>
            {
                protected override bool Test(Sim a, PoolLounger target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to the Sim whose posture container is this lounger.
                    return (a.Posture.Container == target);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Nothing to undo if the Sim is already standing.
                if (Actor.Posture == Actor.Standing)
                    return true;

                // Takes back the state machine the lounger holds. Without it the exit animation
                // cannot play, so the run fails with NullValueFound.
                mCurrentStateMachine = Target.StateMachine;

                if (mCurrentStateMachine == null)
                {
                    Actor.AddExitReason(ExitReason.NullValueFound);
                    return false;
                }

                //Hide the lounger on the fade-out event
                AddOneShotScriptEventHandler(111u, new SacsEventHandler(HideLounger));

                // Step 1, play the closing animation
                AnimateSim("exit_liedown");

                // Step 2, stop the lounge drift
                Target.StopDrift();

                // Step 3, unparent actor
                Actor.UnParent(Actor.Position, Actor.ForwardVector);
                // Returns to the posture held before lying down. If that is SwimmingInPool, its
                // updates, paused by EnterRelaxing, are restarted.
                Actor.Posture = Actor.Posture.PreviousPosture;

                SwimmingInPool swimmingInPool = Actor.Posture as SwimmingInPool;
                if (swimmingInPool != null)
                    swimmingInPool.StartSwimmingUpdates(true);

                // Step 4, ensure that we destroy mCurrentStateMachine
                mCurrentStateMachine.Dispose();
                mCurrentStateMachine = null;

                // Step 5, without this actor, the state machine is now collectible
                Target.StateMachine = null;

                // Opacity is restored after the fade-out event hid the lounger, before it goes
                // back to inventory.
                Target.SetOpacity(1f, 0f);

                // Returned as a temporary item; the jig is destroyed in Cleanup.
                Actor.Inventory.TryToAddTemporary(Target);

                StandardExit();

                return true;
            }

            /// <summary>
            /// A callback used to hide the lounger during a fade-out event
            /// </summary>
            /// <param name="smc"></param>
            /// <param name="evt"></param>
            void HideLounger(StateMachineClient smc, IEvent evt)
            {
                Target.SetOpacity(0f, 0f);
            }

            /// <summary>
            /// Destroys the jig and stops the drift on every exit, whether or not Run completed.
            /// </summary>
            public override void Cleanup()
            {
                Target.CleanupDrift();
                if (Target != null && !Target.HasBeenDestroyed)
                {
                    Target.SetOpacity(1f, 0f);
                }

                base.Cleanup();
            }
        }
        
        sealed class PickUp : Interaction<Sim, PoolLounger>
        {
           private sealed class Definition : InteractionDefinition<Sim, PoolLounger, PickUp>
            {
               protected override bool Test(Sim a, PoolLounger target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Available whenever nobody is using the lounger.
                    return (!target.InUse);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            // Returns false if the interaction was broken.
            protected override bool Run()
            {
                //Walk to the lounger and pick it up
                if (Actor.RouteToObjectRadiusAndCheckInUse(Target, 1.0f) == false)
                {
                    return false;
                }
                StandardEntry();
                Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", true);

                Target.FadeOut(true);

                // A permanent inventory add, unlike the temporary add in EnterRelaxing. The
                // lounger leaves the world only if the add succeeded.
                bool success = Actor.Inventory.TryToAdd(Target);
                if (success)
                {
                    Target.RemoveFromWorld();
                }

                Target.SetOpacity(1f, 0f);
                StandardExit();
                return success;
            }
        }

        public class LoungerNap : Interaction<Sim, PoolLounger>, IPondInteraction
        {
            public override void ConfigureInteraction()
            {
                // A single timed stage of Sim.NapLengthInMinutes drives the nap's progress.
                TimedStage stage = new TimedStage(GetInteractionName(), Sim.NapLengthInMinutes, false, true, true);
                Stages = new List<Stage>(new Stage[] {stage});
            }

            /// <summary>
            /// Keeps the last snore time between NapLoop calls; BedSnore updates it by reference.
            /// </summary>
            float NapSoundTime = float.MinValue;
            void NapLoop(StateMachineClient smc, InteractionInstance.LoopData data)
            {
                // Once data.mLifeTime passes BuffTiredFromMoving.TimeToRemove times 60, the
                // TiredFromMoving buff is removed. If TimeToRemove were 2, the threshold would be
                // 120.
                if ((data.mLifeTime) > (BuffTiredFromMoving.TimeToRemove * 60))
                {
                    Actor.BuffManager.RemoveElement(BuffNames.TiredFromMoving);
                }
                TraitFunctions.BedSnore(Actor, data.mLifeTime, ref NapSoundTime);
                TraitFunctions.CheckLightSleeperDisturbed(Actor);
            }

            protected override bool Run()
            {
                StandardEntry(false);

                //No TV no matter what
                LotManager.TurnOffDisturbingElectronics(Actor.LotCurrent, Actor.RoomId);

                // The nap plays on the posture's state machine, which is the lounger's shared one.
                Actor.Posture.CurrentStateMachine.RequestState("x", "Nap");

                StartStages();
                BeginCommodityUpdates();

                Actor.LookAtManager.DisableLookAts();

                Actor.SetIsSleeping(true);
                LightGameObject.AutoLightsOff(Actor);
                // The sleeping flag and auto lights are set only for the loop and restored right
                // after it. The result decides how commodities end and whether HadANiceNap is
                // given.
                bool finished = DoLoop(ExitReason.Default, new InsideLoopFunction(NapLoop), null);
                Actor.SetIsSleeping(false);
                LightGameObject.AutoLightsOn(Actor);
                
                Actor.LookAtManager.EnableLookAts();

                EndCommodityUpdates(finished);

                // MintyBreath is removed after every nap, finished or not.
                Actor.BuffManager.RemoveElement(BuffNames.MintyBreath);
                if (finished)
                {
                    Actor.BuffManager.AddElement(BuffNames.HadANiceNap, Origin.FromNapping);
                }

                StandardExit(false, false);

                return finished;
            }

            /// <summary>
            /// If Run stopped after StandardEntry, this clears the sleeping flag that Run may not
            /// have reset.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Actor.SetIsSleeping(false);
                }
                base.Cleanup();
            }

            /// <summary>
            /// True when GetPondAtPoint returns a nonzero id at the lounger's position on its lot.
            /// </summary>
            public bool TerrainIsWaterPond
            {
                get
                {
                    if (World.GetPondAtPoint(Target.LotCurrent.LotId, Target.Position) == 0u)
                    {
                        return false;
                    }
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, PoolLounger, LoungerNap>
            {
                protected override string GetInteractionName(Sim actor, PoolLounger target, InteractionObjectPair iop)
                {
                    // Daredevil Sims and Sims with the Blizzard buff see the
                    // DaredevilInteractionName text instead of the default name.
                    if ( actor.HasTrait(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        return LoungerNap.LocalizeString(actor, null, "DaredevilInteractionName", new object[0]);
                    }
                    return base.GetInteractionName(actor, target, iop);
                }

                protected override bool Test(Sim actor, PoolLounger target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only to a Sim that is able to nap and is already on this lounger.
                    return actor.AbleToNap(isAutonomous, ref greyedOutTooltipCallback, target) && actor.Posture.Container == target;
                }

            }

            const string sLocalizationKey = "Gameplay/Objects/PoolLounger/LoungerNap";
            /// <summary>
            /// Builds the key from "Gameplay/Objects/PoolLounger/LoungerNap:" plus name, using the
            /// gendered variant for the actor.
            /// </summary>
            private static string LocalizeString(Sim actor, PoolLounger target, string name, params object[] parameters)
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/PoolLounger/LoungerNap:" + name, parameters);
            }
        }

        public sealed class LoungerRelax : Interaction<Sim, PoolLounger>, IPondInteraction
        {
            private sealed class Definition : InteractionDefinition<Sim, PoolLounger, LoungerRelax>
            {
                protected override bool Test(Sim a, PoolLounger target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.CurrentOutfitCategory == OutfitCategories.Naked )
                    {
                        return false;
                    }
                    
                    // Relax is offered only when the sim is on this lounger in RelaxingPosture.
                    return (a.Posture.Container == target && a.Posture is RelaxingPosture);
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Holds the relax state while WaitAndGroupTalk runs, then returns to liedownstart, the
            /// state Idle reports as its bridge point.
            /// </summary>
            protected override bool Run()
            {
                // Entry without the standard posture handling; the Sim is already in
                // RelaxingPosture on this lounger, which Test checks.
                StandardEntry(false);
                BeginCommodityUpdates();
                Actor.Posture.CurrentStateMachine.RequestState("x", "relax");

                Actor.WaitAndGroupTalk();

                Actor.Posture.CurrentStateMachine.RequestState("x", "liedownstart");

                EndCommodityUpdates(true);
                StandardExit(false, false);
                return true;
            }

            /// <summary>
            /// True when GetPondAtPoint returns a nonzero id at the lounger's position on its lot.
            /// </summary>
            public bool TerrainIsWaterPond
            {
                get
                {
                    if (World.GetPondAtPoint(Target.LotCurrent.LotId, Target.Position) == 0u)
                    {
                        return false;
                    }
                    return true;
                }
            }
        }
        #endregion
    }
}
