/*
 * Tracks which pet descriptions belong to one kind of pet pool, by keeping their description ids
 * and keeping the shared pet household's membership in step with that list. AddPet and RemovePet
 * change both the id list and the pet household, while RemoveId and UpdateSimDescriptionId touch
 * only the list. Limits come from the PetPoolConfig that PetPoolManager holds for the pool's type:
 * Range[0] is the minimum and Range[1] the maximum. CalculateWeight turns a pool's remaining room
 * and the config's priority into a weight.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Sims3.Gameplay.PetSystems
{
    [Persistable]
    public class PetPool
    {
        /// <summary>
        /// Null whenever the pool is empty: RemovePet, ClearAllPets and Destroy reset it to null,
        /// so every reader checks for null first.
        /// </summary>
        private List<ulong> mSimDescriptionIds;

        protected PetPoolType mType;

        public List<ulong> SimDescriptionIds
        {
            get
            {
                return mSimDescriptionIds;
            }
        }

        public PetPoolType Type
        {
            get
            {
                return mType;
            }
        }

        /// <summary>
        /// Leaves mType at its default value; the type is set only by the other constructor.
        /// </summary>
        public PetPool()
        {
        }

        public PetPool(PetPoolType type)
        {
            mType = type;
        }

        /// <summary>
        /// Only the id list reference is assigned, so both pools share one list afterwards; mType
        /// is not copied.
        /// </summary>
        public void Copy(PetPool inpool)
        {
            mSimDescriptionIds = inpool.mSimDescriptionIds;
        }

        public bool AddPet(SimDescription sim)
        {
            if (sim == null)
            {
                return false;
            }

            Household petHousehold = Household.PetHousehold;
            if (petHousehold == null)
            {
                return false;
            }

            // IsFull returns false when no config exists for this type, so such a pool has no
            // upper limit here.
            if (IsFull())
            {
                return false;
            }

            // Checks run in this order: null sim, missing pet household, full pool, id already
            // listed, sim already in the household; any failure returns false with nothing
            // changed.
            if (mSimDescriptionIds != null && mSimDescriptionIds.Contains(sim.SimDescriptionId))
            {
                return false;
            }

            if (petHousehold.Contains(sim))
            {
                return false;
            }

            Lazy.Allocate<List<ulong>>(ref mSimDescriptionIds);
            mSimDescriptionIds.Add(sim.SimDescriptionId);
            petHousehold.AddSilent(sim);
            sim.OnHouseholdChanged(petHousehold, false);
            return true;
        }

        public virtual bool RemovePet(SimDescription sim)
        {
            if (mSimDescriptionIds == null || sim == null)
            {
                return false;
            }

            Household petHousehold = Household.PetHousehold;
            if (petHousehold == null)
            {
                return false;
            }

            if (!mSimDescriptionIds.Contains(sim.SimDescriptionId))
            {
                return false;
            }

            // The id leaves the list before household membership is checked. If the sim is not in
            // the pet household, the id is still gone but the method returns false.
            if (!mSimDescriptionIds.Remove(sim.SimDescriptionId))
            {
                return false;
            }

            if (mSimDescriptionIds.Count == 0)
            {
                mSimDescriptionIds = null;
            }

            if (!petHousehold.Contains(sim))
            {
                return false;
            }

            petHousehold.RemoveTemporary(sim);
            return true;
        }

        public bool RandomRemovePet()
        {
            int poolSize = GetPoolSize();
            if (poolSize > 0)
            {
                int index = RandomUtil.GetInt(poolSize - 1);
                ulong num = mSimDescriptionIds[index];
                // The id is looked up among the pet household's current members. If no member
                // matches, nothing is removed and the method returns false.
                SimDescription simDescriptionFromId = Household.PetHousehold.CurrentMembers.GetSimDescriptionFromId(num);
                if (simDescriptionFromId != null)
                {
                    return RemovePet(simDescriptionFromId);
                }
            }

            return false;
        }

        public bool ClearAllPets()
        {
            if (mSimDescriptionIds == null)
            {
                return false;
            }

            // A copy is iterated because RemovePet removes entries from mSimDescriptionIds and may
            // set it to null.
            List<ulong> list = new List<ulong>();
            list.AddRange(mSimDescriptionIds);
            foreach (ulong current in list)
            {
                SimDescription simDescriptionFromId = Household.PetHousehold.CurrentMembers.GetSimDescriptionFromId(current);
                if (simDescriptionFromId != null)
                {
                    RemovePet(simDescriptionFromId);
                }
            }

            // Ids whose descriptions were not found in the household are dropped here as well.
            mSimDescriptionIds = null;
            return true;
        }

        public bool MaximumThresholdReached(PetPoolConfig config)
        {
            if (config == null)
            {
                return false;
            }

            if (config.Type != mType)
            {
                return false;
            }

            // A null list gives false even when the minimum is 0.
            if (mSimDescriptionIds == null)
            {
                return false;
            }

            return mSimDescriptionIds.Count >= config.Range[1];
        }

        public bool MinimumThresholdReached(PetPoolConfig config)
        {
            if (config == null)
            {
                return false;
            }

            if (config.Type != mType)
            {
                return false;
            }

            if (mSimDescriptionIds == null)
            {
                return false;
            }

            return mSimDescriptionIds.Count >= config.Range[0];
        }

        /// <summary>
        /// For example, with Range [2, 5] and one id, distanceToMin is 2 − 1 = 1 and the weight is
        /// (5 − 1) × (kLowestPriority − Priority). When the minimum is already reached,
        /// distanceToMin stays −1. Returns false only for a null or mismatched config.
        /// </summary>
        public bool CalculateWeight(PetPoolConfig config, out int distanceToMin, out PetPoolWeight listWeight)
        {
            distanceToMin = -1;
            listWeight = null;
            if (config == null || config.Type != mType)
            {
                return false;
            }

            bool doesContainerNotExists = mSimDescriptionIds == null;
            // A null list never reaches the minimum, so distanceToMin becomes the full minimum
            // size.
            if (!MinimumThresholdReached(config))
            {
                int minSize = config.Range[0];
                if (doesContainerNotExists)
                {
                    distanceToMin = minSize;
                }
                else
                {
                    distanceToMin = minSize - mSimDescriptionIds.Count;
                }
            }

            int poolSize = config.Range[1];
            float num = (doesContainerNotExists ? poolSize : poolSize - mSimDescriptionIds.Count) * (PetPoolManager.kLowestPriority - config.Priority);
            listWeight = new PetPoolWeight(mType, num);
            return true;
        }

        public virtual void Destroy()
        {
            mSimDescriptionIds = null;
        }

        public bool IsFull()
        {
            PetPoolConfig petPoolConfig = PetPoolManager.GetPetPoolConfig(Type);
            if (petPoolConfig == null)
            {
                return false;
            }

            return MaximumThresholdReached(petPoolConfig);
        }

        public bool IsEmpty()
        {
            return mSimDescriptionIds == null || mSimDescriptionIds.Count == 0;
        }

        public int GetPoolSize()
        {
            if (mSimDescriptionIds == null)
            {
                return 0;
            }

            return mSimDescriptionIds.Count;
        }

        public bool UpdateSimDescriptionId(ulong oldSimDescriptionId, ulong simDescriptionId)
        {
            // A successful RemoveId proves the list is not null. List.Remove never sets it to
            // null, so the Add below works even if the list just became empty.
            if (!RemoveId(oldSimDescriptionId))
            {
                return false;
            }

            // The new id is appended at the end and is not checked for duplicates.
            mSimDescriptionIds.Add(simDescriptionId);
            return true;
        }

        public bool RemoveId(ulong simDescriptionId)
        {
            return mSimDescriptionIds != null && mSimDescriptionIds.Remove(simDescriptionId);
        }

        /// <summary>
        /// Calls to this method are kept only when EVVAZO or EVVAZORELEASE is defined.
        /// </summary>
        [Conditional("EVVAZO"), Conditional("EVVAZORELEASE")]
        private void VerifyPetPoolAddition(SimDescription simDesc)
        {
            // Set when the description's kind does not match the pool type. For pool types not
            // listed, it stays false.
            bool flag = false;
            switch (mType)
            {
                case PetPoolType.AdoptDog:
                case PetPoolType.StrayDog:
                    flag = !simDesc.IsADogSpecies;
                    break;
                case PetPoolType.AdoptCat:
                case PetPoolType.StrayCat:
                    flag = !simDesc.IsCat;
                    break;
                case PetPoolType.AdoptHorse:
                case PetPoolType.WildHorse:
                case PetPoolType.BuySellHorse:
                case PetPoolType.Stallion:
                    flag = !simDesc.IsHorse;
                    break;
                case PetPoolType.Unicorn:
                    // Unicorns are matched by their occult type, not by a species check.
                    flag = !simDesc.OccultManager.HasOccultType(OccultTypes.Unicorn);
                    break;
                case PetPoolType.NPCDeer:
                    flag = !simDesc.IsDeer;
                    break;
                case PetPoolType.NPCRaccoon:
                    flag = !simDesc.IsRaccoon;
                    break;
            }
        }
    }
}
