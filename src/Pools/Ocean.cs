/*
 * Treats the open sea as a world object that Sims wade into and swim in, and runs the moves
 * between standing, wading and swimming. An OceanPortalComponent registers the ocean as a routing
 * portal. When a Sim crosses it, OnPortalStart calls GetInOcean or GetOutOfOcean. These play the
 * "WadeToOcean" state machine, shift the Sim by offsets chosen for its body type, and swap its
 * posture between SwimmingInPool and PondAndOceanRoutingPosture. The route actions at the end
 * enter or leave those postures as a path moves onto, across or off the water. LotIdToReturnTo is
 * handed from one posture to the next on each swap, and RouteOutOfWater counts failed exits on the
 * wading posture before it falls back to a teleport.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.Objects.SkatingRink;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Pools
{
    /// <summary>
    /// The ocean object itself. Singleton returns the instance LotManager holds, and the overrides
    /// below keep it from being tied to any lot, so its portal and swim logic are not bound to one
    /// lot.
    /// </summary>
    public class Ocean : GameObject, ISwimLocation, ICanExistNotOnLot
    {
        #region Constants and static data

        /// <summary>
        /// Prefix for every string this class localizes; LocalizeString appends the entry name to
        /// it.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay/Pools/Ocean:";

        // consts
        #region Anims
        private const float kAdultStand2SwimForwardDistanceTraveled     = 0.595f;
        /// <summary>
        /// Stand-to-swim forward offsets, with the adult value declared just above. GetInOcean
        /// scales the Sim's forward vector by the value for its body type (mermaid, lifeguard,
        /// child, else adult) to reach the point where the entry animation ends.
        /// </summary>
        private const float kChildStand2SwimForwardDistanceTraveled     = 0.413f;
        private const float kMermaidStand2SwimForwardDistanceTraveled   = 3.719f;
        private const float kLifeguardStand2SwimForwardDistanceTraveled = 4.375f;
        /// <summary>
        /// Stand-to-swim vertical offsets, applied along the Sim's up vector. For an adult,
        /// GetInOcean moves the Sim 1.289 along up and 0.595 along forward.
        /// </summary>
        private const float kAdultStand2SwimVerticalDistanceTraveled    = 1.289f;
        private const float kChildStand2SwimVerticalDistanceTraveled    = 0.876f;
        private const float kMermaidStand2SwimVerticalDistanceTraveled  = 0.966f;
        private const float kLifeguardStand2SwimVerticalDistanceTraveled= 0.996f;
        /// <summary>
        /// Swim-to-stand forward offsets, read by GetOutOfOcean in the same mermaid, lifeguard,
        /// child, adult order.
        /// </summary>
        private const float kAdultSwim2StandForwardDistanceTraveled     = 0.888f;
        private const float kChildSwim2StandForwardDistanceTraveled     = 0.597f;
        private const float kMermaidSwim2StandForwardDistanceTraveled   = 1.621f;
        private const float kLifeguardSwim2StandForwardDistanceTraveled = 1.198f;
        /// <summary>
        /// Exit vertical offsets are negative, so the Sim is lowered again. An adult leaving the
        /// water moves -1.289 along up and 0.888 along forward, which undoes the adult's 1.289 rise
        /// on entry.
        /// </summary>
        private const float kAdultSwim2StandVerticalDistanceTraveled    = -1.289f;
        private const float kChildSwim2StandVerticalDistanceTraveled    = -0.876f;
        private const float kMermaidSwim2StandVerticalDistanceTraveled  = -1.289f;
        private const float kLifeguardSwim2StandVerticalDistanceTraveled= -1.0f;

        // Sims entering the water through the portal play the "short" wade-in animation when the
        // first segment of their path is no longer than this distance, otherwise the "long" one.
        private const float kfCutoffBetweenLongShortWadeTransitions = 2.0f;
        #endregion

        /// <summary>
        /// Resource type of the image keys built by GetThumbnailKey, GetThoughtBalloonThumbnailKey
        /// and RouteOutOfWater.GetIconKey.
        /// </summary>
        private const uint kImageResourceType = 0x2F7D0004;
        /// <summary>
        /// Resource type of the animation clip key that GetInOcean uses to start the held swim
        /// pose.
        /// </summary>
        private const uint kClipResourceType = 0x6B20C4F3;

        /// <summary>
        /// 64-bit name hashes used as the instance id of the thumbnail resource keys, each paired
        /// with group 0.
        /// </summary>
        public static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_ocean");
        public static readonly ulong kBalloonNameHash = ResourceUtils.HashString64("balloon_ocean");

        #endregion

        #region Initialization

        /// <summary>
        /// Startup only adds the portal component. That component sets AddPortals as its portal
        /// callback, and AddPortals registers this object's id with Route as the ocean portal
        /// owner.
        /// </summary>
        public override void OnStartup()
        {
            // tell the portal component to add portals in the ocean
            AddComponent<OceanPortalComponent>();
        }

        /// <summary>
        /// Looks up a gendered string under this class's key prefix. For example, the name
        /// "RouteOutOfWaterInteractionName" becomes the key
        /// "Gameplay/Pools/Ocean:RouteOutOfWaterInteractionName".
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, Ocean.sLocalizationKey + name, parameters);
        }

        #endregion

        #region Overridden Public Methods
        /// <summary>
        /// Returns whatever LotManager holds as the ocean object. GetLocationOnShoreline checks it
        /// for null before using it.
        /// </summary>
        public static Ocean Singleton
        {
            get { return LotManager.OceanObject; }
        }

        protected override bool UsableByCommonInteractions
        {
            get { return false; }
        }

        /// <summary>
        /// Returning false keeps placement from attaching the ocean to a lot; it pairs with the
        /// empty SetOwnerLot below.
        /// </summary>
        public override bool AddToLot()
        {
            // The ocean object is not associated with any lot.
            return false;
        }

        public override void SetOwnerLot(Lot lot)
        {
            // Overriding to do nothing. The ocean should not be associated with *any*
            // one lot.
        }

        /// <summary>
        /// Medium-size icon built from kIconNameHash; the thought balloon version below uses the
        /// large size and its own hash.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey()
        {
            ResourceKey key = new ResourceKey(kIconNameHash, kImageResourceType, 0);
            return new ThumbnailKey(key, ThumbnailSize.Medium);
        }

        public override ThumbnailKey GetThoughtBalloonThumbnailKey()
        {
            ResourceKey key = new ResourceKey(kBalloonNameHash, kImageResourceType, 0);
            return new ThumbnailKey(key, ThumbnailSize.Large);
        }

        protected override void SetObjectToReset(ResetInformation resetInformation)
        {
            base.SetObjectToReset(resetInformation);
        }

        protected override void DoReset(ResetInformation resetInformation)
        {
            base.DoReset(resetInformation);
        }
        #endregion

        #region Ocean-specific methods.
        /// <summary>
        /// Asks the world for the swimming point nearest the given position and returns it, or
        /// Vector3.Invalid when the query fails. The query's second output is discarded.
        /// RouteToEdge and GetLocationOnShoreline both compare the result against Vector3.Invalid.
        /// </summary>
        public Vector3 GetPositionOnShoreLine(Vector3 searchStartPosition)
        {
            Vector3 nearestShorePositionOut = Vector3.Zero;
            Vector3 invDommyParam = Vector3.Zero;
            if (World.GetNearestSwimmingPoint(searchStartPosition, ref nearestShorePositionOut, ref invDommyParam))
            {
                return nearestShorePositionOut;
            }
            else
            {
                return Vector3.Invalid;
            }
        }

        /// <summary>
        /// Moves a Sim from wading to swimming. It plays the wade-in state machine, teleports the
        /// Sim to where the animation ends, starts a held swim pose and installs a SwimmingInPool
        /// posture. useShortAnimation comes from OnPortalStart, where it is true when the first
        /// path segment is at most 2.0 long; FollowOceanPathAction always passes true.
        /// </summary>
        private void GetInOcean(Sim sim, bool useShortAnimation)
        {
            StateMachineClient smc = StateMachineClient.Acquire(sim, "WadeToOcean");
            Pool.SetInterestsForStateMachine(smc);   // Needed for sims who are in beach towels.

            try
            {
                // Actor slot "x" is the Sim, and every state request below uses the same slot
                // name.
                smc.SetActor("x", sim);

                // Clean sim off if they are on fire/electrified and then back to fire fighting
                bool cleanNeeded = FirefighterSituation.IsSimOnFire(sim);

                // A Sim that is not burning has its singed buffs removed and changes into swimwear
                // with a spin, unless it already wears swimwear, still wears the singed outfit, or
                // has the Insane trait. A burning Sim skips all of this and is doused after the
                // animation instead.
                if (!cleanNeeded)
                {
                    sim.BuffManager.RemoveElement(BuffNames.Singed);
                    sim.BuffManager.RemoveElement(BuffNames.SingedElectricity);

                    bool singed = sim.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Singed;
                    bool swimwear =  sim.GetCurrentOutfitCategoryFromOutfitInGameObject() == OutfitCategories.Swimwear;
                    if (!swimwear && !singed && !sim.HasTrait(TraitNames.Insane))
                    {
                        sim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
                    }
                }
                
                SimDescription desc = sim.SimDescription;
                bool isMatureMermaid = desc.IsMatureMermaid;
                // Lifeguard wading is only checked for non-mermaids, so a mature mermaid who is
                // also a lifeguard gets the mermaid animation and offsets.
                bool isLifeguard = (!isMatureMermaid && ActiveCareer.ActiveCareers.Lifeguard.ShouldUseRescueSwimWade(sim));

                bool usedShortEntryAnimation = false; // false by default, gets conditionally set below

                if (useShortAnimation)
                {
                    // for mermaids or lifeguards taking the short entry, play the regular wade animation
                    if (isMatureMermaid || isLifeguard)
                    {
                        // Clearing both flags makes the short entry play the plain wade animation
                        // and use the child or adult offsets below instead of the mermaid or
                        // lifeguard ones. usedShortEntryAnimation stores this choice on the new
                        // posture.
                        isMatureMermaid = false;
                        isLifeguard = false;
                        usedShortEntryAnimation = true;
                    }
                }

                smc.SetParameter("isMermaid", isMatureMermaid);
                smc.SetParameter("isLifeguard", isLifeguard);

                // Event 101 of the state machine puts the tail on without a clothing spin.
                if (isMatureMermaid)
                {
                    OccultMermaid.AddSMCEventHandlerForPutOnTailWithoutSpin(smc, desc, 101);
                }

                // The swimming posture's container is the world pond when the Sim stands on
                // world-pond terrain and one exists; otherwise it is the ocean.
                ISwimLocation oceanOrPond = PondAndOceanRoutingPosture.GetOceanOrWorldPondAtPosition(sim.Position);
                SwimmingInPool posture = new SwimmingInPool(oceanOrPond, sim);
                // When the Sim arrives from the wading posture, that posture's LotIdToReturnTo is
                // copied onto the swimming posture.
                PondAndOceanRoutingPosture ponderOceanRoutingPosture = sim.Posture as PondAndOceanRoutingPosture;
                if (ponderOceanRoutingPosture != null)
                {
                    posture.LotIdToReturnTo = ponderOceanRoutingPosture.LotIdToReturnTo;
                }

                // The forward vector is scaled by the forward distance and the up vector by the
                // vertical distance for the Sim's body type. The branch order gives mermaid
                // precedence over lifeguard, lifeguard over child, and child over adult. For
                // example, a teen is not ChildOrBelow, so it takes the adult values and moves
                // 0.595 along forward and 1.289 along up.
                Vector3 upAxisForEntering = sim.ForwardVector;
                Vector3 forwardAxisForEntering = sim.UpVector;

                if (isMatureMermaid)    
                {
                    upAxisForEntering *= Ocean.kMermaidStand2SwimForwardDistanceTraveled;
                    forwardAxisForEntering *= Ocean.kMermaidStand2SwimVerticalDistanceTraveled;
                }
                else if (isLifeguard)
                {
                    upAxisForEntering *= Ocean.kLifeguardStand2SwimForwardDistanceTraveled;
                    forwardAxisForEntering *= Ocean.kLifeguardStand2SwimVerticalDistanceTraveled;
                }
                else if (desc.ChildOrBelow)
                {
                    upAxisForEntering *= Ocean.kChildStand2SwimForwardDistanceTraveled;
                    forwardAxisForEntering *= Ocean.kChildStand2SwimVerticalDistanceTraveled;
                }
                else
                {
                    upAxisForEntering *= Ocean.kAdultStand2SwimForwardDistanceTraveled;
                    forwardAxisForEntering *= Ocean.kAdultStand2SwimVerticalDistanceTraveled;
                }

                // The end point is computed from the Sim's position before the animation plays.
                Vector3 posAfterTransition = sim.Position + forwardAxisForEntering + upAxisForEntering;

                // The arm wake effects belong to the new swimming posture, so they exist before
                // that posture is applied.
                smc.SetEffectActor("poolSimWakeLUpperArm", posture.LeftArmEffect);
                smc.SetEffectActor("poolSimWakeRUpperArm", posture.RightArmEffect);

                // Look-ats stay off while the transition plays and are turned back on right after
                // it.
                sim.LookAtManager.DisableLookAts();
                // Enter, then GetInNeutral, then Exit is the state sequence for wading in.
                smc.EnterState("x", "Enter");
                // Play the animation to go from Wade to Ocean.
                smc.RequestState("x", "GetInNeutral");
                smc.RequestState("x", "Exit");

                // Dousing runs only after the animation, and only for a Sim found burning before
                // it started.
                if (cleanNeeded)
                {
                    // Clean sim off if they are on fire/electrified and then back to fire fighting
                    PoolPortalObject.DouseSimEventHandler cleanUp = new PoolPortalObject.DouseSimEventHandler(sim);
                    cleanUp.DouseFireSacsEventHandler(null, null);
                }

                sim.LookAtManager.EnableLookAts();

                // Get the appropriate pose for the clip.
                AnimationAge ageForClip = AnimationAge.Adult;
                string clipName = "a_swim_pose_x";
                uint groupIdToLoadFrom = 0;
                if (isLifeguard)
                {
                    clipName = "a_lifeguard_rescue_pose_x";
                    groupIdToLoadFrom = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10);
                }

                switch (sim.SimDescription.Age)
                {
                    case CASAgeGenderFlags.Child:
                        ageForClip = AnimationAge.Child;
                        clipName = "c_swim_pose_x";
                        break;
                    case CASAgeGenderFlags.Teen:
                        ageForClip = AnimationAge.Teen;
                        clipName = "t_swim_pose_x";
                        break;
                }

                // Resolves the clip instance id for the chosen age, builds its key with
                // kClipResourceType and starts it as a held pose on the Sim.
                ulong clipInstanceId = Animation.GetClipInstanceIdForAges(clipName, (uint)ageForClip, 0);
                ResourceKey poseKey = new ResourceKey(clipInstanceId, kClipResourceType, groupIdToLoadFrom);
                Animation.StartPose(sim.ObjectId, 10000u, poseKey);

                // Teleports the Sim to the end point computed before the animation.
                sim.SetPosition(posAfterTransition);

                // This is safeguard to prevent people who are on a pond from getting teleported to the ocean.
                if (!(sim.Posture is SwimmingInPool))
                {
                    // The swimming posture, walk style and swimming updates are applied only if
                    // the Sim is not already in a SwimmingInPool posture.
                    posture.UsedShortEntryAnimation = usedShortEntryAnimation;
                    sim.Posture = posture;
                    sim.RequestWalkStyle(Sim.WalkStyle.SwimInPool);
                    posture.StartSwimmingUpdates(false);
                }

                // Frankenstein Sims have their energy set to the pool value and a short-out pushed
                // when they enter the water.
                if (desc.IsFrankenstein)
                {
                    sim.Motives.SetValue(CommodityKind.Energy, OccultFrankenstein.kEnergyWhenInPool);
                    OccultFrankenstein.PushFrankensteinShortOut(sim);
                }
            }
            finally
            {
                // This runs even when a step above throws, so the state machine is always released
                // with no handlers left on it.
                smc.RemoveAllEventHandlers();
                smc.Dispose();
                smc = null;
            }
        }

        /// <summary>
        /// One-shot handler for event 101 on the exit state machine. It destroys the lifeguard
        /// rescue tube, but only if actor "x" is a Sim that still exists and whose head interaction
        /// is a FakeInjury holding a tube.
        /// </summary>
        private void DestroyTube(StateMachineClient smc, IEvent evt)
        {
            Sim simScuba = smc.GetActor("x") as Sim;
            if ((simScuba != null) && (!simScuba.HasBeenDestroyed))
            {
                ActiveCareer.ActiveCareers.Lifeguard.FakeInjury injury = simScuba.InteractionQueue.GetHeadInteraction() as ActiveCareer.ActiveCareers.Lifeguard.FakeInjury;

                if ((injury != null) && (injury.mTubeGuid != ObjectGuid.InvalidObjectGuid))
                {
                    injury.DestroyTube();
                }
            }
        }

        /// <summary>
        /// Reverse of GetInOcean: plays the wade-out state machine and returns the Sim to wading
        /// with a new PondAndOceanRoutingPosture. It does nothing unless the Sim is in a
        /// SwimmingInPool posture.
        /// </summary>
        private void GetOutOfOcean(Sim sim)
        {
            SwimmingInPool posture = sim.Posture as SwimmingInPool;
            if (posture == null)
            {
                return;
            }

            StateMachineClient smc = StateMachineClient.Acquire(sim, "WadeToOcean");
            try
            {
                SimDescription desc = sim.SimDescription;
                // Unlike GetInOcean, the mermaid path here depends on the Sim actually wearing its
                // tail.
                bool isMatureMermaid = OccultMermaid.IsMatureMermaidAndWearingTail(sim);

                Pool.SetInterestsForStateMachine(smc);   // Needed for sims who are in beach towels.

                if (smc != null)
                {
                    // The lot id is read before the swimming posture is replaced, so the new
                    // wading posture can carry it on.
                    ulong lotIdToReturnTo = posture.LotIdToReturnTo;
                    bool isLifeguard = (!isMatureMermaid && ActiveCareer.ActiveCareers.Lifeguard.ShouldUseRescueSwimWade(sim));

                    smc.EnableSynchronousEventSupport = true;
                    smc.SetActor("x", sim);
                    smc.SetEffectActor("poolSimWakeLUpperArm", posture.LeftArmEffect);
                    smc.SetEffectActor("poolSimWakeRUpperArm", posture.RightArmEffect);
                    smc.SetParameter("isLifeguard", isLifeguard);
                    smc.SetParameter("isMermaid", isMatureMermaid);

                    // A FakeInjury at the head of the queue that holds a tube marks the Sim as the
                    // rescued victim. The animation gets the tube as a prop, and event 101
                    // destroys it through DestroyTube.
                    ActiveCareer.ActiveCareers.Lifeguard.FakeInjury injury = sim.InteractionQueue.GetHeadInteraction() as ActiveCareer.ActiveCareers.Lifeguard.FakeInjury;
                    if (injury != null && injury.mTubeGuid != ObjectGuid.InvalidObjectGuid )
                    {	//if lifeguard and is victim (because looking for injured tube)
                        smc.SetParameter("isRescued", true);
                        smc.SetPropActor("rescueTube", injury.mTubeGuid);
                        //Done with tube
                        smc.AddOneShotScriptEventHandler(101u, DestroyTube);
                    }
                    else
                    {
                        smc.SetParameter("isRescued", false);
                    }

                    // Event 101 also takes the tail off, without a clothing spin.
                    if (isMatureMermaid)
                    {
                        OccultMermaid.AddSMCEventHandlerForTakeOffTailWithoutSpin(smc, desc, 101);
                    }

                    // Actor bridge origins are off for this transition; the Sim's own bridge
                    // origin is cleared later, before the default pose starts.
                    smc.UseActorBridgeOrigins = false;
                    sim.LookAtManager.DisableLookAts();
                    smc.EnterState("x", "Enter");

                    // Uses the same precedence as on entry: mermaid, then lifeguard, then child or
                    // younger, then adult. For example, an adult moves -1.289 along up and 0.888
                    // along forward.
                    bool youngSim = desc.ChildOrBelow;
                    Vector3 forwardAxisForExiting = sim.UpVector;
                    Vector3 upAxisForExiting = sim.ForwardVector;

                    if (isMatureMermaid)
                    {
                        forwardAxisForExiting *= Ocean.kMermaidSwim2StandVerticalDistanceTraveled;
                        upAxisForExiting *= Ocean.kMermaidSwim2StandForwardDistanceTraveled;
                    }
                    else if (isLifeguard)
                    {
                        forwardAxisForExiting *= Ocean.kLifeguardSwim2StandVerticalDistanceTraveled;
                        upAxisForExiting *= Ocean.kLifeguardSwim2StandForwardDistanceTraveled;
                    }
                    else if (youngSim)
                    {
                        forwardAxisForExiting *= Ocean.kChildSwim2StandVerticalDistanceTraveled;
                        upAxisForExiting *= Ocean.kChildSwim2StandForwardDistanceTraveled;
                    }
                    else
                    {
                        forwardAxisForExiting *= Ocean.kAdultSwim2StandVerticalDistanceTraveled;
                        upAxisForExiting *= Ocean.kAdultSwim2StandForwardDistanceTraveled;
                    }

                    // The end point is computed from the position before the exit animation plays.
                    Vector3 posAfterTransition = sim.Position + forwardAxisForExiting + upAxisForExiting;
                    smc.RequestState("x", "GetOutToNeutral");
                    smc.RequestState("x", "Exit");
                    smc.Dispose();
                    sim.LookAtManager.EnableLookAts();

                    // The wading posture uses the Wade walk style and keeps the container the Sim
                    // was swimming in.
                    Ocean.PondAndOceanRoutingPosture pondOceanPosture = new Ocean.PondAndOceanRoutingPosture(sim, Sim.WalkStyle.Wade, posture.Container);
                    pondOceanPosture.LotIdToReturnTo = lotIdToReturnTo;
                    sim.Posture = pondOceanPosture;

                    // The bridge origin is cleared, the default pose started and the Sim placed at
                    // the computed end point, in that order.
                    sim.BridgeOrigin = null;
                    sim.StartDefaultPose();
                    sim.SetPosition(posAfterTransition);
                }
            }
            finally
            {
                // Whatever happened above, any tube still held by a head FakeInjury is destroyed
                // here, so the tube does not outlast the exit even if event 101 never fired.
                if (sim.InteractionQueue != null)
                {
                    ActiveCareer.ActiveCareers.Lifeguard.FakeInjury injury = sim.InteractionQueue.GetHeadInteraction() as ActiveCareer.ActiveCareers.Lifeguard.FakeInjury;
                    if (injury != null && injury.mTubeGuid != ObjectGuid.InvalidObjectGuid)
                    {	//Done with tube
                        injury.DestroyTube();
                    }
                }
                // The state machine is released here too, covering the case where the try block
                // ends early.
                if (smc != null)
                {
                    smc.RemoveAllEventHandlers();
                    smc.Dispose();
                    smc = null;
                }
            }
        }

        /// <summary>
        /// Routes the Sim to the nearest shoreline point. It returns false when no point is found
        /// or planning fails; otherwise it returns the result of running the route. The route may
        /// start from an unsafe spot and is flagged GoingToSwim.
        /// </summary>
        public bool RouteToEdge(Sim sim)
		{

			Vector3 startSearchPos = sim.Position;
			Vector3 foundPos = GetPositionOnShoreLine(startSearchPos);
			
			if (foundPos != Vector3.Invalid)
			{
				Route route = sim.CreateRoute();
				route.SetOption(Route.RouteOption.AllowUnsafeStart, true);
				route.SetOption(Route.RouteOption.GoingToSwim, true);
				
				if (route.PlanToPoint(foundPos).Succeeded())
				{
					return sim.DoRoute(route);
				}
			}
			
			return false;
		}

        /// <summary>
        /// The surface height is sea level everywhere; the position argument is not used.
        /// </summary>
        public float GetPoolSurfaceHeight(Vector3 position)
        {
            return World.GetSeaLevel();
        }

        /// <summary>
        /// Sets the bladder motive straight to 100, with no animation or other effect in this
        /// method.
        /// </summary>
        public void PeeInPool(Sim sim)
        {
            sim.Motives.SetValue(CommodityKind.Bladder, 100f);
        }
        #endregion

        #region Interactions

        // This interaction is a top-level routing interaction which is responsible for getting the Sim
        // out of the pool as well as routing to shore if needed.
        private sealed class RouteOutOfWater : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Hash of the icon name returned by GetIconKey, built with the shared image resource
            /// type.
            /// </summary>
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_gohere");

            /// <summary>
            /// One shared definition. GetStandingTransition and OnInteractionQueueEmpty create
            /// instances from it in which the Sim targets itself.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Sim, RouteOutOfWater>
            {
                /// <summary>
                /// Offered only while the target Sim is in PondAndOceanRoutingPosture.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return (target.Posture is PondAndOceanRoutingPosture);
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The display name is looked up through the class prefix, using the actor's
                    // gender.
                    return LocalizeString(actor.IsFemale, "RouteOutOfWaterInteractionName");
                }
            }
            public override ThumbnailKey GetIconKey()
            {
                ResourceKey key = new ResourceKey(kIconNameHash, kImageResourceType, 0);
                return new ThumbnailKey(key, ThumbnailSize.Medium);
            }
            /// <summary>
            /// Gets the Sim out of the water. After enough failed attempts it teleports; otherwise
            /// it routes to the edge or the shoreline and succeeds only if the Sim ends up
            /// standing. Each failed route adds 1 to the posture's counter, and each route that
            /// finishes in a posture other than standing adds 3.
            /// </summary>
            protected override bool Run()
            {
                PondAndOceanRoutingPosture posture = Actor.Posture as PondAndOceanRoutingPosture;

                // For example, if the threshold were 6, two routes that ran but left the Sim not
                // standing (3 + 3) would reach it, and the next run would teleport.
                if (posture.NumFailedTriesToRouteOutofWater >= PondManager.kNumTriesToRouteOffPondBeforeTeleporting)
                {
                    // The teleport target is the nearest shoreline point; when there is none, a
                    // location near the Sim is searched for instead.
                    Vector3 destPos = posture.GetLocationOnShoreline();
                    Vector3 destForward = Actor.ForwardVector;

                    // If we're routing around somewhere in the middle of the pond, try to find a safe location in the vicinity.
                    // If there is one, we'll teleport the Sim there, otherwise, we'll fall back to finding a random pond loc.
                    if (destPos == Vector3.Invalid)
                    {
                        if (!Actor.AttemptToFindSafeLocation(false, out destPos, out destForward))
                        {
                            return false;
                        }

                        // If that location is itself in a lake, world pond or ocean, a second
                        // search with its first argument true overwrites it. The second search's
                        // return value is not checked.
                        switch (InteractionInstance.CreateFakeGameObjectHit(destPos).mType)
                        {
                            case GameObjectHitType.Lake:
                            case GameObjectHitType.WorldPond:
                            case GameObjectHitType.Ocean:
                                Actor.AttemptToFindSafeLocation(true, out destPos, out destForward);
                                break;
                        }
                    }

                    Terrain.Teleport(Actor, destPos);
                    return true;
                }

                // Wading Sims route to the edge of their own container. Every other walk style
                // (cautious walk, ice skating, walk) uses PondManager's shoreline routing.
                if (posture.WalkStyleToUse == Sim.WalkStyle.Wade)
                {
                    ISwimLocation pondLocation = posture.Container as ISwimLocation;

                    // If the container is not an ISwimLocation, no route is tried, and the result
                    // rests only on the standing check below.
                    if (pondLocation != null)
                    {
                        if (!pondLocation.RouteToEdge(Actor))
                        {
                            posture.NumFailedTriesToRouteOutofWater++;
                            return false;
                        }
                    }
                }
                else
                {
                    if (!PondManager.RouteToShoreline(Actor))
                    {
                        posture.NumFailedTriesToRouteOutofWater++;
                        return false;
                    }
                }

                // A route has run by this point; if the Sim is still not standing, 3 is added to
                // the counter.
                if (Actor.Posture != Actor.Standing)
                {
                    posture.NumFailedTriesToRouteOutofWater += 3;
                }

                return (Actor.Posture == Actor.Standing);
            }
        }
        /// <summary>
        /// Lets a swimming Sim autonomously splash another nearby Sim in the ocean by pushing
        /// Pool.Splash.
        /// </summary>
        public sealed class AutonomousSplash : Interaction<Sim, Sim>
        {
            [TunableComment("Range: positive floats. Other sim has to be this distance squared or closer to you before consider splashing them autonomously")]
            [Tunable]
            private static float kDistanceSquaredToSimToAutonomousSplash = 100.0f; // 10 meters.
            /// <summary>
            /// Single shared definition for this solo interaction.
            /// </summary>
            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            
            //definitions
            private sealed class Definition : SoloSimInteractionDefinition<AutonomousSplash>
            {
                /// <summary>
                /// Offered only to a Sim swimming in the ocean when at least one Sim in the ocean's
                /// use list is within the squared range and passes the pool social test. For
                /// example, a Sim 8 meters away gives 64, which is within 100.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Don't autonomously generate this splash interaction in world ponds or lakes
                    SwimmingInPool smim = a.Posture as SwimmingInPool;
                    if (smim == null)
                    {
                        return false;
                    }
                    if (!smim.ContainerIsOcean)
                    {
                        return false;
                    }

                    // Auto-splash is rare (the target must be nearby) 
                    bool splash = false;
                    GameObject ocean = smim.Container as GameObject;
                    foreach (Sim sim in ocean.ActorsUsingMe)
                    {
                        if ( (a.GetDistanceToObjectSquared(sim) <= kDistanceSquaredToSimToAutonomousSplash) &&
                            (Pool.PoolSocialInteractionTest(a, sim)) )
                        {
                            splash = true;
                            break;
                        }
                    }

                    return splash;
                }
            }

            /// <summary>
            /// Repeats the Test scan to collect every Sim that qualifies, picks one at random, and
            /// pushes Pool.Splash as a continuation at this interaction's priority. It returns
            /// false when no Sim qualifies.
            /// </summary>
            protected override bool Run()
            {
                SwimmingInPool smim = Actor.Posture as SwimmingInPool;
                GameObject ocean = smim.Container as GameObject;
                List<Sim> targets = new List<Sim>();

                foreach (Sim sim in ocean.ActorsUsingMe)
                {
                    if (Actor.GetDistanceToObjectSquared(sim) <= kDistanceSquaredToSimToAutonomousSplash)
                        if (Pool.PoolSocialInteractionTest(Actor, sim))
                            targets.Add(sim);
                }

                if (targets.Count > 0)
                {
                    Sim target = RandomUtil.GetRandomObjectFromList<Sim>(targets);

                    if (target != null)
                    {
                        // The chosen Sim is the splash target and this interaction's actor is the
                        // splasher.
                        InteractionInstance arg = Pool.Splash.Singleton.CreateInstance(target, Actor,
                           GetPriority(), Autonomous, CancellableByPlayer);
                        return TryPushAsContinuation(arg);
                    }
                    
                }
                return false;
            }
        }
        #endregion

        #region Posture

        /// <summary>
        /// Posture used for routing Sims to a pond.
        /// </summary>
        public class PondAndOceanRoutingPosture : Posture, IOverlayMinorUniformOnSimCurrentOutfit
        {
            private PondAndOceanRoutingPosture() { }

            /// <summary>
            /// Enters the wading/routing posture. It adds the Sim to the container's use list once,
            /// requests the walk style and records it so OnExitPosture can unrequest it, then adds
            /// extras for that style, which OnExitPosture also undoes.
            /// </summary>
            public PondAndOceanRoutingPosture(Sim sim, Sim.WalkStyle walkStyleToUse, IGameObject container)
            {
                mSim = sim;
                mWalkStyleToUse = walkStyleToUse;
                mContainer = container;
                if (!mContainer.IsActorUsingMe(mSim))
                {
                    mContainer.AddToUseList(mSim);
                }

                mSim.RequestWalkStyle(mWalkStyleToUse);
                Lazy.Add(ref mWalkStylesRequested, mWalkStyleToUse);

                // if this is the cautious walk for ponds, add a travelling callback
                if (mWalkStyleToUse == Sim.WalkStyle.CautiousWalkPond)
                {
                    // Cautious pond walks register a travelling callback that fires at
                    // PondManager's stumble-check frequency.
                    mSim.RoutingComponent.AddTravellingEventCallback(CautiousWalkRouteCallback, PondManager.kCautiousWalkStumbleCheckFrequency);
                }
                else if (mWalkStyleToUse == Sim.WalkStyle.Wade)
                {
                    // create the wake effect for the water postures
                    mWaterEffectLeftArm = VisualEffect.Create("ep8WaterSimWakeL");
                    // Wading Sims get a wake effect parented to each upper arm; both are stopped
                    // and disposed in OnExitPosture.
                    mWaterEffectLeftArm.ParentTo(mSim, Sim.FXJoints.LeftUpperArm);
                    mWaterEffectLeftArm.Start();

                    mWaterEffectRightArm = VisualEffect.Create("ep8WaterSimWakeR");
                    mWaterEffectRightArm.ParentTo(mSim, Sim.FXJoints.RightUpperArm);
                    mWaterEffectRightArm.Start();
                }
            }

            /// <summary>
            /// Ice-skating variant. It stores the skate outfit index and the outfit category worn
            /// right now, which OutfitOverlayed and the outfit category property report.
            /// </summary>
            public PondAndOceanRoutingPosture(Sim sim, Sim.WalkStyle walkStyleToUse, IGameObject container, int iceSkateOutfitIndex)
                : this(sim, walkStyleToUse, container)
            {
                mIceSkateOutfitIndex = iceSkateOutfitIndex;
                sim.RefreshCurrentOutfit(false);    // Just to make sure, refresh the current outfit so everything is sorted
                mPreviousOutfitCategory = sim.CurrentOutfitCategory;
            }

            /// <summary>
            /// Plays putting on skates only for the ice-skating walk styles; PutOnSkates switches
            /// the outfit when the animation signals it.
            /// </summary>
            public void AnimateEnterPostureIfNecessary()
            {
                if (IsIceSkating())
                {
                    Skate.AnimatePutOnSkates(mSim, true, PutOnSkates);
                }
            }

            /// <summary>
            /// Exit counterpart: plays taking off skates, and TakeOffSkates restores the outfit.
            /// </summary>
            public void AnimateExitPostureIfNecessary()
            {
                if (IsIceSkating())
                {
                    Skate.AnimateTakeOffSkates(mSim, true, TakeOffSkates);
                }
            }

            private void PutOnSkates(StateMachineClient sender, IEvent evt)
            {
                mSim.SwitchToOutfitWithoutSpin(OutfitCategories.SpecialOutfit, mIceSkateOutfitIndex);
            }

            /// <summary>
            /// Restores the previous outfit, removes the special skating outfit, and resets the
            /// index to -1 so OnExitPosture does not take the skates off a second time.
            /// </summary>
            private void TakeOffSkates(StateMachineClient sender, IEvent evt)
            {
                mSim.SwitchToPreviousOutfitWithoutSpin();
                mSim.SimDescription.RemoveSpecialOutfit("SkatingOutfit");
                mIceSkateOutfitIndex = -1;
            }

            /// <summary>
            /// True only for IceSkate, IceSkateSlow and IceSkateSlowPostStumble.
            /// </summary>
            public bool IsIceSkating()
            {
                switch (mWalkStyleToUse)
                {
                    case Sim.WalkStyle.IceSkate:
                    case Sim.WalkStyle.IceSkateSlow:
                    case Sim.WalkStyle.IceSkateSlowPostStumble:
                        return true;

                    default:
                        return false;
                }
            }

            public Sim.WalkStyle WalkStyleToUse
            {
                get { return mWalkStyleToUse; }
            }

            /// <summary>
            /// Travelling tick for cautious pond walks. From the normal style there is a random
            /// chance to switch to the post-stumble style; the next tick in that style switches
            /// back by unrequesting it. Either change notifies the current route action so the
            /// route picks up the new style.
            /// </summary>
            private void CautiousWalkRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
            {
                bool styleChanged = false;
                if (walkStyle == Sim.WalkStyle.CautiousWalkPond)
                {
                    if (RandomUtil.RandomChance(PondManager.kCautiousWalkStumbleChance))
                    {
                        styleChanged = true;
                        mSim.RequestWalkStyle(Sim.WalkStyle.CautiousWalkPondPostStumble);
                        // The Contains check keeps the style in the list only once, so
                        // OnExitPosture unrequests it only once.
                        if (!Lazy.Contains<List<Sim.WalkStyle>, Sim.WalkStyle>(mWalkStylesRequested, Sim.WalkStyle.CautiousWalkPondPostStumble))
                        {
                            Lazy.Add(ref mWalkStylesRequested, Sim.WalkStyle.CautiousWalkPondPostStumble);
                        }
                    }
                }
                else if (walkStyle == Sim.WalkStyle.CautiousWalkPondPostStumble)
                {
                    styleChanged = true;
                    mSim.UnrequestWalkStyle(Sim.WalkStyle.CautiousWalkPondPostStumble);
                    Lazy.Remove<List<Sim.WalkStyle>, Sim.WalkStyle>(ref mWalkStylesRequested, Sim.WalkStyle.CautiousWalkPondPostStumble);
                }

                if (styleChanged)
                {
                    mSim.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
                }
            }

            /// <summary>
            /// Undoes the constructor and Idle setup: releases the idle state machine, takes off
            /// skates still worn, removes the travelling callback, unrequests every recorded walk
            /// style, leaves the container's use list and stops the wake effects, then runs the
            /// base cleanup.
            /// </summary>
            public override void OnExitPosture()
            {
                if (CurrentStateMachine != null)
                {
                    mSim.BridgeOrigin = null;

                    CurrentStateMachine.RemoveAllEventHandlers();
                    CurrentStateMachine.RemoveActor("x");
                    CurrentStateMachine.Dispose();
                    CurrentStateMachine = null;
                }

                // An index above -1 means the skate outfit is still worn.
                if (mIceSkateOutfitIndex > -1)
                {
                    TakeOffSkates(null, null);
                }

                // Cleanup all the stuff we did in the constructor
                if (mWalkStyleToUse == Sim.WalkStyle.CautiousWalkPond)
                {
                    if (mSim.RoutingComponent != null)
                    {
                        mSim.RoutingComponent.RemoveTravellingEventCallback(CautiousWalkRouteCallback);
                    }
                }

                if (mWalkStylesRequested != null)
                {
                    foreach (Sim.WalkStyle style in mWalkStylesRequested)
                    {
                        mSim.UnrequestWalkStyle(style);
                    }
                }

                if (mContainer != null && mContainer.IsActorUsingMe(mSim))
                {
                    mContainer.RemoveFromUseList(mSim);
                }

                if (mWaterEffectLeftArm != null)
                {
                    mWaterEffectLeftArm.Stop();
                    mWaterEffectLeftArm.Dispose();
                    mWaterEffectLeftArm = null;
                }
                if (mWaterEffectRightArm != null)
                {
                    mWaterEffectRightArm.Stop();
                    mWaterEffectRightArm.Dispose();
                    mWaterEffectRightArm = null;
                }

                base.OnExitPosture();
            }

            protected override void PopulateInteractions()
            {
                // do nothing... we don't allow posture interactions here.
            }

            public override IGameObject Container
            {
                get { return mContainer; }
            }

            public override string Name
            {
                get { return "Wading"; }
            }

            public override bool PerformIdleLogic
            {
                get { return true; }
            }

            /// <summary>
            /// Reports full satisfaction for Standing, for Skating only while ice skating, and zero
            /// for everything else.
            /// </summary>
            public override float Satisfaction(CommodityKind condition, IGameObject target)
            {
                switch (condition)
                {
                    case CommodityKind.Standing:
                        return 1.0f;

                    case CommodityKind.Skating:
                        if (!IsIceSkating())
                        {
                            return 0.0f;
                        }
                        return 1.0f;

                    default:
                        return 0.0f;
                }
            }

            /// <summary>
            /// Leaving this posture for standing means running a hidden RouteOutOfWater that the
            /// Sim performs on itself at its inherited priority.
            /// </summary>
            public override InteractionInstance GetStandingTransition()
            {
                InteractionInstance instance = RouteOutOfWater.Singleton.CreateInstance(mSim, mSim, mSim.InheritedPriority(), true, false);
                instance.Hidden = true;
                return instance;
            }

            /// <summary>
            /// The animation posture parameter is Skating on ice and Standing otherwise.
            /// </summary>
            public override ScriptPosture GetSacsPostureParameter()
            {
                if (IsIceSkating())
                {
                    return ScriptPosture.Skating;
                }
                return ScriptPosture.Standing;
            }

            public override void Shoo(bool yield, List<Sim> shooedSims)
            {
                // Shooing is passed to the Sim's standing posture.
                mSim.Standing.Shoo(yield, shooedSims); // Pond postures cannot be shooed. Wade away, instead.
            }

            /// <summary>
            /// Finds the nearest shoreline point. A wading Sim with an ocean present uses the
            /// ocean's query; otherwise it takes the closest of PondManager's candidate points by
            /// squared distance. It returns Vector3.Invalid when there are no candidates.
            /// </summary>
            public Vector3 GetLocationOnShoreline()
            {
                Vector3 location = mSim.Position;
                if (mWalkStyleToUse == Sim.WalkStyle.Wade && Ocean.Singleton != null)
                {
                    return Ocean.Singleton.GetPositionOnShoreLine(location);
                }

                Vector3[] pondLocations = PondManager.GetPositionsOnShoreline(mSim);

                if (pondLocations != null && pondLocations.Length > 0)
                {
                    Vector3 foundLocation = Vector3.Invalid;
                    float foundLocationDistSqr = float.MaxValue;

                    // Strict less-than keeps the first of equally distant points. For example, a
                    // Sim at the origin with candidates (3,0,4) and (1,0,1), at squared distances
                    // 25 and 2, gets (1,0,1).
                    foreach (Vector3 pondPos in pondLocations)
                    {
                        Vector3 distance = location - pondPos;
                        float distSqr = distance.LengthSqr();
                        if (distSqr < foundLocationDistSqr)
                        {
                            foundLocationDistSqr = distSqr;
                            foundLocation = pondPos;
                        }
                    }

                    return foundLocation;
                }
                else
                {
                    return Vector3.Invalid;
                }
            }

            /// <summary>
            /// On reset, a live, valid Sim is moved to the shoreline, or placed through
            /// AttemptToPutInSafeLocation when no shoreline point is found; a destroyed or invalid
            /// Sim is not moved. It always returns null.
            /// </summary>
            public override Posture OnReset(IGameObject objectBeingReset)
            {
                if (!mSim.HasBeenDestroyed && Sims3.SimIFace.Objects.IsValid(mSim.ObjectId))
                {
                    Vector3 location = GetLocationOnShoreline();
                    if (location != Vector3.Invalid)
                    {
                        mSim.SetPosition(location);
                    }
                    else
                    {
                        mSim.AttemptToPutInSafeLocation(true);
                    }
                }

                return null;
            }

            public override bool AllowsReactionOverlay()
            {
                return true;
            }

            public override bool AllowsNormalSocials()
            {
                return false;
            }

            public override bool AllowsRouting()
            {
                return true;
            }

            public override bool Implicit
            {
                get { return true; }
            }

            /// <summary>
            /// Acquires the "Wading" state machine on the first idle and reuses it after that;
            /// OnExitPosture releases it. Each call requests Idle and returns a bridge origin for
            /// actor "x" that lists "Wade".
            /// </summary>
            public override BridgeOrigin Idle()
            {
                if (CurrentStateMachine == null)
                {
                    CurrentStateMachine = StateMachineClient.Acquire(mSim, "Wading");
                    CurrentStateMachine.SetActor("x", mSim);
                    CurrentStateMachine.EnterState("x", "Enter");
                }

                CurrentStateMachine.RequestState("x", "Idle");

                return new BridgeOrigin(CurrentStateMachine, "x", new string[] { "Wade" });
            }

            /// <summary>
            /// Only ice-skating and cautious-walk Sims are sent out of the water when their queue
            /// empties, at user-directed priority and ahead of anything queued next. Wading Sims
            /// stay where they are.
            /// </summary>
            public override void OnInteractionQueueEmpty()
            {
                if ( IsIceSkating() || mWalkStyleToUse == Sim.WalkStyle.CautiousWalkPond)
                {
                    // When the active interaction has finished, route the Sim out of the water.
                    InteractionPriority highPriority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
                    InteractionInstance instance = RouteOutOfWater.Singleton.CreateInstance(mSim, mSim, highPriority, true, false);
                    mSim.InteractionQueue.AddNext(instance);
                }

                base.OnInteractionQueueEmpty();
            }

            /// <summary>
            /// Picks the world pond when the terrain at the position's x and z is world-pond
            /// terrain and a world pond exists; otherwise it picks the ocean. The y coordinate is
            /// not used.
            /// </summary>
            public static ISwimLocation GetOceanOrWorldPondAtPosition(Vector3 pos)
            {
                TerrainType terrainType = (TerrainType)World.GetTerrainType(pos.x, pos.z, 0);
                if (terrainType == TerrainType.WorldPond && PondManager.WorldPondSingleton != null)
                    return PondManager.WorldPondSingleton;
                else
                    return Ocean.Singleton;
            }
            /// <summary>
            /// True only after the ice-skate constructor recorded a category other than None.
            /// </summary>
            public bool OutfitOverlayed()
            {
                return (mPreviousOutfitCategory != OutfitCategories.None);
            }

            public OutfitCategories OriginalOutfitCategory
            {
                get { return mPreviousOutfitCategory; }
            }

            #region Data
            private Sim mSim;
            private IGameObject mContainer;
            private Sim.WalkStyle mWalkStyleToUse;
            /// <summary>
            /// Every walk style this posture requested, created on the first add; OnExitPosture
            /// unrequests each one.
            /// </summary>
            private List<Sim.WalkStyle> mWalkStylesRequested;
            /// <summary>
            /// Lot id handed between the swimming and wading postures on each transition.
            /// </summary>
            public ulong LotIdToReturnTo = 0;
            private OutfitCategories mPreviousOutfitCategory = OutfitCategories.None;
            /// <summary>
            /// RouteOutOfWater's failure count. It starts at 0 for each posture instance, so every
            /// new posture starts the count over.
            /// </summary>
            public int NumFailedTriesToRouteOutofWater = 0;
            /// <summary>
            /// -1 means no skate outfit is worn.
            /// </summary>
            private int mIceSkateOutfitIndex = -1;
            private VisualEffect mWaterEffectLeftArm;
            private VisualEffect mWaterEffectRightArm;
            #endregion
        }
        #endregion

        #region Portal Component
        /// <summary>
        /// Portal that routing uses to cross between land and ocean; each crossing starts
        /// GetInOcean or GetOutOfOcean. It exposes one lane, which is always granted.
        /// </summary>
        public class OceanPortalComponent : PortalComponent
        {
            public OceanPortalComponent() { }

            public OceanPortalComponent(GameObject owner) : base(owner) { }

            /// <summary>
            /// Only a component with an owner gets AddPortals as its callback.
            /// </summary>
            public override void OnStartup()
            {
                if (Owner != null)
                {
                    mAddPortalsCallback = AddPortals;
                }

                base.OnStartup();
            }

            public void AddPortals()
            {
                // Registers the owner's object id with Route as the ocean portal owner.
                Route.SetOceanPortalOwner(Owner.ObjectId);
            }

            protected override PortalAddInitTime ShouldAddPortalAtInit
            {
                get { return PortalAddInitTime.OnStartup; }
            }

            public override PortalObjectType GetPortalObjectType()
            {
                return PortalObjectType.AnimateThroughPortalObject;
            }

            /// <summary>
            /// The portal leaves the ocean's use list alone during and after a crossing; the wading
            /// posture adds and removes Sims itself.
            /// </summary>
            protected override bool AddToUseListDuringTraversal
            {
                get { return false; }
            }

            protected override bool RemoveFromUseListAfterTraversal
            {
                get { return false; }
            }

            public override bool UseStartAnimWhenExitingPortal
            {
                get { return false; }
            }

            /// <summary>
            /// One lane, whose slot list is just routing slot 0.
            /// </summary>
            public override uint GetNumLanes()
            {
                return 1;
            }

            public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
            {
                return new Slot[]{
				    Slot.RoutingSlot_0
			    };
            }

            public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
            {
                // NB: we don't worry about the check for exit reasons here.  This will be
                // checked when we create the lane objects to use go through this portal.
                List<Slot> slotList = new List<Slot>();
                slotList.Add(Slot.RoutingSlot_0);
                // There is only one lane, so it is always reported as the preferred one.
                preferredLaneSelected = true;
                return slotList;
            }

            /// <summary>
            /// The direction depends on posture: a Sim in SwimmingInPool is leaving, and anyone
            /// else is entering. It always returns true.
            /// </summary>
            public override bool OnPortalStart(Sim sim)
            {
                SwimmingInPool posture = sim.Posture as SwimmingInPool;
                if (posture != null)
                {
                    // Sim is already in the water, so this crossing takes him out of the ocean.
                    Ocean.Singleton.GetOutOfOcean(sim);
                }
                else
                {
                    // Sim isn't in the water, so he's going in. When the first segment of his path
                    // is short, we play the "short" wading in animation, otherwise the "long" one.
                    Route route = sim.RoutingComponent.GetCurrentRoute();
                    // For example, first path points (0,0,0) and (1.2,0,1.6) are 2.0 apart, which
                    // is not above the cutoff, so the short animation plays; a gap of 2.5 would
                    // play the long one.
                    Vector3 start = new Vector3();
                    Vector3 end = new Vector3();
                    route.GetPathStartPoint(0, ref start);
                    route.GetPathStartPoint(1, ref end);
                    Vector3 distance = end - start;
                    float fDistancFromStartToEnd = distance.Length();
                    Ocean.Singleton.GetInOcean(sim, (fDistancFromStartToEnd <= kfCutoffBetweenLongShortWadeTransitions));
                }

                return true;
            }

            public override bool LockRoutingLane(Sim s, Vector3 preferredPos, bool checkForSims, Route.RouteOption routeOptions, out bool preferredLaneSelected)
            {
                //we only have one lane and probably don't want to close it off...so....
                preferredLaneSelected = true;
                // Always grants the lane and never locks it for other Sims.
                return true;
            }

            public override bool GetLaneInfo(Sim s, out LaneInfo lane)
            {
                // setup lane entries.
                Slot[] slots = {
					Slot.RoutingSlot_0,
					Slot.RoutingSlot_1
				};

                // Lane 0 is built from routing slots 0 and 1, while GetSlotsForLaneIndex and
                // GetStartSlotsForApproachingSim list only slot 0.
                lane = new LaneInfo(0, slots, LaneInfoFlags.None);
                return true;
            }

            public override bool CanUseUmbrella
            {
                get { return false; }
            }
        }

        #endregion

        #region Route Action

        /// <summary>
        /// Route action at the start of a wading sub-path. It brings a Sim swimming in the ocean
        /// back out, puts any other non-wading Sim into PondAndOceanRoutingPosture for the water
        /// where the route starts, and then follows the sub-path.
        /// </summary>
        public class StartWadingRouteAction : FollowSubPathRouteAction
        {
            private StartWadingRouteAction() { }

            public StartWadingRouteAction(Sim routingSim, Route r)
                : base(routingSim, r)
            {
            }

            public override RouteAction.ActionResult PerformAction()
            {
                Sim routingSim = RoutingObject as Sim;
                // Any interrupting exit reason ends the route before any posture changes.
                if (routingSim.HasExitReason((ExitReason)mRoute.ExitReasonsInterrupt))
                {
                    AddFailureExplanation(FailureExplanation.CancelledByScript);
                    return ActionResult.Terminate;
                }

                // If the sim is already swimming, get out of the pool first
                ulong lotIdToReturnTo = 0;
                SwimmingInPool swim = routingSim.Posture as SwimmingInPool;
                // GetOutOfOcean replaces the swimming posture with a wading one, so the block
                // below is skipped for a Sim that was swimming in the ocean.
                if (swim != null && swim.ContainerIsOcean)
                {
                    lotIdToReturnTo = swim.LotIdToReturnTo;
                    Ocean.Singleton.GetOutOfOcean(routingSim);
                }

                if (!(routingSim.Posture is PondAndOceanRoutingPosture))
                {
                    try
                    {
                        // Obstacles are ignored and pushes refused while the posture is set up;
                        // the finally block restores both even if a step throws.
                        routingSim.SimRoutingComponent.ShouldIgnoreAllObstacles = true;
                        routingSim.SimRoutingComponent.DisallowBeingPushed = true;

                        routingSim.PopHoverboardPostureIfNecessary();

                        // The Sim changes outfit for swimming with a spin before it starts wading.
                        routingSim.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);

                        // Determine the pond at the start of the route and start wading in that pond (we might already be wading in a different pond, 
                        // so take that into account).
                        Vector3 startOfRoute;
                        mRoute.GetSegmentStartPoint(0, out startOfRoute);
                        // The water body comes from the start of the route's first segment, not
                        // from the Sim's current position.
                        ISwimLocation pond = PondAndOceanRoutingPosture.GetOceanOrWorldPondAtPosition(startOfRoute);

                        Sim.WalkStyle walkStyle = Sim.WalkStyle.Wade; // We can't be wading already. We've taken care of this case above already.
                        if (routingSim.Posture is CarryingChildPosture)
                        {
                            // Don't wade when we're carrying a child.
                            walkStyle = Sim.WalkStyle.Walk;
                        }

                        PondAndOceanRoutingPosture startingPosture = new PondAndOceanRoutingPosture(routingSim, walkStyle, (IGameObject)pond);
                        startingPosture.LotIdToReturnTo = lotIdToReturnTo;
                        routingSim.Posture = startingPosture;
                    }
                    finally
                    {
                        routingSim.SimRoutingComponent.ShouldIgnoreAllObstacles = false;
                        routingSim.SimRoutingComponent.DisallowBeingPushed = false;
                    }
                }

                // This stops the Sim from being pushed
                // around as he's preparing to get into the pool.

                routingSim.SimRoutingComponent.ClearPush();

                return base.PerformAction();
            }

            /// <summary>
            /// The sub-path always starts with its start animation.
            /// </summary>
            public sealed override bool ForceUseStartAnim
            {
                get { return true; }
            }

            public sealed override FollowRouteAction Clone()
            {
                // Clone builds a new action for the same Sim and route.
                return new StartWadingRouteAction(RoutingObject as Sim, mRoute);
            }
        }

        /// <summary>
        /// Route action for a swimming sub-path in the ocean. It puts the Sim into the swimming
        /// posture using the short entry, then follows the path.
        /// </summary>
        public class FollowOceanPathAction : FollowSubPathRouteAction
        {
            private FollowOceanPathAction() { }

            public FollowOceanPathAction(Sim routingSim, Route r)
                : base(routingSim, r)
            {
            }

            public override RouteAction.ActionResult PerformAction()
            {
                Sim routingSim = RoutingObject as Sim;
                if (routingSim.HasExitReason((ExitReason)mRoute.ExitReasonsInterrupt))
                {
                    AddFailureExplanation(FailureExplanation.CancelledByScript);
                    return ActionResult.Terminate;
                }

                // Ghosts and Sims with the ghost buff skip the entry entirely. Sims already
                // swimming in the ocean are not entered again, but a Sim swimming in a pond is.
                if (!routingSim.IsGhostOrHasGhostBuff)
                {
                    // If we're routing from one pond straight to another one, the Sim might still be swimming.
                    SwimmingInPool pondOrOceanPosture = routingSim.Posture as SwimmingInPool;
                    if ( pondOrOceanPosture == null || !pondOrOceanPosture.ContainerIsOcean )
                    {
                        Ocean.Singleton.GetInOcean(routingSim, true);
                    }
                }

                // This stops the Sim from being pushed
                // around as he's preparing to get into the pool.

                routingSim.SimRoutingComponent.ClearPush();

                return base.PerformAction();
            }

            public sealed override FollowRouteAction Clone()
            {
                return new FollowOceanPathAction(RoutingObject as Sim, mRoute);
            }
        }

        /// <summary>
        /// Route action at the end of water travel that returns the Sim to standing. Wading Sims
        /// exit the posture, taking skates off if needed; Sims swimming in the ocean get out first.
        /// Sims swimming in a pond container are left unchanged. The path always continues.
        /// </summary>
        public class GoFromPondOrOceanWalkToStandingRouteAction : RouteAction
		{
			private readonly Sim mRoutingSim;
			
			public override Sims3.Gameplay.Abstracts.GameObject RoutingObject
			{
				get	{ return mRoutingSim; }
			}
			
			private GoFromPondOrOceanWalkToStandingRouteAction() { }
			
			public GoFromPondOrOceanWalkToStandingRouteAction(Sim routingSim)
			{
				mRoutingSim = routingSim;
			}
			
			public override RouteAction.ActionResult PerformAction()
			{
				try
				{
					// Pushes are refused while the posture switch happens and allowed again in the
					// finally block.
					mRoutingSim.SimRoutingComponent.DisallowBeingPushed = true;

					PondAndOceanRoutingPosture pondPosture = mRoutingSim.Posture as PondAndOceanRoutingPosture;
					if (pondPosture != null)
					{
						// Skate removal plays before standing replaces the wading posture.
						pondPosture.AnimateExitPostureIfNecessary();
						mRoutingSim.Posture = mRoutingSim.Standing;
					}
					else
					{
                        SwimmingInPool posture = mRoutingSim.Posture as SwimmingInPool;
                        // If we're coming back from a level that uses SwimmingInPool type routes, but was NOT a pond (i.e. an ocean or swimming raft), 
                        // then get out of the pool before the path.
						if ( posture != null && posture.ContainerIsOcean)
						{
							// GetOutOfOcean leaves the Sim wading, and the next line then sets it
							// to standing.
							Ocean.Singleton.GetOutOfOcean(mRoutingSim);
							mRoutingSim.Posture = mRoutingSim.Standing;
						}
					}

					return RouteAction.ActionResult.ContinueAndFollowPath;
				}
				finally
				{
					mRoutingSim.SimRoutingComponent.DisallowBeingPushed = false;
				}
			}
		}
		#endregion
    }
}
