/*
 * Models an abstract bookshelf object that stores books in an inventory component, fills that
 * inventory once with a lot-dependent set of books, and switches its geometry state to reflect how
 * full it is. Reading goes through Read_GetBook, which takes a book out of the inventory, plays
 * the shelf animation and chains a read-from-hand interaction, putting the book back if that chain
 * cannot start. mHasAddedBooks and mGiveBooksBack carry state across OnStartup,
 * OnHandToolPlacement, import/export and Dispose: the first keeps the filling to one pass, and the
 * second decides whether books are returned to the household on removal. Inventory changes are
 * also forwarded to an optional tomb object component, and dusting Sims queue through Line.
 * ReadTooltipClass is a small holder that localizes a cannot-read tooltip for a Sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Subclasses must supply BookshelfTuning, which sets how many books are seeded and the item
    /// counts at which the geometry changes.
    /// </summary>
    public abstract class Bookshelf : GameObject, ICanHasTombObjectComponent, ICanBeDusted
    { 
        /// <summary>
        /// Each value is paired with a geometry state name set on the model: Base with "Base", Half
        /// with "HalfFull" and Full with "Full".
        /// </summary>
        public enum VisualState
        {
            Base,
            Half,
            Full
        }

        /// <summary>
        /// Caches the geometry state last set so that UpdateVisualState only calls SetGeometryState
        /// when the state actually changes.
        /// </summary>
        public VisualState BookshelfGeoState;

        public BookData.BookGenres LibraryGenre;

        public enum CommunityLotBookType
        {
            General,
            Skill,
            Kids,
            Comics,
            // A shelf on a community lot that also takes the books Sims write.
            Random
        }

        /// <summary>
        /// Read only when the shelf sits on a community lot; Skill, Kids and Comics pick fixed book
        /// sets, and every other value falls to the random general-book case in AddBooksIfNeeded.
        /// </summary>
        public CommunityLotBookType CommunityLotBooks;

        /// <summary>
        /// Instance values returned through BookshelfTuning; StateChangeHalf and StateChangeFull
        /// are item counts compared against the inventory size, not percentages.
        /// </summary>
        public class Tuning
        {
            public int NumStartingBooks = 3;
            public int StartBookMaxValue = 100;
            public int StateChangeHalf = 5;
            public int StateChangeFull = 10;
            public int MinGeneralBooksForLibraryBookShelves = 3;
            public int MaxGeneralBooksForLibraryBookShelves = 10;
        }

        [Tunable, TunableComment("Range: Positive integers.  Description:  Maximum number of Sims that can wait in line.")]
        private static int kMaximumNumberOfSimsInLine = 3;
        [Tunable, TunableComment("Range: Positive floats.  Description: Amount of Sim minutes a Sim will wait in line before timing out and exiting.")]
        public static float kTimeToWaitInLine = 15f;
        public override SimQueue SimLine
        {
            get { return this.Line; }
        }
        /// <summary>
        /// The queue capacity is read from the static tunable when each shelf is constructed, so a
        /// later change to kMaximumNumberOfSimsInLine only affects shelves created afterwards.
        /// </summary>
        public SimQueue Line = new SimQueue(SimQueue.WaitLocation.HangAroundNearObject, kMaximumNumberOfSimsInLine);

        /// <summary>
        /// When true, Dispose in build/buy mode moves the shelf's books into the selected
        /// household's family inventory instead of destroying them; it is set on world-file
        /// creation, in InitialDepreciation and from saved content.
        /// </summary>
        private bool mGiveBooksBack = false;

        /// <summary>
        /// Starts true so a shelf never fills itself unless OnStartup clears it after adding a
        /// fresh inventory component.
        /// </summary>
        private bool mHasAddedBooks = true;
        /// <summary>
        /// Property key under which mGiveBooksBack is written in ExportContent and read in
        /// ImportContent; both calls must use the same key.
        /// </summary>
        private uint kGiveBooksBack = 0x08105F4E;

        /// <summary>
        /// Shared by all bookshelves, so removing several shelves in quick succession shows only
        /// one items-moved notification.
        /// </summary>
        private static DateAndTime sTimeOfLastBookShelfTNS;

        public Bookshelf()
        { }

        public override void OnCreation()
        {
            base.OnCreation();
            if (Gameflow.sGameLoadedFromWorldFile)
            {
                // Books on shelves that come with a loaded world go back to the household if the
                // shelf is later removed in build/buy mode.
                this.mGiveBooksBack = true;
            }
            SetGeoStates();
        }

        public override void OnStartup()
        {
            // Only a shelf that actually gains its inventory component here is marked as still
            // needing its starting books.
            if (AddComponent<InventoryComponent>())
            {
                this.mHasAddedBooks = false;
            }

            // A lot id of ulong.MaxValue is skipped, so a shelf with that id is filled later by
            // OnHandToolPlacement or ImportContent instead.
            if (LotCurrent.LotId != ulong.MaxValue)
            {
                AddBooksIfNeeded();
            }

            // The callback is attached on every startup, even when no tomb component exists yet,
            // because the handler checks for the component at each event.
            this.Inventory.EventCallback += new InventoryEventCallback(TombObjectInventoryEventCallback);

            AddInteraction(Bookshelf_Read.Singleton);
            AddInteraction(Bookshelf_ReadSomething.Singleton);
            AddInteraction(Bookshelf_OpenInventory.Singleton);
            AddInteraction(Bookshelf_Browse.Singleton);
            AddInteraction(Bookshelf_ReadToToddler.Singleton);
            AddInteraction(Bookshelf_AddFamilyInventoryBooks.Singleton);
            AddInteraction(Sim.FreakOutAtObject.Singleton);
        }

        /// <summary>
        /// Maps both stack-add events to the ObjectAddedToInventory trigger and both stack-remove
        /// events to ObjectRemovedFromInventory; other events are ignored, as are all events when
        /// no tomb component is present.
        /// </summary>
        private void TombObjectInventoryEventCallback(uint stackNumber, InventoryEvent inventoryEvent, IGameObject obj)
        {
            if (this.TombObjectComponent != null)
            {
                switch (inventoryEvent)
                {
                    case InventoryEvent.kStackAddedTo:
                    case InventoryEvent.kStackCreated:
                        this.TombObjectComponent.ActivateTrigger(Trigger.ObjectAddedToInventory, null);
                        break;
                    case InventoryEvent.kStackRemovedFrom:
                    case InventoryEvent.kStackDeleted:
                        this.TombObjectComponent.ActivateTrigger(Trigger.ObjectRemovedFromInventory, null);
                        break;
                }
            }
        }

        private void SetGeoStates()
        {
            // Geometry is only set on an object with a valid id; otherwise BookshelfGeoState keeps
            // its default value.
            if (!Sims3.SimIFace.Objects.IsValid(base.ObjectId))
            {
                return;
            }

            SetGeometryState("Base");
            BookshelfGeoState = VisualState.Base;
        }

        public override void OnHandToolPlacement()
        {
            // Filling happens before the base placement logic, and the mHasAddedBooks guard keeps
            // a shelf already filled in OnStartup from getting a second set.
            AddBooksIfNeeded();
            base.OnHandToolPlacement();
        }

        protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
        {
            base.AddDebugInteractions(debugInteractions);
            debugInteractions.Add(DEBUG_Bookshelf_AddBooks.Singleton);
            debugInteractions.Add(DEBUG_Bookshelf_AddRecipeBooks.Singleton);
            debugInteractions.Add(DEBUG_Bookshelf_AddAlchemyRecipeBooks.Singleton);
            debugInteractions.Add(DEBUG_HasRead.Singleton);
            debugInteractions.Add(DEBUG_AddBooksOfGenre.Singleton);
            debugInteractions.Add(DEBUG_Bookshelf_AddAcademicTextBooks.Singleton);
        }

        public override void Dispose()
        {
            if (this.Inventory != null)
            {
                // All four conditions must hold: build/buy mode, the give-back flag, a selected
                // Sim, and the shelf's owner lot being that Sim's home lot; otherwise the books
                // are destroyed with the shelf.
                if (LotManager.sIsBuildBuyModeOn && this.mGiveBooksBack && 
                    PlumbBob.SelectedActor != null &&
                    GetOwnerLot() == PlumbBob.SelectedActor.LotHome)
                {
                    Inventory familyInventory = PlumbBob.SelectedActor.Household.SharedFamilyInventory.Inventory;
                    this.Inventory.MoveObjectsTo(familyInventory);
                    // The notification is suppressed if another shelf moved books within the last
                    // game minute, while the timestamp is refreshed every time books are moved.
                    if (SimClock.ElapsedTime(TimeUnit.Minutes, sTimeOfLastBookShelfTNS) > 1.0f)
                    {
                        string text = Localization.LocalizeString("Gameplay/Objects/Bookshelf:ItemsMoved", new object[]{});
                        StyledNotification.Format format = new StyledNotification.Format(text,
                            StyledNotification.NotificationStyle.kGameMessagePositive);
                        StyledNotification.Show(format);
                    }
                    sTimeOfLastBookShelfTNS = SimClock.CurrentTime();
                }
                else
                {
                    this.Inventory.DestroyItems();
                }
            }
            base.Dispose();
        }

        public override void InternalOnSetLotCurrent(Lot lot)
        {
            // The old lot is captured first because the base call replaces LotCurrent.
            Lot oldLot = LotCurrent;
            base.InternalOnSetLotCurrent(lot);
            // The HUD call runs only when the shelf really changes lot, the old lot has a
            // household and the shelf has an inventory.
            if (oldLot != LotCurrent && oldLot != null && oldLot.Household != null && this.Inventory != null)
            {
                HudModel.OpenObjectInventoryForOwner(null);
            }
        }

        public override void InitialDepreciation()
        {
            // A shelf without an inventory skips the base depreciation as well as the adjustment
            // below.
            if (this.Inventory != null)
            {
                base.InitialDepreciation();
                int num = 0;
                List<Book> items = this.Inventory.FindAll<Book>(false);
                foreach (Book book in items)
                {
                    num += book.Data.Value;
                }
                // Subtracts the summed data values of the stored books, e.g. two books with values
                // 20 and 35 lower ValueModifier by 55.
                ValueModifier -= num;
                this.mGiveBooksBack = true;
            }
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            // Saves only the give-back flag here; the base call writes the rest of the object's
            // content.
            writer.WriteBool(this.kGiveBooksBack, this.mGiveBooksBack);
            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // A failed base import stops here, so no books are added and the flag keeps its
            // current value.
            if (!base.ImportContent(resKeyTable, objIdTable, reader))
            {
                return false;
            }

            // Make sure our inventory is filled out.
            this.AddBooksIfNeeded();
            // Forces the flag on even when AddBooksIfNeeded returned early in edit-in-game mode,
            // so an imported shelf is never filled later.
            this.mHasAddedBooks = true;

            // A missing key leaves mGiveBooksBack false.
            reader.ReadBool(this.kGiveBooksBack, out this.mGiveBooksBack, false);
            this.UpdateVisualState();
            return true;
        }

        public void OnAddTombObjectComponent(ITombObjectComponent tombObjectComponent)
        {
            // Both triggers must be registered for the forwarding done in
            // TombObjectInventoryEventCallback to have any effect.
            tombObjectComponent.RegisterTrigger(Trigger.ObjectRemovedFromInventory);
            tombObjectComponent.RegisterTrigger(Trigger.ObjectAddedToInventory);
        }

        /// <summary>
        /// Returns the number of books that could not be moved, e.g. a Sim holding 4 books of which
        /// 3 fit on the shelf gets 1 back; 0 means every book moved or there were none.
        /// </summary>
        public int MoveBooksFromSimToShelf(IActor a)
        {
            IList<Book> bookList = a.Inventory.FindAll<Book>(true);
            int count = bookList.Count;
            if (bookList.Count > 0)
            {
                int numAdded = 0;
                foreach (Book book in bookList)
                {
                    if (this.Inventory.TryToMove(book))
                    {
                        numAdded++;
                    }
                }
                count -= numAdded;
            }
            return count;
        }

        [Persistable]
        private class BookHelper
        {
            private Book mBook;
            private Sim mActor;

            private BookHelper()
            { }
            public BookHelper(Book book, Sim actor)
            {
                this.mBook = book;
                this.mActor = actor;
            }

            public void UnParent(StateMachineClient smc, IEvent evt)
            {
                this.mBook.UnParent();
            }

            public void AddToWorld(StateMachineClient smc, IEvent evt)
            {
                this.mBook.AddToWorld();
            }

            public void ReturnBook(StateMachineClient smc, IEvent evt)
            {
                // The book is taken out of the world only if it was successfully unparented from
                // the Sim.
                if (this.mBook.UnParent())
                {
                    this.mBook.RemoveFromWorld();
                }
            }
        }

        /// <summary>
        /// Uses the "Bookshelf" state machine with the Sim as "x"; a book from the Sim's inventory
        /// is unparented on script event 100, and a shelf book is added to the world on event 103.
        /// </summary>
        public void AnimateGetBook(Sim Actor, Book book, bool inInventory)
        {
            StateMachineClient stateMachineClient = StateMachineClient.Acquire(Actor.Proxy.ObjectId, "Bookshelf");
            stateMachineClient.SetActor("x", Actor);
            stateMachineClient.SetActor("bookshelf", this);
            stateMachineClient.SetActor("book", book);
            stateMachineClient.SetParameter("inInventory", inInventory);
            stateMachineClient.EnterState("x", "Enter");
            BookHelper helper = new BookHelper(book, Actor);
            if (inInventory)
            {
                // One-shot handlers fire a single time, so each animation run needs a fresh
                // BookHelper and registration.
                stateMachineClient.AddOneShotScriptEventHandler(100u, new SacsEventHandler(helper.UnParent));
            }
            else
            {
                stateMachineClient.AddOneShotScriptEventHandler(103u, new SacsEventHandler(helper.AddToWorld));
            }
            stateMachineClient.RequestState("x", "GetBook");
            stateMachineClient.RequestState("x", "Exit");
        }

        /// <summary>
        /// Unlike AnimateGetBook, the handler is registered before EnterState; the event is 101 for
        /// an inventory book and 102 otherwise, and in both cases ReturnBook unparents and hides
        /// the book.
        /// </summary>
        public void AnimateReturnBook(Sim Actor, Book book, bool inInventory)
        {
            StateMachineClient stateMachineClient = StateMachineClient.Acquire(Actor.Proxy.ObjectId, "Bookshelf");
            stateMachineClient.SetActor("x", Actor);
            stateMachineClient.SetActor("bookshelf", this);
            stateMachineClient.SetActor("book", book);
            stateMachineClient.SetParameter("inInventory", inInventory);
            uint value = 102u;
            if (inInventory)
            {
                value = 101u;
            }
            BookHelper helper = new BookHelper(book, Actor);
            stateMachineClient.AddOneShotScriptEventHandler(value, new SacsEventHandler(helper.ReturnBook));
            stateMachineClient.EnterState("x", "Enter");
            stateMachineClient.RequestState("x", "ReturnBook");
            stateMachineClient.RequestState("x", "Exit");
        }

        /// <summary>
        /// Returns true only when a ReadBook continuation was queued; on every early exit it calls
        /// StandardExit before returning false.
        /// </summary>
        public bool Read_GetBook(Sim Actor, IGameObject result, InteractionInstance read)
        {
            read.StandardEntry();
            if (Actor.HasExitReason(ExitReason.Canceled))
            {
                read.StandardExit();
                return false;
            }

            if (result == null)
            {
                read.StandardExit();
                return false;
            }

            Book book = result as Book;

            if (book == null)
            {
                read.StandardExit();
                return false;
            }

            // A failed removal means the book is no longer in this shelf, so the Sim stops without
            // animating.
            if (base.Inventory.TryToRemove(book) == false)
            {
                read.StandardExit();
                return false;
            }

            AnimateGetBook(Actor, book, false);
            // The geometry is refreshed right after removal because the item count has dropped.
            UpdateVisualState();
            read.StandardExit();

            CarrySystem.EnterWhileHolding(Actor, book);

            // MyShelf records this shelf as the place the book came from.
            book.MyShelf = this;
            // If the Sim was told to stop meanwhile, the exit reasons are cleared so PutBookAway
            // can run, then the original reason is restored so the caller still sees it.
            if (Actor.HasExitReason(ExitReason.Default))
            {
                ExitReason exitReason = Actor.ExitReason;
                Actor.ClearExitReasons();
                book.PutBookAway(Actor, true);
                Actor.AddExitReason(exitReason);
                return false;
            }

            // Reading is queued as a continuation of the current interaction, using the
            // not-from-inventory definition because the book is held in hand.
            InteractionInstance readFromHand = ReadBook.NotFromInventorySingleton.CreateInstance(book, Actor, Actor.InheritedPriority(), read.Autonomous, true);
            if (Actor.InteractionQueue.PushAsContinuation(readFromHand, false))
            {
                return true;
            }

            // If the continuation could not be queued, the book is animated back and added to this
            // inventory again, undoing the removal.
            CarrySystem.ExitAndKeepHolding(Actor);
            AnimateReturnBook(Actor, book, false);
            base.Inventory.TryToAdd(book);
            return false;
        }

        #region General Helper Methods

        /// <summary>
        /// Only BookGeneral items count; all books tied at the highest interest are kept and one is
        /// picked at random, e.g. interests 2, 5 and 5 give two candidates.
        /// </summary>
        public IGameObject ChooseBook(Sim actor, List<IGameObject> books)
        {
            if (books.Count == 0)
            {
                return null;
            }

            // Starting at float.MinValue lets the first general book always become a candidate.
            float preference = float.MinValue;
            List<BookGeneral> list = new List<BookGeneral>();
            foreach (IGameObject gameObject in books)
            {
                BookGeneral bookGeneral = gameObject as BookGeneral;
                if (bookGeneral != null)
                {
                    float num2 = Book.GetInterestInBook(actor, bookGeneral);
                    if (num2 > preference)
                    {
                        list.Clear();
                        list.Add(bookGeneral);
                        preference = num2;
                    }
                    else if (num2 == preference)
                    {
                        list.Add(bookGeneral);
                    }
                }
            }

            // Non-empty input that holds no BookGeneral returns null, just like an empty list.
            if (list.Count == 0)
            {
                return null;
            }

            int index = RandomUtil.GetInt(list.Count - 1);
            BookGeneral result = list[index];
            return result;
        }

        #endregion

        /// <summary>
        /// Searches the Sim's current lot when the book is in the Sim's inventory, and otherwise
        /// the book's lot, measuring distance from the Sim or the book to match.
        /// </summary>
        public static Bookshelf FindClosestBookshelf(Sim actor, Book target, bool bookInInventory)
        {
            List<Bookshelf> shelfList = null;
            if (bookInInventory)
            {
                shelfList = new List<Bookshelf>(actor.LotCurrent.GetObjects<Bookshelf>());
            }
            else
            {
                shelfList = new List<Bookshelf>(target.LotCurrent.GetObjects<Bookshelf>());
            }
            if (shelfList == null)
            {
                return null;
            }
            float num;
            float num2 = float.MaxValue;
            Bookshelf result = null;
            foreach (Bookshelf shelf in shelfList)
            {
                if (bookInInventory)
                {
                    num = shelf.GetDistanceToObject(actor);
                }
                else
                {
                    num = shelf.GetDistanceToObject(target);
                }
                // The strict comparison keeps the first shelf found when distances tie; no shelves
                // on the lot returns null.
                if (num < num2)
                {
                    num2 = num;
                    result = shelf;
                }
            }
            return result;
        }

        /// <summary>
        /// Acts on the bs argument, not on this; returns false only when routing fails, and true
        /// afterwards regardless of whether TryToAdd accepted the book.
        /// </summary>
        public bool PutBookInBS(Sim actor, Bookshelf bs, Book book, bool inInventory, bool addToUseList)
        {
            if (!actor.RouteToSlot(bs, Slots.Hash("Route")))
            {
                return false;
            }

            // The use-list entry spans only the return animation and the add.
            if (addToUseList)
            {
                bs.AddToUseList(actor);
            }

            CarrySystem.ExitAndKeepHolding(actor);
            bs.AnimateReturnBook(actor, book, inInventory);
            bs.Inventory.TryToAdd(book);

            if (addToUseList)
            {
                bs.RemoveFromUseList(actor);
            }
            return true;
        }

        public void UpdateVisualState()
        {
            // Community shelves only switch between empty Base and Full; the half state is used on
            // other lots.
            if (LotCurrent.LotType == LotType.Community)
            {
                if (this.Inventory.IsEmpty)
                {
                    if (this.BookshelfGeoState != VisualState.Base)
                    {
                        SetGeometryState("Base");
                        BookshelfGeoState = VisualState.Base;
                    }
                }
                else if (this.BookshelfGeoState != VisualState.Full)
                {
                    SetGeometryState("Full");
                    BookshelfGeoState = VisualState.Full;
                }
            }
            else
            {
                // With the default Tuning values of 5 and 10, 4 items show Base, 7 show HalfFull
                // and 10 or more show Full.
                int numItemsStored = this.Inventory.NumItemsStored;
                if (numItemsStored < BookshelfTuning.StateChangeHalf && BookshelfGeoState != VisualState.Base)
                {
                    SetGeometryState("Base");
                    BookshelfGeoState = VisualState.Base;
                }
                else if (numItemsStored < BookshelfTuning.StateChangeFull && numItemsStored >= BookshelfTuning.StateChangeHalf && BookshelfGeoState != VisualState.Half)
                {
                    SetGeometryState("HalfFull");
                    BookshelfGeoState = VisualState.Half;
                }
                else if (numItemsStored >= BookshelfTuning.StateChangeFull && BookshelfGeoState != VisualState.Full)
                {
                    SetGeometryState("Full");
                    BookshelfGeoState = VisualState.Full;
                }
            }
        }

        #region Helper Methods for Filling Book Shelves

        /// <summary>
        /// Returns false without creating anything when no skill book exists for that skill and
        /// level.
        /// </summary>
        private bool CreateSkillBookInBS(SkillNames skill, int skillLevel)
        {
            BookSkillData skillBookData = BookSkillData.GetSkillBookData(skill, skillLevel);
            if (skillBookData != null)
            {
                BookSkill book = BookSkill.CreateOutOfWorld(skillBookData);
                // Seeded books are given a BookValue of 0.
                book.BookValue = 0;
                book.MyShelf = this;
                this.Inventory.TryToAdd(book);
                return true;
            }
            return false;
        }

        public abstract Tuning BookshelfTuning { get; }

        private void AddBooksIfNeeded()
        {
            // The flag is set before any book is created, so a later call from OnStartup,
            // OnHandToolPlacement or ImportContent never adds a second set.
            if (this.mHasAddedBooks || Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
            {
                return;
            }
            this.mHasAddedBooks = true;

            WorldType currentWorldType = GameUtils.GetCurrentWorldType();
            WorldName currentWorldName = GameUtils.GetCurrentWorld();
            if (LotCurrent.LotType == LotType.Community)
            {
                switch (this.CommunityLotBooks)
                {
                    case CommunityLotBookType.Skill:
                        {
                            // Skill shelves take every skill book allowed in the current world,
                            // with no count limit.
                            foreach (BookSkillData skillBookData in BookData.BookSkillDataList.Values)
                            {
                                if (IsBookValidForWorld(skillBookData, currentWorldType, currentWorldName))
                                {
                                    BookSkill skillBook = BookSkill.CreateOutOfWorld(skillBookData);
                                    skillBook.BookValue = 0;
                                    skillBook.MyShelf = this;
                                    this.Inventory.TryToAdd(skillBook);
                                }
                            }
                            break;
                        }
                    case CommunityLotBookType.Kids:
                        {
                            // Kids shelves get every allowed toddler book plus the general books
                            // of the Childrens genre.
                            foreach (BookToddlerData tbData in BookData.BookToddlerDataList.Values)
                            {
                                if (IsBookValidForWorld(tbData, currentWorldType, currentWorldName))
                                {
                                    BookToddler toddlerBook = BookToddler.CreateOutOfWorld(tbData);
                                    toddlerBook.BookValue = 0;
                                    toddlerBook.MyShelf = this;
                                    this.Inventory.TryToAdd(toddlerBook);
                                }
                            }
                            foreach (BookGeneralData bgData in BookData.BookGeneralDataList.Values)
                            {
                                if (IsBookValidForWorld(bgData, currentWorldType, currentWorldName) && bgData.Genre == BookData.BookGenres.Childrens)
                                {
                                    BookGeneral generalBook = BookGeneral.CreateOutOfWorld(bgData);
                                    generalBook.BookValue = 0;
                                    generalBook.MyShelf = this;
                                    this.Inventory.TryToAdd(generalBook);
                                }
                            }
                            break;
                        }
                    case CommunityLotBookType.Comics:
                        {
                            // Comics shelves get every allowed comic plus the general books of the
                            // Fantasy or SciFi genre.
                            foreach (BookComicData comicData in BookData.BookComicDataList.Values)
                            {
                                if (IsBookValidForWorld(comicData, currentWorldType, currentWorldName))
                                {
                                    BookComic comicBook = BookComic.CreateOutOfWorld(comicData);
                                    comicBook.BookValue = 0;
                                    comicBook.MyShelf = this;
                                    this.Inventory.TryToAdd(comicBook);
                                }
                            }
                            foreach (BookGeneralData bgData in BookData.BookGeneralDataList.Values)
                            {
                                if (IsBookValidForWorld(bgData, currentWorldType, currentWorldName))
                                {
                                    if (bgData.Genre == BookData.BookGenres.Fantasy || bgData.Genre == BookData.BookGenres.SciFi)
                                    {
                                        BookGeneral generalBook = BookGeneral.CreateOutOfWorld(bgData);
                                        generalBook.BookValue = 0;
                                        generalBook.MyShelf = this;
                                        this.Inventory.TryToAdd(generalBook);
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            // Covers General and Random: candidates are general books allowed in
                            // this world and not marked NotInBookStore.
                            List<BookGeneralData> tempBooks = new List<BookGeneralData>();
                            foreach (BookGeneralData bgData in BookData.BookGeneralDataList.Values)
                            {
                                if (IsBookValidForWorld(bgData, currentWorldType, currentWorldName) && bgData.NotInBookStore == false)
                                {
                                    tempBooks.Add(bgData);
                                }
                            }

                            // The number to add is drawn from the tuning range, and the loop also
                            // stops early if the candidates run out.
                            int num = RandomUtil.GetInt(BookshelfTuning.MinGeneralBooksForLibraryBookShelves, BookshelfTuning.MaxGeneralBooksForLibraryBookShelves);

                            while (tempBooks.Count > 0 && num > 0)
                            {
                                int randValue = RandomUtil.GetInt(tempBooks.Count - 1);
                                BookGeneral newGeneralBook = BookGeneral.CreateOutOfWorld(tempBooks[randValue]);
                                newGeneralBook.BookValue = 0;
                                newGeneralBook.MyShelf = this;
                                this.Inventory.TryToAdd(newGeneralBook);
                                // Removing the chosen entry means each title is added at most
                                // once.
                                tempBooks.RemoveAt(randValue);
                                num--;
                            }
                            break;
                        }
                }
            }
            else
            {
                // Typed as List<BookData> so the same list can be reused for toddler books below,
                // which is why the entries are cast back when books are created.
                List<BookData> tempBooks = new List<BookData>();
                foreach (BookGeneralData bgData in BookData.BookGeneralDataList.Values)
                {
                    if (IsBookValidForWorld(bgData, currentWorldType, currentWorldName) && !bgData.NotInBookStore && bgData.Value <= BookshelfTuning.StartBookMaxValue)
                    {
                        tempBooks.Add(bgData);
                    }
                }
                // With the default Tuning, up to 3 distinct general books worth at most 100 are
                // added, then up to three level-0 skill books and one toddler book, so at most 7
                // items, which shows the HalfFull state.
                for (int i = BookshelfTuning.NumStartingBooks; (tempBooks.Count > 0) && (i > 0); i--)
                {
                    int randValue = RandomUtil.GetInt(tempBooks.Count - 1);
                    BookGeneral bookGeneral = BookGeneral.CreateOutOfWorld(tempBooks[randValue] as BookGeneralData);
                    bookGeneral.BookValue = 0;
                    bookGeneral.MyShelf = this;
                    this.Inventory.TryToAdd(bookGeneral);
                    tempBooks.RemoveAt(randValue);
                }
                CreateSkillBookInBS(SkillNames.Cooking, 0);
                CreateSkillBookInBS(SkillNames.Handiness, 0);
                CreateSkillBookInBS(SkillNames.Logic, 0);
                tempBooks.Clear();
                foreach (BookToddlerData btData in BookData.BookToddlerDataList.Values)
                {
                    if (IsBookValidForWorld(btData, currentWorldType, currentWorldName) && !btData.NotInBookStore && btData.Value <= BookshelfTuning.StartBookMaxValue)
                    {
                        tempBooks.Add(btData);
                    }
                }
                if (tempBooks.Count > 0)
                {
                    BookData bd = RandomUtil.GetRandomObjectFromList(tempBooks);
                    BookToddler toddler = BookToddler.CreateOutOfWorld(bd as BookToddlerData);
                    toddler.BookValue = 0;
                    toddler.MyShelf = this;
                    // A toddler book the inventory refuses is destroyed so it does not stay
                    // outside the world.
                    if (!this.Inventory.TryToAdd(toddler))
                    {
                        toddler.Destroy();
                        toddler = null;
                    }
                }
                UpdateVisualState();
            }
        }

        /// <summary>
        /// In the Base world type a book must list the current world by name; in any other world
        /// type it must allow that type and list no specific worlds, so a book tied to named worlds
        /// never appears there.
        /// </summary>
        internal static bool IsBookValidForWorld(BookData data, WorldType currentWorldType, WorldName currentWorldName)
        {
            switch (currentWorldType)
            {
                case WorldType.Base:
                    return data.AllowedWorlds.Contains(currentWorldName);
                default:
                    return data.AllowedWorldTypes.Contains(currentWorldType) && data.AllowedWorlds.Count == 0;
            }
        }

        #endregion

        /// <summary>
        /// One instance is shared by every bookshelf.
        /// </summary>
        [Tunable]
        private static LookAtTuning sLookAtTuning = new LookAtTuning();
        public override LookAtTuning LookAtTuning
        {
            get
            {
                return Bookshelf.sLookAtTuning;
            }
        }

        /// <summary>
        /// This method is used is allow Sims to especially dust this surface.
        /// </summary>
        /// <returns>True if it was able to route a Sim, otherwise false.</returns>
        public bool RouteToObjectForDusting(InteractionInstance ii)
        {
            // Waits in Line, letting this Sim cut ahead of lower-priority Sims, for at most
            // kTimeToWaitInLine minutes before routing to the shelf's "Route" slot.
            if (Line.WaitForTurn(ii, SimQueue.WaitBehavior.CutAheadOfLowerPrioritySims, ExitReason.Default, kTimeToWaitInLine))
            {
                return (ii.InstanceActor.RouteToSlot(this, Slots.Hash("Route")));
            }

            return false;
        }

        /// <summary>
        /// Provides the animation state name for dust.
        /// </summary>
        public Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions.DustingLoopState AnimationStateName
        {
            get { return Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions.DustingLoopState.DustWallLoop; }
        }

        /// <summary>
        /// Provides the height of the object.
        /// </summary>
        public SurfaceHeight HeightForDusting
        {
            get { return SurfaceHeight.Middle; }
        }

    }

    /// <summary>
    /// Holds a Sim and a localization key so the tooltip text can be built later for that Sim.
    /// </summary>
    public class ReadTooltipClass
    {
        public Sim Actor;
        public string Key;

        public ReadTooltipClass()
        { }

        public ReadTooltipClass(Sim actor, string key)
        {
            Actor = actor;
            Key = key;
        }

        /// <summary>
        /// Localizes Key using the Sim's gender and passes the Sim as the argument; the
        /// parameterless constructor leaves Actor null, so this would then throw a
        /// NullReferenceException.
        /// </summary>
        public string CannotReadTooltip()
        {
            return Localization.LocalizeString(Actor.IsFemale, Key, new object[] { Actor });
        }
    }
}
