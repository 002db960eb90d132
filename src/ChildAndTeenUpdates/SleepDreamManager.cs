/*
 * Tracks one child or teen Sim's current dream and the rewards tied to it. HaveDream picks a
 * dream, which may be swapped for a nightmare. OnWakeUpFromDream then grants a buff if enough
 * hours have passed, records the prom or valedictorian flag, and starts an alarm that later resets
 * the dream to None. Until that alarm fires, a matching event such as skipping school grants the
 * dream-come-true buff through TryForDreamComeTrue; the skipping event arrives through the static
 * listener installed by PostWorldInit. Static helpers supply names, thumbnails, the valid dreams
 * per age and the prom and valedictorian modifiers.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Tasks;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
	/// <summary>
	/// GetSleepDreamManagerForSim creates instances lazily, one per Sim, and stores each on its
	/// Sim.
	/// </summary>
	[Persistable]
	public class SleepDreamManager
	{
		/// <summary>
		/// The high bits mark the age group (Child 0x1000, Teen 0x2000) and the low bits number the
		/// dream within it, so BeingRoyal is 0x1001 and GoingOnDate is 0x2004. Nightmare sets both
		/// age bits (0x3001), so it passes the age test for either age.
		/// </summary>
		public enum DreamType : short
		{
			None = 0,
			Child = 0x1000,
			Teen = 0x2000,
			BeingRoyal = Child | 1,
			BeingDinosaur = Child | 2,
			BeingAstronaut = Child | 3,
			BeingPromKingQueen = Teen | 1,
			BeingValedictorian = Teen | 2,
			SkippingSchool = Teen | 3,
			GoingOnDate = Teen | 4,
			Nightmare = Child | Teen | 1
		}

		/// <summary>
		/// Prefix joined with ":" and an entry name to form every localization key used here.
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3/Gameplay/Utilities/SleepDreamHelper";

		[Tunable]
		[TunableComment("The chance a sim will have a nightmare instead of a dream. (0.0 - 1.0)")]
		private static float kChanceToHaveNightmare = 0.2f;

		[Tunable]
		[TunableComment("The amount of time, in SimHours, a sim has to fulfill the dream.")]
		private static float kHoursToFulfillDream = 24f;

		[Tunable]
		[TunableComment("The amount of time, in SimHours, a sim has to dream in order to be allowed to have the dream come true.")]
		private static float kHoursRequiredToDream = 4f;

		/// <summary>
		/// None means there is no active dream; the value returns to None only when the come-true
		/// alarm fires.
		/// </summary>
		private DreamType mCurrentDream = DreamType.None;

		[Tunable]
		[TunableComment("The amount to add to the PromKing/Queen weight when dreaming about being the King/Queen. (0.0 +)")]
		private static float kPromKingQueenAddedWeight = 2f;

		/// <summary>
		/// Set when a good prom dream is completed. OnDreamComeTrueAlarm resets neither this flag
		/// nor mDreamtAboutValedictorian.
		/// </summary>
		private bool mDreamtAboutPromKingQueen;

		[Tunable]
		[TunableComment("Increasing chances of being Valedictorian.  The number of days to add to the sims consecutive days with an A")]
		private static int kAddedConsecutiveDaysWithA = 2;

		private bool mDreamtAboutValedictorian;

		private const string kDreamComeTrueAlarmName = "SleepDreamComeTrueAlarm";

		private const string kGoodDreamSting = "sting_dreamabout_pos";

		private const string kBadDreamSting = "sting_dreamabout_neg";

		private Sim mOwner;

		/// <summary>
		/// Stays invalid while no come-true window is running; a valid handle makes
		/// OnWakeUpFromDream return early.
		/// </summary>
		private AlarmHandle mDreamComeTrueAlarm = AlarmHandle.kInvalidHandle;

		private DateAndTime mDreamStartTime = DateAndTime.Invalid;

		public DreamType CurrentDream => mCurrentDream;

		private static EventListener sSimSkippedSchoolListener = null;

		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		private SleepDreamManager()
		{
		}

		public SleepDreamManager(Sim owner)
		{
			mOwner = owner;
		}

		/// <summary>
		/// Returns null for a null Sim or for one that cannot sleep-dream. Otherwise it creates the
		/// manager on first request and stores it on the Sim, so later calls share it.
		/// </summary>
		public static SleepDreamManager GetSleepDreamManagerForSim(Sim sim)
		{
			if (sim == null)
			{
				return null;
			}
			if (!sim.CanSleepDream)
			{
				return null;
			}
			SleepDreamManager sleepDreamManager = sim.SleepDreamManager;
			if (sleepDreamManager == null)
			{
				sleepDreamManager = new SleepDreamManager(sim);
				sim.SleepDreamManager = sleepDreamManager;
			}
			return sleepDreamManager;
		}

		/// <summary>
		/// The localized name is looked up by the enum member's name; None and the age markers give
		/// an empty string.
		/// </summary>
		public static string GetDreamName(bool isFemale, DreamType dream)
		{
			if (IsInvalidDreamType(dream))
			{
				return string.Empty;
			}
			return LocalizeString(isFemale, dream.ToString());
		}

		public static List<DreamType> GetValidDreamsForSim(Sim sim)
		{
			List<DreamType> list = new List<DreamType>();
			SimDescription simDescription = sim.SimDescription;
			DreamType dreamType;
			// Sims that are neither children nor teens get an empty list.
			if (simDescription.Child)
			{
				dreamType = DreamType.Child;
			}
			else
			{
				if (!simDescription.Teen)
				{
					return list;
				}
				dreamType = DreamType.Teen;
			}
			foreach (DreamType dream in Enum.GetValues(typeof(DreamType)))
			{
				// The age markers and Nightmare are excluded, Nightmare because its bits match
				// both ages. For a child, BeingRoyal passes (0x1001 & 0x1000 = 0x1000) while
				// BeingPromKingQueen fails (0x2001 & 0x1000 = 0).
				switch (dream)
				{
				case DreamType.Child:
				case DreamType.Teen:
				case DreamType.Nightmare:
					continue;
				}
				if ((dream & dreamType) == dreamType)
				{
					list.Add(dream);
				}
			}
			return list;
		}

		/// <summary>
		/// Values with no thumbnail, such as None, give an empty string.
		/// </summary>
		public static string GetThumbnailForDream(DreamType dream)
		{
			string result = string.Empty;
			switch (dream)
			{
			case DreamType.BeingRoyal:
				result = "DreamAboutBeingRoyal";
				break;
			case DreamType.BeingDinosaur:
				result = "DreamAboutBeingDinosaur";
				break;
			case DreamType.BeingAstronaut:
				result = "DreamAboutBeingAstronaut";
				break;
			case DreamType.BeingPromKingQueen:
				result = "DreamAboutPromKingQueen";
				break;
			case DreamType.BeingValedictorian:
				result = "DreamAboutValedictorian";
				break;
			case DreamType.SkippingSchool:
				result = "DreamAboutSkippingSchool";
				break;
			case DreamType.GoingOnDate:
				result = "DreamAboutGoingOnDate";
				break;
			case DreamType.Nightmare:
				result = "DreamAboutNightmare";
				break;
			}
			return result;
		}

		/// <summary>
		/// Gives kPromKingQueenAddedWeight (2 by default) once the Sim has completed a good prom
		/// dream, otherwise 0. For an eligible Sim it also creates the manager if none exists yet.
		/// </summary>
		public static float GetPromKingQueenModifierForSim(Sim sim)
		{
			SleepDreamManager sleepDreamManagerForSim = GetSleepDreamManagerForSim(sim);
			if (sleepDreamManagerForSim != null && sleepDreamManagerForSim.mDreamtAboutPromKingQueen)
			{
				return kPromKingQueenAddedWeight;
			}
			return 0f;
		}

		/// <summary>
		/// Gives kAddedConsecutiveDaysWithA (2 by default) once the Sim has completed a good
		/// valedictorian dream, otherwise 0.
		/// </summary>
		public static int GetValedictorianModifierForSim(Sim sim)
		{
			SleepDreamManager sleepDreamManagerForSim = GetSleepDreamManagerForSim(sim);
			if (sleepDreamManagerForSim != null && sleepDreamManagerForSim.mDreamtAboutValedictorian)
			{
				return kAddedConsecutiveDaysWithA;
			}
			return 0;
		}

		/// <summary>
		/// The first call creates the skipping-work listener. Later calls re-register the same
		/// listener object until ClearStatics drops it, after which the next call creates a new
		/// one.
		/// </summary>
		public static void PostWorldInit()
		{
			if (sSimSkippedSchoolListener == null)
			{
				sSimSkippedSchoolListener = EventTracker.AddListener(EventTypeId.kSkippingWork, OnSimSkippedSchool);
			}
			else
			{
				EventTracker.AddListener(sSimSkippedSchoolListener);
			}
		}

		/// <summary>
		/// Removes any pending come-true alarm from the owner.
		/// </summary>
		public void Shutdown()
		{
			ClearDreamComeTrueAlarm();
		}

		public static void ClearStatics()
		{
			sSimSkippedSchoolListener = null;
		}

		private static ListenerAction OnSimSkippedSchool(Event e)
		{
			Sim sim = e.Actor as Sim;
			// A skip counts only when the school reports that the Sim should be there now; the
			// listener is kept in every case.
			if (sim != null && sim.School != null && sim.School.ShouldBeAtWork())
			{
				SleepDreamManager sleepDreamManagerForSim = GetSleepDreamManagerForSim(sim);
				if (sleepDreamManagerForSim == null)
				{
					return ListenerAction.Keep;
				}
				sleepDreamManagerForSim.TryForDreamComeTrue(DreamType.SkippingSchool);
			}
			return ListenerAction.Keep;
		}

		public bool HadDream()
		{
			return !IsInvalidDreamType(mCurrentDream);
		}

		/// <summary>
		/// A nightmare or no dream gives false.
		/// </summary>
		public bool HadGoodDream()
		{
			if (!IsInvalidDreamType(mCurrentDream))
			{
				return mCurrentDream != DreamType.Nightmare;
			}
			return false;
		}

		/// <summary>
		/// Fails if a dream is still active or the dream does not fit the Sim's age. Otherwise the
		/// requested dream is replaced by a nightmare with chance kChanceToHaveNightmare (0.2, one
		/// time in five), and in both cases the start time is recorded for OnWakeUpFromDream.
		/// </summary>
		public bool HaveDream(DreamType dream)
		{
			if (HadDream())
			{
				return false;
			}
			if (!IsValidDreamForAge(dream))
			{
				return false;
			}
			if (RandomUtil.RandomChance01(kChanceToHaveNightmare))
			{
				mOwner.ShowTNSAndPlayStingIfSelectable(kBadDreamSting, TNSNames.HadBadDreamTNS, null, mOwner, null, null, mOwner.IsFemale, mOwner.IsFemale, mOwner);
				mCurrentDream = DreamType.Nightmare;
			}
			else
			{
				mOwner.Play3dStingIfSelectable(kGoodDreamSting);
				mCurrentDream = dream;
			}
			mDreamStartTime = SimClock.CurrentTime();
			return true;
		}

		/// <summary>
		/// Does nothing once the alarm is set, so rewards are granted once per dream. Waking
		/// before the required hours have passed since the start time returns with no buff and
		/// no alarm.
		/// </summary>
		public void OnWakeUpFromDream()
		{
			if (mDreamComeTrueAlarm != AlarmHandle.kInvalidHandle)
			{
				return;
			}
			// With the default 4 hours, a dream started at 22:00 allows rewards from 02:00 on.
			DateAndTime dreamEndTime = SimClock.Add(mDreamStartTime, TimeUnit.Hours, kHoursRequiredToDream);
			if (!(SimClock.CurrentTime() >= dreamEndTime))
			{
				return;
			}
			if (mCurrentDream == DreamType.Nightmare)
			{
				mOwner.BuffManager.AddElement(BuffNames.HorrifiedSleep, Origin.FromNightmare);
			}
			else
			{
				mOwner.BuffManager.AddElement(BuffNames.HadGoodDream, Origin.FromDreaming);
				switch (mCurrentDream)
				{
				case DreamType.BeingPromKingQueen:
					mDreamtAboutPromKingQueen = true;
					break;
				case DreamType.BeingValedictorian:
					mDreamtAboutValedictorian = true;
					break;
				}
			}
			// The alarm is persisted with the save. When it fires after kHoursToFulfillDream hours
			// (24 by default), the dream returns to None, which closes the window for
			// TryForDreamComeTrue.
			mDreamComeTrueAlarm = mOwner.AddAlarm(kHoursToFulfillDream, TimeUnit.Hours, OnDreamComeTrueAlarm, kDreamComeTrueAlarmName, AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Adds the DreamComeTrue buff only when the requested type matches the current dream. It
		/// checks neither whether the Sim has woken nor whether the alarm is set, and it leaves the
		/// dream in place, so later matching calls also reach AddElement.
		/// </summary>
		public bool TryForDreamComeTrue(DreamType dreamType)
		{
			if (IsInvalidDreamType(mCurrentDream))
			{
				return false;
			}
			if (mCurrentDream != dreamType)
			{
				return false;
			}
			mOwner.BuffManager.AddElement(BuffNames.DreamComeTrue, Origin.FromDreaming);
			return true;
		}

		private void ClearDreamComeTrueAlarm()
		{
			if (mDreamComeTrueAlarm != AlarmHandle.kInvalidHandle)
			{
				mOwner.RemoveAlarm(mDreamComeTrueAlarm);
				mDreamComeTrueAlarm = AlarmHandle.kInvalidHandle;
			}
		}

		/// <summary>
		/// Ends the fulfillment window. The handle is cleared so the next dream can set a fresh
		/// alarm, and the dream resets to None so HaveDream can succeed again.
		/// </summary>
		private void OnDreamComeTrueAlarm()
		{
			ClearDreamComeTrueAlarm();
			mCurrentDream = DreamType.None;
		}

		/// <summary>
		/// Nightmare passes for both ages; a Sim that is neither child nor teen accepts no dream.
		/// </summary>
		private bool IsValidDreamForAge(DreamType dream)
		{
			if (IsInvalidDreamType(dream))
			{
				return false;
			}
			SimDescription simDescription = mOwner.SimDescription;
			DreamType dreamType;
			if (simDescription.Child)
			{
				dreamType = DreamType.Child;
			}
			else
			{
				if (!simDescription.Teen)
				{
					return false;
				}
				dreamType = DreamType.Teen;
			}
			return (dream & dreamType) == dreamType;
		}

		/// <summary>
		/// None and the two age markers are not real dreams; every other value, Nightmare included,
		/// counts as valid.
		/// </summary>
		private static bool IsInvalidDreamType(DreamType dream)
		{
			switch (dream)
			{
			case DreamType.None:
			case DreamType.Child:
				return true;
			default:
				return dream == DreamType.Teen;
			}
		}
	}
}
