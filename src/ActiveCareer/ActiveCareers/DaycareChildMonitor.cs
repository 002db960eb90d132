/*
 * Watches one daycare child through a repeating alarm and turns the child's motives and mood into
 * ratings, scores and a warning thought balloon. The constructor stores the child's description id
 * and starts a persisted alarm that first fires after 3 minutes and then repeats every 3 minutes.
 * It then randomizes the child's starting motives and only afterwards records a MetricRecord
 * snapshot of them. On each alarm tick the child is looked up again by id, and UpdateChild shows a
 * persistent balloon for the worst scored motive rated Bad or lower. Subclasses choose the motive
 * table and the chance of a bad starting motive, and Dispose stops the alarm and removes the
 * balloon.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	/// <summary>
	/// Snapshot of a sim's mood and of each motive listed in the given motive table, taken at
	/// construction.
	/// </summary>
	[Persistable]
	internal class MetricRecord
	{
		public int mMood;

		public Dictionary<CommodityKind, float> mMotives = new Dictionary<CommodityKind, float>();

		public MetricRecord()
		{
		}

		public MetricRecord(Sim sim, Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> motiveDataDict)
		{
			foreach (CommodityKind commodityKind in motiveDataDict.Keys)
			{
				float value = sim.Motives.GetValue(commodityKind);
				mMotives.Add(commodityKind, value);
			}
			mMood = sim.MoodManager.MoodValue;
		}
	}

	[Persistable]
	internal abstract class DaycareChildMonitor
	{
		private const string sLocalizationKey = "Gameplay/ActiveCareers/Daycare";

		private const float kAlarmFrequency = 3f;

		private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

		private MetricRecord mMetricRecord;

		/// <summary>
		/// Only the id is kept, and the child is found again through SimDescription.Find on each
		/// use. So ChildSim is null when the description is not found or has no created sim.
		/// </summary>
		protected ulong mChildSimDescId;

		protected Daycare mDaycare;

		protected DaycareWorkdaySituation mDaycareSituation;

		/// <summary>
		/// The balloon currently shown and the motive it stands for. ClearPersistentThoughtBalloon
		/// resets both together, and the motive is None while no balloon is shown.
		/// </summary>
		private ThoughtBalloonManager.BalloonData mBallonData;

		private CommodityKind mBallonMotive;

		public abstract Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> GetMotiveDataDictionary();

		protected abstract float GetBadMotiveChance();

		protected static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, "Gameplay/ActiveCareers/Daycare:" + name, parameters);
		}

		public DaycareChildMonitor()
		{
		}

		public DaycareChildMonitor(Sim sim, Daycare daycare, DaycareWorkdaySituation daycareSituation)
		{
			mChildSimDescId = sim.SimDescription.SimDescriptionId;
			mDaycare = daycare;
			mDaycareSituation = daycareSituation;
			mAlarmHandle = sim.AddAlarmRepeating(3f, TimeUnit.Minutes, new AlarmTimerCallback(Update), 3f, TimeUnit.Minutes, "Daycare Child Monitor - " + sim.Name, AlarmType.AlwaysPersisted);
			// SetupStartingConditions is virtual and runs inside the base constructor, before any
			// subclass constructor body, so overrides see only base fields. It must run before the
			// snapshot so that MetricRecord records the randomized values.
			SetupStartingConditions(sim);
			mMetricRecord = new MetricRecord(sim, GetMotiveDataDictionary());
		}

		public virtual void PostLoad()
		{
		}

		public virtual void Dispose()
		{
			if (mAlarmHandle != AlarmHandle.kInvalidHandle)
			{
				AlarmManager.Global.RemoveAlarm(mAlarmHandle);
				mAlarmHandle = AlarmHandle.kInvalidHandle;
			}
			SimDescription val = SimDescription.Find(mChildSimDescId);
			// The balloon is only cleared while the child still has a live sim, because
			// ClearPersistentThoughtBalloon reaches through CreatedSim.
			if (val != null && val.CreatedSim != null && !val.CreatedSim.HasBeenDestroyed)
			{
				ClearPersistentThoughtBalloon(val);
			}
		}

		protected virtual void SetupStartingConditions(Sim daycareChild)
		{
			Dictionary<CommodityKind, Daycare.DaycareMotiveStaticData> motiveDataDictionary = GetMotiveDataDictionary();
			foreach (Daycare.DaycareMotiveStaticData value in motiveDataDictionary.Values)
			{
				float @float = RandomUtil.GetFloat(value.InitialValueMin, value.InitialValueMax);
				daycareChild.Motives.SetValue(value.CommodityKind, @float);
			}
			// With the bad-motive chance, one random motive from the table is overwritten with a
			// value from its bad range, replacing the initial value just set.
			float badMotiveChance = GetBadMotiveChance();
			if (RandomUtil.RandomChance(badMotiveChance))
			{
				Daycare.DaycareMotiveStaticData randomObjectFromDictionary = RandomUtil.GetRandomObjectFromDictionary(motiveDataDictionary);
				float @float = RandomUtil.GetFloat(randomObjectFromDictionary.BadValueMin, randomObjectFromDictionary.BadValueMax);
				daycareChild.Motives.SetValue(randomObjectFromDictionary.CommodityKind, @float);
			}
		}

		public SimDescription ChildSimDesc
		{
			get
			{
				SimDescription val = SimDescription.Find(mChildSimDescId);
				return val;
			}
		}

		public Sim ChildSim
		{
			get
			{
				SimDescription childSimDesc = ChildSimDesc;
				if (childSimDesc != null)
				{
					return childSimDesc.CreatedSim;
				}
				return null;
			}
		}

		private void Update()
		{
			SimDescription childSimDesc = ChildSimDesc;
			UpdateChild(childSimDesc);
		}

		protected virtual void UpdateChild(SimDescription childSimDesc)
		{
			Daycare.DaycareMotiveStaticData val;
			CommodityKind lowestBadMotive = GetLowestBadMotive(Rating.Bad, out val);
			// Work happens only when the worst motive changes, so a balloon stays up across ticks
			// while the same motive remains worst. A change to None clears the balloon and shows
			// nothing.
			if (lowestBadMotive != mBallonMotive)
			{
				ClearPersistentThoughtBalloon(childSimDesc);
				mBallonMotive = lowestBadMotive;
				if (lowestBadMotive != CommodityKind.None)
				{
					mBallonData = new ThoughtBalloonManager.BalloonData(val.PersistentThoughtBalloonThumbFilename);
					// A duration of float.MaxValue keeps the balloon up until it is killed here or
					// in Dispose.
					mBallonData.mDuration = float.MaxValue;
					mBallonData.LowAxis = ThoughtBalloonAxis.kNeutral;
					mBallonData.BalloonType = ThoughtBalloonTypes.kScreamBalloon;
					mBallonData.mPriority = ThoughtBalloonPriority.High;
					childSimDesc.CreatedSim.ThoughtBalloonManager.ShowBalloon(mBallonData);
				}
			}
		}

		/// <summary>
		/// Extra score beyond motives and mood, which is zero unless a subclass overrides it.
		/// </summary>
		public virtual int GetBonusScore()
		{
			return 0;
		}

		public virtual string GetBonusScoreDebugString()
		{
			return string.Empty;
		}

		private void ClearPersistentThoughtBalloon(SimDescription childSimDesc)
		{
			if (mBallonData != null)
			{
				ThoughtBalloonManager thoughtBalloonManager = childSimDesc.CreatedSim.ThoughtBalloonManager;
				if (thoughtBalloonManager != null)
				{
					thoughtBalloonManager.KillBalloon(mBallonData);
				}
				mBallonData = null;
				// Resetting the motive to None means the next tick with any bad motive shows a
				// fresh balloon.
				mBallonMotive = CommodityKind.None;
			}
		}

		private float GetMotiveValue(CommodityKind commodityKind)
		{
			Sim childSim = ChildSim;
			if (childSim != null)
			{
				return childSim.Motives.GetValue(commodityKind);
			}
			// With no live child a motive reads as 0, so the score and rating are then those for a
			// value of 0.
			return 0f;
		}

		public int GetScoreForMotive(CommodityKind commodityKind)
		{
			float motiveValue = GetMotiveValue(commodityKind);
			// The score and the rating for a motive both come from the shared
			// DaycareWorkdaySituation.sScoreMotiveData table, looked up by the current motive
			// value.
			return RatingTuning<int>.GetData(ref DaycareWorkdaySituation.sScoreMotiveData, motiveValue);
		}

		public bool IsScored(CommodityKind commodityKind)
		{
			Daycare.DaycareMotiveStaticData outMotiveData;
			if (GetMotiveDataDictionary().TryGetValue(commodityKind, out outMotiveData))
			{
				return outMotiveData.Scored;
			}
			// Commodities missing from this monitor's table count as unscored.
			return false;
		}

		public string GetScoreForMotiveDebugString(CommodityKind commodityKind)
		{
			Sim childSim = ChildSim;
			if (childSim != null)
			{
				Rating ratingForMotive = GetRatingForMotive(commodityKind);
				string text;
				if (IsScored(commodityKind))
				{
					int scoreForMotive = GetScoreForMotive(commodityKind);
					// {0,5} right-aligns the number in a field five characters wide for the debug
					// text.
					text = "Score = " + string.Format("{0,5}", scoreForMotive);
				}
				else
				{
					text = "Unscored";
				}
				float motiveValue = GetMotiveValue(commodityKind);
				return "Motive = " + commodityKind.ToString() + " " + text + "\n     (Rating = " + ratingForMotive.ToString() + ")\n     (Motive Value = " + string.Format("{0,5}", motiveValue) + ")\n";
			}
			return string.Empty;
		}

		public Rating GetRatingForMotive(CommodityKind commodityKind)
		{
			float motiveValue = GetMotiveValue(commodityKind);
			return RatingTuning<int>.GetRating(ref DaycareWorkdaySituation.sScoreMotiveData, motiveValue);
		}

		public CommodityKind GetLowestBadMotive(Rating ratingAtOrBelowThis)
		{
			Daycare.DaycareMotiveStaticData val;
			return GetLowestBadMotive(ratingAtOrBelowThis, out val);
		}

		public CommodityKind GetLowestBadMotive(Rating ratingAtOrBelowThis, out Daycare.DaycareMotiveStaticData outMotiveData)
		{
			outMotiveData = null;
			CommodityKind result = CommodityKind.None;
			float num = float.MaxValue;
			Sim childSim = ChildSim;
			if (childSim == null)
			{
				return CommodityKind.None;
			}
			foreach (Daycare.DaycareMotiveStaticData value in GetMotiveDataDictionary().Values)
			{
				if (value.Scored)
				{
					float motiveValue = GetMotiveValue(value.CommodityKind);
					Rating ratingForMotive = GetRatingForMotive(value.CommodityKind);
					// Keeps the lowest value among scored motives whose rating is at or below the
					// limit in enum order, and the strict comparison keeps the first one met on a
					// tie. Example: Hunger at 20 and Bladder at -10, both rated Bad, gives
					// Bladder.
					if (motiveValue < num && ratingForMotive <= ratingAtOrBelowThis)
					{
						result = value.CommodityKind;
						outMotiveData = value;
						num = motiveValue;
					}
				}
			}
			return result;
		}

		private float GetMoodValue()
		{
			Sim childSim = ChildSim;
			if (childSim == null)
			{
				return 0f;
			}
			return childSim.MoodManager.MoodValue;
		}

		public int GetScoreForMood()
		{
			float moodValue = GetMoodValue();
			// Mood uses its own shared table, DaycareWorkdaySituation.sScoreMoodData, and reads as
			// 0 when no child sim exists.
			return RatingTuning<int>.GetData(ref DaycareWorkdaySituation.sScoreMoodData, moodValue);
		}

		public string GetScoreForMoodDebugString()
		{
			Sim childSim = ChildSim;
			if (childSim != null)
			{
				Rating ratingForMood = GetRatingForMood();
				int scoreForMood = GetScoreForMood();
				float moodValue = GetMoodValue();
				return "Mood  Score = " + string.Format("{0,5}", scoreForMood) + "\n     (Rating = " + ratingForMood.ToString() + ")\n     (Mood Value = " + string.Format("{0,5}", moodValue) + ")\n";
			}
			return string.Empty;
		}

		public Rating GetRatingForMood()
		{
			float moodValue = GetMoodValue();
			return RatingTuning<int>.GetRating(ref DaycareWorkdaySituation.sScoreMoodData, moodValue);
		}
	}
}
