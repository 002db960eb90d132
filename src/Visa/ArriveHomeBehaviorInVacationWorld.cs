/*
 * Moves a household home after travel. It sets a one-minute alarm for the travel household. When
 * the alarm fires, the active household's Sims are brought to their home lot. In FutureWorld they
 * use the lot's first time portal, or fall back to a teleport effect and fade-in. Elsewhere, each
 * Sim with an empty queue is given an arrival route to the front door, mailbox or post box. The
 * finally block then shows the dorm welcome dialog once, using a persisted static flag, and clears
 * the alarm handle.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.Visa
{
	public static class ArriveHomeBehaviorInVacationWorld
	{

		/// <summary>
		/// Holds the pending alarm. It is reset to kInvalidHandle once the alarm has fired.
		/// </summary>
		static AlarmHandle mPushArriveHomeInteraction = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// This is persisted, so the dorm welcome dialog appears once rather than on every arrival.
		/// </summary>
		[PersistableStatic(true)]
		static bool sNeedsToShowDormModal = true;
		
		public static void SetupArriveHomeInteractionAlarm()
		{
			
			Sims3.Gameplay.CAS.Household householdDependingOnDestination = GameStates.TravelHousehold;
			
			if (householdDependingOnDestination != null)
			{
				// If there is no travel household, no alarm is added and nobody is moved.
				mPushArriveHomeInteraction = AlarmManager.Global.AddAlarm(1f, TimeUnit.Minutes, PushArriveHomeInteraction, "Travelers arrive at home", AlarmType.AlwaysPersisted, householdDependingOnDestination);
			}
			
		}

		static void PushArriveHomeInteraction()
		{

			try
			{
				// When the alarm fires, it acts on the active household rather than the travel
				// household passed to the alarm.
				Sims3.Gameplay.CAS.Household arrivalHousehold = Sims3.Gameplay.CAS.Household.ActiveHousehold;
				Lot home = arrivalHousehold.LotHome;
				
				if (GameStates.DestinationTravelWorld == WorldName.FutureWorld)
		        {
		            ITimePortal[] portals;
		            if (ShouldArriveByTimePortal(home, out portals))
		            {
		                // The whole household arrives through the first portal found on the home
		                // lot.
		                portals[0].PushArriveInteraction(arrivalHousehold.AllSimDescriptions);
		            }
		            else
		            {
		                foreach (Sim simInHousehold in arrivalHousehold.AllActors)
		                {
		                    // Without a portal, each Sim gets a one-shot teleport effect at its
		                    // current position and fades in.
		                    VisualEffect teleportEffect = VisualEffect.Create("repoTeleport");
		                    teleportEffect.SetPosAndOrient(simInHousehold.Position, simInHousehold.ForwardVector, simInHousehold.UpVector);
		                    teleportEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
		                    simInHousehold.FadeIn();
		                }
		            }
		        }
				else
				{
					IGameObject genericDestinationOnHomeLot = FindRouteDestinationGameObject(home);
					
					if (genericDestinationOnHomeLot != null)
					{
						foreach (Sim simInHousehold in arrivalHousehold.AllActors)
						{
							// Only Sims with an empty interaction queue are given the arrival
							// route. Sims that already have queued interactions are left as they
							// are.
							if (simInHousehold.InteractionQueue.Count == 0)
							{
								InteractionInstance interaction = null;
								
								if(GameStates.DestinationTravelWorld==WorldName.UniversityHousingWorld)
								{
									interaction = TravelUtil.ArrivalRouteHomeInMovingVanInUniversityWorld.Singleton.CreateInstance(genericDestinationOnHomeLot, simInHousehold, new InteractionPriority(InteractionPriorityLevel.UserDirected, -2f), false, false);
								}
								else
								{
									interaction = TravelUtil.TriggerArrivalRouteWithinHomeLotAtVacationWorld.Singleton.CreateInstance(genericDestinationOnHomeLot, simInHousehold, new InteractionPriority(InteractionPriorityLevel.UserDirected, -2f), false, false);
								}
								
								simInHousehold.InteractionQueue.Add(interaction);
								
							}
						}
					}
				}
			}
			finally
			{
				
				// Because this runs in finally, the dorm check and the handle reset happen even if
				// the arrival code throws.
				Sims3.Gameplay.Core.Lot lot = Sims3.Gameplay.CAS.Household.ActiveHousehold.LotHome;
				if (sNeedsToShowDormModal && lot != null && lot.IsDormitoryLot)
				{
					// The dialog is handed to the simulator as a OneShotFunction instead of being
					// shown inside the alarm callback.
					Sims3.SimIFace.Simulator.AddObject(new OneShotFunction(ShowDormModal));
					sNeedsToShowDormModal = false;
				}
				
				mPushArriveHomeInteraction = AlarmHandle.kInvalidHandle;
			}
		}

		public static bool ShouldArriveByTimePortal(Sims3.Gameplay.Core.Lot home, out ITimePortal[] portals)
		{
			portals = null;
			// Portal arrival applies only when the destination is FutureWorld or the household is
			// returning from a University world.
			if ((GameStates.DestinationTravelWorld != WorldName.FutureWorld) && GameStates.ReturningFromWorld != WorldType.University)
			{
				return false;
			}
			if (home != null)
			{
				portals = home.GetObjects<ITimePortal>();
				// Only the first portal is checked, and it must be non-null.
				if (portals != null && portals.Length > 0 && portals[0] != null)
				{
					return true;
				}
			}
			return false;
		}
		
		
		static void ShowDormModal()
		{
			SimpleMessageDialog.Show(Localization.LocalizeString("Gameplay/Excel/Tutorial/Tutorialettes:DormitoryTutorialKey", new object[0]), Localization.LocalizeString("Gameplay/University:WelcomeToDormsText", new object[0]));
		}
		
		/// <summary>
		/// Homes of the kEP11_CulinaryChef sub type use the post box. Other homes use any front
		/// door, or the mailbox if there is no front door. The result is null if the home is null
		/// or nothing is found.
		/// </summary>
		static IGameObject FindRouteDestinationGameObject(Lot home)
		{
			
			IGameObject routeDestination = null;
			
			if (home != null)
			{
				if (home.CommercialLotSubType == CommercialLotSubType.kEP11_CulinaryChef)
				{
					routeDestination = home.FindPostBox();
				}
				else
				{
					routeDestination = home.GetFrontDoor(eFrontDoorType.Any);
					
					if(routeDestination==null)
					{
						routeDestination = home.FindMailbox();
					}
				}
			}
			return routeDestination;
		}
	}
}
