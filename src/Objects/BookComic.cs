/*
 * Models a comic book issue whose sale value depends on its issue number. Per-title data such as
 * issue count, value range and title string lives in a BookComicData held in Data. Each book
 * stores only mIssueNumber, and CalculateVariablesForThisIssue derives BookValue from the two.
 * Loading, copying, importing and the creation callback first set or restore the issue number,
 * then compute or assign the value. Title and CatalogName add the issue number to the localized
 * title only for series with more than one issue.
 */
using System;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Objects
{
    [Persistable]
    public class BookComic : Book
    {
        [Tunable]
        [TunableComment("How much nerd influence should be rewarded from reading comic book")]
        public static float kNerdInfluenceFromReadingComic = 100;

        /// <summary>
        /// Expected to run from 1 to the data's mMaxIssues; zero marks an unset issue, which OnLoad
        /// replaces.
        /// </summary>
        public int mIssueNumber;

        public BookComic()
        {
        }

        public override void OnLoad()
        {
            BookComicData bookComicData;
            
			// Restore the data of an existing book.
			if (mBookId != null && BookData.BookComicDataList.TryGetValue(mBookId, out bookComicData))
            {
                Data = bookComicData;
            }
			
			// If we had an issue previously, carry it over.
            if (mIssueNumber != 0)
            {
                // Reload stats.
                CalculateVariablesForThisIssue();
            }
            else
            {
				// If not, default to the last issue at the maximum value.
                BookComicData data = Data as BookComicData;
                // An unset book becomes the series' last issue and takes mMaxValue directly,
                // without going through CalculateVariablesForThisIssue.
                mIssueNumber = data.mMaxIssues;
                BookValue = data.mMaxValue;
            }
			
            base.OnLoad();
        }

        public override string Title
        {
            get
            {
                BookComicData data = Data as BookComicData;
                if (data != null)
                {
                    // One-shot series pass no issue argument, so the title reads like a plain
                    // book's.
                    if (data.mMaxIssues <= 1)
                    {
                        return Localization.LocalizeString(data.GetTitleString(), new object[0]);
                    }

					// Print the issue number with our namestring.
                    return Localization.LocalizeString(data.GetTitleString(), new object[]
						{
							mIssueNumber
						});
                }

                // Empty when Data holds no comic data.
                return string.Empty;
            }
        }

        public override string CatalogName
        {
            get
            {
                BookComicData data = Data as BookComicData;
                if (data != null)
                {
                    if (data.mMaxIssues <= 1)
                    {
                        return Localization.LocalizeString(data.GetTitleString(), new object[0]);
                    }
					
					// Print the issue number with our namestring.
                    return Localization.LocalizeString(data.GetTitleString(), new object[]
						{
							mIssueNumber
						});
                }

                return string.Empty;
            }
        }

        public static BookComic CreateOutOfWorld(BookComicData data)
        {
            // Creates the object with the general book model and this class, then fills its shared
            // data; issue number and value are left to the caller, as Copy sets them.
            BookComic bookComic = GlobalFunctions.CreateObjectOutOfWorld("BookGeneral", ProductVersion.BaseGame,
			                                                             "Sims3.Gameplay.Objects.BookComic",
			                                                             null) as BookComic;
            bookComic.InitBookCommon(data);

            return bookComic;
        }

        /// <summary>
        /// Only creates the object from initData and returns its id, or InvalidObjectGuid when
        /// creation fails; Data, issue and value are not set here.
        /// </summary>
        public static ObjectGuid CreateOutOfWorldID(BookComicData data, ref Simulator.ObjectInitParameters initData)
        {
            IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("BookGeneral", ProductVersion.BaseGame,
			                                                                "Sims3.Gameplay.Objects.BookComic",
			                                                                initData);
            if (gameObject == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }

            return gameObject.ObjectId;
        }

        /// <summary>
        /// Order matters: the value is derived from both Data and mIssueNumber, so both are set
        /// before the calculation, and the book is then taken back out of the world.
        /// </summary>
        public static void ProcessCallback(BookComicData data, BookComic book)
        {
            book.InitBookCommon(data);
            book.mIssueNumber = data.mIssueNumber;
            book.CalculateVariablesForThisIssue();
            book.RemoveFromWorld();
        }

        /// <summary>
        /// The copy is built from the shared data and keeps this book's issue number and value.
        /// It is null when Data is not comic data.
        /// </summary>
        public override IGameObject Copy(bool movingOut)
        {
            BookComic bookComic = null;
            BookComicData bookComicData = Data as BookComicData;

            if (bookComicData != null)
            {
                bookComic = CreateOutOfWorld(bookComicData);
                bookComic.mIssueNumber = mIssueNumber;
                bookComic.BookValue = BookValue;
            }

            return bookComic;
        }

        /// <summary>
        /// Maps issue 1 to mMaxValue and issue mMaxIssues to mMinValue on a straight line. Example:
        /// 5 issues, min 10, max 50, issue 3 gives percentile 1 - 2/4 = 0.5, range 40 * 0.5 = 20,
        /// BookValue 20 + 10 = 30. Series with one issue skip the formula, which keeps the divisor
        /// mMaxIssues - 1 from being zero.
        /// </summary>
        public void CalculateVariablesForThisIssue()
        {
            BookComicData data = Data as BookComicData;

			// Check if this is a one-shot comic or something.
            if (data.mMaxIssues <= 1)
            {
                BookValue = data.mMaxValue;
                return;
            }

			// Percentile value of how old this comic is compared to the last comic.
            float percentile = 1.0f - ((mIssueNumber - 1) / (float) (data.mMaxIssues - 1));

			// Compute normalized value between max & min values.
            float bookValue = data.mMaxValue - data.mMinValue;
            // Convert.ToInt32 below rounds the scaled float to the nearest integer, with halves
            // going to the even neighbour, before mMinValue is added.
            bookValue *= percentile;

			// Adjust comic value.
            BookValue = Convert.ToInt32(bookValue) + data.mMinValue;
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
			IPropertyStreamWriter writer)
        {
            bool readBinary = base.ExportContent(resKeyTable, objIdTable, writer);
            // Written under key 0 after the base content; ImportContent reads the same key in the
            // same order.
            writer.WriteInt32(0U, mIssueNumber);

            return readBinary;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable,
			IPropertyStreamReader reader)
        {
            bool writeBinary = base.ImportContent(resKeyTable, objIdTable, reader);

            // A missing key reads as 0; the value is then recomputed from whatever issue was read.
            reader.ReadInt32(0U, out mIssueNumber, 0);
            CalculateVariablesForThisIssue();

            return writeBinary;
        }
    }
}
