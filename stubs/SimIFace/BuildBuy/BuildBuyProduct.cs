// Stand-in for the engine's BuildBuyProduct: a buy/build catalog entry (price, names, categories, what pets may do with
// it). The stand-in has no catalog resources: products are what the host registers.
using System.Collections.Generic;

namespace Sims3.SimIFace.BuildBuy
{
    public class BuildBuyProduct
    {
        public enum ePatternType
        {
            None,
            Floor,
            Wall
        }

        [System.Flags]
        public enum eBuyCategory : uint
        {
            None = 0x0u
        }

        [System.Flags]
        public enum eBuySubCategory : ulong
        {
            None = 0x0uL
        }

        [System.Flags]
        public enum eBuySubCategory2 : ulong
        {
            None = 0x0uL
        }

        [System.Flags]
        public enum eBuyRoomSubCategory : ulong
        {
            None = 0x0uL
        }

        private static readonly Dictionary<ResourceKey, BuildBuyProduct> sCatalog = new Dictionary<ResourceKey, BuildBuyProduct>();

        public ResourceKey ProductResourceKey;
        public ResourceKey ModelResourceKey = ResourceKey.kInvalidResourceKey;
        public ResourceKey ProxyCatalogObjectKey = ResourceKey.kInvalidResourceKey;
        public string ObjectInstanceName = string.Empty;
        public string CatalogName = string.Empty;
        public ulong CatalogNameKey;
        public string Description = string.Empty;
        public int Price;
        public bool ShowInCatalog = true;
        public uint StatusFlag = 0x2u;
        public uint BuildCategoryFlags;
        public uint BuyCategoryFlags;
        public ulong BuySubCategoryFlags;
        public ulong BuySubCategory2Flags;
        public uint RoomTypeFlags;
        public uint FireType;
        /// <summary>
        /// PlacementFlags starts with every bit set, so CheckObjectPlacement accepts any product
        /// type until the host narrows it. The engine takes placement from the product's catalog
        /// data instead.
        /// </summary>
        public uint PlacementFlags = uint.MaxValue;
        public bool IsStealable;
        public bool IsGiftable;
        public ePatternType PatternType;
        public bool CanBeReposesed = true;
        public bool IsWallObject;
        public bool CanPetJumpOn;
        public bool CanPetSitUnder;
        public bool CanLargeAnimalUse;

        public static void Register(BuildBuyProduct product)
        {
            sCatalog[product.ProductResourceKey] = product;
        }

        public static BuildBuyProduct Find(ResourceKey key)
        {
            BuildBuyProduct product;
            return sCatalog.TryGetValue(key, out product) ? product : null;
        }

        public static ICollection<BuildBuyProduct> Catalog
        {
            get { return sCatalog.Values; }
        }

        public bool CheckObjectPlacement(UserToolUtils.BuildBuyProductType type)
        {
            return (PlacementFlags & (1u << ((int)type & 31))) != 0u;
        }

        public override string ToString()
        {
            return ObjectInstanceName;
        }
    }
}
