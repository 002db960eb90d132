/*
 * Defines the ordinary meal buff. It is refused while DivineMeal is active. It takes its display
 * name and description from the cooking quality tiers according to its effect value. Like
 * BuffDivineMeal, it adds a one-time GoodNectar bonus, guarded by a HasStacked flag on its own
 * instance type.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffMeal : Buff
    {
        public class BuffInstanceMeal : BuffInstance
        {
            /// <summary>
            /// True once the nectar bonus has been added to this instance.
            /// </summary>
            public bool HasStacked;

            public BuffInstanceMeal()
            { }

            public BuffInstanceMeal(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            public override BuffInstance Clone()
            {
                return (new BuffInstanceMeal(mBuff, this.mBuffGuid, this.mEffectValue, this.mTimeoutCount));
            }

            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }
        }

        public BuffMeal(Buff.BuffData info)
            : base(info)
        { }

        /// <summary>
        /// Returns false while DivineMeal is present; otherwise the base check decides.
        /// </summary>
        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Not allowed with Divine Meal
            if (bm.HasElement(BuffNames.DivineMeal))
            {
                return false;
            }
            else
            {
                return (base.ShouldAdd(bm, axisEffected, moodValue));
            }
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            // Tiers are checked from the highest threshold down. A value at or above the amazing
            // threshold never falls through to great, and anything below the great threshold,
            // including zero or negative values, gets the good-meal text.
            if (bi.mEffectValue >= Cooking.AmazingMealBuffTuning.kBuffThreshold)
            {
                bi.mBuffName = Cooking.AmazingMealBuffTuning.kBuffNameKey;
                bi.mDescription = Cooking.AmazingMealBuffTuning.kBuffDescriptionKey;
            }
            else if (bi.mEffectValue >= Cooking.GreatMealBuffTuning.kBuffThreshold)
            {
                bi.mBuffName = Cooking.GreatMealBuffTuning.kBuffNameKey;
                bi.mDescription = Cooking.GreatMealBuffTuning.kBuffDescriptionKey;
            }
            else
            {
                bi.mBuffName = Cooking.GoodMealBuffTuning.kBuffNameKey;
                bi.mDescription = Cooking.GoodMealBuffTuning.kBuffDescriptionKey;
            }

            // The name and description were chosen above, before the bonus is added. So on this
            // call the nectar bonus does not move the meal into a higher tier's text.
            BuffInstanceMeal bimeal = bi as BuffInstanceMeal;

            BuffGoodNectar.BuffInstanceGoodNectar goodNectar =
                bm.GetElement(BuffNames.GoodNectar) as BuffGoodNectar.BuffInstanceGoodNectar;
            if (goodNectar != null)
            {
                if ((bimeal != null) && (!bimeal.HasStacked))
                {
                    // Set this to true so that we don't do this again
                    bimeal.HasStacked = true;

                    bimeal.mEffectValue += BuffGoodNectar.kFoodNectarBonus;
                }

                // The nectar's flag is shared across instances, so this bonus is granted once
                // per nectar buff, and only to instances without their own flag.
                if ((bimeal == null) && (!goodNectar.HasStacked))
                {
                    // Set this to true so that we don't do this again
                    goodNectar.HasStacked = true;

                    bi.mEffectValue += BuffGoodNectar.kFoodNectarBonus;
                }
            }
        }

        public override BuffInstance CreateBuffInstance()
        {
            // Creates BuffInstanceMeal, so the cast in OnAddition yields a non-null instance for
            // the stacking path.
            return (new BuffInstanceMeal(this, this.BuffGuid, this.EffectValue, this.TimeoutSimMinutes));
        }
    }
}
