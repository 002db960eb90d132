/*
 * Provides the abstract base for drivable vehicles and boats. It seats Sims by giving them a
 * sitting posture, counts each Sim's rides to build a relationship with the vehicle, and chooses
 * parking spaces and get-out spots when a route ends. Route callbacks drive the effect state:
 * OnRouteStarted applies speed and acceleration and creates the tire or hover effect helper, and
 * PostScriptAdaptorRoute, DoReset and Dispose tear those helpers down. Headlights, window snow and
 * map tags are refreshed when Sims enter or leave, when the vehicle is parented into a vehicle
 * container, and after a world load. Static helpers build taxis, read the purchasable vehicle
 * tables and run the buy dialog.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Metadata;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.MapTags;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Vehicles
{     public abstract class Vehicle : GameObject, INonPurgeableFromNPCInventory, ISupportMapTags, IImplementsGameObjectRelationship, IPetGuardable, IParentedToObjectListener, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent     {
        /// <summary>
        /// Per-subclass speed and acceleration tuning. CarTuning returns it, CarSpeed and
        /// CarAcceleration read it, and SetCarSpeed and SetCarAcceleration pass those values to the
        /// route system on startup, on import and at every route start.
        /// </summary>
        public class CarTunables
        {
            [TunableComment("Car speed in meters / second (second = Sim minute).")]
            public float Speed = 18.0f;

            [TunableComment("Car acceleration in meters / second^2 (second = Sim minute).")]
            public float Acceleration = 5.0f;
        }

        /// <summary>
        /// GetLookAtInterestingness returns this value only while the car routing component reports
        /// that it is routing. Boats have no car routing component, so they always get the
        /// not-moving value below.
        /// </summary>
        [TunableComment("How interesting to look at this (range 0:100) when turned on")]
        [Tunable]
        private static int kLookAtInterestingnessWhenMoving = 20;

        [Tunable]
        [TunableComment("How interesting to look at this (range 0:100) when turned off")]
        private static int kLookAtInterestingnessWhenNotMoving = 0;

        /// <summary>
        /// Outer radius of the ring that CreateGetInRoute sends a Sim into around the vehicle. It
        /// is paired with a fixed 2 m inner radius.
        /// </summary>
        [TunableComment("Size of radius when routing to the car (goHereWith, carpools, etc)")]
        [Tunable]
        protected static float kVehicleGetInRadius = 3.5f;

        /// <summary>
        /// PrePutIn squares this value and compares it with the squared distance. With 10 m, a Sim
        /// 8 m away outdoors (64) is seated where it stands, and a Sim 12 m away (144 &gt; 100)
        /// routes first.
        /// </summary>
        [Tunable]
        [TunableComment("Distance away from a car a sim can be before they will try and route to get into the car.")]
        public static float kPrePutInDistance = 10.0f;

        /// <summary>
        /// Used in place of kPrePutInDistance when the vehicle is a Boat, with the same squared
        /// comparison (15 m gives 225).
        /// </summary>
        [TunableComment("Distance away from a boat a sim can be before they will try and route to get into the boat.")]
        [Tunable]
        public static float kPrePutInDistanceForBoat = 15.0f;

        /// <summary>
        /// PutIn compares this threshold with the stored ride count plus one. Once that sum reaches
        /// the threshold, every further ride boosts the relationship and the stored count stops
        /// growing.
        /// </summary>
        [TunableComment("Range:  0 - ?  Description:  Number of times a sim has to ride in a car to get relationship with it.")]
        [Tunable]
        private static int kRidesToBecomeFriends = 3;

        /// <summary>
        /// Chosen over kRidesToBecomeFriends when the Sim has the VehicleEnthusiast trait. With 2,
        /// the first ride stores 1 and every ride from the second on gives a boost.
        /// </summary>
        [TunableComment("Range:  0 - ?  Description:  Number of times a sim has to ride in a car to get relationship with it when they are a vehicle enthusiast.")]
        [Tunable]
        private static int kRidesToBecomeFriendsForEnthusiast = 2;

        /// <summary>
        /// Read by Occupants, OnSelect, ShouldTurnHeadlightsOn and the debug get-in interaction.
        /// Null means the driver seat is empty.
        /// </summary>
        public Sim Driver;

        /// <summary>
        /// Release reads this flag to decide whether to destroy the object or only remove it from
        /// the world. CreateTaxiBoat sets it to true.
        /// </summary>
        public bool DestroyOnRelease;

        /// <summary>
        /// Copied from IdleAudioName in OnStartup and not persisted, so it is refilled at every
        /// startup. A null value makes IdleAudio do nothing.
        /// </summary>
        [Persistable(false)]
        private string mVehicleAudioIdleName;

        /// <summary>
        /// Zero means no idle loop is playing. IdleAudio uses this to avoid starting a second loop
        /// or stopping a sound that is not playing.
        /// </summary>
        private uint mIdleAudioHandle;

        /// <summary>
        /// Maps each sim description id to its ride count. The first ride creates the table, and
        /// ClearSimDescription removes entries.
        /// </summary>
        private Dictionary<ulong, int> mTimesSimHasUsedCar;

        /// <summary>
        /// Exists only while tire effects are wanted. OnRouteStarted creates it when seasons are
        /// enabled, the subclass reports tire effects and there is no hover tuning.
        /// </summary>
        private TireEffectHelper mTireEffectHelper;

        /// <summary>
        /// Creating the hover helper requires hover tuning, and creating the tire helper requires
        /// its absence, so a given subclass gets one kind of helper or the other.
        /// </summary>
        private HoverEffectHelper mHoverEffectHelper;

        public const float kSimToVehicleFadeTime = 0.4f;

        /// <summary>
        /// Each subclass supplies its own tuning. The default CarSpeed and CarAcceleration read
        /// their values from it.
        /// </summary>
        public abstract Vehicle.CarTunables CarTuning
        {
            get;
        }
        
        protected static uint VehicleFx0 = 921948771u;

        protected static uint VehicleFx1 = 921948770u;

        public static uint VehicleFx2 = 921948769u;

        /// <summary>
        /// Subclasses return the name of their object state machine.
        /// </summary>
        public abstract string GetObjectStateMachineName();

        public abstract void SetStateMachineParameters(Sim mSim, StateMachineClient CurrentStateMachine, Slot mSeatSlot);

        public abstract bool IsPermittedForNPCUseInCurrentWorld();
        
        protected abstract bool ShouldRelease();

        protected abstract string GetVehiclePostureNameKey();
        
        /// <summary>
        /// Puts the Sim in a driver seat and returns the slot used. PutIn hands that slot to the
        /// new sitting posture.
        /// </summary>
        protected abstract Slot AddToVehicleDriver(Sim a);

        /// <summary>
        /// Passenger counterpart of AddToVehicleDriver, also used by PutIn.
        /// </summary>
        protected abstract Slot AddToVehiclePassenger(Sim a);

        /// <summary>
        /// Removes one Sim. The public overloads below call it with bOnReset false and then restore
        /// held items; the array overload passes bOnReset through unchanged.
        /// </summary>
        public abstract void GetOut(Sim a, bool bOnReset);

        protected abstract void ReleaseSim(Sim s, bool bOnReset);

        public abstract void ReleaseSimRef(Sim s);

        protected abstract void TurnHeadlightsOff();

        protected abstract void TurnHeadlightsOn();

        /// <summary>
        /// IsOwnershipMeaningful always passes true for bIgnoreCanDrive when it checks the Sim,
        /// household members and other vehicles.
        /// </summary>
        protected abstract bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive);

        /// <summary>
        /// Called from OnRouteStarted and PostWorldLoadFixup paths. Any existing helper is
        /// destroyed first, so a new route does not stack a second set of listeners and effects.
        /// </summary>
        private void CreateTireEffectHelper()
        {
            if (SeasonsManager.Enabled && HasTireEffects && HoverEffectTuning == null)
            {
                DestroyTireEffectHelper();
                mTireEffectHelper = new TireEffectHelper(this);
                mTireEffectHelper.OnStartup();
            }
        }
        
        /// <summary>
        /// Destroy stops the effects and unregisters the weather listeners. Clearing the field is
        /// what lets the create and startup paths detect that no helper exists.
        /// </summary>
        private void DestroyTireEffectHelper()
        {
            if (mTireEffectHelper != null)
            {
                mTireEffectHelper.Destroy();
                mTireEffectHelper = null;
            }
        }

        /// <summary>
        /// Runs from OnStartup after load. A persisted helper rebuilds its listeners and effects,
        /// but it is discarded if seasons are no longer enabled.
        /// </summary>
        private void OnStartupTireEffectHelper()
        {
            if (mTireEffectHelper != null)
            {
                if (SeasonsManager.Enabled)
                {
                    mTireEffectHelper.OnStartup();
                }
                else
                {
                    DestroyTireEffectHelper();
                }
            }
        }
        
        /// <summary>
        /// A subclass that returns true here must also supply SnowEffectNames, RainEffectNames and
        /// TireEffectSlots, because StartEffects reads all three without null checks.
        /// </summary>
        protected virtual bool HasTireEffects
        {
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Indexed in step with TireEffectSlots: effect i is parented to slot i. The slot array
        /// therefore needs at least as many entries as this array and as RainEffectNames.
        /// </summary>
        protected virtual string[] SnowEffectNames
        {
            get
            {
                return null;
            }
        }
        
        protected virtual string[] RainEffectNames
        {
            get
            {
                return null;
            }
        }
        
        protected virtual Slot[] TireEffectSlots
        {
            get
            {
                return null;
            }
        }
        
        /// <summary>
        /// Called on route start and from PostWorldLoadFixup for vehicles in use. The existing
        /// helper is destroyed first, so effects restart cleanly at the tuned slots.
        /// </summary>
        private void CreateHoverEffectHelper()
        {
            if (GameUtils.IsInstalled(ProductVersion.EP11) && HoverEffectTuning != null)
            {
                DestroyHoverEffectHelper();
                mHoverEffectHelper = new HoverEffectHelper(this);
                mHoverEffectHelper.OnStartup();
            }
        }
        
        private void DestroyHoverEffectHelper()
        {
            if (mHoverEffectHelper != null)
            {
                mHoverEffectHelper.Destroy();
                mHoverEffectHelper = null;
            }
        }
        
        /// <summary>
        /// On startup, any persisted hover helper is destroyed and its effects stop. Hover effects
        /// come back only through CreateHoverEffectHelper.
        /// </summary>
        private void OnStartupHoverEffectHelper()
        {
            if (mHoverEffectHelper != null)
            {
                DestroyHoverEffectHelper();
            }
        }

        /// <summary>
        /// A non-null value marks a hover vehicle. It blocks tire effects, allows hover effects
        /// when EP11 is installed, and makes OnCarEntered trigger the future travel lesson.
        /// </summary>
        protected virtual Vehicle.HoverEffectTunables HoverEffectTuning
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Holds two parallel arrays. Slot name i is hashed with Slots.Hash and effect name i is
        /// parented there, so there must be at least as many slot names as effect names.
        /// </summary>
        public class HoverEffectTunables
        {
            [TunableComment("The VFX Slots that the hover effect(s) are parented to. These will be hashed by code into Slot enums.")]
            public string[] HoverEffectSlotNamess = new string[] { "_FX_2" };

            [TunableComment("Name of the VFX effect to play at specified location.")]
            public string[] HoverEffectNames = new string[] { "ep11HoverCar_main" };
        }

        /// <summary>
        /// Plays snow or rain effects at the tire slots and keeps them in line with the weather by
        /// listening for snow level and road wetness events. The listeners are not persisted, so
        /// OnStartup must run after a load to register them again.
        /// </summary>
        [Persistable]
        private class TireEffectHelper
        {
            private List<VisualEffect> mEffects;

            private bool mIsSnow;

            private Vehicle mVehicle;

            [Persistable(false)]
            private EventListener mSnowLevelChangeListener;

            [Persistable(false)]
            private EventListener mRoadWetnessChanged;

            private TireEffectHelper()
            {
            }

            public TireEffectHelper(Vehicle vehicle)
            {
                mVehicle = vehicle;
            }

            /// <summary>
            /// Stops the effects before removing the listeners. Both steps null their fields, so a
            /// later OnStartup can start the helper again.
            /// </summary>
            public void Destroy()
            {
                StopEffects();
                DestroyListeners();
            }

            /// <summary>
            /// Listeners are created only when missing, so calling this twice does not register
            /// duplicates. UpdateEffects then applies the current weather at once instead of
            /// waiting for the next event.
            /// </summary>
            public void OnStartup()
            {
                CreateListeners();
                UpdateEffects();
            }

            /// <summary>
            /// Both events route to the same UpdateEffects, which re-reads the whole weather state
            /// whichever event fired.
            /// </summary>
            private void CreateListeners()
            {
                if(mSnowLevelChangeListener == null)
                {
                    mSnowLevelChangeListener = EventTracker.AddListener(EventTypeId.kSnowLevelChanged, UpdateEffects);
                }

                if(mRoadWetnessChanged == null)
                {
                    mRoadWetnessChanged = EventTracker.AddListener(EventTypeId.kRoadWetnessChanged, UpdateEffects);
                }
            }

            private void DestroyListeners()
            {
                if(mSnowLevelChangeListener != null)
                {
                    EventTracker.RemoveListener(mSnowLevelChangeListener);
                    mSnowLevelChangeListener = null;
                }

                if(mRoadWetnessChanged != null)
                {
                    EventTracker.RemoveListener(mRoadWetnessChanged);
                    mRoadWetnessChanged = null;
                }
            }

            /// <summary>
            /// Event callback. Returning Keep leaves the listener registered for later weather
            /// changes.
            /// </summary>
            private ListenerAction UpdateEffects(Event e)
            {
                UpdateEffects();

                return ListenerAction.Keep;
            }

            /// <summary>
            /// Snow takes priority over rain. Above medium snow the snow set plays; otherwise a wet
            /// road plays the rain set; otherwise all effects stop. If the right set is already
            /// running the method returns early, so repeated events do not restart effects.
            /// </summary>
            private void UpdateEffects()
            {
                if(SeasonsManager.CurrentSnowLevel > SnowLevel.SnowMedium)
                {
                    if(mEffects != null && mIsSnow)
                        return;

                    StartEffects(true);
                }
                else if(SeasonsManager.IsRoadWet)
                {
                    if(mEffects != null && !mIsSnow)
                        return;

                    StartEffects(false);
                }
                else
                {
                    StopEffects();
                }
            }

            private void StartEffects(bool isSnow)
            {
                // Any running set is stopped first, so switching from rain to snow never leaves
                // both sets playing.
                StopEffects();

                Slot[] slots = mVehicle.TireEffectSlots;

                string[] effectNames = (isSnow ? mVehicle.SnowEffectNames : mVehicle.RainEffectNames);

                for(int i = 0; i < effectNames.Length; ++i)
                {
                    VisualEffect effect = VisualEffect.Create(effectNames[i]);

                    // Each effect is moved from the slot height down to the terrain plus 1 cm. A
                    // slot at y = 0.35 above terrain at 0.05 gives a y offset of 0.05 − 0.35 +
                    // 0.01 = −0.29.
                    Vector3 tirePosition = mVehicle.GetSlotPosition(slots[i]);
                    float terrainHeight = World.GetTerrainHeight(tirePosition.x, tirePosition.z);
                    Vector3 offset = new Vector3(0f, (terrainHeight - tirePosition.y) + 0.01f, 0f);

                    effect.ParentTo(mVehicle, slots[i], ref offset);
                    effect.Start();

                    Lazy.Add(ref mEffects, effect);
                }

                // Records which set is running so UpdateEffects can skip a restart when the same
                // kind is requested again.
                mIsSnow = isSnow;
            }

            /// <summary>
            /// Stops and disposes each effect, then drops the list. A null list means nothing is
            /// playing, which makes repeated calls harmless.
            /// </summary>
            private void StopEffects()
            {
                if(mEffects != null)
                {
                    foreach(VisualEffect effect in mEffects)
                    {
                        effect.Stop();
                        effect.Dispose();
                    }

                    mEffects = null;
                }
            }
        }

        /// <summary>
        /// Plays hover effects at the tuned slots for as long as the helper exists. Unlike the tire
        /// helper, it listens for no events.
        /// </summary>
        [Persistable]
        private class HoverEffectHelper
        {
            private List<VisualEffect> mEffects;

            private Vehicle mVehicle;

            private HoverEffectHelper()
            {
            }

            public HoverEffectHelper(Vehicle vehicle)
            {
                mVehicle = vehicle;
            }

            public void Destroy()
            {
                StopEffects();
            }

            public void OnStartup()
            {
                StartEffects();
            }

            private void StartEffects()
            {
                // Stopping first lets StartEffects be called again without leaving the old effects
                // attached.
                StopEffects();
                // Slot names from tuning are hashed into Slot values on each start and matched by
                // index to the effect names below.
                Slot[] slots = new Slot[mVehicle.HoverEffectTuning.HoverEffectSlotNamess.Length];

                for (int i = 0; i < mVehicle.HoverEffectTuning.HoverEffectSlotNamess.Length; i++)
                {
                    slots[i] = Slots.Hash(mVehicle.HoverEffectTuning.HoverEffectSlotNamess[i]);
                }

                string[] effectNames = mVehicle.HoverEffectTuning.HoverEffectNames;

                // The list is sized to the effect count. Effects are parented without an offset,
                // so each sits exactly at its slot.
                mEffects = new List<VisualEffect>(effectNames.Length);
                for (int j = 0; j < effectNames.Length; j++)
                {
                    VisualEffect effect = VisualEffect.Create(effectNames[j]);

                    effect.ParentTo(mVehicle, slots[j]);
                    effect.Start();

                    mEffects.Add(effect);
                }
            }

            /// <summary>
            /// Stops and disposes each effect and nulls the list, so Destroy can safely be called
            /// more than once.
            /// </summary>
            private void StopEffects()
            {
                if (mEffects != null)
                {
                    foreach (VisualEffect effect in mEffects)
                    {
                        effect.Stop();
                        effect.Dispose();
                    }

                    mEffects = null;
                }
            }
        }

        protected int mChosenRoutingSlotIndex = -1;

        /// <summary>
        /// Null for boats, which get a BoatRoutingComponent in OnStartup instead.
        /// GetLookAtInterestingness checks for null before reading it.
        /// </summary>
        public CarRoutingComponent CarRoutingComponent
        {
            get { return this.RoutingComponent as CarRoutingComponent; }
        }

        /// <summary>
        /// By default returns a single-element array that may hold null. Multi-seat subclasses
        /// override it, and HasAnyOccupants and the debug get-out interaction read it.
        /// </summary>
        public virtual Sim[] Occupants
        {
            get { return new Sim[] { Driver }; }
        }

        public virtual Slot DriverSlot
        {
            get { return Slot.ContainmentSlot_0; }
        }

        /// <summary>
        /// After a world load, re-tags each vehicle on the map for every household member who
        /// already tags one of its occupants. An existing tag is refreshed rather than added twice.
        /// Window snow and hover effects are then restored.
        /// </summary>
        public static void PostWorldLoadFixup()
        {
            Vehicle[] vehicles = Queries.GetObjects<Vehicle>();

            foreach (Vehicle vehicle in vehicles)
            {
                // Null entries in Occupants, and occupants without a map tag manager or household,
                // are skipped.
                foreach (Sim occupant in vehicle.Occupants)
                {
                    if (occupant != null && occupant.MapTagManager != null && occupant.Household != null)
                    {
                        foreach (Sim actor in occupant.Household.AllActors)
                        {
                            if (actor != null && actor.MapTagManager != null && actor.MapTagManager.HasTag(occupant))
                            {
                                if (actor.MapTagManager.HasTag(vehicle))
                                {
                                    actor.MapTagManager.RefreshTag(vehicle);
                                }
                                else
                                {
                                    actor.MapTagManager.AddTag(vehicle);
                                }
                            }
                        }
                    }
                }

                // Window snow state is rebuilt here only when EP8 is installed.
                if (GameUtils.IsInstalled(ProductVersion.EP8))
                {
                    vehicle.OnStartupFogSnow();
                }

                // OnStartup only removes persisted hover helpers, so vehicles that are in use get
                // their hover effects back here.
                if (GameUtils.IsInstalled(ProductVersion.EP11) && vehicle.InUse)
                {
                    vehicle.CreateHoverEffectHelper();
                }
            }
        }

        /// <summary>
        /// These worlds get a bicycle or scooter taxi from CreateTaxiForSpecialWorld instead of the
        /// NPC car taxi. A world listed here but missing from that switch would make CreateTaxi
        /// return null.
        /// </summary>
        public static bool WorldHasSpecialCarRules(WorldName world)
        {
            switch (world)
            {
                case WorldName.China:
                case WorldName.France:
                case WorldName.Egypt:
                case WorldName.University:
                    return true;
                default:
                    return false;
            }
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }
        
        /// <summary>
        /// Runs at object startup, including after a load. It caches the idle audio name, sets
        /// headlights and adds the routing component. Boats return right after getting
        /// BoatRoutingComponent, so the speed, tire, window snow and hover steps below run only for
        /// cars.
        /// </summary>
        public override void OnStartup()
        {
            mVehicleAudioIdleName = IdleAudioName;

            World.ObjectSetPropagateFade(ObjectId, true);
            
            UpdateHeadlights();

            AddInteraction(Sims3.Gameplay.Situations.PetGuardSitutation.GuardObject.Singleton);

            if (this is IBoat)
            {
                AddComponent<BoatRoutingComponent>();
                return;
            }
            else
            {
                AddComponent<CarRoutingComponent>();
            }

            // Speed and acceleration live in the route system per object id, so they are pushed
            // again at each startup.
            SetCarSpeed(CarSpeed);
            SetCarAcceleration(CarAcceleration);

            OnStartupTireEffectHelper();

            OnStartupFogSnow();
            OnStartupHoverEffectHelper();
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_GetInVehicle.Singleton);

            debugInteractions.Add(DEBUG_GetOutVehicle.Singleton);

            if (GameUtils.IsInstalled(ProductVersion.EP8) && !(this is IBoat))
            {
                debugInteractions.Add(DEBUG_FrostVehicleWindows.Singleton);
                debugInteractions.Add(DEBUG_UnFrostVehicleWindows.Singleton);
            }
        }
        
        /// <summary>
        /// After a successful base import, repeats the startup steps that touch the engine object:
        /// speed, acceleration, fade propagation, headlights and window snow. If the base import
        /// fails, false is returned before any of these run.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            if (!base.ImportContent(resKeyTable, objIdTable, reader))
            {
                return false;
            }

            SetCarSpeed(CarSpeed);
            SetCarAcceleration(CarAcceleration);

            World.ObjectSetPropagateFade(ObjectId, true);

            UpdateHeadlights();

            OnStartupFogSnow();

            return true;
        }

        /// <summary>
        /// Clicking a vehicle that has a driver selects the driver instead of the vehicle.
        /// </summary>
        public override bool OnSelect(UIMouseEventArgs eventArgs)
        {
            if (Driver != null)
            {
                return Driver.OnSelect(eventArgs);
            }

            return base.OnSelect(eventArgs);
        }

        public virtual AnimationPriority GetObjectStateMachineAnimationPriority(Sim mSim, Slot seatSlot)
        {
            return AnimationPriority.kAPDefault;
        }

        public virtual void OnReservingSimDisposed(Sim sim)
        {
        }
       
        /// <summary>
        /// PutIn calls this once the Sim has its sitting posture. It sends the used-vehicle event
        /// for anything but a Boat, adds buffs, puts the Sim on the use list, shows the vehicle on
        /// the map for household members who track the Sim, leaves any parking space and refreshes
        /// the headlights.
        /// </summary>
        protected virtual void OnCarEntered(Sim s)
        {
            if (!(this is Boat))
            {
                EventTracker.SendEvent(EventTypeId.kUsedVehicle, s, this);
            }

            // Only the driver counts toward the midlife crisis feeling, not passengers.
            if (s == Driver)
            {
                MidlifeCrisisManager.AddFeelingAliveIfAppropriate(s.SimDescription, this);
            }

            if (s.HasTrait(TraitNames.EnvironmentallyConscious))
            {
                // For EnvironmentallyConscious Sims, these travel-with-company interactions count
                // as carpooling. Any other ride adds whichever of the two subclass-chosen buffs
                // are turned on.
                if((s.CurrentInteraction is VisitCommunityLotWith) || (s.CurrentInteraction is Terrain.GoHereWith) || (s.CurrentInteraction is RabbitHole.VisitRabbitHoleWith) || (s.CurrentInteraction is FollowerMeetUpAtPoint) || (s.CurrentInteraction is CarpoolManager.GetInCarpool))
                {   
                    s.BuffManager.AddElementPaused(BuffNames.Carpooling, Origin.FromCarpooling);
                }
                else
                {
                    if(AddWastingNaturalResourcesBuff)
                    {
                        s.BuffManager.AddElementPaused(BuffNames.WastingNaturalResources,Origin.FromDrivingAlone);
                    }
                    if(AddSavingTheEnvironmentBuff)
                    {
                        s.BuffManager.AddElementPaused(BuffNames.SavingTheEnvironment,Origin.FromRidingBike);
                    }
                }
            }
            // Applies to every entering Sim, whatever its traits, using the origin the subclass
            // chooses.
            if (AddRebelRideBuff)
            {
                s.BuffManager.AddElementPaused(BuffNames.RebelRide, RebelRideBuffOrigin);
            }

            AddToUseList(s);

            // Map tags are handled only for the active household. A member who already tags the
            // vehicle gets a refresh instead of a second tag.
            if (Sim.ActiveActor != null && Sim.ActiveActor.Household != null)
            {
                foreach (Sim actor in Sim.ActiveActor.Household.AllActors)
                {
                    if (actor.MapTagManager != null && actor.MapTagManager.HasTag(s))
                    {
                        if (actor.MapTagManager.HasTag(this))
                        {
                            actor.MapTagManager.RefreshTag(this);
                        }
                        else
                        {
                            actor.MapTagManager.AddTag(this);
                        }
                    }
                }
            }

            // Vehicles that use parking spaces give up their space as soon as someone gets in.
            IUsesParkingSpace vehicle = this as IUsesParkingSpace;
            
            if (vehicle != null)
            {
                vehicle.ExitParkingSpace();
            }
            
            // The driver may have just been set, so headlights are re-evaluated here.
            UpdateHeadlights();
            if (HoverEffectTuning != null)
            {
                Tutorialette.TriggerLesson(Lessons.FutureTravel, s);
            }
        }

        protected virtual Slot[] GetCarDoorSlots()
        {
            return GetRoutingSlots();
        }

        /// <summary>
        /// Virtual so subclasses can vary speed. The value goes to Route.SetCarSpeed on startup, on
        /// import and at every route start.
        /// </summary>
        public virtual float CarSpeed
        {
            get { return CarTuning.Speed; }
        }

        public virtual float CarAcceleration
        {
            get { return CarTuning.Acceleration; }
        }

        /// <summary>
        /// PutIn with isDriver true; PutInPassenger below passes false.
        /// </summary>
        public void PutInDriver(Sim a)
        {
            PutIn(a, true);
        }
        
        public void PutInPassenger(Sim a)
        {
            PutIn(a, false);
        }

        /// <summary>
        /// Seats a Sim: the vehicle becomes the Sim's routing parent, a driver or passenger slot is
        /// filled, and the Sim gets a SittingInBoat or SittingInVehicle posture. A null Sim, a Sim
        /// with no posture, a Sim that already has a parent, or one already contained by this
        /// vehicle is left alone, so repeated calls do nothing.
        /// </summary>
        protected void PutIn(Sim a, bool isDriver)
        {
            if (a == null)
            {
                return;
            }
            if (a.Posture == null)
            {
                return;
            }
            if ((a.Parent == null) && (a.Posture.Container != this))
            {
                Boat boat = this as Boat;

                if(boat != null)
                {
                    // SimIsGettingIn stays true while the seat and posture change and is cleared
                    // once the boat posture is in place.
                    boat.SimIsGettingIn = true;
                }

                a.RoutingComponent.RoutingParent = this;

                Slot slot;

                if(isDriver)
                {
                    slot = AddToVehicleDriver(a);

                    // For drivers, the object held in the right hand is hidden with the Hand flag.
                    // RestoreItemsInHand clears that flag on the public GetOut paths.
                    GameObject mLeft = a.GetObjectInRightHand();

                    if(mLeft != null)
                    {
                        mLeft.SetHiddenFlags(HiddenFlags.Hand);
                    }
                }
                else
                {
                    slot = AddToVehiclePassenger(a);
                }

                if(boat != null)
                {
                    // A Sim boarding from the water first asks its swimming state machine to move
                    // to its exit state, before the boat posture replaces swimming.
                    SwimmingInPool pSwim = a.Posture as SwimmingInPool;

                    if (pSwim != null)
                    {
                        StateMachineClient mSm = pSwim.CurrentStateMachine;

                        if (mSm != null)
                            mSm.RequestState("x", "Exit");
                    }

                    SittingInBoat bSit = new SittingInBoat(boat, a, slot, GetVehiclePostureNameKey());
                    a.Posture = bSit;
                    a.SetPostureIdleBridgeOrigin(bSit.Idle(true));

                    boat.SimIsGettingIn = false;
                }
                else
                {
                    // The posture is built with the slot returned by the Add call above and the
                    // subclass's posture name key.
                    SittingInVehicle sit = new SittingInVehicle(this, a, slot, GetVehiclePostureNameKey());

                    a.Posture = sit;

                    a.SetPostureIdleBridgeOrigin(sit.Idle(false));
                }

                // OnCarEntered runs after the posture switch, so the Sim already counts as seated
                // when the events and buffs fire.
                OnCarEntered(a);

                CancelDragOfObjectsFromInventoryOnEnteringCar(a);
                
                // Ride counting: the first ride stores 1, and later rides add one until the count
                // plus one reaches the threshold. After that the count stays fixed and every ride
                // boosts the relationship. With a threshold of 3: ride 1 stores 1, ride 2 stores
                // 2, and ride 3 sees 2 + 1 = 3 and boosts, as does every ride after it.
                int numTimesHasUsedCar = 0;
                ulong simDescId = a.SimDescription.SimDescriptionId;

                int desiredNumTimesToUseCarDependingOnTrait = a.TraitManager.HasElement(TraitNames.VehicleEnthusiast) ? kRidesToBecomeFriendsForEnthusiast : kRidesToBecomeFriends;

                if (mTimesSimHasUsedCar == null)
                {
                    mTimesSimHasUsedCar = new Dictionary<ulong, int>();
                    mTimesSimHasUsedCar.Add(simDescId, 1);
                }
                else if (!mTimesSimHasUsedCar.TryGetValue(simDescId, out numTimesHasUsedCar))
                {
                    mTimesSimHasUsedCar.Add(simDescId, 1);
                }
                else if ((numTimesHasUsedCar + 1) >= desiredNumTimesToUseCarDependingOnTrait)
                {
                    // The boost size depends on the same VehicleEnthusiast trait that chose the
                    // threshold.
                    float boost = (a.SimDescription.TraitManager.HasElement(TraitNames.VehicleEnthusiast)) ? CarRelationship.kLtrBoostPerRideForEnthusiast : CarRelationship.kLtrBoostPerRide;
                    a.SimDescription.BoostGameObjectRelationship(this, boost);
                }
                else
                {
                    mTimesSimHasUsedCar[simDescId] = numTimesHasUsedCar + 1;
                }
            }
        }

        private void CancelDragOfObjectsFromInventoryOnEnteringCar(Sim actor)
        {
            //If we are dragging an item from the actor's inventory and we hop in a car this will cancel said drag operation.
            if (LiveDragHelperModel.Singleton.TopDraggedObject == null)
            {
                return;
            }

            Inventory dragInventory = Inventory.ParentInventory(LiveDragHelperModel.Singleton.TopDraggedObject);
            // Only a drag from this Sim's own inventory is cancelled, by closing the user tool.
            // Drags from other inventories continue.
            if (dragInventory != null && dragInventory.Owner as Sim == actor)
            {
                UserToolUtils.OnClose();
            }
        }
        
        /// <summary>
        /// Returns true at once if the Sim is already seated in this vehicle. Otherwise PrePutIn
        /// routes when needed. On success the Sim changes outfit, plays get-in effects, fades out
        /// and is seated, fading back in only if a valid seat slot was assigned. On failure the Sim
        /// is faded in with zero duration and false is returned.
        /// </summary>
        public virtual bool RouteToAndGetIn(Sim a, bool bDriver)
        {
            if (a.Posture is SittingInVehicle && ((SittingInVehicle)a.Posture).Container == this)
            {
                return true;
            }
            if (PrePutIn(a))
            {
                a.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingOffLot);
                PlayGetInFXOnActor(a);
                a.FadeOut(true);
                PutIn(a, bDriver);
                if (a.Posture is SittingInVehicle && ((SittingInVehicle)a.Posture).SeatSlot != Slot.InvalidSlot)
                {
                    a.FadeIn(false);
                }
                return true;
            }
            else
            {
                a.FadeIn(false, 0f);
                return false;
            }
        }

        /// <summary>
        /// Returns true when the Sim may be seated now. That happens when it is close enough
        /// outdoors, already contained by this vehicle, or its route to the vehicle succeeds.
        /// Squared distances avoid a square root: for a car, 12 m gives 144 &gt; 100 and routes,
        /// while being indoors forces a route at any distance.
        /// </summary>
        protected bool PrePutIn(Sim a)
        {
            // The indoor test and the squared distance together decide whether the Sim must walk
            // to the vehicle first.
            bool aIsInside = GlobalFunctions.IsInside(a.Position.x, a.Position.y, a.Position.z, 0f);
            float distanceSqr = (Position - a.Position).LengthSqr();

            //We go for the car if
            //a) We are inside or
            //b) We are too far away
            float confinementDistanceSqr = (this is Boat == true) ? kPrePutInDistanceForBoat * kPrePutInDistanceForBoat : kPrePutInDistance * kPrePutInDistance;
            bool shouldRouteToTheVehicleBeforePutIn = (distanceSqr > confinementDistanceSqr || aIsInside);

            if (shouldRouteToTheVehicleBeforePutIn)
            {
                // Do not route Sim to the vehicle if no posture is available.
                if (a.Posture == null)
                {
                    return false;
                }
                // The Following code is to avoid it routing if the person is already in the car seat
                if (a.Posture != null)
                {
                    if (a.Posture.Container == this)
                    {
                        return true;
                    }
                }

                // The route result becomes the return value, so a failed walk makes
                // RouteToAndGetIn return false.
                Route carRoute = CreateGetInRoute(a);
                return a.DoRoute(carRoute);
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Plans a route to a ring around the vehicle's current position, between 2 m and
        /// kVehicleGetInRadius, with preferred spacing 0.15. Callers receive a route that is
        /// already planned.
        /// </summary>
        public virtual Route CreateGetInRoute(Sim a)
        {
            Route carRoute = a.CreateRoute();
            // The option that prefers driving away from a car at the end is turned off, because
            // this route ends at the car.
            carRoute.SetOption(Route.RouteOption.PreferDrivingAwayFromCarAtEnd, false);
            RadialRangeDestination dest = new RadialRangeDestination();
            dest.mCenterPoint = Position;
            dest.mfMinRadius = 2f; // must be at least 2m away
            dest.mfMaxRadius = kVehicleGetInRadius;
            dest.mfPreferredSpacing = 0.15f;
            dest.ScoreFunctionWeights[0] = 1f;
            carRoute.AddDestination(dest);
            carRoute.Plan();
            carRoute.ExitReasonsInterrupt = 35376;
            return carRoute;
        }
        /// <summary>
        /// Unlike the virtual GetOut(Sim, bool), the public overloads also unhide the object in the
        /// right hand, undoing what PutIn did for drivers.
        /// </summary>
        public void GetOut(Sim a)
        {
            GetOut(a, false);
            RestoreItemsInHand(a);
        }

        public void GetOut(Sim[] sims)
        {
            GetOut(sims, false);

            foreach (Sim s in sims)
            {
                RestoreItemsInHand(s);
            }
        }

        /// <summary>
        /// Clears only the Hand bit with a mask, so any other hidden flags on the held object stay
        /// set.
        /// </summary>
        public static void RestoreItemsInHand(Sim s)
        {
            GameObject go = s.GetObjectInRightHand();
            if (go != null)
                go.SetHiddenFlags(go.GetHiddenFlags() & ~HiddenFlags.Hand);
        }

        /// <summary>
        /// Removes each Sim in array order through the per-Sim GetOut. An empty array does nothing,
        /// and held items are not restored here.
        /// </summary>
        public virtual void GetOut(Sim[] sims, bool bOnReset)
        {
            int numSims = sims.Length;
            if (numSims > 0)
            {
                for (int i = 0; i < numSims; i++)
                {
                    GetOut(sims[i], bOnReset);
                }
            }
        }

        /// <summary>
        /// Counterpart to OnCarEntered: takes the Sim off the use list if present, then removes
        /// this vehicle's map tag for every active household member who has one.
        /// </summary>
        protected virtual void OnRemoveSimFromVehicle(Sim s)
        {
            if (IsActorUsingMe(s))
            {
                RemoveFromUseList(s);
            }

            if (Sim.ActiveActor != null && Sim.ActiveActor.Household != null)
            {
                foreach (Sim actor in Sim.ActiveActor.Household.AllActors)
                {
                    if (actor.MapTagManager != null && actor.MapTagManager.HasTag(this))
                    {
                        actor.MapTagManager.RemoveTag(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns a lot only when the route succeeded, no road segment remains from the current
        /// segment onward, and the destination lies on a real lot rather than the world lot. Null
        /// tells TryParkCarInSpace that there is nothing to park on.
        /// </summary>
        public Lot GetLotToParkAt(Sim driver, Route r, bool routeSuccess)
        {
            if (!routeSuccess)
            {
                return null;
            }
            if (RouteHasRoadSegmentsRemaining(r))
            {
                return null;
            }
            Lot targetlot = LotManager.GetLotAtPoint(r.PlanResult.mDestination);
            if (targetlot.IsWorldLot)
            {
                return null;
            }
            else
            {
                return targetlot;
            }
        }
        
        /// <summary>
        /// Virtual so subclasses can narrow or replace the set of spaces searched on the target
        /// lot.
        /// </summary>
        protected virtual ParkingSpace[] GetParkingSpaces(Lot targetlot)
        {
            return Queries.GetObjects<ParkingSpace>(targetlot);
        }

        /// <summary>
        /// A null lot counts as success, since there is nowhere to park. A space already reserved
        /// for this vehicle is preferred over the closest free one. False means no space fits.
        /// </summary>
        public bool TryParkCarInSpace(Lot targetlot, IUsesParkingSpace vehicle)
        {
            if (targetlot == null)
            {
                return true;
            }

            ParkingSpace[] parkingSpaces = GetParkingSpaces(targetlot);
            ParkingSpace freeSpace = GetReservedParkingSpace(parkingSpaces, vehicle);

            if (freeSpace == null)
            {
                freeSpace = GetClosestUnreservedParkingSpace(parkingSpaces, vehicle);               
            }
            
            if (freeSpace != null)
            {
                freeSpace.ParkVehicle(vehicle);
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans from the current segment to the last one and returns true at the first road
        /// interest point. At segment 2 of 4, for example, only segments 2 and 3 are checked.
        /// </summary>
        private bool RouteHasRoadSegmentsRemaining(Route r)
        {
            uint currentSegment = r.GetCurrentSegment();
            for (uint numSegments = r.GetNumSegments(); currentSegment < numSegments; currentSegment++)
            {
                RouteInterestPoint[] interestPoints = r.GetInterestPointsForSegment(currentSegment);
                foreach (RouteInterestPoint rip in interestPoints)
                {
                    if (rip.mEventType == RouteEvent.tEventType.kEventTypeRoad)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Optionally fades out instantly, then either destroys the object or only removes it from
        /// the world so it can be placed again.
        /// </summary>
        protected virtual void Release(bool fadeOut)
        {
            if (fadeOut)
            {
                FadeOut(false, false, 0.0f);
            }
            
            if (DestroyOnRelease)
            {
                Destroy();
            }
            else
            {
                RemoveFromWorld();
            }
        }
        
        /// <summary>
        /// Empty means no seats, or exactly one seat holding null. Arrays with two or more entries
        /// return true whatever they hold.
        /// </summary>
        public bool HasAnyOccupants()
        {
            Sim[] occupants = Occupants;

            int numOccupants = occupants.Length;

            if (numOccupants == 0 || (numOccupants == 1 && occupants[0] == null))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Matches the reserving vehicle by reference and returns the first match, or null.
        /// </summary>
        public static ParkingSpace GetReservedParkingSpace(ParkingSpace[] parkingSpaces, IUsesParkingSpace vehicle)
        {
            foreach (ParkingSpace ps in parkingSpaces)
            {
                if (ps.ReservedVehicle == vehicle)
                {
                    return ps;
                }
            }

            return null;
        }

        /// <summary>
        /// Skips reserved or occupied spaces, skips large spaces unless the vehicle is a
        /// FireEngine, and skips wide spaces unless it is a FoodTruckBase. Among the rest it keeps
        /// the nearest by squared distance; because the comparison is strict, a tie keeps the
        /// earlier space. Returns null if nothing fits.
        /// </summary>
        public static ParkingSpace GetClosestUnreservedParkingSpace(ParkingSpace[] parkingSpaces, IUsesParkingSpace vehicle)
        {
            ParkingSpace closestUnreservedParkingSpace = null;

            float closestDistanceSqr = float.MaxValue;

            bool isFireEngine = (vehicle is FireEngine);
            bool isFoodTruck = (vehicle is FoodTruckBase);

            foreach (ParkingSpace ps in parkingSpaces)
            {
                if (ps.ReservedVehicle == null && ps.GetParkedVehicle() == null)
                {
                    if (!isFireEngine && ps is LargeParkingSpace)
                    {
                        continue;
                    }

                    if (!isFoodTruck && ps is WideParkingSpace)
                    {
                        continue;
                    }

                    float distanceSqr = (ps.Position - vehicle.Position).LengthSqr();

                    if (distanceSqr < closestDistanceSqr)
                    {
                        closestUnreservedParkingSpace = ps;

                        closestDistanceSqr = distanceSqr;
                    }
                }
            }

            return closestUnreservedParkingSpace;
        }
        
        /// <summary>
        /// Headlights need a driver and a time inside the night window. Subclasses can override
        /// this to add conditions.
        /// </summary>
        protected virtual bool ShouldTurnHeadlightsOn()
        {
            if(this.Driver == null)
            {
                return false;
            }

            return IsValidTimeToTurnHeadlightsOn();
        }

        /// <summary>
        /// The window runs from sunset plus Car.kCarHeadlightOnSunsetTimeDelta to sunrise plus
        /// Car.kCarHeadlightOffSunriseTimeDelta. For example, a sunset of 20 and an on-delta of 0.5
        /// let lights come on from 20.5.
        /// </summary>
        protected bool IsValidTimeToTurnHeadlightsOn()
        {
            float sunriseTime = World.GetSunriseTime() + Car.kCarHeadlightOffSunriseTimeDelta;
            float sunsetTime = World.GetSunsetTime() + Car.kCarHeadlightOnSunsetTimeDelta;

            if(SimClock.IsTimeBetweenTimes(sunsetTime, sunriseTime))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always calls one of the two abstract switches, so it can resync the lights at any
        /// moment. It runs on startup, import, entry and placement.
        /// </summary>
        public void UpdateHeadlights()
        {
            if (this.ShouldTurnHeadlightsOn())
            {
                TurnHeadlightsOn();
            }
            else
            {
                TurnHeadlightsOff();
            }
        }

        /// <summary>
        /// When seasons are enabled, reports the length of each successful route to SeasonsManager.
        /// Failed routes are not reported.
        /// </summary>
        public virtual void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
            if (SeasonsManager.Enabled)
            {
                if (routeSuccess)
                {
                    float routeLength = r.GetRouteLength();
                    SeasonsManager.OnVehicleRouteFinished(routeLength);
                }
            }
        }

        /// <summary>
        /// Tears down both effect helpers once the route ends. OnRouteStarted creates them again
        /// for the next trip.
        /// </summary>
        public virtual void PostScriptAdaptorRoute()
        {
            DestroyTireEffectHelper();
            DestroyHoverEffectHelper();
        }

        /// <summary>
        /// Forwards the route result to the driver's current interaction, but only when that
        /// interaction implements ISelectVehicleInteraction.
        /// </summary>
        protected void NotifySelectVehicleInteractionOnRouteFinished(Route r, bool routeSuccess, bool atDestination, Sim driver)
        {
            Sim.ISelectVehicleInteraction interaction = driver.CurrentInteraction as Sim.ISelectVehicleInteraction;

            if(interaction != null)
            {
                interaction.OnRouteFinished(r, routeSuccess, atDestination);
            }
        }

        /// <summary>
        /// Reapplies speed and acceleration, since overrides of CarSpeed or CarAcceleration may
        /// have changed, then recreates the effect helpers for the trip.
        /// </summary>
        public virtual void OnRouteStarted()
        {
            SetCarSpeed(CarSpeed);
            SetCarAcceleration(CarAcceleration);

            CreateTireEffectHelper();
            CreateHoverEffectHelper();
        }
        
        public virtual void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
        {
            PlaceVehicleAt(carPos, carFwd);
        }
        
        /// <summary>
        /// Handles three cases. A parented vehicle is made invisible, unparented, moved and faded
        /// in. A free vehicle already in the world is simply moved. A vehicle outside the world is
        /// positioned before being added to the world and scene, then faded in. Headlights are
        /// updated last for the new state.
        /// </summary>
        protected void PlaceVehicleAt(Vector3 carPos, Vector3 carFwd)
        {
            if (InWorld)
            {
                if (Parent != null)
                {
                    // Opacity is set to zero before unparenting, so the vehicle is hidden when it
                    // leaves its container and then shows through FadeIn at the new spot.
                    SetOpacity(0, 0);
                    UnParent();
                    SetPosition(carPos);
                    SetForward(carFwd);
                    FadeIn(false);
                }
                else
                {
                    SetPosition(carPos);
                    SetForward(carFwd);
                }
            }
            else
            {
                SetPosition(carPos);
                SetForward(carFwd);
                AddToWorld();
                World.AddObjectToScene(this.ObjectId);
                FadeIn(false);
            }

            UpdateHeadlights();
        }

        /// <summary>
        /// On an unowned lot, placement is allowed when the selected Sim's household owns it as
        /// property, otherwise only in build/buy-like states or world edit mode. On an owned lot,
        /// it is allowed for an interior designer with a job there or when it is the selected Sim's
        /// home. With no selected Sim, an owned lot is always allowed.
        /// </summary>
        public static bool IsValidLotToPlace(Lot lotToTest)
        {
            Sim activeSim = PlumbBob.SelectedActor;

            if (lotToTest != null && lotToTest.Household == null)
            {
                if (activeSim != null)
                {
                    Household activeSimHousehold = activeSim.Household;

                    if (activeSimHousehold != null)
                    {
                        RealEstateManager manager = activeSimHousehold.RealEstateManager;

                        if (manager != null)
                        {
                            PropertyData prop = manager.FindProperty(lotToTest);

                            if (prop != null)
                            {
                                return true;
                            }
                        }
                    }
                }

                return GameStates.IsBuildBuyLikeState || World.IsEditInGameFromWBMode();
            }
            else
            {
                if (activeSim != null)
                {
                    if (activeSim.CareerManager != null)
                    {
                        Sims3.Gameplay.ActiveCareer.ActiveCareers.InteriorDesigner career = activeSim.CareerManager.Occupation as Sims3.Gameplay.ActiveCareer.ActiveCareers.InteriorDesigner;

                        if (career != null)
                        {
                            if (career.HasJobAtLot(lotToTest))
                            {
                                return true;
                            }
                        }
                    }

                    return (activeSim.LotHome == lotToTest);
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the value to the route system for this object id. Nothing is stored on the
        /// vehicle, which is why startup, import and route start each resend it.
        /// </summary>
        public void SetCarSpeed(float speed)
        {
            Route.SetCarSpeed(this.ObjectId, speed);
        }

        public void SetCarAcceleration(float acceleration)
        {
            Route.SetCarAcceleration(this.ObjectId, acceleration);
        }

        public void SetCarSoundSpec(RouteSoundSpec carSoundSpec)
        {
            Route.SetRouteSoundSpec(this.ObjectId, carSoundSpec);
        }

        public override bool CanBeLookedAt
        {
            get { return true; }
        }

        public override int GetLookAtInterestingness(Sim watcher)
        {
            if (this.CarRoutingComponent != null && this.CarRoutingComponent.IsRouting)
            {
                return kLookAtInterestingnessWhenMoving;
            }
            return kLookAtInterestingnessWhenNotMoving;
        }       

        protected virtual string IdleAudioName
        {
            get { return null; }
        }

        /// <summary>
        /// Starts or stops a looping idle sound; repeated calls are harmless. Enabling twice keeps
        /// a single handle, and disabling resets the handle to 0. It does nothing when the subclass
        /// has no idle audio name.
        /// </summary>
        public void IdleAudio(bool enable)
        {
            if (mVehicleAudioIdleName != null)
            {
                if (enable)
                {
                    if (mIdleAudioHandle == 0)
                    {
                        mIdleAudioHandle = Audio.StartObjectSound(ObjectId, mVehicleAudioIdleName, true);
                    }
                }
                else
                {
                    if (mIdleAudioHandle != 0)
                    {
                        Audio.StopObjectSound(ObjectId, mIdleAudioHandle);
                        mIdleAudioHandle = 0;
                    }
                }
            }
        }

        protected virtual uint BaseFadePriority()
        {
            return 0;
        }

        /// <summary>
        /// OnCarEntered checks this only for EnvironmentallyConscious Sims who are not on a
        /// carpool-style interaction.
        /// </summary>
        public virtual bool AddWastingNaturalResourcesBuff
        {
            get { return false; }
        }

        public virtual bool AddSavingTheEnvironmentBuff
        {
            get { return false; }
        }

        /// <summary>
        /// OnCarEntered checks this for every entering Sim and uses RebelRideBuffOrigin as the buff
        /// origin.
        /// </summary>
        public virtual bool AddRebelRideBuff
        {
            get { return false; }
        }

        public virtual Origin RebelRideBuffOrigin
        {
            get { return Origin.None; }
        }


        /// <summary>
        /// Decides whether owning this vehicle matters to the Sim. It is false if the Sim may not
        /// use the vehicle. It is true for windsurfboards and boats not usually used for transport,
        /// when another household member may use it, when the Sim has a different reserved vehicle,
        /// or when the Sim's inventory and home lot together hold two or more vehicles it may use.
        /// </summary>
        public bool IsOwnershipMeaningful(Sim a)
        {
            if (!ValidAgeToUse(a.SimDescription, true))
            {
                return false;
            }

            if (this is WindSurfboard || this is IBoatNotUsuallyUsedForTransportation)
            {
                return true;
            }

            List<Sim> householdFamilyMembers = a.Household.Sims;

            foreach(Sim sim in householdFamilyMembers)
            {
                if(sim != a && ValidAgeToUse(sim.SimDescription, true))
                {
                    return true;
                }
            }

            Vehicle hitchedVehicle = a.GetReservedVehicle();

            if (hitchedVehicle != null && hitchedVehicle != this)
            {
                return true;
            }

            // One counter spans both the inventory and the home lot. One usable vehicle in each is
            // enough: a bicycle in the inventory plus this car at home reaches 2.
            int numVehicles = 0;

            SimDescription aDesc = a.SimDescription;

            List<Vehicle> carryingVehicles = a.Inventory.FindAll<Vehicle>(false);

            foreach (Vehicle carryingVehicle in carryingVehicles)
            {
                if (carryingVehicle.ValidAgeToUse(aDesc, true))
                {
                    numVehicles++;
                }

                if (numVehicles >= 2)
                {
                    return true;
                }
            }

            Vehicle[] homeVehicles = a.LotHome.GetObjects<Vehicle>();

            foreach (Vehicle homeVehicle in homeVehicles)
            {
                if (homeVehicle.ValidAgeToUse(aDesc, true))
                {
                    numVehicles++;
                }

                if (numVehicles >= 2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Road spots for Sims leaving a car, returned as full matrices that include orientation.
        /// </summary>
        protected void GetSidewalkPositions(Sim sim, int numPositions, out Matrix44[] outMatrices)
        {
            GetPositionsInternal(sim, numPositions, out outMatrices, false);
        }
        
        /// <summary>
        /// Shore spots for Sims leaving a boat. Only the positions are kept, in an array with
        /// numPositions entries.
        /// </summary>
        protected void GetShorelinePositions(Sim sim, int numPositions, out Vector3[] outVectors)
        {
            Matrix44[] outMatrices = null;
            outVectors = new Vector3[numPositions];

            GetPositionsInternal(sim, numPositions, out outMatrices, true);

            int numMatricies = outMatrices.Length;

            for (int i = 0; i < numMatricies; i++)
            {
                outVectors[i] = outMatrices[i].pos.V3;
            }
        }

        /// <summary>
        /// Finds numPositions spots near a base point. For boats the base is the boat's forced
        /// get-out start, then the start of the second path of the Sim's successful route, then the
        /// vehicle position; for cars it is the second path start or the vehicle position. If the
        /// search fails, each matrix gets the base position and no orientation.
        /// </summary>
        private void GetPositionsInternal(Sim sim, int numPositions, out Matrix44[] outMatrices, bool isBoat)
        {
            outMatrices = new Matrix44[numPositions];

            Vector3[] positions;
            Quaternion[] orientations;

            ObjectGuid[] ignoreObjects = new ObjectGuid[] { this.ObjectId };

            bool hasRoutePath = false;

            Vector3 basePosition = this.Position;

            bool foundFound = false;

            if (isBoat)
            {
                Vector3 forceGetOutStartPosition = Vector3.Invalid;

                SittingInBoat postureSibi = sim.Posture as SittingInBoat;

                if (postureSibi != null)
                {
                    Boat sibiBoat = postureSibi.Container as Boat;
                    
                    if (sibiBoat != null)
                    {
                        forceGetOutStartPosition = sibiBoat.ForceGetOutStartPosition;
                    }
                }

                if (forceGetOutStartPosition != Vector3.Invalid)
                {
                    basePosition = forceGetOutStartPosition;
                }
                else if (sim.RoutingComponent != null)
                {
                    FollowRouteAction routeAction = sim.RoutingComponent.GetCurrentRouteAction() as FollowRouteAction;

                    if (routeAction != null)
                    {
                        if (routeAction.RouteKillType == FollowRouteAction.KillType.Success)
                        {
                            // More than one path means the route continues past the vehicle leg.
                            // basePosition is seeded with the Sim's position and then overwritten
                            // with the start of path 1.
                            uint numPaths = routeAction.RouteToBeFollowed.GetNumPaths();

                            if (numPaths > 1)
                            {
                                basePosition = sim.Position;

                                routeAction.RouteToBeFollowed.GetPathStartPoint(1, ref basePosition);
                            }
                        }
                    }
                }

                foundFound = World.FindPlacesToDisembarkOnShoreline(sim.Proxy, basePosition, (uint)numPositions, out positions, out orientations);
            }
            else
            {
                if (sim.RoutingComponent != null)
                {
                    FollowRouteAction routeAction = sim.RoutingComponent.GetCurrentRouteAction() as FollowRouteAction;

                    if (routeAction != null)
                    {
                        if (routeAction.RouteKillType == FollowRouteAction.KillType.Success)
                        {
                            uint numPaths = routeAction.RouteToBeFollowed.GetNumPaths();

                            if (numPaths > 1)
                            {
                                basePosition = sim.Position;

                                routeAction.RouteToBeFollowed.GetPathStartPoint(1, ref basePosition);

                                hasRoutePath = true;
                            }
                        }
                    }
                }

                // The vehicle itself is passed as an object to ignore, so it does not block its
                // own get-out spots.
                foundFound = World.FindPlacesOnRoad(null, ignoreObjects, basePosition, FindPlaceOnRoadOption.PreferUnblocked, (uint)numPositions, 1f, out positions, out orientations);
            }

            if (foundFound)
            {
                // When fewer orientations come back than were requested, the last result is
                // repeated. For 4 requested and 2 found, entries 0 and 1 use their own results and
                // entries 2 and 3 reuse entry 1.
                if (numPositions > orientations.Length)
                {
                    for (int i = 0; i < numPositions; i++)
                    {
                        int orientationIndex = i;

                        if (i >= orientations.Length)
                        {
                            orientationIndex = orientations.Length - 1;
                        }

                        outMatrices[i] = orientations[orientationIndex].ToMatrix();
                        outMatrices[i].pos = positions[orientationIndex].P4;
                    }
                }
                else
                {
                    for (int j = 0; j < numPositions; j++)
                    {
                        outMatrices[j] = orientations[j].ToMatrix();
                        outMatrices[j].pos = positions[j].P4;
                    }
                }
            }
            else
            {
                for (int i = 0; i < numPositions; i++)
                {
                    outMatrices[i].pos = basePosition.P4;
                }
            }

            // For cars following a route, the first matrix keeps its found orientation but takes
            // the next path's start as its position.
            if (hasRoutePath)
            {
                outMatrices[0].pos = basePosition.P4;
            }
        }

        /// <summary>
        /// Accepts a point only when it lies on no lot or on the world lot. The angle parameter is
        /// not used.
        /// </summary>
        protected bool IsValidGetOutPosition(float posX, float posY, float posZ, float absAngle)
        {
            Lot destLot = LotManager.GetLotAtPoint(new Vector3(posX, posY, posZ));

            if ((destLot == null) || (destLot.IsWorldLot))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes a Sim's ride count. An unknown id, or a table that was never created, is simply
        /// ignored.
        /// </summary>
        public void ClearSimDescription(ulong mSimDescId)
        {
            if (mTimesSimHasUsedCar != null)
            {
                mTimesSimHasUsedCar.Remove(mSimDescId);
            }
        }

        public virtual MapTag CreateMapTag(Sim simOwner)
        {
            return new CarMapTag(this, simOwner);
        }

        /// <summary>
        /// Returns null for an invalid description, so no relationship is made.
        /// </summary>
        public GameObjectRelationship GetNewRelationship(SimDescription simDesc)
        {
            if (simDesc.IsValid)
            {
                return new CarRelationship(simDesc, this);
            }

            return null;
        }

        public virtual void PlayGetInFXOnActor(Sim actor)
        {
        }

        public virtual void PlayGetOutFXOnActor(Sim actor)
        {
        }

        /// <summary>
        /// Special worlds get a bicycle or scooter taxi. Other worlds ask CarNpcManager for an NPC
        /// car with its driver.
        /// </summary>
        public static Vehicle CreateTaxi()
        {
            Vehicle taxi = null;

            WorldName currentWorld = GameUtils.GetCurrentWorld();

            if (Vehicle.WorldHasSpecialCarRules(currentWorld))
            {
                taxi = CreateTaxiForSpecialWorld(currentWorld);
            }
            else
            {
                taxi = CarNpcManager.Singleton.CreateNpcCarWithDriver(CarNpcManager.NpcCars.Taxi);
            }

            return taxi;
        }

        /// <summary>
        /// Marked DestroyOnRelease, so Release destroys the taxi boat instead of keeping it outside
        /// the world.
        /// </summary>
        public static Boat CreateTaxiBoat()
        {
            Boat taxi = GlobalFunctions.CreateObjectOutOfWorld("BoatTaxiBoat", ProductVersion.EP10) as Boat;

            taxi.DestroyOnRelease = true;

            return taxi;
        }

        /// <summary>
        /// Returns null for any world not listed in this switch.
        /// </summary>
        private static Vehicle CreateTaxiForSpecialWorld(WorldName world)
        {
            Vehicle taxi = null;

            switch (world)
            {
                case WorldName.France:
                case WorldName.University:
                    taxi = GlobalFunctions.CreateObjectOutOfWorld("BicycleAdultStreet", "Sims3.Gameplay.Objects.Vehicles.AdultTaxiBicycle", null) as Vehicle;
                    break;
                case WorldName.China:
                case WorldName.Egypt:
                    taxi = GlobalFunctions.CreateObjectOutOfWorld("Scooter", "Sims3.Gameplay.Objects.Vehicles.ScooterTaxi", null) as Vehicle;
                    break;
            }

            return taxi;
        }

        #region GameObject Overrides

        /// <summary>
        /// Headlights and both effect helpers are shut down before the base reset. Window snow is
        /// reapplied afterwards from the current parent.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            //We don't want headlights on when the object is being reset outside of the world    
            TurnHeadlightsOff();
            
            DestroyTireEffectHelper();
            DestroyHoverEffectHelper();

            base.DoReset(resetInformation);

            OnStartupFogSnow();
        }

        /// <summary>
        /// Turns headlights off and destroys the helpers, which unregisters the tire helper's
        /// weather listeners, before the base disposes the object.
        /// </summary>
        public override void Dispose()
        {
            TurnHeadlightsOff();
            
            DestroyTireEffectHelper();
            DestroyHoverEffectHelper();

            base.Dispose();
        }

        /// <summary>
        /// When seasons are enabled, leaving a container removes the window snow. The base method
        /// is not called.
        /// </summary>
        public override void OnUnParent(IGameObject parent)
        {
            if (SeasonsManager.Enabled)
            {
                DisableFogSnow();
            }
        }

        /// <summary>
        /// The user may pick the vehicle up only when its owner lot is either the lot it stands on
        /// or the selected Sim's home lot.
        /// </summary>
        public override bool HandToolAllowUserPickup()
        {
            Lot ownerLot = GetOwnerLot();

            return ownerLot == LotCurrent || ownerLot == PlumbBob.SelectedActor.LotHome;
        }

        /// <summary>
        /// Restores full opacity after placement. If the vehicle was placed into a vehicle
        /// container with seasons enabled, window snow is added.
        /// </summary>
        public override void OnHandToolPlacement()
        {
            base.OnHandToolPlacement();
            SetOpacity(1f, 0f);

            if (SeasonsManager.Enabled && Parent is IVehicleContainer)
            {
                EnableFogSnow();
            }
        }
        #endregion

        /// <summary>
        /// Reads one XML resource with two tables: car rows fill the ParkingSpace list and boat
        /// rows fill the MooringPost list.
        /// </summary>
        public static void ParsePurchasableVehicles()
        {
            Sims3.Gameplay.Utilities.XmlDbData data = Sims3.Gameplay.Utilities.XmlDbData.ReadData("PurchasableVehicles");
            Vehicle.ParsePurchasableVehiclesData(data, "CarData", ref Sims3.Gameplay.Objects.Vehicles.ParkingSpace.sPurchasableVehicleInfo);
            Vehicle.ParsePurchasableVehiclesData(data, "BoatData", ref MooringPost.sPurchasableVehicleInfo);
        }

        /// <summary>
        /// Each row supplies a MedatorName and an optional ProductVersion, which defaults to
        /// BaseGame. Rows for products that are not installed, or names with no resource key, are
        /// skipped. A row is added only when a build/buy product is found, and its thumbnail, name,
        /// description and price are copied from that product.
        /// </summary>
        public static void ParsePurchasableVehiclesData(Sims3.Gameplay.Utilities.XmlDbData xmlData, string tableName, ref List<VehicleInfo> purchasableVehicleInfo)
        {
            Sims3.Gameplay.Utilities.XmlDbTable xmlDbTable = null;

            xmlData.Tables.TryGetValue(tableName, out xmlDbTable);

            foreach (Sims3.Gameplay.Utilities.XmlDbRow row in xmlDbTable.Rows)
            {
                ProductVersion prodVersion;

                row.TryGetEnum<ProductVersion>("ProductVersion", out prodVersion, ProductVersion.BaseGame);

                if (GameUtils.IsInstalled(prodVersion) == false)
                {
                    continue;
                }

                VehicleInfo info = new VehicleInfo();

                info.MedatorName = row.GetString("MedatorName");
                info.ProdVersion = prodVersion;

                info.ResKey = GlobalFunctions.CreateProductKey(info.MedatorName, info.ProdVersion);

                if (info.ResKey == ResourceKey.kInvalidResourceKey)
                {
                    continue;
                }
                else
                {
                    info.BuildBuyProd = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.RealEstateObject, info.ResKey);

                    if (info.BuildBuyProd == null)
                    {
                        if (info.ProdVersion == ProductVersion.MaxValue)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        info.ThumbKey = new ThumbnailKey(info.BuildBuyProd.ProductResourceKey, ThumbnailSize.Medium);
                        info.LocName = info.BuildBuyProd.CatalogName; 
                        info.Description = info.BuildBuyProd.Description;
                        // The price is truncated to a whole number by the int cast.
                        info.Cost = (int)info.BuildBuyProd.Price;

                        purchasableVehicleInfo.Add(info);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one picker row per purchasable vehicle, with a thumbnail, text and price, all in
        /// a single tab. It returns the chosen VehicleInfo only when exactly one row comes back; a
        /// cancel or any other count returns null.
        /// </summary>
        private static VehicleInfo ShowBuyDialog(Sim sim, ISupportsBuyingVehicles target)
        {
            VehicleInfo returnInfo = null;
            List<Sims3.UI.ObjectPicker.RowInfo> rows = new List<Sims3.UI.ObjectPicker.RowInfo>();

            List<VehicleInfo> vehicles = target.GetPurchasableVehicleInfo();

            foreach (VehicleInfo info in vehicles)
            {
                List<Sims3.UI.ObjectPicker.ColumnInfo> cols = new List<Sims3.UI.ObjectPicker.ColumnInfo>();
                cols.Add(new Sims3.UI.ObjectPicker.ThumbAndTextColumn(info.ThumbKey, info.LocName, info.Description));
                cols.Add(new Sims3.UI.ObjectPicker.MoneyColumn(info.Cost));
                Sims3.UI.ObjectPicker.RowInfo rowInfo = new Sims3.UI.ObjectPicker.RowInfo(info, cols);
                rows.Add(rowInfo);
            }
            // define headers
            List<Sims3.UI.ObjectPicker.HeaderInfo> columns = new List<Sims3.UI.ObjectPicker.HeaderInfo>();
            columns.Add(new Sims3.UI.ObjectPicker.HeaderInfo("Gameplay/Objects/Register/ShoppingRegister:BuyVehicleColumnName", "Gameplay/Objects/Register/ShoppingRegister:BuyVehicleColumnTooltip", 200));
            columns.Add(new Sims3.UI.ObjectPicker.HeaderInfo("Ui/Caption/Shopping/Cart:Price", "Ui/Tooltip/Shopping/Cart:Price"));
            // one tab for all items
            List<Sims3.UI.ObjectPicker.TabInfo> inventory = new List<Sims3.UI.ObjectPicker.TabInfo>();
            inventory.Add(new Sims3.UI.ObjectPicker.TabInfo("coupon", Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:AvailableVehicles"), rows));
            List<Sims3.UI.ObjectPicker.RowInfo> results = Sims3.UI.SimplePurchaseDialog.Show(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Objects/Register/ShoppingRegister:BuyVehicleTitle"), sim.FamilyFunds, inventory, columns, true);

            if (results != null && results.Count == 1)
            {
                returnInfo = results[0].Item as VehicleInfo;
            }

            return returnInfo;
        }
        
        /// <summary>
        /// When seasons are enabled and the new parent is a vehicle container, window snow is
        /// added. OnUnParent handles the matching removal.
        /// </summary>
        public void OnParentedToGameObject(IGameObject newParent)
        {
            if (SeasonsManager.Enabled && newParent is IVehicleContainer)
            {
                EnableFogSnow();
            }
        }

        /// <summary>
        /// Sets the window snow from the current parent on startup, import and reset, so a vehicle
        /// loaded inside a container keeps its snow.
        /// </summary>
        private void OnStartupFogSnow()
        {
            if (SeasonsManager.Enabled && Parent is IVehicleContainer)
            {
                EnableFogSnow();
            }
            else
            {
                DisableFogSnow();
            }
        }

        /// <summary>
        /// The snow color override and the object snow flag are set together here and cleared
        /// together in DisableFogSnow.
        /// </summary>
        private void EnableFogSnow()
        {
            World.ObjectSetVisualOverride(ObjectId, eVisualOverrideTypes.SnowColor, null);
            World.SetObjectSnow(ObjectId, true);
        }

        private void DisableFogSnow()
        {
            World.ObjectRemoveVisualOverride(ObjectId, eVisualOverrideTypes.SnowColor);
            World.SetObjectSnow(ObjectId, false);
        }

        /// <summary>
        /// Buys a vehicle from a vendor object. The picker selects a model, the object is created
        /// outside the world, parked at the target when possible or else put in the actor's
        /// inventory, then paid for and assigned to the actor's home lot.
        /// </summary>
        public sealed class BuyVehicleFromISupportsBuyingVehicles : ImmediateInteraction<Sim, ISupportsBuyingVehicles>
        {
            private sealed class Definition : ImmediateInteractionDefinition<Sim, ISupportsBuyingVehicles, BuyVehicleFromISupportsBuyingVehicles>
            {
                /// <summary>
                /// On residential lots, only Sims who may treat the lot as home can buy. Every
                /// other lot type passes.
                /// </summary>
                protected override bool Test(Sim actor, ISupportsBuyingVehicles target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    Lot targetLot = target.LotCurrent;

                    if (targetLot.LotType == LotType.Residential)
                    {
                        if (!targetLot.CanSimTreatAsHome(actor))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                VehicleInfo vehicleInfo = Vehicle.ShowBuyDialog(Actor, Target);

                if (vehicleInfo != null)
                {
                    IGameObject createdObject = GlobalFunctions.CreateObjectOutOfWorld(vehicleInfo.MedatorName, vehicleInfo.ProdVersion);

                    if (createdObject == null)
                    {
                        return false;
                    }

                    Vehicle vehicleObject = createdObject as Vehicle;

                    // A created object that is not a Vehicle is destroyed, so nothing is left
                    // outside the world.
                    if (vehicleObject == null)
                    {
                        createdObject.Destroy();
                        return false;
                    }

                    bool targetHasVehicleAttached = (Target.GetContainedVehicle() != null);

                    // The inventory is used when the target already holds a vehicle, stands on a
                    // community lot, or parking fails. If the inventory will not take the vehicle,
                    // it is destroyed and no money is charged.
                    if (targetHasVehicleAttached || Target.LotCurrent.IsCommunityLot || (Target.TryParkVehicle(vehicleObject) == false))
                    {
                        if (Actor.Inventory.TryToAdd(vehicleObject) == false)
                        {
                            vehicleObject.Destroy();
                            return false;
                        }

                        // The icon flies from 150 units up and to the left of a point 10 right of
                        // the Live models tab, ending at that point. A tab at (500, 700) gives a
                        // target of (510, 700) and an origin of (360, 550).
                        Vector2 globalPosition = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.LiveModels);
                        globalPosition.x += 10;
                        Vector2 origin;
                        origin.x = globalPosition.x - 150f;
                        origin.y = globalPosition.y - 150f;

                        IconZoop.Zoop(null, UIUtils.GetUIImageFromThumbnailKey(vehicleInfo.ThumbKey), origin, globalPosition, false, vehicleObject, null, false, 0.8f);
                    }

                    // Funds are charged only after the vehicle has been parked or stored.
                    Actor.ModifyFunds(-vehicleInfo.Cost);
                    vehicleObject.SetOwnerLot(Actor.LotHome);
                }

                return true;
            }
        }

        /// <summary>
        /// Takes the driver seat if it is empty, otherwise a passenger seat, through the same
        /// route-and-get-in path used in play.
        /// </summary>
        private sealed class DEBUG_GetInVehicle : Interaction<Sim, Vehicle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Target.Driver == null)
                {
                    Target.RouteToAndGetIn(Actor, true);
                }
                else
                {
                    Target.RouteToAndGetIn(Actor, false);
                }
                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, Vehicle, DEBUG_GetInVehicle>
            {
                protected override string GetInteractionName(Sim a, Vehicle target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
                {
                    return "DEBUG_GetInVehicle";
                }
                protected override bool Test(Sim a, Vehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Empties every seat, then puts the vehicle back in the world and fades it in, unless
        /// getting out destroyed it.
        /// </summary>
        private sealed class DEBUG_GetOutVehicle : ImmediateInteraction<Sim, Vehicle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                Target.GetOut(Target.Occupants);
                if (!Target.HasBeenDestroyed)
                {
                    Target.AddToWorld();
                    Target.FadeIn();
                }

                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Vehicle, DEBUG_GetOutVehicle>
            {
                protected override string GetInteractionName(Sim a, Vehicle target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
                {
                    return "DEBUG_GetOutVehicle";
                }
                protected override bool Test(Sim a, Vehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Uses the public GetOut, so held items are restored, with commodity updates running
        /// around the removal.
        /// </summary>
        public class GetOutOfVehicle : Interaction<Sim, Vehicle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                BeginCommodityUpdates();
                this.Target.GetOut(this.Actor);
                EndCommodityUpdates(succeeded: true);
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Vehicle, GetOutOfVehicle>
            {
                protected override string GetInteractionName(Sim a, Vehicle target, InteractionObjectPair interaction)
                {
                    return "HIDDEN: GetOut";
                }
                protected override bool Test(Sim a, Vehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Turns on window snow directly, without checking the seasons or container conditions.
        /// </summary>
        private sealed class DEBUG_FrostVehicleWindows : ImmediateInteraction<Sim, Vehicle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (!Target.HasBeenDestroyed)
                {
                    Target.EnableFogSnow();
                }

                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Vehicle, DEBUG_FrostVehicleWindows>
            {
                protected override string GetInteractionName(Sim a, Vehicle target, InteractionObjectPair interaction)
                {
                    return "DEBUG_FrostVehicleWindows";
                }
                protected override bool Test(Sim a, Vehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Removes window snow directly, leaving it to the next startup, reset or parenting change
        /// to set it again.
        /// </summary>
        private sealed class DEBUG_UnFrostVehicleWindows : ImmediateInteraction<Sim, Vehicle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (!Target.HasBeenDestroyed)
                {
                    Target.DisableFogSnow();
                }

                return true;
            }

            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, Vehicle, DEBUG_UnFrostVehicleWindows>
            {
                protected override string GetInteractionName(Sim a, Vehicle target, InteractionObjectPair interaction)
                {
                    return "DEBUG_UnFrostVehicleWindows";
                }
                protected override bool Test(Sim a, Vehicle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// One purchasable model as read by ParsePurchasableVehiclesData and shown by
        /// ShowBuyDialog. MedatorName and ProdVersion are used to create the object after purchase,
        /// and Cost is charged to the buyer.
        /// </summary>
        public class VehicleInfo
        {
            public String MedatorName;
            public String LocName;
            public String Description;
            public ThumbnailKey ThumbKey;
            public int Cost;
            public ProductVersion ProdVersion;
            public ResourceKey ResKey;
            public BuildBuyProduct BuildBuyProd;
        }
    }
}
