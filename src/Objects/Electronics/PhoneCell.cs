/*
 * Registers each phone with PhoneService at startup and unregisters it on dispose. In between,
 * GetCallValidity says whether a call belongs here, and SetIncomingCall stores the call, marks the
 * phone ringing and queues AnswerPhone on the owner. StopCall and CeaseRinging act only on the
 * matching call, so an old call cannot reset a newer one. The owner is read through the item
 * component's inventory parent, so a phone in no inventory has no owner and takes no calls. The
 * menu calls are inventory interactions, and the relation-panel calls return null.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;
using static Sims3.Gameplay.Situations.NpcParty;

namespace Sims3.Gameplay.Objects.Electronics
{
	/// <summary>
	/// The cell phone every sim from child up carries (Sim.GrantCellPhone). It registers with the PhoneService, rings for
	/// the calls meant for its owner or the owner's household and has them answered, and offers the calls that open
	/// what only a phone opens: the services window, a house party, a trip abroad and university.
	/// </summary>
	public class PhoneCell : GameObject, IPhoneCell
	{
		/// <summary>
		/// Prefix of every localized string here; each name follows a colon, as in ":Answer".
		/// </summary>
		private const string sLocalizationKey = "Gameplay/Objects/Electronics/Phone";

		/// <summary>
		/// The call being offered. At most one is held, from SetIncomingCall until StopCall with
		/// that same call.
		/// </summary>
		private PhoneCall mIncomingCall;
		/// <summary>
		/// True while the held call rings; CeaseRinging can clear it while the call stays held.
		/// </summary>
		private bool mRinging;
		/// <summary>
		/// Set true for the span of an answered call in AnswerPhone.Run.
		/// </summary>
		private bool mHandsetInUse;
		/// <summary>
		/// The ringtone key, stored as given by both setters; no sound is played in this class.
		/// </summary>
		private uint mRingtone;

		public override void OnStartup()
		{
			base.OnStartup();
			// Makes the phone a sim inventory item; Owner resolves through this component's
			// inventory parent.
			AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
			// The five calls are inventory interactions, offered while the phone sits in an
			// inventory; GetAllInteractionsForSelfInteraction lists the same five.
			AddInventoryInteraction(CallServices.Singleton);
			AddInventoryInteraction(CallThrowParty.Singleton);
			AddInventoryInteraction(CallAdoptPet.Singleton);
			AddInventoryInteraction(CallPlanVacation.Singleton);
			AddInventoryInteraction(CallEnrollInUniversity.Singleton);
			// Pairs with UnregisterPhone in Dispose.
			PhoneService.RegisterPhone(this);
		}

		public override void Dispose()
		{
			// Unregistered before the base disposal runs, while the object is still whole.
			PhoneService.UnregisterPhone(this);
			base.Dispose();
		}

		public PhoneCall IncomingCall
		{
			get { return mIncomingCall; }
		}

		public bool IsRinging
		{
			get { return mRinging; }
		}

		public string HandsetObjectName
		{
			get { return "PhoneCell"; }
		}

		public ProductVersion ProductVersion
		{
			get { return ProductVersion.BaseGame; }
		}

		public IGameObject Owner
		{
			// Null when there is no item component or no inventory parent; otherwise that
			// inventory's owner, which need not be a Sim.
			get { return ItemComp != null && ItemComp.InventoryParent != null ? ItemComp.InventoryParent.Owner : null; }
		}

		private Sim OwnerSim
		{
			// Null for a non-Sim owner, which makes every call Invalid and makes SetIncomingCall
			// refuse.
			get { return Owner as Sim; }
		}

		/// <summary>
		/// A call is for this phone when it names the owner or the owner's household; a phone already ringing with
		/// another call has its line busy.
		/// </summary>
		public PhoneCallValidity GetCallValidity(PhoneCall call)
		{
			Sim owner = OwnerSim;
			if (owner == null || call == null)
			{
				return PhoneCallValidity.Invalid;
			}
			// The household match counts only when the call names no sim, so a call to one
			// particular housemate is Invalid on the owner's phone.
			bool forOwner = call.TargetSim == owner || (call.TargetSim == null && call.TargetHousehold != null && call.TargetHousehold == owner.Household);
			if (!forOwner)
			{
				return PhoneCallValidity.Invalid;
			}
			// Busy only for a different call; asking again about the held call gives Valid.
			if (mIncomingCall != null && mIncomingCall != call)
			{
				return PhoneCallValidity.LineBusy;
			}
			return PhoneCallValidity.Valid;
		}

		public bool SetIncomingCall(PhoneCall call)
		{
			// Refuses while any call is held, even the same one, and when there is no owner sim to
			// queue the answer on; nothing changes then.
			if (mIncomingCall != null || OwnerSim == null)
			{
				return false;
			}
			mIncomingCall = call;
			mRinging = true;
			// Queued at user-directed priority and cancellable by the player, so the owner's queue
			// decides when it runs.
			PushAnswerInteraction(OwnerSim);
			return true;
		}

		public void StopCall(PhoneCall call)
		{
			// Compared by reference; any other call leaves the phone untouched.
			if (mIncomingCall == call)
			{
				mIncomingCall = null;
				mRinging = false;
			}
		}

		public void CeaseRinging(PhoneCall call)
		{
			if (mIncomingCall == call)
			{
				// Only the ringing flag drops; the call stays held, so the line stays busy and
				// AnswerPhone can still pick it up.
				mRinging = false;
			}
		}

		public void SetHandsetInUse(bool inUse)
		{
			mHandsetInUse = inUse;
		}

		public void PushAnswerInteraction(Sim simToPushOn)
		{
			// Does nothing without a sim or a held call, the same call that AnswerPhone's Test
			// requires.
			if (simToPushOn != null && mIncomingCall != null)
			{
				simToPushOn.InteractionQueue.Add(AnswerPhone.Singleton.CreateInstance(this, simToPushOn, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
			}
		}

		public void PushReceiveTextInteraction(SimDescription caller, Sim callee, PhoneTextingAnimStates state, string balloonIcon, string tnsText, CallInvitationToNpcPartyCallback viewTextCB)
		{
			if (callee != null && !string.IsNullOrEmpty(tnsText))
			{
				// The sender shown is the caller's instantiated sim, or an invalid id when the
				// caller has none.
				callee.ShowTNSIfSelectable(tnsText, Sims3.UI.StyledNotification.NotificationStyle.kSimTalking, caller != null && caller.CreatedSim != null ? caller.CreatedSim.ObjectId : ObjectGuid.InvalidObjectGuid, callee.ObjectId);
			}
			// The callback runs whether or not a notification was shown.
			if (viewTextCB != null)
			{
				viewTextCB();
			}
		}

		public void AddGivenInventoryInteraction(InteractionDefinition interactionToAdd)
		{
			// Joins the inventory interactions added in OnStartup.
			AddInventoryInteraction(interactionToAdd);
		}

		public List<InteractionObjectPair> GetAllInteractionsForSelfInteraction(Sim s)
		{
			// Built fresh on each call with the five fixed calls; interactions added through
			// AddGivenInventoryInteraction are not in it.
			List<InteractionObjectPair> pairs = new List<InteractionObjectPair>();
			pairs.Add(new InteractionObjectPair(CallServices.Singleton, this));
			pairs.Add(new InteractionObjectPair(CallThrowParty.Singleton, this));
			pairs.Add(new InteractionObjectPair(CallAdoptPet.Singleton, this));
			pairs.Add(new InteractionObjectPair(CallPlanVacation.Singleton, this));
			pairs.Add(new InteractionObjectPair(CallEnrollInUniversity.Singleton, this));
			return pairs;
		}

		public InteractionObjectPair GetCheckSocialStatusInteraction()
		{
			// No check-social-status call is offered.
			return null;
		}

		/// <summary>
		/// Same effect as SetRingtone: the key is only stored.
		/// </summary>
		public void SetRingtoneWithoutAudio(uint key)
		{
			mRingtone = key;
		}

		public void SetRingtone(uint key)
		{
			mRingtone = key;
		}

		public uint GetRingtone()
		{
			return mRingtone;
		}

		public InteractionDefinition GetCallThrowPartySingleton()
		{
			// The same definition OnStartup adds, so callers get the phone's own menu entry.
			return CallThrowParty.Singleton;
		}

		// Calls this phone doesn't place.
		public InteractionDefinition GetCallProtectorSingleton() { return null; }
		public InteractionDefinition GetCallPoliceSingleton() { return null; }
		public InteractionDefinition GetCallHandyManSingleton() { return null; }
		public InteractionDefinition GetCallChatFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetCallInviteToLotFromRelationPanelDefintion(SimDescription simToCall) { return null; }
		public InteractionDefinition GetCallAskOutOnDateFromRelationPanelDefintion(SimDescription simToCall) { return null; }
		public InteractionDefinition GetCallInviteOverFromRelationPanelDefinition(IMiniSimDescription simToCall, bool tryStartGroupOnArrival) { return null; }
		public InteractionDefinition GetCallInviteOverOpportunityFromRelationPanelDefinition(IMiniSimDescription simToCall, bool tryStartGroupOnArrival) { return null; }
		public InteractionDefinition GetCallTurnInOpportunityFromRelationPanelDefinition(IMiniSimDescription simToCall, Sims3.Gameplay.Opportunities.Opportunity opp) { return null; }
		public InteractionDefinition GetCallInviteHouseholdOverFromRelationshipPanelDefiniton(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetCallBringPetOverFromRelationshipPanelDefinition(IMiniSimDescription petToBring) { return null; }
		public InteractionDefinition GetCallInviteOverForeignVisitorsFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetCallInviteToAttendGraduationFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetSendChatTextFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetSendInsultTextFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetSendPictureTextFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetSendSecretAdmirerTextFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetSendBreakUpTextFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetSendWooHootyTextFromRelationPanelDefinition(IMiniSimDescription simToCall) { return null; }
		public InteractionDefinition GetCallCallInviteOverForeignVisitorsToGraduationDefinition() { return null; }
		public InteractionDefinition GetCallGenericSingleton() { return null; }
		public InteractionDefinition GetCallBandToLocation() { return null; }
		public InteractionDefinition GetRemoveFromBoardingSchool(SimDescription student) { return null; }
		public InteractionDefinition GetCallPrank(SimDescription simToPrank) { return null; }

		/// <summary>
		/// The owner picks up the ringing call, answers it, gives the caller's query its response and, for a chat, talks
		/// before hanging up.
		/// </summary>
		public sealed class AnswerPhone : Interaction<Sim, PhoneCell>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, PhoneCell, AnswerPhone>
			{
				protected override string GetInteractionName(Sim actor, PhoneCell target, InteractionObjectPair iop)
				{
					// A call may give its own answer label; a null label, or no call, falls back
					// to the localized "Answer".
					string name = target.IncomingCall != null ? target.IncomingCall.GetAnswerInteractionName() : null;
					return name ?? Localization.LocalizeString(sLocalizationKey + ":Answer");
				}

				protected override bool Test(Sim a, PhoneCell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Only the owner may answer, and only while a call is held.
					return target.IncomingCall != null && target.OwnerSim == a;
				}
			}

			protected override bool Run()
			{
				PhoneCall call = Target.IncomingCall;
				// If Pickup refuses, the call stays held and the handset is never marked in use.
				if (call == null || !call.Pickup())
				{
					return false;
				}
				// The handset is marked in use from here until after Hangup.
				Target.SetHandsetInUse(true);
				call.Answer();
				PhoneCall.AnswerType answer = call.GetAnswerType();
				// A query turns into a chat only when this actor's response is Chat; any other
				// answer type skips straight to hanging up.
				if (answer == PhoneCall.AnswerType.BeQueried && call.GetQueryResponse(Actor) == PhoneCall.QueryResponse.Chat)
				{
					answer = PhoneCall.AnswerType.Chat;
				}
				if (answer == PhoneCall.AnswerType.Chat)
				{
					call.OnChat(this);
				}
				// Every picked-up call is hung up, chat or not. This method never clears the held
				// call; only StopCall does that.
				call.Hangup();
				Target.SetHandsetInUse(false);
				// True once hung up, whatever the answer type was.
				return true;
			}
		}

		/// <summary>
		/// Opens the services window for the caller's home lot.
		/// </summary>
		public sealed class CallServices : ImmediateInteraction<Sim, PhoneCell>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : ImmediateInteractionDefinition<Sim, PhoneCell, CallServices>
			{
				protected override string GetInteractionName(Sim actor, PhoneCell target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(sLocalizationKey + ":CallServices");
				}

				protected override bool Test(Sim a, PhoneCell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// A home lot is needed because the window opens for it; autonomy never places
					// this call.
					return !isAutonomous && a.LotHome != null;
				}
			}

			protected override bool Run()
			{
				// Whatever the window's Show returns is the interaction's result.
				return ServicesModel.Show(Actor.LotHome, Actor.ObjectId);
			}
		}

		/// <summary>
		/// Adopts a pet from the adoption pools (PetAdoption.AdoptPet): the caller picks and names it, and the social
		/// worker brings it to the caller's home lot.
		/// </summary>
		public sealed class CallAdoptPet : ImmediateInteraction<Sim, PhoneCell>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : ImmediateInteractionDefinition<Sim, PhoneCell, CallAdoptPet>
			{
				protected override string GetInteractionName(Sim actor, PhoneCell target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(sLocalizationKey + ":CallAdoptPet");
				}

				protected override bool Test(Sim a, PhoneCell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Offered only while pets are available to adopt and none is already on the
					// way to this sim.
					return !isAutonomous && a.LotHome != null && PetAdoption.HasEnoughPetsToAdopt() && !PetAdoption.IsPetOnTheWay(a);
				}
			}

			protected override bool Run()
			{
				// The adoption's own result is the interaction's result.
				return PetAdoption.AdoptPet(Actor, Target);
			}
		}

		/// <summary>
		/// Throws a house party at the caller's home lot, the caller hosting, for the sims the caller knows, starting
		/// once the host has prepared and the guests have been asked over.
		/// </summary>
		public sealed class CallThrowParty : Interaction<Sim, PhoneCell>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, PhoneCell, CallThrowParty>
			{
				protected override string GetInteractionName(Sim actor, PhoneCell target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(sLocalizationKey + ":CallThrowParty");
				}

				protected override bool Test(Sim a, PhoneCell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// One party at a time: a sim already in a Party situation is not offered
					// another.
					return !isAutonomous && a.LotHome != null && a.SimDescription.TeenOrAbove && a.GetSituationOfType<Party>() == null;
				}
			}

			protected override bool Run()
			{
				List<SimDescription> guests = new List<SimDescription>();
				// Guests are everyone the host has a relationship with outside the household who
				// is human and teen or older; a host with no such relationships still throws a
				// party with no guests.
				foreach (Sims3.Gameplay.Socializing.Relationship relationship in Sims3.Gameplay.Socializing.Relationship.Get(Actor))
				{
					SimDescription other = relationship.GetOtherSimDescription(Actor.SimDescription);
					if (other != null && other.Household != Actor.Household && other.IsHuman && other.TeenOrAbove)
					{
						guests.Add(other);
					}
				}
				// Start time is now plus the preparation hours plus the invite lead hours; with 2
				// and 3, say, the party starts 5 sim hours from now.
				DateAndTime startTime = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, HouseParty.HousePartyParams.PreparationTime + HouseParty.HousePartyParams.HoursBeforePartyToInvite);
				// The new HouseParty is not kept here; formalwear is passed as its outfit
				// category.
				new HouseParty(Actor.LotHome, Actor, guests, OutfitCategories.Formalwear, startTime);
				// Returns true without checking whether the party began.
				return true;
			}
		}

		/// <summary>
		/// Plans a trip abroad in the trip planner; once it is planned the household sets out in the car right after the
		/// call.
		/// </summary>
		public sealed class CallPlanVacation : Interaction<Sim, PhoneCell>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, PhoneCell, CallPlanVacation>
			{
				protected override string GetInteractionName(Sim actor, PhoneCell target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(sLocalizationKey + ":CallPlanVacation");
				}

				protected override bool Test(Sim a, PhoneCell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The travel check may fill the greyed-out tooltip that explains why the call
					// is disabled.
					return !isAutonomous && TravelUtil.CanSimTriggerTravelToVacationWorld(a, ref greyedOutTooltipCallback);
				}
			}

			protected override bool Run()
			{
				TripPlannerDialog.Result trip;
				// Backing out of the planner returns false and starts no travel.
				if (!TravelUtil.ShowTravelToVacationWorldDialog(Actor, out trip))
				{
					return false;
				}
				TravelUtil.TriggerTravelToVacationWorld(Actor, trip);
				return true;
			}
		}

		/// <summary>
		/// Enrolls in university in the enrollment dialog (AcademicCareer.EnrollInAcademicCareer); the students chosen set out
		/// for the university world right after the call, the tuition paid as they leave.
		/// </summary>
		public sealed class CallEnrollInUniversity : Interaction<Sim, PhoneCell>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			private sealed class Definition : InteractionDefinition<Sim, PhoneCell, CallEnrollInUniversity>
			{
				protected override string GetInteractionName(Sim actor, PhoneCell target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString(sLocalizationKey + ":CallEnrollInUniversity");
				}

				protected override bool Test(Sim a, PhoneCell target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !isAutonomous && TravelUtil.CanSimTriggerTravelToUniversityWorld(a, ref greyedOutTooltipCallback);
				}
			}

			protected override bool Run()
			{
				List<SimDescription> students;
				int tuitionCost;
				// Enrollment fills in the students and the tuition; when it returns false, neither
				// is used.
				if (!AcademicCareer.EnrollInAcademicCareer(Actor, out students, out tuitionCost))
				{
					return false;
				}
				// The tuition is passed to the travel trigger together with the students.
				TravelUtil.TriggerTravelToUniversityWorld(students, tuitionCost);
				return true;
			}
		}
	}
}
