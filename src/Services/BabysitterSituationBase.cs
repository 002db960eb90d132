/*
 * Runs a hired babysitter visit as a chain of nested child states. The constructor freezes the
 * worker's motives and enters WaitToRoute, whose alarm starts the route to the lot, which leads to
 * Babysitting. Babysitting sets motives, starts a repeating CheckForChild alarm stored on the
 * parent, and hands off to ParentsAreStillHome or ParentsHaveLeft. Those two poll every three
 * minutes and swap into each other, and ParentsHaveLeft moves on to BabysitUntilParentsReturn
 * after a set time. Dismissal, job completion and firing all end in LeaveLot, and EndService
 * restores motives and removes the check alarm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Services
{
	public class BabysitterSituationBase : ServiceSituation
	{
		public class WaitToRoute : ChildSituation<BabysitterSituationBase>
		{
			AlarmHandle mAlarmHandle;

			private WaitToRoute()
			{ }
			public WaitToRoute(BabysitterSituationBase parent)
				: base(parent)
			{ }
			public override void Init(BabysitterSituationBase parent)
			{
				// The delay is in game hours and comes from the virtual DelayBeforeArriving, so
				// subclasses can change it; the handle is kept so CleanUp can cancel the alarm.
				mAlarmHandle = AlarmManager.AddAlarm(parent.DelayBeforeArriving(), Sims3.Gameplay.Utilities.TimeUnit.Hours, TimeToRoute, "Babysitter waiting to route", AlarmType.DeleteOnReset, parent.Worker);
			}
			void TimeToRoute()
			{
				RouteToLot<BabysitterSituationBase, Babysitting> state;
				// A ButlerSituation is told the service is starting and walks to the lot; any
				// other situation uses RouteToLot. Both routes use the same Babysitter.DriveTime.
				if (Parent is ButlerSituation)
				{
					Parent.OnServiceStarting();
					state = new Sims3.Gameplay.Services.ServiceSituation.WalkToLot<BabysitterSituationBase, Babysitting>(Parent);
				}
				else
				{
					state = new Sims3.Gameplay.Services.ServiceSituation.RouteToLot<BabysitterSituationBase, Babysitting>(Parent);
				}
				state.SetRouteTime(Babysitter.DriveTime);
				Parent.SetState(state);
			}

			protected override void CleanUp()
			{
				// Removing the alarm stops TimeToRoute from firing after this state has already
				// been replaced.
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}
		}

		public class Babysitting : ChildSituation<BabysitterSituationBase>
		{
			bool mbInformedFireDepartment;

			private Babysitting()
			{ }
			public Babysitting(BabysitterSituationBase parent)
				: base(parent)
			{ }
			public override void Init(BabysitterSituationBase parent)
			{
				Parent.OnArriveOnLot();
				Parent.SetMotivesAndCommodities();
				// The alarm handle is stored on the parent rather than in this state because Init
				// switches to another state straight away; EndService removes it through the
				// worker.
				parent.mCheckForChildAlarm = Parent.Worker.AddAlarmRepeating(Babysitter.BabysitterCheckForChildTime, Sims3.Gameplay.Utilities.TimeUnit.Minutes, CheckForChild,
					Babysitter.BabysitterCheckForChildTime, Sims3.Gameplay.Utilities.TimeUnit.Minutes, "Babysitter: Check for Child", AlarmType.DeleteOnReset);

				// A lot with no household counts as parents home, so it always starts in
				// ParentsAreStillHome.
				if (Parent.ParentsAreHome())
				{
					Parent.SetState(new ParentsAreStillHome(parent));
				}
				else
				{
					Parent.SetState(new ParentsHaveLeft(parent));
				}
			}

			protected override void CleanUp()
			{
				base.CleanUp();
			}

			public void CheckForChild()
			{
				// Terminate the service if kids leave the lot.
				if (Parent.ServiceTerminated())
				{
					return;
				}

				bool bLotHasFire = Parent.Lot.IsFireOnLot();

				// The flag limits the fire department call and notification to once per fire. It
				// is set even when no Firefighter instance exists, so that fire is not reported
				// again. Once the fire is gone the flag clears, and a later fire is reported anew.
				if (bLotHasFire && !mbInformedFireDepartment)
				{
					mbInformedFireDepartment = true;

					Firefighter firefighter = Firefighter.Instance;
					if (firefighter != null)
					{
						firefighter.MakeServiceRequest(Lot, true, Parent.Worker.ObjectId);
						string txt = Localization.LocalizeString("Gameplay/Services/Babysitter:CalledFireDept", new object[0]);
						StyledNotification.Format notification = new StyledNotification.Format(txt, Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
						StyledNotification.Show(notification);
					}
				}
				else if (!bLotHasFire)
				{
					mbInformedFireDepartment = false;
				}

				// These two flags record whether the worker's current interaction already feeds
				// someone or involves a household child. Both are passed to the needs check so it
				// does not interrupt that work.
				bool alreadyAttendingChild = false;
				bool preparingFood = false;
				List<Sim> extendedHouseholdsSims = Parent.GetExtendedHouseholdSims();

				if (Parent.Worker.CurrentInteraction != null)
				{
					if (Parent.Worker.CurrentInteraction.SatisfiesCommodity(CommodityKind.Hunger))
					{
						preparingFood = true;
					}

					Sim targetSim = Parent.Worker.CurrentInteraction.Target as Sim;
					if (targetSim != null && targetSim.SimDescription.ChildOrBelow && extendedHouseholdsSims.Contains(targetSim))
					{
						alreadyAttendingChild = true;
					}
					else
					{
						GameObject target = Parent.Worker.CurrentInteraction.Target as GameObject;
						if (target != null)
						{
							foreach (Sim actor in target.ActorsUsingMe)
							{
								if (extendedHouseholdsSims.Contains(actor) && actor.SimDescription.ChildOrBelow)
								{
									alreadyAttendingChild = true;
									break;
								}
							}
						}

						// Only interactions at autonomous priority or lower can be preempted. If
						// autonomy finds a clearly better child-focused action, the current one is
						// cancelled and the check ends, so the worker can choose again.
						if (Parent.Worker.CurrentInteraction.GetPriority().Level <= InteractionPriorityLevel.Autonomous)
						{
							InteractionInstance interaction = Parent.Worker.Autonomy.FindBestAction();
							if (interaction != null && Parent.IsInteractionBetterThanCurrent(interaction))
							{
								Parent.Worker.AddExitReason(ExitReason.CanceledByScript);
								return;
							}
						}
					}
				}

				bool sameRoom = false;

				// Attend to Needs
				foreach (Sim sim in extendedHouseholdsSims)
				{
					if (sim.IsAtHome && sim.SimDescription.ChildOrBelow && sim.RoomId == Parent.Worker.RoomId)
					{
						sameRoom = true;
					}
					if (Babysitter.CanAttendToSim(sim) && Babysitter.AttendToNeedsOfSim(Parent.Worker, sim, alreadyAttendingChild, preparingFood))
					{
						return;
					}
				}

				// When the worker is not in a room with a household child and is not cooking, an
				// interaction seen on two checks in a row is ended. For example, if one check
				// stores id 7 and the next still finds id 7, the interaction gets
				// ExitReason.Finished.
				if (Parent.RequireBeInSameRoom && !sameRoom && !preparingFood)
				{
					if (Parent.Worker.CurrentInteraction != null)
					{
						if (Parent.Worker.CurrentInteraction.Id == Parent.LastInteractionId)
						{
							Parent.Worker.AddExitReason(ExitReason.Finished);
						}
						Parent.LastInteractionId = Parent.Worker.CurrentInteraction.Id;
					}
				}
			}
		}

		public class ParentsAreStillHome : ChildSituation<BabysitterSituationBase>
		{
			AlarmHandle mBabysitterShouldLeaveAlarm;
			AlarmHandle mParentsLeaveAlarm;

			private ParentsAreStillHome()
			{ }
			public ParentsAreStillHome(BabysitterSituationBase parent)
				: base(parent)
			{ }
			public override void Init(BabysitterSituationBase parent)
			{
				parent.Worker.GreetSimOnLot(parent.Lot);
				// Polls every three game minutes until no teen or older household member remains
				// on the lot.
				mParentsLeaveAlarm = AlarmManager.AddAlarmRepeating(3f, Sims3.Gameplay.Utilities.TimeUnit.Minutes, CheckForParentsLeave, 3f, Sims3.Gameplay.Utilities.TimeUnit.Minutes,
					"Waiting for parents to leave", AlarmType.DeleteOnReset, parent.Worker);
				if (!(Parent.IsLiveInService))
				{
					// Hours until Babysitter.EndTime from the current hour of the day, floored at
					// MinBabysittingTime. If EndTime is 24 and the clock reads 22, the alarm is
					// set for 2 hours unless MinBabysittingTime is larger. A negative difference,
					// once the end time has passed, also falls back to the minimum. Live-in
					// services get no such alarm.
					float alarmTime = Math.Max(Babysitter.EndTime - Sims3.Gameplay.Utilities.SimClock.Hours24, Babysitter.MinBabysittingTime);
					mBabysitterShouldLeaveAlarm = AlarmManager.AddAlarm(alarmTime, Sims3.Gameplay.Utilities.TimeUnit.Hours, TimeToLeave, "Waiting for babysitter to leave", AlarmType.DeleteOnReset, parent.Worker);
				}
			}

			public void TimeToLeave()
			{
				Parent.SetToJobDone();
			}

			public void CheckForParentsLeave()
			{
				if (!Parent.ParentsAreHome())
				{
					Parent.SetState(new ParentsHaveLeft(Parent));
				}
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mBabysitterShouldLeaveAlarm);
				AlarmManager.RemoveAlarm(mParentsLeaveAlarm);
				base.CleanUp();
			}
		}

		public class ParentsHaveLeft : ChildSituation<BabysitterSituationBase>
		{
			AlarmHandle mBabysitterShouldHunkerDown;
			AlarmHandle mParentsReturnAlarm;

			private ParentsHaveLeft()
			{ }
			public ParentsHaveLeft(BabysitterSituationBase parent)
				: base(parent)
			{ }
			public override void Init(BabysitterSituationBase parent)
			{
				parent.Worker.GreetSimOnLot(parent.Lot);
				mParentsReturnAlarm = AlarmManager.AddAlarmRepeating(3f, Sims3.Gameplay.Utilities.TimeUnit.Minutes, CheckForParentsReturn, 3f, Sims3.Gameplay.Utilities.TimeUnit.Minutes,
					"Waiting for parents to leave alarm", AlarmType.DeleteOnReset, parent.Worker);
				// If the parents stay away ParentsAwayForRealTime hours, the state moves to
				// BabysitUntilParentsReturn. An earlier return goes back to ParentsAreStillHome,
				// and CleanUp then cancels this alarm.
				mBabysitterShouldHunkerDown = AlarmManager.AddAlarm(Babysitter.ParentsAwayForRealTime, Sims3.Gameplay.Utilities.TimeUnit.Hours, TimeToHunkerDown, "Waiting for parents to leave alarm", AlarmType.DeleteOnReset, parent.Worker);
			}

			public void TimeToHunkerDown()
			{
				Parent.SetState(new BabysitUntilParentsReturn(Parent));
			}

			public void CheckForParentsReturn()
			{
				if (Parent.ParentsAreHome())
				{
					Parent.SetState(new ParentsAreStillHome(Parent));
				}
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mBabysitterShouldHunkerDown);
				AlarmManager.RemoveAlarm(mParentsReturnAlarm);
				base.CleanUp();
			}
		}

		public class BabysitUntilParentsReturn : ChildSituation<BabysitterSituationBase>
		{
			AlarmHandle mParentsReturnAlarm;

			#region State
			private BabysitUntilParentsReturn()
			{ }
			public BabysitUntilParentsReturn(BabysitterSituationBase parent)
				: base(parent)
			{ }
			public override void Init(BabysitterSituationBase parent)
			{
				mParentsReturnAlarm = AlarmManager.AddAlarmRepeating(3f, Sims3.Gameplay.Utilities.TimeUnit.Minutes, CheckForParentsReturn, 3f, Sims3.Gameplay.Utilities.TimeUnit.Minutes,
					"Waiting for parents to leave alarm", AlarmType.DeleteOnReset, parent.Worker);
			}
			#endregion

			public void CheckForParentsReturn()
			{
				// Unlike ParentsHaveLeft, a return here ends the state through the virtual
				// ParentsReturn, which by default finishes the job and leaves.
				if (Parent.ParentsAreHome())
				{
					Parent.ParentsReturn();
				}
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mParentsReturnAlarm);
				base.CleanUp();
			}
		}

		public class NPCIsFired : ChildSituation<BabysitterSituationBase>
		{
			Sim mFirer;

			private NPCIsFired()
			{ }
			public NPCIsFired(Sim firer, BabysitterSituationBase parent)
				: base(parent)
			{
				mFirer = firer;
			}
			public override void Init(BabysitterSituationBase parent)
			{
				// The reaction depends on how much the worker likes the firer: liking of 20 or
				// less gives Insult, and liking of 50 or more or a romantic relationship gives Cry
				// on Shoulder. Anything else gives Chat; for example, liking 35 with no romance
				// leads to Chat.
				Relationship rel = Relationship.Get(parent.Worker, mFirer, true);
				if (rel.LTR.Liking <= 20f)
				{
					SituationSocial.Definition insult = new SituationSocial.Definition("Insult", new string[0], null, false);
					// OnFinished is passed as both callbacks, so the worker leaves and is fired
					// whether the social succeeds or fails.
					ForceSituationSpecificInteraction(mFirer, parent.Worker, insult, null, new Callback(OnFinished), new Callback(OnFinished));
				}
				else if (rel.LTR.Liking >= 50f || LTRData.Get(rel.LTR.CurrentLTR).IsRomantic)
				{
					SituationSocial.Definition cryOnShoulder = new SituationSocial.Definition("Cry on Shoulder", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, cryOnShoulder, null, new Callback(OnFinished), new Callback(OnFinished));
				}
				else
				{
					SituationSocial.Definition chat = new SituationSocial.Definition("Chat", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, chat, null, new Callback(OnFinished), new Callback(OnFinished));
				}
			}

			public void OnFinished(Sim actor, float x)
			{
				// The leave state is set before the actor is removed from the service.
				Parent.SetState(new LeaveLot<BabysitterSituationBase>(Parent));
				Parent.Service.FireSim(actor);
			}
		}

		/// <summary>
		/// The id of the worker's interaction seen on the previous CheckForChild. It is used to
		/// spot an interaction that has not changed between two checks while the worker is away
		/// from the children.
		/// </summary>
		public ulong LastInteractionId;

		public Utilities.AlarmHandle mCheckForChildAlarm = AlarmHandle.kInvalidHandle;

		public BabysitterSituationBase()
		{ }
		/// <summary>
		/// The role is assigned and motives frozen before the first state is set. Meta autonomy is
		/// turned off while the worker is on this service.
		/// </summary>
		public BabysitterSituationBase(Service service, Lot lot, Sim worker, int cost)
			: base(service, lot, worker, cost)
		{
			worker.AssignRole(this);
			FreezeMotives();

			Worker.Autonomy.AllowedToRunMetaAutonomy = false;

			SetState(new WaitToRoute(this));
			ScheduleSwitchWorkerToServiceOutfit();
		}

		List<Sim> GetExtendedHouseholdSims()
		{
			return Babysitter.GetExtendedHouseholdSims(Lot);
		}

		public virtual float DelayBeforeArriving()
		{
			return Babysitter.DelayBeforeArriving;
		}

		public virtual void OnArriveOnLot()
		{
			return;
		}

		public override string NotEnoughFundsMessage()
		{
			return "Gameplay/Services/Babysitter:NotEnoughFunds";
		}

		/// <summary>
		/// Live-in services are never ended here. Otherwise, a lot with no children dismisses the
		/// babysitter and reports true, so the caller stops its checks.
		/// </summary>
		public virtual bool ServiceTerminated()
		{
			// No kids.....
			if (!(IsLiveInService) && !Babysitter.ChildrenExist(Lot))
			{
				SetToLeave();
				return true;
			}

			return false;
		}

		public override void SetToLeave()
		{
			NPCLeavingMessage(LeavingReason.NPCDismissed);
			SetState(new LeaveLot<BabysitterSituationBase>(this));
		}

		public virtual void SetToJobDone()
		{
			NPCLeavingMessage(LeavingReason.NPCJobDone);
			SetState(new LeaveLot<BabysitterSituationBase>(this));
		}

		public virtual void ParentsReturn()
		{
			SetToJobDone();
		}

		/// <summary>
		/// The base class handles the firing first. Then the leaving message is shown and the
		/// worker plays out a reaction to the firer before leaving.
		/// </summary>
		public override void SetToFire(Sim serviceSim, Sim firer)
		{
			base.SetToFire(serviceSim, firer);

			NPCLeavingMessage(LeavingReason.NPCFired);
			SetState(new NPCIsFired(firer, this));
		}

		#region Helper Functions

		/// <summary>
		/// Returns true when the lot has no household, or when any teen or older member of the
		/// extended household is on this lot. Children alone do not count as parents being home.
		/// </summary>
		public bool ParentsAreHome()
		{
			if (Lot.Household == null)
			{
				return true;
			}

			List<Sim> sims = GetExtendedHouseholdSims();
			foreach (Sim s in sims)
			{
				if (s.SimDescription.TeenOrAbove && s.LotCurrent == Lot)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Every motive is maxed and frozen except Fun and Social, which keep decaying.
		/// </summary>
		public virtual void FreezeMotives()
		{
			Worker.Autonomy.Motives.MaxEverything();
			Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[] { CommodityKind.Fun, CommodityKind.Social });
		}

		/// <summary>
		/// Fun starts at 95 and Social at 0. The three created motives give the worker's autonomy
		/// reasons to look after babies, toddlers and children and to clean.
		/// </summary>
		public virtual void SetMotivesAndCommodities()
		{
			Worker.Motives.MaxEverything();
			Worker.Motives.SetValue(CommodityKind.Fun, 95f);
			Worker.Motives.SetValue(CommodityKind.Social, 0f);

			Worker.Motives.CreateMotive(CommodityKind.LookAfterBabyOrToddler);
			Worker.Motives.CreateMotive(CommodityKind.LookAfterChild);
			Worker.Motives.CreateMotive(CommodityKind.BabysitterClean);

		}

		public override void EndService()
		{
			// The check alarm belongs to the worker rather than to any child state, so it must be
			// removed here or it would keep firing after the service ends.
			RestoreMotives();
			Worker.RemoveAlarm(mCheckForChildAlarm);
			Worker.Service = null;
			mDestroyWorkerOnExit = false;
			Exit();
		}

		protected virtual bool ShouldStartPreparingFoodFor(Sim sim)
		{
			return sim.Motives.IsHungry();
		}

		/// <summary>
		/// Food is prepared only when there are fewer neutral-quality servings on the lot than
		/// hungry household members. For example, 1 serving and 3 hungry members leads to
		/// PrepareFood. Toddlers and babies never trigger cooking here.
		/// </summary>
		public bool AttendToNeedsOfSim(Sim sim, bool attendingToChild, bool preparingFood)
		{
			if (!preparingFood && !sim.SimDescription.ToddlerOrBelow && ShouldStartPreparingFoodFor(sim))
			{
				int num = Babysitter.NumFoodOnLot(Worker, Quality.Neutral);
				int num2 = Babysitter.ValidHungryHouseholdMembers(Worker).Count;
				if (num < num2 && Babysitter.PrepareFood(Worker, true))
				{
					return true;
				}
			}

			// A lonely sim who is not already talking with the worker gets a Chat queued next. The
			// current interaction is ended, and the Chat is given a priority above the interaction
			// it replaces.
			if (sim.Motives.IsLonely() && !attendingToChild && !preparingFood)
			{
				if (sim.Conversation == null || !sim.Conversation.ContainsSim(Worker))
				{
					Worker.AddExitReason(ExitReason.Finished);
					InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior, GetNewInteractionPriorityValue());
					SocialInteractionA.Definition chatDefinition = new SocialInteractionA.Definition("Chat", new string[0], null, false);
					Worker.InteractionQueue.AddNext(chatDefinition.CreateInstance(sim, Worker, priority, true, true));
					return true;
				}
			}

			return false;
		}

		protected virtual bool IsInteractionBetterThanCurrent(InteractionInstance ii)
		{
			Sim targetSim = ii.Target as Sim;
			List<Sim> extendedHouseholdsSims = GetExtendedHouseholdSims();

			// Only actions aimed at a household child or younger can replace the current
			// interaction, and only when their score is considerably higher than its priority
			// value.
			if (targetSim != null && targetSim.SimDescription.ChildOrBelow && extendedHouseholdsSims.Contains(targetSim))
			{
				if (ii.ScoreIsConsiderablyHigher(Worker.CurrentInteraction.GetPriority().Value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With no current interaction, or one at Zero priority level, this returns 1. Otherwise it
		/// returns the current value plus 1; for example, a current value of 5 gives 6.
		/// </summary>
		float GetNewInteractionPriorityValue()
		{
			InteractionPriority interactionPriority = new InteractionPriority(InteractionPriorityLevel.Zero, 0f);
			InteractionInstance currentInteraction = Worker.CurrentInteraction;
			if (currentInteraction != null)
			{
				interactionPriority = currentInteraction.GetPriority();
			}
			if (interactionPriority.Level == InteractionPriorityLevel.Zero)
			{
				return 1f;
			}
			return interactionPriority.Value + 1f;
		}

		static bool HouseholdKids(Sim kid)
		{
			// Matches only sims at the Child stage in the active household, not toddlers or
			// babies.
			return kid != null && kid.SimDescription.Child && kid.IsInActiveHousehold;
		}

		static bool HungryHouseholdKids(Sim kid)
		{
			return HouseholdKids(kid) && kid.Motives.IsHungry();
		}

		#endregion

		public virtual bool RequireBeInSameRoom
		{
			// By default the worker must stay in a room with a household child; subclasses can
			// relax this.
			get { return true; }
		}

		public virtual bool IsLiveInService
		{
			// The default false keeps both the no-children dismissal and the end-of-shift leave
			// alarm in force; live-in subclasses skip both.
			get { return false; }
		}
	}
}
