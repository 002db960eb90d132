using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.RabbitHoles
{
    /// <summary>
    /// The bookstore, where the bookstore clerks work and sims shop.
    /// A rabbit hole the engine creates with its parameterless constructor; at start-up it
    /// offers a career location for each career it hosts. Its stock is the general and skill
    /// books of the book data a store may sell in this world, on the tabs "Books" and
    /// "SkillBooks"; the "Bookstore" table of the shopping data gives the "All" tab.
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
                    AddBookItems(sItemDictionary);
                    CreateItemDictionary(DataTableName, sItemDictionary);
                }
                return sItemDictionary;
            }
        }

        // The books a store may sell: not NotInBookStore and valid for the world as the bookshelf tests it,
        // priced at their value, created and set up from their data as the books' own out-of-world creation does.
        private static void AddBookItems(Dictionary<string, List<StoreItem>> itemDictionary)
        {
            WorldType currentWorldType = GameUtils.GetCurrentWorldType();
            WorldName currentWorldName = GameUtils.GetCurrentWorld();
            List<StoreItem> generalBooks = new List<StoreItem>();
            foreach (BookGeneralData data in BookData.BookGeneralDataList.Values)
            {
                if (!data.NotInBookStore && Bookshelf.IsBookValidForWorld(data, currentWorldType, currentWorldName))
                {
                    generalBooks.Add(new BookGeneralStoreItem(data.Title, data.Value, data, GetBookThumbnail(data), data.GenerateUIStoreItemID(), CreateBookGeneral, ProcessBookGeneral, data.AllowedWorlds, data.AllowedWorldTypes, data.Author, data.Title, data.Length, data.GenreLocalizedString));
                }
            }
            List<StoreItem> skillBooks = new List<StoreItem>();
            foreach (BookSkillData data in BookData.BookSkillDataList.Values)
            {
                if (!data.NotInBookStore && Bookshelf.IsBookValidForWorld(data, currentWorldType, currentWorldName))
                {
                    skillBooks.Add(new SkillBookStoreItem(data.Title, data.Value, data, GetBookThumbnail(data), data.GenerateUIStoreItemID(), CreateBookSkill, ProcessBookSkill, data.AllowedWorlds, data.AllowedWorldTypes, data.Author, data.Title, data.Length, data.MinSkill, data.MaxSkill, SkillManager.GetStaticSkill(data.SkillGuid).IconKey));
                }
            }
            itemDictionary.Add("Books", generalBooks);
            itemDictionary.Add("SkillBooks", skillBooks);
        }

        private static ThumbnailKey GetBookThumbnail(BookData data)
        {
            return new ThumbnailKey(new ResourceKey(ResourceUtils.XorFoldHashString32("book_standard"), 23466547u, 1u), ThumbnailSize.Medium, ResourceUtils.HashString32(data.GeometryState), ResourceUtils.HashString32(data.MaterialState));
        }

        private static ObjectGuid CreateBookGeneral(object customData, ref Simulator.ObjectInitParameters initData, Quality quality)
        {
            return BookGeneral.CreateOutOfWorldID(customData as BookGeneralData, ref initData);
        }

        private static void ProcessBookGeneral(object customData, IGameObject item)
        {
            BookGeneral.ProcessCallback(customData as BookGeneralData, item as BookGeneral);
        }

        private static ObjectGuid CreateBookSkill(object customData, ref Simulator.ObjectInitParameters initData, Quality quality)
        {
            return BookSkill.CreateOutOfWorldID(customData as BookSkillData, ref initData);
        }

        private static void ProcessBookSkill(object customData, IGameObject item)
        {
            BookSkill.ProcessCallback(customData as BookSkillData, item as BookSkill);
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
