/*
 * Implements the door object for one floor of an elevator column: it owns a contained
 * ElevatorInterior, a routing portal component and the pie-menu interactions for riding alone or
 * with followers, WooHoo and repainting. Sims reach a door through RouteToElevator. The portal
 * component's approach, start and stop callbacks then register Sims with the interior's portal,
 * teleport them between floors and open or close the doors. Door state lives in mIsOpen and
 * mIsAnimating, while effects and sounds are tracked by handles that KillAllEffects and DoReset
 * clear. WooHoo runs as two linked instances that step through shared synchronization levels, and
 * the initiating instance drives the animation for both Sims. On lots with virtual residential
 * slots, CanTravelInElevator and IsAllowedThrough limit who may ride.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.SACS;
using static Sims3.SimIFace.Simulator;
using Sims3.UI;
using CommonMathUtils = Sims3.SimIFace.MathUtils;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.CAS;
using Converter = System.Converter<object, Sims3.Gameplay.Actors.Sim>;
using RouteFlags = Sims3.SimIFace.Route.RouteOption;
using static Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions;
using Sims3.Gameplay.Socializing;
using static Sims3.Gameplay.Core.Terrain;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects.Elevator
{
	/// <summary>
	/// Implements IElevatorObject, so ElevatorInterior.GetElevatorColumnObjects returns it
	/// alongside the other floors, where callers cast the entries back to ElevatorDoors. The
	/// room-connection methods at the end of the class answer pathfinding questions about the two
	/// sides of the doors.
	/// </summary>
	public class ElevatorDoors : GameObject, IElevatorObject, IPortalConnectionObject, IDoNotGetFogged, IHasPortalComponent, INotHauntable
    {
		#region Tunables
		/// <summary>
		/// Passed to Pregnancy.ShouldImpregnate as the chance when a Try For Baby WooHoo succeeds,
		/// on the 0-100 scale named in its tuning comment.
		/// </summary>
		[Tunable]
        [TunableComment("Range: 0-100. Chance of Sim getting Pregnant on TryForBaby.")]
		private static float kBabyMadeChance = 20;
		
		//pie menu WooHoo test values
		[TunableComment("Assuming the two Sims can be romantic, if the LTR is >= than this value this, the Sim will be in the Sim Picker for WooHoo.")]
		[Tunable]
		private static float kWooHooLTRAcceptRegardlessofMood = 80;
		
        /// <summary>
        /// Together with kWooHooLTRAcceptRegardlessofMood and kWooHooMinMood, this feeds
        /// DoSimsMeetWooHooRequirements, which decides who appears in the WooHoo pickers and
        /// whether the WooHoo entry shows at all.
        /// </summary>
        [Tunable, 
		TunableComment("Assuming the two Sims can be romantic, if the LTR is >= than this value this, the Sim will be in the Sim Picker for WooHoo if their mood is >= kWooHooMinMood.")]
		private static float kWooHooLTRAcceptIfInGoodMood = 60;
		
        [Tunable, TunableComment("This is the mood requirement for kWooHooLTRAcceptIfInGoodMood.")]
		private static int kWooHooMinMood = 40;

        /// <summary>
        /// Rolled with RandomChance01 in WooHoo.Run, so 0.1 means about one attempt in ten plays
        /// the reject branch instead of the full animation.
        /// </summary>
        [Tunable, TunableComment("Chance of failure (0-1) of the WooHoo interaction.")]
		private static float kWooHooFailureChance = .1f;
		
        /// <summary>
        /// Applied to the liking in the relationship fetched from WooHooee to WooHooer once the
        /// accept animation finishes.
        /// </summary>
        [TunableComment("Relationship increase between sims on WooHoo accept."), Tunable]
		private static float kWooHooAcceptRelIncrease = 10;
		
        /// <summary>
        /// Applied to that same relationship on the reject branch; the negative value lowers
        /// liking.
        /// </summary>
        [Tunable, TunableComment("Relationship hit between sims on WooHoo reject.")]
		private static float kWooHooRejectRelHit = -10;
		
		//Routing
        [TunableComment("Chance of failure (0-1) of the last sim exiting (doors will close on them).")] //chance 1 is SUPER high since it happens on the actor exiting as well
        [Tunable]
        private static float kLastOutFailureChance = 0.1f;
        

		/// <summary>
		/// Prefix for every key built by LocalizeString, which joins it to the entry name with a
		/// colon.
		/// </summary>
		private static readonly string sLocalizationKey = @"Sims3/Gameplay/Objects/Elevator/ElevatorDoors";
        
		/// <summary>
		/// Read by GetRouteDestinationForElevator as the minimum and maximum radius of the routing
		/// target around the outside slot. With 0 and 3, a Sim may stop anywhere from the slot
		/// itself out to 3 units away.
		/// </summary>
		[Tunable, TunableComment("Range the sim will route away from the elevator when routing to a specific elevator.")]
		private static float[] kRoutingRange = new float[] {0, 3f};
		
        /// <summary>
        /// Converted to radians for the routing cone, which points against the outside slot's
        /// forward direction.
        /// </summary>
        [TunableComment("Angle of the cone that the sim will route away from the elevator (in degrees)."), Tunable]
		private static float kRoutingConeAngle = 135f;
		
		//effects
        [Tunable, TunableComment("Time in sim minutes that we should wait while displaying default elevator effects.")]
		public static float kDefaultEffectsTime = 3;
		
        /// <summary>
        /// Used both as the delay the car is held before leaving and as the sleep while the arrive
        /// effect plays in OnApproachingPortalObject.
        /// </summary>
        [Tunable, TunableComment("Time in sim minutes that we should wait while displaying the arrive elevator effect.")]
		public static float kLongEffectsTime = 7;

        /// <summary>
        /// Timeout passed to every WaitForSynchronizationLevelWithSim call and to the SimLine wait
        /// in WooHoo.Run.
        /// </summary>
        [TunableComment("Time in sim minutes that a sim will wait for syncing up during the woohoo interaction.  Used for gathering sims on different floors."), Tunable]
		public static float kWooHooSyncTime = 30;
		
        /// <summary>
        /// Capacity given to the SimQueue built for Line.
        /// </summary>
        [TunableComment("Maximum number of sims that should be waiting in line for the elevator."), Tunable]
		private static int kMaxSimsInElevatorLine = 12;

        /// <summary>
        /// Minutes before the alarm armed in OnApproachingPortalObject closes doors that were
        /// opened for a Sim who never boarded.
        /// </summary>
        [Tunable, TunableComment("The elevator door can sometimes remain open if a sim has cancelled their route in. This is the amount of time before the door will close on its own.")]
		private static float kElevatorDoorOpenTimeoutTime = 30;
		
		//Failure times
        [Tunable, TunableComment("Time in sim minutes that the elevator will remained closed during a woohoo fail after sims enter.  Gaussian distribution.")]
		public static float[] kWooHooFailWaitTime = new float[]{1, 10};//Gaussian
		
        /// <summary>
        /// Like kWooHooFailWaitTime, its two entries are the two arguments of
        /// RandomFloatGaussianDistribution. This wait applies only to the partner who is put out
        /// after a rejected WooHoo.
        /// </summary>
        [Tunable, TunableComment("Time in sim minutes that the elevator will remained closed after a woohoo fail to give time for the kicked out sim to route away.  Gaussian distribution.")]
		public static float[] kWooHooFailKickerOutWaitTime = new float[] {1, 3};
		#endregion
		
		/// <summary>
		/// Slot on the floor side of the doors. It starts the single portal lane, and arriving
		/// riders are teleported here.
		/// </summary>
		public const Slot kDoorOutsideRoutingSlot = Slot.RoutingSlot_0;
		/// <summary>
		/// Slot just inside the doors. It ends the portal lane, and OnPortalStop moves stalled Sims
		/// here when they stopped nearer the outside slot.
		/// </summary>
		const Slot kDoorInsideRoutingSlot = Slot.RoutingSlot_1;
		/// <summary>
		/// Containment slot that holds the ElevatorInterior created by TryCreateInteriorObject.
		/// </summary>
		const Slot kInteriorObjSlot = Slot.ContainmentSlot_0;
		/// <summary>
		/// Spot inside the car used for the get-out failure animation, for the rejected partner and
		/// as the centre of the censor jig.
		/// </summary>
		const Slot kDoorInsideFailRoutingSlot = Slot.RoutingSlot_3;
        
        /// <summary>
        /// Applied to a Sim's lighting while it rides, and removed again on exit by passing null.
        /// </summary>
        public static readonly string kCustomLightRigName = "CAS";

		/// <summary>
		/// Null until OnStartup has added the component, or whenever the portal component is of
		/// another type.
		/// </summary>
		public ElevatorDoorsPortalComponent ElevatorDoorsPortal
		{
			get { return PortalComponent as ElevatorDoorsPortalComponent; }
		}
		
		/// <summary>
		/// Reads the interior from its containment slot on every access, so it is null when the
		/// slot is empty or holds another type.
		/// </summary>
		public ElevatorInterior InteriorObj
		{
			get { return GetContainedObject(kInteriorObjSlot) as ElevatorInterior; }
		}

        /// <summary>
        /// Created lazily by the first open or close and reused after that. DoReset disposes it so
        /// the next door call acquires a fresh one.
        /// </summary>
        StateMachineClient mStateMachineClient;
        /// <summary>
        /// Logical door state. It flips before the open or close animation is requested, and
        /// WooHooRejectCallback sets it false directly with no animation.
        /// </summary>
        public bool mIsOpen = false;
        /// <summary>
        /// Set while an open or close request is in flight. Both door methods spin on
        /// Simulator.Sleep(0) while it is set.
        /// </summary>
        bool mIsAnimating = false;

        /// <summary>
        /// Handle of the looping interior music. Zero means none is playing, which
        /// OpenElevatorDoors checks so the music starts only once.
        /// </summary>
        uint mElevatorMuzak = 0;
        /// <summary>
        /// Handle of the arrive or leave sound on the door object itself; zero means none.
        /// </summary>
        uint mArriveDepartSFX = 0;

        /// <summary>
        /// Call-button arrow effect started by StartButtonEffect.
        /// </summary>
        VisualEffect mArrowEffect;
        /// <summary>
        /// Arrive or leave effect. Only one is tracked, because each Start method calls
        /// KillAllEffects first.
        /// </summary>
        VisualEffect mDoorEffect;

        /// <summary>
        /// Exposes Line through the base SimLine property, which WooHoo.Run waits on to cut to the
        /// head of the queue.
        /// </summary>
        public override SimQueue SimLine
        {
            get { return Line; }
        }

		/// <summary>
		/// Queue that leaves waiting Sims where they stand instead of moving them to a spot.
		/// OnPortalActionReset and WooHoo.Cleanup remove Sims from it.
		/// </summary>
		public SimQueue Line = new SimQueue(SimQueue.WaitLocation.StayAtCurrentLocation, kMaxSimsInElevatorLine);

        #region GameObject Overrides
        public ElevatorDoors()
        { }

		/// <summary>
		/// Creates the interior before base.OnCreation, so the containment slot is filled as the
		/// object comes into being.
		/// </summary>
		public override void OnCreation()
		{
			TryCreateInteriorObject();
			base.OnCreation();
		}

        /// <summary>
        /// Registers the portal component and the six pie-menu interactions; DEBUG_ToggleDoors is
        /// added separately through AddDebugInteractions.
        /// </summary>
        public override void OnStartup()
        {
            AddComponent<ElevatorDoorsPortalComponent>();
            AddInteraction(GoToFloor.Singleton);
            AddInteraction(GoToFloorWith.Singleton);
            AddInteraction(GoToSpecificFloor.Singleton);
            AddInteraction(GoToSpecificFloorWith.Singleton);
            AddInteraction(WooHoo.Singleton);
            AddInteraction(SetInteriorColor.Singleton);

            //HACK for unary pick, set non-interactive 
            SetOpacity(1, 0);
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_ToggleDoors.Singleton);
        }

        /// <summary>
        /// Offers the interior repaint proxy in build and buy mode, where
        /// SetInteriorColor.AddInteractions skips its live-mode resident check.
        /// </summary>
        protected override void AddBuildBuyInteractions(List<InteractionDefinition> buildBuyInteractions)
        {
            buildBuyInteractions.Add(SetInteriorColor.Singleton);
            base.AddBuildBuyInteractions(buildBuyInteractions);
        }

        /// <summary>
        /// Stops effects on the doors and every sound on the interior before base.Dispose, so
        /// nothing keeps playing after the object goes away.
        /// </summary>
        public override void Dispose()
        {
            KillAllEffects();
            
            //destruction should happen BEFORE dispose and FX MUST be destroyed and  not just stopped because we are the last sim off of the elevator
            ElevatorInterior interiorObj = InteriorObj; 
            if(interiorObj != null)
            {
                Audio.StopAllObjectSound(interiorObj.ObjectId);
            }
            
            base.Dispose();
        }

        public override void OnHandToolPlacement()
        {
            Tutorialette.TriggerLesson(Lessons.Elevators, null);
        }

		/// <summary>
		/// Asks ElevatorInterior to update all elevator portals on the lot before the base deletion
		/// runs.
		/// </summary>
		public override void OnHandToolDeleted()
		{
			ElevatorInterior.ElevatorPortalComponent.UpdateAllElevatorPortalsOnLot(LotCurrent);
			base.OnHandToolDeleted();
		}
		
        /// <summary>
        /// After loading content, the portals are rebuilt from the current slot positions; the base
        /// result is returned unchanged.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
			bool ret = base.ImportContent(resKeyTable, objIdTable, reader);
			RefreshPortal();
			return ret;
        }
		#endregion
		
        /// <summary>
        /// Creates the interior only for a valid object with an empty slot, so calling it again
        /// never adds a second interior.
        /// </summary>
        private void TryCreateInteriorObject()
        {
            if (Sims3.SimIFace.Objects.IsValid(ObjectId))
            {
                if (!IsSlotOccupied(kInteriorObjSlot))
                {
                    GlobalFunctions.CreateObjectParentedToSlot("elevatorDecoInterior", ProductVersion.EP3,
                                                                                      this, kInteriorObjSlot, null,
                                                                                      null);
                }
            }
        }

        /// <summary>
        /// Clears the animation client, effects, interior sounds and both door flags. This leaves
        /// the doors logically closed with no busy flag, so later open or close calls do not wait
        /// forever.
        /// </summary>
        protected override void DoReset(ResetInformation resetInformation)
        {
            if (mStateMachineClient != null)
            {
                mStateMachineClient.Dispose();
                mStateMachineClient = null;
            }

            KillAllEffects();

            if (InteriorObj != null)
            {
                Audio.StopAllObjectSound(InteriorObj.ObjectId);
            }

            mIsOpen = false;
            mIsAnimating = false;
            
            base.DoReset(resetInformation);
        }

        /// <summary>
        /// Example: the name GoToFloor is looked up under sLocalizationKey followed by
        /// ":GoToFloor".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

		/// <summary>
		/// On lots with virtual residential slots, each door in the active Sim's column is checked
		/// with CanTravelInElevator. The elevator lesson is triggered for the first door the Sim
		/// may not use, and break keeps it from firing twice.
		/// </summary>
		public override void OnPick(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit)
		{
			base.OnPick(eventArgs, gameObjectHit);
			//THIS IS A RESIDENTIAL LOT
			if(LotCurrent.HasVirtualResidentialSlots)
			{
				Sim activeSim = Sim.ActiveActor;
				if(activeSim != null)
				{
					List<IElevatorObject> elevatorObjects = ElevatorInterior.GetElevatorColumnObjects(this, false);
					foreach(IElevatorObject obj in elevatorObjects)
					{
						ElevatorDoors elevatorDoors = obj as ElevatorDoors;
						if(elevatorDoors != null)
						{
							if(!elevatorDoors.CanTravelInElevator(activeSim))
							{
								Tutorialette.TriggerLesson(Lessons.Elevators, activeSim);
								break;
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Removes and then re-adds the portals so a rebuild never stacks a second copy; does
        /// nothing before the component exists.
        /// </summary>
        private void RefreshPortal()
        {
            if (ElevatorDoorsPortal != null)
            {
                ElevatorDoorsPortal.RemovePortals();
                ElevatorDoorsPortal.AddPortals();
            }
        }

        /// <summary>
        /// Waits for any in-flight open or close, then acts only if the doors are closed. The flag
        /// flips first, the interior music starts if not already playing, and the state machine is
        /// asked for the OpenDoor state. The finally block always clears mIsAnimating, even if the
        /// state machine throws.
        /// </summary>
        public void OpenElevatorDoors()
        {
            try
            {
                while (mIsAnimating)
                {
                    Simulator.Sleep(0);
                }

                if (mIsOpen == false)
                {
                    mIsOpen = true;
                    mIsAnimating = true;

                    // Start the muzak
                    if (mElevatorMuzak == 0)
                    {
                        // Music is attached to the interior object, which is why Dispose and
                        // DoReset stop the interior's sounds.
                        mElevatorMuzak = Audio.StartObjectSound(InteriorObj.ObjectId, "elev_muzak", true);
                    }

                    if(mStateMachineClient == null)
                    {
                        mStateMachineClient = mStateMachineClient = StateMachineClient.Acquire(ObjectId, "elevator", AnimationPriority.kAPDefault, false);
                    }
                    mStateMachineClient.SetActor("elevatorExterior", this);
                    mStateMachineClient.EnterState("elevatorExterior", "Enter");
                    mStateMachineClient.RequestState("elevatorExterior", "OpenDoor");
                    
                }
            } finally {
                mIsAnimating = false;
            }
        }

        /// <summary>
        /// Mirrors OpenElevatorDoors for closing. The finally block stops the interior music
        /// whenever a handle exists and the interior is present, even when the doors were already
        /// flagged closed. This covers WooHooRejectCallback, which clears mIsOpen without touching
        /// the music.
        /// </summary>
        public void CloseElevatorDoors()
        {
            try
            {
                while (mIsAnimating)
                {
                    Simulator.Sleep(0);
                }

                if (mIsOpen == true)
                {
                    mIsOpen = false;
                    mIsAnimating = true;

                    if(mStateMachineClient == null)
                    {
                        mStateMachineClient = mStateMachineClient = StateMachineClient.Acquire(ObjectId, "elevator", AnimationPriority.kAPDefault, false);
                    }
                    mStateMachineClient.SetActor("elevatorExterior", this);
                    mStateMachineClient.EnterState("elevatorExterior", "Enter");
                    mStateMachineClient.RequestState("elevatorExterior", "CloseDoor");
                }
            } finally {
                mIsAnimating = false;
                // End the muzak
                if (mElevatorMuzak != 0 && InteriorObj != null) //Removed mIsOpen since we can close when woohooing
                {
                    Audio.StopObjectSound(InteriorObj.ObjectId, mElevatorMuzak);
                    mElevatorMuzak = 0;
                }
            }
        }
        #region Elevator Callbacks
        /// <summary>
        /// Gives the riding Sim the custom light rig named by kCustomLightRigName.
        /// </summary>
        public void OnEnterElevator(Sim s)
		{
			World.ObjectSetCustomLightRig(s.ObjectId, kCustomLightRigName);
		}

        /// <summary>
        /// Clears the Sim's light rig. When no Sim uses the doors and no elevator request is
        /// pending, TriggerLeaveEffect runs as a one-shot function, because it closes the doors and
        /// sleeps.
        /// </summary>
        public void OnExitElevator(Sim s)
        {
			World.ObjectSetCustomLightRig(s.ObjectId, null);
			if( ( InUse == false ) && ( InteriorObj.ElevatorPortal.IsElevatorRequested == false ) )
			{
				StartOneShotFunction( new Function( TriggerLeaveEffect ), OneShotFunctionDisposeFlag.OnReset );
			}
        }

        /// <summary>
        /// Closes the doors, plays the up or down leave effect and then removes it. With no
        /// interior, the direction defaults to down.
        /// </summary>
        public void TriggerLeaveEffect()
        {
            // Close the doors
            CloseElevatorDoors();
            
            // Start the going direction effect
            bool headingUp = false;
			if( InteriorObj != null )
			{
				headingUp = InteriorObj.ElevatorPortal.IsElevatorGoingUp();
			}
            StartLeaveEffects( headingUp );
            // Converts the tunable minutes to simulator ticks; with the default 3, the leave
            // effect shows for three sim minutes.
            Simulator.Sleep( (uint)SimClock.ConvertToTicks( ElevatorDoors.kDefaultEffectsTime, TimeUnit.Minutes ) );
            KillAllEffects();
        }

        /// <summary>
        /// A true fromUp picks the up-arrive effect. Any earlier effect and sound are killed first,
        /// so only this pair is tracked.
        /// </summary>
        public void StartArriveEffects(bool fromUp)
        {
            KillAllEffects();
            
            string effectName = fromUp ? "ep3ElevatorUpArrive" : "ep3ElevatorDownArrive";
            mDoorEffect = VisualEffect.Create(effectName);
            // Door effects attach to the FXTrails slot of the doors.
            mDoorEffect.ParentTo(this, Slot.FXTrails);
            mDoorEffect.Start();
            
            mArriveDepartSFX = Audio.StartObjectSound( ObjectId, "elev_arrive", false);
        }

        /// <summary>
        /// Same pattern as StartArriveEffects, with the leave effect and sound chosen by headingUp.
        /// </summary>
        public void StartLeaveEffects( bool headingUp )
        {
            KillAllEffects();
            
            string effectName = headingUp ? "ep3ElevatorUpLeave" : "ep3ElevatorDownLeave";
            mDoorEffect = VisualEffect.Create(effectName);
            mDoorEffect.ParentTo(this, Slot.FXTrails);
            mDoorEffect.Start();
            
            mArriveDepartSFX = Audio.StartObjectSound( ObjectId, "elev_leave", false);
        }

        /// <summary>
        /// Adds the call-button arrow, which runs until KillAllEffects removes it.
        /// </summary>
        public void StartButtonEffect( bool headingUp)
        {
            string effectName = headingUp ? "ep3elevatorArrowUp" : "ep3elevatorArrowDown";
            mArrowEffect = VisualEffect.Create(effectName);
            mArrowEffect.ParentTo(this, Slot.FXTrails);
            mArrowEffect.Start();
        }
        
        /// <summary>
        /// Hard-stops and disposes each live effect, stops the arrive or leave sound, then resets
        /// each handle so a second call does nothing.
        /// </summary>
        public void KillAllEffects()
        {
            if(mArrowEffect != null)
            {
                mArrowEffect.Stop(VisualEffect.TransitionType.HardTransition);
                mArrowEffect.Dispose();
                mArrowEffect = null;
            }
            if(mDoorEffect != null)
            {
                mDoorEffect.Stop(VisualEffect.TransitionType.HardTransition);
                mDoorEffect.Dispose();
                mDoorEffect = null;
            }
            if(mArriveDepartSFX != 0)
            {
                Audio.StopObjectSound(ObjectId, mArriveDepartSFX);
                mArriveDepartSFX = 0;
            }
        }
        #endregion
        #region Portal Component
        /// <summary>
        /// Routing portal on the door side of the elevator. A Sim that reaches it is either
        /// boarding, which calls the car and opens the doors, or a registered rider arriving at
        /// this floor, which is let out. OnPortalStart, OnPortalStop and the lane callbacks keep
        /// the interior's register and the column use list in step, and a persisted alarm closes
        /// doors that were opened for a Sim who never came in.
        /// </summary>
        public class ElevatorDoorsPortalComponent : PortalComponent
        {
			/// <summary>
			/// Handle of the door-close timeout alarm. kInvalidHandle means none is pending, which
			/// keeps OnApproachingPortalObject from adding a second one.
			/// </summary>
			AlarmHandle mElevatorDoorAlarmHandle = AlarmHandle.kInvalidHandle;
			
            public ElevatorDoorsPortalComponent()
            { }

            public ElevatorDoorsPortalComponent(GameObject o) : base(o)
            { }
            
			public override PortalObjectType GetPortalObjectType()
			{
				return PortalObjectType.RouteThroughPortalObject;
			}
			
			protected override PortalAddInitTime ShouldAddPortalAtInit
			{
				get { return PortalAddInitTime.OnStartup; }
			}
			
			ElevatorDoors PortalOwner
			{
				get { return Owner as ElevatorDoors; }
			}

            /// <summary>
            /// With both traversal flags off, base traversal leaves the use list alone; riders are
            /// tracked instead through the interior's register and the column use list.
            /// </summary>
            protected override bool AddToUseListDuringTraversal
            {
                get { return false; }
            }

            protected override bool RemoveFromUseListAfterTraversal
            {
                get { return false; }
            }
			
			public override bool CanUseUmbrella
			{
				get { return false; }
			}
			
            /// <summary>
            /// A single lane whose slots are the outside slot and then the inside slot, whatever
            /// lane index is asked for.
            /// </summary>
            public override uint GetNumLanes()
            {
                return 1U;
            }
            
            public override Slot[] GetSlotsForLaneIndex(uint laneIndex)
            {
                return new Slot[] { ElevatorDoors.kDoorOutsideRoutingSlot, ElevatorDoors.kDoorInsideRoutingSlot };
            }
            
            /// <summary>
            /// Forces preferredLaneSelected to true after the base lock, which matches having only
            /// one lane; the base return value is passed through.
            /// </summary>
            public override bool LockRoutingLane( Sim s, Vector3 preferredPos, bool checkForSims, Route.RouteOption routeOptions, out bool preferredLaneSelected )
            {
                bool retVal = base.LockRoutingLane( s, preferredPos, checkForSims, routeOptions, out preferredLaneSelected );
                preferredLaneSelected = true;
                return retVal;
            }
            
            /// <summary>
            /// Lets a Sim that is not already riding board at once. It fails when the interior is
            /// missing or in use, the car is full, riders aboard are heading the other way, or the
            /// doors are closed. Otherwise it returns true only if both the approach and a
            /// forced-teleport portal start succeed.
            /// </summary>
            public bool TryTeleportSkip(Sim s)
            {
                ElevatorInterior interiorObj = PortalOwner.InteriorObj;
                if (interiorObj == null)
                {
                    return false;
                }

                ElevatorInterior.ElevatorPortalComponent interiorPortalObj = interiorObj.ElevatorPortal;
                if (!interiorPortalObj.IsSimInElevator(s))
                {
                    //check to see if the sim should be able to get to the elevator
                    bool elevatorFull = interiorPortalObj.IsElevatorFull();
                    // The wrong-way check only counts when someone is aboard, so an empty car can
                    // take a Sim going either direction. Example: riders heading up and this Sim
                    // going down gives true.
                    bool elevatorHeadingWrongWay = !interiorPortalObj.IsElevatorEmpty() && !(interiorPortalObj.IsSimGoingUp(s) == interiorPortalObj.IsElevatorGoingUp());
                    if (interiorObj.InUse || elevatorFull || elevatorHeadingWrongWay || !PortalOwner.mIsOpen) //basic checks for using the elevator
                    {
                        return false;
                    }
                    if (OnApproachingPortalObject(s) && OnPortalStart(s, true))
                    {
                        return true;
                    }
                }

                return false;
            }
            
            /// <summary>
            /// An empty list tells the router the Sim cannot start through here. Sims already
            /// riding, and Sims not currently routing, always get both slots.
            /// </summary>
            public override List<Slot> GetStartSlotsForApproachingSim(Sim s, Vector3 preferredPos, ref bool preferredLaneSelected)
            {
                List<Slot> slots = new List<Slot>();
                
                ElevatorInterior interiorObj = PortalOwner.InteriorObj;
                if (interiorObj == null)
                {
                    return slots;
                }
                ElevatorInterior.ElevatorPortalComponent interiorPortalObj = interiorObj.ElevatorPortal;
                
                // If we aren't in this particular elevator
                if (!interiorPortalObj.IsSimInElevator(s) && s.RoutingComponent.IsRouting)
                {
                    // If we don't have room in the elevator
                    bool elevatorFull = interiorPortalObj.IsElevatorFull();
                    bool elevatorHeadingWrongWay = !interiorPortalObj.IsElevatorEmpty() && !(interiorPortalObj.IsSimGoingUp(s) == interiorPortalObj.IsElevatorGoingUp());
                    // A busy car going the Sim's way is called to this floor. A full car or one
                    // heading the other way is not requested, and the Sim still gets no slots.
                    if (interiorObj.InUseIgnoringWooHoo(s) || elevatorFull || elevatorHeadingWrongWay)
                    {
                        ///failure case: no slots returned because elevator is in use
                        // If not already requested, request an elevator.
                        if(!elevatorFull && !elevatorHeadingWrongWay)
                        {
                            interiorPortalObj.RequestElevator();
                        }
                        return slots;
                    }
                }

                // We must be in this elevator or able to go inside
                slots.Add(kDoorOutsideRoutingSlot);
                slots.Add(kDoorInsideRoutingSlot);
                
                return slots;
            }
            
            /// <summary>
            /// Installs AddPortals as the add-portals callback before base.OnStartup runs.
            /// </summary>
            public override void OnStartup()
            {
				mAddPortalsCallback = AddPortals;
                base.OnStartup();
            }
            
            /// <summary>
            /// Rebuilds the route portal for a valid owner. The anchor is pulled back from the
            /// outside slot by the slot's transformed forward vector. Old portals are removed so
            /// none are duplicated, and one portal joins the anchor to the inside slot. The
            /// interior's portals are then rebuilt as well.
            /// </summary>
            public void AddPortals()
            {
                if (Sims3.SimIFace.Objects.IsValid(PortalOwner.ObjectId))
                {
                    // Calculate our offset.
                    Vector3 vForward = new Vector3(0f, 0f, 1f);
                    Quaternion quat = Quaternion.MakeFromForwardVector(vForward);
                    // The offset subtracted from the outside slot is the slot's forward vector
                    // passed through this rotation.
                    vForward = quat.ToMatrix().TransformVector(PortalOwner.GetForwardOfSlot(kDoorOutsideRoutingSlot));

                    Vector3 anchorPoint = PortalOwner.GetPositionOfSlot(kDoorOutsideRoutingSlot) - vForward;

                    // Remove old portals
                    Route.RemovePortals(PortalOwner.ObjectId);

                    // The availability mask depends only on whether GameUtils.IsInstalled reports
                    // that product version. The numeric masks, the portal type and the other
                    // AddPortal arguments are passed through as given.
                    CASAGSAvailabilityFlags availabilityFlags = (CASAGSAvailabilityFlags)(GameUtils.IsInstalled(ProductVersion.EP5) ? 0xDB07FFL : 0x7FFL);
					Route.AddPortal(PortalOwner.ObjectId, anchorPoint, PortalOwner.GetPositionOfSlot(kDoorInsideRoutingSlot), 
						3f, (PortalType)0xB828, 0, availabilityFlags);
                    
                    ElevatorInterior elevatorObj = PortalOwner.InteriorObj;
                    if (elevatorObj != null)
                    {
                        // Interior portals are rebuilt after the door portal, so both sides match
                        // the current slot positions.
                        elevatorObj.ElevatorPortal.AddPortals();
                    }
                }
            }
            
            /// <summary>
            /// Removes every route portal on the owner; AddPortals puts them back.
            /// </summary>
            public void RemovePortals()
            {
                Route.RemovePortals( Owner.ObjectId );
            }

            /// <summary>
            /// Called when a Sim reaches the doors. It returns false with no interior, for toddlers
            /// and younger, kittens and puppies, and for a boarding Sim when the car is in use or
            /// another Sim is doing WooHoo here. Otherwise it returns true after either letting a
            /// rider out on this floor or opening the doors for a Sim about to board.
            /// </summary>
            public override bool OnApproachingPortalObject(Sim sim)
            {
                ElevatorInterior interiorObj = PortalOwner.InteriorObj;
				if (interiorObj == null)
				{
					return false;
				}
				
                // Sim stuff
				if (sim.SimDescription.ToddlerOrBelow || sim.IsKitten || sim.IsPuppy)
				{
					return false;
				}
				
                ElevatorInterior.ElevatorPortalComponent interiorPortalObj = interiorObj.ElevatorPortal;
                // A registered rider is arriving at this floor and needs to step out.
                if (interiorPortalObj.IsSimInElevator(sim))
                {
					// come to inside elevator from outside: basically just exiting
                    
					// If we just got on this level and the doors are closed, then we want to contain an animation
                    if(!PortalOwner.mIsOpen)
                    {
                        // Closed doors mean the car has just arrived. Departure is held for
                        // kLongEffectsTime, and this routine sleeps for the same time while the
                        // arrive effect plays. Doors that are already open instead clear any held
                        // delay.
                        interiorPortalObj.DelayElevatorFromLeaving(kLongEffectsTime);
                        PortalOwner.StartArriveEffects(interiorPortalObj.IsElevatorGoingUp());
                        Simulator.Sleep((uint)SimClock.ConvertToTicks( kLongEffectsTime, TimeUnit.Minutes ));
                        
                    }
                    else
                    {
                        // just delay the closing back to 0 from whatever previous setting there is
                        interiorPortalObj.DelayElevatorFromLeaving(0);
                    }
                    //Try to open the elevator doors in case they are closed
                    PortalOwner.StartOneShotFunction(new Function(PortalOwner.OpenElevatorDoors), OneShotFunctionDisposeFlag.OnReset);
                    // The doors open in a one-shot function so this routine carries on at once;
                    // effects are cleared before the teleport.
                    PortalOwner.KillAllEffects();
					
                    // Teleport
					Vector3 finalPosition = Owner.GetPositionOfSlot( kDoorOutsideRoutingSlot );
                    
					// Moves the rider to the outside slot on this floor if needed. The exit
					// bookkeeping below runs only when a teleport happened.
					if (interiorPortalObj.TeleportIfNecessary( sim, false, finalPosition ) == true)
					{
                        // Tell the sim to go back onto "the same edge", instead of onto the next available edge.
                        PortalAction portalAction = sim.RoutingComponent.GetCurrentRouteAction() as PortalAction;
                        if (portalAction != null)
                        {
                            portalAction.ForceReplan(false);
                        }
						
						interiorPortalObj.UnregisterSim(sim);
						interiorObj.RemoveElevatorColumnFromUseList(sim);

                        PortalOwner.OnExitElevator(sim);
						// The doors close only for an empty car that nobody has requested, so a
						// pending call keeps them open.
						if (interiorPortalObj.IsElevatorEmpty() && interiorPortalObj.IsElevatorRequested == false) //some animation can make this called slowly so it might already be requested
						{
							PortalOwner.CloseElevatorDoors();
						}
						
						//after the interaction completes or fails, make the sim interruptable
						sim.RestoreExitReasonsInterruptForMultiPortalRoute();
                    }
                }
                else
                {
					//go to inside elevator from outside: basically pushing the call button and letting the sim wait

					if( interiorObj.InUseIgnoringWooHoo( sim ) == true )
					{
						// A Sim outside wants to board; it is refused while the car is in use.
						return false;
					}

					//if the current target is inside, let it pass!  (when woohooing)
					if ( sim.InteractionQueue.GetCurrentInteraction() is ElevatorDoors.WooHoo == false )
					{
						// A Sim not doing WooHoo is turned away with a route failure if any Sim
						// using these doors is doing WooHoo, which keeps bystanders out of the
						// couple's car.
						foreach (Sim actor in PortalOwner.ActorsUsingMe)
						{
							if ( actor.CurrentInteraction is ElevatorDoors.WooHoo )
							{
								sim.PlayRouteFailure(actor);
								return false;
							}
						}
					}


					// Adds the Sim to the column's use list and idles it while the doors are
					// handled.
					interiorObj.AddElevatorColumnToUseList(sim);
					sim.LoopIdle();
					
					// Start the elevator effects
					bool DisabledDynamicFootprint = false;
					// With the doors closed and no WooHoo, the dynamic footprint is on while the
					// arrive effect plays and off again afterwards. WooHoo Sims skip both the
					// effect and any change to the leaving delay.
					if (PortalOwner.mIsOpen == false &&  sim.CurrentInteraction is ElevatorDoors.WooHoo == false ) // called via teleport skip may not need to play animations
					{
						sim.SimRoutingComponent.EnableDynamicFootprint();
						DisabledDynamicFootprint = true;
						interiorPortalObj.DelayElevatorFromLeaving(kLongEffectsTime);
                        PortalOwner.StartArriveEffects(interiorPortalObj.IsElevatorGoingUp());
                        Simulator.Sleep((uint)SimClock.ConvertToTicks( ElevatorDoors.kLongEffectsTime, TimeUnit.Minutes ));
					}	
					else if( PortalOwner.mIsOpen == true && sim.CurrentInteraction is ElevatorDoors.WooHoo == false ) //clear the delay only when called via routing
					{
						interiorPortalObj.DelayElevatorFromLeaving(0); //clear the elevator door will close timer
					}
					// The doors open asynchronously in every case.
					PortalOwner.StartOneShotFunction(new Function(PortalOwner.OpenElevatorDoors), OneShotFunctionDisposeFlag.OnReset);
					if ( DisabledDynamicFootprint == true )
					{
						sim.SimRoutingComponent.DisableDynamicFootprint();
					}
					
					//set the elevator closing alarm if no one is on the elevator (i.e. no more woohooing)
					if( interiorPortalObj.IsElevatorEmpty() && mElevatorDoorAlarmHandle == AlarmHandle.kInvalidHandle )
					{
						// The timeout alarm is armed only for an empty car with no alarm pending,
						// and it persists with the save. OnPortalStart removes it when the Sim
						// actually boards.
						mElevatorDoorAlarmHandle = PortalOwner.AddAlarm(kElevatorDoorOpenTimeoutTime, TimeUnit.Minutes, OnElevatorDoorTimeout, "ElevatorDoors: OnElevatorDoorTimeout", AlarmType.AlwaysPersisted);
					}
					
						
                    PortalOwner.KillAllEffects();
                }
                return true;
            }
			
			/// <summary>
			/// Alarm callback. It runs the close in its own simulator task, since
			/// CloseElevatorDoors may sleep while waiting, then removes the alarm and marks the
			/// handle invalid so a new timeout can be armed.
			/// </summary>
			private void OnElevatorDoorTimeout()
			{
				Simulator.AddObject( new OneShotFunctionTask( OnElevatorDoorTimeoutTask ) );
				PortalOwner.RemoveAlarm( mElevatorDoorAlarmHandle );
				mElevatorDoorAlarmHandle = AlarmHandle.kInvalidHandle;
			}
			
			private void OnElevatorDoorTimeoutTask()
			{
				PortalOwner.CloseElevatorDoors();
			}

            /// <summary>
            /// Undoes an approach by taking the Sim off the column use list; returns false only
            /// when there is no interior.
            /// </summary>
            public override bool CancelApproachingPortalObject(Sim sim)
            {
                ElevatorInterior interiorObj = PortalOwner.InteriorObj;
				if (interiorObj == null)
				{
					return false;
				}
				
				ElevatorInterior.ElevatorPortalComponent interiorPortalObj = interiorObj.ElevatorPortal; 
                
                interiorObj.RemoveElevatorColumnFromUseList(sim);
				
                return true;
            }

            /// <summary>
            /// Acts only once the Sim's object is no longer valid: it takes the Sim out of the
            /// column use list and the interior register and runs the exit callback.
            /// </summary>
            public override void OnLaneUnlocked(Sim s, LaneInfo laneInfo)
            {
                if (!Sims3.SimIFace.Objects.IsValid(s.ObjectId))
                {
                    ElevatorInterior interiorObj = PortalOwner.InteriorObj;
                    if (interiorObj != null)
                    {
                        interiorObj.RemoveElevatorColumnFromUseList(s, false);
						interiorObj.ElevatorPortal.UnregisterSim(s);
                        PortalOwner.OnExitElevator(s);
                    }
                }
            }
            
            protected override LaneInfoFlags GetLaneFlagsForLaneIndex( uint laneIndex )
            {
                return LaneInfoFlags.ElevatorDoor;
            }
            
            /// <summary>
            /// Routing entry point; it never forces a teleport.
            /// </summary>
            public override bool OnPortalStart( Sim s )
            {
                return OnPortalStart(s, false);
            }
			
			/// <summary>
			/// Handles two cases. A rider leaving is unregistered, and if it is the last user it
			/// may play the trapped-in-the-doors animation before the doors shut. A Sim with a
			/// planned elevator route is checked against an in-use or full car, then registered,
			/// lit and teleported if needed. Any other Sim passes with true.
			/// </summary>
			public bool OnPortalStart( Sim s, bool bAlwaysTeleport)
			{
				ElevatorInterior interiorObj = PortalOwner.InteriorObj;
				if (interiorObj == null)
				{
					return false;
				}
					
				ElevatorInterior.ElevatorPortalComponent interiorPortalObj = interiorObj.ElevatorPortal;
				if( interiorPortalObj.IsSimInElevator( s ) == true )
				{
					interiorPortalObj.UnregisterSim( s ); 
					// The random roll sits after the cheaper checks, so it is drawn only once
					// those hold. The last check limits the failure to humans, and with 0.1 about
					// one qualifying exit in ten fails.
					if (   PortalOwner.UseCount == 1 //only this sim is left
						&& s.CurrentInteraction is ElevatorDoors.WooHoo == false  //this avoids the case where the woohoo sequence fails, but we still wanted to get out
						&& interiorPortalObj.IsElevatorRequested == false //if someone else is going to be on the elevator, we dont want to animate the get out failure dealie
						&& s.IsHoldingAnything() == false
						&& RandomUtil.RandomChance01( kLastOutFailureChance ) && s.IsHuman
					)
                    {
						//teleport into the elevator and play out the failure animation
						s.SetPosition( PortalOwner.GetPositionOfSlot(kDoorInsideFailRoutingSlot) );
						s.SetForward( PortalOwner.GetForwardOfSlot (kDoorInsideFailRoutingSlot) );
						// A separate state machine is acquired and disposed here, independent of
						// mStateMachineClient. The GetOutFail request is forced, and the Exit
						// state follows.
						StateMachineClient stateMachine = StateMachineClient.Acquire(PortalOwner.ObjectId, "elevator", AnimationPriority.kAPDefault, false);
						stateMachine.SetActor("x", s );
						stateMachine.SetActor("elevatorExterior", PortalOwner );
						stateMachine.EnterState("x", "Enter" );
						stateMachine.RequestState(true, "x", "GetOutFail", DriverRequestFlags.Force );
						stateMachine.RequestState("x", "Exit" );
						stateMachine.Dispose();
						
						// Sends kGotTrappedInElevatorDoors for the Sim once the animation has
						// played.
						EventTracker.SendEvent(EventTypeId.kGotTrappedInElevatorDoors, s);
						
						PortalOwner.OnExitElevator (s);
						PortalOwner.CloseElevatorDoors();
                    }
				}
				else if( interiorPortalObj.HasSimPlannedElevatorRoute( s ) )
				{
					//elevator congestion often happens when two or more sims are trying to use the elevator at once while someone
					//else is woohooing.
					if( interiorObj.InUseIgnoringWooHoo( s ) == true )
					{
						// The route is stopped with a fail fidget, in addition to returning false.
						s.PlayRouteFailure();
						s.RoutingComponent.GetCurrentRoute().Stop( StopMode.FailFidget );
						return false;
					}
					
					// A full car refuses without any animation.
					if( interiorPortalObj.IsElevatorFull() == true )
					{
						return false;
					}
					//clear the elevator door will close timer
					if( mElevatorDoorAlarmHandle != AlarmHandle.kInvalidHandle )
					{
						// Boarding cancels the door-close timeout armed in
						// OnApproachingPortalObject.
						PortalOwner.RemoveAlarm( mElevatorDoorAlarmHandle );
						mElevatorDoorAlarmHandle = AlarmHandle.kInvalidHandle;
					}
					// Registration comes before the light rig and teleport, so IsSimInElevator is
					// already true for any callback that runs later.
					interiorPortalObj.RegisterSim( s );
                    PortalOwner.OnEnterElevator(s);
					// bAlwaysTeleport is true only when called from TryTeleportSkip. After a
					// teleport, the portal action replans along the same edge.
					if( interiorPortalObj.TeleportIfNecessary( s, bAlwaysTeleport ) )
                    {
                        // Tell the sim to go back onto "the same edge", instead of onto the next available edge.
                        PortalAction portalAction = s.RoutingComponent.GetCurrentRouteAction() as PortalAction;
                        if (portalAction != null)
                        {
                            portalAction.ForceReplan(false);
                        }
                    }
					// Marks the Sim's exit reasons for the multi-portal route; they are restored
					// when the Sim leaves in OnPortalStop or OnApproachingPortalObject.
					s.SetExitReasonsInterruptForMultiPortalRoute();
				}
				
				return true;
			}

            /// <summary>
            /// Decides whether the traversal ended on the far side. A WooHoo Sim that is done
            /// routing uses the interaction's IsInsideElevator; any other Sim counts as through
            /// when the interior no longer has it registered. Sims that got through leave the
            /// column use list and get the exit callbacks. The rest are moved to the inside slot if
            /// they stopped nearer the outside slot.
            /// </summary>
            protected override bool OnPortalStop(Sim s)
            {
				ElevatorInterior interiorObj = PortalOwner.InteriorObj;
				if (interiorObj == null)
				{
					return false;
				}
				
                //Grab information prior to EndWalkStyle being called
                bool insideElevator = false;
                ElevatorInterior.ElevatorPortalComponent interiorPortalObj = interiorObj.ElevatorPortal;
                ElevatorDoors.WooHoo woohooInter = s.CurrentInteraction as ElevatorDoors.WooHoo;
                if (woohooInter != null && woohooInter.IsDoneRouting)
                {
                    insideElevator = woohooInter.IsInsideElevator;
                }
                else
                {
                    insideElevator = !interiorPortalObj.IsSimInElevator(s);
                }
                
                if (insideElevator)
                {
                    interiorObj.RemoveElevatorColumnFromUseList(s);
                    PortalOwner.OnExitElevator(s);
					
					//after the interaction completes or fails, make the sim interruptable
					s.RestoreExitReasonsInterruptForMultiPortalRoute();
                }
                else
                {
                    //If we failed routing and are near the entrance slot, set us to be near the interior slot
                    Vector3 curPos = s.Position - PortalOwner.GetPositionOfSlot(kDoorOutsideRoutingSlot);
                    Vector3 interiorPos = s.Position - PortalOwner.GetPositionOfSlot(kDoorInsideRoutingSlot);
                    // Compares squared distances. Example: 1 unit from the outside slot and 2 from
                    // the inside slot gives 1 < 4, so the Sim is moved inside.
                    if (curPos.LengthSqr() < interiorPos.LengthSqr())
                    {
                        s.SetPosition(PortalOwner.GetPositionOfSlot(kDoorInsideRoutingSlot));
                    }
                }

                return true;
            }

            /// <summary>
            /// Resets the Sim on the interior's portal too, drops it from the door line, then runs
            /// the base reset.
            /// </summary>
            public override void OnPortalActionReset(Sim sim)
            {
                ElevatorInterior interiorObj = PortalOwner.InteriorObj;
				if (interiorObj != null)
				{
					interiorObj.ElevatorPortal.OnPortalActionReset( sim );
				}

                PortalOwner.Line.RemoveFromQueue(sim);

                base.OnPortalActionReset(sim);
            }


        }
        #endregion
        #region Interactions
		#region Go To Floor
        /// <summary>
        /// Routes the actor to the target doors' floor of the column, without followers.
        /// </summary>
        private sealed class GoToFloor : Interaction<Sim, ElevatorDoors>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, ElevatorDoors, GoToFloor>, IUsableDuringFire
            {
                /// <summary>
                /// Hidden, with no tooltip, when the Sim is already on the doors' level or beyond
                /// the top or bottom of the column. Greyed with the ReservedForResidents tooltip
                /// when CanTravelInElevator refuses.
                /// </summary>
                protected override bool Test(Sim a, ElevatorDoors target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // No need for multiple interactions if on same floor
                    if (a.Level == target.Level)
                    {
                        return false;
                    }
					
					if ( IsSimAboveOrBelowLastElevator( target, a ) )
					{
                        return false;
                    }
					
					if( target.CanTravelInElevator( a ) == false )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ReservedForResidents", new object[] { a }));
						return false;
					}

                    return true;
                }

                protected override string GetInteractionName(Sim actor, ElevatorDoors target, InteractionObjectPair iop)
                {
                    return LocalizeString("GoToFloor", new object[] { actor });
                }
            }

            /// <summary>
            /// Routes to the target doors. On success, the camera refocuses on the active Sim
            /// unless it is already being followed.
            /// </summary>
            protected override bool Run()
            {
                if (Target.RouteToElevator(Actor) == false)
                {
                    return false;
                }
                else
                {
					if( Actor.IsActiveSim && !Camera.sCameraFollow.IsSimBeingFollowed( Actor ) )
					{
						Camera.FocusOnSelectedSim();
					}
                    return true;
                }
            }
        }
		
        /// <summary>
        /// Same ride as GoToFloor, with followers either picked in a menu or taken from a grouping
        /// situation.
        /// </summary>
        private sealed class GoToFloorWith : Interaction<Sim, ElevatorDoors>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, ElevatorDoors, GoToFloorWith>, IUsableDuringFire
            {
                /// <summary>
                /// A date wins over a pack, and a pack over a plain group. The pack flag comes from
                /// IsInGroupOrPackSituation, whose return value is not used. A Sim in none of these
                /// gets the plain GoToFloorWith name.
                /// </summary>
                protected override string GetInteractionName(Sim actor, ElevatorDoors target, InteractionObjectPair iop)
                {
                    bool PartOfDateSituation = false;
                    bool PartOfPackSituation = false;
                    string localizationKey = string.Empty;
                    actor.IsInGroupOrPackSituation(out PartOfPackSituation);
                    if (actor.IsInGroupOrDateSituation(out PartOfDateSituation))
                    {
                        if (PartOfDateSituation)
                        {
                            localizationKey = "GoToFloorWithDate";
                        }
                        else if (PartOfPackSituation)
                        {
                            localizationKey = "GoToFloorWithPack";
                        }
                        else
                        {
                            localizationKey = "GoToFloorWithGroup";
                        }
                        return LocalizeString(localizationKey);
                    }
                    return LocalizeString("GoToFloorWith");
                }

                /// <summary>
                /// Adds one check to GoToFloor's: an empty GetValidFollowers list hides the entry.
                /// </summary>
                protected override bool Test(Sim a, ElevatorDoors target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {

					// No need for multiple interactions if on same floor
					if (a.Level == target.Level)
					{
						return false;
					}
					
					if ( IsSimAboveOrBelowLastElevator( target, a ) )
					{
                        return false;
                    }
					
                    if ( ElevatorDoors.GetValidFollowers( a ).Count == 0 )
                    {
                        return false;
                    }
					
					if( target.CanTravelInElevator( a ) == false )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ReservedForResidents", new object[] { a }));
						return false;
					}
					
                    return true;
                }

                /// <summary>
                /// Outside a grouping situation, the picker lists GetValidFollowers. Inside one, no
                /// picker is shown and Run takes every participant instead.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    Sim a = parameters.Actor as Sim;
                    if(!a.IsInGroupingSituation())
                    {
                        NumSelectableRows = -1;
                        PopulateSimPicker(ref parameters, out listObjs, out headers, GetValidFollowers(parameters.Actor as Sim), false);
                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                }
            }

            /// <summary>
            /// GetFollowersFromSelectedObjects supplies either the group or the picked Sims to the
            /// follower route.
            /// </summary>
            protected override bool Run()
            {
                List<Sim> followers = GetFollowersFromSelectedObjects(Actor, SelectedObjects);
                if (Target.RouteToElevator(Actor, followers) == false)
                {
                    return false;
                }
                else
                {
					if( Actor.IsActiveSim && !Camera.sCameraFollow.IsSimBeingFollowed( Actor ) )
					{
						Camera.FocusOnSelectedSim();
					}
                    return true;
                }
            }
        }
        #endregion
        #region Go To Specific Floor	
        /// <summary>
        /// Offers one menu entry per floor of the column, each targeting that floor's doors and
        /// labelled with a floor name.
        /// </summary>
        private sealed class GoToSpecificFloor : Interaction<Sim, ElevatorDoors>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, ElevatorDoors, GoToSpecificFloor>, IUsableDuringFire
            {
                /// <summary>
                /// Floor label. It is empty on the registered Singleton and set on the per-floor
                /// definitions that AddInteractions builds.
                /// </summary>
                private string mLevel = String.Empty;
                public string Level
                {
                    get { return mLevel; }
                }

                public Definition()
                {}

                private Definition(string level)
                {
                    mLevel = level;
                }
                
                /// <summary>
                /// Groups all floor entries under one submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[] { LocalizeString("GoToSpecificFloor") };
                }
                
                /// <summary>
                /// On the Sim's own floor, the label is wrapped in OnSameFloorDisplay.
                /// </summary>
                protected override string GetInteractionName(Sim actor, ElevatorDoors target, InteractionObjectPair iop)
                {
                    if (actor.Level == target.Level)
                    {
                        return LocalizeString("OnSameFloorDisplay", new object[] {mLevel});
                    }
                    return mLevel;
                }
                
                /// <summary>
                /// Each generated entry is tested against its own doors. It is hidden when the
                /// column has no floor above or below, and greyed for a residents-only refusal, the
                /// Sim's current floor, or a floor past the end of the column.
                /// </summary>
                protected override bool Test(Sim a, ElevatorDoors target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // We don't show these menu options if the lot isn't multi-level.
                    if (target.InteriorObj.ElevatorInteriorAbove == null && target.InteriorObj.ElevatorInteriorBelow == null)
                    {
                        return false;
                    }

					if( target.CanTravelInElevator( a ) == false )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ReservedForResidents", new object[] { a }));
						return false;
					}
					if ( a.Level == target.Level )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("AlreadyOnFloor", new object[] { a }));
						return false;
					}
					if ( IsSimAboveOrBelowLastElevator( target, a ) )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("AboveOrBelowLastElevator", new object[] { a }));
						return false;
					}
					
                    return true;
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ElevatorDoors target, List<InteractionObjectPair> results)
                {
                    // Entries are generated only when the clicked doors are on the Sim's level or
                    // the Sim is past the column's ends; otherwise nothing is added.
                    if (target.Level == actor.Level || IsSimAboveOrBelowLastElevator(target, actor))
                    {
                        // generate the floor menu items
                        
                        // Get level 0's Y height
                        LotLocation loc2 = new LotLocation();
                        ulong currentLotLoc = World.GetLotLocation(target.Position, ref loc2);
                        // floor0 is 1 when the lot location has a deck foundation at level 0 and 0
                        // otherwise; doors on that level are labelled as the ground floor.
                        int floor0 = World.IsDeckFoundationAtLotLoc(currentLotLoc, loc2.mX, loc2.mZ, 0) ? 1 : 0;
                        
                        // Add the neighboring elevators
                        List<IElevatorObject> elevatorObjects = ElevatorInterior.GetElevatorColumnObjects(target, false);
                        foreach (IElevatorObject obj in elevatorObjects)
                        {
                            ElevatorDoors elevatorDoors = obj as ElevatorDoors;

                            if(elevatorDoors != null)
                            {
                                string showLevel = String.Empty;
                                // Levels below floor0 show a basement number of minus the level.
                                // Example: level -2 shows 2.
                                if(elevatorDoors.Level < floor0)
                                {
                                    showLevel = LocalizeString("FloorBasement", new object[] {-elevatorDoors.Level});
                                }
                                else if(elevatorDoors.Level == floor0)
                                {
                                    showLevel = LocalizeString("FloorGround");
                                }
                                else
                                {
                                    // Above ground, the label comes from height rather than the
                                    // level number. The doors' height above floor0 is divided by
                                    // 3, rounded to one decimal and then rounded up, and 1 is
                                    // added (2 from 12 up). Example: 6 units gives 2.0, so floor
                                    // 3; 3.4 units gives 1.1, ceiling 2, so floor 3; 36 units
                                    // gives 12, so floor 14.
                                    Vector3 ePos = elevatorDoors.PositionOnFloor;
                                    float gY = World.GetLevelHeight(ePos.x, ePos.z, floor0);
                                    float eY = ePos.y - gY;
                                    
                                    // Level has a different bottom for ground floor walls 0 - 12, 0-13
                                    // Level is .3125 type values need to be changed to .3
                                    float levelFloat = (float) Math.Round((double)(eY / 3f), 1);
                                    
                                    float level = (float) Math.Ceiling((double)levelFloat);
                                    int extraFloors = 1;
                                    if (level >= 12)
                                    {
                                        extraFloors = 2;
                                    }
                                    
                                    showLevel = LocalizeString("FloorAboveGround", new object[] {level + extraFloors});
                                }

                                // Each pair carries a new Definition holding the label and targets
                                // that floor's doors.
                                results.Add(new InteractionObjectPair(new Definition(showLevel), elevatorDoors));
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Wraps the floor label in GoToSpecificFloorName to form the running interaction's
            /// name.
            /// </summary>
            public override string GetInteractionName()
            {
                return LocalizeString("GoToSpecificFloorName", new object[] { base.GetInteractionName() });
            }

            /// <summary>
            /// Same as GoToFloor: route, then refocus the camera on the active Sim.
            /// </summary>
            protected override bool Run()
            {
                if (Target.RouteToElevator(Actor) == false)
                {
                    return false;
                }
                else
                {
					if( Actor.IsActiveSim && !Camera.sCameraFollow.IsSimBeingFollowed( Actor )  )
					{
						Camera.FocusOnSelectedSim();
					}
                    return true;
                }
            }
        }
		
        /// <summary>
        /// Floor-list variant with followers. Each entry also carries the submenu path chosen for
        /// the actor's date, pack or group.
        /// </summary>
        private sealed class GoToSpecificFloorWith : Interaction<Sim, ElevatorDoors>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, ElevatorDoors, GoToSpecificFloorWith>, IUsableDuringFire
            {
                private string mLevel = String.Empty;
                /// <summary>
                /// Submenu path. It is null on the registered Singleton and set on the generated
                /// entries.
                /// </summary>
                private string[] mMenuPath;
                public string Level
                {
                    get { return mLevel; }
                }

                public Definition()
                {}

                private Definition(string level, string[] menuPath)
                {
                    mLevel = level;
                    mMenuPath = menuPath;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return mMenuPath;
                }
                
                protected override string GetInteractionName(Sim actor, ElevatorDoors target, InteractionObjectPair iop)
                {
					if (actor.Level == target.Level)
					{
						return LocalizeString("OnSameFloorDisplay", new object[] {mLevel});
					}
                    return mLevel;
                }
                
                /// <summary>
                /// The same checks as GoToSpecificFloor, preceded by a follower check that hides
                /// the entries when no valid follower exists.
                /// </summary>
                protected override bool Test(Sim a, ElevatorDoors target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
					if ( ElevatorDoors.GetValidFollowers( a ).Count == 0 )
					{
						return false;
					}
			
					// We don't show these menu options if the lot isn't multi-level.
                    if (target.InteriorObj.ElevatorInteriorAbove == null && target.InteriorObj.ElevatorInteriorBelow == null)
                    {
                        return false;
                    }
					
					if( target.CanTravelInElevator( a ) == false )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("ReservedForResidents", new object[] { a }));
						return false;
					}

					if ( a.Level == target.Level )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("AlreadyOnFloor", new object[] { a }));
						return false;
					}
					
					if ( IsSimAboveOrBelowLastElevator( target, a ) )
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("AboveOrBelowLastElevator", new object[] { a }));
						return false;
					}
					
                    return true;
                }

                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    Sim a = parameters.Actor as Sim;
                    if(!a.IsInGroupingSituation())
                    {
                        NumSelectableRows = -1;
                        PopulateSimPicker(ref parameters, out listObjs, out headers, GetValidFollowers(parameters.Actor as Sim), false);
                    }
                    else
                    {
                        listObjs = null;
                        headers = null;
                        NumSelectableRows = 0;
                    }
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ElevatorDoors target, List<InteractionObjectPair> results)
                {
                    // Same floor-list generation as GoToSpecificFloor, with the submenu key chosen
                    // in the date, pack, group order used by GoToFloorWith.
                    if (target.Level == actor.Level || IsSimAboveOrBelowLastElevator(target, actor))
                    {
                        string[] path;
                        bool PartOfDateSituation = false;
                        bool PartOfPackSituation = false;
                        actor.IsInGroupOrPackSituation(out PartOfPackSituation);
                        if (actor.IsInGroupOrDateSituation(out PartOfDateSituation))
                        {
                            if (PartOfDateSituation)
                            {
                                path = new string[] {LocalizeString("GoToSpecificFloorWithDate")};
                            }
                            else if (PartOfPackSituation)
                            {
                                path = new string[] {LocalizeString("GoToSpecificFloorWithPack")};
                            }
                            else
                            {
                                path = new string[] {LocalizeString("GoToSpecificFloorWithGroup")};
                            }
                        }
                        else
                        {
                            path = new string[] {LocalizeString("GoToSpecificFloorWith")};
                        }

                        //generate the floor menu items
                        // Get level 0's Y height
                        LotLocation loc2 = new LotLocation();
                        ulong currentLotLoc = World.GetLotLocation(target.Position, ref loc2);
                        int floor0 = World.IsDeckFoundationAtLotLoc(currentLotLoc, loc2.mX, loc2.mZ, 0) ? 1 : 0;

                        // Add the neighboring elevators
                        List<IElevatorObject> elevatorObjects = ElevatorInterior.GetElevatorColumnObjects(target, false);
                        foreach (IElevatorObject obj in elevatorObjects)
                        {
                            ElevatorDoors elevatorDoors = obj as ElevatorDoors;

                            if (elevatorDoors != null)
                            {
                                string showLevel = String.Empty;
                                if (elevatorDoors.Level < floor0)
                                {
                                    showLevel = LocalizeString("FloorBasement", new object[] { -elevatorDoors.Level });
                                }
                                else if (elevatorDoors.Level == floor0)
                                {
                                    showLevel = LocalizeString("FloorGround");
                                }
                                else
                                {
                                    // Same height-to-floor conversion as in GoToSpecificFloor.
                                    Vector3 ePos = elevatorDoors.PositionOnFloor;
                                    float gY = World.GetLevelHeight(ePos.x, ePos.z, floor0);
                                    float eY = ePos.y - gY;

                                    // Level has a different bottom for ground floor walls 0 - 12, 0-13
                                    // Level is .3125 type values need to be changed to .3
                                    float levelFloat = (float)Math.Round((double)(eY / 3f), 1);

                                    float level = (float)Math.Ceiling((double)levelFloat);
                                    int extraFloors = 1;
                                    if (level >= 12)
                                    {
                                        extraFloors = 2;
                                    }

                                    showLevel = LocalizeString("FloorAboveGround", new object[] { level + extraFloors });
                                }

                                // Every entry from one call shares the same path array.
                                results.Add(new InteractionObjectPair(new Definition(showLevel, path), elevatorDoors));
                            }
                        }
                    }
                }
            }

            public override string GetInteractionName()
            {
                return LocalizeString("GoToSpecificFloorWithName", new object[] { base.GetInteractionName() });
            }

            protected override bool Run()
            {
                List<Sim> followers = GetFollowersFromSelectedObjects(Actor, SelectedObjects);
                if (Target.RouteToElevator(Actor, followers) == false)
                {
                    return false;
                }
                else
                {
					if( Actor.IsActiveSim && !Camera.sCameraFollow.IsSimBeingFollowed( Actor ))
					{
						Camera.FocusOnSelectedSim();
					}
                    return true;
                }
            }
        }
		#endregion
        #region Woo Hoo
		/// <summary>
		/// Requires a relationship from actor to target. Liking of 80 or more passes on its own;
		/// liking of 60 or more passes when both moods are at least 40. Example: liking 70 with
		/// moods 45 and 30 fails, while liking 85 passes whatever the moods.
		/// </summary>
		private static bool DoSimsMeetWooHooRequirements( Sim actor, Sim target )
		{
			Relationship actorRel = Relationship.Get(actor, target, false);
			if( actorRel != null )
			{
				if( actorRel.LTR.Liking >= kWooHooLTRAcceptRegardlessofMood || (actorRel.LTR.Liking >= kWooHooLTRAcceptIfInGoodMood && target.MoodManager.MoodValue >= kWooHooMinMood && actor.MoodManager.MoodValue >= kWooHooMinMood ) )
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Collects every Sim on the actor's current lot that CanGetRomantic accepts and that meets
		/// the liking and mood rules.
		/// </summary>
		public static List<Sim> GetPotentialLovers( Sim sim )
		{
			//get sims on current lot
			List<Sim> simsOnLot = new List<Sim>();
			foreach( Sim actor in sim.LotCurrent.GetSims() )
			{
				if( sim.CanGetRomantic( actor, true ) )
				{
					if( DoSimsMeetWooHooRequirements( sim, actor ) )
						simsOnLot.Add( actor );
				}
			}
			return simsOnLot;
		}
		
        /// <summary>
        /// Like GetPotentialLovers, but also requires Pregnancy.CanTryForBaby; the tooltip callback
        /// it fills is shared and then discarded.
        /// </summary>
        public static List<Sim> GetPotentialMates(Sim sim)
        {
            GreyedOutTooltipCallback tooltipCallback = null;
            List<Sim> simsOnLot = new List<Sim>();
            foreach (Sim actor in sim.LotCurrent.GetSims())
            {
                if( sim.CanGetRomantic( actor, true ) 
				&& Pregnancy.CanTryForBaby( sim, actor, ref tooltipCallback ) 
				&& DoSimsMeetWooHooRequirements( sim, actor ) )
				{
					simsOnLot.Add( actor );
				}
            }
            return simsOnLot;
        }
        
        /// <summary>
        /// True when there is no floor above and the Sim is higher than the doors, or no floor
        /// below and the Sim is lower. Example: top doors at level 2 with the Sim on level 3 gives
        /// true.
        /// </summary>
        private static bool IsSimAboveOrBelowLastElevator( ElevatorDoors elevator, Sim sim )
        {
            return ( ( elevator.InteriorObj.ElevatorInteriorAbove == null && sim.Level > elevator.Level ) ||
                     ( elevator.InteriorObj.ElevatorInteriorBelow == null && sim.Level < elevator.Level ) );
        }
        
        /// <summary>
        /// Two-Sim WooHoo in the car. The initiating instance queues a linked copy on the partner.
        /// Both step through the NotStarted, Started, Routed, Committed and Completed
        /// synchronization levels, each waited on for up to kWooHooSyncTime. Only the initiator
        /// drives the shared animation and decides the outcome.
        /// </summary>
        public sealed class WooHoo : Interaction<Sim, ElevatorDoors>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : InteractionDefinition<Sim, ElevatorDoors, WooHoo>
            {
                /// <summary>
                /// Set per menu entry; the Singleton keeps false.
                /// </summary>
                public bool TryForBaby = false;
                public string MenuText = String.Empty;

                public Definition()
                {}
                
                public Definition(string text, bool tryForBaby)
                {
                    MenuText = text;
                    TryForBaby = tryForBaby;
                }

				/// <summary>
				/// Always adds the WooHoo entry, and adds the Try For Baby entry only when at least
				/// one potential mate exists.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, ElevatorDoors target, List<InteractionObjectPair> results)
				{
					bool bPotentialBabyMates = GetPotentialMates( actor ).Count > 0;
					
					results.Add( new InteractionObjectPair(new Definition(LocalizeString("WooHooInteractionName"), false), iop.Target) );
					if( bPotentialBabyMates )
						results.Add( new InteractionObjectPair(new Definition(LocalizeString("TryForBabyInteractionName"), true), iop.Target) );
					
				}

                protected override string GetInteractionName(Sim actor, ElevatorDoors target, InteractionObjectPair iop)
                {
					return MenuText;
				}

                /// <summary>
                /// Both entries need at least one potential lover; the Try For Baby picker then
                /// lists GetPotentialMates instead.
                /// </summary>
                protected override bool Test(Sim a, ElevatorDoors target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return GetPotentialLovers( a ).Count > 0;
                } 

                /// <summary>
                /// Exactly one partner can be picked.
                /// </summary>
                public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
                {
                    NumSelectableRows = 1;
                    Sim a = parameters.Actor as Sim;
					PopulateSimPicker(ref parameters, out listObjs, out headers, TryForBaby ? GetPotentialMates(a) : GetPotentialLovers( a ), false);
                }
            }

            /// <summary>
            /// Start of the Woohoo Interaction
            /// </summary>
            public Sim WooHooer;
			/// <summary>
			/// WooHooer is the Sim that started the interaction and WooHooee the picked partner;
			/// both instances hold the same pair.
			/// </summary>
			public Sim WooHooee;
			/// <summary>
			/// Set once both Sims reach the Routed level. OnPortalStop reads it instead of the
			/// interior register for Sims that are done routing.
			/// </summary>
			public bool IsInsideElevator = false;
			/// <summary>
			/// Set once the line wait succeeds, which tells OnPortalStop to use IsInsideElevator.
			/// </summary>
			public bool IsDoneRouting = false;
			/// <summary>
			/// True only between the MoreWoohoo and LessWoohoo calls on the success path, so
			/// Cleanup can make the LessWoohoo call if the animation is cut short.
			/// </summary>
			bool isWooHooing = false;
			/// <summary>
			/// True for the instance created from the menu, false for the linked partner copy.
			/// </summary>
			bool mIsMaster = false;
			/// <summary>
			/// Set by the initiator on the partner's instance when the reject branch runs; the
			/// partner then leaves the car after a delay.
			/// </summary>
			public bool IsFail = false;
			
            ReactionBroadcaster mReactToSocialBroadcaster;

			/// <summary>
			/// Minutes after the accept animation starts before StartJealousyBroadcaster runs.
			/// </summary>
			const float kJealousyBroadcasterDelay = 4f;
			AlarmHandle mJealousyAlarm = AlarmHandle.kInvalidHandle;
		
			/// <summary>
			/// Once the pair is known, the name reads TryForBabyWith or WooHooWith plus the other
			/// Sim, from the actor's point of view.
			/// </summary>
			public override string GetInteractionName() 
			{
				if( WooHooer != null && WooHooee != null )
				{
					Sim other = Actor == WooHooer ? WooHooee : WooHooer;
					Definition def = this.InteractionDefinition as Definition;
					string try_for_baby = def.TryForBaby ? "TryForBabyWith" : "WooHooWith";
					return LocalizeString(try_for_baby, new object[] { other});
				}
				return base.GetInteractionName();
			}
			
            /// <summary>
            /// Every stage that can fail calls FinishLinkedInteraction with mIsMaster before
            /// returning false. Failures after the Sims have started into the car also WanderOut of
            /// the doorway first.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
				
				mIsMaster = false;
				// A null WooHooer means this is the menu-created instance, so the actor initiates
				// and the picked Sim becomes the partner. The linked copy arrives with both set
				// and therefore receives.
				if( WooHooer == null )
				{
					WooHooer = Actor;
					WooHooee = GetSelectedObject() as Sim;
					mIsMaster = true;
					
					// Setup the synchronization target and role
					Actor.SynchronizationRole = Sim.SyncRole.Initiator;
					Actor.SynchronizationTarget = WooHooee;
				}
				else
				{
					// Setup the synchronization target and role
					Actor.SynchronizationRole = Sim.SyncRole.Receiver;
					Actor.SynchronizationTarget = WooHooer;
				}
				
				// Only the initiator, and only with no exit reason pending, builds the partner's
				// instance with the same label and baby choice. It links the copy back to this
				// instance and fills in the pair before queueing it next on the partner.
				if ( mIsMaster && !Actor.HasExitReason() )
				{
					InteractionObjectPair iop = new InteractionObjectPair(new Definition(definition.MenuText, definition.TryForBaby), Target);
					InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop, WooHooee, GetPriority(), Autonomous, CancellableByPlayer);
					WooHoo wooHoo = Singleton.CreateInstanceFromParameters(ref parameters) as WooHoo;
					wooHoo.LinkedInteractionInstance = this;
					wooHoo.WooHooer = WooHooer;
					wooHoo.WooHooee = WooHooee;
					
					//Have to add the interaction so that the NPC will accept it.
					WooHooee.InteractionQueue.AddNext(wooHoo);
				}
				
				if (!SafeToSync()) return false;

				Actor.LoopIdle();
				
				//Turn towards the doors and try to elevator request
				
				Actor.SynchronizationLevel = Sim.SyncLevel.NotStarted;
				
				//If we time out of synchronizing, then fail the interaction.
				if( !Actor.WaitForSynchronizationLevelWithSim(Actor.SynchronizationTarget, Sim.SyncLevel.NotStarted, kWooHooSyncTime ) )
				{	
					// A partner that does not reach NotStarted in time ends both instances through
					// FinishLinkedInteraction.
					FinishLinkedInteraction(mIsMaster);
					return false;
				}

				// Each Sim routes to the target doors on its own before the pair continues.
				if ( Target.RouteToElevator(Actor) == false)
				{
					FinishLinkedInteraction(mIsMaster);
					return false;
				}

				//Make sure we aren't in use by another actor
				foreach (Sim actor in Target.ActorsUsingMe)
				{
					// Any third Sim already doing WooHoo at these doors ends the attempt with a
					// route failure aimed at that Sim.
					if ( actor.CurrentInteraction is WooHoo && actor != WooHooer && actor != WooHooee )
					{
						Actor.PlayRouteFailure(actor);
						FinishLinkedInteraction(mIsMaster);
						return false;
					}
				}
				
				// Don't allow anyone through the doors
				Target.InteriorObj.AddElevatorColumnToUseList(Actor);
				
				Actor.RouteTurnToFace( Target.Position );
				Actor.LoopIdle();

				// Started is reached only after both Sims are at the doors and each has been added
				// to the column use list.
				Actor.SynchronizationLevel = Sim.SyncLevel.Started;
                //If we time out of synchronizing, then fail the interaction.
               
			   if( !Actor.WaitForSynchronizationLevelWithSim( Actor.SynchronizationTarget, Sim.SyncLevel.Started, kWooHooSyncTime ) )
				{	
					FinishLinkedInteraction(mIsMaster);
					return false;
				}
				
				//Put the Sims in line.
				if( !Target.SimLine.WaitForTurn( this, SimQueue.WaitBehavior.CutToHeadOfLine, ExitReason.Default, kWooHooSyncTime ) )
				{
					FinishLinkedInteraction(mIsMaster);
					return false;
				}
						
                // We are done with the routing at this point - the animations don't move the Sim
                IsDoneRouting = true;
				
				// From here the player cannot cancel.
				CancellableByPlayer = false;

				// Route the Sim into the Elevator
				Slot additionalNode = kDoorOutsideRoutingSlot;
				// The initiator stands on the interior's outside slot and the partner on its
				// inside slot, the same spots that WooHooTurnOffCensorBars restores.
				if( !mIsMaster )
				{
					additionalNode = kDoorInsideRoutingSlot;
				}

                //Turn off push penalty for now, since we want to insta-teleport via animation.
                Actor.SimRoutingComponent.DisallowBeingPushed = true;
                //Force no avoidance penalty for other sims.
                Actor.SimRoutingComponent.ShouldIgnoreAllObstacles = true;

				// The route into the car runs with both routing flags changed; Cleanup restores
				// them.
				bool routed = Actor.RouteToSlot(Target.InteriorObj, additionalNode);
				if (routed == false)
				{
					WanderOut();
					FinishLinkedInteraction(mIsMaster);
					return false;
				}

				// Leaves the queue once inside the car.
				Target.SimLine.RemoveFromQueue(Actor);

				// Go boom boom!
				Actor.LoopIdle();

				//If we time out of synchronizing, then fail the interaction.
				Actor.SynchronizationLevel = Sim.SyncLevel.Routed;
				// Routed is waited on until both Sims are on their slots in the car.
				if( !Actor.WaitForSynchronizationLevelWithSim( Actor.SynchronizationTarget, Sim.SyncLevel.Routed, kWooHooSyncTime ) )
				{
					WanderOut();
					FinishLinkedInteraction(mIsMaster);
					return false;
				}
				
				IsInsideElevator = true;

                // Calling StandardEntry here is what lets Cleanup restore Contactable and the
                // censor.
                StandardEntry(false);

                Actor.LoopIdle();
				// The Sim cannot be contacted while the WooHoo runs; Cleanup restores it.
				Actor.SimDescription.Contactable = false;
				// A failed StartSync wanders out and ends with StandardExit instead of
				// FinishLinkedInteraction.
				if (StartSync(mIsMaster) == false)
				{
					WanderOut();
					StandardExit(false);
					return false;
				}
				BeginCommodityUpdates();
				
				if( mIsMaster )
				{
					// The initiator's state machine binds the actor as x, the partner as y and the
					// doors as the exterior actor.
					AcquireStateMachine("Elevator");
					SetActorAndEnter("x",Actor, "Enter");
					SetActorAndEnter("y",WooHooee, "Enter");
					SetActor("elevatorExterior",Target);
					
					// Succeeds unless the kWooHooFailureChance roll hits; with 0.1, nine attempts
					// in ten succeed.
					if( !RandomUtil.RandomChance01( kWooHooFailureChance ) )
					{
						isWooHooing = true;
						RockGemMetalBase.HandleNearbyWoohoo(Target, RockGemMetalBase.HowMuchWooHoo.MoreWoohoo);
						// The two handlers fire on animation events: the first hides the pair
						// behind censor bars, the second puts them back on their slots.
						AddOneShotScriptEventHandler(110, WooHooTurnOnCensorBars);
						AddOneShotScriptEventHandler(111, WooHooTurnOffCensorBars);
						// Global alarm owned by the doors and deleted on reset; Cleanup also
						// removes it.
						mJealousyAlarm = AlarmManager.Global.AddAlarm( kJealousyBroadcasterDelay, TimeUnit.Minutes, StartJealousyBroadcaster, "StartJealousyBroadcaster", AlarmType.DeleteOnReset, Target );
						AnimateJoinSims("WooHooAccept");
						SocialCallback.RunPostWoohoo(WooHooer, WooHooee, Target);
						// Pregnancy is checked only for the Try For Baby entry, with WooHooee
						// passed first and kBabyMadeChance as the chance.
						if( definition.TryForBaby && Pregnancy.ShouldImpregnate( WooHooee, Actor, kBabyMadeChance ) )
						{
							Pregnancy.Start( WooHooee, Actor );
						}
						RockGemMetalBase.HandleNearbyWoohoo(Actor, RockGemMetalBase.HowMuchWooHoo.LessWoohoo);
						isWooHooing = false;
						// Fetches the relationship from WooHooee to WooHooer, with true as the
						// third argument, and raises its liking.
						Relationship WooHooerRel = Relationship.Get(WooHooee, WooHooer, true);
						WooHooerRel.LTR.UpdateLiking(kWooHooAcceptRelIncrease);
					}
					else
					{
						// masterInteraction holds the partner's instance here, so IsFail is set on
						// the partner.
						ElevatorDoors.WooHoo masterInteraction = LinkedInteractionInstance as ElevatorDoors.WooHoo;
						if (masterInteraction != null)
						{
							masterInteraction.IsFail = true;
						}
						
						// The reject handler runs on the initiator's instance and moves both Sims.
						AddOneShotScriptEventHandler(101, WooHooRejectCallback); //these go the the master instance, but happen in the target
                        AnimateJoinSims("WooHooReject");
						
						//Always wait the same time so that the woohoo animation remains consistent.
						float kWooHooFailWait = RandomUtil.RandomFloatGaussianDistribution( kWooHooFailWaitTime[0], kWooHooFailWaitTime[1] );
						Simulator.Sleep( (uint)SimClock.ConvertToTicks( kWooHooFailWait, TimeUnit.Minutes ) );
						
						//Buff the master out if they are shameful
						if( WooHooer.LotHome != Target.LotCurrent )
						{
							// The Walk Of Shame buff goes to the initiator only when the doors'
							// lot is not its home lot.
							WooHooer.BuffManager.AddElement(BuffNames.WalkOfShame, Origin.FromRejectedWooHooOffHome);
						}
						
						// Same relationship as on the success path, with liking lowered by
						// kWooHooRejectRelHit.
						Relationship WooHooerRel = Relationship.Get(WooHooee, WooHooer, true);
						WooHooerRel.LTR.UpdateLiking(kWooHooRejectRelHit);
					}
					// The partner's exit is requested without yielding, before the initiator's own
					// exit animation.
					AnimateNoYield("y", "Exit");
					AnimateSim("Exit");
				}
				
                // Both Sims meet at Committed. Unlike the earlier stages, a timeout here does not
                // end the interaction.
                Actor.SynchronizationLevel = Sim.SyncLevel.Committed;
                
               
			   Actor.WaitForSynchronizationLevelWithSim( Actor.SynchronizationTarget, Sim.SyncLevel.Committed, kWooHooSyncTime );
				  
               // The rejected partner is placed on the outside slot and waits the kick-out delay
               // before routing.
               if( IsFail && !mIsMaster )
               {
					Actor.StartDefaultPose();
					
					Actor.SetPosition (Target.InteriorObj.GetPositionOfSlot (kDoorOutsideRoutingSlot));
					float kWooHooFailWait = RandomUtil.RandomFloatGaussianDistribution( kWooHooFailKickerOutWaitTime[0], kWooHooFailKickerOutWaitTime[1] );
                    Simulator.Sleep( (uint)SimClock.ConvertToTicks( kWooHooFailWait, TimeUnit.Minutes ) );
			   }
               
                // Both Sims then route to the doors again; the result is not checked.
                Target.RouteToElevator(Actor);
                
				Actor.SynchronizationLevel = Sim.SyncLevel.Completed;
				// Completed is waited on without checking the result, then the linked interaction
				// is finished and both Sims wait for the sync to complete.
				Actor.WaitForSynchronizationLevelWithSim( Actor.SynchronizationTarget, Sim.SyncLevel.Completed, kWooHooSyncTime );

				FinishLinkedInteraction(mIsMaster);
				WaitForSyncComplete();

				EndCommodityUpdates(true);

                StandardExit(false);
				
				return true;
            }

            
            /// <summary>
            /// On reject, puts the initiator on the doors' outside slot and the partner on the
            /// failure slot inside. It then releases the initiator from the column use list, runs
            /// its exit callback and marks the doors closed without animating them.
            /// </summary>
            public void WooHooRejectCallback(StateMachineClient sender, IEvent evt)
            {
                WooHooer.SetPosition(Target.GetSlotPosition(kDoorOutsideRoutingSlot));
                WooHooee.SetPosition(Target.GetSlotPosition(kDoorInsideFailRoutingSlot));
                
				
                Target.InteriorObj.RemoveElevatorColumnFromUseList(WooHooer);
				Target.OnExitElevator(WooHooer);
				Target.mIsOpen = false;

            }

            /// <summary>
            /// A temporary two-person jig at the failure slot supplies paired positions and
            /// facings; it is destroyed once both Sims are placed.
            /// </summary>
            public void WooHooTurnOnCensorBars(StateMachineClient sender, IEvent evt)
            {
				WooHooer.EnableCensor(Sim.CensorType.FullBody);
				WooHooee.EnableCensor(Sim.CensorType.FullBody);

                SocialJigTwoPerson jig = SocialJigTwoPerson.Create(Target.GetPositionOfSlot(kDoorInsideFailRoutingSlot), 0, Vector3.UnitZ);
                jig.SetHiddenFlags(HiddenFlags.HideAfterExit);
				WooHooer.SetPosition(jig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimA));
				WooHooer.SetForward(jig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimA));
				WooHooee.SetPosition(jig.GetPositionOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
				WooHooee.SetForward(jig.GetForwardOfSlot(SocialJigTwoPerson.RoutingSlots.SimB));
				jig.Destroy();
            }

            /// <summary>
            /// Restores normal censoring and returns the initiator to the interior's outside slot
            /// and the partner to its inside slot.
            /// </summary>
            public void WooHooTurnOffCensorBars(StateMachineClient sender, IEvent evt)
            {
				WooHooer.AutoEnableCensor();
				WooHooer.SetPosition(Target.InteriorObj, kDoorOutsideRoutingSlot);
				WooHooer.SetForward(Target.InteriorObj.GetForwardOfSlot(kDoorOutsideRoutingSlot));
				
				WooHooee.AutoEnableCensor();
				WooHooee.SetPosition(Target.InteriorObj, kDoorInsideRoutingSlot);
				WooHooee.SetForward(Target.InteriorObj.GetForwardOfSlot(kDoorInsideRoutingSlot));
            }

			/// <summary>
			/// The Sim is registered with the interior portal while it wanders 2 to 4 units away,
			/// preferring farther spots, and the finally block always unregisters it. Exit reasons
			/// are cleared before the wander.
			/// </summary>
			private void WanderOut()
			{
				try
				{
					Target.InteriorObj.ElevatorPortal.RegisterSim(Actor);
					Actor.ClearExitReasons();
					Actor.Wander(2f, 4f, false, RouteDistancePreference.FartherIsBetter, false);
				}
				finally
				{
					Target.InteriorObj.ElevatorPortal.UnregisterSim(Actor);
				}
			}
			
			/// <summary>
			/// Builds the broadcaster once per instance and sends cheating events for the actor and
			/// its synchronization target. The initiator also starts the partner's broadcaster, so
			/// both Sims trigger jealousy reactions.
			/// </summary>
			private void StartJealousyBroadcaster()
			{
				if( mReactToSocialBroadcaster == null )
				{
					mReactToSocialBroadcaster = new ReactionBroadcaster(Actor, Conversation.ReactToSocialParams, SocialComponent.ReactToJealousEventHigh);
					SocialComponent.SendCheatingEvents (Actor, Actor.SynchronizationTarget, true);
				}
				if( mIsMaster )
				{
					(LinkedInteractionInstance as WooHoo).StartJealousyBroadcaster();
				}
			}
			
			/// <summary>
			/// Runs for both instances however Run ended. Steps tied to StandardEntry are undone
			/// only if it was called. The routing flags, line and column use list are reset in
			/// every case, and the doors close once no Sim uses them.
			/// </summary>
			public override void Cleanup()
			{
				AlarmManager.Global.RemoveAlarm( mJealousyAlarm );
				if( mReactToSocialBroadcaster != null )
				{
					mReactToSocialBroadcaster.Dispose();
					mReactToSocialBroadcaster = null;
				}
				if( StandardEntryCalled ) //closer to being done.
				{
					// Still true here only if the accept animation was interrupted, so the
					// matching LessWoohoo call is made now.
					if( isWooHooing == true )
					{
						RockGemMetalBase.HandleNearbyWoohoo(Target, RockGemMetalBase.HowMuchWooHoo.LessWoohoo);
						isWooHooing = false;
					}
					Actor.SimDescription.Contactable = true;
					Actor.AutoEnableCensor();
				}
				
                Actor.SimRoutingComponent.DisallowBeingPushed = false;
                Actor.SimRoutingComponent.ShouldIgnoreAllObstacles = false;
				Target.SimLine.RemoveFromQueue(Actor);
				Target.InteriorObj.RemoveElevatorColumnFromUseList(Actor);

                if (Target.UseCount == 0)
				{
					Target.CloseElevatorDoors();
				}
				base.Cleanup();
			}
        }
        #endregion
		#region Set Interior Color
        /// <summary>
        /// Phony interaction for the pie menu so that the ElevatorInterior can be selected so that it can be repainted
        /// </summary>
        private sealed class SetInteriorColor : Interaction<Sim, ElevatorDoors>
        {
            /// <summary>
            /// Registered on the doors so the interior can be repainted from them. Its
            /// AddInteractions supplies the color entries, and Run is never meant to be reached.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, ElevatorDoors, SetInteriorColor>
            {
				protected override string GetInteractionName(Sim a, ElevatorDoors target, InteractionObjectPair interaction)
				{
					return "Never Displayed: ElevatorDoorsInteractionProxy";
				}

				protected override bool Test(Sim Actor, ElevatorDoors Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback )
				{
					return true;
				}

                protected override void AddInteractions(InteractionObjectPair iop, Sim Actor, ElevatorDoors Target, List<InteractionObjectPair> results)
                {
					// In live mode, only Sims whose home is this lot and who are older than
					// toddler get the entries; in other game states everyone does.
					if(GameStates.IsLiveState)
					{
						if(Actor.LotHome != Target.LotCurrent || Actor.SimDescription.ToddlerOrBelow)
						{
							return;
						}
					}
					ElevatorInterior interior = Target.InteriorObj;
					if( interior != null )
					{
						// Delegates to LightGameObject.SetColor with the interior as target, so
						// the color entries it adds act on the interior.
						LightGameObject.SetColor.Singleton.AddInteractions( new InteractionObjectPair( LightGameObject.SetColor.Singleton, interior ), Actor, results );
					}
                }
            }

            protected override bool Run()
            {
                throw new NotImplementedException("This interaction should never be run");
            }
        }
		#endregion


        /// <summary>
        /// Debug entry that flips the doors: the label reads DebugOpen while closed and DebugClose
        /// while open, and Run calls the matching door method.
        /// </summary>
        protected sealed class DEBUG_ToggleDoors : ImmediateInteraction<Sim, ElevatorDoors>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            [DoesntRequireTuning]
            private sealed class Definition : ActorlessInteractionDefinition<Sim, ElevatorDoors, DEBUG_ToggleDoors>
            {
                protected override string GetInteractionName(Sim a, ElevatorDoors target, InteractionObjectPair interaction)
                {
                    if (target.mIsOpen == false)
                    {
                        return LocalizeString("DebugOpen");
                    }
                    else
                    {
                        return LocalizeString("DebugClose");
                    }
                }

                protected override bool Test(Sim Actor, ElevatorDoors Target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                if (Target.mIsOpen)
                {
                    Target.CloseElevatorDoors();
                }
                else
                {
                    Target.OpenElevatorDoors();
                }
                return true;
            }
        }

        #endregion
		
		//For routing to the doors
		public int GetAdjoiningRoom(int roomId)
		{
			// Returns the room on the other side of the doors. Example: passing the outside room
			// id gives the inside room id, while any other id, including the inside room's, gives
			// the outside room id.
			int defaultRoomId = World.GetRoomId(GetSlotPosition(kDoorOutsideRoutingSlot));
			if (roomId == defaultRoomId)
			{
				return World.GetRoomId(GetSlotPosition(kDoorInsideRoutingSlot));
			}

			return defaultRoomId;
		}
		
		//For elevator pathfinding to the elevators.
		public int[] GetRoomConnections()
		{
			// Returns one id when both slots share a room, otherwise the outside room then the
			// inside room.
			int outsideRoomId = World.GetRoomId(GetSlotPosition(kDoorOutsideRoutingSlot));
			int insideRoomId = World.GetRoomId(GetSlotPosition(kDoorInsideRoutingSlot));
			
			if (outsideRoomId == insideRoomId)
			{
				return new int[]{outsideRoomId};
			}
			else
			{
				return new int[]{outsideRoomId, insideRoomId};
			}
		}
		
		/// <summary>
		/// Outside opening first, then the inside one.
		/// </summary>
		public Vector3[] GetPortalOpenings()
		{
			return new Vector3[]{GetSlotPosition(kDoorOutsideRoutingSlot), GetSlotPosition(kDoorInsideRoutingSlot)};
		}
		
		/// <summary>
		/// Toddlers and younger, horses and wild animals are always blocked. On lots with virtual
		/// residential slots, CanTravelInElevator decides; everyone else passes.
		/// </summary>
		public PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor)
		{
			if (actor.SimDescription.ToddlerOrBelow || actor.IsHorse || actor.IsWildAnimal == true)
			{
				return PortalRestriction.DoorRestriction;
			}

            ///Restriction Logic: Disable tourists from using elevators.
            ///Note: There's no actual downside to letting the tourist reach the elevator.
            ///The actual door is animated to not let him through.
            Lot lot = LotCurrent;
			if (lot.HasVirtualResidentialSlots == true)
			{
				if (CanTravelInElevator(actor) == false)
				{
					return PortalRestriction.DoorRestriction;
				}
			}
			
			return PortalRestriction.None;
		}

        /// <summary>
        /// Targets a cone centred on the outside slot and pointing against its forward vector, 135
        /// degrees wide by default and between the kRoutingRange radii, with the Sim facing the
        /// doors.
        /// </summary>
        public RadialRangeDestination GetRouteDestinationForElevator()
        {
            RadialRangeDestination destination = new RadialRangeDestination();
            destination.mCenterPoint = GetPositionOfSlot(kDoorOutsideRoutingSlot);
            destination.mConeVector = -GetForwardOfSlot(kDoorOutsideRoutingSlot);
            destination.mTargetObject = this;
            destination.mFacingPreference = RouteOrientationPreference.TowardsObject;
            destination.mfConeAngle = CommonMathUtils.Degree2Radian(kRoutingConeAngle);
            destination.mfMinRadius = kRoutingRange[0];
            destination.mfMaxRadius = kRoutingRange[1];
            destination.ScoreFunctionWeights[3] = 1f;
            return destination;
        }
		
		/// <summary>
		/// Plans a route to the door destination with demur and re-route options. It prefers the
		/// interior on the Sim's own level in this column, falling back to this door's interior,
		/// then runs the route alone or with followers.
		/// </summary>
		public bool RouteToElevator(Sim s, List<Sim> followers)
		{
			RadialRangeDestination destination = GetRouteDestinationForElevator();

			Route route = s.CreateRoute();
			route.AddDestination(destination);
			// Demurs provides a much more natural look than backtracking when followers are routing as well.
			route.SetOption(Route.RouteOption.DemursDuringComplexRouting, true);
			route.SetOption(Route.RouteOption.PreferredPathToAdjacentRoom, true);
            route.SetOption(Route.RouteOption.DemursDuringRouteFailure, true);
            route.SetOption(Route.RouteOption.ReRouteAroundObjects, true);

            ///Using a preferred portal in a group route hurts group routes:
            ///the sim with the good route stresses because of the existence of a 'bad' route
            ///and they can often get bad portals too early in the route.
            ///So we pick how the sim routes to the elevator selectively.
            bool foundElevInOwnColumn = false;
            List<IElevatorObject> elevatorObjects = ElevatorInterior.GetElevatorColumnObjects(this, false);
            foreach (IElevatorObject obj in elevatorObjects)
            {
                // The first interior on the Sim's level wins, and break ends the search.
                if (obj is ElevatorInterior && obj.Level == s.Level)
                {
                    //Make the Sim pick the column that it can see
                    route.SetPreferredPortal((obj as ElevatorInterior).ObjectId);
                    foundElevInOwnColumn = true;
                    break;
                }
            }

            if (!foundElevInOwnColumn)
            {   //Otherwise route to this door's own interior.
                route.SetPreferredPortal(InteriorObj.ObjectId);
            }
			
			route.Plan();

			// Null followers means a solo route; any list, even an empty one, goes through
			// DoRouteWithFollowers.
			if (followers == null)
			{
				return s.DoRoute(route);
			}
			else
			{
				return s.DoRouteWithFollowers(route, followers);
			}
		}

        public bool RouteToElevator(Sim s)
        {
            return RouteToElevator(s, null);
        }

        /// <summary>
        /// Only lots with virtual residential slots restrict riders. Sims pass in this order: on
        /// their home lot, greeted on the lot, a ghost hunter with a job here unless the game is
        /// shutting down, or a Sim running BreakIntoHouse that CanBreakIntoHouse allows. NPC
        /// service people pass, and other NPCs pass only if these doors are in a public residential
        /// room. Anyone left may ride only doors at or below the deck level.
        /// </summary>
        public bool CanTravelInElevator(Sim s)
        {
            Lot lot = LotCurrent;
            if (lot.HasVirtualResidentialSlots == true)
            {
                ///tourists even in this new X Story logic might have a home lot.
                if( s.IsOnHomeLot(this) )
                {
                    return true;
                }

                if( s.IsGreetedOnLot(lot) )
                {
                    return true;
                }

                if(!GameStates.IsGameShuttingDown)
                {
                ///ghost hunters need to be able to go to sims houses.
                GhostHunter ghostHunter = s.OccupationAsActiveCareer as GhostHunter;
                if(ghostHunter != null && ghostHunter.HasJobAtLot(lot))
                {
                    return true;
                }
                }

                ///Private Eyes are different.
                if( BreakIntoHouse.Definition.CanBreakIntoHouse(s, lot.LotId)
                && s.CurrentInteraction is BreakIntoHouse )
                {
                    return true;
                }

                ///Don't allow tourists past green door unless they are service people.
                if( s.IsNPC )
                {
                    if(s.SimDescription.IsServicePerson)
                    {
                        return true;
                    }
                    return IsInPublicResidentialRoom;
                }

                ///Housemates past this point.

                ///Daredevil/Hermit logic.
                LotLocation loc = new LotLocation();
                ulong lotLoc = World.GetLotLocation(Position, ref loc);
                int deck = World.IsDeckFoundationAtLotLoc(lotLoc, loc.mX, loc.mZ, 0) ? 1 : 0;

                // Example: with a deck foundation, deck is 1, so doors on levels 0 and 1 pass and
                // level 2 fails.
                return Level <= deck;
            }
            return true;
        }
		
        /// <summary>
        /// Converter for ConvertAll; objects that are not Sims become null.
        /// </summary>
        private static Sim ConvertToSim(object o)
        {
            return o as Sim;
        }

        /// <summary>
        /// Candidates come from the actor's grouping situation minus the actor, or else from
        /// GoHereWith. Only those on the actor's level, child or older and not horses are kept. An
        /// empty result hides every With interaction.
        /// </summary>
        public static List<Sim> GetValidFollowers(Sim s)
        {
            List<Sim> result = new List<Sim>();

            List<Sim> followers = null;

            GroupingSituation groupSituation = s.GetSituationOfType<GroupingSituation>();
            if(groupSituation != null)
            {
                followers = new List<Sim>(groupSituation.Participants);
                followers.Remove(s);
            }
            else
            {
                followers = GoHereWith.GetValidFollowers(s);
            }

            foreach (Sim follower in followers)
            {
                if(follower.Level == s.Level 
                && follower.SimDescription.ChildOrAbove
                && !follower.IsHorse )
                {
                    result.Add(follower);
                }
            }

            return result;
        }

        /// <summary>
        /// A grouping situation overrides the picker and returns all other participants. Otherwise
        /// the picked objects are converted to Sims, with non-Sims becoming null.
        /// </summary>
        public static List<Sim> GetFollowersFromSelectedObjects(Sim s, List<object> selectedObjects)
        {
            //Sort out the group form GoHereWith somplex situation first
            GroupingSituation groupSituation = s.GetSituationOfType<GroupingSituation>();
            if (groupSituation != null)
            {
                List<Sim> result = new List<Sim>(groupSituation.Participants);
                result.Remove(s);
                return result;
            }

            //either GoHereWith situation or no situation
            return selectedObjects.ConvertAll<Sim>(new Converter(ConvertToSim));
        }

    }
    
}
