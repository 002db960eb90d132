// Stand-in for the engine's UserToolUtils: the buy/build user tool (current tool and its inputs, price scales, the
// catalog products the host registered, their presets and moodlet data) and the online store's featured items. The store
// is a service the stand-in has not: it features nothing and sells nothing.
using System.Collections.Generic;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.SimIFace
{
    public static class UserToolUtils
    {
        public enum BuildBuyProductType
        {
            Object,
            Catalog,
            TYPE_OBJ_BUY,
            BuyMode,
            BuildMode,
            Roof,
            Wall,
            LooseObjects,
            Terrain,
            GroundCover,
            SlotBuieldAndBuy,
            SlotChildPreview,
            PersonalProperty,
            BBBldgSimObject,
            BuyBuildModeFloorAndWalls,
            OnCeiling,
            Stairs,
            AllStairs,
            VerticalRight,
            Aquarium,
            RealEstateObject,
            RoomBuild,
            ExactPlacement,
            Lot
        }

        public enum UnparentingStyle
        {
            kUnparentingStyleDefault = 0,
            kUnparentingStyle16 = 16
        }

        public enum ToolInputID
        {
            None,
            SetCapture
        }

        private static readonly Dictionary<ResourceKey, uint[]> sPresets = new Dictionary<ResourceKey, uint[]>();
        private static readonly Dictionary<ResourceKey, string> sPresetStrings = new Dictionary<ResourceKey, string>();

        public static uint CurrentUserTool;
        public static ResourceKey CurrentUserToolProduct = ResourceKey.kInvalidResourceKey;
        public static float BuyModePriceScale = 1f;
        public static float BuildModePriceScale = 1f;
        public static float ElectronicsPriceScale = 1f;
        public static bool Busy;

        public static void RegisterPresets(ResourceKey product, uint[] presetIds, string presetString)
        {
            sPresets[product] = presetIds ?? new uint[0];
            if (presetString != null)
            {
                sPresetStrings[product] = presetString;
            }
        }

        public static BuildBuyProduct GetProduct(BuildBuyProductType type, ResourceKey key)
        {
            return BuildBuyProduct.Find(key);
        }

        public static List<object> GetObjectProductListFiltered(uint buyCategory, uint buildCategory, ulong subCategory, ulong subCategory2, ulong roomSubCategory, ulong excludeRoomSubCategory, uint includeRoom, uint excludeRoom, uint flags)
        {
            List<object> products = new List<object>();
            foreach (BuildBuyProduct product in BuildBuyProduct.Catalog)
            {
                // Only the buy category and first subcategory filter here; buildCategory,
                // subCategory2, roomSubCategory and flags are ignored in this stub, unlike the
                // engine's catalog query, which takes them as filters too.
                bool inBuy = (product.BuyCategoryFlags & buyCategory) != 0u && (subCategory == 0uL || (product.BuySubCategoryFlags & subCategory) != 0uL);
                bool excluded = (product.RoomTypeFlags & excludeRoom) != 0u || (excludeRoomSubCategory != 0uL && (product.BuySubCategoryFlags & excludeRoomSubCategory) != 0uL);
                if (product.ShowInCatalog && inBuy && !excluded && (includeRoom == 0u || (product.RoomTypeFlags & includeRoom) != 0u))
                {
                    products.Add(product);
                }
            }
            return products;
        }

        public static uint[] GetObjectProductPresetIdList(ResourceKey product)
        {
            uint[] presets;
            return sPresets.TryGetValue(product, out presets) ? (uint[])presets.Clone() : new uint[0];
        }

        public static string GetPresetString(ResourceKey product)
        {
            string preset;
            return sPresetStrings.TryGetValue(product, out preset) ? preset : null;
        }

        public static List<object> GetCollectionPresetList(ulong collectionId) { return new List<object>(); }
        public static string[] GetCollectionList() { return new string[0]; }
        /// <summary>
        /// This stub keeps no moodlet data, so these return false or empty arrays even for
        /// registered products, where the engine reads that data from the product.
        /// </summary>
        public static bool GetMoodletIconInfo(ResourceKey product, ref uint iconId, ref uint iconDegree) { return false; }
        public static uint[] GetMoodletEffectTextIds(ResourceKey product) { return new uint[0]; }
        public static uint[] GetMoodletEffectTextValues(ResourceKey product) { return new uint[0]; }

        public static void UserToolGeneric(uint tool, ResourceKey product)
        {
            UserToolGeneric(tool, product, 0u);
        }

        public static void UserToolGeneric(uint tool, ResourceKey product, uint presetId)
        {
            CurrentUserTool = tool;
            CurrentUserToolProduct = product;
        }

        public static void SetCurrentUserTool(uint tool, ResourceKey product, ResourceKey pattern, ResourceKey material, string preset, uint flags)
        {
            CurrentUserTool = tool;
            CurrentUserToolProduct = product;
        }

        public static void ToolInputGeneric(ToolInputID input, float x, float y, int param1, int param2)
        {
            Busy = input == ToolInputID.SetCapture && param1 != 0;
        }

        public static bool IsUserToolBusy() { return Busy; }
        public static void FlushCommandQueues() { Busy = false; }
        public static void OnClose() { CurrentUserTool = 0u; CurrentUserToolProduct = ResourceKey.kInvalidResourceKey; Busy = false; }
        public static void SetBuyModePriceScale(float scale) { BuyModePriceScale = scale; }
        public static void SetBuildModePriceScale(float scale) { BuildModePriceScale = scale; }
        public static void SetElectronicsPriceScale(float scale) { ElectronicsPriceScale = scale; }

        // The online store's featured items: none.
        public static ulong[] GetFeaturedItemsList(BuildBuyProductType type) { return new ulong[0]; }
        public static ulong[] GetFeaturedItemsListFiltered(uint buyCategory, uint buildCategory, ulong subCategory, ulong subCategory2, ulong roomSubCategory, ulong excludeRoomSubCategory, uint includeRoom, uint excludeRoom) { return new ulong[0]; }
        public static ulong[] GetFeaturedCASItemsListFiltered(uint bodyType, uint category, uint flags, uint max, bool isHat) { return new ulong[0]; }
        public static ulong[] GetFeaturedMainMenuItemsList() { return new ulong[0]; }
        public static ulong[] GetTNSFeatureItem() { return new ulong[0]; }
        public static ulong[] GetTNSListFeatureItems() { return new ulong[0]; }
        public static bool ShouldShowFeaturedItemTNS() { return false; }
        public static bool ShouldShowSingleFeaturedItemTNSFirst() { return false; }
        public static uint GetFeatureItemNumInSet(ulong item) { return 0u; }
        public static ulong GetFeatureItemSetItemId(ulong set, uint index) { return 0uL; }
        public static ResourceKey GetFeatureItemProductPresetKey(ulong item, uint preset) { return ResourceKey.kInvalidResourceKey; }
        public static string GetFeatureItemProductName(ulong item) { return string.Empty; }
        public static string GetFeaturedBBSetURLName(ulong item) { return string.Empty; }
        public static string GetFeatureItemProductDescription(ulong item) { return string.Empty; }
        public static string GetFeatureItemProductSalesInfo(ulong item) { return string.Empty; }
        public static string GetFeatureItemOFBId(ulong item) { return string.Empty; }
        public static string GetFeatureItemTNSCustomText(ulong item) { return string.Empty; }
        public static uint GetFeatureItemProductPrice(ulong item) { return 0u; }
        public static uint GetFeatureItemProductScore(ulong item) { return 0u; }
        public static uint GetFeatureItemProductIsOnSale(ulong item) { return 0u; }
        public static uint GetFeatureItemProductIsASet(ulong item) { return 0u; }
        public static uint GetFeatureItemProductIsCAS(ulong item) { return 0u; }
        public static uint GetMoodletCount(ulong item) { return 0u; }
        public static void GetMoodletIconFlagAndDegree(ulong item, ref uint iconFlag, ref uint iconDegree) { iconFlag = 0u; iconDegree = 0u; }
        public static void GetMoodletTextInfoAndDegree(ulong item, uint index, ref uint textFlag, ref uint textDegree) { textFlag = 0u; textDegree = 0u; }
        public static bool IsFeaturedWorld(ulong item) { return false; }
        public static string GetFeaturedWorldFileName(ulong item) { return string.Empty; }
        public static void GetFeaturedWorldMetaData(ulong item, ref uint lots, ref uint residentialLots, ref uint occupiedLots, ref uint commercialLots, ref uint sims) { lots = residentialLots = occupiedLots = commercialLots = sims = 0u; }
        public static void IncViewCountStoreFeaturedItem(ulong item) { }
        public static bool TryBuyingStoreFeaturedItem(ulong item) { return false; }
    }
}
