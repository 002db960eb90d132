/*
 * Builds the moving model for a Sim's household and packs lot furniture into a family inventory.
 * The constructors record the initiator and, when a different target household is given, copy its
 * name, bio, funds, home lot and members into inherited fields. PackFurniture moves sellable,
 * unused objects off a lot and records each object's id before and after the move.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Moving
{
    public class GameplayMovingModel : GameEntryMovingModel
    {
        private Sim mInitiator;

        protected GameplayMovingModel()
        {
        }

        public GameplayMovingModel(Sim initiator, Sim other)
            : this(initiator, other != null ? other.Household : null)
        {
        }

        public GameplayMovingModel(Sim initiator, Household targetHousehold)
            : base(initiator.Household)
        {
            mInitiator = initiator;
            // A null or same household leaves the target fields at their base defaults.
            if (targetHousehold == null || targetHousehold == initiator.Household)
            {
                return;
            }
            mTargetHouseholdName = targetHousehold.Name;
            mTargetHouseholdDescription = targetHousehold.BioText;
            mTargetHouseholdFunds = targetHousehold.FamilyFunds;
            mTargetLot = targetHousehold.LotHome;
            foreach (SimDescription member in targetHousehold.AllSimDescriptions)
            {
                // Living or ghost members map to true, other dead members to false.
                mTargetSimList[member] = !member.IsDead || member.IsGhost;
            }
        }

        public Sim Initiator
        {
            get { return mInitiator; }
        }

        public static bool MovingCurrentlyInProgress
        {
            get { return MovingSituation.MovingInProgress; }
        }

        public static void PackFurniture(Lot lot, Household household, ref Dictionary<ObjectGuid, ObjectGuid> guidChainMapping)
        {
            if (lot == null || household == null || household.SharedFamilyInventory == null)
            {
                return;
            }
            // A null map passed by ref is replaced, so the caller receives the new one.
            if (guidChainMapping == null)
            {
                guidChainMapping = new Dictionary<ObjectGuid, ObjectGuid>();
            }
            Inventory familyInventory = household.SharedFamilyInventory.Inventory;
            foreach (GameObject obj in lot.GetObjects<GameObject>())
            {
                if (obj is Sim || obj is Lot || obj.ItemComp == null || obj.InUse || !obj.CanBeSoldBase())
                {
                    continue;
                }
                // The id is captured before TryToAdd so the map pairs the id before the move with
                // the one after; failed adds are left out.
                ObjectGuid original = obj.ObjectId;
                if (familyInventory.TryToAdd(obj))
                {
                    guidChainMapping[original] = obj.ObjectId;
                }
            }
        }
    }
}
