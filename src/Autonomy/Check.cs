/*
 * Check pairs a check type and threshold with optional start and completion callbacks and a
 * CommodityChange, and offers a Test that by default accepts everything. RoomCheck narrows Test to
 * targets on a given lot that are in the same room as a source sim.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public class Check
	{
		public CheckType mType;

		public float mThreshold;

		private Callback mCallbackOnStart;

		private Callback mCallbackOnCompletion;

		private CommodityChange mCommodityChange;

		public enum CallbackWhen
		{
			Start,
			Finish
		}

		public Check()
		{
		}

		/// <summary>
		/// Leaves the threshold at zero; use the other constructor to set one.
		/// </summary>
		public Check(CheckType t, Callback onStart, Callback onCompletion, CommodityChange c)
		{
			mType = t;
			mThreshold = 0f;
			mCallbackOnStart = onStart;
			mCallbackOnCompletion = onCompletion;
			mCommodityChange = c;
		}

		public Check(CheckType t, float threshold, Callback onStart, Callback onCompletion, CommodityChange c)
		{
			mType = t;
			mThreshold = threshold;
			mCallbackOnStart = onStart;
			mCallbackOnCompletion = onCompletion;
			mCommodityChange = c;
		}

		/// <summary>
		/// A null callback is skipped, so either callback can be omitted when constructing.
		/// </summary>
		public void CallbackOnStart(Sim actor, float difference)
		{
			if (mCallbackOnStart != null)
			{
				mCallbackOnStart(actor, difference);
			}
		}

		public void CallbackOnFinish(Sim actor, float difference)
		{
			if (mCallbackOnCompletion != null)
			{
				mCallbackOnCompletion(actor, difference);
			}
		}

		/// <summary>
		/// The base test accepts every actor and target; subclasses override it to filter.
		/// </summary>
		public virtual bool Test(Sim actor, IGameObject target)
		{
			return true;
		}

		public CommodityChange CommodityChange
		{
			get
			{
				return mCommodityChange;
			}
		}
	}
}

namespace Sims3.Gameplay.Autonomy
{
	public class RoomCheck : Check
	{
		private readonly Lot Lot;

		private readonly Sim SourceSim;

		public RoomCheck()
		{
		}

		public RoomCheck(Lot lot, Sim sourceSim, Callback onStart, Callback onCompletion, CommodityChange c)
			: base(CheckType.All, onStart, onCompletion, c)
		{
			Lot = lot;
			SourceSim = sourceSim;
		}

		/// <summary>
		/// True only when the target is on the stored lot and its room id equals the source sim's
		/// room id. Both values are read when the test runs, not at construction.
		/// </summary>
		public override bool Test(Sim actor, IGameObject target)
		{
			return Lot == target.LotCurrent && target.RoomId == SourceSim.RoomId;
		}
	}
}
