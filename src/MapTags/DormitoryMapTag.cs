/*
 * Shows a dormitory lot on the map and picks its tag type from the lot's flags when it is built:
 * Frat for a fraternity lot, Sorority for a sorority lot, otherwise Dormitory. The name, address
 * and household properties read the target lot. The resident list keeps only sims of the lot's own
 * household, and every property falls back to empty output when the target is not a lot.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
    public class DormitoryMapTag : MapTag
    {
        public DormitoryMapTag()
        {
        }

        public DormitoryMapTag(Lot targetLot, Sim owner) : base(targetLot, owner)
        {
            // Dormitory is the default. The fraternity check returns early, so a lot flagged as
            // both fraternity and sorority becomes Frat.
            mType = MapTagType.Dormitory;
            // targetLot is dereferenced here, so this constructor needs a non-null lot.
            if (targetLot.IsFraternityLot)
            {
                mType = MapTagType.Frat;
                return;
            }
            if (targetLot.IsSororityLot)
            {
                mType = MapTagType.Sorority;
            }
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
                // An unoccupied lot gives an empty string, not null.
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
                if ((target != null) && (target.Household != null))
                {
                    foreach (Sim sim2 in target.GetSims())
                    {
                        // Visitors standing on the lot are skipped because their household differs
                        // from the lot's.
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
