/*
 * Holds a selected map tag's lot, lot id and maptag type as read-only values.
 */
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.StoryProgression;
using Sims3.SimIFace;

namespace Sims3.Gameplay
{
	public class MapTagSelectedInfo
	{
		private Lot mLot;
		private ulong mLotId;
		private MaptagTypes mMaptagType;

		/// <summary>
		/// The lot and id are stored as given; nothing checks that they match or that lot is
		/// non-null.
		/// </summary>
		public MapTagSelectedInfo(Lot lot, ulong lotId, MaptagTypes maptagType)
		{
			mLot = lot;
			mLotId = lotId;
			mMaptagType = maptagType;
		}

		public Lot Lot
		{
			get { return mLot; }
		}

		public ulong LotId
		{
			get { return mLotId; }
		}

		public MaptagTypes MaptagType
		{
			get { return mMaptagType; }
		}
	}
}
