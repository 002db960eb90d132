/*
 * Tags a celebrity on the map under MapTagCelebrity and gives the tag one fixed localized hover
 * text. The text is returned only while the tag has a target; a tag without one shows an empty
 * string.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.MapTags
{
    public class CelebrityMapTag : MapTag
    {
        /// <summary>
        /// Protected parameterless constructor for derived classes; it sets no tag type.
        /// </summary>
        protected CelebrityMapTag() { }

        public CelebrityMapTag(GameObject target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.MapTagCelebrity;
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    return Localization.LocalizeString("Gameplay/MapTags/MapTag:Celebrity");
                }
                return string.Empty;
            }
        }
    }
}
