/*
 * Turns one row of ingredient data into a display record, then turns its model name into a
 * thumbnail key. The constructor localizes the name and rarity, parses the optional version
 * columns and copies the model names. GetThumbnailKey uses those model names and the parsed data
 * version, so it depends on what the constructor read from the row.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace;
using Sims3.UI;
using System.Text;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Skills
{
    public class HarvestObject
    {
        public ProductVersion mRequiredDataVersion;
        public ProductVersion mRequiredCodeVersion;
        public string mName;
        public string ModelName;
        public string ThumbnailModelName;
        public string Rarity;
        public static bool HasLocalizatedName(string nameKey)
        {
            return StringTable.HasLocalizedString("Gameplay/Excel/Ingredients/Data:" + nameKey);
        }        
        public HarvestObject(XmlDbRow row)
        {
            mName = Localization.LocalizeString("Gameplay/Excel/Ingredients/Data:" + row.GetString("Ingredient_Name"), new object[0]);

            ProductVersion aRequiredDataVersion;
            // If DataVersion fails to parse, the field keeps its default value; CodeVersion
            // follows the same rule.
            if (ParserFunctions.TryParseEnum<ProductVersion>(row["DataVersion"], out aRequiredDataVersion, default(ProductVersion)))
            {
                mRequiredDataVersion = aRequiredDataVersion;
            }

            ProductVersion aRequiredCodeVersion;
            if (ParserFunctions.TryParseEnum<ProductVersion>(row["CodeVersion"], out aRequiredCodeVersion, default(ProductVersion)))
            {
                mRequiredCodeVersion = aRequiredCodeVersion;
            }

            // Rarity is looked up in the insect data table, not the ingredient table, with the raw
            // column value as the entry name.
            Rarity = Localization.LocalizeString("Gameplay/Objects/Insect/InsectData:" + row.GetString("Rarity"), new object[0]);
            ModelName = row.GetString("Model_Name");
            ThumbnailModelName = row.GetString("Thumbnail_Model_Name");
        }

        public ThumbnailKey GetThumbnailKey(ThumbnailSize size)
        {
            // A null or empty thumbnail model name falls back to ModelName, so "" yields
            // ModelName.
            string modelName = (ThumbnailModelName != null && ThumbnailModelName != "") ? ThumbnailModelName : ModelName;
            string nameGeometry = null;
            string nameState0 = null;
            string nameMaterial = null;
            ParserFunctions.ParseModelGeoStateMaterialNames(modelName, out nameGeometry, out nameState0, out nameMaterial);
            // A missing state or material name gives a mask of 0 instead of a hash.
            uint maskKey0 = (nameState0 == null) ? 0u : ResourceUtils.HashString32(nameState0);
            uint maskKey1 = (nameMaterial == null) ? 0u : ResourceUtils.HashString32(nameMaterial);
            // The model key is resolved against mRequiredDataVersion, so a row whose DataVersion
            // did not parse uses the enum default here.
            ResourceKey modelKey = UIUtils.GetModelResourceKey(nameGeometry, mRequiredDataVersion);
            return new ThumbnailKey(modelKey, size, maskKey0, maskKey1);
        }
    }
}
