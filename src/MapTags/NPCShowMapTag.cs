/*
 * Marks the venue of an NPC performance on the map. The hover text and the click both read shared
 * NPCShowManager state. Its performance type picks the message, its DataTime fills it in, and its
 * TargetLot is where the Go To Lot interaction sends the owner. The tag's own Target only supplies
 * a position for the menu hit and a null check.
 */
using System;
using System.Collections.Generic;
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
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class NPCShowMapTag : MapTag
    {
        #region Constructors

        protected NPCShowMapTag()
        {
        }

        public NPCShowMapTag(GameObject target, Sim owner) : base(target, owner)
        {
            mType = MapTagType.NPCShow;
        }

        #endregion
        #region Properties

        public override string HoverText
        {
            get
            {
                if (Target != null)
                {
                    // Singer and performance artist each have their own string. Magician and any
                    // other occupation use the magic string, so an unlisted type still gets text.
                    switch(NPCShowManager.PerformanceType)
                    {
                        case OccupationNames.SingerCareer:
                            return Localization.LocalizeString("Gameplay/MapTags/MapTag:NPCShowSinger", NPCShowManager.DataTime);
                        case OccupationNames.PerformanceArtistCareer:
                            return Localization.LocalizeString("Gameplay/MapTags/MapTag:NPCShowPerformer", NPCShowManager.DataTime);
                        case OccupationNames.MagicianCareer:
                        default:
                            return Localization.LocalizeString("Gameplay/MapTags/MapTag:NPCShowMagic", NPCShowManager.DataTime);
                    }
                }
                return String.Empty;
            }
        }

        #endregion
        #region Methods

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            if ((Target != null) && (eventArgs.MouseKey == MouseKeys.kMouseLeft))
            {
                if (Owner != null)
                {
                    // The pie menu needs a hit. The click landed on the map rather than on the
                    // object, so the hit is built from the target's position.
                    GameObjectHit hit = InteractionInstance.CreateFakeGameObjectHit(Target.Position);

                    // Clear any existing interactions on the pie menu.
                    PieMenu.ClearInteractions();
                    // Add them to the pie menu and ask the Owner sim to evaluate
                    // with the new interactions.
                    List<InteractionObjectPair> pairs = new List<InteractionObjectPair>();

                    // The interaction targets the manager's TargetLot as it stands at click time,
                    // not this tag's Target.
                    InteractionObjectPair pair = new InteractionObjectPair(GoToLot.Singleton, NPCShowManager.TargetLot);
                    pairs.Add(pair);

                    PieMenu.TestAndBringUpPieMenu(Owner, eventArgs, hit, pairs, InteractionMenuTypes.Normal);
                }
                else
                {
                    // With no owner there is no sim to run Go To Lot, so the base tag handles the
                    // click. Clicks with other buttons, or on a tag with no target, do nothing.
                    base.ClickedOn(eventArgs);
                }
            }
        }

        #endregion
    }
}
