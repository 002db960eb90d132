/*
 * Tags a vampire's prey on the map with a tag type chosen by the caller and a hover text built
 * around the tag's owner. Only Owner is passed into the localized string, so the text is returned
 * even when there is no target.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;


namespace Sims3.Gameplay.MapTags
{
    public class VampirePreyMapTag : MapTag
    {
        protected VampirePreyMapTag() { }

        public VampirePreyMapTag(GameObject target, Sim owner, MapTagType type)
            : base(target, owner)
        {
            mType = type;
        }

        public override string HoverText
        {
            get
            {
                return Localization.LocalizeString("Gameplay/ActorSystems/OccultVampire/VampirePreyMapTag:HoverText", new object[] { Owner });
            }
        }
    }
}
