/*
 * A singer's singagram job. The target sim comes from a SingagramCreationSpec, or otherwise is
 * picked at random from the teen-or-older sims of the spec lot's household. SetupTasks queues
 * every static task except Interview and opens a wait-for-singagram situation, which ShutDown
 * exits. Finishing one of the five singagram performance tasks when it is not pending marks the
 * job failed, empties the pending list and completes the job, so the XP and cash are scaled down.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	public class SingagramJob : Job
	{
		internal SingagramJob()
		{
		}
		private bool mFailed;
		private Sim mTarget;
		private SingerCareer.WaitForSingagramSituation mSituation;
		public Sim Target
		{
			get
			{
				return this.mTarget;
			}
		}
		internal SingagramJob(JobCreationSpec spec) : base(spec)
		{
			if (spec is SingagramCreationSpec)
			{
				this.mTarget = (spec as SingagramCreationSpec).Target.CreatedSim;
				return;
			}
			this.mTarget = this.GetRandomTargetSimFromHousehold(spec.mLot.Household);
		}
		public override bool SetupTasks()
		{
			this.mTasks = new List<TaskId>();
			foreach (TaskCreationStaticData current in base.Specification.JobStaticData.Tasks)
			{
				if (current.Id != TaskId.Interview)
				{
					this.mTasks.Add(current.Id);
				}
			}
			// The pending list is a separate copy, so the base completion logic can remove entries
			// without changing mTasks.
			this.mPendingTasks = new List<TaskId>(this.mTasks);
			this.mSituation = SingerCareer.WaitForSingagramSituation.CreateWaitForSingagramSituation(this);
			return true;
		}
		protected override bool SetupTask(TaskId taskId)
		{
			return true;
		}
		protected override void CleanupTask(TaskId taskId)
		{
		}
		/// <summary>
		/// A pending task takes the normal path. A performance task that is not pending counts as
		/// the wrong song, and any other task is ignored.
		/// </summary>
		public override void OnTaskComplete(TaskId taskId, GameObject target)
		{
			if (this.mPendingTasks.Contains(taskId))
			{
				base.OnTaskComplete(taskId, target);
				return;
			}
			if (taskId == TaskId.PerformSingagramCelebration || taskId == TaskId.PerformSingagramCheerUp || taskId == TaskId.PerformSingagramFailure || taskId == TaskId.PerformSingagramRomantic || taskId == TaskId.PerformSingagramYouAreSpecial)
			{
				this.mFailed = true;
				this.mPendingTasks.Clear();
				this.OnCompletion();
			}
		}
		/// <summary>
		/// As an example, with a multiplier of 0.5 a reward of 100 cash becomes 50. The cast
		/// truncates fractional cash.
		/// </summary>
		protected override void ModifyXPAndCash(ref float xp, ref int cash)
		{
			if (this.mFailed)
			{
				xp *= SingerCareer.kSingagramFailureMultiplier;
				cash = (int)((float)cash * SingerCareer.kSingagramFailureMultiplier);
			}
		}
		private Sim GetRandomTargetSimFromHousehold(Household household)
		{
			List<Sim> list = new List<Sim>();
			foreach (Sim current in household.Sims)
			{
				if (current.SimDescription.TeenOrAbove)
				{
					list.Add(current);
				}
			}
			return list[RandomUtil.GetInt(list.Count - 1)];
		}
		protected override void ShutDown()
		{
			if (this.mSituation != null)
			{
				this.mSituation.Exit();
				this.mSituation = null;
			}
			base.ShutDown();
		}
		/// <summary>
		/// The notification appears only when the singer is instantiated and selectable. Its button
		/// pushes the perform-job action, and closing it runs the job's close handler.
		/// </summary>
		public void ShowSingagramAvailableTNS()
		{
			Occupation occupation = base.Occupation;
			Sim createdSim = occupation.OwnerDescription.CreatedSim;
			if (createdSim != null && createdSim.IsSelectable)
			{
				string arg = Localization.LocalizeString("Gameplay/Excel/JobsAndTasks/Jobs:PerformJobTnsButtonText", new object[0]);
				StyledNotification.Format notificationFormat = new StyledNotification.Format((this.Specification as SingagramCreationSpec).mNotificationString, arg, new StyledNotification.ButtonPressed(this.PushPerformJob), StyledNotification.NotificationStyle.kGameMessagePositive);
				this.mNewJobNotification = StyledNotification.Show(notificationFormat);
				this.mNewJobNotification.Closed += new Notification.NotificationClosedEventHandler(this.OnNewJobNotificationClosed);
			}
		}
	}
}
