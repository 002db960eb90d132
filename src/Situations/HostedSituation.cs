/*
 * Runs an event that a host household holds on a lot for visiting Sims, and tracks who is hosting,
 * who is present and who has left. The constructor gives roles to the host and every other member
 * of the host's household, keeps the invited guest descriptions, and sets the earliest end time
 * from the start time. A departing guest moves from Guests into SimsWhoLeftParty, and into
 * SimsWhoLeftEarly if flagged, before the host's liking toward that guest is adjusted by the
 * guest's mood. CleanUp and the participant-removal hooks strip roles from the tracked Sims, and
 * losing the host exits the situation. Subclasses supply the party parameters, motives and phase
 * callbacks.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
	public abstract class HostedSituation : RootSituation
	{
		[Tunable]
		[TunableComment("After a Sim is told to leave, they're given a grace period to get off the lot, and are still considered in the current guest count. (hours). talk to PLee before changing this from being 2")]
		protected static float kTimeToLeaveHostedSituation = 2f;

		[TunableComment("The max number of times that a guest will try to get to the Lot where the Hosted Situation is occurring before giving up")]
		[Tunable]
		protected static int kMaxNumChancesToGetToLot = 4;

		[TunableComment("Min duration (in Sim hours) of a Hosted Situation (e.g. Party, Foreign Visitors Situation).")]
		[Tunable]
		private static float kMinHostedSituationDuration = 2f;

		[TunableComment("Penalty for Leaving a Hosted Situation early (e.g. not invited in, or left because in very bad negative mood).")]
		[Tunable]
		public static int kPenaltyForEarlyDeparture = -50;

		public Sim Host;

		public List<Sim> OtherHosts = new List<Sim>();

		public List<Sim> Guests = new List<Sim>();

		public List<Sim> SimsWhoLeftParty = new List<Sim>();

		public List<Sim> SimsWhoLeftEarly = new List<Sim>();

		protected List<SimDescription> GuestDescriptions;

		public readonly DateAndTime StartTime;

		public readonly DateAndTime EarliestPossibleEndTime;

		protected Dictionary<ObjectGuid, DateAndTime> mTimeForSimToLeave = new Dictionary<ObjectGuid, DateAndTime>();

		protected Dictionary<Sim, int> mNumRouteFailures = new Dictionary<Sim, int>();

		protected AlarmHandle mPulse;

		protected bool IsStarted;

		public bool SomeGuestsHaveArrived;

		/// <summary>
		/// Only the field initializers run here, so Host, GuestDescriptions and both readonly times
		/// keep their default values.
		/// </summary>
		public HostedSituation()
		{
		}

		public HostedSituation(Lot lot, Sim host, List<SimDescription> guests, DateAndTime startTime) : base(lot)
		{
			Host = host.AssignRole(this);
			GuestDescriptions = guests;
			// Every household member except Host itself, compared by reference, becomes an extra
			// host with its own role.
			foreach (Sim sim in Host.Household.Sims)
			{
				if (sim != Host)
				{
					OtherHosts.Add(sim.AssignRole(this));
				}
			}
			StartTime = startTime;
			// With the default of 2 hours, a situation starting at any time cannot end before two
			// Sim hours have passed.
			long ticks = SimClock.ConvertToTicks(kMinHostedSituationDuration, TimeUnit.Hours);
			EarliestPossibleEndTime = startTime + new DateAndTime(ticks);
		}

		public bool Started
		{
			get
			{
				return IsStarted;
			}
		}

		public abstract string LeavingMessage(Sim sim);

		public abstract PartyParams GetParams();

		public abstract CommodityKind PreparationMotive();

		public abstract CommodityKind BeAtHostedSituationMotive(Sim sim);

		public abstract CommodityKind HostMotive();

		public abstract void OnPreparation();

		public abstract void OnHappening();

		public abstract void OnOver();

		protected override void CleanUp()
		{
			// The repeating pulse is removed before roles are taken away from the tracked Sims.
			AlarmManager.RemoveAlarm(mPulse);
			foreach (Sim sim in Guests)
			{
				// Current and departed guests both drop their short-term desire to socialize with
				// Host, while other hosts only lose the role.
				sim.SocialComponent.RemoveShortTermDesireToSocializeWith(Host);
				sim.RemoveRole(this);
			}
			foreach (Sim sim2 in SimsWhoLeftParty)
			{
				sim2.SocialComponent.RemoveShortTermDesireToSocializeWith(Host);
				sim2.RemoveRole(this);
			}
			foreach (Sim sim3 in OtherHosts)
			{
				sim3.RemoveRole(this);
			}
			// Host can be null when the parameterless constructor was used.
			if (Host != null)
			{
				Host.RemoveRole(this);
			}
			base.CleanUp();
		}

		public override void OnParticipantHomeLotChanged(Sim participant)
		{
			OnParticipantRemoved(participant);
		}

		protected override void OnParticipantDeleted(Sim participant)
		{
			OnParticipantRemoved(participant);
		}

		/// <summary>
		/// Removing the host ends the whole situation. Any other Sim is taken out of each list that
		/// holds it, with one RemoveRole call per matching list, so a Sim that is in both
		/// SimsWhoLeftParty and SimsWhoLeftEarly gets RemoveRole twice.
		/// </summary>
		private void OnParticipantRemoved(Sim participant)
		{
			if (participant == Host)
			{
				Exit();
				return;
			}
			if (Guests.Contains(participant))
			{
				participant.RemoveRole(this);
				Guests.Remove(participant);
			}
			if (OtherHosts.Contains(participant))
			{
				participant.RemoveRole(this);
				OtherHosts.Remove(participant);
			}
			if (SimsWhoLeftParty.Contains(participant))
			{
				participant.RemoveRole(this);
				SimsWhoLeftParty.Remove(participant);
			}
			if (SimsWhoLeftEarly.Contains(participant))
			{
				participant.RemoveRole(this);
				SimsWhoLeftEarly.Remove(participant);
			}
		}

		public override void PostLoad()
		{
			base.PostLoad();
			// Loaded lists can hold null Sim references. Stepping the index back after RemoveAt
			// rechecks the slot that shifted down, so for [a, null, null, b] both nulls are
			// removed.
			for (int i = 0; i < Guests.Count; i++)
			{
				if (Guests[i] == null)
				{
					Guests.RemoveAt(i);
					i--;
				}
			}
			for (int j = 0; j < OtherHosts.Count; j++)
			{
				if (OtherHosts[j] == null)
				{
					OtherHosts.RemoveAt(j);
					j--;
				}
			}
			for (int k = 0; k < SimsWhoLeftParty.Count; k++)
			{
				if (SimsWhoLeftParty[k] == null)
				{
					SimsWhoLeftParty.RemoveAt(k);
					k--;
				}
			}
			for (int l = 0; l < SimsWhoLeftEarly.Count; l++)
			{
				if (SimsWhoLeftEarly[l] == null)
				{
					SimsWhoLeftEarly.RemoveAt(l);
					l--;
				}
			}
		}

		/// <summary>
		/// SimsWhoLeftEarly is filled before OnSimGoingHome runs, so GetSimHostedMood already sees
		/// the early departure when the liking change is computed.
		/// </summary>
		public virtual void RemoveGuest(Sim sim, bool bLeftEarly)
		{
			Guests.Remove(sim);
			SimsWhoLeftParty.Add(sim);
			if (bLeftEarly)
			{
				SimsWhoLeftEarly.Add(sim);
			}
			OnSimGoingHome(sim);
		}

		public virtual void OnSimGoingHome(Sim sim)
		{
			ApplyLikingChange(sim);
		}

		protected float ApplyLikingChange(Sim sim)
		{
			float likingChange = GetLikingChange(sim);
			Relationship relationship = Relationship.Get(Host, sim, true);
			relationship.LTR.UpdateLiking(likingChange);
			return likingChange;
		}

		/// <summary>
		/// For example, a guest with mood 30 who left early counts as 30 + (-50) = -20, which is
		/// then multiplied by the party's mood-to-liking ratio.
		/// </summary>
		protected virtual float GetLikingChange(Sim sim)
		{
			return GetSimHostedMood(sim) * GetParams().RatioOfMoodToLikingChangeWhenLeavingParty;
		}

		protected int GetSimHostedMood(Sim sim)
		{
			int num = sim.MoodManager.MoodValue;
			if (SimsWhoLeftEarly.Contains(sim))
			{
				num += kPenaltyForEarlyDeparture;
			}
			return num;
		}

		/// <summary>
		/// Starts from the host's own relationship and switches to any household member's
		/// relationship with higher Liking, so the result is the best-liked link between the
		/// household and simToCheck.
		/// </summary>
		public static Relationship GetRelationshipToHostedSituation(SimDescription hostSim, SimDescription simToCheck)
		{
			Relationship relationship = Relationship.Get(hostSim, simToCheck, true);
			foreach (SimDescription simDescription in hostSim.Household.SimDescriptions)
			{
				Relationship relationship2 = Relationship.Get(simDescription, simToCheck, true);
				if (relationship2 != null && relationship2.LTR.Liking > relationship.LTR.Liking)
				{
					relationship = relationship2;
				}
			}
			return relationship;
		}

		protected AlarmHandle AddPulseAlarm(Sim sim, AlarmTimerCallback callback, float pulseFrequencyInSimMinutes, string alarmName)
		{
			// The alarm first fires one Sim minute from now, then repeats every
			// pulseFrequencyInSimMinutes, and it persists across saves.
			return sim.AddAlarmRepeating(1f, TimeUnit.Minutes, callback, pulseFrequencyInSimMinutes, TimeUnit.Minutes, alarmName, AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// The list is host first, then other hosts, then current guests. Guests who have already
		/// left are not included.
		/// </summary>
		public List<Sim> AllParticipants()
		{
			List<Sim> list = new List<Sim>();
			list.Add(Host);
			list.AddRange(OtherHosts);
			list.AddRange(Guests);
			return list;
		}

		public List<SimDescription> InvitedGuests()
		{
			// Returns a copy, so callers cannot change the stored invitation list.
			return new List<SimDescription>(GuestDescriptions);
		}

		/// <summary>
		/// A situation matches only while the actor is still listed as a guest and stands on that
		/// situation's lot. If either lot is null, there is no match.
		/// </summary>
		public static HostedSituation GetHostedSituationIAmGuestAtCurrently(Sim actor)
		{
			foreach (Situation situation in actor.Autonomy.SituationComponent.Situations)
			{
				HostedSituation hostedSituation = situation as HostedSituation;
				if (hostedSituation != null && hostedSituation.Guests.Contains(actor))
				{
					Lot lot = hostedSituation.Lot;
					Lot lotCurrent = actor.LotCurrent;
					if (lot != null && lotCurrent != null && lot == lotCurrent)
					{
						return hostedSituation;
					}
				}
			}
			return null;
		}

		public static HostedSituation GetHostedSituationIAmLeaving(Sim actor)
		{
			foreach (Situation situation in actor.Autonomy.SituationComponent.Situations)
			{
				HostedSituation hostedSituation = situation as HostedSituation;
				if (hostedSituation != null && hostedSituation.SimsWhoLeftParty.Contains(actor))
				{
					Lot lot = hostedSituation.Lot;
					Lot lotCurrent = actor.LotCurrent;
					if (lot != null && lotCurrent != null && lot == lotCurrent)
					{
						return hostedSituation;
					}
				}
			}
			return null;
		}

		public void MakeGuestGoHome(Sim sim)
		{
			MakeGuestGoHome(sim, false);
		}

		public void MakeGuestGoHome(Sim sim, bool bLeftEarly)
		{
			// The Sim is told to go home first. RemoveGuest then updates the lists and applies the
			// liking change.
			Sim.MakeSimGoHome(sim, true);
			RemoveGuest(sim, bLeftEarly);
		}

		/// <summary>
		/// A null description is ignored. This only extends the invitation list and does not add
		/// anyone to Guests.
		/// </summary>
		public void InviteNewSim(SimDescription simDescription)
		{
			if (simDescription != null)
			{
				GuestDescriptions.Add(simDescription);
			}
		}
	}
}
