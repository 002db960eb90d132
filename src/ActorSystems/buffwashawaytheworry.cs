/*
 * Makes the wash-away-the-worry buff clear some negative buffs and weaken others. On addition it
 * removes each tuned blocked buff and halves the strength and duration of each tuned reduced buff
 * that is still at full strength. ShouldBlock then keeps the blocked buffs from coming back while
 * this buff lasts.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffWashAwayTheWorry : Buff
    {
        [TunableComment("Range:  BuffNames[]  Description:  A list of buffs that this buff prevents/removes")]
        [Tunable]
        private static BuffNames[] kBlockedBuffs = new BuffNames[] { BuffNames.Embarrassed, BuffNames.AfraidOfTheDark };

        [TunableComment("Range:  BuffNames[]  Description:  A list of buffs that this buff reduces the effeect of")]
        [Tunable]
        private static BuffNames[] kReducedBuffs = new BuffNames[] { BuffNames.Mourning, BuffNames.LostAFriend, BuffNames.Betrayed };

        [TunableComment("Range:  0+  Description:  A reduction multiplier applied to reduced buffs' strength")]
        [Tunable]
        private static float kReductionStrengthMultiplier = 0.5f;

        [Tunable]
        [TunableComment("Range:  0+  Description:  A reduction multiplier applied to reduced buffs' duration")]
        private static float kReductionDurationMultiplier = 0.5f;

        public BuffWashAwayTheWorry(BuffData info) : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            foreach (BuffNames guid in kBlockedBuffs)
            {
                bm.RemoveElement(guid);
            }
            foreach (BuffNames guid in kReducedBuffs)
            {
                // Reduced buffs the Sim does not have are skipped.
                BuffInstance buffInstance = bm.GetElement(guid);
                if (buffInstance != null)
                {
                    int effectValue = buffInstance.EffectValue;
                    // The base effect value from the buff dictionary shows whether this instance
                    // is still unweakened.
                    int numRef = BuffManager.BuffDictionary[(ulong)buffInstance.Guid].EffectValue;
                    // Only an instance still at its base value is weakened, so a second addition
                    // does not halve the same buff again.
                    if (effectValue == numRef)
                    {
                        // The int cast truncates toward zero, so an effect of -25 becomes -12
                        // rather than -13; the timeout is halved as a float, without rounding.
                        buffInstance.mEffectValue = (int)(buffInstance.mEffectValue * kReductionStrengthMultiplier);
                        buffInstance.mTimeoutCount *= kReductionDurationMultiplier;
                    }
                }
            }
        }

        /// <summary>
        /// Blocks only the tuned blocked buffs and returns false for everything else without
        /// consulting base.ShouldBlock.
        /// </summary>
        public override bool ShouldBlock(Buff b)
        {
            foreach (BuffNames guid in kBlockedBuffs)
            {
                if (b.BuffGuid == guid)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
