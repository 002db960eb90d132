/*
 * Runs the bartending skill's side of the game's skill lifecycle, picker UI, journal, save data
 * and drink logic. Lifecycle hooks add an active conversation topic and a tutorial lesson. The
 * picker builds header and row columns whose order must match. The journal builds stat and
 * opportunity lists, and the completion properties read the same counters and collections that
 * ImportContent, ExportContent, MergeTravelData and CreateNewDrink write. Static helpers apply a
 * drink's effects to whoever drinks it, choose what a patron orders at a venue, and work out how
 * long a drink takes to make.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using System.Linq;
using Sims3.Gameplay;
using System;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
namespace Sims3.Gameplay.Skills
{
    ///<summary>
    /// The bartending skill.
    /// </summary>
    public partial class Bartending : Skill
    {
        /// <summary>
        /// Adds the topic only when the owner's description currently has an instantiated Sim.
        /// OnInstantiated and SkillLeveledUp both call it, so a level-up after the Sim exists gives
        /// another chance to add a topic that an earlier call skipped.
        /// </summary>
        private void AddActiveTopic()
        {
            Sim createdSim = SkillOwner.CreatedSim;
            if (createdSim != null)
            {
                ActiveTopic.AddToSim(createdSim, "Bartending Skill");
            }
        }

        ///<summary>
        /// Duplicates an instance of this skill intended for a specific sim.
        /// </summary>
        /// <remarks>
        /// If you maintain any non simple data in your skill, you must override this method 
        /// to perform a deep copy.
        /// </remarks>
        public override Skill Clone(SimDescription owner)
        {
            // base.Clone produces the copy, and every collection is then replaced with a new empty
            // one. The clone therefore never shares containers with the source and starts with no
            // custom drinks, lot helpers, per-mood or per-recipe counts, learn chances or pending
            // names. Scalar counters keep whatever base.Clone gave them.
            Bartending bartending = (Bartending)base.Clone(owner);
            bartending.mUniqueDrinks = new List<CustomDrinkData>();
            bartending.mLots = new PairedListDictionary<ulong, LotHelper>();
            bartending.mNumberOfSpecificMoodDrinksMade = new PairedListDictionary<DrinkMood, int>();
            bartending.mNumberOfDataDrinksMade = new PairedListDictionary<string, int>();
            bartending.mDataDrinkLearnChances = new PairedListDictionary<string, float>();
            bartending.mDrinksAboutToBeNamed = new PairedListDictionary<ulong, CustomDrinkData>();
            return bartending;
        }
        /// <summary>
        /// Called when the skill is initially instantiated on a sim. This
        /// allows for common initialization across skill instances.
        /// </summary>
        public override void OnInstantiated()
        {
            this.AddActiveTopic();
        }
        /// <summary>
        /// Called when the skill is added on a sim.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            base.OnSkillAddition(suppressTNS);
            // The lesson is skipped while a character import on game load is in progress.
            // CreatedSim is passed as is and may be null.
            if (!CharacterImportOnGameLoad.InProgress)
            {
                Tutorialette.TriggerLesson(Lessons.Bartending, this.SkillOwner.CreatedSim);
            }
        }
        ///<summary>
        /// Called when the skill has leveled up with the mLevel value being the new level.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();
            // Runs after base.SkillLeveledUp, so the topic is added once the new level is in
            // place.
            this.AddActiveTopic();
        }
        ///<summary>
        /// This method is called to retrieve the column headers to be used by the object picker dialog.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            // The name column is 225 wide. Below the naming level it widens to 384 on every page.
            // At or above that level it stays 225 even on pages that do not get the named-after
            // header.
            int width = 225;
            if (this.SkillLevel < Bartending.kNameDrinkAfterLevelRequired)
            {
                width = 384;
            }
            List<HeaderInfo> list = new List<HeaderInfo>();
            list.Add(new HeaderInfo("Gameplay/Skills/Bartending:RecipeListName", "Gameplay/Skills/Bartending:RecipeListNameTooltip", width));
            list.Add(new HeaderInfo("Gameplay/Skills/Bartending:RecipeListMood", "Gameplay/Skills/Bartending:RecipeListMoodTooltip", 90));
            // Page 2 adds the quality header and, from kNameDrinkAfterLevelRequired on, the
            // named-after header. This matches the four columns CreateCustomDrinkUi builds when
            // showNamedAfterColumn is true: name, mood, quality, named-after. Other pages carry
            // only the two columns that CreateDataDrinkUi builds.
            if (page == 2)
            {
                list.Add(new HeaderInfo("Gameplay/Skills/Bartending:RecipeListQuality", "Gameplay/Skills/Bartending:RecipeListQualityTooltip", 90));
                if (this.SkillLevel >= Bartending.kNameDrinkAfterLevelRequired)
                {
                    list.Add(new HeaderInfo("Gameplay/Skills/Bartending:RecipeListNamedAfter", "Gameplay/Skills/Bartending:RecipeListNamedAfterTooltip"));
                }
            }
            return list;
        }
        /// <summary>
        /// This property returns the picker tabs that list the known drinks
        /// and, if there are any, the unique drinks of this sim.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                List<TabInfo> list = new List<TabInfo>();
                List<RowInfo> dataDrinkRows = new List<RowInfo>();
                // Keys that GetDrinkData cannot resolve are dropped, so the row count can be lower
                // than the number of known keys.
                foreach (string current in this.DataDrinksKnown)
                {
                    Bartending.DrinkData drinkData = Bartending.GetDrinkData(current);
                    if (drinkData != null)
                    {
                        dataDrinkRows.Add(Bartending.CreateDataDrinkUi(drinkData));
                    }
                }
                // The recipe tab is always added, even when it has no rows.
                list.Add(new TabInfo("coupon", LocalizeString("RecipeListDataHeaderName", new object[0]), dataDrinkRows));
                // The custom-drink tab is added only when at least one custom drink exists, so the
                // result holds one or two tabs, recipes first.
                if (this.mUniqueDrinks.Count <= 0)
                {
                    return list;
                }
                List<RowInfo> uniqueDrinkRows = new List<RowInfo>();
                foreach (Bartending.CustomDrinkData customDrink in this.mUniqueDrinks)
                {
                    // The named-after flag uses the same level test as HeaderInfo, so rows and
                    // headers agree on the column count.
                    uniqueDrinkRows.Add(Bartending.CreateCustomDrinkUi(customDrink, false, this.SkillLevel >= Bartending.kNameDrinkAfterLevelRequired));
                }
                list.Add(new TabInfo("coupon", LocalizeString("RecipeListHeaderName", new object[0]), uniqueDrinkRows));
                return list;
            }
        }
        /// <summary>
        /// Overload that never shows the named-after column.
        /// </summary>
        private static RowInfo CreateCustomDrinkUi(CustomDrinkData data, bool isSimpleView)
        {
            return Bartending.CreateCustomDrinkUi(data, isSimpleView, false);
        }
        /// <summary>
        /// The simple view yields two columns: thumbnail with name, then quality. The full view
        /// yields the name with a rename button, mood, quality, and optionally named-after. Each
        /// rename button gets its own CustomDrinkUiRenameHelper wrapping this drink, so a click
        /// acts on the row it belongs to.
        /// </summary>
        private static RowInfo CreateCustomDrinkUi(CustomDrinkData data, bool isSimpleView, bool showNamedAfterColumn)
        {
            List<ColumnInfo> list = new List<ColumnInfo>();
            ThumbAndTextColumn thumbAndTextColumn;
            if (isSimpleView)
            {
                thumbAndTextColumn = new ThumbAndTextColumn(data.GetThumbnailKey(), data.Name);
            }
            else
            {
                thumbAndTextColumn = new ThumbAndTextWithButtonColumn(data.GetThumbnailKey(), data.Name, 0f, true, true, new UIEventHandler<UIButtonClickEventArgs>(new Bartending.CustomDrinkUiRenameHelper(data).Callback));
            }
            list.Add(thumbAndTextColumn);
            if (!isSimpleView)
            {
                list.Add(new TextColumn(Bartending.GetLocalizedMoodName(data.Mood)));
            }
            TextColumn textColumn = new TextColumn(QualityHelper.GetQualityLocalizedString(data.Quality));
            // The sort value is the numeric Quality, so sorting follows quality rank rather than
            // the localized text.
            textColumn.SortValue = (int)data.Quality;
            textColumn.TextColor = QualityHelper.sQualityToTooltipColorHash[data.Quality];
            list.Add(textColumn);
            if (!isSimpleView)
            {
                if (showNamedAfterColumn)
                {
                    ColumnInfo columnInfo = null;
                    // A NamedAfterId of zero means the drink is not named after anyone.
                    if (data.NamedAfterId != 0uL)
                    {
                        // A full SimDescription is tried first and a MiniSimDescription second, so
                        // Sims known only through the lighter description still get a name and
                        // picture.
                        IMiniSimDescription miniSimDescription = SimDescription.Find(data.NamedAfterId);
                        if (miniSimDescription == null)
                        {
                            miniSimDescription = MiniSimDescription.Find(data.NamedAfterId);
                        }
                        if (miniSimDescription != null)
                        {
                            ThumbnailKey thumbnailKey = ThumbnailKey.kInvalidThumbnailKey;
                            // Dead Sims use the deceased thumbnail.
                            if (miniSimDescription.IsDead)
                            {
                                thumbnailKey = miniSimDescription.GetDeceasedThumbnailKey(ThumbnailSize.Small, 0);
                            }
                            else
                            {
                                thumbnailKey = miniSimDescription.GetThumbnailKey(ThumbnailSize.Small, 0);
                            }
                            columnInfo = new ThumbAndTextColumn(thumbnailKey, miniSimDescription.FullName);
                        }
                        else
                        {
                            // When neither lookup finds the Sim, the row falls back to a
                            // question-mark icon and the full name stored on the drink.
                            columnInfo = new ThumbAndTextColumn(new ThumbnailKey(new ResourceKey(Bartending.kIconQuestionMarkHash, 796721156u, 0u), ThumbnailSize.Small), data.NamedAfterFullName);
                        }
                    }
                    // When no named-after column was built, for example when the id is zero, an
                    // empty placeholder is added so the row keeps as many columns as the headers.
                    list.Add(columnInfo ?? new ThumbAndTextColumn(ThumbnailKey.kInvalidThumbnailKey, string.Empty, 0f, false));
                }
            }
            return new RowInfo(data, list);
        }
        /// <summary>
        /// Recipe rows have two columns, name and mood, matching the non-page-2 headers.
        /// </summary>
        private static RowInfo CreateDataDrinkUi(DrinkData data)
        {
            List<ColumnInfo> list = new List<ColumnInfo>();
            list.Add(new ThumbAndTextColumn(data.GetThumbnailKey(), data.GetLocalizedName()));
            list.Add(new TextColumn(Bartending.GetLocalizedMoodName(data.Mood)));
            return new RowInfo(data, list);
        }
        ///<summary>
        /// Creates the tracked stats and lifetime opportunities shown in the skill journal.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            // Both lists are rebuilt from scratch on each call. TrackedStats and
            // LifetimeOpportunities return whatever this method last stored.
            this.mTrackedStats = new List<ITrackedStat>();
            this.mTrackedStats.Add(new Bartending.TrackedStatTotalDrinksMade(this));
            this.mTrackedStats.Add(new Bartending.TrackedStatTotalDrinksTerrible(this));
            this.mTrackedStats.Add(new Bartending.TrackedStatTotalDrinksGreat(this));
            this.mTrackedStats.Add(new Bartending.TrackedStatTotalDrinksUnique(this));
            this.mTrackedStats.Add(new Bartending.TrackedStatTotalDrinksServed(this));
            this.mTrackedStats.Add(new Bartending.TrackedStatTotalMoneyEarned(this));
            this.mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            this.mLifetimeOpportunities.Add(new Bartending.LifetimeOpportunityMoodDrinks(this));
            this.mLifetimeOpportunities.Add(new Bartending.LifetimeOpportunityTotalDrinks(this));
            this.mLifetimeOpportunities.Add(new Bartending.LifetimeOpportunityUniqueDrinks(this));
            this.mLifetimeOpportunities.Add(new Bartending.LifetimeOpportunityServedDrinks(this));
            this.mLifetimeOpportunities.Add(new Bartending.LifetimeOpportunityLearnedDrinks(this));
        }
        ///<summary>
        /// This property is used to retrieve the list of tracked stats for this skill. 
        /// </summary>
        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                return this.mTrackedStats;
            }
        }
        /// <summary>
        /// This property is used to retrieve the life time opportunities for this skill. 
        /// </summary>
        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return this.mLifetimeOpportunities;
            }
        }
        /// <summary>
        /// This and the next four completion properties compare with &gt;=, so going past a target
        /// still counts as complete.
        /// </summary>
        private bool LifetimeOpportunityMoodDrinksCompleted
        {
            get
            {
                return this.mNumberOfMoodDrinksMade >= Bartending.kLifetimeOpportunityMoodTarget;
            }
        }
        private bool LifetimeOpportunityTotalDrinksCompleted
        {
            get
            {
                return this.mNumberOfDrinksMade >= Bartending.kLifetimeOpportunityTotalTarget;
            }
        }
        private bool LifetimeOpportunityUniqueDrinksCompleted
        {
            get
            {
                // Counts the custom drinks currently in mUniqueDrinks.
                return this.mUniqueDrinks.Count >= Bartending.kLifetimeOpportunityUniqueTarget;
            }
        }
        private bool LifetimeOpportunityServedDrinksCompleted
        {
            get
            {
                return this.mNumberOfDrinksServed >= Bartending.kLifetimeOpportunityServedTarget;
            }
        }
        private bool LifetimeOpportunityLearnedDrinksCompleted
        {
            get
            {
                // Counts distinct recipe keys with a made-count entry, not the total number of
                // recipe drinks made. For example, five of one recipe and two of another give 2.
                return this.mNumberOfDataDrinksMade.Count >= Bartending.kLifetimeOpportunityLearnedTarget;
            }
        }
        /// <summary>
        /// Every collection is replaced before reading, so an import overwrites the current state
        /// instead of adding to it. Scalar counters default to 0 when their key is absent. mLots
        /// and mDrinksAboutToBeNamed are not read, so they are left empty.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            this.mLots = new PairedListDictionary<ulong, LotHelper>();
            this.mNumberOfSpecificMoodDrinksMade = new PairedListDictionary<DrinkMood, int>();
            this.mNumberOfDataDrinksMade = new PairedListDictionary<string, int>();
            this.mDataDrinkLearnChances = new PairedListDictionary<string, float>();
            this.mUniqueDrinks = new List<CustomDrinkData>();
            this.mDrinksAboutToBeNamed = new PairedListDictionary<ulong, CustomDrinkData>();
            reader.ReadInt32(kHashAmountOfMoneyMadeBartending, out this.mAmountOfMoneyMadeBartending, 0);
            reader.ReadInt32(kHashNumberOfDrinksMade, out this.mNumberOfDrinksMade, 0);
            reader.ReadInt32(kHashNumberOfDrinksServed, out this.mNumberOfDrinksServed, 0);
            reader.ReadInt32(kHashNumberOfGreatDrinksMade, out this.mNumberOfGreatDrinksMade, 0);
            reader.ReadInt32(kHashNumberOfMoodDrinksMade, out this.mNumberOfMoodDrinksMade, 0);
            reader.ReadInt32(kHashNumberOfTerribleDrinksMade, out this.mNumberOfTerribleDrinksMade, 0);
            reader.ReadBool(kHashIsAutoPickIngredientsEnabled, out this.mIsAutoPickIngredientsEnabled, false);
            int uniqueDrinkCount = 0;
            reader.ReadInt32(kHashUniqueDrinkCount, out uniqueDrinkCount, 0);
            for (int i = 0; i < uniqueDrinkCount; i++)
            {
                // The child key for drink i uses the same expression as ExportContent's
                // CreateChild, so index i here reads the child written for index i there. A
                // missing child is skipped, which can leave fewer drinks than uniqueDrinkCount.
                IPropertyStreamReader child = reader.GetChild((uint)(-375769588 + i + 1));
                if (child != null)
                {
                    this.mUniqueDrinks.Add(new CustomDrinkData(child));
                }
            }
            int moodDrinkCount = 0;
            reader.ReadInt32(kHashNumberOfSpecificMoodDrinksMadeCount, out moodDrinkCount, 0);
            // Entry keys follow the count's key in sequence. The first pair reads key+1 (mood) and
            // key+2 (count), the second reads key+3 and key+4, and so on. This must mirror
            // ExportContent's write order exactly.
            uint hash = kHashNumberOfSpecificMoodDrinksMadeCount;
            for (int j = 0; j < moodDrinkCount; j++)
            {
                int mood;
                reader.ReadInt32(hash += 1u, out mood, int.MaxValue);
                // A missing mood reads as int.MaxValue. Any value that is not a defined DrinkMood
                // is stored as the enum's zero value instead.
                if (!Enum.IsDefined(typeof(Bartending.DrinkMood), mood))
                {
                    mood = 0;
                }
                int moodCount;
                reader.ReadInt32(hash += 1u, out moodCount, 0);
                this.mNumberOfSpecificMoodDrinksMade.Add((Bartending.DrinkMood)mood, moodCount);
            }
            int dataDrinkCount = 0;
            reader.ReadInt32(kHashNumberOfDataDrinksMadeCount, out dataDrinkCount, 0);
            hash = kHashNumberOfDataDrinksMadeCount;
            for (int k = 0; k < dataDrinkCount; k++)
            {
                string key;
                reader.ReadString(hash += 1u, out key, string.Empty);
                int madeCount;
                reader.ReadInt32(hash += 1u, out madeCount, 0);
                // Both reads always advance the hash, even for a skipped empty key, so later pairs
                // stay aligned with what was written.
                if (!string.IsNullOrEmpty(key))
                {
                    this.mNumberOfDataDrinksMade.Add(key, madeCount);
                }
            }
            int learnChanceCount = 0;
            reader.ReadInt32(kHashDataDrinksLearnChancesCount, out learnChanceCount, 0);
            hash = kHashDataDrinksLearnChancesCount;
            for (int l = 0; l < learnChanceCount; l++)
            {
                string learnKey;
                reader.ReadString(hash += 1u, out learnKey, string.Empty);
                float learnChance;
                reader.ReadFloat(hash += 1u, out learnChance, 0f);
                if (!string.IsNullOrEmpty(learnKey))
                {
                    this.mDataDrinkLearnChances.Add(learnKey, learnChance);
                }
            }
            // Opportunity "is new" flags default to true when absent from the stream.
            reader.ReadBool(kHashLifetimeOpportunityMoodDrinksIsNew, out this.mLifetimeOpportunityMoodDrinksIsNew, true);
            reader.ReadBool(kHashLifetimeOpportunityTotalDrinksIsNew, out this.mLifetimeOpportunityTotalDrinksIsNew, true);
            reader.ReadBool(kHashLifetimeOpportunityUniqueDrinksIsNew, out this.mLifetimeOpportunityUniqueDrinksIsNew, true);
            reader.ReadBool(kHashLifetimeOpportunityServedDrinksIsNew, out this.mLifetimeOpportunityServedDrinksIsNew, true);
            reader.ReadBool(kHashLifetimeOpportunityLearnedDrinksIsNew, out this.mLifetimeOpportunityLearnedDrinksIsNew, true);
            // The base skill data is read after this class's own fields.
            return base.ImportContent(reader);
        }
        /// <summary>
        /// Writes fields in the same order and with the same keys that ImportContent reads. Each
        /// collection stores its count at its own hash and then its key/value pairs at successive
        /// hashes. mLots and mDrinksAboutToBeNamed are not written.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kHashAmountOfMoneyMadeBartending, this.mAmountOfMoneyMadeBartending);
            writer.WriteInt32(kHashNumberOfDrinksMade, this.mNumberOfDrinksMade);
            writer.WriteInt32(kHashNumberOfDrinksServed, this.mNumberOfDrinksServed);
            writer.WriteInt32(kHashNumberOfGreatDrinksMade, this.mNumberOfGreatDrinksMade);
            writer.WriteInt32(kHashNumberOfMoodDrinksMade, this.mNumberOfMoodDrinksMade);
            writer.WriteInt32(kHashNumberOfTerribleDrinksMade, this.mNumberOfTerribleDrinksMade);
            writer.WriteBool(kHashIsAutoPickIngredientsEnabled, this.mIsAutoPickIngredientsEnabled);
            writer.WriteInt32(kHashUniqueDrinkCount, this.mUniqueDrinks.Count);
            for (int i = 0; i < this.mUniqueDrinks.Count; i++)
            {
                // Each custom drink gets its own child stream. CommitChild closes it before the
                // next child is created.
                IPropertyStreamWriter childWriter = writer.CreateChild((uint)(-375769588 + i + 1));
                this.mUniqueDrinks[i].ExportContent(childWriter);
                writer.CommitChild();
            }
            writer.WriteInt32(kHashNumberOfSpecificMoodDrinksMadeCount, this.mNumberOfSpecificMoodDrinksMade.Count);
            uint hash = kHashNumberOfSpecificMoodDrinksMadeCount;
            // Enumeration order decides which key each pair lands on. Import rebuilds the
            // dictionary in that same order.
            foreach (KeyValuePair<DrinkMood, int> moodEntry in this.mNumberOfSpecificMoodDrinksMade)
            {
                writer.WriteInt32(hash += 1u, (int)moodEntry.Key);
                writer.WriteInt32(hash += 1u, moodEntry.Value);
            }
            writer.WriteInt32(kHashNumberOfDataDrinksMadeCount, this.mNumberOfDataDrinksMade.Count);
            hash = kHashNumberOfDataDrinksMadeCount;
            foreach (KeyValuePair<string, int> dataDrinkEntry in this.mNumberOfDataDrinksMade)
            {
                writer.WriteString(hash += 1u, dataDrinkEntry.Key);
                writer.WriteInt32(hash += 1u, dataDrinkEntry.Value);
            }
            writer.WriteInt32(kHashDataDrinksLearnChancesCount, this.mDataDrinkLearnChances.Count);
            hash = kHashDataDrinksLearnChancesCount;
            foreach (KeyValuePair<string, float> learnChanceEntry in this.mDataDrinkLearnChances)
            {
                writer.WriteString(hash += 1u, learnChanceEntry.Key);
                writer.WriteFloat(hash += 1u, learnChanceEntry.Value);
            }
            writer.WriteBool(kHashLifetimeOpportunityMoodDrinksIsNew, this.mLifetimeOpportunityMoodDrinksIsNew);
            writer.WriteBool(kHashLifetimeOpportunityTotalDrinksIsNew, this.mLifetimeOpportunityTotalDrinksIsNew);
            writer.WriteBool(kHashLifetimeOpportunityUniqueDrinksIsNew, this.mLifetimeOpportunityUniqueDrinksIsNew);
            writer.WriteBool(kHashLifetimeOpportunityServedDrinksIsNew, this.mLifetimeOpportunityServedDrinksIsNew);
            writer.WriteBool(kHashLifetimeOpportunityLearnedDrinksIsNew, this.mLifetimeOpportunityLearnedDrinksIsNew);
            return base.ExportContent(writer);
        }
        /// <summary>
        /// Takes counters and collections from the traveling copy of the skill. The collections are
        /// assigned by reference, so afterwards both skill objects point to the same lists and
        /// dictionaries. The auto-pick flag and the opportunity "is new" flags are not merged.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            Bartending bartending = skill as Bartending;
            this.mAmountOfMoneyMadeBartending = bartending.mAmountOfMoneyMadeBartending;
            this.mNumberOfDrinksMade = bartending.mNumberOfDrinksMade;
            this.mNumberOfDrinksServed = bartending.mNumberOfDrinksServed;
            this.mNumberOfGreatDrinksMade = bartending.mNumberOfGreatDrinksMade;
            this.mNumberOfMoodDrinksMade = bartending.mNumberOfMoodDrinksMade;
            this.mNumberOfTerribleDrinksMade = bartending.mNumberOfTerribleDrinksMade;
            this.mUniqueDrinks = bartending.mUniqueDrinks;
            this.mNumberOfSpecificMoodDrinksMade = bartending.mNumberOfSpecificMoodDrinksMade;
            this.mNumberOfDataDrinksMade = bartending.mNumberOfDataDrinksMade;
            this.mDataDrinkLearnChances = bartending.mDataDrinkLearnChances;
        }
        /// <summary>
        /// Applies a drink's effects to the Sim drinking it. Ingredients without an entry in
        /// sIngredients are ignored. The remaining effects, including recipe learning by the
        /// drinker's own skill, run only when the quality adjusted for the drinker meets
        /// kRequiredQualityForEffects.
        /// </summary>
        public static void AddDrinkEffects(Sim actor, Bartending.Drink drink)
        {
            List<string> list = new List<string>();
            IngredientData ingredientData;
            foreach (Ingredient current in drink.Ingredients)
            {
                if (Bartending.sIngredients.TryGetValue(current.Key, out ingredientData))
                {
                    foreach (IngredientData.IngredientReactionData reaction in ingredientData.Reactions)
                    {
                        if (reaction.ShouldReact(actor))
                        {
                            // The third argument is true only for the first time an ingredient key
                            // appears in this drink. With two limes, the first lime's reactions
                            // get true and the second lime's get false.
                            reaction.React(actor, drink, !list.Contains(current.Key));
                        }
                    }
                    // The key is recorded after its reactions run, so the first occurrence still
                    // sees it as new.
                    list.Add(current.Key);
                }
            }
            if (QualityHelper.ComparesTo(Bartending.GetAdjustedQualityForDrink(actor, drink), Bartending.kRequiredQualityForEffects, QualityComparison.EqualOrBetter))
            {
                switch (drink.Mood)
                {
                    // A Party drink adds a score bonus to every party the drinker is involved with
                    // that is held on the lot the drinker is currently on. Other lots' parties get
                    // nothing.
                    case Bartending.DrinkMood.Party:
                        {
                            List<Party> partiesSimIsInvolvedWith = Party.GetPartiesSimIsInvolvedWith(actor);
                            Lot lotCurrent = actor.LotCurrent;
                            foreach (Party party in partiesSimIsInvolvedWith)
                            {
                                if (lotCurrent == party.Lot)
                                {
                                    party.AddBonusPointsToPartyScore(Bartending.kMoodPartyDrinkScoreModifier);
                                }
                            }
                            break;
                        }
                    // The remaining moods grant a fixed buff each, strengthened by AddBuff when
                    // the drink has a mood boost. A Regular drink, or any mood not listed, adds no
                    // mood buff.
                    case Bartending.DrinkMood.Romantic:
                        Bartending.AddBuff(actor, BuffNames.InTheMood, drink.HasMoodBoost);
                        break;
                    case Bartending.DrinkMood.SkillGain:
                        Bartending.AddBuff(actor, BuffNames.ProCerebralBoost, drink.HasMoodBoost);
                        break;
                    case Bartending.DrinkMood.Crazy:
                        Bartending.AddBuff(actor, BuffNames.GoingWild, drink.HasMoodBoost);
                        break;
                    case Bartending.DrinkMood.Energy:
                        Bartending.AddBuff(actor, BuffNames.WideAwake, drink.HasMoodBoost);
                        break;
                    case Bartending.DrinkMood.WashWorry:
                        Bartending.AddBuff(actor, BuffNames.WashAwayTheWorry, drink.HasMoodBoost);
                        break;
                }
                // Extra buffs on the drink are added at their default strength, without the mood
                // boost.
                foreach (BuffNames buff in drink.Buffs)
                {
                    actor.BuffManager.AddElement(buff, Origin.FromJuice);
                }
                if (drink.IsUniqueDrink)
                {
                    SimDescription simNamedAfter = drink.GetSimNamedAfter();
                    // Liking rises only when the named-after Sim is alive and Relationship.Get
                    // returns an existing relationship for the drinker.
                    if (simNamedAfter != null && !simNamedAfter.IsDead)
                    {
                        Relationship relationship = Relationship.Get(actor.SimDescription, simNamedAfter, false);
                        if (relationship != null)
                        {
                            relationship.LTR.UpdateLiking(Bartending.kNameDrinkAfterLtrGain);
                        }
                    }
                }
                if (drink.IsDataDrink)
                {
                    // Uses the drinker's Bartending skill, not the maker's, so drinking a recipe
                    // drink gives the drinker a chance to learn it. Drinkers without the skill
                    // learn nothing.
                    Bartending skill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
                    if (skill != null)
                    {
                        skill.OnTryToLearnHowToMakeDrink(drink.DataKey);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the buff's base effect and timeout from the shared buff table and passes adjusted
        /// copies to AddElement, so the table entry itself is not changed. With a boost both values
        /// are multiplied. The effect is truncated to an int: 10 times 1.5 gives 15, while 7 times
        /// 1.5 gives 10.
        /// </summary>
        private static void AddBuff(Sim actor, BuffNames buff, bool hasBoost)
        {
            BuffInstance buffInstance = BuffManager.BuffDictionary[(ulong)buff];
            int effectValue = buffInstance.EffectValue;
            float timeoutCount = buffInstance.TimeoutCount;
            if (hasBoost)
            {
                effectValue = (int)((float)effectValue * Bartending.kLifetimeOpportunityMoodStrengthMultiplier);
                timeoutCount *= Bartending.kLifetimeOpportunityMoodDurationMultiplier;
            }
            actor.BuffManager.AddElement(buff, effectValue, timeoutCount, Origin.FromJuice);
        }
        public static bool CanAutoUseIngredient(IGameObject obj, object customData)
        {
            Ingredient ingredient = obj as Ingredient;
            IngredientData ingredientData;
            // Objects that are not Ingredients are rejected. Ingredients with no entry in
            // sIngredients are allowed. Known ingredients follow their CanBeAutoUsed flag.
            // customData is not read.
            return ingredient != null && (!Bartending.sIngredients.TryGetValue(ingredient.Key, out ingredientData) || ingredientData.CanBeAutoUsed);
        }
        /// <summary>
        /// Creates a custom drink for this skill's owner. The name prompt is pre-filled with a
        /// generated name, and a cancelled or empty answer falls back to that name.
        /// </summary>
        public void CreateNewDrink()
        {
            string generatedDrinkName = GetGeneratedDrinkName();
            string text = StringInputDialog.Show(LocalizeString("CreateDrinkDialogTitle", new object[0]), LocalizeString("CreateDrinkDialogPrompt", new object[0]), generatedDrinkName, false, Bartending.kCustomDrinkTitleMaximumLength);
            if (string.IsNullOrEmpty(text))
            {
                text = generatedDrinkName;
            }
            Bartending.DrinkMood drinkMood = Bartending.DrinkMood.Regular;
            // The mood chance is interpolated linearly between the skill-zero and skill-max
            // constants, scaled by 100 into percent. Without a mood roll the drink stays Regular.
            if (RandomUtil.InterpolatedChance(0f, this.MaxSkillLevel, Bartending.kCreateDrinkMoodChanceAtSkillZero * 100f, Bartending.kCreateDrinkMoodChanceAtSkillMax * 100f, this.SkillLevel))
            {
                drinkMood = GetMoodForDrink();
            }
            // The base quality is a linear interpolation by skill level, truncated toward zero to
            // a Quality value. A random skew between kCreateDrinkQualitySkewMin and
            // kCreateDrinkQualitySkewMax then raises or lowers it.
            Quality quality = (Quality)((int)MathHelpers.LinearInterpolate(0f, this.MaxSkillLevel, (float)Bartending.kCreateDrinkQualityBaseAtSkillZero, (float)Bartending.kCreateDrinkQualityBaseAtSkillMax, this.SkillLevel));
            quality = QualityHelper.GetBoostedQuality(quality, RandomUtil.GetInt(Bartending.kCreateDrinkQualitySkewMin, Bartending.kCreateDrinkQualitySkewMax));
            // This test runs before the new drink is added. The quality floor therefore applies
            // only once the target was already met, and the drink that reaches the target is not
            // floored here.
            if (this.LifetimeOpportunityUniqueDrinksCompleted)
            {
                quality = (Quality)Math.Max((int)quality, (int)Bartending.kLifetimeOpportunityUniqueMinimumQuality);
            }
            string key = "CreateNewDrinkTns";
            if (Bartending.IsMood(drinkMood))
            {
                key = "CreateNewDrinkMoodTns";
            }
            this.ShowTNSWindow(LocalizeString(this.mSkillOwner.IsFemale, key, new object[]
		    {
			    this.mSkillOwner, 
			    text, 
			    Bartending.GetLocalizedMoodName(drinkMood)
		    }));
            if (this.mSkillOwner.CreatedSim != null)
            {
                this.mSkillOwner.CreatedSim.Play3dStingIfSelectable("sting_bartending_new_drink");
            }
            this.mUniqueDrinks.Add(new Bartending.CustomDrinkData(text, drinkMood, quality));
            // The == test fires only on the add that makes the count equal the target. At that
            // moment every custom drink, including the new one, is boosted once. Later drinks rely
            // on the floor above instead.
            if (this.mUniqueDrinks.Count == Bartending.kLifetimeOpportunityUniqueTarget)
            {
                foreach (Bartending.CustomDrinkData current in this.mUniqueDrinks)
                {
                    current.BoostQuality();
                }
            }
            EventTracker.SendEvent(EventTypeId.kCreatedDrink, this.SkillOwner.CreatedSim);
            // Checked last so the opportunity sees the updated drink count.
            this.TestForNewLifetimeOpp();
        }
        /// <summary>
        /// Returns true only when the owner has reached the naming level and at least one custom
        /// drink is not yet named after someone. An empty drink list returns false.
        /// </summary>
        public bool CanNameDrinkAfterSim()
        {
            if (this.SkillLevel < Bartending.kNameDrinkAfterLevelRequired)
            {
                return false;
            }
            foreach (Bartending.CustomDrinkData current in this.mUniqueDrinks)
            {
                if (!current.IsNamedAfterSomeone())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns null when the venue type has no bar data. Otherwise the patron first rolls for a
        /// recipe drink, then, only if that roll fails, for a mood drink. Anything else, including
        /// a recipe roll with no available drinks, falls back to a Regular order.
        /// </summary>
        public static Bartending.DrinkDescription GetBestDrinkFor(Sim actor, Lot.MetaAutonomyType venueType)
        {
            Bartending.BarData bardata;
            if (Bartending.TryGetBarData(venueType, out bardata))
            {
                if (RandomUtil.RandomChance01(bardata.ChanceOfOrderingDataDrink))
                {
                    List<float> weights = new List<float>();
                    List<string> drinkNames = new List<string>();
                    foreach (Bartending.DrinkData current in Bartending.GetAvailableDrinks(actor, venueType))
                    {
                        // A drink's weight starts at its own Weight and gains 1 for each required
                        // trait the patron has, 1 for a matching home world, 1 for any overlapping
                        // age flag and 1 for any overlapping gender flag. For example, a weight of
                        // 2 with one matching trait and a matching age becomes 4.
                        float weight = current.Weight;
                        foreach (TraitNames trait in current.RequiredTraits)
                        {
                            if (actor.HasTrait(trait))
                            {
                                weight += 1f;
                            }
                        }
                        // A RequiredWorld of -1 means no world preference, so no bonus is
                        // possible.
                        if (current.RequiredWorld != (WorldName)(-1) && actor.SimDescription.HomeWorld == current.RequiredWorld)
                        {
                            weight += 1f;
                        }
                        if (((int)current.EncouragedAges & (int)actor.SimDescription.Age) != 0)
                        {
                            weight += 1f;
                        }
                        if (((int)current.EncouragedGenders & (int)actor.SimDescription.Gender) != 0)
                        {
                            weight += 1f;
                        }
                        weights.Add(weight);
                        drinkNames.Add(current.Name);
                    }
                    float chosenWeight;
                    // With no available drinks, no weighted pick is made and control drops to the
                    // Regular order below, not to the mood roll.
                    if (drinkNames.Count > 0)
                    {
                        return new Bartending.DrinkDescription(RandomUtil.GetWeightedRandomObjectFromList<string>(weights, drinkNames, out chosenWeight));
                    }
                }
                else if (RandomUtil.RandomChance01(bardata.ChanceOfOrderingMoodDrink))
                {
                    return new Bartending.DrinkDescription(Bartending.GetBestMoodFor(actor));
                }
                return new Bartending.DrinkDescription(Bartending.DrinkMood.Regular);
            }
            return null;
        }
        /// <summary>
        /// Sims without the bartending skill always take 15. Skilled Sims draw a
        /// Gaussian-distributed time between a lower and an upper bound, each interpolated linearly
        /// from its skill-zero value to its skill-max value.
        /// </summary>
        public static float GetTimeToMakeDrink(Sim actor)
        {
            if (actor.SkillManager.HasElement(SkillNames.Bartending))
            {
                // A negative level reported by the skill manager is clamped to 0, so the
                // interpolation never goes below the skill-zero bounds.
                int skillLevel = Math.Max(0, actor.SkillManager.GetSkillLevel(SkillNames.Bartending));
                int maxSkillLevel = SkillManager.GetStaticSkill(SkillNames.Bartending).MaxSkillLevel;
                float minTime = MathHelpers.LinearInterpolate(0f, (float)maxSkillLevel, Bartending.kTimeToMakeDrinkMinAtZero, Bartending.kTimeToMakeDrinkMinAtMax, (float)skillLevel);
                float maxTime = MathHelpers.LinearInterpolate(0f, (float)maxSkillLevel, Bartending.kTimeToMakeDrinkMaxAtZero, Bartending.kTimeToMakeDrinkMaxAtMax, (float)skillLevel);
                return RandomUtil.RandomFloatGaussianDistribution(minTime, maxTime);
            }
            return 15f;
        }
    }
}
