/*
 * While active, this buff raises the Sim's Charisma skill gain modifier by the Charismatic trait
 * multiplier minus one; removal subtracts the same amount, so each add and remove pair cancels.
 * For example, a multiplier of 1.5 adds 0.5.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffCheeryCherry : Buff
	{
		public BuffCheeryCherry(Buff.BuffData info)
			: base(info)
		{
		}

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Charisma, TraitTuning.CharismaticTraitSimSkillMultiplier - 1f);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bm.Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Charisma, TraitTuning.CharismaticTraitSimSkillMultiplier - 1f);
		}
	}
}
