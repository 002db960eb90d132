/*
 * Builds unicorns. Each is an adult horse whose look comes from the unicorn NPC outfit for the
 * chosen gender and age, and it is then given the unicorn occult type, the brave trait, zero to
 * two random traits, and racing and jumping skills forced to level 10.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.PetSystems
{
    public class UnicornCreator : PetPoolPetCreator
    {
        public UnicornCreator() : base() { }

        protected override CASAgeGenderFlags DecideSpecies() {
            return CASAgeGenderFlags.Horse;
        }

        protected override CASAgeGenderFlags DecideAge() {
            return CASAgeGenderFlags.Adult;
        }

        protected override string DecideOutfit(CASAgeGenderFlags gender, CASAgeGenderFlags age) {
            // A non-empty outfit name makes CreatePet call GeneticsPet.MakePet with that outfit
            // instead of using random genetics.
            return OccultUnicorn.NPCOutfit(gender == CASAgeGenderFlags.Female, age);
        }

        protected override void AddCharacteristics(SimDescription pet) {
            base.AddCharacteristics(pet);
            pet.OccultManager.AddOccultType(OccultTypes.Unicorn, true, false, false);

            var traitManager = pet.TraitManager;
            var skillManager = pet.SkillManager;

            traitManager.AddRandomTrait(RandomUtil.GetInt(0, 2));
            traitManager.AddElement(TraitNames.BravePet);

            // Each skill is added before GetSkill fetches it, and the fetched skill is then forced
            // up to level 10.
            skillManager.AddElement(SkillNames.Racing);
            var skill1 = skillManager.GetSkill<Racing>(SkillNames.Racing);
            skill1.ForceSkillLevelUp(10);

            skillManager.AddElement(SkillNames.Jumping);
            var skill2 = skillManager.GetSkill<Jumping>(SkillNames.Jumping);
            skill2.ForceSkillLevelUp(10);
        }
    }
}
