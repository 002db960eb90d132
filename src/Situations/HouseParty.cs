/*
 * Runs a hosted party as a chain of child states: an optional phone invitation, a wait,
 * preparation, dressing, start, the party itself, and one of two ending states. Each state's Init
 * either schedules persisted alarms or acts at once, then calls SetState to move to the next
 * state, and its CleanUp removes the alarms and motives it created. A pulse alarm set up in the
 * constructor checks guests' moods and leave times, turns members of the host's household into
 * extra hosts, and ends the party when no guests or no hosts remain. Guests who are removed add to
 * a running mood total and to celebrity counts, which GetPartyOutcome averages into the outcome
 * that sets the host's buff, the messages and a possible follow-up party.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Linq;
using Sims3.SimIFace.Enums;
namespace Sims3.Gameplay.Situations
{
	/// <summary>
	/// State order: DeliverInvitations (only when invitation keys are given), WaitForPreparations,
	/// Prepare, GetDressed, Start, Happening, then AllGuestsHaveLeft or AllHostsHaveLeft from the
	/// pulse. OnRouteToPartySucceeded can also move Prepare to GetDressed and Start to Happening
	/// early, as soon as a guest reaches the lot.
	/// </summary>
	public class HouseParty : Party
	{
		public delegate void HousePartyCallback();

		/// <summary>
		/// Holds three localization keys for the invitation call: the dialog text, the accept
		/// button label and the reject button label. A null instance passed to the constructor
		/// means no call is placed.
		/// </summary>
		[Persistable]
		public class PartyInvitationKeys
		{
			public readonly string InvitationKey;

			public readonly string AcceptKey;

			public readonly string RejectKey;

			private PartyInvitationKeys()
			{
			}

			public PartyInvitationKeys(string invitationKey, string acceptKey, string rejectKey)
			{
				InvitationKey = invitationKey;
				AcceptKey = acceptKey;
				RejectKey = rejectKey;
			}
		}

		/// <summary>
		/// Persisted retry job for a guest whose route to the party failed; OnRouteToPartyFailed
		/// creates one per failure and schedules its Callback five minutes later.
		/// </summary>
		[Persistable]
		private class RouteSoon
		{
			public Sim Guest;

			public HouseParty Party;

			public void Callback()
			{
				// The alarm can fire after the party has ended, so the callback does nothing
				// unless the party is still in the global situation list.
				if (Situation.sAllSituations.Contains(Party))
				{
					// mNumRouteFailures was incremented before this job was scheduled, so a guest
					// gets kMaxNumChancesToGetToLot attempts in all. The count is then reached and
					// the guest is dropped.
					if (Party.mNumRouteFailures[Guest] < kMaxNumChancesToGetToLot)
					{
						Party.PushComeToParty(Guest);
					}
					else
					{
						// When giving up, the guest leaves the guest list and the party role, and
						// is sent home only when it has no home lot of its own.
						Party.Guests.Remove(Guest);
						Guest.RemoveRole(Party);
						if (Guest.LotHome == null)
						{
							Sim.MakeSimGoHome(Guest, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// First state when invitation keys are given. It waits until a random moment within
		/// calling hours before preparation begins, phones the first selectable guest, and then
		/// hands over to WaitForPreparations.
		/// </summary>
		public class DeliverInvitations : ChildSituation<HouseParty>
		{
			/// <summary>
			/// The call stores the host's description id instead of the Sim, and looks the host up
			/// again when the call is answered.
			/// </summary>
			private class InvitationPhoneCall : SimPhoneCall
			{
				private ulong mHostDescriptionId;

				private DateAndTime mStartTime;

				private PartyInvitationKeys mInvitationKeys;

				protected InvitationPhoneCall()
				{
				}

				public InvitationPhoneCall(Sim host, Sim sim, DateAndTime startTime, PartyInvitationKeys invitationKeys)
					: base(sim)
				{
					mHostDescriptionId = host.SimDescription.SimDescriptionId;
					mStartTime = startTime;
					mInvitationKeys = invitationKeys;
				}

				/// <summary>
				/// BeQueried makes the phone service ask GetQueryResponse for the answer instead of
				/// answering on its own.
				/// </summary>
				public override AnswerType GetAnswerType()
				{
					return AnswerType.BeQueried;
				}

				public override QueryResponse GetQueryResponse(Sim sim)
				{
					// Falls back to the default keys when this call was built without keys.
					PartyInvitationKeys partyInvitationKeys = mInvitationKeys ?? kDefaultPartyKeys;
					SimDescription simDescription = SimDescription.Find(mHostDescriptionId);
					Sim sim2 = simDescription?.CreatedSim;
					// If the host is no longer instantiated, the text can't name them, so the call
					// ends without showing a dialog.
					if (sim2 == null)
					{
						return QueryResponse.JustHangUp;
					}
					// The dialog text is built from the receiving Sim, the host and the party
					// start time; the accept button maps to a positive answer and the reject
					// button to a negative one.
					bool flag = TwoButtonDialog.Show(Localization.LocalizeString(partyInvitationKeys.InvitationKey, sim, sim2, mStartTime), Localization.LocalizeString(partyInvitationKeys.AcceptKey), Localization.LocalizeString(partyInvitationKeys.RejectKey));
					if (!flag)
					{
						return QueryResponse.RespondNegatively;
					}
					return QueryResponse.RespondPositively;
				}
			}

			/// <summary>
			/// Alarm that triggers TimeToDeliverInvitations; it is removed in CleanUp so it can't
			/// fire after the state changes.
			/// </summary>
			private AlarmHandle mAlarmHandle;

			private PartyInvitationKeys mInvitationKeys;

			protected DeliverInvitations()
			{
			}

			public DeliverInvitations(HouseParty parent, PartyInvitationKeys invitationKeys)
				: base(parent)
			{
				mInvitationKeys = invitationKeys;
			}

			/// <summary>
			/// num is the number of hours from now until the party starts. Subtracting
			/// PreparationTime gives the hours until preparation. For example, a party 48 hours
			/// away with a PreparationTime of 3 leaves 45 hours, and the call is timed inside that
			/// span.
			/// </summary>
			public override void Init(HouseParty parent)
			{
				float num = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), base.Parent.StartTime);
				float howLongUntilPreparations = num - parent.GetParams().PreparationTime;
				float hours = HowLongUntilDeliveringInvitations(howLongUntilPreparations);
				// The alarm is AlwaysPersisted and owned by the host, so a save made before the
				// call still places the call after loading.
				mAlarmHandle = AlarmManager.AddAlarm(hours, TimeUnit.Hours, TimeToDeliverInvitations, "Deliver Invitations", AlarmType.AlwaysPersisted, base.Parent.Host);
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			/// <summary>
			/// Only the first selectable guest in Guests is phoned (the loop breaks after that
			/// call). The state then moves on whether or not any call was placed.
			/// </summary>
			private void TimeToDeliverInvitations()
			{
				foreach (Sim guest in Parent.Guests)
				{
					if (guest.IsSelectable)
					{
						CallToInviteGuest(Parent.Host, guest, Parent.StartTime);
						break;
					}
				}
				Parent.SetState(new WaitForPreparations(Parent));
			}

			/// <summary>
			/// Returns a random delay in hours that falls inside the phone service's allowed
			/// calling window. Both ends of the window are clamped so the call never comes after
			/// preparation begins.
			/// </summary>
			private static float HowLongUntilDeliveringInvitations(float howLongUntilPreparations)
			{
				DateAndTime dateAndTime = SimClock.CurrentTime();
				float num = dateAndTime.Hour;
				float num2;
				float num3;
				// Past the too-late hour, the window is tomorrow's. For instance, with an okay
				// hour of 9, a too-late hour of 21 and the clock at 23, num2 is 9 - 23 + 24 = 10
				// and num3 is 21 - 23 + 24 = 22.
				if (num > PhoneService.HourItsTooLateToCall)
				{
					num2 = PhoneService.HourItsOkayToCall - num + 24f;
					num3 = PhoneService.HourItsTooLateToCall - num + 24f;
				}
				else if (num < PhoneService.HourItsOkayToCall)
				{
					// Before the okay hour, the window is later today. For example, at 6 with the
					// hours above, the call comes between 3 and 15 hours from now.
					num2 = PhoneService.HourItsOkayToCall - num;
					num3 = PhoneService.HourItsTooLateToCall - num;
				}
				else
				{
					// Inside the window, the call can come at once or at any time up to the
					// too-late hour.
					num2 = 0f;
					num3 = PhoneService.HourItsTooLateToCall - num;
				}
				// Clamping both ends to the time left before preparation keeps the call from
				// landing after preparation begins. With the 10 to 22 hour window above and 15
				// hours until preparation, the delay is drawn from 10 to 15.
				if (num3 > howLongUntilPreparations)
				{
					num3 = howLongUntilPreparations;
				}
				if (num2 > howLongUntilPreparations)
				{
					num2 = howLongUntilPreparations;
				}
				float floatB = RandomUtil.GetFloat(num2, num3);
				return floatB;
			}

			private void CallToInviteGuest(Sim host, Sim guest, DateAndTime startTime)
			{
				InvitationPhoneCall ipc = new InvitationPhoneCall(host, guest, startTime, mInvitationKeys);
				// The 30 passed with the call is a limit on how long the phone service keeps
				// trying to place it.
				PhoneService.PlaceCall(ipc, 30f);
			}
		}

		/// <summary>
		/// Sits idle until preparation time (the start time minus PreparationTime), then moves to
		/// Prepare.
		/// </summary>
		public class WaitForPreparations : ChildSituation<HouseParty>
		{
			private AlarmHandle mAlarmHandle;

			protected WaitForPreparations()
			{
			}

			public WaitForPreparations(HouseParty parent)
				: base(parent)
			{
			}

			public override void Init(HouseParty parent)
			{
				float num = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), base.Parent.StartTime);
				// For example, a party 10 hours away with a PreparationTime of 3 gets an alarm in
				// 7 hours.
				float hours = num - parent.GetParams().PreparationTime;
				mAlarmHandle = AlarmManager.AddAlarm(hours, TimeUnit.Hours, TimeToPrepare, "Prepare Party", AlarmType.AlwaysPersisted, base.Parent.Host);
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			private void TimeToPrepare()
			{
				Parent.SetState(new Prepare(Parent));
			}
		}

		/// <summary>
		/// Preparation phase. It notifies a selectable host, sends a non-selectable host to the
		/// venue, gives the host the preparation motive, and sets two alarms: one to invite the
		/// guests and one for the start time, which moves to GetDressed.
		/// </summary>
		public class Prepare : ChildSituation<HouseParty>
		{
			private AlarmHandle mAlarmHandle;

			private AlarmHandle mAlarmGuestInvite;

			protected Prepare()
			{
			}

			public Prepare(HouseParty parent)
				: base(parent)
			{
			}

			public override void Init(HouseParty parent)
			{
				// The notice is only shown when the player controls the host. When the venue isn't
				// the host's home lot, a venue line is appended to it.
				if (parent.Host.IsSelectable)
				{
					string text = Parent.GetPrepareForHousePartyMessage();
					if (parent.Lot != parent.Host.LotHome)
					{
						// The venue is named by lot name first, then by address, and if both are
						// empty by the localized "unnamed lot" text.
						if (!string.IsNullOrEmpty(parent.Lot.Name))
						{
							text = text + "\n\n" + Localization.LocalizeString("Gameplay/Situations/HouseParty:Venue", parent.Lot.Name);
						}
						else
						{
							string str = (!string.IsNullOrEmpty(parent.Lot.Address)) ? parent.Lot.Address : Localization.LocalizeString("Ui/Caption/RealEstateDialog:UnnamedLot");
							text = text + "\n\n" + Localization.LocalizeString("Gameplay/Situations/HouseParty:Venue", str);
						}
					}
					StyledNotification.Show(new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessageNegative), "w_party");
				}
				// An NPC host that isn't on the party lot is forced to route there so it can
				// prepare on site.
				if (!parent.Host.IsSelectable && parent.Host.LotCurrent != parent.Lot)
				{
					ForceSituationSpecificInteraction(parent.Lot, parent.Host, GoToLot.Singleton, null, null, null);
				}
				// The preparation motive added here is removed in CleanUp. Start adds it again for
				// the time between start and Happening.
				parent.Host.Motives.CreateMotive(parent.PreparationMotive());
				parent.OnPreparation();
				float num = SimClock.ElapsedTime(TimeUnit.Hours, SimClock.CurrentTime(), base.Parent.StartTime);
				// hours is the time until the invite alarm. For example, a party 2 hours away with
				// HoursBeforePartyToInvite of 3 gives -1, so guests are invited at once instead of
				// through an alarm.
				float hours = num - parent.GetParams().HoursBeforePartyToInvite;
				if (hours <= 0f)
				{
					TimeToInviteGuests();
				}
				else
				{
					mAlarmGuestInvite = AlarmManager.AddAlarm(hours, TimeUnit.Hours, TimeToInviteGuests, "Invite Guests To Party", AlarmType.AlwaysPersisted, base.Parent.Host);
				}
				// Fires at the party start time (num hours from now) and moves to GetDressed. A
				// guest who arrives earlier can trigger that move first through
				// OnRouteToPartySucceeded.
				mAlarmHandle = AlarmManager.AddAlarm(num, TimeUnit.Hours, TimeToStart, "Waiting for Party to start", AlarmType.AlwaysPersisted, base.Parent.Host);
			}

			private void TimeToStart()
			{
				Parent.SetState(new GetDressed(Parent));
			}

			/// <summary>
			/// Guest Sims are only created and sent for when the host is selectable. With an NPC
			/// host, this step adds no one to Guests.
			/// </summary>
			private void TimeToInviteGuests()
			{
				if (Parent.Host.IsSelectable)
				{
					Sim host = Parent.Host;
					foreach (SimDescription guestDescription in Parent.GuestDescriptions)
					{
						if (host == null)
						{
							continue;
						}
						Sim sim = guestDescription.CreatedSim;
						// A guest who is available but not in the world is instantiated on the
						// party lot itself, so it counts as arrived in the loop below.
						if (SimAvailableForParty(guestDescription))
						{
							if (sim == null)
							{
								sim = guestDescription.Instantiate(Parent.Lot);
							}
							Parent.Guests.Add(sim);
							sim.AssignRole(Parent);
						}
					}
					// Every guest changes into the party's clothing style. Guests who are
					// elsewhere are routed to the lot, and guests already there are treated as
					// having arrived, which can also start the move to GetDressed.
					List<Sim>.Enumerator enumerator2 = Parent.Guests.GetEnumerator();
					try
					{
						while (enumerator2.MoveNext())
						{
							Sim current2 = enumerator2.Current;
							Parent.PushSwitchOutfit(current2);
							if (current2.LotCurrent != Parent.Lot)
							{
								Parent.PushComeToParty(current2);
							}
							else
							{
								// Passing 0 as the float matches the signature of the route
								// callback; the value is not read there.
								Parent.OnRouteToPartySucceeded(current2, 0f);
							}
						}
					}
					finally
					{
						((IDisposable)enumerator2).Dispose();
					}
					// A host who is off the lot routes to it through the same path as the guests.
					// OnRouteToPartySucceeded then returns early for the host.
					if (Parent.Lot != Parent.Host.LotCurrent)
					{
						Parent.PushComeToParty(host);
					}
				}
			}

			/// <summary>
			/// Dead Sims may attend only as playable ghosts. A living Sim is excluded while it is
			/// in a daycare situation or is a resort worker in a service situation. Anyone not yet
			/// instantiated counts as available.
			/// </summary>
			private bool SimAvailableForParty(SimDescription simDesc)
			{
				if (simDesc.DeathStyle != 0)
				{
					return simDesc.IsPlayableGhost;
				}
				Sim sim = simDesc.CreatedSim;
				if (sim != null)
				{
					if (DaycareSituation.GetDaycareSituationForSim(sim) != null)
					{
						return false;
					}
					if (ResortManager.IsResortWorker(sim) && sim.GetSituationOfType<ServiceSituation>() != null)
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Removes the preparation motive and both alarms, so the state can be replaced early
			/// without leaving an alarm that would call SetState later.
			/// </summary>
			protected override void CleanUp()
			{
				Parent.Host.Motives.RemoveMotive(Parent.PreparationMotive());
				AlarmManager.RemoveAlarm(mAlarmHandle);
				AlarmManager.RemoveAlarm(mAlarmGuestInvite);
				base.CleanUp();
			}
		}

		/// <summary>
		/// Pushes outfit changes for the host and every other host, then moves straight to Start
		/// without waiting for the changes to finish.
		/// </summary>
		public class GetDressed : ChildSituation<HouseParty>
		{
			protected GetDressed()
			{
			}

			public GetDressed(HouseParty parent)
				: base(parent)
			{
			}

			public override void Init(HouseParty parent)
			{
				Parent.PushSwitchOutfit(parent.Host);
				foreach (Sim otherHost in parent.OtherHosts)
				{
					Parent.PushSwitchOutfit(otherHost);
				}
				Parent.SetState(new Start(Parent));
			}

			private void OnDressed(Sim actor, float x)
			{
			}
		}

		/// <summary>
		/// Marks the party as started and gives each guest a short-term desire to talk to the host.
		/// It moves to Happening at once if someone has already arrived; otherwise the first
		/// arrival does it later.
		/// </summary>
		public class Start : ChildSituation<HouseParty>
		{
			protected Start()
			{
			}

			public Start(HouseParty parent)
				: base(parent)
			{
			}

			public override void Init(HouseParty parent)
			{
				// Prepare's CleanUp removed this motive, so it is added again to last until
				// Happening; this state's CleanUp removes it.
				parent.Host.Motives.CreateMotive(parent.PreparationMotive());
				parent.IsStarted = true;
				foreach (Sim guest in parent.Guests)
				{
					// Guests added later by an arrival don't receive this desire; only those in
					// Guests when Start begins get it.
					guest.SocialComponent.AddShortTermDesireToSocializeWith(parent.Host, parent.GetParams().InitialDesireToSocialize);
				}
				if (parent.SomeGuestsHaveArrived)
				{
					parent.SetState(new Happening(parent));
				}
			}

			private Dictionary<CASAgeGenderFlags, List<Sim>> GetSimsDividedIntoAgeGroups(List<Sim> sims)
			{
				Dictionary<CASAgeGenderFlags, List<Sim>> dictionary2 = new Dictionary<CASAgeGenderFlags, List<Sim>>(6);
				dictionary2[CASAgeGenderFlags.Baby] = new List<Sim>();
				dictionary2[CASAgeGenderFlags.Toddler] = new List<Sim>();
				dictionary2[CASAgeGenderFlags.Child] = new List<Sim>();
				dictionary2[CASAgeGenderFlags.Teen] = new List<Sim>();
				dictionary2[CASAgeGenderFlags.YoungAdult] = new List<Sim>();
				dictionary2[CASAgeGenderFlags.Adult] = new List<Sim>();
				dictionary2[CASAgeGenderFlags.Elder] = new List<Sim>();
				Dictionary<CASAgeGenderFlags, List<Sim>> dictionary3 = dictionary2;
				foreach (Sim sim in sims)
				{
					CASAgeGenderFlags age = sim.SimDescription.Age;
					List<Sim> value;
					if (dictionary3.TryGetValue(age, out value))
					{
						value.Add(sim);
					}
				}
				return dictionary3;
			}

			private Sim GetSimClosestToAdult(Dictionary<CASAgeGenderFlags, List<Sim>> ageDict)
			{
				Sim result = null;
				List<Sim> value;
				if (ageDict.TryGetValue(CASAgeGenderFlags.Adult, out value) && value.Count > 0)
				{
					int index = RandomUtil.GetInt(value.Count - 1);
					result = value[index];
				}
				else if (ageDict.TryGetValue(CASAgeGenderFlags.YoungAdult, out value) && value.Count > 0)
				{
					int index = RandomUtil.GetInt(value.Count - 1);
					result = value[index];
				}
				else if (ageDict.TryGetValue(CASAgeGenderFlags.Elder, out value) && value.Count > 0)
				{
					int index = RandomUtil.GetInt(value.Count - 1);
					result = value[index];
				}
				else if (ageDict.TryGetValue(CASAgeGenderFlags.Teen, out value) && value.Count > 0)
				{
					int index = RandomUtil.GetInt(value.Count - 1);
					result = value[index];
				}
				else if (ageDict.TryGetValue(CASAgeGenderFlags.Child, out value) && value.Count > 0)
				{
					int index = RandomUtil.GetInt(value.Count - 1);
					result = value[index];
				}
				else if (ageDict.TryGetValue(CASAgeGenderFlags.Toddler, out value) && value.Count > 0)
				{
					int index = RandomUtil.GetInt(value.Count - 1);
					result = value[index];
				}
				return result;
			}

			/// <summary>
			/// Undoes the preparation motive added in Init before the state is left.
			/// </summary>
			protected override void CleanUp()
			{
				Parent.Host.Motives.RemoveMotive(Parent.PreparationMotive());
				base.CleanUp();
			}
		}

		/// <summary>
		/// The main party phase. The host and other hosts get the host motive and an age-based
		/// enjoy-party motive, guests get only the enjoy-party motive, and CleanUp removes the same
		/// motives.
		/// </summary>
		public class Happening : ChildSituation<HouseParty>
		{
			/// <summary>
			/// Records which enjoy-party motive each Sim was given, because the motive depends on
			/// age and CleanUp has to remove the same one.
			/// </summary>
			private Dictionary<Sim, CommodityKind> partyMotives = new Dictionary<Sim, CommodityKind>();

			protected Happening()
			{
			}

			public Happening(HouseParty parent)
				: base(parent)
			{
			}

			private void AddBeAtPartyMotive(Sim sim)
			{
				CommodityKind commodityKind = Parent.BeAtHostedSituationMotive(sim);
				sim.Motives.CreateMotive(commodityKind);
				partyMotives[sim] = commodityKind;
			}

			private void RemoveBeAtPartyMotive(Sim sim)
			{
				// A Sim with no entry (for example, a guest added after Init) keeps None, and
				// nothing is removed for it.
				CommodityKind value = CommodityKind.None;
				partyMotives.TryGetValue(sim, out value);
				if (value != 0)
				{
					sim.Motives.RemoveMotive(value);
				}
			}

			public override void Init(HouseParty parent)
			{
				// The party begins notification and OnHappening run once, here; OnHappening adds
				// the host topic.
				CommodityKind commodityKind = parent.HostMotive();
				parent.OnHappening();
				parent.Host.Motives.CreateMotive(commodityKind);
				AddBeAtPartyMotive(parent.Host);
				// Autonomous actions are cancelled so the new motives can steer the hosts right
				// away.
				CancelAutonomousInteractions(parent.Host);
				foreach (Sim otherHost in parent.OtherHosts)
				{
					CancelAutonomousInteractions(otherHost);
					otherHost.Motives.CreateMotive(commodityKind);
					AddBeAtPartyMotive(otherHost);
				}
				foreach (Sim guest in parent.Guests)
				{
					AddBeAtPartyMotive(guest);
				}
				StyledNotification.Show(new StyledNotification.Format(Localization.LocalizeString("Gameplay/Situations/Party:PartyBeginsTNS", parent.Host.SimDescription), StyledNotification.NotificationStyle.kGameMessageNegative), "w_party");
			}

			/// <summary>
			/// Guests still listed in Guests lose their motive here. Sims who are no longer listed
			/// fall back to the None case in RemoveBeAtPartyMotive only if they were never
			/// recorded.
			/// </summary>
			protected override void CleanUp()
			{
				CommodityKind commodityKind = Parent.HostMotive();
				Parent.Host.Motives.RemoveMotive(commodityKind);
				RemoveBeAtPartyMotive(Parent.Host);
				foreach (Sim otherHost in Parent.OtherHosts)
				{
					otherHost.Motives.RemoveMotive(commodityKind);
					RemoveBeAtPartyMotive(otherHost);
				}
				foreach (Sim guest in Parent.Guests)
				{
					RemoveBeAtPartyMotive(guest);
				}
				base.CleanUp();
			}
		}

		/// <summary>
		/// Terminal state reached from Pulse when no guest remains on the lot. It awards the
		/// outcome, fires the end hooks and exits the whole situation.
		/// </summary>
		public class AllGuestsHaveLeft : ChildSituation<HouseParty>
		{
			protected AllGuestsHaveLeft()
			{
			}

			public AllGuestsHaveLeft(HouseParty parent)
				: base(parent)
			{
			}

			public override void Init(HouseParty parent)
			{
				parent.OnStartedPartyFinishes();
				parent.OnOver();
				Exit();
			}
		}

		/// <summary>
		/// Terminal state reached from Pulse when neither the host nor any other host is on the
		/// lot. Guests are sent home first, then the outcome is awarded and the situation exits.
		/// </summary>
		public class AllHostsHaveLeft : ChildSituation<HouseParty>
		{
			protected AllHostsHaveLeft()
			{
			}

			public AllHostsHaveLeft(HouseParty parent)
				: base(parent)
			{
			}

			public override void Init(HouseParty parent)
			{
				foreach (Sim guest in parent.Guests)
				{
					Sim.MakeSimGoHome(guest, false);
				}
				parent.OnStartedPartyFinishes();
				parent.OnOver();
				Exit();
			}
		}

		/// <summary>
		/// The mood thresholds below are compared against the party score in GetPartyOutcome
		/// (average guest mood plus celebrity and bonus points) and against a single guest's hosted
		/// mood in GetPartyOutcomeForSim. Each defaults to -20.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Mood value.  Description:  If the average mood value of guests as they leave the party is greater than this tunable, the host gets the 'Threw a Great Party' buff.")]
		private static float kThrewGreatPartyBuffMoodRequirement = -20f;

		[TunableComment("Range: Mood value.  Description:  If the average mood value of guests as they leave the party is less than this tunable, the host (only if Party Animal) gets the 'Threw a Lame Party' buff. (base parties only)")]
		[Tunable]
		private static float kThrewLamePartyBuffMoodRequirement = -20f;

		[Tunable]
		[TunableComment("Range: Mood value.  Description:  If the average mood value of guests as they leave the party is less than this tunable, the host gets the 'Threw an Amazing Party' buff.")]
		private static float kThrewAmazingPartyBuffMoodRequirement = -20f;

		[Tunable]
		[TunableComment("Range: Mood value.  Description:  If the average mood value of guests as they leave the party is less than this tunable, the host gets the 'Threw a Killer Party' buff.")]
		private static float kThrewKillerPartyBuffMoodRequirement = -20f;

		[Tunable]
		[TunableComment("Range: Mood value.  Description:  If the average mood value of guests as they leave the party is less than this tunable, the host gets the 'Threw a Raging Party' buff.")]
		private static float kThrewRagingPartyBuffMoodRequirement = -20f;

		[TunableComment("Range: Mood value.  Description:  If the average mood value of guests as they leave the party is less than this tunable, the host (only if Party Animal) gets the 'Threw a Lame Party' buff (EP9 parties only).")]
		[Tunable]
		private static float kThrewLamePartyBuffMoodRequirementEP9 = -20f;

		[Tunable]
		[TunableComment("Range: Liking value. Description: Min LTR Required to invite someone to a party.")]
		public static float kLTRMinToInvite = -100f;

		[Tunable]
		[TunableComment("Range: [0,100]. Description: Chance that a sim at the min LTR value will show up if invited.")]
		public static int kChanceToComeAtMinLTR = 5;

		[Tunable]
		[TunableComment("Range: [0,100]. Description: Chance that a sim at the max LTR value will show up if invited. Note: 'max' is just below Friend. Friends and above always come.")]
		public static int kChanceToComeAtMaxLTR = 90;

		/// <summary>
		/// Indexed by celebrity level minus one: with the defaults, each level-1 celebrity guest
		/// adds 2 to the party score and each level-5 guest adds 10.
		/// </summary>
		[Tunable]
		[TunableComment("Increase to average party mood for each NPC Celebrity Sim that attends a selectable Sim's party. Format: (moodIncreasePerLevel1Celebrity, moodIncreasePerLevel2Celebrity, moodIncreasePerLevel3Celebrity, moodIncreasePerLevel4Celebrity, moodIncreasePerLevel5Celebrity).")]
		private static float[] kMoodIncreaseForEachCelebrity = new float[5]
		{
			2f,
			4f,
			6f,
			8f,
			10f
		};

		/// <summary>
		/// Rolled only when the outcome is kGoodParty, EP3 is installed and at least one celebrity
		/// guest was counted.
		/// </summary>
		[Tunable]
		[TunableComment("If the player threw a great party, then we perform a random roll to determine whether the active household will receive an invitation to an NPC Party the following day.  This tuning var is the success chance of that roll.  Valid values: 0 to 1.")]
		private static float kChanceForInvitationToNpcParty = 0.5f;

		/// <summary>
		/// The NPC host's level is the highest guest celebrity level plus this value, capped at the
		/// top celebrity level.
		/// </summary>
		[TunableComment("If we're going to force an NPC Party tomorrow due to the great house party thrown by a selectable Sim then this is the number of celebrity levels above the highest-celebrity level guest that we'll use in choosing an NPC host.")]
		[Tunable]
		private static uint kNpcHostMaxNumCelebrityLevelsAbove = 1u;

		[Tunable]
		[TunableComment("Bonus score per Sim that attended party.")]
		public static float kBonusScorePerSim = 10f;

		/// <summary>
		/// Shared default keys, used when a caller asks for invitations without giving keys and as
		/// the fallback inside InvitationPhoneCall.
		/// </summary>
		private static readonly PartyInvitationKeys kDefaultPartyKeys = new PartyInvitationKeys("Gameplay/Situations/HouseParty:InvitedToHouseParty", "Gameplay/Situations/HouseParty:InvitationAccept", "Gameplay/Situations/HouseParty:InvitationReject");

		/// <summary>
		/// Returned by GetParams; it supplies the preparation and invite lead times, pulse
		/// interval, leave-time modifiers and food chances used throughout.
		/// </summary>
		[Tunable]
		[TunableComment("Tunable party parameters")]
		private static PartyParams kHousePartyParams = new PartyParams();

		/// <summary>
		/// Running sum of the hosted mood of every guest passed to RemoveGuest; GetPartyOutcome
		/// divides it by mNumberOfGuests.
		/// </summary>
		private float mPartyMood;

		/// <summary>
		/// Points added through AddBonusPointsToPartyScore; GetPartyOutcome adds them to the score
		/// after the celebrity bonus.
		/// </summary>
		private float mBonusPartyPoints;

		/// <summary>
		/// Counts calls to RemoveGuest, not invitations, so only guests who were removed from the
		/// party affect the average.
		/// </summary>
		private int mNumberOfGuests;

		/// <summary>
		/// Holds the score computed by the most recent GetPartyOutcome call that had at least one
		/// counted guest.
		/// </summary>
		private float mTotalPartyScore;

		/// <summary>
		/// Allocated on the first celebrity guest with HighestLevel slots; slot i counts guests of
		/// level i + 1. It stays null when no celebrity was counted.
		/// </summary>
		private uint[] mNumberOfCelebrityGuests;

		/// <summary>
		/// Guards OnStartedPartyFinishes so buffs, events and notices are given only once.
		/// </summary>
		private bool mbPartyFinishedCalled;

		/// <summary>
		/// Set by the death listener; once true, every guest is sent home by the next leaving
		/// check.
		/// </summary>
		protected bool mbHostHasDied;

		private EventListener mOnHostDiedListener;

		/// <summary>
		/// Last surface chosen for guest food; FindBestSurfaceForFood tries it first so dishes
		/// gather in one place.
		/// </summary>
		private ISurface mPreferredSurfaceForFood;

		public static PartyParams HousePartyParams => kHousePartyParams;

		public override bool AllowPartyAnimalCheer => true;

		/// <summary>
		/// Only the kGoodParty outcome counts here; every other outcome gives false.
		/// </summary>
		public override bool IsGreatParty => GetPartyOutcome() switch
		{
			PartyOutcomes.kGoodParty => true, 
			_ => false, 
		};

		public override PartyType TypeOfParty => PartyType.HouseParty;

		public HouseParty()
		{
		}

		/// <summary>
		/// Delivers invitations with the default keys.
		/// </summary>
		public HouseParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
			: this(lot, host, guests, clothingStyle, startTime, kDefaultPartyKeys)
		{
		}

		/// <summary>
		/// When bDeliverInvitations is false, no keys are passed, so the party skips the phone call
		/// and starts in WaitForPreparations.
		/// </summary>
		public HouseParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime, bool bDeliverInvitations)
			: this(lot, host, guests, clothingStyle, startTime, bDeliverInvitations ? kDefaultPartyKeys : null)
		{
		}

		public HouseParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime, PartyInvitationKeys invitationKeys)
			: base(lot, host, guests, clothingStyle, startTime)
		{
			// The death listener is set up before the first state, so the host's death is caught
			// during every phase.
			SetUpHostDiedListener();
			// Sends a different event for a party at the host's home than for one at another lot.
			if (lot == host.LotHome)
			{
				EventTracker.SendEvent(EventTypeId.kHousePartySoon, host);
			}
			else
			{
				EventTracker.SendEvent(EventTypeId.kOffLotPartySoon, host);
			}
			// The pulse alarm runs for the whole situation, not per state, every
			// MinutesPerLeavingCheck minutes.
			mPulse = AddPulseAlarm(host, Pulse, GetParams().MinutesPerLeavingCheck, "Party Pulse");
			if (invitationKeys != null)
			{
				SetState(new DeliverInvitations(this, invitationKeys));
			}
			else
			{
				SetState(new WaitForPreparations(this));
			}
		}

		/// <summary>
		/// The death listener is removed first so no event can reach a party that is being torn
		/// down. The lot is freed in the rent scheduler after base cleanup, only when a scheduler
		/// and a lot exist.
		/// </summary>
		protected override void CleanUp()
		{
			ClearHostDiedListener();
			base.CleanUp();
			if (RentScheduler.Instance != null && Lot != null)
			{
				RentScheduler.Instance.FreeLot(Lot.LotId);
			}
		}

		/// <summary>
		/// Checks for null before adding, so repeated calls register only one listener.
		/// </summary>
		protected void SetUpHostDiedListener()
		{
			if (mOnHostDiedListener == null)
			{
				mOnHostDiedListener = EventTracker.AddListener(EventTypeId.kSelectableSimDied, OnHostDiedDelegate);
			}
		}

		protected void ClearHostDiedListener()
		{
			if (mOnHostDiedListener != null)
			{
				EventTracker.RemoveListener(mOnHostDiedListener);
				mOnHostDiedListener = null;
			}
		}

		public override void OnPreparation()
		{
			ActiveTopic.AddToSim(Host, "Party Preparation");
		}

		public override void OnHappening()
		{
			ActiveTopic.AddToSim(Host, "Party Happening");
		}

		public override void OnOver()
		{
		}

        /// <summary>
        /// Awards the outcome once. Failed special conditions turn the outcome into a bad party;
        /// the host gets the matching buff, and paused party buffs on all hosts are resumed. With
        /// EP3 installed, a good party can also start an NPC party, and then the end event and
        /// notice are sent. Both terminal states call it.
        /// </summary>
        private void OnStartedPartyFinishes()
        {
            if (mbPartyFinishedCalled)
            {
                return;
            }
            mbPartyFinishedCalled = true;
            PartyOutcomes partyOutcome = GetPartyOutcome();
            SpecialPartyOutcome specialPartyOutcome = GetSpecialPartyOutcome();
            bool flag = Host.HasTrait(TraitNames.LegendaryHost);
            // The special outcome can only lower the result. With the base GetSpecialPartyOutcome,
            // which returns kNoSpecialFailures, the computed outcome stands.
            switch (specialPartyOutcome)
            {
                case SpecialPartyOutcome.kSpecialConditionsFailed:
                    partyOutcome = PartyOutcomes.kBadParty;
                    break;
                case SpecialPartyOutcome.kNoSpecialFailures:
                    break;
                case SpecialPartyOutcome.kSpecialConditionsFulfilled:
                    break;
            }
            // A neutral outcome matches no case, so the host gets no party buff.
            switch (partyOutcome)
            {
                case PartyOutcomes.kBadParty:
                    Host.BuffManager.AddElement(BuffNames.ThrewLameParty, Origin.FromUnhappyGuests);
                    break;
                case PartyOutcomes.kGoodParty:
                    Host.BuffManager.AddElement(BuffNames.ThrewAGreatParty, Origin.FromHappyGuests);
                    break;
                case PartyOutcomes.kAmazingParty:
                    Host.BuffManager.AddElement(BuffNames.ThrewAnAmazingParty, Origin.FromHappyGuests);
                    break;
                case PartyOutcomes.kKillerParty:
                    Host.BuffManager.AddElement(BuffNames.ThrewAKillerParty, Origin.FromHappyGuests);
                    break;
                case PartyOutcomes.kRagingParty:
                    Host.BuffManager.AddElement(BuffNames.ThrewARagingParty, Origin.FromHappyGuests);
                    break;
            }
            // The party buffs paused during the party resume ageing from here, and each host's woo
            // list is cleared so the next party starts empty.
            Host.BuffManager.UnpauseBuff(BuffNames.TheLifeOfTheParty);
            Host.BuffManager.UnpauseBuff(BuffNames.AwesomeParty);
            Host.PartyAnimalWooList.Clear();
            // Other hosts get AwesomeParty only when the main host is a Legendary Host.
            foreach (Sim otherHost in OtherHosts)
            {
                if (flag)
                {
                    otherHost.BuffManager.AddElement(BuffNames.AwesomeParty, Origin.FromLegendaryHost);
                }
                otherHost.BuffManager.UnpauseBuff(BuffNames.TheLifeOfTheParty);
                otherHost.BuffManager.UnpauseBuff(BuffNames.AwesomeParty);
                otherHost.PartyAnimalWooList.Clear();
            }
            ActiveTopic.AddToSim(Host, "Party Over");
            if (GameUtils.IsInstalled(ProductVersion.EP9))
            {
                // This adds kBonusScorePerSim for each guest counted. Example: 6 guests give
                // 6 * 10 = 60 bonus points. It is added after the
                // outcome above was computed, so it only affects later GetPartyOutcome calls.
                float score = mNumberOfGuests * kBonusScorePerSim;
                AddBonusPointsToPartyScore(score);
            }
            if (partyOutcome == PartyOutcomes.kGoodParty && GameUtils.IsInstalled(ProductVersion.EP3))
            {
                uint highestLevel = CelebrityManager.HighestLevel;
                uint highestGuestLevel = 0u;
                // Finds the highest celebrity level among guests. For example, counts of [0, 2, 0,
                // 1, 0] give highestGuestLevel 4, because slot index 3 is the last non-zero slot.
                if (mNumberOfCelebrityGuests != null)
                {
                    for (uint num = 0u; num < highestLevel; num++)
                    {
                        if (mNumberOfCelebrityGuests[num] > 0)
                        {
                            highestGuestLevel = num + 1u;
                        }
                    }
                }
                // With the defaults, highestGuestLevel 4 and a HighestLevel of 5 give an NPC host
                // level of 4 + 1 = 5. The cap keeps this from passing the top celebrity level.
                if (highestGuestLevel > 0 && RandomUtil.RandomChance01(kChanceForInvitationToNpcParty))
                {
                    uint num2 = highestGuestLevel + kNpcHostMaxNumCelebrityLevelsAbove;
                    if (num2 > highestLevel)
                    {
                        num2 = highestLevel;
                    }
                    NpcParty.ForceNpcPartyFromGreatHouseParty(num2);
                }
            }
            EventTracker.SendEvent(new PartyEvent(EventTypeId.kPartyOver, Host, Host.SimDescription, this));
            // A failed special condition shows its own notice instead of the normal end notice for
            // the outcome.
            if (specialPartyOutcome == SpecialPartyOutcome.kSpecialConditionsFailed)
            {
                ShowSpecialFailureTNS();
            }
            else
            {
                ShowPartyEndTNS(partyOutcome);
            }
        }

        /// <summary>
        /// Listens for the death of any selectable Sim. It stays registered until the dead Sim is
        /// this party's host, then marks the host dead and removes itself.
        /// </summary>
        private ListenerAction OnHostDiedDelegate(Event e)
		{
			// Events that aren't SimDescriptionEvent carry no Sim to compare, so the listener is
			// kept.
			if (!(e is SimDescriptionEvent simDescriptionEvent))
			{
				return ListenerAction.Keep;
			}
			if (Host != null && Host.SimDescription == simDescriptionEvent.SimDescription)
			{
				mbHostHasDied = true;
				return ListenerAction.Remove;
			}
			return ListenerAction.Keep;
		}

		public override CommodityKind PreparationMotive()
		{
			return CommodityKind.PrepareForParty;
		}

		public override CommodityKind HostMotive()
		{
			return CommodityKind.BeHostAtParty;
		}

		/// <summary>
		/// ChildOrBelow is checked first because TeenOrBelow would also match children and give
		/// them the teen motive.
		/// </summary>
		public override CommodityKind BeAtHostedSituationMotive(Sim sim)
		{
			if (sim.SimDescription.ChildOrBelow)
			{
				return CommodityKind.ChildEnjoyParty;
			}
			if (sim.SimDescription.TeenOrBelow)
			{
				return CommodityKind.TeenEnjoyParty;
			}
			return CommodityKind.AdultEnjoyParty;
		}

		/// <summary>
		/// Periodic check. It applies leave rules to guests who have arrived and does nothing more
		/// before EarliestPossibleEndTime. After that it ends the party when no guests or no hosts
		/// remain, or exits with a no-show notice if no one ever came.
		/// </summary>
		private void Pulse()
		{
			try
			{
				if (SomeGuestsHaveArrived)
				{
					CheckIfGuestsNeedToGoHome();
				}
				// Before the earliest end time, guests can still be sent home, but the party can't
				// end.
				if (SimClock.CurrentTime().Ticks < EarliestPossibleEndTime.Ticks)
				{
					return;
				}
				if (SomeGuestsHaveArrived)
				{
					int num = 0;
					// Walks Guests from the end, so removing the Sim at the current index while a
					// household member is turned into a host doesn't skip any unvisited entry.
					for (int num2 = Guests.Count - 1; num2 >= 0; num2--)
					{
						Sim sim = Guests[num2];
						// Members of the host's household are moved from guests to OtherHosts, and
						// they are dropped from SimsWhoLeftParty so they aren't counted as
						// departing guests.
						if (Host != null && sim.Household == Host.Household)
						{
							RemoveGuest(sim, bLeftEarly: false);
							SimsWhoLeftParty.Remove(sim);
							OtherHosts.Add(sim);
						}
						else if (sim.LotCurrent == Lot)
						{
							num++;
						}
					}
					// A guest who has started leaving still counts while on the lot and while no
					// more than kTimeToLeaveHostedSituation hours have passed since its recorded
					// leave time, so the party doesn't end while guests are still walking out.
					foreach (Sim item in SimsWhoLeftParty)
					{
						if (mTimeForSimToLeave.TryGetValue(item.ObjectId, out var value) && item.LotCurrent == Lot && SimClock.ElapsedTime(TimeUnit.Hours, value) <= kTimeToLeaveHostedSituation)
						{
							num++;
						}
					}
					if (num == 0)
					{
						SetState(new AllGuestsHaveLeft(this));
					}
					// The host-left check only runs once the main host is off the lot; the party
					// then ends only if every other host is gone too.
					if (Host.LotCurrent != Lot)
					{
						int num3 = 0;
						foreach (Sim otherHost in OtherHosts)
						{
							if (otherHost.LotCurrent == Lot)
							{
								num3++;
							}
						}
						if (num3 == 0)
						{
							SetState(new AllHostsHaveLeft(this));
						}
					}
				}
				else
				{
					// No guest ever arrived by the earliest end time. A selectable host gets a
					// no-show notice, and the situation exits without awarding an outcome.
					if (Host.IsSelectable)
					{
						string text = Localization.LocalizeString("Gameplay/Situations/Party:PartyNoShow", Host.SimDescription);
						StyledNotification.Format format = new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessageNegative);
						StyledNotification.Show(format, "w_party");
					}
					Exit();
				}
			}
			catch (ResetException)
			{
				// Reset exceptions are passed on so the game's reset handling runs. Any other
				// error ends the party through Exit.
				throw;
			}
			catch (Exception)
			{
				Exit();
			}
		}

		/// <summary>
		/// Picks guests to send home and sends them after the loop, so the changes MakeGuestGoHome
		/// makes to Guests happen after the enumeration ends. The reasons to leave are: the host
		/// has died, a strong bad mood, tiredness (unless allowed to stay over), children's curfew,
		/// and a personal leave time that mood pushes later or earlier.
		/// </summary>
		protected virtual void CheckIfGuestsNeedToGoHome()
		{
			// AddSimToGoHome skips duplicates, because a Sim can match several rules (for example,
			// a curfew child's parent who is also tired).
			List<Sim> list = new List<Sim>();
			foreach (Sim guest in Guests)
			{
				// Guests allowed to stay over are exempt from both the tiredness rule and the
				// leave-time rule.
				bool flag = VisitSituation.IsGuestAllowedToStayOver(guest);
				if (mbHostHasDied || guest.MoodManager.IsInStrongNegativeMood || (!flag && (guest.BuffManager.HasElement(BuffNames.Tired) || guest.BuffManager.HasElement(BuffNames.Exhausted))))
				{
					AddSimToGoHome(guest, list);
				}
				// After HourAtWhichChildrenGoHome, a child guest leaves, and so does each parent
				// who is also a guest, so children don't go home alone.
				if (guest.SimDescription.ChildOrBelow && SimClock.Hours24 >= GetParams().HourAtWhichChildrenGoHome)
				{
					AddSimToGoHome(guest, list);
					foreach (Genealogy parent in guest.Genealogy.Parents)
					{
						SimDescription simDescription = parent.SimDescription;
						if (simDescription == null)
						{
							continue;
						}
						Sim sim = simDescription.CreatedSim;
						if (sim != null && Guests.Contains(sim))
						{
							AddSimToGoHome(sim, list);
						}
					}
				}
				// Each check shifts a guest's leave time by mood times MoodToTimeMod minutes. For
				// example, with a modifier of 0.5, a mood of 40 pushes it 20 minutes later and a
				// mood of -40 brings it 20 minutes earlier.
				float num = guest.MoodManager.MoodValue * GetParams().MoodToTimeMod;
				// Guests without a recorded leave time, which is set on arrival, have no timer to
				// check yet.
				if (!flag && mTimeForSimToLeave.TryGetValue(guest.ObjectId, out var value))
				{
					value = SimClock.Add(value, TimeUnit.Minutes, num);
					// Once the adjusted time is in the past, the guest leaves; otherwise the
					// shifted time is stored for the next check.
					if (value.CompareTo(SimClock.CurrentTime()) < 0)
					{
						AddSimToGoHome(guest, list);
					}
					else
					{
						mTimeForSimToLeave[guest.ObjectId] = value;
					}
				}
			}
			foreach (Sim item in list)
			{
				MakeGuestGoHome(item);
			}
		}

		/// <summary>
		/// The party began event is sent only for the first arrival, because SomeGuestsHaveArrived
		/// is set after the check. Each arrival is greeted on the lot and marked as greeted for the
		/// visit system.
		/// </summary>
		public virtual void OnGuestHasArrived(Sim sim)
		{
			if (!SomeGuestsHaveArrived)
			{
				EventTracker.SendEvent(new PartyEvent(EventTypeId.kPartyBegan, Host, Host.SimDescription, this));
			}
			SomeGuestsHaveArrived = true;
			sim.GreetSimOnLot(Lot);
			VisitSituation.SetVisitToGreeted(sim);
		}

		protected virtual void PushSwitchOutfit(Sim sim)
		{
			sim.PushSwitchToOutfitInteraction(Sim.ClothesChangeReason.GoingToSituation, GetClothingStyle());
		}

		/// <summary>
		/// Routes a host or guest to the party lot. NPCs first leave any rabbit-hole work, and any
		/// active role is dropped. On residential lots some guests bring a dish; on community lots
		/// the route uses GoToCommunityLot. Arrival or failure reaches OnRouteToPartySucceeded or
		/// OnRouteToPartyFailed.
		/// </summary>
		public void PushComeToParty(Sim participant)
		{
			float type = 0f;
			if (!participant.IsSelectable && participant.InteractionQueue != null)
			{
				participant.InteractionQueue.CancelAllInteractionsByType(WorkInRabbitHole.Singleton);
			}
			if (participant.SimDescription.HasActiveRole)
			{
				participant.SimDescription.AssignedRole.RemoveSimFromRole();
			}
			if (Lot.IsResidentialLot)
			{
				// A Party Animal host or a Blizzard buff on the host adds the trait's extra food
				// chance; otherwise the extra is 0.
				if (Host.TraitManager.HasElement(TraitNames.PartyAnimal) || Host.BuffManager.HasElement(BuffNames.Blizzard))
				{
					type = TraitTuning.PartyAnimalTraitIncreasedChanceGuestFood;
				}
				if (ShouldGuestBringFood(participant, type))
				{
					List<Recipe> listOfKnownGroupMeals = Recipe.GetListOfKnownGroupMeals(participant, 10);
					IFoodContainer food = Recipe.CreateRandomFood(participant, listOfKnownGroupMeals, true);
					// The chosen surface is kept in mPreferredSurfaceForFood, so the next guest's
					// dish goes to the same surface while it still has room.
					mPreferredSurfaceForFood = FindBestSurfaceForFood(food);
					TakeFoodToLot.Definition definition = new TakeFoodToLot.Definition(food, mPreferredSurfaceForFood);
					ForceSituationSpecificInteraction(Lot, participant, definition, null, OnRouteToPartySucceeded, OnRouteToPartyFailed);
				}
				else
				{
					ForceSituationSpecificInteraction(Lot, participant, GoToLot.Singleton, null, OnRouteToPartySucceeded, OnRouteToPartyFailed);
				}
			}
			else
			{
				ForceSituationSpecificInteraction(Lot, participant, GoToCommunityLot.Singleton, null, OnRouteToPartySucceeded, OnRouteToPartyFailed);
			}
		}

        /// <summary>
        /// Picks a surface on the lot with a free slot for the food. The score is the distance from
        /// a reference object, plus 64 for a different floor and plus 16 for a surface that isn't
        /// for eating. Outdoor surfaces are skipped in rain, snow or extreme weather when seasons
        /// are on, and rooms with a toilet or urinal are skipped. Returns null if nothing fits or
        /// there is no reference.
        /// </summary>
        private ISurface FindBestSurfaceForFood(IFoodContainer food)
        {
            IGameObject gameObject = null;
            // The previous surface is reused while it has room. Once full, it becomes the point
            // distances are measured from, so the next dish lands near the first.
            if (mPreferredSurfaceForFood != null)
            {
                SurfacePair surfacePair = mPreferredSurfaceForFood.Surface;
                if (surfacePair.HasFreeSurfaceSlot(SurfaceType.Normal, food))
                {
                    return mPreferredSurfaceForFood;
                }
                gameObject = mPreferredSurfaceForFood;
            }
            // Without a previous surface, distances are measured from the front door; a lot
            // without one gets no surface.
            if (gameObject == null)
            {
                gameObject = Lot.FindFrontDoor();
                if (gameObject == null)
                {
                    return null;
                }
            }
            List<ISurface> list = new List<ISurface>(Lot.GetObjects<ISurface>());
            if (list == null || list.Count == 0)
            {
                return null;
            }
            bool seasonsEnabled = SeasonsManager.Enabled;
            float num = float.MaxValue;
            ISurface result = null;
            foreach (ISurface item in list)
            {
                if (item.Surface.HasFreeSurfaceSlot(SurfaceType.Normal, food))
                {
                    if (seasonsEnabled && item.IsOutside)
                    {
                        switch (SeasonsManager.CurrentWeather)
                        {
                            case Weather.Raining:
                                continue;
                            case Weather.Extreme:
                                continue;
                            case Weather.Snowing:
                                continue;
                        }
                    }
                    if (item.LotCurrent.CountObjectsInRoom<IToiletOrUrinal>(item.RoomId) <= 0)
                    {
                        float num2 = gameObject.GetDistanceToObject(item);
                        // Example: a table 5 away on the same floor scores 5, a counter 3 away
                        // scores 3 + 16 = 19, and a table 2 away one floor up scores 66, so the
                        // first table wins.
                        if (item.Level != gameObject.Level)
                        {
                            num2 += 64f;
                        }
                        if (!(item is IAmEatingSurface))
                        {
                            num2 += 16f;
                        }
                        if (num2 < num)
                        {
                            num = num2;
                            result = item;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Children and selectable Sims never bring food. Others roll ChanceOfBringingFood plus the
        /// Party Animal extra, which RandomChance treats as a percentage.
        /// </summary>
        protected virtual bool ShouldGuestBringFood(Sim participant, float partyAnimalFoodChance)
        {
            if (participant.SimDescription.ChildOrBelow)
            {
                return false;
            }
            if (participant.IsSelectable)
            {
                return false;
            }
            if (RandomUtil.RandomChance(GetParams().ChanceOfBringingFood + partyAnimalFoodChance))
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Called when a route ends, and called directly for Sims already on the lot. An arrival
		/// off the lot is treated as a failure. The host only gets past the lot check. A guest is
		/// greeted, given a leave time based on liking, waves at the host, and can move the party
		/// from Start to Happening or from Prepare to GetDressed.
		/// </summary>
		public void OnRouteToPartySucceeded(Sim actor, float x)
		{
			if (actor.LotCurrent != Lot)
			{
				OnRouteToPartyFailed(actor, x);
				return;
			}
			if (actor == Host)
			{
				return;
			}
			OnGuestHasArrived(actor);
			// NPC guests arrive with full energy, so tiredness doesn't send them home right away.
			if (!actor.IsSelectable)
			{
				actor.Motives.SetMax(CommodityKind.Energy);
			}
			Relationship relationshipToHostedSituation = GetRelationshipToHostedSituation(Host.SimDescription, actor.SimDescription);
			// The stay length grows with the guest's liking for the host. For example, with a
			// MinPartyTime of 2, a RelToTimeMod of 0.01 and a liking of 50, the stay is 2 + 150 *
			// 0.01 = 3.5 hours; at the lowest liking of -100, it is just MinPartyTime.
			float partyTimeMod = GetParams().MinPartyTime + (relationshipToHostedSituation.LTR.Liking + 100f) * GetParams().RelToTimeMod;
			mTimeForSimToLeave[actor.ObjectId] = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, partyTimeMod);
			actor.PlayReaction(ReactionTypes.Wave, Host, ReactionSpeed.CriticalWithRoute);
			// An early arrival during Prepare skips the rest of preparation and starts the party.
			// During Start, it begins Happening.
			if (Child is Start)
			{
				SetState(new Happening(this));
			}
			else if (Child is Prepare)
			{
				SetState(new GetDressed(this));
			}
		}

		/// <summary>
		/// A failed route for an NPC is counted and retried through a RouteSoon job five minutes
		/// later; selectable Sims aren't retried. If the Sim actually reached the lot, the failure
		/// is handled as a success.
		/// </summary>
		private void OnRouteToPartyFailed(Sim participant, float x)
		{
			if (participant.LotCurrent != Lot)
			{
				if (!participant.IsSelectable)
				{
					if (!mNumRouteFailures.ContainsKey(participant))
					{
						mNumRouteFailures[participant] = 1;
					}
					else
					{
						mNumRouteFailures[participant]++;
					}
					RouteSoon routeSoon = new RouteSoon();
					routeSoon.Guest = participant;
					routeSoon.Party = this;
					// The alarm is DeleteOnReset and belongs to the participant, so resetting that
					// Sim drops the pending retry.
					participant.AddAlarm(5f, TimeUnit.Minutes, routeSoon.Callback, "Delayed Route to Party", AlarmType.DeleteOnReset);
				}
			}
			else
			{
				OnRouteToPartySucceeded(participant, x);
			}
		}

		/// <summary>
		/// A Legendary Host raises each guest's liking change to at least
		/// LegendaryHostMinLikingValue. Larger base changes stay unchanged.
		/// </summary>
		protected override float GetLikingChange(Sim sim)
		{
			float result = base.GetLikingChange(sim);
			if (Host.HasTrait(TraitNames.LegendaryHost))
			{
				result = Math.Max(result, TraitTuning.LegendaryHostMinLikingValue);
			}
			return result;
		}

		/// <summary>
		/// Applies the liking change as a guest leaves and shows a party thought balloon: like for
		/// a change of zero or more, dislike for a negative one. Legendary hosts also give the
		/// leaving guest AwesomeParty, and then party buffs are reset.
		/// </summary>
		public override void OnSimGoingHome(Sim sim)
		{
			float value = ApplyLikingChange(sim);
			if (Host.HasTrait(TraitNames.LegendaryHost))
			{
				sim.BuffManager.AddElement(BuffNames.AwesomeParty, Origin.FromParty);
			}
			ThoughtBalloonManager.BalloonData data = new ThoughtBalloonManager.BalloonData("balloon_partyballoons");
			if (value >= 0f)
			{
				data.LowAxis = ThoughtBalloonAxis.kLike;
			}
			else
			{
				data.LowAxis = ThoughtBalloonAxis.kDislike;
			}
			data.mPriority = ThoughtBalloonPriority.High;
			data.Duration = ThoughtBalloonDuration.Long;
			data.mCoolDown = ThoughtBalloonCooldown.Long;
			sim.ThoughtBalloonManager.ShowBalloon(data);
			OnGoingHomeBuffCleanup(sim);
		}

		/// <summary>
		/// Resumes the paused party buffs, removes the venue party buff and clears the woo list, so
		/// these don't follow the Sim after the party.
		/// </summary>
		protected void OnGoingHomeBuffCleanup(Sim sim)
		{
			sim.BuffManager.UnpauseBuff(BuffNames.AwesomeParty);
			sim.BuffManager.UnpauseBuff(BuffNames.TheLifeOfTheParty);
			sim.BuffManager.RemoveElement(BuffNames.SweetVenueParty);
			sim.PartyAnimalWooList.Clear();
		}

		/// <summary>
		/// Each removed guest adds 1 to the guest count and its hosted mood to the total. A
		/// celebrity guest also adds 1 to the slot for its level.
		/// </summary>
		public override void RemoveGuest(Sim sim, bool bLeftEarly)
		{
			base.RemoveGuest(sim, bLeftEarly);
			mNumberOfGuests++;
			uint level = sim.CelebrityManager.Level;
			int i;
			if (level > 0)
			{
				// The array is sized to CelebrityManager.HighestLevel when the first celebrity is
				// seen, so a level of L uses index L - 1.
				if (mNumberOfCelebrityGuests == null)
				{
					uint highestLevel = CelebrityManager.HighestLevel;
					mNumberOfCelebrityGuests = new uint[highestLevel];
					for (i = 0; i < highestLevel; i++)
					{
						mNumberOfCelebrityGuests[i] = 0u;
					}
				}
				mNumberOfCelebrityGuests[level - 1]++;
			}
			mPartyMood += GetSimHostedMood(sim);
		}

		/// <summary>
		/// Keeps the list free of duplicates so a guest is sent home once per check.
		/// </summary>
		protected void AddSimToGoHome(Sim sim, List<Sim> simsToGoHome)
		{
			if (!simsToGoHome.Contains(sim))
			{
				simsToGoHome.Add(sim);
			}
		}

		/// <summary>
		/// Gives kNeutralParty when no guest was counted. Otherwise the score is the average mood
		/// plus celebrity points plus bonus points. Thresholds are checked from raging down to
		/// lame, and the first that holds wins. The higher tiers need EP9; a Legendary Host always
		/// reaches at least kGoodParty.
		/// </summary>
		public override PartyOutcomes GetPartyOutcome()
		{
			PartyOutcomes result = PartyOutcomes.kNeutralParty;
			if (mNumberOfGuests > 0)
			{
				// Example: 3 guests with a total mood of 30 average 10. One level-2 celebrity adds
				// 4, for 14. With the -20 defaults, EP9 installed gives kRagingParty; without EP9
				// the result is kGoodParty.
				float num = mPartyMood / (float)mNumberOfGuests;
				uint highestLevel = CelebrityManager.HighestLevel;
				if (mNumberOfCelebrityGuests != null)
				{
					for (int i = 0; i < highestLevel; i++)
					{
						if (mNumberOfCelebrityGuests[i] > 0)
						{
							num += (float)mNumberOfCelebrityGuests[i] * kMoodIncreaseForEachCelebrity[i];
						}
					}
				}
				num += mBonusPartyPoints;
				bool flag = GameUtils.IsInstalled(ProductVersion.EP9);
				bool flag2 = Host.HasTrait(TraitNames.LegendaryHost);
				if (num > kThrewRagingPartyBuffMoodRequirement && flag)
				{
					result = PartyOutcomes.kRagingParty;
				}
				else if (num > kThrewKillerPartyBuffMoodRequirement && flag)
				{
					result = PartyOutcomes.kKillerParty;
				}
				else if (num > kThrewAmazingPartyBuffMoodRequirement && flag)
				{
					result = PartyOutcomes.kAmazingParty;
				}
				else if (num > kThrewGreatPartyBuffMoodRequirement || flag2)
				{
					result = PartyOutcomes.kGoodParty;
				}
				else if (num < kThrewLamePartyBuffMoodRequirementEP9 && flag)
				{
					// With EP9 installed and the score under the EP9 lame threshold, a bad outcome
					// is only given in a University world; elsewhere the result stays neutral and
					// the base lame check is not reached.
					if (GameUtils.IsUniversityWorld())
					{
						result = PartyOutcomes.kBadParty;
					}
				}
				else if (num < kThrewLamePartyBuffMoodRequirement)
				{
					result = PartyOutcomes.kBadParty;
				}
				// Saved even when the outcome is neutral, so it always holds the latest computed
				// score.
				mTotalPartyScore = num;
			}
			return result;
		}

		/// <summary>
		/// Rates the party for one guest from that guest's own hosted mood, without celebrity or
		/// bonus points. It is used for that guest's leaving message.
		/// </summary>
		public override PartyOutcomes GetPartyOutcomeForSim(Sim sim)
		{
			PartyOutcomes result = PartyOutcomes.kNeutralParty;
			int simHostedMood = GetSimHostedMood(sim);
			bool flag = Host.HasTrait(TraitNames.LegendaryHost);
			bool flag2 = GameUtils.IsInstalled(ProductVersion.EP9);
			// Checks run in the order written, and the first that holds decides the outcome.
			if ((float)simHostedMood > kThrewGreatPartyBuffMoodRequirement || flag)
			{
				result = PartyOutcomes.kGoodParty;
			}
			else if ((float)simHostedMood > kThrewAmazingPartyBuffMoodRequirement && flag2)
			{
				result = PartyOutcomes.kAmazingParty;
			}
			else if ((float)simHostedMood > kThrewKillerPartyBuffMoodRequirement && flag2)
			{
				result = PartyOutcomes.kKillerParty;
			}
			else if ((float)simHostedMood > kThrewRagingPartyBuffMoodRequirement && flag2)
			{
				result = PartyOutcomes.kRagingParty;
			}
			else if ((float)simHostedMood < kThrewLamePartyBuffMoodRequirement)
			{
				result = PartyOutcomes.kBadParty;
			}
			return result;
		}

		/// <summary>
		/// A plain house party has no special conditions; party types that do can override this so
		/// OnStartedPartyFinishes marks the party as failed.
		/// </summary>
		public override SpecialPartyOutcome GetSpecialPartyOutcome()
		{
			return SpecialPartyOutcome.kNoSpecialFailures;
		}

		public override void ShowSpecialFailureTNS()
		{
		}

		/// <summary>
		/// Points build up over the party and are added to every later score in GetPartyOutcome.
		/// </summary>
		public override void AddBonusPointsToPartyScore(float bonusPoints)
		{
			mBonusPartyPoints += bonusPoints;
		}

		/// <summary>
		/// Builds a leaving guest's message from that guest's own rating, not the whole party's.
		/// </summary>
		public override string LeavingMessage(Sim sim)
		{
			PartyOutcomes partyOutcomeForSim = GetPartyOutcomeForSim(sim);
			return GetLeavingMessageForParty(sim, partyOutcomeForSim);
		}

		public virtual string GetPrepareForHousePartyMessage()
		{
			return Localization.LocalizeString("Gameplay/Situations/HouseParty:GoPrepare", Host.SimDescription);
		}

		/// <summary>
		/// Picks a gendered key for the outcome and appends the variant number drawn by
		/// RandomUtil.GetInt(1). Neutral and any unlisted outcome use the "Ok" key.
		/// </summary>
		public static string GetLeavingMessageForParty(Sim sim, PartyOutcomes partyOutcome)
		{
			string result;
			int variant = RandomUtil.GetInt(1);
			switch (partyOutcome)
			{
				case PartyOutcomes.kRagingParty:
					result = Localization.LocalizeString(sim.IsFemale, "Gameplay/Notifications/Party:GuestRaging" + variant);
					break;
				case PartyOutcomes.kKillerParty:
					result = Localization.LocalizeString(sim.IsFemale, "Gameplay/Notifications/Party:GuestKiller" + variant);
					break;
				case PartyOutcomes.kAmazingParty:
					result = Localization.LocalizeString(sim.IsFemale, "Gameplay/Notifications/Party:GuestAmazing" + variant);
					break;
				case PartyOutcomes.kGoodParty:
					result = Localization.LocalizeString(sim.IsFemale, "Gameplay/Notifications/Party:GuestGood" + variant);
					break;
				case PartyOutcomes.kBadParty:
					result = Localization.LocalizeString(sim.IsFemale, "Gameplay/Notifications/Party:GuestBad" + variant);
					break;
				default:
					result = Localization.LocalizeString(sim.IsFemale, "Gameplay/Notifications/Party:GuestOk" + variant);
					break;
			}
			return result;
		}

		/// <summary>
		/// Shows the host an end notice for the outcome; a neutral outcome uses the normal party
		/// text.
		/// </summary>
		public virtual void ShowPartyEndTNS(PartyOutcomes partyResult)
		{
			string str = default(string);
			switch (partyResult)
			{
				case PartyOutcomes.kRagingParty:
					str = Localization.LocalizeString(Host.IsFemale, "Gameplay/Notifications/Party:GoodRaging", Host.SimDescription);
					break;
				case PartyOutcomes.kKillerParty:
					str = Localization.LocalizeString(Host.IsFemale, "Gameplay/Notifications/Party:GoodKiller", Host.SimDescription);
					break;
				case PartyOutcomes.kAmazingParty:
					str = Localization.LocalizeString(Host.IsFemale, "Gameplay/Notifications/Party:GoodAmazing", Host.SimDescription);
					break;
				case PartyOutcomes.kBadParty:
					str = Localization.LocalizeString(Host.IsFemale, "Gameplay/Notifications/Party:BadParty", Host.SimDescription);
					break;
				case PartyOutcomes.kGoodParty:
					str = Localization.LocalizeString(Host.IsFemale, "Gameplay/Notifications/Party:GoodParty", Host.SimDescription);
					break;
				default:
					str = Localization.LocalizeString(Host.IsFemale, "Gameplay/Notifications/Party:NormalParty", Host.SimDescription);
					break;
			}
			// The notice is tied to the host's object id so it links to the host.
			StyledNotification.Format format = new StyledNotification.Format(str, ObjectGuid.InvalidObjectGuid, Host.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
			StyledNotification.Show(format, "w_party");
		}

		/// <summary>
		/// Subclasses that override this get their own tuning for every timing and chance this
		/// class reads through GetParams.
		/// </summary>
		public override PartyParams GetParams()
		{
			return kHousePartyParams;
		}
	}
}
