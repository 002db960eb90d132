/*
 * A general book that can be delivered by mailbox, whose data comes from
 * BookData.BookGeneralDataList, keyed by mBookId on load, or is supplied when the book is created
 * out of the world. Creation either initializes the book at once (CreateOutOfWorld) or returns
 * only an id and leaves initialization and removal from the world to ProcessCallback.
 */
using Sims3.UI;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Actors;
namespace Sims3.Gameplay.Objects

{
    public class BookGeneral : BookPlacableInMailbox, IOmniPlantFeedable, INonPurgeableFromNPCInventory
    {
        public BookGeneral()
        {
        }

        /// <summary>
        /// Data is restored before base.OnLoad runs; with no id or no matching entry, Data is left
        /// unchanged.
        /// </summary>
        public override void OnLoad()
        {
            BookGeneralData data;
            if ((null != mBookId) && BookData.BookGeneralDataList.TryGetValue(mBookId, out data))
            {
                Data = data;
            }
            base.OnLoad();
        }

        public static BookGeneral CreateOutOfWorld(BookGeneralData data)
        {
            Simulator.ObjectInitParameters parameters = new Simulator.ObjectInitParameters();
            BookGeneral book = GlobalFunctions.CreateObjectOutOfWorld("BookGeneral", null, parameters) as BookGeneral;
            book.InitBookCommon(data);
            return book;
        }

        /// <summary>
        /// The book is not initialized here; the method returns InvalidObjectGuid when creation
        /// fails.
        /// </summary>
        public static ObjectGuid CreateOutOfWorldID(BookGeneralData data, ref Simulator.ObjectInitParameters initData)
        {
            IGameObject book = GlobalFunctions.CreateObjectOutOfWorld("BookGeneral", null, initData);
            if (null == book)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            return book.ObjectId;
        }

        public static void ProcessCallback(BookGeneralData data, BookGeneral book)
        {
            book.InitBookCommon(data);
            book.RemoveFromWorld();
        }

        /// <summary>
        /// Returns null when Data is not general book data; otherwise returns a new out-of-world
        /// book with the same data.
        /// </summary>
        public override IGameObject Copy(bool movingOut)
        {
            BookGeneral copy = null;
            BookGeneralData data = Data as BookGeneralData;
            if (data != null)
            {
                copy = CreateOutOfWorld(data);
            }
            return copy;
        }

        public virtual bool IsFeedable()
        {
            return true;
        }

        public virtual IGameObject CloneForOmniPlant()
        {
            return Clone();
        }
    }
}
