using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The grocery store, where the grocery clerks work and sims shop.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts. Its stock is the ingredients their
    /// data lets a store sell, and the "Grocery" table of the shopping data.
    /// </summary>
    public class Grocery : RecipeShoppingRabbitHole, IGrocery, IShoppingStoreSetsQuality
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        [Tunable]
        private static ShoppingRabbitHole.Tuning kShoppingTuning = new ShoppingRabbitHole.Tuning();

        private static Dictionary<string, List<StoreItem>> sItemDictionary;

        private static Dictionary<IngredientData, StoreItem> sRecipeIngredientMap = new Dictionary<IngredientData, StoreItem>();

        public Grocery()
            : base(RabbitHoleType.Grocery)
        {
        }

        public override RabbitHoleTuningClass RabbitHoleTuning
        {
            get { return kRabbitHoleTuning; }
        }

        public override ShoppingRabbitHole.Tuning TuningShopping
        {
            get { return kShoppingTuning; }
        }

        public override string DataTableName
        {
            get { return "Grocery"; }
        }

        public override string StoreName
        {
            get { return "Grocery"; }
        }

        public override Dictionary<string, List<StoreItem>> ItemDictionary
        {
            get
            {
                if (sItemDictionary == null)
                {
                    sItemDictionary = new Dictionary<string, List<StoreItem>>();
                    // Each ingredient a store may sell, on its data's tab at its price; recipes buy it through
                    // RecipeIngredientMap. The table's rows and the "All" tab are added after.
                    foreach (IngredientData data in IngredientData.IngredientDataList)
                    {
                        if (data.CanBuyFromStore && !data.IsAbstract)
                        {
                            StoreItem item = new StoreItem(data.Name, data.Price, data, data.GetThumbnailKey(), data.Key, new CreateObjectCallback(CreateIngredient), new ProcessObjectCallback(ShoppingRabbitHole.ProcessObject), null);
                            List<StoreItem> tab;
                            if (!sItemDictionary.TryGetValue(data.UiTab, out tab))
                            {
                                tab = new List<StoreItem>();
                                sItemDictionary.Add(data.UiTab, tab);
                            }
                            tab.Add(item);
                            sRecipeIngredientMap[data] = item;
                        }
                    }
                    CreateItemDictionary(DataTableName, sItemDictionary);
                }
                return sItemDictionary;
            }
        }

        private static ObjectGuid CreateIngredient(object customData, ref Simulator.ObjectInitParameters initData, Quality quality)
        {
            return Ingredient.CreateID((IngredientData)customData, quality, ref initData);
        }

        public override Dictionary<IngredientData, StoreItem> RecipeIngredientMap
        {
            get { return sRecipeIngredientMap; }
        }

        public override InteractionDefinition GetShoppingInteraction()
        {
            return ShopInRabbitHole.Singleton;
        }

        public override bool SimHasItemsToSell(Sim customer)
        {
            return CreateSellableObjectsList(customer).Count > 0;
        }

        // The grocery takes the ingredients the customer carries, at their value.
        public override List<ISellableUIItem> CreateSellableObjectsList(Sim customer)
        {
            List<ISellableUIItem> sellable = new List<ISellableUIItem>();
            foreach (Ingredient ingredient in customer.Inventory.FindAll<Ingredient>())
            {
                sellable.Add(new SellableUIItem(ingredient, ingredient.ObjectId.ToString(), ingredient.Value));
            }
            return sellable;
        }

        public Quality QualityOfIngredients
        {
            get { return Recipe.kFridgeQualityOfIngredientsPurchased; }
        }

        public override void OnStartupShoppingRabbitHole()
        {
            AddCareerLocations(OccupationNames.PTGroceryStoreClerk);
        }
    }
}
