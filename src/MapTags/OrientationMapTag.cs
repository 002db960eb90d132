/*
 * Marks the lot of an orientation event. A left click on a lot target offers a single
 * GoToOrientation interaction. Any other click, or a target that is not a lot, goes to the base
 * handler. The hover text is fixed and is blank only when there is no target.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.MapTags
{
    public class OrientationMapTag : MapTag
    {
        public OrientationMapTag()
        {
        }

        public OrientationMapTag(Lot orientationLot, Sim owner)
            : base(orientationLot, owner)
        {
            mType = MapTagType.Orientation;
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if (Target is Lot && eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                PieMenu.ClearInteractions();
                GameObjectHit hit = new GameObjectHit(GameObjectHitType.kGameObjectHitSurface);
                List<InteractionObjectPair> interactions = new List<InteractionObjectPair>();
                // GoToOrientation is paired with the lot itself as its target.
                interactions.Add(new InteractionObjectPair(OrientationSituation.GoToOrientation.Singleton, Target));
                // Target, the lot, is passed as the first argument, where the other tags in this
                // namespace pass the owning sim.
                PieMenu.TestAndBringUpPieMenu(Target, eventArgs, hit, interactions, InteractionMenuTypes.Normal);
            }
            else
            {
                base.ClickedOn(eventArgs);
            }
        }

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    // The text has no format arguments. Target is checked only so that a tag with
                    // no target shows nothing.
                    return Localization.LocalizeString("Gameplay/MapTags/MapTag:Orientation");
                }
                return string.Empty;
            }
        }
    }
}
