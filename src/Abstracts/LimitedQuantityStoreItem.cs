/*
 * Store item that carries a stock count and a flag for hiding that count, and builds a
 * limited-quantity UI item for the store grid. Both values are plain settable properties, so
 * callers can change them after construction. CreateUIItem passes the item itself to the UI item
 * rather than copying the count.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.SimIFace.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI;
using Sims3.UI.CAS;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	public class LimitedQuantityStoreItem : StoreItem
	{
		#region Properties

		/// <summary>
		/// -1 survives only for items built with the protected constructor; the public constructor
		/// replaces it with the quantity passed in.
		/// </summary>
		private int mQuantity = -1;
		public int Quantity
		{
			get { return mQuantity; }
			set { mQuantity = value; }
		}
		
		/// <summary>
		/// No constructor sets this, so it starts false until a caller assigns HideQuantity.
		/// </summary>
		private bool mHideQuantity;
		public bool HideQuantity
		{
			get { return mHideQuantity; }
			set { mHideQuantity = value; }
		}
		
		#endregion
		
		public LimitedQuantityStoreItem(string name, float price, object customData, ThumbnailKey thumb,
			string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process,
			List<WorldName> allowWorlds, int quantity)
			: base(name, price, customData, thumb,
			storeUIItemID, callback, process, allowWorlds)
		{
			mQuantity = quantity;
		}
		
		protected LimitedQuantityStoreItem()
		{
		}
		
		override public ShoppingUIItem CreateUIItem(
			float percentPriceModifier, float salePercentage, 
			int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
		{
			int price; 
			ShoppingCoupon coupon;

			CreateSharedUIItemData(out coupon, out price, percentPriceModifier, 
				salePercentage, markupPercentage, couponMap);
			
			ShoppingUIItemLimitedQuantity ret =
				new ShoppingUIItemLimitedQuantity (this, price, coupon
			);
			
			return ret;
		}
	}
}
