/*
 * Runs a service visit that counts trash piles on the lot and ends when enough are cleared or a
 * time limit passes. InitFixing starts two alarms: a repeating check and a one-shot deadline, and
 * CleanupFixing removes both. Either alarm callback moves the situation into
 * HangAroundBeforeLeaving with the same two localized messages.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Services;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Scenarios
{
	public class RodentsSituation : ScenarioSituation
	{
		private const string sLocalizationKey = "Gameplay/Scenarios/Rodents";
		private AlarmHandle mHandle = AlarmHandle.kInvalidHandle;

		private AlarmHandle mTimeHandle = AlarmHandle.kInvalidHandle;

		private int mInitialTrashPileCount = -1;

		public RodentsSituation()
		{
		}

		public RodentsSituation(Service service, Lot lot, Sim worker, Scenario scenario)
			: base(service, lot, worker, scenario)
		{
		}

		/// <summary>
		/// Builds the full key by joining the Rodents prefix, a colon and the name, e.g. "Yes"
		/// becomes "Gameplay/Scenarios/Rodents:Yes".
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString("Gameplay/Scenarios/Rodents" + (":" + name), parameters);
		}

		protected override string[] WantHelpDialog()
		{
			// Order matters to the caller: prompt text first, then the yes label, then the no
			// label.
			return new string[] { LocalizeString("WantHelp", new object[0]), LocalizeString("Yes", new object[0]), LocalizeString("No", new object[0]) };
		}

		protected override void InitFixing()
		{
			// First check comes after Maid.CheckTime minutes, later ones every Repairman.CheckTime
			// minutes.
			mHandle = Worker.AddAlarmRepeating(Maid.CheckTime, TimeUnit.Minutes, 
				CheckIfEverythingCleaned, Repairman.CheckTime, TimeUnit.Minutes, 
				"Time for repairman to check if everything is repaired",
				AlarmType.AlwaysPersisted);
			mTimeHandle = Worker.AddAlarm(Rodents.kTimeToHelp, TimeUnit.Hours, 
				TimeToLeave, "Max Time to Help", AlarmType.AlwaysPersisted);
		}

		protected override void CleanupFixing()
		{
			Worker.RemoveAlarm(mHandle);
			Worker.RemoveAlarm(mTimeHandle);
		}

		private void TimeToLeave()
		{
			// The one-shot alarm has already fired, so its handle is invalidated before
			// CleanupFixing can try to remove it.
			mTimeHandle = AlarmHandle.kInvalidHandle;
			SetState(new HangAroundBeforeLeaving(this, LocalizeString("AllClean", new object[0]), LocalizeString("Leaving", new object[0])));
		}

		private void CheckIfEverythingCleaned()
		{
			int num = (int)Queries.CountObjects<TrashPile>(Lot);
			// The baseline is taken on the first check, not at arrival, and -1 marks it as unset.
			if (mInitialTrashPileCount == -1)
			{
				mInitialTrashPileCount = num;
			}
			// Finishes when the lot is empty or at least kTrashPilesToClean piles are gone; with a
			// baseline of 10 and a quota of 3, it passes once 7 or fewer remain.
			if (((num == 0) || ((num + Rodents.kTrashPilesToClean) <= mInitialTrashPileCount)))
			{
				SetState(new HangAroundBeforeLeaving(this, LocalizeString("AllClean", new object[0]), LocalizeString("Leaving", new object[0])));
			}
		}
	}
}
