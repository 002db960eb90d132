/*
 * Turns game events into player-facing story feedback. Initialize subscribes one handler per event
 * type with EventTracker. Each handler filters its event, then reports news, adds gossip, or
 * places a phone call to the active household. A call is a NotificationPhoneCall; when it is
 * answered or missed, it shows a localized notification built by DisplayNotificationTNS from keys
 * under a shared localization root. Calls and party requests depend on the
 * HasSignificantRelationship overloads, which look for a friendly, romantic, ex or enemy long-term
 * relationship. StaticInitialize creates the single instance held in sNotifications, and
 * StaticShutdown removes that instance's listeners, so the two calls are used as a pair.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.UI;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Autonomy = Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.StoryProgression
{
	/// <summary>
	/// Every handler returns ListenerAction.Keep, so each subscription lasts until Shutdown removes
	/// it rather than ending after its first event.
	/// </summary>
	internal class Notifications
	{
		/// <summary>
		/// Prefixed to every key passed through the LocalizeString helpers, so callers give short
		/// keys; "SimGettingOld:TNS" resolves to "Gameplay/Notifications/SimGettingOld:TNS".
		/// </summary>
		const string kLocalizationRoot = "Gameplay/Notifications/";
		/// <summary>
		/// The instance StaticInitialize creates; null before the first call and after
		/// StaticShutdown.
		/// </summary>
		static Notifications sNotifications;

		/// <summary>
		/// Phone call to a household that shows one of two notification keys about a subject
		/// household, a subject sim, or both, depending on whether the player answers or misses it.
		/// </summary>
		private class NotificationPhoneCall : HouseholdPhoneCall
		{
			string mAnsweredKey;
			string mMissedKey;
			Household mSubjectHousehold;
			IMiniSimDescription mSubjectSimDescription;


			private NotificationPhoneCall()
			{
			}

			/// <summary>
			/// Either subject may be null; DisplayNotificationTNS then leaves that argument out of
			/// the localized text.
			/// </summary>
			public NotificationPhoneCall(Household targetHousehold, string answeredKey, string missedKey, Household subjectHousehold, IMiniSimDescription subjectSimDescription) : base(targetHousehold)
			{
				mAnsweredKey = answeredKey;
				mMissedKey = missedKey;
				mSubjectHousehold = subjectHousehold;
				mSubjectSimDescription = subjectSimDescription;
			}

			public override PhoneCall.AnswerType GetAnswerType()
			{
				return PhoneCall.AnswerType.Chat;
			}

			/// <summary>
			/// Answered calls show their key in the system-message style; a null answered key means
			/// answering shows nothing.
			/// </summary>
			protected override void OnAnswered()
			{
				if (mAnsweredKey != null)
				{
					Notifications.DisplayNotificationTNS(mAnsweredKey, mSubjectHousehold, mSubjectSimDescription, StyledNotification.NotificationStyle.kSystemMessage);
				}
			}

			/// <summary>
			/// Missed calls show their key in the positive game-message style. SimMovedAway and
			/// FamilyMovedOutOfHouse pass a null missed key, so an unanswered call of those kinds
			/// shows nothing.
			/// </summary>
			protected override void OnMissed()
			{
				if (mMissedKey != null)
				{
					Notifications.DisplayNotificationTNS(mMissedKey, mSubjectHousehold, mSubjectSimDescription, StyledNotification.NotificationStyle.kGameMessagePositive);
				}
			}
		}


		/// <summary>
		/// Every subscription made in Initialize, kept so Shutdown can remove exactly those
		/// listeners.
		/// </summary>
		private List<EventListener> mEventListeners = new List<EventListener>();

		/// <summary>
		/// Passed to PhoneService.PlaceCall as the ring time for every call placed by
		/// PlaceNotificationCall.
		/// </summary>
		[Tunable, TunableComment("The number of minutes a notification phone call rings before timing out")]
		static float kDefaultPhoneCallTimeoutInMinutes = 30.0f;

		public Notifications()
		{
		}

		/// <summary>
		/// Both overloads prepend kLocalizationRoot; the isFemale overload lets the localized text
		/// choose gendered wording.
		/// </summary>
		private static string LocalizeString(string key, params object[] parameters)
		{
			return Localization.LocalizeString(kLocalizationRoot + key, parameters);
		}

		private static string LocalizeString(bool isFemale, string key, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, kLocalizationRoot + key, parameters);
		}

		/// <summary>
		/// Creates the instance and subscribes its listeners; StaticShutdown undoes both.
		/// </summary>
		public static void StaticInitialize()
		{
			sNotifications = new Notifications();
			sNotifications.Initialize();
		}

		public static void StaticShutdown()
		{
			// The null check means a shutdown before initialization, or a second shutdown, has no
			// effect.
			if (sNotifications != null)
			{
				sNotifications.Shutdown();
			}

			sNotifications = null;
		}

		private void Initialize()
		{
			// In edit-in-game mode no listeners are registered, so the list stays empty and none
			// of these handlers ever run.
			if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
			{
				return;
			}

			// One listener per event type. kEventCareerPromotion is registered twice below, so a
			// single promotion runs both OnEventCareerPromotion and OnPromotion.
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kSimGettingOld, new ProcessEventDelegate(OnSimGettingOld)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kSimDied, new ProcessEventDelegate(OnSimDied)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kMiniSimDied, new ProcessEventDelegate(OnMiniSimDied)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kSimMovedAwayFromTown, new ProcessEventDelegate(OnSimMovedAwayFromTown)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kFamilyMovedToTown, new ProcessEventDelegate(OnFamilyMovedToTown)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kFamilyMovedAwayFromTown, new ProcessEventDelegate(OnFamilyMovedAwayFromTown)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kFamilyMovedInToNewHouse, new ProcessEventDelegate(OnFamilyMovedInToNewHouse)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kFamilyMovedOutOfHouse, new ProcessEventDelegate(OnFamilyMovedOutOfHouse)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kNewBaby, new ProcessEventDelegate(OnNewBaby)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kMarriage, new ProcessEventDelegate(OnMarriage)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kEventCareerPromotion, new ProcessEventDelegate(OnEventCareerPromotion)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kCareerFired, new ProcessEventDelegate(OnEventCareerFired)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kNewBabySingle, new ProcessEventDelegate(OnNewBabySingle)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kNewBabyTwins, new ProcessEventDelegate(OnNewBabyTwins)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kNewBabyTriplets, new ProcessEventDelegate(OnNewBabyTriplets)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kAdoptedChild, new ProcessEventDelegate(OnAdoptedChild)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kLowFamilyFunds, new ProcessEventDelegate(OnLowFamilyFunds)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kHighFamilyFunds, new ProcessEventDelegate(OnHighFamilyFunds)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kCareerRetired, new ProcessEventDelegate(OnRetired)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kCareerNewJob, new ProcessEventDelegate(OnNewJob)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kEventCareerPromotion, new ProcessEventDelegate(OnPromotion)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kFlirting, new ProcessEventDelegate(OnFlirting)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kInsulting, new ProcessEventDelegate(OnInsulting)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kFighting, new ProcessEventDelegate(OnFighting)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kCaughtCheatingOnPartner, new ProcessEventDelegate(OnCheating)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kEngaged, new ProcessEventDelegate(OnEngaged)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kSplitUp, new ProcessEventDelegate(OnSplitUp)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kBecameEnemies, new ProcessEventDelegate(OnBecameEnemies)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kBladderFailure, new ProcessEventDelegate(OnBladderFailure)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kWasRobbed, new ProcessEventDelegate(OnWasRobbed)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kWasInvolvedInAFire, new ProcessEventDelegate(OnWasInvolvedInAFire)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kHousePartySoon, new ProcessEventDelegate(OnHousePartySoon)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kOffLotPartySoon, new ProcessEventDelegate(OnOffLotPartySoon)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kMarriageOnTheRocks, new ProcessEventDelegate(OnMarriageOnTheRocks)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kHotSpotSelected, new ProcessEventDelegate(OnHotSpotSelected)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kHighlyVisibleVirtuousRomance, new ProcessEventDelegate(OnHighVisibleVirtuousRomance)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kMultipleVisibleRomances, new ProcessEventDelegate(OnMultipleVisibleRomances)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kAcquiredRepuation, new ProcessEventDelegate(OnAcquiredReputation)));
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kEquestrianCompetition, new ProcessEventDelegate(OnEquestrianCompetitionWon)));
		}

		private void Shutdown()
		{
			// Removes each listener from EventTracker, then clears the list so a later Shutdown
			// has nothing left to remove.
			foreach (EventListener listener in mEventListeners)
			{
				EventTracker.RemoveListener(listener);
			}

			mEventListeners.Clear();
		}

		/// <summary>
		/// Builds the text from the key plus whichever subjects are present. With both, the sim is
		/// the first parameter and the household name the second; with only one, that one is the
		/// sole parameter; with neither, the key is localized bare. A given sim's IsFemale flag
		/// selects the gendered form.
		/// </summary>
		private static void DisplayNotificationTNS(string key, Household household, IMiniSimDescription sim, StyledNotification.NotificationStyle notificationStyle)
		{
			string notificationString;

			if (household != null)
			{
				if (sim != null)
				{
					notificationString = LocalizeString(sim.IsFemale, key, sim, household.Name);
				}
				else
				{
					notificationString = LocalizeString(key, household.Name);
				}
			}
			else
			{
				if (sim != null)
				{
					notificationString = LocalizeString(sim.IsFemale, key, sim);
				}
				else
				{
					notificationString = LocalizeString(key);
				}
			}

			StyledNotification.Format notificationFormat = new StyledNotification.Format(notificationString, notificationStyle);
			StyledNotification.Show(notificationFormat);
		}


		/// <summary>
		/// The call always goes to the active actor's household; the subject household and sim only
		/// feed the text shown on answer or miss.
		/// </summary>
		private static void PlaceNotificationCall(Household subjectHousehold, IMiniSimDescription subjectSimDescription, string answerKey, string missedKey)
		{
			NotificationPhoneCall phoneCall = new NotificationPhoneCall(Sim.ActiveActor.Household, answerKey, missedKey, subjectHousehold, subjectSimDescription);
			PhoneService.PlaceCall(phoneCall, kDefaultPhoneCallTimeoutInMinutes);
		}

		/// <summary>
		/// Picks a random household member that currently has an instantiated Sim and passes its
		/// description to the host-description overload; a household with no instantiated members
		/// does nothing.
		/// </summary>
		private void ThrowParty(Household household, OutfitCategories clothingType, HouseParty.PartyInvitationKeys invitationKeys)
		{
			List<Sim> househasSims = new List<Sim>();
			foreach (SimDescription simDesc in household.SimDescriptions)
			{
				if (simDesc.CreatedSim != null)
				{
					househasSims.Add(simDesc.CreatedSim);
				}
			}

			if (househasSims.Count > 0)
			{
				Sim hostSim = RandomUtil.GetRandomObjectFromList(househasSims);
				this.ThrowParty(hostSim.SimDescription, clothingType, invitationKeys);
			}
		}

		private void ThrowParty(SimDescription hostDescription, OutfitCategories clothingType, HouseParty.PartyInvitationKeys invitationKeys)
		{

		}

		/// <summary>
		/// Checks each human member of householdA, taken from AllSimDescriptions, for a
		/// relationship with simB that is friendly, romantic, ex or enemy. The loop keeps going
		/// after a match, so if simB is itself a member the result is false no matter what earlier
		/// members matched. A null argument gives false.
		/// </summary>
		public static bool HasSignificantRelationship(Household householdA, IMiniSimDescription simB)
		{
			bool hasSignificantRelationship = false;

			if (householdA != null && simB != null)
			{
				foreach (SimDescription simA in householdA.AllSimDescriptions)
				{
					// Example: with members A (a friend of simB) and then simB itself, A first
					// sets the flag, then reaching simB returns false.
					if (simA.SimDescriptionId == simB.SimDescriptionId)
						return false;

					if (simA.IsHuman)
					{
						// The relationship is read from simB's side, through simB's mini
						// relationship with the member.
						IMiniRelationship relationship = simB.GetMiniRelationship(simA);
						if (relationship != null)
						{
							// LTRData.Get turns the relationship's current level into flags; any
							// level without one of these four flags leaves the result unchanged.
							LTRData ltr = LTRData.Get(relationship.CurrentLTR);
							if (ltr.IsFriendly || ltr.IsRomantic || ltr.IsEx || ltr.IsEnemy)
							{
								hasSignificantRelationship = true;
							}
						}
					}
				}
			}

			return hasSignificantRelationship;
		}

		/// <summary>
		/// Same test over raw member ids. Ids that MiniSimDescription.Find cannot resolve are
		/// skipped, and this overload has no human-only filter.
		/// </summary>
		public static bool HasSignificantRelationship(List<ulong> householdMemberIDs, IMiniSimDescription simB)
		{
			bool hasSignificantRelationship = false;

			if (householdMemberIDs != null && simB != null)
			{
				foreach (ulong memberID in householdMemberIDs)
				{
					IMiniSimDescription simA = MiniSimDescription.Find(memberID);
					if (simA != null)
					{
						if (simA.SimDescriptionId == simB.SimDescriptionId)
							return false;

						IMiniRelationship relationship = simB.GetMiniRelationship(simA);
						if (relationship != null)
						{
							LTRData ltr = LTRData.Get(relationship.CurrentLTR);
							if (ltr.IsFriendly || ltr.IsRomantic || ltr.IsEx || ltr.IsEnemy)
							{
								hasSignificantRelationship = true;
							}
						}
					}
				}
			}

			return hasSignificantRelationship;
		}

		/// <summary>
		/// True as soon as any member of householdB passes the sim-versus-household test against
		/// householdA; the same household, or a null one, gives false.
		/// </summary>
		public static bool HasSignificantRelationship(Household householdA, Household householdB)
		{
			if (householdA != null && householdB != null && householdA != householdB)
			{
				foreach (SimDescription simB in householdB.SimDescriptions)
				{
					if (HasSignificantRelationship(householdA, simB))
					{
						return true;
					}
				}
			}

			return false;
		}

		#region Event Listeners

		/// <summary>
		/// Calls the active household about an aging sim it has a significant relationship with;
		/// the subject household is null, so the text carries only the sim.
		/// </summary>
		private ListenerAction OnSimGettingOld(Event e)
		{
			MiniSimDescriptionEvent descriptionEvent = e as MiniSimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.MiniSimDescription != null)
			{
				IMiniSimDescription simDescription = descriptionEvent.MiniSimDescription;

				if (HasSignificantRelationship(Household.ActiveHousehold, simDescription))
				{
					PlaceNotificationCall(null, simDescription, "SimGettingOld:PhoneCall", "SimGettingOld:TNS");
				}
			}

			return ListenerAction.Keep;
		}

		#region OnSomeoneDied

		/// <summary>
		/// Handles deaths of sims known only as mini descriptions; unlike OnSimDied, it places only
		/// the phone call, with no news or gossip.
		/// </summary>
		private ListenerAction OnMiniSimDied(Event e)
		{
			MiniSimDescriptionEvent descriptionEvent = e as MiniSimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.MiniSimDescription != null)
			{
				MiniSimDescription miniSimDescription = descriptionEvent.MiniSimDescription as MiniSimDescription;
				if (miniSimDescription != null)
				{
					string deathType;
					// Maps the death style to a key suffix; Drown, for example, gives
					// "SimDied:Drown". Any unlisted style returns early, so no call is placed.
					switch (miniSimDescription.mDeathStyle)
					{
						case SimDescription.DeathType.Burn:
							deathType = "Burn";
							break;
						case SimDescription.DeathType.Drown:
							deathType = "Drown";
							break;
						case SimDescription.DeathType.Electrocution:
							deathType = "Electrocution";
							break;
						case SimDescription.DeathType.OldAge:
							deathType = "OldAge";
							break;
						case SimDescription.DeathType.Starve:
							deathType = "Starve";
							break;
						case SimDescription.DeathType.Meteor:
							deathType = "Meteor";
							break;
						case SimDescription.DeathType.HauntingCurse:
							deathType = "HauntingCurse";
							break;
						case SimDescription.DeathType.Transmuted:
							deathType = "Transmuted";
							break;
						case SimDescription.DeathType.JellyBeanDeath:
							deathType = "JellyBeanDeath";
							break;
						case SimDescription.DeathType.Ranting:
							deathType = "Ranting";
							break;
						case SimDescription.DeathType.Shark:
							deathType = "Shark";
							break;
                        case SimDescription.DeathType.ScubaDrown:
                            deathType = "ScubaDrown";
                            break;
						case SimDescription.DeathType.MermaidDehydrated:
							deathType = "MermaidDehydrated";
							break;
						default:
							return ListenerAction.Keep;
					} // end switch

					// The same key serves the answered and the missed case, so the player sees the
					// same text either way, differing only in notification style.
					string notificationKey = "SimDied:" + deathType;

					if (HasSignificantRelationship(Household.ActiveHousehold, miniSimDescription))
					{
						PlaceNotificationCall(null, miniSimDescription, notificationKey, notificationKey);
					}
				}
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Full-sim version of the death handler. Besides the call, it reports news under "Death"
		/// plus the suffix and adds death gossip, but only for listed death styles, because the
		/// default case returns first.
		/// </summary>
		private ListenerAction OnSimDied(Event e)
		{
			SimDescriptionEvent descriptionEvent = e as SimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.SimDescription != null)
			{
				SimDescription simDescription = descriptionEvent.SimDescription;

				string deathType;
				switch (simDescription.DeathStyle)
				{
					case SimDescription.DeathType.Burn:
						deathType = "Burn";
						break;
					case SimDescription.DeathType.Drown:
						deathType = "Drown";
						break;
					case SimDescription.DeathType.Electrocution:
						deathType = "Electrocution";
						break;
					case SimDescription.DeathType.OldAge:
						deathType = "OldAge";
						break;
					case SimDescription.DeathType.Starve:
						deathType = "Starve";
						break;
					case SimDescription.DeathType.Meteor:
						deathType = "Meteor";
						break;
					case SimDescription.DeathType.HauntingCurse:
						deathType = "HauntingCurse";
						break;
					case SimDescription.DeathType.Transmuted:
						deathType = "Transmuted";
						break;
					case SimDescription.DeathType.JellyBeanDeath:
						deathType = "JellyBeanDeath";
						break;
					case SimDescription.DeathType.Ranting:
						deathType = "Ranting";
						break;
					case SimDescription.DeathType.Shark:
						deathType = "Shark";
						break;
                    case SimDescription.DeathType.ScubaDrown:
                        deathType = "ScubaDrown";
                        break;
					case SimDescription.DeathType.MermaidDehydrated:
						deathType = "MermaidDehydrated";
						break;
					default:
						return ListenerAction.Keep;
				} // end switch

				string notificationKey = "SimDied:" + deathType;

				if (HasSignificantRelationship(Household.ActiveHousehold, simDescription))
				{
					// Unlike the mini-sim handler, this passes the dead sim's household, so its
					// name becomes the second text parameter.
					PlaceNotificationCall(simDescription.Household, simDescription, notificationKey, notificationKey);
				}

				// News and gossip happen whether or not the active household is related; only the
				// call depends on the relationship.
				News.ReportNews("Death" + deathType, descriptionEvent);
				Gossip.AddGossip(GossipType.Death, simDescription);
			}

			return ListenerAction.Keep;
		}

		#endregion

		/// <summary>
		/// The call has no missed key, so nothing appears if nobody answers; news and gossip are
		/// reported either way.
		/// </summary>
		private ListenerAction OnSimMovedAwayFromTown(Event e)
		{
			SimDescriptionEvent descriptionEvent = e as SimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.SimDescription != null)
			{
				SimDescription simDescription = descriptionEvent.SimDescription;

				if (HasSignificantRelationship(Household.ActiveHousehold, simDescription))
				{
					PlaceNotificationCall(simDescription.Household, simDescription, "SimMovedAway:PhoneCall", null);
				}

				News.ReportNews("SimMovedAwayFromTown", descriptionEvent);
				Gossip.AddGossip(GossipType.MovedAway, simDescription);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// News is reported first. Gossip then names one random instantiated Sim from the arriving
		/// household and is skipped when none is instantiated.
		/// </summary>
		private ListenerAction OnFamilyMovedToTown(Event e)
		{
			HouseholdUpdateEvent householdEvent = e as HouseholdUpdateEvent;

			if (householdEvent != null)
			{
                News.ReportNews("FamilyMovedToTown", householdEvent);

                if (householdEvent.Household.Sims.Count > 0)
                {
                    Sim randomSim = RandomUtil.GetRandomObjectFromList(householdEvent.Household.Sims);
                    Gossip.AddGossip(GossipType.MovedIn, randomSim.SimDescription);
                }
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Compares whole households: a call goes out if any member of the departing household is
		/// significant to the active one.
		/// </summary>
		private ListenerAction OnFamilyMovedAwayFromTown(Event e)
		{
			HouseholdUpdateEvent householdEvent = e as HouseholdUpdateEvent;

			if (householdEvent != null && householdEvent.Household != null)
			{
				if (HasSignificantRelationship(Household.ActiveHousehold, householdEvent.Household))
				{
					PlaceNotificationCall(householdEvent.Household, null, "FamilyMovedAway:PhoneCall", "FamilyMovedAway:TNS");
				}

				News.ReportNews("FamilyMovedAwayFromTown", householdEvent);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// The party invitation keys here carry the full localization path, unlike the short keys
		/// given to PlaceNotificationCall.
		/// </summary>
		private ListenerAction OnFamilyMovedInToNewHouse(Event e)
		{
			HouseholdUpdateEvent householdEvent = e as HouseholdUpdateEvent;

			if (householdEvent != null && householdEvent.Household != null)
			{
				if (!householdEvent.Household.IsActive) // don't throw a party for the active household
				{
					this.ThrowParty(householdEvent.Household, OutfitCategories.Formal,
						new HouseParty.PartyInvitationKeys("Gameplay/Notifications/HouseholdMovedToHouse:PartyInvitation",
						"Gameplay/Notifications/HouseholdMovedToHouse:PartyAccept", "Gameplay/Notifications/HouseholdMovedToHouse:PartyReject"));
				}

				News.ReportNews("FamilyMovedInToNewHouse", householdEvent);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Uses the same answered key as a move out of town but no missed key, so an unanswered
		/// call shows nothing.
		/// </summary>
		private ListenerAction OnFamilyMovedOutOfHouse(Event e)
		{
			HouseholdUpdateEvent householdEvent = e as HouseholdUpdateEvent;

			if (householdEvent != null)
			{
				if (HasSignificantRelationship(Household.ActiveHousehold, householdEvent.Household))
				{
					PlaceNotificationCall(householdEvent.Household, null, "FamilyMovedAway:PhoneCall", null);
				}

				News.ReportNews("FamilyMovedOutOfHouse", householdEvent);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// The party depends on the baby's household being significant to the active household;
		/// news and birth gossip are added in every case.
		/// </summary>
		private ListenerAction OnNewBaby(Event e)
		{
			SimDescriptionEvent descriptionEvent = e as SimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.SimDescription != null)
			{
				SimDescription simDescription = descriptionEvent.SimDescription;

				if (HasSignificantRelationship(Household.ActiveHousehold, simDescription.Household))
				{
					this.ThrowParty(simDescription, OutfitCategories.Formal,
						new HouseParty.PartyInvitationKeys("Gameplay/Notifications/NewBaby:PartyInvitation", 
						"Gameplay/Notifications/NewBaby:PartyAccept", "Gameplay/Notifications/NewBaby:PartyReject"));
				}

				News.ReportNews("NewBaby", descriptionEvent);
				Gossip.AddGossip(GossipType.BirthBaby, simDescription);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Adds gossip only; the single, twin and triplet handlers differ just in the GossipType
		/// they pass.
		/// </summary>
		private ListenerAction OnNewBabySingle(Event e)
		{
			SimDescriptionEvent descriptionEvent = e as SimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.SimDescription != null)
			{
				SimDescription simDescription = descriptionEvent.SimDescription;
				Gossip.AddGossip(GossipType.BirthMommy, simDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnNewBabyTwins(Event e)
		{
			SimDescriptionEvent descriptionEvent = e as SimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.SimDescription != null)
			{
				SimDescription simDescription = descriptionEvent.SimDescription;
				Gossip.AddGossip(GossipType.Twins, simDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnNewBabyTriplets(Event e)
		{
			SimDescriptionEvent descriptionEvent = e as SimDescriptionEvent;

			if (descriptionEvent != null && descriptionEvent.SimDescription != null)
			{
				SimDescription simDescription = descriptionEvent.SimDescription;
				Gossip.AddGossip(GossipType.Triplets, simDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnMarriage(Event e)
		{
			// A marriage event arrives for each spouse. With spouse ids 7 and 12, only the event
			// for 7 passes the id comparison below, so the party request and the news happen once.
			SimDescriptionEvent descriptionEvent = e as SimDescriptionEvent;

			// Make sure we only pass Sim A and notify about this once.
			if (descriptionEvent != null && descriptionEvent.SimDescription != null &&
				descriptionEvent.SimDescription.Partner != null &&
				descriptionEvent.SimDescription.SimDescriptionId < descriptionEvent.SimDescription.Partner.SimDescriptionId)
			{
				if (HasSignificantRelationship(Household.ActiveHousehold, descriptionEvent.SimDescription.Household))
				{
					this.ThrowParty(descriptionEvent.SimDescription, OutfitCategories.Sleepwear,
						new HouseParty.PartyInvitationKeys("Gameplay/Notifications/Marriage:PartyInvitation", 
						"Gameplay/Notifications/Marriage:PartyAccept", "Gameplay/Notifications/Marriage:PartyReject"));
				}

				News.ReportNews("Marriage", descriptionEvent);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnEquestrianCompetitionWon(Event e)
		{
			EquestrianCompetitionEvent equestrianEvent = e as EquestrianCompetitionEvent;

			if (equestrianEvent != null)
			{
				News.ReportNews("EquestrianStory", equestrianEvent);
			}

			return ListenerAction.Keep;
		}
		/// <summary>
		/// Adds promotion gossip first. The party then depends on the relationship check, and the
		/// news on reaching a high final level.
		/// </summary>
		private ListenerAction OnEventCareerPromotion(Event e)
		{
			CareerEvent careerEvent = e as CareerEvent;

			if (careerEvent != null && careerEvent.SimDescription != null)
			{
				Gossip.AddGossip(GossipType.GettingPromoted, careerEvent.SimDescription);

                Occupation career = careerEvent.SimDescription.CareerManager.Occupation;

				// Counts only the top level of a career with more than five levels: a final level
				// of 10 qualifies, a final level of 5 does not.
				bool isNewHighPosition = career.IsFinalLevel && career.Level > 5;

				if (HasSignificantRelationship(Household.ActiveHousehold, careerEvent.SimDescription))
				{
                    // ProSports is tested first, so a pro athlete gets Career even at a high
                    // position; otherwise a high position gets Sleepwear and every other case
                    // Formal.
                    OutfitCategories party_outfit = OutfitCategories.Formal;
                    if (career is ProSports)
                    {
                        party_outfit = OutfitCategories.Career;
                    }
                    else if (isNewHighPosition)
                    {
                        party_outfit = OutfitCategories.Sleepwear;
                    }
					this.ThrowParty(careerEvent.SimDescription, party_outfit,
						new HouseParty.PartyInvitationKeys("Gameplay/Notifications/Promotion:PartyInvitation", 
						"Gameplay/Notifications/Promotion:PartyAccept", "Gameplay/Notifications/Promotion:PartyReject"));
				}

				// News goes out only for high positions, whether or not the active household is
				// related.
				if (isNewHighPosition)
				{
					News.ReportNews("Promotion", careerEvent);
				}
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnEventCareerFired(Event e)
		{
			CareerEvent careerEvent = e as CareerEvent;
			if (careerEvent != null && careerEvent.SimDescription != null)
			{
				Gossip.AddGossip(GossipType.GettingFired, careerEvent.SimDescription);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Takes the sim from the event's actor rather than from a CareerEvent.
		/// </summary>
		private ListenerAction OnNewJob(Event e)
		{
			Sim sim = e.Actor as Sim;

			if (sim != null)
			{
                Gossip.AddGossip(GossipType.NewJob, sim.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnPromotion(Event e)
		{
			CareerEvent careerEvent = e as CareerEvent;

			if (careerEvent != null && careerEvent.SimDescription != null)
			{
				Gossip.AddGossip(GossipType.GettingPromoted, careerEvent.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnRetired(Event e)
		{
			CareerEvent careerEvent = e as CareerEvent;

			if (careerEvent != null && careerEvent.SimDescription != null)
			{
				Gossip.AddGossip(GossipType.Retirement, careerEvent.SimDescription);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// This handler and the adoption, bladder, robbery, fire and party-soon handlers all take
		/// the sim from e.Actor and add gossip about that one sim.
		/// </summary>
		private ListenerAction OnLowFamilyFunds(Event e)
		{
			Sim sim = e.Actor as Sim;

			Gossip.AddGossip(GossipType.RanOutOfMoney, sim.SimDescription);

			return ListenerAction.Keep;
		}

		private ListenerAction OnHighFamilyFunds(Event e)
		{
			Sim sim = e.Actor as Sim;

			Gossip.AddGossip(GossipType.LotsOfMoney, sim.SimDescription);

			return ListenerAction.Keep;
		}

		private ListenerAction OnAdoptedChild(Event e)
		{
			Sim sim = e.Actor as Sim;

			Gossip.AddGossip(GossipType.Adoption, sim.SimDescription);

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Two-sim gossip handlers need both the actor and the target to be Sims; the actor is
		/// passed first and the target second, and any other event is ignored.
		/// </summary>
		private ListenerAction OnFlirting(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.Flirting, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnInsulting(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.Insulted, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnFighting(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;


			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.HadAFightWith, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnCheating(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.WasUnfaithful, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnEngaged(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.Engagement, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnSplitUp(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.SplitUp, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnBecameEnemies(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.BecameEnemies, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		private ListenerAction OnBladderFailure(Event e)
		{
			Sim sim = e.Actor as Sim;

			Gossip.AddGossip(GossipType.BladderFailure, sim.SimDescription);
			return ListenerAction.Keep;
		}

		private ListenerAction OnWasRobbed(Event e)
		{
			Sim sim = e.Actor as Sim;

            Gossip.AddGossip(GossipType.Burglar, sim.SimDescription);
			return ListenerAction.Keep;
		}

		private ListenerAction OnWasInvolvedInAFire(Event e)
		{
			Sim sim = e.Actor as Sim;
			Gossip.AddGossip(GossipType.Fire, sim.SimDescription);
			return ListenerAction.Keep;
		}

		private ListenerAction OnHousePartySoon(Event e)
		{
			Sim sim = e.Actor as Sim;
			Gossip.AddGossip(GossipType.HousePartySoon, sim.SimDescription);
			return ListenerAction.Keep;
		}

		private ListenerAction OnOffLotPartySoon(Event e)
		{
			Sim sim = e.Actor as Sim;
			Gossip.AddGossip(GossipType.OffLotPartySoon, sim.SimDescription);
			return ListenerAction.Keep;
		}

		private ListenerAction OnMarriageOnTheRocks(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
				Gossip.AddGossip(GossipType.MarriageOnTheRocks, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Publishes the raw event as news through ForcePublishNews and adds gossip with no sim
		/// attached.
		/// </summary>
		private ListenerAction OnHotSpotSelected(Event e)
		{
			News.ForcePublishNews("HotSpotVenueSelected", e);
			Gossip.AddGossip(GossipType.HotSpotSelected);

			return ListenerAction.Keep;
		}

		private static ListenerAction OnHighVisibleVirtuousRomance(Event e)
		{
			Sim SimJ = e.Actor as Sim;
			Sim SimK = e.TargetObject as Sim;

			if ((SimJ != null) && (SimK != null))
			{
                Gossip.AddGossip(GossipType.VisibleVirtuousRomance, SimJ.SimDescription, SimK.SimDescription);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Only the actor is used here; the event's target plays no part.
		/// </summary>
		private static ListenerAction OnMultipleVisibleRomances(Event e)
		{
			Sim SimJ = e.Actor as Sim;

			if (SimJ != null)
			{
                Gossip.AddGossip(GossipType.MultipleVisibleRomances, SimJ.SimDescription);
			}

			return ListenerAction.Keep;
		}

		/// <summary>
		/// Maps four reputations to matching gossip types; Casanova, for example, yields
		/// GossipType.Casanova. Any other reputation leaves GossipType.None and adds no gossip.
		/// </summary>
		private static ListenerAction OnAcquiredReputation(Event e)
		{
			ReputationEvent reputationEvent = e as ReputationEvent;

			if (reputationEvent != null)
			{
				SimDescription simDescription = reputationEvent.SimDescription;

				if (simDescription != null)
				{

					GossipType gossipType = GossipType.None;

					switch (reputationEvent.Repuation)
					{
						case Reputation.Slimeball:
                            gossipType = GossipType.Slimeball;
							break;

						case Reputation.Casanova:
                            gossipType = GossipType.Casanova;
							break;

						case Reputation.DonJuan:
                            gossipType = GossipType.DonJuan;
							break;

						case Reputation.EternallyFaithful:
                            gossipType = GossipType.EternallyFaithful;
							break;
					}

					if (gossipType != GossipType.None)
					{
						Gossip.AddGossip(gossipType, simDescription);
					}
				}
			}

			return ListenerAction.Keep;
		}

		#endregion
	}
}
