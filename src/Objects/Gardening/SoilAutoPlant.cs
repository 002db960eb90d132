/*
 * Defines soil variants that plant themselves when created. Each concrete subclass only returns
 * the name key of its plantable, and the shared OnCreation turns that key into a seed and then
 * into a plant in the soil's plant slot. The seed is looked up first among ingredients and then
 * among plantable non-ingredients, so a key missing from both leaves the soil empty. No plant is
 * made in edit-in-game mode or when the slot already holds one. Crystal variants also fully charge
 * the new crystal plant with the charge type returned by StartingCharge.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.Gardening
{
    /// <summary>
    /// Base for all self-planting soils. A subclass supplies only GetPlantableNameKey, and may
    /// override GetInitGrowthState.
    /// </summary>
    public abstract class SoilAutoPlant : Soil
    {
        /// <summary>
        /// The returned key is matched as is against both seed maps, so spelling, spacing and case
        /// must match a map entry.
        /// </summary>
        public abstract string GetPlantableNameKey();
        
        /// <summary>
        /// Runs base creation first so the soil exists before a plant is attached. Every early
        /// return leaves the soil unplanted without error.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            // In edit-in-game mode the soil is created bare and no seed is made.
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                return;
            }

            // The plant containment slot is checked first, so loading or copying soil that already
            // holds a plant does not add a second one.
            SimIFace.ObjectGuid guid = SimIFace.Slots.GetContainedObject(ObjectId, (uint)Soil.ContainmentSlots.Plant);
            if (guid != SimIFace.ObjectGuid.InvalidObjectGuid)
            {
                // There is already a plant here. Assume that we don't need a new one.
                return;
            }

            // A seed is only made while the soil's object id is valid.
            if (Sims3.SimIFace.Objects.IsValid(base.ObjectId))
            {
                IGameObject seed = CreateSeed();

                // A key found in neither map yields no seed, and the soil stays empty.
                if (seed == null)
                {
                    return;
                }

                // If no plant comes back, the seed has nothing else holding it here, so it is
                // destroyed before returning.
                Plant plant = Plant.CreateAutoPlantFromSeed(seed, this);
                if (plant == null)
                {
                    seed.Destroy();
                    return;
                }

                // The soil is marked planted only after a plant was actually created from the
                // seed.
                SetPlanted();
            }
        }
        
        /// <summary>
        /// A coin flip picks the starting state. A true flip gives Mature and a false flip gives
        /// Harvest, so each comes up about half the time. Subclasses may fix a single state
        /// instead.
        /// </summary>
        public virtual PlantGrowthState GetInitGrowthState()
        {
            if (!RandomUtil.CoinFlip())
                return PlantGrowthState.Harvest;
            else
                return PlantGrowthState.Mature;
        }

        /// <summary>
        /// Returns a seed object taken out of the world, or null when the key matches neither data
        /// map.
        /// </summary>
        private IGameObject CreateSeed()
        {
            IGameObject seed = null;

            Sims3.Gameplay.Objects.FoodObjects.IngredientData igd = null;
            // Ingredient data wins: if the key is in the ingredient map, the plantable map is
            // never consulted.
            if (Sims3.Gameplay.Objects.FoodObjects.IngredientData.NameToDataMap.TryGetValue(GetPlantableNameKey(), out igd))
            {
                seed = Sims3.Gameplay.Objects.FoodObjects.Ingredient.Create(igd);
            }

            // Reached when the key is not an ingredient, or when Ingredient.Create returned null.
            if (seed == null)
            {
                PlantableNonIngredientData plantable = null;
                if (PlantableNonIngredientData.NameToDataMap.TryGetValue(GetPlantableNameKey(), out plantable))
                {
                    // Non-ingredient plantables are created at neutral quality.
                    seed = PlantableNonIngredient.Create(plantable, Quality.Neutral, true, PlayerDisclosure.Exposed);
                }
            }

            if (seed != null)
            {
                // The seed is taken out of the world so it does not stay loose on the lot before
                // CreateAutoPlantFromSeed receives it.
                seed.RemoveFromWorld();
            }

            return seed;
        }
    }

    /// <summary>
    /// The remaining classes differ only in the key they return, except the omni plant and crystal
    /// variants, which also change the growth state or charge.
    /// </summary>
    public class SoilAutoPlantApple : SoilAutoPlant
    {
        const string kPlantableNameKey = "Apple";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantBellPepper : SoilAutoPlant
    {
        /// <summary>
        /// Keys may contain spaces, as in this one, and must still match the map entry exactly.
        /// </summary>
        const string kPlantableNameKey = "Bell Pepper";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantFlameFruit : SoilAutoPlant
    {
        const string kPlantableNameKey = "Flame Fruit";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGarlic : SoilAutoPlant
    {
        const string kPlantableNameKey = "Garlic";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGrapes : SoilAutoPlant
    {
        const string kPlantableNameKey = "Grapes";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantLettuce : SoilAutoPlant
    {
        const string kPlantableNameKey = "Lettuce";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantLifeFruit : SoilAutoPlant
    {
        /// <summary>
        /// The key is spelled Lifefruit, unlike the class name, and lookups use the key.
        /// </summary>
        const string kPlantableNameKey = "Lifefruit";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantLime : SoilAutoPlant
    {
        const string kPlantableNameKey = "Lime";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantOnion : SoilAutoPlant
    {
        const string kPlantableNameKey = "Onion";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantPotato : SoilAutoPlant
    {
        const string kPlantableNameKey = "Potato";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantTomato : SoilAutoPlant
    {
        const string kPlantableNameKey = "Tomato";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantWatermelon : SoilAutoPlant
    {
        const string kPlantableNameKey = "Watermelon";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantDeathFlower : SoilAutoPlant
    {
        const string kPlantableNameKey = "Death Flower";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantMoneyTree : SoilAutoPlant
    {
        /// <summary>
        /// Here the key names the seed itself rather than the plant.
        /// </summary>
        const string kPlantableNameKey = "Money Tree Seed";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    /// <summary>
    /// Planted like the others, but always starting in the mature state.
    /// </summary>
    public class SoilAutoPlantOmniPlant : SoilAutoPlant
    {
        const string kPlantableNameKey = "Omni Plant Seed";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }

        /// <summary>
        /// Replaces the coin flip, so this soil never starts in the harvest state.
        /// </summary>
        public override PlantGrowthState GetInitGrowthState()
        {
            return PlantGrowthState.Mature;
        }
    }

    public class SoilAutoPlantBanana : SoilAutoPlant
    {
        const string kPlantableNameKey = "Banana";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGrapesChar : SoilAutoPlant
    {
        /// <summary>
        /// The grape variants each use their own key, so each needs its own entry in one of the
        /// maps.
        /// </summary>
        const string kPlantableNameKey = "Grapes Char";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGrapesMer : SoilAutoPlant
    {
        const string kPlantableNameKey = "Grapes Mer";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGrapesBlanc : SoilAutoPlant
    {
        const string kPlantableNameKey = "Grapes Blanc";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGrapesBlue : SoilAutoPlant
    {
        const string kPlantableNameKey = "Grapes Blue";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGrapesCab : SoilAutoPlant
    {
        const string kPlantableNameKey = "Grapes Cab";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGrapesPin : SoilAutoPlant
    {
        const string kPlantableNameKey = "Grapes Pin";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantPomegranate : SoilAutoPlant
    {
        const string kPlantableNameKey = "Pomegranate";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantPlum : SoilAutoPlant
    {
        const string kPlantableNameKey = "Plum";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantPomelo : SoilAutoPlant
    {
        const string kPlantableNameKey = "Pomelo";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantCherries : SoilAutoPlant
    {
        const string kPlantableNameKey = "Cherries";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantTruffles : SoilAutoPlant
    {
        const string kPlantableNameKey = "Truffles";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantWhiteCaps : SoilAutoPlant
    {
        const string kPlantableNameKey = "White Caps";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantPorcinis : SoilAutoPlant
    {
        const string kPlantableNameKey = "Porcinis";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGlowOrbs : SoilAutoPlant
    {
        const string kPlantableNameKey = "Glow Orbs";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantSpotlightMushrooms : SoilAutoPlant
    {
        const string kPlantableNameKey = "Spotlight Mushrooms";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantRedToadstools : SoilAutoPlant
    {
        const string kPlantableNameKey = "Red Toadstools";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantMycenas : SoilAutoPlant
    {
        const string kPlantableNameKey = "Mycenas";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGhostChili : SoilAutoPlant
    {
        const string kPlantableNameKey = "Ghost Chili";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantMandrake : SoilAutoPlant
    {
        const string kPlantableNameKey = "Mandrake";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantRedValerian : SoilAutoPlant
    {
        const string kPlantableNameKey = "Red Valerian";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantWolfsbane : SoilAutoPlant
    {
        const string kPlantableNameKey = "Wolfsbane";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantPumpkin : SoilAutoPlant
    {
        const string kPlantableNameKey = "Pumpkin";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantKonaBean : SoilAutoPlant
    {
        /// <summary>
        /// Keys in this group have no spaces, so a spaced spelling would not be found.
        /// </summary>
        const string kPlantableNameKey = "KonaBean";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantBlackBean : SoilAutoPlant
    {
        const string kPlantableNameKey = "BlackBean";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantElderSwan : SoilAutoPlant
    {
        const string kPlantableNameKey = "ElderSwan";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantExpensiveBerry : SoilAutoPlant
    {
        const string kPlantableNameKey = "ExpensiveBerry";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantMauiBean : SoilAutoPlant
    {
        const string kPlantableNameKey = "MauiBean";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantCinnamon : SoilAutoPlant
    {
        const string kPlantableNameKey = "Cinnamon";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGinseng : SoilAutoPlant
    {
        const string kPlantableNameKey = "Ginseng";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantGreenleaf : SoilAutoPlant
    {
        const string kPlantableNameKey = "Greenleaf";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantLavender : SoilAutoPlant
    {
        const string kPlantableNameKey = "Lavender";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantSweetGrass : SoilAutoPlant
    {
        const string kPlantableNameKey = "SweetGrass";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantWonderpetal : SoilAutoPlant
    {
        const string kPlantableNameKey = "Wonderpetal";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantBumbleleaf : SoilAutoPlant
    {
        const string kPlantableNameKey = "Bumbleleaf";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantChamomile : SoilAutoPlant
    {
        const string kPlantableNameKey = "Chamomile";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantLicorice : SoilAutoPlant
    {
        const string kPlantableNameKey = "Licorice";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantBasil : SoilAutoPlant
    {
        const string kPlantableNameKey = "Basil";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantPeppermint : SoilAutoPlant
    {
        const string kPlantableNameKey = "Peppermint";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantBuzzberry : SoilAutoPlant
    {
        const string kPlantableNameKey = "Buzzberry";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }
    }

    public class SoilAutoPlantCrystalNeutral : SoilAutoPlant
    {
        /// <summary>
        /// The charge variants below inherit this key and all grow the same crystal flower,
        /// differing only in StartingCharge.
        /// </summary>
        const string kPlantableNameKey = "Crystal Flower";

        public override string GetPlantableNameKey()
        {
            return kPlantableNameKey;
        }

        /// <summary>
        /// The charge is applied after base creation, which is when the plant gets made. If no
        /// crystal plant is in the slot, for example in edit-in-game mode or when planting failed,
        /// the charge step is skipped.
        /// </summary>
        public override void OnCreation()
        {
            base.OnCreation();

            CrystalPlant crystalPlant = this.GetPlant() as CrystalPlant;
            if (crystalPlant != null)
            {
                crystalPlant.SetToFullCharge(this.StartingCharge);
            }
        }

        /// <summary>
        /// Charge used to fill the new plant. It is neutral here, and each subclass returns a
        /// different type.
        /// </summary>
        public virtual CrystalPlant.ChargeTypes StartingCharge
        {
            get
            {
                return CrystalPlant.ChargeTypes.Neutral;
            }
        }
    }

    /// <summary>
    /// Same flower and key as the neutral variant, fully charged with kindness.
    /// </summary>
    public class SoilAutoPlantCrystalKindness : SoilAutoPlantCrystalNeutral
    {
        public override CrystalPlant.ChargeTypes StartingCharge
        {
            get
            {
                return CrystalPlant.ChargeTypes.Kindness;
            }
        }
    }

    /// <summary>
    /// Fully charged with laughter instead of neutral.
    /// </summary>
    public class SoilAutoPlantCrystalLaughter : SoilAutoPlantCrystalNeutral
    {
        public override CrystalPlant.ChargeTypes StartingCharge
        {
            get
            {
                return CrystalPlant.ChargeTypes.Laughter;
            }
        }
    }

    /// <summary>
    /// Fully charged with love instead of neutral.
    /// </summary>
    public class SoilAutoPlantCrystalLove : SoilAutoPlantCrystalNeutral
    {
        public override CrystalPlant.ChargeTypes StartingCharge
        {
            get
            {
                return CrystalPlant.ChargeTypes.Love;
            }
        }
    }

    /// <summary>
    /// Fully charged with rage instead of neutral.
    /// </summary>
    public class SoilAutoPlantCrystalRage : SoilAutoPlantCrystalNeutral
    {
        public override CrystalPlant.ChargeTypes StartingCharge
        {
            get
            {
                return CrystalPlant.ChargeTypes.Rage;
            }
        }
    }
}
