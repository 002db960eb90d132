/*
 * Serves the trait-chip adjustment dialog by resolving sim IDs through SimDescription.Find and
 * reading the acting sim's inventory or the target's TraitChipManager; a missing sim gives an
 * empty result. Execute applies the layout the dialog produced in two passes. It first swaps chips
 * already installed on the target into their requested slots. It then fills, clears or replaces
 * the remaining slots using the acting sim's inventory. Taking chips from a sim in another
 * household may destroy them, and it triggers a notification and a liking penalty.
 */
namespace Sims3.Gameplay.UI
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.Controller;
    using Sims3.UI.Hud;
    using System;
    using System.Collections.Generic;

    public class AdjustTraitChipModel : IAdjustTraitChipModel
    {
        private static AdjustTraitChipModel sSingleton;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static AdjustTraitChipModel Instance
        {
            get
            {
                if (sSingleton == null) { sSingleton = new AdjustTraitChipModel(); }
                return sSingleton;
            }
        }

        /// <summary>
        /// Lists the acting sim's inventory chips with one entry per TraitNameInfo, keeping the
        /// first chip found; two chips of the same trait give one entry. Chips without
        /// TraitChipStaticData are left out. The list is empty when the sim is not found, not
        /// instantiated or has no inventory.
        /// </summary>
        public List<ITraitEntryInfo> GetChipsInInventory(ITraitEntryInfo[] robotChips, ulong simID)
        {
            SimDescription simDesc = SimDescription.Find(simID);

            List<ITraitEntryInfo> unusedChips = new List<ITraitEntryInfo>();

            if (simDesc != null && simDesc.CreatedSim != null && simDesc.CreatedSim.Inventory != null)
            {
                List<TraitChip> chipsInInventory = simDesc.CreatedSim.Inventory.FindAll<TraitChip>(false);
                foreach (TraitChip chip in chipsInInventory)
                {
                    bool isChipUnique = true;
                    if (chip.TraitChipStaticData != null)
                    {
                        foreach (ITraitEntryInfo chipItem in unusedChips)
                        {
                            if (chipItem.TraitNameInfo == chip.TraitNameInfo)
                            {
                                isChipUnique = false;
                                break;
                            }
                        }
                        if (isChipUnique) { unusedChips.Add(chip); }
                    }
                }
            }
            return unusedChips;
        }

        /// <summary>
        /// Returns one entry per slot, indexed by slot number, with null for empty slots. Every
        /// entry is null when the target or its TraitChipManager cannot be found.
        /// </summary>
        public ITraitEntryInfo[] GetRobotChips(ulong targetSimID)
        {
            SimDescription targetSimDesc = SimDescription.Find(targetSimID);

            ITraitEntryInfo[] robotChips = new ITraitEntryInfo[7];

            if (targetSimDesc != null && targetSimDesc.TraitChipManager != null)
            {
                for (int i = 0; i < TraitChipManager.kMaxNumTraitChipSlots; i++)
                {
                    robotChips[i] = targetSimDesc.TraitChipManager.GetTraitChip(i);
                }
            }
            return robotChips;
        }

        /// <summary>
        /// Returns the target's NumTraitSlots, or 0 when the target or its manager cannot be found.
        /// </summary>
        public uint GetNumberOfUnlockedChipSlots(ulong targetSimID)
        {
            SimDescription targetSimDesc = SimDescription.Find(targetSimID);

            if (targetSimDesc != null && targetSimDesc.TraitChipManager != null && targetSimDesc.TraitChipManager != null)
            {
                return Convert.ToUInt32(targetSimDesc.TraitChipManager.NumTraitSlots);
            }
            return 0;
        }

        /// <summary>
        /// newRobotChips is the requested layout indexed by slot. It must have at least as many
        /// entries as the target's slot array, because both are read with the same index. Chips are
        /// matched by comparing TraitChipGuid with TraitGuid.
        /// </summary>
        public void Execute(ITraitEntryInfo[] newRobotChips, ulong simID, ulong targetSimID)
        {
            SimDescription simDesc = SimDescription.Find(simID);
            SimDescription targetSimDesc = SimDescription.Find(targetSimID);

            // True only when both sims exist and belong to different households. It decides
            // whether removed chips can be destroyed and whether the ticker and liking penalty
            // apply.
            bool isSim = simDesc != null && targetSimDesc != null && simDesc.Household != targetSimDesc.Household;

            bool showTATicker = false;
            bool destroyedChip = false;

            if (simDesc != null && simDesc.CreatedSim != null && targetSimDesc != null)
            {
                List<TraitChip> chipsInInventory = simDesc.CreatedSim.Inventory.FindAll<TraitChip>(false);

                TraitChip[] targetRobotChips = targetSimDesc.TraitChipManager.GetAllTraitChips();

                // First pass: for each slot whose current and requested chips differ, either find
                // the requested chip elsewhere on the target and swap it in, or move the current
                // chip to the slot where the layout wants it. This reorders installed chips
                // without passing them through the inventory.
                for (int i = 0; i < targetRobotChips.Length; i++)
                {
                    if ((targetRobotChips[i] != null) || (newRobotChips[i] != null))
                    {
                        if (targetRobotChips[i] == null && newRobotChips[i] != null)
                        {
                            for (int j = 0; j < targetRobotChips.Length; j++)
                            {
                                if (targetRobotChips[j] != null && targetRobotChips[j].TraitChipGuid == newRobotChips[i].TraitGuid)
                                {
                                    targetSimDesc.TraitChipManager.SwapTraitChipSlots(i, j);
                                    break;
                                }
                            }
                        }
                        else if (targetRobotChips[i] != null && newRobotChips[i] == null)
                        {
                            // The current chip is wanted in another slot. With A in slot 0 and the
                            // layout asking for slot 0 empty and A in slot 2, slots 0 and 2 are
                            // swapped.
                            for (int j = 0; j < newRobotChips.Length; j++)
                            {
                                if (newRobotChips[j] != null && newRobotChips[j].TraitGuid == targetRobotChips[i].TraitChipGuid)
                                {
                                    targetSimDesc.TraitChipManager.SwapTraitChipSlots(i, j);
                                    break;
                                }
                            }
                        }
                        else if (targetRobotChips[i] != null && newRobotChips[i] != null)
                        {
                            if (targetRobotChips[i].TraitChipGuid != newRobotChips[i].TraitGuid)
                            {
                                for (int j = 0; j < targetRobotChips.Length; j++)
                                {
                                    if (targetRobotChips[j] != null && targetRobotChips[j].TraitChipGuid == newRobotChips[i].TraitGuid)
                                    {
                                        targetSimDesc.TraitChipManager.SwapTraitChipSlots(i, j);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The second pass reads each slot again through GetTraitChip, so it sees the
                // result of the swaps. Anything that still differs is settled using chips taken
                // from, or given to, the acting sim's inventory.
                for (int i = 0; i < newRobotChips.Length; i++)
                {
                    TraitChip currentChip = targetSimDesc.TraitChipManager.GetTraitChip(i);

                    if (currentChip == null && newRobotChips[i] != null)
                    {
                        // Only the acting sim's inventory snapshot is searched; if no matching
                        // chip is there, the slot stays empty.
                        foreach (TraitChip chip in chipsInInventory)
                        {
                            if ((chip.TraitChipGuid == newRobotChips[i].TraitGuid))
                            {
                                targetSimDesc.TraitChipManager.AddTraitChip(chip, i);
                                simDesc.CreatedSim.Inventory.TryToRemove(chip);
                                break;
                            }
                        }
                    }
                    else if (currentChip != null && newRobotChips[i] == null)
                    {
                        // A chip taken from an NPC may be destroyed; otherwise it goes to the player's inventory.
                        TraitChip chip = targetSimDesc.TraitChipManager.RemoveTraitChip(i);

                        if (isSim && RandomUtil.RandomChance01(TraitChip.kChanceToDestroyChipFromNPC))
                        {
                            chip.Destroy();
                            destroyedChip = true;
                        }
                        else
                        {
                            simDesc.CreatedSim.Inventory.TryToAdd(chip);
                            chip.SetOwner(simDesc);
                        }

                        // isSim is fixed for the whole call, so this ends true once any chip has
                        // been removed from a target in another household.
                        showTATicker = isSim;
                    }
                    else if (currentChip != null && newRobotChips[i] != null)
                    {
                        if (currentChip.TraitChipGuid != newRobotChips[i].TraitGuid)
                        {
                            foreach (TraitChip chip in chipsInInventory)
                            {
                                if ((chip.TraitChipGuid == newRobotChips[i].TraitGuid))
                                {
                                    // A chip taken from an NPC may be destroyed; otherwise it goes to the player's inventory.
                                    TraitChip removedChip = targetSimDesc.TraitChipManager.RemoveTraitChip(i);

                                    if (isSim && RandomUtil.RandomChance01(TraitChip.kChanceToDestroyChipFromNPC))
                                    {
                                        removedChip.Destroy();
                                        destroyedChip = true;
                                    }
                                    else
                                    {
                                        simDesc.CreatedSim.Inventory.TryToAdd(removedChip);
                                        removedChip.SetOwner(simDesc);
                                        // Kept in the snapshot so that a later slot in this pass
                                        // can install the chip just removed.
                                        chipsInInventory.Add(removedChip);
                                    }

                                    showTATicker = isSim;

                                    // The inventory chip is installed only after the old chip has
                                    // left slot i.
                                    targetSimDesc.TraitChipManager.AddTraitChip(chip, i);
                                    simDesc.CreatedSim.Inventory.TryToRemove(chip);
                                    break;
                                }
                            }
                        }
                    }
                }

                // The ticker and the liking penalty are applied once per call, however many chips
                // were removed.
                if (showTATicker)
                {
                    string ticker = Localization.LocalizeGenderString("Gameplay/UI/AdjustTraitChips:RemovedFromNPC", simDesc.CreatedSim, targetSimDesc.CreatedSim);

                    if (destroyedChip)
                    {
                        ticker += "\n\n" + Localization.LocalizeString("Gameplay/UI/AdjustTraitChips:TraitChipsLost");
                    }

                    simDesc.CreatedSim.ShowTNSIfSelectable(ticker, StyledNotification.NotificationStyle.kSystemMessage);

                    // The liking loss is applied to the acting sim's relationship with the target.
                    Relationship relationship = simDesc.GetRelationship(targetSimDesc, true);
                    if (relationship != null)
                    {
                        relationship.LTR.UpdateLiking(-TraitChip.kRelationshipHitForRemovingFromNPC);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when either sim cannot be found, so a missing sim counts as being in the
        /// household.
        /// </summary>
        public bool IsTargetInHousehold(ulong simID, ulong targetSimID)
        {
            SimDescription simDesc = SimDescription.Find(simID);
            SimDescription targetSimDesc = SimDescription.Find(targetSimID);
            return (simDesc == null || targetSimDesc == null) || (simDesc.Household == targetSimDesc.Household);
        }

        /// <summary>
        /// InvalidObjectGuid when the sim is unknown or not instantiated.
        /// </summary>
        public ObjectGuid GetSimGuid(ulong simID)
        {
            SimDescription simDesc = SimDescription.Find(simID);
            if (simDesc != null && simDesc.CreatedSim != null)
            {
                return simDesc.CreatedSim.ObjectId;
            }
            return ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// An empty string when the sim is unknown.
        /// </summary>
        public string GetSimName(ulong simID)
        {
            SimDescription simDesc = SimDescription.Find(simID);
            if (simDesc != null)
            {
                return simDesc.FullName;
            }
            return "";
        }
    }

}
