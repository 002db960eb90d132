/*
 * Runs a social worker's adoption visit as a chain of child states. WaitToRoute checks that the
 * requesting Sim's household may adopt and waits until adults are home. RouteToLot drives the
 * worker in and checks again. InstantiateNewKid shows the pick-a-child dialog and builds the
 * adopted Sim, and Leave charges for the service and drives off. The states share the outer
 * situation's fields: the adopting parent resolved at construction, the dialog result and first
 * name written back by the ShowKidAdoptionDialog interaction, and the baby basket made for babies
 * and toddlers. States pass control by calling SetState on the parent, mostly from interaction
 * callbacks, or end the visit with Exit.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;

#endregion
 
namespace Sims3.Gameplay.Services
{
	public class SocialWorkerAdoptionSituation : SocialWorkerSituation
	{
		private SocialWorkerAdoptionSituation() { }

		/// <summary>
		/// requestingSim becomes the adopting parent here, and the worker's outfit change is
		/// scheduled. The visit always begins in WaitToRoute, which runs the eligibility checks.
		/// </summary>
		public SocialWorkerAdoptionSituation(Service service, Lot lot, Sim worker, int cost, CarService serviceCar, ObjectGuid requestingSim)
			: base(service, lot, worker, cost, serviceCar)
		{
			mAdoptingParent = GlobalFunctions.ConvertGuidToObject<Sim>(requestingSim);

			ScheduleSwitchWorkerToServiceOutfit();
			SetState(new WaitToRoute(this));
		}

		/// <summary>
		/// Ending the visit from outside goes through Leave, so ChargeForService runs before the
		/// worker drives away.
		/// </summary>
		public override void SetToLeave()
		{
			SetState(new SocialWorkerAdoptionSituation.Leave(this));
		}

		public override string NotEnoughFundsMessage()
		{
			return "Gameplay/Services/SocialWorkerAdoptionSituation:NotEnoughFunds";
		}

		/// <summary>
		/// Deleting the adopting parent ends the whole situation at once, since naming, genealogy
		/// and events later rely on that Sim.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			base.OnParticipantDeleted(participant);

			if (mAdoptingParent == participant)
			{
				Exit();
			}
		}

		/// <summary>
		/// Forced on the worker by InstantiateNewKid.Init, which sets SocialWorkerSituation right
		/// after queuing it. Run writes the dialog result and chosen name back into the situation,
		/// where OnAdoptionDialogCompletion reads them.
		/// </summary>
		private sealed class ShowKidAdoptionDialog : Interaction<Sim, Lot>
		{
			public SocialWorkerAdoptionSituation SocialWorkerSituation;

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Lot, SocialWorkerAdoptionSituation.ShowKidAdoptionDialog>
			{
				protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
				{
					return "Show UI For Kid Selection";
				}

				/// <summary>
				/// Always passes, so the forced interaction is never greyed out by its own test.
				/// </summary>
				protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// If the camera is off the lot, the player is notified and the camera focuses on
				// the actor before the dialog appears.
				if (!Sims3.Gameplay.Core.Camera.CameraTargetWithInLot(Target))
				{
					Sims3.Gameplay.Core.Camera.CameraNotification.ShowNotificationAndFocusOnSim(Actor.ObjectId, SocialWorkerAdoptionSituation.InstantiateNewKid.LocalizeString("SocialWorkerAdoptionOnLot", new object[0]), Actor);
				}

				AdoptReturnStructure adoptResult = AdoptionDialog.Show(SocialWorkerAdoptionSituation.InstantiateNewKid.LocalizeString("PickKid", new object[0]));
				// Stored even when cancelled, because OnAdoptionDialogCompletion branches on
				// mCancelled.
				SocialWorkerSituation.mAdoptResult = adoptResult;

				if (!adoptResult.mCancelled)
				{
					string title = Localization.LocalizeString(adoptResult.mIsFemale, "Gameplay/CAS/Genetics:MakeBabyTitle", new object[0]);
					string text = Localization.LocalizeString(adoptResult.mIsFemale, "Gameplay/CAS/Genetics:NameAdoptedKid", new object[] { Actor });
					// The name prompt's strings depend on the picked child's sex. Input is capped
					// at the CAS maximum name length and checked against profanity.
					string name = StringInputDialog.Show(title, text, string.Empty, CASBasics.GetMaxNameLength(), StringInputDialog.Validation.AgainstProfanity);

					SocialWorkerSituation.mAdoptedKidsFirstName = name;
				}

				return true;
			}
		}

		/// <summary>
		/// Resolved once from the requesting Sim's guid. Read for the deletion check, the
		/// eligibility checks, the last name, genealogy and events.
		/// </summary>
		private Sim mAdoptingParent;
		/// <summary>
		/// Set only for baby or toddler adoptions. OnRouteWithBabyBasket destroys and clears it
		/// when nobody can pick the baby up.
		/// </summary>
		private BabyBasket mBabyBasket;
		private AdoptReturnStructure mAdoptResult;
		/// <summary>
		/// Stays unset when the dialog is cancelled. A null or empty value keeps the first name the
		/// creation spec produced.
		/// </summary>
		private string mAdoptedKidsFirstName;

		/// <summary>
		/// First state. It refuses the visit with a notification when the household cannot take
		/// another human, or when the parent cannot adopt or is a teen or younger. Otherwise it
		/// waits on an alarm, or goes straight to RouteToLot when the worker is already on the lot.
		/// </summary>
		public class WaitToRoute : ChildSituation<SocialWorkerAdoptionSituation>
		{
			private const string sLocalizationKey = "Gameplay/Services/SocialWorkerAdoptionSituation/WaitToRoute";

			public static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Services/SocialWorkerAdoptionSituation/WaitToRoute:" + name, parameters);
			}

			public static string LocalizeString(bool bIsFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(bIsFemale, "Gameplay/Services/SocialWorkerAdoptionSituation/WaitToRoute:" + name, parameters);
			}

			private WaitToRoute() { }

			public WaitToRoute(SocialWorkerAdoptionSituation parent) : base(parent) { }

			public override void Init(SocialWorkerAdoptionSituation parent)
			{
				Service service = parent.Service;

				Sims3.UI.StyledNotification.Format notification;
				Sim adoptingParent = parent.mAdoptingParent;

				// The checks run in this order, so a full household is reported before the
				// parent's own eligibility. Each failed check shows one notification and exits.
				if (!Lot.EffectiveHousehold.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human))
				{
					notification = new StyledNotification.Format(LocalizeString("CannotPermitMore", new object[0]), ObjectGuid.InvalidObjectGuid, parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
					StyledNotification.Show(notification);
					Exit();
				}
				else if (!adoptingParent.SocialComponent.CanAdoptKids)
				{
					notification = new StyledNotification.Format(LocalizeString("CannotAdopt", new object[] { adoptingParent }), ObjectGuid.InvalidObjectGuid, parent.Worker.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
					StyledNotification.Show(notification);
					Exit();
				}
				else if (adoptingParent.SimDescription.TeenOrBelow)
				{
					notification = new StyledNotification.Format(LocalizeString(adoptingParent.IsFemale, "TooYoungToAdopt", new object[] { adoptingParent }), parent.Worker.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
					StyledNotification.Show(notification);
					Exit();
				}
				else if (parent.Worker.LotCurrent != Lot)
				{
					// The alarm is persisted and tied to the worker. CleanUp removes it, so
					// leaving this state does not leave it pending.
					mAlarmHandle = AlarmManager.AddAlarm(SocialWorker.DelayBeforeArriving, TimeUnit.Hours, TimeToRoute, "Social Worker (Adoption): Waiting to route", AlarmType.AlwaysPersisted, parent.Worker);
				}
				else
				{
					Parent.SetState(new RouteToLot(Parent));
				}
			}

			/// <summary>
			/// The visit ends if the household is gone or no longer active. With no adult on the
			/// lot, the worker is delayed by another DelayBeforeArriving hours, and this repeats
			/// until an adult is present.
			/// </summary>
			private void TimeToRoute()
			{
				if (Lot.EffectiveHousehold == null || Lot.EffectiveHousehold.IsActive == false)
				{
					Exit();
				}
				else
				{
					List<Sim> adults = Lot.GetObjects<Sim>(Parent.IsAdultSimOnLot);
					if (adults.Count > 0)
					{
						Parent.SetState(new SocialWorkerAdoptionSituation.RouteToLot(Parent));
					}
					else
					{
						StyledNotification.Format notification = new StyledNotification.Format(LocalizeString("SocialWorkerDelayed", new object[0]), Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
						StyledNotification.Show(notification);
						// The old handle is removed before it is replaced, so only one waiting
						// alarm exists and CleanUp frees the latest.
						AlarmManager.RemoveAlarm(mAlarmHandle);
						mAlarmHandle = AlarmManager.AddAlarm(SocialWorker.DelayBeforeArriving, TimeUnit.Hours, TimeToRoute, "Social Worker (Adoption): Waiting for adults", AlarmType.AlwaysPersisted, Parent.Worker);
					}
				}
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			private AlarmHandle mAlarmHandle;
		}

		public class RouteToLot : ChildSituation<SocialWorkerAdoptionSituation>
		{
			private const string sLocalizationKey = "Gameplay/Services/SocialWorkerAdoptionSituation/RouteToLot";

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Services/SocialWorkerAdoptionSituation/RouteToLot:" + name, parameters);
			}

			private RouteToLot() { }

			public RouteToLot(SocialWorkerAdoptionSituation parent) : base(parent) { }

			/// <summary>
			/// OnServiceStarting is called before any routing. A worker already on the lot skips
			/// the drive and goes straight to InstantiateNewKid.
			/// </summary>
			public override void Init(SocialWorkerAdoptionSituation parent)
			{
				Sim worker = parent.Worker;
				parent.OnServiceStarting();

				if (parent.Worker.LotCurrent != Lot)
				{
					// The drive is flagged virtual when the worker has no virtual home lot.
					bool isVirtual = (worker.SimDescription.VirtualLotHome == null) ? true : false;
					ForceSituationSpecificInteraction(Lot, worker, new DriveToLotInServiceCar.Definition(Parent.mSocialWorkerVehicle, isVirtual, false), null, OnRoute, OnRouteFailed);
				}
				else
				{
					Parent.SetState(new InstantiateNewKid(Parent));
				}
			}

			/// <summary>
			/// Runs when the drive in ends. A fire sends the worker away at once. Otherwise the
			/// household is checked again, since it may have filled up while the worker was
			/// driving.
			/// </summary>
			private void OnRoute(Sim actor, float x)
			{
				List<Sim> adults = Lot.GetObjects<Sim>(Parent.IsAdultSimOnLot);

				if (Parent.Lot.IsFireOnLot())
				{
					StyledNotification.Format notification = new StyledNotification.Format(LocalizeString("FireOnLot", new object[0]), actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
					StyledNotification.Show(notification);
					ForceSituationSpecificInteraction(Lot, actor, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnRouteAway, OnRouteAway);
					Exit();
				}
				else
				{
					// flag is true when there is no household or it cannot take another human.
					// Example: two adults on a full lot give flag true, so the worker drives away
					// instead of starting the adoption.
					bool flag = (Lot.EffectiveHousehold == null) || !Lot.EffectiveHousehold.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human);
					if (adults.Count > 0 && !flag)
					{
						Parent.SetState(new InstantiateNewKid(Parent));
					}
					else
					{
						// Notifications show only for an active household. A missing or inactive
						// one gets the drive-away without a message.
						if (Lot.EffectiveHousehold != null && Lot.EffectiveHousehold.IsActive)
						{
							Sims3.UI.StyledNotification.Format notification;
							if (flag)
							{
								notification = new StyledNotification.Format(SocialWorkerAdoptionSituation.WaitToRoute.LocalizeString("CannotPermitMore", new object[0]), ObjectGuid.InvalidObjectGuid, actor.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
							}
							else
							{
								notification = new StyledNotification.Format(LocalizeString("NoAdultOnLot", new object[0]), ObjectGuid.InvalidObjectGuid, actor.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
							}

							StyledNotification.Show(notification);
						}

						// Both outcomes of the drive away go to OnRouteAway, which sets
						// WaitToRoute on the parent.
						ForceSituationSpecificInteraction(Lot, actor, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnRouteAway, OnRouteAway);

						Exit();
					}
				}
			}

			private void OnRouteFailed(Sim actor, float x)
			{
				Exit();
			}

			private void OnRouteAway(Sim actor, float x)
			{
				Parent.SetState(new WaitToRoute(Parent));
			}
		}

		public class InstantiateNewKid : ChildSituation<SocialWorkerAdoptionSituation>
		{
			private const string sLocalizationKey = "Gameplay/Services/SocialWorkerAdoptionSituation/InstantiateNewKid";

			private Sim mAdoptedChild;

			public static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Services/SocialWorkerAdoptionSituation/InstantiateNewKid:" + name, parameters);
			}

			private InstantiateNewKid() { }

			public InstantiateNewKid(SocialWorkerAdoptionSituation parent) : base(parent) { }

			/// <summary>
			/// The worker's socials are hidden here; OnDriveAwayRouteOrFail and Leave turn them
			/// back on. Only an active household gets the dialog; otherwise the worker drives away
			/// and the state exits.
			/// </summary>
			public override void Init(SocialWorkerAdoptionSituation parent)
			{
				Sim worker = parent.Worker;
				worker.SimDescription.ShowSocialsOnSim = false;

				if (Lot.EffectiveHousehold.IsActive)
				{
					ShowKidAdoptionDialog interactionInstance = ForceSituationSpecificInteraction(Lot, worker, ShowKidAdoptionDialog.Singleton, null, new Callback(OnAdoptionDialogCompletion), new Callback(OnAdoptionDialogFailure)) as ShowKidAdoptionDialog;

					// The returned interaction is cast back so the situation reference is set; Run
					// writes its results through this field.
					interactionInstance.SocialWorkerSituation = parent;
				}
				else
				{
					ForceSituationSpecificInteraction(Lot, worker, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnDriveAwayRouteOrFail, OnDriveAwayRouteOrFail);
				}
			}

			private void OnAdoptionDialogFailure(Sim actor, float x)
			{
				Parent.SetState(new Leave(Parent));
			}

			/// <summary>
			/// A cancelled pick only notifies and drives off, ending without Leave. Otherwise the
			/// child is built from the picked gender and age, joined to the household and family,
			/// and then handed over according to age.
			/// </summary>
			private void OnAdoptionDialogCompletion(Sim actor, float x)
			{
				StyledNotification.Format notification;

				if (Parent.mAdoptResult.mCancelled)
				{
					notification = new StyledNotification.Format(LocalizeString("NoChildPicked", new object[0]), actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
					StyledNotification.Show(notification);
					ForceSituationSpecificInteraction(Lot, actor, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnDriveAwayRouteOrFail, OnDriveAwayRouteOrFail);
				}
				else
				{
					AdoptReturnStructure adoptResult = Parent.mAdoptResult;

					SimUtils.SimCreationSpec simdesc = new SimUtils.SimCreationSpec();
					simdesc.Gender = (adoptResult.mIsFemale ? CASAgeGenderFlags.Female : CASAgeGenderFlags.Male);
					simdesc.Age = adoptResult.mAge;
					simdesc.Normalize();
					SimDescription kidDesc = simdesc.Instantiate();
					simdesc = null;

					if (!string.IsNullOrEmpty(Parent.mAdoptedKidsFirstName))
					{
						kidDesc.FirstName = Parent.mAdoptedKidsFirstName;
					}

					Sim adoptingParent = Parent.mAdoptingParent;
					if (adoptingParent != null)
					{
						kidDesc.LastName = adoptingParent.SimDescription.LastName;
					}

					List<Sim> adults = Lot.GetObjects<Sim>(Parent.IsAdultSimOnLot);
					// One adult on the lot is picked at random and passed to the age-specific
					// step.
					Sim other = RandomUtil.GetRandomObjectFromList<Sim>(adults);
					// The description joins the household before the Sim is instantiated at the
					// origin. The age-specific step then brings the child in by basket or car.
					Lot.EffectiveHousehold.Add(kidDesc);
					kidDesc.WasAdopted = true;
					mAdoptedChild = kidDesc.Instantiate(Vector3.Zero);
					AssignTraits(mAdoptedChild);
					GiveImaginaryFriendDoll(kidDesc);
					Service service = Parent.Service;
					adoptingParent.Genealogy.AddChild(mAdoptedChild.Genealogy);
					ActiveTopic.AddToSim(adoptingParent, "Recently Had Baby");
					EventTracker.SendEvent(EventTypeId.kAdoptedChild, adoptingParent, mAdoptedChild);
					EventTracker.SendEvent(EventTypeId.kNewOffspring, adoptingParent, mAdoptedChild);
					EventTracker.SendEvent(EventTypeId.kParentAdded, mAdoptedChild, adoptingParent);
					// A spouse also gains the child in genealogy. The spouse's midlife hook and
					// adoption events fire only when that spouse has a created Sim.
					Genealogy spouse = adoptingParent.Genealogy.Spouse;
					MidlifeCrisisManager.OnHadChild(adoptingParent.SimDescription);
					if (spouse != null)
					{
						spouse.AddChild(mAdoptedChild.Genealogy);
						if (spouse.SimDescription != null && spouse.SimDescription.CreatedSim != null)
						{
							MidlifeCrisisManager.OnHadChild(spouse.SimDescription);
							EventTracker.SendEvent(EventTypeId.kAdoptedChild, spouse.SimDescription.CreatedSim, mAdoptedChild);
							EventTracker.SendEvent(EventTypeId.kNewOffspring, spouse.SimDescription.CreatedSim, mAdoptedChild);
							EventTracker.SendEvent(EventTypeId.kParentAdded, mAdoptedChild, spouse.SimDescription.CreatedSim);
						}
					}

					EventTracker.SendEvent(EventTypeId.kChildBornOrAdopted, null, mAdoptedChild);
					SetTimeOffFromWork(adoptingParent, spouse);
					SelectAgeAppropriateAdoptionInteractions(Parent, adoptResult.mAge, other, Lot.EffectiveHousehold);
				}
			}

			/// <summary>
			/// Adds one random trait per pass until the trait manager is full. allowBad is true
			/// with chance kChanceOfPositiveOrNeutralTrait and then requests positive and neutral
			/// traits; when false, only negative ones. If nothing from that pool can be added, the
			/// pass retries with every kind. If even that fails, it stops, so a kid can end with
			/// fewer than the maximum.
			/// </summary>
			private void AssignTraits(Sim kid)
			{
				while (!kid.TraitManager.TraitsMaxed())
				{
					bool allowBad = RandomUtil.RandomChance01(kChanceOfPositiveOrNeutralTrait);

					List<Trait> traits = GetCandidateTraits(kid, allowBad, allowBad, !allowBad);
					if (!AddOneTrait(kid, traits))
					{
						traits = GetCandidateTraits(kid, true, true, true);

						if (!AddOneTrait(kid, traits))
						{
							return; // can't add any if failed this time
						}
					}
				}
			}

			/// <summary>
			/// Applies only to babies and toddlers, and only when EP4 is installed. The doll is
			/// created out of world and destroyed again if it is not an IImaginaryDoll or delivery
			/// fails, so no leftover object remains.
			/// </summary>
			private void GiveImaginaryFriendDoll(SimDescription kidDesc)
			{
				if (!GameUtils.IsInstalled(ProductVersion.EP4)) return;
				if (kidDesc.ChildOrAbove) return;

				IGameObject dollObject = GlobalFunctions.CreateObjectOutOfWorld("ImaginaryFriendDoll", ProductVersion.EP4);
				if (dollObject == null) return;

				IImaginaryDoll doll = dollObject as IImaginaryDoll;
				if (doll == null)
				{
					(dollObject as IScriptObject).Destroy();
					return;
				}

				if (!doll.TryDeliverToSim(kidDesc, true, 1))
				{
					(doll as IScriptObject).Destroy();
				}
			}

			private List<Trait> GetCandidateTraits(Sim kid, bool positiveTrait, bool neutralTrait, bool negativeTrait)
			{
				// The flags are passed to GetValidTraits in negative, neutral, positive order, the
				// reverse of this method's parameters.
				List<Trait> traits = AgingManager.GetValidTraits(kid.SimDescription, negativeTrait, neutralTrait, positiveTrait);
				return traits;
			}

			/// <summary>
			/// Picks one trait at random. Returns false on an empty list or when the trait manager
			/// rejects it, which makes AssignTraits fall back.
			/// </summary>
			private bool AddOneTrait(Sim kid, List<Trait> traits)
			{
				if(traits.Count > 0)
				{
					Trait trait = RandomUtil.GetRandomObjectFromList<Trait>(traits);

					return kid.TraitManager.AddElement(trait.Guid);
				}

				return false;
			}

			/// <summary>
			/// Only a parent with an occupation is affected. Days off are PregnantDaysOff minus two
			/// minus the occupation's PaidDaysOff, floored at zero. Example: 5 and 1 give 2 days;
			/// with PaidDaysOff of 3 or more, nothing is taken and no notification shows.
			/// </summary>
			private void SetTimeOffFromWork(Sim adoptingParent, Genealogy spouse)
			{
				if (adoptingParent.Occupation != null)
				{
					int days = Math.Max(0, Pregnancy.PregnantDaysOff - 2 - adoptingParent.Occupation.PaidDaysOff);
					if (days > 0)
					{
						StyledNotification.Format notification = new StyledNotification.Format(LocalizeString("TimeOff", new object[] { adoptingParent }), ObjectGuid.InvalidObjectGuid, adoptingParent.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
						StyledNotification.Show(notification);
						adoptingParent.Occupation.TakePaidTimeOff(days);
					}
				}
			}

			/// <summary>
			/// Hands the child over by age. Only baby, toddler and child have cases; any other age
			/// queues nothing further from here.
			/// </summary>
			private void SelectAgeAppropriateAdoptionInteractions(SocialWorkerAdoptionSituation parent, CASAgeGenderFlags age, Sim randomAdultInHousehold, Household adoptingHousehold)
			{
				switch (age)
				{
					case CASAgeGenderFlags.Baby:
					case CASAgeGenderFlags.Toddler:
						{
							parent.SocialWorkerCar.GetOut(parent.Worker);

							// The basket is added to the world hidden, filled, parented to the
							// worker's right hand and given a carrying posture before it is shown.
							// PutDownBabyBasket then runs, and both its outcomes go to
							// OnRouteWithBabyBasket.
							parent.mBabyBasket = GlobalFunctions.CreateObjectOutOfWorld("BabyBasket") as BabyBasket;
							BabyBasket basket = parent.mBabyBasket;
							basket.AddToWorld();
							basket.SetHiddenFlags(HiddenFlags.Everything);
							List<Sim> kids = new List<Sim>();
							kids.Add(mAdoptedChild);
							basket.AddBabiesToBasket(kids);

							parent.Worker.ParentToRightHand(basket);
							parent.Worker.Posture = new SimCarryingObjectPosture(parent.Worker, basket);
							CarrySystem.EnterWhileHolding(parent.Worker, basket);
							basket.SetHiddenFlags(HiddenFlags.Nothing);

							ForceSituationSpecificInteraction(basket, parent.Worker, Pregnancy.PutDownBabyBasket.Singleton, null, OnRouteWithBabyBasket, OnRouteWithBabyBasket);
						}
						break;

					case CASAgeGenderFlags.Child:
						{
							// The child is seated as a passenger, slept on briefly, faded in, and
							// then leaves the car together with the worker.
							parent.SocialWorkerCar.PutInPassenger(mAdoptedChild);
							Simulator.Sleep(30u);
							mAdoptedChild.FadeIn(false);
							Sim[] actors = new Sim[]
								{
									mAdoptedChild, parent.Worker
								};

							parent.SocialWorkerCar.GetOut(actors);

							// The greeting runs only when the parent is on this lot. A bot parent
							// scans the child; otherwise the child starts a family hug with the
							// parent. Either ending reaches Leave through OnRoute or
							// OnRouteFailed. Cold and haunting effects on both are then cleared.
							// If the parent is elsewhere, the child is sent home and the visit
							// moves to Leave.
							if ((parent.mAdoptingParent != null) && (parent.mAdoptingParent.LotCurrent == parent.Lot))
							{
								if (parent.mAdoptingParent.IsEP11Bot)
								{
									SituationSocial.Definition adoptInteractionForParentDefinition = new SituationSocial.Definition("Robot Scan", new string[0], null, false);
									ForceSituationSpecificInteraction(mAdoptedChild, parent.mAdoptingParent, adoptInteractionForParentDefinition, null, OnRoute, OnRouteFailed, InteractionPriorityLevel.High);
								}
								else
								{
									SituationSocial.Definition adoptInteractionForChildDefinition = new SituationSocial.Definition("Family Hug", new string[0], null, false);
									ForceSituationSpecificInteraction(parent.mAdoptingParent, mAdoptedChild, adoptInteractionForChildDefinition, null, OnRoute, OnRouteFailed, InteractionPriorityLevel.High);
								}

								parent.mAdoptingParent.BuffManager.RemoveElement(BuffNames.SoCold);
								mAdoptedChild.BuffManager.RemoveElement(BuffNames.SoCold);
								BuffHaunted.BuffInstanceHaunted buffParent = parent.mAdoptingParent.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
								if (buffParent != null)
								{
									buffParent.DeSpawnGhost();
								}

								BuffHaunted.BuffInstanceHaunted buffKid = mAdoptedChild.BuffManager.GetElement(BuffNames.Haunted) as BuffHaunted.BuffInstanceHaunted;
								if (buffKid != null)
								{
									buffKid.DeSpawnGhost();
								}
							}
							else
							{
								OnRouteFailed(parent.Worker, 0.0f);
							}
						}
						break;
				}
			}

			/// <summary>
			/// Filter for who may lift the baby from the basket: selectable humans, teen or older.
			/// </summary>
			private bool IsValidForPickUp(Sim actor)
			{
				return ((actor != null) && (actor.IsHuman && actor.IsSelectable && actor.SimDescription.TeenOrAbove));
			}

			private void OnRoute(Sim actor, float x)
			{
				Parent.SetState(new Leave(Parent));
			}

			private void OnRouteWithBabyBasket(Sim actor, float x)
			{
				if (mAdoptedChild != null)
				{
					Lot kidsLot = mAdoptedChild.LotHome;

					if (kidsLot != null)
					{
						// The nearest eligible Sim on the kid's home lot is queued to lift the
						// baby from the basket. Squared distance is enough to compare candidates.
						List<Sim> list = kidsLot.GetObjects<Sim>(IsValidForPickUp);
						if (list.Count > 0)
						{
							Sim closestSim = list[0];
							float closestDistance = float.MaxValue;
							foreach (Sim candidate in list)
							{
								Vector3 offset = candidate.Position - mAdoptedChild.Position;
								float distance = offset.LengthSqr();
								if (distance < closestDistance)
								{
									closestDistance = distance;
									closestSim = candidate;
								}
							}

							Pregnancy.PickUpOneBabyFromBasket interaction = Pregnancy.PickUpOneBabyFromBasket.Singleton.CreateInstance(mAdoptedChild, closestSim, new InteractionPriority(InteractionPriorityLevel.Pregnancy), false, false) as Pregnancy.PickUpOneBabyFromBasket;
							interaction.BabyBasket = Parent.mBabyBasket;
							closestSim.InteractionQueue.Add(interaction);
						}
						else if ((Parent.mBabyBasket != null) && (mAdoptedChild != null))
						{
							Pregnancy.RemoveBabyFromBasket(Parent.mBabyBasket, mAdoptedChild);
							Parent.mBabyBasket.Destroy();
							Parent.mBabyBasket = null;

							Babysitter sitter = Babysitter.Instance;
							if (sitter != null)
							{
								sitter.MakeServiceRequest(actor.LotCurrent, true, ObjectGuid.InvalidObjectGuid, true);
							}
						}
					}

					// Cleared so this state stops holding the child. The visit then moves to Leave
					// through OnRoute.
					mAdoptedChild = null;
				}
				OnRoute(actor, x);
			}

			private void OnRouteFailed(Sim actor, float x)
			{
				// Sends the child home before moving to Leave. Also called directly when the
				// parent is not on the lot.
				Sim.MakeSimGoHome(mAdoptedChild, false);
				Parent.SetState(new Leave(Parent));
			}

			/// <summary>
			/// Ends the visit without Leave, used for an inactive household or a cancelled pick.
			/// The socials hidden in Init are restored first.
			/// </summary>
			private void OnDriveAwayRouteOrFail(Sim actor, float x)
			{
				actor.SimDescription.ShowSocialsOnSim = true;
				Exit();
			}
		}

		/// <summary>
		/// ChargeForService runs first with OnServiceDone as its callback, and only then does the
		/// worker drive away. Either outcome of the drive restores socials and exits.
		/// </summary>
		public class Leave : ChildSituation<SocialWorkerAdoptionSituation>
		{
			public Leave() : base() 
			{ }

			public Leave(SocialWorkerAdoptionSituation parent) : base(parent) 
			{ }

			public override void Init(SocialWorkerAdoptionSituation parent)
			{
				parent.ChargeForService(new Callback(OnServiceDone));
			}

			private void OnServiceDone(Sim actor, float x)
			{ 
				ForceSituationSpecificInteraction(Lot, this.Parent.Worker, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnRouteOrFail, OnRouteOrFail);
			}

			private void OnRouteOrFail(Sim actor, float x)
			{
				actor.SimDescription.ShowSocialsOnSim = true;
				Exit();
			}
		}

		/// <summary>
		/// Read in AssignTraits: each pass draws positive or neutral traits with this chance, and
		/// negative traits otherwise.
		/// </summary>
		[TunableComment("Note: Chance of negative trait is (1 - this guys's value). Range: [0, 1]. Initial GPE Default: 0.65")]
		[Tunable()]
		private static float kChanceOfPositiveOrNeutralTrait = 0.65f;
	}
}
