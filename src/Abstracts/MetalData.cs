/*
 * Builds thumbnail keys and display names for a metal that is either raw ore or a smelted bar,
 * with a large variant for bars. The smelted flag picks the model, the icon material and whether
 * the name is wrapped in an ingot format string.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Abstracts
{
    public class MetalData : RockGemMetalData
    {
        public string RockMaterialName;
        public string BarMaterialName;

        public ThumbnailKey GetThumbnailKey(ThumbnailSize thumbnailSize, bool hasBeenSmelt, bool isLargeSize)
        {
            ResourceKey meshResKey;
            uint iconHash;
            if (hasBeenSmelt)
            {
                meshResKey = UIUtils.GetModelResourceKey(isLargeSize ? "metalBarLarge" : "metalBar");
                iconHash = ResourceUtils.HashString32(BarMaterialName);
            }
            else
            {
                meshResKey = UIUtils.GetModelResourceKey("metalRock");
                iconHash = ResourceUtils.HashString32(RockMaterialName);
            }
            // The mesh material hash is always 0 here; only the model and the icon hash vary.
            return new ThumbnailKey(meshResKey, thumbnailSize, 0U, iconHash);
        }

        public override string GetLocalizedName()
        {
          return GetLocalizedName(false, false);
        }

        public string GetLocalizedName(bool hasBeenSmelt, bool isLargeSize)
        {
          string name = base.GetLocalizedName();
          // isLargeSize only matters once the metal is smelted; unsmelted metal returns the base
          // name whatever the size.
          return !hasBeenSmelt ? name : Localization.LocalizeString(isLargeSize ? "Gameplay/Objects/Spawners/Metal:IngotNameLarge" : "Gameplay/Objects/Spawners/Metal:IngotName", new object[] { name });
        }
    }
}
