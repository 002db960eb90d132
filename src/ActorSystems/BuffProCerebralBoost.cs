/*
 * Changes how fast a Sim gains skills in tuned categories while the buff is active, adding a gain
 * modifier on addition and subtracting the same amount on removal.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffProCerebralBoost : Buff
    {
        [Tunable]
        [TunableComment("Range:  SkillCategory[]  Description:  A list of skill categories that are affected by this buff")]
        private static SkillCategory[] kAffectedCategories = new SkillCategory[] { SkillCategory.Artistic, SkillCategory.Creative, SkillCategory.Musical, SkillCategory.Physical };

        /// <summary>
        /// Paired by index with kAffectedCategories, so this array needs at least as many entries
        /// as the category array.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  float[]  Description:  A list of multipliers affecting the corresponding SkillCategory in kAffectedCategories")]
        private static float[] kAffectedCategoriesMultipliers = new float[] { 2.0f, 2.0f, 2.0f, 0.5f };

        public BuffProCerebralBoost(BuffData info)
            : base(info)
        { }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            for (int i = 0; i < kAffectedCategories.Length; i++)
            {
                // Converts each multiplier to a modifier delta: 2.0 adds +1.0 to Artistic,
                // Creative and Musical, and 0.5 adds -0.5 to Physical.
                bm.Actor.SkillManager.AddToCategoryGainModifier(kAffectedCategories[i], kAffectedCategoriesMultipliers[i] - 1);
            }
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            for (int i = 0; i < kAffectedCategories.Length; i++)
            {
                // Subtracts the same deltas computed from the same tunables, returning each
                // category modifier to its value before the addition.
                bm.Actor.SkillManager.SubtractFromCategoryGainModifier(kAffectedCategories[i], kAffectedCategoriesMultipliers[i] - 1);
            }
        }
    }
}
