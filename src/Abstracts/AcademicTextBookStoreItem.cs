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
using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	/// <summary>
	/// Store entry for an academic text book; it only decides which grid item the book produces.
	/// </summary>
	public class AcademicTextBookStoreItem :  BookBaseStoreItem
	{
		public AcademicTextBookStoreItem(string name, float price, object customData, ThumbnailKey thumb,
			string storeUIItemID, CreateObjectCallback callback, ProcessObjectCallback process,
			List<WorldName> allowWorlds, List<WorldType> worldTypes, 
			string author, string title, int pageCount)
			: base(name, price, customData, thumb,
			storeUIItemID, callback, process, allowWorlds, worldTypes, 
			author, title, pageCount)
		{
		}
		
	

		/// <summary>
		/// Leaves the book fields at their defaults; callers must fill them before use.
		/// </summary>
		protected AcademicTextBookStoreItem()
		{
		}

		#region Methods
		//
		// Summary:
		//     Create the shopping UI item to display the store item in the grid.
		//
		// Parameters:
		//   percentPriceModifier:
		//     Modifier to adjust the price.
		//
		//   salePercentage:
		//     The percentage of the current sale.
		//
		//   markupPercentage:
		//     The extra percentage to mark up the price.
		//
		//   couponMap:
		//     The coupon list with Object tag id.
		//
		// Returns:
		//     The UI item.
		public override ShoppingUIItem CreateUIItem(float percentPriceModifier, float salePercentage, 
			int markupPercentage, Dictionary<string, ShoppingCoupon> couponMap)
		{
			int price; 
			ShoppingCoupon coupon;
			
			CreateSharedUIItemData(out coupon, out price, percentPriceModifier, 
				salePercentage, markupPercentage, couponMap);

			// The adjusted price and any matching coupon computed above are what the grid item
			// shows, not the raw list price.
			ShoppingAcademicTextBookUIItem ret =
				new ShoppingAcademicTextBookUIItem (this, price, coupon
				);
			
			return ret;
		}

		#endregion
	}
}
