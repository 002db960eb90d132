/*
 * Defines a fertilizer ingredient that stays out of the usual food paths. It is never flagged for
 * automatic disposal and cannot be recycled, fed or eaten. The hand tool can never place it. Its
 * tooltip reuses the plantable-object tooltip, filled with the thumbnail, the localized name, the
 * Quality field, Rarity and a localized effectiveness rating from FertilizerComponent. The unicorn
 * variant only swaps the thumbnail image.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    public class HorseFertilizer : Ingredient, IThrowAwayable
    {
        public const string kKey = "horseFertilizer";

        public const string kMedatorName = "horseFertilizer";

        public Gardening.PlantRarity Rarity;

        /// <summary>
        /// Starts at Neutral; GetQuality returns this field directly, so whatever sets it decides
        /// the quality the tooltip shows.
        /// </summary>
        public Quality Quality = Quality.Neutral;

        public HorseFertilizer()
        {
        }

        /// <summary>
        /// Returning false keeps automatic throw-away logic from choosing this object, while
        /// ThrowAwayImmediately still destroys it when called directly.
        /// </summary>
        public bool ShouldBeThrownAway()
        {
            return false;
        }

        public void ThrowAwayImmediately()
        {
            Destroy();
        }

        public bool IsRecycleable
        {
            get { return false; }
        }

        public override bool IsFeedable()
        {
            return false;
        }

        /// <summary>
        /// Refusing every time means the hand tool can never place this object.
        /// </summary>
        public override bool HandToolAllowPlacement(ref string errorStr)
        {
            return false;
        }

        public override ThumbnailKey GetThumbnailKey()
        {
            return new ThumbnailKey(ResourceKey.CreatePNGKey("gp_object_horse_fertilizer", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Large);
        }

        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            ThumbnailKey thumbnailKey = GetThumbnailKey();
            string plantName = GetLocalizedName();
            Quality quality = GetQuality();
            // Effectiveness is computed from this object and then turned into display text, in two
            // separate steps.
            string effectiveness = Gameplay.ObjectComponents.FertilizerComponent.GetLocalizedFertilizerEffectiveness(Gameplay.ObjectComponents.FertilizerComponent.GetFertilizerEffectiveness(this));
            Tooltip plantInfoTooltip = new Gameplay.ObjectComponents.PlantableObjectInfoTooltip(thumbnailKey, plantName, quality, Rarity, effectiveness);
            return plantInfoTooltip;
        }


        public override bool IsEdible
        {
            get
            {
                return false;
            }
        }

        public override Quality GetQuality()
        {
            return this.Quality;
        }



    }
    /// <summary>
    /// Inherits all fertilizer behaviour, including the tooltip and the placement, eating and
    /// recycling restrictions; only the thumbnail resource differs.
    /// </summary>
    public class UnicornFertilizer : HorseFertilizer
    {
        public const string kKey = "unicornFertilizer";

        public const string kMedatorName = "unicornFertilizer";

        public UnicornFertilizer()
        { }

         public override ThumbnailKey GetThumbnailKey()
        {
            return new ThumbnailKey(ResourceKey.CreatePNGKey("gp_object_unicorn_fertilizer", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5)), ThumbnailSize.Large);
        }

    }
}
