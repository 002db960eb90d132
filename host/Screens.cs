// The player's screens beyond the HUD: the real estate panel, the sim finder app, edit town's household bin and the
// lifetime rewards panel. Each action does what the screen does, through the gameplay's own models, and prints it.
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.GameEntry;

namespace Host
{
    public static partial class Start
    {
        // The real estate panel lists the active household's properties; the player sells the one named (a workplace's
        // class or a lot's name without spaces).
        private static void Sell(string name)
        {
            foreach (IPropertyData data in Household.ActiveHousehold.RealEstateManager.AllProperties)
            {
                GameObject obj = GameObject.GetObject(data.ObjectId);
                string property = obj != null ? obj.GetType().Name : World.GetLotName(data.LotId).Replace(" ", "");
                if (string.Equals(property, name, StringComparison.OrdinalIgnoreCase))
                {
                    int funds = Household.ActiveHousehold.FamilyFunds;
                    Sims3.Gameplay.UI.RealEstateModel.Instance.SellProperty(data);
                    Simulator.RunTicks(2);
                    Say("  sold " + property + " for " + (Household.ActiveHousehold.FamilyFunds - funds) + ", funds " + Household.ActiveHousehold.FamilyFunds + ", properties left " + Household.ActiveHousehold.RealEstateManager.AllProperties.Count);
                    return;
                }
            }
            Say("  the household owns no " + name);
        }

        // The sim finder app on SIM's phone: the player sets its gender, age and sign boxes and adds traits, then
        // finds; the app's model fills the boxes and does the search.
        private static void Finder(Sim actor, string[] words)
        {
            SimFinderAppModel.ShowSimFinderApp(actor);
            SimFinderAppModel model = (SimFinderAppModel)SimFinderAppModel.Instance;
            ComboBox gender = new ComboBox();
            model.PopulateGenderComboBox(ref gender);
            Choose(gender, words.Length > 2 ? words[2] : null);
            model.ChangeGenderForFinder(ref gender);
            ComboBox age = new ComboBox();
            model.PopulateAgeComboBox(ref age);
            model.ChangeGendersOfAges(ref age);
            Choose(age, words.Length > 3 ? words[3] : null);
            model.ChangeAgesForFinder(ref age);
            ComboBox sign = new ComboBox();
            model.PopulateSignComboBox(ref sign);
            Choose(sign, words.Length > 4 ? words[4] : null);
            model.ChangeAstrologicalSignForFinder(ref sign);
            model.ClearSearchFortraitList();
            ComboBox traits = new ComboBox();
            model.PopulateTraitComboBox(ref traits);
            for (int i = 5; i < words.Length; i++)
            {
                Choose(traits, words[i]);
                model.ChangeTraitsForFinder(ref traits);
            }
            List<Sim> strangers = new List<Sim>();
            List<Sim> before = new List<Sim>(LotManager.Actors);
            foreach (Sim sim in LotManager.Actors)
            {
                if (sim != actor && Sims3.Gameplay.Socializing.Relationship.Get(actor, sim, false) == null)
                {
                    strangers.Add(sim);
                }
            }
            model.FindASim(actor.ObjectId);
            Simulator.RunTicks(2);
            foreach (Sim sim in LotManager.Actors)
            {
                if (sim != actor && Sims3.Gameplay.Socializing.Relationship.Get(actor, sim, false) != null && (strangers.Contains(sim) || !before.Contains(sim)))
                {
                    bool made = !strangers.Contains(sim);
                    Say("  found " + sim.SimDescription.FullName + (made ? " (a new townie)" : "") + ": " + sim.SimDescription.Age + " " + sim.SimDescription.Gender + " " + sim.SimDescription.Zodiac + ", " + string.Join(" ", TraitList(sim)));
                    strangers.Remove(sim);
                }
            }
        }

        // A box's entry by its tag's name (Female, Adult, Leo, Loner); none given or none found leaves the first,
        // the app's "surprise me".
        private static void Choose(ComboBox box, string name)
        {
            box.CurrentSelection = 0;
            for (int i = 1; name != null && i < box.EntryTags.Count; i++)
            {
                object tag = box.EntryTags[i];
                string text = tag is bool ? ((bool)tag ? "Female" : "Male") : tag != null ? tag.ToString() : "";
                if (string.Equals(text, name, StringComparison.OrdinalIgnoreCase))
                {
                    box.CurrentSelection = (uint)i;
                    return;
                }
            }
        }

        private static List<string> TraitList(Sim sim)
        {
            List<string> names = new List<string>();
            foreach (Trait trait in sim.TraitManager.List)
            {
                names.Add(trait.Guid.ToString());
            }
            return names;
        }

