using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The bookstore, where the bookstore clerks work and sims shop.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts. Its stock is the "Bookstore" table
    /// of the shopping data.
    /// </summary>
    public class Bookstore : ShoppingRabbitHole, IBookstore
    {
        [Tunable]
        private static RabbitHoleTuningClass kRabbitHoleTuning = new RabbitHoleTuningClass();

        [Tunable]
        private static ShoppingRabbitHole.Tuning kShoppingTuning = new ShoppingRabbitHole.Tuning();

        private static Dictionary<string, List<StoreItem>> sItemDictionary;

        public Bookstore()
            : base(RabbitHoleType.Bookstore)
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
            get { return "Bookstore"; }
        }

        public override string StoreName
        {
            get { return "Bookstore"; }
        }

        public override Dictionary<string, List<StoreItem>> ItemDictionary
        {
            get
            {
                if (sItemDictionary == null)
                {
                    sItemDictionary = new Dictionary<string, List<StoreItem>>();
                    CreateItemDictionary(DataTableName, sItemDictionary);
                }
                return sItemDictionary;
            }
        }

        public override InteractionDefinition GetShoppingInteraction()
        {
            return ShopInRabbitHole.Singleton;
        }

        public override InteractionDefinition GetObjectSpecificShoppingInteractionDefinition()
        {
            return ShopInRabbitHole.Singleton;
        }

        public override bool SimHasItemsToSell(Sim customer)
        {
            return CreateSellableObjectsList(customer).Count > 0;
        }

        // The bookstore takes the books the customer carries, at their value.
        public override List<ISellableUIItem> CreateSellableObjectsList(Sim customer)
        {
            List<ISellableUIItem> sellable = new List<ISellableUIItem>();
            foreach (Book book in customer.Inventory.FindAll<Book>())
            {
                sellable.Add(new SellableUIItem(book, book.ObjectId.ToString(), book.Value));
            }
            return sellable;
        }

        public override void OnStartupShoppingRabbitHole()
        {
            AddCareerLocations(OccupationNames.PTBookstoreClerk);
        }
    }
}
