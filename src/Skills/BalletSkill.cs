/*
 * Defines a skill that is kept out of skill displays. Each time it levels up for an instantiated
 * Sim, it refreshes the career UI, and at levels one to three it first shows a notification with a
 * sting.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using StyledNotification = Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.Skills
{
    public class BalletSkill : Skill
    {
        public BalletSkill(SkillNames guid)
            : base(guid)
        {
        }

        private BalletSkill()
        {
        }

        /// <summary>
        /// Returns true for every age and species, so the argument is ignored and the skill is
        /// hidden for all of them.
        /// </summary>
        public override bool IsHiddenSkill(CASAGSAvailabilityFlags ageSpecies)
        {
            return true;
        }

        /// <summary>
        /// Pairs with IsHiddenSkill so the skill also stays off the skill UI.
        /// </summary>
        public override bool IsVisibleInUI()
        {
            return false;
        }

        public override void SkillLeveledUp()
        {
            // The base level-up runs first, whether or not the Sim exists in the world.
            base.SkillLeveledUp();
            Sim createdSim = SkillOwner.CreatedSim;
            // CreatedSim is null when the owner has no Sim in the world, and then nothing beyond
            // the base level-up runs.
            if (createdSim != null)
            {
                // Any level other than one to three gets no notification but still reaches the
                // career UI refresh below.
                switch (SkillLevel)
                {
                    case 1:
                        createdSim.ShowTNSAndPlayStingIfSelectable("sting_school_level_up", TNSNames.BalletSkillLevelOneTNS, null, createdSim, null, null, createdSim.IsFemale, false, new object[]
                        {
                            createdSim
                        });
                        break;
                    case 2:
                        createdSim.ShowTNSAndPlayStingIfSelectable("sting_school_level_up", TNSNames.BalletSkillLevelTwoTNS, null, createdSim, null, null, createdSim.IsFemale, false, new object[]
                        {
                            createdSim
                        });
                        break;
                    case 3:
                        createdSim.ShowTNSAndPlayStingIfSelectable("sting_school_level_up", TNSNames.BalletSkillLevelThreeTNS, null, createdSim, null, null, createdSim.IsFemale, false, new object[]
                        {
                            createdSim
                        });
                        break;
                }
                createdSim.CareerManager.UpdateCareerUI();
            }
        }
    }
}
