using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Careers
{

	/// <summary>
	/// One rung of a career, read from a data row. It holds both regular and downtown schedules,
	/// and the downtown values are used whenever the downtown world is active.
	/// </summary>
	[Persistable(false)]
	public class CareerLevel
	{
		public readonly string mName;
		public readonly DaysOfTheWeek DaysToWork;
		public readonly float PayPerHourBase;
		public readonly int PensionPay = 0;
		public readonly float WakeupTime;
		public readonly float StartTime;
		public readonly float DayLength;

		public readonly float DowntownWakeupTime;
		public readonly float DowntownStartTime;
		public readonly float DowntownDayLength;

		public readonly string BranchName;
		public readonly int Level;
		public readonly List<PerfMetric> Metrics;
		public readonly bool HasBoss;
		public readonly bool HasCarpool = true;
		public readonly CarNpcManager.NpcCars CarpoolType = CarNpcManager.NpcCars.Taxi;
		public readonly string
			BranchSource; // For one level of a branched career, this is the name of a career this level can be promoted from
		public readonly string PromotionRewardData; // Any new rewards that need to be found and given
		public readonly bool GiftPromotionReward;   // Display the reward as an item to be gifted to the Sim

		private readonly ResourceKey OutfitResourceKeyMale = ResourceKey.kInvalidResourceKey;
		private readonly ResourceKey OutfitResourceKeyFemale = ResourceKey.kInvalidResourceKey;
		private readonly ResourceKey OutfitResourceKeyMaleElder = ResourceKey.kInvalidResourceKey;
		private readonly ResourceKey OutfitResourceKeyFemaleElder = ResourceKey.kInvalidResourceKey;

		public readonly List<CareerLevel> NextLevels = new List<CareerLevel>();
		public CareerLevel LastLevel;
		private bool mIsSupervised;
		private bool mIsSupervisedDowntown;

		public string Text_Promotion;
		public string CoworkerTitle;
		public string CoworkerMetricTitle;
		public string CoworkerMetricDescription;

		public bool IsSupervised
		{
			get
			{
				if (GameUtils.IsDowntownWorld())
				{
					return mIsSupervisedDowntown;
				}
				else
				{
					return mIsSupervised;
				}
			}
		}

		/// <summary>
		/// Wraps past midnight. For example, a start of 20 with a length of 8 gives 28 % 24 = 4.
		/// </summary>
		public float FinishTime()
		{
			if (GameUtils.IsDowntownWorld())
			{
				return (DowntownStartTime + DowntownDayLength) % 24f;
			}
			else
			{
				return (StartTime + DayLength) % 24f;
			}
		}

		public float DowntownPayPerHourBase
		{
			// Scales the pay so that a downtown day earns about the same as a regular day, rounded
			// down. For example, 20 per hour over 8 hours versus 6 hours gives floor(26.67) = 26.
			// A downtown day length of 0 makes the division infinite.
			get { return (float)System.Math.Floor(PayPerHourBase * (DayLength / DowntownDayLength)); }
		}

		public string GetLocalizedName(SimDescription Owner)
		{
			return Localization.LocalizeString(Owner.IsFemale, mName);
		}

		public CareerLevel(XmlDbRow myRow, string careerName, Sims3.SimIFace.ProductVersion version)
		{
			mName = myRow.GetString("Title");
			// The stored name is the full localization key, built from the career name and the row
			// title.
			mName = "Gameplay/Excel/Careers/" + careerName + ":" + mName;
			DaysToWork = ParserFunctions.ParseDayListToEnum(myRow.GetString("DaysToWork"));
			PayPerHourBase = myRow.GetFloat("BasePay");
			PensionPay = myRow.GetInt("PensionPay");
			// careers all use new 24 hour clock
			WakeupTime = myRow.GetTime("WakeupTime");
			StartTime = myRow.GetTime("StartTime");
			DayLength = myRow.GetFloat("DayLength");
			DowntownWakeupTime = myRow.GetTime("DowntownWakeupTime");
			DowntownStartTime = myRow.GetTime("DowntownStartTime");
			DowntownDayLength = myRow.GetFloat("DowntownDayLength");
			BranchName = myRow.GetString("BranchName");
			// An empty branch is normalized to "None" so comparisons never see an empty string.
			if (BranchName == String.Empty)
			{
				BranchName = "None";
			}
			Level = myRow.GetInt("Level");
			Metrics = PerfMetric.CreateMetrics(myRow);
			HasBoss = myRow.GetBool("HasBoss");
			BranchSource = myRow.GetString("BranchSource");
			PromotionRewardData = myRow.GetString("PromotionRewardData");
			// Only an exact value of 1 enables gifting.
			GiftPromotionReward = (myRow.GetInt("ConsiderGiftingReward") == 1) ? true : false;
			// Supervision is cached for both schedules here, because the constructor is the only
			// place the times are read.
			mIsSupervised = this.CacheIsSupervised(StartTime, DayLength);
			mIsSupervisedDowntown = CacheIsSupervised(DowntownStartTime, DowntownDayLength);
			// HasCarpool reports whether the CarpoolType column parsed. If it did not, Taxi is
			// used.
			HasCarpool = myRow.TryGetEnum<CarNpcManager.NpcCars>("CarpoolType", out CarpoolType, CarNpcManager.NpcCars.Taxi);
			string outfit = myRow.GetString("OutfitMale");
			if (outfit != null)
			{
				OutfitResourceKeyMale = this.GetResourceKey(outfit, version);
			}
			outfit = myRow.GetString("OutfitFemale");
			if (outfit != null)
			{
				OutfitResourceKeyFemale = this.GetResourceKey(outfit, version);
			}
			outfit = myRow.GetString("OutfitMaleElder");
			if (outfit != null)
			{
				OutfitResourceKeyMaleElder = this.GetResourceKey(outfit, version);
			}
			outfit = myRow.GetString("OutfitFemaleElder");
			if (outfit != null)
			{
				OutfitResourceKeyFemaleElder = this.GetResourceKey(outfit, version);
			}


			// for the coworker interaction and related stuff. These will only exist in later (EP13 or some of these TCEP careers)
			(this.Text_Promotion) = myRow.GetString("Text_Promotion");
			// This prefix is applied even when the column is absent, so the key may end with only
			// the career prefix.
			Text_Promotion = "Gameplay/Excel/Careers/" + careerName + ":" + Text_Promotion;

			(this.CoworkerTitle) = myRow.GetString("CoworkerTitle");
			CoworkerTitle = "Gameplay/Excel/Careers/" + careerName + ":" + CoworkerTitle;

			(this.CoworkerMetricTitle) = myRow.GetString("CoworkerMetricTitle");
			CoworkerMetricTitle = "Gameplay/Excel/Careers/" + careerName + ":" + CoworkerMetricTitle;

			(this.CoworkerMetricDescription) = myRow.GetString("CoworkerMetricDescription");
			// If no description is given, the generic coworker-relationship description key is
			// used.
			if (!String.IsNullOrEmpty(CoworkerMetricDescription))
			{
				this.CoworkerMetricDescription = "Gameplay/Excel/Careers/" + careerName + ":" +
				                                 this.CoworkerMetricDescription;
			}
			else
			{
				this.CoworkerMetricDescription = "Gameplay/Careers/Metrics:DescriptionRelCoworkers";
			}
		}

		/// <summary>
		/// Identify whether the associated career is one which should disallow player routing to IW where this would create a violation. All teen careers fit this requirement, careers with
		/// relevant start times only have a potential conflict, so we simply calculate the exact behavior for these.
		/// </summary>
		/// <param name="startHour"></param>
		/// <param name="dayLength"></param>
		/// <returns></returns>
		private bool CacheIsSupervised(float startHour, float dayLength)
		{
			// True when the start, the end or the whole shift overlaps the teen curfew window. The
			// third check catches shifts that contain the window's start.
			if (SimClock.IsTimeBetweenTimes(startHour, Sim.TeenStartCurfewHour, Sim.TeenEndCurfewHour))
			{
				return true;
			}

			float endHour = (startHour + dayLength) % 24;
			if (SimClock.IsTimeBetweenTimes(endHour, Sim.TeenStartCurfewHour, Sim.TeenEndCurfewHour))
			{
				return true;
			}

			if (SimClock.IsTimeBetweenTimes(Sim.TeenStartCurfewHour, startHour, endHour))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a string to display the Coworker's title for this career, depending on the Coworker's gender.
		/// </summary>
		/// <param name="isFemale">Is the CoWorker Female.</param>
		/// <returns>Returns a string to display the Coworker's title for this career.</returns>
		public string GetCoworkerTitle(bool isFemale)
		{
			return Localization.LocalizeString(isFemale, this.CoworkerTitle);
		}

		/// <summary>
		/// Returns a string to display the CoWorker's metric title for this career
		/// </summary>
		/// <returns>The string to display the Coworker's metric title for this career</returns>
		public string GetCoworkerMetricTitle()
		{
			return Localization.LocalizeString(this.CoworkerMetricTitle);
		}

		/// <summary>
		/// Returns a string to display the CoWorker's metric description for this career
		/// </summary>
		/// <returns>The string to display the Coworker's metric description for this career</returns>
		public string GetCoworkerMetricDescription()
		{
			return Localization.LocalizeString(this.CoworkerMetricDescription);
		}

		private ResourceKey GetResourceKey(string outfit, ProductVersion version)
		{
			// An empty outfit name yields the invalid key, which lets GetCareerUniformKey fall
			// back to another outfit.
			if (outfit != "")
			{
				return ResourceKey.CreateOutfitKeyFromProductVersion(outfit, version);
			}
			return ResourceKey.kInvalidResourceKey;
		}

		/// <summary>
		/// Expects a string in the form "type:group:instance" in hex with spaces removed. Any other
		/// number of parts gives the invalid key, and a part that is not hex throws.
		/// </summary>
		private ResourceKey GetResourceKeyFromStringResourceKey(string resourceKey)
		{
			resourceKey = resourceKey.Replace(" ", "");
			if (resourceKey != "")
			{
				System.Text.RegularExpressions.Regex splitter = new System.Text.RegularExpressions.Regex(":");
				string[] keyParts = splitter.Split(resourceKey);
				if (keyParts.Length == 3)
				{
					return new ResourceKey(UInt64.Parse(keyParts[2], System.Globalization.NumberStyles.HexNumber),
					                       UInt32.Parse(keyParts[0], System.Globalization.NumberStyles.HexNumber),
					                       UInt32.Parse(keyParts[1], System.Globalization.NumberStyles.HexNumber));
				}
			}
			return ResourceKey.kInvalidResourceKey;
		}

		public bool HasMetricType(Type metricType)
		{
			foreach (PerfMetric metric in Metrics)
			{
				if (metric.GetType() == metricType)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the next set day after currentDay, wrapping around the week. If no day is set,
		/// the loop ends when it gets back to currentDay and returns it. If currentDay is the only
		/// set day, the loop stops on it right away, so the same day is returned a week later.
		/// </summary>
		public DaysOfTheWeek GetNextWorkDay(DaysOfTheWeek currentDay)
		{
			DaysOfTheWeek nextDay = SimClock.DayAfter(currentDay);
			while ((DaysToWork & nextDay) == 0)
			{
				nextDay = SimClock.DayAfter(nextDay);
				if (nextDay == currentDay)
				{
					return currentDay;
				}
			}
			return nextDay;
		}

		/// <summary>
		/// Elder uniforms fall back to the adult uniform of the same gender. Any gender other than
		/// Male gets the female outfits.
		/// </summary>
		public ResourceKey GetCareerUniformKey(CASAgeGenderFlags age, CASAgeGenderFlags gender)
		{
			ResourceKey key;
			if (gender == CASAgeGenderFlags.Male)
			{
				if (age == CASAgeGenderFlags.Elder)
				{
					key = OutfitResourceKeyMaleElder;
					if (key == ResourceKey.kInvalidResourceKey)
					{
						key = OutfitResourceKeyMale;
					}
				}
				else
				{
					key = OutfitResourceKeyMale;
				}
			}
			else
			{
				if (age == CASAgeGenderFlags.Elder)
				{
					key = OutfitResourceKeyFemaleElder;
					if (key == ResourceKey.kInvalidResourceKey)
					{
						key = OutfitResourceKeyFemale;
					}
				}
				else
				{
					key = OutfitResourceKeyFemale;
				}
			}
			return key;
		}
	}
}
