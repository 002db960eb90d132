/*
 * Sim-written books. A new object whose init parameters name a writer and genre gets a random book
 * from the writer's Writing skill. Books can also be made out of world from a data record, picked
 * at random by quality, or made in two steps through CreateOutOfWorldID and ProcessCallback.
 * OnLoad restores data from BookData by mBookId, and custom content import and export carry the
 * data along with the base object. GetQuality maps the written quality to a general Quality value.
 * IsFeedable and CloneForOmniPlant are virtual here.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Gardening;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sim = Sims3.Gameplay.Actors.Sim;

namespace Sims3.Gameplay.Objects
{
	public class BookWritten : BookPlacableInMailbox, IOmniPlantFeedable, ICraft
	{
		public bool ShowMailDeliveryTNS;
		public CraftType CraftType => CraftType.Book;

		#region Initialization

		public override void OnCreation()
		{
			// Only creations that pass BookWrittenObjectInitParameters get a generated book.
			// Otherwise, and when the writer lacks Writing, no data is bound here.
			BookWrittenObjectInitParameters bookWrittenObjectInitParameters = Simulator.GetObjectInitParameters(base.ObjectId) as BookWrittenObjectInitParameters;
			if (bookWrittenObjectInitParameters != null)
			{
				Writing skill = bookWrittenObjectInitParameters.Writer.SkillManager.GetSkill<Writing>(SkillNames.Writing);
				if (skill != null)
				{
					BookWrittenData randomBook = skill.CreateRandomBook(bookWrittenObjectInitParameters.Genre) as BookWrittenData;
					InitBookCommon(randomBook);
				}
			}
		}

		public override void OnLoad()
		{
			BookWrittenData value;
			// mBookId is checked for null before the lookup; an unmatched id leaves Data
			// unchanged.
			if (mBookId != null && BookData.BookWrittenDataList.TryGetValue(mBookId, out value))
			{
				Data = value;
			}
			base.OnLoad();
		}

		#region Custom Content
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			// The &= runs the data export even if the base export failed. The result is true only
			// when both succeed.
			result &= Data.ExportContent(resKeyTable, objIdTable, writer);


			return result;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			// Data is replaced by a fresh record before reading. If the data import fails, base
			// import is never run.
			Data = new BookWrittenData();
			if (!Data.ImportContent(resKeyTable, objIdTable, reader))
			{
				return false;
			}
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		#endregion
		#endregion
		/// <summary>
		/// Carries the writer and genre from the creator to OnCreation, which reads them back
		/// through Simulator.GetObjectInitParameters.
		/// </summary>
		public class BookWrittenObjectInitParameters : Simulator.ObjectInitParameters
		{
			private BookData.BookGenres mGenre;

			private Sim mWriter;

			public BookData.BookGenres Genre => mGenre;

			public Sim Writer => mWriter;

			private BookWrittenObjectInitParameters()
			{
			}

			public BookWrittenObjectInitParameters(Sim writer, BookData.BookGenres genre)
			{
				mWriter = writer;
				mGenre = genre;
			}
		}

		#region Create New Books
		public static BookWritten CreateOutOfWorld(BookWrittenData data)
		{
			BookWritten bookWritten = GlobalFunctions.CreateObjectOutOfWorld("BookWritten") as BookWritten;
			bookWritten.InitBookCommon(data);

			return bookWritten;
		}

		public static ObjectGuid CreateOutOfWorldID(BookWrittenData data, ref Simulator.ObjectInitParameters initData)
		{
			// This creates the "BookWritten" object only; the book is set up later through
			// ProcessCallback.
			IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("BookWritten", null, initData);
			if (gameObject == null)
			{
				return ObjectGuid.InvalidObjectGuid;
			}
			return gameObject.ObjectId;
		}

		/// <summary>
		/// Collects every data entry of the requested quality and picks one at random. For example,
		/// if three Hit entries exist, each has a one-in-three chance. It returns null when none
		/// match.
		/// </summary>
		public static BookWritten CreateRandomBookOfQuality(Writing.WrittenBookQuality quality)
		{
			List<BookWrittenData> list = new List<BookWrittenData>();
			foreach (BookWrittenData value in BookData.BookWrittenDataList.Values)
			{
				if (value.Quality == quality)
				{
					list.Add(value);
				}
			}

			if (list.Count > 0)
			{
				BookWrittenData randomObjectFromList = RandomUtil.GetRandomObjectFromList(list);
				return CreateOutOfWorld(randomObjectFromList);
			}
			return null;
		}

		public static void ProcessCallback(BookWrittenData data, BookWritten book)
		{
			// Binds the data to an object made by CreateOutOfWorldID and then takes it out of the
			// world.
			book.InitBookCommon(data);
			book.RemoveFromWorld();
		}
		#endregion

		#region Duplicate Books
		public override IGameObject Copy(bool movingOut)
		{
			BookWritten BookWritten = null;
			// Returns null when Data is not written-book data; otherwise a new book shares the
			// same data record.
			BookWrittenData bookData = base.Data as BookWrittenData;
			if (bookData != null)
			{
				BookWritten = CreateOutOfWorld(bookData);
			}
			return BookWritten;
		}
		#endregion

		#region Reading Books
		public Quality GetQuality()
		{
			// Data is cast directly, so data of another type throws. Flop maps to Foul, Normal to
			// Neutral, Hit to VeryNice and BestSeller to Perfect. Any other value gives
			// Quality.Any.
			switch (((BookWrittenData)Data).Quality)
			{
				case Writing.WrittenBookQuality.Flop:
					return Quality.Foul;
				case Writing.WrittenBookQuality.Normal:
					return Quality.Neutral;
				case Writing.WrittenBookQuality.Hit:
					return Quality.VeryNice;
				case Writing.WrittenBookQuality.BestSeller:
					return Quality.Perfect;
				default:
					return Quality.Any;
			}
		}
		#endregion

		#region Feedable
		/// <summary>
		/// Always true here; subclasses may override it.
		/// </summary>
		public virtual bool IsFeedable()
		{
			return true;
		}

		public virtual IGameObject CloneForOmniPlant()
		{
			return Clone();
		}
		#endregion
	}
}
