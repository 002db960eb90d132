using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.StoryProgression
{
    // Story progression while the active household travels: years pass at home and old Sims die.
    // Before they are killed, a household in which every Sim is about to die gets one grown-up
    // descendant of them, so the family goes on instead of the household disappearing. The
    // parents still exist at this point, so the descendant takes their genes, family name and
    // family tree.
    internal static class GenerateOffspring
    {
        public static void PossiblyGenerateOffspring(List<SimDescription> dyingSims, float yearsGone)
        {
            if ((dyingSims == null) || (dyingSims.Count == 0) || (yearsGone <= 0f))
            {
                return;
            }

            List<Household> handled = new List<Household>();
            foreach (SimDescription dying in dyingSims)
            {
                Household household = (dying != null) ? dying.Household : null;
                if ((household == null) || handled.Contains(household))
                {
                    continue;
                }
                handled.Add(household);

                if (!CanGetOffspring(household) || !AllMembersDying(household, dyingSims))
                {
                    continue;
                }

                // Parents are the dying Sim and, when it has one, its partner (dying too, as the
                // whole household is).
                SimDescription partner = dying.Partner;
                SimDescription dad = dying.IsMale ? dying : partner;
                SimDescription mom = dying.IsMale ? partner : dying;

                SimUtils.SimCreationSpec spec = new SimUtils.SimCreationSpec();
                spec.Age = CASAgeGenderFlags.YoungAdult;
                spec.FamilyName = dying.LastName;
                spec.Normalize();

                // A young adult is not put in the family tree by Instantiate on its own, so the
                // tree is asked for here: the descendant is a child of the dying Sims.
                SimDescription child = spec.Instantiate(dad, mom, true);
                if (child == null)
                {
                    continue;
                }
                household.Add(child);
            }
        }

        private static bool CanGetOffspring(Household household)
        {
            return !household.IsActive
                && !household.IsSpecialHousehold
                && (household != GameStates.TravelHousehold)
                && household.CanAddSpeciesToHousehold(CASAgeGenderFlags.Human);
        }

        private static bool AllMembersDying(Household household, List<SimDescription> dyingSims)
        {
            foreach (SimDescription member in household.SimDescriptions)
            {
                if (!dyingSims.Contains(member))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
