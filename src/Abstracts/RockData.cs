/*
 * Gives a rock a thumbnail key built from the product key of its MedatorName, with zero material
 * and icon hashes, and shows its Name as it is.
 */
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Abstracts
{
    public class RockData : RockGemMetalData
    {
        public ThumbnailKey GetThumbnailKey(ThumbnailSize thumbnailSize)
        {
            ResourceKey modelResourceKey = GlobalFunctions.CreateProductKey(MedatorName);
            uint iconHash = 0;
            uint materialHash = 0;

            return new ThumbnailKey(modelResourceKey, thumbnailSize, materialHash, iconHash);
        }

        public override string GetLocalizedName()
        {
          // Returns Name directly rather than calling the base GetLocalizedName.
          return this.Name;
        }
    }
}
