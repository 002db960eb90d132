/*
 * While the buff is held, raises the Sim's Spellcasting skill gain modifier by
 * MagicWand.kFamiliarSkillBonus, and removal subtracts the same constant. If that value changed
 * between addition and removal, the modifier would be left off by the difference.
 */
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffAnimalFamiliar : Buff
    {
        public BuffAnimalFamiliar(Buff.BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Spellcasting, MagicWand.kFamiliarSkillBonus);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Spellcasting, MagicWand.kFamiliarSkillBonus);
        }
    }
}
