/*
 * Defines a hidden skill that, on each level-up, notifies the owner's player with a school
 * level-up sting and a notification chosen by the new level, then refreshes the career UI. It
 * reports itself hidden for all ages and species and not visible in the UI, so those notifications
 * and the career panel are where its progress shows.
 */
namespace Sims3.Gameplay.Skills
{
    using Sims3.SimIFace.CAS;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Opportunities;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.SimIFace;
    using Sims3.UI;
    using System.Xml.Serialization;

    public class ScoutingSkill : Skill
    {
        public ScoutingSkill(SkillNames guid)
            : base(guid)
        {
        }

        private ScoutingSkill()
        {
        }

        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp(); 
            // When CreatedSim is null, nothing further happens: no notification and no career UI
            // refresh.
            Sim skillOwner = base.SkillOwner.CreatedSim;
            if (skillOwner != null)
            {
                int skillLevel = this.SkillLevel;
                // Only levels 1 to 3 have a notification; any other level goes straight to the
                // career UI refresh.
                switch (skillLevel)
                {
                    case 1:
                        // The owner is passed both as the Sim and as the single format argument of
                        // the notification text.
                        skillOwner.ShowTNSAndPlayStingIfSelectable("sting_school_level_up", 
							TNSNames.ScoutingSkillLevelOneTNS, 
							null, 
							skillOwner, 
							null, 
							null, 
							skillOwner.IsFemale, 
							false, 
							new object[1] { skillOwner });
                        break;

                    case 2:
                        skillOwner.ShowTNSAndPlayStingIfSelectable("sting_school_level_up", 
							TNSNames.ScoutingSkillLevelTwoTNS, 
							null, 
							skillOwner, 
							null, 
							null, 
							skillOwner.IsFemale, 
							false, 
							new object[1] { skillOwner });
                        break;

                    case 3:
                        skillOwner.ShowTNSAndPlayStingIfSelectable("sting_school_level_up", 
							TNSNames.ScoutingSkillLevelThreeTNS, 
							null, 
							skillOwner, 
							null, 
							null, 
							skillOwner.IsFemale, 
							false, 
							new object[1] { skillOwner });
                        break;
                }
                skillOwner.CareerManager.UpdateCareerUI();
            }
        }

        public override bool IsHiddenSkill(CASAGSAvailabilityFlags ageSpecies)
        {
            return true;
        }

        public override bool IsVisibleInUI()
        {
            return false;
        }
    }
}
