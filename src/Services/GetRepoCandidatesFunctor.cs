/*
 * Picks the objects on a lot that can be repossessed. An object qualifies only if its owner lot's
 * household is active, it allows repossession, it is not in the failure list, it is not on an art
 * pedestal, and any containment slots it has are empty. The failure list from the constructor is
 * both the exclusion set and a switch: while it is null, nothing qualifies.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.InteractionsShared;

namespace Sims3.Gameplay.Services
{
    [Persistable]
    public class GetRepoCandidatesFunctor
    {
        /// <summary>
        /// Kept by reference, not copied, so later changes to the caller's list change which
        /// objects qualify.
        /// </summary>
        readonly List<GameObject> mFailedRepossessions;
        
        public GetRepoCandidatesFunctor()
        { }

        public GetRepoCandidatesFunctor(List<GameObject> failedRepossessions)
        {
            mFailedRepossessions = failedRepossessions;
        }

        bool CanBeRepossessed(GameObject obj)
        {
            //can't possibly be repossessed, or can it?
            if (mFailedRepossessions == null)
                return false;

            Lot owner = obj.GetOwnerLot();
            if (owner != null && owner.Household != null && owner.Household.IsActive
                && obj.CanBeRepossessed(true) && !mFailedRepossessions.Contains(obj))
            {
                //let's not repo any framed art...
                if (obj.Parent is IArtPedestal)
                    return false;

                // Objects with no containment slots qualify; slotted objects qualify only while
                // they currently hold nothing.
                Slot[] containmentSlots = obj.GetContainmentSlots();
                if (containmentSlots != null)
                {
                    List<GameObject> containedObjectList = obj.GetContainedObjectList<GameObject>(containmentSlots);
                    return (containedObjectList.Count == 0);
                }
                return true;
            }
            return false;
        }

        public List<GameObject> GetRepoCandidates(Lot lot)
        {
            // CanBeRepossessed runs once for each object on the lot.
            return lot.GetObjects<GameObject>(this.CanBeRepossessed);
        }
    }
}
