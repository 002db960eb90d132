/*
 * Extends a house party into a birthday party. At construction it collects host-household members
 * and guests who are due to age up, gives each a Birthday topic, and listens for age transitions.
 * Any host or guest who ages up while the listener is active is recorded. The party counts as a
 * special success if at least one such sim exists. Listeners are re-registered after load and
 * removed on cleanup.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Situations
{
	public class BirthdayParty : HouseParty
	{
		public BirthdayParty()
		{
		}

		public BirthdayParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
			: base(lot, host, guests, clothingStyle, startTime)
		{
			FindBirthdaySims();

			SetBirthdayTopic();

			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kSimAgeTransition, new ProcessEventDelegate(OnAgeTransition)));
		}

		/// <summary>
		/// Returns true when the actor is the host, a guest or another host of any BirthdayParty
		/// among its situations.
		/// </summary>
		public static bool IsInvolvedInParty(Sim actor)
		{
			foreach (Autonomy.Situation situation in actor.Autonomy.SituationComponent.Situations)
			{
				BirthdayParty party = situation as BirthdayParty;
				if (party != null)
				{
					if (party.Host == actor || party.Guests.Contains(actor) || party.OtherHosts.Contains(actor))
						return true;
				}
			}
			return false;
		}

		private void FindBirthdaySims()
		{
			foreach (Sim sim in Host.Household.Sims)
			{
				if (sim.SimDescription.IsDueToAgeUp())
					mBirthdaySims.Add(sim);
			}

			foreach (Sim sim in Guests)
			{
				if (sim.SimDescription.IsDueToAgeUp())
					mBirthdaySims.Add(sim);
			}
		}

		private void SetBirthdayTopic()
		{
			foreach (Sim sim in mBirthdaySims)
				ActiveTopic.AddToSim(sim, "Birthday");
		}

		/// <summary>
		/// Registrations are rebuilt from mEventListeners after load, skipping any listener already
		/// completed.
		/// </summary>
		public override void PostLoad()
		{
			base.PostLoad();
			foreach (EventListener listener in mEventListeners)
			{
				if (!listener.IsCompleted)
					EventTracker.AddListener(listener);
			}
		}

		/// <summary>
		/// The list is cleared after removal so that later cleanup or load steps find no stale
		/// listeners.
		/// </summary>
		protected override void CleanUp()
		{
			foreach (EventListener listener in mEventListeners)
			{
				EventTracker.RemoveListener(listener);
			}
			mEventListeners.Clear();
			base.CleanUp();
		}

		/// <summary>
		/// The outcome depends only on whether a participant aged up, not on the BirthdaySims
		/// gathered at construction.
		/// </summary>
		public override SpecialPartyOutcome GetSpecialPartyOutcome()
		{
			if (AgeTransitionOccuredAtParty)
				return SpecialPartyOutcome.kSpecialConditionsFulfilled;

			return SpecialPartyOutcome.kSpecialConditionsFailed;
		}

		public override void ShowSpecialFailureTNS()
		{
			string text = Localization.LocalizeString("Gameplay/Notifications/Party:BirthdayFailure", Host.SimDescription);
			StyledNotification.Format format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, Host.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
			StyledNotification.Show(format, "w_party");
		}

		private ListenerAction OnAgeTransition(Event e)
		{
			if (e.Actor is Sim)
			{
				Sim sim = e.Actor as Sim;
				// Only party participants count; the listener stays registered so every
				// participant who ages up is recorded.
				if (Guests.Contains(sim) || OtherHosts.Contains(sim) || Host == sim)
				{
					mSimsWhoAgedUp.Add(sim);
					return ListenerAction.Keep;
				}
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Becomes true once OnAgeTransition has recorded at least one participant.
		/// </summary>
		public bool AgeTransitionOccuredAtParty
		{
			get { return (mSimsWhoAgedUp.Count > 0); }
		}

		public bool DidSimAgeUpAtParty(Sim s)
		{
			return mSimsWhoAgedUp.Contains(s);
		}

		public ICollection<Sim> BirthdaySims
		{
			get { return mBirthdaySims; }
		}

		public override PartyParams GetParams()
		{
			return kBirthdayPartyParams;
		}

		[Tunable, TunableComment("Tunable party parameters")]
		private static PartyParams kBirthdayPartyParams = new PartyParams();

		/// <summary>
		/// Filled by OnAgeTransition while the party runs; mBirthdaySims is filled only at
		/// construction.
		/// </summary>
		private List<Sim> mSimsWhoAgedUp = new List<Sim>();
		private List<EventListener> mEventListeners = new List<EventListener>();
		private List<Sim> mBirthdaySims = new List<Sim>();
	}
}
