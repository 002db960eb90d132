/*
 * Tracks per-household life state: a funds-change event, checks against the static special
 * households, caretaker motives for teen-and-older members, greeted-lot entries, completed
 * opportunities, opened keystone panels and ancient coins. MergeTravelData folds an imported
 * household's travel state into this one. It reuses AddOpenedNamedKeystonePanel for its duplicate
 * check and SetFamilyFunds, so funds listeners and events still fire.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.CAS
{
    public partial class Household
    {
        public delegate void FamilyFundsChangedCallback(int oldValue, int newValue);

        /// <summary>
        /// Raised through OnFundsChanged with the old and new totals whenever SetFamilyFunds
        /// actually changes the value, before any per-sim events are sent.
        /// </summary>
        public event FamilyFundsChangedCallback FamilyFundsChanged;

        public bool HasShownSUATMessage;

        private int mAncientCoinCount;
        private readonly List<string> mOpenedNamedKeystonePanels = new List<string>();

        private void OnFundsChanged(int oldValue, int newValue)
        {
            if (FamilyFundsChanged != null)
            {
                FamilyFundsChanged(oldValue, newValue);
            }
        }

        public bool IsServobotHousehold
        {
            get { return this == sServobotHousehold; }
        }

        public bool IsMermaidHousehold
        {
            get { return this == sMermaidHousehold; }
        }

        public bool IsPreviousTravelerHousehold
        {
            get { return this == sPreviousTravelerHousehold; }
        }

        public void InvalidateThumbnail()
        {
            ThumbnailManager.InvalidateHouseholdThumbnail(mHouseholdId, 0, ThumbnailSizeMask.ExtraLarge | ThumbnailSizeMask.Large | ThumbnailSizeMask.Medium | ThumbnailSizeMask.Small);
        }

        public bool IsThereABabyOrToddlerOnLot()
        {
            foreach (SimDescription desc in mMembers.SimDescriptionList)
            {
                Sim sim = desc.CreatedSim;
                // A member counts only if it is toddler or younger, currently instantiated and
                // standing on the home lot; a household without a home lot always gets false.
                if (desc.ToddlerOrBelow && sim != null && mLotHome != null && sim.LotCurrent == mLotHome)
                {
                    return true;
                }
            }
            return false;
        }

        public void UpdateMotivesToLookAfterBabiesAndToddlers()
        {
            // Decided once for the whole household, so a single baby or toddler member gives the
            // motive to every instantiated teen-or-older member, and when none remain they all
            // lose it; HasMotive guards keep repeated calls from adding or removing twice.
            bool needed = mMembers.SimDescriptionList.Exists(d => d.ToddlerOrBelow);
            foreach (SimDescription desc in mMembers.SimDescriptionList)
            {
                Sim sim = desc.CreatedSim;
                if (sim == null || sim.Motives == null || !desc.TeenOrAbove)
                {
                    continue;
                }
                if (needed)
                {
                    if (!sim.Motives.HasMotive(CommodityKind.LookAfterBabyOrToddler))
                    {
                        sim.Motives.CreateMotive(CommodityKind.LookAfterBabyOrToddler);
                    }
                }
                else if (sim.Motives.HasMotive(CommodityKind.LookAfterBabyOrToddler))
                {
                    sim.Motives.RemoveMotive(CommodityKind.LookAfterBabyOrToddler);
                }
            }
        }

        public void UpdateMotivesToLookAfterPets()
        {
            UpdateMotivesToLookAfterBabiesAndToddlers();
        }

        public void RemoveGreetedLotForHousehold(Lot lot, ObjectGuid simId)
        {
            if (lot == null)
            {
                return;
            }
            List<ObjectGuid> greeted;
            // An invalid guid drops the whole lot entry and every greeting on it; a real guid
            // removes just that sim. Example: removing sim A from a lot greeted for A and B leaves
            // B greeted.
            if (simId == ObjectGuid.InvalidObjectGuid)
            {
                mGreetedLots.Remove(lot);
            }
            else if (mGreetedLots.TryGetValue(lot, out greeted))
            {
                greeted.Remove(simId);
            }
        }

        public uint TotalMoneySaved(int reductionIndex)
        {
            uint total;
            // TryGetValue leaves total at 0 for an index never passed to MoneySaved, so unknown
            // indices read as nothing saved.
            mMoneySaved.TryGetValue(reductionIndex, out total);
            return total;
        }

        public void AddOpenedNamedKeystonePanel(string panel)
        {
            if (!mOpenedNamedKeystonePanels.Contains(panel))
            {
                mOpenedNamedKeystonePanels.Add(panel);
            }
        }

        public void AddCompletedOpportunity(OpportunityNames guid)
        {
            if (!mCompletedOpportunities.Contains((ulong)guid))
            {
                mCompletedOpportunities.Add((ulong)guid);
            }
        }

        public bool HasCompletedOpportunity(OpportunityNames guid)
        {
            return mCompletedOpportunities.Contains((ulong)guid);
        }

        public void ClearCompletedOportunities()
        {
            mCompletedOpportunities.Clear();
        }

        public void AddAncientCoinCount(int amount, Sim actor)
        {
            // The household total grows even without an actor; tomb statistics are only updated
            // when an actor and its description exist.
            mAncientCoinCount += amount;
            if (actor != null && actor.SimDescription != null)
            {
                actor.SimDescription.TombStats.IncrementAncientCoinsCollected(amount);
            }
        }

        public void MergeTravelData(Household imported)
        {
            // Merging a household into itself would double its coin count, so self and null are
            // rejected.
            if (imported == null || imported == this)
            {
                return;
            }
            foreach (ulong guid in imported.mCompletedOpportunities)
            {
                if (!mCompletedOpportunities.Contains(guid))
                {
                    mCompletedOpportunities.Add(guid);
                }
            }
            foreach (string panel in imported.mOpenedNamedKeystonePanels)
            {
                AddOpenedNamedKeystonePanel(panel);
            }
            // Coins add up rather than replace: 3 here and 5 imported leave 8. Unique-object flags
            // are ORed, so an object obtained on either side counts.
            mAncientCoinCount += imported.mAncientCoinCount;
            UniqueObjectsObtained |= imported.UniqueObjectsObtained;
            // The funds the household comes back with, what it spent and earned away included.
            SetFamilyFunds(imported.FamilyFunds);
        }

        public bool WardrobeHasPart(CASPart part)
        {
            foreach (ResourceKey key in Wardrobe)
            {
                // Each wardrobe key is loaded as an outfit; invalid outfits are skipped rather
                // than ending the search, and a match is by part key alone in any outfit.
                SimOutfit outfit = new SimOutfit(key);
                if (!outfit.IsValid)
                {
                    continue;
                }
                foreach (CASPart owned in outfit.Parts)
                {
                    if (owned.Key == part.Key)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void DebugRemove(SimDescription desc)
        {
            Remove(desc, false);
        }
    }
}
