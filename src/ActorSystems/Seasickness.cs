/*
 * Schedules a repeating alarm per sim aboard a boat; each time it fires, it rolls whether to give
 * that sim the Seasick buff. The boat's SeasicknessAlarms dictionary maps each sim description id
 * to its alarm handle, so alarms can be removed for one sim or for all of them. Once the buff is
 * added, the helper removes its own alarm, so further checks stop.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	public static class Seasickness
	{
		[Tunable]
		[TunableComment("Unit: Sim minutes; Interval at which we check to see if the sim should get the seasickness buff. GPE default: 30")]
		public static float kSeasicknessCheckInterval = 30f;

		[Tunable]
		[TunableComment("Range: 0-1.0; Chance to add seasickness buff at each interval. GPE default: .25")]
		public static float kSeasicknessChance = 0.25f;

		public static void AddSeasicknessAlarm(IBoat boat, Sim sim)
		{
			if (!boat.SeasicknessAlarms.ContainsKey(sim.SimDescription.SimDescriptionId))
			{
				// A sim who already has the buff gets no alarm and no dictionary entry.
				if (sim.BuffManager.HasElement(BuffNames.Seasick))
				{
					return;
				}
				SeasicknessHelper callbackHelper = new SeasicknessHelper(boat, sim);
				// The alarm type is AlwaysPersisted, and the helper holding the callback's boat
				// and sim is marked Persistable to match.
				AlarmHandle alarm = sim.AddAlarmRepeating(kSeasicknessCheckInterval, TimeUnit.Minutes, callbackHelper.SeasicknessCheckAlarm, "Seasickness alarm", AlarmType.AlwaysPersisted);
				boat.SeasicknessAlarms.Add(sim.SimDescription.SimDescriptionId, alarm);
			}
		}

		public static void RemoveSeasicknessAlarm(IBoat boat, Sim sim)
		{
			if (boat.SeasicknessAlarms.ContainsKey(sim.SimDescription.SimDescriptionId))
			{
				sim.RemoveAlarm(boat.SeasicknessAlarms[sim.SimDescription.SimDescriptionId]);
				boat.SeasicknessAlarms.Remove(sim.SimDescription.SimDescriptionId);
			}
		}

		public static void RemoveAllSeasicknessAlarms(IBoat boat)
		{
			List<ulong> seasicknessAlarms = new List<ulong>(boat.SeasicknessAlarms.Keys);
			SimDescription	currentSimDescription;
			Sim				currentSim;
			// If a key's description can't be found or has no created sim, its alarm is not
			// removed, but its entry is still dropped by the Clear below.
			foreach (ulong currentKey in seasicknessAlarms)
			{
				currentSimDescription = SimDescription.Find(currentKey);
				if(currentSimDescription != null)
				{
					currentSim = currentSimDescription.CreatedSim;
					if(currentSim != null)
					{
						currentSim.RemoveAlarm(boat.SeasicknessAlarms[currentKey]);
					}
				}
			}
			boat.SeasicknessAlarms.Clear();
		}

		public static void AddAllSeasicknessAlarms(IBoat boat, IEnumerable<Sim> sims)
		{
			foreach(Sim currentSim in sims)
			{
				if (!boat.SeasicknessAlarms.ContainsKey(currentSim.SimDescription.SimDescriptionId) && !currentSim.BuffManager.HasElement(BuffNames.Seasick))
				{
					Seasickness.AddSeasicknessAlarm(boat, currentSim);
				}
			}
		}

		[Persistable]
		private class SeasicknessHelper
		{
			private IBoat mBoat;

			private Sim mSim;

			private SeasicknessHelper()
			{
			}

			public SeasicknessHelper(IBoat boat, Sim sim)
			{
				mBoat = boat;
				mSim = sim;
			}

			public void SeasicknessCheckAlarm()
			{
				// With the defaults, a non-Sailor gets the buff after about 30 / 0.25 = 120 sim
				// minutes on average. A Sailor must also fail the kSailorChanceOfNotGettingSeasick
				// roll.
				if (RandomUtil.RandomChance01(kSeasicknessChance))
				{
					if (!mSim.TraitManager.HasElement(TraitNames.Sailor) || !RandomUtil.RandomChance01(TraitTuning.kSailorChanceOfNotGettingSeasick))
					{
						mSim.BuffManager.AddElement(BuffNames.Seasick, Origin.FromBoating);
						mSim.BuffManager.PauseBuff(BuffNames.Seasick);
						// This stops further rolls. Add calls then skip this sim while the buff
						// remains.
						Seasickness.RemoveSeasicknessAlarm(mBoat, mSim);
					}
				}
			}
		}
	}
}
