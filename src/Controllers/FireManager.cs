/*
 * Tracks the fires burning on one lot, and the effects tied to them, from the first fire's
 * ignition until the last one goes out. The static AddFire and SimShockedBy methods decide whether
 * a fire may start at a world position. CreateFire spawns a fire tile, and RegisterFire adds it to
 * mFires, creating the shared FireSource on the first fire and moving its centroid on later ones.
 * Registration also alerts the player once, sets off smoke detectors in the fire's room and adds
 * up to kMaxNumRoofSmokes roof smoke effects; UnregisterFire resets that per-episode state when
 * the count reaches zero and pays out fire insurance. Window fires, fleeing Sims and objects to
 * restore after an emergency fire are kept in separate lists that are created on first use and
 * dropped when empty or when the episode ends, while EmergencyFireRestorer and BurntTileCallback
 * handle removed objects and scorched tiles.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Metadata;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Controllers
{
    [Persistable]
    public class FireManager
    {
        #region Tunables
		/// <summary>
		/// Passed to RandomUtil.RandomChance in SimShockedBy, and only consulted when the shocked
		/// Sim's description allows it to start fires.
		/// </summary>
		[Tunable, TunableComment("Chance a fire starts when an object shocks you.")]
		static float kChanceOfFireWhenShocked = 5f;

		/// <summary>
		/// Cap checked in CreateFire: once mFires holds this many fires, CreateFire returns null
		/// and no tile is spawned.
		/// </summary>
		[Tunable, TunableComment("Maximum number of fires allowed to exist on this lot.")]
		static int kMaxFiresPerLot = 35;

		/// <summary>
		/// Fraction of the lost household net worth that UnregisterFire pays back; a loss of 4000
		/// pays (int)(4000 * 0.7) = 2800.
		/// </summary>
		[Tunable, TunableComment("Percent of household objects payed for by fire insurance.")]
		static float kPercentOfObjectsCoveredByInsurance = 0.7f;

		/// <summary>
		/// Used only when the camera is outside the burning lot, to move it to the fire.
		/// </summary>
		[Tunable, TunableComment("Parameters for the camera when someone clicks on the notification to move camera to the fire on your lot.")]
		static Camera.LerpParams kFireNotificationCameraLerp = new Camera.LerpParams(Camera.kDefaultLerpDuration, 6f, -45, -100f, true);

		[Tunable, TunableComment("Range:  ???  Description:  Min distance a Sim goes to put a baby down on the lot away from a fire. Note: Sims prefer furthest distance.")]
		public static float kMinBabyPutDownDistance = 5f;

		[Tunable, TunableComment("Range:  ???  Description:  Max distance a Sim goes to put a baby down on the lot away from a fire. Note: Sims prefer furthest distance.")]
		public static float kMaxBabyPutDownDistance = 10f;

		/// <summary>
		/// Limit checked in AddRoofSmokeVfxIfNecessary; once this many roof smokes exist, later
		/// fires add none until the episode ends.
		/// </summary>
		[Tunable, TunableComment("Max number of roof smoke VFX per Lot.")]
		static int kMaxNumRoofSmokes = 2;

		/// <summary>
		/// Delay before BurntTileCallback clears a tile it marked burnt.
		/// </summary>
		[Tunable, TunableComment("Range:  0-?  Description:  Length in minutes before a burnt tile is removed on the terrain.")]
		static float kBurnTileTerrainRemovalTime = 60f;

		const string kRoofSmokeVfxName = "ep2RoofSmoke";
		#endregion

        #region Fields
        /// <summary>
        /// Fires currently burning; null rather than empty whenever no fire is registered, and
        /// NoFire and the first-fire branch of RegisterFire rely on that null.
        /// </summary>
        List<Fire> mFires;
        /// <summary>
        /// Shared anchor object created with the first fire; RegisterFire keeps its position at the
        /// mean of the fire positions added so far.
        /// </summary>
        FireSource mFireSource;
        /// <summary>
        /// Household object net worth recorded when the player is first alerted, later compared
        /// with the current net worth for the insurance payout.
        /// </summary>
        int mHouseholdValuePreFire;

        /// <summary>
        /// Queried once per episode by CheckForSmokeDetector and cleared in UnregisterFire.
        /// </summary>
        SmokeDetector[] mLotSmokeDetectors;
        /// <summary>
        /// Once true, later fires skip the smoke detector check until all fires are out.
        /// </summary>
        bool mSmokeDetectorWentOff;

        /// <summary>
        /// Sims that were given the run walk style; UnregisterFire removes it from each one.
        /// </summary>
        List<Sim> mSimsReactedToFire;
        /// <summary>
        /// Every location passed to RegisterFire during the current episode, including locations
        /// whose fires have since gone out.
        /// </summary>
        List<LotLocation> mLotLocationsBurnedByActiveFire;

        List<VisualEffect> mRoofSmokes;

        /// <summary>
        /// Keeps the player alert to at most one per episode; reset when the last fire goes out.
        /// </summary>
        bool mAlertPlayerChecked;
        List<Windows> mWindowFires;

        List<EmergencyFireRestorer> mObjectsToRestore;

        /// <summary>
        /// Starts at time zero so GetTimeOfLastFire has a value before any fire has ended.
        /// </summary>
        DateAndTime mTimeOfLastFire = new DateAndTime(0L);

		//the fire situation will tell us whether or not it's an emergency fire.
		public FireSituationTypes EmergencyFireSituation;
		/// <summary>
		/// None makes CreateFire spawn normal FireTile objects and allows the player alert; any
		/// other value spawns EmergencyFireTile objects and suppresses the alert.
		/// </summary>
		public enum FireSituationTypes
		{
			None,
			Limitied,
			Large,
		}

        // This variable changes whether fire is allowed to spread or not.  
        // For example, LeafPile fire is not allowed to spread, while fire from stove is.
        public bool AllowFiresToSpread;
        #endregion

        #region Methods: Static

        public static Fire AddFire(Vector3 worldPos)
        {
            return AddFire(worldPos, false);
        }

        /// <summary>
        /// Returns null when the position is not on a lot, when there is no active Sim or it has no
        /// home lot, or when the active household does not own the lot, no emergency fire is
        /// running there and allowOffHomeLot is false.
        /// </summary>
        public static Fire AddFire(Vector3 worldPos, bool allowOffHomeLot)
        {
            LotLocation location = LotLocation.Invalid;
            ulong lotId = World.GetLotLocation(worldPos, ref location);
            if (lotId != 0)
            {
                Sim activeActor = Sim.ActiveActor;
                if (activeActor != null)
                {
                    Lot objectLot = activeActor.LotHome;
                    if (objectLot != null)
                    {
                        Lot currLot = LotManager.GetLot(lotId);

                        if (currLot.FireManager.EmergencyFireSituation != FireSituationTypes.None 
                            || allowOffHomeLot 
                            || activeActor.HouseholdOwnsResidentialLot(currLot))
                        {
                            return Fire.CreateFire(lotId, location);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Starts the fire at the tile under the object and reports whether one was created.
        /// </summary>
        public static bool AddFire(GameObject obj)
        {
            return AddFire(obj.PositionOnFloor) != null;
        }

        public static void SimShockedBy(Sim sim, GameObject obj)
        {
            SimShockedBy(sim, obj, true);
        }

        /// <summary>
        /// The pet startle check runs whether or not a fire starts, and the event is also sent
        /// regardless of the fire unless shouldSendEvent is false.
        /// </summary>
        public static void SimShockedBy(Sim sim, GameObject obj, bool shouldSendEvent)
        {
            if (sim.SimDescription.CanStartFires && RandomUtil.RandomChance(kChanceOfFireWhenShocked))
            {
                AddFire(obj);
            }
            PetStartleBehavior.CheckForStartle(obj, StartleType.Electrocution);
            if (shouldSendEvent)
            {
                EventTracker.SendEvent(EventTypeId.kShockedByObject, sim, obj);
            }
        }

        public static bool IsObjectBurning(GameObject gameObject)
        {
            if (gameObject == null)
            {
                return false;
            }
            if (gameObject.LotCurrent == null)
            {
                return false;
            }
            if (gameObject.LotCurrent.FireManager == null)
            {
                return false;
            }
            // Leaf-pile-only fires count as no fire here, so objects near them report not burning.
            if (gameObject.LotCurrent.FireManager.NoFire)
            {
                return false;
            }
            LotLocation location = LotLocation.Invalid;
            // The tile under the object is checked first; otherwise each fire is asked whether it
            // burns the object, which catches objects whose floor tile has no fire of its own.
            World.GetLotLocationAtFloor(gameObject.PositionOnFloor, ref location);
            if (gameObject.LotCurrent.FireManager.HasFire(location))
            {
                return true;
            }
            foreach (Fire fire in gameObject.LotCurrent.FireManager.mFires)
            {
                if (fire.IsBurningObject(gameObject))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Methods

        public bool NoFire
        {
            // True when there is no fire list, or when every fire sits on a leaf pile.
            get { return mFires == null || HasOnlyLeafPileFires(); }
        }

        public int FireCount
        {
            get { return mFires == null ? 0 : mFires.Count; }
        }

        public FireSource FireSource
        {
            get { return mFireSource; }
        }

        public Vector3 FireCentroid
        {
            // Position of mFireSource, which RegisterFire moves to the mean of the fire positions.
            get { return mFireSource.Position; }
        }

        /// <summary>
        /// A location stays reported as burned after its fire goes out, until the whole episode
        /// ends and the list is dropped.
        /// </summary>
        public bool HasLocationBeenBurned(LotLocation location)
        {
            if (mLotLocationsBurnedByActiveFire == null)
            {
                return false;
            }

            return mLotLocationsBurnedByActiveFire.Contains(location);
        }

        public int NumWindowFires
        {
            get { return mWindowFires == null ? 0 : mWindowFires.Count; }
        }

        /// <summary>
        /// Counts only windows whose bSpreadable flag is set.
        /// </summary>
        public bool HasMajorWindowFires()
        {      
            if (mWindowFires != null)
            {
                foreach (Windows currWindow in mWindowFires)
                {
                    if (currWindow.bSpreadable)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool HasFire(LotLocation location)
        {
            return GetFire(location) != null;
        }

        /// <summary>
        /// Linear scan that returns the first fire at exactly that location, or null.
        /// </summary>
        public Fire GetFire(LotLocation location)
        {
            if (mFires != null)
            {
                foreach (Fire fire in mFires)
                {
                    if (fire.Location == location)
                    {
                        return fire;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the lot already holds kMaxFiresPerLot fires or has no corners.
        /// </summary>
        public Fire CreateFire(ulong lotId, LotLocation location)
        {
            if (mFires == null || mFires.Count < kMaxFiresPerLot)
            {
                Vector3 pos = new Vector3();
                World.GetWorldPosition(lotId, location, ref pos);
                Lot lot = LotManager.GetLot(lotId);
                
                Fire fire = null;
                Corners corners = lot.Corners;
                if (corners != null)
                {
                    // Every tile on a lot faces along the lot edge from the X-axis corner to the
                    // origin corner, so all fire tiles share one orientation.
                    Vector3 v = corners[Corner.Origin] - corners[Corner.XAxis];
                    if (EmergencyFireSituation == FireSituationTypes.None)
						fire = GlobalFunctions.CreateObject("FireTile", pos, (int)location.mLevel, v.Normalize()) as Fire;
					else
						fire = GlobalFunctions.CreateObject("EmergencyFireTile", ProductVersion.EP3, pos, (int)location.mLevel, v.Normalize(), null, null) as Fire;

                    // Only a created tile is registered; a failed creation returns null without
                    // changing any state.
                    if (fire != null)
                    {
                        RegisterFire(fire, location);
                    }
                    return fire;
                }
            }

            return null;
        }

        /// <summary>
        /// Lets every fire drop whatever it holds for an object being disposed.
        /// </summary>
        public void OnDispose(GameObject gameObject)
        {
            if (mFires != null)
            {
                foreach (Fire fire in mFires)
                {
                    fire.OnGameObjectDispose(gameObject);
                }
            }
        }

        public DateAndTime GetTimeOfLastFire()
        {
            return mTimeOfLastFire;
        }
        #endregion

        #region Methods: Internal

        internal void RemoveAllFires()
        {
            this.RemoveAllFires(false);
        }

        internal void RemoveAllFires(bool hardStop)
        {
            if (mWindowFires != null)
            {
                // Iterates a copy so that changes to mWindowFires made while a window is
                // extinguished cannot break the loop.
                List<Windows> list = new List<Windows>(mWindowFires);
                foreach (Windows window in list)
                {
                    window.ExtinguishFire();
                }
            }
            if (mFires != null)
            {
                foreach (Fire fire in mFires)
                {
                    fire.ExtinguishFireNow(hardStop);
                }
            }
        }

        internal void PushReactToFire(Sim actor)
        {
            // Does nothing for a null Sim or one already queued to react, so repeated calls never
            // stack reactions.
            if ((actor != null) && !actor.InteractionQueue.HasInteractionOfType(FireSource.ReactToFire.Singleton))
            {
                // The reaction targets the shared FireSource and is queued hidden at Fire
                // priority.
                InteractionInstance interaction = FireSource.ReactToFire.Singleton.CreateInstance(mFireSource, actor, new InteractionPriority(InteractionPriorityLevel.Fire, 0f), false, true);
                interaction.Hidden = true;
                actor.InteractionQueue.Add(interaction);
            }
        }

        /// <summary>
        /// Leaves the flag unchanged when no fire is burning.
        /// </summary>
        internal void AllowFireToSpread()
        {
            if (mFires != null)
            {
                AllowFiresToSpread = true;
            }
        }

        internal void AllowWindowFireToSpread()
        {
            if (mWindowFires != null)
            {
                foreach (Windows window in mWindowFires)
                {
                    window.StartSpreadableAlarm();
                }
            }
        }

        /// <summary>
        /// Filters to spreadable windows and returns the one closest to the Sim, or null when there
        /// are none.
        /// </summary>
        internal Windows GetClosestMajorWindowFire(Sim s)
        {
            if (mWindowFires != null)
            {
                List<Windows> majorWindowFires = new List<Windows>();
                foreach (Windows window in mWindowFires)
                {
                    if (window.bSpreadable)
                    {
                        majorWindowFires.Add(window);
                    }
                }

                if (majorWindowFires.Count == 0)
                {
                    return null;
                }

                return GlobalFunctions.GetClosestObject<Windows>(majorWindowFires, s);
            }

            return null;
        }

        public bool HasFireStartedByUnicorn()
        {
            if (mFires != null)
            {
                foreach (Fire fire in mFires)
                {
                    if (fire.StartedByUnicorn)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool HasFireStartedByWitch()
        {
            if (mFires != null)
            {
                foreach (Fire fire in mFires)
                {
                    if (fire.StartedByWitch)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when there is no fire list, but true for an empty list, since no fire
        /// fails the check.
        /// </summary>
        public bool HasOnlyLeafPileFires()
        {
            if (mFires == null)
            {
                return false;
            }
            foreach (Fire fire in mFires)
            {
                if (!fire.HasLeafPileAtLocation())
                {
                    return false;
                }
            }
            return true;
        }

        public void RegisterFire(Fire fire, LotLocation location)
        {
            Lot lot = fire.LotCurrent;
            // A null list marks the first fire of an episode. The lists are created, any drag and
            // drop is cancelled, birds on the lot start panicking, and the FireSource is spawned
            // at this fire's position with the current situation type.
            if (mFires == null)
            {
                mFires = new List<Fire>();
                mLotLocationsBurnedByActiveFire = new List<LotLocation>();

                UIManager.CancelAnyDragDrop();

                List<IBird> birds = new List<IBird>(lot.GetObjects<IBird>());
                foreach (IBird bird in birds)
                {
                    bird.StartPanicBehavior();
                }

                mFireSource = GlobalFunctions.CreateObject("FireSource", fire.Position, fire.Level, Vector3.UnitZ) as FireSource;
				mFireSource.EmergencyFireType = EmergencyFireSituation;
            }
            else
            {
                // Running mean of the positions: with two fires and a centroid at x = 0, a new
                // fire at x = 3 gives (0 * 2 + 3) / 3 = 1.
                int numFires = mFires.Count;
                Vector3 newCentroid = mFireSource.Position * (float)numFires + fire.Position;
                mFireSource.UpdateFireCentroid(newCentroid / ((float)(numFires + 1)), numFires + 1);
            }

            bool fireIsOnLeafPile = false;

            // A fire counts as a leaf pile fire when any object on its floor tile is a LeafPile;
            // such fires show no alert message and never trigger smoke detectors.
            List<GameObject> objectsOnFloor = Fire.GetObjectsOnFloor(lot.LotId, location, false);
            foreach (GameObject obj in objectsOnFloor)
            {
                if (obj is Objects.Environment.LeafPile)
                {
                    fireIsOnLeafPile = true;
                    break;
                }
            }

            // Notification and the detector check run before the fire joins mFires, and the burned
            // location is recorded after the roof smoke.
            NotifyPlayerOfFireOnLot(fire, fireIsOnLeafPile);
            if (!mSmokeDetectorWentOff && !fireIsOnLeafPile)
            {
                CheckForSmokeDetector(fire);
            }
            mFires.Add(fire);

            EventTracker.SendEvent(EventTypeId.kFireOrSmokeEmission, null, fire);

            AddRoofSmokeVfxIfNecessary(fire);
            mLotLocationsBurnedByActiveFire.Add(location);
        }

        private void NotifyPlayerOfFireOnLot(Fire fire, bool isLeafPileFire)
        {
            // Runs once per episode, no matter which fire triggers it first.
            if (!mAlertPlayerChecked)
            {
                mAlertPlayerChecked = true;
                Lot lot = fire.LotCurrent;
                Household lotHousehold = lot.Household;

                // Never notify the player if it's an emergency lot FireManager
				if (EmergencyFireSituation == FireSituationTypes.None && lotHousehold != null && lotHousehold.IsActive)
                {
                    // Leaf pile fires get no message or pause, but the pre-fire net worth is still
                    // recorded.
                    if (!isLeafPileFire)
                    {
                        string message = Localization.LocalizeString("Gameplay/Fire:FireStart", new object[0]);

                        // If the camera already looks at the lot, a plain notification is shown;
                        // otherwise the notification can move the camera to the fire.
                        if (Camera.CameraTargetWithInLot(lot))
                        {
                            StyledNotification.Format format = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kSimTalking);
                            StyledNotification.Show(format);
                        }
                        else
                        {
                            Camera.CameraNotification.ShowNotificationAndFocusToPoint(ObjectGuid.InvalidObjectGuid, message, fire.DisplayPosition, kFireNotificationCameraLerp, fire.Level);
                        }
                        // Alerting the player also pauses the game.
                        Gameflow.SetGameSpeed(Gameflow.GameSpeed.kPaused, Gameflow.SetGameSpeedContext.Gameplay);
                    }

                    // Recorded only for the active household on a non-emergency fire;
                    // UnregisterFire compares against this value.
                    mHouseholdValuePreFire = lotHousehold.NetWorthOfHouseholdObjects;
                }
            }
        }

        private void AddRoofSmokeVfxIfNecessary(Fire fire)
        {
            if (mRoofSmokes == null)
            {
                mRoofSmokes = new List<VisualEffect>();
            }
            // Once kMaxNumRoofSmokes effects exist, later fires add none; the list is only emptied
            // when the last fire goes out.
            if (mRoofSmokes.Count < kMaxNumRoofSmokes)
            {
                VisualEffect roofSmoke = VisualEffect.Create(kRoofSmokeVfxName);
                mRoofSmokes.Add(roofSmoke);

                Vector3[] positionsOnRoof;
                Vector3[] positionsOnFloor = new Vector3[] { fire.Position };
                // Projects the fire position up to the roof above it and places the smoke at the
                // first projected point.
                World.FindPointsOnRoofsAbove(fire.LotCurrent.LotId, ref positionsOnFloor, out positionsOnRoof);

                roofSmoke.SetPosAndOrient(positionsOnRoof[0], fire.ForwardVector, fire.UpVector);
                roofSmoke.Start();
            }
        }

        private void RemoveAllRoofSmokeVfx()
        {
            foreach (VisualEffect smoke in mRoofSmokes)
            {
                smoke.Stop();
                smoke.Dispose();
            }
            mRoofSmokes.Clear();
            // Nulls the list so the next episode starts a fresh one with a count of zero.
            mRoofSmokes = null;
        }

        private void CheckForSmokeDetector(Fire fire)
        {
            if (mLotSmokeDetectors == null)
            {
                // Queried on the first check of an episode and reused for later fires until
                // UnregisterFire clears it.
                mLotSmokeDetectors = Queries.GetObjects<SmokeDetector>(fire.LotCurrent);
            }
            foreach (SmokeDetector detector in mLotSmokeDetectors)
            {
                if (detector.RoomId == fire.RoomId)
                {
                    // Only the first detector to sound in an episode gets true; with two detectors
                    // in the fire's room, the first receives true and the second false, because
                    // the flag is set after the first call.
                    detector.StartAlarm(!mSmokeDetectorWentOff);
                    mSmokeDetectorWentOff = true;
                }
            }
        }

        public void UnregisterFire(Fire fire)
        {
            mFires.Remove(fire);
            int numFiresLeft = mFires.Count;
            // When the last fire goes out, every piece of per-episode state is reset so the next
            // RegisterFire starts a new episode.
            if (numFiresLeft == 0)
            {
                RemoveAllRoofSmokeVfx();
                // The lot and household are read through the FireSource before it is destroyed.
                Lot lot = mFireSource.LotCurrent;
                Household household = lot.Household;
                mFireSource.Destroy();
                mFires = null;
                mAlertPlayerChecked = false;
                mLotLocationsBurnedByActiveFire = null;
                mSmokeDetectorWentOff = false;
                mLotSmokeDetectors = null;
                if (mSimsReactedToFire != null)
                {
                    foreach (Sim sim in mSimsReactedToFire)
                    {
                        sim.UnrequestWalkStyle(Sim.WalkStyle.Run);
                    }
                    mSimsReactedToFire = null;
                }

                // Insurance is paid only when the lot has a household whose home is a residential
                // lot.
                if (household != null && household.LotHome.IsResidentialLot)
                {
                    // With 10000 before the fire and 6000 now, 4000 was cleared and the payout is
                    // 2800; a zero or negative difference pays nothing.
                    float valueClearedByFire = mHouseholdValuePreFire - household.NetWorthOfHouseholdObjects;
                    int insurancePayout = (int)((float)valueClearedByFire * kPercentOfObjectsCoveredByInsurance);
                    if (insurancePayout > 0)
                    {
                        string message = Localization.LocalizeString("Gameplay/Fire:FireInsurance", new object[] { insurancePayout });
                        StyledNotification.Format format = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kGameMessagePositive);
                        StyledNotification.Show(format);
                        household.ModifyFamilyFunds(insurancePayout);
                    }
                }

                // Recorded only when the last fire goes out, not for each fire.
                mTimeOfLastFire = SimClock.CurrentTime();
                LotManager.SetAutoGameSpeed();

                AllowFiresToSpread = false;

                // If fire place false alarms, check to see if their job needs to be reset
                FireFightingJob onDutyJob = ActiveFireFighter.sActiveJob;
                if (onDutyJob != null && onDutyJob.Lot != null && onDutyJob.Lot.FireManager == this)
                {
                    // Can't do this in fire fighting job because the fire manager is set to null immediately after all the
                    // fires go out
                    onDutyJob.StartFireCompleteAlarm();
                }

                // Ends the panic that the first fire of the episode started.
                List<IBird> birds = new List<IBird>(lot.GetObjects<IBird>());
                foreach (IBird bird in birds)
                {
                    bird.EndPanicBehavior();
                }

				//this is the emergency fire is extinguished code.
				EmergencyFireSituation = FireSituationTypes.None;
                return;
            }
            // With fires left, the FireSource keeps its position and only its fire count is
            // updated.
            mFireSource.UpdateFireCentroid(mFireSource.Position, numFiresLeft);
        }

        public void RegisterWindowFire(Windows window)
        {
            // Created on first use; UnRegisterWindowFire drops the list when it empties, so null
            // means no window fires.
            if (mWindowFires == null)
            {
                mWindowFires = new List<Windows>();
            }
            mWindowFires.Add(window);
        }

        public void UnRegisterWindowFire(Windows window)
        {
            if (mWindowFires != null)
            {
                mWindowFires.Remove(window);
                if (mWindowFires.Count == 0)
                {
                    mWindowFires = null;
                }
            }
        }

        public void AddObjectToRestore(GameObject obj)
        {
            if (mObjectsToRestore == null)
            {
                mObjectsToRestore = new List<EmergencyFireRestorer>();
            }
            // Stamps each object with the current time, so RestoreObject can tell whether the lot
            // was edited in build or buy mode afterwards.
            mObjectsToRestore.Add(new EmergencyFireRestorer(obj, SimClock.CurrentTime()));
        }

        public void RestoreObjects()
        {
            if (mObjectsToRestore != null)
            {
                // A List enumerator cannot continue after Remove, so after each restored object a
                // fresh enumerator restarts the scan. Objects whose RestoreObject returns false
                // stay in the list for a later call.
                List<EmergencyFireRestorer>.Enumerator e = mObjectsToRestore.GetEnumerator();
                while (e.MoveNext())
                {
                    EmergencyFireRestorer restorer = e.Current;
                    if (restorer.RestoreObject())
                    {
                        mObjectsToRestore.Remove(restorer);
                        if (mObjectsToRestore.Count == 0)
                        {
                            break;
                        }
                        e = mObjectsToRestore.GetEnumerator();
                    }
                }


                if (mObjectsToRestore.Count == 0)
                {
                    mObjectsToRestore = null;
                }
            }
        }

        /// <summary>
        /// Each Sim is added once, so the run walk style is requested only once per Sim and undone
        /// once in UnregisterFire.
        /// </summary>
        public void ReactingToFire(Sim s)
        {
            if (mSimsReactedToFire == null)
            {
                mSimsReactedToFire = new List<Sim>();
            }
            if (!mSimsReactedToFire.Contains(s))
            {
                s.RequestWalkStyle(Sim.WalkStyle.Run);
                mSimsReactedToFire.Add(s);
            }
        }

        public bool IsSimNearSource(Sim mActor)
        {
            FireSource fireSource = FireSource;
            if (fireSource != null)
            {
                // Compares squared distances: a broadcast radius of 4 admits Sims whose squared
                // distance to the source is below 16.
                float broadcastDistSquared = fireSource.BroadcastRadius();
                broadcastDistSquared *= broadcastDistSquared;
                if (mActor.GetDistanceToObjectSquared(fireSource) < broadcastDistSquared)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

		/// <summary>
		/// Marks a tile burnt and schedules its own clearing; the instance is reached through the
		/// persisted alarm's callback rather than stored anywhere.
		/// </summary>
		[Persistable]
        private class BurntTileCallback
        {
            ulong mLotId;
            LotLocation mLocation;

            BurntTileCallback()
            { }

            public BurntTileCallback(ulong lotId, LotLocation location)
            {
                // If the lot is not found, nothing is marked or scheduled.
                Lot lot = LotManager.GetLot(lotId);
                if (lot != null)
                {
                   World.SetBurnt(lotId, location, true);
                   lot.AddAlarm(kBurnTileTerrainRemovalTime, TimeUnit.Minutes, RemoveBurntTile, "Remove Burnt Tile", AlarmType.AlwaysPersisted);
                   mLotId = lotId;
                   mLocation = location;
                }
            }

            public void RemoveBurntTile()
            {
                World.SetBurnt(mLotId, mLocation, false);
            }
        }

        #region Static Methods
        public static void BurnTile(ulong lotId, LotLocation lotLocation)
        {
            Vector3 worldPos = Vector3.Empty;
            World.GetWorldPosition(lotId, lotLocation, ref worldPos);
            // On outdoor terrain the tile is marked burnt only when no object stands on it, and no
            // removal is scheduled. Any other terrain type is marked through BurntTileCallback and
            // cleared after kBurnTileTerrainRemovalTime minutes.
            if (World.GetTerrainType(worldPos) == TerrainType.Outdoor)
            {
                List<GameObject> objects = Fire.GetObjectsOnFloor(lotId, lotLocation, false);
                if (objects.Count == 0)
                {
                    World.SetBurnt(lotId, lotLocation, true);
                }
            }
            else
            {
                new BurntTileCallback(lotId, lotLocation);
            }
        }
        #endregion
    }
    /// <summary>
    /// Holds an object removed during an emergency fire, along with the time it was removed, until
    /// RestoreObjects can destroy it or put it back.
    /// </summary>
    [Persistable]
    public class EmergencyFireRestorer
    {
        GameObject mObject;
        DateAndTime mTimeDeleted;

        public EmergencyFireRestorer()
        { }

        public EmergencyFireRestorer(GameObject obj, DateAndTime timeDeleted)
        {
            mObject = obj;
            mTimeDeleted = timeDeleted;
        }

        /// <summary>
        /// Destroys the object if the lot was edited in build or buy mode after the removal;
        /// otherwise puts it back and fades it in once the lot is not active. Returns false while
        /// the lot is active, leaving the entry for RestoreObjects to retry.
        /// </summary>
        public bool RestoreObject()
        {
            Lot lot = mObject.LotCurrent;
            if (lot.TimeOfLastBuildBuy > mTimeDeleted)
            {
                mObject.Destroy();
                return true;
            }
            else if (!lot.IsActive)
            {
                mObject.AddToWorld();
                mObject.FadeIn();
                return true;
            }
            return false;
        }
    }
}
