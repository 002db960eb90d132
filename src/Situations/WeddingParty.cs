/*
 * Runs a house party that is meant to host a wedding. The constructor finds each engaged member of
 * the host's household who can marry their partner, and gives the host couple a wedding-day buff
 * now or by day alarm. It also registers a marriage listener. OnMarriage sets
 * WeddingOccuredAtParty when a party member or their partner marries, and that flag decides the
 * special outcome. CleanUp turns a wedding-day buff into a missed-wedding buff for candidates
 * still unmarried, grants paid time off once, exits the host's wedding ceremonies and unregisters
 * the listeners.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Situations
{
	public class WeddingParty : HouseParty
	{
		/// <summary>
		/// Shared party settings that GetParams hands back for every wedding party.
		/// </summary>
		[Tunable]
		[TunableComment("Tunable party parameters")]
		private static PartyParams kWeddingPartyParams = new PartyParams();

		private bool mbWeddingOccured;

		/// <summary>
		/// Engaged household sims who passed the marriage check in the constructor; CleanUp and
		/// OnGuestHasArrived read this list.
		/// </summary>
		private List<Sim> mWeddingCandidates = new List<Sim>();

		/// <summary>
		/// Alarms that add the buff on the wedding day; CleanUp removes them and then sets this
		/// list to null.
		/// </summary>
		private List<AlarmHandle> mBuffAlarmHandles = new List<AlarmHandle>();

		/// <summary>
		/// Kept so PostLoad can re-register listeners that are not completed and CleanUp can
		/// unregister them.
		/// </summary>
		private List<EventListener> mEventListeners = new List<EventListener>();

		public bool WeddingOccuredAtParty
		{
			get
			{
				return mbWeddingOccured;
			}
			set
			{
				mbWeddingOccured = value;
			}
		}

		public override Party.PartyType TypeOfParty
		{
			get
			{
				return Party.PartyType.WeddingParty;
			}
		}

		public WeddingParty()
		{
		}

		public WeddingParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
			: base(lot, host, guests, clothingStyle, startTime)
		{
			DateAndTime now = SimClock.CurrentTime();
			// True only when the party falls on today's weekday and starts less than one day from
			// now. A party later today gives the buffs at once; a party on another weekday sets
			// alarms instead.
			bool hasBuffForToday = now.DayOfWeek == startTime.DayOfWeek && SimClock.ElapsedTime(TimeUnit.Days, now, startTime) < 1f;
			foreach (Sim candidate in host.Household.Sims)
			{
				if (candidate.IsEngaged && candidate.Partner != null && candidate.Partner.CreatedSim != null && SocialTest.CanGetMarried(candidate, candidate.Partner.CreatedSim, false))
				{
					ActiveTopic.AddToSim(candidate, "Getting Married", candidate.Partner);
					mWeddingCandidates.Add(candidate);
					Sim createdSim = candidate.Partner.CreatedSim;
					// Only the couple that includes the party's host gets the wedding-day buff;
					// other candidates get only the conversation topic.
					if (Host == candidate || Host == createdSim)
					{
						if (hasBuffForToday)
						{
							candidate.AddWeddingDayBuff();
							candidate.Partner.CreatedSim.AddWeddingDayBuff();
						}
						else
						{
							// An alarm at time 0 on the party's weekday adds the buff at the start
							// of that day.
							mBuffAlarmHandles.Add(candidate.AddAlarmDay(0f, startTime.DayOfWeek, new AlarmTimerCallback(candidate.AddWeddingDayBuff), "Wedding Day Buff", AlarmType.DeleteOnReset));
							mBuffAlarmHandles.Add(createdSim.AddAlarmDay(0f, startTime.DayOfWeek, new AlarmTimerCallback(createdSim.AddWeddingDayBuff), "Wedding Day Buff", AlarmType.DeleteOnReset));
						}
					}
				}
			}
			mEventListeners.Add(EventTracker.AddListener(EventTypeId.kMarriage, new ProcessEventDelegate(OnMarriage)));
		}

		/// <summary>
		/// True if the sim is the host, a guest or an other host of any wedding party among its
		/// situations.
		/// </summary>
		public static bool IsInvolvedInParty(Sim actor)
		{
			foreach (Situation situation in actor.Autonomy.SituationComponent.Situations)
			{
				WeddingParty weddingParty = situation as WeddingParty;
				if (weddingParty != null && (weddingParty.Host == actor || weddingParty.Guests.Contains(actor) || weddingParty.OtherHosts.Contains(actor)))
				{
					return true;
				}
			}
			return false;
		}

		public override void PostLoad()
		{
			base.PostLoad();
			// Registered listeners are not kept across a load, so the stored ones that are still
			// active are added to the tracker again.
			foreach (EventListener listener in mEventListeners)
			{
				if (!listener.IsCompleted)
				{
					EventTracker.AddListener(listener);
				}
			}
		}

		protected override void CleanUp()
		{
			bool timeOffGiven = false;
			foreach (Sim candidate in mWeddingCandidates)
			{
				// A candidate who ends the party unmarried while still holding the wedding-day
				// buff has it replaced by the missed-wedding buff.
				if (!candidate.IsMarried && candidate.BuffManager.HasElement(BuffNames.WeddingDay))
				{
					candidate.BuffManager.RemoveElement(BuffNames.WeddingDay);
					candidate.BuffManager.AddElement(BuffNames.MissedWedding, Origin.FromWedding);
				}
				if (mBuffAlarmHandles != null)
				{
					foreach (AlarmHandle handle in mBuffAlarmHandles)
					{
						candidate.RemoveAlarm(handle);
					}
				}
				// The flag lets only the first married candidate trigger time off. Both partners
				// may be candidates, so without it the couple would take time off twice.
				if (!timeOffGiven && candidate.IsMarried)
				{
					timeOffGiven |= WeddingParty.GiveTimeOffToWedding(candidate, candidate.Partner.CreatedSim);
				}
			}
			if (mBuffAlarmHandles != null)
			{
				mBuffAlarmHandles.Clear();
				mBuffAlarmHandles = null;
			}
			List<Situation> situations = Host.Autonomy.SituationComponent.Situations;
			// Ceremonies are copied into a separate list before any Exit call, so exiting does not
			// happen while the host's situation list is being indexed.
			List<WeddingCeremony> ceremonies = new List<WeddingCeremony>();
			int count = situations.Count;
			for (int i = 0; i < count; i++)
			{
				WeddingCeremony weddingCeremony = situations[i] as WeddingCeremony;
				if (weddingCeremony != null)
				{
					ceremonies.Add(weddingCeremony);
				}
			}
			foreach (WeddingCeremony ceremony in ceremonies)
			{
				ceremony.Exit();
			}
			foreach (EventListener listener in mEventListeners)
			{
				EventTracker.RemoveListener(listener);
			}
			mEventListeners.Clear();
			base.CleanUp();
		}

		/// <summary>
		/// Each partner who has an occupation takes paid time off for
		/// WeddingCeremony.DaysOffAfterWedding days. Returns true whenever both sims are non-null,
		/// even if neither has a job.
		/// </summary>
		public static bool GiveTimeOffToWedding(Sim simA, Sim simB)
		{
			if (simA == null || simB == null)
			{
				return false;
			}
			Occupation occupation = simA.Occupation;
			bool simATookTimeOff = false;
			bool simBTookTimeOff = false;
			if (occupation != null)
			{
				occupation.TakePaidTimeOff(WeddingCeremony.DaysOffAfterWedding);
				simATookTimeOff = true;
			}
			Occupation occupation2 = simB.Occupation;
			if (occupation2 != null)
			{
				occupation2.TakePaidTimeOff(WeddingCeremony.DaysOffAfterWedding);
				simBTookTimeOff = true;
			}
			// Only a selectable simA triggers a notice: the joint message if both took time off,
			// otherwise the single message for whichever one did.
			if (simA.IsSelectable)
			{
				if (simATookTimeOff && simBTookTimeOff)
				{
					simA.ShowTNSIfSelectable(Localization.LocalizeString(new bool[]
					{
						simA.IsFemale,
						simB.IsFemale
					}, "Gameplay/Situations/WeddingCeremony:DaysOffAfterMarriage", new object[]
					{
						simA,
						simB
					}), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
				}
				else if (simATookTimeOff)
				{
					simA.ShowTNSIfSelectable(Localization.LocalizeString(new bool[]
					{
						simA.IsFemale
					}, "Gameplay/Situations/WeddingCeremony:DaysOffAfterMarriageSingle", new object[]
					{
						simA
					}), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
				}
				else if (simBTookTimeOff)
				{
					simB.ShowTNSIfSelectable(Localization.LocalizeString(new bool[]
					{
						simB.IsFemale
					}, "Gameplay/Situations/WeddingCeremony:DaysOffAfterMarriageSingle", new object[]
					{
						simB
					}), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, ObjectGuid.InvalidObjectGuid);
				}
			}
			return true;
		}

		public override Party.SpecialPartyOutcome GetSpecialPartyOutcome()
		{
			// The special outcome is fulfilled only if OnMarriage saw a marriage involving someone
			// at the party.
			if (WeddingOccuredAtParty)
			{
				return Party.SpecialPartyOutcome.kSpecialConditionsFulfilled;
			}
			return Party.SpecialPartyOutcome.kSpecialConditionsFailed;
		}

		public override void ShowSpecialFailureTNS()
		{
			string val = Localization.LocalizeString("Gameplay/Notifications/Party:WeddingFailure", new object[]
			{
				Host.SimDescription
			});
			StyledNotification.Format fmt = new StyledNotification.Format(val, ObjectGuid.InvalidObjectGuid, Host.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
			StyledNotification.Show(fmt, "w_party");
		}

		private ListenerAction OnMarriage(Event e)
		{
			// Keep leaves the listener waiting for a later marriage; Remove unregisters it once
			// this party's wedding is detected.
			ListenerAction result = ListenerAction.Keep;
			SimDescriptionEvent simDescriptionEvent = e as SimDescriptionEvent;
			Sim createdSim = simDescriptionEvent.SimDescription.CreatedSim;
			Sim sim = null;
			if (createdSim != null)
			{
				if (createdSim.Partner != null)
				{
					sim = createdSim.Partner.CreatedSim;
				}
				if (Guests.Contains(createdSim) || OtherHosts.Contains(createdSim) || Host == createdSim)
				{
					WeddingOccuredAtParty = true;
					result = ListenerAction.Remove;
				}
			}
			if (sim != null)
			{
				// A partner who came as a guest is moved to the other hosts and taken off the
				// left-party list, so the newlywed is counted as a host.
				if (Guests.Contains(sim))
				{
					RemoveGuest(sim, false);
					SimsWhoLeftParty.Remove(sim);
					OtherHosts.Add(sim);
					WeddingOccuredAtParty = true;
					result = ListenerAction.Remove;
				}
				else if (OtherHosts.Contains(sim) || Host == sim)
				{
					WeddingOccuredAtParty = true;
					result = ListenerAction.Remove;
				}
			}
			return result;
		}

		public override void OnGuestHasArrived(Sim sim)
		{
			foreach (Sim candidate in mWeddingCandidates)
			{
				// When a candidate's partner arrives, the candidate's autonomous actions are
				// cancelled.
				if (candidate.Partner != null && candidate.Partner.CreatedSim != null && candidate.Partner.CreatedSim == sim && candidate.InteractionQueue != null)
				{
					candidate.InteractionQueue.CancelAutonomousInteractions();
				}
			}
			base.OnGuestHasArrived(sim);
		}

		public override PartyParams GetParams()
		{
			return WeddingParty.kWeddingPartyParams;
		}
	}
}
