/*
 * Shows an apartment lot on the map as an ApartmentFreeFur tag and supplies the household name,
 * lot name, address and resident list the map displays for it. Each property casts Target to Lot
 * and returns an empty string or empty list when that cast fails, so a tag with no lot target
 * yields blank fields instead of throwing.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class ApartmentMapTag : MapTag
    {
        public ApartmentMapTag()
        {
        }

        public ApartmentMapTag(Lot targetLot, Sim owner) : base(targetLot, owner)
        {
            // The parameterless constructor leaves mType unset, so only tags built through this
            // constructor report ApartmentFreeFur.
            mType = MapTagType.ApartmentFreeFur;
        }

        public override string HouseholdName
        {
            get
            {
                Lot target = this.Target as Lot;
                if ((target != null) && (target.Household != null))
                {
                    return target.Household.Name;
                }
                return "";
            }
        }

        public override string LotName
        {
            get
            {
                Lot target = this.Target as Lot;
                if (target != null)
                {
                    return target.Name;
                }
                return "";
            }
        }

        public override string LotAddress
        {
            get
            {
                Lot target = this.Target as Lot;
                if (target != null)
                {
                    return target.Address;
                }
                return "";
            }
        }

        public override List<ObjectGuid> SimsInside
        {
            get
            {
                List<ObjectGuid> list = new List<ObjectGuid>();
                Lot target = this.Target as Lot;
                // With no household there is nothing to match against, so the list stays empty.
                if ((target != null) && (target.Household != null))
                {
                    foreach (Sim sim2 in target.GetSims())
                    {
                        // Only members of the lot's own household count as inside. A lot holding
                        // three sims, two from its household, yields those two ids.
                        if (sim2.Household == target.Household)
                        {
                            list.Add(sim2.ObjectId);
                        }
                    }
                }
                return list;
            }
        }
    }
}
