/*
 * Map tag for a lot that hosts an active career: position, ID, name, address and hover text all
 * come from the wrapped lot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
namespace Sims3.Gameplay.Careers
{
	public class CareerSelectionMaptagActiveCareer : CareerSelectionMapTag
	{
		private Lot mLot;
		public GameObject Target
		{
			get
			{
				return mLot;
			}
		}
		/// <summary>
		/// LotId, Position and ObjectGuid read mLot directly and need a non-null lot, while the
		/// name and address getters return an empty string when the lot is null.
		/// </summary>
		public override ulong LotId
		{
			get
			{
				return mLot.LotId;
			}
		}
		public override Vector3 Position
		{
			get
			{
				return mLot.Position;
			}
		}
		public override string LotName
		{
			get
			{
				if (mLot != null)
				{
					return mLot.Name;
				}
				return string.Empty;
			}
		}
		public override string LotAddress
		{
			get
			{
				if (mLot != null)
				{
					return mLot.Address;
				}
				return string.Empty;
			}
		}
		public override string HoverText
		{
			get
			{
				if (mLot != null)
				{
					return mLot.Name;
				}
				return string.Empty;
			}
		}
		public override ObjectGuid ObjectGuid
		{
			get
			{
				return mLot.ObjectId;
			}
		}
		public CareerSelectionMaptagActiveCareer(Lot lot, Sims3.UI.MapTagType type)
			: base(type)
		{
			mLot = lot;
		}
	}
}
