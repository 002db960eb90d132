/*
 * Runs a maid's visit as a state machine of nested child situations that replace each other
 * through SetState. WaitToRoute delays arrival, routes to the lot, and hands off to StartCleaning,
 * which starts a finish timer on the parent and enters Cleaning. Cleaning polls for remaining work
 * and can divert to BeInappropriate, HangAroundBeforeLeaving or QuitCauseOfBonehilda. The parent's
 * finish alarm cleans the lot and sends the maid away whatever child state is active, while
 * firing, dismissal and EndService give other exits. Children share the parent's IsInappropriate
 * flag, cooldown timestamp and cached list of inappropriate actions.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Locations;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using System.Collections.Generic;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.Services
{
	public class MaidSituation : ServiceSituation
	{
		/// <summary>
		/// Rolled once per visit; it lengthens the maximum cleaning time, enables BeInappropriate
		/// diversions and re-adds the trait while hanging around.
		/// </summary>
		protected bool IsInappropriate;

		private AlarmHandle mTimeToFinishHandle;
		/// <summary>
		/// Alone state at the last read of InappropriateActions, used to spot the change to being
		/// alone.
		/// </summary>
		private bool mMaidWasAlone;
		private List<Maid.ActionFinder> mInappropriateActions;
		private DateAndTime mStartTime;
		/// <summary>
		/// Cleaning waits kInappropriateCooldownTime minutes past this before another diversion.
		/// </summary>
		private DateAndTime mLastSuccessfulInappropriateAction;

		public MaidSituation()
		{
		}

		public MaidSituation(Service service, Lot lot, Sim worker, int cost)
			: base(service, lot, worker, cost)
		{
			worker.AssignRole(this);
			Worker.Autonomy.Motives.MaxEverything();
			Worker.Autonomy.Motives.FreezeDecayEverythingExcept();
			Worker.Autonomy.AllowedToRunMetaAutonomy = false;
			// Removed for the working period; only HangAroundBeforeLeaving adds it back, and only
			// for a maid flagged inappropriate.
			Worker.TraitManager.RemoveElement(TraitNames.Inappropriate);
			IsInappropriate = RandomUtil.RandomChance01(Maid.kChanceToBeInappropriate);
			SetState(new WaitToRoute(this));
			ScheduleSwitchWorkerToServiceOutfit();
		}

		private void OnStartCleaning()
		{
			// Hours drawn from a Gaussian bounded by MinCleaningTime and a maximum that is longer
			// for an inappropriate maid.
			float time = RandomUtil.RandomFloatGaussianDistribution(Maid.MinCleaningTime, (IsInappropriate ? Maid.kMaxCleaningTimeInappropriate : Maid.MaxCleaningTime));
			// Owned by the parent rather than Cleaning, so it survives child state changes and is
			// removed only in CleanUp.
			mTimeToFinishHandle = AlarmManager.AddAlarm(time, TimeUnit.Hours, new AlarmTimerCallback(TimeToFinish), "Maid finishing", AlarmType.DeleteOnReset, Worker);
			mStartTime = SimClock.CurrentTime();
			// Starting the cooldown here makes an inappropriate maid wait a full cooldown before
			// her first diversion.
			mLastSuccessfulInappropriateAction = mStartTime;
		}

		public override string NotEnoughFundsMessage()
		{
			return "Gameplay/Services/Maid:NotEnoughFunds";
		}

		private void TimeToFinish()
		{
			Lot.MagicallyCleanUp();
			NPCLeavingMessage(LeavingReason.NPCJobDone);
			SetState(new LeaveLot<MaidSituation>(this));
		}

		public override void SetToLeave()
		{
			NPCLeavingMessage(LeavingReason.NPCDismissed);
			SetState(new LeaveLot<MaidSituation>(this));
		}

		/// <summary>
		/// Base firing logic runs first, then the maid reacts to the firer before leaving.
		/// </summary>
		public override void SetToFire(Sim serviceSim, Sim firer)
		{
			base.SetToFire(serviceSim, firer);
			SetState(new NPCIsFired(firer, this));
		}

		public override void RestoreMotives()
		{
			base.RestoreMotives();
			// Beyond the base restore, the worker becomes marryable again.
			Worker.SimDescription.Marryable = true;
		}

		public override void EndService()
		{
			RestoreMotives();
			Worker.Service = null;
			mDestroyWorkerOnExit = false;
			Exit();
		}

		protected override void CleanUp()
		{
			AlarmManager.RemoveAlarm(mTimeToFinishHandle);
			base.CleanUp();
		}

		/// <summary>
		/// Rebuilt when null, when empty, or when the maid has just become alone after not being
		/// alone. BeInappropriate removes every finder it tries, so the list drains over episodes
		/// and is then refilled.
		/// </summary>
		private List<Maid.ActionFinder> InappropriateActions
		{
			get
			{
				bool flag = Maid.MaidIsAlone(this);
				if (flag && !mMaidWasAlone)
				{
					mInappropriateActions = null;
				}
				mMaidWasAlone = flag;
				if (((mInappropriateActions == null) || (mInappropriateActions.Count == 0)))
				{
					mInappropriateActions = new List<Maid.ActionFinder>(Maid.GetInappropriateActions(this));
				}
				return mInappropriateActions;
			}
		}

		public class WaitToRoute : ChildSituation<MaidSituation>
		{
			private AlarmHandle mAlarmHandle;

			private WaitToRoute()
			{
			}

			public WaitToRoute(MaidSituation parent)
				: base(parent)
			{
			}

			public override void Init(MaidSituation parent)
			{
				// Arrival waits DelayBeforeArriving hours; RouteToLot gets StartCleaning as its
				// follow-on state type.
				mAlarmHandle = AlarmManager.AddAlarm(Maid.DelayBeforeArriving, TimeUnit.Hours, new AlarmTimerCallback(TimeToRoute), "Maid waiting to route", AlarmType.DeleteOnReset, parent.Worker);
			}

			private void TimeToRoute()
			{
				Parent.SetState(new RouteToLot<MaidSituation, StartCleaning>(Parent));
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}
		}

		public class StartCleaning : ChildSituation<MaidSituation>
		{
			private StartCleaning()
			{
			}

			public StartCleaning(MaidSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// Transient state: it starts the parent's finish timer and moves on to Cleaning at
			/// once.
			/// </summary>
			public override void Init(MaidSituation parent)
			{
				Parent.OnStartCleaning();
				Parent.SetState(new Cleaning(Parent));
			}
		}

		public class Cleaning : ChildSituation<MaidSituation>
		{
			private AlarmHandle mHandle = AlarmHandle.kInvalidHandle;
			private int mChecksWithNothingLeft;

			private Cleaning()
			{
			}

			public Cleaning(MaidSituation parent)
				: base(parent)
			{
			}

			public override void Init(MaidSituation parent)
			{
				// CleanUp removes this motive, so every re-entry into Cleaning, including returns
				// from BeInappropriate, creates it again.
				parent.Worker.Autonomy.Motives.CreateMotive(CommodityKind.BeMaid);
				parent.Worker.WorkMotive = CommodityKind.BeMaid;
				mHandle = Parent.Worker.AddAlarmRepeating(Maid.CheckTime, TimeUnit.Minutes, new AlarmTimerCallback(CheckIfEverythingCleaned), Maid.CheckTime, TimeUnit.Minutes, "Time for maid to check if everything is cleaned", AlarmType.AlwaysPersisted);
			}

			protected override void CleanUp()
			{
				Parent.Worker.Autonomy.Motives.RemoveMotive(CommodityKind.BeMaid);
				Parent.Worker.WorkMotive = CommodityKind.None;
				AlarmManager.RemoveAlarm(mHandle);
				base.CleanUp();
			}

			private void CheckIfEverythingCleaned()
			{
				// A diversion needs all four: flagged maid, cooldown elapsed, a current
				// interaction that is not a TraitNeat one, and a successful chance roll. Otherwise
				// the continue-cleaning check runs.
				if ((Parent.IsInappropriate && SimClock.ElapsedTime(TimeUnit.Minutes, Parent.mLastSuccessfulInappropriateAction) > Maid.kInappropriateCooldownTime) && (OkToInterruptCurrentInteraction() && RandomUtil.RandomChance01(Maid.kCheckTimeChanceToBeInappropriate)))
				{
					Parent.SetState(new BeInappropriate(Parent));
				}
				else if (!ShouldMaidContinueCleaning())
				{
					// When the Bonehilda check has just set QuitCauseOfBonehilda, this return
					// keeps HangAroundBeforeLeaving from replacing it.
					if ((Parent.Worker.BuffManager.HasElement(BuffNames.Scared) && Parent.Worker.BuffManager.GetElement(BuffNames.Scared).BuffOrigin == Origin.FromSeeingBonehilda))
					{
						return;
					}
					Parent.SetState(new HangAroundBeforeLeaving(Parent));
				}
			}

			/// <summary>
			/// Order of tests: a Bonehilda sim in the maid's room sets the scared buff, switches
			/// state and returns false. Then remaining messes or a queued BeMaid interaction reset
			/// the counter and return true. Otherwise a grace counter applies; with
			/// NumChecksWithNothingLeft of 2, idle checks return true, true, then false.
			/// </summary>
			private bool ShouldMaidContinueCleaning()
			{
				Lot lot = Parent.Lot;
				Sim[] simAArray = Lot.GetObjects<Sim>();
				foreach (Sim actor in simAArray)
				{
					if ((actor.SimDescription.IsBonehilda && actor.RoomId == Parent.Worker.RoomId))
					{
						Parent.Worker.BuffManager.AddElement(BuffNames.Scared, Origin.FromSeeingBonehilda);
						Parent.SetState(new QuitCauseOfBonehilda(Parent));
						return false;
					}
				}

				if (((lot.FindObjectToClean() != null) || lot.HasCleanAllAblePuddlesOrBurntTiles() || lot.HasUnmadeBed()))
				{
					mChecksWithNothingLeft = 0;
					return true;
				}

				InteractionQueue queue = Parent.Worker.InteractionQueue;
				if (queue != null)
				{
					InteractionInstance inter = queue.GetHeadInteraction();
					if (inter != null)
					{
						if (inter.SatisfiesCommodity(CommodityKind.BeMaid))
						{
							mChecksWithNothingLeft = 0;
							return true;
						}
					}
				}

				if (mChecksWithNothingLeft < Maid.NumChecksWithNothingLeft)
				{
					mChecksWithNothingLeft++;
					return true;
				}

				return false;
			}

			/// <summary>
			/// False only when the current interaction has a tradeoff that satisfies TraitNeat; no
			/// interaction or no tradeoff allows interrupting.
			/// </summary>
			private bool OkToInterruptCurrentInteraction()
			{
				bool flag = true;
				if (Parent.Worker.CurrentInteraction != null)
				{
					Tradeoff tradeoff = Parent.Worker.CurrentInteraction.InteractionObjectPair.Tradeoff;
					if (tradeoff != null)
					{
						flag = !tradeoff.SatisfiesCommodity(CommodityKind.TraitNeat);
					}
				}
				return flag;
			}
		}

		public class BeInappropriate : ChildSituation<MaidSituation>
		{
			private AlarmHandle mAlarmHandle;

			private BeInappropriate()
			{
			}

			public BeInappropriate(MaidSituation parent) : base(parent)
			{
			}

			public override void Init(MaidSituation parent)
			{
				// The time cap is armed before any action is chosen, so it applies however the
				// episode unfolds.
				mAlarmHandle = Parent.Worker.AddAlarm(Maid.kMaximimTimeToSpendBeingInappropriate, TimeUnit.Minutes, new AlarmTimerCallback(ForceReturnToCleaning), "Time for maid to go back to cleaning", AlarmType.AlwaysPersisted);

				IGameObject target = null;
				InteractionDefinition interactionDefinition = null;
				// Iterates a shuffled copy because the loop removes entries from the cached list.
				List<Maid.ActionFinder> functionFinders = new List<Maid.ActionFinder>(Parent.InappropriateActions);
				RandomUtil.RandomizeListOfObjects<Maid.ActionFinder>(functionFinders);
				for (int i = 0; i < functionFinders.Count; i++)
				{
					Maid.ActionFinder actionFinder = functionFinders[i];
					// Removed even when the finder returns null, so failed finders are not retried
					// until the list is rebuilt.
					Parent.InappropriateActions.Remove(actionFinder);
					InteractionObjectPair interactionObjectPair = actionFinder(Parent);
					if (interactionObjectPair != null)
					{
						target = interactionObjectPair.Target;
						interactionDefinition = interactionObjectPair.InteractionDefinition;
						break;
					}
				}
				if ((interactionDefinition != null) && (target != null))
				{
					// Success stamps the cooldown; failure returns to Cleaning without stamping,
					// leaving the earlier timestamp.
					ForceSituationSpecificInteraction(target, parent.Worker, interactionDefinition, null, ReturnToCleaning, ReturnToCleaningFail, InteractionPriorityLevel.Autonomous);
				} 
				else
				{
					// No usable action counts as an episode: the cooldown is stamped and cleaning
					// resumes.
					ReturnToCleaning(null, 0f); 
				}
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			private void ForceReturnToCleaning()
			{
				// After the cap, the cooldown is stamped and a UserCanceled exit reason is added
				// to end the worker's current interaction.
				Parent.mLastSuccessfulInappropriateAction = SimClock.CurrentTime();
				Parent.Worker.AddExitReason(ExitReason.UserCanceled);
			}

			private void ReturnToCleaningFail(Sim s, float f)
			{
				Parent.SetState(new Cleaning(Parent));
			}

			private void ReturnToCleaning(Sim s, float f)
			{
				Parent.mLastSuccessfulInappropriateAction = SimClock.CurrentTime();
				Parent.SetState(new Cleaning(Parent));
			}
		}

		public class HangAroundBeforeLeaving : ChildSituation<MaidSituation>
		{
			private AlarmHandle mAlarmHandle;

			private HangAroundBeforeLeaving()
			{
			}

			public HangAroundBeforeLeaving(MaidSituation parent)
				: base(parent)
			{
			}

			public override void Init(MaidSituation parent)
			{
				mAlarmHandle = AlarmManager.AddAlarm(Maid.DelayBeforeLeaving, TimeUnit.Hours, new AlarmTimerCallback(TimeToRoute), "Maid waiting to leave", AlarmType.DeleteOnReset, parent.Worker);
				if (Parent.IsInappropriate)
				{
					Parent.Worker.TraitManager.AddElement(TraitNames.Inappropriate);
				}
			}

			private void TimeToRoute()
			{
				Parent.NPCLeavingMessage(LeavingReason.NPCJobDone);
				Parent.SetState(new LeaveLot<MaidSituation>(Parent));
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			/// <summary>
			/// Tops up the leave alarm after socializing; with an extra wait of 2 hours and 0.5
			/// left, it passes 1.5 hours to UpdateAlarmTime, while 3 hours left changes nothing.
			/// </summary>
			public override void OnSocializedWith(Sim sim)
			{
				float num = AlarmManager.GetTimeLeft(mAlarmHandle, TimeUnit.Hours);
				if (num < Maid.ExtraWaitTimeAfterSocializing)
				{
					float time = (Maid.ExtraWaitTimeAfterSocializing - num);
					AlarmManager.UpdateAlarmTime(mAlarmHandle, time, TimeUnit.Hours);
				}
			}
		}

		public class NPCIsFired : ChildSituation<MaidSituation>
		{
			private Sim mFirer;

			private NPCIsFired()
			{
			}

			public NPCIsFired(Sim firer, MaidSituation parent)
				: base(parent)
			{
				mFirer = firer;
			}

			public override void Init(MaidSituation parent)
			{
				// Liking at or below 20 picks Insult, 50 or more or a romantic relationship picks
				// Cry on Shoulder, and anything else, such as 35 non-romantic, picks Chat.
				Relationship relationship = Relationship.Get(parent.Worker, mFirer, true);
				if (relationship.LTR.Liking <= 20f)
				{
					SituationSocial.Definition definition = new SituationSocial.Definition("Insult", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
				}
				else if (relationship.LTR.Liking >= 50f || LTRData.Get(relationship.LTR.CurrentLTR).IsRomantic)
				{
					SituationSocial.Definition definition = new SituationSocial.Definition("Cry on Shoulder", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
				}
				else
				{
					SituationSocial.Definition definition = new SituationSocial.Definition("Chat", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
				}
			}

			/// <summary>
			/// Used for both success and failure, so the maid leaves and the sim passed in is fired
			/// whichever way the social ends.
			/// </summary>
			public void OnFinished(Sim actor, float x)
			{
				Parent.NPCLeavingMessage(LeavingReason.NPCFired);
				Parent.SetState(new LeaveLot<MaidSituation>(Parent));
				Parent.Service.FireSim(actor);
			}
		}

		public class QuitCauseOfBonehilda : ChildSituation<MaidSituation>
		{
			private QuitCauseOfBonehilda()
			{
			}

			public QuitCauseOfBonehilda(MaidSituation parent)
				: base(parent)
			{
			}

			public override void Init(MaidSituation parent)
			{
				// Only teens or older react; for younger workers Init does nothing.
				if (parent.Worker.SimDescription.TeenOrAbove)
				{
					Lot lot = Parent.Lot;
					parent.Worker.InteractionQueue.CancelAllInteractions();
					RequestWalkStyle(parent.Worker, Sim.WalkStyle.Run);
					ForceSituationSpecificInteraction(lot, Parent.Worker, new Maid.QuitBecauseOfBonehilda.Definition(), null, null, null);
					// The service is cleared for the lot and ended before the drive-away
					// interaction is forced.
					parent.Worker.Service.ClearServiceForLot(lot);
					parent.Worker.Service.EndService(parent.Worker.SimDescription);
					ForceSituationSpecificInteraction(lot, Parent.Worker, new DriveAwayInServiceCar.Definition(Parent.Car), null, null, null);
				}
			}
		}
	}
}
