/*
 * Tags a spirit object on the map with a tag type given by the caller, and its hover text tells
 * whether the spirit is hidden. Any hidden flag set on the target selects the hidden string, and
 * only HiddenFlags.None gives the revealed one. A tag with no target shows empty text.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.Hud;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Controller;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.Enums;
using Sims3.Metadata;


namespace Sims3.Gameplay.MapTags
{
    public class SpiritMapTag : MapTag
    {
        protected SpiritMapTag() { }

        public SpiritMapTag(GameObject target, Sim owner, MapTagType type)
            : base(target, owner)
        {
            // The type is stored as passed in, so one class covers each spirit tag type a caller
            // uses.
            mType = type;
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    // The test compares against None as a whole, so a single set flag of any kind
                    // counts as hidden.
                    if ((Target.GetHiddenFlags() != HiddenFlags.None))
                    {
                        return Localization.LocalizeString("Gameplay/Objects/Spawners/Spirit:MapTagHidden");
                    }
                    else
                    {
                        return Localization.LocalizeString("Gameplay/Objects/Spawners/Spirit:MapTagRevealed");
                    }
                }
                return string.Empty;
            }
        }
    }
}
