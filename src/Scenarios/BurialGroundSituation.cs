/*
 * Runs a scenario in which a worker clears ghosts from a lot. Fixing gives the worker a
 * ghost-busting work motive and starts a repeating alarm. Each alarm tick scans the lot's
 * urnstones, and once none has a ghost the situation switches to hanging around before leaving.
 * Cleanup removes the motive and alarm and destroys the shared static gun.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Scenarios
{
	public class BurialGroundSituation : ScenarioSituation
	{
		private const string sLocalizationKey = "Gameplay/Scenarios/BurialGround";

		private AlarmHandle mHandle = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Static, so one gun is shared by all instances; CleanUp destroys it and clears the field.
		/// </summary>
		public static RepomanGun RepoGun;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Scenarios/BurialGround:" + name, parameters);
		}

		public BurialGroundSituation()
			: base()
		{
		}

		public BurialGroundSituation(Service service, Lot lot, Sim worker, Scenario scenario)
			: base(service, lot, worker, scenario)
		{
		}

		protected override string[] WantHelpDialog()
		{
			return new string[3]
			{
				LocalizeString("WantHelp"),
				LocalizeString("Yes"),
				LocalizeString("No")
			};
		}

		protected override void InitFixing()
		{
			Worker.Motives.CreateMotive(CommodityKind.BeGhostbuster);
			Worker.WorkMotive = CommodityKind.BeGhostbuster;
			(Service as Repoman).ValidServiceMotives.Add(CommodityKind.BeGhostbuster);
			mHandle = Worker.AddAlarmRepeating(Repairman.CheckTime, TimeUnit.Minutes, CheckIfEverythingCleaned, Repairman.CheckTime, TimeUnit.Minutes, "Time for repairman to check if everything is repaired", AlarmType.AlwaysPersisted);
		}

		protected override void CleanupFixing()
		{
			Worker.Motives.RemoveMotive(CommodityKind.BeGhostbuster);
			Worker.WorkMotive = CommodityKind.None;
			// Stops the periodic check started in InitFixing.
			AlarmManager.RemoveAlarm(mHandle);
		}

		private void CheckIfEverythingCleaned()
		{
			if (!MoreGhosts(Lot))
			{
				SetState(new ScenarioSituation.HangAroundBeforeLeaving(this, LocalizeString("AllClean"), LocalizeString("Leaving")));
			}
		}

		/// <summary>
		/// Returns true as soon as any urnstone on the lot has a ghost; a lot with no urnstones
		/// gives false.
		/// </summary>
		public static bool MoreGhosts(Lot lot)
		{
			Urnstone[] objects = Queries.GetObjects<Urnstone>(lot);
			foreach (Urnstone urnstone in objects)
			{
				if (urnstone.MyGhost != null)
				{
					return true;
				}
			}
			return false;
		}

		protected override void CleanUp()
		{
			if (RepoGun != null)
			{
				RepoGun.Destroy();
				RepoGun = null;
			}
			base.CleanUp();
		}
	}
}
