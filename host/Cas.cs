// Create-a-Sim (`mode cas`): the CAS screen's buttons, as the screen asks the gameplay's CAS logic (CASLogic), and the
// preset sims the engine's package holds, which CAS starts from.
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Host
{
    public static partial class Start
    {
        // The package's preset sims: a human of each age CAS offers and each gender.
        private static void AddPresetSims()
        {
            foreach (CASAgeGenderFlags age in new CASAgeGenderFlags[] { CASAgeGenderFlags.Child, CASAgeGenderFlags.Teen, CASAgeGenderFlags.YoungAdult, CASAgeGenderFlags.Adult, CASAgeGenderFlags.Elder })
            {
                foreach (CASAgeGenderFlags gender in new CASAgeGenderFlags[] { CASAgeGenderFlags.Male, CASAgeGenderFlags.Female })
                {
                    DownloadContent.AddPresetSim(Genetics.MakeSim(age, gender, GameUtils.GetCurrentWorld(), uint.MaxValue));
                }
            }
        }

        // The add-sim button (the sim CAS opens with, while it is the only one and unnamed, is the first), then the age
        // and gender buttons.
        private static void CasAdd(string age, string gender)
        {
            CASLogic cas = CASLogic.Instance;
            if (cas == null || !cas.Active)
            {
                Say("  not in CAS");
                return;
            }
            if (cas.NumInHousehold > 1 || cas.FirstName.Length > 0)
            {
                cas.RequestCreateNewSim();
                Simulator.RunTicks(30);
            }
            cas.RequestSetAgeGenderSpecies(Parse<CASAgeGenderFlags>(age) | Parse<CASAgeGenderFlags>(gender) | CASAgeGenderFlags.Human);
            Simulator.RunTicks(30);
            Say("  cas: sim " + cas.NumInHousehold + " of the household, " + cas.Age + " " + cas.Gender);
        }

        // The name boxes of the sim being edited.
        private static void CasName(string first, string last)
        {
            CASLogic cas = CASLogic.Instance;
            cas.FirstName = first;
            cas.LastName = last;
            Say("  cas: named " + cas.FirstName + " " + cas.LastName);
        }

        // The traits panel: the traits picked for the sim being edited. A name the panel doesn't offer (no personality trait
        // for the sim's age and species) is refused; a trait that conflicts with one already picked is refused as CAS
        // refuses it (TraitManager.AddElement).
        private static void CasTraits(string[] words)
        {
            CASLogic cas = CASLogic.Instance;
            List<ITraitEntryInfo> offered = cas.GetDictionaryTraits();
            CASAGSAvailabilityFlags ageSpecies = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(cas.Age | cas.Species);
            List<ulong> traits = new List<ulong>();
            for (int i = 1; i < words.Length; i++)
            {
                TraitNames guid;
                Trait trait = Enum.TryParse(words[i], true, out guid) ? TraitManager.GetTraitFromDictionary(guid) : null;
                if (trait == null || !offered.Exists(delegate (ITraitEntryInfo t) { return t.TraitGuid == (ulong)guid; }) || !trait.TraitValidForAgeSpecies(ageSpecies))
                {
                    Say("  cas: no trait " + words[i]);
                    continue;
                }
                traits.Add((ulong)guid);
            }
            cas.RequestSetTraits(traits);
            Simulator.RunTicks(30);
            foreach (ulong guid in traits)
            {
                Trait conflict;
                if (!cas.CurrentTraitManager.HasElement((TraitNames)guid))
                {
                    Say("  cas: trait refused: " + (TraitNames)guid + (cas.CurrentTraitManager.IsConflictingTrait((TraitNames)guid, out conflict) ? " (conflicts with " + conflict.Guid + ")" : ""));
                }
            }
            Say("  cas: traits " + string.Join(" ", TraitNamesOf(cas.CurrentTraitManager)));
        }

        // The hair colour swatch: the hair of the sim being edited takes a new colour (in the stylist's CAS, the client's).
        private static void CasHairColor()
        {
            CASLogic cas = CASLogic.Instance;
            if (cas == null || !cas.Active)
            {
                Say("  not in CAS");
                return;
            }
            cas.RequestSetHairColor(BodyTypes.Hair, 0, new Color(120, 60, 20), true);
            Simulator.RunTicks(30);
            Say("  cas: hair colour changed");
        }

        // Done: the household is saved, CAS closes and the game goes back where CAS was entered from; the stylist's CAS
        // only closes, back to the makeover.
        private static void CasDone()
        {
            CASLogic cas = CASLogic.Instance;
            if (cas != null && cas.CASMode == Sims3.UI.CAS.CASMode.StylistMode)
            {
                cas.Done();
                cas.Quit();
                Step("CAS left", delegate { return !GameStates.IsCasState; });
                Say("  cas done: state " + (GameStates.IsLiveState ? "live" : "other"));
                return;
            }
            List<SimDescription> sims = new List<SimDescription>();
            for (int i = 0; i < cas.NumInHousehold; i++)
            {
                sims.Add(cas.GetSimDescription(i));
            }
            cas.RequestSaveHousehold();
            Simulator.RunTicks(30);
            cas.Done();
            cas.Quit();
            Step("CAS left", delegate { return !GameStates.IsCasState; });
            Say("  cas done: state " + (GameStates.IsLiveState ? "live" : GameStates.IsEditTownState ? "edit town" : "other"));
            foreach (SimDescription sim in sims)
            {
                Household household = sim.Household;
                Say("  " + sim.FullName + " (" + sim.Age + " " + sim.Gender + ": " + string.Join(" ", TraitNamesOf(sim.TraitManager)) + "): household "
                    + (household == null ? "none" : household.Name + (household.HasBeenDestroyed ? " (destroyed)" : "") + ", home " + (household.LotHome != null ? household.LotHome.Name : "none")));
            }
        }

        private static List<string> TraitNamesOf(TraitManager traits)
        {
            List<string> names = new List<string>();
            foreach (Trait trait in traits.List)
            {
                names.Add(trait.Guid.ToString());
            }
            return names;
        }

        private static T Parse<T>(string name) where T : struct
        {
            return (T)Enum.Parse(typeof(T), name, true);
        }
    }
}
