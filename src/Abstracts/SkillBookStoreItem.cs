/*
 * Three skill-book store items share one pattern: each constructor forwards its data to
 * SkillBookStoreItem, and each CreateUIItem gets price and coupon from the base class, then builds
 * a UI item tagged with a skill. Sheet music takes that skill from its custom data, while recipe
 * and alchemy books fix it to Cooking and Spellcraft. Recipe and alchemy books take no author
 * argument and pass null for it.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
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
	public class SheetMusicBookStoreItem :  SkillBookStoreItem
	{
		public SheetMusicBookStoreItem(string name, float price, object customData, 
			ThumbnailKey thumb,string storeUIItemID, CreateObjectCallback callback, 
			ProcessObjectCallback process, List<WorldName> allowWorlds, 
			List<WorldType> worldTypes, string author, string title, int pageCount,
            int skillLevel, int skillLevelCap, ResourceKey iconKey)
			: base(name, price, customData, thumb,
			storeUIItemID, callback, process, allowWorlds, worldTypes, 
			author, title, pageCount, skillLevel, skillLevelCap, iconKey)
		{
			// skillLevel was already passed to the base constructor; this assignment sets the
			// inherited field again to the same value.
			mSkillLevel = skillLevel;
		}

		protected SheetMusicBookStoreItem ()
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

			// The custom data supplied at construction is read as SheetMusicData, and its
			// SkillName becomes the skill given to the UI item, so a sheet music item needs custom
			// data of that type.
			SheetMusicData mData = CustomData as SheetMusicData;
			
			ShoppingSheetMusicBookUIItem ret =
				new ShoppingSheetMusicBookUIItem (this, price, coupon, mData.SkillName);

			return ret;
		}	
	}

	public class RecipeBookStoreItem :  SkillBookStoreItem
	{

		/// <summary>
		/// Takes no author; the call to the base constructor passes null in the author position
		/// along with the title, page count, skill level, cap and icon.
		/// </summary>
		public RecipeBookStoreItem(string name, float price, object customData, 
			ThumbnailKey thumb, string storeUIItemID, CreateObjectCallback callback, 
			ProcessObjectCallback process, List<WorldName> allowWorlds, 
			List<WorldType> worldTypes, string title, 
			int pageCount, int skillLevel, int skillLevelCap, ResourceKey iconKey)
			: base(name, price, customData, thumb,
			storeUIItemID, callback, process, allowWorlds, worldTypes, null, title, pageCount, 
			skillLevel, skillLevelCap, iconKey)
		{
		}

		protected RecipeBookStoreItem ()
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
			
			// The skill is always Cooking here, whatever the custom data holds.
			ShoppingRecipeBookUIItem ret =
				new ShoppingRecipeBookUIItem (this, price, coupon, 
				SkillNames.Cooking
				);
			
			return ret;
		}	
	}

    public class AlchemyRecipeBookStoreItem : SkillBookStoreItem
    {

        /// <summary>
        /// Same shape as the recipe book constructor: null author, everything else forwarded
        /// unchanged.
        /// </summary>
        public AlchemyRecipeBookStoreItem(string name, float price, object customData,
            ThumbnailKey thumb, string storeUIItemID, CreateObjectCallback callback,
            ProcessObjectCallback process, List<WorldName> allowWorlds,
            List<WorldType> worldTypes, string title,
            int pageCount, int skillLevel, int skillLevelCap, ResourceKey iconKey)
            : base(name, price, customData, thumb,
            storeUIItemID, callback, process, allowWorlds, worldTypes, null, title, pageCount,
            skillLevel, skillLevelCap, iconKey)
        {
        }

        protected AlchemyRecipeBookStoreItem()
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

            // Spellcraft is fixed as the skill for every alchemy recipe book UI item.
            ShoppingAlchemyRecipeBookUIItem ret =
                new ShoppingAlchemyRecipeBookUIItem(this, price, coupon,
                SkillNames.Spellcraft
                );

            return ret;
        }
    }
}
