/*
 * Turns rows from game data tables into typed book records and tracks each Sim's reading progress.
 * It also defines the binary save format for books that players write. Most row-based constructors
 * pass the row to the BookData base constructor, read their own columns, set MyType, and add
 * themselves to a static lookup on BookData. That lookup is keyed by ID, or by career level for
 * medical journals, so building a record also registers it. General books are also grouped by
 * genre so a random one can be picked. Static helpers read these lookups to create out-of-world
 * book objects or to find skill books. ReadBookData keeps per-book pages and completion counts for
 * a Sim and turns a finished read into buffs, career credit, skill credit and an event. The stream
 * writer and reader classes share one field order.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using static Sims3.Gameplay.Objects.BookData;

namespace Sims3.Gameplay.Objects
{
    // ================================================================== //

    public class BookGeneralData : BookData
    {
        // Fields =========================================

        private readonly BookData.BookGenres mGenre;

        /// <summary>
        /// Public flag with no effect in this class. Callers set it on the record to mark the
        /// book's source.
        /// </summary>
        public bool FromBookClub = false;

        // Properties =========================================

        public string GenreLocalizedString { get { return GetGenreLocalizedString(mGenre); } }

        public BookData.BookGenres Genre { get { return mGenre; } }


        // Construction

        public BookGeneralData()
        { }

        /// <summary>
        /// Builds a general book from a data row and registers it in two places:
        /// BookGeneralDataList by ID, and GenreToBookData under its genre. The random-pick helpers
        /// below read only the genre map.
        /// </summary>
        public BookGeneralData(XmlDbRow row, int rowIndex)
            : base(row, "BookGeneral", rowIndex)
        {
            // Genre is an optional field
            row.TryGetEnum<BookData.BookGenres>("Genre", out this.mGenre, BookData.BookGenres.None);

            MyType = BookType.General;

            BookGeneralDataList.Add(ID, this);

            // Add the data to the proper genre list for fast retrieval later
            List<BookGeneralData> list = null;
            // Creates a genre's list the first time a book of that genre is loaded. Every later
            // book of the same genre is appended to that shared list.
            if (!GenreToBookData.TryGetValue(mGenre, out list))
            {
                list = new List<BookGeneralData>();
                GenreToBookData.Add(mGenre, list);
            }
            list.Add(this);
        }

        /// <summary>
        /// Returns false in two cases: no book of the genre is loaded, or the inventory refuses the
        /// book. Returns true only when the new book ends up in the Sim's inventory.
        /// </summary>
        public static bool PutRandomBookOfGenreInInventory(BookData.BookGenres genre, Sim s)
        {
            BookGeneral book = GetRandomBookOfGenre(genre);
            if (book == null)
            {
                return false;
            }
            // The book was created out of world by GetRandomBookOfGenre. If the inventory rejects
            // it, it is destroyed so no orphaned object is left behind.
            if (!s.Inventory.TryToAdd(book))
            {
                book.Destroy();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks a genre key from GenreToBookData by index, then delegates to GetRandomBookOfGenre.
        /// Only genres that have at least one loaded book are keys, so any genre picked has a list.
        /// </summary>
        public static BookGeneral GetRandomBookOfRandomAvailableGenre()
        {
            // pick a random genre
            int randomGenre = RandomUtil.GetInt(GenreToBookData.Count - 1);
            //build an array
            BookData.BookGenres[] keys = new BookData.BookGenres[GenreToBookData.Count];
            // The key collection cannot be indexed directly, so it is copied into an array to turn
            // the random integer into a genre.
            GenreToBookData.Keys.CopyTo(keys, 0);
            BookData.BookGenres genreToGrab = keys[randomGenre];

            return BookGeneralData.GetRandomBookOfGenre(genreToGrab);
        }

        /// <summary>
        /// Creates a new out-of-world BookGeneral from a random record of the genre. Returns null
        /// when no book of that genre was loaded.
        /// </summary>
        public static BookGeneral GetRandomBookOfGenre(BookData.BookGenres genre)
        {
            List<BookGeneralData> list = null;
            if (GenreToBookData.TryGetValue(genre, out list))
            {
                BookGeneralData data = RandomUtil.GetRandomObjectFromList<BookGeneralData>(list);
                return BookGeneral.CreateOutOfWorld(data);                
            }

            return null;
        }

        /// <summary>
        /// Despite the parameter name, the search compares against each record's ID, not its title.
        /// A null or empty string returns null without searching.
        /// </summary>
        public static BookGeneral GetBookGeneralByTitle(string title)
        {
            if (!String.IsNullOrEmpty(title))
            {
                foreach (BookGeneralData data in BookGeneralDataList.Values)
                {
                    // Substring match: the first record in the lookup's enumeration order whose ID
                    // contains the text wins. A short string can therefore match more than one
                    // book, and only the first is created.
                    if (data.ID.Contains(title))
                        return BookGeneral.CreateOutOfWorld(data);
                }
            }
            return null;
        }

        public override String GenerateUIStoreItemID()
        {
            // The "BookGeneral_" prefix keeps store item IDs distinct across book kinds that might
            // share an ID.
            return "BookGeneral_" + this.ID;
        }
    }

    // ================================================================== //

    public class BookToddlerData : BookData
    {
        // Fields =========================================

        public enum Kinds
        {
            /// <summary>
            /// Default value used when a row's Kind column cannot be parsed.
            /// </summary>
            None = 0,
            Writing,
            Logic,
            Painting,
            Fun
        };
        /// <summary>
        /// Set only by the row constructor; records built with the parameterless constructor keep
        /// None.
        /// </summary>
        public readonly Kinds Kind;
        // Accessors =========================================

        // Construction

        public BookToddlerData()
        { }

        public BookToddlerData(XmlDbRow row, int rowIndex)
            : base(row, "BookToddler", rowIndex)
        {
            // An unparsable or missing Kind column leaves Kind at None instead of failing the row.
            ParserFunctions.TryParseEnum<Kinds>(row.GetString("Kind"), out this.Kind, Kinds.None, true);

            MyType = BookType.Toddler;

            // Toddler books are registered by ID only; there is no genre grouping for them.
            BookToddlerDataList.Add(ID, this);
        }

        public override String GenerateUIStoreItemID()
        {
            return "BookToddler_" + this.ID;
        }
    }

    /// <summary>
    /// Record for a book written by a Sim. Unlike table-driven books, it is built from
    /// writing-skill state or WrittenBookData and persisted through ExportContent and
    /// ImportContent.
    /// </summary>
    [Persistable]
    public class BookWrittenData : BookData
    {
        // Fields =========================================

        private const uint kBookWrittenGenre = 0x22A6D8F4;
        /// <summary>
        /// Stream key for the quality value in ExportContent and ImportContent.
        /// </summary>
        private const uint kBookWrittenQuality = 0x22A6D8F5;
        /// <summary>
        /// Stream key for the biography subject's SimDescriptionId.
        /// </summary>
        private const uint kBookWrittenBiographySubject = 0x22A6D8F6;

        // Values common to all books
        public override String Title
        {
            // Written books store their title as given, with no localization. Table-driven kinds,
            // such as comics, may override the getter.
            get { return mTitle; }
            set { mTitle = value; }
        }

        /// <summary>
        /// Returns the stored author name as is; the constructors set it from the skill owner's
        /// full name or from WrittenBookData.Author.
        /// </summary>
        public override String Author
        {
            get { return mAuthor; }
            set { mAuthor = value; }
        }

        /// <summary>
        /// Not readonly because ImportContent must assign it after construction.
        /// </summary>
        private BookData.BookGenres mGenre;

        /// <summary>
        /// Defaults to Normal. ImportContent also falls back to Normal when the saved quality is
        /// missing or undefined.
        /// </summary>
        private Writing.WrittenBookQuality mQuality = Writing.WrittenBookQuality.Normal;

        /// <summary>
        /// Set only for biographies. It holds a live Sim, so it is saved as that Sim's description
        /// ID and looked up again on import.
        /// </summary>
        private Sim mBiographySubject = null;
        // Accessors =========================================

        public string GenreString { get { return GetGenreLocalizedString(mGenre); } }

        public BookData.BookGenres Genre { get { return mGenre; } }

        public Writing.WrittenBookQuality Quality { get { return this.mQuality; } }
        public Sim BiographySubject { get { return this.mBiographySubject; } }

        // Construction

        public BookWrittenData()
        { }

        // This is for the W&P books in the bookcase, not used elsewhere!
        public BookWrittenData(Writing skill, string geoState, string materialState)
            : base(skill.CurrentWriting.Title, skill.SkillOwner.FullName, (int)skill.CurrentWriting.NumPages, skill.CurrentWriting.Value, geoState, materialState)
        {
            // All book properties come from the writing skill's in-progress work. The author is
            // the skill owner's full name, passed to the base constructor.
            this.mGenre = skill.CurrentWriting.Genre;
            MyType = BookType.Written;
            this.mQuality = skill.CurrentWriting.Quality;
            this.mBiographySubject = skill.CurrentWriting.BiographySubject;

            // Adds the record to BookWrittenDataList under its ID.
            BookWrittenDataList.Add(ID, this);
        }

        /// <summary>
        /// Takes title, pages, value and genre from the saved WrittenBookData. The author is still
        /// the skill owner's full name, not data.Author.
        /// </summary>
        public BookWrittenData(Writing skill, string geoState, string materialState, WrittenBookData data)
            : base(data.Title, skill.SkillOwner.FullName, (int)data.NumPages, data.Value, geoState, materialState)
        {
            this.mGenre = data.Genre;
            MyType = BookType.Written;
            this.mQuality = data.Quality;
            this.mBiographySubject = data.BiographySubject;

            BookWrittenDataList.Add(ID, this);
        }

        /// <summary>
        /// Unlike the other constructors, this one takes the author and the geometry and material
        /// states from the data itself. Registration is optional, so a caller can build a record
        /// without adding it to BookWrittenDataList.
        /// </summary>
        public BookWrittenData(WrittenBookData data, bool addToBookWrittenDataList)
            : base(data.Title, data.Author, (int)data.NumPages, data.Value, data.GeoState, data.MaterialState)
        {
            this.mGenre = data.Genre;
            MyType = BookType.Written;
            this.mQuality = data.Quality;
            this.mBiographySubject = data.BiographySubject;

            // When addToBookWrittenDataList is false, the record is not in the shared lookup, so
            // code that searches by ID will not find it.
            if (addToBookWrittenDataList)
                BookWrittenDataList.Add(ID, this);
        }

        /// <summary>
        /// Writes the base fields first, then genre, quality and biography subject under their own
        /// keys. The result reflects only the base export.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);

            writer.WriteUint32(kBookWrittenGenre, (uint)this.mGenre);
            writer.WriteUint32(kBookWrittenQuality, (uint)this.mQuality);
            // A missing biography subject is written as 0; ImportContent only looks up the subject
            // when the genre is Biography.
            writer.WriteUint64(kBookWrittenBiographySubject, (this.mBiographySubject == null) ? 0 : this.mBiographySubject.SimDescription.SimDescriptionId);

            return result;
        }

        /// <summary>
        /// Rebuilds the record from the stream and re-registers it. Returns false when the genre is
        /// missing or undefined, or when a biography's subject cannot be found. Otherwise it
        /// returns the base import's result.
        /// </summary>
        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool result = base.ImportContent(resKeyTable, objIdTable, reader);

            uint genre;
            // uint.MaxValue is the default when the key is absent, so it acts as a "missing"
            // marker for the checks below.
            reader.ReadUint32(kBookWrittenGenre, out genre, uint.MaxValue);
            uint quality;
            reader.ReadUint32(kBookWrittenQuality, out quality, uint.MaxValue);
            ulong bioSubject;
            reader.ReadUint64(kBookWrittenBiographySubject, out bioSubject, 0ul);

            // A missing or unknown genre rejects the whole record. Quality, by contrast, falls
            // back to a default.
            if ((genre == uint.MaxValue) || (!Enum.IsDefined(typeof(BookGenres), genre)))
            {
                return false;
            }

            this.mGenre = (BookGenres)genre;
            // Quality is optional: a missing or unknown value becomes Normal and the import
            // continues.
            if ((quality == uint.MaxValue) || (!Enum.IsDefined(typeof(Writing.WrittenBookQuality), quality)))
            {
                this.mQuality = Writing.WrittenBookQuality.Normal;
            }
            else
            {
                this.mQuality = (Writing.WrittenBookQuality)quality;
            }

            // Only biographies need the subject. For other genres a stored 0 is ignored.
            if (this.mGenre == BookGenres.Biography)
            {
                // The stored ID is resolved through SimDescription.Find. If no description is
                // found, the import fails and the record is not registered.
                SimDescription desc = SimDescription.Find(bioSubject);
                if (desc == null)
                {
                    return false;
                }
                this.mBiographySubject = desc.CreatedSim;
            }

            this.MyType = BookData.BookType.Written;

            // Guards against adding the same ID twice when the record is already in the lookup.
            if (!BookData.BookWrittenDataList.ContainsKey(this.ID))
            {
                BookData.BookWrittenDataList.Add(this.ID, this);
            }

            return result;
        }

        public override String GenerateUIStoreItemID()
        {
            // Store ID prefix for Sim-written books.
            return "BookSimWritten_" + this.ID;
        }
    }

    // ================================================================== //

    public class BookSkillData : BookData
    {
        // Fields =========================================

        public readonly string Skill = string.Empty;
        /// <summary>
        /// Lowest skill level this book targets; GetSkillBookData matches on it exactly.
        /// </summary>
        public readonly int MinSkill;
        /// <summary>
        /// Read from the row; not used by the lookup helpers in this class.
        /// </summary>
        public readonly int MaxSkill;
        public readonly float SkillPointsPerPage;
        /// <summary>
        /// Parsed from the Skill column. The display name in Skill is derived from it.
        /// </summary>
        public readonly Skills.SkillNames SkillGuid;
        /// <summary>
        /// Each of these three flags is true when its column holds any non-empty text. A missing
        /// column leaves it false.
        /// </summary>
        public readonly bool OneUse = false;
        public readonly bool UnlockSkill = false;
        public readonly bool ChildCanRead = false;

        // Accessors =========================================

        // Construction

        public BookSkillData()
        { }

        /// <summary>
        /// Reads the skill range and points per page, resolves the skill, and registers the book by
        /// ID.
        /// </summary>
        public BookSkillData(XmlDbRow row, int rowIndex)
            : base(row, "BookSkill", rowIndex)
        {
            MinSkill = row.GetInt("MinSkill");
            MaxSkill = row.GetInt("MaxSkill");
            SkillPointsPerPage = row.GetFloat("SkillPointsPerPage");

            SkillGuid = Skills.SkillManager.sSkillEnumValues.ParseEnumValue(row.GetString("Skill"));
            // The skill name string comes from the static skill object for the parsed enum value,
            // not from the raw column text.
            this.Skill = Skills.SkillManager.GetStaticSkill(SkillGuid).Name;

            OneUse = row.GetIsNonEmpty("OneUse");

            UnlockSkill = row.GetIsNonEmpty("UnlockSkill");

            ChildCanRead = row.GetIsNonEmpty("ChildCanRead");

            MyType = BookType.Skill;

            BookSkillDataList.Add(ID, this);
        }

        /// <summary>
        /// Returns the first book, in enumeration order of BookSkillDataList, whose skill matches
        /// and whose MinSkill equals skillLevel exactly. Returns null when none matches.
        /// </summary>
        public static BookSkillData GetSkillBookData(Skills.SkillNames skill, int skillLevel)
        {
            foreach (BookSkillData data in BookSkillDataList.Values)
            {
                if (((skill == data.SkillGuid) && (data.MinSkill == skillLevel)))
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every book for the skill that a Sim at skillLevel may use. Example: at level 3,
        /// books with MinSkill 0 and 2 are included and one with MinSkill 5 is not. An UnlockSkill
        /// book is always included, whatever its MinSkill.
        /// </summary>
        public static List<BookSkillData> GetAllSkillBookDataUptoLevel(Skills.SkillNames skill, int skillLevel)
        {
            List<BookSkillData> result = new List<BookSkillData>();
            foreach (BookSkillData data in BookSkillDataList.Values)
            {
                if (skill == data.SkillGuid)
                {
                    // The second clause only applies when UnlockSkill is false, so the check
                    // reduces to "unlock book, or MinSkill at most skillLevel".
                    if ((data.UnlockSkill) || ((!data.UnlockSkill) && (data.MinSkill <= skillLevel)))
                    {
                        result.Add(data);
                    }
                }
            }
            return result;
        }

        public override String GenerateUIStoreItemID()
        {
            // Store ID prefix for skill books.
            return "BookSkill_" + this.ID;
        }
    }

    // ================================================================== //

    public class BookRecipeData : BookData
    {
        // Fields =========================================

        public readonly string Recipe = string.Empty;

        // Accessors =========================================

        // Construction

        public BookRecipeData()
        { }

        /// <summary>
        /// Recipe books take their ID from the Recipe column, replacing whatever ID the base
        /// constructor set. Registration and the store ID therefore use the recipe name.
        /// </summary>
        public BookRecipeData(XmlDbRow row, int rowIndex)
            : base(row, "BookRecipe", rowIndex)
        {
            this.Recipe = row.GetString("Recipe");
            // Must run before registration so that BookRecipeDataList is keyed by recipe name.
            this.ID = this.Recipe;

            this.MyType = BookData.BookType.Recipe;

            BookData.BookRecipeDataList.Add(this.ID, this);
        }

        public override string GenerateUIStoreItemID()
        {
            // Because ID equals the recipe name, the store ID becomes "BookRecipe_" followed by
            // that name.
            return "BookRecipe_" + this.ID;
        }

        /// <summary>
        /// Looks the recipe name up in Recipe.NameToRecipeHash and returns its cooking level
        /// requirement.
        /// </summary>
        public int GetRequiredSkillLevel()
        {
            return FoodObjects.Recipe.NameToRecipeHash[this.Recipe].CookingSkillLevelRequired;
        }
    }

    // ================================================================== //

    public class MedicalJournalData : BookData
    {
        // Fields =========================================

        public readonly int CareerLevel = 0;
        /// <summary>
        /// Not readonly: the edition can change after loading. Clone copies its current value.
        /// </summary>
        public int CurrentEdition = 1;

        // Accessors =========================================

        // Construction

        public MedicalJournalData()
        { }

        /// <summary>
        /// Used by Clone to set the readonly CareerLevel. Base fields are left for the caller's
        /// object initializer.
        /// </summary>
        public MedicalJournalData(int careerLevel, int currentEdition, string author)
        {
            CareerLevel = careerLevel;
            CurrentEdition = currentEdition;
            mAuthor = author;
        }
        /// <summary>
        /// Both numeric columns fall back to a default when they do not parse: career level 0,
        /// starting edition 1.
        /// </summary>
        public MedicalJournalData(XmlDbRow row, int rowIndex)
            : base(row, "MedicalJournal", rowIndex)
        {
            this.CareerLevel = ParserFunctions.ParseInt(row.GetString("CareerLevel"), 0);
            this.CurrentEdition = ParserFunctions.ParseInt(row.GetString("StartingEdition"), 1);

            this.MyType = BookType.MedicalJournal;

            // Medical journals are registered by career level rather than by ID, so one journal is
            // expected per level.
            BookData.MedicalJournalDataList.Add(CareerLevel, this);
        }

        /// <summary>
        /// Returns a new record with the same career level, edition and author, and copies the base
        /// fields one by one. Changing the clone's edition leaves the registered original
        /// unchanged.
        /// </summary>
        public MedicalJournalData Clone()
        {
            return new MedicalJournalData(this.CareerLevel, this.CurrentEdition, this.mAuthor)
            {
                Title = this.mTitle,
                Length = this.Length,
                Value = this.Value,
                PagesMinNorm = this.PagesMinNorm,
                PagesMinBW = this.PagesMinBW,
                ID = this.ID,
                GeometryState = this.GeometryState,
                MaterialState = this.MaterialState,
                MyType = this.MyType,
                RowIndex = this.RowIndex,
                NotInBookStore = this.NotInBookStore,
            };
        }

        /// <summary>
        /// Localizes the stored title key with the Sim and edition number as arguments, so the text
        /// can include the edition.
        /// </summary>
        public string GetTitle(SimDescription Actor, int edition)
        {
            return Localization.LocalizeString(this.mTitle, Actor, edition);
        }

        public override String GenerateUIStoreItemID()
        {
            // Store ID prefix for medical journals.
            return "BookMedicalJournal_" + this.ID;
        }
    }

    // ================================================================== //

    public class SheetMusicData : BookData
    {
        // Fields =========================================

        public readonly int SkillLevel = 0;
        /// <summary>
        /// Stays null when the row returns early, before the composition is looked up.
        /// </summary>
        public readonly Skills.Guitar.Composition Composition = null;
        public readonly Skills.SkillNames SkillName;

        // Accessors =========================================
        // Construction

        public SheetMusicData()
        { }

        /// <summary>
        /// Rows whose SkillName does not parse, or whose skill is not a BandSkill, return early.
        /// Such rows keep MyType unset and are never added to SheetMusicDataList.
        /// </summary>
        public SheetMusicData(XmlDbRow row, int rowIndex)
            : base(row, "SheetMusic", rowIndex)
        {
            // Early exit: the remaining fields keep their defaults and the record is not
            // registered.
            if (!ParserFunctions.TryParseEnum<Skills.SkillNames>(row.GetString("SkillName"), out SkillName, Skills.SkillNames.None))
                return;

            this.SkillLevel = ParserFunctions.ParseInt(row.GetString("SkillLevel"), 0);

            Skills.BandSkill skill = Skills.SkillManager.GetStaticSkill(SkillName) as Skills.BandSkill;
            if (skill == null)
                return;

            // The composition is looked up on the band skill from the row's AudioClip value.
            this.Composition = skill.GetComposition(row["AudioClip"]);

            MyType = BookType.SheetMusic;

            // Reached only when both the skill name and the band skill check passed.
            BookData.SheetMusicDataList.Add(ID, this);
        }

        public override String GenerateUIStoreItemID()
        {
            // Store ID prefix for sheet music.
            return "SheetMusic_" + this.ID;
        }
    }

    // ================================================================== //

    public class BookFishData : BookData
    {
        // Fields =========================================
        public readonly int SkillLevel = 0;

        /// <summary>
        /// Filled from a comma-separated FishTypes column. Minnow is passed to the parser as its
        /// default.
        /// </summary>
        public readonly List<Fishing.FishType> FishTypes = null;

        // Accessors =========================================

        // Construction

        public BookFishData()
        { }

        /// <summary>
        /// Reads the skill level (0 if unparsable) and fish type list, then registers the book by
        /// ID.
        /// </summary>
        public BookFishData(XmlDbRow row, int rowIndex)
            : base(row, "BookFish", rowIndex)
        {
            this.SkillLevel = ParserFunctions.ParseInt(row.GetString("SkillLevel"), 0);

            ParserFunctions.TryParseCommaSeparatedList<Fishing.FishType>(row["FishTypes"], out FishTypes, Fishing.FishType.Minnow);

            MyType = BookType.FishBook;

            BookData.FishBookDataList.Add(ID, this);
        }

        public override String GenerateUIStoreItemID()
        {
            // Store ID prefix for fish books.
            return "FishBook_" + this.ID;
        }
    }

    // ================================================================== //

    public class BookAlchemyRecipeData : BookData
    {
        // Fields =========================================

        public readonly string AlchemyRecipeKey = string.Empty;

        // Accessors =========================================

        // Construction

        public BookAlchemyRecipeData()
        { }

        /// <summary>
        /// Stores only the recipe key. The recipe itself is looked up when GetRequiredSkillLevel is
        /// called.
        /// </summary>
        public BookAlchemyRecipeData(XmlDbRow row, int rowIndex)
            : base(row, "BookAlchemyRecipe", rowIndex)
        {
            AlchemyRecipeKey = row.GetString("AlchemyRecipeKey");

            MyType = BookType.AlchemyRecipe;

            BookData.BookAlchemyRecipeDataList.Add(ID, this);
        }

        /// <summary>
        /// Store ID prefix for alchemy recipe books.
        /// </summary>
        public override String GenerateUIStoreItemID()
        {
            return "BookAlchemyRecipe_" + this.ID;
        }

        /// <summary>
        /// Returns the spellcraft level the recipe needs, or 0 when the key does not match a known
        /// alchemy recipe.
        /// </summary>
        public int GetRequiredSkillLevel()
        {
            Objects.Alchemy.AlchemyRecipe recipe = Objects.Alchemy.AlchemyRecipe.GetAlchemyRecipe(this.AlchemyRecipeKey);
            if (recipe != null)
            {
                return recipe.SpellcraftSkillLevelRequired;
            }
            return 0;
        }
    }

    // ================================================================== //
    public class BookComicData : BookData
    {
        // Fields =========================================
        public int mMaxIssues;
        /// <summary>
        /// Value of the last issue. RandomizeIssueAndValue scales Value down toward this as the
        /// issue number rises.
        /// </summary>
        public int mMinValue;
        /// <summary>
        /// Value of issue 1, the most valuable issue.
        /// </summary>
        public int mMaxValue;
        /// <summary>
        /// Starts equal to mMaxIssues and is changed by RandomizeIssueAndValue. The Title getter
        /// reads it.
        /// </summary>
        public int mIssueNumber;
        /// <summary>
        /// Always Comic; there is no column or setter for it.
        /// </summary>
        private readonly BookData.BookGenres mGenre = BookData.BookGenres.Comic;

        // Accessors =========================================

        public override string Title
        {
            // Single-issue comics localize the title key alone. Multi-issue comics pass the
            // current issue number so the text can show it.
            get
            {
                if (this.mMaxIssues <= 1)
                {
                    return Localization.LocalizeString(mTitle);
                }
                else
                {
                    return Localization.LocalizeString(mTitle, mIssueNumber);
                }
            }
            set { mTitle = value; }
        }

        public string GenreLocalizedString { get { return GetGenreLocalizedString(mGenre); } }

        public BookData.BookGenres Genre { get { return mGenre; } }

        // Construction

        public BookComicData()
        { }

        /// <summary>
        /// Issue count and value range come from the row. Convert.ToInt32 throws on non-numeric
        /// text. The vintage flag decides which of two lookups the comic is registered in.
        /// </summary>
        public BookComicData(XmlDbRow row, int rowIndex, bool vintage)
                    :base(row, "BookComics", rowIndex)
        {
            // Value starts at the minimum, and the issue number starts at the last issue, matching
            // the value formula below for that issue.
            Value = mMinValue = System.Convert.ToInt32(row.GetString("MinValue"));
            mMaxValue = System.Convert.ToInt32(row.GetString("MaxValue"));
            mIssueNumber = mMaxIssues = System.Convert.ToInt32(row.GetString("MaxIssues"));
            MyType = BookType.Comic;
            if (vintage)
            {
                BookData.BookVintageComicDataList.Add(ID, this);
            }
            else
            {
                BookData.BookComicDataList.Add(ID, this);
            }
        }

        /// <summary>
        /// Rolls an issue number and sets Value from it. Lower issues are worth more, falling
        /// linearly from mMaxValue for issue 1 to mMinValue for the last issue. Returns the new
        /// value with the title for that issue.
        /// </summary>
        public Pair<int, string> RandomizeIssueAndValue()
        {
            // With one issue or fewer there is nothing to roll, and the formula below would divide
            // by zero. The current value and title are returned unchanged.
            if (mMaxIssues <= 1)
            {
                return new Pair<int, string>(Value, Title);
            }

            mIssueNumber = RandomUtil.GetInt(1, mMaxIssues);

            // Fraction of the value range left for this issue. Example with 5 issues, values 10 to
            // 50: issue 3 gives f = 1 - 2/4 = 0.5; issue 1 gives 1; issue 5 gives 0.
            float f = 1f - ((float)(mIssueNumber - 1) / (float)(mMaxIssues - 1));

            float newVal = (float)(mMaxValue - mMinValue);

            newVal *= f;

            // Continuing the example: the range of 40 times 0.5 is 20, plus the minimum 10, gives
            // a Value of 30. Convert.ToInt32 rounds the float to the nearest integer.
            Value = System.Convert.ToInt32(newVal) + mMinValue;
                        
            return new Pair<int, string>(Value, Title);
        }

        public override String GenerateUIStoreItemID()
        {
            // Store ID prefix for comic books.
            return "ComicBook_" + this.ID;
        }

        /// <summary>
        /// Returns the raw title key without localization or issue number, unlike the Title getter.
        /// </summary>
        public String GetTitleString()
        {
            return mTitle;
        }
    }

    // ================================================================== //
    // Academic textbook class
    public class AcademicTextBookData : BookData
    {
        // Fields =========================================
        private Sims3.Gameplay.Academics.AcademicDegreeNames mDegreeName;

        // Accessors =========================================
        public Sims3.Gameplay.Academics.AcademicDegreeNames DegreeName
        {
            get
            {
                return mDegreeName;
            }
        }


        // Construction

        public AcademicTextBookData()
        { }

        /// <summary>
        /// Used by Clone to set the degree and author; the remaining base fields come from Clone's
        /// object initializer.
        /// </summary>
        public AcademicTextBookData(Sims3.Gameplay.Academics.AcademicDegreeNames degreeName, string author)
        {
            mDegreeName = degreeName;
            mAuthor = author;
        }

        /// <summary>
        /// MyType is set before the degree is parsed. A row with an unknown degree therefore keeps
        /// its type but is not registered.
        /// </summary>
        public AcademicTextBookData(XmlDbRow row, int rowIndex)
                    : base(row, "AcademicTextBook", rowIndex)
        {
            MyType = BookType.AcademicTextBook;

            // Unparsable degree: mDegreeName stays Undefined and the record is skipped.
            if (!ParserFunctions.TryParseEnum<Sims3.Gameplay.Academics.AcademicDegreeNames>(row.GetString("Degree"), out mDegreeName, Sims3.Gameplay.Academics.AcademicDegreeNames.Undefined))
                return;

            AcademicTextBookDataList.Add(ID, this);
        }

        /// <summary>
        /// Returns a new record with the same degree and author and copies the base fields, so
        /// callers can change the copy without touching the registered original.
        /// </summary>
        public AcademicTextBookData Clone()
        {
            return new AcademicTextBookData(this.mDegreeName, this.mAuthor)
            {
                Title = this.mTitle,
                Length = this.Length,
                Value = this.Value,
                PagesMinNorm = this.PagesMinNorm,
                PagesMinBW = this.PagesMinBW,
                ID = this.ID,
                GeometryState = this.GeometryState,
                MaterialState = this.MaterialState,
                MyType = this.MyType,
                RowIndex = this.RowIndex,
                NotInBookStore = this.NotInBookStore,
            };
        }

        /// <summary>
        /// Localizes the title key with the Sim and edition number as arguments.
        /// </summary>
        public string GetTitle(SimDescription Actor, int edition)
        {
            return Localization.LocalizeString(this.mTitle, Actor, edition);
        }

        public override String GenerateUIStoreItemID()
        {
            // Store ID prefix for academic textbooks.
            return "AcademicTextBook_" + this.ID;
        }
    }

    // ================================================================== //

    [Persistable]
    public class ReadBookData : IExportableContent
    {
        // Fields =========================================

        private const uint kHashBookId = 0x080019A7;
        /// <summary>
        /// Each field is saved under its own stream key. Import reads back by key, so the order of
        /// the read calls does not have to match the writes.
        /// </summary>
        private const uint kHashCurrentPage = 0x080019AE;
        private const uint kHashTimesRead = 0x080019B1;
        private const uint kHashTimeFinished = 0x080019B5;

        /// <summary>
        /// Matches the key this entry is stored under in the Sim's ReadBookDataList when it was
        /// created by UpdateBookProgress or GetBookProgress.
        /// </summary>
        public string BookID;
        /// <summary>
        /// Pages read in the current pass. It returns to 0 whenever the book is finished, so it
        /// never holds a full length.
        /// </summary>
        public float CurrentPage;
        /// <summary>
        /// Number of completed reads; the first-finish rewards are granted when it becomes 1.
        /// </summary>
        public int TimesRead;
        /// <summary>
        /// Time of the most recent finish. WhenSimFinishedBook returns it only once TimesRead is
        /// above 0.
        /// </summary>
        public DateAndTime TimeFinished;

        // Accessors =========================================

        public ReadBookData()
        { }

        #region IExportableContent Members

        /// <summary>
        /// Saves all four fields; the finish time is stored as its tick count.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteString(kHashBookId, BookID);
            writer.WriteFloat(kHashCurrentPage, CurrentPage);
            writer.WriteInt32(kHashTimesRead, TimesRead);
            writer.WriteInt64(kHashTimeFinished, TimeFinished.Ticks);
            return true;
        }

        /// <summary>
        /// Missing keys fall back to: an empty ID, page 0, zero reads, and the current clock ticks
        /// as the finish time.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadString(kHashBookId, out BookID, string.Empty);
            reader.ReadFloat(kHashCurrentPage, out CurrentPage, 0f);
            reader.ReadInt32(kHashTimesRead, out TimesRead, 0);
            this.TimeFinished = new DateAndTime(); // This fixes an exception: "Current channel name isn't same as parameter channel name."
            reader.ReadInt64(kHashTimeFinished, out TimeFinished.Ticks, SimClock.CurrentTicks);
            return true;
        }

        #endregion

        /// <summary>
        /// Same as the full overload, with updateProgressEvenOnNPC set to false.
        /// </summary>
        public static bool UpdateBookProgress(Sim Actor, Book book, float pagesRead)
        {
            return UpdateBookProgress(Actor, book, pagesRead, false);
        }

        /// <summary>
        /// Adds pages to the Sim's progress for this book and creates the progress entry on first
        /// use. On finishing it resets the page count and grants rewards. Returns true only when
        /// the book was finished and is not a skill book.
        /// </summary>
        public static bool UpdateBookProgress(Sim Actor, Book book, float pagesRead, bool updateProgressEvenOnNPC)
        {
            BookData data = book.Data;

            ReadBookData readBookData;
            if (!Actor.ReadBookDataList.TryGetValue(data.ID, out readBookData))
            {
                readBookData = new ReadBookData();
                Actor.ReadBookDataList.Add(data.ID, readBookData);
                readBookData.BookID = data.ID;
            }

            // Example: a 100-page book at page 95 plus 10 pages reaches 105. That finishes the
            // book, and the extra 5 pages are not carried into the next read.
            readBookData.CurrentPage += pagesRead;

            if (Actor.ProgressMeter != null)
            {
                // The meter shows the fraction read, clamped to 0..1 so an overshoot on the final
                // step still reads as full.
                ProgressMeter.UpdateProgressMeter(Actor, MathUtils.Clamp((readBookData.CurrentPage / data.Length), 0f, 1f), Book.ReadingGlow, updateProgressEvenOnNPC);
            }

            if (readBookData.CurrentPage >= data.Length)
            {
                // Resetting to 0 starts a new pass. HasSimStartedBook then reports false until the
                // Sim reads again.
                readBookData.CurrentPage = 0;
                // The masterpiece buff is checked before TimesRead is incremented, so it is
                // granted only on the first finish.
                if (readBookData.TimesRead == 0)
                {
                    BookWrittenData wData = data as BookWrittenData;
                    if (wData != null)
                    {
                        if (wData.Genre == BookGenres.Masterpiece)
                        {
                            Actor.BuffManager.AddElement(ActorSystems.BuffNames.ReadAMasterpiece, ActorSystems.Origin.FromMasterpiece);
                        }
                    }
                }

                readBookData.TimesRead++;
                readBookData.TimeFinished = SimClock.CurrentTime();

                //Medical
                Careers.Medical medCareer = Actor.Occupation as Careers.Medical;
                // Career credit is given only on the first finish, and only while the Sim's
                // current medical level tracks the journal metric.
                if ((data is MedicalJournalData) && (readBookData.TimesRead == 1) && (medCareer != null) && medCareer.CurLevel.HasMetricType(typeof(Careers.Medical.MetricMedicalJournals)) == true)
                {
                    medCareer.FinishedMedicalJournal();
                }

                //New Nerd has no skill to use a comic book to do something, they just like to read them to get fun
                Skills.InfluenceSkillNerd nerdSkill = Actor.SkillManager.GetElement(Skills.SkillNames.InfluenceNerd) as Skills.InfluenceSkillNerd;
                // Comic reads count toward the nerd skill only on the first finish of each comic
                // and only if the Sim has that skill.
                if ((data is BookComicData) && (readBookData.TimesRead == 1) && (nerdSkill != null))
                {
                    nerdSkill.AddComicBooksRead();
                }

                // Sent on every finish, including re-reads.
                EventSystem.EventTracker.SendEvent(EventSystem.EventTypeId.kReadBook, Actor, book);

                // Skill books are excluded from the true result even though their progress and
                // finish are recorded above.
                return !(book is BookSkill);
            }

            return false;
        }

        /// <summary>
        /// True once the book has been finished at least once. Resetting CurrentPage does not
        /// affect this.
        /// </summary>
        public static bool HasSimFinishedBook(Sim Actor, string bookID)
        {
            ReadBookData readBookData;
            if (Actor.ReadBookDataList.TryGetValue(bookID, out readBookData))
            {
                if (readBookData.TimesRead > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns 0 when the Sim has no entry for the book.
        /// </summary>
        public static int TimesSimFinishedBook(Sim Actor, string bookID)
        {
            ReadBookData readBookData;
            if (Actor.ReadBookDataList.TryGetValue(bookID, out readBookData))
            {
                return readBookData.TimesRead;
            }

            return 0;
        }

        /// <summary>
        /// Counts the entries with at least one completed read. Each entry is looked up again
        /// through its own BookID, which matches its key for entries created by UpdateBookProgress
        /// or GetBookProgress.
        /// </summary>
        public static int NumBooksFinished(Sim Actor)
        {
            int count = 0;

            foreach (ReadBookData readBookData in Actor.ReadBookDataList.Values)
            {
                if (HasSimFinishedBook(Actor, readBookData.BookID))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// A never-finished or unknown book returns a zero time instead of null.
        /// </summary>
        public static DateAndTime WhenSimFinishedBook(Sim Actor, string bookID)
        {
            ReadBookData readBookData;
            if (Actor.ReadBookDataList.TryGetValue(bookID, out readBookData))
            {
                if (readBookData.TimesRead > 0)
                {
                    return readBookData.TimeFinished;
                }
            }

            return new DateAndTime(0);
        }

        /// <summary>
        /// True only while pages are in progress. After a finish CurrentPage is 0, so a finished
        /// book that has not been reopened returns false even when includeFinished is set.
        /// includeFinished only matters for re-reads in progress.
        /// </summary>
        public static bool HasSimStartedBook(SimDescription description, string bookID, bool includeFinished)
        {
            ReadBookData readBookData;
            if (description.ReadBookDataList.TryGetValue(bookID, out readBookData))
            {
                if (readBookData.CurrentPage > 0f)
                {
                    if (includeFinished)
                        return true;
                    if (readBookData.TimesRead == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same check through the Sim's description.
        /// </summary>
        public static bool HasSimStartedBook(Sim Actor, string bookID, bool includeFinished)
        {
            return HasSimStartedBook(Actor.SimDescription, bookID, includeFinished);
        }

        /// <summary>
        /// Returns the fraction read in the current pass. As a side effect it creates an empty
        /// progress entry when the Sim has none, so the call is not read-only.
        /// </summary>
        public static float GetBookProgress(Sim Actor, Book book)
        {
            BookData data = book.Data;
            ReadBookData readBookData;

            if (!Actor.ReadBookDataList.TryGetValue(data.ID, out readBookData))
            {
                readBookData = new ReadBookData();
                Actor.ReadBookDataList.Add(data.ID, readBookData);
                readBookData.BookID = data.ID;
            }

            return readBookData.CurrentPage / data.Length;
        }
    }

    /// <summary>
    /// Plain container for a book a Sim is writing or has written. BookWrittenData and the stream
    /// classes below read from it and fill it.
    /// </summary>
    [Persistable]
    public class WrittenBookData
    {
        // Fields =========================================

        public string Author;
        public string Title;
        public string GeoState = string.Empty;
        public string MaterialState = string.Empty;
        /// <summary>
        /// Serialized by the stream writer. Nothing else in this file reads it.
        /// </summary>
        public float PercentComplete;
        public int NumPages;
        public BookData.BookGenres Genre;
        public Writing.WrittenBookQuality Quality;
        public int Royalty;
        public int Value;
        public bool HasReceivedAdviceFromBoss;
        /// <summary>
        /// Live Sim reference; the stream writer does not save it.
        /// </summary>
        public Sim BiographySubject;

        // Accessors =========================================

        // Construction

        public WrittenBookData()
        { }
    }


    /// <summary>
    /// Writes WrittenBookData in a fixed binary order that WrittenBookPropertyStreamReader reads
    /// back field by field. The two must be changed together.
    /// </summary>
    class WrittenBookPropertyStreamWriter : PropertyStreamWriter
    {
        // Methods

        public bool Export(WrittenBookData data)
        {
            int version = 0;	// original version
            // Version 0 leads each record. The reader rejects anything above 0.
            mStream.Write(version);

            // Author, GeoState, MaterialState and BiographySubject are not written, so after
            // import they keep their defaults.
            base.WriteString(data.Title);			// Title
            mStream.Write(data.PercentComplete);	// PercentComplete
            mStream.Write((int)data.NumPages);		// NumPages
            mStream.Write((uint)data.Genre);		// Genre
            mStream.Write((uint)data.Quality);      // Quality
            mStream.Write((int)data.Royalty);		// Royalty
            mStream.Write((int)data.Value);			// Value
            mStream.Write(data.HasReceivedAdviceFromBoss);		//	HasReceivedAdviceFromBoss

            return true;
        }

        /// <summary>
        /// Writes a version, then the entry count, then each entry. Each entry carries its own
        /// version prefix.
        /// </summary>
        public bool Export(WrittenBookData[] data)
        {
            // Written as an unsigned value; the reader reads it back as a four-byte Int32, the
            // same width.
            uint version = 0;										//	original version
            mStream.Write(version);

            int numEntries = data.Length;							//	num entries to write
            mStream.Write(numEntries);

            for (int i = 0; i < numEntries; i++)
            {
                Export(data[i]);
            }

            return true;
        }

    }  // end WrittenBookPropertyStreamWriter

    /// <summary>
    /// Reads the layout written by WrittenBookPropertyStreamWriter in the same field order. The two
    /// must be changed together.
    /// </summary>
    class WrittenBookPropertyStreamReader : PropertyStreamReader
    {
        // Methods
        public bool Import(out WrittenBookData data)
        {
            // data is set to null first so every false return leaves the out parameter null.
            data = null;

            if (mStream == null)
            {
                return false;
            }

            // Any version above 0 is treated as unreadable.
            int version = mStream.ReadInt32();
            if (version > 0)
            {
                return false;
            }

            data = new WrittenBookData();
            // A failed title read discards the half-filled record.
            if (!base.ReadString(out data.Title))
            {
                data = null;
                return false;
            }

            data.PercentComplete = mStream.ReadSingle();
            data.NumPages = mStream.ReadInt32();
            // Genre and quality were written as unsigned values and are read back as Int32 before
            // the enum cast, which gives the same bits.
            data.Genre = (BookData.BookGenres)mStream.ReadInt32();
            data.Quality = (Writing.WrittenBookQuality)mStream.ReadInt32();
            data.Royalty = mStream.ReadInt32();
            data.Value = mStream.ReadInt32();
            data.HasReceivedAdviceFromBoss = mStream.ReadBoolean();

            return true;
        }

        /// <summary>
        /// Reads the version and count, then each entry. An entry that fails to read stops the
        /// loop: the array holds only the entries read before it, and true is still returned.
        /// </summary>
        public bool Import(out WrittenBookData[] data)
        {
            data = null;
            if (mStream == null)
            {
                return false;
            }

            int version = mStream.ReadInt32();
            if (version > 0)
            {
                data = null;
                return false;
            }

            List<WrittenBookData> all = new List<WrittenBookData>();
            // The count comes from the stream. A count of 0 or less yields an empty array.
            int num = mStream.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                WrittenBookData writtenData;
                if (!Import(out writtenData))
                {
                    // Stops at the first bad entry instead of skipping it, because the stream
                    // position after a partial read is no longer aligned to the next entry.
                    break;
                }
                all.Add(writtenData);
            }
            data = all.ToArray();
            return true;
        }
    }  // end WrittenBookPropertyStreamReader
}
