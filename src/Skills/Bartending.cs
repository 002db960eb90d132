/*
 * Holds the static bar catalogue and the per-Sim Bartending skill state. ParseData loads drinks,
 * moods, ingredients, venue bar data and socials from the "Bars" XML into static tables. Startup
 * then builds one venue helper per loaded venue, so it has to run after ParseData. The lookup
 * helpers (TryGetBarData, GetAvailableDrinks, GetAvailableSocials, GetAvailableFood) read those
 * tables and fall back to the generic venue entry. Bar tabs are static state keyed by lot id:
 * OpenTab starts one, AddToTab grows it, and CloseTab settles and removes it. The glass helpers
 * pick a model and effect names from a drink's glass, mood, quality and colour.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Roles;

namespace Sims3.Gameplay.Skills
{
    public partial class Bartending : Skill
    {
        /// <summary>
        /// Script class given to every real glass created by the CreateGlassOutOfWorld overloads;
        /// CreateDummyGlassOutOfWorld uses the Null class instead.
        /// </summary>
        const string kGlassScriptClass = "Sims3.Gameplay.Objects.CookingObjects.Glass";

        const float kHourInvalid = -1f;
        const string kGlassNameBar = "GlassBar";
        /// <summary>
        /// The fill and fire effect switches match these names against a glass's
        /// ObjectInstanceName; the round glass and its pool variant select the same effects.
        /// </summary>
        const string kGlassNameParty = "glassParty";
        const string kGlassNameRound = "glassRound";
        const string kGlassNameRoundEP10 = "glassRoundPool";

        const string kReactionNauseous = "React - Nauseous";
        const string kReactionBad = "React - Bad";
        const string kReactionNeutral = "React - Neutral";
        const string kReactionGood = "React - Good";

        #region Static Properties
        /// <summary>
        /// Read-only wrappers that expose the tuning fields to code outside the skill.
        /// </summary>
        public static float ExitVenueAlarmRepeatTime
        {
            get { return kExitVenueAlarmRepeatTime; }
        }

        public static float StaggeredExitTimeDelta
        {
            get { return kStaggeredExitTimeDelta; }
        }

        public static float StaggeredExitTimeInterval
        {
            get { return kStaggeredExitTimeInterval; }
        }

        public static float StaggeredExitChance
        {
            get { return kStaggeredExitChance; }
        }

        public static float TimeOfPartyEnd
        {
            get { return kTimeOfPartyEnd; }
        }

        public static float PartyEndCheckInterval
        {
            get { return kPartyEndCheckInterval; }
        }
        #endregion

        #region Localization Helpers        
        /// <summary>
        /// Prefixes the entry name with the skill's localization key and a colon, so "MoodCrazy"
        /// looks up "Gameplay/Skills/Bartending:MoodCrazy".
        /// </summary>
        static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same lookup as the overload above, but passes the gender flag so the gendered form of
        /// the string is chosen.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Localized Mood Helpers
        /// <summary>
        /// Maps each mood to its localized display name; any enum value without a case returns an
        /// empty string.
        /// </summary>
        public static string GetLocalizedMoodName(DrinkMood mood)
        {
            switch (mood)
            {
                case DrinkMood.Crazy:
                    return LocalizeString("MoodCrazy");
                case DrinkMood.Energy:
                    return LocalizeString("MoodEnergy");
                case DrinkMood.None:
                    return LocalizeString("MoodNone");
                case DrinkMood.Party:
                    return LocalizeString("MoodParty");
                case DrinkMood.Romantic:
                    return LocalizeString("MoodRomantic");
                case DrinkMood.SkillGain:
                    return LocalizeString("MoodSkillGain");
                case DrinkMood.WashWorry:
                    return LocalizeString("MoodWashWorry");
                case DrinkMood.Regular:
                    return LocalizeString("MoodRegular");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Singular form of the mood name; unlisted values return an empty string.
        /// </summary>
        public static string GetLocalizedMoodNameSingular(DrinkMood mood)
        {
            switch (mood)
            {

                case DrinkMood.None:
                    return LocalizeString("MoodNoneSingular");
                case DrinkMood.Crazy:
                    return LocalizeString("MoodCrazySingular");
                case DrinkMood.Energy:
                    return LocalizeString("MoodEnergySingular");
                case DrinkMood.Regular:
                    return LocalizeString("MoodRegularSingular");
                case DrinkMood.Party:
                    return LocalizeString("MoodPartySingular");
                case DrinkMood.Romantic:
                    return LocalizeString("MoodRomanticSingular");
                case DrinkMood.SkillGain:
                    return LocalizeString("MoodSkillGainSingular");
                case DrinkMood.WashWorry:
                    return LocalizeString("MoodWashWorrySingular");

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Plural form of the mood name; DrinkMood.None has no case here, so it falls to the
        /// default and returns an empty string.
        /// </summary>
        public static string GetLocalizedMoodNamePlural(DrinkMood mood)
        {
            switch (mood)
            {

                case DrinkMood.Crazy:
                    return LocalizeString("MoodCrazyPlural");
                case DrinkMood.Energy:
                    return LocalizeString("MoodEnergyPlural");
                case DrinkMood.Regular:
                    return LocalizeString("MoodRegularPlural");
                case DrinkMood.Party:
                    return LocalizeString("MoodPartyPlural");
                case DrinkMood.Romantic:
                    return LocalizeString("MoodRomanticPlural");
                case DrinkMood.SkillGain:
                    return LocalizeString("MoodSkillGainPlural");
                case DrinkMood.WashWorry:
                    return LocalizeString("MoodWashWorryPlural");

                default:
                    return string.Empty;
            }
        }
        #endregion

        #region Cached Data

        /// <summary>
        /// Read-only view of the mood list, which ParseData fills in the row order of the Moods
        /// table.
        /// </summary>
        public static IEnumerable<MoodData> Moods
        {
            get { return sMoods.AsReadOnly(); }
        }

        /// <summary>
        /// Looks up the venue's own bar data first and falls back to the entry stored under
        /// MetaAutonomyType.None. For example, a venue type with no row of its own still gets the
        /// generic bar. Returns false only when neither entry exists.
        /// </summary>
        public static bool TryGetBarData(Lot.MetaAutonomyType venueType, out BarData data)
        {
            if (sData.TryGetValue(venueType, out data))
            {
                return true;
            }
            return sData.TryGetValue(Lot.MetaAutonomyType.None, out data);
        }

        /// <summary>
        /// Keeps every social that needs no venue (RequiredVenueType None) or needs exactly this
        /// venue. A new list is built on each call, so callers can change it freely.
        /// </summary>
        public static IList<SocialData> GetAvailableSocials(Sim sim, Lot.MetaAutonomyType venueType)
        {
            List<SocialData> list = new List<SocialData>();
            foreach (SocialData data in sSocials.Values)
            {
                if ((data.RequiredVenueType == Lot.MetaAutonomyType.None) || (data.RequiredVenueType == venueType))
                {
                    list.Add(data);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds the drink menu in two passes. The first pass collects names: the bar's own
        /// drinks, then every always-available drink not already listed. The second pass resolves
        /// each name and keeps the drinks that fit this world and the Sim's traits. If there is no
        /// bar data for the venue (not even the generic one), the result is empty, even for
        /// always-available drinks.
        /// </summary>
        public static IEnumerable<DrinkData> GetAvailableDrinks(Sim sim, Lot.MetaAutonomyType venueType)
        {
            List<string> drinkNames = new List<string>();
            List<DrinkData> list = new List<DrinkData>();

            BarData data;
            if (TryGetBarData(venueType, out data))
            {
                // Bar drinks and always-available drinks are merged by name, so a drink in both
                // lists is added once to the result.
                drinkNames.AddRange(data.Drinks);
                foreach (DrinkData temp in sDrinks.Values)
                {
                    if (temp.IsAlwaysAvailable && !drinkNames.Contains(temp.Name))
                    {
                        drinkNames.Add(temp.Name);
                    }
                }
            }

            DrinkData drink;
            foreach (string drinkName in drinkNames)
            {
                if (sDrinks.TryGetValue(drinkName, out drink))
                {
                    // A RequiredWorld of -1 means the drink may be served in any world; any other
                    // value must match the current world.
                    if ((drink.RequiredWorld == (WorldName)(-1)) || (GameUtils.GetCurrentWorld() == drink.RequiredWorld))
                    {
                        if (sim.TraitManager.MatchesExcludedAndRequiredRequirements(drink.ExcludedTraits, drink.RequiredTraits))
                        {
                            list.Add(drink);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns null when the drink table has not been created or has no drink by that name.
        /// </summary>
        public static DrinkData GetDrinkData(string drinkName)
        {
            DrinkData result;
            if ((sDrinks != null) && sDrinks.TryGetValue(drinkName, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the socials table has not been created or the key is missing.
        /// </summary>
        public static SocialData GetSocialData(string socialKey)
        {
            SocialData result;
            if ((sSocials != null) && sSocials.TryGetValue(socialKey, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// While the owner works as a bartender, through the service or the assigned role, the
        /// animation level is a random value between the venue's SkillAnimationMinimum and
        /// SkillAnimationMaximum, not the real skill level. Otherwise, or when the Sim is not
        /// instantiated or no bar data is found, the base skill behaviour applies.
        /// </summary>
        public override SkillLevel GetSkillLevelParameterForJazzGraph()
        {
            if ((SkillOwner.Service is BartenderService) || (SkillOwner.AssignedRole is Bartending.Bartender))
            {
                Sim owner = SkillOwner.CreatedSim;
                if (owner != null)
                {
                    BarData data;
                    if (TryGetBarData(owner.LotCurrent.GetMetaAutonomyType, out data))
                    {
                        int boundedAnimationSkillLevel = RandomUtil.GetInt(data.SkillAnimationMinimum, data.SkillAnimationMaximum);
                        return Skill.GetSkillLevelParameterForJazzGraph(boundedAnimationSkillLevel);
                    }
                }
            }
            return base.GetSkillLevelParameterForJazzGraph();
        }

        /// <summary>
        /// Returns the Foods list of the venue's bar data (with the generic fallback), or a new
        /// empty list when no bar data exists.
        /// </summary>
        public static IEnumerable<string> GetAvailableFood(Lot.MetaAutonomyType venueType)
        {
            BarData data;
            if (TryGetBarData(venueType, out data))
            {
                return data.Foods;
            }

            return new List<string>();
        }

        /// <summary>
        /// Loads all bar tables from the "Bars" XML. This must run before Startup, which reads the
        /// venue table filled here. Rows with a key that repeats an earlier one overwrite the
        /// earlier entry.
        /// </summary>
        public static void ParseData()
        {
            XmlDbData data = XmlDbData.ReadData("Bars");

            foreach (XmlDbRow row in data.Tables["Drinks"].Rows)
            {
                // Rows with no ProductVersion default to the base game, so they are always tested
                // against that.
                if (GameUtils.IsInstalled(row.GetEnum<ProductVersion>("ProductVersion", ProductVersion.BaseGame)))
                {
                    string name = row.GetString("Name");
                    sDrinks[name] = new DrinkData(row);
                }
            }

            foreach (XmlDbRow row in data.Tables["Moods"].Rows)
            {
                sMoods.Add(new MoodData(row));
            }

            // Ingredient rows with an empty Key are continuation rows and are added to the most
            // recent keyed ingredient.
            IngredientData currentIngredient = null;
            foreach (XmlDbRow row in data.Tables["Ingredients"].Rows)
            {
                string key = row.GetString("Key");
                if (string.IsNullOrEmpty(key))
                {
                    currentIngredient.AddData(row);
                }
                else
                {
                    currentIngredient = new IngredientData(row);
                    sIngredients[key] = currentIngredient;
                }
            }

            BarData currentBar = null;

            // Venue rows work the same way: an empty Venue cell adds its data to the last bar
            // created. A venue name that does not parse as MetaAutonomyType creates no entry and
            // leaves currentBar unchanged.
            foreach (XmlDbRow row in data.Tables["Venues"].Rows)
            {
                string venue = row.GetString("Venue");

                if (string.IsNullOrEmpty(venue))
                {
                    currentBar.AddData(row);
                }
                else
                {
                    Lot.MetaAutonomyType type;
                    if (ParserFunctions.TryParseEnum<Lot.MetaAutonomyType>(venue, out type, Lot.MetaAutonomyType.None))
                    {
                        currentBar = new BarData(row);
                        sData[type] = currentBar;
                    }
                }
            }

            // ProductVersion holds a comma-separated list. The social is stored when any listed
            // version is installed, and each match writes the same key again.
            foreach (XmlDbRow row in data.Tables["Socials"].Rows)
            {
                List<string> list = row.GetStringList("ProductVersion", ',');
                foreach (string version in list)
                {
                    if (GameUtils.IsInstalled((ProductVersion)Enum.Parse(typeof(ProductVersion), version)))
                    {
                        string key = row.GetString("Key");
                        sSocials[key] = new SocialData(row);
                    }
                }
            }
        }

        #region Adventures
        /// <summary>
        /// Creates one BartendingVenueHelper for each venue entry loaded by ParseData; Shutdown
        /// clears that list.
        /// </summary>
        public static void Startup()
        {
            foreach (KeyValuePair<Lot.MetaAutonomyType, BarData> venue in sData)
            {
                sHelpers.Add(new BartendingVenueHelper(venue.Key, venue.Value));
            }
        }

        public static void Shutdown()
        {
            sHelpers.Clear();
        }
        #endregion

        #endregion

        #region Skill Functions        
        /// <summary>
        /// Resort drinks can always be made on an EP10 bar lot. Otherwise a Sim with the skill is
        /// limited only for mood drinks, by that mood's LevelUnlock. For a data drink, the mood
        /// comes from its DrinkData when that data is present. A Sim without the skill can only
        /// make drinks while tending a pool bar on an EP10 bar lot.
        /// </summary>
        public static bool CanMakeDrink(Sim actor, DrinkDescription description)
        {
            //  special case resort drinks
            if ((description.IsResortDrink) && actor.LotCurrent.IsCommunityLotOfType(CommercialLotSubType.kEP10_Bar))
            {
                return true;
            }

            Bartending skill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);

            if (skill != null)
            {
                DrinkMood mood = description.Mood;

                if (description.IsDataDrink)
                {
                    DrinkData data = description.Data;

                    if (data != null)
                    {
                        mood = data.Mood;
                    }
                }

                if (IsMood(mood))
                {
                    MoodData moodData = GetMoodData(mood);

                    if (moodData != null)
                    {
                        // For example, a mood with LevelUnlock 5 is allowed at skill level 5 and
                        // up but refused at level 4.
                        return (skill.SkillLevel >= moodData.LevelUnlock);
                    }
                }
                // Don't require a skill to make non-mood drinks.
                return true;
            }
            else
            {
                Sims3.Gameplay.ActorSystems.Posture pos = actor.Posture;
                if ((pos is Interfaces.ITendingPosture) && (pos.Container is Interfaces.IPoolBar) && 
                    actor.LotCurrent.IsCommunityLotOfType(CommercialLotSubType.kEP10_Bar))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static bool CanWorkAsBartendender(Sim actor, Lot lot)
        {
            return CanWorkAsBartendender(actor, lot, false);
        }

        /// <summary>
        /// Owners may always work unless ignoreOwnership is set. Otherwise the Sim is blocked only
        /// while the current time is before the lot helper's TimeWhenWorkIsAvailable. Sims without
        /// the skill, or with no record for this lot, are allowed.
        /// </summary>
        public static bool CanWorkAsBartendender(Sim actor, Lot lot, bool ignoreOwnership)
        {
            // Sims should be able to work at a bar they own.
            if (!ignoreOwnership && IsOwner(actor, lot))
            {
                return true;
            }

            Bartending skill = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);

            if (skill != null)
            {
                LotHelper helper = null;

                if (skill.mLots.TryGetValue(lot.LotId, out helper))
                {
                    if (SimClock.CurrentTime() < helper.TimeWhenWorkIsAvailable)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the per-lot helper or creates one. Unlike the read in CanWorkAsBartendender, this
        /// call adds an entry to mLots the first time a lot is seen.
        /// </summary>
        LotHelper GetLotHelper(Lot lot)
        {
            LotHelper helper;
            if (!mLots.ContainsKey(lot.LotId))
            {
                helper = new LotHelper();
                mLots.Add(lot.LotId, helper);
            }
            else
            {
                helper = mLots[lot.LotId];
            }

            return helper;
        }

        /// <summary>
        /// On a residential lot, ownership means the Sim lives in the lot's household. On other
        /// lots it means full ownership of the property through the household's real estate
        /// manager. Partial ownership, or no manager, gives false.
        /// </summary>
        static bool IsOwner(Sim actor, Lot lot)
        {
            if (lot.IsResidentialLot)
            {
                return (actor.Household == lot.Household);
            }
            else
            {
                RealEstateManager manager = actor.Household.RealEstateManager;

                if (manager != null)
                {
                    PropertyData data = manager.FindProperty(lot);
                    if (data != null)
                    {
                        return data.IsFullOwner;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// One drink is counted for every Sim on the lot in the same room as the bar. The count is
        /// multiplied by the base per-drink cost, then by the venue price multiplier, then by the
        /// happy hour multiplier when it applies, then by the trait discount. With a base of 10, 4
        /// Sims, a multiplier of 1.5 and a happy hour multiplier of 0.5: 40 becomes 60, then 30.
        /// The final cast drops any fraction.
        /// </summary>
        public static int GetCostForRoundOfDrinks(Sim sim, IBarAdvanced bar, out int numDrinks)
        {
            Lot lot = ((IGameObject)bar).LotCurrent;

            numDrinks = 0;
            foreach (Sim other in lot.GetSims())
            {
                if (Lot.AreInSameRoom(bar, other))
                {
                    numDrinks++;
                }
            }

            float cost = numDrinks * kRoundOfDrinksBaseCostPerDrink;

            BarData data;
            if (TryGetBarData(lot.GetMetaAutonomyType, out data))
            {
                cost *= data.PriceMultiplier;
                if (data.IsHappyHour())
                {
                    cost *= data.HappyHourPriceMultiplier;
                }
            }

            if (sim.HasTrait(TraitNames.WateringHoleRegular))
            {
                cost *= TraitTuning.WateringHoleRegularPriceMultiplier;
            }

            return (int)cost;
        }
        #endregion

        #region Bar Tabs
        /// <summary>
        /// Starts a tab at zero for the party's lot, keyed by lot id; only one tab is kept per lot.
        /// </summary>
        public static void OpenTab(Party party)
        {
            sOpenBarTabs.Add(party.Lot.LotId, new Pair<Party, int>(party, 0));
        }

        public static void CloseTab(Lot lot)
        {
            CloseTab(lot, false);
        }

        /// <summary>
        /// A tab with a positive balance is charged to the party host when the host has a
        /// household. The host pays directly when the tab is not forced closed and the family can
        /// afford it. Otherwise, outside the future world, the amount goes to unpaid bills and the
        /// bartender shows a notification. The entry is removed in every case, including a zero
        /// balance or a missing host.
        /// </summary>
        public static void CloseTab(Lot lot, bool forceClose)
        {
            Pair<Party, int> tab;
            if (sOpenBarTabs.TryGetValue(lot.LotId, out tab) && (tab.Second > 0))
            {
                Party party = tab.First;
                if ((party.Host != null) && (party.Host.Household != null))
                {
                    if (!forceClose && (party.Host.FamilyFunds >= tab.Second))
                    {
                        party.Host.ModifyFunds(-tab.Second);
                    }
                    else if (!GameUtils.IsFutureWorld())
                    {
                        ShowBartenderTnsMessage(party.Host, LocalizeString("TabUnpaidBills", tab.Second), lot);
                        party.Host.UnpaidBills += tab.Second;
                    }
                }
            }

            sOpenBarTabs.Remove(lot.LotId);
        }

        /// <summary>
        /// Returns 0 both for a lot with no tab and for a tab with nothing on it yet.
        /// </summary>
        public static int GetTabAmount(Lot lot)
        {
            Pair<Party, int> tab;
            if (sOpenBarTabs.TryGetValue(lot.LotId, out tab))
            {
                return tab.Second;
            }
            return 0;
        }

        /// <summary>
        /// The pair is replaced with a new one holding the same party and the summed amount. Adding
        /// to a lot with no open tab does nothing.
        /// </summary>
        public static void AddToTab(Lot lot, int amount)
        {
            Pair<Party, int> tab;
            if (sOpenBarTabs.TryGetValue(lot.LotId, out tab))
            {
                sOpenBarTabs[lot.LotId] = new Pair<Party, int>(tab.First, tab.Second + amount);
            }
        }

        /// <summary>
        /// True for members of the host's household and for listed guests, so both can order on the
        /// tab.
        /// </summary>
        public static bool HasTabOpen(Sim actor, Lot lot)
        {
            Pair<Party, int> tab;
            if (sOpenBarTabs.TryGetValue(lot.LotId, out tab))
            {
                Party party = tab.First;
                if ((party.Host != null) && (party.Host.Household == actor.Household))
                {
                    return true;
                }

                if ((party.Guests != null) && party.Guests.Contains(actor))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Narrower than HasTabOpen: only the host's household counts as owning the tab, and guests
        /// do not.
        /// </summary>
        public static bool OwnsOpenTab(Sim actor, Lot lot)
        {
            Pair<Party, int> tab;
            if (sOpenBarTabs.TryGetValue(lot.LotId, out tab))
            {
                Party party = tab.First;
                if ((party.Host != null) && (party.Host.Household == actor.Household))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Bars & Drinks & Moods
        /// <summary>
        /// Base keys for skill strings and for the ingredient, drink and social tables of the Bars
        /// data.
        /// </summary>
        private const string kLocalizationKey = "Gameplay/Skills/Bartending";
        private const string kLocalizationKeyIngredients = "Gameplay/Excel/Bars/Ingredients";
        private const string kLocalizationKeyDrinks = "Gameplay/Excel/Bars/Drinks";
        private const string kLocalizationKeySocials = "Gameplay/Excel/Bars/Socials";

        /// <summary>
        /// Lifetime counters for this skill, set to zero by the public constructor.
        /// </summary>
        private int mNumberOfDrinksMade;
        private int mNumberOfDrinksServed;
        private int mNumberOfTerribleDrinksMade;
        private int mNumberOfGreatDrinksMade;
        private int mNumberOfMoodDrinksMade;
        private int mAmountOfMoneyMadeBartending;

        private bool mIsAutoPickIngredientsEnabled;

        /// <summary>
        /// Per-lot state keyed by lot id; CanWorkAsBartendender reads TimeWhenWorkIsAvailable from
        /// these helpers.
        /// </summary>
        private PairedListDictionary<ulong, LotHelper> mLots;
        private PairedListDictionary<DrinkMood, int> mNumberOfSpecificMoodDrinksMade;

        // used for computing this session's cash
        private int mAmountOfMoneyMadeInThisSession;

        // This is ONLY used to generate names for custom drinks - should never be
        // persisted or cleared, since it is not stored on the custom drink itself and
        // must remain in sync.
        PairedListDictionary<ulong, CustomDrinkData> mDrinksAboutToBeNamed;

        // This is only for data-driven drinks, since only the unique drinks are persisted (and they are owned by the CustomDrink classes).
        List<CustomDrinkData> mUniqueDrinks;
        /// <summary>
        /// Read-only view, so callers cannot add or remove unique drinks through this property.
        /// </summary>
        public IEnumerable<CustomDrinkData> UniqueDrinks
        {
            get { return mUniqueDrinks.AsReadOnly(); }
        }

        // Track unique drinks
        PairedListDictionary<string, int> mNumberOfDataDrinksMade;
        /// <summary>
        /// Learn chance for each data drink, keyed by drink name.
        /// </summary>
        PairedListDictionary<string, float> mDataDrinkLearnChances;

        public int AmountOfMoneyMadeBartending
        {
            get { return mAmountOfMoneyMadeBartending; }
        }

        public bool IsAutoPickIngredientsEnabled
        {
            get { return mIsAutoPickIngredientsEnabled; }
            set { mIsAutoPickIngredientsEnabled = value; }
        }

        /// <summary>
        /// Counts the entries in the unique drink list.
        /// </summary>
        public int NumberOfUniqueDrinksCreated
        {
            get { return mUniqueDrinks.Count; }
        }

        /// <summary>
        /// Names of the data drinks with an entry in the per-name made count, which means the
        /// drinks this Sim knows.
        /// </summary>
        public IEnumerable<string> DataDrinksKnown
        {
            get { return mNumberOfDataDrinksMade.Keys; }
        }

        #region Tracked Stats & Lifetime Opportunity
        /// <summary>
        /// Marked not persistable, so this list is not saved with the skill.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats; // Record of stats to reset every 24 hours
        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities; // Lifetime opportunities

        // Variables to track if the player has viewed a lifetime opportunity (are they "new")?
        bool mLifetimeOpportunityMoodDrinksIsNew = true;
        /// <summary>
        /// Each flag starts true, so every lifetime opportunity counts as new until it is viewed.
        /// </summary>
        bool mLifetimeOpportunityTotalDrinksIsNew = true;
        bool mLifetimeOpportunityUniqueDrinksIsNew = true;
        bool mLifetimeOpportunityServedDrinksIsNew = true;
        bool mLifetimeOpportunityLearnedDrinksIsNew = true;

        const uint kHashLifetimeOpportunityMoodDrinksIsNew = 1573354857u;
        const uint kHashLifetimeOpportunityTotalDrinksIsNew = 2624810266u;
        const uint kHashLifetimeOpportunityUniqueDrinksIsNew = 3658104746u;
        const uint kHashLifetimeOpportunityServedDrinksIsNew = 1369466500u;
        const uint kHashLifetimeOpportunityLearnedDrinksIsNew = 3463694013u;
        const uint kHashAmountOfMoneyMadeBartending = 2796849174u;
        const uint kHashNumberOfDrinksMade = 2170467778u;
        const uint kHashNumberOfDrinksServed = 590180990u;
        const uint kHashNumberOfGreatDrinksMade = 416301129u;
        const uint kHashNumberOfMoodDrinksMade = 2720711835u;
        const uint kHashNumberOfTerribleDrinksMade = 1197096423u;
        const uint kHashUniqueDrinkCount = 3919197708u;
        const uint kHashNumberOfSpecificMoodDrinksMadeCount = 2914780219u;
        const uint kHashIsAutoPickIngredientsEnabled = 2304045688u;
        const uint kHashNumberOfDataDrinksMadeCount = 404116087u;
        const uint kHashDataDrinksLearnChancesCount = 1343235986u;
        #endregion

        /// <summary>
        /// Sets the lifetime counters to zero for a newly granted skill.
        /// </summary>
        public Bartending(SkillNames guid) : base(guid)
        {
            mNumberOfDrinksMade = 0;
            mNumberOfDrinksServed = 0;
            mNumberOfTerribleDrinksMade = 0;
            mNumberOfGreatDrinksMade = 0;
            mNumberOfMoodDrinksMade = 0;
            mAmountOfMoneyMadeBartending = 0;
        }

        /// <summary>
        /// Parameterless constructor that sets nothing itself; only the field initializers, such as
        /// the lifetime-opportunity flags, take effect.
        /// </summary>
        private Bartending()
        {
        }
        #endregion

        #region Glasses + Visual Effects        
        /// <summary>
        /// Creates a model-only glass with the Null script class, chosen from the drink data, the
        /// custom data or the mood. It carries no drink state.
        /// </summary>
        public static IGameObject CreateDummyGlassOutOfWorld(DrinkData data, CustomDrinkData customData, DrinkMood mood)
        {
            DrinkGlass glass = GetGlassForDrink(data, customData, mood);
            return GlobalFunctions.CreateObjectOutOfWorld(GetObjectInstanceNameForGlass(glass), GetProductVersionForGlass(glass), "Sims3.Gameplay.Core.Null");
        }

        /// <summary>
        /// Default glass: no creator, mood None and no ingredients. Through the overload chain it
        /// also counts toward the skill journal.
        /// </summary>
        public static IGameObject CreateGlassOutOfWorld()
        {
            return CreateGlassOutOfWorld(null, DrinkMood.None, new List<Ingredient>());
        }

        /// <summary>
        /// The glass model and product version come from the drink data's Glass; the creator, data
        /// and ingredients are passed to the glass script when it initializes.
        /// </summary>
        public static IGameObject CreateGlassOutOfWorld(Sim creator, DrinkData data, List<Ingredient> ingredients)
        {
            return GlobalFunctions.CreateObjectOutOfWorld(GetObjectInstanceNameForGlass(data.Glass), GetProductVersionForGlass(data.Glass),
                kGlassScriptClass, new GlassInitParameters(creator, data, ingredients));
        }

        public static IGameObject CreateGlassOutOfWorld(Sim creator, CustomDrinkData data, List<Ingredient> ingredients)
        {
            return GlobalFunctions.CreateObjectOutOfWorld(GetObjectInstanceNameForGlass(data.Glass), GetProductVersionForGlass(data.Glass),
                kGlassScriptClass, new GlassInitParameters(creator, data, ingredients));
        }

        public static IGameObject CreateGlassOutOfWorld(Sim creator, DrinkMood mood, List<Ingredient> ingredients)
        {
            return CreateGlassOutOfWorld(creator, mood, ingredients, true);
        }

        /// <summary>
        /// The glass model is chosen from the mood. countForSkillJournal is passed through so the
        /// glass can be left out of the journal statistics.
        /// </summary>
        public static IGameObject CreateGlassOutOfWorld(Sim creator, DrinkMood mood, List<Ingredient> ingredients, bool countForSkillJournal)
        {
            DrinkGlass glass = GetGlassForMood(mood);
            return GlobalFunctions.CreateObjectOutOfWorld(GetObjectInstanceNameForGlass(glass), GetProductVersionForGlass(glass),
                kGlassScriptClass, new GlassInitParameters(creator, mood, ingredients, countForSkillJournal));
        }        

        /// <summary>
        /// A visual effect is created only when the drink quality is at or above the bubbly
        /// threshold. Party and round glasses get their own effect names, and every other glass
        /// uses the default bar effect. Lower quality returns null.
        /// </summary>
        public static VisualEffect CreateVisualEffectForDrink(GameObject glass, Drink drink)
        {
            if (QualityHelper.ComparesTo(drink.Quality, kVisualEffectBubblyQuality, QualityComparison.EqualOrBetter))
            {
                string effectName = "ep3BarDrink";
                DrinkGlass type = GetGlassFromObject(glass);
                switch (type)
                {
                    case DrinkGlass.Party:
                        effectName = "ep3PartyDrink";
                        break;
                    case DrinkGlass.Round:
                        effectName = "ep3RoundDrink";
                        break;
                }

                return VisualEffect.Create(effectName);
            }
            return null;
        }

        /// <summary>
        /// Returns the putrid effect only for putrid drinks, and null otherwise.
        /// </summary>
        public static VisualEffect CreatePutridVisualEffectForDrink(GameObject glass, Drink drink)
        {
            if (IsDrinkPutrid(drink))
            {
                return VisualEffect.Create("ep3DrinkPutrid");
            }
            return null;
        }

        /// <summary>
        /// Maps tray slot order to effect indices: glasses 0 to 3 get 4, 3, 1 and 2. Any further
        /// glass keeps index 0. For example, a three-glass tray uses indices 4, 3 and 1.
        /// </summary>
        public static void CreateFillVisualEffectForTray(StateMachineClient smc, GameObject barTray)
        {
            List<IGlassProfessional> glasses = barTray.GetContainedObjectList<IGlassProfessional>(barTray.GetContainmentSlots());
            for (int i = 0; i < glasses.Count; i++)
            {
                int index = 0;
                switch (i)
                {
                    case 0:
                        index = 4;
                        break;

                    case 1:
                        index = 3;
                        break;

                    case 2:
                        index = 1;
                        break;

                    case 3:
                        index = 2;
                        break;
                }

                CreateFillVisualEffectForGlass(smc, glasses[i], index);
            }
        }

        /// <summary>
        /// Single-glass form: index 0, which binds to effect actor drinkFillFx1 and event 600.
        /// </summary>
        public static void CreateFillVisualEffectForGlass(StateMachineClient smc, IGlassProfessional glass)
        {
            CreateFillVisualEffectForGlass(smc, glass, 0);
        }

        /// <summary>
        /// The fill effect name comes from the glass instance name and is tinted with the drink's
        /// RGB values. The actor slot uses Math.Max(index, 1), so indices 0 and 1 share
        /// drinkFillFx1. The one-shot event id is 600 plus the index, so index 4 binds drinkFillFx4
        /// with event 604.
        /// </summary>
        static void CreateFillVisualEffectForGlass(StateMachineClient smc, IGlassProfessional glass, int index)
        {
            string effectName = "ep3BarGlassFill";
            switch (glass.ObjectInstanceName)
            {
                case kGlassNameParty:
                    effectName = "ep3PartyGlassFill";
                    break;
                case kGlassNameRound:
                case kGlassNameRoundEP10:
                    effectName = "ep3RoundGlassFill";
                    break;
            }

            float red, green, blue;
            GetRgbValuesForDrink(glass.ContainedDrink, out red, out green, out blue);

            VisualEffect vfx = VisualEffect.Create(effectName);
            vfx.SetEffectColorScale(red, green, blue);
            smc.SetEffectActor(string.Format("drinkFillFx{0}", Math.Max(index, 1)), vfx);

            smc.AddOneShotScriptEventHandler((uint)(600 + index), 
                new CreateFillVisualEffectForGlassHelper(glass).Handler);
        }

        /// <summary>
        /// The base name comes from the glass type, and purple and green drinks add a colour
        /// suffix. For example, a party glass with a purple drink gives "ep3PartyDrinkFire" plus
        /// "Purple". Other colours use the plain name.
        /// </summary>
        public static VisualEffect CreateFireVisualEffectForGlass(IGlassProfessional glass, Drink drink)
        {
            string effectName = "ep3BarDrinkFire";
            switch (glass.ObjectInstanceName)
            {
                case kGlassNameParty:
                    effectName = "ep3PartyDrinkFire";
                    break;
                case kGlassNameRound:
                case kGlassNameRoundEP10:
                    effectName = "ep3RoundDrinkFire";
                    break;
            }

            switch (drink.Color)
            {
                case DrinkColor.Purple:
                    effectName += "Purple";
                    break;
                case DrinkColor.Green:
                    effectName += "Green";
                    break;
            }
            return VisualEffect.Create(effectName);
        }

        /// <summary>
        /// The thumbnail uses the glass model's resource key at medium size. The geometry state
        /// comes from the pick and the material state from the colour, both hashed to 32 bits.
        /// </summary>
        public static ThumbnailKey CreateThumbnailKey(DrinkGlass glass, Bartending.DrinkColor color, Bartending.DrinkPick pick)
        {
            ResourceKey key = UIUtils.GetModelResourceKey(GetObjectInstanceNameForGlass(glass), GetProductVersionForGlass(glass));
            return new ThumbnailKey(key, ThumbnailSize.Medium, ResourceUtils.HashString32(GetGeometryStateName(pick)), ResourceUtils.HashString32(GetMaterialStateName(color)));
        }

        /// <summary>
        /// Same kind of key, but built from a placed glass object: its instance name and glass type
        /// give the model, and the drink gives the pick and material states.
        /// </summary>
        public static ThumbnailKey CreateThumbnailKey(GameObject glass, Bartending.Drink drink)
        {
            ResourceKey key = UIUtils.GetModelResourceKey(glass.ObjectInstanceName, GetProductVersionForGlass(GetGlassFromObject(glass)));
            return new ThumbnailKey(key, ThumbnailSize.Medium, ResourceUtils.HashString32(GetGeometryStateName(drink.Pick)), ResourceUtils.HashString32(GetMaterialStateName(drink)));
        }
        #endregion
    }
}
