/*
 * Runs a two-Sim visit to a lot as three states in turn: both Sims route to the lot, then SimA
 * starts a social with SimB, then they hang out until a timer runs out. The root situation assigns
 * both roles, starts a repeating pulse alarm and sets BothGoToLot as the first state. Each state
 * sets its own alarm and either calls SetState on the parent to move on or calls Exit. MeetUp sets
 * mHaveBothSimsArrivedAtTheLot, and until then the pulse ignores its ending checks (late hour,
 * motive distress, a Sim leaving the lot). Each CleanUp removes the alarms, roles or desires that
 * its Init or constructor added.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Services;
using Sims3.UI.Controller;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;

namespace Sims3.Gameplay.Situations
{
	public class InviteToLotSituation : RootSituation
	{
		/// <summary>
		/// Used by BothGoToLot.Init when GameUtils.IsDowntownWorld is true; otherwise the 2-hour
		/// value below applies.
		/// </summary>
		[Tunable, TunableComment("Num Sim hours to wait for BothGoToLot before giving up on InviteToLotSituation in Downtown world")]
		private static float kNumHoursForBothGoToLotToWaitBeforeGivingUpInDownTown = 3.5f;

		[Tunable, TunableComment("Num Sim hours to wait for BothGoToLot before giving up on InviteToLotSituation")]
		private static float kNumHoursForBothGoToLotToWaitBeforeGivingUp = 2f;

		[Tunable, TunableComment("Num Sim hours to wait for MeetUp before giving up on InviteToLotSituation")]
		private static float kNumHoursForMeetUpToWaitBeforeGivingUp = 1f;

		[Tunable, TunableComment("Num Sim hours to hang out at lot before situation exits")]
		private static float kNumHoursForHangingOutToWaitBeforeExiting = 2f;

		/// <summary>
		/// Added in both directions when HangingOut starts, and removed in its CleanUp.
		/// </summary>
		[Tunable, TunableComment("Desire intensity (range 0 - 1000) to socialize with Sim when at the lot with him")]
		private static float kDesireToSocialize = 100f;

		/// <summary>
		/// Serves as both the first delay and the repeat interval, so the first Pulse runs 20
		/// minutes after construction.
		/// </summary>
		[Tunable, TunableComment("Num Sim minutes between pulses")]
		private static int kPulseMinutes = 20;

		/// <summary>
		/// Checked against one failure counter that both Sims share in BothGoToLot; with 4, routing
		/// fails five times in total before the situation exits.
		/// </summary>
		[Tunable, TunableComment("Num gotos to push before giving up (for NPCs)")]
		private static int kMaxNumGotoFailsForNPCs = 4;

		[Tunable, TunableComment("Num gotos to push before giving up (for selectable Sims)")]
		private static int kMaxNumGotoFailsForSelectableSims = 2;

		/// <summary>
		/// MeetUp retries while mNumFails is below this; with 2, a third failed social moves on to
		/// HangingOut.
		/// </summary>
		[Tunable, TunableComment("Num socials to push during meetup before giving up")]
		private static int kMaxNumMeetUpFails = 2;

		public readonly Sim SimA;

		public readonly Sim SimB;

		public readonly bool IsDate;

		/// <summary>
		/// Set to true only by MeetUp.Init; until then Pulse does nothing.
		/// </summary>
		private bool mHaveBothSimsArrivedAtTheLot;

		/// <summary>
		/// Repeating alarm owned by SimA; CleanUp removes it.
		/// </summary>
		private AlarmHandle mPulse = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Returns the first InviteToLotSituation in the Sim's situation list where the Sim is SimA
		/// or SimB, or null if there is none.
		/// </summary>
		public static InviteToLotSituation FindInviteToLotSituationInvolving(Sim sim)
		{
			foreach (Situation situation in sim.Autonomy.SituationComponent.Situations)
			{
				InviteToLotSituation inviteToLotSituation = situation as InviteToLotSituation;
				if ((inviteToLotSituation != null) && ((inviteToLotSituation.SimA == sim) || (inviteToLotSituation.SimB == sim)))
				{
					return inviteToLotSituation;
				}
			}
			return null;
		}

		public InviteToLotSituation()
		{
		}

		/// <summary>
		/// The values that AssignRole returns are stored as SimA and SimB before the pulse alarm
		/// and the first state are set up.
		/// </summary>
		public InviteToLotSituation(Sim simA, Sim simB, Lot lot) : base(lot)
		{
			SimA = simA.AssignRole(this);
			SimB = simB.AssignRole(this);
			mPulse = AlarmManager.AddAlarmRepeating(kPulseMinutes, TimeUnit.Minutes, Pulse, kPulseMinutes, TimeUnit.Minutes, "InviteToLot pulse", AlarmType.AlwaysPersisted, SimA);
			SetState(new BothGoToLot(this));
		}

		/// <summary>
		/// IsDate is set after the chained constructor has already set BothGoToLot; in this code
		/// only MeetUp and HangingOut read it.
		/// </summary>
		public InviteToLotSituation(Sim simA, Sim simB, Lot lot, bool isDate) : this(simA, simB, lot)
		{
			IsDate = isDate;
		}

		/// <summary>
		/// The || chain stops at the first true check, so each pulse shows at most one
		/// notification: lateness first, then SimA's motives, SimB's motives, SimA leaving, SimB
		/// leaving.
		/// </summary>
		private void Pulse()
		{
			if (mHaveBothSimsArrivedAtTheLot && (TooLate() || (MotivesLow(SimA) || MotivesLow(SimB)) || (SimHasLeftLot(SimA, SimB) || SimHasLeftLot(SimB, SimA))))
			{
				Exit();
			}
		}

		/// <summary>
		/// The deletion of either Sim ends the whole situation.
		/// </summary>
		protected override void OnParticipantDeleted(Sim participant)
		{
			if ((participant == SimA) || (participant == SimB))
			{
				Exit();
			}
		}

		protected override void CleanUp()
		{
			SimA.RemoveRole(this);
			SimB.RemoveRole(this);
			AlarmManager.RemoveAlarm(mPulse);
			base.CleanUp();
		}

		private bool AreBothSimsOnTheLot()
		{
			return (SimA.LotCurrent == Lot) && (SimB.LotCurrent == Lot);
		}

		/// <summary>
		/// When it is too late, the message goes to SimA if SimA is an NPC, otherwise to SimB if
		/// SimB is an NPC; with two non-NPCs it still returns true but shows nothing.
		/// </summary>
		private bool TooLate()
		{
			if (VisitSituation.IsTooLateToVisit())
			{
				if (SimA.IsNPC)
				{
					ShowMessageGettingLate(SimA);
				}
				else if (SimB.IsNPC)
				{
					ShowMessageGettingLate(SimB);
				}
				return true;
			}
			return false;
		}

		private void ShowMessageGettingLate(Sim actor)
		{
			string localisedMessage = Localization.LocalizeString(actor.IsFemale, "Gameplay/Situations/InviteToLotSituation:GettingLate", new object[0]);
			StyledNotification.Show(new StyledNotification.Format(localisedMessage, actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage));
		}

		/// <summary>
		/// Returns true on motive distress for any Sim, but shows the message only for NPCs.
		/// </summary>
		private bool MotivesLow(Sim sim)
		{
			if (sim.Motives.InMotiveDistress)
			{
				if (sim.IsNPC)
				{
					ShowMessageMotivesLow(sim);
				}
				return true;
			}
			return false;
		}

		private void ShowMessageMotivesLow(Sim actor)
		{
			string localisedMessage = Localization.LocalizeString(actor.IsFemale, "Gameplay/Situations/InviteToLotSituation:MotivesLow", new object[0]);
			StyledNotification.Show(new StyledNotification.Format(localisedMessage, actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage));
		}

		/// <summary>
		/// The message is shown only when the Sim leaving is the active Sim, and it is attached to
		/// the other Sim's ObjectId.
		/// </summary>
		private bool SimHasLeftLot(Sim sim, Sim other)
		{
			if (sim.LotCurrent != Lot)
			{
				if (sim.IsActiveSim)
				{
					ShowMessageActorLeft(sim, other);
				}
				return true;
			}
			return false;
		}

		private void ShowMessageActorLeft(Sim leaver, Sim other)
		{
			string localisedMessage = Localization.LocalizeString(leaver.IsFemale, "Gameplay/Situations/InviteToLotSituation:ActiveActorLeft", new object[]
			{
				leaver
			});
			StyledNotification.Show(new StyledNotification.Format(localisedMessage, other.ObjectId, StyledNotification.NotificationStyle.kSystemMessage));
		}

		/// <summary>
		/// First state: sends both Sims to the parent's lot and exits if they don't both arrive
		/// before the alarm fires.
		/// </summary>
		public class BothGoToLot : ChildSituation<InviteToLotSituation>
		{
			private AlarmHandle mAlarmHandle;

			/// <summary>
			/// One counter for both Sims, so failures by either Sim count toward the same limit.
			/// </summary>
			private int mNumFails;

			protected BothGoToLot()
			{
			}

			public BothGoToLot(InviteToLotSituation parent) : base(parent)
			{
			}

			/// <summary>
			/// SimA's GoToLot is pushed only if one targeting this lot isn't already queued. SimB's
			/// is created before it is forced so that a horse can be added to its Followers first.
			/// </summary>
			public override void Init(InviteToLotSituation parent)
			{
				Sim simA = parent.SimA;
				Lot lot = parent.Lot;
				if (!simA.InteractionQueue.HasInteractionOfTypeAndTarget(GoToLot.Singleton, lot))
				{
					ForceSituationSpecificInteraction(lot, simA, GoToLot.Singleton, null, OnRouteToLotSucceeded, OnRouteToLotFailed, InteractionPriorityLevel.UserDirected);
				}
				GoToLot goToLot = CreateSituationSpecificInteraction(lot, parent.SimB, GoToLot.Singleton, new InteractionPriority(InteractionPriorityLevel.UserDirected), null, OnRouteToLotSucceeded, OnRouteToLotFailed) as GoToLot;
				Sim item;
				if (HorseManager.NpcShouldRideHorse(parent.SimB, out item))
				{
					SimIFace.Lazy.Add<List<Sim>, Sim>(ref goToLot.Followers, item);
				}
				ForceSituationSpecificInteraction(parent.SimB, goToLot);
				float num;
				if (GameUtils.IsDowntownWorld())
				{
					num = InviteToLotSituation.kNumHoursForBothGoToLotToWaitBeforeGivingUpInDownTown;
				}
				else
				{
					num = InviteToLotSituation.kNumHoursForBothGoToLotToWaitBeforeGivingUp;
				}
				this.mAlarmHandle = AlarmManager.AddAlarm(num, TimeUnit.Hours, TimeOut, "Waiting for Sims to get to lot", AlarmType.AlwaysPersisted, Parent.SimA);
			}

			/// <summary>
			/// Runs for each Sim that arrives. When SimA arrives while SimB is still routing,
			/// nothing happens; when SimB then arrives, both are on the lot and MeetUp starts.
			/// </summary>
			private void OnRouteToLotSucceeded(Sim actor, float x)
			{
				if (Parent.AreBothSimsOnTheLot())
				{
					Parent.SetState(new MeetUp(Parent));
				}
			}

			/// <summary>
			/// Outside a yielding context the situation exits at once. A Sim that is already on the
			/// lot despite the failure counts as arrived; otherwise GoToLot is retried until the
			/// shared counter reaches its limit.
			/// </summary>
			private void OnRouteToLotFailed(Sim actor, float x)
			{
				if (!Simulator.CheckYieldingContext(false))
				{
					Exit();
					return;
				}
				if (actor.LotCurrent != Parent.Lot)
				{
					int num = InviteToLotSituation.kMaxNumGotoFailsForNPCs;
					if (actor.IsSelectable)
					{
						num = InviteToLotSituation.kMaxNumGotoFailsForSelectableSims;
					}
					if (mNumFails >= num)
					{
						if (actor.IsNPC)
						{
							ShowMessageRouteFail(actor);
						}
						Exit();
						return;
					}
					this.mNumFails++;
					ForceSituationSpecificInteraction(Parent.Lot, actor, GoToLot.Singleton, null, OnRouteToLotSucceeded, OnRouteToLotFailed, InteractionPriorityLevel.UserDirected);
					return;
				}
				else
				{
					OnRouteToLotSucceeded(actor, x);
				}
			}

			private void ShowMessageRouteFail(Sim actor)
			{
				string localisedMessage = Localization.LocalizeString(actor.IsFemale, "Gameplay/Situations/InviteToLotSituation:RouteFail", new object[0]);
				StyledNotification.Show(new StyledNotification.Format(localisedMessage, actor.ObjectId, StyledNotification.NotificationStyle.kSystemMessage));
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(this.mAlarmHandle);
				base.CleanUp();
			}

			/// <summary>
			/// At most one message, checking SimA before SimB.
			/// </summary>
			private void TimeOut()
			{
				Sim simA = Parent.SimA;
				Sim simB = Parent.SimB;
				Lot lot = Parent.Lot;
				if (ShouldShowFail(simA, lot))
				{
					ShowMessageRouteFail(simA);
				}
				else if (ShouldShowFail(simB, lot))
				{
					ShowMessageRouteFail(simB);
				}
				Exit();
			}

			/// <summary>
			/// Only an NPC that is neither on the lot nor running an interaction that targets it
			/// counts as failed; selectable Sims never get the message.
			/// </summary>
			private bool ShouldShowFail(Sim s, Lot desiredLot)
			{
				if (s.IsNPC)
				{
					InteractionInstance currentInteraction = s.CurrentInteraction;
					if (s.LotCurrent != desiredLot && (currentInteraction == null || currentInteraction.GetTargetLot() != desiredLot))
					{
						return true;
					}
				}
				return false;
			}
		}

		public class MeetUp : ChildSituation<InviteToLotSituation>
		{
			private int mNumFails;

			/// <summary>
			/// Changed to the online-dating social in Init if the two Sims met online.
			/// </summary>
			private string mSocial = "Chat";

			private AlarmHandle mAlarmHandle;

			private AlarmHandle mDelayAlarm;

			protected MeetUp()
			{
			}

			public MeetUp(InviteToLotSituation parent) : base(parent)
			{
			}

			/// <summary>
			/// Setting the arrival flag here turns on the Pulse exit checks for the rest of the
			/// situation.
			/// </summary>
			public override void Init(InviteToLotSituation parent)
			{
				parent.mHaveBothSimsArrivedAtTheLot = true;
				Sim simA = parent.SimA;
				Sim simB = parent.SimB;
				if (OnlineDatingManager.DidSimsMeetOnline(simA.SimDescription.SimDescriptionId, simB.SimDescription.SimDescriptionId))
				{
					this.mSocial = "Online Dating Chat";
				}
				base.ForceSituationSpecificInteraction(simA, simB, new SocialInteractionA.Definition(this.mSocial, null, null, false), null, OnSocialSucceeded, OnSocialFailed);
				this.mAlarmHandle = AlarmManager.AddAlarm(InviteToLotSituation.kNumHoursForMeetUpToWaitBeforeGivingUp, TimeUnit.Hours, TimeOut, "Waiting for Sims to get to lot", AlarmType.AlwaysPersisted, Parent.SimA);
			}

			private void OnSocialSucceeded(Sim actor, float x)
			{
				Parent.SetState(new HangingOut(Parent));
			}

			/// <summary>
			/// Dates go straight to HangingOut. Other visits retry after a one-minute delay on a
			/// DeleteOnReset alarm, up to kMaxNumMeetUpFails times, and then hang out anyway.
			/// </summary>
			private void OnSocialFailed(Sim actor, float x)
			{
				if (Parent.IsDate)
				{
					Parent.SetState(new HangingOut(Parent));
					return;
				}
				if (mNumFails < InviteToLotSituation.kMaxNumMeetUpFails)
				{
					mDelayAlarm = AlarmManager.AddAlarm(1f, TimeUnit.Minutes, TrySocialAgain, "Invite To Lot Social Failure Delay", AlarmType.DeleteOnReset, Parent.SimA);
					mNumFails++;
					return;
				}
				Parent.SetState(new HangingOut(Parent));
			}

			private void TrySocialAgain()
			{
				base.ForceSituationSpecificInteraction(Parent.SimA, Parent.SimB, new SocialInteractionA.Definition(this.mSocial, null, null, false), null, OnSocialSucceeded, OnSocialFailed);
			}

			/// <summary>
			/// Handles are reset to kInvalidHandle after removal.
			/// </summary>
			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(this.mAlarmHandle);
				this.mAlarmHandle = AlarmHandle.kInvalidHandle;
				AlarmManager.RemoveAlarm(this.mDelayAlarm);
				this.mDelayAlarm = AlarmHandle.kInvalidHandle;
				base.CleanUp();
			}

			/// <summary>
			/// Every path out of MeetUp, whether success, failure or timeout, leads to HangingOut.
			/// </summary>
			private void TimeOut()
			{
				Parent.SetState(new HangingOut(Parent));
			}
		}

		public class HangingOut : ChildSituation<InviteToLotSituation>
		{
			private AlarmHandle mAlarmHandle;

			protected HangingOut()
			{
			}

			public HangingOut(InviteToLotSituation parent) : base(parent)
			{
			}

			/// <summary>
			/// The timeout alarm is set first, then mutual short-term desire is added and a
			/// GroupingSituation is started with the IsDate flag.
			/// </summary>
			public override void Init(InviteToLotSituation parent)
			{
				this.mAlarmHandle = AlarmManager.AddAlarm(InviteToLotSituation.kNumHoursForHangingOutToWaitBeforeExiting, TimeUnit.Hours, TimeOut, "Waiting for Sims to hang out before leaving", AlarmType.AlwaysPersisted, Parent.SimA);
				Sim simA = parent.SimA;
				Sim simB = parent.SimB;
				simA.SocialComponent.AddShortTermDesireToSocializeWith(simB, InviteToLotSituation.kDesireToSocialize);
				simB.SocialComponent.AddShortTermDesireToSocializeWith(simA, InviteToLotSituation.kDesireToSocialize);
				GroupingSituation.StartGroupingSituation(simA, simB, Parent.IsDate);
			}

			protected override void CleanUp()
			{
				Parent.SimB.SocialComponent.RemoveShortTermDesireToSocializeWith(Parent.SimA);
				Parent.SimA.SocialComponent.RemoveShortTermDesireToSocializeWith(Parent.SimB);
				AlarmManager.RemoveAlarm(this.mAlarmHandle);
				base.CleanUp();
			}

			/// <summary>
			/// Ends the situation once the hang-out hours have passed.
			/// </summary>
			private void TimeOut()
			{
				Exit();
			}
		}
	}
}
