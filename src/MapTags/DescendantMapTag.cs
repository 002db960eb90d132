/*
 * Tags a lot on the map under MapTagDescendant and feeds the map UI the lot's details. Most
 * properties cast Target to Lot and return an empty string or an empty list when it is not one, so
 * a tag on a non-lot object yields blank data. FilterType widens the base filter according to
 * household and map-view state. The two Sim lists pick different Sims: SimsAtHomeOnLot keeps Sims
 * whose home is this lot, while SimsInside keeps Sims and animals of the selected Sim's household
 * who are on the lot now.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.MapTags
{
    public class DescendantMapTag : MapTag
    {
        protected DescendantMapTag() { }

        public DescendantMapTag(GameObject target, Sim owner)
            : base(target, owner)
        {
            mType = MapTagType.MapTagDescendant;
        }

        public override MapTagFilterType FilterType
        {
            get
            {
                MapTagFilterType filterType = base.FilterType;
                // Flags are only ORed on, so no bit of the base filter is ever cleared; the tag
                // can only match more filters, never fewer.
                if (ContainsNonActiveHouseholdSims)
                {
                    filterType |= MapTagFilterType.Households;
                }

                // Both conditions must hold, the active-Sim plumbob test and map view mode in the
                // camera, before Any is added.
                if (ShouldShowActiveSimPlumbob && CameraController.IsMapViewModeEnabled())
                {
                    filterType |= MapTagFilterType.Any;
                }

                return filterType;
            }
        }

        public override bool AlwaysShow
        {
            get
            {
                // Returns false on every call, so this tag never forces itself visible.
                return false;
            }
        }

        public override List<ObjectGuid> SimsAtHomeOnLot
        {
            get
            {
                List<ObjectGuid> simsAtHomeOnLot = new List<ObjectGuid>();

                Lot lot = Target as Lot;
                if (lot != null)
                {
                    foreach (Sim sim in lot.GetSims())
                    {
                        // Compares each Sim's home lot with this lot, so visitors standing on the
                        // lot are left out.
                        if (sim.LotHome == lot)
                        {
                            simsAtHomeOnLot.Add(sim.ObjectId);
                        }
                    }
                }

                return simsAtHomeOnLot;
            }
        }

        public override string HouseholdName
        {
            get
            {
                Lot lot = Target as Lot;
                if (lot != null && lot.Household != null)
                {
                    return lot.Household.Name;
                }
                return string.Empty;
            }
        }

        public override string LotName
        {
            get
            {
                Lot lot = Target as Lot;
                if (lot != null && lot.Name != null)
                {
                    return lot.Name;
                }
                return string.Empty;
            }
        }

        public override string LotAddress
        {
            get
            {
                Lot lot = Target as Lot;
                if (lot != null)
                {
                    return lot.Address;
                }
                return string.Empty;
            }
        }
        
        public override List<ObjectGuid> SimsInside
        {
            get
            {
                List<ObjectGuid> simsInside = new List<ObjectGuid>();

                Lot lot = Target as Lot;
                // With no selected Sim, or one without a household, the list comes back empty.
                Sim activeSim = PlumbBob.SelectedActor;
                if (lot != null && activeSim != null && activeSim.Household != null)
                {
                    foreach (Sim sim in lot.GetSims())
                    {
                        if (sim.Household == activeSim.Household)
                        {
                            simsInside.Add(sim.ObjectId);
                        }
                    }

                    // Animals come from a separate GetAnimals call, pass the same household test
                    // and are appended after the Sims.
                    foreach (Sim sim in lot.GetAnimals())
                    {
                        if (sim.Household == activeSim.Household)
                        {
                            simsInside.Add(sim.ObjectId);
                        }
                    }
                }

                return simsInside;
            }
        }
    }
}
