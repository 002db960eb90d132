/*
 * Tracks a Sim's alchemy skill: the recipes it knows, a queue of recipes unlocked by levelling,
 * counters for potions made, drunk, thrown, mixed and sold, and per-recipe tallies keyed by recipe
 * key. The gameplay hooks (the On... methods) bump these counters, then send tracker events, award
 * skill points or re-test lifetime opportunities. SkillLeveledUp grants level-one rewards and
 * fills the auto-learn queue, which AttemptToLearnARandomRecipe drains before it falls back to
 * research-learnable recipes. Nested lifetime-opportunity and tracked-stat classes read the live
 * counters for the skill journal. ExportContent and ImportContent persist all of it under fixed
 * hash keys, with nested stream classes for the dictionaries.
 */
namespace Sims3.Gameplay.Skills
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Alchemy;
    using Sims3.Gameplay.Opportunities;
    using Sims3.Gameplay.Rewards;
    using Sims3.Gameplay.TuningValues;
    using Sims3.Gameplay.Utilities;
    using Sims3.Metadata;
    using Sims3.SimIFace;
    using Sims3.UI;
    using Sims3.UI.Hud;
    using Sims3.UI.ObjectPicker;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ObjectPicker = Sims3.UI.ObjectPicker;

    /// <summary>
    /// Everything not marked Persistable(false) is written by ExportContent; the two journal helper
    /// lists are rebuilt by CreateSkillJournalInfo instead of saved.
    /// </summary>
    public class SpellcraftSkill : Skill
    {
        [TunableComment("Range:  positive integer  Description:  The Number of Potions required to be created in order to achieve Potion Prodigy Challenge")]
        [Tunable]
        private static int kPotionProdigyRequiredNumberOfPotions = 150;
        [TunableComment("Range:  positive integer  Description:  The Total Number of Potions that will be created each Mix Potions interaction after achieving Potion Prodigy Challenge")]
        [Tunable]
        private static int kPotionProdigyCreatePotionBonus = 3;
        /// <summary>
        /// Starts true, is saved under its hash key, is changed through
        /// AlchemistsAnonymousClass.IsNew and goes back to true in ResetStats.
        /// </summary>
        private bool mAlchemistsAnonymousIsNew = true;
        [TunableComment("Range: Positive float;  Description: The multiplier applied to the LTR effect when throwing beneficial potions at others after achieving Master Alchemist Challenge")]
        [Tunable]
        private static float kAlchemistsAnonymousBeneficialPotionLTRMultiplier = 1.5f;
        [TunableComment("Range:  Positive float;  Description:  The multiplier applied to the LTR effect when throwing harmful potions at others after achieving Master Alchemist Challenge")]
        [Tunable]
        private static float kAlchemistsAnonymousHarmfulPotionLTRMultiplier = 0f;
        [TunableComment("Range:  positive integer  Description:  The Number of Potions Thrown at others in order to achieve Master Alchemist Challenge")]
        [Tunable]
        private static int kAlchemistsAnonymousRequiredNumberOfPotionsThrown = 30;
        [TunableComment("Range:  0-1.0 float;  Description:  The percentage discount to the cost of items purchased at the Potion Shop after achieving Master Alchemist Challenge; 0.25 is 25% off")]
        [Tunable]
        private static float kMasterAlchemistPotionShopDiscount = 0.25f;
        [TunableComment("Range:  0-1.0 float;  Description:  The percentage discount to the cost of items purchased at the Potion Shop if sim is a witch")]
        [Tunable]
        private static float kWitchPotionShopDiscount = 0.25f;
        [TunableComment("Range:  0-1.0 float;  Description:  The percentage chance for each ingredient to not be consumed when creating alchemy objects. This is a bonus for achieving Master Alchemist Challenge; 0.25 is 25% chance")]
        [Tunable]
        private static float kMasterAlchemistIngredientNotConsumedChance = 0.25f;
        [TunableComment("Comma-separated List of Reward Parser Commands. Description: This is list of commands processed by the Rewards Parser that will be given to the Sim as soon as the Sim reaches Spellcraft Level 1. The Rewards Parser commands normally use commas to indicate parameters, but Tunables interpret commas different, so for each Rewards Parser command use # instead of a comma.")]
        [Tunable]
        private static string[] kLevelOneRewards = new string[] { "Harvestable#Red Valerian#2", "Harvestable#Mandrake#2", "Harvestable#Wolfsbane#2" };
        /// <summary>
        /// Same life cycle as mAlchemistsAnonymousIsNew, driven by MasterAlchemistClass.IsNew.
        /// </summary>
        private bool mMasterAlchemistIsNew = true;
        /// <summary>
        /// Same life cycle as mAlchemistsAnonymousIsNew, driven by PotionProdigyClass.IsNew.
        /// </summary>
        private bool mPotionProdigyIsNew = true;
        /// <summary>
        /// Keys that tag each value in the save stream; export and import must use the same key for
        /// a value, and a value read under a key that was not written falls back to the default
        /// given to ReadInt32 or ReadBool.
        /// </summary>
        private const uint kHashAlchemistsAnonymousIsNew = 0x6347F45D;
        private const uint kHashKnownAlchemyRecipes = 0xC92B814C;
        private const uint kHashMasterAlchemistIsNew = 0xA6B72A25;
        private const uint kHashMoneyEarnedSellingPotions = 0x655AD316;
        private const uint kHashNumberOfPotionsCreated = 0xD67337F5;
        private const uint kHashNumberOfPotionsDrunk = 0x98602933;
        private const uint kHashNumberOfPotionsMixedIntoDrinks = 0x8931E426;
        private const uint kHashNumberOfPotionsThrownAtOthers = 0xBA124799;
        private const uint kHashNumberOfPotionsThrownAtSelf = 0xA9586134;
        private const uint kHashNumberOfSimsCured = 0x398DDB4E;
        private const uint kHashNumberOfSimsIntoSupernaturals = 0x17410506;
        private const uint kHashPotionProdigyIsNew = 0xE6064552;
        private const uint kHashQueuedAutoLearnRecipes = 0x6CBB70C0;
        /// <summary>
        /// Returned by GetSkillHash to identify this skill.
        /// </summary>
        private const uint kHashSpellcraftSkill = 0xCA6237AC;
        private const uint kHashTimesConsumedEachRecipe = 0xCC9E7B46;
        private const uint kHashTimesMadeEachRecipe = 0xF11CB30B;
        private const uint kHashTimesUsedOnOthersEachRecipe = 0x30AEEF11;
        /// <summary>
        /// Learned recipes in the order they were learned; LearnARecipe and
        /// AttemptToLearnARandomRecipe check Contains before adding. Saved as recipe keys, mapped
        /// back through AlchemyRecipe.NameToRecipeMap on import, and counted by IsMasterAlchemist.
        /// </summary>
        public List<AlchemyRecipe> KnownAlchemyRecipes = new List<AlchemyRecipe>();
        /// <summary>
        /// Not saved; null until CreateSkillJournalInfo builds it, so LifetimeOpportunities returns
        /// null before that call.
        /// </summary>
        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities;
        private int mMoneyEarnedSellingPotions;
        private int mNumberOfPotionsCreated;
        private int mNumberOfPotionsDrunk;
        private int mNumberOfPotionsMixedIntoDrinks;
        private int mNumberOfPotionsThrownAtOthers;
        private int mNumberOfPotionsThrownAtSelf;
        private int mNumberOfSimsCured;
        private int mNumberOfSimsIntoSupernaturals;
        /// <summary>
        /// Recipes unlocked by SkillLeveledUp but not yet learned; AttemptToLearnARandomRecipe
        /// draws from this list first and removes whatever it picks.
        /// </summary>
        public List<AlchemyRecipe> QueuedAutoLearnRecipes = new List<AlchemyRecipe>();
        /// <summary>
        /// Not saved; null until CreateSkillJournalInfo builds it, so TrackedStats returns null
        /// before that call.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;
        /// <summary>
        /// Keyed by AlchemyRecipe.Key; may stay null until the first creation, an import or a
        /// clone, and each writer creates it on demand.
        /// </summary>
        private Dictionary<string, int> mTimesMadeEachRecipe;
        /// <summary>
        /// Keyed by AlchemyRecipe.Key; bumped by OnConsumedAlchemyRecipeObject, which creates it on
        /// demand.
        /// </summary>
        private Dictionary<string, int> mTimesConsumedEachRecipe;
        /// <summary>
        /// Keyed by AlchemyRecipe.Key; bumped by OnUsedAlchemyRecipeObjectOnOthers, which creates
        /// it on demand.
        /// </summary>
        private Dictionary<string, int> mTimesUsedOnOthersEachRecipe;
        private const string sLocalizationKey = "Gameplay/Skills/Spellcraft";

        public SpellcraftSkill(SkillNames guid)
            : base(guid)
        {
        }

        private SpellcraftSkill()
        {
        }

        /// <summary>
        /// Static twin of GetMasterAlchemistIngredientNotConsumedChance, readable without a skill
        /// instance; both return the same tunable.
        /// </summary>
        public static float MasterAlchemistIngredientNotConsumedChance
        {
            get
            {
                return kMasterAlchemistIngredientNotConsumedChance;
            }
        }

        /// <summary>
        /// Offers the alchemy mastery opportunity only once the skill is at its maximum level and
        /// the manager reports it as available. It is called after each creation and each level-up,
        /// so the availability check keeps it from being re-added.
        /// </summary>
        public void AddAvailableSkillOpportunities()
        {
            Sim mCreatedSim = SkillOwner.CreatedSim;

            // The owner may have no instantiated Sim or no opportunity manager, and then nothing
            // is offered.
            if (mCreatedSim != null && mCreatedSim.OpportunityManager != null)
            {
                if (ReachedMaxLevel() && mCreatedSim.OpportunityManager.IsOpportunityAvailable(OpportunityNames.EP7_AlchemicMastery_1))
                {
                    mCreatedSim.OpportunityManager.AddOpportunityNow(OpportunityNames.EP7_AlchemicMastery_1, true, true);
                }
            }
        }

        /// <summary>
        /// Learns one recipe chosen at random and returns it, or returns null when nothing is left
        /// to learn or the pick was already known.
        /// </summary>
        public AlchemyRecipe AttemptToLearnARandomRecipe()
        {
            AlchemyRecipe lAlchemyRecipe = null;
            List<AlchemyRecipe> lRecipeList = null;

            // Queued auto-learn recipes take priority; only when the queue is empty does it ask
            // for unlearned research-learnable recipes at the current level.
            if (QueuedAutoLearnRecipes != null && QueuedAutoLearnRecipes.Count > 0)
            {
                lRecipeList = QueuedAutoLearnRecipes;
            }
            else
            {
                lRecipeList = AlchemyRecipe.GetAllUnlearnedResearchLearnableRecipesForSkillLevel(SkillLevel, KnownAlchemyRecipes);
            }

            // An empty source list means there is nothing to learn, so null is returned with no
            // event.
            if (lRecipeList.Count == 0)
            {
                return null;
            }

            if (lRecipeList.Count == 1)
            {
                lAlchemyRecipe = lRecipeList[0];
            }
            else
            {
                // With 4 candidates, maxIndex is 3 and the index comes from RandomUtil.GetInt(0,
                // 3).
                int maxIndex = lRecipeList.Count - 1;
                int RandomIndex = RandomUtil.GetInt(0, maxIndex);
                lAlchemyRecipe = lRecipeList[RandomIndex];
            }

            // When the queue is the source, this removal takes the pick off the queue for good,
            // even if it turns out to be known already.
            lRecipeList.Remove(lAlchemyRecipe);

            // A queued recipe can already be known, for example when it was learned through
            // LearnARecipe after being queued; then null is returned and nothing is added.
            if (KnownAlchemyRecipes.Contains(lAlchemyRecipe))
            {
                lAlchemyRecipe = null;
            }
            else
            {
                KnownAlchemyRecipes.Add(lAlchemyRecipe);

                // The learn event goes out before the lifetime-opportunity test, so listeners see
                // the recipe as known.
                EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kLearnAlchemyObject, SkillOwner.CreatedSim, null, lAlchemyRecipe.Key));

                TestForNewLifetimeOpp();
            }

            return lAlchemyRecipe;
        }

        /// <summary>
        /// Builds the clone through the base class, then gives it empty recipe lists and
        /// dictionaries of its own; the data comes back only when ImportContent reads it.
        /// </summary>
        public override Skill Clone(CAS.SimDescription owner)
        {
            // The as cast yields null if the base returns another skill type, and the following
            // lines would then throw.
            SpellcraftSkill lClonedSkill = base.Clone(owner) as SpellcraftSkill;
            // Lists do NOT get cloned hence we must alwayd clone and READ in ImportContent
            lClonedSkill.KnownAlchemyRecipes = new List<AlchemyRecipe>();
            lClonedSkill.QueuedAutoLearnRecipes = new List<AlchemyRecipe>();
            lClonedSkill.mTimesMadeEachRecipe = new Dictionary<string, int>();
            lClonedSkill.mTimesConsumedEachRecipe = new Dictionary<string, int>();
            lClonedSkill.mTimesUsedOnOthersEachRecipe = new Dictionary<string, int>();
            return lClonedSkill;
        }

        /// <summary>
        /// Saves a recipe list as an array of recipe keys in list order; a null list writes nothing
        /// and counts as success.
        /// </summary>
        private bool ExportAlchemyRecipes(IPropertyStreamWriter writer, List<AlchemyRecipe> recipes, uint hashVal)
        {
            if (recipes == null)
            {
                return true;
            }// Nothing to save then

            string[] lHashValArr = new string[recipes.Count];
            int lCounter = 0;

            foreach (AlchemyRecipe lRecipe in recipes)
            {
                lHashValArr[lCounter] = lRecipe.Key;
                lCounter++;
            }

            return writer.WriteString(hashVal, lHashValArr);
        }

        /// <summary>
        /// Writes a string-to-int dictionary as a child stream under hashVal; a null dictionary
        /// writes no child and counts as success.
        /// </summary>
        private bool ExportDictionaryStringInt(IPropertyStreamWriter writer, Dictionary<string, int> dict, uint hashVal)
        {
            if (dict == null)
            {
                return true;
            }

            DictionaryStringIntPropertyStreamWriter writerChild = new DictionaryStringIntPropertyStreamWriter();
            // The child must be adopted before Export writes into it and committed afterwards;
            // CommitChild is what attaches the written data to the parent stream.
            writer.AdoptChild(hashVal, writerChild);
            bool result = writerChild.Export(dict);
            writer.CommitChild();
            return result;
        }

        /// <summary>
        /// Writes the base skill data first, then every counter and IsNew flag, then both recipe
        /// lists and the three per-recipe dictionaries. Results of the helper calls are not
        /// checked, so this always returns true.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);

            writer.WriteInt32(kHashNumberOfPotionsCreated, mNumberOfPotionsCreated);
            writer.WriteInt32(kHashNumberOfPotionsDrunk, mNumberOfPotionsDrunk);
            writer.WriteInt32(kHashNumberOfPotionsThrownAtSelf, mNumberOfPotionsThrownAtSelf);
            writer.WriteInt32(kHashNumberOfPotionsThrownAtOthers, mNumberOfPotionsThrownAtOthers);
            writer.WriteInt32(kHashNumberOfSimsCured, mNumberOfSimsCured);
            writer.WriteInt32(kHashNumberOfSimsIntoSupernaturals, mNumberOfSimsIntoSupernaturals);
            writer.WriteInt32(kHashMoneyEarnedSellingPotions, mMoneyEarnedSellingPotions);
            writer.WriteInt32(kHashNumberOfPotionsMixedIntoDrinks, mNumberOfPotionsMixedIntoDrinks);
            writer.WriteBool(kHashPotionProdigyIsNew, mPotionProdigyIsNew);
            writer.WriteBool(kHashMasterAlchemistIsNew, mMasterAlchemistIsNew);
            writer.WriteBool(kHashAlchemistsAnonymousIsNew, mAlchemistsAnonymousIsNew);

            ExportAlchemyRecipes(writer, KnownAlchemyRecipes, kHashKnownAlchemyRecipes);
            ExportAlchemyRecipes(writer, QueuedAutoLearnRecipes, kHashQueuedAutoLearnRecipes);

            ExportDictionaryStringInt(writer, mTimesMadeEachRecipe, kHashTimesMadeEachRecipe);
            ExportDictionaryStringInt(writer, mTimesConsumedEachRecipe, kHashTimesConsumedEachRecipe);
            ExportDictionaryStringInt(writer, mTimesUsedOnOthersEachRecipe, kHashTimesUsedOnOthersEachRecipe);

            return true;
        }

        /// <summary>
        /// Returns the tunable relationship multiplier for beneficial potions thrown at others; the
        /// threshold check lives in IsAlchemistsAnonymous.
        /// </summary>
        public float GetAlchemistsAnonymousBeneficialPotionLTRMultiplier()
        {
            return kAlchemistsAnonymousBeneficialPotionLTRMultiplier;
        }

        /// <summary>
        /// Returns the tunable relationship multiplier for harmful potions thrown at others.
        /// </summary>
        public float GetAlchemistsAnonymousHarmfulPotionLTRMultiplier()
        {
            return kAlchemistsAnonymousHarmfulPotionLTRMultiplier;
        }

        public float GetMasterAlchemistIngredientNotConsumedChance()
        {
            return kMasterAlchemistIngredientNotConsumedChance;
        }

        /// <summary>
        /// Returns the tunable Master Alchemist shop discount as a fraction, so 0.25 means a
        /// quarter off.
        /// </summary>
        public float GetMasterAlchemistPotionShopDiscount()
        {
            return kMasterAlchemistPotionShopDiscount;
        }

        /// <summary>
        /// Static, so callers can read the witch shop discount without any SpellcraftSkill
        /// instance.
        /// </summary>
        public static float GetWitchPotionShopDiscount()
        {
            return kWitchPotionShopDiscount;
        }

        /// <summary>
        /// Column headers for the recipe tab built in SecondaryTabs: level, recipe, ingredients,
        /// with widths 80, 200 and 102. The same headers are returned for every page.
        /// </summary>
        public override List<ObjectPicker.HeaderInfo> HeaderInfo(int page)
        {
            List<ObjectPicker.HeaderInfo> lHeaders = new List<ObjectPicker.HeaderInfo>();

            lHeaders.Add(new ObjectPicker.HeaderInfo("Gameplay/Skills/Spellcraft/SkillJournal:SkillLevelName", "Gameplay/Skills/Spellcraft/SkillJournal:SkillLevelTooltip", 80));
            lHeaders.Add(new ObjectPicker.HeaderInfo("Gameplay/Skills/Spellcraft/SkillJournal:AlchemyRecipeName", "Gameplay/Skills/Spellcraft/SkillJournal:AlchemyRecipeTooltip", 200));
            lHeaders.Add(new ObjectPicker.HeaderInfo("Gameplay/Skills/Spellcraft/SkillJournal:IngredientsName", "Gameplay/Skills/Spellcraft/SkillJournal:IngredientsTooltip", 102));

            return lHeaders;
        }

        /// <summary>
        /// Appends the saved recipes to the list it is given, creating that list if it is null; it
        /// does not clear the list first. Saved keys missing from AlchemyRecipe.NameToRecipeMap are
        /// skipped, so with keys A and B saved and only A still mapped, only A is added. It always
        /// returns true.
        /// </summary>
        private bool ImportAlchemyRecipes(IPropertyStreamReader reader, ref List<AlchemyRecipe> recipes, uint hashVal)
        {
            if (recipes == null)
            {
                recipes = new List<AlchemyRecipe>();
            }

            // Import the List from the Stream
            string[] lRecipeNames;
            reader.ReadString(hashVal, out lRecipeNames);

            //Convert the list from Names to AlchemyRecipes
            for (int i = 0; i < lRecipeNames.Length; i++)
            {
                AlchemyRecipe lRecipe;

                if (AlchemyRecipe.NameToRecipeMap.TryGetValue(lRecipeNames[i], out lRecipe))
                {
                    recipes.Add(lRecipe);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the dictionary from the child stream saved under hashVal; the ref lets the reader
        /// create the dictionary when the field is still null.
        /// </summary>
        private bool ImportDictionaryStringInt(IPropertyStreamReader reader, ref Dictionary<string, int> dict, uint hashVal)
        {
            DictionaryStringIntPropertyStreamReader readerChild = new DictionaryStringIntPropertyStreamReader();
            reader.AdoptChild(hashVal, readerChild);
            return readerChild.Import(ref dict);
        }

        /// <summary>
        /// Reads the same keys in the same order ExportContent writes them. Missing counters load
        /// as 0 and missing IsNew flags load as true, the same values the fields start with.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            reader.ReadInt32(kHashNumberOfPotionsCreated, out mNumberOfPotionsCreated, 0);
            reader.ReadInt32(kHashNumberOfPotionsDrunk, out mNumberOfPotionsDrunk, 0);
            reader.ReadInt32(kHashNumberOfPotionsThrownAtSelf, out mNumberOfPotionsThrownAtSelf, 0);
            reader.ReadInt32(kHashNumberOfPotionsThrownAtOthers, out mNumberOfPotionsThrownAtOthers, 0);
            reader.ReadInt32(kHashNumberOfSimsCured, out mNumberOfSimsCured, 0);
            reader.ReadInt32(kHashNumberOfSimsIntoSupernaturals, out mNumberOfSimsIntoSupernaturals, 0);
            reader.ReadInt32(kHashMoneyEarnedSellingPotions, out mMoneyEarnedSellingPotions, 0);
            reader.ReadInt32(kHashNumberOfPotionsMixedIntoDrinks, out mNumberOfPotionsMixedIntoDrinks, 0);
            reader.ReadBool(kHashPotionProdigyIsNew, out mPotionProdigyIsNew, true);
            reader.ReadBool(kHashMasterAlchemistIsNew, out mMasterAlchemistIsNew, true);
            reader.ReadBool(kHashAlchemistsAnonymousIsNew, out mAlchemistsAnonymousIsNew, true);

            // Passed by ref so that a null list can be replaced with a new one; recipes loaded
            // here are pruned later by OnLoadFixup.
            ImportAlchemyRecipes(reader, ref KnownAlchemyRecipes, kHashKnownAlchemyRecipes);
            ImportAlchemyRecipes(reader, ref QueuedAutoLearnRecipes, kHashQueuedAutoLearnRecipes);

            ImportDictionaryStringInt(reader, ref mTimesMadeEachRecipe, kHashTimesMadeEachRecipe);
            ImportDictionaryStringInt(reader, ref mTimesConsumedEachRecipe, kHashTimesConsumedEachRecipe);
            ImportDictionaryStringInt(reader, ref mTimesUsedOnOthersEachRecipe, kHashTimesUsedOnOthersEachRecipe);
            return true;
        }

        /// <summary>
        /// Rebuilds the non-saved journal lists. Each helper keeps a reference to this skill and
        /// reads its fields on every access, so the journal always shows current values.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new NumberOfAlchemyRecipesDiscoveredClass(this));
            mTrackedStats.Add(new NumberOfPotionsCreatedClass(this));
            mTrackedStats.Add(new NumberOfPotionsThrownAtOthersClass(this));
            mTrackedStats.Add(new NumberOfSimsCuredClass(this));
            mTrackedStats.Add(new NumberOfSimsIntoSupernaturalsClass(this));
            mTrackedStats.Add(new MoneyEarnedSellingPotionsClass(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new PotionProdigyClass(this));
            mLifetimeOpportunities.Add(new MasterAlchemistClass(this));
            mLifetimeOpportunities.Add(new AlchemistsAnonymousClass(this));
        }

        /// <summary>
        /// Builds a new tab on every read, with one row for each known recipe that is non-null and
        /// valid.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                List<RowInfo> lRows = new List<RowInfo>();

                // Alchemy Recipes known
                foreach (AlchemyRecipe lRecipe in KnownAlchemyRecipes)
                {
                    // Null or invalid recipes, which can remain in the list until OnLoadFixup
                    // prunes it, are left out of the rows without being removed.
                    if ((lRecipe != null) && (lRecipe.IsValid))
                    {
                        List<ColumnInfo> temp = new List<ColumnInfo>();
                        // Column 1 = required spellcraft skill level
                        temp.Add(new TextColumn(lRecipe.SpellcraftSkillLevelRequired.ToString()));
                        (temp[0]).SortValue = lRecipe.SpellcraftSkillLevelRequired;

                        // Column 2 = recipe name + thumb
                        ThumbnailKey recipeKey = lRecipe.GetThumbnailKey(ThumbnailSize.Medium, 0);
                        // Second column pairs the recipe thumbnail with its name and description.
                        temp.Add(new ThumbAndTextColumn(recipeKey, lRecipe.Name, lRecipe.Description));

                        // Column 3 = ingredient names & thumbs
                        List<ThumbnailKey> ingredientKeys = lRecipe.GetIngredientThumbnailKeys(ThumbnailSize.Medium);
                        // Ingredient thumbnails and localized names are turned into parallel
                        // arrays for the three-thumbnail column.
                        List<string> ingredientNames = lRecipe.GetIngredientLocalizedNames();

                        temp.Add(new ThreeThumbColumn(ingredientKeys.ToArray(), ingredientNames.ToArray()));

                        // Rows carry no backing object (null), only their columns.
                        lRows.Add(new RowInfo(null, temp));
                    }

                }

                List<TabInfo> lTabInfos = new List<TabInfo>();
                // A single tab holds every recipe row; its label comes from the localized tab-name
                // key.
                lTabInfos.Add(new TabInfo("coupon", Localization.LocalizeString("Gameplay/Skills/Spellcraft/SkillJournal:AlchemyRecipesTabName"), lRows));

                return lTabInfos;
            }
        }

        /// <summary>
        /// True once potions thrown at others reach the tunable threshold; with the default of 30,
        /// the 30th throw completes it.
        /// </summary>
        public bool IsAlchemistsAnonymous()
        {
            return (mNumberOfPotionsThrownAtOthers >= kAlchemistsAnonymousRequiredNumberOfPotionsThrown);
        }

        /// <summary>
        /// True once the number of known recipes reaches AlchemyRecipe.NumLearnableRecipes; false
        /// when the list is null.
        /// </summary>
        public bool IsMasterAlchemist()
        {
            if (KnownAlchemyRecipes != null)
            {
                return (KnownAlchemyRecipes.Count >= AlchemyRecipe.NumLearnableRecipes);
            }

            return false;
        }

        /// <summary>
        /// True once potions created reach the tunable threshold, 150 by default; the counter rises
        /// by quantity, so one batch can cross it.
        /// </summary>
        public bool IsPotionProdigy()
        {
            return (mNumberOfPotionsCreated >= kPotionProdigyRequiredNumberOfPotions);
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mLifetimeOpportunities;
            }
        }

        /// <summary>
        /// Learns every recipe returned by AlchemyRecipe.GetAllUnlearnedRecipes through
        /// LearnARecipe, which sends a learn event for each one but runs no lifetime-opportunity
        /// test and leaves the queue untouched.
        /// </summary>
        public void LearnAllAlchemyRecipes()
        {
            List<AlchemyRecipe> lAlchemyRecipes = AlchemyRecipe.GetAllUnlearnedRecipes(SkillLevel, KnownAlchemyRecipes);

            if (lAlchemyRecipes != null)
            {
                foreach (AlchemyRecipe lRecipe in lAlchemyRecipes)
                {
                    LearnARecipe(lRecipe);
                }
            }
        }

        /// <summary>
        /// Like LearnAllAlchemyRecipes, but uses the research-learnable lookup that
        /// AttemptToLearnARandomRecipe falls back to.
        /// </summary>
        public void LearnAllLearnableAlchemyRecipes()
        {
            List<AlchemyRecipe> lAlchemyRecipes = AlchemyRecipe.GetAllUnlearnedResearchLearnableRecipesForSkillLevel(SkillLevel, KnownAlchemyRecipes);

            if (lAlchemyRecipes != null)
            {
                foreach (AlchemyRecipe lRecipe in lAlchemyRecipes)
                {
                    LearnARecipe(lRecipe);
                }
            }
        }

        /// <summary>
        /// Adds the recipe and sends the learn event; returns false and changes nothing if the
        /// recipe is already known.
        /// </summary>
        public bool LearnARecipe(AlchemyRecipe recipe)
        {
            // make sure the recipe hasn't already been learned
            if (KnownAlchemyRecipes.Contains(recipe))
            {
                return false;
            }
            else
            {
                KnownAlchemyRecipes.Add(recipe);

                EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kLearnAlchemyObject, SkillOwner.CreatedSim, null, recipe.Key));

                return true;
            }
        }

        /// <summary>
        /// Prefixes the key with the Spellcraft table, so "PotionProdigyTitle" becomes
        /// "Gameplay/Skills/Spellcraft:PotionProdigyTitle".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Skills/Spellcraft" + ":" + name, parameters);
        }

        /// <summary>
        /// Gendered variant of the helper above, used by the lifetime-opportunity texts.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, "Gameplay/Skills/Spellcraft" + ":" + name, parameters);
        }

        /// <summary>
        /// Takes over all counters and IsNew flags from the other skill instance. The lists and
        /// dictionaries are assigned by reference, so afterwards both instances share the same
        /// collection objects.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            SpellcraftSkill lSkill = skill as SpellcraftSkill;

            mNumberOfPotionsCreated = lSkill.mNumberOfPotionsCreated;
            mNumberOfPotionsDrunk = lSkill.mNumberOfPotionsDrunk;
            mNumberOfPotionsThrownAtSelf = lSkill.mNumberOfPotionsThrownAtSelf;
            mNumberOfPotionsThrownAtOthers = lSkill.mNumberOfPotionsThrownAtOthers;
            mNumberOfSimsCured = lSkill.mNumberOfSimsCured;
            mNumberOfSimsIntoSupernaturals = lSkill.mNumberOfSimsIntoSupernaturals;
            mMoneyEarnedSellingPotions = lSkill.mMoneyEarnedSellingPotions;
            mNumberOfPotionsMixedIntoDrinks = lSkill.mNumberOfPotionsMixedIntoDrinks;
            mPotionProdigyIsNew = lSkill.mPotionProdigyIsNew;
            mMasterAlchemistIsNew = lSkill.mMasterAlchemistIsNew;
            mAlchemistsAnonymousIsNew = lSkill.mAlchemistsAnonymousIsNew;

            KnownAlchemyRecipes = lSkill.KnownAlchemyRecipes;
            QueuedAutoLearnRecipes = lSkill.QueuedAutoLearnRecipes;

            mTimesMadeEachRecipe = lSkill.mTimesMadeEachRecipe;
            mTimesConsumedEachRecipe = lSkill.mTimesConsumedEachRecipe;
            mTimesUsedOnOthersEachRecipe = lSkill.mTimesUsedOnOthersEachRecipe;
        }

        /// <summary>
        /// Records one creation: bumps the per-recipe made count, adds quantity to potions created
        /// for drinkable or throwable potions, awards the recipe's creation points, sends the
        /// create event, then re-checks skill and lifetime opportunities.
        /// </summary>
        public void OnCreatedAlchemyRecipeObject(AlchemyRecipe alchemyRecipe, int quantity)
        {
            if (mTimesMadeEachRecipe == null)
            {
                mTimesMadeEachRecipe = new Dictionary<string, int>();
            }

            // Seeds a zero entry so the read-increment-write below never misses a key.
            if (!mTimesMadeEachRecipe.ContainsKey(alchemyRecipe.Key))
            {
                mTimesMadeEachRecipe.Add(alchemyRecipe.Key, 0);
            }

            // The per-recipe count rises by one per call no matter the quantity.
            int i = mTimesMadeEachRecipe[alchemyRecipe.Key];
            i++;
            mTimesMadeEachRecipe[alchemyRecipe.Key] = i;

            // Only the two potion categories count toward Potion Prodigy; creating 3 drinkable
            // potions adds 1 to the made count and 3 to mNumberOfPotionsCreated.
            if ((alchemyRecipe.Category == AlchemyRecipe.AlchemyRecipeCategory.PotionDrink) || (alchemyRecipe.Category == AlchemyRecipe.AlchemyRecipeCategory.PotionThrow))
            {
                // increment the tracked stat numberOfPotionsCreated
                mNumberOfPotionsCreated += quantity;
            }

            // Points are added before the opportunity checks, so a level-up caused by this
            // creation is already counted when they run.
            AddPoints((float)alchemyRecipe.CreationSpellcraftSkillPoints);
            EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kCreateAlchemyObject, SkillOwner.CreatedSim, null, alchemyRecipe.Key, quantity));
            AddAvailableSkillOpportunities();
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Counts one consumption of the recipe and sends an artisan event with the owner as both
        /// actor and target; it runs no lifetime-opportunity test.
        /// </summary>
        public void OnConsumedAlchemyRecipeObject(AlchemyRecipe alchemyRecipe)
        {
            if (mTimesConsumedEachRecipe == null)
            {
                mTimesConsumedEachRecipe = new Dictionary<string, int>();
            }

            if (!mTimesConsumedEachRecipe.ContainsKey(alchemyRecipe.Key))
            {
                mTimesConsumedEachRecipe.Add(alchemyRecipe.Key, 0);
            }

            int i = mTimesConsumedEachRecipe[alchemyRecipe.Key];
            i++;
            mTimesConsumedEachRecipe[alchemyRecipe.Key] = i;
            EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kAlchemyArtisan, mSkillOwner.CreatedSim, mSkillOwner.CreatedSim, alchemyRecipe.Key));
        }

        /// <summary>
        /// Plain counter for the journal; no event or opportunity test follows.
        /// </summary>
        public void OnCuredSim()
        {
            mNumberOfSimsCured++;
        }

        /// <summary>
        /// Drinking counts as a consumption, so it also bumps the per-recipe consumed count and
        /// sends the artisan event.
        /// </summary>
        public void OnDrinkPotion(AlchemyRecipe alchemyRecipe)
        {
            mNumberOfPotionsDrunk++;
            OnConsumedAlchemyRecipeObject(alchemyRecipe);
        }

        /// <summary>
        /// Mixing into a drink only bumps its own counter and sends the artisan event; the
        /// per-recipe consumed count is left alone.
        /// </summary>
        public void OnMixAlchemyPotionIntoDrink(AlchemyRecipe alchemyRecipe)
        {
            mNumberOfPotionsMixedIntoDrinks++;
            EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kAlchemyArtisan, mSkillOwner.CreatedSim, mSkillOwner.CreatedSim, alchemyRecipe.Key));
        }

        /// <summary>
        /// Adds the sale amount to the running total shown in the journal, then re-tests lifetime
        /// opportunities.
        /// </summary>
        public void OnPotionSold(int money)
        {
            mMoneyEarnedSellingPotions += money;
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Bumps the throw-at-others counter that IsAlchemistsAnonymous checks, then records the
        /// per-recipe use against the target.
        /// </summary>
        public void OnThrowPotionAtOthers(AlchemyRecipe alchemyRecipe, Sim Target)
        {
            mNumberOfPotionsThrownAtOthers++;
            OnUsedAlchemyRecipeObjectOnOthers(alchemyRecipe, Target);
        }

        /// <summary>
        /// Throwing at oneself is recorded as a consumption, as drinking is.
        /// </summary>
        public void OnThrowPotionAtSelf(AlchemyRecipe alchemyRecipe)
        {
            mNumberOfPotionsThrownAtSelf++;
            OnConsumedAlchemyRecipeObject(alchemyRecipe);
        }

        /// <summary>
        /// Plain counter for the journal; no event or opportunity test follows.
        /// </summary>
        public void OnTurnedSimIntoSupernatural()
        {
            mNumberOfSimsIntoSupernaturals++;
        }

        /// <summary>
        /// Counts one use of the recipe on another Sim, re-tests lifetime opportunities, then sends
        /// the artisan event naming the target.
        /// </summary>
        public void OnUsedAlchemyRecipeObjectOnOthers(AlchemyRecipe alchemyRecipe, Sim Target)
        {
            if (mTimesUsedOnOthersEachRecipe == null)
            {
                mTimesUsedOnOthersEachRecipe = new Dictionary<string, int>();
            }

            if (!mTimesUsedOnOthersEachRecipe.ContainsKey(alchemyRecipe.Key))
            {
                mTimesUsedOnOthersEachRecipe.Add(alchemyRecipe.Key, 0);
            }

            int i = mTimesUsedOnOthersEachRecipe[alchemyRecipe.Key];
            i++;
            mTimesUsedOnOthersEachRecipe[alchemyRecipe.Key] = i;
            TestForNewLifetimeOpp();
            EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kAlchemyArtisan, mSkillOwner.CreatedSim, Target, alchemyRecipe.Key));
        }

        /// <summary>
        /// Prunes both recipe lists only when the base fixup succeeded, and passes the base result
        /// on.
        /// </summary>
        public override bool OnLoadFixup()
        {
            bool flag = false;
            flag = base.OnLoadFixup();

            if (flag)
            {
                AlchemyRecipe.FixupAndPruneAlchemyRecipeList(KnownAlchemyRecipes);
                AlchemyRecipe.FixupAndPruneAlchemyRecipeList(QueuedAutoLearnRecipes);
            }
            return flag;
        }

        /// <summary>
        /// For owners with the Supernatural Skeptic trait, adds the trait multiplier minus one to
        /// the skill gain modifier before the base runs; a multiplier of 0.5 would add -0.5.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            if (SkillOwner.TraitManager.HasElement(TraitNames.SupernaturalSkeptic))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Spellcraft, TraitTuning.SupernaturalSkepticTraitSpellcraftingSkillMultiplier - 1f);
            }
            base.OnSkillAddition(suppressTNS);
        }

        /// <summary>
        /// Clears every counter, restores the three IsNew flags to true and empties both recipe
        /// lists and any per-recipe dictionaries that exist.
        /// </summary>
        public override void ResetStats()
        {
            base.ResetStats();
            mNumberOfPotionsCreated = 0;
            mNumberOfPotionsDrunk = 0;
            mNumberOfPotionsThrownAtSelf = 0;
            mNumberOfPotionsThrownAtOthers = 0;
            mNumberOfSimsCured = 0;
            mNumberOfSimsIntoSupernaturals = 0;
            mMoneyEarnedSellingPotions = 0;
            mNumberOfPotionsMixedIntoDrinks = 0;
            mPotionProdigyIsNew = true;
            mMasterAlchemistIsNew = true;
            mAlchemistsAnonymousIsNew = true;

            KnownAlchemyRecipes.Clear();
            QueuedAutoLearnRecipes.Clear();

            if (mTimesMadeEachRecipe != null)
            {
                mTimesMadeEachRecipe.Clear();
            }

            if (mTimesConsumedEachRecipe != null)
            {
                mTimesConsumedEachRecipe.Clear();
            }

            if (mTimesUsedOnOthersEachRecipe != null)
            {
                mTimesUsedOnOthersEachRecipe.Clear();
            }
        }

        /// <summary>
        /// At level 1 hands out the tunable starter rewards; at every level queues that level's
        /// auto-learned recipes, sends an artisan event, offers opportunities and then runs the
        /// base level-up.
        /// </summary>
        public override void SkillLeveledUp()
        {
            if (SkillLevel == 1)
            {
                Sim lCreatedSim = SkillOwner.CreatedSim;

                if (lCreatedSim != null)
                {
                    ArrayList rewardsList = new ArrayList();

                    for (int i = 0; i < kLevelOneRewards.Length; i++)
                    {
                        // Tunable entries use # as the separator, so "Harvestable#Mandrake#2"
                        // becomes "Harvestable,Mandrake,2" for the rewards parser.
                        string lRewardString = kLevelOneRewards[i].Replace("#", ",");

                        // Entries that fail to parse are dropped without notice; the rest are
                        // given together.
                        if (RewardsManager.TryParseReward(lRewardString, out RewardInfo lRewardInfo))
                        {
                            rewardsList.Add(lRewardInfo);
                        }
                    }

                    RewardsManager.GiveRewards(rewardsList, lCreatedSim, Origin.FromAlchemy);
                }
            }

            // Queued recipes are not learned here; they wait in QueuedAutoLearnRecipes until
            // AttemptToLearnARandomRecipe picks them.
            List<AlchemyRecipe> lRecipeList = AlchemyRecipe.GetAllAutoLearnedRecipesForSkillLevel(SkillLevel);

            foreach (AlchemyRecipe lRecipe in lRecipeList)
            {
                // Both checks keep a recipe from being queued twice or queued after it is already
                // known.
                if ((!QueuedAutoLearnRecipes.Contains(lRecipe)) && (!KnownAlchemyRecipes.Contains(lRecipe)))
                {
                    QueuedAutoLearnRecipes.Add(lRecipe);
                }
            }

            // The event carries no target and no recipe key.
            EventTracker.SendEvent(new AlchemyObjectEvent(EventTypeId.kAlchemyArtisan, SkillOwner.CreatedSim, null, null));
            AddAvailableSkillOpportunities();
            base.SkillLeveledUp();
        }

        public override uint GetSkillHash()
        {
            return kHashSpellcraftSkill;
        }

        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                return mTrackedStats;
            }
        }

        /// <summary>
        /// Sum of drunk, thrown at self, thrown at others and mixed into drinks; created potions
        /// are not included.
        /// </summary>
        public int NumberOfAlchemyObjectsUsed
        {
            get
            {
                return mNumberOfPotionsDrunk + mNumberOfPotionsThrownAtSelf + mNumberOfPotionsThrownAtOthers + mNumberOfPotionsMixedIntoDrinks;
            }
        }

        public int NumberOfPotionsCreated
        {
            get
            {
                return mNumberOfPotionsCreated;
            }
        }

        public int NumberOfPotionsDrunk
        {
            get
            {
                return mNumberOfPotionsDrunk;
            }
        }

        public int NumberOfPotionsThrownAtSelf
        {
            get
            {
                return mNumberOfPotionsThrownAtSelf;
            }
        }

        public int NumberOfPotionsThrownAtOthers
        {
            get
            {
                return mNumberOfPotionsThrownAtOthers;
            }
        }

        public int NumberOfSimsCured
        {
            get
            {
                return mNumberOfSimsCured;
            }
        }

        public int NumberOfSimsIntoSupernaturals
        {
            get
            {
                return mNumberOfSimsIntoSupernaturals;
            }
        }

        public int MoneyEarnedSellingPotions
        {
            get
            {
                return mMoneyEarnedSellingPotions;
            }
        }

        public int NumberOfPotionsMixedIntoDrinks
        {
            get
            {
                return mNumberOfPotionsMixedIntoDrinks;
            }
        }

        public int GetPotionProdigyCreatePotionBonus()
        {
            return kPotionProdigyCreatePotionBonus;
        }

        public bool IsRecipeKnown(AlchemyRecipe recipe)
        {
            return KnownAlchemyRecipes.Contains(recipe);
        }

        /// <summary>
        /// Returns -1 when the dictionary does not exist yet, and 0 when it exists but has no entry
        /// for the key, because TryGetValue sets the out value to its default on a miss.
        /// </summary>
        public int GetNumberOfTimesRecipeWasCreated(string alchemyRecipeKey)
        {
            int returnValue = -1;

            if (mTimesMadeEachRecipe != null)
            {
                mTimesMadeEachRecipe.TryGetValue(alchemyRecipeKey, out returnValue);
            }

            return returnValue;
        }

        /// <summary>
        /// Lifetime-opportunity adapter for the potions-created goal; Completed is recomputed from
        /// the live counter on each read.
        /// </summary>
        private class PotionProdigyClass : ILifetimeOpportunity
        {
            private SpellcraftSkill mSkill;

            public PotionProdigyClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "PotionProdigyTitle", new object[0]);
                }
            }

            public string RewardDescription
            {
                get
                {
                    // The description is filled with the required potion count and the per-mix
                    // bonus count, in that order.
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "PotionProdigyDescription", new object[] { kPotionProdigyRequiredNumberOfPotions, kPotionProdigyCreatePotionBonus });
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "PotionProdigyAchieved", new object[] { mSkill.mSkillOwner });
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsPotionProdigy();
                }
            }

            /// <summary>
            /// Reads and writes the skill's own field, so the seen state is saved and restored with
            /// the skill.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return mSkill.mPotionProdigyIsNew;
                }
                set
                {
                    mSkill.mPotionProdigyIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime-opportunity adapter for knowing every learnable recipe; its flag is stored in
        /// mMasterAlchemistIsNew.
        /// </summary>
        private class MasterAlchemistClass : ILifetimeOpportunity
        {
            private SpellcraftSkill mSkill;

            public MasterAlchemistClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterAlchemistTitle", new object[0]);
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterAlchemistDescription", new object[0]);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterAlchemistAchieved", new object[] { mSkill.mSkillOwner });
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsMasterAlchemist();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mMasterAlchemistIsNew;
                }
                set
                {
                    mSkill.mMasterAlchemistIsNew = value;
                }
            }
        }

        /// <summary>
        /// Lifetime-opportunity adapter for the potions-thrown-at-others goal; its flag is stored
        /// in mAlchemistsAnonymousIsNew.
        /// </summary>
        private class AlchemistsAnonymousClass : ILifetimeOpportunity
        {
            private SpellcraftSkill mSkill;

            public AlchemistsAnonymousClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "AlchemistsAnonymousTitle", new object[0]);
                }
            }

            public string RewardDescription
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "AlchemistsAnonymousDescription", new object[] { kAlchemistsAnonymousRequiredNumberOfPotionsThrown });
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString(mSkill.mSkillOwner.IsFemale, "AlchemistsAnonymousAchieved", new object[] { mSkill.mSkillOwner });
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.IsAlchemistsAnonymous();
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mAlchemistsAnonymousIsNew;
                }
                set
                {
                    mSkill.mAlchemistsAnonymousIsNew = value;
                }
            }
        }

        /// <summary>
        /// Journal line showing the running count of potions created.
        /// </summary>
        private class NumberOfPotionsCreatedClass : ITrackedStat
        {
            SpellcraftSkill mSkill;

            public NumberOfPotionsCreatedClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("NumberOfPotionsCreated", new object[] { mSkill.mNumberOfPotionsCreated });
                }
            }
        }

        /// <summary>
        /// Journal line showing known recipes against the learnable total, plus a whole-number
        /// percentage.
        /// </summary>
        private class NumberOfAlchemyRecipesDiscoveredClass : ITrackedStat
        {
            SpellcraftSkill mSkill;

            public NumberOfAlchemyRecipesDiscoveredClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    int lKnownRecipeCount = mSkill.KnownAlchemyRecipes.Count;
                    int lRecipeTotal = AlchemyRecipe.NumLearnableRecipes;

                    // The total is raised to the known count so the line never reads above 100%,
                    // for example 45 known of 40 shows 45 of 45.
                    if (lKnownRecipeCount > lRecipeTotal)
                    {
                        lRecipeTotal = lKnownRecipeCount;
                    }

                    // Rounded to two places before scaling: 12 of 40 gives 0.3 and then 30; 1 of 3
                    // gives 0.33 and then 33.
                    double lDescription = (double)lKnownRecipeCount / (double)lRecipeTotal;
                    lDescription = Math.Round(lDescription, 2) * 100;

                    return LocalizeString("NumberOfAlchemyRecipesDiscovered", new object[] { lKnownRecipeCount, lRecipeTotal, lDescription });
                }
            }
        }

        private class NumberOfPotionsThrownAtOthersClass : ITrackedStat
        {
            SpellcraftSkill mSkill;

            public NumberOfPotionsThrownAtOthersClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("NumberOfPotionsThrownAtOthers", new object[] { mSkill.mNumberOfPotionsThrownAtOthers });
                }
            }
        }

        private class NumberOfSimsCuredClass : ITrackedStat
        {
            SpellcraftSkill mSkill;

            public NumberOfSimsCuredClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("NumberOfSimsCured", new object[] { mSkill.mNumberOfSimsCured });
                }
            }
        }

        private class NumberOfSimsIntoSupernaturalsClass : ITrackedStat
        {
            SpellcraftSkill mSkill;

            public NumberOfSimsIntoSupernaturalsClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("NumberOfSimsIntoSupernaturals", new object[] { mSkill.mNumberOfSimsIntoSupernaturals });
                }
            }
        }

        private class MoneyEarnedSellingPotionsClass : ITrackedStat
        {
            SpellcraftSkill mSkill;

            public MoneyEarnedSellingPotionsClass(SpellcraftSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("MoneyEarnedSellingPotions", new object[] { mSkill.mMoneyEarnedSellingPotions });
                }
            }
        }

        /// <summary>
        /// Writes a version int of 0, the entry count, then each key followed by its value; a null
        /// dictionary writes nothing.
        /// </summary>
        private class DictionaryStringIntPropertyStreamWriter : PropertyStreamWriter
        {
            public bool Export(Dictionary<string, int> data)
            {
                if (data == null)
                {
                    return true;
                }

                int lVersion = 0;
                mStream.Write(lVersion);

                int lCount = data.Count;
                mStream.Write(lCount);

                foreach (KeyValuePair<string, int> entry in data)
                {
                    mStream.Write(entry.Key);
                    mStream.Write(entry.Value);
                }

                return true;
            }
        }

        /// <summary>
        /// Reads the layout written by DictionaryStringIntPropertyStreamWriter into the given
        /// dictionary, creating it if it is null.
        /// </summary>
        private class DictionaryStringIntPropertyStreamReader : PropertyStreamReader
        {
            public bool Import(ref Dictionary<string, int> data)
            {
                if (mStream == null)
                {
                    return false;
                }

                int lVersion = mStream.ReadInt32();

                // A version newer than 0 is refused, leaving the dictionary untouched and
                // returning false.
                if (lVersion > 0)
                {
                    return false;
                }

                if (data == null)
                {
                    data = new Dictionary<string, int>();
                }

                int lCount = mStream.ReadInt32();

                // Entries are merged in through the indexer, so an existing or repeated key ends
                // up holding the last value read.
                for (int i = 0; i < lCount; i++)
                {
                    string lKeyName = mStream.ReadString();
                    int lValue = mStream.ReadInt32();
                    data[lKeyName] = lValue;
                }

                return true;
            }
        }
    }
}
