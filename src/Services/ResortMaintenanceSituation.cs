/*
 * Runs a resort maintenance worker's visit to a lot, switching between Fixing and GoofOff child
 * situations. The constructor assigns the role, maxes the worker's motives, turns off meta
 * autonomy, sets the goof-off budget, runs GoofTest once and arms a random end-of-visit alarm.
 * GoofTest re-arms itself every few random minutes, charges time spent goofing against the budget
 * and chooses the next child. TimeUp and CleanUp both remove the two alarms, and TimeUp then sends
 * the worker off the lot.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Services;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Scenarios;

namespace Sims3.Gameplay.Services
{
	public class ResortMaintenanceSituation : ServiceSituation
	{
		/// <summary>
		/// mTimeUpHandle ends the visit; mHandle is the repeating goof check.
		/// </summary>
		private AlarmHandle mTimeUpHandle = AlarmHandle.kInvalidHandle;
		private AlarmHandle mHandle = AlarmHandle.kInvalidHandle;

		private DateAndTime mLastGoofedTime;
		/// <summary>
		/// Hours of goofing left for this visit; only time spent in GoofOff is charged against it.
		/// </summary>
		private float mGoofOffTimeAllowed;
		public ResortMaintenanceSituation() { }
		public ResortMaintenanceSituation(Service service, Lot lot, Sim worker, int cost)
			: base(service, lot, worker, cost)
		{
			ResortMaintenance.ResortMaintenanceTuningClass values = ResortMaintenance.ResortMaintenanceTuning;
			worker.AssignRole(this);
			Worker.Autonomy.Motives.MaxEverything();
			Worker.Autonomy.AllowedToRunMetaAutonomy = false;
			mGoofOffTimeAllowed = values.kMaxGoofOffTime;
			// Run now so the first child situation is chosen and the first check alarm is armed
			// before the end alarm.
			GoofTest();
			// The visit length is drawn in hours between the two tuning values; with a minimum of
			// 2 and a maximum of 4, the worker leaves somewhere between 2 and 4 hours in.
			mTimeUpHandle = AlarmManager.AddAlarm(
				RandomUtil.GetFloat(values.kMinFixingTime, values.kMaxFixingTime),
				TimeUnit.Hours, TimeUp, "ResortMaintenance leaving fixing after some hours",
				AlarmType.DeleteOnReset, Worker);
			ScheduleSwitchWorkerToServiceOutfit();
		}

		public override string NotEnoughFundsMessage()
		{
			return "Gameplay/Services/Rep:NotEnoughFunds";
		}

		public override void SetToLeave()
		{
			SetState(new LeaveLot<ResortMaintenanceSituation>(this));
		}

		public override void EndService()
		{
			RestoreMotives();
			Worker.Service = null;
			// The worker is not destroyed on exit when the service ends this way.
			mDestroyWorkerOnExit = false;
			Exit();
		}

		protected override void CleanUp()
		{
			RemoveTimers();
			base.CleanUp();
		}

		private ResortMaintenance ResortMaintenance
		{
			get { return Service as ResortMaintenance; }
		}

		/// <summary>
		/// Each handle is reset to invalid after removal, so repeated calls remove nothing twice.
		/// </summary>
		private void RemoveTimers()
		{
			if (mHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.RemoveAlarm(mHandle);
				mHandle = AlarmHandle.kInvalidHandle;
			}
			if (mTimeUpHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.RemoveAlarm(mTimeUpHandle);
				mTimeUpHandle = AlarmHandle.kInvalidHandle;
			}
		}

		private void TimeUp()
		{
			// The goof-check alarm is removed first so it cannot switch the worker back to Fixing
			// or GoofOff after leaving starts.
			RemoveTimers();
			SetToLeave();
		}

		private void GoofTest()
		{
			if (Child is GoofOff)
			{
				// Charges the hours since the last check only if GoofOff was active; for example,
				// a 1.5-hour budget minus 0.5 hours of goofing leaves 1.0.
				mGoofOffTimeAllowed -= SimClock.ElapsedTime(TimeUnit.Hours, mLastGoofedTime, SimClock.CurrentTime());
			}
			mLastGoofedTime = SimClock.CurrentTime();

			ResortMaintenance.ResortMaintenanceTuningClass values = ResortMaintenance.ResortMaintenanceTuning;
			// Each run arms the next check, so the check repeats until RemoveTimers clears
			// mHandle.
			mHandle = AlarmManager.AddAlarm(
				RandomUtil.GetFloat(values.kMinGoofCheckTimeTime, values.kMaxGoofCheckTimeTime),
				TimeUnit.Minutes, GoofTest, "ResortMaintenance GoofingTest", AlarmType.DeleteOnReset, Worker);

			// Goofing needs both a successful random roll and some budget left; otherwise the
			// worker fixes.
			if (RandomUtil.RandomChance01(ResortMaintenance.ResortMaintenanceTuning.kGoofOffOdds) && mGoofOffTimeAllowed > 0f)
			{
				if (Child is GoofOff == false)
				{
					// With no child yet, the worker first routes to the lot and then enters the
					// chosen child. A worker with a child who is off the lot keeps the current
					// child until a later check. A child that already matches is left alone.
					if (Child == null)
					{
						SetState(new RouteToLot<ResortMaintenanceSituation, GoofOff>(this));
					}
					else if (Worker.LotCurrent == Lot)
					{
						SetState(new GoofOff(this));
					}
				}
			}
			else
			{
				if (Child is Fixing == false)
				{
					if (Child == null)
					{
						SetState(new RouteToLot<ResortMaintenanceSituation, Fixing>(this));
					}
					else if (Worker.LotCurrent == Lot)
					{
						SetState(new Fixing(this));
					}
				}
			}
		}

		public override string ToString()
		{
			return base.ToString() + " " + Child.ToString();
		}

		public class GoofOff : ChildSituation<ResortMaintenanceSituation>
		{
			private GoofOff() { }
			public GoofOff(ResortMaintenanceSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// Fun is set to its minimum and only Fun keeps decaying while goofing; CleanUp
			/// restores the decays.
			/// </summary>
			public override void Init(ResortMaintenanceSituation parent)
			{
				parent.Worker.Autonomy.Motives.SetValue(CommodityKind.Fun, parent.Worker.Autonomy.Motives.GetMin(CommodityKind.Fun));
				parent.Worker.Autonomy.Motives.FreezeDecayEverythingExcept(CommodityKind.Fun);
			}
			protected override void CleanUp()
			{
				Parent.Worker.Autonomy.Motives.RestoreDecays();
				base.CleanUp();
			}
		}

		public class Fixing : ChildSituation<ResortMaintenanceSituation>
		{
			private Fixing() { }
			public Fixing(ResortMaintenanceSituation parent)
				: base(parent)
			{
			}

			/// <summary>
			/// Fun is set to its maximum and every decay is frozen, then the BeResortMaintenance
			/// motive is added and made the work motive; CleanUp removes it and restores the
			/// decays.
			/// </summary>
			public override void Init(ResortMaintenanceSituation parent)
			{
				parent.Worker.Autonomy.Motives.SetValue(CommodityKind.Fun, parent.Worker.Autonomy.Motives.GetMax(CommodityKind.Fun));
				parent.Worker.Autonomy.Motives.FreezeDecayEverythingExcept();
				parent.Worker.Autonomy.Motives.CreateMotive(CommodityKind.BeResortMaintenance);
				parent.Worker.WorkMotive = CommodityKind.BeResortMaintenance;
			}
			protected override void CleanUp()
			{
				Parent.Worker.Autonomy.Motives.RemoveMotive(CommodityKind.BeResortMaintenance);
				Parent.Worker.WorkMotive = CommodityKind.None;
				Parent.Worker.Autonomy.Motives.RestoreDecays();
				base.CleanUp();
			}
		}
	}
}