        // Edit town's household bin: the player sends a household in the world to the bin.
        private static void Evict(string family)
        {
            IEditTownModel model = Responder.Instance.EditTownModel;
            foreach (UIBinInfo info in model.GetInWorldHouseholdBinInfoList())
            {
                Household household = Household.Find(info.HouseholdId);
                if (household != null && string.Equals(household.Name, family, StringComparison.OrdinalIgnoreCase))
                {
                    model.EvictHousehold(info, EvictAction.ToBin);
                    Simulator.RunTicks(2);
                    Say("  " + household.Name + " to the bin: " + (household.LotHome == null ? "no home" : "still on " + household.LotHome.Name));
                    return;
                }
            }
            Say("  no household " + family + " in the world");
        }

        // Edit town's household bin: the player drags a household from the bin onto a lot (by name, spaces left out),
        // which buys the lot and moves the household in.
        private static void Place(string family, string lotName)
        {
            IEditTownModel model = Responder.Instance.EditTownModel;
            Lot target = null;
            foreach (Lot lot in LotManager.AllLots)
            {
                if (string.Equals(World.GetLotName(lot.LotId).Replace(" ", ""), lotName, StringComparison.OrdinalIgnoreCase))
                {
                    target = lot;
                }
            }
            foreach (UIBinInfo info in model.GetGameBinInfoList())
            {
                if (string.Equals(info.HouseholdName, family, StringComparison.OrdinalIgnoreCase) && target != null)
                {
                    PlaceResult result = model.PlaceFromGameBin(info, target.LotId, PlaceAction.PayAndPlace | PlaceAction.MoveIn);
                    Simulator.RunTicks(2);
                    Household household = Household.Find(info.HouseholdId);
                    Say("  placed: " + result + (household != null ? ", " + household.Name + " home on " + (household.LotHome != null ? household.LotHome.Name : "none") + ", funds " + household.FamilyFunds : ""));
                    return;
                }
            }
            foreach (UIBinInfo info in model.GetExportBinInfoList())
            {
                if (string.Equals(info.HouseholdName, family, StringComparison.OrdinalIgnoreCase) && target != null)
                {
                    // As the bin's drag does: the lot is paid for (which loads the package), then the household moves in; onto a lot
                    // a household lives on, nothing is bought: the model asks whether to merge the two.
                    PlaceResult result = target.Household == null && !model.PayForLot(info, target.LotId) ? PlaceResult.RanOutOfMoney : model.PlaceFromExportBin(info, target.LotId, PlaceAction.MoveIn);
                    Simulator.RunTicks(2);
                    Household household = target.Household;
                    Say("  placed: " + result + (household != null ? ", " + household.Name + " home on " + household.LotHome.Name + ", funds " + household.FamilyFunds : ""));
                    foreach (Sim sim in household != null ? household.AllActors : new List<Sim>())
                    {
                        Say("  " + sim.FullName + " (" + sim.SimDescription.Age + " " + sim.SimDescription.Gender + ": " + string.Join(" ", TraitNamesOf(sim.TraitManager)) + ") on " + (sim.LotCurrent != null ? sim.LotCurrent.Name : "no lot"));
                    }
                    return;
                }
            }
            Say(target == null ? "  no lot " + lotName : "  no household " + family + " in the bin");
        }

        // The lifetime rewards panel: SIM buys a reward trait it offers (those with a price in points, valid for SIM's age and
        // species), paid from its spendable happiness; the rewards at no points (the robots' chips, the university's marker)
        // are the code's to give, not the panel's to sell.
        private static void Reward(Sim sim, string name)
        {
            TraitNames guid;
            Trait trait = Enum.TryParse(name, true, out guid) ? TraitManager.GetTraitFromDictionary(guid) : null;
            SimDescription desc = sim.SimDescription;
            if (trait == null || !trait.IsReward || trait.Score <= 0)
            {
                Say("  no reward " + name);
            }
            else if (!trait.TraitValidForAgeSpecies(desc.GetCASAGSAvailabilityFlags()))
            {
                // The panel offers the rewards valid for the sim's age and species, as Create-a-Sim offers traits.
                Say("  not offered: " + guid + " (not for a " + desc.Age + " " + desc.Species + ")");
            }
            else if (sim.TraitManager.HasElement(guid))
            {
                Say("  already has " + guid);
            }
            else if (desc.SpendableHappiness < (ulong)trait.Score)
            {
                Say("  too few points: " + desc.SpendableHappiness + " of " + trait.Score);
            }
            else if (sim.TraitManager.AddElement(guid))
            {
                desc.SpendableHappiness -= (ulong)trait.Score;
                EventTracker.SendEvent(new GuidEvent<TraitNames>(EventTypeId.kRewardPurchased, sim, guid));
                Say("  reward " + guid + " bought for " + trait.Score + ", points left " + desc.SpendableHappiness + "; rewards: " + sim.TraitManager.RewardTraits.Count);
            }
            else
            {
                Say("  reward refused: " + guid);
            }
        }
    }
}
