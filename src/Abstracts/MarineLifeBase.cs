/*
 * Drives an underwater creature as a threaded script object that loops a small state machine and
 * swims routes. Simulate calls TrySimulate on every tick. TrySimulate runs UpdateState, which
 * turns pending requests (immediate, delayed, or a default Wander) into MarineLifeState objects
 * and runs each one to completion, then runs any route left in mActiveRoute. DoRoute is entered
 * twice per route. The first pass prefixes, tesselates and substitutes the path; the second,
 * flagged by mRoutingStage, runs it with a callback that updates the state machine on the last
 * segment. Static factories build creatures from per-species data in sData, and the enums below
 * define species, states and related game values.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Base class for all underwater critters (sharks, and any other marine life we decide to add going forward)
    /// </summary>
    public class MarineLifeBase : GameObject, GameObject.IDoNotDuplicateOnClone, Interfaces.INotHauntable, Interfaces.IScubaLotObject
    {
        /// <summary>
        /// Distance along the target's forward vector for the first placement try; each failed try
        /// halves it.
        /// </summary>
        [Tunable, TunableComment("Starting distance away from target object when using TryToPlaceAndFadeIn.")]
        static float kStartingDistance = 20.0f;

        /// <summary>
        /// Radius that FindGoodLocation may search around each try's starting point.
        /// </summary>
        [Tunable, TunableComment("Max Search Radius from Starting Position when attempting to find a good location to place using TryToPlaceAndFadeIn")]
        static float kMaxGoodLocationSearchRadius = 20.0f;

        /// <summary>
        /// With the defaults of 20 and 5 tries, points at distances 20, 10, 5, 2.5 and 1.25 are
        /// tried before TryToPlaceAndFadeIn gives up.
        /// </summary>
        [Tunable, TunableComment("Number of attempts to find a good location in TryToPlaceAndFadeIn")]
        static int kMaxAttemptsForGoodLocation = 5;

        /// <summary>
        /// Added to the found location's y, so the creature starts above the floor rather than on
        /// it.
        /// </summary>
        [Tunable, TunableComment("Vertical offset when initially placing the TryToPlaceAndFadeIn. This is the height that the animation would normally keep the MarineLife above the ocean floor.")]
        public static float kInitialVerticalOffset = 1.0f;

        /// <summary>
        /// Segment length passed to Route.Tesselate in the first DoRoute pass; a smaller value
        /// yields more, shorter segments.
        /// </summary>
        [Tunable, TunableComment("Max route segment length")]
        public static float kMaxSegmentLength = 1.0f;
        #region Debug

        /// <summary>
        /// Debug interaction that forces a chosen state on the creature, with the acting Sim's
        /// description as the state's target.
        /// </summary>
        private sealed class DEBUG_MarineLifeState : ImmediateInteraction<Sim, MarineLifeBase>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Definition def = InteractionDefinition as Definition;

                // RequestState only queues the state. CancelCurrentState then drops any delayed
                // request and calls UpdateState, so the forced state runs right away on this
                // interaction's thread.
                this.Target.RequestState(def.mState, this.Actor.SimDescription);
                this.Target.CancelCurrentState();
                
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, MarineLifeBase, DEBUG_MarineLifeState>, Interfaces.IScubaDivingInteractionDefinition
            {
                /// <summary>
                /// Stays None on the singleton; AddInteractions builds per-state copies that carry
                /// a real value.
                /// </summary>
                public MarineLifeStateType mState = MarineLifeStateType.None;

                public Definition()
                { }

                public Definition(MarineLifeStateType state)
                {
                    mState = state;
                }

                protected override string GetInteractionName(Sim a, MarineLifeBase target, InteractionObjectPair interaction)
                {
                    return mState.ToString();
                }

                protected override bool Test(Sim a, MarineLifeBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { "Request MarineLifeState..." };
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, MarineLifeBase target, List<InteractionObjectPair> results)
                {
                    // Adds one menu entry per value of the enum, including None. Each entry is a
                    // fresh Definition carrying that value, and its name is the value's ToString.
                    foreach (MarineLifeStateType state in Enum.GetValues(typeof(MarineLifeStateType)))
                    {
                        Definition dbgIDef = new Definition(state);
                        results.Add(new InteractionObjectPair(dbgIDef, target));
                    }
                }
            }
        }

        #endregion

        #region Fields

        private const MarineLifeStateType kDefaultStateName = MarineLifeStateType.Wander;

        /// <summary>
        /// Per-species data shared by all instances. Make returns null for a species missing here,
        /// and OnLoad queues a creature of such a species for deletion.
        /// </summary>
        public static Dictionary<MarineLifeSpecies, MarineLifeData> sData = new Dictionary<MarineLifeSpecies, MarineLifeData>();

        /// <summary>
        /// TrySimulate runs this route on each tick while it is non-null.
        /// </summary>
        public Route mActiveRoute;

        public bool mRoutingCanceled = false;

        public ObjectSpawner mSpawnerParent;

        protected MarineLifeSpecies mSpecies;
        protected MarineLifeType mType;

        /// <summary>
        /// Non-null only while ChangeStateAndRun is running a state; ShouldGoToDefaultState reads
        /// null as idle.
        /// </summary>
        private MarineLifeState mCurrentState;

        /// <summary>
        /// Target of a delayed request; UpdateState copies it into mRequestedStateTarget when it
        /// promotes the delayed type.
        /// </summary>
        protected SimDescription mDelayedRequestedStateTarget;
        protected SimDescription mRequestedStateTarget;

        /// <summary>
        /// None means no request is pending. ChangeStateAndRun consumes and resets the requested
        /// type, and UpdateState resets the delayed one.
        /// </summary>
        private MarineLifeStateType mDelayedRequestedStateType = MarineLifeStateType.None;
        private MarineLifeStateType mRequestedStateType = MarineLifeStateType.None;

        /// <summary>
        /// Unlike mCurrentState, keeps its value after the state ends, so CurrentStateType and
        /// IsAttacking still report the last state run.
        /// </summary>
        private MarineLifeStateType mLastStateType = MarineLifeStateType.None;

        /// <summary>
        /// Set by TrySimulate so that DoRoute runs the route instead of preparing it; DoRoute
        /// clears it again.
        /// </summary>
        private bool mRoutingStage = false;

        /// <summary>
        /// While true, UpdateState and TrySimulate do nothing, and no request counts as pending.
        /// </summary>
        private bool mDestroying;

        /// <summary>
        /// Set through FinishRoute to stop DistanceLeftCallback from updating the state on the last
        /// segment; DoRoute clears it after each route.
        /// </summary>
        private bool mFinishRoute;

        #endregion

        #region Accessors

        protected MarineLifeSpecies MarineLifeSpecies
        {
            get
            {
                return mSpecies;
            }
        }

        protected MarineLifeType MarineLifeType
        {
            get
            {
                return mType;
            }
        }

        /// <summary>
        /// Write-only; a value set here lasts only until the current DoRoute run returns.
        /// </summary>
        public bool FinishRoute
        {
            set { mFinishRoute = value; }
        }

        public MarineLifeState CurrentState
        {
            get { return mCurrentState; }
        }

        /// <summary>
        /// Returns the last state started rather than mCurrentState, so the value stays valid
        /// between states.
        /// </summary>
        public MarineLifeStateType CurrentStateType
        {
            get { return mLastStateType; }
        }

        /// <summary>
        /// Reads the state in progress, or the last one run when none is, so a creature in an
        /// attack state reports true while that state runs.
        /// </summary>
        public bool IsAttacking
        {
            get
            {
                switch (mLastStateType)
                {
                    case MarineLifeStateType.AttackInit:
                    case MarineLifeStateType.AttackCircle:
                    case MarineLifeStateType.Attack:
                    case MarineLifeStateType.AttackFinish:
                        return true;
                    default:
                        return false;
                }
            }
        }
        #endregion

        #region GameObject

        public override void OnCreation()
        {
            base.OnCreation();

            Simulator.ObjectInitParameters ResourceInitParameters = Simulator.GetObjectInitParameters(ObjectId);
            MarineLifeData.MarineLifeInitParameters MarineLifeInitParameters = ResourceInitParameters as MarineLifeData.MarineLifeInitParameters;
            // Creatures built by Make carry MarineLifeInitParameters. Any other parameters return
            // here and leave mSpecies at its default, which OnLoad treats as bad data unless sData
            // has an entry for it.
            if (MarineLifeInitParameters == null)
            {
                return;
            }

            mSpecies = MarineLifeInitParameters.Species;

            sData.ContainsKey(mSpecies);

            // Disable the footprints here once and for all.
            uint[] names = GetFootprintNameHashes();
            // A null array means there are no footprints to disable.
            if (names != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    DisableFootprint(names[i]);
                }
            }
        }

        public override void OnLoad()
        {
            // A species no longer in sData can't be made or driven, so the object is removed once
            // the world has finished loading.
            if (!sData.ContainsKey(mSpecies))
            {
                // We may/probably have bad data that needs to get cleaned up.  Let it die a quick death
                RegisterForDeletePostWorldLoad(this);
            }
        }

        public override void OnStartup()
        {
            this.AddComponent<ObjectComponents.MarineLifeRoutingComponent>();
            base.OnStartup();
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_MarineLifeState.Singleton);
        }

        protected override void SetObjectToReset(GameObject.ResetInformation resetInformation)
        {
            base.SetObjectToReset(resetInformation);
        }

        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            // A reset sends the creature away: Depart is queued, and UpdateState runs it before
            // the base reset proceeds.
            RequestState(MarineLifeStateType.Depart);

            UpdateState();

            base.DoReset(resetInformation);
        }

        public override ScriptExecuteType GetScriptExecuteType()
        {
            // Threaded makes Simulate run on its own script thread, which is why it can loop
            // without returning.
            return ScriptExecuteType.Threaded;
        }

        public override void Simulate()
        {
            try
            {
                SimClock.CurrentTime();
                // Each pass runs one state-machine update and any pending route, then Sleep(0)
                // yields until the next tick. A ResetException ends the loop quietly.
                while (true)
                {
                    TrySimulate();
                    Simulator.Sleep(0);
                }
            }
            catch (ResetException)
            {
            }

        }

        #endregion

        #region MarineLife implementation.
        /// <summary>
        /// Factory method to create a new random MarineLifeen.
        /// </summary>
        public static MarineLifeBase MakeRandom()
        {
            Array species = Enum.GetValues(typeof(MarineLifeSpecies));
            // Picks a species by index from the enum's value array; Make still returns null if the
            // picked species has no sData entry.
            MarineLifeSpecies MarineLifeSpecies = (MarineLifeSpecies)species.GetValue(RandomUtil.GetInt(1, species.Length - 1));

            return Make(MarineLifeSpecies);
        }

        /// <summary>
        /// Factory method to create a new random shark.
        /// </summary>
        public static MarineLifeBase MakeRandomShark()
        {
            // Draws one of the four shark species with equal weight; Make returns null if that
            // species is missing from sData.
            List<MarineLifeSpecies> sharkSpecies = new List<MarineLifeSpecies>() { MarineLifeSpecies.SharkTiger, MarineLifeSpecies.SharkBlacktip, MarineLifeSpecies.SharkLemon, MarineLifeSpecies.SharkGreatWhite };
            MarineLifeSpecies sharkMarineLifeSpecies = RandomUtil.GetRandomObjectFromList(sharkSpecies);

            return Make(sharkMarineLifeSpecies);
        }

        /// <summary>
        /// Factory method to create MarineLife.  
        /// </summary>
        /// <returns>The new MarineLifeen, or null if unsuccessful.</returns>
        public static MarineLifeBase Make(MarineLifeSpecies species)
        {
            MarineLifeData data;
            if (!sData.TryGetValue(species, out data))
            {
                return null; // Could not find the specified data.
            }

            MarineLifeData.MarineLifeInitParameters initParams = new MarineLifeData.MarineLifeInitParameters(species);

            // Created out of the world from the species' data. TryToPlaceAndFadeIn can later
            // position it and add it to the world.
            MarineLifeBase MarineLife = GlobalFunctions.CreateObjectOutOfWorld(data.MedatorName, data.CodeVersion, null, initParams) as MarineLifeBase;
            if (MarineLife == null)
            {
                return null; // This call should fail if the data is not valid
            }

            // Set Material and rig after calling create so they are not overridden by the mediator
            MarineLife.SetMaterial(data.MaterialState);

            // Every species gets the same shark rig, and it is set after creation for the same
            // reason as the material.
            AnimationUtil.SetRig(MarineLife.ObjectId, ResourceKey.CreateRigKey("shark_rig", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP10)));
            
            return MarineLife;
        }

        public void TrySimulate()
        {
            // A creature that is being destroyed neither updates its state nor routes.
            if (mDestroying)
            {
                return;
            }

            UpdateState();

            // Start routing execution.
            if (mActiveRoute != null)
            {
                // Marks the second DoRoute pass, so the route is run rather than prepared again.
                mRoutingStage = true;
                DoRoute(mActiveRoute);
            }
        }

        public void RequestState(MarineLifeStateType state)
        {
            RequestState(state, null);
        }

        public void RequestState(MarineLifeStateType state, SimDescription target)
        {
            // Overwrites any earlier pending request; only the latest request is acted on.
            mRequestedStateType = state;
            mRequestedStateTarget = target;
        }

        public void DelayedRequestState(MarineLifeStateType state, SimDescription target)
        {
            // Held until the next UpdateState, which promotes it over any immediate request made
            // in the meantime.
            mDelayedRequestedStateType = state;
            mDelayedRequestedStateTarget = target;
        }

        public void CancelCurrentState()
        {
            // Only the delayed request is dropped; an immediate request still runs in the
            // UpdateState call below.
            mDelayedRequestedStateType = MarineLifeStateType.None;
            mDelayedRequestedStateTarget = null;
            UpdateState();
        }

        protected virtual MarineLifeState CreateStateFromType(MarineLifeStateType state)
        {
            // Types without a case here, such as the attack states and None, fall through to
            // Wander.
            switch(state)
            {
                case MarineLifeStateType.NewlySpawned:
                    return new MarineLifeStateNewlySpawned(this);
                case MarineLifeStateType.Wander:
                    return new MarineLifeStateWander(this);
                case MarineLifeStateType.Depart:
                    return new MarineLifeStateDepart(this);
                case MarineLifeStateType.Investigate:
                    // Reads mRequestedStateTarget, so this method must run before
                    // ChangeStateAndRun clears that field.
                    return new MarineLifeStateInvestigate(this, mRequestedStateTarget);
                case MarineLifeStateType.FinalInvestigate:
                    return new MarineLifeStateFinalInvestigate(this, mRequestedStateTarget);
                case MarineLifeStateType.Destroy:
                    return new MarineLifeStateDestroy(this);

            }

            return new MarineLifeStateWander(this);
        }

        public bool Destroying
        {
            get { return mDestroying; }
            set { mDestroying = value; }
        }

        private void ChangeStateAndRun()
        {
            // The state is built first and the request cleared afterwards. This captures the
            // target, and also lets Run queue a follow-up state, which UpdateState's loop runs
            // next.
            mCurrentState = CreateStateFromType(mRequestedStateType);
            mRequestedStateType = MarineLifeStateType.None;
            mRequestedStateTarget = null;

            // Recorded before Run, so CurrentStateType and IsAttacking report the state in
            // progress, and the last one once it has finished.
            mLastStateType = mCurrentState.StateType;

            // Run the current state.
            mCurrentState.Run();

            // Advance the state machine.
            mCurrentState = null;
        }

        /// <summary>
        /// Try and find a good location around this object, place the object there fully transparent and fade it in
        /// </summary>
        public bool TryToPlaceAndFadeIn(GameObject targetObject)
        {
            bool success = false;

            float sd = kStartingDistance;

            Vector3 destination = targetObject.Position;

            // FindGoodLocation overwrites this through its out parameter on each try.
            Vector3 direction = -targetObject.ForwardVector;

            for (int i = 0; i < kMaxAttemptsForGoodLocation && !success; ++i)
            {
                // Each try restarts from the target's position, so only the distance changes. For
                // example, a target at x = 0 facing +x gives points at x = 20, 10, 5, 2.5 and
                // 1.25.
                destination = targetObject.Position + (targetObject.ForwardVector * sd);

                World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(destination);

                fglp.BooleanConstraints = FindGoodLocationBooleans.InheritBoundsFromObject |
                                          FindGoodLocationBooleans.KeepWithinRoomBounds |
                                          FindGoodLocationBooleans.DoAsyncLOSPostPass |
                                          FindGoodLocationBooleans.DoLosCheck |
                                          FindGoodLocationBooleans.ObjectInWater;

                fglp.MaximumSearchRadius = kMaxGoodLocationSearchRadius;

                success = World.FindGoodLocation(ObjectId, fglp, out destination, out direction);

                if (!success)
                {
                    sd *= 0.5f;
                }
            }

            if (!success)
            {
                return false;
            }

            // Raise above the floor.
            destination.y += kInitialVerticalOffset;

            // Made fully transparent before it is positioned and added to the world, so it never
            // shows at full opacity before FadeIn.
            SetOpacity(0.0f, 0.0f);
            SetPosition(destination);
            SetForward(direction);
            AddToWorld();
            FadeIn();

            return true;
        }

        private void DistanceLeftCallback(Route r, RouteEvent re)
        {
            // A set FinishRoute flag means the route ends before any new state is chosen.
            if (mFinishRoute)
            {
                return;
            }

            // Runs UpdateState from inside the route as the last segment begins, so pending
            // requests, or a default Wander when idle, start before the route returns.
            UpdateState();
        }

        private void UpdateState()
        {
            if (mDestroying == true)
            {
                return;
            }
            // A delayed request replaces any immediate one queued since the last update.
            if (HasDelayedRequestedState == true)
            {
                RequestState(mDelayedRequestedStateType, mDelayedRequestedStateTarget);
            }

            // Only the type is cleared. The delayed target stays until it is overwritten, but it
            // is never read while the type is None.
            mDelayedRequestedStateType = MarineLifeStateType.None;

            // With nothing running and nothing queued, the creature falls back to Wander, so an
            // idle creature always has a state to run.
            if (ShouldGoToDefaultState == true)
            {
                RequestState(MarineLifeStateType.Wander);
            }

            // Each state runs to completion. A state that requests another keeps the loop going,
            // and setting Destroying ends it.
            while (HasRequestedState == true)
            {
                ChangeStateAndRun();
            }
        }

        private bool HasRequestedState
        {
            get { return mRequestedStateType != MarineLifeStateType.None && mDestroying == false; }
        }

        private bool HasDelayedRequestedState
        {
            get { return mDelayedRequestedStateType != MarineLifeStateType.None && mDestroying == false; }
        }

        private bool ShouldGoToDefaultState
        {
            get { return mCurrentState == null && mRequestedStateType == MarineLifeStateType.None; }
        }

        public override bool DoRoute(Route r)
        {
            // First pass: prepare the route and hand it to the routing component without moving
            // the creature.
            if (mRoutingStage == false)
            {
                // Make sure the beginning of the route has a node equal to the current position of the MarineLifeen.
                Vector3 currentPosition = Position;
                Vector3 initialPosition = r.GetOriginalStartPoint();
                // Only x and z are compared, within 0.001. For example, at (10,0,5) with a start
                // of (10.5,0,5), the x gap of 0.5 inserts a custom leg from the current position.
                if (!MathUtils.IsSimilar(currentPosition.x, initialPosition.x, 0.001f) || !MathUtils.IsSimilar(currentPosition.z, initialPosition.z, 0.001f))
                {
                    Vector3[] parms = new Vector3[] { currentPosition, initialPosition };
                    r.InsertCustomPathAtIndex(0, parms, false, false, PathType.Custom);
                }

                // Tesselate the path and run our RoutingComponent's pathfinding operations on them.
                r.Tesselate(kMaxSegmentLength);
                return RoutingComponent.SubstitutePathsFromRoute(r);
            }

            // Second pass, entered from TrySimulate: clearing the flag makes the next route go
            // through preparation again.
            mRoutingStage = false;
            // Fires when the last segment begins, giving the state machine a chance to pick the
            // next state before the route ends.
            r.RegisterCallback(new RouteCallback(DistanceLeftCallback), RouteCallbackType.AtStart, RouteCallbackConditions.EnteringLastSegment);
           
            bool result = base.DoRoute(r);
            // Reset after every run, so a FinishRoute request covers only this route.
            mFinishRoute = false;
            return result;
        }

        #endregion
    }
}


namespace Sims3.Gameplay.Abstracts
{
    public enum MarineLifeRarity : byte
    {
        Common = 0,
        Uncommon = 1,
        Rare = 2,
        Random = 3
    } ;
    
    /// <summary>
    /// None is an alias of Undefined; both are 0.
    /// </summary>
    public enum MarineLifeSpecies : short
    {
        Undefined = 0,
        
        SharkTiger = 8424,
        SharkBlacktip = 8430,
        SharkLemon = 8439,
        SharkGreatWhite = 8444,
        None = Undefined
    } ;
    
    public enum MarineLifeStateType : short
    {
        /// <summary>
        /// None is the no-request value for the requested and delayed state fields, and Normal
        /// below is an alias of Wander.
        /// </summary>
        None = -1,

        NewlySpawned = 0,
        Wander = 1,
        AttackInit = 2,
        Depart = 3,
        Investigate = 4,
        Destroy = 5,
        FinalInvestigate = 6,
        /// <summary>
        /// AttackInit, AttackCircle, Attack and AttackFinish are the values that IsAttacking
        /// reports as attacking.
        /// </summary>
        AttackCircle = 7,
        Attack = 8,
        AttackFinish = 9,
        Normal = Wander
    } ;
    
    public enum MarineLifeType : byte
    {
        Shark = 0,
        Dolphin = 1,
        
    } ;
    
    
}


namespace Sims3.Gameplay.Abstracts
{
    /// <summary>
    /// Common and Uncommon have the same numeric values as WebsterRat and TitusRat in
    /// MinorPetSpecies, so a bare number can't tell the two enums apart.
    /// </summary>
    public enum MinorPetRarity : ulong
    {
        Common              = 13069727858038798688ul,
        Uncommon            = 13069727858038798704ul,
        Rare                = 13069727858038798720ul,
        ExtraordinarilyUnusual = 13069727858038798736ul,
        
    } ;
    
    /// <summary>
    /// Most members follow one sequence of values 16 apart; LizardTokyoGecko and
    /// SnakeYellowChondroPython use small values outside it.
    /// </summary>
    public enum MinorPetSpecies : ulong
    {
        Undefined               = 0x0,
        
        BirdCockatoo            = 13069727858038797968ul,
        BirdCatalinaMacaw       = 13069727858038797984ul,
        BirdBlueGoldMacaw       = 13069727858038798000ul,
        BirdYellowNapedAmazon   = 13069727858038798016ul,
        BirdCongoAfricanGray    = 13069727858038798032ul,
        BirdFalcon              = 13069727858038798048ul,
        BirdCrow                = 13069727858038798064ul,
        BirdSpottedSixam        = 13069727858038798080ul,
        BirdParakeet            = 13069727858038798096ul,
        BirdNuthatch            = 13069727858038798112ul,
        BirdGoldfinch           = 13069727858038798128ul,
        BirdCardinal            = 13069727858038798144ul,
        BirdEasterBluebird      = 13069727858038798160ul,
        BirdLilacBreastedRoller = 13069727858038798176ul,
        BirdPidgeon             = 13069727858038798192ul,
        
        LizardAnole             = 13069727858038798208ul,
        LizardGreenIguana       = 13069727858038798224ul,
        LizardRedHeadedRockAgama= 13069727858038798240ul,
        LizardTexasSpiny        = 13069727858038798256ul,
        LizardChameleon         = 13069727858038798272ul,
        LizardPygmyKomodoDragon = 13069727858038798288ul,
        LizardAncientDragon     = 13069727858038798304ul,
        LizardTokyoGecko        = 44785248ul,
        
        RodentWomrat            = 13069727858038798320ul,
        RodentChinchilla        = 13069727858038798336ul,
        RodentPygmieHedgehog    = 13069727858038798352ul,
        RodentChipmonk          = 13069727858038798368ul,
        RodentBabySquirrel      = 13069727858038798384ul,
        RodentRat               = 13069727858038798400ul,
        RodentShrew             = 13069727858038798416ul,
        
        SnakeGarter             = 13069727858038798432ul,
        SnakeSanFranciscoGarter = 13069727858038798448ul,
        SnakeEmeraldTeaBoa      = 13069727858038798464ul,
        SnakeMiniPython         = 13069727858038798480ul,
        SnakeIridescentShieldtail=13069727858038798496ul,
        SnakeScarletKing        = 13069727858038798512ul,
        SnakeMalayanKrait       = 13069727858038798528ul,
        SnakeCobra              = 13069727858038798544ul,
        SnakeYellowChondroPython= 8527248ul,
        
        TurtleRedEaredSlider    = 13069727858038798560ul,
        TurtleWesternPainted    = 13069727858038798576ul,
        TurtleEasternBox        = 13069727858038798592ul,
        TurtleSpiny             = 13069727858038798608ul,
        TurtleIndianRoofed      = 13069727858038798624ul,
        TurtleBarboursMap       = 13069727858038798640ul,
        TurtleAlligatorSnapping = 13069727858038798656ul,
        TurtlePygmyTortoise     = 13069727858038798672ul,
        WebsterRat = 13069727858038798688ul,
        TitusRat = 13069727858038798704ul
    } ;
    
    public enum PetSpeciesType : uint
    {
        Bird = 0x0,
        Lizard = 0x1,
        Rodent = 0x2,
        Snake = 0x3,
        Turtle = 0x4,
        
    } ;

    /// <summary>
    /// Gem and Metal take the implicit values 1 and 2.
    /// </summary>
    public enum CollectedRgmType : int
    {
        Rock = 0,
        Gem,
        Metal,
    }

    /// <summary>
    /// Values are implicit from 0: MakeOut is 0, WooHoo is 1 and TryForBaby is 2.
    /// </summary>
    public enum RabbitHoleRomanticType : int
    {
        MakeOut,
        WooHoo,
        TryForBaby
    }
}


namespace Sims3.Gameplay
{
    public delegate void Function();

    public enum GameMachine : int
    {
        /// <summary>
        /// Sims 3. Meta-game, usually where players see things like the family inventory or the lot purchase screen.
        /// </summary>
        Sims3 = 0,
        
        /// <summary>
        /// Within a world, where most gameplay occurs
        /// </summary>
        InWorld
    }
    
    /// <summary>
    /// Values count up from Startup = 0 in declaration order. ReturnFromMove is an alias of
    /// ReturnMoveOtherWorld, so both names share one value.
    /// </summary>
    public enum GameState : int
    {
        Startup = 0,
        ToMainMenu,
        
        MainMenu,
        
        ToInWorld,

        InWorld,

        LeaveInWorld,

        InWorldToQuit,

        ReloadWorld,

        Quit,

        TravelDeparture,

        TravelArrival,

        EditOtherWorld,

        MoveOtherWorld,

        ReturnMoveOtherWorld,

        ReturnFromMove = ReturnMoveOtherWorld,
    }

    /// <summary>
    /// Internal, so only code in this assembly can use it; each name maps to a fixed numeric
    /// trigger code.
    /// </summary>
    internal enum GameStateTriggerCode : uint
    {
        ExitWorld = 3742749993u,
        ReloadWorld = 1153471678u,
        AnimationDebugWindow = 86699417u,
        AutonomyDebugWindow = 2469492982u,
        GpeDebugWindow = 3247980996u,
        SocializingDebugWindow = 3127474352u,
        SituationDebugWindow = 3127474353u,
        DebugObjectToString = 75277189u,
        Inventory = 4276963173u,
        Pause = 877744575u,
        PauseStep = 842999176u,
        ToggleUI = 1002281341u,
        ToggleFreeWill = 70027336u,
        ToggleMotives = 83768900u,
        OneSimActive = 70031664u,
        CenterOnSelectedSim = 74845974u,
        CenterOnSelectedSimLotCurrent = 74846677u,
        PauseSimulator = 34379594u,
        MediumSpeed = 70101306u,
        FastSpeed = 70101314u,
        UltraSpeed = 70101324u,
        SkipToEndOfInteractionSpeed = 34379598u,
        SelectNextSim = 74844991u,
        ActiveLotFloorUp = 71937810u,
        ActiveLotFloorDown = 71937828u,
        AddOneHour = 77362611u,
        AddOneDay = 120150329u,
        DebugLotsDumpAll = 77886883u,
        DebugLotsLevelDownUp = 71931365u,
        DebugSelectNextSim = 80914615u,
        DebugSelectPreviousSim = 80914616u,
        SlowMotion = 78248822u,
        ToggleUserMoveObjectsOverride = 3195913273u,
        DebugShowFamilyInventory = 334669332u,
        DisableMoodContributors = 88107121u,
        ToggleMillingPeople = 471552592u,
        Undo = 39129088u,
        Redo = 39129089u,
        DebugFacialAnimation = 39129090u,
        DebugShowSocialJig = 534484630u,
        ToggleVideoRecorder = 107435060u,
        TakeSnapshot = 3223912760u,
        TakePhotograph = 504305356u,
        MapViewChange = 39063561u,
        GenericEscape = 170131665u,
        GenericDelete = 170131666u,
        CommandConsoleDialog = 3145819603u,
        QuitApplication = 82790605u,
        ToggleFullScreen = 254740518u,
        InteractionTool = 140092366u,
    }

    [Persistable(false)]
    public delegate void InventoryEventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj);

    public interface IObjectFactory
    {
        object CreateObject();
        void SetData(int key, object value);
        void ClearData();
    }
    
    public interface IGameEntryMaptagServer
    {
        int CurrentFunds { get; }

        Vector2 PlacementSize { get; }

        bool PlacingHouseboat { get; }

        Lot ActiveLot { get; }

        Lot SelectedLot { get; }

        Household SelectedHousehold { get; }

        ExportBinContents FindCurrentSelectedExportBinContents();
    }

    /// <summary>
    /// Bit flags. kAll = 0x1F is the OR of kName through kVariableRestrictions, 1 + 2 + 4 + 8 + 16
    /// = 31, while kNone = 0 marks an invalid value.
    /// </summary>
    public enum TradeoffFactoryParm : int
    {
        kNone = 0, //invalid
        kName = 1,
        kNumParameters = 2,
        kInput = 4,
        kOutput = 8,
        kVariableRestrictions = 0x10,
        kAll = 0x1F
    }

    public interface ISocialFeaturesEventListener
    {
        void Notify(uint functionID, uint result, long param);
    }

    /// <summary>
    /// Members after kInvalidEvent take the implicit values 1 through 5 in order.
    /// </summary>
    public enum InventoryEvent : int
    {
        kInvalidEvent = 0, 

        kStackAddedTo,

        kStackRemovedFrom,

        kStackCreated,

        kStackDeleted,

        kStackInUseChanged
    } ;
    
    public interface IHouseholdInventory
    {
        void SetLotOwner(IGameObject obj);
    }
    
    /// <summary>
    /// Has the same shape as Comparison&lt;InventoryItem&gt;, so it can order inventory items in a
    /// sort.
    /// </summary>
    public delegate int InventoryItemSortDelegate(InventoryItem x, InventoryItem y);
    
    public delegate bool ItemTestFunction(IGameObject obj, object customData);
}
