/*
 * Defines the shared behaviour of drivable cars: a driver plus a passenger list, headlights, tire
 * weather effects, engine audio, seat animation parameters, placing sims on the sidewalk when they
 * get out, and the fade priority handed to the router. Startup sets world-specific routing values
 * and registers two daily headlight alarms, which Shutdown removes. Sims enter through
 * AddToVehicleDriver or AddToVehiclePassenger and OnSimAddedToCar. They leave through GetOut,
 * ReleaseSim, ReleaseSimRef and OnRemoveSimFromVehicle. Along the way the player-object flag and
 * fade priority are recomputed from PlayerSimCount and HasActiveSim. Subclasses supply passenger
 * slots and the audio suffix.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class Car : Vehicle, IUsesParkingSpace
    {
        #region Startup/Shutdown
        /// <summary>
        /// Sets global routing values for the loaded world and schedules the two daily headlight
        /// alarms; Shutdown removes those alarms by their handles, so it relies on Startup having
        /// run first.
        /// </summary>
        public static void Startup()
        {
            // The distance comes from GetWorldDrivingMinimumDistance, so it reflects whichever
            // world is current when Startup runs.
            Route.SetMinimumDistanceForCarTravel(GetWorldDrivingMinimumDistance());
            Route.SetCarSpeedGlobalMultiplier(kGlobalCarSpeedMultiplier);
            float alarmTime = World.GetSunriseTime();
            alarmTime += kCarHeadlightOffSunriseTimeDelta;
            // With the default delta of 1.0 and a sunrise at 6.0, the off alarm fires at 7.0 every
            // day; the alarm is never persisted, so each Startup builds it anew rather than
            // loading it from a save.
            sCarHeadlightOffAlarm = AlarmManager.Global.AddAlarmDay(alarmTime, DaysOfTheWeek.All,
                new AlarmTimerCallback(TurnAllCarHeadlightsOff), "TurnAllCarHeadlightsOff",
                AlarmType.NeverPersisted, null);
            alarmTime = World.GetSunsetTime();
            // The sunset delta defaults to -1.0, so the on alarm fires one hour before sunset,
            // e.g. at 19.0 for a sunset at 20.0.
            alarmTime += kCarHeadlightOnSunsetTimeDelta;
            sCarHeadlightOnAlarm = AlarmManager.Global.AddAlarmDay(alarmTime, DaysOfTheWeek.All,
                new AlarmTimerCallback(TurnAllCarHeadlightsOn), "TurnAllCarHeadlightsOn",
                AlarmType.NeverPersisted, null);
        }

        public static void Shutdown()
        {
            AlarmManager.Global.RemoveAlarm(sCarHeadlightOffAlarm);
            AlarmManager.Global.RemoveAlarm(sCarHeadlightOnAlarm);
        }
        #endregion

        #region Tunables
        /// <summary>
        /// Fallback threshold returned by GetWorldDrivingMinimumDistance for any world without its
        /// own entry below.
        /// </summary>
        [Tunable, TunableComment("Distance threshold to a sim's destination before he will drive.")]
        public static float kDistanceToDestinationSoSimWillDrive = 30.0f;

        [Tunable, TunableComment("Distance threshold to a sim's destination before he will drive in Egypt.")]
        public static float kDistanceToDestinationSoSimWillDriveInEgypt = 30.0f;

        [Tunable, TunableComment("Distance threshold to a sim's destination before he will drive in China.")]
        public static float kDistanceToDestinationSoSimWillDriveInChina = 30.0f;

        [Tunable, TunableComment("Distance threshold to a sim's destination before he will drive in France.")]
        public static float kDistanceToDestinationSoSimWillDriveInFrance = 30.0f;

        [Tunable, TunableComment("Distance threshold to a sim's destination before he will drive in a Downtown World.")]
        public static float kDistanceToDestinationSoSimWillDriveInDowntownWorld = 30.0f;

        [Tunable, TunableComment("Car speed multiplier applied to all cars.")]
        static float kGlobalCarSpeedMultiplier = 1.0f;

        [Tunable, TunableComment("Hour delta from world defined sunrise at which car headlights turn off.")]
        public static float kCarHeadlightOffSunriseTimeDelta = 1.0f;
        [Tunable, TunableComment("Hour delta from world defined sunset at which car headlights turn on.")]
        public static float kCarHeadlightOnSunsetTimeDelta = -1.0f;
        #endregion

        #region Effect Slots
        /// <summary>
        /// Slot hashes for effect attachment; TurnHeadlightsOn parents its two beam effects to the
        /// first two, and TireEffectSlots lists the four wheel slots.
        /// </summary>
        protected class FxSlots
        {
            public static Slot _FX_0 = (Slot)921948771;
            public static Slot _FX_1 = (Slot)921948770;
            public static Slot _FX_2 = (Slot)921948769;

            public static Slot front_R_wheelStructure = (Slot)1555134312;
            public static Slot front_L_wheelStructure = (Slot)3631128618;
            public static Slot rear_R_wheelStructure = (Slot)3181359127;
            public static Slot rear_L_wheelStructure = (Slot)330729201;
        }
        #endregion

        #region Passengers
        /// <summary>
        /// Alarm handles are not saved; Startup recreates them and Shutdown removes them.
        /// </summary>
        [PersistableAttribute(false)]
        private static AlarmHandle sCarHeadlightOffAlarm;
        [PersistableAttribute(false)]
        private static AlarmHandle sCarHeadlightOnAlarm;

        #region Car Audio
        protected abstract string CarAudioSuffix { get; }
        #endregion

        /// <summary>
        /// FindFreePassengerSlot scans this array in order and takes the first slot with nothing in
        /// it.
        /// </summary>
        public abstract Sims3.SimIFace.Slot[] GetPassengerSlots();

        /// <summary>
        /// Holds passengers only; the driver is kept separately in Driver, and ReleaseSimRef
        /// removes a sim from whichever of the two holds it.
        /// </summary>
        protected List<Sim> mPassengers = new List<Sim>();
        public Sim[] Passengers
        {
            // Returns a copy, so callers iterating it are unaffected when sims are later removed
            // from the list.
            get { return mPassengers.ToArray(); }
        }

        /// <summary>
        /// Puts the driver at index 0 and passengers from index 1, so a driver with two passengers
        /// gives an array of length 3; without a driver this is just the passenger copy.
        /// </summary>
        public override Sims3.Gameplay.Actors.Sim[] Occupants
        {
            get
            {
                if (this.Driver != null)
                {
                    Sims3.Gameplay.Actors.Sim[] occupants = new Sims3.Gameplay.Actors.Sim[this.mPassengers.Count + 1];
                    occupants[0] = this.Driver;
                    this.mPassengers.CopyTo(occupants, 1);
                    return occupants;
                }
                else
                {
                    return Passengers;
                }
            }
        }
        #endregion

        #region Lights

        /// <summary>
        /// Null means that beam is off; TurnHeadlightsOn creates it and TurnHeadlightsOff disposes
        /// and clears it.
        /// </summary>
        protected VisualEffect mHeadlightEffect0;
        protected VisualEffect mHeadlightEffect1;
        protected virtual string HeadlightEffectName
        {
            get { return "vehicleHeadLight"; }
        }

        #endregion

        #region Loading
        /// <summary>
        /// Fresh startup and content import both finish with the same sound and fade setup, so a
        /// car reached either way has its sound spec and fade priority set.
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
            CreateSound();
            UpdateFadePriority();
        }

        public override bool ImportContent(Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool b = base.ImportContent(resKeyTable, objIdTable, reader);
            CreateSound();
            UpdateFadePriority();
            return b;
        }
        #endregion

        #region Audio

        void CreateSound()
        {
            // Skips sound setup for objects without a valid simulator id; UpdateCarSoundSpec
            // itself does not check this.
            if (!Sims3.SimIFace.Objects.IsValid(ObjectId)) return;

            UpdateCarSoundSpec();
        }

        /// <summary>
        /// Builds the start and stop loop names from the subclass suffix, e.g. suffix "x" gives
        /// "veh_start_loop_x" and "veh_stop_x".
        /// </summary>
        public void UpdateCarSoundSpec()
        {
            string suffix = CarAudioSuffix;
            string startName = "veh_start_loop_" + suffix;
            string stopName = "veh_stop_" + suffix;
            Sims3.SimIFace.RouteSoundSpec spec = new Sims3.SimIFace.RouteSoundSpec(startName, stopName);
            SetCarSoundSpec(spec);
        }

        protected override string IdleAudioName
        {
            // Uses the same suffix pattern as the start and stop sounds.
            get { return "veh_idleloop_" + CarAudioSuffix; }
        }
        #endregion

        #region Effects
        protected override bool HasTireEffects
        {
            get { return true; }
        }
        protected override string[] SnowEffectNames
        {
            get
            {
                // The four names follow the wheel order of TireEffectSlots: front right, front
                // left, rear right, rear left; the rain list uses the same order, and each getter
                // builds a new array per call.
                return new string[]
                {
                    "ep8TireSnowFrontRight",
                    "ep8TireSnowFrontLeft",
                    "ep8TireSnowRearRight",
                    "ep8TireSnowRearLeft",
                };
            }
        }

        protected override string[] RainEffectNames
        {
            get
            {
                return new string[]
                {
                    "ep8TireRainFrontRight",
                    "ep8TireRainFrontLeft",
                    "ep8TireRainRearRight",
                    "ep8TireRainRearLeft"
                };
            }
        }

        protected override Sims3.SimIFace.Slot[] TireEffectSlots
        {
            get
            {
                return new Sims3.SimIFace.Slot[]
                {
                    Car.FxSlots.front_R_wheelStructure,
                    Car.FxSlots.front_L_wheelStructure,
                    Car.FxSlots.rear_R_wheelStructure,
                    Car.FxSlots.rear_L_wheelStructure
                };
            }
        }
        #endregion

        #region Buffs
        public override bool AddWastingNaturalResourcesBuff
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Legal
        public override bool IsPermittedForNPCUseInCurrentWorld()
        {
            // In the university proxy world, NPC use requires hover effect tuning to be present;
            // in every other case the result is the inverse of WorldHasSpecialCarRules.
            if (GameUtils.GetCurrentWorld() == WorldName.UniversityRabbitHoleProxy && HoverEffectTuning == null)
            {
                return false;
            }

            return !WorldHasSpecialCarRules(GameUtils.GetCurrentWorld());
        }
        #endregion

        #region Parking
        public virtual uint NumParkingSpotsOccupied
        {
            // Counts one spot by default; CarNpc adds this count to its fade priority.
            get { return 1; }
        }
        public virtual void EnterParkingSpace() { }
        public virtual void ExitParkingSpace() { }
        #endregion

        /// <summary>
        /// The callback itself does not choose on or off; it only makes every vehicle re-evaluate
        /// through UpdateHeadlights, and the sunset callback below runs the identical loop.
        /// </summary>
        private static void TurnAllCarHeadlightsOff()
        {
            Vehicle[] vehicles = Queries.GetObjects<Vehicle>();
            foreach (Vehicle v in vehicles)
            {
                v.UpdateHeadlights();
            }
        }

        private static void TurnAllCarHeadlightsOn()
        {
            Vehicle[] vehicles = Queries.GetObjects<Vehicle>();
            foreach (Vehicle v in vehicles)
            {
                v.UpdateHeadlights();
            }
        }

        #region Vehicle Lights
        protected override bool ShouldTurnHeadlightsOn()
        {
            // A car parented to a parking space keeps its lights off, whatever the base check
            // would return.
            if (Parent is ParkingSpace)
            {
                return false;
            }
            return base.ShouldTurnHeadlightsOn();
        }

        protected override void TurnHeadlightsOff()
        {
            // Switches to the unlit material and disposes both beams, nulling them so the next
            // TurnHeadlightsOn creates fresh ones.
            SetMaterial("carLightsOff");
            if (mHeadlightEffect0 != null)
            {
                mHeadlightEffect0.Dispose();
                mHeadlightEffect0 = null;
            }
            if (mHeadlightEffect1 != null)
            {
                mHeadlightEffect1.Dispose();
                mHeadlightEffect1 = null;
            }
        }

        protected override void TurnHeadlightsOn()
        {
            SetMaterial("Default");

            string fxname = HeadlightEffectName;
            // Each beam is created only when missing, so repeated calls do not stack duplicate
            // effects.
            if (mHeadlightEffect0 == null)
            {
				mHeadlightEffect0 = VisualEffect.Create(fxname);
                mHeadlightEffect0.ParentTo(this, Car.FxSlots._FX_0);
                mHeadlightEffect0.Start();
            }

            if (mHeadlightEffect1 == null)
            {
				mHeadlightEffect1 = VisualEffect.Create(fxname);
                mHeadlightEffect1.ParentTo(this, Car.FxSlots._FX_1);
                mHeadlightEffect1.Start();
            }
        }
        #endregion

        /// <summary>
        /// bIgnoreCanDrive skips only the driving-permission check; the sim must still be teen or
        /// above.
        /// </summary>
        protected override bool ValidAgeToUse(SimDescription desc, bool bIgnoreCanDrive)
        {
            if (!bIgnoreCanDrive && !desc.CanDrive)
            {
                return false;
            }
            return desc.TeenOrAbove;
        }

        #region State Machine
        public override string GetObjectStateMachineName()
        {
            return "enterCar";
        }

        public override AnimationPriority GetObjectStateMachineAnimationPriority(Sim sim, Slot seatSlot)
        {
            // The driver seat gets a no-gesture root priority, and every other seat a
            // small-gesture one.
            if (seatSlot == DriverSlot)
                return AnimationPriority.kAPGameplayEffectNoGestureRoot;
            else
                return AnimationPriority.kAPGameplayEffectSmallGestureRoot;
        }

        public override void SetStateMachineParameters(Sim sim, Sims3.SimIFace.StateMachineClient smc, Slot seatSlot)
        {
            // Seat index 2 gets no suffix, and any other index is zero-padded to two digits, e.g.
            // index 3 gives "_03" and index 12 gives "_12".
            smc.SetParameter("IsDriver", (seatSlot == DriverSlot));

            int seatIndex = SeatIndexFromSlot(seatSlot);
            if (seatIndex == 2)
            {
                smc.SetParameter("carSeatSuffix", "");
            }
            else
            {
                smc.SetParameter("carSeatSuffix", string.Format("_{0:0#}", seatIndex));
            }
        }
        #endregion

        /// <summary>
        /// Hashes "ContainmentSlot_0" through "ContainmentSlot_999" in turn and compares each with
        /// the slot, so the cost grows with the index; a slot matching none yields -1.
        /// </summary>
        public static int SeatIndexFromSlot(Slot slot)
        {
            string prefix = "ContainmentSlot_";
            for (int i = 0; i < 1000; i++)
            {
                if (Slots.Hash(prefix + i) == slot)
                {
                    return i;
                }
            }

            return -1;
        }

        #region Add/Remove to Vehicle
        /// <summary>
        /// Returns 0 when every passenger slot already holds an object.
        /// </summary>
        private Slot FindFreePassengerSlot()
        {
            Slot[] slots = GetPassengerSlots();
            foreach (Slot slot in slots)
            {
                if (GetContainedObject(slot) == null)
                {
                    return slot;
                }
            }
            return 0;
        }

        protected override Slot AddToVehicleDriver(Sim a)
        {
            Driver = a;
            OnSimAddedToCar(a);
            return this.DriverSlot;
        }

        /// <summary>
        /// The sim joins mPassengers before the slot search, which looks at what each slot contains
        /// rather than at the list.
        /// </summary>
        protected override Slot AddToVehiclePassenger(Sim a)
        {
            mPassengers.Add(a);
            OnSimAddedToCar(a);
            return FindFreePassengerSlot();
        }

        private void OnSimAddedToCar(Sim a)
        {

            // Runs after the sim is recorded, so a count of exactly 1 means the first
            // active-household sim just entered; later ones leave the flag alone, and ReleaseSim
            // clears it when the count falls to 0.
            if (a.IsInActiveHousehold && PlayerSimCount() == 1)
            {
                Route.SetIsPlayerObject(ObjectId, true);
            }
            UpdateFadePriority();
        }
        #endregion

        #region Get/Put in Car
        protected override string GetVehiclePostureNameKey()
        {
            return "Gameplay/Actors/Postures:SittingInCar";
        }

        public override void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
        {
			// Idle engine audio starts once the car has been placed.
			base.PlaceAt(carPos, carFwd, sim);
			this.IdleAudio(true);
        }

        #endregion

        #region Routes
        /// <summary>
        /// Every world-specific tunable defaults to 30, so out of the box all worlds use the same
        /// distance; the three Downtown variants share one value.
        /// </summary>
        public static float GetWorldDrivingMinimumDistance()
        {
            WorldName currentWorld = GameUtils.GetCurrentWorld();
            switch (currentWorld)
            {
                case WorldName.Egypt:
                    return kDistanceToDestinationSoSimWillDriveInEgypt;
                case WorldName.China:
                    return kDistanceToDestinationSoSimWillDriveInChina;
                case WorldName.France:
                    return kDistanceToDestinationSoSimWillDriveInFrance;
                case WorldName.Downtown:
                case WorldName.DowntownNight:
                case WorldName.DowntownWinter:
                    return kDistanceToDestinationSoSimWillDriveInDowntownWorld;
            }
            return kDistanceToDestinationSoSimWillDrive;
        }
        #endregion

        #region Get Out/Unparent
        public override void GetOut(Sims3.Gameplay.Actors.Sim a, bool bOnReset)
        {
            if (a != null)
            {
                Matrix44[] positions;
                // Requests a single sidewalk spot and passes it to the matrix overload.
                GetSidewalkPositions(a, 1, out positions);
                Matrix44 getOutMatrix = positions[0];
                GetOut(a, ref getOutMatrix, bOnReset);
            }
        }

        /// <summary>
        /// Requests sidewalk spots for all sims in one call, based on the first sim, and hands them
        /// out by index; the sim whose object runs the current simulator task is held back and
        /// handled after all others.
        /// </summary>
        public override void GetOut(Sims3.Gameplay.Actors.Sim[] sims, bool bOnReset)
        {
            int simCount = sims.Length;
            if (simCount > 0)
            {
                Matrix44[] getOutMatrices;
                GetSidewalkPositions(sims[0], simCount, out getOutMatrices);
                int currentSim = -1;
                for (int i = 0; i < simCount; i++)
                {
                    Sim a = sims[i];
                    // Only the first match is deferred; currentSim stays -1 when no sim owns the
                    // current task.
                    if (currentSim == -1 && a.ObjectId == Simulator.CurrentTask)
                    {
                        currentSim = i;
                    }
                    else
                    {
                        Matrix44 getOutMatrix = getOutMatrices[i];
                        GetOut(sims[i], ref getOutMatrix, bOnReset);
                    }
                }
                if (currentSim != -1)
                {
                    Matrix44 getOutMatrix = getOutMatrices[currentSim];
                    GetOut(sims[currentSim], ref getOutMatrix, bOnReset);
                }
            }
        }

        /// <summary>
        /// Places and releases the sim only when its posture container is this car; otherwise the
        /// finally block still releases it. Because of the try/finally, ReleaseSim runs for a
        /// non-null sim even if an earlier step throws.
        /// </summary>
        protected void GetOut(Sim a, ref Matrix44 getOutMatrix, bool bOnReset)
        {
            bool releasedSim = false;
            try
            {
                if (a != null && a.Posture != null && a.Posture.Container == this)
                {
                    // True only when this sim runs the current task and this is not a reset; it
                    // later decides whether the sim starts its idle loop right away.
                    bool immediate = a.ObjectId == Simulator.CurrentTask && !bOnReset;
                    a.RoutingComponent.RoutingParent = null;
                    a.FadeOut(false);
                    a.UnParent();
                    // Placement is skipped when the sim's object is no longer valid after
                    // unparenting; the sim is still released and its posture popped.
                    if (Sims3.SimIFace.Objects.IsValid(a.ObjectId))
                    {
                        Vector3 modifiedPos = getOutMatrix.pos.V3;
                        Vector3 foundPositionOffsetFromModifiedPos;
                        World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(modifiedPos);
                        fglp.PlacementCheckFunc = IsValidGetOutPosition;
                        // The search may overlap when no clear spot exists, checks for water, uses
                        // the long-vehicle flag, and filters candidates through
                        // IsValidGetOutPosition.
                        fglp.BooleanConstraints |= FindGoodLocationBooleans.AllowOverlapOnPlacementFailure | FindGoodLocationBooleans.DetectWater | FindGoodLocationBooleans.FlagForLongVehicle;
                        // The matrix changes only when a spot was found and it differs from the
                        // sidewalk point.
                        if (GlobalFunctions.FindGoodLocationOnWorld(a, fglp, out modifiedPos, out foundPositionOffsetFromModifiedPos) && modifiedPos != getOutMatrix.pos.V3)
                        {
                            getOutMatrix.pos.V3 = modifiedPos;
                            // replan to re-check for routing blockers
                            VehicleFollowSubPathRouteAction followSubPath = a.RoutingComponent.GetCurrentRouteAction() as VehicleFollowSubPathRouteAction;
                            if (followSubPath != null)
                            {
                                followSubPath.ReplanWhenFinished = true;
                            }
                        }
                        a.SetPosition(getOutMatrix.pos.V3);
                        Vector3 forward = a.ForwardVector;
                        // Zeroing the vertical component keeps the sim's facing level once it
                        // stands outside the car.
                        forward.y = 0;
                        a.SetForward(forward);
                        a.AddToWorld();

                    }
                    // releasedSim is set right after this call, so the finally block does not
                    // release the sim a second time.
                    ReleaseSim(a, bOnReset);
                    releasedSim = true;
                    a.PopPosture();
                    if (immediate)
                    {
                        a.LoopIdle();
                    }

                    // Reselection is queued as a separate one-shot task rather than run inline.
                    if (PlumbBob.SelectedActor == a)
                    {
                        Simulator.AddObject(new OneShotFunctionTask(SelectTheSelectedActor));
                    }
                    PlayGetOutFXOnActor(a);
                    a.FadeIn(false);
                }
            }
            finally
            {
                // If the sim was not yet released, including when it was not in this car,
                // ReleaseSim runs here. Otherwise, including for a null sim, the car itself is
                // released if ShouldRelease allows, fading out unless this is a reset.
                if (a != null && !releasedSim)
                {
                    ReleaseSim(a, bOnReset);
                }
                else if (ShouldRelease())
                {
                    Release(!bOnReset);
                }
            }
        }

        protected void SelectTheSelectedActor()
        {
            PlumbBob.SelectActor(PlumbBob.SelectedActor);
        }
        #endregion

        #region Get Out for Release
        protected override void ReleaseSim(Sim s, bool immediate)
        {
            // The count is taken before removal so the drop can be detected, e.g. 1 before and 0
            // after clears the player-object flag.
            uint oldPlayerCount = PlayerSimCount();
            ReleaseSimRef(s);

            OnRemoveSimFromVehicle(s);

            if (oldPlayerCount != 0 && PlayerSimCount() == 0)
            {
                Route.SetIsPlayerObject(ObjectId, false);
            }

            // immediate is inverted into the fade flag, so an immediate release does not fade out.
            if (ShouldRelease())
            {
                Release(!immediate);
            }
        }

        public override void ReleaseSimRef(Sim s)
        {
            // A sim that is neither driver nor passenger changes nothing, since List.Remove is a
            // no-op for an absent item.
            if (s == this.Driver)
            {
                Driver = null;
            }
            else
            {
                mPassengers.Remove(s);
            }
        }

        protected override void OnRemoveSimFromVehicle(Sim s)
        {
            if (IsActorUsingMe(s))
            {
                RemoveFromUseList(s);
            }

            // NPC drivers are handed back to the manager and destroyed as they leave.
            if (CarNpcManager.Singleton != null && CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(s))
            {
                CarNpcManager.Singleton.NpcDriversManager.ReleaseNpcDriver(s);
                s.Destroy();
            }

            // For each active-household sim tagging this car, the tag is refreshed while player
            // sims remain inside and removed once none do.
            if (Sim.ActiveActor != null && Sim.ActiveActor.Household != null && Sim.ActiveActor.Household.AllActors != null)
            {
                foreach (Sim actor in Sim.ActiveActor.Household.AllActors)
                {
                    if (actor != null && actor.MapTagManager != null && actor.MapTagManager.HasTag(this))
                    {
                        if (this.PlayerSimCount() > 0)
                        {
                            actor.MapTagManager.RefreshTag(this);
                        }
                        else
                        {
                            actor.MapTagManager.RemoveTag(this);
                        }
                    }
                }
            }
            UpdateFadePriority();
        }
        #endregion

        #region Fade Priority
        protected override uint BaseFadePriority()
        {
            return base.BaseFadePriority() + 10;
        }

        /// <summary>
        /// Adds 100 when any player sim is inside and another 100 when the active sim is. A car
        /// carrying the active sim of the active household therefore gets its base plus 200, and
        /// Car's base is the vehicle base plus 10.
        /// </summary>
        protected void UpdateFadePriority()
        {
            uint fadePriority = BaseFadePriority();
            if (PlayerSimCount() > 0)
            {
                fadePriority += 100;
            }
            if (HasActiveSim())
            {
                fadePriority += 100;
            }
            Route.SetFadePriority(ObjectId, fadePriority);
        }

        /// <summary>
        /// Counts the driver and every passenger in the active household, e.g. a household driver
        /// with two outside passengers gives 1.
        /// </summary>
        protected uint PlayerSimCount()
        {
            uint playerCount = 0;

            if (Driver != null && Driver.IsInActiveHousehold)
            {
                ++playerCount;
            }

            if (mPassengers != null)
            {
                foreach (Sim passenger in mPassengers)
                {
                    if (passenger.IsInActiveHousehold)
                    {
                        ++playerCount;
                    }
                }
            }

            return playerCount;
        }

        /// <summary>
        /// True when the active actor is the driver or any passenger.
        /// </summary>
        private bool HasActiveSim()
        {
            if (Driver != null)
            {
                if (Driver == Sim.ActiveActor)
                    return true;
            }

            if (mPassengers != null)
            {
                foreach (Sim passenger in mPassengers)
                {
                    if (passenger == Sim.ActiveActor)
                        return true;
                }
            }

            return false;
        }
        #endregion

        #region Routes
        public override bool DoRoute(Route r)
        {
            // Routing is delegated entirely to the car routing component.
            return CarRoutingComponent.DoRoute(r);
        }
        #endregion
    }
}
