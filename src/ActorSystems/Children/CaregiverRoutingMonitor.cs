/*
 * Watches one household's babies and toddlers on one lot and reacts when the teen-or-older Sims
 * looking after them leave them unattended. StartMonitoring starts a repeating alarm and runs one
 * check at once. Each check asks EnoughCaregiversRemain, which is built on
 * CountBabiesToddlersAndCaregivers, whether the children are covered. If they are not, it tries to
 * spawn Bonehilda from a coffin, then picks one caregiver and, by case, calls the babysitter, asks
 * the player, teleports the children home, turns them into ChildPlaceholder objects, or pushes
 * that caregiver back. LastOnLotPositions is shared between the two halves: counting records where
 * each covering caregiver stood, and the check measures how far routing caregivers have moved from
 * there. StopMonitoring detaches the monitor from its household and cancels the alarm.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using System.Collections.Generic;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Moving;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Routing;

namespace Sims3.Gameplay.ActorSystems.Children
{
    /// <summary>
    /// Instances come from Household.GetCaregiverRoutingMonitor for a lot and are removed through
    /// Household.RemoveCaregiverRoutingMonitor in StopMonitoring.
    /// </summary>
    [Persistable]
    public class CaregiverRoutingMonitor
    {
        #region Tunables
        /// <summary>
        /// Always compared squared against squared distances, so 8 m becomes 64. It only applies
        /// where ApplyDistanceRules holds, such as world lots and away lots for households treated
        /// like NPCs.
        /// </summary>
        [Tunable, TunableComment("How far away, in meters, cargivers can abandon babies and toddlers on the world lot.")]
        public static float kMaxRadius = 8f;
        /// <summary>
        /// Used both as the delay before the first tick and as the repeat interval.
        /// </summary>
        [Tunable, TunableComment("The system will check to make sure Sims are close enough to their children this often in minutes.  Larger numbers are easier on performance but let parents get farther away before turning around or calling the nanny.")]
        public static float kAlarmFrequency = 3f; // minutes
        #endregion

        #region Data
        Household Household;
        Lot Lot;
        /// <summary>
        /// Maps each caregiver to the last spot recorded for it while it counted as covering a
        /// child: its position on the lot, or the target of the interaction that kept it near the
        /// child.
        /// </summary>
        Dictionary<Sim, Vector3> LastOnLotPositions;
        /// <summary>
        /// Set by PushGoBackIfNeeded; IsReturningToLotInQuestion treats this Sim as already
        /// returning, so later ticks do not react to it again.
        /// </summary>
        Sim SimHeadingHome;
        /// <summary>
        /// kInvalidHandle means no alarm is running, which lets StartMonitoring avoid adding a
        /// second repeating alarm.
        /// </summary>
        AlarmHandle AlarmHandle = AlarmHandle.kInvalidHandle;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every field at its default, including a null LastOnLotPositions.
        /// </summary>
        private CaregiverRoutingMonitor()
        {
            
        }
        public CaregiverRoutingMonitor(Household household, Lot lot)
        {
            Household = household;
            Lot = lot;
            LastOnLotPositions = new Dictionary<Sim, Vector3>();

            AlarmHandle = AlarmHandle.kInvalidHandle;
        }
        #endregion

        #region Properties
        public static bool TreatPlayerSimsLikeNPCs
        {
            get
            {
                // True when the TreatPlayerSimsLikeNPCs bit is set in Sim.ValidateForESRB.
                // Player-controlled caregivers then take the NPC path: no babysitter request or
                // dialog, only teleporting or dematerializing the children.
                return ((Sim.ValidateForESRB & Sim.ValidationChecks.TreatPlayerSimsLikeNPCs) != 0);
            }
        }
        #endregion

        #region Methods
        public static void StartMonitoring(Sim sim)
        {
            if (sim == null)
            {
                return;
            }

            // Uses the lot the Sim is standing on now, not its home lot.
            StartMonitoring(sim.Household, sim.LotCurrent);
        }

        public static void StartMonitoring(Household household, Lot lot)
        {
            if (household == null)
            {
                return;
            }
            if (lot == null)
            {
                return;
            }

            // Checks run on the instance returned for this household and lot, so repeated calls
            // act on whatever monitor the household holds for that lot.
            CaregiverRoutingMonitor monitor = household.GetCaregiverRoutingMonitor(lot, true);
            monitor.StartMonitoring();
        }

        /// <summary>
        /// The alarm is added only when none is running. The check below still runs on every call,
        /// so a new trigger is judged at once rather than after kAlarmFrequency minutes.
        /// </summary>
        public void StartMonitoring()
        {
	        if (AlarmHandle == AlarmHandle.kInvalidHandle)
	        {
		        StartAlarm();
	        }

            AlarmCallback();
        }

        void StartAlarm()
        {
            AlarmHandle = AlarmManager.Global.AddAlarmRepeating(kAlarmFrequency, TimeUnit.Minutes, AlarmCallback, kAlarmFrequency, TimeUnit.Minutes, "Caregiver Monitor for Household " + Household.Name, AlarmType.AlwaysPersisted, Household);
			// Marks the callback as allowed to yield, which the modal TwoButtonDialog in the check
			// needs while it waits for the player.
			AlarmManager.Global.AlarmWillYield(AlarmHandle);
        }

        void StopAlarm()
        {
            AlarmManager.Global.RemoveAlarm(AlarmHandle);
            // Resetting the handle lets a later StartMonitoring add a fresh alarm.
            AlarmHandle = AlarmHandle.kInvalidHandle;
        }

        void AlarmCallback()
        {
            try
            {
                AlarmCallbackInternal();
            }
            catch (ResetException)
            {
                // Reset exceptions pass through so a Sim reset still unwinds the alarm thread; any
                // other exception is swallowed.
                throw;
            }
            catch (Exception)
            {
                // Don't let the alarm thread respond to an exception with Outcomes.Fail.
                //   This way it should STAY started.
            }
        }

        /// <summary>
        /// Runs the whole decision. It returns early, with the alarm left running, while enough
        /// caregivers remain or one is heading back. Every path that reacts ends in StopMonitoring.
        /// </summary>
        void AlarmCallbackInternal()
        {
            if (Lot == null)
            {
                StopMonitoring();
                return;
            }

            Sim arbitraryBabyOrToddler;
            int caregiverCount;

            bool stopMonitoring;
            // Passing true lets caregivers who are still routing count as present. When the count
            // is enough but stopMonitoring is false, the alarm keeps running so a later tick can
            // recheck once they arrive.
            if (EnoughCaregiversRemain(Household, Lot, LastOnLotPositions, true, out stopMonitoring, out caregiverCount, out arbitraryBabyOrToddler))
            {
                if (stopMonitoring)
                {
                    StopMonitoring();
                }
                return;
            }

            // In the future world, any household member with a queued future-travel interaction
            // ends monitoring outright.
            if (GameUtils.IsFutureWorld())
            {
                foreach(Sim sim in Household.Sims)
                {
                    if(sim.InteractionQueue.HasInteractionOfType(typeof(IFutureTravelInteraction)))
                    {
                        //Future Bonehilda will come by themselves, they shouldn't interrupt story progression!
                        StopMonitoring();
                        return;
                    }
                }
            }

            // See if Bonehilda can be spawned to watch the Sims' children
            IBonehildaCoffin[] coffins = Lot.GetObjects<IBonehildaCoffin>();
            // The first coffin that is active and has no Bonehilda spawns one and the tick ends.
            // Monitoring continues, and on later ticks she counts through CanCountAsCaregiver or
            // IsBonehilda in the counting code.
            foreach (IBonehildaCoffin coffin in coffins)
            {
                if (coffin.isActiveAndNoBonehilda())
                {
                    coffin.ForceSpawn();
                    return;
                }
            }

            // Decides the notification wording and whether children are sent home rather than the
            // babysitter staying on this lot.
            bool isLotHouseholdHomeOrDaycare = IsLotHomeOrDaycareForHousehold(Household, Lot);

            // If there are enough caregivers left (when we'll be done omitting any who will come back)...
            // Check each remaining caregiver to see how far away they are
            //   Test against the last known good spot or the child
            Sim closestAdult = null;
            float closestDistanceSquared = float.MaxValue;

            // Candidates are the household's Sims plus, when a daycare workday on this lot serves
            // this household, the daycare owner's household.
            List<Sim> sims = new List<Sim>(Household.Sims);
            DaycareWorkdaySituation situation = DaycareWorkdaySituation.GetDaycareWorkdaySituationForLot(Lot);
            if ((situation != null) && situation.IsServingHousehold(Household))
            {
                sims.AddRange(situation.Daycare.OwnerDescription.Household.Sims);
            }

            // Any teen-or-older candidate already coming back ends the tick with monitoring left
            // on. Otherwise, among candidates that are routing and have a recorded spot, the one
            // that has drifted least from it is chosen.
            foreach(Sim caregiver in sims)
            {
                if (caregiver.SimDescription.TeenOrAbove)
                {
                    if (IsReturningToLotInQuestion(caregiver, arbitraryBabyOrToddler))
                    {
                        return;
                    }

                    // Test against the last position the adult was on the lot the child was on
                    //   (This lets parents take out the trash, get mail, or water the garden without getting called back.)
                    Vector3 recentPosition;
					// Example: recorded at (4,0,0) and now at (10,0,0); the difference is 6, so
					// the squared distance is 36 and beats any candidate farther off.
					if (caregiver.IsRouting && LastOnLotPositions.TryGetValue(caregiver, out recentPosition))
					{
						Vector3 difference = caregiver.Position - recentPosition;
						float distanceSquared = difference.LengthSqr();
						if (distanceSquared < closestDistanceSquared)
						{
							closestDistanceSquared = distanceSquared;
							closestAdult = caregiver;
						}
					}
                }
            }

            // If all the adults we know about left the child, see where they are now
            if (closestAdult == null)
            {
	            // Fallback when no routing candidate had a recorded spot: pick the teen-or-older
	            // candidate nearest in straight line to the uncovered child reported by the count.
	            foreach (Sim caregiver in sims)
	            {
		            if (caregiver.SimDescription.TeenOrAbove)
		            {
			            // This population isn't big enough to expand closestAdult's scope because we haven't tried any further
			            //   along the line of where the parent appears to be headed.
			            float distanceSquared = (caregiver.Position - arbitraryBabyOrToddler.Position).LengthSqr();
			            if (distanceSquared < closestDistanceSquared)
			            {
				            closestDistanceSquared = distanceSquared;
				            closestAdult = caregiver;
			            }
		            }
	            }
            }

            // No teen-or-older candidate at all, so there is no one to notify or push; monitoring
            // ends.
            if (closestAdult == null)
            {
                StopMonitoring();
                return;
            }

			/***************************************************************
			 * Respond to nearby adult leaving the child alone
			 *************************************************************/
            {
                bool nannyWasCalled = false;

                bool canCancel = false;
                // canCancel is true only when the caregiver's head interaction exists and is not
                // cancellable by the player; it then routes the caregiver into the automatic-nanny
                // notification path.
                InteractionInstance head = closestAdult.InteractionQueue.GetHeadInteraction();
                if (head != null)
                {
                    canCancel = !head.CancellableByPlayer;
                }

                // Becomes false when any household toddler-or-younger on this lot is running
                // AgeUp. The whole nanny block is then skipped and the caregiver is pushed back
                // instead.
                bool isPlayerSimOnLot = true;
                foreach (Sim caregiver in Household.Sims)
                {
                    if ((caregiver.LotCurrent == Lot) && caregiver.SimDescription.ToddlerOrBelow && (caregiver.CurrentInteraction is AgeUp))
                    {
                        isPlayerSimOnLot = false;
                        break;
                    }
                }

                if(isPlayerSimOnLot)
                {
                    // Caregivers that are NPCs, or player Sims treated like NPCs, never get a
                    // dialog or a babysitter request.
                    if (closestAdult.IsNPC || TreatPlayerSimsLikeNPCs)
                    {
                        // Don't teleport children home if another nanny is already on the way to watch them.
                        if (caregiverCount > 0)
                        {
                            return;
                        }

                        // On the home lot the children are dematerialized into placeholders.
                        // Elsewhere nannyWasCalled is set, which for an NPC only leads to
                        // teleporting the children home, since the babysitter request below
                        // requires a player caregiver.
                        if (Lot == Household.LotHome)
                        {
                            // This deferral is to make sure the dematerialization gets postponed to the end of Simulator's
                            // context time if the routing fail reaction is causing the monitor to start.
                            Simulator.AddObject(new OneShotFunction(DematerializeChildren));

                            StopMonitoring();
                            return;
                        }

                        nannyWasCalled = true;
                    }
                    else if (Household.AutoBabysitter || canCancel)
                    {
                        // Automatic babysitter or a non-cancellable head interaction: the player
                        // gets a positive notification and no choice. The message key differs for
                        // home or daycare lots versus other lots.
                        nannyWasCalled = true;

                        string userMessage;
                        if (isLotHouseholdHomeOrDaycare)
                        {
                            userMessage = ChildUtils.Localize(arbitraryBabyOrToddler.SimDescription.IsFemale, "AutoNannyTns", arbitraryBabyOrToddler);
                        }
                        else
                        {
                            userMessage = ChildUtils.Localize(arbitraryBabyOrToddler.SimDescription.IsFemale, "AutoNannyAwayFromHomeTns", arbitraryBabyOrToddler);
                        }

                        StyledNotification.Format nannyCalledTns = new StyledNotification.Format(userMessage,
                           closestAdult.ObjectId, arbitraryBabyOrToddler.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                        StyledNotification.Show(nannyCalledTns);
                    }
                    else
                    {
                        // Otherwise the player decides; the first (Yes) button returns true and
                        // counts as calling the nanny.
                        string message;
                        if (isLotHouseholdHomeOrDaycare)
                        {
                            message = ChildUtils.Localize(arbitraryBabyOrToddler.SimDescription.IsFemale, "NeedNannyDialogMessage", arbitraryBabyOrToddler);
                        }
                        else
                        {
                            message = ChildUtils.Localize(arbitraryBabyOrToddler.SimDescription.IsFemale, "NeedNannyAwayFromHomeDialogMessage", arbitraryBabyOrToddler);
                        }

                        nannyWasCalled = TwoButtonDialog.Show(
                            message,
                            ChildUtils.Localize(arbitraryBabyOrToddler.SimDescription.IsFemale, "NeedNannyDialogYes"),
                            ChildUtils.Localize(arbitraryBabyOrToddler.SimDescription.IsFemale, "NeedNannyDialogNo")
                        );
                    }
                }

                // First, see if child is home.  If so, call the nanny.  Otherwise, convict the parent and send the kid home.
                if (isPlayerSimOnLot && nannyWasCalled != false)
                {
                    // Away from home or daycare, any teen-or-older household Sim standing at home
                    // and not routing makes the babysitter unnecessary. The children are still
                    // teleported home below.
                    if (!isLotHouseholdHomeOrDaycare)
                    {
                        foreach (Sim member in Household.LotHome.GetSims())
                        {
                            if (member.SimDescription.TeenOrAbove && !member.IsRouting)
                            {
                                // Someone is already at home, so the babysitter isn't needed.
                                nannyWasCalled = false;
                                break;
                            }
                        }
                    }

                    // Only player caregivers trigger a babysitter service request.
                    if (nannyWasCalled && !closestAdult.IsNPC && !TreatPlayerSimsLikeNPCs)
                    {
                        Babysitter babySitterService = Babysitter.Instance;
                        if (babySitterService != null)
                        {
                            // The babysitter goes to this lot when it is home or a serving
                            // daycare, otherwise to the household's home lot.
                            Lot caregiverLot = GetValidCaregiverLot();
                            babySitterService.MakeServiceRequest(caregiverLot, true, ObjectGuid.InvalidObjectGuid, true);
                        }
                    }

                    // If sub lot home, pack up the playing babies while you can
                    if (!isLotHouseholdHomeOrDaycare)
                    {
                        // Every toddler-or-younger household member on this lot is teleported. The
                        // same callback handles success and failure and resets any child still not
                        // on its home lot.
                        foreach (Sim member in Household.Sims)
                        {
                            if ((member.LotCurrent == Lot) && member.SimDescription.ToddlerOrBelow)
                            {
                                TeleportChildHome(member, CheckTeleportSuccess, CheckTeleportSuccess);
                            }
                        }
                    }
                }
                else
                {
                    // Target for the push back: the caregiver's recorded spot. Without one, a
                    // world lot uses the child's position and any other lot uses Vector3.Invalid,
                    // which makes PushGoBackIfNeeded send the Sim to the lot itself.
                    Vector3 goHomePosition;
                    if (LastOnLotPositions.TryGetValue(closestAdult, out goHomePosition) == false)
                    {
                        if (Lot.IsWorldLot)
                        {
                            goHomePosition = arbitraryBabyOrToddler.Position;
                        }
                        else
                        {
                            goHomePosition = Vector3.Invalid;
                        }
                    }
                    PushGoBackIfNeeded(closestAdult, goHomePosition);

                    // For now, we didn't send the nanny 
                }
                // Each response is made once; a fresh StartMonitoring is needed to watch again.
                StopMonitoring();
            }
        }

        void CheckTeleportSuccess(Sim sim, float x)
        {
            // Runs after a teleport attempt either way; a child not on its home lot is reset.
            if (sim.LotCurrent != sim.LotHome)
            {
                sim.SetObjectToReset();
            }
        }

        /// <summary>
        /// Turns toddler-or-younger Sims on the home lot into ChildPlaceholder objects, skipping
        /// any whose description already has a placeholder there.
        /// </summary>
        private void DematerializeChildren()
        {
            Sim.Placeholder[] placeholders = Queries.GetObjects<Sim.Placeholder>(Household.LotHome);

            // The lot's Sims are copied into an array first, so the loop below does not walk the
            // lot's live collection while Sims are being turned into placeholders.
            Sim[] childSims = new Sim[Household.LotHome.GetSimsCount()];
            int i = 0;
            foreach (Sim sim in Household.LotHome.GetSims())
            {
                childSims[i] = sim;
                i++;
            }

            foreach (Sim sim in childSims)
            {
                // A Sim destroyed after the snapshot was taken is skipped.
                if (!sim.HasBeenDestroyed)
                {
                    if (sim.SimDescription.ToddlerOrBelow)
                    {
                        bool isPlaceholder = false;
                        foreach (Sim.Placeholder placeholder in placeholders)
                        {
                            if (placeholder.SimDescription == sim.SimDescription)
                            {
                                isPlaceholder = true;
                                break;
                            }
                        }

                        if (!isPlaceholder)
                        {
                            ChildPlaceholder.Dematerialize(sim);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues a terrain teleport for the child at ESRB priority, aimed at a routable point
        /// inside near the front door of its daycare workday lot, or of its home lot otherwise.
        /// Callbacks are attached only when at least one is given.
        /// </summary>
        public static void TeleportChildHome(Sim sim, Callback onSuccess, Callback onFail)
        {
            Lot caregiverLot = GetCaregiverLotForSim(sim);
            IGameObject goHere;
            // Verify only reports failure; goHere is used below either way.
            EATrace.Verify(sim.FindRoutablePointInsideNearFrontDoor(caregiverLot, out goHere), "FindRoutablePointInsideNearFrontDoor did not return a valid location");
            GameObjectHit hit = new GameObjectHit(GameObjectHitType.WorldTeleport);
            // The hit point is the child's own spot; the real destination comes from
            // SetAndReserveDestination.
            hit.mPoint = sim.Position;

            Terrain.TeleportMeHere.Definition teleport = new Terrain.TeleportMeHere.Definition(false);

            InteractionObjectPair iop = null;
            if ((onSuccess != null) || (onFail != null))
            {
                iop = new IopWithCallbacks(teleport, Terrain.Singleton, null, onSuccess, onFail);
            }
            else
            {
                iop = new InteractionObjectPair(teleport, Terrain.Singleton);
            }

            // ESRB needed since this may be done while the child is in CarryingChild posture
            InteractionInstanceParameters parameters = new InteractionInstanceParameters(iop,
                sim, new InteractionPriority(InteractionPriorityLevel.ESRB), false, false, hit);

            Terrain.TeleportMeHere instance = ((InteractionDefinition)teleport).CreateInstanceFromParameters(ref parameters) as Terrain.TeleportMeHere;
            instance.SetAndReserveDestination(goHere);
            // AddNext puts the teleport ahead of the child's other queued interactions.
            sim.InteractionQueue.AddNext(instance);
        }

        /***************************************************************************************************************************
         * Stop monitoring
         *************************************************************************************************************************/
        private void StopMonitoring()
        {
            // A null Lot only skips detaching from the household; the alarm is stopped regardless.
            if (Lot != null)
            {
                Household.RemoveCaregiverRoutingMonitor(Lot);
            }

            StopAlarm();
        }

        /// <summary>
        /// Instance wrapper that also fills this monitor's LastOnLotPositions.
        /// </summary>
        void CountBabiesToddlersAndCaregivers(out int babyToddlerCount, out int caregiverCount, out int routingCaregiverCount, out Sim arbitraryBabyOrToddler)
        {
            CountBabiesToddlersAndCaregivers(Household, Lot, LastOnLotPositions, out babyToddlerCount, out caregiverCount, out routingCaregiverCount, out arbitraryBabyOrToddler);
        }

        /// <summary>
        /// True for a child in a baby basket, one whose daycare situation is transport, or an
        /// active-household child during a world move or moving situation.
        /// </summary>
        private static bool IsExcludedFromBabiesToddlersCount(Sim sim)
        {
            // Avoid counting Sims like a carried travelling daycare child, a moving baby or a scientifically parented child heading home.
            if (sim.Parent is BabyBasket)
            {
                return true;
            }

            if (DaycareSituation.GetDaycareSituationForChild(sim) is DaycareTransportSituation)
            {
                return true;
            }

            if (sim.IsInActiveHousehold)
            {
                if ((GameStates.WorldMoveRequested == true) || (MovingSituation.MovingInProgressForSim(sim)))
                {
                    return true;
                }
            }
            return false;
        }

        public static void CountBabiesToddlersAndCaregivers(Household household, Lot lot, Dictionary<Sim, Vector3> lastOnLotPositions, out int babyToddlerCount, out int caregiverCount, out int routingCaregiverCount, out Sim arbitraryBabyOrToddler)
        {
            CountBabiesToddlersAndCaregivers(household, lot, lastOnLotPositions, out babyToddlerCount, out caregiverCount, out routingCaregiverCount, out arbitraryBabyOrToddler, false);
        }

        /// <summary>
        /// Counts uncovered children and covering caregivers in one of two modes. With distance
        /// rules, each child must have a teen-or-older household member within kMaxRadius or
        /// carrying it. Otherwise everyone on the lot is counted, along with home services.
        /// </summary>
        public static void CountBabiesToddlersAndCaregivers(Household household, Lot lot, Dictionary<Sim, Vector3> lastOnLotPositions, out int babyToddlerCount, out int caregiverCount, out int routingCaregiverCount, out Sim arbitraryBabyOrToddler, bool countServicesAsCaregiversEvenWithoutToddlers)
        {
            babyToddlerCount = 0;
            caregiverCount = 0;
            routingCaregiverCount = 0;
            arbitraryBabyOrToddler = null;

            // Coffin counts only survive in the second mode; the distance-rules branch overwrites
            // caregiverCount before returning.
            IBonehildaCoffin[] coffins = lot.GetObjects<IBonehildaCoffin>();
            foreach (IBonehildaCoffin coffin in coffins)
            {
                if (coffin.CanCountAsCaregiver())
                {
                    ++caregiverCount;
                }
            }

            // If we're close enough to home, data drive handle it.
            if (ApplyDistanceRules(household, lot))
            {
                List<Sim> babiesToddlersAtLot = new List<Sim>();
                List<Sim> childrenAtLot = new List<Sim>();
                foreach(Sim sim in household.Sims)
                {
                    if ((sim.SimDescription.ToddlerOrBelow) && (sim.LotCurrent == lot))
                    {
                        bool isExcluded = IsExcludedFromBabiesToddlersCount(sim);
                        if (!isExcluded)
                        {
                            // When the home lot is not under distance rules and still has enough
                            // caregivers, a child heading home is left out. The nested count for
                            // the home lot takes the non-distance branch, so it does not recurse
                            // again.
                            if(!ApplyDistanceRules(household, household.LotHome) &&
                                EnoughCaregiversRemain(household, household.LotHome, true))
                            {
                            	// Walks the child's queue in order and stops at the first
                            	// interaction targeting its home lot, at the first one that is not
                            	// MustRun, or as soon as the child lacks ExitReason.Default. Only
                            	// the last interaction checked decides isExcluded.
                            	foreach (InteractionInstance interaction in sim.InteractionQueue.InteractionList)
                                {
                                    isExcluded = (interaction.GetTargetLot() == sim.LotHome);
                                    if (isExcluded ||
                                     (sim.HasExitReason(ExitReason.Default) == false) || !interaction.MustRun)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Excluded children are neither counted nor treated as caregivers.
                        if (!isExcluded)
                        {
                            babiesToddlersAtLot.Add(sim);
                            continue;
                        }
                    }
                    else if (sim.SimDescription.TeenOrAbove)
                    {
                        // Teen-or-older household members join this list wherever they are, not
                        // only on this lot.
                        childrenAtLot.Add(sim);
                    }
                }

                babyToddlerCount = babiesToddlersAtLot.Count;

                // Count the Children On The Lot
                foreach (Sim babyToddler in babiesToddlersAtLot)
                {
                    // Example: baby at (0,0,0) and caregiver target at (5,0,5) gives 50, under 64,
                    // so the baby is covered. A target at (6,0,6) gives 72 and does not count
                    // unless that caregiver carries the baby.
                    bool isOk = false;
                    foreach (Sim child in childrenAtLot)
                    {
                        // The running interaction is preferred; the head interaction is used only
                        // when nothing is running.
                        InteractionInstance childInteraction = child.InteractionQueue.RunningInteraction ?? child.InteractionQueue.GetHeadInteraction();
                        if (childInteraction == null || !(childInteraction.InteractionDefinition is IInteractionProhibitsChildCare))
                        {
                            Sim carryingSim = babyToddler.Posture.Container as Sim;
                            Vector3 targetPosition = child.Position;
                            if (childInteraction != null)
                            {
                                targetPosition = childInteraction.GetTargetPosition();
                            }

                            // A caregiver carrying this child always counts.
                            if (carryingSim != child)
                            {
                                // This will count read books, talk to, exercise with, etc.
                                if ((babyToddler.Position - targetPosition).LengthSqr() >= kMaxRadius * kMaxRadius)
                                {
                                    // Child isn't near the target.
                                    continue;
                                }
                            }
                            isOk = true;
                            if (lastOnLotPositions != null)
                            {
                                // Every qualifying caregiver gets its spot recorded, not just the
                                // first one found.
                                lastOnLotPositions[child] = targetPosition;
                            }
                        }
                    }

                    // Warning: This routine takes no effort to distribute multiple children 1:1 amongst caregivers, 
                    //          so it may return false positives when there are more babies / toddlers than caregivers
                    //          else this function has to start taking multiple return values and breaking out of its household.Sims loop.
                    if (!isOk)
                    {
                        // Only the last uncovered child is reported.
                        arbitraryBabyOrToddler = babyToddler;
                    }
                }

                if (arbitraryBabyOrToddler == null)
                {
                    // ((babyToddlerCount - routingCaregiverCount) >= babyToddlerCount) evaluates to ((0 >= babyToddlerCount)),
                    // so routingCaregiverCount should equal babyToddlerCount.
                    // We're returning true, because caregivers left for DaycareSituation.
                    routingCaregiverCount = babyToddlerCount;

                    // Prevent too many babies and toddlers from being left by huge numbers of babysitters by blocking excess babysitters,
                    // as only one babysitter will be needed to watch all babies and toddlers.
                    caregiverCount = babyToddlerCount*2;
                    // Example with 2 children on an away lot: routing becomes 2 and caregivers 4.
                    // In EnoughCaregiversRemain, 4-2 is at least 2, or 4 is above 2, so it returns
                    // true without stopping monitoring.
                    return;
                }
                else
                {
                    // Act as though there were no caregivers on the lot, and call the babysitter.
                    caregiverCount = 0;
                    // With caregiverCount 0 and at least one child counted, every test in
                    // EnoughCaregiversRemain fails, so it reports too few caregivers.
                    return;
                }
            }
            else
            {
                // A daycare workday on this lot matters only when it serves this household.
                DaycareWorkdaySituation serviceSituation = DaycareWorkdaySituation.GetDaycareWorkdaySituationForLot(lot);
                if ((serviceSituation != null) && (!serviceSituation.IsServingHousehold(household)))
                {
                    serviceSituation = null;
                }

                // Count the Babies & Toddlers Alone and the Caregivers
                foreach (Sim caregiver in lot.GetSims())
                {
                    // Bonehilda counts as a provider on any lot, whether or not a daycare
                    // situation applies.
                    bool isSituationProvider = (serviceSituation != null) && (serviceSituation.IsValidDaycareProvider(caregiver)) || caregiver.SimDescription.IsBonehilda;
                    if ((caregiver.Household == household) || isSituationProvider)
                    {
                        if (caregiver.SimDescription.ToddlerOrBelow)
                        {
                            // Count Every One
                            if (!IsExcludedFromBabiesToddlersCount(caregiver))
                            {
                                Sim carrier = caregiver.Posture.Container as Sim;
                                // A child carried by another member of its own household is not
                                // counted, since it is being looked after; one carried by a Sim
                                // from another household still is.
                                if (carrier == null || carrier == caregiver || carrier.Household != caregiver.Household)
                                {
                                    ++babyToddlerCount;

                                    // The last counted child on the lot is the one reported.
                                    arbitraryBabyOrToddler = caregiver;
                                }
                            }

                            continue;
                        }
                        else if (caregiver.SimDescription.TeenOrAbove)
                        {
                            // A bot without the child chip trait is never counted as a caregiver.
                            if (caregiver.IsEP11Bot && !caregiver.SimDescription.TraitChipManager.HasElement((ulong)TraitNames.ChildChip))
                            {
                                continue;
                            }
                            InteractionInstance currentInteraction = caregiver.CurrentInteraction;
                            bool excludeFromCount = false;

                            if (currentInteraction != null && currentInteraction.InteractionDefinition is IInteractionProhibitsChildCare)
                            {
                                excludeFromCount = true;
                            }
                            else
                            {
                                // On a residential lot with virtual residential slots, a caregiver
                                // in a public room whose current interaction targets a non-public
                                // room is excluded. Example: standing in a shared hall while
                                // heading into a private unit.
                                Lot currentTargetLot = currentInteraction == null ? null : currentInteraction.GetTargetLot();
                                if (currentTargetLot != null &&
                                    currentTargetLot.IsResidentialLot &&
                                    currentTargetLot == caregiver.LotCurrent &&
                                    currentTargetLot.HasVirtualResidentialSlots)
                                {
                                    LotLocation targetLocation = LotLocation.Invalid;
                                    World.GetLotLocation(currentInteraction.GetTargetPosition(), ref targetLocation);
                                    if (targetLocation != LotLocation.Invalid)
                                    {
                                        int targetRoom = targetLocation.mRoom;

                                        // Handle non-teleporting Sims tracking on the rented home lot
                                        excludeFromCount = currentTargetLot.IsRoomPublic(caregiver.RoomId) && !currentTargetLot.IsRoomPublic(targetRoom);
                                    }
                                }
                            }

                            InteractionInstance targetInteraction = caregiver.InteractionQueue.GetHeadInteraction();
                            // The same room test is applied to the head interaction of a caregiver
                            // at home who is not carrying a child, using the home lot's virtual
                            // slots.
                            if (!excludeFromCount && (targetInteraction != null) && (caregiver.CarryingChildPosture == null) && caregiver.IsAtHome)
                            {
                                Lot targetLot = targetInteraction.GetTargetLot();
                                Lot homeLot = caregiver.LotHome;
                                if (homeLot.HasVirtualResidentialSlots && (targetLot == caregiver.LotCurrent))
                                {
                                    LotLocation targetLocation = LotLocation.Invalid;
                                    World.GetLotLocation(targetInteraction.GetTargetPosition(), ref targetLocation);
                                    if (targetLocation != LotLocation.Invalid)
                                    {
                                        int targetRoom = targetLocation.mRoom;

                                        // Handle non-teleporting Sims tracking on the rented home lot
                                        excludeFromCount = targetLot.IsRoomPublic(caregiver.RoomId) && !targetLot.IsRoomPublic(targetRoom);
                                    }
                                }
                            }

                            if (!excludeFromCount)
                            {
                                ++caregiverCount;

                                if (lastOnLotPositions != null)
                                {
                                    // While the caregiver is using a portal, its position is not
                                    // stored, so the spot recorded before the portal is kept.
                                    if (!caregiver.RoutingComponent.IsCurrentRouteActionOfType<PortalAction>())
                                    {
                                        lastOnLotPositions[caregiver] = caregiver.Position;
                                    }
                                }

                                // If they jsut routed here, their current interaction will be null until they start moving the next step.
                                // In that case, they are probably routing because they are going to do something with the child.
                                // We don't want to do little things like this when we calculate rightOfWay, so we see if the child is the supervision target, not whether
                                //   the adult is also routing
                                if (caregiver.IsRouting || ((currentInteraction == null) && (targetInteraction != null) && ((targetInteraction.GetTargetLot() != caregiver.LotCurrent))))
                                {
                                    // A caregiver counts as routing when it is pathing, or when it
                                    // has no current interaction but its head interaction targets
                                    // another lot.
                                    ++routingCaregiverCount;
								}
                            }
                        }
                    }
                }

                // Add the service sim, if present
                if (IsLotHomeOrDaycareForHousehold(household, lot))
                {
                    // On home or daycare lots, an assigned or requested babysitter adds one per
                    // child, and so does a butler. When the flag is set and no children were
                    // counted, each present service still adds one.
                    Babysitter bs = Babysitter.Instance;
                    Butler butler = Butler.Instance;

                    int toddlerBabyCount = babyToddlerCount;
                    if (countServicesAsCaregiversEvenWithoutToddlers && toddlerBabyCount <= 0)
                    {
                        toddlerBabyCount = 1;
                    }

                    if (bs != null)
                    {
                        if (bs.NumSimsAssignedToLot(lot) > 0)
                        {
                            caregiverCount += toddlerBabyCount;
                        }
                        else if (bs.IsServiceRequested(lot))
                        {
                            caregiverCount += toddlerBabyCount;
                        }
                    }

                    if (butler != null)
                    {
                        if (butler.NumSimsAssignedToLot(lot) > 0)
                        {
                            caregiverCount += toddlerBabyCount;
                        }
                        else if (butler.IsServiceRequested(lot))
                        {
                            caregiverCount += toddlerBabyCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload that records no positions and discards stopMonitoring and the
        /// reported child.
        /// </summary>
        public static bool EnoughCaregiversRemain(Household household, Lot lot, bool routingCaregiversCount)
        {
            bool stopMonitoring;
            int caregiverCount;
            Sim arbitraryBabyOrToddler;
            return EnoughCaregiversRemain(household, lot, null, routingCaregiversCount, out stopMonitoring, out caregiverCount, out arbitraryBabyOrToddler);
        }

        private static bool IsLotHomeOrDaycareForHousehold(Household household, Lot lot)
        {
            // True for the household's home lot, or for a lot whose daycare workday serves the
            // household.
            if (lot == household.LotHome)
            {
                return true;
            }

            DaycareWorkdaySituation situation = DaycareWorkdaySituation.GetDaycareWorkdaySituationForLot(lot);
            if ((situation != null) && situation.IsServingHousehold(household))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lot to request the babysitter for: this lot when home or daycare, otherwise the home
        /// lot.
        /// </summary>
        Lot GetValidCaregiverLot()
        {
            if (IsLotHomeOrDaycareForHousehold(Household, Lot))
            {
                return Lot;
            }
            return Household.LotHome;
        }

        static Lot GetCaregiverLotForSim(Sim sim)
        {
            // A child in a daycare workday belongs at the daycare's lot; any other daycare
            // situation falls back to the home lot.
            DaycareWorkdaySituation daycareSituation = DaycareSituation.GetDaycareSituationForChild(sim) as DaycareWorkdaySituation;
            if (daycareSituation != null)
            {
                return daycareSituation.Lot;
            }
            else
            {
                return sim.LotHome;
            }
        }

        /// <summary>
        /// On home or daycare lots one caregiver is enough for any number of children; elsewhere
        /// one per child is needed. Example: home lot, 2 babies, 1 caregiver who is not routing
        /// gives true and stops monitoring. On an away lot the same counts give false.
        /// </summary>
        public static bool EnoughCaregiversRemain(Household household, Lot lot, Dictionary<Sim, Vector3> lastOnLotPositions, bool routingCaregiversCount, out bool stopMonitoring, out int caregiverCount, out Sim arbitraryBabyOrToddler)
        {
            int babyToddlerCount, routingCaregiverCount;
            CountBabiesToddlersAndCaregivers(household, lot, lastOnLotPositions, out babyToddlerCount, 
                out caregiverCount, out routingCaregiverCount, out arbitraryBabyOrToddler);

            int babyToddlerCountMinusOwner;
            if (IsLotHomeOrDaycareForHousehold(household, lot))
            {
                babyToddlerCountMinusOwner = 1;
            }
            else
            {
                babyToddlerCountMinusOwner = babyToddlerCount;
            }

            // Stop monitoring once we find someone
            if (babyToddlerCount == 0)
            {
                stopMonitoring = true;
                return true;
            }
            else if ((routingCaregiverCount == 0) && (caregiverCount >= babyToddlerCountMinusOwner))
            {
                stopMonitoring = true;
                return true;
            }
            else if (routingCaregiversCount && (caregiverCount >= babyToddlerCountMinusOwner) && ((caregiverCount - routingCaregiverCount) >= babyToddlerCountMinusOwner))
            {
                stopMonitoring = false;
                return true;
            }
            else if (caregiverCount > babyToddlerCountMinusOwner)
            {
                stopMonitoring = false;
                return true;
            }
            else
            {
                stopMonitoring = false;
                // The final test includes routing caregivers when the flag is set and subtracts
                // them otherwise.
                if (routingCaregiversCount)
                {
                    return caregiverCount >= babyToddlerCountMinusOwner;
                }
                else
                {
                    return ((caregiverCount - routingCaregiverCount) >= babyToddlerCountMinusOwner);
                }
            }
        }

        private static bool ApplyDistanceRules(Household household, Lot lot)
        {
            // True for a null lot, a world lot, or a lot other than home or daycare when the
            // household is inactive or player Sims are treated like NPCs.
            bool isLotHouseholdHomeOrDaycare = IsLotHomeOrDaycareForHousehold(household, lot);

            // includes sub lot households
            return lot == null || lot.IsWorldLot ||
                ((TreatPlayerSimsLikeNPCs || household.IsActive == false) && !isLotHouseholdHomeOrDaycare);
        }

        /// <summary>
        /// A Sim counts as returning if it was already pushed back. Under distance rules, its head
        /// interaction must target a point within kMaxRadius of the child. Otherwise, it must be
        /// routing to a destination on this lot or have a head interaction targeting this lot.
        /// </summary>
        bool IsReturningToLotInQuestion(Sim sim, Sim arbitraryBabyOrToddler)
        {
            if (SimHeadingHome == sim) return true;

            // If we're not close enough to the child, make sure we're headed over to where they are.
            InteractionInstance interaction = sim.InteractionQueue.GetHeadInteraction();

            if (ApplyDistanceRules(Household, Lot))
            {
                // Example: a head target 7 m from the child gives 49, which passes; 9 m gives 81,
                // which fails.
                return interaction != null && (interaction.GetTargetPosition() - arbitraryBabyOrToddler.Position).LengthSqr() <= kMaxRadius * kMaxRadius;
            }
            else
            {
                // you don't count if you are going to a different lot then the one you are supervising
                if (interaction != null && interaction.GetTargetLot() != Lot)
                    return false;

                // He's routing back to this lot
                if (sim.IsRouting)
                {
                    // Find the exact destination.
                    Vector3 destinationPosition = Vector3.Invalid;
                    if (sim.SimRoutingComponent.GetDestination(out destinationPosition))
                    {
                        LotLocation destinationLocation = LotLocation.Invalid;
                        ulong destinationLotID = World.GetLotLocation(destinationPosition, ref destinationLocation);
                        // The destination point is mapped to a lot id and compared with the
                        // watched lot.
                        if (destinationLotID == Lot.LotId)
                        {
                            return true;
                        }
                    }
                }

                // He has an explicit interaction to do there
                if (interaction != null && interaction.GetTargetLot() == Lot) return true;
            }

            return false;
        }

        /// <summary>
        /// Under distance rules, or when the Sim has left the lot, queues an ESRB-priority trip
        /// back: to a point if one is known, otherwise to the lot. A Sim still on the lot only has
        /// its child-care-prohibiting interaction cancelled.
        /// </summary>
        void PushGoBackIfNeeded(Sim sim, Vector3 goHomePosition)
        {
            // Only data drive stuff for babies left home or in a world
            if (ApplyDistanceRules(Household, Lot) || sim.LotCurrent != Lot)
            {
                InteractionInstance goHome;
                if (goHomePosition == Vector3.Invalid)
                {
                    goHome = GoToLot.Singleton.CreateInstance(Lot, sim, new InteractionPriority(InteractionPriorityLevel.ESRB), false, false);
                }
                else
                {
                    goHome = Terrain.GoHere.GetSingleton(sim, goHomePosition).CreateInstance(Terrain.Singleton, sim, new InteractionPriority(InteractionPriorityLevel.ESRB), false, false);
                    ((Terrain.GoHere)goHome).SetDestination(goHomePosition, false);
                }

                // When nothing is running, the pending head interaction is removed so the trip
                // back takes its place.
                if (sim.CurrentInteraction == null && sim.InteractionQueue.GetHeadInteraction() != null)
                {
                    sim.InteractionQueue.RemoveInteractionByRef(sim.InteractionQueue.GetHeadInteraction());
                }

                sim.InteractionQueue.AddNext(goHome);


                // Later ticks see this Sim as returning through IsReturningToLotInQuestion.
                SimHeadingHome = sim;
            }
            else
            {
                // Cancel an interaction that prohibits child care.
                if (sim.CurrentInteraction != null && sim.CurrentInteraction.InteractionDefinition is IInteractionProhibitsChildCare)
                {
                    sim.AddExitReason(ExitReason.CanceledByScript);
                }
            }
        }
        #endregion

        #region Child Placeholder
        /// <summary>
        /// Placeholder left behind when a child is dematerialized. Every five minutes it checks its
        /// lot and rematerializes once a teen-or-older member of the child's household is there.
        /// </summary>
        public class ChildPlaceholder : Sim.Placeholder
        {
            AlarmHandle mAlarm;

            public new static ChildPlaceholder Dematerialize(Sim sim)
            {
                // Hides the base method and passes a fixed type name; the cast yields null if the
                // base returns any other placeholder type.
                return Sim.Placeholder.Dematerialize( sim, "CaregiverRoutingMonitorChildPlaceholder" ) as ChildPlaceholder;
            }

            protected override void DoDematerialize()
            {
                base.DoDematerialize();

                // The polling alarm starts only after the base dematerialization has finished.
                StartAlarm();
            }

            void StartAlarm()
            {
                if (mAlarm == AlarmHandle.kInvalidHandle)
                {
                    mAlarm = AddAlarmRepeating(5, TimeUnit.Minutes, CheckForCaregiver, 5, TimeUnit.Minutes, "ChildPlaceholder.CheckForCaregiver", AlarmType.AlwaysPersisted);
                    AlarmWillYield(mAlarm);
                }
            }

            void StopAlarm()
            {
                RemoveAlarm(mAlarm);
                mAlarm = AlarmHandle.kInvalidHandle;
            }

            void CheckForCaregiver()
            {
                // An invalid description triggers Destroy, and the caregiver scan below is
                // skipped.
                if (!mSimDescription.IsValidDescription)
                {
                    Destroy();
                    return;
                }

                // The lot's Sims are copied first so that Rematerialize cannot change the
                // collection during the loop.
                foreach (Sim caregiver in new List<Sim>(LotCurrent.GetSims()))
                {
                    if (caregiver.Household == mSimDescription.Household && caregiver.SimDescription.TeenOrAbove)
                    {
                        Rematerialize();
                        return;
                    }
                }
            }

            public override void Rematerialize()
            {
                // The polling alarm is stopped before the base rematerializes, so no further
                // checks run afterwards.
                StopAlarm();
                base.Rematerialize();
            }
        }
        #endregion
    }
}
