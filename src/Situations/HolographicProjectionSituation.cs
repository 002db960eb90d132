/*
 * Runs a hosted visit by holographically projected guests. The constructor receives the guests'
 * descriptions and assigns their already-created sims to the situation. It gives each guest a
 * departure time based on how much they like the host, starts a repeating pulse alarm and enters
 * Start. Start gives the host a preparation motive, switches off the guests' needs and moves on to
 * Happening. Happening adds host and visit motives and an "Ask to Leave" interaction between each
 * guest and each host, and its CleanUp removes the motives again. Each pulse adjusts departure
 * times by mood, sends expired guests home and turns same-household guests into extra hosts. When
 * no one wants to stay, the pulse exits the situation. Static helpers find a sim's projection
 * situation or force every such situation to end.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Situations {
	public class HolographicProjectionSituation : HostedSituation
	{
		const string sLocalizationKey = "Gameplay/Situations/HolographicProjectionSituation";

		[Tunable, TunableComment("Tunable parameters for having holographic projections over.")]
		static PartyParams kHolographicProjectionParams = new PartyParams();

		[Tunable, TunableComment("How often the Holographic Projection Situation checks if all the projection guests have left. Minutes")]
		static float kMinutesPerProjectionOverCheck = 15f;
		const int kMinutesPerDay = 24*60;

		#region Localization Methods
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey+":"+name, parameters);
		}
		#endregion

		#region Overrides
		public override PartyParams GetParams()
		{
			return kHolographicProjectionParams;
		}
		#endregion

		#region Constructors
		public HolographicProjectionSituation() : base() { }

		public HolographicProjectionSituation(Lot lot, Sim host, List<SimDescription> guests, DateAndTime startTime)
			: base(lot, host, new List<SimDescription>() { }, startTime)
		{
			GuestDescriptions = guests;

			//Will cause this situation's SimsWhoLeftParty list to be added to the other SimsWhoLeftParty lists created by HostedSituation (bit of a hack, but the other SimsWhoLeftParty stuff is private)
			this.SomeGuestsHaveArrived = true;

			foreach (SimDescription sDesc in GuestDescriptions)
			{
				// When host is null, no guest is added or given a departure time.
				if (host != null) 
				{
					Sim guest = sDesc.CreatedSim;
					if (guest != null)
					{
						Guests.Add(guest);
						guest.AssignRole(this);

						//The time each guest stays depends on the relationship with the host
						Relationship tempRel = GetRelationshipToHostedSituation(Host.SimDescription, guest.SimDescription); //HostedSituation helper function
						// Hours to stay equal MinPartyTime plus (Liking + 100) × RelToTimeMod.
						// With Liking −100 the stay is exactly MinPartyTime, and each point of
						// liking above that adds RelToTimeMod hours. For example, Liking 20 with
						// RelToTimeMod 0.01 adds 1.2 hours.
						float hoursToStay = GetParams().MinPartyTime + (tempRel.LTR.Liking + 100f)*GetParams().RelToTimeMod;
						// Departure times are keyed by ObjectId. Pulse later adjusts these entries
						// and reads them for sims that have left.
						mTimeForSimToLeave[guest.ObjectId] = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, hoursToStay); 
					}
				}
			}
			// The pulse fires every kMinutesPerProjectionOverCheck sim minutes (15 by default) and
			// drives every departure and exit decision.
			mPulse = AddPulseAlarm(host, new AlarmTimerCallback(Pulse), kMinutesPerProjectionOverCheck, "Holographic Projection Situation Pulse");

			// Start's Init immediately switches the situation on to Happening.
			SetState(new Start(this));
		}
		#endregion

		#region Destructors
		protected override void CleanUp()
		{
			base.CleanUp();
		}
		#endregion

		#region Events
		public override void PostLoad()
		{
			base.PostLoad();
		}
		#endregion

		#region Sims
		public override string LeavingMessage(Sim sim)
		{
			return Localization.LocalizeString(sim.IsFemale, "Gameplay/Situations/HoloProjection:LeavingFullDurationReached");
		}

		public override CommodityKind PreparationMotive()
		{
			//Gets sim to their designated party location to await guests
			return CommodityKind.PrepareForForeignVisitors;
		}

		public override CommodityKind BeAtHostedSituationMotive(Sim sim)
		{
			return CommodityKind.EnjoyForeignVisitation;
		}

		public override CommodityKind HostMotive()
		{
			return CommodityKind.BeHostOfForeignVisitors;
		}
		#endregion

		#region Stages
		public override void OnPreparation()
		{
		}

		public override void OnHappening()
		{
		}

		public override void OnOver()
		{
		}
		#endregion

		#region Pulse functions
		void Pulse()
		{
			try
			{
				long currentTicks = SimClock.CurrentTime().Ticks;
				//Check to see if minimum time has been met for the party
				if (currentTicks >= EarliestPossibleEndTime.Ticks && SomeGuestsHaveArrived)
				{
					// Guests whose time is up are sent home before the stayers are counted.
					CheckIfGuestsNeedToGoHome();

					//Guests
					int numGuestsWhoDontWantToLeave = 0;
					// Iterates backwards because RemoveGuest below can shrink Guests during the
					// loop.
					for (int i = Guests.Count - 1; i >= 0; i--)
					{
						Sim sim = Guests[i];

						//Guests from the host's household become other hosts
						if (Host != null && sim.Household == Host.Household)
						{
							bool removeMotivesOveride = false;

							// Household members stop being guests and become extra hosts, so they
							// are counted neither as guests nor as leavers.
							RemoveGuest(sim, removeMotivesOveride); 
							SimsWhoLeftParty.Remove(sim);
							OtherHosts.Add(sim);
						}
						else if (sim.LotCurrent == Lot)
						{
							// A guest still on the lot keeps the situation alive.
							numGuestsWhoDontWantToLeave++;
						}
					}

					//SimsWhoLeftParty
					foreach (Sim sim in SimsWhoLeftParty)
					{
						DateAndTime timeSimStartedWalk;
						if (mTimeForSimToLeave.TryGetValue(sim.ObjectId, out timeSimStartedWalk))
						{
							if (sim.LotCurrent == Lot)
							{
								// A leaver still on the lot counts as staying until
								// kTimeToLeaveHostedSituation hours have passed since its stored
								// time.
								if (SimClock.ElapsedTime(TimeUnit.Hours, timeSimStartedWalk) <= kTimeToLeaveHostedSituation)
								{
									numGuestsWhoDontWantToLeave++;
								}
							}
						}
					}

					if (numGuestsWhoDontWantToLeave == 0)
					{
						// The situation exits once no guest and no recent leaver remains on the
						// lot.
						Exit();
					}
				}
			}
			catch (ResetException)
			{
				// Reset exceptions are rethrown so that resets still propagate.
				throw;
			}
			catch (Exception)
			{
				// Any other failure ends the situation rather than leaving it stuck.
				Exit();
			}
		}

		void CheckIfGuestsNeedToGoHome()
		{
			//Collect the guests whose time is up first and send them home after iterating the guest list
			Dictionary<Sim, bool> goHome = new Dictionary<Sim, bool>();
			foreach (Sim guest in Guests)
			{
				DateAndTime timeForSimToLeave;
				if (mTimeForSimToLeave.TryGetValue(guest.ObjectId, out timeForSimToLeave))
				{
					// Each pulse shifts the departure time by MoodValue × MoodToTimeMod minutes,
					// and the shift builds up over pulses. With mood 50 and a modifier of 0.2,
					// every 15-minute pulse pushes departure 10 minutes later; negative mood pulls
					// it earlier.
					float modifier = guest.MoodManager.MoodValue*GetParams().MoodToTimeMod;
					timeForSimToLeave = SimClock.Add(timeForSimToLeave, TimeUnit.Minutes, modifier);
					if ((timeForSimToLeave.CompareTo(SimClock.CurrentTime())) < 0)
					{
						// The ContainsKey check keeps a sim from being added twice when it appears
						// more than once in Guests.
						if (!goHome.ContainsKey(guest))
						{
							goHome.Add(guest, false);
						}
					}
					else
					{
						//Store the mood-adjusted leaving time
						mTimeForSimToLeave[guest.ObjectId] = timeForSimToLeave;
					}
				}
			}

			foreach (KeyValuePair<Sim, bool> sim in goHome)
			{
				Sim.MakeSimGoHome(sim.Key, false);
			}
		}
		#endregion

		#region Utilities
		public static HolographicProjectionSituation TryGetHolographicProjectionSituation(Sim sim)
		{
			HolographicProjectionSituation situation = null;
			// A null sim, autonomy or situation component yields null.
			if (sim != null && sim.Autonomy != null && sim.Autonomy.SituationComponent != null)
			{
				List<Situation> situations = sim.Autonomy.SituationComponent.Situations;

				foreach (Situation s in situations)
				{
					situation = s as HolographicProjectionSituation;
					if (situation != null)
					{
						return situation;
					}
				}
			}
			return null;
		}

		public static bool IsSimHolographicallyProjected(Sim sim) 
		{
			HolographicProjectionSituation hpSituation = HolographicProjectionSituation.TryGetHolographicProjectionSituation(sim);
			// Only a sim listed in Guests counts; a host of the same situation does not.
			if (hpSituation != null && hpSituation.Guests.Contains(sim))
			{
				return true;
			}
			return false;
		}

		public static void ForceKillHolographicVisitorsSituation()
		{
			//Destroy all out of lot guests from the situation
			List<HolographicProjectionSituation> hpSituations = Situation.GetSituations<HolographicProjectionSituation>();
			foreach (HolographicProjectionSituation hSituation in hpSituations) 
			{
				hSituation.Exit();
				// Each situation is exited first, and then its remaining guests are removed and
				// packed up.
				hSituation.ForceDestroyGuests();
			}
		}

		void ForceDestroyGuests()
		{
			// Each pass removes the first guest; the loop ends once RemoveGuest has emptied
			// Guests.
			while (Guests.Count > 0)
			{
				Sim guest = Guests[0];
				RemoveGuest(guest, false);
				// The removed guest's description is reduced to a mini sim description.
				guest.SimDescription.PackUpToMiniSimDescription();
			}
		}
		#endregion

		#region ChildSituations
		/* Situation states. */
		public class Start : ChildSituation<HolographicProjectionSituation>
		{
			#region Constructors
			protected Start()
				: base()
			{ }

			public Start(HolographicProjectionSituation parent)
				: base(parent)
			{ }
			#endregion

			#region Initializor
			public override void Init(HolographicProjectionSituation parent)
			{
				// This preparation motive is removed again in Start's CleanUp.
				parent.Host.Motives.CreateMotive(parent.PreparationMotive());
				parent.IsStarted = true;

				foreach (Sim guest in parent.Guests)
				{
					// Each guest starts with a short-term wish to socialize with the host, using
					// InitialDesireToSocialize from the params.
					guest.SocialComponent.AddShortTermDesireToSocializeWith(parent.Host, parent.GetParams().InitialDesireToSocialize);

					// Projected guests don't need to tend to their motives
					guest.Motives.DisableMotive(CommodityKind.Hunger);
					guest.Motives.DisableMotive(CommodityKind.Social);
					guest.Motives.DisableMotive(CommodityKind.Bladder);
					guest.Motives.DisableMotive(CommodityKind.Hygiene);
					guest.Motives.DisableMotive(CommodityKind.Energy);
					guest.Motives.DisableMotive(CommodityKind.Fun);
				}

				parent.SetState(new Happening(parent));
			}
			#endregion

			protected override void CleanUp()
			{
				Parent.Host.Motives.RemoveMotive(Parent.PreparationMotive());
				base.CleanUp();
			}
		}

		public class Happening : ChildSituation<HolographicProjectionSituation>
		{
			/// <summary>
			/// Records which visit motive was created for each sim, so CleanUp removes exactly
			/// those motives.
			/// </summary>
			Dictionary<Sim, CommodityKind> foreignVisitMotives = new Dictionary<Sim, CommodityKind>();

			#region Constructors
			protected Happening()
				: base()
			{ }

			public Happening(HolographicProjectionSituation parent)
				: base(parent)
			{ }
			#endregion

			#region Helper Functions
			void AddBeAtForeignVisitMotive(Sim sim)
			{
				CommodityKind motive = Parent.BeAtHostedSituationMotive(sim);
				sim.Motives.CreateMotive(motive);
				foreignVisitMotives[sim] = motive;
			}

			void RemoveBeAtForeignVisitMotive(Sim sim)
			{
				CommodityKind motive = CommodityKind.None;
				foreignVisitMotives.TryGetValue(sim, out motive);

				if (motive != CommodityKind.None)
				{
					sim.Motives.RemoveMotive(motive);
				}
			}
			#endregion

			#region Initializor
			public override void Init(HolographicProjectionSituation parent)
			{
				CommodityKind hostMotive = parent.HostMotive();
				// OnHappening is empty in this class.
				parent.OnHappening();

				// Create host motive
				parent.Host.Motives.CreateMotive(hostMotive);
				// Create foreign visit motive for the host
				AddBeAtForeignVisitMotive(parent.Host);

				// The host's autonomous actions are cancelled so the new motives can take over.
				Situation.CancelAutonomousInteractions(parent.Host);

				foreach (Sim sim in parent.OtherHosts)
				{
					Situation.CancelAutonomousInteractions(sim);
					sim.Motives.CreateMotive(hostMotive);
					AddBeAtForeignVisitMotive(sim);
				}

				foreach (Sim guest in parent.Guests)
				{
					// Create foreign visit motives for all the guests
					AddBeAtForeignVisitMotive(guest);
					// A fresh definition is made for each host and guest pair, and each one is
					// added with the RefuseEntrance definition type.
					SituationSocial.Definition nonAutoRefuseEntrance = new NotAutonomousForSelectableSims("Ask to Leave", new string[0], null /* activeTopic */, false);
					AddSituationSpecificInteraction(guest, parent.Host, nonAutoRefuseEntrance, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");

					foreach (Sim host in parent.OtherHosts)
					{
						nonAutoRefuseEntrance = new NotAutonomousForSelectableSims("Ask to Leave", new string[0], null /* activeTopic */, false);
						AddSituationSpecificInteraction(guest, host, nonAutoRefuseEntrance, null, null, null, "Sims3.Gameplay.Autonomy.RefuseEntrance+Definition");
					}
				}

				//The holographic projection shows its own notification when it starts
				if (parent.Guests.Count > 0)
				{
					// The notification text uses the first guest's gender.
					string notification = Localization.LocalizeString(parent.Guests[0].IsFemale, sLocalizationKey+":VisitorSituationBeginsTNS");
					Sims3.UI.StyledNotification.Format format = new Sims3.UI.StyledNotification.Format(notification, StyledNotification.NotificationStyle.kSimTalking);
					StyledNotification.Show(format);
				}
			}
			#endregion

			/// <summary>
			/// CleanUp undoes Init: the host motive comes off the host and the other hosts, and the
			/// recorded visit motives come off everyone.
			/// </summary>
			protected override void CleanUp()
			{
				CommodityKind hostMotive = Parent.HostMotive();

				Parent.Host.Motives.RemoveMotive(hostMotive);
				RemoveBeAtForeignVisitMotive(Parent.Host);

				foreach (Sim sim in Parent.OtherHosts)
				{
					sim.Motives.RemoveMotive(hostMotive);
					RemoveBeAtForeignVisitMotive(sim);
				}

				foreach (Sim sim in Parent.Guests)
				{
					RemoveBeAtForeignVisitMotive(sim);
				}

				base.CleanUp();
			}
		}
		#endregion
	}
}
