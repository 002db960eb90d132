/*
 * Tags the pet adoption lot and lists the adoptable litter, drawing everything from PetAdoption
 * rather than from the lot. Both Sim lists walk litter indexes from 0 up to
 * NumberOfLitterInNeighbor minus one and keep each litter whose Sim has been created. A left click
 * on a lot target opens the adoption pie menu while litter remains, and falls back to the base
 * click when none is left.
 */
using PieMenu = Sims3.Gameplay.UI.PieMenu;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.MapTags
{
    public class PetAdoptionMapTag : MapTag
    {
        protected PetAdoptionMapTag() { }

        public PetAdoptionMapTag(Lot target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.MapTagPetAdoption;
        }

        public override string HoverText
        {
            get
            {
                // The hover text is the same on every read and does not depend on the target.
                return Localization.LocalizeString("Gameplay/MapTags/PetAdoptionMapTag:TagName");
            }
        }

        public override List<ObjectGuid> SimsInside
        {
            get
            {
                // With 3 litter, indexes 0, 1 and 2 are read; a litter with no description or no
                // created Sim is skipped, so the list may hold fewer than 3 ids.
                int numberOfLitter = PetAdoption.NumberOfLitterInNeighbor();
                if (numberOfLitter > 0)
                {
                    List<ObjectGuid> lst = new List<ObjectGuid>();

                    for (int i = 0; i < numberOfLitter; i++)
                    {
                        SimDescription litter = PetAdoption.GetLitterByIndex(i);
                        if (litter != null)
                        {
                            Sim sim = litter.CreatedSim;
                            if (sim != null)
                                lst.Add(sim.ObjectId);

                        }
                    }
                    return lst;
                }
                // With no litter, this returns null rather than an empty list, so callers must
                // handle null.
                return null;
            }
        }
        public override List<ObjectGuid> SimsAtHomeOnLot
        {
            get
            {
                // Returns the same list as SimsInside, including null when there is no litter; the
                // list is rebuilt on every call.
                return SimsInside;
            }
        }

        public override void ClickedOn(UIMouseEventArgs eventArgs)
        {
            Lot lot = Target as Lot;
            if (lot != null && eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (PetAdoption.NumberOfLitterInNeighbor() > 0)
                {
                    // Without an owner nothing happens here, and the base click is not run either.
                    if (Owner != null)
                    {
                        PieMenu.ClearInteractions();

                        List<InteractionObjectPair> interactions = new List<InteractionObjectPair>();

                        // PetAdoption fills the list for this lot.
                        PetAdoption.AddInteractionsForMapTag(lot, interactions);

                        GameObjectHit hit = new GameObjectHit(SimIFace.GameObjectHitType.ObjectName);
                        PieMenu.TestAndBringUpPieMenu(Owner, eventArgs, hit, interactions, InteractionMenuTypes.Normal);
                    }
                }
                else
                {
                    // If the lot has no more litter, or has no litter at all, then just try
                    // a normal click on the lot.
                    // base click will cancel tooltips and so-forth
                    base.ClickedOn(eventArgs);
                }
            }
        }
    }
}
