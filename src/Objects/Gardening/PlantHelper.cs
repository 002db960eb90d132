/*
 * Static helpers for seeds and plants: localized names for seeds, rarities and growth states,
 * random creation of seed or harvested objects from ingredient and non-ingredient seed pools,
 * lookups of seed status, player knowledge, plant definition and quality, a rule for whether a
 * lot's plants grow on their own, and a stacking test for two plantable objects. Most lookups read
 * the object's PlantableComponent and fall back to a default when it is absent: Common rarity,
 * Exposed knowledge, Neutral quality or a null definition. The random creators funnel into one
 * list-based overload, which the single-object wrappers call with a count of one. HarvestEvent
 * attaches the harvested object to a harvest event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Gardening
{
    public abstract class PlantHelper
    {
        /// <summary>
        /// Three-way answer from ShouldStack: ReturnTrue and ReturnFalse settle the question, while
        /// TestMore leaves the decision to the caller's own comparison.
        /// </summary>
        public enum ShouldStackResult { ReturnTrue, ReturnFalse, TestMore };
        #region Member Data

        // all plantable objects
        public const string kSeedModelName = "seed";
        #endregion

        #region Plantable / Harvestable Functions

        /// <summary>
        /// Prefix for every string this class localizes; LocalizeString joins it to the entry name
        /// with a colon, so "UnknownPlant" becomes
        /// "Gameplay/Objects/Gardening/PlantHelper:UnknownPlant".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Objects/Gardening/PlantHelper";
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Returns an empty string for null or for anything IsSeed rejects. For a seed, the real
        /// SeedName is shown only when a PlantDefinition exists and the player's knowledge is
        /// Exposed; otherwise one of the rarity-based unknown-seed strings is used, with Common
        /// when the definition is missing.
        /// </summary>
        public static string GetSeedName(GameObject seed)
        {
            if (seed != null && IsSeed(seed))
            {
                PlantableComponent plantableComponent = seed.Plantable;
                PlantDefinition def = (plantableComponent != null) ? plantableComponent.PlantDef : null;

                // If the player knows about this plant, display the seed name
                if (def != null && (GetPlayerKnowledgeOfPlantableObject(seed) == PlayerDisclosure.Exposed))
                {
                    return def.SeedName;
                }
                else
                {
                    // otherwise, display a generic "unknown seed of ..." based on the rarity
                    PlantRarity plantRarity = (def != null) ? def.Rarity : PlantRarity.Common;
                    return GetUnknownSeedLocalizedString(plantRarity);
                }
            }
            else
            {
                return "";
            }
        }

        // If player knowledge is concealed, there are only four names for unknown seeds,
        // based on the rarity.  Return the appropriate name.
        private static string GetUnknownSeedLocalizedString(PlantRarity rarity)
        {
            // The four named rarities each map to their own entry; any other value falls back to
            // the generic UnknownSeed entry rather than to an unlocalized marker.
            switch (rarity)
            {
                case PlantRarity.Common:
                    return LocalizeString("UnknownSeedCommon");
                case PlantRarity.Uncommon:
                    return LocalizeString("UnknownSeedUncommon");
                case PlantRarity.Rare:
                    return LocalizeString("UnknownSeedRare");
                case PlantRarity.Special:
                    return LocalizeString("UnknownSeedSpecial");
                default:
                    return LocalizeString("UnknownSeed");
            }
        }

        public static string GetUnknownPlantLocalizedString()
        {
            return LocalizeString("UnknownPlant");
        }

        /// <summary>
        /// An unmatched rarity here falls through the switch and yields a fixed unlocalized marker
        /// string instead of a localized fallback.
        /// </summary>
        public static string GetPlantRarityLocalizedString(PlantRarity rarity)
        {
            switch (rarity)
            {
                case PlantRarity.Common:
                    return LocalizeString("PlantRarityCommon");
                case PlantRarity.Uncommon:
                    return LocalizeString("PlantRarityUncommon");
                case PlantRarity.Rare:
                    return LocalizeString("PlantRarityRare");
                case PlantRarity.Special:
                    return LocalizeString("PlantRaritySpecial");
            }
            return "**** Unlocalized Plant Rarity ****";
        }

        public static string GetPlantGrowthStateLocalizedString(PlantGrowthState growthState)
        {
            switch (growthState)
            {
                case PlantGrowthState.Planted:
                    return LocalizeString("PlantGrowthStatePlanted");
                case PlantGrowthState.Mycelium:
                    return LocalizeString("PlantGrowthStateMycelium");
                case PlantGrowthState.Sprout:
                    return LocalizeString("PlantGrowthStateSprout");
                case PlantGrowthState.Growing:
                    return LocalizeString("PlantGrowthStateGrowing");
                case PlantGrowthState.Mature:
                    return LocalizeString("PlantGrowthStateMature");
                case PlantGrowthState.Harvest:
                    return LocalizeString("PlantGrowthStateHarvest");
            }
            return "**** Unlocalized Plant Growth State ****";
        }

        /// <summary>
        /// Asks for one non-mushroom plantable of the given rarity and returns null when the draw
        /// produced nothing, which happens when no seeds have that rarity, no ingredient passes the
        /// filters, or creation fails.
        /// </summary>
        public static IGameObject CreateRandomPlantable(PlantRarity rarity, Quality quality,
                                            bool isSeed, PlayerDisclosure playerKnowledgeOfPlantableType)
        {

            List<IGameObject> plantables = PlantHelper.CreateRandomPlantables(rarity, quality, isSeed, false,
                                                    playerKnowledgeOfPlantableType, 1);
            if (plantables.Count > 0)
                return plantables[0];
            else
                return null;
        }

        /// <summary>
        /// Same as the overload above but lets the caller ask for a mushroom; the flag filters only
        /// ingredient seeds, as the list-based overload shows.
        /// </summary>
        public static IGameObject CreateRandomPlantable(PlantRarity rarity, Quality quality,
                                                   bool isSeed, bool isMushroom, PlayerDisclosure playerKnowledgeOfPlantableType)
        {

            List<IGameObject> plantables = PlantHelper.CreateRandomPlantables(rarity, quality, isSeed, isMushroom,
                                                    playerKnowledgeOfPlantableType, 1);
            if (plantables.Count > 0)
                return plantables[0];
            else
                return null;
        }

        /// <summary>
        /// Both seed pools are restricted to the given rarity before drawing, so every draw comes
        /// from that rarity.
        /// </summary>
        public static List<IGameObject> CreateRandomPlantables(PlantRarity rarity, Quality quality,
            bool isSeed, bool wantMushroom, PlayerDisclosure playerKnowledgeOfPlantableType, int numberToCreate)
        {

            List<IngredientData> ingredientSeeds = IngredientData.GetSeeds(rarity);
            List<PlantableNonIngredientData> objectSeeds = PlantableNonIngredientData.GetSeeds(rarity);
            return CreateRandomPlantables(ingredientSeeds, objectSeeds, quality,
                                  isSeed, wantMushroom, playerKnowledgeOfPlantableType, numberToCreate);
        }

        /// <summary>
        /// Draws from every seed regardless of rarity; numberToCreate defaults to 1, yet the result
        /// is still a list that may be shorter than asked or empty.
        /// </summary>
        public static List<IGameObject> CreateRandomPlantableOfQuality(Quality quality,
                                    bool isSeed, bool wantMushroom, PlayerDisclosure playerKnowledgeOfPlantableType, int numberToCreate = 1)
        {
            List<IngredientData> ingredientSeeds = IngredientData.GetSeeds();
            List<PlantableNonIngredientData> objectSeeds = PlantableNonIngredientData.GetSeeds();
            return CreateRandomPlantables(ingredientSeeds, objectSeeds, quality,
                                  isSeed, wantMushroom, playerKnowledgeOfPlantableType, numberToCreate);

        }

        /// <summary>
        /// Makes numberToCreate independent draws, with repeats allowed, treating both lists as one
        /// combined index range with ingredient seeds first. A draw adds nothing when no ingredient
        /// passes the filters or creation fails, so the list can come back shorter than requested,
        /// and it is empty when both pools are empty.
        /// </summary>
        public static List<IGameObject> CreateRandomPlantables(List<IngredientData> ingredientSeeds,
                                 List<PlantableNonIngredientData> objectSeeds, Quality quality,
                                 bool isSeed, bool wantMushroom, PlayerDisclosure playerKnowledgeOfPlantableType, int numberToCreate)
        {

            List<IGameObject> plantables = new List<IGameObject>();

            int numIngredientSeeds = ingredientSeeds.Count;
            int numTotalSeeds = numIngredientSeeds + objectSeeds.Count;

            // Skipping the loop when both lists are empty also avoids asking RandomUtil for a
            // range that ends at -1.
            if (numTotalSeeds > 0)
            {
                for (int i = 0; i < numberToCreate; ++i)
                {
                    // choose the seed: first get a random number from the range of all seeds (Ingeredient + NonIngredient)
                    int seedIndex = RandomUtil.GetInt(0, numTotalSeeds - 1);

                    // use the dividend to get the correct set of seeds, or set (below) it to the proper range for accessing the non-ingredient array
                    if (seedIndex < numIngredientSeeds)
                    {
                        // Some ingredient may require a condition to be created, such as spawning only at night.
                        // Mushrooms are currently the only ingredient to check conditions.
                        bool passedConditionalCheck = false;
                        // Bounds the search to one pass over the ingredient list: each rejected
                        // entry moves seedIndex on by one, the modulo below wraps it back to the
                        // start of the ingredient list so it never reaches the non-ingredient
                        // seeds, and the loop stops after numIngredientSeeds tries. With three
                        // ingredient seeds, a draw of 1 and wantMushroom false where entry 1 is a
                        // mushroom, the loop tests entries 1, 2 and then 0.
                        int checksLeft = numIngredientSeeds;
                        IngredientData seedData = null;

                        while (!passedConditionalCheck && checksLeft-- > 0)
                        {
                            seedData = ingredientSeeds[seedIndex % numIngredientSeeds];
                            passedConditionalCheck = true;

                            // make sure the ingredient type is what the caller wants

                            if ((wantMushroom && !seedData.IsMushrooms) ||
                                (!wantMushroom && seedData.IsMushrooms))
                            {
                                passedConditionalCheck = false;
                            }

                            // ONLY check mushrooms for conditional spawns
                            if (seedData.IsMushrooms)
                            {
                                // Mushrooms flagged for night spawning are rejected whenever
                                // SimClock reports that it is not night time.
                                if (seedData.SpawnAtNightOnly && !SimClock.IsNightTime())
                                {
                                    passedConditionalCheck = false;
                                }

                                // A mushroom tied to the "full" lunar cycle passes only when
                                // World.GetLunarPhase returns 0; other SpawnInLunarCycle values
                                // add no lunar condition here.
                                if (seedData.SpawnInLunarCycle != "" &&
                                    seedData.SpawnInLunarCycle == "full" &&
                                    World.GetLunarPhase() != 0)
                                {
                                    passedConditionalCheck = false;
                                }
                            }

                            // Try the next one in the list.
                            ++seedIndex;
                        }

                        // seedData is the last entry tried and is used only if it passed; a search
                        // that ran out of tries leaves the flag false, so this draw adds nothing.
                        if (passedConditionalCheck)
                        {
                            Ingredient ingredient = Ingredient.Create(seedData, quality, isSeed, seedData.IsMushrooms,
                                                                            playerKnowledgeOfPlantableType);
                            if (ingredient != null)
                            {
                                plantables.Add(ingredient);
                            }
                        }
                    }
                    else
                    {
                        // Shifts the combined index into the non-ingredient list; with 3
                        // ingredient and 2 object seeds, a draw of 3 becomes objectSeeds[0] and a
                        // draw of 4 becomes objectSeeds[1]. Non-ingredient seeds get no mushroom
                        // or spawn-condition filtering.
                        seedIndex -= numIngredientSeeds;
                        PlantableNonIngredientData objectData = objectSeeds[seedIndex];
                        IGameObject nonIngredient = PlantableNonIngredient.Create(objectData, quality,
                                                                           isSeed, playerKnowledgeOfPlantableType);

                        // Results that are null or a FailureObject are dropped, so only created
                        // objects reach the returned list.
                        if (nonIngredient != null && !(nonIngredient is FailureObject))
                        {
                            plantables.Add(nonIngredient);
                        }
                    }
                }
            }
            return plantables;
        }

        /// <summary>
        /// Creates one seed of every ingredient and non-ingredient seed type from the unlimited
        /// lists, at Neutral quality and with Exposed knowledge, applying none of the random-draw
        /// filters.
        /// </summary>
        public static List<IGameObject> DEBUG_CreateAllSeeds()
        {
            List<IGameObject> plantables = new List<IGameObject>();

            Quality quality = Quality.Neutral;
            bool isSeed = true;
            PlayerDisclosure playerKnowledgeOfPlantableType = PlayerDisclosure.Exposed;

            {
                // do all ingredients
                List<IngredientData> ingredientSeeds = IngredientData.GetAllSeedsUnlimited();

                foreach (IngredientData data in ingredientSeeds)
                {
                    Ingredient ingredient = Ingredient.Create(data, quality, isSeed, data.IsMushrooms,
                                                          playerKnowledgeOfPlantableType);
                    if (ingredient != null)
                    {
                        plantables.Add(ingredient);
                    }
                }
                // now do the non-ingredients
                List<PlantableNonIngredientData> objectSeeds = PlantableNonIngredientData.GetSeedsUnlimited();

                foreach (PlantableNonIngredientData objectData in objectSeeds)
                {
                    IGameObject nonIngredient = PlantableNonIngredient.Create(objectData, quality,
                                                                           isSeed, playerKnowledgeOfPlantableType);

                    if (nonIngredient != null && !(nonIngredient is FailureObject))
                    {
                        plantables.Add(nonIngredient);
                    }
                }
            }
            
            return plantables;
        }


        // returns true if plantableObject is a seed
        public static bool IsSeed(IGameObject plantableObject)
        {
            PlantRarity dummyRarity;
            return IsSeed(plantableObject, out dummyRarity);
        }

        // returns true if plantableObject is a seed, and sets the rarity
        public static bool IsSeed(IGameObject plantableObject, out PlantRarity rarity)
        {
            // rarity starts as Common, so non-seeds and seeds without a PlantDefinition both
            // report Common through the out parameter.
            rarity = PlantRarity.Common;

            if (plantableObject != null)
            {
                PlantableComponent plantableComponent = plantableObject.Plantable;
                if (plantableComponent != null)
                {
                    // Only the component's IsSeed flag decides the answer; a missing
                    // PlantDefinition still counts as a seed, just with Common rarity.
                    if (plantableComponent.IsSeed)
                    {
                        PlantDefinition def = plantableComponent.PlantDef;
                        if (def != null)
                        {
                            rarity = def.Rarity;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        public static PlayerDisclosure GetPlayerKnowledgeOfPlantableObject(IGameObject plantableObject)
        {
            // Null objects and objects without a PlantableComponent report Exposed, so ShouldStack
            // compares them as known.
            PlayerDisclosure playerKnowledge = PlayerDisclosure.Exposed;
            if (plantableObject != null)
            {
                PlantableComponent plantableComponent = plantableObject.Plantable;
                if (plantableComponent != null)
                {
                    playerKnowledge = plantableComponent.PlayerKnowledgeOfPlantableType;
                }
            }
            return playerKnowledge;
        }

        // returns null if not plantable
        public static PlantDefinition GetPlantDefinition(IGameObject plantableObject)
        {
            if (plantableObject == null)
                return null;

            PlantableComponent plantableComponent = plantableObject.Plantable;
            if (plantableComponent == null)
                return null;

            return plantableComponent.PlantDef;
        }

        // Get the quality of a Plantable or IHarvestable Object
        // returns Quality.Neutral is not one of those
        public static Quality GetQualityOfObject(GameObject obj)
        {
            // Checks run in order: IHarvestable first, then fishing bait, and only then the
            // PlantableComponent's QualityLevel converted through Plant.GetQuality; an object that
            // matches none of these keeps Quality.Neutral.
            Quality quality = Quality.Neutral;

            if (obj is IHarvestable)
            {
                quality = (obj as IHarvestable).GetQuality();
            }
            else if (obj is Fishing.IFishBait)
            {
                quality = (obj as Fishing.IFishBait).GetQuality();
            }
            else
            {
                PlantableComponent plantableComponent = obj.Plantable;
                if (plantableComponent != null)
                {
                    quality = Plant.GetQuality(plantableComponent.QualityLevel);
                }
            }

            return quality;
        }

        /// <summary>
        /// Returns false only for the active household's own lot or a residential lot it holds
        /// through its RealEstateManager; a null lot, no active household, or any other lot returns
        /// true.
        /// </summary>
        public static bool IsLotAutoPlantGrow(Lot lot)
        {
            if (lot == null)
                return true;

            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold == null)
                return true;

            if ((lot.Household == activeHousehold) ||
                (lot.IsResidentialLot &&
                 (activeHousehold.RealEstateManager.FindProperty(lot) != null)))
            {
                // This is the active player's lot
                return false;
            }

            // Could be another player's lot or any one else
            return true;
        }

        /// <summary>
        /// Seed status and player knowledge must both match, or the objects never stack. Concealed
        /// seeds are named by rarity alone, so two of them stack exactly when their rarities match;
        /// every other pairing returns TestMore. For example, two concealed Rare seeds give
        /// ReturnTrue, a concealed Rare and a concealed Common seed give ReturnFalse, and two
        /// exposed seeds give TestMore.
        /// </summary>
        public static ShouldStackResult ShouldStack(IGameObject obj1, IGameObject obj2)
        {

            PlantRarity dummyRarity1;
            PlantRarity dummyRarity2;
            bool isSeed1 = IsSeed(obj1, out dummyRarity1);
            bool isSeed2 = IsSeed(obj2, out dummyRarity2);

            // if this returns true, the object MIGHT stack, don't exit
            // if this returns false, the object should never stack, exit now
            if (isSeed1 != isSeed2)
            {
                return ShouldStackResult.ReturnFalse;
            }

            PlayerDisclosure knowledge1 = GetPlayerKnowledgeOfPlantableObject(obj1);
            PlayerDisclosure knowledge2 = GetPlayerKnowledgeOfPlantableObject(obj2);

            if (knowledge1 != knowledge2)
            {
                return ShouldStackResult.ReturnFalse;
            }
            else
            {
                // By this point knowledge2 equals knowledge1 and isSeed2 equals isSeed1, so
                // testing only the first object is enough.
                if (isSeed1 && knowledge1 == PlayerDisclosure.Concealed)
                {
                    if (dummyRarity1 != dummyRarity2)
                    {
                        return ShouldStackResult.ReturnFalse;
                    }
                    else
                    {
                        return ShouldStackResult.ReturnTrue;
                    }
                }
                else
                {
                    return ShouldStackResult.TestMore;
                }
            }
        }

        #endregion

    }

    /// <summary>
    /// Event that passes the plant to the base Event and also records the harvested object, which
    /// is exposed through Harvestable.
    /// </summary>
    public class HarvestEvent : global::Sims3.Gameplay.EventSystem.Event
    {
        private GameObject mHarvestable;

        protected HarvestEvent(){}

        public HarvestEvent(EventTypeId id, Sim actor, HarvestPlant plant, GameObject harvestable)
            : base(id, actor, plant)
        {
            mHarvestable = harvestable;
        }

        public GameObject Harvestable
        {
            get { return mHarvestable; }
        }
        /// <summary>
        /// Appends a Harvestable line after the base event's details; a null builder makes the
        /// method do nothing.
        /// </summary>
        protected override void ToDetailedStringInternal(StringBuilder builder)
        {
            if (builder != null)
            {
                base.ToDetailedStringInternal(builder);

                builder.AppendLine(string.Format("Harvestable: {0}", mHarvestable.ToString()));
            }
        }
    }
}
