/*
 * Implements a swimmable pool object that acts as a routing portal between the ground around it
 * and its water. At startup it registers the swim, skinny-dip, dog and chlorine interactions, and
 * it reports upkeep, score and capacity to the resort system. Skinny dipping is tracked as a
 * per-pool list of sim description IDs. AddSkinnyDipper sets up broadcasters and a lot-change
 * subscription that make onlookers react and cancel the dippers' postures when teens or younger
 * appear, and RemoveSkinnyDipper tears all of these down when the list empties. Nested
 * interactions implement pool socials and the chlorine toggle. The chlorination flag drives cost,
 * score and review text, and it is saved through export/import and world-builder data.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Pools
{
    public class Pool : PoolPortalObject, IPortalConnectionObject, ISwimLocation, Sims3.Gameplay.Interfaces.IResortScoreObject,
		IObjectUI, IExportableContent, Sims3.Gameplay.WorldBuilderUtil.IHasWorldBuilderData
    {
        /// <summary>
        /// Added to a base height to give the water surface. GetPoolSurfacePoint adds it to the
        /// level height under a point, and GetPoolSurfaceHeight adds it to the pool object's own y.
        /// A pool placed at y = 10 therefore reports a surface of 12.75.
        /// </summary>
        public const float kPoolWaterHeight = 2.750f;
        [Tunable, TunableComment("Broadcaster for pool creation reactions for sims.")]
        static ReactionBroadcasterParams kPoolCreationReactionParams = new ReactionBroadcasterParams();
        [Tunable, TunableComment("Broadcaster for skinny dipping sims.")]
        public static ReactionBroadcasterParams kSkinnyDipReactionParams = new ReactionBroadcasterParams();
        [Tunable, TunableComment("Broadcaster for checking for children when skinny dipping outside.")]
        public static ReactionBroadcasterParams kChildEnterReactionParams = new ReactionBroadcasterParams();
        [Tunable, TunableComment("Radius to check for children if skinny dipping outside. This should be same as kSkinnyDippersReactToChildParams's radius")]
        static float kRadiusToCheckForKids = 40f;
        [Tunable, TunableComment("Time offset from sunset time in hours when skinny dipping can be done")]
        static float kTimeOffsetFromSunsetWhenCanGoSkinnyDip = 0.5f;
        [Tunable, TunableComment("Time offset from sunrise time in hours when skinny dipping can be done")]
        static float kTimeOffsetFromSunriseWhenCanGoSkinnyDip = -0.5f;
        [Tunable, TunableComment("Chance Daredevil, Good Sense of Humor, Party Animal, Flirty sims react positively to skinnydippers")]
        static float kChanceGoodHumorSimsReactPositively = 90.0f;
        [Tunable, TunableComment("No Sense of Humor, Mean-spirited, Good, Never Nude and Shy Sims react positively (should be very low)")]
        static float kChanceBadHumorSimsReactPositively = 2.0f;
        [Tunable, TunableComment("Chance all other traited sims react positively")]
        static float kChanceAllOtherSimsReactPositively = 10.0f;
        [Tunable, TunableComment("Chance a Sim will join skinny dipping if they reacted positively")]
        static float kChancePositiveReactionSimsJoin = 50.0f;
        [Tunable, TunableComment("Range: positive floats. Chlorinated/Unchlorinated upkeep costs (per pool lane)")]
        static float[] kUpkeepCost =
        {
            1.25f,
            0.0f
        };
        [Tunable, TunableComment("Range: positive floats. Chlorinated/Unchlorinated score (per pool lane)")]
        static float[] kScore =
        {
            2.50f,
            0.625f
        };
        [Tunable, TunableComment("Range: positive floats. Chlorinated/Unchlorinated max pool score")]
        static float[] kMaxSinglePoolScore =
        {
            160f,
            40f,
        };
        [Tunable, TunableComment("Range: positive uints. Per pool lane sim resort capacity (how many sims eacch lane can satisfy, not really how many can use at once")]
        static uint kPerLaneCapacity = 3;

        [Tunable, TunableComment("Base string for chlorinated reviews")]
        static string kReviewTextChlorinatedBase = "Sims3/Gameplay/Pools/Pool:ChlorinatedReviewText";
        [Tunable, TunableComment("number of chlorinated reviews")]
        static uint kReviewTextChlorinatedCount = 1;
        [Tunable, TunableComment("Base string for unchlorinated reviews")]
        static string kReviewTextUnchlorinatedBase = "Sims3/Gameplay/Pools/Pool:UnchlorinatedReviewText";
        [Tunable, TunableComment("number of unchlorinated reviews")]
        static uint kReviewTextUnchlorinatedCount = 1;

        /// <summary>
        /// Hashes of the icon and balloon names, used as the instance part of the resource keys in
        /// GetThumbnailKey and GetThoughtBalloonThumbnailKey.
        /// </summary>
        static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_swimmingpool");
        static readonly ulong kBalloonNameHash = ResourceUtils.HashString64("balloon_swimmingpool");
        /// <summary>
        /// SimDescriptionId of each sim currently skinny dipping here. AddSkinnyDipper keeps it
        /// free of duplicates, and its becoming empty is what triggers cleanup in
        /// RemoveSkinnyDipper.
        /// </summary>
        List<ulong> mSkinnyDipperList = new List<ulong>();
        /// <summary>
        /// Created lazily on the first dipper and disposed and nulled when the list empties. Null
        /// therefore means no dipping session is active.
        /// </summary>
        ReactionBroadcaster mSkinnyDipBroadcaster;
        /// <summary>
        /// Created only when the pool is outside and no such broadcaster exists yet. It is disposed
        /// together with the skinny-dip broadcaster.
        /// </summary>
        ReactionBroadcaster mChildEnteredBroadcaster;
        /// <summary>
        /// Guards the Sim.OnLotChangedEvent subscription so it is made once per dipping session. It
        /// is reset when the last dipper leaves.
        /// </summary>
        bool mHasAddedLotCheckForChild;
        //True or False, is this pool chlorinated?
        bool mIsChlorinated;
        /// <summary>
        /// Property key under which the chlorination flag is written and read by ExportContent and
        /// ImportContent.
        /// </summary>
        const uint kChlorinatedState = 252611253u;
        const string kWorldBuilderDataName = "Pool";
        /// <summary>
        /// Two-element array passed to WorldBuilderData.SetKeyRemap before any reads in
        /// LoadWorldBuilderData. It holds the string form of the same number as kChlorinatedState,
        /// followed by the "IsChlorinated" key.
        /// </summary>
        static readonly string[] kWorldBuilderDataKeyRemap =
        {
            ((uint) 252611253).ToString(),
            "IsChlorinated"
        };

        public bool IsChlorinated
        {
            get{ return mIsChlorinated; }
        }

        /// <summary>
        /// Cost the pool would have if chlorinated, whatever its current state. ToggleChlorine
        /// shows this price when offering to chlorinate.
        /// </summary>
        public float ChlorinatedCost
        {
            get{ return PoolPortalComponent.GetNumLanes()*kUpkeepCost[0]; }
        }

        /// <summary>
        /// Cost the pool would have unchlorinated. With default tuning it is 0 for any lane count.
        /// </summary>
        public float UnchlorinatedCost
        {
            get{ return PoolPortalComponent.GetNumLanes()*kUpkeepCost[1]; }
        }

        protected override bool UsableByCommonInteractions
        {
            get { return false; }
        }
        #region OnStartup
        /// <summary>
        /// The ComeAndSee component is not attached here. It is added one second later by an
        /// always-persisted alarm, and only when the environment reports no edit-in-game mode
        /// switch.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();
            if (!Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                AddAlarm(1f, TimeUnit.Seconds, AddComeAndSeeComp,
                     "Add ComeAndSee Component to pool", AlarmType.AlwaysPersisted);
            }
        }

        public override void OnStartup()
        {
            // Base startup runs first so the portal component exists before interactions that rely
            // on it are registered.
            base.OnStartup();
            SetHiddenFlags(HiddenFlags.Client);
            // The broadcaster is not kept in a field. Sims entering its range are passed to
            // EnterPoolArea.
            new ReactionBroadcaster(this, kPoolCreationReactionParams, EnterPoolArea);
            AddInteraction(GetInPool.Singleton);
            // The skinny-dip variant of GetInPool is added only when ProductVersion.EP3 is
            // installed, and the two dog interactions only with ProductVersion.EP5.
            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                AddInteraction(GetInPool.SkinnyDipSingleton);
            }
            AddInteraction(SwimAround.Singleton);
            if (GameUtils.IsInstalled(ProductVersion.EP5))
            {
                AddInteraction(DoggySwimAround.Singleton);
                AddInteraction(DoggyGetInPool.Singleton);
            }
            // ToggleChlorine is added to every pool. Its own Test limits it to controllable
            // swimming-pool lots.
            AddInteraction(ToggleChlorine.Singleton);
            Audio.StartObjectSound(ObjectId, "pool_water_loop", true);
        }

        void EnterPoolArea(Sim sim, ReactionBroadcaster broadcaster)
        {
            // Every sim gets the pool balloon. Hydrophobic sims get it with the dislike axis so
            // they show a negative thought.
            ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(GetThoughtBalloonThumbnailKey());
            if(sim.TraitManager.HasElement(TraitNames.Hydrophobic))
            {
                bd.LowAxis = ThoughtBalloonAxis.kDislike;
            }
            sim.ThoughtBalloonManager.ShowBalloon(bd);
        }


        #region Come And See
        void AddComeAndSeeComp()
        {
            ComeAndSeeComponent.AddComeAndSeeComponent(this, ComeAndSeeType.AddedFromCatalog);
        }
        #endregion
        #endregion
        #region Skinny Dipping Methods
        /// <summary>
        /// Child-entered broadcaster callback. It passes the arriving sim and the current dipper
        /// list to the shared teen-or-below check.
        /// </summary>
        void ChildEnterSkinnyDippingPoolArea(Sim sim, ReactionBroadcaster broadcaster)
        {
            ReactIfSimIsTeenOrBelow(sim, mSkinnyDipperList);
        }

        /// <summary>
        /// Skinny-dip broadcaster callback. It runs the shared reaction logic with this pool and
        /// the pool skinny-dip interaction, so a joining onlooker gets into this pool.
        /// </summary>
        void EnterSkinnyDippingPoolArea(Sim sim, ReactionBroadcaster broadcaster)
        {
            ReactToSkinnyDippers(sim, this, GetInPool.SkinnyDipSingleton, mSkinnyDipperList);
        }

        /// <summary>
        /// Queues a ReactToSkinnyDipper on an adult onlooker. The list is copied before the
        /// onlooker's own ID is removed, so the caller's list is left unchanged. If the onlooker is
        /// the only dipper, nothing happens. For example, with list {A, B} and onlooker A the copy
        /// becomes {B} and B is the target. The dipper is passed as the interaction's target and
        /// the onlooker as its actor.
        /// </summary>
        public static void ReactToSkinnyDippers(Sim sim, GameObject objectSkinnyDippedIn, InteractionDefinition skinnyDipInteraction, List<ulong> skinnyDipperList)
        {
            if (sim.SimDescription.TeenOrBelow)
            {
                return;
            }
            if (skinnyDipperList == null || skinnyDipperList.Count == 0)
            {
                return;
            }
            List<ulong> tempList = new List<ulong>(skinnyDipperList);
            tempList.Remove(sim.SimDescription.SimDescriptionId);
            if(tempList.Count ==0)
            {
                return;
            }
            // Whether to react positively is decided over all other dippers. The join roll happens
            // only after a positive decision and never for hydrophobic sims, so ShouldJoin stays
            // false otherwise.
            bool shouldReactPositively = ShouldReactPositiveToSkinnyDipper(sim, tempList);
            bool shouldJoin = false;
            if (shouldReactPositively && !sim.HasTrait(TraitNames.Hydrophobic))
            {
                shouldJoin = RandomUtil.RandomChance(kChancePositiveReactionSimsJoin);
            }
            ulong skinnyDipper = RandomUtil.GetRandomObjectFromList(tempList);
            SimDescription skinnyDipperDesc = SimDescription.Find(skinnyDipper);
            Sim skinnyDipperActor = skinnyDipperDesc.CreatedSim;
            ReactToSkinnyDipper rtsk = ReactToSkinnyDipper.Singleton.CreateInstance(skinnyDipperActor, sim, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true) as ReactToSkinnyDipper;
            rtsk.IsPositive = shouldReactPositively;
            rtsk.ShouldJoin = shouldJoin;
            rtsk.DippingObject = objectSkinnyDippedIn;
            rtsk.SkinnyDipInteraction = skinnyDipInteraction;
            // AddNextIfPossible puts the reaction at the front of the onlooker's queue at
            // user-directed priority.
            sim.InteractionQueue.AddNextIfPossible(rtsk);
        }
        /// <summary>
        /// Checks run in order. An onlooker who is already dipping always reacts positively, as
        /// does anyone watching a dipper with InappropriateButInAGoodWay. Otherwise the result is a
        /// random roll with a chance chosen from the onlooker's traits: the good-humor set or the
        /// Blizzard buff gives 90, the bad-humor set gives 2, and anyone else gets 10. The values
        /// are the tuning defaults.
        /// </summary>
        public static bool ShouldReactPositiveToSkinnyDipper(Sim sim, List<ulong> skinnyDippers)
        {
            if (sim.IsSkinnyDipping())
            {
                return true;
            }
            // Description IDs that no longer resolve, or sims not currently instantiated, are
            // skipped rather than failing the check.
            foreach (ulong sd in skinnyDippers)
            {
                SimDescription skinnySDesc = SimDescription.Find(sd);
                if (skinnySDesc != null)
                {
                    Sim skinnySim = skinnySDesc.CreatedSim;
                    if(skinnySim!= null &&  skinnySim.HasTrait(TraitNames.InappropriateButInAGoodWay))
                    {
                        return true;
                    }
                }
            }
            float chanceSimsReactPositively = kChanceAllOtherSimsReactPositively;
            if (sim.TraitManager.HasAnyElement(new TraitNames[]
                {TraitNames.Daredevil, TraitNames.GoodSenseOfHumor, TraitNames.Inappropriate, 
					TraitNames.PartyAnimal, TraitNames.Flirty}) || sim.BuffManager.HasElement(BuffNames.Blizzard))
            {
                chanceSimsReactPositively = kChanceGoodHumorSimsReactPositively;
            }
            else if (sim.TraitManager.HasAnyElement(new TraitNames[]{TraitNames.NoSenseOfHumor, 
					TraitNames.MeanSpirited, TraitNames.Good, TraitNames.NeverNude, 
					TraitNames.Shy, TraitNames.Unflirty}))
            {
                chanceSimsReactPositively = kChanceBadHumorSimsReactPositively;
            }
            return RandomUtil.RandomChance(chanceSimsReactPositively);
        }

        /// <summary>
        /// Scans the sims on the pool's lot and stops at the first teen or younger that triggers a
        /// reaction. One trigger already cancels every dipper's posture, so checking further sims
        /// would add nothing.
        /// </summary>
        void CheckIfTeenOrBelowOnLot()
        {
            Lot myLot = LotCurrent;
            IEnumerable<Sim> list = myLot.GetSims();
            foreach (Sim person in list)
            {
                if(ReactIfSimIsTeenOrBelow(person, mSkinnyDipperList))
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Returns true only when the sim is teen or younger, has a valid object ID and is outside.
        /// Only in that case are the dippers forced out, and the result lets callers stop scanning.
        /// </summary>
        public static bool ReactIfSimIsTeenOrBelow(Sim sim, List<ulong> skinnyDipperIDList)
        {
            if (sim.SimDescription.TeenOrBelow)
            {
                if (sim.ObjectId.IsValid && sim.IsOutside)
                {
                    SkinnyDippersReactToTeenOrBelow(skinnyDipperIDList);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Cancels each listed dipper's posture unless it is already cancelled. IDs whose
        /// description cannot be found are skipped.
        /// </summary>
        static public void SkinnyDippersReactToTeenOrBelow(List<ulong> skinnyDipperIDList)
        {
            foreach (ulong skinnyDipperID in skinnyDipperIDList)
            {
                SimDescription skinnyDipperSim = SimDescription.Find(skinnyDipperID);
                if (skinnyDipperSim != null)
                {
                    Sim skinnyDipper = skinnyDipperSim.CreatedSim;
                    if(!skinnyDipper.Posture.HasBeenCanceled)
                    {
                        skinnyDipper.Posture.CancelPosture(skinnyDipper);
                    }
                }
            }
        }

        /// <summary>
        /// While subscribed, this runs for every sim's lot change. It acts only when the sim moves
        /// onto this pool's lot and is teen or younger. Unlike ReactIfSimIsTeenOrBelow, it does not
        /// require the sim to be outside.
        /// </summary>
        void OnChildLotChanged(Sim s, Lot oldLot, Lot newLot)
        {
            if (newLot == LotCurrent)
            {
                if (s.SimDescription.TeenOrBelow)
                {
                    SkinnyDippersReactToTeenOrBelow(mSkinnyDipperList);
                }
            }
        }

        /// <summary>
        /// Adding a sim already in the list does nothing. A new dipper first exchanges
        /// kGoSkinnyDipping events with each existing dipper, then gets its own single-sim event,
        /// and only then joins the list. It then sets up or refreshes the reaction broadcasters,
        /// checks the lot for children immediately, and subscribes to lot changes once per session.
        /// </summary>
        public void AddSkinnyDipper(Sim s)
        {
            ulong simId = s.SimDescription.SimDescriptionId;
            if(!mSkinnyDipperList.Contains(simId))
            {
                foreach(ulong nudeId in mSkinnyDipperList)
                {
                    SimDescription nudeDescription = SimDescription.Find(nudeId);
                    if(nudeDescription !=null)
                    {
                        Sim nudeSim = nudeDescription.CreatedSim;
                        // The event is sent in both directions so each of the pair is recorded as
                        // dipping with the other.
                        EventTracker.SendEvent(EventTypeId.kGoSkinnyDipping, nudeSim, s);
                        EventTracker.SendEvent(EventTypeId.kGoSkinnyDipping, s, nudeSim);
                    }
                }
                EventTracker.SendEvent(EventTypeId.kGoSkinnyDipping, s);
                mSkinnyDipperList.Add(simId);
                if (mSkinnyDipBroadcaster == null)
                {
                    mSkinnyDipBroadcaster = new PoolRoomCheckBroadcaster(this, kSkinnyDipReactionParams, EnterSkinnyDippingPoolArea);
                }
                else
                {
                    // For a later dipper the existing broadcaster is reused and asked to rerun its
                    // enter callback for sims in its radius, with the new dipper passed.
                    mSkinnyDipBroadcaster.ExecuteOnEnterCallbackOnSimsInRadius(s);
                }
                if (mChildEnteredBroadcaster == null && IsOutside)
                {
                    mChildEnteredBroadcaster = new ReactionBroadcaster(this, kChildEnterReactionParams, ChildEnterSkinnyDippingPoolArea);
                }
                CheckIfTeenOrBelowOnLot();
                if(!mHasAddedLotCheckForChild)
                {
                    mHasAddedLotCheckForChild = true;
                    // Removing the handler before adding it ensures OnChildLotChanged is never
                    // attached twice.
                    Sim.OnLotChangedEvent -= OnChildLotChanged;
                    Sim.OnLotChangedEvent += OnChildLotChanged;
                }
            }
        }

        /// <summary>
        /// Removing an ID that is not in the list has no effect. Once the list is empty, both
        /// broadcasters are disposed and nulled and the lot-change handler is detached, so the next
        /// AddSkinnyDipper starts a fresh session.
        /// </summary>
        public void RemoveSkinnyDipper(Sim s)
        {
            mSkinnyDipperList.Remove(s.SimDescription.SimDescriptionId);
            if(mSkinnyDipperList.Count <= 0)
            {
                if(mChildEnteredBroadcaster != null)
                {
                    mChildEnteredBroadcaster.Dispose();
                    mChildEnteredBroadcaster = null;
                }
                if(mSkinnyDipBroadcaster !=null)
                {
                    mSkinnyDipBroadcaster.Dispose();
                    mSkinnyDipBroadcaster = null;
                }
                mHasAddedLotCheckForChild = false;
                Sim.OnLotChangedEvent -= OnChildLotChanged;
            }
        }
        #endregion
        #region ISwimLocation Members

        /// <summary>
        /// Asks the world for the pool object under the position. It returns null if the ID is
        /// invalid, no proxy exists, or the proxy's target is not a Pool.
        /// </summary>
        public static Pool GetPoolNearestPoint(Vector3 worldPos)
        {
            ObjectGuid poolObjectId = World.GetPoolObjectIdForPoolBelowPosition(worldPos);
            if (poolObjectId.IsValid)
            {
                IScriptProxy proxy = Simulator.GetProxy(poolObjectId);
                if (proxy != null)
                {
                    return proxy.Target as Pool;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the height of level -1 at the point's x and z plus the water height. The ref
        /// argument is only read. A level height of 0 gives a surface at 2.75.
        /// </summary>
        public static Vector3 GetPoolSurfacePoint(ref Vector3 pos)
        {
            float poolSurfaceHeight = World.GetLevelHeight(pos.x, pos.z, -1)+kPoolWaterHeight;
            return new Vector3(pos.x, poolSurfaceHeight, pos.z);
        }

        /// <summary>
        /// Ignores the position argument and always answers from the pool object's own y. The
        /// method is virtual so other swim locations can use the position.
        /// </summary>
        public virtual float GetPoolSurfaceHeight(Vector3 position)
        {
            float height = this.Position.y + Pool.kPoolWaterHeight;
            return height;
        }

        /// <summary>
        /// Tries the outside routing slots in turn. For each slot the planner picks, it also checks
        /// that a point half a unit behind the slot is reachable. If so it walks the route. If not,
        /// it drops that slot and plans again. It returns false with a route-fail balloon as soon
        /// as slot planning fails, and returns plain false once every slot has been dropped.
        /// </summary>
        public bool RouteToEdge(Sim sim)
        {
            Route route = sim.CreateRoute();
            List<Slot> routingSlots = new List<Slot>(PoolPortalComponent.GetRoutingSlotsForGroup(PoolPortalComponent.RoutingSlotGroup.Outside));
            while (routingSlots.Count > 0)
            {
                RoutePlanResult result = route.PlanToSlot(this, routingSlots.ToArray());
                if (result.Succeeded())
                {
                    Slot slot = (Slot)route.PlanResult.mDestSlotNameHash;
                    Matrix44 matrixOfSlot = GetMatrixOfSlot(slot);
                    // The point is taken half a unit against the slot's forward axis. A slot at
                    // (5, 0, 5) facing +z gives (5, 0, 4.5).
                    Vector3 outwardPoint = matrixOfSlot.pos.V3 + (matrixOfSlot.at.V3 * -0.5f);
                    if (route.PlanToPoint(outwardPoint).Succeeded())
                    {
                        return sim.DoRoute(route);
                    }
                    routingSlots.Remove(slot);
                }
                else
                {
                    sim.PlayRouteFailThoughtBalloon(GetThumbnailKey());
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses this pool's own get-in/out state machine for the shared drop-in routine.
        /// </summary>
        public bool DropIn(Sim actor)
        {
            return GhostDropInSwimLocation(actor, this, GetStateMachine(actor));
        }

        /// <summary>
        /// Returns false only when no state machine is supplied. Otherwise it changes the sim into
        /// swimwear and pushes nearby sims 1 unit away. It places a hidden jig 1.1 ahead of the
        /// sim, plays the dive with a snap to the water, and sets a SwimmingInPool posture if one
        /// is not already set. The finally block always disposes the state machine, re-enables the
        /// dynamic footprint and destroys the jig, so the caller gives up the state machine.
        /// </summary>
        public static bool GhostDropInSwimLocation(Sim actor, ISwimLocation swimLocation, StateMachineClient smc)
        {
            if (smc != null)
            {
                IGameObject obj2 = null;
                try
                {
                    actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToSwim);
                    actor.PushSims(actor.Position, 1f);
                    obj2 = GlobalFunctions.CreateObjectOutOfWorld("SocialJigOnePerson");
                    obj2.SetHiddenFlags(HiddenFlags.Client);
                    obj2.SetForward(actor.ForwardVector);
                    obj2.SetPosition(actor.PositionOnFloor + actor.ForwardVector * 1.1f);
                    obj2.AddToWorld();
                    // The footprint is disabled so the sim can pass into the water during the
                    // dive. The finally block restores it even if the animation throws.
                    actor.SimRoutingComponent.DisableDynamicFootprint();
                    SwimmingInPool pool = new SwimmingInPool(swimLocation, actor);
                    float z;
                    // For a Pool, the snap height comes from the terrain height at the jig. Other
                    // swim locations supply their own surface height for that point.
                    if (swimLocation is Pool)
                    {
                        z = World.GetTerrainHeight(obj2.Position.x, obj2.Position.z);
                    }
                    else
                    {
                        z = swimLocation.GetPoolSurfaceHeight(obj2.Position);
                    }
                    Vector3 position = new Vector3(obj2.Position.x, z, obj2.Position.z);
                    PoolSnapHandler handler = new PoolSnapHandler(actor, position, obj2.ForwardVector, actor.GetDefaultPoseResourceKey(pool));
                    // The snap handler runs on script event 0x191, the same event the normal
                    // pool-entry setup uses to place the sim in the water.
                    smc.AddSynchronousOneShotScriptEventHandler(0x191, handler.SacsEventHandler);
                    smc.SetActor("x", actor);
                    smc.SetActor("world", obj2);
                    smc.SetEffectActor("poolSimWakeLUpperArm", pool.LeftArmEffect);
                    smc.SetEffectActor("poolSimWakeRUpperArm", pool.RightArmEffect);
                    smc.EnterState("x", "Enter");
                    smc.RequestState("x", "GetInDive");
                    smc.RequestState("x", "Exit");
                    // The posture and bridge origin are set only if the animation did not already
                    // put the sim into a swimming posture.
                    if (!(actor.Posture is SwimmingInPool))
                    {
                        actor.Posture = pool;
                        actor.BridgeOrigin = pool.Idle();
                    }
                }
                finally
                {
                    smc.Dispose();
                    actor.SimRoutingComponent.EnableDynamicFootprint();
                    if (obj2 != null)
                    {
                        obj2.Destroy();
                    }
                }
                return true;
            }
            return false;
        }

        #endregion

        #region PoolPortalObject Members

        /// <summary>
        /// The portal component calls the returned delegate to register this pool's portals with
        /// the route system by ObjectId.
        /// </summary>
        public override PortalComponent.AddPortalsCallback AddPortalsCallback
        {
            get
            {
                return AddPoolPortalsCallback;
            }
        }

        public void AddPoolPortalsCallback()
        {
            Route.AddPoolPortals(ObjectId);
        }

        /// <summary>
        /// Acquires the PoolGetInOut state machine for the sim and sets the shared trait interests.
        /// IsMermaid is set from whether the sim is a mature mermaid wearing a tail. The caller
        /// takes ownership of the machine; GhostDropInSwimLocation disposes it.
        /// </summary>
        public override StateMachineClient GetStateMachine(Sim s)
        {
            StateMachineClient stateMachine = StateMachineClient.Acquire(s, "PoolGetInOut");
            Pool.SetInterestsForStateMachine(stateMachine);
            stateMachine.SetParameter("IsMermaid", OccultMermaid.IsMatureMermaidAndWearingTail(s));
            return stateMachine;
        }

        /// <summary>
        /// Static so other swim locations can configure their get-in/out machines the same way. It
        /// registers interest in four traits and sets IsGhostJumpInOcean to false.
        /// </summary>
        public static void SetInterestsForStateMachine(StateMachineClient smc)
        {
            smc.AddInterests<TraitNames>(new TraitNames[]
            {
                TraitNames.Clumsy,
                TraitNames.Hydrophobic,
                TraitNames.Insane,
                TraitNames.Neurotic
            });
            smc.SetParameter("IsGhostJumpInOcean", false);
        }

        /// <summary>
        /// Snaps the sim to the inside slot's position for its age, gender and species, facing
        /// against the slot's forward, on event 0x191. It also registers event 0x385 to raise
        /// kFellInPool. The returned state name is what the caller plays.
        /// </summary>
        public override string GetStateAndConfigureSMCForSimEnteringPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
        {
            Vector3 vector = GetPositionOfSlot(insideSlot, s.SimDescription.AgeGenderSpecies, true);
            Vector3 forwardOfSlot = GetForwardOfSlot(insideSlot);
            PoolSnapHandler handler = new PoolSnapHandler(s, vector, -forwardOfSlot, s.GetDefaultPoseResourceKey(targetPosture));
            smc.AddSynchronousOneShotScriptEventHandler(0x191, handler.SacsEventHandler);
            smc.AddSynchronousOneShotScriptEventHandler(0x385, AnimationEventHelper.Create(EventTypeId.kFellInPool, s));
            return "GetInDive";
        }

        /// <summary>
        /// Snaps to the outside slot, facing along its forward. Humans register the snap on two
        /// events and dogs on one. Other species register none, so no snap happens for them. Every
        /// sim gets "GetOutEdge".
        /// </summary>
        public override string GetStateAndConfigureSMCForSimExitingPool(Sim s, StateMachineClient smc, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
        {
            Vector3 vector = GetPositionOfSlot(outsideSlot, s.SimDescription.AgeGenderSpecies, true);
            Vector3 forwardOfSlot = GetForwardOfSlot(outsideSlot);
            PoolSnapHandler handler = new PoolSnapHandler(s, vector, forwardOfSlot, s.GetDefaultPoseResourceKey(targetPosture));
            if (s.IsHuman)
            {
                smc.AddSynchronousOneShotScriptEventHandler(0x323, handler.SacsEventHandler);
                smc.AddSynchronousOneShotScriptEventHandler(0x26e, handler.SacsEventHandler);
            }
            else if (s.IsADogSpecies)
            {
                smc.AddSynchronousOneShotScriptEventHandler(0x2be, handler.SacsEventHandler);
            }
            return "GetOutEdge";
        }

        public override void PostPostureChange(Sim s, Slot insideSlot, Slot outsideSlot, Posture targetPosture)
        {
        }

        #endregion

        #region ISwimLocation

        /// <summary>
        /// A Pool is its own swimming pool. Other PoolPortalObject types can override this.
        /// </summary>
        public override Pool GetSwimmingPool()
        {
            return this;
        }
        #endregion

        #region IPortalConnectionObject Members

        private Slot GetValidSlotFromGroup(PoolPortalComponent.RoutingSlotGroup group)
        {
            return PoolPortalComponent.GetValidSlotFromGroup(group);
        }

        /// <summary>
        /// Defaults to 36863 when no outside slot exists. If the given room is the outside slot's
        /// room and an inside slot exists, it returns the inside room; in every other case it
        /// returns the outside room. With outside room 3 and inside room 7, room 3 gives 7 and room
        /// 7 gives 3.
        /// </summary>
        public int GetAdjoiningRoom(int roomId)
        {
            Slot validSlot;
            int adjoiningRoom = 36863;
            if ((validSlot = GetValidSlotFromGroup(PoolPortalComponent.RoutingSlotGroup.Outside)) != Slot.None)
            {
                adjoiningRoom = GetRoomIdOfSlot(validSlot);
            }
            if (roomId == adjoiningRoom && (validSlot = GetValidSlotFromGroup(PoolPortalComponent.RoutingSlotGroup.Inside)) != Slot.None)
            {
                return GetRoomIdOfSlot(validSlot);
            }
            return adjoiningRoom;
        }

        /// <summary>
        /// Returns an empty array unless both an outside and an inside slot exist. When both exist,
        /// the outside room comes first, then the inside room.
        /// </summary>
        public int[] GetRoomConnections()
        {
            Slot validSlot;
            if ((validSlot = GetValidSlotFromGroup(PoolPortalComponent.RoutingSlotGroup.Outside)) == Slot.None)
            {
                return new int[0];
            }
            Slot slot2;
            if ((slot2 = GetValidSlotFromGroup(PoolPortalComponent.RoutingSlotGroup.Inside)) == Slot.None)
            {
                return new int[0];
            }
            return new int[]
            {
                GetRoomIdOfSlot(validSlot),
                GetRoomIdOfSlot(slot2)
            };
        }

        /// <summary>
        /// Follows the same rule and order as GetRoomConnections, but returns slot positions
        /// instead of room IDs.
        /// </summary>
        public Vector3[] GetPortalOpenings()
        {
            Slot validSlot;
            if ((validSlot = GetValidSlotFromGroup(PoolPortalComponent.RoutingSlotGroup.Outside)) == Slot.None)
            {
                return new Vector3[0];
            }
            Slot slot2;
            if ((slot2 = GetValidSlotFromGroup(PoolPortalComponent.RoutingSlotGroup.Inside)) == Slot.None)
            {
                return new Vector3[0];
            }
            return new Vector3[]
            {
                GetSlotPosition(validSlot),
                GetSlotPosition(slot2)
            };
        }
        #endregion

        #region Portal Interface

        /// <summary>
        /// The room IDs are ignored. Toddlers and younger are blocked, as are pets that are not
        /// dogs and dogs whose description is Child. Every other sim passes.
        /// </summary>
        public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
        {
            if (actor.SimDescription.ToddlerOrBelow)
            {
                return PortalRestriction.DoorRestriction;
            }
            if (actor.IsPet)
            {
                if (!actor.IsADogSpecies || actor.SimDescription.Child)
                {
                    return PortalRestriction.DoorRestriction;
                }
            }
            return PortalRestriction.None;
        }
        #endregion
        #region Interactions

        public void PeeInPool(Sim s)
        {
            // Sets the Bladder motive directly to 100. No animation or other effect happens here.
            s.Motives.SetValue(CommodityKind.Bladder, 100.0f);
        }

        /// <summary>
        /// Checks run in order, and the first failure wins. Only stolen clothes and a singed outfit
        /// set a tooltip. The occult, buff, Grim Reaper and mermaid failures leave the callback as
        /// it was. ReactToSkinnyDipper also uses this to cancel joining.
        /// </summary>
        public static bool SimOutfitSupportsSkinnyDipping(Sim a, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (a.CurrentOutfitCategory == OutfitCategories.ClothingStolen)
            {
                greyedOutTooltipCallback = new Socializing.GrayedOutTooltipHelper(a.IsFemale, "ClothesStolenTooltip").GetTooltip;
                return false;
            }
            if (a.OccultManager.DisallowClothesChange())
			{
                return false;
            }
            if (a.BuffManager.DisallowClothesChange())
			{
                return false;
            }
            if (a.Service != null && a.Service.ServiceType == ServiceType.GrimReaper)
			{
                return false;
            }
            if (a.SimDescription.IsMermaid)
			{
                return false;
            }
            if (a.CurrentOutfitCategory == OutfitCategories.Singed)
			{
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Actors/Sim/ChangeClothes:SingedTooltip", new object[0]));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses strict defaults: the sim needs a nearby dipper, a permissive trait or buff, or the
        /// night window.
        /// </summary>
        public static bool CanSkinnyDipAtLocation(Sim a, Vector3 position, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return CanSkinnyDipAtLocation(a, position, ref greyedOutTooltipCallback, false, false);
        }
        /// <summary>
        /// Hard checks come first: carrying a child, being NeverNude or Shy, teen or younger,
        /// visibly pregnant, or an unsuitable outfit. The local named shouldCheckForChildren then
        /// works as the allowed flag. It is set by an existing dipper nearby or
        /// okIfNoExistingSkinnyDippers, by Daredevil, PartyAnimal, Inappropriate or Blizzard, by
        /// the alone-and-romantic case, or by the night window. An allowed sim with children nearby
        /// is refused with the KidsAround tooltip. A sim who is not allowed is refused with no
        /// tooltip set.
        /// </summary>
        public static bool CanSkinnyDipAtLocation(Sim a, Vector3 position, ref GreyedOutTooltipCallback greyedOutTooltipCallback, 
            bool okIfNoExistingSkinnyDippers, bool okIfAloneAndRomantic)
        {
            if(a.Posture is CarryingChildPosture)
            {
                return false;
            }
            if(a.HasTrait(TraitNames.NeverNude) || a.HasTrait(TraitNames.Shy))
            {
                return false;
            }
            if(a.SimDescription.TeenOrBelow)
            {
                return false;
            }
            if (a.SimDescription.IsVisuallyPregnant)
			{
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Actors/Sim:PregnantFailure", new object[0]));
                return false;
            }
            if (!SimOutfitSupportsSkinnyDipping(a, ref greyedOutTooltipCallback))
            {
                return false;
            }

            bool okIfNoSkinnyDippersNearby = okIfNoExistingSkinnyDippers;
            bool okIfAloneTest = false;
            bool shouldCheckForChildren = false;
            bool hasChildrenNearby = false;
            LotLocation lotLocation = new LotLocation();
            ulong lotDestinationId = World.GetLotLocation(position, ref lotLocation);
            bool isDestinationOutdoors = World.IsPositionOutside(position);
            short roomDestinationId = (short)lotLocation.mRoom;
            // Starts from every sim on the destination's lot, including the sim itself, which the
            // loop skips.
            List<Sim> skinnyDippersToCheck = new List<Sim>(LotManager.GetLot(lotDestinationId).GetSims());
            if (isDestinationOutdoors)
            {
                // Outdoors, nearby sims on other lots are added so children next door can also
                // block dipping.
                List<Sim> maybeChildren = new List<Sim>(Queries.GetObjects<Sim>(position, kRadiusToCheckForKids));
                foreach(Sim maybeChild in maybeChildren)
                {
                    if (maybeChild.LotCurrent.LotId != lotDestinationId)
                    {
                        skinnyDippersToCheck.Add(maybeChild);
                    }
                }
            }
            foreach (Sim person in skinnyDippersToCheck)
            {
                if (person != a)
                {
                    // Teens or younger count as nearby children if they are on the destination
                    // lot, or if they are outside while the destination is outdoors. The continue
                    // means they are never counted as dippers or room occupants.
                    if (person.SimDescription.TeenOrBelow && person.ObjectId.IsValid)
                    {
                        if (person.LotCurrent.LotId == lotDestinationId)
                        {
                            hasChildrenNearby = true;
                        }
                        else if (isDestinationOutdoors && person.IsOutside)
                        {
                            hasChildrenNearby = true;
                        }
                        continue;
                    }
                    if (person.IsSkinnyDipping())
                    {
                        // Despite its name, this flag becomes true when someone is already skinny
                        // dipping nearby, and it then allows dipping.
                        okIfNoSkinnyDippersNearby = true;
                    }
                    if (okIfAloneAndRomantic && person.RoomId == roomDestinationId)
                    {
                        // OR-ed, so a single non-partner in the destination room sets it, and that
                        // blocks the alone-and-romantic allowance.
                        okIfAloneTest = okIfAloneTest || !person.IsInRomanticRelationshipWith(a);
                    }
                }
            }
            if (okIfNoSkinnyDippersNearby)
            {
                shouldCheckForChildren = true;
            }
            // The trait and buff check is tried first. The romantic case is consulted only without
            // those traits, and the clock only when neither applies.
            if (a.HasTrait(TraitNames.Daredevil) || a.HasTrait(TraitNames.PartyAnimal) || a.HasTrait(TraitNames.Inappropriate)
                || a.BuffManager.HasElement(BuffNames.Blizzard))
            {
                shouldCheckForChildren = true;
            }
            else if (okIfAloneAndRomantic && !okIfAloneTest)
            {
                shouldCheckForChildren = true;
            }
            else
            {
                float hoursPassedOfDay = SimClock.HoursPassedOfDay;
                // With sunrise 6 and sunset 20 under default offsets, hours up to 5.5 or from 20.5
                // onward pass; 14.0 does not.
                if (hoursPassedOfDay <= (World.GetSunriseTime() + kTimeOffsetFromSunriseWhenCanGoSkinnyDip)
                    || hoursPassedOfDay >= (World.GetSunsetTime() + kTimeOffsetFromSunsetWhenCanGoSkinnyDip))
                {
                    shouldCheckForChildren = true;
                }
            }
            if (shouldCheckForChildren)
            {
                if (hasChildrenNearby)
                {
                    greyedOutTooltipCallback = new Socializing.GrayedOutTooltipHelper(a.IsFemale, "KidsAroundTooltip").GetTooltip;
                    return false;
                }
            }
            return shouldCheckForChildren;
        }

        /// <summary>
        /// Both sims must be different, non-pet, swimming in the same container and not dead unless
        /// a ghost. The actor must not be hydrophobic, though a hydrophobic target is allowed. A
        /// skinny dipper cannot pair with a teen or younger in either direction.
        /// </summary>
        public static bool PoolSocialInteractionTest(Sim a, Sim target)
        {
            if (a == target)
            {
                return false;
            }
            if (a.IsPet || target.IsPet)
            {
                return false;
            }
            if (a.HasTrait(TraitNames.Hydrophobic))
            {
                return false;
            }
            if (a.SimDescription.DeathStyle != SimDescription.DeathType.None && !a.SimDescription.IsGhost)
            {
                return false;
            }
            if (target.SimDescription.DeathStyle != SimDescription.DeathType.None && !target.SimDescription.IsGhost)
            {
                return false;
            }
            SwimmingInPool posture = a.Posture as SwimmingInPool;
            SwimmingInPool pool = target.Posture as SwimmingInPool;
            if (posture == null || pool == null)
            {
                return false;
            }
            if (posture.ContainerPool != pool.ContainerPool)
            {
                return false;
            }
            if ((target.IsSkinnyDipping() && a.SimDescription.TeenOrBelow) || (a.IsSkinnyDipping() && target.SimDescription.TeenOrBelow))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both thumbnail keys use the same type and group numbers and differ only in name hash and
        /// size.
        /// </summary>
        public override ThumbnailKey GetThumbnailKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, 0u), ThumbnailSize.Large);
        }

        public override ThumbnailKey GetThoughtBalloonThumbnailKey()
        {
            return new ThumbnailKey(new ResourceKey(kBalloonNameHash, 796721156u, 0u), ThumbnailSize.Medium);
        }

        /// <summary>
        /// Reports the pool as never in use, whoever is swimming.
        /// </summary>
        public override bool InUse
        {
            get { return false; }
        }

        #region IExportableContent Members

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // The base export runs first and its result is returned. The chlorination flag is
            // written after it, whatever that result.
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            writer.WriteBool(kChlorinatedState, mIsChlorinated);
            return result;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);
            // Reads the flag with a default of false, so imported content that lacks the key comes
            // in unchlorinated.
            reader.ReadBool(kChlorinatedState, out mIsChlorinated, false);
            return result;
        }
        #endregion

        #region IHasWorldBuilderData Members

        public void SaveWorldBuilderData()
        {
            // Stores the chlorination flag and a Version of 1 under the "Pool" data name for this
            // object.
            WorldBuilderData.Set<bool>(kWorldBuilderDataName, ObjectId, "IsChlorinated", mIsChlorinated, false);
            WorldBuilderData.Set<int>(kWorldBuilderDataName, ObjectId, "Version", 1, 0);
        }

        public void LoadWorldBuilderData()
        {
            int version = 0;
            // The remap is installed before any Get so keys under the numeric form can be
            // resolved. Version is read into a local first, then the flag is read into the field.
            WorldBuilderData.SetKeyRemap(kWorldBuilderDataKeyRemap);
            WorldBuilderData.Get<int>(kWorldBuilderDataName, ObjectId, "Version", ref version);
            WorldBuilderData.Get<bool>(kWorldBuilderDataName, ObjectId, "IsChlorinated", ref mIsChlorinated);
        }
        #endregion

        #region IResortScoreObject Members

        public ResortObjectType ObjectType
        {
            get { return ResortObjectType.Pool; }
        }

        public float UpkeepCost
        {
            // Chooses the cost for the current state. With default tuning only a chlorinated pool
            // has upkeep.
            get { return mIsChlorinated ? ChlorinatedCost : UnchlorinatedCost; }
        }

        public float Score
        {
            get
            {
                // Index 0 is used for chlorinated and 1 for not. A six-lane chlorinated pool
                // scores min(2.5 × 6, 160) = 15.
                int index = mIsChlorinated ? 0 : 1;
                float laneScore = kScore[index] * PoolPortalComponent.GetNumLanes();
                return Math.Min(laneScore, kMaxSinglePoolScore[index]);
            }
        }

        public uint SimsServed
        {
            // Lanes times per-lane capacity. This counts sims the pool can satisfy, not sims
            // swimming at once.
            get { return PoolPortalComponent.GetNumLanes() * kPerLaneCapacity; }
        }

        /// <summary>
        /// The review quality is ignored. The key pair depends only on chlorination, and the method
        /// always returns true.
        /// </summary>
        public bool GetReviewText(ResortReviewQuality quality, ref string baseString, ref uint stringCount)
        {
            if (mIsChlorinated)
            {
                baseString = kReviewTextChlorinatedBase;
                stringCount = kReviewTextChlorinatedCount;
            }
            else
            {
                baseString = kReviewTextUnchlorinatedBase;
                stringCount = kReviewTextUnchlorinatedCount;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Receiver-side social definition built fresh for each use with the display name to show.
        /// Its Test rejects only self-targeting. The shared Singleton uses the parameterless
        /// constructor, so its Name is null.
        /// </summary>
        public sealed class PoolSocialInteractionB : SocialInteractionB
        {
            public sealed class Definition : InteractionDefinition<Sim, Sim, PoolSocialInteractionB>
            {
                public readonly string Name;

                public bool RequireDestinationInDeepOceanWater;

                public Definition()
                {

                }
                public Definition(string name)
                {
                    Name = name;
                }

                public Definition(string name, bool needsOceanRouting)
                {
                    Name = name;
                    RequireDestinationInDeepOceanWater = needsOceanRouting;
                }

                protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
                {
                    return Name;
                }

                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return actor != target;
                }
                /// <summary>
                /// Adds ocean route permission only when the definition was built with
                /// needsOceanRouting, as Splash does when the target is swimming in an ocean.
                /// </summary>
                public void AddRouteOptionsIfNecessary(Route r)
                {
                    if(RequireDestinationInDeepOceanWater)
                    {
                        r.SetOption2(Route.RouteOption2.NeedsOceanRoutePermission, true);
                    }
                }
            }
            public static readonly InteractionDefinition Singleton = new Definition();
        }

        public class HoldBreathContest : SocialInteraction
        {
            const string sLocalizationKey = "Gameplay/Pools/Pool/HoldBreathContest";

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// A negative athletic level is clamped to 0, and the base is 3 plus the skill level.
            /// Hydrophobic or Coward forces 2 whatever the skill. Otherwise Insane gives 5 plus
            /// skill, and Daredevil or Blizzard gives 10 plus skill. LungsOfSteel then multiplies
            /// the result. Skill 4 with Daredevil gives 14; adding LungsOfSteel gives 14 times the
            /// tuning multiplier.
            /// </summary>
            internal int GetNumberOfLoop(Sim sim)
            {
                int athleticSkillLevel = sim.SkillManager.GetSkillLevel(SkillNames.Athletic);
                if (athleticSkillLevel < 0)
                {
                    athleticSkillLevel = 0;
                }
                int abilityLevel = 3 + athleticSkillLevel;
                if (sim.TraitManager.HasElement(TraitNames.Hydrophobic) || sim.TraitManager.HasElement(TraitNames.Coward))
                {
                    abilityLevel = 2;
                }
                else if (sim.TraitManager.HasElement(TraitNames.Insane))
                {
                    abilityLevel = 5 + athleticSkillLevel;
                }
                else if (sim.TraitManager.HasElement(TraitNames.Daredevil) ||
                            sim.BuffManager.HasElement(BuffNames.Blizzard))
                {
                    abilityLevel = 10 + athleticSkillLevel;
                }
                if (sim.TraitManager.HasElement(TraitNames.LungsOfSteel))
                {
                    abilityLevel = abilityLevel * TraitTuning.kBreathHoldingContestMultiplier;
                }
                return abilityLevel;
            }

            protected override bool Run()
			{
                if (Actor == null || Target == null || !(Actor.Posture is SwimmingInPool) 
                    || !(Target.Posture is SwimmingInPool))
				{
                    return false;
                }
                string socialName;
                // True when either sim is a party animal or has the Blizzard buff and is also
                // involved in a party. The name is then picked at random from the party variants.
                bool actorOrTargetIsPartying = 
					((Actor.HasTrait(TraitNames.PartyAnimal) || Actor.BuffManager.HasElement(BuffNames.Blizzard)) 
					&& Party.IsInvolvedInAnyTypeOfParty(Actor)) 
					|| ((Target.HasTrait(TraitNames.PartyAnimal) || Target.BuffManager.HasElement(BuffNames.Blizzard)) 
					&& Party.IsInvolvedInAnyTypeOfParty(Target));
                if (actorOrTargetIsPartying)
				{
                    int randomInt = RandomUtil.GetInt(2);
                    switch (randomInt)
					{
                        case 0:
                            socialName = LocalizeString("AwesomeInteractionName", new object[0]);
                            break;
                        case 1:
                            socialName = LocalizeString("SweetInteractionName", new object[0]);
                            break;
                        default:
                            socialName = LocalizeString("EpicInteractionName", new object[0]);
                            break;
                    }
				}
				else
				{
                    socialName = Localization.LocalizeString("Gameplay/Actors/Sim/BeHoldBreathContest:InteractionName", new object[0]);
                }
                // Passed to BeginSocialInteraction. Splash uses the same value.
                float chanceCap = 1.68f;
                if (BeginSocialInteraction(new PoolSocialInteractionB.Definition(socialName), true, chanceCap, false))
				{
                    // Both postures are checked again after the target joins, because either sim
                    // may have left the water while waiting.
                    if (!(Actor.Posture is SwimmingInPool) || !(Target.Posture is SwimmingInPool))
					{
                        return false;
                    }
                    base.StandardEntry();
                    if (Actor.HasTrait(TraitNames.Hydrophobic))
					{
                        base.BeginCommodityUpdate(CommodityKind.Fun, -1f);
                    }
                    base.BeginCommodityUpdates();
                    base.AcquireStateMachine("PoolSocial");
                    if (mCurrentStateMachine != null)
					{
                        SetActor("x", Actor);
                        SetActor("y", Target);
                        SetEffectActor("poolSimWakeLUpperArmX", (Actor.Posture as SwimmingInPool).LeftArmEffect);
                        SetEffectActor("poolSimWakeRUpperArmX", (Actor.Posture as SwimmingInPool).RightArmEffect);
                        SetEffectActor("poolSimWakeLUpperArmY", (Target.Posture as SwimmingInPool).LeftArmEffect);
                        SetEffectActor("poolSimWakeRUpperArmY", (Target.Posture as SwimmingInPool).RightArmEffect);
                        // X starts as the winner in the shared machine. The Y sim's HoldBreath
                        // switches it to false if Y wins.
                        base.SetParameter("XWinnerHoldBreath", true);
                        base.EnterState("x", "Enter");
                        base.EnterState("y", "Enter");
                        base.AnimateJoinSims("Hold Breath");
                        // The first instance runs on the actor as X and the second on the target
                        // as Y. Both share this interaction's state machine and get loop counts
                        // from GetNumberOfLoop.
                        HoldBreath intraction1 = HoldBreath.Singleton.CreateInstance(Target, Actor, 
							GetPriority(), Autonomous, CancellableByPlayer) as HoldBreath;
                        HoldBreath intraction2 = HoldBreath.Singleton.CreateInstance(Actor, Target, 
							GetPriority(), Autonomous, CancellableByPlayer) as HoldBreath;
                        intraction1.mCurrentStateMachine = mCurrentStateMachine;
                        intraction2.mCurrentStateMachine = mCurrentStateMachine;
                        intraction1.IsX = true;
                        intraction2.IsX = false;
                        intraction1.LoopCount = GetNumberOfLoop(Actor);
                        intraction2.LoopCount = GetNumberOfLoop(Target);
                        // Ties go to the actor. With 5 loops each, the actor wins.
                        intraction1.IsWinner = (intraction1.LoopCount >= intraction2.LoopCount);
                        intraction2.IsWinner = !intraction1.IsWinner;
                        Actor.InteractionQueue.PushAsContinuation(intraction1, true);
                        Target.InteractionQueue.PushAsContinuation(intraction2, true);
                        base.FinishLinkedInteraction();
                        WaitForSyncComplete();
                    }
                    base.EndCommodityUpdates(true);
                    base.StandardExit();
                }
				else
				{
                    // If the target does not join, commodity updates are started and ended
                    // unsuccessfully. Run still returns true.
                    base.BeginCommodityUpdates();
                    base.EndCommodityUpdates(false);
                }
                return true;
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, Sim, HoldBreathContest>
			{
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
                    if (actor.HasTrait(TraitNames.PartyAnimal) || actor.BuffManager.HasElement(BuffNames.Blizzard))
					{
                        if (Party.IsInvolvedInAnyTypeOfParty(actor))
						{
                            // Picks a name from the hour of day, so the offered name stays the
                            // same for a whole hour. Run picks its name at random instead.
                            int ramdomInt = (int)SimClock.HoursPassedOfDay % 3;
                            switch (ramdomInt)
							{
                                case 0:
                                    return LocalizeString("AwesomeInteractionName", new object[0]);
                                case 1:
                                    return LocalizeString("SweetInteractionName", new object[0]);
                                default:
                                    return LocalizeString("EpicInteractionName", new object[0]);
                            }
						}
                    }
                    return base.GetInteractionName(actor, target, iop);
                }
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
                    // Mermaids on either side are excluded before the shared pool-social checks.
                    if (a.SimDescription.IsMermaid)
					{
                        return false;
                    }
                    if (target.SimDescription.IsMermaid)
					{
                        return false;
                    }
                    return PoolSocialInteractionTest(a, target);
                }
            }
        }

        private class HoldBreath : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Counts how many times this sim's hold state has been entered. The persistent handler
            /// increments it on every entry.
            /// </summary>
            int mActorLoopCount;
            public bool IsX;
            public int LoopCount;
            public bool IsWinner;

            void ActorLoopCounter(StateMachineClient smc, IEvent evt)
            {
                mActorLoopCount++;
            }

            /// <summary>
            /// Lets the loop run until the entry count exceeds LoopCount, so a count of 3 ends on
            /// the fourth entry. The winner sets XWinnerHoldBreath, and when Y wins it also
            /// reassigns the four arm-wake effects. A Daredevil or Blizzard winner gets
            /// AdrenalineRush. Both winner and loser end with StageComplete.
            /// </summary>
            void LoopCallback(StateMachineClient smc, InteractionInstance.LoopData data)
            {
                if (mActorLoopCount <= LoopCount)
                {
                    return;
                }
                if (IsWinner)
                {
                    if (IsX)
                    {
                        SetParameter("XWinnerHoldBreath", true);
                    }
                    else
                    {
                        // In the Y sim's interaction, Actor is the Y sim and Target is the X sim.
                        // The X effects therefore come from Target's posture and the Y effects
                        // from Actor's.
                        SwimmingInPool winnerPosture = Actor.Posture as SwimmingInPool;
                        SwimmingInPool loserPosture = Target.Posture as SwimmingInPool;
                        SetParameter("XWinnerHoldBreath", false);
                        SetEffectActor("poolSimWakeLUpperArmX", loserPosture.LeftArmEffect);
                        SetEffectActor("poolSimWakeRUpperArmX", loserPosture.RightArmEffect);
                        SetEffectActor("poolSimWakeLUpperArmY", winnerPosture.LeftArmEffect);
                        SetEffectActor("poolSimWakeRUpperArmY", winnerPosture.RightArmEffect);
                    }
                    if (Actor.TraitManager.HasElement(TraitNames.Daredevil) || Actor.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        Actor.BuffManager.AddElement(BuffNames.AdrenalineRush, Origin.FromWinningHoldBreathContest);
                    }
                }
                Actor.AddExitReason(ExitReason.StageComplete);
            }

            void Exited(StateMachineClient smc, IEvent evt)
            {
                Actor.AddExitReason(ExitReason.Finished);
            }

            /// <summary>
            /// Requests its hold state on the shared machine and loops until LoopCallback stops it.
            /// It then plays its exit state and waits up to 30 for the Finished reason that Exited
            /// adds. Game events and the winner's relationship change are applied only when the
            /// loop completed.
            /// </summary>
            protected override bool Run()
            {
                string simName = IsX ? "x" : "y";
                string holdState = IsX ? "Hold Breath X" : "Hold Breath Y";
                mCurrentStateMachine.AddPersistentStateEnteredEventHandler(holdState, ActorLoopCounter);
                mCurrentStateMachine.RequestState(false, simName, holdState);
                StandardEntry(false);
                if (Actor.HasTrait(TraitNames.Hydrophobic))
                {
                    BeginCommodityUpdate(CommodityKind.Fun, -1f);
                }
                BeginCommodityUpdates();
                bool completed = DoLoop(ExitReason.Default, LoopCallback, mCurrentStateMachine);
                // Clears any earlier Finished reason so the wait below returns only once this
                // sim's exit state is entered.
                Actor.RemoveExitReason(ExitReason.Finished);
                string exitState = "Exit " + (IsX ? "X" : "Y");
                mCurrentStateMachine.RequestState(false, simName, exitState);
                mCurrentStateMachine.AddOneShotStateEnteredEventHandler(exitState, Exited);
                Actor.WaitForExitReason(30f, ExitReason.Finished);
                EndCommodityUpdates(true);
                StandardExit(false, false);
                if (completed)
                {
                    EventTracker.SendEvent(EventTypeId.kGamePlayed, Actor, Target);
                    if (IsWinner)
                    {
                        Relationship relationship = Relationship.Get(Actor, Target, true);
                        // Only the winner's interaction updates the shared relationship, so the
                        // change of 50 is applied once per contest.
                        relationship.STC.Update(Actor, Target, CommodityTypes.Unknown5, 50f);
                        EventTracker.SendEvent(EventTypeId.kGameWon, Actor, Target);
                        EventTracker.SendEvent(EventTypeId.kGameLost, Target, Actor);
                        EventTracker.SendEvent(EventTypeId.kWonGameAgainstSim, Actor, Target);
                    }
                }
                Actor.LoopIdle();
                return completed;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, Sim, HoldBreath>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Actors/Sim/HoldBreathContest:InteractionName", new object[0]);
                }
            }
        }

        public class Splash : SocialInteraction
        {
            const string sLocalizationKey = "Gameplay/Pools/Pool/Splash";

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            static string LocalizeString(bool isFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// The target's splash reaction depends on whether the pair are on a date and on their
            /// short-term context. Outside a date, a non-positive or Ok context gives cry, angry or
            /// neutral according to the target's mood and traits. Otherwise the target laughs. Cry
            /// and angry also drain this interaction's Fun. Returns false only when the target does
            /// not join.
            /// </summary>
            protected override bool Run()
            {
                string splashInteractionName;
			    int randomInt;
			    float chanceCapInHoldBreathContest = 1.68f;
				SwimmingInPool posture;
				bool actorOfTargetIsDeepOceanSwimming = false;
				// Party names follow the hour of day like the definition's names, and each picks
				// the target-gendered B variant.
				if (((base.Actor.HasTrait(TraitNames.PartyAnimal) || base.Actor.BuffManager.HasElement(BuffNames.Blizzard)) 
					&& Party.IsInvolvedInAnyTypeOfParty(base.Actor)))
				{
                    randomInt = (int)SimClock.HoursPassedOfDay % 3;
                    switch(randomInt)
                    {
                        case 0:
                            splashInteractionName = (LocalizeString(base.Target.IsFemale, "EpicInteractionNameB"));
                            break;
                        case 1:
                            splashInteractionName = (LocalizeString(base.Target.IsFemale, "RockingInteractionNameB"));
                            break;
                        default:
                            splashInteractionName = (LocalizeString(base.Target.IsFemale, "AwesomeInteractionNameB"));
                            break;
                    }
				}
				else
				{
                    splashInteractionName = (Localization.LocalizeString(base.Target.IsFemale, "Gameplay/Actors/Sim/BeSplashed:InteractionName"));
                }
                posture = (base.Target.Posture as SwimmingInPool);
				if (posture != null)
                {
                    // A target swimming in an ocean makes the receiver definition add ocean route
                    // permission.
                    if (posture.ContainerIsOcean)
                    {
                        actorOfTargetIsDeepOceanSwimming = true;
                    }
                }
				if (BeginSocialInteraction(new PoolSocialInteractionB.Definition(splashInteractionName,
                    actorOfTargetIsDeepOceanSwimming), true, chanceCapInHoldBreathContest, false))
                {
                    base.StandardEntry();
                    StateMachineClient stateMachine = StateMachineClient.Acquire(base.Actor, "PoolSocial");
                    if (stateMachine != null)
                    {
                        mCurrentStateMachine = stateMachine;
                        stateMachine.SetActor("x", base.Actor);
                        stateMachine.SetActor("y", base.Target);
                        bool flag = OccultMermaid.IsMatureMermaidAndWearingTail(base.Actor);
                        bool flag2 = OccultMermaid.IsMatureMermaidAndWearingTail(base.Target);
                        stateMachine.SetParameter("isXMermaid", flag);
                        stateMachine.SetParameter("isYMermaid", flag2);
                        stateMachine.EnterState("x", "Enter");
                        stateMachine.EnterState("y", "Enter");
                        Relationship relation = Relationship.Get(base.Actor, base.Target, true);
                        STCData stcdata = STCData.Get(relation.STC.CurrentSTC);
						GroupingSituation situation = base.Actor.GetSituationOfType<GroupingSituation>();
                        bool inDate = false;
                        if (situation != null)
                        {
                            // Counts as a date only when the actor's grouping situation is
                            // romantic and the actor's date is this target.
                            inDate = situation.RomanticGrouping && situation.IsSimInDate(Actor, out Sim datee) && datee == Target;
                        }
                        if (!inDate && (!(stcdata.IsPositive) || relation.STC.CurrentSTC == ShortTermContextTypes.Ok))
                        {
                            // Sad, depressed, Loser and Hydrophobic are checked before the angry
                            // set, so a sad hothead cries rather than getting angry.
                            if (MoodFlavor.Sad == base.Target.MoodManager.MoodFlavor 
                                || MoodFlavor.Depressed == base.Target.MoodManager.MoodFlavor 
                                || base.Target.TraitManager.HasElement(TraitNames.Loser)
                                || base.Target.TraitManager.HasElement(TraitNames.Hydrophobic))
                            {
                                stateMachine.SetParameter("SplashReaction", "cry");
                                base.BeginCommodityUpdate(CommodityKind.Fun, -1f);
                            }
                            else if (MoodFlavor.Angry == base.Target.MoodManager.MoodFlavor 
                                || MoodFlavor.Furious == base.Target.MoodManager.MoodFlavor 
                                || base.Target.TraitManager.HasElement(TraitNames.Grumpy) 
                                || base.Target.TraitManager.HasElement(TraitNames.MeanSpirited) 
                                || base.Target.TraitManager.HasElement(TraitNames.Snob) 
                                || base.Target.TraitManager.HasElement(TraitNames.Diva)
                                || base.Target.TraitManager.HasElement(TraitNames.HotHeaded))
                            {
                                stateMachine.SetParameter("SplashReaction", "angry");
                                base.BeginCommodityUpdate(CommodityKind.Fun, -1f);
                            }
                            else
                            {
                                stateMachine.SetParameter("SplashReaction", "neutral");
                            }
                            relation.STC.Update(Actor, Target, CommodityTypes.Unknown4, 50f);
                        }
                        else
                        {
                            stateMachine.SetParameter("SplashReaction", "laugh");
                            relation.STC.Update(Actor, Target, CommodityTypes.Unknown5, 50f);
                        }
                        base.BeginCommodityUpdates();
                        base.Actor.LoopIdle();
                        // X is requested without waiting and Y with waiting, so both animate
                        // together and the call returns after Y's splash.
                        stateMachine.RequestState(false, "x", "Splash");
                        stateMachine.RequestState(true, "y", "Splash");
                        base.FinishLinkedInteraction();
                    }
                    base.EndCommodityUpdates(true);
                    base.StandardExit();
                    WaitForSyncComplete();
                    return true;
                }
                base.BeginCommodityUpdates();
                base.EndCommodityUpdates(false);

                return false; 
            }
            public static readonly InteractionDefinition Singleton = new Definition();
            sealed class Definition : InteractionDefinition<Sim, Sim, Splash>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    if (actor.HasTrait(TraitNames.PartyAnimal) || actor.BuffManager.HasElement(BuffNames.Blizzard))
                    {
                        if (Party.IsInvolvedInAnyTypeOfParty(actor))
                        {
                            int ramdomInt = (int)SimClock.HoursPassedOfDay % 3;
                            switch (ramdomInt)
                            {
                                case 0:
                                    return LocalizeString("AwesomeInteractionName", new object[0]);
                                case 1:
                                    return LocalizeString("RagingInteractionName", new object[0]);
                                default:
                                    return LocalizeString("EpicInteractionName", new object[0]);
                            }
                        }
                    }
                    return base.GetInteractionName(actor, target, iop);
                }
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Splash has no mermaid exclusion. It uses only the shared pool-social checks.
                    return PoolSocialInteractionTest(a, target);
                }
            }
        }
        #region ReactToSkinnyDipper
        public class ReactToSkinnyDipper : Interaction<Sim, Sim>
        {
            const string sLocalizationKey = "Gameplay/Actors/Sim/ReactToSkinnyDipper";
            public bool IsPositive;
            public bool ShouldJoin;
            public GameObject DippingObject;
            public InteractionDefinition SkinnyDipInteraction;

            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            /// <summary>
            /// Already skinny dipping forces a positive reaction. An actor who cannot react at
            /// autonomy level three, or whose outfit cannot go nude, never joins. An actor in a
            /// skinny-dipping posture delegates the reaction to that posture and stops. Otherwise
            /// the actor faces the dipper, shows a like or dislike balloon and plays the reaction.
            /// If still joining, the actor then queues the skinny-dip interaction on the dipping
            /// object.
            /// </summary>
            protected override bool Run()
            {
                if (Actor.IsSkinnyDipping())
                {
                    IsPositive = true;
                }
                if (!Actor.CanReact(AutonomyLevel.Three))
                {
                    ShouldJoin = false;
                }
                GreyedOutTooltipCallback greyedOutTooltipCallback = null;
                if(!SimOutfitSupportsSkinnyDipping(Actor, ref greyedOutTooltipCallback))
                {
                    ShouldJoin = false;
                }
                ISkinnyDippingPosture posture = Actor.Posture as ISkinnyDippingPosture;
                if (posture != null)
                {
                    if(IsPositive)
                    {
                        posture.PlayPositiveReaction(ShouldJoin);
                    }
                    else
                    {
                        posture.PlayNegitiveReaction();
                    }
                    return true;
                }
                ReactionTypes reactionType = ReactionTypes.SkinnyDipReactNegative;
                if (IsPositive)
                {
                    reactionType = ReactionTypes.SkinnyDipReactPositive;
                }
                if(Target !=  null)
                {
                    Actor.RouteTurnToFace(Target.Position);
                    ThoughtBalloonManager.BalloonData balloon = new ThoughtBalloonManager.BalloonData(Target.GetThumbnailKey());
                    balloon.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                    balloon.LowAxis = (IsPositive ? ThoughtBalloonAxis.kLike : ThoughtBalloonAxis.kDislike);
                    Actor.ThoughtBalloonManager.ShowBalloon(balloon);
                }
                Actor.PlayReaction(reactionType, ReactionSpeed.ImmediateWithoutOverlay);
                if (ShouldJoin && SkinnyDipInteraction !=null)
                {
                    InteractionInstance skinnyDipInteraction = SkinnyDipInteraction.CreateInstance(DippingObject, 
						Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true); 
                    Actor.InteractionQueue.PushAsContinuation(skinnyDipInteraction, true);
                }
                return true;
            }
            public static readonly InteractionDefinition Singleton = new Definition();

            sealed class Definition : InteractionDefinition<Sim, Sim, ReactToSkinnyDipper>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
        #endregion

        //This class class is dealing with the hole swimming location building by
        //Changing its state whenever the player wants (Chlorination and Dechlorination)
        internal sealed class ToggleChlorine : ImmediateInteraction<Sim, IGameObject>
        {
            const string sLocalizationKey = "Gameplay/Pools/Pool/ToggleChlorine";

            /// <summary>
            /// The clicked point, used to find the pool when the target is terrain rather than a
            /// Pool.
            /// </summary>
            private GameObjectHit mHit = GameObjectHit.NoHit;
			
            static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }
            public override InteractionInstanceParameters GetInteractionParameters()
            {
                // Passes the stored hit back so a re-created instance keeps the original click
                // point.
                return new InteractionInstanceParameters(InteractionObjectPair, InstanceActor, GetPriority(), false, false, mHit);
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                // The hit is taken from the parameters only on the first Init, so later inits do
                // not overwrite it.
                if (mHit == GameObjectHit.NoHit)
                {
                    mHit = parameters.Hit;
                }
            }

            /// <summary>
            /// Flips the flag on the targeted pool, or on the pool under the clicked point for
            /// terrain targets. It returns true even when no pool is found, in which case nothing
            /// changes.
            /// </summary>
            protected override bool Run()
            {
                Pool pool = null;
                if (Target is Pool)
                {
                    pool = Target as Pool;
                }
                else
                {
                    pool = Pool.GetPoolNearestPoint(mHit.mPoint);
                }
                if (pool != null)
                {
                    pool.mIsChlorinated = !pool.mIsChlorinated;
                }
                return true;
            }

            [DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, ToggleChlorine>, IResortManagementInteraction
            {
                /// <summary>
                /// Terrain always passes here; the parameter-based Test then checks it further. A
                /// Pool passes only on a controllable swimming-pool commercial lot and only if it
                /// is not an IBuildableFountain.
                /// </summary>
                protected override bool Test(Sim actor, IGameObject target, bool isAutonomous,
                                             ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target is Terrain)
                    {
                        return true;
                    }
                    Pool pool = target as Pool;
                    if (pool != null)
                    {
                        Lot lotCurrent = pool.LotCurrent;
                        if (lotCurrent.CommercialLotSubType == CommercialLotSubType.kEP13_Swimming_Pool && 
                                lotCurrent.IsControllable && !(pool is IBuildableFountain))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                /// <summary>
                /// For non-Pool targets that pass the base test, the click must be on terrain or
                /// inside a pool. A pool must be found under the point, and its lot must be a
                /// controllable swimming-pool commercial lot. The result then depends only on the
                /// hit type not being ForSale.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters,
                                                           ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult interactionTestResult = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (interactionTestResult == InteractionTestResult.Pass && !(parameters.Target is Pool))
                    {
                        GameObjectHit hit = parameters.Hit;
                        if (hit.mType == GameObjectHitType.Terrain || World.IsInPool(hit.mPoint))
                        {
                            Pool pool = Pool.GetPoolNearestPoint(parameters.Hit.mPoint);
                            if (pool != null)
                            {
                                Lot lotCurrent = pool.LotCurrent;
                                if (lotCurrent.CommercialLotSubType == CommercialLotSubType.kEP13_Swimming_Pool && lotCurrent.IsControllable)
                                {
                                    return InteractionDefinitionUtilities.FromBool(hit.mType != GameObjectHitType.ForSale);
                                }
                            }
                        }
                        return InteractionDefinitionUtilities.FromBool(false);
                    }
                    return interactionTestResult;
                }

                /// <summary>
                /// Shows the price of the state being switched to, rounded up. A three-lane
                /// unchlorinated pool offers chlorination at ceil(3.75) = 4. Non-Pool targets get
                /// an empty name.
                /// </summary>
                protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
                {
                    Pool pool = target as Pool;
                    if (pool != null)
                    {
                        if (!pool.mIsChlorinated)
                        {
                            return LocalizeString("ChlorinateInteractionName", new object[]
                            {
                                (float)Math.Ceiling(pool.ChlorinatedCost)
                            });
                        }
                        return LocalizeString("DeChlorinateInteractionName", new object[]
                        {
                            (float) Math.Ceiling(pool.UnchlorinatedCost)
                        });
                    }
                    return string.Empty;
                }

                /// <summary>
                /// Object hits on anything but terrain use the base naming. Otherwise the name
                /// comes from the pool under the clicked point.
                /// </summary>
                public override string GetInteractionName(ref InteractionInstanceParameters parameters)
                {
                    if (parameters.Hit.mType == GameObjectHitType.Object && !(parameters.Target is Terrain))
                    {
                        return base.GetInteractionName(ref parameters);
                    }
                    Pool pool = Pool.GetPoolNearestPoint(parameters.Hit.mPoint);
                    if (!pool.mIsChlorinated)
                    {
                        return LocalizeString("ChlorinateInteractionName", new object[]
                        {
                            (float) Math.Ceiling(pool.ChlorinatedCost)
                        });
                    }
                    return LocalizeString("DeChlorinateInteractionName", new object[]
                    {
                        (float) Math.Ceiling(pool.UnchlorinatedCost)
                    });
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        public class ShowPoolRoutingSlotNamePair : ImmediateInteraction<Sim, Terrain>
        {
            [DoesntRequireTuning]
            sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, ShowPoolRoutingSlotNamePair>
            {
                protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair iop)
                {
                    return "DEBUG: Show Pool Routing Slot Name";
                }

                protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltip)
                {
                    return true;
                }

                /// <summary>
                /// After the base test passes, only terrain hits are accepted. Anything else
                /// reports Gen_BadTerrainType.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (InteractionDefinitionUtilities.IsPass(result))
                    {
                        if (parameters.Hit.mType == GameObjectHitType.Terrain)
                        {
                            return InteractionTestResult.Pass;
                        }
                        return InteractionTestResult.Gen_BadTerrainType;
                    }
                    return result;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected Vector3 mHitPos;

            public override bool Test()
            {
                return true;
            }

            public override void Init(ref InteractionInstanceParameters parameters)
            {
                base.Init(ref parameters);
                // Stores the clicked point for Run.
                mHitPos = parameters.Hit.mPoint;
            }

            /// <summary>
            /// Finds the pool under the clicked point and its nearest routing slot and that slot's
            /// pair. It draws them as red and black circles of radius 0.1 for 5 and shows their
            /// names and positions in a notification. It does nothing when there is no pool or the
            /// portal component is not a PoolPortalComponent, and it always returns true.
            /// </summary>
            protected override bool Run()
            {
                Pool pool = Pool.GetPoolNearestPoint(mHitPos);
                if (pool != null)
                {
                    PoolPortalComponent component = pool.PortalComponent as PoolPortalComponent;
                    if (component != null)
                    {
                        Slot nearestRoutingSlot = pool.GetNearestRoutingSlot(mHitPos);
                        Slot pairedSlot = component.GetPairedSlot(nearestRoutingSlot);
                        string message = "Nearest Slot (Red): " + component.DebugGetNameOfSlot(nearestRoutingSlot) + " " +
                                         pool.GetPositionOfSlot(nearestRoutingSlot) + 
										 "\nPaired Slot (Black): " + component.DebugGetNameOfSlot(pairedSlot) + " " +
                                         pool.GetPositionOfSlot(pairedSlot);
                        DebugDraw.DrawCircleTimed(pool.GetPositionOfSlot(nearestRoutingSlot), 0.1f, Color.Preset.Red, 5f);
                        DebugDraw.DrawCircleTimed(pool.GetPositionOfSlot(pairedSlot), 0.1f, Color.Black, 5f);
                        StyledNotification.Format format = new StyledNotification.Format(message, Actor.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                        StyledNotification.Show(format);
                    }
                }
                return true;
            }
        }
        #endregion
    }
}
