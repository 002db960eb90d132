/*
 * Represents a toddler book that gives fun to its reader, whether read alone or while an older Sim
 * reads with a toddler. The tunables are exposed through read-only static properties, and
 * OnStartup adds the solo Read interaction and the ReadWithMenu interaction. Each loop step runs
 * LoopDel, which advances the base reading loop and then adds fun computed by GetFunDeltaPerHour.
 * The ReadWith helpers call the base pre-loop and loop directly, passing a daycare flag.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects
{
	public class BookToddler : Book, IOmniPlantFeedable
	{
		/// <summary>
		/// The fun values feed GetFunDeltaPerHour; the rejection threshold and relationship deltas
		/// are read nowhere in this class except through their properties.
		/// </summary>
		[Tunable, TunableComment("Fun gained by toddlers reading toddler books when the book is finished (or are reading the fun book).")]
		static float kReadFunGainToddler = 50;
		[Tunable, TunableComment("Require childish trait for non-toddler Sims to allow the normal Read interaction.")]
		static bool kRequireChildishTraitForNonToddlers = true;
		[Tunable, TunableComment("Fun gained by non-toddlers reading toddler books.")]
		static float kReadFunGainNonToddler = 50;
		[Tunable, TunableComment("Fun bonus factor for Childish Sims.")]
		static float kReadFunGainChildish = 1.5f;
		[Tunable, TunableComment("Fun gained by toddlers per hour while reading with an older Sim, above the normal gain from the book.")]
		static float kReadWithFunGainToddler = 20;
		[Tunable, TunableComment("Fun gained by older Sim per hour while reading with a toddler.")]
		static float kReadWithFunGainNonToddler = 50;
		[Tunable, TunableComment("Toddler mood threshold for rejecting the interaction.")]
		static int kReadWithRejectionThreshold = -10;
		[Tunable, TunableComment("Friendly STC, per Sim hour.")]
		static float kReadWithRelationshipDeltaSTC = 50;
		[Tunable, TunableComment("Long-term relationship gain per Sim hour.")]
		static float kReadWithRelationshipDeltaLTR = 1;

		public static float ReadFunGainToddler
		{
			get { return kReadFunGainToddler; }
		}
		public static bool RequireChildishTraitForNonToddlers
		{
			get { return kRequireChildishTraitForNonToddlers; }
		}
		public static float ReadFunGainNonToddler
		{
			get { return kReadFunGainNonToddler; }
		}
		public static float ReadFunGainChildish
		{
			get { return kReadFunGainChildish; }
		}
		public static float ReadWithFunGainToddler
		{
			get { return kReadWithFunGainToddler; }
		}
		public static float ReadWithFunGainNonToddler
		{
			get { return kReadWithFunGainNonToddler; }
		}
		public static int ReadWithRejectionThreshold
		{
			get { return kReadWithRejectionThreshold; }
		}
		public static float ReadWithRelationshipDeltaSTC
		{
			get { return kReadWithRelationshipDeltaSTC; }
		}
		public static float ReadWithRelationshipDeltaLTR
		{
			get { return kReadWithRelationshipDeltaLTR; }
		}

		public BookToddler()
		{
		}

        public override void OnLoad()
        {
            // Set data from loaded mBookId
            BookToddlerData data;
            // A null mBookId skips the table lookup, which leaves Data unchanged.
            if (mBookId != null && BookData.BookToddlerDataList.TryGetValue(mBookId, out data))
            {
			    Data = data;
            }
            base.OnLoad();
        }

		public override void OnStartup()
		{
			base.OnStartup();

			AddInteraction(BookToddler_Read.Singleton);
			AddInteraction(BookToddler_ReadWithMenu.Singleton);
			// ReadWithMenu is added both as a world interaction and as an inventory interaction,
			// while Read is added only as a world interaction.
			AddInventoryInteraction(BookToddler_ReadWithMenu.Singleton);
		}

        public static BookToddler CreateOutOfWorld(BookToddlerData data)
        {
            BookToddler book = GlobalFunctions.CreateObjectOutOfWorld("BookToddler") as BookToddler;
            book.InitBookCommon(data);
            return book;
        }

        public static ObjectGuid CreateOutOfWorldID(BookToddlerData data, ref Simulator.ObjectInitParameters initData)
        {
            IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld("BookToddler", null, initData);
            if (obj == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            return obj.ObjectId;
        }

        public static void ProcessCallback(BookToddlerData data, BookToddler book)
        {
		    book.InitBookCommon(data);
            book.RemoveFromWorld();
        }

		public override IGameObject Copy(bool movingOut)
		{
			BookToddler copy = null;
			BookToddlerData data = Data as BookToddlerData;
			if (data != null)
			{
				copy = BookToddler.CreateOutOfWorld(data);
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

		public override bool TestReadBook(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// When the requirement tunable is on, a child or older Sim without the Childish trait
			// may not read. If a toddler is on the lot, the test fails without a tooltip;
			// otherwise it fails with a tooltip saying a toddler is needed. Sims that pass this
			// check go on to the base book test.
			if (RequireChildishTraitForNonToddlers &&
				Actor.SimDescription.ChildOrAbove &&
				!Actor.TraitManager.HasElement(TraitNames.Childish))
			{
				foreach (Sim sim in Actor.LotCurrent.GetSims())
				{
					if (sim.SimDescription.Toddler)
					{
						return false;
					}
				}
				greyedOutTooltipCallback = delegate
				{
					return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookToddler:ToddlerRequired", new object[] { Actor });
				};
				return false;
			}
			return base.TestReadBook(Actor, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// Runs the base reading loop with isBookWorm false and exit-on-first-finish true, and
		/// skips the fun update that this class's LoopDel adds.
		/// </summary>
		public void LoopDelBase(StateMachineClient smc, Sim Actor, float deltaTime, float lifeTime)
		{
			base.LoopDel(smc, Actor, false, deltaTime, lifeTime, true);
		}

		/// <summary>
		/// These two helpers go straight to the base BaseLoopDel and BaseReadPreLoop, passing on
		/// whether a daycare provider is reading with a daycare child.
		/// </summary>
		public void ToddlerReadWithLoopDel(StateMachineClient smc, Sim Toddler, float deltaTime, float lifeTime, bool isDaycareProviderReadingWithDaycareChild)
		{
			base.BaseLoopDel(smc, Toddler, false, deltaTime, lifeTime, true, isDaycareProviderReadingWithDaycareChild);
		}

		public bool ToddlerReadWithPreLoop(Sim Toddler, InteractionInstance inst, bool isDaycareProviderReadingWithDaycareChild)
		{
			return base.BaseReadPreLoop(Toddler, inst, isDaycareProviderReadingWithDaycareChild);
		}

		public override void LoopDel(StateMachineClient smc, Sim Actor, bool isBookWorm, float deltaTime, float lifeTime, bool exitInteractionOnFirstTimeFinished)
		{
			base.LoopDel(smc, Actor, isBookWorm, deltaTime, lifeTime, exitInteractionOnFirstTimeFinished);
			// Fun is added after the base loop step: the solo-read rate from GetFunDeltaPerHour
			// multiplied by deltaTime.
			LoopUpdateFun(Actor, GetFunDeltaPerHour(Actor, this, false) * deltaTime);
		}

		public void LoopUpdateFun(Sim Actor, float funDelta)
		{
			Actor.Motives.ChangeValue(CommodityKind.Fun, funDelta);
		}

		protected override bool ShouldShowProgress(Sim Actor)
		{
			// Fun-kind books show no reading progress.
			if ((Data as BookToddlerData).Kind == BookToddlerData.Kinds.Fun)
			{
				return false;
			}
			return base.ShouldShowProgress(Actor);
		}

		public static float GetFunDeltaPerHour(Sim Actor, BookToddler Book, bool readingTogether)
		{
			// The result is always divided by 60. A toddler gets ReadFunGainToddler only for a
			// book they have a read record for, or for a fun book, plus ReadWithFunGainToddler
			// when reading together. Older Sims get the together or solo gain, multiplied by
			// ReadFunGainChildish if they are Childish. With the defaults, a toddler re-reading
			// together gets (50 + 20) / 60 ≈ 1.17, and a Childish adult reading alone gets 50 ×
			// 1.5 / 60 = 1.25. A null book gives 0.
			float value = 0;

			if (Book == null)
			{
				return value / 60;
			}
			if (Actor.SimDescription.Toddler)
			{
				if (Actor.ReadBookDataList.ContainsKey(Book.Data.ID) ||
					BookIsFun(Book))
				{
					value = ReadFunGainToddler;
				}
				if (readingTogether)
				{
					value += ReadWithFunGainToddler;
				}
			}
			else
			{
				if (readingTogether)
				{
					value = ReadWithFunGainNonToddler;
				}
				else
				{
					value = ReadFunGainNonToddler;
				}
				if (Actor.TraitManager.HasElement(TraitNames.Childish))
				{
					value *= ReadFunGainChildish;
				}
			}
			return value / 60;
		}

		public static bool BookIsFun(BookToddler Book)
		{
			return (Book.Data as BookToddlerData).Kind == BookToddlerData.Kinds.Fun;
		}

		internal static int CountCompletedToddlerBooks(SimDescription sim, BookToddlerData.Kinds kind)
		{
			int count = 0;
			// Counts read records with TimesRead above 0 whose book ID is in the toddler-book
			// table with the given kind; IDs that are not in that table are skipped.
			foreach (ReadBookData data in sim.ReadBookDataList.Values)
			{
				BookToddlerData antibookData;
				if (data.TimesRead > 0 &&
					BookData.BookToddlerDataList.TryGetValue(data.BookID, out antibookData) &&
					antibookData.Kind == kind)
				{
					count++;
				}
			}
			return count;
		}

		internal static ExitReason GetReadingExitReasons(Sim reader)
		{
			// For toddlers, the AND keeps only those listed flags that were already in the
			// combined set, so MaxSkillPointsReached stays and any flag outside the list is
			// dropped.
			ExitReason result = ExitReason.MaxSkillPointsReached |
				ExitReason.Default;
			if (reader.SimDescription.Toddler)
			{
				result &= ExitReason.MoodFailure |
					ExitReason.MaxSkillPointsReached |
					ExitReason.PlayIdle |
					ExitReason.ObjectStateChanged |
					ExitReason.MidRoutePushRequested |
					ExitReason.Replan |
					ExitReason.SocializingFailed;
			}
			return result;
		}

		internal static void ShowFinishedBookTNS(Sim Actor, BookToddler Book)
		{
			// The notification goes only to selectable Sims and only for books that are not fun
			// books, and it names the book's title and author.
			if ((!BookIsFun(Book)) &&
				Actor.IsSelectable)
			{
				string eventName = Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookToddler:FinishedBookTNS", new object[] { Actor, Book.Data.Title, Book.Data.Author });
				StyledNotification.Format args = new StyledNotification.Format(eventName, Book.ObjectId, Actor.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative);
				StyledNotification.Show(args);
			}
		}
	}
}
