/*
 * Holds the skill-level and weight ranges that each huntable thing reads from a tuning row, and
 * turns them into a selection weight for one hunter. ParseRow fills the base ranges, and each
 * subclass calls it before reading its own extra column. WeightedHuntingData then takes a skill
 * level plus those ranges and computes its Weight through MathHelpers.LinearInterpolate. It keeps
 * either a numeric or a string ID, depending on which constructor built it.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;

namespace Sims3.Gameplay.PetObjects
{
	[Persistable]
	public class HuntingObjectData
	{
		private int mMinSkillLevel;
		private int mMaxSkillLevel;
		private int mMinWeight;
		private int mMaxWeight;
		public int MinSkillLevel => mMinSkillLevel;
		public int MaxSkillLevel => mMaxSkillLevel;
		public int MinWeight => mMinWeight;
		public int MaxWeight => mMaxWeight;
		/// <summary>
		/// The second ParseInt argument is the fallback value. A row without these columns
		/// therefore yields skill 0–10 and weight 0–10.
		/// </summary>
		public virtual void ParseRow(XmlDbRow dr)
		{
			mMinSkillLevel = ParserFunctions.ParseInt(dr["MinHuntSkillLevel"], 0);
			mMaxSkillLevel = ParserFunctions.ParseInt(dr["MaxHuntSkillLevel"], 10);
			mMinWeight = ParserFunctions.ParseInt(dr["MinHuntWeight"], 0);
			mMaxWeight = ParserFunctions.ParseInt(dr["MaxHuntWeight"], 10);
		}
	}
	public class HunatbleFragmentData : HuntingObjectData
	{
		private string mMetadorName;
		public string MetadorName => mMetadorName;
		public override void ParseRow(XmlDbRow dr)
		{
			// The base ranges must be filled first, so the subclass only adds its own column on
			// top of them.
			base.ParseRow(dr);
			// This column is stored as raw text, with no parsing or fallback.
			mMetadorName = dr["FragmentMetadorName"];
		}
	}
	public class RGMHuntableData : HuntingObjectData
	{
		private int mBonusWeightAfterLifetimeOpp;
		public int BonusWeightAfterLifetimeOpp => mBonusWeightAfterLifetimeOpp;
		public override void ParseRow(XmlDbRow dr)
		{
			base.ParseRow(dr);
			// A missing or unparsable bonus column falls back to 1.
			mBonusWeightAfterLifetimeOpp = ParserFunctions.ParseInt(dr["BonusWeightAfterLifetimeOpp"], 1);
		}
	}
	/// <summary>
	/// Each instance carries one selection weight plus one identifier. Only the ID kind its
	/// constructor was given is set; the other stays 0 or string.Empty.
	/// </summary>
	public class WeightedHuntingData : IWeightable
	{
		private float mWeight;

		public float Weight
		{
			get
			{
				return mWeight;
            }
			set
			{
				mWeight = value;
            }
		}
        private ulong mID;
		public ulong ID
		{
			get
			{
				return mID;
			}
		}
		private string mStringID = string.Empty;

        public string StringID
		{
			get
			{
				return mStringID;
			}
		}

        public WeightedHuntingData(ulong id, int huntersSkillLevel, int minSkillLevel, int maxSkillLevel, int minWeight, int maxWeight)
		{
			// The skill range, the weight range and the hunter's skill level all go to
			// MathHelpers.LinearInterpolate, and its result becomes the weight.
			mWeight = MathHelpers.LinearInterpolate(minSkillLevel, maxSkillLevel, minWeight, maxWeight, huntersSkillLevel);
			mID = id;
		}

		public WeightedHuntingData(string id, int huntersSkillLevel, int minSkillLevel, int maxSkillLevel, int minWeight, int maxWeight)
		{
			mWeight = MathHelpers.LinearInterpolate(minSkillLevel, maxSkillLevel, minWeight, maxWeight, huntersSkillLevel);
			mStringID = id;
		}

		public WeightedHuntingData(ulong id, int huntersSkillLevel, int minSkillLevel, int maxSkillLevel, int minWeight, int maxWeight, int postInterpolationBonus)
		{
			mWeight = MathHelpers.LinearInterpolate(minSkillLevel, maxSkillLevel, minWeight, maxWeight, huntersSkillLevel);
			// The bonus is added after interpolation, so it is not limited by the weight range.
			// For example, an interpolated 4 plus a bonus of 1 gives a weight of 5.
			mWeight += postInterpolationBonus;
			mID = id;
		}
		public WeightedHuntingData(string id, int huntersSkillLevel, int minSkillLevel, int maxSkillLevel, int minWeight, int maxWeight, int postInterpolationBonus)
		{
			mWeight = MathHelpers.LinearInterpolate(minSkillLevel, maxSkillLevel, minWeight, maxWeight, huntersSkillLevel);
			mWeight += postInterpolationBonus;
			mStringID = id;
		}
	}
}
