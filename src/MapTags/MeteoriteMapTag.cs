/*
 * Marks a meteorite object on the map as an opportunity-type tag. The tag passes every filter and
 * shows a fixed localized hover text taken from the telescope string table.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.UI;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Miscellaneous;
using Localization = Sims3.Gameplay.Utilities.Localization;

namespace Sims3.Gameplay.MapTags
{
    /// <summary>
    /// Specialized maptag for meteorites to show in map view
    /// </summary>
    public class MeteoriteMapTag : MapTag
    {
        protected MeteoriteMapTag() { }
        public MeteoriteMapTag(GameObject target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.Opportunity;
        }

        /// <summary>
        /// Returns FilterEverything unconditionally, unlike the other tags here, which combine
        /// flags read from their target.
        /// </summary>
        public override MapTagFilterType FilterType
        {
            get
            {
                return MapTagFilterType.FilterEverything;
            }
        }

        public override string HoverText
        {
            get
            {
                // The text depends on neither the target nor the owner.
                return Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/Telescope:MeteorMapTagHoverText");
            }
        }
    }
}
