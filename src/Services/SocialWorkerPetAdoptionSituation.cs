/*
 * Runs a social worker's visit that delivers an adopted pet to a household, as a chain of child
 * states: WaitToRoute, RouteToLot, AdoptPet, then Leave. Each state hands control to the next by
 * calling Parent.SetState, often from an alarm or interaction callback rather than directly. The
 * parent situation holds the state shared between them: the pet's SimDescription, the requesting
 * Sim, and two flags recording how the worker reached the lot. RouteToLot sets those flags, and
 * AdoptPet reads them to decide where the pet appears and how it is handed over. Leave charges for
 * the service and drives the worker away.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Services
{
	public class SocialWorkerPetAdoptionSituation : SocialWorkerSituation
	{
		#region Methods
		/// <summary>
		/// Only clears the pet on the service when Service really is a SocialWorkerPetAdoption, so
		/// the service no longer points at this visit's pet once the situation ends.
		/// </summary>
		protected override void CleanUp()
		{
			SocialWorkerPetAdoption socialWorkerPetAdoption = Service as SocialWorkerPetAdoption;
			if (socialWorkerPetAdoption != null)
			{
				socialWorkerPetAdoption.PetToAdopt = null;
			}
			base.CleanUp();
		}
		#endregion Methods

		#region Constructors
		SocialWorkerPetAdoptionSituation() : base() { }

		/// <summary>
		/// The requesting Sim's GUID is resolved to a Sim here, and the result is read only by
		/// WaitToRoute's CanAdoptPets check. Worker autonomy is turned off so the worker runs only
		/// the interactions this situation forces.
		/// </summary>
		public SocialWorkerPetAdoptionSituation(Service service, Lot lot, Sim worker, int cost, CarService serviceCar, ObjectGuid requestingSim, SimDescription pet)
			: base(service, lot, worker, cost, serviceCar)
		{
			mPetToAdopt = pet;
			mAdoptingOwner = GlobalFunctions.ConvertGuidToObject<Sim>(requestingSim);
			ScheduleSwitchWorkerToServiceOutfit();
			SetState(new WaitToRoute(this));
			worker.DisableAutonomousInteractions();
		}
		#endregion Constructors

		#region Class members
			/// <summary>
			/// First state: it rejects the visit up front when the household or owner can't take a
			/// pet, and otherwise delays the route until the worker should arrive.
			/// </summary>
			public class WaitToRoute : ChildSituation<SocialWorkerPetAdoptionSituation>
			{
				#region Methods
				private WaitToRoute() { }

				public WaitToRoute(SocialWorkerPetAdoptionSituation parent) : base(parent)
				{
				}

				public override void Init(SocialWorkerPetAdoptionSituation parent)
				{
					Sim adoptingOwner = Parent.mAdoptingOwner;

					// This capacity check uses the Dog species flag, while RouteToLot checks again
					// against the pet's own species once the worker is on the lot.
					if (Lot.EffectiveHousehold.CanAddSpeciesToHousehold(CASAgeGenderFlags.Dog) == false)
					{
						// Tell sim that we cannot add pet to the household because we are at max.
						StyledNotification.Format format = new StyledNotification.Format(LocalizeString("CannotPermitMore")
															, ObjectGuid.InvalidObjectGuid
															, Parent.Worker.ObjectId
															, StyledNotification.NotificationStyle.kGameMessagePositive);
						StyledNotification.Show(format);
						Exit();
						return;
					}

					// Shown with the debug alert style, then the situation exits without routing.
					if (adoptingOwner.SocialComponent.CanAdoptPets == false)
					{
						StyledNotification.Format format = new StyledNotification.Format(LocalizeString("CannotAdoptPet", new object[] { adoptingOwner })
							, ObjectGuid.InvalidObjectGuid
							, Parent.Worker.ObjectId
							, StyledNotification.NotificationStyle.kDebugAlert);
						StyledNotification.Show(format);
						Exit();
						return;
					}

					// if the worker is not on the lot yet, wait before routing to it
					if (Parent.Worker.LotCurrent != Lot)
						mAlarmHandle = AlarmManager.AddAlarm(SocialWorker.DelayBeforeArriving, TimeUnit.Hours, TimeToRoute, "Social Worker (Adoption): Waiting to route", AlarmType.AlwaysPersisted, Parent.Worker);
					else
						Parent.SetState(new RouteToLot(Parent));
				}

				/// <summary>
				/// Alarm callback. The household may have moved or stopped being active during the
				/// delay, so it is checked again before any routing.
				/// </summary>
				void TimeToRoute()
				{
					if ((Lot.EffectiveHousehold == null) || (Lot.EffectiveHousehold.IsActive == false))
					{
						Exit();
						return;
					}

					Parent.SetState(new RouteToLot(Parent));
				}

				/// <summary>
				/// The alarm is AlwaysPersisted and tied to the worker, so it has to be removed
				/// here. Otherwise TimeToRoute could fire after this state has been replaced.
				/// </summary>
				protected override void CleanUp()
				{
					AlarmManager.RemoveAlarm(mAlarmHandle);
					base.CleanUp();
				}

				/// <summary>
				/// Keys are built as prefix, colon, name, e.g. "CannotPermitMore" becomes
				/// "Gameplay/Services/SocialWorkerAdoptionSituation/WaitToRoute:CannotPermitMore".
				/// </summary>
				public static string LocalizeString(string name, params object[] parameters)
				{
					return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
				}

				public static string LocalizeString(bool bIsFemale, string name, params object[] parameters)
				{
					return Localization.LocalizeString(bIsFemale, sLocalizationKey + ":" + name, parameters);
				}
				#endregion Methods

				#region Private variables
				const string sLocalizationKey = "Gameplay/Services/SocialWorkerAdoptionSituation/WaitToRoute";
				AlarmHandle mAlarmHandle;
				#endregion Private variables
			}

			/// <summary>
			/// Gets the worker onto the lot, trying first by service car and then on foot. On
			/// arrival it checks again whether the adoption can go ahead.
			/// </summary>
			public class RouteToLot : ChildSituation<SocialWorkerPetAdoptionSituation>
			{
				#region Methods
				private RouteToLot() { }

				public RouteToLot(SocialWorkerPetAdoptionSituation parent) : base(parent)
				{
				}

				public override void Init(SocialWorkerPetAdoptionSituation parent)
				{
					Sim worker = parent.Worker;

					parent.OnServiceStarting();

					if (Parent.Worker.LotCurrent != Lot)
					{
						// True when the worker has no virtual lot home.
						bool vehicleInPlace = worker.SimDescription.VirtualLotHome == null;
						DriveToLotInServiceCar.Definition definition = new DriveToLotInServiceCar.Definition(Parent.mSocialWorkerVehicle, vehicleInPlace, false, true, null, 30f, true);
						ForceSituationSpecificInteraction(Lot, worker, definition, null, OnRoute, OnRouteFailed);
					}
					else
					{
						// A worker already on the lot skips the drive entirely. The flag is
						// cleared so AdoptPet won't try to unload the pet from the car.
						Parent.mUsedCarToRoute = false;
						OnRoute(worker, 0);
					}
				}

				/// <summary>
				/// Also passed as the success callback of GoToLot, so it can run twice: once after
				/// driving and again after walking in from the street.
				/// </summary>
				void OnRoute(Sim actor, float x)
				{
					if (Parent.Lot != actor.LotCurrent)
					{
						// With no street parking the car stays off the lot, so the worker walks
						// the rest of the way. mParkedOffLot later makes AdoptPet place the pet
						// outside the lot and teleport it in.
						if (Parent.Lot.HasValidStreetParking() == false)
						{
							Parent.mParkedOffLot = true;
							ForceSituationSpecificInteraction(Lot, actor, GoToLot.Singleton, null, OnRoute, OnRouteFailedCarless);
							return;
						}
					}

					// A fire on the lot cancels the visit. The worker drives away, and both
					// drive-away outcomes go to OnRouteAway.
					if (Parent.Lot.IsFireOnLot())
					{
						StyledNotification.Format format = new StyledNotification.Format(LocalizeString("FireOnLot"), actor.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
						StyledNotification.Show(format);

						ForceSituationSpecificInteraction(Lot, actor, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnRouteAway, OnRouteAway);
						Exit();
						return;
					}

					// A null household counts as unable to adopt, so the worker leaves without
					// showing a notification.
					bool canAdopt = (Lot.EffectiveHousehold != null) && Lot.EffectiveHousehold.CanAddSpeciesToHousehold(Parent.mPetToAdopt.Species);
					if (canAdopt == true)
					{
						Parent.SetState(new AdoptPet(Parent));
					}
					else
					{
						// Show tns that we cannot add pet to the household because we are at max.
						if ((Lot.EffectiveHousehold != null) && (Lot.EffectiveHousehold.IsActive == true))
						{
							// Reuses WaitToRoute's localization key, because RouteToLot's own
							// LocalizeString is private and uses a different prefix.
							StyledNotification.Format format = new StyledNotification.Format(WaitToRoute.LocalizeString("CannotPermitMore")
								, ObjectGuid.InvalidObjectGuid
								, actor.ObjectId
								, StyledNotification.NotificationStyle.kGameMessagePositive);
							StyledNotification.Show(format);
						}

						ForceSituationSpecificInteraction(Lot, actor, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null,
							OnRouteAway, OnRouteAway);
						Exit();
					}
				}

				/// <summary>
				/// Car routing failed, so the car path is marked unused and the worker walks. If
				/// walking also fails, OnRouteFailedCarless ends the situation.
				/// </summary>
				void OnRouteFailed(Sim actor, float x)
				{
					// we failed to route using the car, so simply go to lot
					Parent.mUsedCarToRoute = false;
					ForceSituationSpecificInteraction(Lot, actor, GoToLot.Singleton, null, OnRoute, OnRouteFailedCarless);
				}

				void OnRouteFailedCarless(Sim actor, float x)
				{
					// we failed to route even carlessly, simply give up
					Exit();
				}

				/// <summary>
				/// Drive-away callback for both success and failure. It puts the situation back to
				/// WaitToRoute.
				/// </summary>
				void OnRouteAway(Sim actor, float x)
				{
					Parent.SetState(new WaitToRoute(Parent));
				}
				#endregion Methods

				#region Private variables
				const string sLocalizationKey = "Gameplay/Services/SocialWorkerAdoptionSituation/RouteToLot";

				static string LocalizeString(string name, params object[] parameters)
				{
					return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
				}
				#endregion Private variables
			}

			/// <summary>
			/// Creates the pet, adds it to the household, chooses an adult to receive it, and
			/// stages the handover before moving to Leave.
			/// </summary>
			public class AdoptPet : ChildSituation<SocialWorkerPetAdoptionSituation>
			{
				#region Methods
				private AdoptPet() { }

				public AdoptPet(SocialWorkerPetAdoptionSituation parent) : base(parent)
				{
				}

				public static string LocalizeString(bool isFemale, string name, params object[] parameters)
				{
					return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
				}

				public override void Init(SocialWorkerPetAdoptionSituation parent)
				{
					mPetToAdoptDesc = parent.mPetToAdopt;
					Sim worker = parent.Worker;
					parent.OnServiceStarting();

					// Only the Greet social is allowed while socials are enabled on the worker.
					// CleanUp undoes both settings.
					worker.SocialComponent.OnlyAllowedSocial = "Greet";
					worker.EnableSocialsOnSim();
					BringPetToSim();
				}

				protected override void CleanUp()
				{
					Sim worker = Parent.Worker;
					worker.DisableSocialsOnSim();
					worker.SocialComponent.OnlyAllowedSocial = null;
					base.CleanUp();
				}

				/// <summary>
				/// The household membership and WasAdopted are set before the pet exists in the
				/// world. The placement path then depends on whether the worker parked off the lot.
				/// </summary>
				void BringPetToSim()
				{
					AddPetToHousehold();
					mPetToAdoptDesc.WasAdopted = true;
					if (Parent.mParkedOffLot)
					{
						// place the pet at some safe position outside around the lot
						mPetToAdopt = mPetToAdoptDesc.Instantiate(Vector3.OutOfWorld);
						// The pet is created out of the world and removed, so it isn't visible
						// until the teleport ends. PostPetTeleportToLot adds it back if it isn't
						// in the world.
						mPetToAdopt.RemoveFromWorld();

						Vector3 position = SocialWorkerPetPutUpSituation.FindGoodPetPosOutside(mPetToAdopt, Lot);
						InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High, (float)1.0);
						Terrain.TeleportMeHere teleportMeHere = Terrain.TeleportMeHere.Singleton.CreateInstanceWithCallbacks(Terrain.Singleton, mPetToAdopt, priority, true, false, null, PostPetTeleportToLot, PostPetTeleportToLotFailed) as Terrain.TeleportMeHere;
						// When no outside position is found, the failure callback is called
						// directly instead of queuing the teleport.
						if (position != Vector3.Invalid)
						{
							teleportMeHere.SetAndReserveDestination(position);
							ForceSituationSpecificInteraction(mPetToAdopt, teleportMeHere);
						}
						else
						{
							PostPetTeleportToLotFailed(mPetToAdopt, 0);
						}

						return;
					}

					// If the worker reached the lot normally, the pet appears at a random lot
					// position and goes straight to the handover.
					Vector3 pos = Service.GetPositionInRandomLot(Parent.Lot);
					mPetToAdopt = mPetToAdoptDesc.Instantiate(pos);
					PostPetTeleportToLot(mPetToAdopt, 0);
				}

				/// <summary>
				/// Shared end of all placement paths, including a failed teleport. It chooses the
				/// adult who receives the pet and then starts the handover interactions.
				/// </summary>
				void PostPetTeleportToLot(Sim actor, float x)
				{
					if (!actor.InWorld)
						actor.AddToWorld();

					// Adults currently on the lot are preferred. Otherwise a random young adult,
					// adult or elder of the household is picked, who may not be on the lot.
					List<Sim> simsOnLot = Lot.GetObjects<Sim>(Parent.IsAdultSimOnLot);

					if (actor.IsHorse)
						actor.SwitchToOutfitWithoutSpin(OutfitCategories.Bridle);

					if (simsOnLot.Count > 0)
					{
						mAdultToGetPet = RandomUtil.GetRandomObjectFromList(simsOnLot);
					}
					else
					{
						List<Sim> adults = Lot.EffectiveHousehold.GetSimsOfType(CASAGSAvailabilityFlags.HumanYoungAdult | CASAGSAvailabilityFlags.HumanAdult | CASAGSAvailabilityFlags.HumanElder);
						mAdultToGetPet = RandomUtil.GetRandomObjectFromList(adults);
					}

					Relationship.CheckAddHumanParentFlagOnAdoption(mAdultToGetPet, mPetToAdopt);

					SetAdoptionInteractions(Parent, mPetToAdoptDesc.Species, Lot.EffectiveHousehold);

					return;
				}

				void PostPetTeleportToLotFailed(Sim actor, float x)
				{
					// just try to place the pet on the lot somewhere at random
					Vector3 pos = Service.GetPositionInRandomLot(Parent.Lot);
					mPetToAdopt.SetPosition(pos);
					PostPetTeleportToLot(mPetToAdopt, 0);
				}

				/// <summary>
				/// Decides how the pet meets the family: an early finish, unloading from the car,
				/// or placement at a houseboat entrance. After that the worker greets the receiving
				/// adult if that adult is on the lot.
				/// </summary>
				void SetAdoptionInteractions(SocialWorkerPetAdoptionSituation parent, CASAgeGenderFlags species, Household adoptingHousehold)
				{
					Sim worker = parent.Worker;

					// After a teleport off the street the pet is already on the lot, so the car
					// and greeting steps are skipped.
					if (Parent.mParkedOffLot && Parent.Lot == mPetToAdopt.LotCurrent)
					{
						// there is nothing left to do
						OnAdoptionEnd(worker, 0);
						return;
					}

					if (Parent.mUsedCarToRoute)
					{
						// put the pet into the car and out before his owner
						parent.SocialWorkerCar.PutInPassenger(mPetToAdopt);
						// Pauses between loading the pet and fading it in, so it gets out of the
						// car together with the worker.
						Simulator.Sleep(30);
						mPetToAdopt.FadeIn(false);
						Sim[] passengers = new Sim[2] { mPetToAdopt, worker };
						parent.SocialWorkerCar.GetOut(passengers);
					}
					else if (Lot.IsHouseboatLot())
					{
						// place the pet at the houseboat entrance
						Houseboat houseboat = Lot.GetHouseboat();
						if (houseboat != null)
							houseboat.PlaceSimAtEntrance(mPetToAdopt);
					}

					// send grown pets home
					if (!mPetToAdopt.IsKitten && !mPetToAdopt.IsPuppy)
						Sim.MakeSimGoHome(mPetToAdopt, false);

					// the worker greets the adult who receives the pet
					if (mAdultToGetPet.LotCurrent == Lot)
					{
						// On success the greeting leads to OnRouteWithPet. If it fails, the
						// adoption still ends through OnAdoptionEnd.
						SocialInteractionA.Definition interactionDefinition = new SocialInteractionA.Definition("Greet", new string[0], null, false);
						ForceSituationSpecificInteraction(mAdultToGetPet, worker, interactionDefinition, null, OnRouteWithPet, OnAdoptionEnd, InteractionPriorityLevel.High);
					}
					else
						OnAdoptionEnd(worker, 0);
				}

				/// <summary>
				/// Queues the adult's first interactions with the new pet. It only does so if the
				/// adult is still on the lot after the greeting.
				/// </summary>
				void OnRouteWithPet(Sim actor, float x)
				{
					if (mAdultToGetPet != null && mAdultToGetPet.LotCurrent == Lot)
					{
						if (mPetToAdopt.CurrentInteraction is Sim.PetFollow)
							mPetToAdopt.AddExitReason(ExitReason.Finished);   // any exit reason will work to exit PetFollow, this works
						SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Talk To Pet", new string[0], null, false);
						// The pet is the target and the adult is the actor. AddNext puts the talk
						// ahead of the adult's other queued interactions.
						InteractionInstance instance = definition.CreateInstance(mPetToAdopt, mAdultToGetPet, new InteractionPriority(InteractionPriorityLevel.High), false, true);

						mAdultToGetPet.InteractionQueue.AddNext(instance);

						if (mPetToAdopt.IsPuppy || mPetToAdopt.IsKitten)
						{
							// puppies and kittens get brought inside
							Sim.BringPuppyOrKittenInside.Definition definition1 = new Sim.BringPuppyOrKittenInside.Definition(false);
							Sim.BringPuppyOrKittenInside bring = definition1.CreateInstance(mPetToAdopt, mAdultToGetPet, new InteractionPriority(InteractionPriorityLevel.High), false, true) as Sim.BringPuppyOrKittenInside;
							// Uses Add rather than AddNext, so bringing a puppy or kitten inside
							// comes after the talk.
							mAdultToGetPet.InteractionQueue.Add(bring);
						}
					}
					OnAdoptionEnd(actor, x);
				}

				/// <summary>
				/// Every path of this state ends here. It shows the arrival notice if the receiving
				/// adult is on the lot, or a gendered "NoAdultOnLot" message otherwise, then
				/// finishes the adoption and moves to Leave.
				/// </summary>
				void OnAdoptionEnd(Sim actor, float x)
				{
					if (mAdultToGetPet != null && mAdultToGetPet.LotCurrent == Lot)
						mAdultToGetPet.ShowTNSAndPlayStingIfSelectable
							("sting_pet_adopt", TNSNames.AdoptPetArriveTNS, Parent.Worker, mPetToAdopt, null, null, mPetToAdopt.IsFemale, false, mPetToAdopt);
					else
					{
						StyledNotification.Format format = new StyledNotification.Format(LocalizeString(mPetToAdopt.IsFemale, "NoAdultOnLot"), Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
						StyledNotification.Show(format);
					}

					PetAdoption.PetAdoptionEnd(mPetToAdopt, mAdultToGetPet, false);

					Sim.MakeSimGoHome(mPetToAdopt, false);
					Parent.SetState(new Leave(Parent));
				}

				/// <summary>
				/// The pet is taken out of the adoption pool before it joins the household, and it
				/// is made selectable afterwards.
				/// </summary>
				void AddPetToHousehold()
				{
					if (mPetToAdoptDesc != null)
					{
						PetAdoption.GetPetOutOfPool(mPetToAdoptDesc);

						// add the pet to the household on the lot
						Lot.EffectiveHousehold.Add(mPetToAdoptDesc);
						mPetToAdoptDesc.IsNeverSelectable = false;
					}
				}
				#endregion Methods

				#region Private variables
				const string sLocalizationKey = "Gameplay/Services/SocialWorkerPetAdoptionSituation/AdoptPet";
				SimDescription mPetToAdoptDesc;
				Sim mPetToAdopt;
				Sim mAdultToGetPet;
				#endregion Private variables
			}

			/// <summary>
			/// Final state: it charges for the visit, then drives the worker off and ends the
			/// situation.
			/// </summary>
			public class Leave : ChildSituation<SocialWorkerPetAdoptionSituation>
			{
				#region Methods
				public Leave() : base()
				{
				}

				public Leave(SocialWorkerPetAdoptionSituation parent) : base(parent)
				{
				}

				public override void Init(SocialWorkerPetAdoptionSituation parent)
				{
					// Driving away only starts once the charge completes, through the
					// OnServiceDone callback.
					parent.ChargeForService(OnServiceDone);
				}

				void OnServiceDone(Sim actor, float x)
				{
					ForceSituationSpecificInteraction(Lot, Parent.Worker, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnRouteOrFail, OnRouteOrFail);
				}

				/// <summary>
				/// Runs whether the drive succeeds or fails, so socials are restored on the worker
				/// and the situation exits either way.
				/// </summary>
				void OnRouteOrFail(Sim actor, float x)
				{
					actor.SimDescription.ShowSocialsOnSim = true;
					Exit();
				}
				#endregion Methods
			}

		#endregion Class members

		#region Private variables
		/// <summary>
		/// Starts true. It is cleared when the worker is already on the lot or car routing fails,
		/// and AdoptPet reads it to decide whether the pet gets out of the car.
		/// </summary>
		bool mUsedCarToRoute = true;
		SimDescription mPetToAdopt = null;
		Sim mAdoptingOwner = null;
		/// <summary>
		/// Set by RouteToLot when the lot has no valid street parking. AdoptPet then places the pet
		/// outside the lot and teleports it in.
		/// </summary>
		bool mParkedOffLot = false;
		#endregion Private variables
	}
}
