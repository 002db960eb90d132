/*
 * Describes a comic book for the store: it adds a genre string to the shared book data and, when
 * the store grid asks for a display entry, builds a comic-book UI item from a price and coupon
 * worked out by the base class. The genre can only be set through the public constructor, since
 * Genre has no setter.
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
	public class BookComicStoreItem :  BookBaseStoreItem
	{
		public string Genre
		{
			get {
				return mGenre;
			}
		}
		
		/// <summary>
		/// Stays empty until the public constructor assigns it, so items made through the protected
		/// constructor keep the empty string.
		/// </summary>
		protected string mGenre = string.Empty;

		
		public BookComicStoreItem(string name, float price, object customData, ThumbnailKey thumb,
			string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process,
			List<WorldName> allowWorlds, List<WorldType> worldTypes, 
			string author, string title, int pageCount, string genre)
			: base(name, price, customData, thumb,
			storeUIItemID, callback, process, allowWorlds, worldTypes, author, title, pageCount)
		{
			mGenre = genre;
		}
		
		protected BookComicStoreItem()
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
			
			ShoppingComicBookUIItem ret =
				new ShoppingComicBookUIItem (this, price, coupon
			);

			return ret;
		}	
	}
}
