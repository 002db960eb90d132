/*
 * Defines the shared fields of every kind of book record, plus the static tables that index those
 * records by kind, and fills the tables from the "Books" spreadsheet. LoadBookData() reads the
 * spreadsheet once and then walks each named sheet row by row. For each row, AddNewBook drops rows
 * whose product is not installed and, for some kinds, rows whose skill, recipe or alchemy recipe
 * is not available, then builds the matching record type. GetBookData later finds a record by kind
 * and ID in those dictionaries. Separately, WrittenBookTitles and WrittenBookMaterials collect
 * per-genre string lists from their own sheets. Instances store localization keys that Title and
 * Author resolve on read, and can be written to or read back from a property stream.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Objects
{
    /// <summary>
    /// Base book record. Title and author are held as localization keys and resolved when read. ID
    /// is the raw title followed by the raw author, computed before any key prefix is added. Fields
    /// that a constructor does not set keep the defaults declared below.
    /// </summary>
    public class BookData
    {
        /// <summary>
        /// Genre values are implicit, from None = 0 up to Comic = 29, so inserting or reordering
        /// members changes the numeric value of every later genre. The base type is uint rather
        /// than int.
        /// </summary>
        public enum BookGenres : uint
        {
            None,
            Trashy,
            Drama,
            SciFi,
            Fantasy,
            Humor,
            Satire,
            Mystery,
            Romance,
            Historical,
            Childrens,
            Vaudeville,
            Biography,
            Article,
            Autobiography,
            Masterpiece,
            PoliticalMemoir,
            LifeStory,
            Fiction,
            NonFiction,
            Tutorial,
            ActionScreenplay,
            RomanticComedyScreenplay,
            DramaScreenplay,
            SciFiScreenplay,
            IndieScreenplay,
            Poetry,
            Horror,
            Sports,
            Comic
        }

        /// <summary>
        /// Kinds of book record. Each kind except Written has a sheet that AddNewBook builds
        /// records from. GetBookData has a case for every kind except MedicalJournal and Written,
        /// so lookups of those two kinds return null there.
        /// </summary>
        public enum BookType
        {
            General, 
            Toddler, 
            Skill, 
            Recipe, 
            MedicalJournal, 
            SheetMusic, 
            Written, 
            FishBook, 
            AlchemyRecipe, 
            Comic, 
            VintageComic, 
            AcademicTextBook
        }

        /// <summary>
        /// Table prefix used only by the private LocalizeString for genre names. That method adds
        /// ":" and the entry name, so Horror becomes the key
        /// "Gameplay/Excel/Books/BookGeneral:Horror".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Excel/Books/BookGeneral";
        /// <summary>
        /// Stream property keys for title, author, length, value, geometry state and material
        /// state, in that order. ExportContent and ImportContent pass these same numbers as
        /// literals, so a change must be made in both places to keep saved data readable.
        /// </summary>
        private const uint kBookTitle = 2859026560u;
        private const uint kBookAuthor = 2859026561u;
        private const uint kBookLength = 2859026562u;
        private const uint kBookValue = 2859026563u;
        private const uint kBookGeometryState = 2859026564u;
        private const uint kBookMaterialState = 2859026565u;
        /// <summary>
        /// Holds a localization key, not display text; the Title getter resolves it on every read.
        /// "Book" remains only when the parameterless constructor is used.
        /// </summary>
        protected string mTitle = "Book";
        /// <summary>
        /// Author key; it stays empty for the parameterless constructor, and ImportContent also
        /// falls back to empty when the property is missing.
        /// </summary>
        protected string mAuthor = string.Empty;
        /// <summary>
        /// Length and Value are overwritten by both non-default constructors. ImportContent falls
        /// back to 0, not to these defaults of 50 and 100, when a property is absent.
        /// </summary>
        public int Length = 50;
        public int Value = 100;
        /// <summary>
        /// Only the row constructor reads the two page minimums. The string constructor and
        /// ImportContent leave them at 3 and 4.
        /// </summary>
        public float PagesMinNorm = 3;
        public float PagesMinBW = 4;
        /// <summary>
        /// ID is the raw title concatenated with the raw author, with no separator. For example,
        /// title "Foo" and author "Bar" give "FooBar", and GenerateUIStoreItemID turns that into
        /// "Book_FooBar". Without a separator, different title/author splits can give the same ID:
        /// "Fo" plus "oBar" also gives "FooBar".
        /// </summary>
        public string ID = "Book";
        /// <summary>
        /// Mesh and material state names for the book. ImportContent falls back to "default" for
        /// both, matching these initial values.
        /// </summary>
        public string GeometryState = "default";
        public string MaterialState = "default";
        /// <summary>
        /// Set only by the row constructor, to the row's position in its sheet. That count includes
        /// rows AddNewBook skipped, so indexes can have gaps. The value stays -1 for books made any
        /// other way.
        /// </summary>
        public int RowIndex = -1;
        public BookType MyType;
        /// <summary>
        /// False unless the row constructor reads it from the NotInBookStore column.
        /// </summary>
        public bool NotInBookStore;
        /// <summary>
        /// These world lists stay null unless the row constructor parses them. Code reading them
        /// must handle null for books built by the other constructors or by import.
        /// </summary>
        public List<WorldName> AllowedWorlds;
        public List<WorldType> AllowedWorldTypes;

        /// <summary>
        /// Per-kind record tables keyed by ID string, which GetBookData reads. Nothing in this file
        /// adds to them; AddNewBook only constructs the record objects.
        /// </summary>
        public static Dictionary<string, BookGeneralData> BookGeneralDataList = new Dictionary<string, BookGeneralData>();
        public static Dictionary<BookGenres, List<BookGeneralData>> GenreToBookData = new Dictionary<BookGenres, List<BookGeneralData>>();

        public static Dictionary<string, BookSkillData> BookSkillDataList = new Dictionary<string, BookSkillData>();

        public static Dictionary<string, BookToddlerData> BookToddlerDataList = new Dictionary<string, BookToddlerData>();

        public static Dictionary<string, BookRecipeData> BookRecipeDataList = new Dictionary<string, BookRecipeData>();

        /// <summary>
        /// Keyed by int rather than by ID string. GetBookData has no branch for medical journals,
        /// so this table is not reachable through it.
        /// </summary>
        public static Dictionary<int, MedicalJournalData> MedicalJournalDataList = new Dictionary<int, MedicalJournalData>();

        public static Dictionary<string, SheetMusicData> SheetMusicDataList = new Dictionary<string, SheetMusicData>();

        /// <summary>
        /// The only table marked PersistableStatic. AddNewBook creates no Written records, since
        /// its Written case does nothing.
        /// </summary>
        [PersistableStatic]
        public static Dictionary<string, BookWrittenData> BookWrittenDataList = new Dictionary<string, BookWrittenData>();
        /// <summary>
        /// Filled by LoadWrittenBookTitles with one list for each genre except None and Tutorial.
        /// Keys are inserted with Dictionary.Add, so loading again without clearing this table
        /// throws on the first duplicate genre.
        /// </summary>
        public static Dictionary<BookGenres, List<string>> WrittenBookTitles = new Dictionary<BookGenres, List<string>>();
        /// <summary>
        /// Filled by LoadWrittenBookMaterials with the same 28 genre keys as WrittenBookTitles and
        /// the same one-time-load rule, since it also uses Dictionary.Add.
        /// </summary>
        public static Dictionary<BookGenres, List<string>> WrittenBookMaterials = new Dictionary<BookGenres, List<string>>();

        public static Dictionary<string, BookFishData> FishBookDataList = new Dictionary<string, BookFishData>();

        public static Dictionary<string, BookAlchemyRecipeData> BookAlchemyRecipeDataList = new Dictionary<string, BookAlchemyRecipeData>();

        /// <summary>
        /// The comic and vintage comic tables are both built from the "BookComics" sheet. The row
        /// is passed to BookComicData with false for Comic and true for VintageComic.
        /// </summary>
        public static Dictionary<string, BookComicData> BookComicDataList = new Dictionary<string, BookComicData>();

        public static Dictionary<string, BookComicData> BookVintageComicDataList = new Dictionary<string, BookComicData>();

        public static Dictionary<string, AcademicTextBookData> AcademicTextBookDataList = new Dictionary<string, AcademicTextBookData>();

        /// <summary>
        /// Picks the dictionary that matches bookType and looks up bookId there. The result is the
        /// subclass record typed as BookData. A missing ID and a kind with no case (MedicalJournal,
        /// Written) both give null, so callers must check for null before use.
        /// </summary>
        public static BookData GetBookData(BookData.BookType bookType, string bookId)
        {
            BookData result = null;
            BookType bookType2 = bookType;
            switch (bookType2)
            {
                case BookType.General:
                    {
                        BookGeneralData bookGeneralData;
                        // When the key is absent, TryGetValue sets the out variable to null, so
                        // result is null. The bool return is not needed.
                        BookData.BookGeneralDataList.TryGetValue(bookId, out bookGeneralData);
                        result = bookGeneralData;
                        break;
                    }

                case BookType.Skill:
                    {
                        BookSkillData bookSkillData;
                        BookData.BookSkillDataList.TryGetValue(bookId, out bookSkillData);
                        result = bookSkillData;
                        break;
                    }

                case BookType.Toddler:
                    {
                        BookToddlerData bookToddlerData;
                        BookData.BookToddlerDataList.TryGetValue(bookId, out bookToddlerData);
                        result = bookToddlerData;
                        break;
                    }

                case BookType.Recipe:
                    {
                        BookRecipeData bookRecipeData;
                        BookData.BookRecipeDataList.TryGetValue(bookId, out bookRecipeData);
                        result = bookRecipeData;
                        break;
                    }

                case BookType.FishBook:
                    {
                        BookFishData bookFishData;
                        BookData.FishBookDataList.TryGetValue(bookId, out bookFishData);
                        result = bookFishData;
                        break;
                    }

                case BookType.SheetMusic:
                    {
                        SheetMusicData sheetMusicData;
                        BookData.SheetMusicDataList.TryGetValue(bookId, out sheetMusicData);
                        result = sheetMusicData;
                        break;
                    }

                case BookType.AlchemyRecipe:
                    {
                        BookAlchemyRecipeData bookAlchemyRecipeData;
                        BookData.BookAlchemyRecipeDataList.TryGetValue(bookId, out bookAlchemyRecipeData);
                        result = bookAlchemyRecipeData;
                        break;
                    }

                case BookType.Comic:
                    {
                        BookComicData bookComicData;
                        BookData.BookComicDataList.TryGetValue(bookId, out bookComicData);
                        result = bookComicData;
                        break;
                    }

                // Vintage comics use their own table even though they share the BookComicData type
                // with Comic. The same ID can therefore exist in both tables with different
                // content.
                case BookType.VintageComic:
                    {
                        BookComicData bookComicData;
                        BookData.BookVintageComicDataList.TryGetValue(bookId, out bookComicData);
                        result = bookComicData;
                        break;
                    }

                case BookType.AcademicTextBook:
                    {
                        AcademicTextBookData academicTextBookData;
                        BookData.AcademicTextBookDataList.TryGetValue(bookId, out academicTextBookData);
                        result = academicTextBookData;
                        break;
                    }
            }
            // Still null if no case matched or the lookup missed.
            return result;
        }

        /// <summary>
        /// The getter resolves the stored key through Localization on every read, so the text
        /// follows the current language. The setter stores the value unchanged and does not
        /// recompute ID, which keeps the value from construction or import.
        /// </summary>
        public virtual string Title
        {
            get
            {
                return Localization.LocalizeString(this.mTitle, new object[0]);
            }
            set
            {
                this.mTitle = value;
            }
        }

        /// <summary>
        /// Same pattern as Title. The empty default key passes straight to Localization when no
        /// author was ever set.
        /// </summary>
        public virtual string Author
        {
            get
            {
                return Localization.LocalizeString(this.mAuthor, new object[0]);
            }
            set
            {
                this.mAuthor = value;
            }
        }

        /// <summary>
        /// Builds the full key from the class prefix and the entry name. For example, "Drama"
        /// becomes "Gameplay/Excel/Books/BookGeneral:Drama". The parameters are passed through for
        /// substitution.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(BookData.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Maps a genre to its display name from the BookGeneral localization table. Some genres
        /// share a label or use a key spelled differently from the enum name; see the cases below.
        /// Anything unmatched falls through to a fixed marker string.
        /// </summary>
        public static string GetGenreLocalizedString(BookGenres genre)
        {
            switch (genre)
            {
                case BookGenres.Article:
                    return LocalizeString("Article", new object[0]);

                case BookGenres.Autobiography:
                    return LocalizeString("Autobiography", new object[0]);

                case BookGenres.Biography:
                    return LocalizeString("Biography", new object[0]);

                case BookGenres.Childrens:
                    return LocalizeString("Childrens", new object[0]);

                // Drama and DramaScreenplay share one label, so the UI cannot tell them apart by
                // name alone.
                case BookGenres.Drama:
                case BookGenres.DramaScreenplay:
                    return LocalizeString("Drama", new object[0]);

                case BookGenres.Fantasy:
                    return LocalizeString("Fantasy", new object[0]);

                case BookGenres.Fiction:
                    return LocalizeString("Fiction", new object[0]);

                case BookGenres.None:
                    return LocalizeString("None", new object[0]);

                case BookGenres.Historical:
                    return LocalizeString("Historical", new object[0]);

                case BookGenres.Humor:
                    return LocalizeString("Humor", new object[0]);

                case BookGenres.LifeStory:
                    return LocalizeString("LifeStory", new object[0]);

                case BookGenres.Masterpiece:
                    return LocalizeString("Masterpiece", new object[0]);

                case BookGenres.Mystery:
                    return LocalizeString("Mystery", new object[0]);

                case BookGenres.NonFiction:
                    return LocalizeString("NonFiction", new object[0]);

                case BookGenres.PoliticalMemoir:
                    return LocalizeString("PoliticalMemoir", new object[0]);

                case BookGenres.Romance:
                    return LocalizeString("Romance", new object[0]);

                case BookGenres.Satire:
                    return LocalizeString("Satire", new object[0]);

                case BookGenres.SciFi:
                // SciFiScreenplay likewise reuses the SciFi label.
                case BookGenres.SciFiScreenplay:
                    return LocalizeString("SciFi", new object[0]);

                case BookGenres.Trashy:
                    return LocalizeString("Trashy", new object[0]);

                case BookGenres.Vaudeville:
                    return LocalizeString("Vaudeville", new object[0]);

                // The other screenplay genres use keys without the "Screenplay" suffix: Action,
                // RomanticComedy and Indie.
                case BookGenres.ActionScreenplay:
                    return LocalizeString("Action", new object[0]);

                case BookGenres.RomanticComedyScreenplay:
                    return LocalizeString("RomanticComedy", new object[0]);

                case BookGenres.IndieScreenplay:
                    return LocalizeString("Indie", new object[0]);

                case BookGenres.Poetry:
                    return LocalizeString("Poetry", new object[0]);

                case BookGenres.Horror:
                    return LocalizeString("Horror", new object[0]);

                case BookGenres.Sports:
                    return LocalizeString("Sports", new object[0]);

                // The key is plural "Comics" although the enum member is Comic.
                case BookGenres.Comic:
                    return LocalizeString("Comics", new object[0]);
            }
            // Reached for Tutorial, which has no case above, and for any value cast into the enum
            // from outside its range. The marker string is not localized.
            return "**** Unlocalized Genre ****";
        }

        /// <summary>
        /// Keeps every field at its declared default; the world lists stay null.
        /// </summary>
        public BookData()
        {
        }

        /// <summary>
        /// Builds a record from one spreadsheet row. Title and author cells are turned into
        /// localization keys qualified by sheetName, and the rest of the columns are copied as-is.
        /// rowIndex is the row's position in the sheet as counted by LoadBookData.
        /// </summary>
        public BookData(XmlDbRow row, string sheetName, int rowIndex)
        {
            mTitle = row.GetString("Title");
            mAuthor = row.GetString("Author");
            // ID must be formed before the prefixes are added below. With Title "Foo", Author
            // "Bar" and sheet "BookGeneral", ID is "FooBar" while mTitle becomes
            // "Gameplay/Excel/Books/BookGeneral:Foo".
            ID = mTitle + mAuthor;
            // The prefix makes the stored strings into keys in the sheet's own localization table,
            // which the Title and Author getters then resolve.
            mTitle = "Gameplay/Excel/Books/" + sheetName + ":" + mTitle;
            mAuthor = "Gameplay/Excel/Books/" + sheetName + ":" + mAuthor;
            Length =row.GetInt("Length");
            Value = row.GetInt("Value");
            PagesMinNorm = row.GetFloat("PagesMinNorm");
            PagesMinBW = row.GetFloat("PagesMinBW");
            GeometryState = row.GetString("GeometryState");
            MaterialState = row.GetString("MaterialState");
            RowIndex = rowIndex;
            NotInBookStore = row.GetBool("NotInBookStore");
            // The parse results are ignored, so the lists are whatever the parser writes through
            // its out argument. The casts of -1 are passed to the parser as given.
            ParserFunctions.TryParseCommaSeparatedList<WorldName>(row["AllowedWorlds"], out AllowedWorlds, (WorldName)(-1));
            ParserFunctions.TryParseCommaSeparatedList<WorldType>(row["AllowedWorldTypes"], out AllowedWorldTypes, (WorldType)(-1));
        }

        /// <summary>
        /// Stores title and author exactly as given, with no sheet prefix, so they are resolved as
        /// full keys or text by the getters. ID uses the same concatenation. Page minimums,
        /// RowIndex, NotInBookStore and the world lists keep their defaults.
        /// </summary>
        public BookData(string title, string author, int length, int value, string geoState, string materialState)
        {
            mTitle = title;
            mAuthor = author;
            ID = mTitle + mAuthor;
            Length = length;
            Value = value;
            GeometryState = geoState;
            MaterialState = materialState;
        }

        /// <summary>
        /// Filters one row and constructs the record type for its kind. None of the new objects is
        /// kept or returned by this method. Rows that fail a check are dropped silently; the caller
        /// still advances its row counter, so later rows keep their sheet positions.
        /// </summary>
        private static void AddNewBook(XmlDbRow row, BookType type, int rowIndex)
        {
            ProductVersion codeVersion;
            // The row is skipped if TryGetEnum reports that CodeVersion could not be read, or if
            // the named product is not installed. BaseGame is the value handed to TryGetEnum as
            // its default.
            if (!row.TryGetEnum("CodeVersion", out codeVersion, ProductVersion.BaseGame) || !GameUtils.IsInstalled(codeVersion))
            {
                return;
            }
            switch (type)
            {
                case BookType.General:
                    new BookGeneralData(row, rowIndex);
                    break;

                case BookType.Skill:
                        {
                            // The Skill cell is parsed to a skill name, and the book is built only
                            // if SkillManager has a static skill for it. This keeps skill books
                            // for unavailable skills out.
                            SkillNames skillName = SkillManager.sSkillEnumValues.ParseEnumValue(row.GetString("Skill"));
                            if (SkillManager.GetStaticSkill(skillName) != null)
                            {
                                new BookSkillData(row, rowIndex);
                            }
                            break;
                        }

                case BookType.Recipe:
                        {
                            string recipeType = row.GetString("Recipe");
                            // Recipe books are built only when the Recipe cell matches a key in
                            // Recipe.NameToRecipeHash. The check is by exact string.
                            if (Recipe.NameToRecipeHash.ContainsKey(recipeType))
                            {
                                new BookRecipeData(row, rowIndex);
                            }
                            break;
                        }

                case BookType.MedicalJournal:
                    {
                        // Medical journals and sheet music have no dependency check beyond
                        // CodeVersion.
                        new MedicalJournalData(row, rowIndex);
                        break;
                    }
                case BookType.SheetMusic:
                    {
                        new SheetMusicData(row, rowIndex);
                        break;
                    }
                
                case BookType.Toddler:
                    new BookToddlerData(row, rowIndex);
                    break;

                case BookType.FishBook:
                    new BookFishData(row, rowIndex);
                    break;

                case BookType.AlchemyRecipe:
                        {
                            string text = row.GetString("AlchemyRecipeKey");
                            // Alchemy recipe books are built only if the recipe named in
                            // AlchemyRecipeKey is supported by the current install.
                            if (AlchemyRecipe.IsSupportedWithCurrentInstall(text))
                            {
                                new BookAlchemyRecipeData(row, rowIndex);
                            }
                            break;
                        }

                case BookType.Comic:
                    // Comic and VintageComic rows come from the same sheet. The bool tells
                    // BookComicData which variant to build, so each row of that sheet is
                    // constructed twice.
                    new BookComicData(row, rowIndex, false);
                    break;

                case BookType.VintageComic:
                    new BookComicData(row, rowIndex, true);
                    break;

                case BookType.AcademicTextBook:
                    new AcademicTextBookData(row, rowIndex);
                    break;

                // Written books are never built from a sheet row.
                case BookType.Written:
                    break;
            }
        }

        /// <summary>
        /// Writes the six properties under the fixed keys. The &amp;&amp; chain stops at the first
        /// failed write among title, author, length and value, and only those four decide the
        /// result. The two state strings are written in every case, and their results are ignored.
        /// </summary>
        public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = writer.WriteString(2859026560u, this.mTitle) && writer.WriteString(2859026561u, this.mAuthor) && writer.WriteInt32(2859026562u, this.Length) && writer.WriteInt32(2859026563u, this.Value);
            // Runs even when an earlier write failed, so a false result can still leave the state
            // properties in the stream.
            writer.WriteString(2859026564u, this.GeometryState);
            writer.WriteString(2859026565u, this.MaterialState);
            return result;
        }

        /// <summary>
        /// Reads back what ExportContent wrote. Missing values fall back to empty strings and 0 for
        /// the first four properties, and to "default" for the states. As in export, only the first
        /// four reads decide the result, and a failed read stops the rest of that chain.
        /// </summary>
        public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // The && order means a failed title read leaves author, length and value untouched at
            // their previous values, not at the fallbacks.
            bool result = reader.ReadString(2859026560u, out this.mTitle, string.Empty) && reader.ReadString(2859026561u, out this.mAuthor, string.Empty) && reader.ReadInt32(2859026562u, out this.Length, 0) && reader.ReadInt32(2859026563u, out this.Value, 0);
            reader.ReadString(2859026564u, out this.GeometryState, "default");
            reader.ReadString(2859026565u, out this.MaterialState, "default");
            // ID is rebuilt from whatever mTitle and mAuthor now hold. For a book first built from
            // a row, these are the full prefixed keys, so the ID includes both prefixes rather
            // than matching the row constructor's raw "FooBar" form.
            this.ID = this.mTitle + this.mAuthor;
            return result;
        }

        /// <summary>
        /// Store identifier made from the "Book_" prefix and ID. Two books with the same title and
        /// author get the same identifier.
        /// </summary>
        public virtual string GenerateUIStoreItemID()
        {
            return "Book_" + ID;
        }

        /// <summary>
        /// Loads every book sheet from the "Books" spreadsheet. A missing spreadsheet or table set
        /// stops loading with nothing filled. Each sheet absent from the spreadsheet is skipped on
        /// its own.
        /// </summary>
        public static void LoadBookData()
        {
            XmlDbData data = XmlDbData.ReadData("Books");
            if (data == null || data.Tables == null)
            {
                return;
            }
            // Sheets load in this order, and the written-book lists load between Toddler and
            // FishBook. Because the Written* dictionaries use Add, this method can run only once
            // unless those tables are cleared first.
            LoadBookData(data, "BookGeneral", BookData.BookType.General);
            LoadBookData(data, "BookSkill", BookData.BookType.Skill);
            LoadBookData(data, "BookRecipe", BookData.BookType.Recipe);
            LoadBookData(data, "MedicalJournal", BookData.BookType.MedicalJournal);
            LoadBookData(data, "SheetMusic", BookData.BookType.SheetMusic);
            LoadBookData(data, "BookToddler", BookData.BookType.Toddler);
            LoadWrittenBookTitles(data);
            LoadWrittenBookMaterials(data);
            LoadBookData(data, "BookFish", BookData.BookType.FishBook);
            LoadBookData(data, "BookAlchemyRecipe", BookData.BookType.AlchemyRecipe);
            LoadBookData(data, "BookComics", BookData.BookType.Comic);
            // Reads "BookComics" a second time with the VintageComic kind. Each row is constructed
            // again as the vintage variant, not split between the two kinds.
            LoadBookData(data, "BookComics", BookData.BookType.VintageComic);
            LoadBookData(data, "AcademicTextBook", BookData.BookType.AcademicTextBook);
        }

        /// <summary>
        /// Passes every row of bookSheet to AddNewBook with its 0-based position. A sheet name that
        /// is not in the spreadsheet is ignored without error.
        /// </summary>
        public static void LoadBookData(XmlDbData spreadsheet, string bookSheet, BookData.BookType bookType)
        {
            if (!spreadsheet.Tables.ContainsKey(bookSheet))
            {
                return;
            }
            XmlDbTable xmlDbTable = spreadsheet.Tables[bookSheet];
            // num counts every row, including rows AddNewBook drops. So the third row has index 2
            // even if the first two were skipped.
            int num = 0;
            foreach (XmlDbRow row in xmlDbTable.Rows)
            {
                AddNewBook(row, bookType, num);
                num++;
            }
        }

        /// <summary>
        /// Builds one list of title strings per genre from the WrittenBookTitles sheet. Each genre
        /// is its own column, and blank cells are skipped, so columns may have different lengths.
        /// Order within a list follows row order. Returns early, leaving the dictionary empty, if
        /// the sheet is missing.
        /// </summary>
        public static void LoadWrittenBookTitles(XmlDbData spreadsheet)
        {
            if (!spreadsheet.Tables.ContainsKey("WrittenBookTitles"))
            {
                return;
            }
            XmlDbTable xmlDbTable = spreadsheet.Tables["WrittenBookTitles"];
            // One list per genre except None and Tutorial; each ends up as the value for its genre
            // key.
            List<string> trashy = new List<string>();
            List<string> drama = new List<string>();
            List<string> sciFi = new List<string>();
            List<string> fantasy = new List<string>();
            List<string> humor = new List<string>();
            List<string> satire = new List<string>();
            List<string> mystery = new List<string>();
            List<string> romance = new List<string>();
            List<string> historical = new List<string>();
            List<string> childrens = new List<string>();
            List<string> vaudeville = new List<string>();
            List<string> biography = new List<string>();
            List<string> article = new List<string>();
            List<string> autobiography = new List<string>();
            List<string> masterpiece = new List<string>();
            List<string> politicalMemoir = new List<string>();
            List<string> lifeStory = new List<string>();
            List<string> fiction = new List<string>();
            List<string> nonFiction = new List<string>();
            List<string> actionScreenplay = new List<string>();
            List<string> romanticComedyScreenplay = new List<string>();
            List<string> dramaScreenplay = new List<string>();
            List<string> scifiScreenplay = new List<string>();
            List<string> indieScreenplay = new List<string>();
            List<string> poetry = new List<string>();
            List<string> horror = new List<string>();
            List<string> sports = new List<string>();
            List<string> comic = new List<string>();
            string text;

            foreach (XmlDbRow row in xmlDbTable.Rows)
            {
                // Blank cells are skipped, so the lists hold only filled entries. With cells "A",
                // "", "B" down the Trashy column, the Trashy list is ["A", "B"].
                text = row.GetString("Trashy");
                if (text != string.Empty)
                {
                    trashy.Add(text);
                }
                text = row.GetString("Drama");
                if (text != string.Empty)
                {
                    drama.Add(text);
                }
                text = row.GetString("SciFi");
                if (text != string.Empty)
                {
                    sciFi.Add(text);
                }
                text = row.GetString("Fantasy");
                if (text != string.Empty)
                {
                    fantasy.Add(text);
                }
                text = row.GetString("Humor");
                if (text != string.Empty)
                {
                    humor.Add(text);
                }
                text = row.GetString("Satire");
                if (text != string.Empty)
                {
                    satire.Add(text);
                }
                text = row.GetString("Mystery");
                if (text != string.Empty)
                {
                    mystery.Add(text);
                }
                text = row.GetString("Romance");
                if (text != string.Empty)
                {
                    romance.Add(text);
                }
                text = row.GetString("Historical");
                if (text != string.Empty)
                {
                    historical.Add(text);
                }
                text = row.GetString("Childrens");
                if (text != string.Empty)
                {
                    childrens.Add(text);
                }
                text = row.GetString("Vaudeville");
                if (text != string.Empty)
                {
                    vaudeville.Add(text);
                }
                text = row.GetString("Biography");
                if (text != string.Empty)
                {
                    biography.Add(text);
                }
                text = row.GetString("Article");
                if (text != string.Empty)
                {
                    article.Add(text);
                }
                text = row.GetString("Autobiography");
                if (text != string.Empty)
                {
                    autobiography.Add(text);
                }
                text = row.GetString("Masterpiece");
                if (text != string.Empty)
                {
                    masterpiece.Add(text);
                }
                text = row.GetString("PoliticalMemoir");
                if (text != string.Empty)
                {
                    politicalMemoir.Add(text);
                }
                text = row.GetString("LifeStory");
                if (text != string.Empty)
                {
                    lifeStory.Add(text);
                }
                text = row.GetString("Fiction");
                if (text != string.Empty)
                {
                    fiction.Add(text);
                }
                text = row.GetString("NonFiction");
                if (text != string.Empty)
                {
                    nonFiction.Add(text);
                }
                // Screenplay columns are read only when EP3 is installed. Otherwise their lists
                // stay empty but are still registered below.
                if (GameUtils.IsInstalled(ProductVersion.EP3))
                {
                    text = row.GetString("ActionScreenplay");
                    if (text != string.Empty)
                    {
                        actionScreenplay.Add(text);
                    }
                    text = row.GetString("RomanticComedyScreenplay");
                    if (text != string.Empty)
                    {
                        romanticComedyScreenplay.Add(text);
                    }
                    text = row.GetString("DramaScreenplay");
                    if (text != string.Empty)
                    {
                        dramaScreenplay.Add(text);
                    }
                    text = row.GetString("SciFiScreenplay");
                    if (text != string.Empty)
                    {
                        scifiScreenplay.Add(text);
                    }
                    text = row.GetString("IndieScreenplay");
                    if (text != string.Empty)
                    {
                        indieScreenplay.Add(text);
                    }
                }
                // Poetry and Horror are read only when EP7 is installed.
                if (GameUtils.IsInstalled(ProductVersion.EP7))
                {
                    text = row.GetString("Poetry");
                    if (text != string.Empty)
                    {
                        poetry.Add(text);
                    }
                    text = row.GetString("Horror");
                    if (text != string.Empty)
                    {
                        horror.Add(text);
                    }
                }
                // Sports and Comic are read only when EP9 is installed.
                if (GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    text = row.GetString("Sports");
                    if (text != string.Empty)
                    {
                        sports.Add(text);
                    }
                    text = row.GetString("Comic");
                    if (text != string.Empty)
                    {
                        comic.Add(text);
                    }
                }
            }
            // Registers all 28 lists, including empty ones, so lookups by any of these genres
            // succeed even when a pack is missing. None and Tutorial get no key, so indexing with
            // them throws.
            WrittenBookTitles.Add(BookData.BookGenres.Article, article);
            WrittenBookTitles.Add(BookData.BookGenres.Autobiography, autobiography);
            WrittenBookTitles.Add(BookData.BookGenres.Biography, biography);
            WrittenBookTitles.Add(BookData.BookGenres.Childrens, childrens);
            WrittenBookTitles.Add(BookData.BookGenres.Drama, drama);
            WrittenBookTitles.Add(BookData.BookGenres.Fantasy, fantasy);
            WrittenBookTitles.Add(BookData.BookGenres.Fiction, fiction);
            WrittenBookTitles.Add(BookData.BookGenres.Historical, historical);
            WrittenBookTitles.Add(BookData.BookGenres.Humor, humor);
            WrittenBookTitles.Add(BookData.BookGenres.LifeStory, lifeStory);
            WrittenBookTitles.Add(BookData.BookGenres.Masterpiece, masterpiece);
            WrittenBookTitles.Add(BookData.BookGenres.Mystery, mystery);
            WrittenBookTitles.Add(BookData.BookGenres.NonFiction, nonFiction);
            WrittenBookTitles.Add(BookData.BookGenres.PoliticalMemoir, politicalMemoir);
            WrittenBookTitles.Add(BookData.BookGenres.Romance, romance);
            WrittenBookTitles.Add(BookData.BookGenres.Satire, satire);
            WrittenBookTitles.Add(BookData.BookGenres.SciFi, sciFi);
            WrittenBookTitles.Add(BookData.BookGenres.Trashy, trashy);
            WrittenBookTitles.Add(BookData.BookGenres.Vaudeville, vaudeville);
            WrittenBookTitles.Add(BookData.BookGenres.ActionScreenplay, actionScreenplay);
            WrittenBookTitles.Add(BookData.BookGenres.RomanticComedyScreenplay, romanticComedyScreenplay);
            WrittenBookTitles.Add(BookData.BookGenres.DramaScreenplay, dramaScreenplay);
            WrittenBookTitles.Add(BookData.BookGenres.SciFiScreenplay, scifiScreenplay);
            WrittenBookTitles.Add(BookData.BookGenres.IndieScreenplay, indieScreenplay);
            WrittenBookTitles.Add(BookData.BookGenres.Poetry, poetry);
            WrittenBookTitles.Add(BookData.BookGenres.Horror, horror);
            WrittenBookTitles.Add(BookData.BookGenres.Sports, sports);
            WrittenBookTitles.Add(BookData.BookGenres.Comic, comic);
        }

        /// <summary>
        /// Builds per-genre material lists from the WrittenBookMaterials sheet, with the same
        /// column layout, blank-cell skipping and pack checks as LoadWrittenBookTitles. If the
        /// sheet is missing, it returns and adds no keys.
        /// </summary>
        public static void LoadWrittenBookMaterials(XmlDbData spreadsheet)
        {
            if (!spreadsheet.Tables.ContainsKey("WrittenBookMaterials"))
            {
                return;
            }

            XmlDbTable xmlDbTable = spreadsheet.Tables["WrittenBookMaterials"];
            var trashy = new List<string>();
            var drama = new List<string>();
            var sciFi = new List<string>();
            var fantasy = new List<string>();
            var humor = new List<string>();
            var satire = new List<string>();
            var mystery = new List<string>();
            var romance = new List<string>();
            var historical = new List<string>();
            var childrens = new List<string>();
            var vaudeville = new List<string>();
            var biography = new List<string>();
            var article = new List<string>();
            var autobiography = new List<string>();
            var masterpiece = new List<string>();
            var politicalMemoir = new List<string>();
            var lifeStory = new List<string>();
            var fiction = new List<string>();
            var nonFiction = new List<string>();
            var actionScreenplay = new List<string>();
            var romanticComedyScreenplay = new List<string>();
            var dramaScreenplay = new List<string>();
            var scifiScreenplay = new List<string>();
            var indieScreenplay = new List<string>();
            var poetry = new List<string>();
            var horror = new List<string>();
            var sports = new List<string>();
            var comic = new List<string>();
            // Each row adds at most one material per genre, read from the column named after that
            // genre.
            foreach (XmlDbRow row in xmlDbTable.Rows)
            {
                string trashyMaterial = row.GetString("Trashy");
                if (trashyMaterial != string.Empty)
                {
                    trashy.Add(trashyMaterial);
                }

                string dramaMaterial = row.GetString("Drama");
                if (dramaMaterial != string.Empty)
                {
                    drama.Add(dramaMaterial);
                }

                string sciFiMaterial = row.GetString("SciFi");
                if (sciFiMaterial != string.Empty)
                {
                    sciFi.Add(sciFiMaterial);
                }

                string fantasyMaterial = row.GetString("Fantasy");
                if (fantasyMaterial != string.Empty)
                {
                    fantasy.Add(fantasyMaterial);
                }

                string humorMaterial = row.GetString("Humor");
                if (humorMaterial != string.Empty)
                {
                    humor.Add(humorMaterial);
                }

                string satireMaterial = row.GetString("Satire");
                if (satireMaterial != string.Empty)
                {
                    satire.Add(satireMaterial);
                }

                string mysteryMaterial = row.GetString("Mystery");
                if (mysteryMaterial != string.Empty)
                {
                    mystery.Add(mysteryMaterial);
                }

                string romanceMaterial = row.GetString("Romance");
                if (romanceMaterial != string.Empty)
                {
                    romance.Add(romanceMaterial);
                }

                string historicalMaterial = row.GetString("Historical");
                if (historicalMaterial != string.Empty)
                {
                    historical.Add(historicalMaterial);
                }

                string childrensMaterial = row.GetString("Childrens");
                if (childrensMaterial != string.Empty)
                {
                    childrens.Add(childrensMaterial);
                }

                string vaudevilleMaterial = row.GetString("Vaudeville");
                if (vaudevilleMaterial != string.Empty)
                {
                    vaudeville.Add(vaudevilleMaterial);
                }

                string biographyMaterial = row.GetString("Biography");
                if (biographyMaterial != string.Empty)
                {
                    biography.Add(biographyMaterial);
                }

                string articleMaterial = row.GetString("Article");
                if (articleMaterial != string.Empty)
                {
                    article.Add(articleMaterial);
                }

                string autobiographyMaterial = row.GetString("Autobiography");
                if (autobiographyMaterial != string.Empty)
                {
                    autobiography.Add(autobiographyMaterial);
                }

                string masterpieceMaterial = row.GetString("Masterpiece");
                if (masterpieceMaterial != string.Empty)
                {
                    masterpiece.Add(masterpieceMaterial);
                }

                string politicalMemoirMaterial = row.GetString("PoliticalMemoir");
                if (politicalMemoirMaterial != string.Empty)
                {
                    politicalMemoir.Add(politicalMemoirMaterial);
                }

                string lifeStoryMaterial = row.GetString("LifeStory");
                if (lifeStoryMaterial != string.Empty)
                {
                    lifeStory.Add(lifeStoryMaterial);
                }

                string fictionMaterial = row.GetString("Fiction");
                if (fictionMaterial != string.Empty)
                {
                    fiction.Add(fictionMaterial);
                }

                string nonFictionMaterial = row.GetString("NonFiction");
                if (nonFictionMaterial != string.Empty)
                {
                    nonFiction.Add(nonFictionMaterial);
                }

                // Screenplay materials depend on EP3 being installed, as in the title loader.
                if (GameUtils.IsInstalled(ProductVersion.EP3))
                {
                    string actionScreenplayMaterial = row.GetString("ActionScreenplay");
                    if (actionScreenplayMaterial != string.Empty)
                    {
                        actionScreenplay.Add(actionScreenplayMaterial);
                    }

                    string romanticComedyScreenplayMaterial = row.GetString("RomanticComedyScreenplay");
                    if (romanticComedyScreenplayMaterial != string.Empty)
                    {
                        romanticComedyScreenplay.Add(romanticComedyScreenplayMaterial);
                    }

                    string dramaScreenplayMaterial = row.GetString("DramaScreenplay");
                    if (dramaScreenplayMaterial != string.Empty)
                    {
                        dramaScreenplay.Add(dramaScreenplayMaterial);
                    }

                    string scifiScreenplayMaterial = row.GetString("SciFiScreenplay");
                    if (scifiScreenplayMaterial != string.Empty)
                    {
                        scifiScreenplay.Add(scifiScreenplayMaterial);
                    }

                    string indieScreenplayMaterial = row.GetString("IndieScreenplay");
                    if (indieScreenplayMaterial != string.Empty)
                    {
                        indieScreenplay.Add(indieScreenplayMaterial);
                    }
                }

                // Poetry and Horror materials depend on EP7.
                if (GameUtils.IsInstalled(ProductVersion.EP7))
                {
                    string poetryMaterial = row.GetString("Poetry");
                    if (poetryMaterial != string.Empty)
                    {
                        poetry.Add(poetryMaterial);
                    }

                    string horrorMaterial = row.GetString("Horror");
                    if (horrorMaterial != string.Empty)
                    {
                        horror.Add(horrorMaterial);
                    }
                }

                // Ends this row early when EP9 is absent, so Sports and Comic stay empty. This
                // check must remain last in the loop body, because any column read after it would
                // also be skipped.
                if (!GameUtils.IsInstalled(ProductVersion.EP9))
                {
                    continue;
                }

                string sportsMaterial = row.GetString("Sports");
                if (sportsMaterial != string.Empty)
                {
                    sports.Add(sportsMaterial);
                }

                string comicMaterial = row.GetString("Comic");
                if (comicMaterial != string.Empty)
                {
                    comic.Add(comicMaterial);
                }
            }

            // Adds the same 28 genre keys as WrittenBookTitles, empty lists included, so a genre
            // present in one table is present in the other whenever both sheets exist.
            WrittenBookMaterials.Add(BookData.BookGenres.Article, article);
            WrittenBookMaterials.Add(BookData.BookGenres.Autobiography, autobiography);
            WrittenBookMaterials.Add(BookData.BookGenres.Biography, biography);
            WrittenBookMaterials.Add(BookData.BookGenres.Childrens, childrens);
            WrittenBookMaterials.Add(BookData.BookGenres.Drama, drama);
            WrittenBookMaterials.Add(BookData.BookGenres.Fantasy, fantasy);
            WrittenBookMaterials.Add(BookData.BookGenres.Fiction, fiction);
            WrittenBookMaterials.Add(BookData.BookGenres.Historical, historical);
            WrittenBookMaterials.Add(BookData.BookGenres.Humor, humor);
            WrittenBookMaterials.Add(BookData.BookGenres.LifeStory, lifeStory);
            WrittenBookMaterials.Add(BookData.BookGenres.Masterpiece, masterpiece);
            WrittenBookMaterials.Add(BookData.BookGenres.Mystery, mystery);
            WrittenBookMaterials.Add(BookData.BookGenres.NonFiction, nonFiction);
            WrittenBookMaterials.Add(BookData.BookGenres.PoliticalMemoir, politicalMemoir);
            WrittenBookMaterials.Add(BookData.BookGenres.Romance, romance);
            WrittenBookMaterials.Add(BookData.BookGenres.Satire, satire);
            WrittenBookMaterials.Add(BookData.BookGenres.SciFi, sciFi);
            WrittenBookMaterials.Add(BookData.BookGenres.Trashy, trashy);
            WrittenBookMaterials.Add(BookData.BookGenres.Vaudeville, vaudeville);
            WrittenBookMaterials.Add(BookData.BookGenres.ActionScreenplay, actionScreenplay);
            WrittenBookMaterials.Add(BookData.BookGenres.RomanticComedyScreenplay, romanticComedyScreenplay);
            WrittenBookMaterials.Add(BookData.BookGenres.DramaScreenplay, dramaScreenplay);
            WrittenBookMaterials.Add(BookData.BookGenres.SciFiScreenplay, scifiScreenplay);
            WrittenBookMaterials.Add(BookData.BookGenres.IndieScreenplay, indieScreenplay);
            WrittenBookMaterials.Add(BookData.BookGenres.Poetry, poetry);
            WrittenBookMaterials.Add(BookData.BookGenres.Horror, horror);
            WrittenBookMaterials.Add(BookData.BookGenres.Sports, sports);
            WrittenBookMaterials.Add(BookData.BookGenres.Comic, comic);
        }
    }
}
