/*
 * Marks a SimFest event on the map with a fixed localized hover text. The type is set only by the
 * public constructor. Clicks go to the base tag.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class SimFestMapTag : MapTag
    {
        protected SimFestMapTag()
        { }

        public SimFestMapTag(GameObject target, Sim owner) : base(target, owner)
        {
            mType = MapTagType.SimFest;
        }

        public override String HoverText
        {
            get
            {
                if (Target != null)
                {
                    // The text takes no arguments. A tag with no target shows an empty string
                    // instead.
                    return Localization.LocalizeString("Gameplay/MapTags/MapTag:SimFest", new object[0x0]);
                }
                return String.Empty;
            }
        }
    }
}
