/*
 * Runs a timed vaccination event on a lot for one Vaccinator Sim. Construction assigns the
 * Vaccinator a role, listens for the Vaccinator leaving conversations, and enters the
 * RouteEveryoneToLot child state. That state places a reaction broadcaster on the lot, routes
 * random NPCs there and sends the Vaccinator to the lot. Sims entering the broadcaster are vetted
 * and pushed into an ask interaction, after which they are tracked as seekers, interrupted seekers
 * or ignored Sims. Once the Vaccinator enters the broadcaster, two chained alarms end the session;
 * CleanUp then releases everyone, rates the session and applies career performance changes.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects.Vehicles;

namespace Sims3.Gameplay.Situations
{
	public class VaccinationSessionSituation : RootSituation
	{
		// Constants
		#region Localization
		private const string sLocalizationKey = "Gameplay/Situations/VaccinationSessionSituation";
		/// <summary>
		/// Builds the full key by joining the class key and the entry name with a colon, giving
		/// "Gameplay/Situations/VaccinationSessionSituation:name".
		/// </summary>
		protected virtual string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(VaccinationSessionSituation.sLocalizationKey + ":" + name, parameters);
		}
		protected virtual string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, VaccinationSessionSituation.sLocalizationKey + ":" + name, parameters);
		}
		/// <summary>
		/// Nested states append their own suffix to this key, so an override here moves their
		/// strings as well.
		/// </summary>
		public virtual string GetLocalizeKey()
		{
			return VaccinationSessionSituation.sLocalizationKey;
		}
		#endregion

		#region Tunables
		[Tunable, TunableComment("Broadcaster for pushing Sims into 'Ask For Vaccination' interaction.")]
		private static ReactionBroadcasterParams kAskForVaccinationBroadcasterParams = new ReactionBroadcasterParams();
		/// <summary>
		/// Only index 0 and index 1 are read, as percentage cutoffs between the bad, average and
		/// good bands in GetLocalizedFlavorTextAndCalculateBonus.
		/// </summary>
		[Tunable, TunableComment("The thresholds (by %success) for the 'ratings' of an vaccination session when it's done.  This affects only the flavor text in the TNS.  Format: (TotalMoneyEarnedBadToAverageThreshold, TotalMoneyEarnedAverageToGoodThreshold)")]
		private static int[] kSuccessRatingThreshold = new int[] { 75, 90 };
		/// <summary>
		/// Passed as the request count to BringRandomSimsToSession when the route state
		/// initializes, where it is still capped by the session maximum.
		/// </summary>
		[Tunable, TunableComment("Number of random Sims we bring from around town to come to start the Vaccination Session.  Note that more Sims than this will ultimately be involved in the Vaccination Session due to being sucked in by the broadcaster.")]
		private static int kNumSimsToInitiallyBring = 6;
		/// <summary>
		/// GetNumSimsCurrentlyInSession counts both active and interrupted seekers against this
		/// limit.
		/// </summary>
		[Tunable, TunableComment("Max Sims (fans) that the Vaccination Session will hold.  Setting this too high will cause performance problems.  If a new Sim routes into the broadcaster but the Vaccination Session already has this max number of vaccination seekers then the new Sim will continue on their way & not ask for an vaccination.")]
		private static int kMaxSimsInSessionAtAnyOneTime = 10;
		[Tunable, TunableComment("Max number of tiles between the Vaccinator Sim and the Fan in order for the Vaccinator Sim to *autonomously* vaccinate.  This prevents the Vaccinator Sim from autonomously routing to another Lot to vaccinate (since the radius of the reaction broadcaster for the Vaccination Session is so large).")]
		private static float kMaxDistanceForAutonomousSign = 10.0f;
		/// <summary>
		/// The first alarm fires after this value minus one hour and the second after one more
		/// hour, so the default of 2 gives a warning at hour 1 and the end at hour 2.
		/// </summary>
		[Tunable, TunableComment("Max number of Sim hours that the vaccination session will last for.  Time starts when Vaccinator Sim enters the range of the broadcaster (and hence doesn't start if they route fail before getting there). MUST be greater than 1 (i.e. 2 or more) because we're popping up a TNS with 1 hour remaining telling Players they have 1 hour left, if this is an issue come see RK.")]
		private static int kVaccinationSessionMaxDurationInHours = 2;
		/// <summary>
		/// Indexed 0, 1 and 2 for the bad, average and good results when the session ends.
		/// </summary>
		[Tunable, TunableComment("Career performance change based on success thresholds")]
		private static float[] kPerformanceChanges = new float[] { -20f, 10f, 20f };
		/// <summary>
		/// Applied once for each unit that NumVaccinations grows by.
		/// </summary>
		[Tunable, TunableComment("Career performance change based on handling a sim")]
		private static float kHandledSimBonus = 10f;
		/// <summary>
		/// Applied once for each unit that NumVaccinationsMissed grows by.
		/// </summary>
		[Tunable, TunableComment("Career performance change based on handling a sim")]
		private static float kIgnoredSimPenalty = -15f;
		#endregion

		#region Member Fields
		public Sim Vaccinator;
		public ReactionBroadcaster VaccinationSessionBroadcaster;

		/// <summary>
		/// Holds whichever of the two chained alarms is pending;
		/// OnVaccinationSessionOneHourRemaining overwrites it with the second alarm, and CleanUp
		/// removes it.
		/// </summary>
		public AlarmHandle VaccinationSessionTimer = AlarmHandle.kInvalidHandle;

		private int mNumVaccinations;
		private int mNumVaccinationsMissed;
		private bool mVaccinatorArrived;
		/// <summary>
		/// Created on the first AddVaccinationSeeker call, so null means no Sim has been added yet;
		/// every list check here guards against null.
		/// </summary>
		private List<Sim> mVaccinationSeekers;
		private List<Sim> mIgnoreList;
		/// <summary>
		/// Maps a Sim whose ask was interrupted to its ask state and the time left in that state,
		/// so PushAskInteraction can resume it.
		/// </summary>
		private Dictionary<Sim, Pair<Sim.AskForVaccinationState, float>> mInterruptedVaccinationSeekers;
		private EventListener mLeaveConversationListener;
		/// <summary>
		/// Set only when the maximum duration alarm fires; it picks the time-up reason text over
		/// the canceled text.
		/// </summary>
		private bool mRanFullDuration;
		#endregion

		#region Properties
		public bool VaccinatorArrived
		{
			get { return mVaccinatorArrived; }
		}

		public int NumVaccinations
		{
			get { return mNumVaccinations; }
			// Only increases are applied, and each one is scored as the difference, so setting 5
			// when the count is 3 adds 2 times HandledSimBonus; lower or equal values are ignored.
			set 
			{
				if (value > mNumVaccinations)
				{
					Vaccinator.CareerManager.Occupation.UpdatePerformanceOrExperience((value - mNumVaccinations) * HandledSimBonus);
					Vaccinator.CareerManager.UpdatePerformanceUI(Vaccinator.CareerManager.Occupation);
					mNumVaccinations = value; 
				}
			}
		}
		public int NumVaccinationsMissed
		{
			get { return mNumVaccinationsMissed; }
			// Works like NumVaccinations: raising the count from 1 to 3 applies 2 times
			// IgnoredSimPenalty, while decreases are dropped.
			set 
			{
				if (value > mNumVaccinationsMissed) 
				{
					Vaccinator.CareerManager.Occupation.UpdatePerformanceOrExperience((value - mNumVaccinationsMissed) * IgnoredSimPenalty);
					Vaccinator.CareerManager.UpdatePerformanceUI(Vaccinator.CareerManager.Occupation);
					mNumVaccinationsMissed = value; 
				}
			}
		}

		/// <summary>
		/// Reported to Occupation.SimCompletedTask in CleanUp; subclasses override it together with
		/// the other virtual tunable accessors.
		/// </summary>
		protected virtual TaskId Task
		{
			get { return TaskId.Vaccination; }
		}

		public ReactionBroadcasterParams AskForVaccinationBroadcasterParams
		{
			get { return VaccinationSessionSituation.kAskForVaccinationBroadcasterParams; }
		}

		protected virtual int[] SuccessRatingThreshold
		{
			get { return VaccinationSessionSituation.kSuccessRatingThreshold; }
		}

		public virtual int NumSimsToInitiallyBring
		{
			get { return VaccinationSessionSituation.kNumSimsToInitiallyBring; }
		}

		public virtual int MaxSimsInSessionAtAnyOneTime
		{
			get { return VaccinationSessionSituation.kMaxSimsInSessionAtAnyOneTime; }
		}

		public virtual float MaxDistanceForAutonomousSign
		{
			get { return VaccinationSessionSituation.kMaxDistanceForAutonomousSign; }
		}

		public virtual int VaccinationSessionMaxDurationInHours
		{
			get { return VaccinationSessionSituation.kVaccinationSessionMaxDurationInHours; }
		}

		protected virtual float[] PerformanceChanges
		{
			get { return VaccinationSessionSituation.kPerformanceChanges; }
		}

		protected virtual float HandledSimBonus
		{
			get { return VaccinationSessionSituation.kHandledSimBonus; }
		}

		protected virtual float IgnoredSimPenalty
		{
			get { return VaccinationSessionSituation.kIgnoredSimPenalty; } 
		}
		#endregion

		#region Initialization
		protected VaccinationSessionSituation()
		{
		}
		/// <summary>
		/// The Vaccinator's role is assigned before SetState, so the route state's Init runs with
		/// the Vaccinator already bound to this situation.
		/// </summary>
		protected VaccinationSessionSituation(Sim vaccinator, Lot lot)
			: base(lot)
		{
			this.Vaccinator = vaccinator;
			Vaccinator.AssignRole(this);
			// Removed in CleanUp; OnConversationLeft only acts on events where the Vaccinator is
			// the actor.
			mLeaveConversationListener = EventTracker.AddListener(EventTypeId.kLeftConversation, new ProcessEventDelegate(OnConversationLeft), Vaccinator);
			SetState(new RouteEveryoneToLot(this));
		}
		/// <summary>
		/// A factory method; it adds nothing beyond the constructor, and the constructor's SetState
		/// already starts the session.
		/// </summary>
		static public VaccinationSessionSituation Create(Sim vaccinator, Lot lot)
		{
			VaccinationSessionSituation vaccinationSession = new VaccinationSessionSituation(vaccinator, lot);

			return vaccinationSession;
		}
		#endregion

		#region Nested Classes
		private class RouteEveryoneToLot : ChildSituation<VaccinationSessionSituation>
		{
			/// <summary>
			/// Appended after the parent key, giving keys of the form parent key,
			/// "/RouteEveryoneToLot", a colon, then the entry name.
			/// </summary>
			private const string sLocalizationKey = "/RouteEveryoneToLot";
			private string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(Parent.GetLocalizeKey() + RouteEveryoneToLot.sLocalizationKey + ":" + name, parameters);
			}
			private string LocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, Parent.GetLocalizeKey() + RouteEveryoneToLot.sLocalizationKey + ":" + name, parameters);
			}

			protected RouteEveryoneToLot() 
			{
			}
			public RouteEveryoneToLot(VaccinationSessionSituation parent) 
				: base(parent)
			{
			}

			public override void Init(VaccinationSessionSituation parent)
			{
				if (this.Lot == null)
				{
					this.Exit();
				}

				// Every Sim that enters the broadcaster on the lot, the Vaccinator included, is
				// routed to OnEnterBroadcaster.
				parent.VaccinationSessionBroadcaster = new ReactionBroadcaster(parent.Lot, parent.AskForVaccinationBroadcasterParams, OnEnterBroadcaster);

				// Runs before the Vaccinator has arrived, so the Sims brought here start out
				// waiting for the Vaccinator.
				parent.BringRandomSimsToSession(parent.NumSimsToInitiallyBring);

				if (parent.Vaccinator.LotCurrent != parent.Lot)
				{
					// Cancels the interaction at position 1 in the Vaccinator's queue before the
					// forced lot visit is pushed.
					parent.Vaccinator.InteractionQueue.CancelNthInteraction(1);
					// Forces a user-directed lot visit; if routing fails, OnVaccinatorRouteFail
					// may end the situation.
					InteractionInstance ii = base.ForceSituationSpecificInteraction(parent.Lot, parent.Vaccinator, VisitCommunityLot.Singleton, null, null, OnVaccinatorRouteFail, new InteractionPriority(InteractionPriorityLevel.UserDirected));
					// When the visit interaction supports it, it is marked as taking the Sim to
					// work.
					ITakeSimToWorkLocation itsswl = ii as ITakeSimToWorkLocation;
					if (itsswl != null)
					{
						itsswl.SetTakingSimToWork();
					}
				}

				// Tell Vaccinator Sim to go to their Lot
				string tns = this.LocalizeString("Tns1GetToLocation", parent.Vaccinator, parent.Lot.Name);
				parent.Vaccinator.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, parent.Vaccinator.ObjectId);
			}

			/// <summary>
			/// Accepts a Sim for the ask interaction only if every check below passes; the
			/// Vaccinator always fails the first check, so the Vaccinator's own arrival reaches the
			/// else branch of OnEnterBroadcaster.
			/// </summary>
			private bool ValidTest(Sim sim)
			{
				if (sim == Parent.Vaccinator)
				{
					return false;
				}

				// People living with the Vaccinator can't get a vaccination
				if (Parent.LivingWithVaccinator(sim))
				{
					return false;
				}

				// NPCs performing a service can't get a vaccination
				if (sim.IsPerformingAService)
				{
					return false;
				}

				// We only care about adults/elders
				if (sim.SimDescription.ChildOrBelow)
				{
					return false;
				}

				// Ignored Sims stay out for the rest of the session unless OnParticipantDeleted
				// removes them from the list.
				if (Parent.IsInIgnoreList(sim))
				{
					return false;
				}

				// NPC drivers can't get a vaccination
				if (CarNpcManager.Singleton.NpcDriversManager.IsNpcDriver(sim))
				{
					return false;
				}

				// Make sure Sim isn't already asking for a vaccination
				if (Parent.IsAskingAlready(sim))
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Sims are admitted while active plus interrupted seekers number fewer than the
			/// maximum; with the default of 10 and 10 already counted, a new Sim is turned away.
			/// </summary>
			private void OnEnterBroadcaster(Sim s, ReactionBroadcaster broadcaster)
			{
				if (Parent.GetNumSimsCurrentlyInSession() < Parent.MaxSimsInSessionAtAnyOneTime && ValidTest(s))
				{
					Parent.PushAskInteraction(s);
				}
				else
				{
					// Timer for the Vaccination Session will start when the Vaccinator Sim enters the radius of the broadcaster.
					if (Parent.VaccinatorArrived == false && s == Parent.Vaccinator)
					{
						Parent.SetVaccinatorArrived();
						string tns = LocalizeString(Parent.Vaccinator.IsFemale, "Tns2VaccinationSessionStarting", Parent.Vaccinator, Parent.Lot.Name, Parent.VaccinationSessionMaxDurationInHours);
						Parent.Vaccinator.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, Parent.Vaccinator.ObjectId);
						string reason = string.Format("Vaccination Session 1 hour remaining - Vaccinator: {0}", Parent.Vaccinator);
						// With the default duration of 2 this alarm fires after 1 hour and then
						// chains the final one-hour alarm.
						Parent.VaccinationSessionTimer = Parent.Vaccinator.AddAlarm(Parent.VaccinationSessionMaxDurationInHours - 1, TimeUnit.Hours, Parent.OnVaccinationSessionOneHourRemaining, reason, AlarmType.DeleteOnReset);
					}
				}
			}

			/// <summary>
			/// Once the Vaccinator has arrived, a route failure no longer ends the session.
			/// </summary>
			private void OnVaccinatorRouteFail(Sim actor, float x)
			{
				// If the Vaccinator Sim can't connect with any roads in order to come to your Lot, we KO the Vaccination Session because it can't run since that Vaccinator Sim doesn't exist.
				if (Parent.VaccinatorArrived == false)
				{
					Exit();
				}
			}
		}
		#endregion

		#region User-Facing Effects
		/// <summary>
		/// Releases the broadcaster, the alarm, the listener and the Vaccinator's role, then lets
		/// seekers go, scores the session and clears the collections.
		/// </summary>
		protected override void CleanUp()
		{
			if (VaccinationSessionBroadcaster != null)
			{
				VaccinationSessionBroadcaster.Dispose();
				VaccinationSessionBroadcaster = null;
			}

			Vaccinator.RemoveAlarm(VaccinationSessionTimer);
			VaccinationSessionTimer = AlarmHandle.kInvalidHandle;

			EventTracker.RemoveListener(mLeaveConversationListener);

			Vaccinator.RemoveRole(this);

			// Seekers are released before the results notice so their ask interactions are
			// canceled while the session still counts as arrived.
			if (mVaccinatorArrived == true || mVaccinationSeekers != null)
			{
				if (mVaccinationSeekers != null)
				{
					// RemoveVaccinationSeeker takes the Sim out of the list, so each pass shrinks
					// the count and the loop ends.
					while (mVaccinationSeekers.Count > 0)
					{
						Sim sim = mVaccinationSeekers[0];
						NotifyVaccinationSeekerToStopWaitingForVaccination(sim);
						RemoveVaccinationSeeker(sim);
					}
				}

				if (mInterruptedVaccinationSeekers != null)
				{
					this.mInterruptedVaccinationSeekers.Clear();
				}
			}

			// This goes before we null any of the collections for interacting Sims, so that CareerManager.UpdatePerformanceUI... can continue to show Gold Star vs. Nothing.
			ShowVaccinationSessionOverTns();
			// Reported whether the session ran its full length or was canceled.
			Occupation.SimCompletedTask(Vaccinator, Task, null);

			mVaccinationSeekers = null;
			mInterruptedVaccinationSeekers = null;
			mIgnoreList = null;
			mVaccinatorArrived = false;

			base.CleanUp();
		}
		
		private string GetLocalizedReasonSessionOverText()
		{
			if (mRanFullDuration)
			{
				return LocalizeString("TnsTimeUp");
			}
			else
			{
				return LocalizeString("TnsCanceled");
			}
		}

		/// <summary>
		/// Computes the integer success percentage and applies the matching performance change; for
		/// example, 8 vaccinations and 2 misses give 800 / 10 = 80, which with the default
		/// thresholds 75 and 90 is average and applies PerformanceChanges[1].
		/// </summary>
		private string GetLocalizedFlavorTextAndCalculateBonus()
		{
			int percentage = 0;
			// With no vaccinations the percentage stays 0, which avoids dividing by zero when both
			// counts are 0 and puts the result in the bad band.
			if (NumVaccinations > 0)
			{
				percentage = (NumVaccinations * 100) / (NumVaccinationsMissed + NumVaccinations);
			}

			if (percentage < SuccessRatingThreshold[0])
			{
				// A bad result with no misses, such as a session where no one asked, gets the bad
				// flavor text but no performance penalty.
				if (NumVaccinationsMissed > 0)
				{
					Vaccinator.CareerManager.Occupation.UpdatePerformanceOrExperience(PerformanceChanges[0]);
					Vaccinator.CareerManager.UpdatePerformanceUI(Vaccinator.CareerManager.Occupation);
				}

				return LocalizeString(Vaccinator.IsFemale, "TnsFlavorTextBadPerformance", Vaccinator);
			}
			else if (percentage < SuccessRatingThreshold[1])
			{
				Vaccinator.CareerManager.Occupation.UpdatePerformanceOrExperience(PerformanceChanges[1]);
				Vaccinator.CareerManager.UpdatePerformanceUI(Vaccinator.CareerManager.Occupation);

				// Only average and good results send the successful-session event.
				SendEventSuccessfullyHeld();

				return LocalizeString(Vaccinator.IsFemale, "TnsFlavorTextAveragePerformance", Vaccinator, Lot);
			}
			else
			{
				Vaccinator.CareerManager.Occupation.UpdatePerformanceOrExperience(PerformanceChanges[2]);
				Vaccinator.CareerManager.UpdatePerformanceUI(Vaccinator.CareerManager.Occupation);

				SendEventSuccessfullyHeld();

				return LocalizeString(Vaccinator.IsFemale, "TnsFlavorTextGoodPerformance", Vaccinator, Lot);
			}
		}

		protected virtual void SendEventSuccessfullyHeld()
		{
			EventTracker.SendEvent(EventTypeId.kHeldSuccessfulVaccinationSession, Vaccinator);
		}
		
		private string GetResultsText()
		{
			// The second argument is the total number of Sims who asked, handled plus missed.
			return LocalizeString("TnsResults", NumVaccinations, (NumVaccinationsMissed +  NumVaccinations));
		}
		#endregion

		#region BackEnd
		/// <summary>
		/// Exit is called for the Vaccinator, but the checks below still run for the same
		/// participant afterwards.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			if (participant == Vaccinator)
			{
				Exit();
			}

			if (IsInSeekersList(participant))
			{
				// We can't do this in CleanUp because resetting Vaccinator would cause us to notify during CleanUp()
				NotifyVaccinationSeekerToStopWaitingForVaccination(participant);
				RemoveVaccinationSeeker(participant);
			}

			// The list checks are independent, so a Sim found in more than one collection is
			// removed from each.
			if (IsInInterruptedList(participant))
			{
				mInterruptedVaccinationSeekers.Remove(participant);
			}

			if (IsInIgnoreList(participant))
			{
				RemoveFromIgnoreList(participant);
			}
		}

		private void ShowVaccinationSessionOverTns()
		{
			// Called before the collections are nulled in CleanUp; building the flavor text also
			// applies the final performance change.
			string ary = GetLocalizedReasonSessionOverText();
			string flavor = GetLocalizedFlavorTextAndCalculateBonus();
			string results = GetResultsText();
			string tns = LocalizeString("TnsVaccinationSessionOver", ary, flavor, results);
			Vaccinator.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, Vaccinator.ObjectId);
		}

		/// <summary>
		/// Replaces the stored timer handle with the final alarm so CleanUp removes the one still
		/// pending.
		/// </summary>
		private void OnVaccinationSessionOneHourRemaining()
		{
			string reason = string.Format("Vaccination Session max duration reached - Vaccinator: {0}", Vaccinator);
			VaccinationSessionTimer = Vaccinator.AddAlarm(1, TimeUnit.Hours, OnVaccinationSessionMaxDurationReached, reason, AlarmType.DeleteOnReset);
			string tns = LocalizeString(Vaccinator.IsFemale, "Tns3OneHourLeft", Vaccinator, 1);
			Vaccinator.ShowTNSIfSelectable(tns, StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, Vaccinator.ObjectId);
		}

		private void OnVaccinationSessionMaxDurationReached()
		{
			mRanFullDuration = true;
			Exit();
		}

		/// <summary>
		/// When the Vaccinator leaves a conversation with an ignored Sim, that Sim is sent home;
		/// returning Keep leaves the listener in place until CleanUp removes it.
		/// </summary>
		private ListenerAction OnConversationLeft(Event e)
		{
			Sim targetSim = e.TargetObject as Sim;
			if (targetSim != null)
			{
				if (e.Actor == Vaccinator)
				{
					if (IsInIgnoreList(targetSim))
					{
						Sim.MakeSimGoHome(targetSim, false);
					}
				}
			}
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Returns the first vaccination session among the Sim's situations, or null if it has
		/// none.
		/// </summary>
		public static VaccinationSessionSituation GetVaccinationSessionSituation(Sim sim)
		{
			VaccinationSessionSituation vaccinationSession = null;
			List<Situation> situations = sim.Autonomy.SituationComponent.Situations;
			foreach (Situation s in situations)
			{
				vaccinationSession = s as VaccinationSessionSituation;
				if (vaccinationSession != null)
				{
					break;
				}
			}
			return vaccinationSession;
		}
		#endregion

		#region Seekers
		/// <summary>
		/// Duplicates are skipped, so a Sim is added to the list, given the role and given the
		/// social only once.
		/// </summary>
		public void AddVaccinationSeeker(Sim sim)
		{
			if (mVaccinationSeekers == null)
			{
				mVaccinationSeekers = new List<Sim>();
			}

			if (!mVaccinationSeekers.Contains(sim))
			{
				mVaccinationSeekers.Add(sim);
				sim.AssignRole(this);
				AddInteraction(sim);
			}
		}
		public bool IsInSeekersList(Sim sim)
		{
			return (mVaccinationSeekers != null && mVaccinationSeekers.Contains(sim));
		}
		/// <summary>
		/// Removes the role even when the Sim was not in the list.
		/// </summary>
		public void RemoveVaccinationSeeker(Sim sim)
		{
			if (mVaccinationSeekers != null)
			{
				sim.RemoveRole(this);		
				mVaccinationSeekers.Remove(sim);
			}
		}
		#endregion

		#region Ignore List
		/// <summary>
		/// A Sim moved here is taken out of the active and interrupted seekers, so it no longer
		/// counts toward the session limit.
		/// </summary>
		public void AddToIgnoreList(Sim sim)
		{
			if (IsInSeekersList(sim))
			{
				RemoveVaccinationSeeker(sim);
			}
			if (IsInInterruptedList(sim))
			{
				mInterruptedVaccinationSeekers.Remove(sim);
			}

			if (mIgnoreList == null)
			{
				mIgnoreList = new List<Sim>();
			}

			if (!mIgnoreList.Contains(sim))
			{
				mIgnoreList.Add(sim);
			}
		}
		public bool IsInIgnoreList(Sim sim)
		{
			return (mIgnoreList != null && mIgnoreList.Contains(sim));
		}
		public void RemoveFromIgnoreList(Sim sim)
		{
			if (mIgnoreList != null)
			{
				mIgnoreList.Remove(sim);
			}
		}
		#endregion

		#region Interrupted List
		/// <summary>
		/// If an entry already exists for the Sim, the first saved state is kept and later saves
		/// are ignored.
		/// </summary>
		public void SaveAskForVaccinationState(Sim sim, Sim.AskForVaccinationState askState, float timeRemainingInState)
		{
			if (mInterruptedVaccinationSeekers == null)
			{
				mInterruptedVaccinationSeekers = new Dictionary<Sim, Pair<Sim.AskForVaccinationState, float>>();
			}

			if (!mInterruptedVaccinationSeekers.ContainsKey(sim))
			{
				Pair<Sim.AskForVaccinationState, float> p = new Pair<Sim.AskForVaccinationState, float>(askState, timeRemainingInState);
				mInterruptedVaccinationSeekers.Add(sim, p);
			} 
		}
		/// <summary>
		/// Consumes the saved entry, so a second call for the same Sim returns false; on a miss the
		/// outputs default to Failure and zero time.
		/// </summary>
		public bool RetrieveAskForVaccinationState(Sim sim, out Sim.AskForVaccinationState savedAskState, out float savedTimeRemainingInAskState)
		{
			bool retrieved = false;
			savedAskState = Sim.AskForVaccinationState.Failure;
			savedTimeRemainingInAskState = 0;

			Pair<Sim.AskForVaccinationState, float> p;
			if (mInterruptedVaccinationSeekers != null && mInterruptedVaccinationSeekers.TryGetValue(sim, out p))
			{
				savedAskState = p.First;
				savedTimeRemainingInAskState = p.Second;
				mInterruptedVaccinationSeekers.Remove(sim);
				retrieved = true;
			}

			return retrieved;
		}
		public bool IsInInterruptedList(Sim sim)
		{
			return (mInterruptedVaccinationSeekers != null && mInterruptedVaccinationSeekers.ContainsKey(sim));
		}
		/// <summary>
		/// Does nothing before the Vaccinator arrives; after that, only a Sim currently in the ask
		/// interaction is given a script-cancel exit reason.
		/// </summary>
		private void NotifyVaccinationSeekerToStopWaitingForVaccination(Sim sim)
		{
			if (this.mVaccinatorArrived)
			{
				if (sim.CurrentInteraction is Sim.AskForVaccination)
				{
					sim.AddExitReason(ExitReason.CanceledByScript);
				}
			}
		}
		#endregion

		#region Other Public Interfaces
		/// <summary>
		/// Linear scan by distance from the Vaccinator; on equal distances the earlier seeker wins,
		/// and an empty or missing list yields null.
		/// </summary>
		public Sim GetNearestVaccinationSeeker()
		{
			if (mVaccinationSeekers == null)
			{
				return null;
			}

			Sim sim = null;
			float nearestDistance = Single.MaxValue;
			foreach (Sim s in mVaccinationSeekers)
			{
				float distance = Vaccinator.GetDistanceToObject(s);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					sim = s;
				}
			}

			return sim;
		}

		public void SetVaccinatorArrived()
		{
			mVaccinatorArrived = true;
		}
		#endregion

		#region BringSim
		private bool LivingWithVaccinator(Sim sim)
		{
			return (sim.Household == Vaccinator.Household);
		}

		/// <summary>
		/// Only Sims with the Germy buff pass, and they then go through every general check as
		/// well.
		/// </summary>
		private bool BringRandomSickSimTest(Sim sim, Lot lot)
		{
			if (sim.BuffManager.HasElement(BuffNames.Germy))
			{
				return BringRandomSimTest(sim, lot);
			}

			return false;
		}

		/// <summary>
		/// Rejects player-controlled Sims, Sims already on the lot, the Vaccinator's household,
		/// Sims visible on screen outside map view, Sims already known to the session, and Sims at
		/// work.
		/// </summary>
		private bool BringRandomSimTest(Sim sim, Lot lot)
		{
			if (!sim.IsNPC)
			{
				return false;
			}

			if (sim.LotCurrent == lot)
			{
				return false;
			}

			if (LivingWithVaccinator(sim))
			{
				return false;
			}

			if (!CameraController.IsMapViewModeEnabled() && World.IsObjectOnScreen(sim.ObjectId))
			{
				return false;
			}

			if (IsInSeekersList(sim))
			{
				return false;
			}

			if (IsInInterruptedList(sim))
			{
				return false;
			}

			if (IsInIgnoreList(sim))
			{
				return false;
			}

			if (sim.IsAtWork)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Interrupted seekers count as in the session, so their places stay held while they are
		/// away.
		/// </summary>
		private int GetNumSimsCurrentlyInSession()
		{
			int numSeekers = 0;
			if (mVaccinationSeekers != null)
			{
				numSeekers += mVaccinationSeekers.Count;
			}

			if (mInterruptedVaccinationSeekers != null)
			{
				numSeekers += mInterruptedVaccinationSeekers.Count;
			}

			return numSeekers;
		}

		/// <summary>
		/// Caps the request at the free places; for example, with 7 Sims counted, a maximum of 10
		/// and a request of 6, only 3 are brought.
		/// </summary>
		public void BringRandomSimsToSession(int numSimsRequested)
		{
			int numSeekers = GetNumSimsCurrentlyInSession();
			if (numSeekers >= MaxSimsInSessionAtAnyOneTime)
			{
				return;
			}

			int simsToBring = numSimsRequested;
			if (numSimsRequested + numSeekers > MaxSimsInSessionAtAnyOneTime)
			{
				simsToBring = MaxSimsInSessionAtAnyOneTime - numSeekers;
			}

			int sick = 0;
			// When the product is installed, Germy Sims are tried first; the return value is
			// treated as the number routed.
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				sick = Lot.RouteRandomNPCSimsHere(simsToBring, BringRandomSickSimTest, OnVaccinateeRouteFail);
			}
			// If the sick pass filled the whole request, no general pass is needed.
			if (sick == simsToBring)
			{
				return;
			}

			// The general pass asks only for the shortfall left by the sick pass.
			int count = Lot.RouteRandomNPCSimsHere(simsToBring - sick, BringRandomSimTest, OnVaccinateeRouteFail);
		}

		/// <summary>
		/// Requests one replacement Sim whenever a routed Sim fails before becoming a seeker.
		/// </summary>
		void OnVaccinateeRouteFail(Sim actor, float x)
		{
			if (!IsInSeekersList(actor))
			{
				BringRandomSimsToSession(1);
			}
		}
		#endregion

		#region Other BackEnd Stuff
		/// <summary>
		/// An interrupted Sim resumes its saved state and time, and its saved entry is consumed;
		/// any other Sim starts out waiting for the Vaccinator to arrive.
		/// </summary>
		protected virtual void PushAskInteraction(Sim s)
		{
			Sim.AskForVaccinationState savedAskState;
			float savedTimeRemainingInAskState;
			Sim.AskForVaccination question = null;
			if (RetrieveAskForVaccinationState(s, out savedAskState, out savedTimeRemainingInAskState))
			{
				question = Sim.PushAskForVaccination(s, Vaccinator, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, 1), savedAskState, savedTimeRemainingInAskState);
			}
			else
			{
				question = Sim.PushAskForVaccination(s, Vaccinator, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, 1), Sim.AskForVaccinationState.WaitingForVaccinatorToArrive);
			}
			// Links the interaction back to this session before the Sim is tracked as a seeker.
			question.VaccinationSessionSituation = this;
			AddVaccinationSeeker(s);
		}

		/// <summary>
		/// Treats the Sim as already asking if its queue holds an AskForVaccination that is not an
		/// AskForDiagnosis, or a social interaction keyed "Vaccinate".
		/// </summary>
		protected virtual bool IsAskingAlready(Sim sim)
		{
			foreach (InteractionInstance ii in sim.InteractionQueue.InteractionList)
			{
				if (ii is Sim.AskForVaccination && !(ii is Sim.AskForDiagnosis))
				{
					return true;
				}
				else
				{
					SocialInteractionB sii = ii as SocialInteractionB;
					if (sii != null)
					{
						SocialInteractionB.Definition idef = sii.InteractionDefinition as SocialInteractionB.Definition;
						if (idef != null)
						{
							if (idef.Key == "Vaccinate")
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Registers a situation-specific "Vaccinate" social involving the seeker and the
		/// Vaccinator; its key matches the one IsAskingAlready looks for.
		/// </summary>
		protected virtual void AddInteraction(Sim sim)
		{
			SituationSocial.Definition definition = new SituationSocial.Definition("Vaccinate", new string[0], null, false);
			AddSituationSpecificInteraction(sim, Vaccinator, definition, null, null, null, "Sims3.Gameplay.Autonomy.Vaccinate+Definition");
		}
		#endregion
	}
}
