/*
 * Map tag for a lot that shows its name and address, with empty strings when the target is not a
 * Lot.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class OwnedLocationLotMapTag : MapTag
	{
		public override string LotName
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot != null)
				{
					return lot.Name;
				}
				return string.Empty;
			}
		}

		public override string LotAddress
		{
			get
			{
				Lot lot = Target as Lot;
				if (lot != null)
				{
					return lot.Address;
				}
				return string.Empty;
			}
		}

		protected OwnedLocationLotMapTag()
		{
		}

		public OwnedLocationLotMapTag(Lot targetLot, Sim owner)
			: base(targetLot, owner)
		{
			// Residential lots take the FriendHome type and any other lot PlayerOwnedLot, decided
			// once at construction.
			if (targetLot.IsResidentialLot)
			{
				mType = MapTagType.FriendHome;
			}
			else
			{
				mType = MapTagType.PlayerOwnedLot;
			}
		}
	}
}
