/*
 * Describes a toddler book for sale: it passes all book details straight to the base class and
 * adds no state of its own. Its only difference from other book items is that CreateUIItem wraps
 * the computed price and coupon in a toddler-book UI item.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.Abstracts
{
	public class BookToddlerStoreItem : BookBaseStoreItem
	{
		public BookToddlerStoreItem(string name, float price, object customData, 
			ThumbnailKey thumb, string storeUIItemID, 
			CreateObjectCallback callback, ProcessObjectCallback process, 
			List<WorldName> allowWorlds, List<WorldType> worldTypes, 
			string author, string title, int pageCount)
			: base(name, price, customData, thumb,
			storeUIItemID, callback, process, allowWorlds, worldTypes,
			author, title, pageCount)
		{
		}
		
		protected BookToddlerStoreItem ()
		{
		}
		
		override public ShoppingUIItem CreateUIItem(
			float percentPriceModifier, float salePercentage, 
			int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
		{
			int price; 
			ShoppingCoupon coupon;

			// Price and coupon come back through out parameters, filled from the modifiers and the
			// coupon map.
			CreateSharedUIItemData(out coupon, out price, percentPriceModifier, 
				salePercentage, markupPercentage, couponMap);
			
			ShoppingToddlerBookUIItem ret =
				new ShoppingToddlerBookUIItem (this, price, coupon
				);

			return ret;
		}	
		
	}
}
