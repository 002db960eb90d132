/*
 * Raises a Sim's body-shape and athletic skill-gain rates while the gym atmosphere buff is active,
 * and takes them back when it ends. OnAddition and OnRemoval apply equal and opposite amounts, so
 * the two calls must stay paired and use the same tunables.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.TuningValues;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffFitAtmosphere : Buff
    {
        #region Tunable Members
        [Tunable, TunableComment("Range:  Multiplier.  Description:  Additional body shape multiplier when in the Fit Atmosphere (gym).")]
        private static float kFitnessMultiplier = 2.0f;

        [Tunable, TunableComment("Range:  Multiplier.  Description:  Additional athletic skill gain multiplier when in the Fit Atmosphere (gym). 2.0f means double the rate.")]
        private static float kAthleticSkillMultiplier = 2.0f;
        #endregion

        #region Properties
        /// <summary>
        /// Public read of the tunable, so other code can use the same multiplier the buff applies.
        /// </summary>
        public static float AthleticSkillMultiplier
        {
            get
            {
                return kAthleticSkillMultiplier;
            }
        }
        #endregion 

        #region Construction
        public BuffFitAtmosphere(Buff.BuffData info)
            : base(info)
        {
        }
        #endregion

        #region Update
        /// <summary>
        /// With kAthleticSkillMultiplier at 2.0, the skill-gain modifier grows by 2.0 - 1.0 = 1.0,
        /// which the tunable's note describes as double the rate. The shape multiplier is passed at
        /// its full value.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(kFitnessMultiplier);

            // For the 'Fit' atmosphere (gym), apply double (!) skill gain.
            bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Athletic, kAthleticSkillMultiplier - 1.0f);

            base.OnAddition(bm, bi, travelReaddition);
        }

        /// <summary>
        /// Subtracts exactly what OnAddition added, so the tunables must not change between
        /// addition and removal or the amounts will not cancel.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            bm.Actor.SimDescription.UpdateShapeDeltaMultiplier(-kFitnessMultiplier);
            bm.Actor.SkillManager.SubtractFromSkillGainModifier(SkillNames.Athletic, kAthleticSkillMultiplier - 1.0f);

            base.OnRemoval(bm, bi);
        }
        #endregion
    }
}
