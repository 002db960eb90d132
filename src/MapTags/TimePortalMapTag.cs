/*
 * Marks a time portal on the map. Its AlwaysShow holds only when the base would always show the
 * tag and the target is an ITimePortal that reports ShowMapTag as true. Its hover text is the
 * portal's localized name.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class TimePortalMapTag : MapTag
    {
        protected TimePortalMapTag()
        {
        }

        public TimePortalMapTag(GameObject target, Sim owner) : base(target, owner)
        {
            mType = MapTagType.TimePortal;
        }

        public override bool AlwaysShow
        {
            get
            {
                // The base check comes first, so the portal can narrow the base's always-show
                // setting but never widen it.
                if (!base.AlwaysShow)
                {
                    return false;
                }
                ITimePortal target = this.Target as ITimePortal;
                if (target == null)
                {
                    // A target that is not a time portal never forces the tag visible.
                    return false;
                }
                return target.ShowMapTag;
            }
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    // The string takes no arguments, and a tag with no target shows an empty
                    // string.
                    return Localization.LocalizeString("Gameplay/Objects/Miscellaneous/TimePortal:TimePortal", new object[0]);
                }
                return string.Empty;
            }
        }
    }
}
