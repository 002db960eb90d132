/*
 * Extends the limited-quantity item with a tooltip-creation callback held in a public field, and
 * builds a matching limited-quantity-with-tooltip UI item. Quantity and the hide flag behave as in
 * the base item. The callback is only stored here, and because CreateUIItem hands the item itself
 * to the UI item, code holding that UI item can reach the callback through the reference.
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
	public class LimitedQuantityStoreItemWithTooltip : LimitedQuantityStoreItem
	{
		/// <summary>
		/// Public and writable, so it can be replaced after construction; it is null for items made
		/// through the protected constructor.
		/// </summary>
		public WindowBase.CreateTooltipCallback mCreateTooltipCallback;

		#region Constructors
		
		public LimitedQuantityStoreItemWithTooltip (string name, float price, 
			object customData, ThumbnailKey thumb,string storeUIItemID, 
			CreateObjectCallback callback, ProcessObjectCallback process, 
			List<WorldName> allowWorlds, int quantity, 
			WindowBase.CreateTooltipCallback createTooltipCallback)
			: base(name, price, customData, thumb,
			storeUIItemID, callback, process, allowWorlds, quantity)
		{
			mCreateTooltipCallback = createTooltipCallback;
		}
		
		protected LimitedQuantityStoreItemWithTooltip ()
		{
		}
		
		#endregion
		
		#region Methods
		public override ShoppingUIItem CreateUIItem(
			float percentPriceModifier, float salePercentage, 
			int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
		{
			int price; 
			ShoppingCoupon coupon;

			CreateSharedUIItemData(out coupon, out price, percentPriceModifier, 
				salePercentage, markupPercentage, couponMap);
			
			ShoppingUIItemLimitedQuantityWithTooltip ret =
				new ShoppingUIItemLimitedQuantityWithTooltip (this, price, coupon
			);
			
			return ret;
		}
		#endregion
	}
}
