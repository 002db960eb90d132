/*
 * Defines the abstract base for readable book objects. Each book holds the BookData that sets its
 * title, value, look and reading rates, and keeps a link to the bookshelf it belongs to. A book
 * gets its data when it is created, from BookObjectInitParameters, and InitBookCommon applies that
 * data. On import it also restores the exported ID and future flag. A reading interaction calls
 * ReadPreLoop to show the progress meter and start fun gain, LoopDel on each tick to add pages,
 * and ReadPostLoop to hide the meter. StopUsingBook then sends the book to an inventory, a shelf
 * or the floor, or destroys it. Static helpers score a Sim's interest in a book, count reads and
 * remove books left without data.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Objects
{
	public abstract class Book : GameObject, ICarryable, IBaseCarryable, IHasRouteRadius, IUseCarrySitTransitions, ISuctionable, IDontUseAutonomouslyOutsideInRainObject, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Carries a book type and key through Simulator object creation, so that OnCreation can
		/// read the resolved BookData back by object ID.
		/// </summary>
		public class BookObjectInitParameters : Simulator.ObjectInitParameters
		{
			private BookData mData;

			public BookData Data
			{
				get
				{
					return mData;
				}
			}

			private BookObjectInitParameters()
			{
			}

			public BookObjectInitParameters(BookData.BookType type, string key)
			{
				// The data is looked up here, once, when the parameters are built, not when the
				// object starts up.
				mData = BookData.GetBookData(type, key);
			}
		}

		public static readonly string kFootprintClosed = "bookClosed_ftpShape";

		public static readonly string kFootprintOpen = "bookOpen_ftpShape";

		[Tunable]
		private static float kBookWormFunMultiplier = 2f;

		[Tunable]
		private static float kBookFunPercentageLostPerTimeRead = 0.1f;

		[Tunable]
		private static float kMinBookFunPercentage = 0.1f;

		[Tunable]
		private static float kMaxBookFunPercentage = 2f;

		[Tunable]
		private static float kBookFunPercentageGainPerSimoleon = 0.01f;

		[Tunable]
		private static float kBookLibraryReadPPMBonus = 0.5f;

		[Tunable]
		[TunableComment("Glow on progress meter during reading. (None, Weak, Strong)")]
		private static ProgressMeter.GlowType kReadingGlow = ProgressMeter.GlowType.Weak;

		[Tunable]
		[TunableComment("Glow on progress meter during bookworm reading. (None, Weak, Strong)")]
		private static ProgressMeter.GlowType kBookwormReadingGlow = ProgressMeter.GlowType.Weak;

		[Tunable]
		[TunableComment("Added to tune look-at threshold.  Also used to tune interestingness.")]
		private static LookAtTuning sLookAtTuning = LookAtTuning.DefaultHighThreshold();

		[Tunable]
		[TunableComment("The min distance a Sim will wander before reading while standing up.")]
		public static float kReadStandingWanderDistanceMin = 3f;

		[Tunable]
		[TunableComment("The max distance a Sim will wander before reading while standing up.")]
		public static float kReadStandingWanderDistanceMax = 6f;

		/// <summary>
		/// These are the property keys under which ExportContent writes, and ImportContent reads,
		/// the book ID and the future flag. Both methods must use the same keys.
		/// </summary>
		private const uint kBookKey = 101316279u;

		private const uint kIsFutureBookKey = 1291316847u;

		/// <summary>
		/// A null Data marks a broken book. OnLoad, CatalogName, DefineToString, StacksWith and
		/// GetThumbnailKey all check for it.
		/// </summary>
		public BookData Data;

		private Bookshelf mMyShelf;

		/// <summary>
		/// Copied from Data.Value by InitBookCommon and reported as Cost.
		/// </summary>
		public int BookValue;

		protected string mBookId;

		/// <summary>
		/// When set, StopUsingBook destroys the book after reading instead of keeping it.
		/// </summary>
		protected bool mOneShotDelete;

		/// <summary>
		/// Set in the future world. It forces the "BookMediumFuture" geometry in place of the
		/// data's own, and it is saved through export.
		/// </summary>
		protected bool mIsFutureBook;

		public float BookWormFunMultiplier
		{
			get
			{
				return kBookWormFunMultiplier;
			}
		}

		public float BookFunPercentageLostPerTimeRead
		{
			get
			{
				return kBookFunPercentageLostPerTimeRead;
			}
		}

		public float MinBookFunPercentage
		{
			get
			{
				return kMinBookFunPercentage;
			}
		}

		public float MaxBookFunPercentage
		{
			get
			{
				return kMaxBookFunPercentage;
			}
		}

		public float BookFunPercentageGainPerSimoleon
		{
			get
			{
				return kBookFunPercentageGainPerSimoleon;
			}
		}

		public float BookLibraryReadPPMBonus
		{
			get
			{
				return kBookLibraryReadPPMBonus;
			}
		}

		public static ProgressMeter.GlowType ReadingGlow
		{
			get
			{
				return kReadingGlow;
			}
		}

		public static ProgressMeter.GlowType BookwormReadingGlow
		{
			get
			{
				return kBookwormReadingGlow;
			}
		}

		public override LookAtTuning LookAtTuning
		{
			get
			{
				return sLookAtTuning;
			}
		}

		public Bookshelf MyShelf
		{
			get
			{
				return mMyShelf;
			}
			// Moves the disposal subscription so the book listens only to its current shelf.
			// Assigning the same shelf again does nothing, so the handler is never attached twice.
			set
			{
				if (mMyShelf != value)
				{
					if (mMyShelf != null)
					{
						mMyShelf.ObjectDisposed -= OnBookShelfDisposed;
					}
					mMyShelf = value;
					if (mMyShelf != null)
					{
						mMyShelf.ObjectDisposed += OnBookShelfDisposed;
					}
				}
			}
		}

		public override int Cost
		{
			get
			{
				return BookValue;
			}
		}

		public override string CatalogName
		{
			get
			{
				if (Data != null)
				{
					return Data.Title;
				}
				return "";
			}
		}

		public string BookId
		{
			get
			{
				return mBookId;
			}
			set
			{
				mBookId = value;
			}
		}

		public virtual string Title
		{
			get
			{
				// Unlike CatalogName, this reads Data with no null check, so it needs data to be
				// set.
				return Data.Title;
			}
		}

		public bool IsOneShotDelete
		{
			get
			{
				return mOneShotDelete;
			}
		}

		protected Book()
		{
		}

		public override void OnCreation()
		{
			// The future flag is set before InitBookCommon runs, so that call keeps the future
			// geometry.
			if (GameUtils.IsFutureWorld())
			{
				mIsFutureBook = true;
				SetGeometryState("BookMediumFuture");
			}
			BookObjectInitParameters bookObjectInitParameters = Simulator.GetObjectInitParameters(base.ObjectId) as BookObjectInitParameters;
			// Objects created without BookObjectInitParameters keep a null Data here.
			if (bookObjectInitParameters != null)
			{
				InitBookCommon(bookObjectInitParameters.Data);
			}
		}

		public override void OnStartup()
		{
			// Lets the book go into Sim, bookshelf and mailbox inventories. CanAddToInventory
			// further limits which inventories are allowed, by lot.
			AddComponent<BookItemComponent>(new List<Type>
			{
				typeof(Sim),
				typeof(Bookshelf),
				typeof(Mailbox)
			});
			ItemComp.CanAddToInventoryDelegate = CanAddToInventory;
			AddInteraction(ReadBookChooser.Singleton);
			AddInteraction(Book_PutAway.Singleton);
			AddInventoryInteraction(ReadBookChooser.Singleton);
			AddInventoryInteraction(Book_PutAway.Singleton);
			AddInventoryInteraction(ReadWhileRocking.Singleton);
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(DEBUG_GetBookInfo.Singleton);
			debugInteractions.Add(DEBUG_CreateBooks.Singleton);
			debugInteractions.Add(DEBUG_PrintPosition.Singleton);
		}

		public override void OnLoad()
		{
			// A loaded book with no data is destroyed when it has a proxy, and in that case
			// base.OnLoad is skipped.
			if (Data == null)
			{
				if (base.Proxy != null)
				{
					Simulator.DestroyObject(base.ObjectId);
				}
			}
			else
			{
				if (mMyShelf != null)
				{
					// Removing the handler before adding it keeps it from being attached twice if
					// it is already subscribed.
					mMyShelf.ObjectDisposed -= OnBookShelfDisposed;
					mMyShelf.ObjectDisposed += OnBookShelfDisposed;
				}
				base.OnLoad();
			}
		}

		public override void Dispose()
		{
			// Detaches from the shelf's disposal event before the base disposal runs.
			if (mMyShelf != null)
			{
				mMyShelf.ObjectDisposed -= OnBookShelfDisposed;
			}
			base.Dispose();
		}

		/// <summary>
		/// Applies data to the object: the ID, the value, the geometry (the future model if
		/// mIsFutureBook is set) and the material.
		/// </summary>
		protected void InitBookCommon(BookData data)
		{
			Data = data;
			mBookId = data.ID;
			BookValue = data.Value;
			if (!mIsFutureBook)
			{
				SetGeometryState(data.GeometryState);
			}
			else
			{
				SetGeometryState("BookMediumFuture");
			}
			SetMaterial(data.MaterialState);
		}

		/// <summary>
		/// Destroys every book that has no data, and every book that counts as in the world but
		/// sits at Vector3.OutOfWorld.
		/// </summary>
		public static void DeleteBadWorldbuilderBooks()
		{
			Book[] objects = Queries.GetObjects<Book>();
			foreach (Book book in objects)
			{
				bool flag = book.Data == null;
				bool flag2 = book.InWorld && book.Position == Vector3.OutOfWorld;
				if (flag || flag2)
				{
					book.Destroy();
				}
			}
		}

		/// <summary>
		/// Clears the field directly rather than through the setter, because the shelf is being
		/// disposed.
		/// </summary>
		private void OnBookShelfDisposed(GameObject objectToDispose)
		{
			mMyShelf = null;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			// A null ID is written as an empty string.
			writer.WriteString(kBookKey, (mBookId != null) ? mBookId : "");
			writer.WriteBool(kIsFutureBookKey, mIsFutureBook);
			return result;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			// Missing keys default to an empty ID and false. OnLoad may then destroy a data-less
			// book; in that case import returns false. Otherwise InitBookCommon reapplies the
			// geometry using the imported future flag.
			reader.ReadString(kBookKey, out mBookId, "");
			reader.ReadBool(kIsFutureBookKey, out mIsFutureBook, false);
			OnLoad();
			if (Data == null)
			{
				return false;
			}
			InitBookCommon(Data);
			return result;
		}

		public void DisableOpenFootprint()
		{
			DisableFootprint(kFootprintOpen);
		}

		public void EnableOpenFootprint()
		{
			EnableFootprint(kFootprintOpen);
		}

		/// <summary>
		/// Animation event handler that moves the book from its parent, the reading Sim, into that
		/// parent's inventory, then detaches it and resets its pose.
		/// </summary>
		public void PutBookInInventoryHandler(StateMachineClient sender, IEvent evt)
		{
			if (Parent != null)
			{
				Parent.Inventory.TryToAdd(this);
				UnParent();
				ResetBindPose();
			}
		}

		/// <summary>
		/// Always returns true. A one-shot book picks an exit state from the Sim's posture, leaves
		/// carry and is destroyed. Otherwise, rocking and relaxing Sims pocket the book on
		/// animation event 100, and a Sim on a beach towel pockets it at once. A standing Sim
		/// either pockets it on event 100 or gets a PutBookDown continuation.
		/// </summary>
		public virtual bool StopUsingBook(Sim Actor, StateMachineClient smcRead, bool bPutInInventory)
		{
			if (mOneShotDelete)
			{
				bPutInInventory = false;
				if (Actor.SimDescription.TeenOrAbove)
				{
					// Only teens and older get the skill-gain animation parameter on a one-shot
					// book.
					smcRead.SetParameter("gainSkill", true);
				}
				if (Actor.Posture.Satisfies(CommodityKind.InRockingChair, null))
				{
					smcRead.RequestState("x", "Rock Loop");
				}
				else if (Actor.Posture.Satisfies(CommodityKind.Relaxing, Actor))
				{
					smcRead.RequestState("x", "Relax");
				}
				else if (Actor.Posture.Satisfies(CommodityKind.BeachTowelPosture, null))
				{
					smcRead.RequestState("x", "Idle On Front");
				}
				else
				{
					smcRead.RequestState("x", "Exit");
				}
				if (Actor.CarryStateMachine != null)
				{
					CarrySystem.ExitCarry(Actor);
				}
				if (Actor.OpportunityManager != null)
				{
					// The book is detached from each of the Sim's opportunities before it is
					// destroyed.
					foreach (Opportunity opportunity in Actor.OpportunityManager.List)
					{
						opportunity.DetachObject(this);
					}
				}
				Destroy();
				return true;
			}
			if (Actor.Posture.Satisfies(CommodityKind.InRockingChair, null))
			{
				smcRead.SetParameter("gainSkill", false);
				smcRead.AddOneShotScriptEventHandler(100u, PutBookInInventoryHandler);
				smcRead.RequestState("x", "Rock Loop");
				return true;
			}
			if (Actor.Posture.Satisfies(CommodityKind.Relaxing, Actor))
			{
				smcRead.SetParameter("gainSkill", false);
				smcRead.AddOneShotScriptEventHandler(100u, PutBookInInventoryHandler);
				smcRead.RequestState("x", "Relax");
				return true;
			}
			if (Actor.Posture.Satisfies(CommodityKind.BeachTowelPosture, null))
			{
				smcRead.SetParameter("gainSkill", false);
				smcRead.RequestState("x", "Idle On Front");
				UnParent();
				Actor.Inventory.TryToAdd(this);
				ResetBindPose();
				return true;
			}
			smcRead.SetParameter("inInventory", bPutInInventory);
			if (bPutInInventory)
			{
				smcRead.AddOneShotScriptEventHandler(100u, PutBookInInventoryHandler);
				// The Sim stops carrying the book here, because the event 100 handler will place
				// it in the inventory.
				Actor.CarryStateMachine = null;
			}
			smcRead.RequestState("x", "Exit");
			if (!bPutInInventory)
			{
				// Pushed as a continuation with the Sim's inherited priority, so the book is set
				// down right after the exit state.
				InteractionInstance interactionInstance = PutBookDown.Singleton.CreateInstance(this, Actor, Actor.InheritedPriority(), false, true);
				Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
			}
			return true;
		}

		public virtual bool TestReadBook(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return true;
		}

		public bool TestRockAndRead(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Passes only for a Sim in a rocking chair whose own inventory holds this book.
			if (Actor.Posture == null || !Actor.Posture.Satisfies(CommodityKind.InRockingChair, null))
			{
				return false;
			}
			if (!base.InInventory)
			{
				return false;
			}
			if (ItemComp == null || ItemComp.InventoryParent == null || ItemComp.InventoryParent.Owner != Actor)
			{
				return false;
			}
			return true;
		}

		public void PutBookAway(Sim actor, bool addToBookshelfUseList)
		{
			// Does nothing unless the Sim is carrying something. It tries the book's own shelf
			// first, then the closest bookshelf, and finally puts the book down on a normal
			// surface.
			if (actor.CarryStateMachine != null)
			{
				if (MyShelf != null && MyShelf.PutBookInBS(actor, MyShelf, this, false, addToBookshelfUseList))
				{
					return;
				}
				Bookshelf bookshelf = Bookshelf.FindClosestBookshelf(actor, this, addToBookshelfUseList);
				if (bookshelf != null && bookshelf.PutBookInBS(actor, bookshelf, this, false, true))
				{
					return;
				}
				CarrySystem.PutDown(actor, SurfaceType.Normal, true);
			}
		}

		protected void BaseLoopDel(StateMachineClient smc, Sim Actor, bool isBookWorm, float deltaTime, float lifeTime, bool exitInteractionOnFirstTimeFinished, bool showProgressMeterEvenOnNPC)
		{
			// Pages added this tick come from the normal or bookworm base rate, plus the library
			// and Zen bonuses, scaled by deltaTime. For example, a rate of 2 plus the 0.5 library
			// bonus gives 2.5, and a deltaTime of 2 adds 5.
			float num = Data.PagesMinNorm;
			if (isBookWorm)
			{
				num = Data.PagesMinBW;
			}
			if (Actor.LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Library)
			{
				num += BookLibraryReadPPMBonus;
			}
			if (Actor.BuffManager.HasElement(BuffNames.Zen))
			{
				num += BuffZen.ZenReadPPMBonus;
			}
			num *= deltaTime;
			// The finish event fires only when progress reports completion and this is the Sim's
			// first completed read, so rereads do not repeat FirstTimeFinished.
			if (ReadBookData.UpdateBookProgress(Actor, this, num, showProgressMeterEvenOnNPC) && ReadBookData.TimesSimFinishedBook(Actor, mBookId) == 1)
			{
				EventTracker.SendEvent(EventTypeId.kFinishedBook, Actor, this);
				FirstTimeFinished(Actor);
				ProgressMeter.HideProgressMeter(Actor, true);
				if (exitInteractionOnFirstTimeFinished)
				{
					Actor.AddExitReason(ExitReason.Finished);
				}
			}
		}

		public virtual void LoopDel(StateMachineClient smc, Sim Actor, bool isBookWorm, float deltaTime, float lifeTime, bool exitInteractionOnFirstTimeFinished)
		{
			BaseLoopDel(smc, Actor, isBookWorm, deltaTime, lifeTime, exitInteractionOnFirstTimeFinished, false);
		}

		/// <summary>
		/// Hook for subclasses to reward a first completed read. The base version does nothing.
		/// </summary>
		public virtual void FirstTimeFinished(Sim actor)
		{
		}

		protected bool BaseReadPreLoop(Sim Actor, InteractionInstance inst, bool showProgressEvenForNPCs)
		{
			if (ShouldShowProgress(Actor))
			{
				// The meter starts from the Sim's saved progress in this book.
				ProgressMeter.ShowProgressMeter(Actor, ReadBookData.GetBookProgress(Actor, this), ProgressMeter.GlowType.Weak, showProgressEvenForNPCs);
			}
			// Sets the fun rate. Fun drops 0.1 for each earlier completed read and rises 0.01 per
			// simoleon of value, clamped to the range 0.1 to 2. For example, two reads of a
			// 20-simoleon book give 1 − 0.2 + 0.2 = 1.0, and a bookworm doubles that to 2.0.
			float num = 1f - kBookFunPercentageLostPerTimeRead * (float)ReadBookData.TimesSimFinishedBook(Actor, Data.ID);
			float num2 = Data.Value * kBookFunPercentageGainPerSimoleon;
			float num3 = num + num2;
			num3 = Math.Max(num3, kMinBookFunPercentage);
			num3 = Math.Min(num3, kMaxBookFunPercentage);
			if (Actor.TraitManager.HasElement(TraitNames.BookWorm))
			{
				inst.BeginCommodityUpdate(CommodityKind.Fun, BookWormFunMultiplier * num3);
			}
			else
			{
				inst.BeginCommodityUpdate(CommodityKind.Fun, num3);
			}
			return true;
		}

		public virtual bool ReadPreLoop(Sim Actor, InteractionInstance inst)
		{
			return BaseReadPreLoop(Actor, inst, false);
		}

		protected virtual bool ShouldShowProgress(Sim Actor)
		{
			// Progress is shown only until the Sim has finished the book once.
			return !ReadBookData.HasSimFinishedBook(Actor, Data.ID);
		}

		public virtual void ReadPostLoop(bool succeeded, Sim Actor, InteractionInstance interaction)
		{
			ProgressMeter.HideProgressMeter(Actor, false);
		}

		/// <summary>
		/// Searches the Sim's read records by ID. It returns 0 for a null Sim or an unread book.
		/// </summary>
		public static int NumTimesRead(SimDescription sim, string bookID)
		{
			if (sim == null)
			{
				return 0;
			}
			foreach (ReadBookData value in sim.ReadBookDataList.Values)
			{
				if (value.BookID == bookID)
				{
					return value.TimesRead;
				}
			}
			return 0;
		}

		public static bool HasBeenRead(Sim sim, string bookId)
		{
			return HasBeenRead(sim.SimDescription, bookId);
		}

		public static bool HasBeenRead(SimDescription sim, string bookId)
		{
			return NumTimesRead(sim, bookId) > 0;
		}

		public bool CanAddToInventory(Inventory inventory)
		{
			// Allows any inventory when either lot is unknown; otherwise both must share the same
			// owner lot.
			Lot ownerLot = GetOwnerLot();
			Lot ownerLot2 = inventory.Owner.GetOwnerLot();
			if (ownerLot == null || ownerLot2 == null)
			{
				return true;
			}
			return ownerLot == ownerLot2;
		}

		public float CarryRouteToObjectRadius
		{
			get
			{
				return 0.45f;
			}
		}

		public string CarryModelName
		{
			get
			{
				return "book";
			}
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return new SimpleTextTooltip(ToTooltipString());
		}

		protected override string DefineToString()
		{
			if (Data == null)
			{
				return "Book";
			}
			return Data.Title;
		}

		public override ThumbnailKey GetThumbnailKey()
		{
			if (Data != null)
			{
				// The thumbnail is built from a fixed model hash plus hashes of the data's
				// geometry and material states. A book with no data gets the default key.
				return new ThumbnailKey(new ResourceKey((ulong)ResourceUtils.XorFoldHashString32("book_standard"), 23466547u, 1u), ThumbnailSize.Medium, ResourceUtils.HashString32(Data.GeometryState), ResourceUtils.HashString32(Data.MaterialState));
			}
			return default(ThumbnailKey);
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		public bool OnSuctioned(Sim actor, bool isOutOfControl)
		{
			return true;
		}

		public override bool StacksWith(IGameObject other)
		{
			// Books stack only when they share a data ID. Books without data never stack.
			Book book = other as Book;
			if (Data != null && book != null && book.Data != null)
			{
				return Data.ID == book.Data.ID;
			}
			return false;
		}

		public override bool HandToolAllowUserPickup()
		{
			// Books resting on a treasure pedestal cannot be picked up by the user.
			if (Parent is ITreasurePedestal)
			{
				return false;
			}
			return base.HandToolAllowUserPickup();
		}

		protected void BookDialog(string message, Sim Actor)
		{
			Actor.ShowTNSIfSelectable(message, StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Actor.ObjectId);
		}

		[ScoringFunction]
		public static float GetInterestInBook(Sim actor, InteractionObjectPair iop)
		{
			// Only BookGeneral targets are scored; anything else scores 0.
			BookGeneral bookGeneral = iop.Target as BookGeneral;
			if (bookGeneral != null)
			{
				return GetInterestInBook(actor, bookGeneral);
			}
			return 0f;
		}

		public static float GetInterestInBook(Sim actor, BookGeneral book)
		{
			// Raw points: 10 if the book is started, 1 plus up to 4 more for days since it was
			// finished (once at least a day has passed), and 1 for a preferred genre. For example,
			// 10 + (1 + 3) + 1 = 15 gives 0.5 + 15 × 0.0625 = 1.4375, and a Night Owl past bedtime
			// adds its modifier on top.
			float num = 0f;
			float num2 = 0f;
			if (book.Data == null)
			{
				return num;
			}
			if (ReadBookData.HasSimStartedBook(actor, book.Data.ID, false))
			{
				num += 10f;
			}
			DateAndTime when = ReadBookData.WhenSimFinishedBook(actor, book.Data.ID);
			float num3 = SimClock.ElapsedTime(TimeUnit.Days, when);
			if (num3 >= 1f)
			{
				num3 = 1f + Math.Min(num3, 4f);
				num += num3;
			}
			if (actor.SimDescription.TraitManager.HasAnyPreferredGenres && book.Data is BookGeneralData)
			{
				string genreLocalizedString = (book.Data as BookGeneralData).GenreLocalizedString;
				if (actor.SimDescription.TraitManager.PrefersGenre(genreLocalizedString))
				{
					num += 1f;
				}
			}
			num2 = 0.5f + num * 6.25f * 0.01f;
			if (actor.TraitManager.HasElement(TraitNames.NightOwlTrait) && actor.BuffManager.HasElement(BuffNames.PastBedTime))
			{
				num2 += TraitTuning.NightOwlFunModifier;
			}
			return num2;
		}

		public static BookGeneral CreateBookAndPlaceInInventory(Sim s)
		{
			// Draws random general book data until it finds an entry not flagged NotInBookStore.
			// It creates that book out of the world, puts it in the Sim's inventory and returns
			// it, or returns null when no data exists.
			List<BookGeneralData> list = new List<BookGeneralData>(BookData.BookGeneralDataList.Values);
			if (list.Count > 0)
			{
				int index;
				for (index = RandomUtil.GetInt(list.Count - 1); list[index].NotInBookStore; index = RandomUtil.GetInt(list.Count - 1))
				{
				}
				BookGeneral bookGeneral = BookGeneral.CreateOutOfWorld(list[index]);
				s.Inventory.TryToAdd(bookGeneral);
				return bookGeneral;
			}
			return null;
		}
	}
}
