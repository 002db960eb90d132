/*
 * Describes a change to one commodity: its kind, a constant change, and optional settings for
 * locking, an actual value scaled by a multiplier, the update type, timing, behavior on failure,
 * handling around zero and reinforcement. The short constructor sets only the kind and the
 * constant, while the full one also sets the readonly fields. Equality and hashing look only at
 * the kind, the constant and the solver flag.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public class CommodityChange
	{
		private bool mAddCommodityChangeToSolver;

		private CommodityKind mCommodity;

		private float mConstantChange;

		public readonly bool mLocked;

		public readonly float mActualValue;

		/// <summary>
		/// Mutable scale on the actual value: 10 with a multiplier of 1.5 gives Value 15. Clone
		/// does not carry it over, so a clone starts at 1.
		/// </summary>
		public float mMultiplier = 1f;

		public readonly OutputUpdateType mUpdateType = OutputUpdateType.ImmediateDelta;

		public readonly bool mTimeDependsOnCommodityFilling;

		public readonly bool mUpdateEvenOnFailure;

		public readonly bool CommodityIsMeantForReinforcement;

		public readonly UpdateAboveAndBelowZeroType mUpdateAboveAndBelowZero;

		public CommodityKind Commodity
		{
			get
			{
				return mCommodity;
			}
		}

		public float ConstantChange
		{
			get
			{
				return mConstantChange;
			}
		}

		public bool AddCommodityChangeToSolver
		{
			get
			{
				return mAddCommodityChangeToSolver;
			}
		}

		/// <summary>
		/// Leaves the solver flag false, so it never equals an instance built with a kind and a
		/// constant.
		/// </summary>
		public CommodityChange()
		{
		}

		public CommodityChange(CommodityKind c, float constantChange)
		{
			mCommodity = c;
			mConstantChange = constantChange;
			mAddCommodityChangeToSolver = true;
		}

		/// <summary>
		/// Forwards with the reinforcement flag set to false.
		/// </summary>
		public CommodityChange(CommodityKind c, float constantChange, bool locked, float actualValue, OutputUpdateType updateType, bool timeDependsOnCommodityFilling, bool updateEvenOnFailure, UpdateAboveAndBelowZeroType updateAboveAndBelowZero)
			: this(c, constantChange, locked, actualValue, updateType, timeDependsOnCommodityFilling, updateEvenOnFailure, updateAboveAndBelowZero, commodityIsForReinforcement: false)
		{
		}

		public CommodityChange(CommodityKind c, float constantChange, bool locked, float actualValue, OutputUpdateType updateType, bool timeDependsOnCommodityFilling, bool updateEvenOnFailure, UpdateAboveAndBelowZeroType updateAboveAndBelowZero, bool commodityIsForReinforcement)
		{
			mCommodity = c;
			mConstantChange = constantChange;
			mAddCommodityChangeToSolver = true;
			mLocked = locked;
			mActualValue = actualValue;
			mUpdateType = updateType;
			mTimeDependsOnCommodityFilling = timeDependsOnCommodityFilling;
			mUpdateEvenOnFailure = updateEvenOnFailure;
			mUpdateAboveAndBelowZero = updateAboveAndBelowZero;
			CommodityIsMeantForReinforcement = commodityIsForReinforcement;
		}

		/// <summary>
		/// Rebuilds through the full constructor, so the clone always has the solver flag set to
		/// true.
		/// </summary>
		public CommodityChange Clone()
		{
			return new CommodityChange(mCommodity, mConstantChange, mLocked, mActualValue, mUpdateType, mTimeDependsOnCommodityFilling, mUpdateEvenOnFailure, mUpdateAboveAndBelowZero, CommodityIsMeantForReinforcement);
		}

		/// <summary>
		/// Returns the constant change, not mActualValue or Value.
		/// </summary>
		public float GetActualChange()
		{
			return mConstantChange;
		}

		/// <summary>
		/// The readonly settings are ignored, so two changes that differ only in locking or actual
		/// value are equal; the hash omits the solver flag, which still keeps equal objects hashing
		/// alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is CommodityChange commodityChange))
			{
				return false;
			}
			if (mCommodity.Equals(commodityChange.Commodity) && AddCommodityChangeToSolver == commodityChange.AddCommodityChangeToSolver)
			{
				return mConstantChange == commodityChange.ConstantChange;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return mCommodity.GetHashCode() ^ mConstantChange.GetHashCode();
		}

		public float Value
		{
			get
			{
				return mActualValue * mMultiplier;
			}
		}

		/// <summary>
		/// A zero change is never valid. Temperature accepts either sign; any other commodity must
		/// move toward its generally positive direction: +5 on a positive commodity passes, while
		/// -5 on the same commodity fails.
		/// </summary>
		internal bool ValidForCommodityInteractionMap()
		{
			if (mConstantChange != 0f)
			{
				if (Commodity == CommodityKind.Temperature)
				{
					return true;
				}
				bool isPositive = Commodities.IsCommodityGenerallyPositive(mCommodity);
				if (isPositive && mConstantChange > 0f)
				{
					return true;
				}
				if (!isPositive && mConstantChange < 0f)
				{
					return true;
				}
			}
			return false;
		}
	}
}
