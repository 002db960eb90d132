/*
 * Tags a celebrity lot whose owner is unknown, with a fixed localized hover text shown only while
 * there is a target. A left click clears the pie menu and opens no new one, so no interactions are
 * offered and base click handling never runs.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CelebritySystem;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.MapTags
{
    public class UnknownCelebrityLotMapTag : MapTag
    {
        protected UnknownCelebrityLotMapTag() { }

        public UnknownCelebrityLotMapTag(GameObject target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.MapTagUnknownCelebrityLot;
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    return Localization.LocalizeString("Gameplay/MapTags/MapTag:UnknownCelebrityLot");
                }
                return string.Empty;
            }
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            // Other mouse buttons, or a missing target, leave the click without any effect.
            if (Target != null && eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                UI.PieMenu.ClearInteractions();
            }
        }
    }
}
