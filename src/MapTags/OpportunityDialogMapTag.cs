/*
 * Tags an opportunity's target with a tag type chosen by the caller, and the tag is always shown.
 * Its hover text is the lot's name when the target is a lot and the object's catalog name
 * otherwise. With no target, it is empty.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.Abstracts;


namespace Sims3.Gameplay.MapTags
{
    public class OpportunityDialogMapTag : MapTag
    {
        protected OpportunityDialogMapTag() { }

        /// <summary>
        /// type is stored as given, so this one class serves whatever opportunity tag type the
        /// caller passes.
        /// </summary>
        public OpportunityDialogMapTag(GameObject target, Sim owner, MapTagType type)
            : base(target, owner)
        {
            mType = type;
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    Lot lot = Target as Lot;
                    if (lot != null)
                    {
                        return lot.Name;
                    }
                    else
                    {
                        return Target.CatalogName;
                    }
                }
                return string.Empty;
            }
        }

        public override bool AlwaysShow
        {
            get
            {
                // Returns true on every call, whatever the target.
                return true;
            }
        }
    }
}
