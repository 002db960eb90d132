/*
 * Carries the initialisation values for a new alchemy potion object: the recipe key, whether it is
 * a mixed drink, the creator Sim's id and whether its idle effect is hidden.
 */
using Sims3.SimIFace;
using static Sims3.SimIFace.Simulator;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public class AlchemyPotionParameters : ObjectInitParameters
    {
        public ulong mCreatorSimId;

        public bool mIsMixedDrink = false;

        public bool mHideIdleVFX = false;

        public string mAlchemyRecipeKey = string.Empty;

        /// <summary>
        /// The parameterless constructor keeps the field initialisers, so mCreatorSimId is 0 and
        /// both flags are false.
        /// </summary>
        protected AlchemyPotionParameters()
        {
        }

        /// <summary>
        /// This overload always leaves the idle effect shown; the four-argument overload lets the
        /// caller hide it.
        /// </summary>
        public AlchemyPotionParameters(string alchemyRecipeKey, bool isMixedDrink, ulong creatorSimId)
        {
            this.mAlchemyRecipeKey = alchemyRecipeKey;
            this.mIsMixedDrink = isMixedDrink;
            this.mCreatorSimId = creatorSimId;
            this.mHideIdleVFX = false;
        }

        public AlchemyPotionParameters(string alchemyRecipeKey, bool isMixedDrink, ulong creatorSimId, bool hideIdleVFX)
        {
            this.mAlchemyRecipeKey = alchemyRecipeKey;
            this.mIsMixedDrink = isMixedDrink;
            this.mCreatorSimId = creatorSimId;
            this.mHideIdleVFX = hideIdleVFX;
        }
    }
}
