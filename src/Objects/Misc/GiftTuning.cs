/*
 * Tunable settings that pick which catalog products a gift type may draw from and whether the same
 * product may be given twice. Gift.GetPossibleGifts ORs each array into a filter mask.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.Gameplay.Objects.Misc
{
    public class GiftTuning
    {
        /// <summary>
        /// All four arrays start empty, and an empty array contributes a zero mask to the product
        /// filter.
        /// </summary>
        [TunableComment("Range:  BuildBuyProduct.eBuyCategory[] " +
                        " Description:  Buy Categories we can pick gifts from")]
        public BuildBuyProduct.eBuyCategory[] GiftBuyCategories = new BuildBuyProduct.eBuyCategory[] { };

        [TunableComment("Range:  BuildBuyProduct.eBuySubCategory[] " +
                        " Description:  Buy Sub Categories we can pick gifts from")]
        public BuildBuyProduct.eBuySubCategory[] GiftBuySubCategories = new BuildBuyProduct.eBuySubCategory[] { };

        [TunableComment("Range:  BuildBuyProduct.eBuySubCategory2[] " +
                        " Description:  Buy Sub Categories we can pick gifts from sub category set 2")]
        public BuildBuyProduct.eBuySubCategory2[] GiftBuySubCategories2 = new BuildBuyProduct.eBuySubCategory2[] { };

        [TunableComment("BuildBuyProduct.eBuyRoomSubCategory[] " +
                        " Description:  Buy Room sub categories we can pick gifts from")]
        public BuildBuyProduct.eBuyRoomSubCategory[] GiftBuyRoomSubCategories = new BuildBuyProduct.eBuyRoomSubCategory[] { };

        /// <summary>
        /// Read in Gift.OnRemovalFromMailbox; false removes each drawn product from the pool.
        /// </summary>
        [TunableComment("True if allowed to get the same gift more than once.  False if should only give each gift once")]
        public bool CanGiveRepeats = false;
    }
}
