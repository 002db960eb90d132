/*
 * Tags a city hall where the owner can collect a service award, and keeps the tag shown for
 * MapTagsAlwaysShowTimeout. A left click, when both target and owner are set and the target
 * implements ICityHall, clears the pie menu. It then asks the city hall for its occupation reward
 * interactions and shows them for the owner. Any other click does nothing.
 */
using PieMenu = Sims3.Gameplay.UI.PieMenu;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.UI.Hud;
using Sims3.Gameplay.UI;
namespace Sims3.Gameplay.MapTags
{
    public class OccupationRewardMapTag : MapTag
    {
        protected OccupationRewardMapTag() { }

        public OccupationRewardMapTag(GameObject target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.MapTagOccupationReward;
            AlwaysShowTime = MapTagsAlwaysShowTimeout;
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    // The owner's gender selects the string variant, so Owner must be set whenever
                    // Target is.
                    return Localization.LocalizeString(Owner.IsFemale, "Gameplay/Excel/JobsAndTasks/Jobs:CollectServiceAward");
                }
                return string.Empty;
            }
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            // The ICityHall check guards the cast below; a target of any other type makes the
            // click a no-op.
            if (Target != null && 
                eventArgs.MouseKey == MouseKeys.kMouseLeft &&
                Owner != null && Target is ICityHall)
            {
                PieMenu.ClearInteractions();

                List<InteractionObjectPair> interactions = new List<InteractionObjectPair>();

                ((ICityHall) Target).AddInteractionsForOccupationRewards(interactions);

                // The hit carries only the ObjectName type, not a position in the world.
                GameObjectHit hit = new GameObjectHit(SimIFace.GameObjectHitType.ObjectName);
                PieMenu.TestAndBringUpPieMenu(Owner, eventArgs, hit, interactions, InteractionMenuTypes.Normal);
            }
        }
    }
}
