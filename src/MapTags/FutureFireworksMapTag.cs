/*
 * Marks a city hall on the map for scheduling a future fireworks show. On a left click, and only
 * when both target and owner exist and the target implements ICityHall, the pie menu is cleared
 * and the city hall fills a fresh interaction list that is shown for the owner. The hover text is
 * a localized prompt that varies with the owner's gender.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic;

namespace Sims3.Gameplay.MapTags
{
    public class FutureFireworksMapTag : MapTag
    {
        protected FutureFireworksMapTag()
        {
        }

        public FutureFireworksMapTag(GameObject target, Sim owner) : base(target, owner)
        {
            mType = MapTagType.FutureFireworks;
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if (((this.Target != null) && (eventArgs.MouseKey == MouseKeys.kMouseLeft)) && ((this.Owner != null) && (this.Target is ICityHall)))
            {
                List<InteractionObjectPair> list;
                // Clearing first keeps earlier interactions out of this menu.
                PieMenu.ClearInteractions();
                GameObjectHit hit = new GameObjectHit(GameObjectHitType.kGameObjectHitSurface);
                (this.Target as ICityHall).AddInteractionsForFutureFireworks(list = new List<InteractionObjectPair>());
                PieMenu.TestAndBringUpPieMenu(this.Owner, eventArgs, hit, list, Sims3.Gameplay.Core.InteractionMenuTypes.Normal);
            }
        }

        public override string HoverText
        {
            get
            {
                if (this.Target != null)
                {
                    // Reads base.Owner.IsFemale without a null check, so showing hover text for a
                    // set Target relies on an owner being present.
                    return Localization.LocalizeString(base.Owner.IsFemale, "Gameplay/Objects/RabbitHoles/FutureCityHall/ScheduleFireworkShow:MapTag", new object[0]);
                }
                return string.Empty;
            }
        }
    }
}
