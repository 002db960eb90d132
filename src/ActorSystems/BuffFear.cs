/*
 * Implements fear as a single negative buff that stacks. GiveFear is the entry point:
 * GetFearStrength scales the raw strength by trait, Blizzard and visa modifiers and derives the
 * duration from the result, then the buff manager adds it. When fear is already present,
 * OnReAddition adds both the timeout and the strength into the existing instance and clamps the
 * strength at the mood cap. CanSimDoFearGatingAction lets callers compare the current strength
 * against a threshold.
 */
using Sims3.Gameplay.CAS;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace.CAS;
using System;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffFear : Buff
	{
        [Tunable, TunableComment("Conversion of buff strength to duration in Sim minutes.  A buff with strength 20 will be multiplied by this number to determine it's duration.")]
        static float kFearStrengthToMinutes = 3;

        /// <summary>
        /// In this class the cap is applied only in OnReAddition, so the first application of fear
        /// is not clamped.
        /// </summary>
        [Tunable, TunableComment("The total strength of all Fear buffs cannot drop the Sim below this mood.")]
        static int kFearMinMoodCap = -75;

        [Tunable, TunableComment("The strength of the fear buff must be this value or less to be applied to Sims with the brave trait..")]
        static int kFearMinStrengthBraveSims = -35;

        [Tunable, TunableComment("Valid range: 0.0 - 1.0  This is percentage of strength that will be removed from the fear buff is the Sim has Visa Level 1.")]
        static float kFearStrengthVisa1 = .1f;

        [Tunable, TunableComment("Valid range: 0.0 - 1.0  This is percentage of strength that will be removed from the fear buff is the Sim has Visa Level 2.")]
        static float kFearStrengthVisa2 = .2f;

        [Tunable, TunableComment("Valid range: 0.0 - 1.0  This is percentage of strength that will be removed from the fear buff is the Sim has Visa Level 3.")]
        static float kFearStrengthVisa3 = .3f;

        [Tunable, TunableComment("Valid range: 0.0 - 1.0  This is percentage of strength that will be removed from the fear buff is the Sim is brave.")]
        static float kFearStrengthBrave = .2f;

        [Tunable, TunableComment("Valid range: 0.0 - 1.0  This is percentage of strength that will be removed from the fear buff is the Sim is a daredevil.")]
        static float kFearStrengthDaredevil = .2f;

        [Tunable, TunableComment("Valid range: 0.0 - 1.0  This is percentage of strength that will be added to the fear buff is the Sim is a coward.")]
        static float kFearStrengthMultiplierCoward = .2f;

        public BuffFear(Buff.BuffData info)
            : base(info)
        {
        }

        /// <summary>
        /// Rejects ghosts, mummies and any value that is zero or positive. A brave Sim ignores weak
        /// fear, such as -20 (at or above -35), only while no fear is active. Once the Sim is
        /// afraid, any negative amount stacks.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            if (bm.Actor.SimDescription.IsGhost || bm.Actor.SimDescription.IsMummy || moodValue >= 0)
            {
                return false;
            }
            if (bm.Actor.IsBrave && moodValue >= kFearMinStrengthBraveSims && (!bm.HasElement(BuffNames.Fear)))
            {
                return false;
            }

            return true;
        }

        public override bool OnReAddition(BuffManager bm, BuffInstance existingBuff, BuffInstance newBuff, BuffNames guid, Origin origin, bool timeoutPaused)
        {
            // Adds both duration and strength. Example: an existing -30 for 90 minutes plus a new
            // -60 for 180 gives -90 for 270, and the default cap raises the strength to -75.
            existingBuff.mBuffOrigin = origin;
            existingBuff.mTimeoutCount += newBuff.TimeoutCount;
            existingBuff.mEffectValue += newBuff.EffectValue;
            if (existingBuff.EffectValue < kFearMinMoodCap)
            {
                existingBuff.mEffectValue = kFearMinMoodCap;
            }
            return true;
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            base.OnRemoval(bm, bi);
            // After base removal, adds the hours the buff was active to the Sim's tomb statistics.
            bm.Actor.SimDescription.TombStats.IncrementFearTime(bi.HoursActive);
        }

        public static void GiveFear(Sim sim, int strength, Origin origin)
        {
            float kTimeoutMinutes;
            int evalFearStrength = BuffFear.GetFearStrength(sim, strength, out kTimeoutMinutes);
            sim.BuffManager.AddElement(BuffNames.Fear, evalFearStrength, kTimeoutMinutes, origin);
        }

        /// <summary>
        /// The multiplier starts at 1 and each modifier shifts it by addition. A daredevil without
        /// a visa gets 0.8, so -80 becomes -64. A coward without a visa gets 1.2, so -80 becomes
        /// -96.
        /// </summary>
        private static int GetFearStrength(Sim sim, int originalStrength, out float duration)
        {
            float strengthMultiplier = 1f;
            if (sim.IsBrave)
            {
                strengthMultiplier -= BuffFear.kFearStrengthBrave;
            }
            // The Blizzard buff lowers fear by the same amount as the Daredevil trait. Having both
            // still applies the reduction only once.
            if (sim.TraitManager.HasElement(TraitNames.Daredevil) || sim.BuffManager.HasElement(BuffNames.Blizzard))
            {
                strengthMultiplier -= BuffFear.kFearStrengthDaredevil;
            }
            if (sim.TraitManager.HasElement(TraitNames.Coward))
            {
                strengthMultiplier += BuffFear.kFearStrengthMultiplierCoward;
            }
            int visaLevel = sim.SimDescription.VisaManager.GetVisaLevel(GameUtils.GetCurrentWorld());
            // A visa level outside 1 to 3 leaves the multiplier unchanged.
            switch (visaLevel)
            {
                case 1:
                    strengthMultiplier -= BuffFear.kFearStrengthVisa1;
                    break;
                case 2:
                    strengthMultiplier -= BuffFear.kFearStrengthVisa2;
                    break;
                case 3:
                    strengthMultiplier -= BuffFear.kFearStrengthVisa3;
                    break;
            }
            // The int cast truncates toward zero, so any fractional part shrinks the magnitude of
            // the fear.
            int fearStrength = (int)(originalStrength * strengthMultiplier);
            // Strengths are negative, so the duration takes the absolute value. For example, -64
            // at 3 minutes per point lasts 192 Sim minutes.
            duration = System.Math.Abs((float)(fearStrength * BuffFear.kFearStrengthToMinutes));
            return fearStrength;
        }

        /// <summary>
        /// Returns true when there is no fear, or when the current strength is above the threshold
        /// (less negative). With a threshold of -50, fear at -40 allows the action and fear at -60
        /// blocks it.
        /// </summary>
        public static bool CanSimDoFearGatingAction(Sim sim, int fearThreshold)
        {
            BuffInstance element = sim.BuffManager.GetElement(BuffNames.Fear);
            return element == null || element.mEffectValue > fearThreshold;
        }
	}
}
