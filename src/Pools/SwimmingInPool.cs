using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using static Sims3.Gameplay.Core.Terrain;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using static Sims3.Gameplay.Objects.Vehicles.Boat;
using Sims3.Gameplay.Scuba;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Pools
{
    /// <summary>
    /// Exists in a Pool.ISwimLocation. Is created when a sim is idling and is not on a slide.
    /// Contains a vector of Sim commands.
    /// </summary>
    public class SwimmingInPool : Posture, ISkinnyDippingPosture, IWaterPosture
    {
        #region Cheat Tunables
        [Tunable]
        [TunableComment("Range: Positive floats.  Description:  The time in Sim days it takes a Sim to reach full cardio shape from the fully fat shape while swimming in the pool.")]
        private static float kDaysToReachCardioShape = 0.1f;

        [TunableComment("Range: Positive floats.  Description:  The skill points gained per Sim minute while swimming in the pool.")]
        [Tunable]
        public static float kSkillGainRatePerMinute = 10;

        [Tunable]
        [TunableComment("Range: Positive floats.  Description:  The time in Sim hours after the Sim receives the fatigued buff after which the Sim will die while swimming.")]
        private static float kSwimFatiguedDeathTimeInHours = 12;

        [Tunable]
        [TunableComment("Description:  Number of minutes a sim has to be swimming before satisfying the Go Swimming dream")]
        public static float kMinumumMinutesToSatisfySwimming = 30;

        [TunableComment("How much hygiene does PlantSim recover per Sim minute")]
        [Tunable]
        public static float kPlantSimHygieneRecoverRate = 5;

        [Tunable]
        [TunableComment("Range: Positive ints.  Description:  The time in sim minutes for a boat driver to wait for all passenger sims to " +
            "get out before just abandoning the boat in the water. Triggered when driver exits swimming posture.")]
        private static int kWaitTimeForBoatDriverToWaitForBoatOnOceanExit = 20;

        #endregion

        #region Attributes

        public VisualEffect LeftArmEffect
        {
            get { return mLeftArmEffect; }
        }

        public VisualEffect RightArmEffect
        {
            get { return mRightArmEffect; }
        }

        public BoatOwnable LastBoat
        {
            get 
            {
                if (mLastBoatId == ObjectGuid.InvalidObjectGuid)
                    return null;

                return Simulator.GetProxy(mLastBoatId) as BoatOwnable;             
            }
            set 
            {
                mLastBoatId = (value == null) ? ObjectGuid.InvalidObjectGuid : value.ObjectId;            
            }
        }

        public bool ContainerIsOcean
        {
            get { return (mContainer is Ocean || mContainer is WorldPondHelper); }
        }

        public ISwimLocation ContainerPool
        {
            get { return mContainer; }
            set { mContainer = value; }
        }

        public ulong SwimmingBuddyID
        {
            get { return mBuddyID; }
        }

        public bool UsedShortEntryAnimation
        {
            get { return mUsedShortEntryAnimation; }
            set { mUsedShortEntryAnimation = value; }
        }

        public bool ExitingPosture;

        bool mFirstIdle = true;

        Sim mSim = null;
        ulong mBuddyID;

        bool mIsSkinnyDipping = false;

        ISwimLocation mContainer = null;

        // Do NOT touch mLastBoatId outside of the LastBoat property. 
        private ObjectGuid mLastBoatId = ObjectGuid.InvalidObjectGuid;

        public ulong LotIdToReturnTo = 0;
        // Did we use the shortened entry? Have to save this, because if we are not serialized in here, we'll redo this logic.
        // Hence, gets set elsewhere, interaction
        public bool mUsedShortEntryAnimation = false;
        public bool mIsMermaidDivingDeficiencyBeingSatisfied = false;

        public bool mRescued = false;
        public bool mLeaveMermaidTailOnWhenExiting = false;

        // We can turn off the ability to functionally ever have a Mermaid's tail (used for GoHere's that enter and exit the pool like AntiLifeguardNemesis).
        public bool mMermaidTailDisabled = false;

        bool mSwimUpdatesActive = false;

        VisualEffect mLeftArmEffect;
        VisualEffect mRightArmEffect;

        AlarmHandle mSwimAroundAlarm;

        #endregion

        #region Constructors
        private SwimmingInPool()
        {
            // Serialization only.
        }

        public SwimmingInPool(ISwimLocation container, Sim sim)
            : base(null)
        {
            mSim = sim;
            mContainer = container;

            // An ocean swimmer starts its wake effects and swim-around alarm right away and joins
            // the use list here. Pool swimmers wait for InitPosture.
            if (ContainerIsOcean)
            {
                mLeftArmEffect = VisualEffect.Create("ep8WaterSimWakeL");
                mLeftArmEffect.ParentTo(mSim, Sim.FXJoints.LeftUpperArm);
                mLeftArmEffect.Start();

                mRightArmEffect = VisualEffect.Create("ep8WaterSimWakeR");
                mRightArmEffect.ParentTo(mSim, Sim.FXJoints.RightUpperArm);
                mRightArmEffect.Start();

                // The alarm fires every kMinumumMinutesToSatisfySwimming minutes (30 by default).
                // Each firing sends the swimming event and may move dogs.
                mSwimAroundAlarm = mSim.AddAlarmRepeating(kMinumumMinutesToSatisfySwimming, TimeUnit.Minutes, new AlarmTimerCallback(SwimAroundCallback),
                    kMinumumMinutesToSatisfySwimming, TimeUnit.Minutes, "SwimmingInPool: SwimAround", AlarmType.AlwaysPersisted);

                if (!container.IsActorUsingMe(sim))
                {
                    container.AddToUseList(sim);
                }
            }
            else
            {                
                string poolSimWakeLeftFXName = "poolsimwake";
                string poolSimWakeRightFXName = "poolsimwake";
                switch (mSim.SimDescription.Species)
                {
                    case CASAgeGenderFlags.Dog:
                        poolSimWakeLeftFXName = "ep5PoolDogWake";
                        // Dogs have one wake effect only. The right-side name is left empty for
                        // them.
                        poolSimWakeRightFXName = String.Empty;
                        break;
                    case CASAgeGenderFlags.LittleDog:
                        poolSimWakeLeftFXName = "ep5PoolDogWakeSmall";
                        poolSimWakeRightFXName = String.Empty;
                        break;
                }
                mLeftArmEffect = VisualEffect.Create(poolSimWakeLeftFXName);
                mRightArmEffect = VisualEffect.Create(poolSimWakeRightFXName);
            }
        }

        /// <summary>
        /// Used either if we are a Sim swimming by ourselves (buddyID = 0)
        /// or if we are being followed (buddyID is the other sims sim description ID)
        /// </summary>
        public SwimmingInPool(Pool container, Sim sim, ulong buddyID)
            : this((ISwimLocation)container, sim)
        {
            mBuddyID = buddyID;
        }

        #endregion

        public override void OnSimDestroy()
        {
            KillEffects(VisualEffect.TransitionType.HardTransition);
            base.OnSimDestroy();
        }

        public override void OnSimDisposed()
        {
            KillEffects(VisualEffect.TransitionType.HardTransition);
            base.OnSimDisposed();
        }

        /// <summary>
        /// This is a hacky function. Be careful! Can stop following allowing for lots of interactions
        /// to execute before the buddy exits the pool. Currently used by BreathHold.cs
        /// </summary>
        public static void TellBuddyToFollowOutOfPool(ulong buddyID)
        {
            // Does nothing unless the buddy exists, is instantiated and is swimming. Cancelling
            // the posture does not wait for the buddy to get out.
            SimDescription sd = SimDescription.Find(buddyID);
            if (sd != null)
            {
                Sim buddySim = sd.CreatedSim;
                if (buddySim != null)
                {
                    if (buddySim.Posture is SwimmingInPool)
                    {
                        buddySim.Posture.CancelPosture(buddySim);
                    }
                }
            }
        }

        public void StartSwimmingUpdates(bool forceRequestWalkStyle)
        {
            // A guard so that trait buffs, cardio, skill gain and the alarm are not stacked when
            // this is called more than once. StopSwimmingUpdates clears the flag.
            if (mSwimUpdatesActive)
            {
                return;
            }

            // In the ocean the swim walk style is requested only when forced. In a pool it is
            // always requested.
            if (forceRequestWalkStyle || !ContainerIsOcean)
            {
                mSim.RequestWalkStyle(Sim.WalkStyle.SwimInPool);
            }

            mSim.BuffManager.RemoveElement(BuffNames.MosquitoDefense);

            if (mSim.IsHuman)
            {
                if (mSim.TraitManager.HasElement(TraitNames.LovesToSwim))
                {
                    mSim.BuffManager.AddElement(BuffNames.WonderfulWater, Origin.FromSwimming);
                }

                // kDaysToReachCardioShape is the number of Sim days needed to go from the fully
                // fat shape to full cardio shape. ResetShapeDelta in StopSwimmingUpdates undoes
                // it.
                mSim.AddCardioDelta(kDaysToReachCardioShape);

                // Jogging athletic gain is paused so it does not stack with the swim skill gain.
                // StopSwimmingUpdates resumes it.
                if (mSim.CurrentInteraction is JogHere)
                {
                    mSim.CurrentInteraction.EndCommodityUpdate(CommodityKind.SkillAthletic, true);
                }

                mSim.SkillManager.StartSkillGain(SkillNames.Athletic, kSkillGainRatePerMinute);

                // add this here as the fatigued buff may come and go at any time
                SetDrowningDeathTimerOnFatiguedBuff(mSim.BuffManager.GetElement(BuffNames.Fatigued));

                if (mSim.HasTrait(TraitNames.Hydrophobic))
                {
                    mSim.BuffManager.AddElementPaused(BuffNames.Hydrophobic, Origin.FromSwimming);
                }

                if (mSim.SimDescription.IsMummy)
                {
                    mSim.BuffManager.AddElementPaused(BuffNames.Soaked, Origin.FromSwimming);
                }

                if (mSim.BuffManager.HasElement(BuffNames.Exhausted) == true)
                {
                    // An exhausted swimmer has fatigue forced to its minimum of -100.
                    mSim.Motives.SetValue(CommodityKind.Fatigue, -100);
                }

                if (mSim.HasTrait(TraitNames.Inappropriate) && mContainer != null)
                {
                    mContainer.PeeInPool(mSim);
                }

                if (mSim.SimDescription.IsFrankenstein)
                {
                    mSim.Motives.SetValue(CommodityKind.Energy, OccultFrankenstein.kEnergyWhenInPool);
                    // Get out there and freak out the people.
                    OccultFrankenstein.PushFrankensteinShortOut(mSim);
                }

                if (mIsSkinnyDipping)
                {
                    if (!mSim.HasTrait(TraitNames.Hydrophobic))
                    {
                        mSim.BuffManager.AddElementPaused(BuffNames.Exhilarated, Origin.FromSkinnyDipping);
                    }
                }

                if (ContainerIsOcean)
                {
                    if (SeasonsManager.Enabled)
                    {
                        if (SeasonsManager.CurrentSeason == Season.Winter)
                        {
                            mSim.BuffManager.AddElementPaused(BuffNames.PolarBearClub, Origin.FromSwimmingInTheOcean);
                        }
                    }
                }

                // Mermaid specific updates.
                if (mSim.SimDescription.IsMatureMermaid)
                {
                    // Sim's who CANCEL swimming can get slammed to the floor (by stretch) and "sweep" answer the call.  This happens for Picking up litter and catching fireflies in
                    // particular.  Tail comes off mid interaction and we end up in a bad state.  So always have the tail on whenever possible.
                    IfMermaidPutOnTailWithSpin();

                    if (ContainerIsOcean)
                    {
                        // The flag records that the diving deficiency was satisfied on entry, so
                        // StopSwimmingUpdates satisfies it again on exit. Pools never satisfy it.
                        mIsMermaidDivingDeficiencyBeingSatisfied = true;
                        OccultMermaid.SatsifyDivingDeficiency(mSim);
                    }
                    else
                    {
                        mIsMermaidDivingDeficiencyBeingSatisfied = false;
                    }
                }
            }
            else
            {
                if (mSim.HasTrait(TraitNames.HydrophobicPet))
                {
                    mSim.BuffManager.AddElementPaused(BuffNames.Hydrophobic, Origin.FromSwimming);
                }
            }

            // Ocean swimmers already got this alarm in the constructor. The check also stops a
            // second repeating alarm from being added after a restart.
            if (mSwimAroundAlarm == AlarmHandle.kInvalidHandle)
            {
                mSwimAroundAlarm = mSim.AddAlarmRepeating(kMinumumMinutesToSatisfySwimming, TimeUnit.Minutes, new AlarmTimerCallback(SwimAroundCallback),
                    kMinumumMinutesToSatisfySwimming, TimeUnit.Minutes, "SwimmingInPool: SwimAround", AlarmType.AlwaysPersisted);
            }

            if (mLeftArmEffect != null && !mLeftArmEffect.HasEffectStarted())
            {
                mLeftArmEffect.Start();
            }
            if (mRightArmEffect != null && !mRightArmEffect.HasEffectStarted())
            {
                mRightArmEffect.Start();
            }

            mSwimUpdatesActive = true;
        }

        private void InitPosture(bool yield)
        {
            if (mSim != null)
            {
                // Acquiring the state machine, setting its actor and effects, and entering "Enter"
                // must happen before Idle requests "Pool Idle".
                CurrentStateMachine = StateMachineClient.Acquire(mSim.ObjectId, "PoolGetInOut", AnimationPriority.kAPNormal, yield);
                Pool.SetInterestsForStateMachine(CurrentStateMachine);

                if (Container != null)
                {
                    if (!Container.IsActorUsingMe(mSim))
                    {
                        Container.AddToUseList(mSim);
                    }
                }
            }

            if (CurrentStateMachine != null)
            {
                Pool pool = (mContainer as Pool);
                CurrentStateMachine.SetParameter("IsChlorinated", (pool != null && pool.IsChlorinated));
                CurrentStateMachine.SetParameter("Rescued", mRescued);
                CurrentStateMachine.SetActor("x", mSim);

                // Set the FX.
                if (mLeftArmEffect != null)
                {
                    CurrentStateMachine.SetEffectActor("poolSimWakeLUpperArm", mLeftArmEffect);
                }
                if (mRightArmEffect != null)
                {
                    CurrentStateMachine.SetEffectActor("poolSimWakeRUpperArm", mRightArmEffect);
                }

                // Reads whether the tail is actually being worn, not only mermaid status, so the
                // animation never shows a tail that is not there.
                CurrentStateMachine.SetParameter("IsMermaid", OccultMermaid.IsMatureMermaidAndWearingTail(mSim));

                CurrentStateMachine.EnterState("x", "Enter");
            }

            mSim.Motives.CreateMotive(CommodityKind.SwimmingInPoolMotive);
            mSim.Motives.SetDecay(CommodityKind.Hygiene, false);

            StartSwimmingUpdates(false);
        }

        public override bool AllowsReactionOverlay()
        {
            return (true);
        }

        public override bool AllowsNormalSocials()
        {
            return(false);
        }

        public override bool AllowsRouting()
        {
            return(false);
        }

        public override bool PerformIdleLogic
        {
            get
            {
                return true;
            }
        }

        public override IGameObject Container
        {
            get
            {
                return mContainer;
            }
        }

        public override string Name
        {
            get 
            {
                return Localization.LocalizeString("Gameplay/Actors/Postures:SwimmingInPool");
            }
        }

        protected override void PopulateInteractions()
        {
            AddInteraction(Pool.Splash.Singleton, mSim);

            Pool pool = mContainer as Pool;
            if (pool != null)
            {
                AddInteraction(Pool.HoldBreathContest.Singleton, mSim);

                // Skinny dipping is decided from the outfit at this point. Only Pool containers
                // can set it, so the ocean never counts as skinny dipping.
                mIsSkinnyDipping = (mSim.CurrentOutfitCategory == OutfitCategories.Naked);

                // Only available if we have a hot tub.
                if (mIsSkinnyDipping && GameUtils.IsInstalled(ProductVersion.EP2))
                {
                    // Add the skinny dipper interactions
                    AddSocialInteraction(AskToJoinSkinnyDipping.Singleton);
                    pool.AddSkinnyDipper(mSim);
                }
            }
        }

        public override bool Satisfies(PreconditionOptions options, IGameObject target, CommodityKind requiredCheck)
        {
            if ((null == options) && (requiredCheck == CommodityKind.None))
            {
                // With no options and no required commodity, this reduces to whether the next
                // interaction can start while swimming.
                return (StandingSatisfaction(target) == 1);
            }

            return(base.Satisfies(options, target, requiredCheck));
        }

        public override float Satisfaction(CommodityKind condition, IGameObject target)
        {
            switch (condition)
            {
                case CommodityKind.Standing:
                    return(StandingSatisfaction(target));

                case CommodityKind.SwimmingInPool:
                    return(1);

                case CommodityKind.IsTarget:
                    if ((null == target) || (target == mSim) || (target == mContainer))
                    {
                        return(1);
                    }
                    return(0);
            }
            return(0);
        }

        private float StandingSatisfaction(IGameObject target)
        {
            // Vehicles can never be used from the water, so they are always 0.
            if (target is Vehicle)
            {
                return(0);
            }

            InteractionInstance interaction;
            // Interactions that target the Sim itself or an item in its inventory are allowed only
            // from the short list in SelfInteractionCanHappenInPool.
            if (NextInteractionIsSelfInteraction(out interaction))
            {
                if (SelfInteractionCanHappenInPool(interaction))
                {
                    return(1);
                }
                return(0);
            }

            if (interaction is ICannotStartInPool)
            {
                return(0);
            }

            Sim sim = target as Sim;
            // A target who is also swimming is never reachable this way and returns 0. Other
            // targets are allowed unless a skinny-dipping or SwimHere rule refuses them.
            if ((null == sim) || (!(sim.Posture is SwimmingInPool)))
            {
                if (mIsSkinnyDipping)
                {
                    if (CanInteractWhileSkinnyDipping(interaction))
                    {
                        return(1);
                    }
                    return(0);
                }

                // I don't like this logic being in here, but now that we can have different pools in multiple pools at once
                // this is a special case we're covering.  Basically - a sim Skinny Dippin' in pool A can walk out of pool A, and
                // then walk into pool B, and go skinny dippin' into that pool (without going back into pool A).
                SwimHere singleton = interaction as SwimHere;
                if (singleton != null)
                {
                    Pool pool = singleton.GetDestinationPool();

                    // Skinny dipping again into the same pool is refused. Skinny dipping into a
                    // different pool is allowed.
                    if (pool == ContainerPool && singleton.InteractionDefinition == SwimHere.SkinnyDipSingleton)
                        return 0;

                    // Any SwimHere toward a pool refuses from the ocean, which forces the Sim to
                    // exit first.
                    if (ContainerIsOcean && pool != null)
                        return 0;
                }

                return(1);
            }
            return(0);
        }

        private bool CanInteractWhileSkinnyDipping(InteractionInstance interaction)
        {
            if (interaction == null)
            {
                return true;
            }

            // Swimming to another pool is a valid interaction.
            SwimHere singleton = interaction as SwimHere;
            // A SwimHere whose destination is this same pool counts as staying in the water.
            if ((singleton != null) && (singleton.GetDestinationPool() == ContainerPool))
            {
                return true;
            }

            // These allow you to stop and handle being called to get out of the pool.
            if (interaction is SwimAround || interaction is PoolLadder.GetInPool || interaction is AskToJoinSkinnyDipping)
            {
                return true;
            }

            // There are several interactions that boil down to remain in the pool.
            foreach (InteractionObjectPair interactionObjectPair in Interactions)
            {
                if (interactionObjectPair.InteractionDefinition == interaction.InteractionDefinition)
                {
                    return true;
                }
            }

            return false;
        }

        private bool NextInteractionIsSelfInteraction(out InteractionInstance interaction)
        {
            interaction = mSim.InteractionQueue.GetHeadInteraction();
            if (interaction != null)
            {
                if (interaction.Target == mSim)
                {
                    return (true);
                }

                if (mSim.Inventory.Contains(interaction.Target))
                {
                    return (true);
                }
            }

            return (false);
        }

        private static bool SelfInteractionCanHappenInPool(InteractionInstance interaction)
        {
            return ((interaction is Urnstone.KillSim) ||
                    (interaction is Sim.DEBUG_KillSim) ||
                    (interaction is Sim.RouteToVIPRoom) ||
                    (interaction is SimRoutingComponent.BePushed));
        }

        public override InteractionInstance GetTransition(InteractionInstance interaction)
        {
            return base.GetTransition(interaction);
        }

        public override InteractionInstance GetStandingTransition()
        {
            InteractionInstance interaction = mSim.InteractionQueue.GetHeadInteraction();
            // A null return means no exit is needed, because the next interaction can run in the
            // water.
            if ((interaction == null) || (StandingSatisfaction(interaction.Target) > 0))
            {
                return(null);
            }

            // Abort it your swimming around, and then get a cancel exteral, and you have stretch in an exit event.
            if ((interaction is ScubaDive) && (mSim.HasExitReason(ExitReason.CancelExternal)))
            {
                return null;
            }

            if (mIsSkinnyDipping)
            {
                // Skinny dippers who take any action (attacked, drowning, eat, sleep, etc) will end up crying or sleeping in their skivvies.
                InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
                // Skinny dippers leave at High priority whatever the interaction asked for. The
                // exit is never player-cancellable.
                return GetOutOfPool.Singleton.CreateInstance(mContainer, mSim, priority, interaction.Autonomous, false);
            }

            return(GetOutOfPool.Singleton.CreateInstance(mContainer, mSim, interaction.GetPriority(), interaction.Autonomous, interaction.CancellableByPlayer));
        }

		public override ScriptPosture GetSacsPostureParameter()
		{
            return ScriptPosture.POOL_SWIM;
        }

        public override BridgeOrigin Idle()
        {
            base.Idle();
            return Idle(true);
        }
        public BridgeOrigin Idle(bool yield)
        {
            // The first call to Idle runs the deferred setup. The flag keeps that setup from
            // running again.
            if (mFirstIdle)
            {
                mFirstIdle = false;
                InitPosture(yield);
                mSim.Motives.CreateMotive(CommodityKind.KeepSwimming);
            }

            // KeepSwimming is dropped once fun is full. This lets autonomy pull the Sim out of the
            // water.
            if (mSim.Motives.IsMax(CommodityKind.Fun) && mSim.Motives.HasMotive(CommodityKind.KeepSwimming))
            {
                mSim.Motives.RemoveMotive(CommodityKind.KeepSwimming);
            }

            CurrentStateMachine.RequestState(yield, "x", "Pool Idle");
            return new BridgeOrigin(CurrentStateMachine, "x", new string[] { "InPool" }); 
        }

        public void SetDrowningDeathTimerOnFatiguedBuff(BuffInstance fatiguedBuff)
        {
            if (fatiguedBuff != null)
            {
                // Buff timeouts are counted in Sim minutes, so hours are multiplied by 60. The
                // default of 12 hours gives 720 minutes before the fatigued swimmer drowns.
                fatiguedBuff.mTimeoutCount = kSwimFatiguedDeathTimeInHours * 60f;
            }
        }

        /// <summary>
        /// If there is a fatigued buff, remember to clear this out before leaving the pool- otherwise the Sim will
        /// die even if not in the pool.
        /// </summary>
        public void ClearDrowningDeathTimerOnFatiguedBuff()
        {
            BuffInstance fatiguedBuff = mSim.BuffManager.GetElement(BuffNames.Fatigued);
            if (fatiguedBuff != null)
            {
                // this is the default value, not sure it actually matters
                fatiguedBuff.mTimeoutCount = -1;
            }
        }

        private void SwimAroundCallback()
        {
            if (mSim != null)
            {
                EventTracker.SendEvent(EventTypeId.kSwimming, mSim);

                // Only dog species act on this alarm. A dog in distress is sent out at critical
                // priority; otherwise it gets a hidden, autonomous swim-around.
                if (mSim.IsADogSpecies)
                {
                    InteractionInstance ii = null;

                    // Let dogz swim back to shore when it's time to go
                    if (mSim.Motives.InMotiveDistress)
                    {
                        ii = GetOutOfPool.Singleton.CreateInstance(mSim.Posture.Container, mSim,
                            new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false);
                    }
                    else
                    {
                        ii = DoggySwimAround.Singleton.CreateInstance(mSim.Posture.Container, mSim,
                            new InteractionPriority(InteractionPriorityLevel.Autonomous), true, true);
                        ii.Hidden = true;
                    }

                    // Adding after a duplicate check keeps repeated alarm firings from piling up
                    // identical swim interactions.
                    mSim.InteractionQueue.AddAfterCheckingForDuplicates(ii);
                }
            }
        }

        public override InteractionInstance GetCancelTransition()
        {
            InteractionInstance ii = GetOutOfPool.Singleton.CreateInstance(mContainer, mSim,
                mSim.InheritedPriority(), false, false);
            return ii;
        }

        public void StopSwimmingUpdates(bool isOKToYield)
        {
            mSim.Motives.RemoveMotive(CommodityKind.KeepSwimming);

            if (mSim.SimDescription.IsMatureMermaid)
            {
                if (mIsMermaidDivingDeficiencyBeingSatisfied)
                {
                    OccultMermaid.SatsifyDivingDeficiency(mSim);
                }

                if (OccultMermaid.IsCurrentlyWearingTailOutfit(mSim) && (mLeaveMermaidTailOnWhenExiting == false))
                {
                    // Only when yielding is allowed is the tail removed with the spin animation.
                    // Otherwise it comes off instantly.
                    if (isOKToYield)
                    {
                        IfMermaidTakeOffTailWithSpin();
                    }
                    else
                    {
                        OccultMermaid.TakeOffTailWithoutSpin(mSim);
                    }
                }
            }

            mSim.UnrequestWalkStyle(Sim.WalkStyle.SwimInPool);
            mSim.ResetShapeDelta();

            if (mSim.IsHuman)
            {
                mSim.BuffManager.RemoveElement(BuffNames.WonderfulWater);
                mSim.SkillManager.StopSkillGain(SkillNames.Athletic, kSkillGainRatePerMinute);

                if (mSim.CurrentInteraction is JogHere)
                {
                    mSim.CurrentInteraction.BeginCommodityUpdate(CommodityKind.SkillAthletic, 1.0f);
                }

                // remove this here as the fatigued buff may come and go at any time
                ClearDrowningDeathTimerOnFatiguedBuff();

                mSim.BuffManager.UnpauseBuff(BuffNames.Exhilarated);
                mSim.BuffManager.UnpauseBuff(BuffNames.PolarBearClub);

                if (mSim.SimDescription.IsMummy)
                {
                    mSim.BuffManager.UnpauseBuff(BuffNames.Soaked);
                }

                mSim.BuffManager.RemoveElement(BuffNames.Drowning);
            }
            else
            {
                mSim.BuffManager.AddElement(BuffNames.SoakedPet, Origin.FromBeingInPool);
            }

            // Unpaused for humans and pets alike, since both branches of StartSwimmingUpdates may
            // add it paused.
            mSim.BuffManager.UnpauseBuff(BuffNames.Hydrophobic);

            mSim.RemoveAlarm(mSwimAroundAlarm);
            mSwimAroundAlarm = AlarmHandle.kInvalidHandle;

            if (mLeftArmEffect != null)
            {
                mLeftArmEffect.Stop();
            }
            if (mRightArmEffect != null)
            {
                mRightArmEffect.Stop();
            }

            mSwimUpdatesActive = false;
        }

        public override void OnExitPosture()
        {
            base.OnExitPosture();

            ExitingPosture = true;

            if (Container != null)
            {
                if (Container.IsActorUsingMe(mSim))
                {
                    Container.RemoveFromUseList(mSim);
                }
            }

            // switch stats (do this after, as change energy is factoring in the posture motives, so if we leave and then re-enter, the
            // motive we are removing becomes relevant again.
            mSim.Motives.RemoveMotive(CommodityKind.SwimmingInPoolMotive);
            mSim.Motives.SetDecay(CommodityKind.Hygiene, true);

            // false means no yield: a mermaid tail comes off without the spin animation, because
            // exit cannot wait on animation.
            StopSwimmingUpdates(false);
            KillEffects(VisualEffect.TransitionType.SoftTransition);

            if (CurrentStateMachine != null)
            {
                CurrentStateMachine.Dispose();
                CurrentStateMachine = null;
            }

            // mIsSkinnyDipping is set only when the container is a Pool, but the container may
            // already be null here.
            if (mIsSkinnyDipping)
            {
                // The posture can be queued for exit before the container is set to null.
                Pool pool = ContainerPool as Pool;
                if (pool != null)
                {
                    pool.RemoveSkinnyDipper(mSim);
                }
            }

            ActiveTopic.AddToSim(mSim, "Just Been Swimming");

            // Let's see if this Sim had a boat and handle whether the boat is still in the ocean.
            if (Container is Ocean)
            {
                // Only ocean containers can hold boats. A Sim with no reserved boat can only be a
                // passenger, so passenger cleanup follows.
                BoatOwnable sBoat = mSim.GetReservedBoat() as BoatOwnable;
                if (sBoat == null)
                {
                    // we did not have a reserved boat, so we know the player was still sitting on it - but it may have been picked up in the mean time so make sure
                    if (LastBoat != null)
                    {
                        BoardBoat boardInteraction = mSim.CurrentInteraction as BoardBoat;
                        // A Sim already boarding the last boat is not removed as a passenger.
                        // Otherwise the boat would drop a Sim who is about to sit in it.
                        if (boardInteraction == null || boardInteraction.Target != LastBoat)
                        {
                            // the reason to go in here is that we left the water without a boat
                            //...a driver would have a boat still in some way, except when driving is part of an interaction and the sim
                            // has aborted that for some reason - then he has no reserved boat anymore
                            LastBoat.TryRemoveSimAsPassengerInTheWater(mSim.SimDescription.SimDescriptionId);
                        }
                    }
                }
                else
                {
                    // this because there are situations when a driver gets an interactionm and swims away from the boat and drops out of posture he would reserve again when he exits the posture
                    // even if he has been or is about to get out of the boat....(launch interaction is an example, where the outcome also depends on the exit Reason!)
                    if (sBoat.Driver != mSim && sBoat.DriverInTheWaterSimId == mSim.SimDescription.SimDescriptionId)
                    {
                        // only the Driver may be in the water and not be in the broad sense in the boat, so no need for any other checks
                        BoardBoat boardInteraction = mSim.CurrentInteraction as BoardBoat;
                        if (boardInteraction == null || boardInteraction.Target != sBoat)
                        {
                        bool parked = true;
                        if (sBoat is BoatMultipleOccupancy)
                        {
                            // for multiple occupancy boats, use the park function that requires all passengers to be removed.
                            // so all passengers must be forced to get out of the boat, and the driver must wait for that to happen
                            foreach (Sim passenger in sBoat.Passengers)
                            {
                                // Each passenger gets a CriticalNPCBehavior get-out-into-water
                                // interaction queued next. The loop below then polls until the
                                // boat empties.
                                GetOutOfBoat getOutOfBoat = GetOutOfBoat.GetOutIntoWaterSingleton.CreateInstance(sBoat, passenger,
                                    new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false) as GetOutOfBoat;
                                passenger.InteractionQueue.AddNext(getOutOfBoat);
                            }
                            int iWaitTimeForDriverToWaitForBoat = kWaitTimeForBoatDriverToWaitForBoatOnOceanExit;

                            // Checked once before the loop, so a boat with no passengers is parked
                            // without sleeping at all.
                            parked = (sBoat.Passengers.Length == 0);

                            // Waits at most kWaitTimeForBoatDriverToWaitForBoatOnOceanExit passes,
                            // sleeping 30 ticks after each check. With the default of 20 that is
                            // up to 20 checks before giving up on the passengers.
                            while (!parked && iWaitTimeForDriverToWaitForBoat > 0)
                            {
                                parked = (sBoat.Passengers.Length == 0);
                                iWaitTimeForDriverToWaitForBoat--;
                                Simulator.Sleep(30u);
                            }
                        }

                        if (parked == true)
                        {
                            // Single-occupancy boats skip the wait and are always parked here,
                            // because parked starts out true.
                            sBoat.Park(mSim.LotHome, mSim); // this assumes the boat is and will be empty now, as described by the surrounding ifs
                        }
                        else
                        {
                            // If passengers are still aboard when the wait runs out, the boat is
                            // not parked. Clearing the in-water driver and passenger records
                            // leaves it abandoned in the water.
                            sBoat.DriverInTheWaterSimId = 0;
                            sBoat.PassengersInTheWater = null;
                        }
                    }
                }
            }
        }
        }

        /// <summary>
        /// The wake effects are disposed and set to null, so they cannot be restarted later.
        /// StartSwimmingUpdates skips them when they are null.
        /// </summary>
        private void KillEffects(VisualEffect.TransitionType transitionType)
        {
            if (mLeftArmEffect != null)
            {
                mLeftArmEffect.Stop(transitionType);
                mLeftArmEffect.Dispose();
                mLeftArmEffect = null;
            }

            if (mRightArmEffect != null)
            {
                mRightArmEffect.Stop(transitionType);
                mRightArmEffect.Dispose();
                mRightArmEffect = null;
            }
        }

        public override Posture OnReset(IGameObject objectBeingReset)
        {
            KillEffects(VisualEffect.TransitionType.SoftTransition);

            if (Container != null)
            {
                if (Container.IsActorUsingMe(mSim))
                {
                    Container.RemoveFromUseList(mSim);
                }

                // Put Sims[Non-inidividuals] on the ocean beach, too farm away and they will be culled, and we shouldn't 
                // cull them. On ocean beach our save and load process will fail.
                Ocean ocean = Container as Ocean;
                if (ocean != null)
                {
                    // A Sim reset while in the ocean is moved onto the shore, unless no shore
                    // point is found.
                    Vector3 closestOceanBeachPoint = ocean.GetPositionOnShoreLine(mSim.Position);
                    if (closestOceanBeachPoint != Vector3.Invalid)
                    {
                        mSim.SetPosition(closestOceanBeachPoint);
                    }
                }
            }
            // On reset the tail always comes off without a spin, because animations cannot be
            // awaited.
            if (OccultMermaid.IsMatureMermaidAndWearingTail(mSim))
            {
                OccultMermaid.TakeOffTailWithoutSpin(mSim);
            }
            if (CurrentStateMachine != null)
            {
                CurrentStateMachine.Dispose();
                CurrentStateMachine = null;
            }

            return(null);
        }

        public override float GetPostureMotiveDecayUpdate(float currentValue, CommodityKind commodity, float hoursPassed)
        {
            if (mSim.SimDescription.IsPlantSim && commodity == CommodityKind.Hygiene)
            {
                // A PlantSim regains hygiene while swimming: rate × hours × 60. At the default of
                // 5 per minute, half an hour gives 5 × 0.5 × 60 = 150. All other motives and
                // species get 0 from the posture.
                return (kPlantSimHygieneRecoverRate * hoursPassed * 60f);
            }

            return(0);
        }

        /// <summary>
        /// Sends the swimmer out of the pool ahead of whatever it was doing, and records it among
        /// the shooed Sims.
        /// </summary>
        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
            if (mSim == null || mSim.HasBeenDestroyed)
            {
                return;
            }
            InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
            InteractionInstance getOutOfPool = GetOutOfPool.Singleton.CreateInstance(Container, mSim, priority, false, true);
            mSim.InteractionQueue.PushAsContinuation(getOutOfPool, true);
            if (shooedSims != null && !shooedSims.Contains(mSim))
            {
                shooedSims.Add(mSim);
            }
        }

        public void PlayPositiveReaction(bool join)
        {
        }

        public void PlayNegitiveReaction()
        {
            InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High);
            InteractionInstance getOutOfPool = GetOutOfPool.Singleton.CreateInstance(Container, mSim, priority, false, true);
            mSim.InteractionQueue.PushAsContinuation(getOutOfPool, true);
            // The exit is pushed first, and then the Sim routes 3 to 20 units away at the same
            // High priority.
            mSim.RouteAway(3.0f, 20.0f, false, priority, true, true, false, RouteDistancePreference.NoPreference);
        }

        public GameObject ObjectSkinnyDippedIn()
        {
            // If this changes, you may need to change HotTubSwimActors.IsPlayerOccupied
            Pool pool = ContainerPool as Pool;
            return pool;
        }

        /// <summary>
        /// Remove all connections to being a mermaid/having a tail.  This is done in the case the Sim is leaving the world.
        /// </summary>
        public void ForceRemoveMermaidSpecifics()
        {
            mLeaveMermaidTailOnWhenExiting = false;
            mIsMermaidDivingDeficiencyBeingSatisfied = false;

            // Set the parameter so if we get cryptically killed in the pool, etc, and blast, we don't leave the body of one in a "Mermaid body".
            if (CurrentStateMachine != null)
            {
                // This forces the animation to the non-mermaid body even when the tail outfit is
                // still set.
                CurrentStateMachine.SetParameter("IsMermaid", false);
            }
        }

        public void IfMermaidPutOnTailWithSpin()
        {
            if (mSim.SimDescription.IsMatureMermaid)
            {
                // The tail can be switched off, but the state machine parameter is still refreshed
                // from the real outfit.
                if (!mMermaidTailDisabled)
                {
                    OccultMermaid.PutOnTailWithSpin(mSim.SimDescription);
                }

                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.SetParameter("IsMermaid", OccultMermaid.IsMatureMermaidAndWearingTail(mSim));
                }
            }
        }

        public void IfMermaidTakeOffTailWithSpin()
        {
            if (mSim.SimDescription.IsMatureMermaid)
            {
                OccultMermaid.TakeOffTailWithSpin(mSim.SimDescription);
                // Go back to the default pose after swimming in the ocean (they can hold an idle pose when in the ocean...)
                mSim.StartDefaultPose();
                // Stop any in-transit animation which may set us back to our non-existant tail if we don't (got pushed off dock chair during meditation as a mermaid)
                Sims3.SimIFace.Animation.StopAllAnimation(mSim.ObjectId);

                if (CurrentStateMachine != null)
                {
                    CurrentStateMachine.SetParameter("IsMermaid", OccultMermaid.IsMatureMermaidAndWearingTail(mSim));
                }
            }
        }
    }
}
