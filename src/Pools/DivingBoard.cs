/*
 * Runs a pool diving board that acts as a one-way routing portal from the deck into the pool.
 * Dive.Run queues the Sim in a line, routes it to the outside slot and calls GetIn. Before GetIn
 * it sets mIsCannonball and mIsInteractionDive, which GetStateMachine,
 * GetStateAndConfigureSMCForSimEnteringPool and PostPostureChange then read. The entering callback
 * rolls for a failed dive, turns on the landing footprint and picks the animation state.
 * PostPostureChange turns that footprint off again, plays splash or failure reactions for
 * witnesses, and gives Fun when the Sim only pathed through the board. A cached route test can
 * close the portal when the landing area cannot be reached.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.Gameplay.Pools
{
    /// <summary>
    /// Swimming pool diving boards. 
    /// </summary>
    public class DivingBoard : PoolPortalObject, IPortalConnectionObject, IBuildBuyListener
    {
        #region Routing Slots & Static Data
		/// <summary>
		/// Hashed slot ids on the board model. Outside is the deck end. The two inside slots are
		/// the landing points for teens and older and for children and younger.
		/// </summary>
		public class RoutingSlots
		{
			public const Slot Pool_Outside0 = unchecked((Slot)0x7663FC42);
			public const Slot Pool_Inside0 = unchecked((Slot)0xADF6CEF7);
            public const Slot Pool_Inside0Child = unchecked((Slot)0xF584519F);
		}
		#endregion
		#region General Settings
        /// <summary>
        /// Descrption:  Floor Plane Footprint for the diving board.
        /// </summary>
        private static readonly uint kLandingJigPathingFootprintHash = 
            SimIFace.ResourceUtils.HashString32("divingBoard_ftp_discourageToggleDeckShape");
		#endregion

        #region Settable Game Variables
        [Tunable]
        [TunableComment("Description:  radius of fail reaction")]
        private static float kFailReactRadius = 15f;

        [Tunable]
        [TunableComment("Description:  radius of child splash")]
        private static float kChildSplashSize = 5f;

        [Tunable]
        [TunableComment("Description:  radius of medium child splash")]
        private static float kMediumChildSplashSize = 6f;

        [Tunable]
        [TunableComment("Description:  radius of large child splash")]
        private static float kLargeChildSplashSize = 7f;

        [Tunable]
        [TunableComment("Description:  radius of small adult splash")]
        private static float kSmallAdultSplashSize = 6f;

        [Tunable]
        [TunableComment("Description:  radius of adult splash")]
        private static float kAdultSplashSize = 8f;

        [Tunable]
        [TunableComment("Description:  radius of large adult splash")]
        private static float kLargeAdultSplashSize = 10f;

        /// <summary>
        /// Weight thresholds shared by cannonball VFX choice and splash radius. A TYAE with weight
        /// above 0.5 counts as large and one below -0.5 as small.
        /// </summary>
        [Tunable]
        [TunableComment("Description:  weight at which an TYAE is large")]
        private static float kLargeAdultSize = 0.5f;

        [Tunable]
        [TunableComment("Description:  weight below which an TYAE is small")]
        private static float kSmallAdultSize = -0.5f;

        [Tunable]
        [TunableComment("Description:  weight at which a Child is small")]
        private static float kSmallChildSize = -0.5f;

        [Tunable]
        [TunableComment("Description:  weight at which a Child is large")]
        private static float kLargeChildSize = 0.5f;

        /// <summary>
        /// Used as a fraction and scaled by 100 in FailedDiveReaction, so 0.6 gives a 60 in 100
        /// chance.
        /// </summary>
        [Tunable]
        [TunableComment("Description:  Chance of performing negative reacion to a failed dive per sim")]
        private static float kNegativeReactionChance = 0.6f;

        [Tunable]
        [TunableComment("Range:  ReactionTypes[]  Description:  Reactions to play when somebody fails a dive")]
        private static ReactionTypes[] kNegativeReactions = new ReactionTypes[]
        {
            ReactionTypes.Boo
            , ReactionTypes.PointLaugh
        };
        #endregion

        #region Tunable Game Variables
        [Tunable]
        [TunableComment("Range: Positive integers.  Description:  Maximum number of Sims that can wait in line.")]
        private static int kMaximumNumberOfSimsInLine = 4;

        [Tunable]
        [TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
        private static float kTimeToWaitInLine = 15f;

        [Tunable]
        [TunableComment("Distance from the dive's entry routing slot to the beginning of the head of the line. Initial GPE value: 1.0f")]
        private static float kLineSlotMinDistance = 1f;

        [Tunable]
        [TunableComment("Distance from the dive's entry routing slot to the end of the head of the line.  Initial GPE value: 2.0f")]
        private static float kLineSlotMaxDistance = 2f;

        [Tunable]
        [TunableComment("The angle (width in radians) of the cone shape that represents the head of the line. Initial GPE value: 2.356194 (Pi *3 / 4).")]
        private static float kLineStartAngle = 2.3561945f;

        [Tunable]
        [TunableComment("Spacing factor of routing options for line head. Positive float. Init GPE default: 2.0f")]
        private static float kLineStartSpacingFactor = 2f;

        [Tunable]
        [TunableComment("Range: Positive floats.  Description: Amount of fun gained when doing a dive when pathing")]
        private static float kDivePathingMotiveDelta = 20f;

        [Tunable]
        [TunableComment("Range: Positive floats.  Description: Score multiplier when already swimming")]
        private static float kAlreadySwimmingScoreMultiplier = 3f;

        /// <summary>
        /// Indexed by the int value of the diver's skill level and passed straight to
        /// RandomUtil.RandomChance. A level whose value is 0 therefore fails 30 in 100 dives.
        /// </summary>
        [Tunable]
        [TunableComment("Range 0-100, [Low, Med, High] Chance of failing at dive for each respective skill level.")]
        private static float[] kFailureChances =
        new float[] { 30f, 20f, 5.0f };
        #endregion
        #region Internal Variables
        /// <summary>
        /// Set when the fail roll succeeds while entering the pool, and cleared by
        /// PostPostureChange after the witnesses react.
        /// </summary>
        private bool mWasFailDivePortal;
        /// <summary>
        /// Copied from the chosen Definition by Dive.Run before GetIn, and reset in Dive.Cleanup.
        /// </summary>
        private bool mIsCannonball = false;
        /// <summary>
        /// True only while a Dive interaction drives the entry. When it is false, as for Sims that
        /// just path through the portal, PostPostureChange adds Fun.
        /// </summary>
        private bool mIsInteractionDive = false;

        /// <summary>
        /// Cached result of TestRoutabilitySafety. It is only meaningful once
        /// mIsRouteSafeDirtyCache is false.
        /// </summary>
        [Persistable(false)]
        private bool mIsRouteSafe;

        /// <summary>
        /// Number of route tests since the last cache reset. After more than five failures the
        /// failed result is cached.
        /// </summary>
        [Persistable(false)]
        private int mRouteAttempts;
        #endregion

        #region Line Variables
        public override SimQueue SimLine
        {
            get { return Line; }
        }

        /// <summary>
        /// Built at field initialization from the static tunables. Up to kMaximumNumberOfSimsInLine
        /// Sims wait near the object behind Pool_Outside0, inside a cone between the min and max
        /// distance.
        /// </summary>
        private SimQueueBehindSlotLine Line = new SimQueueBehindSlotLine(SimQueue.WaitLocation.HangAroundNearObject,
            kMaximumNumberOfSimsInLine, RoutingSlots.Pool_Outside0,
            kLineSlotMinDistance, kLineSlotMaxDistance, kLineStartAngle, kLineStartSpacingFactor);
        #endregion

        #region Callbacks & Overrides
        public void OnEnterBuildBuyMode()
        {
        }

        /// <summary>
        /// Edits in build/buy can change what blocks the landing area, so the route test is made to
        /// run again with a fresh attempt count.
        /// </summary>
        public void OnExitBuildBuyMode()
        {
            mIsRouteSafeDirtyCache = true;
            mRouteAttempts = 0;
        }

        [Persistable(false)]
        private bool mIsRouteSafeDirtyCache = true;

        public override void OnStartup()
        {
            base.OnStartup();

            // Only the default, non-cannonball definition is registered. Its AddInteractions
            // expands it into both menu entries.
            AddInteraction(Dive.Singleton);
        }

        public override PortalComponent.AddPortalsCallback AddPortalsCallback
        {
            get
            { return DivingBoardAddPortalsCallback; }
        }

        /// <summary>
        /// Adds the diving board portals for this object.
        /// </summary>
        public void DivingBoardAddPortalsCallback()
        {
            Route.AddDivingBoardPortals(ObjectId);
        }
        #endregion

        #region State Machine
        /// <summary>
        /// AddElement gives the diver a Diving skill if it lacks one. Its level is mapped through
        /// kJazzSkillLevels to the animation's SkillLevel parameter.
        /// </summary>
        public override StateMachineClient GetStateMachine(Sim s)
        {
            Skill skill = s.SkillManager.AddElement(SkillNames.Diving);
            StateMachineClient smc = StateMachineClient.Acquire(s, "Dive");
            Pool.SetInterestsForStateMachine(smc);
            smc.SetActor("divingboard", this);
            smc.SetParameter("SkillLevel",
                             kJazzSkillLevels[(int) skill.SkillLevel]);

            // For cannonballs the splash effect size follows age and weight. For example, a teen
            // with weight 0.7 gets the large adult splash, and a child with weight 0 gets the
            // medium child splash.
            if (mIsCannonball)
            {
                string vfxName = kAdultSplashVfxName;
                if (s.SimDescription.TeenOrAbove)
                {
                    if (s.SimDescription.Weight < kSmallAdultSize)
                    {
                        vfxName = kSmallSplashVfxName;
                    }
                    else if (s.SimDescription.Weight > kLargeAdultSize)
                    {
                        vfxName = kLargeAdultSplashVfxName;
                    }
                }
                else
                {
                    vfxName = kMediumChildSplashVfxName;
                    if (s.SimDescription.Weight < kSmallChildSize)
                    {
                        vfxName = kSmallChildSplashVfxName;
                    }
                    else if (s.SimDescription.Weight > kLargeChildSize)
                    {
                        vfxName = kLargeChildSplashVfxName;
                    }
                }

                VisualEffect vfx = VisualEffect.Create(vfxName);
                smc.SetEffectActor("SplashVFX", vfx);
            }

            return smc;
        }

        #region Vfx Variable
        private const string kAdultSplashVfxName = "ep8PoolCannonballDiveSplashMed";
        private const string kSmallSplashVfxName = "ep8PoolCannonballDiveSplashSmall";
        private const string kLargeAdultSplashVfxName = "ep8PoolCannonballDiveSplashLarge";
        private const string kSmallChildSplashVfxName = "ep8PoolChildCannonballDiveSplashSmall";
        private const string kMediumChildSplashVfxName = "ep8PoolChildCannonballDiveSplashMed";
        private const string kLargeChildSplashVfxName = "ep8PoolChildCannonballDiveSplashLarge";
        #endregion

        // : Jazz Skill Levels
         private static SkillLevel[] kJazzSkillLevels = new SkillLevel[]{
            SkillLevel.Novice,
            SkillLevel.Master,
            SkillLevel.Champion};


        /// <summary>
        /// The insideSlot argument is replaced by a slot chosen by the diver's age. The snap
        /// handler then places the Sim at that slot's position and facing when script event 401
        /// fires.
        /// </summary>
        public override string GetStateAndConfigureSMCForSimEnteringPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
        {
            insideSlot = (s.SimDescription.TeenOrAbove ? (Slot)RoutingSlots.Pool_Inside0 : (Slot)RoutingSlots.Pool_Inside0Child);

            Vector3 position = GetPositionOfSlot(insideSlot);
            Vector3 forward = GetForwardOfSlot(insideSlot);

            PoolSnapHandler snapHandler = new PoolSnapHandler(s, position, forward, s.GetDefaultPoseResourceKey(targetPosture));

            smc.AddSynchronousOneShotScriptEventHandler(401u, new SacsEventHandler(snapHandler.SacsEventHandler));

            smc.RequestState("x", "Idle");

            // Loungers that overlap the board keep Sims in their relaxing posture in the landing
            // area, so those Sims are told to leave and the check repeats every 3 ticks until no
            // overlapping lounger is in use. A lounger with no users does not hold this loop.
            for (GameObject[] objectsIntersecting = Queries.GetObjectsIntersectingObject(ObjectId); (objectsIntersecting != null) && (objectsIntersecting.Length > 0); objectsIntersecting = Queries.GetObjectsIntersectingObject(ObjectId))
            {
                bool jumper = false;
                foreach (GameObject gameObject in objectsIntersecting)
                {
                    if (gameObject is PoolLounger)
                    {
                        foreach (Sim simUsingLounger in gameObject.ActorsUsingMe)
                        {
                            jumper = true;
                            if (simUsingLounger.Posture is PoolLounger.RelaxingPosture)
                            {
                                simUsingLounger.Posture.CancelPosture(simUsingLounger);
                            }
                        }
                    }
                }

                // Only loungers in use hold the loop, and any other overlapping object ends it at once.
                if (!jumper)
                {
                    break;
                }
                SimIFace.Simulator.Sleep(3);
            }

            // The landing footprint is turned on only after the landing area is clear of lounger users.
            // PostPostureChange turns it off again.
            EnableFootprintAndPushSims(kLandingJigPathingFootprintHash, s, true);

            // Cannonballs return before the fail roll, so a cannonball never sets
            // mWasFailDivePortal.
            if (mIsCannonball)
            {
                return "CannonBall";
            }
            else
            {
                // A Sim with the AllWeatherChampion trait never fails. Other Sims roll against
                // kFailureChances for their Diving level.
                Skill skillA = s.SkillManager.AddElement(SkillNames.Diving);
                // If it is a fail dive : Set mWasFailDivePortal true
                if ((s.HasTrait(TraitNames.AllWeatherChampion) == false)
                    && RandomUtil.RandomChance(kFailureChances[(int)skillA.SkillLevel]))
                {
                    mWasFailDivePortal = true;
                    return "Dive Fail";
                }

                return "Dive";
            }
        }

        /// <summary>
        /// The board only leads into the pool, so exiting through it has no state to configure.
        /// </summary>
        public override string GetStateAndConfigureSMCForSimExitingPool
        (Sim s, StateMachineClient smc, Slot insideSlot,
            Slot outsideSlot, Posture targetPosture)
        {
            return null;
        }

        /// <summary>
        /// Runs after the Sim lands. A failed dive uses the kFailReactRadius of 15. A cannonball
        /// replaces that radius with a splash size chosen by age and weight: for example, an adult
        /// of weight 0 gets 8, and a child with weight -0.8 gets 5.
        /// </summary>
        public override void PostPostureChange(Sim s, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
        {
            DisableFootprint(kLandingJigPathingFootprintHash);

            if (mWasFailDivePortal || mIsCannonball)
            {
                mWasFailDivePortal = false;
                float radius = kFailReactRadius;

                if (mIsCannonball)
                {
                    radius = kAdultSplashSize;

                    if (s.SimDescription.ChildOrBelow)
                    {
                        radius = kMediumChildSplashSize;
                        if (s.SimDescription.Weight < kSmallChildSize)
                        {
                            radius = kChildSplashSize;
                        }
                        else if (s.SimDescription.Weight > kLargeChildSize)
                        {
                            radius = kLargeChildSplashSize;
                        }
                    }
                    else
                    {
                        if (s.SimDescription.Weight < kSmallAdultSize)
                        {
                            radius = kSmallAdultSplashSize;
                        }
                        else if (s.SimDescription.Weight > kLargeAdultSize)
                        {
                            radius = kLargeAdultSplashSize;
                        }
                    }
                    EventTracker.SendEvent(EventTypeId.kCannonballInPool, s);
                }

                // Only visible human Sims other than the diver react. A cannonball seen by a Sim
                // already swimming gets the failed-dive reaction, as does any failed dive.
                Sim[] witnesses = Queries.GetObjects<Sim>(s.Position, radius);
                foreach (Sim witness in witnesses)
                {
                    if (witness.IsHuman)
                    {
                        if (witness != s)
                        {
                            bool couldSeeObject = witness.CouldSeeObject(s, witness.Position);
                            if (couldSeeObject)
                            {
                                if (mIsCannonball && !(witness.Posture is SwimmingInPool))
                                {
                                    CannonballSplashReaction(witness, s);
                                }
                                else
                                {
                                    FailedDiveReaction(witness, s);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A dive that neither failed nor was a cannonball only sends the dive event.
                EventTracker.SendEvent(EventTypeId.kDiveInPool, s);
            }

            if (!mIsInteractionDive)
            {
                s.Motives.ChangeValue(CommodityKind.Fun, kDivePathingMotiveDelta);
            }
        }

        public override Pool GetSwimmingPool()
        {
            return Pool.GetPoolNearestPoint(this.Position);
        }

        /// <summary>
        /// Returns the room on the other side of the portal. The outside room maps to the inside
        /// room, and any other id maps to the outside room.
        /// </summary>
        public int GetAdjoiningRoom(int roomId)
        {
            int roomA = GetRoomIdOfSlot(RoutingSlots.Pool_Outside0);
            if (roomId == roomA)
            {
                return GetRoomIdOfSlot(RoutingSlots.Pool_Inside0);
            }
            else
            {
                return roomA;
            }
        }

        /// <summary>
        /// The outside room comes first and the inside room second, matching the order of
        /// GetPortalOpenings.
        /// </summary>
        public int[] GetRoomConnections()
        {
            return new int[] {GetRoomIdOfSlot(RoutingSlots.Pool_Outside0)
                ,GetRoomIdOfSlot(RoutingSlots.Pool_Inside0)};
        }

        public Vector3[] GetPortalOpenings()
        {
            // First the outside slot, followed by the "...in" (inside the pool) slot
            return new Vector3[] { GetSlotPosition(RoutingSlots.Pool_Outside0)
                ,GetSlotPosition(RoutingSlots.Pool_Inside0)};
        }

        /// <summary>
        /// The portal is closed, as a door restriction, to toddlers and younger, to visibly
        /// pregnant Sims, and to Sims on a residential lot where they are not greeted. Otherwise, a
        /// Sim on the board's own lot is also blocked when TestRoutabilitySafety fails.
        /// </summary>
        public PortalRestriction IsAllowedThrough(int srcRoomId
            , int destRoomId, Sim actor)
        {
            PortalRestriction restriction = PortalRestriction.None;
            bool toddlerAndNotToddlerPool = (actor.SimDescription.ToddlerOrBelow || actor.SimDescription.IsVisuallyPregnant);
            bool isOnGreetedLot = (actor.LotCurrent != null) && (actor.LotCurrent.IsResidentialLot) && !actor.IsGreetedOnLot(actor.LotCurrent);
            if (toddlerAndNotToddlerPool || isOnGreetedLot)
            {
                restriction = PortalRestriction.DoorRestriction;
            }
            else
            {
                bool unroutable = ((actor.LotCurrent == this.LotCurrent) && !TestRoutabilitySafety(actor));
                if (unroutable)
                {
                    restriction = PortalRestriction.DoorRestriction;
                }
            }
            return restriction;
        }
        #endregion

        #region Reactions
        /// <summary>
        /// Picks Boo or PointLaugh at random from kNegativeReactions, aimed at the diver.
        /// </summary>
        private void FailedDiveReaction(Sim sim, Sim target)
        {
            if (RandomUtil.RandomChance(kNegativeReactionChance * 100f))
            {
                sim.PlayReaction(RandomUtil.GetRandomObjectFromList(kNegativeReactions), target, ReactionSpeed.Immediate);
            }
        }

        /// <summary>
        /// The witness becomes the actor of a high-priority water reaction that targets the diver.
        /// It is queued only if the witness does not already have the same interaction on that
        /// diver, so a repeated splash does not stack entries.
        /// </summary>
        private void CannonballSplashReaction(Sim sim, Sim target)
        {
            InteractionDefinition idef = BuffSoakedPet.ReactToShakeWaterOff.WaterTroughSingleton;
            InteractionInstance ii = idef.CreateInstance(
                target, sim,
                new InteractionPriority(
                    InteractionPriorityLevel.High),
                    true, true);
            if (!sim.InteractionQueue.HasInteractionOfTypeAndTarget(idef, target))
            {
                sim.InteractionQueue.AddNextIfPossible(ii);
            }
        }

        /// <summary>
        /// Description: Checks the routability safety for the given sim.  Caches results for optimization.
        /// </summary>
        /// <param name="sim">Sim</param>
        /// <returns>bool; If it is safe to route to the given object</returns>
        private bool TestRoutabilitySafety(Sim sim)
        {
            // While the cache is dirty, a route is planned from the Sim's position around the
            // pool's inside slot with bounds 2 and 4. Objects overlapping the board are ignored by
            // that route. A success caches true at once. A failure keeps the cache dirty for
            // retries until the sixth attempt, whose result is then kept until build/buy mode is
            // left.
            if (mIsRouteSafeDirtyCache)
            {
                Route r = sim.CreateRoute();

                GameObject[] objectsIntersecting = Queries.GetObjectsIntersectingObject(ObjectId);
                foreach (GameObject o in objectsIntersecting)
                {
                    r.AddObjectToIgnoreForRoute(o.ObjectId);
                }

                Vector3 p = GetPositionOfSlot(RoutingSlots.Pool_Inside0);
                Vector3 simPos = sim.Position;

                RoutePlanResult result = r.PlanToPointRadialRangeFromPoint(p, simPos, 2, 4);
                mIsRouteSafe = result.Succeeded();
                mRouteAttempts++;

                if (mIsRouteSafe || mRouteAttempts > 5)
                {
                    mIsRouteSafeDirtyCache = false;
                }
                else
                {
                    string reason = 
                        "Failed route test for diving board routeability, this " +
                        " needs to be investigated and fixed as it represents a " +
                        "severe performance issue!\n";

                    reason += "\nSim: " + sim.FullName +
                        "\nSim Position:" + sim.Position +
                        "\nPool ObjectID: " + ObjectId.ToString() +
                        "\nSlot Position: " + p.ToString() +
                        "\nBlocker Type: " + result.mBlockerType.ToString() +
                        "\nAt Position: " + result.mBlockerLocation.ToString();
                }
            }

            return mIsRouteSafe;
        }
        #endregion

        #region Interactions
        /// <summary>
        /// InteractionObjectPair for the Dive interaction on a DivingBoard.
        /// </summary>
        public sealed class Dive : Interaction<Sim, DivingBoard>
        {
            #region static Variables
            // : Singleton
            public static readonly InteractionDefinition Singleton = new Definition();
            #endregion

            #region Localization Helper
            private const string sLocalizationKey = "Gameplay/Pools/DivingBoard/Dive";
            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }
            #endregion

            #region Method Overrides
            /// <summary>
            /// Steps run in order: check the route, change into swimwear, wait in line for up to
            /// kTimeToWaitInLine minutes, enter, route to the outside slots, and call GetIn.
            /// Failing the route check or the wait ends the interaction before StandardEntry.
            /// </summary>
            protected override bool Run()
            {
                if (Target.TestRoutabilitySafety(Actor) == false)
                {
                    Actor.PlayRouteFailure(Target.GetSwimmingPool().GetThumbnailKey());
                    Actor.AddExitReason(ExitReason.RouteFailed);
                    return false;
                }

                bool shouldChangeOutfit = Actor.GetCurrentOutfitCategoryFromOutfitInGameObject() !=
                   OutfitCategories.Swimwear;

                if (shouldChangeOutfit)
                {
                    // Insane Sims and mature mermaids wearing a tail keep their outfit when they
                    // are already swimming. Everyone else spins into swimwear.
                    bool isSwimming = Actor.Posture is SwimmingInPool;

                    bool isInsane =
                        isSwimming && Actor.HasTrait(TraitNames.Insane);

                    bool isMermaidWearingTail =
                        isSwimming && OccultMermaid.IsMatureMermaidAndWearingTail(Actor);

                    if (!isInsane && !isMermaidWearingTail)
                    {
                        Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
                    }
                }

                if (!Target.Line.WaitForTurn(this
                    , (SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims |
                    SimQueue.WaitBehavior.RerouteWhenPlaceChanges)
                    , ExitReason.Default, kTimeToWaitInLine))
                {
                    return false;
                }

                bool success = false;

                StandardEntry();

                SkillManager skillManager = Actor.SkillManager;
                skillManager.AddElement(SkillNames.Diving);

                if (Target.PoolPortalComponent
                    .RouteToSlotGroup(Actor,
                    PoolPortalComponent.RoutingSlotGroup.Outside)
                && !Actor.HasExitReason())
                {
                    BeginCommodityUpdates();

                    // These flags must be set before GetIn, because the state machine and posture
                    // callbacks read them during the entry.
                    Target.mIsCannonball = ((InteractionDefinition as Definition).IsCannonball);
                    Target.mIsInteractionDive = true;
                    skillManager.StopSkillGain(SkillNames.Athletic);

                    Slot insideslot = Actor.SimDescription.TeenOrAbove ?
                        RoutingSlots.Pool_Inside0 : RoutingSlots.Pool_Inside0Child;

                    success = Target.GetIn(Actor, RoutingSlots.Pool_Outside0,
                        insideslot);
                    if (success)
                    {
                        // After a completed entry that was cancelled, the new posture is dropped.
                        // Otherwise, swimming around is queued at autonomous priority so the Sim
                        // keeps swimming.
                        if (Actor.HasExitReason(ExitReason.Canceled))
                        {
                            Actor.Posture.CancelPosture(Actor);
                        }
                        else
                        {
                            InteractionInstance swim = SwimAround.Singleton.CreateInstance(
                                Target.GetSwimmingPool(), Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous, -1), true, true);
                            Actor.InteractionQueue.AddNextIfPossible(swim);
                        }
                    }

                    EndCommodityUpdates(success);
                }
                StandardExit();
                return success;
            }

            /// <summary>
            /// The board flags are only set after StandardEntry. Resetting them only in that case
            /// leaves another diver's flags intact when this run ended early.
            /// </summary>
            public override void Cleanup()
            {
                if (StandardEntryCalled)
                {
                    Target.mIsCannonball = false;
                    Target.mIsInteractionDive = false;
                }
                base.Cleanup();
            }


            #endregion
            #region Definition
            /// <summary>
            /// Singleton uses the public constructor, with cannonball off. AddInteractions then
            /// offers two pairs, one with cannonball on and one with it off.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, DivingBoard, Dive>,
                IOverridesCalculateScore
            {
                private bool mIsCannonball;

                public bool IsCannonball
                {
                    get { return mIsCannonball; }
                }

                public Definition() { }

                private Definition(bool isCannonball)
                {
                    mIsCannonball = isCannonball;
                }

                /// <summary>
                /// Cannonball entries take the MakeBigSplash string. Plain dives keep the default
                /// name.
                /// </summary>
                protected override string GetInteractionName(Sim a, DivingBoard target, InteractionObjectPair interaction)
                {
                    if (mIsCannonball)
                    {
                        return LocalizeString("MakeBigSplash");
                    }
                    return base.GetInteractionName(a, target, interaction);
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, DivingBoard target,
                                                        List<InteractionObjectPair> results)
                {
                    results.Add(new InteractionObjectPair(new Definition(true), iop.Target));
                    results.Add(new InteractionObjectPair(new Definition(false), iop.Target));
                }


                /// <summary>
                /// Hydrophobic Sims are only excluded from autonomous dives. Naked Sims are greyed
                /// out with the stolen-clothes tooltip.
                /// </summary>
                protected override bool Test(Sim a, DivingBoard target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous && a.HasTrait(TraitNames.Hydrophobic))
                    {
                        return false;
                    }

                    if (a.CurrentOutfitCategory == OutfitCategories.Naked)
                    {
                        greyedOutTooltipCallback =
                            new GrayedOutTooltipHelper(a.IsFemale, "ClothesStolenTooltip", null)
                               .GetTooltip;
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Sims already swimming score the dive kAlreadySwimmingScoreMultiplier times
                /// higher, so a base score of 10 becomes 30.
                /// </summary>
                public float CalculateScore(InteractionObjectPair interactionObjectPair, Autonomy.Autonomy autonomy)
                {
                    float multiplier = 1;
                    if (autonomy.Actor.Posture is SwimmingInPool)
                    {
                        multiplier = kAlreadySwimmingScoreMultiplier;
                    }

                    return autonomy.CalculateScoreForObjectInteraction(interactionObjectPair) * multiplier;
                }
            }
            #endregion
        }

        #endregion
    }
}
