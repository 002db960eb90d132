/*
 * Builds thumbnail keys and display names for a gem that may be uncut or cut. GetThumbnailKey
 * picks one of three models and material hashes depending on whether a cut name and a state are
 * given. GetLocalizedName wraps the base name in a cut-aware format string when a cut is named.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Abstracts
{
    public class GemData : RockGemMetalData
    {
        public string RockMaterialName;
        public string GemMaterialName;

        /// <summary>
        /// An empty cutName gives the rock model, with the rock material as the icon and mesh
        /// material 0. A cut with no state gives the cut-gems model, hashed on the cut alone. A cut
        /// with a state hashes the two joined, so state "X" and cut "Y" hash "XY".
        /// </summary>
        public ThumbnailKey GetThumbnailKey(ThumbnailSize thumbnailSize, string cutName, string currentState)
        {
            ResourceKey meshResKey;
            uint meshMaterialHash;
            uint iconHash;
            if (string.IsNullOrEmpty(cutName))
            {
                meshResKey = UIUtils.GetModelResourceKey("gemRock");
                iconHash = ResourceUtils.HashString32(RockMaterialName);
                meshMaterialHash = 0U;
            }
            else
            {
                iconHash = ResourceUtils.HashString32(GemMaterialName);
                if (string.IsNullOrEmpty(currentState))
                {
                    meshResKey = UIUtils.GetModelResourceKey("gemCutGems");
                    meshMaterialHash = ResourceUtils.HashString32(cutName);
                }
                else
                {
                    meshResKey = UIUtils.GetModelResourceKey("gemCut");
                    meshMaterialHash = ResourceUtils.HashString32(currentState + cutName);
                }
            }
            return new ThumbnailKey(meshResKey, thumbnailSize, meshMaterialHash, iconHash);
        }
        public override string GetLocalizedName()
        {
          // The empty cut name takes the early return below, which gives the plain base name.
          return GetLocalizedName(string.Empty, false);
        }

        public string GetLocalizedName(string cutName, bool isLargeSize)
        {
          string name = base.GetLocalizedName();
          if (string.IsNullOrEmpty(cutName))
            return name;
          // The localized cut name goes first and the base name second into the format string;
          // iconHash here holds text, not a hash.
          string iconHash = Localization.LocalizeString("Gameplay/Excel/RockGemMetal/GemCuts:" + cutName);
          return Localization.LocalizeString(isLargeSize ? "Gameplay/Objects/Spawners/Gem:CutAndNameLarge" : "Gameplay/Objects/Spawners/Gem:CutAndname", iconHash, name);
        }
    }
}
