/*
 * Bartending's data classes turn rows of bar tuning data into objects. Each class reads its values
 * from one XmlDbRow in its constructor. BarData and IngredientData also take further rows through
 * AddData, which only appends list entries. DrinkData and MoodData describe stock drinks, while
 * CustomDrinkData holds a persisted player-made drink with its own quality, cooldown and
 * dedication. MoodData and CustomDrinkData both get drink quality by passing skill level, current
 * mood, how often the drink was made, and the ingredients to Bartending's GetQualityValue.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using System;
using System.Collections.Generic;
using System.Reflection;
using MetaAutonomyType = Sims3.Gameplay.Core.Lot.MetaAutonomyType;
namespace Sims3.Gameplay.Skills{

public partial class Bartending : Skill
{
  /// <summary>
  /// Settings for one bar. The constructor reads every scalar setting from the first row. Later
  /// rows passed to AddData only add drink and food names, so a scalar column on those rows has no
  /// effect.
  /// </summary>
  public class BarData
  {
    /// <summary>
    /// A value of -1 means the bar has no opening time; HasHours tests for exactly -1 on this field
    /// and on mHourClose.
    /// </summary>
    private float mHourOpen;

    private float mHourClose;

    /// <summary>
    /// As with the hours, -1 on this field or on mHappyHourEnd means there is no happy hour;
    /// HasHappyHour and IsHappyHour depend on that sentinel.
    /// </summary>
    private float mHappyHourStart;

    private float mHappyHourEnd;

    /// <summary>
    /// Filled from the "HappyHourPriceModifier" column, so the field and column names differ.
    /// </summary>
    private float mPriceMultiplier;

    private float mPriceCapMultiplier;

    private float mHappyHourPriceMultiplier;

    private float mChanceOfOrderingDataDrink;

    private float mChanceOfOrderingMoodDrink;

    private List<string> mDrinks;

    private List<string> mFoods;

    private bool mIsPizzaAvailable;

    private Quality mFoodQualityMinimum;

    private Quality mFoodQualityMaximum;

    private Quality mDrinkQualityMinimum;

    private Quality mDrinkQualityMaximum;

    /// <summary>
    /// Filled from the "QualityMinimum" column and exposed as QualityMinimum despite the field's
    /// spelling.
    /// </summary>
    private Quality mQualityMinumum;

    private Quality mQualityMaximum;

    private int mHourlyPay;

    /// <summary>
    /// Filled from the "SkillMinimum" column.
    /// </summary>
    private int mSkillLevelRequired;

    private int mSkillAnimationMinimum;

    private int mSkillAnimationMaximum;

    private string mBartenderUniformName;

    private string mPianistUniformName;

    private ProductVersion mUniformProductVersion;

    public float HourOpen => mHourOpen;

    public float HourClose => mHourClose;

    public float HappyHourStart => mHappyHourStart;

    public float HappyHourEnd => mHappyHourEnd;

    public float PriceMultiplier => mPriceMultiplier;

    public float PriceCapMultiplier => mPriceCapMultiplier;

    public float HappyHourPriceMultiplier => mHappyHourPriceMultiplier;

    public float ChanceOfOrderingDataDrink => mChanceOfOrderingDataDrink;

    public float ChanceOfOrderingMoodDrink => mChanceOfOrderingMoodDrink;

    /// <summary>
    /// AsReadOnly wraps the list, so callers can enumerate drinks but cannot add to them; only
    /// AddData grows the list.
    /// </summary>
    public IEnumerable<string> Drinks => mDrinks.AsReadOnly();

    public IEnumerable<string> Foods => mFoods.AsReadOnly();

    public bool IsPizzaAvailable => mIsPizzaAvailable;

    public Quality FoodQualityMinimum => mFoodQualityMinimum;

    public Quality FoodQualityMaximum => mFoodQualityMaximum;

    public Quality DrinkQualityMinimum => mDrinkQualityMinimum;

    public Quality DrinkQualityMaximum => mDrinkQualityMaximum;

    public Quality QualityMinimum => mQualityMinumum;

    public Quality QualityMaximum => mQualityMaximum;

    public int HourlyPay => mHourlyPay;

    public int SkillLevelRequired => mSkillLevelRequired;

    public int SkillAnimationMinimum => mSkillAnimationMinimum;

    public int SkillAnimationMaximum => mSkillAnimationMaximum;

    public string BartenderUniformName => mBartenderUniformName;

    public string PianistUniformName => mPianistUniformName;

    public ProductVersion UniformProductVersion => mUniformProductVersion;

    public BarData(XmlDbRow data)
    {
      mHourOpen = data.GetFloat("HourOpen");
      mHourClose = data.GetFloat("HourClose");
      mHappyHourStart = data.GetFloat("HappyHourStart");
      mHappyHourEnd = data.GetFloat("HappyHourEnd");
      mPriceMultiplier = data.GetFloat("PriceMultiplier");
      mPriceCapMultiplier = data.GetFloat("PriceCapMultiplier");
      mHappyHourPriceMultiplier = data.GetFloat("HappyHourPriceModifier");
      mChanceOfOrderingDataDrink = data.GetFloat("ChanceOfOrderingDataDrink");
      mChanceOfOrderingMoodDrink = data.GetFloat("ChanceOfOrderingMoodDrink");
      mIsPizzaAvailable = data.GetBool("IsPizzaAvailable");
      // Each quality column passes Quality.Neutral as the GetEnum default, and the uniform version
      // passes ProductVersion.BaseGame.
      mFoodQualityMinimum = data.GetEnum("FoodQualityMinimum", Quality.Neutral);
      mFoodQualityMaximum = data.GetEnum("FoodQualityMaximum", Quality.Neutral);
      mDrinkQualityMinimum = data.GetEnum("DrinkQualityMinimum", Quality.Neutral);
      mDrinkQualityMaximum = data.GetEnum("DrinkQualityMaximum", Quality.Neutral);
      mQualityMinumum = data.GetEnum("QualityMinimum", Quality.Neutral);
      mQualityMaximum = data.GetEnum("QualityMaximum", Quality.Neutral);
      mHourlyPay = data.GetInt("HourlyPay");
      mSkillLevelRequired = data.GetInt("SkillMinimum");
      mSkillAnimationMinimum = data.GetInt("SkillAnimationMinimum");
      mSkillAnimationMaximum = data.GetInt("SkillAnimationMaximum");
      mBartenderUniformName = data.GetString("BartenderUniform");
      mPianistUniformName = data.GetString("PianistUniform");
      mUniformProductVersion = data.GetEnum("UniformProductVersion", ProductVersion.BaseGame);
      // Both lists must exist before AddData runs, because AddData appends to them; the first
      // row's drink and food are added through that same call.
      mDrinks = new List<string>();
      mFoods = new List<string>();
      AddData(data);
    }

    public void AddData(XmlDbRow data)
    {
      // A missing or empty cell is skipped, so a row can add a food without adding a drink, or the
      // reverse. Duplicate names are appended again.
      string drink = data.GetString("AvailableDrinks");
      if (!string.IsNullOrEmpty(drink))
      {
        mDrinks.Add(drink);
      }

      string food = data.GetString("AvailableFood");
      if (!string.IsNullOrEmpty(food))
      {
        mFoods.Add(food);
      }
    }

    /// <summary>
    /// Both ends must be set. For example, open 18 and close -1 gives false, and open 18 and close
    /// 2 gives true.
    /// </summary>
    public bool HasHours()
    {
      if (mHourOpen != -1f)
      {
        return mHourClose != -1f;
      }

      return false;
    }

    public bool HasHappyHour()
    {
      if (mHappyHourStart != -1f)
      {
        return mHappyHourEnd != -1f;
      }

      return false;
    }

    /// <summary>
    /// SimClock.IsTimeBetweenTimes is asked only once both happy-hour ends are set; otherwise the
    /// answer is false.
    /// </summary>
    public bool IsHappyHour()
    {
      if (HasHappyHour())
      {
        return SimClock.IsTimeBetweenTimes(mHappyHourStart, mHappyHourEnd);
      }

      return false;
    }
  }

  /// <summary>
  /// One named drink from the drinks table, with its look, price, buffs, availability rules and the
  /// weight used for picking it.
  /// </summary>
  public class DrinkData
  {
    private string mName;

    private DrinkMood mMood;

    private DrinkColor mColor;

    private DrinkPick mPick;

    private DrinkGlass mGlass;

    private List<BuffNames> mBuffs;

    private int mPrice;

    private string mVisualEffectName;

    private bool mIsAlwaysAvailable;

    private bool mIsLearnable;

    private bool mIsFlaming;

    private WorldName mRequiredWorld;

    private List<TraitNames> mRequiredTraits;

    private List<TraitNames> mExcludedTraits;

    private CASAgeGenderFlags mEncouragedFlags;

    private float mWeight;

    public string Name => mName;

    public DrinkMood Mood => mMood;

    public DrinkColor Color => mColor;

    public DrinkPick Pick => mPick;

    public DrinkGlass Glass => mGlass;

    public IEnumerable<BuffNames> Buffs => mBuffs.AsReadOnly();

    public int Price => mPrice;

    public string VisualEffectName => mVisualEffectName;

    public bool IsAlwaysAvailable => mIsAlwaysAvailable;

    public bool IsLearnable => mIsLearnable;

    public bool IsFlaming => mIsFlaming;

    public WorldName RequiredWorld => mRequiredWorld;

    public IEnumerable<TraitNames> RequiredTraits => mRequiredTraits.AsReadOnly();

    public IEnumerable<TraitNames> ExcludedTraits => mExcludedTraits.AsReadOnly();

    /// <summary>
    /// The age bits and gender bits are both stored in mEncouragedFlags. These two properties
    /// separate them again by masking with the age flags or the gender flags.
    /// </summary>
    public CASAgeGenderFlags EncouragedAges => mEncouragedFlags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder);

    public CASAgeGenderFlags EncouragedGenders => mEncouragedFlags & (CASAgeGenderFlags.Female | CASAgeGenderFlags.Male);

    public float Weight => mWeight;

    public DrinkData(XmlDbRow data)
    {
      mName = data.GetString("Name");
      mMood = data.GetEnum("Mood", DrinkMood.None);
      // The out argument of the next call replaces this list, so mBuffs holds whatever list the
      // parser hands back.
      mBuffs = new List<BuffNames>();
      ParserFunctions.TryParseCommaSeparatedList(data.GetString("AdditionalBuffs"), out mBuffs, BuffNames.Undefined);
      mPrice = data.GetInt("Price");
      mColor = data.GetEnum("Color", DrinkColor.None);
      mPick = data.GetEnum("Pick", DrinkPick.None);
      mGlass = data.GetEnum("Glass", DrinkGlass.Bar);
      mVisualEffectName = data.GetString("VisualEffect");
      mIsLearnable = data.GetBool("IsLearnable");
      mIsFlaming = data.GetBool("IsFlaming");
      // Any non-empty text in "AlwaysAvailable" counts as true. "yes" and "no" both give true, and
      // only an empty or missing cell gives false.
      mIsAlwaysAvailable = !string.IsNullOrEmpty(data.GetString("AlwaysAvailable"));
      mRequiredWorld = data.GetEnum("WorldRequired", WorldName.Undefined);
      mRequiredTraits = new List<TraitNames>();
      ParserFunctions.TryParseCommaSeparatedList(data.GetString("TraitsRequired"), out mRequiredTraits, TraitNames.Unknown);
      mExcludedTraits = new List<TraitNames>();
      ParserFunctions.TryParseCommaSeparatedList(data.GetString("TraitsExcluded"), out mExcludedTraits, TraitNames.Unknown);
      // The encouraged ages are parsed first, and then the gender enum is ORed into the same flags
      // value.
      mEncouragedFlags = ParserFunctions.ParseAllowableAges(data, "AgesEncouraged");
      mEncouragedFlags |= data.GetEnum("GenderEncouraged", CASAgeGenderFlags.None);
      // Weight is read from the "RelativePopularity" column.
      mWeight = data.GetFloat("RelativePopularity");
    }

    public string GetLocalizedName()
    {
      // The localization key is the drinks table path followed by the drink's raw name.
      string text = "Gameplay/Excel/Bars/Drinks:" + mName;
      return Localization.LocalizeString(text);
    }

    /// <summary>
    /// The thumbnail is built from glass, color and pick through Bartending's CreateThumbnailKey,
    /// the same call CustomDrinkData makes.
    /// </summary>
    public ThumbnailKey GetThumbnailKey()
    {
      return CreateThumbnailKey(mGlass, mColor, mPick);
    }
  }

  /// <summary>
  /// An ingredient's name modifier, visual effect and auto-use flag come from its first row. Every
  /// row passed in, including the first, adds one reaction.
  /// </summary>
  public class IngredientData
  {
    /// <summary>
    /// One possible reaction to an ingredient. It has a trait filter, a quality modifier, an
    /// optional notification key, buffs to add, and an optional static callback.
    /// </summary>
    public class IngredientReactionData
    {
      /// <summary>
      /// Any method named in "CustomFunction" must match this signature, taking a Sim and returning
      /// nothing, for the delegate to bind.
      /// </summary>
      private delegate void Callback(Sim actor);

      private int mQualityModifier;

      private TraitNames mTraitRequired;

      private TraitNames mTraitExcluded;

      private string mTnsKey;

      private List<BuffNames> mBuffs;

      private Callback mCallback;

      public int QualityModifier => mQualityModifier;

      public IngredientReactionData(XmlDbRow data)
      {
        mTraitRequired = data.GetEnum("TraitRequired", TraitNames.Unknown);
        mTraitExcluded = data.GetEnum("TraitExcluded", TraitNames.Unknown);
        mQualityModifier = data.GetInt("QualityModifier");
        mTnsKey = data.GetString("Tns");
        mBuffs = new List<BuffNames>();
        ParserFunctions.TryParseCommaSeparatedList(data.GetString("Buffs"), out mBuffs, BuffNames.Undefined);
        // The callback is looked up by name among Bartending's static non-public methods. If no
        // method has that name, mCallback stays null and React skips it. If a method is found but
        // its signature differs from Callback, Delegate.CreateDelegate throws while the row is
        // being loaded.
        string text = data.GetString("CustomFunction");
        if (!string.IsNullOrEmpty(text))
        {
          Type typeFromHandle = typeof(Bartending);
          if ((object)typeFromHandle != null)
          {
            MethodInfo method = typeFromHandle.GetMethod(text, BindingFlags.Static | BindingFlags.NonPublic);
            if ((object)method != null)
            {
              mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), method);
            }
          }
        }
      }

      /// <summary>
      /// TraitNames.Unknown in either field means there is no condition. For example, a required
      /// trait of Unknown and an excluded trait X give false only when the actor has X.
      /// </summary>
      public bool ShouldReact(Sim actor)
      {
        if (mTraitRequired != TraitNames.Unknown)
        {
          if (!actor.HasTrait(mTraitRequired))
          {
            return false;
          }
        }

        if (mTraitExcluded != TraitNames.Unknown)
        {
          if (actor.HasTrait(mTraitExcluded))
          {
            return false;
          }
        }

        return true;
      }

      /// <summary>
      /// The notification goes to the Sim who created the drink, not to the drinker. It is shown
      /// only when showTns is set, the key is non-empty, the creator is instantiated, and the
      /// creator is not the drinker. Buffs and the callback run whatever showTns is.
      /// </summary>
      public void React(Sim actor, Drink drink, bool showTns)
      {
        if (showTns && !string.IsNullOrEmpty(mTnsKey))
        {
          SimDescription simDescription = SimDescription.Find(drink.CreatorId);
          if (simDescription != null && simDescription.CreatedSim != null && (object)simDescription.CreatedSim != actor)
          {
            string key = "Gameplay/Excel/Bars/Ingredients:" + mTnsKey;
            // The message is localized from the ingredients table path plus mTnsKey, and the
            // drinker's ObjectId is passed to the notification.
            simDescription.CreatedSim.ShowTNSIfSelectable(Localization.LocalizeString(key), StyledNotification.NotificationStyle.kGameMessagePositive, actor.ObjectId);
          }
        }

        foreach (BuffNames mBuff in mBuffs)
        {
          // Each listed buff is added with Origin.FromJuice, in the order parsed.
          actor.BuffManager.AddElement(mBuff, Origin.FromJuice);
        }

        if (mCallback != null)
        {
          mCallback(actor);
        }
      }
    }

    private string mNameModifier;

    private bool mCanBeAutoUsed;

    private string mVisualEffect;

    private List<IngredientReactionData> mReactionData;

    public string NameModifier => mNameModifier;

    public bool CanBeAutoUsed => mCanBeAutoUsed;

    public string VisualEffect => mVisualEffect;

    public IEnumerable<IngredientReactionData> Reactions => mReactionData.AsReadOnly();

    public IngredientData(XmlDbRow data)
    {
      mNameModifier = data.GetString("NameModifier");
      mVisualEffect = data.GetString("VisualEffect");
      // The flag is inverted from the "DoNotAutoUse" column: any text there turns auto-use off,
      // and an empty cell leaves it on.
      mCanBeAutoUsed = string.IsNullOrEmpty(data.GetString("DoNotAutoUse"));
      mReactionData = new List<IngredientReactionData>();
      // The first row's reaction is added here, and later rows for the same ingredient add more
      // reactions through AddData.
      AddData(data);
    }

    public void AddData(XmlDbRow data)
    {
      mReactionData.Add(new IngredientReactionData(data));
    }
  }

  /// <summary>
  /// A bar social: a localization key, a pool of buffs to draw one from, the origin to report, and
  /// the venue type it needs.
  /// </summary>
  public class SocialData
  {
    private string mKey;

    private List<BuffNames> mBuffs;

    private Origin mOrigin;

    private MetaAutonomyType mRequiredVenueType;

    public string Key => mKey;

    public Origin Origin => mOrigin;

    public MetaAutonomyType RequiredVenueType => mRequiredVenueType;

    public SocialData(XmlDbRow data)
    {
      mKey = data.GetString("Key");
      // No list is allocated first; the parser's out argument supplies mBuffs.
      ParserFunctions.TryParseCommaSeparatedList(data.GetString("Buffs"), out mBuffs, BuffNames.Undefined);
      mOrigin = data.GetEnum("Origin", Origin.None);
      mRequiredVenueType = data.GetEnum("RequiredVenue", MetaAutonomyType.None);
    }

    /// <summary>
    /// One buff is picked at random from the parsed list, or BuffNames.Undefined when the list is
    /// empty.
    /// </summary>
    public BuffNames GetRandomBuff()
    {
      if (mBuffs.Count > 0)
      {
        return RandomUtil.GetRandomObjectFromList(mBuffs);
      }

      return BuffNames.Undefined;
    }

    public string GetLocalizedName()
    {
      string key = "Gameplay/Excel/Bars/Socials:" + mKey;
      return Localization.LocalizeString(key);
    }
  }

  /// <summary>
  /// Tuning for one drink mood: its look, price, the level that unlocks it, tip multiplier, rarity,
  /// popularity, trait preferences, and the inputs that weigh skill, mood and practice in quality.
  /// </summary>
  public class MoodData
  {
    public enum Weight
    {
      Rarity,
      Popularity
    }

    private DrinkMood mMood;

    private DrinkColor mColor;

    private DrinkPick mPick;

    private DrinkGlass mGlass;

    private int mPrice;

    private int mLevelUnlock;

    private float mTipMultiplier;

    private int mRarity;

    private int mPopularity;

    private List<TraitNames> mTraitsEncouraged;

    private List<TraitNames> mTraitsDiscouraged;

    private float mQualityContributionSkill;

    private float mQualityContributionMoodMin;

    private float mQualityContributionMoodMax;

    private int mQualityContributionNumberTarget;

    private float mQualityContributionNumber;

    public DrinkMood Mood => mMood;

    public DrinkColor Color => mColor;

    public DrinkPick Pick => mPick;

    public DrinkGlass Glass => mGlass;

    public int Price => mPrice;

    public int LevelUnlock => mLevelUnlock;

    public float TipMultiplier => mTipMultiplier;

    public int Rarity => mRarity;

    public int Popularity => mPopularity;

    public IEnumerable<TraitNames> TraitsEncouraged => mTraitsEncouraged.AsReadOnly();

    public IEnumerable<TraitNames> TraitsDiscouraged => mTraitsDiscouraged.AsReadOnly();

    public MoodData(XmlDbRow data)
    {
      // The mood is read from the "Guid" column, not a "Mood" column.
      mMood = data.GetEnum("Guid", DrinkMood.None);
      mColor = data.GetEnum("Color", DrinkColor.None);
      mPick = data.GetEnum("Pick", DrinkPick.None);
      mGlass = data.GetEnum("Glass", DrinkGlass.Bar);
      mPrice = data.GetInt("Price");
      // The unlock level is later passed to GetQualityValue together with the skill's maximum and
      // current level.
      mLevelUnlock = data.GetInt("Unlock");
      mTipMultiplier = data.GetFloat("TipMultiplier");
      mRarity = data.GetInt("Rarity");
      mPopularity = data.GetInt("Popularity");
      mTraitsEncouraged = new List<TraitNames>();
      ParserFunctions.TryParseCommaSeparatedList(data.GetString("TraitsEncouraged"), out mTraitsEncouraged, TraitNames.Unknown);
      mTraitsDiscouraged = new List<TraitNames>();
      ParserFunctions.TryParseCommaSeparatedList(data.GetString("TraitsDiscouraged"), out mTraitsDiscouraged, TraitNames.Unknown);
      mQualityContributionSkill = data.GetFloat("ContributionSkill");
      mQualityContributionMoodMin = data.GetFloat("ContributionMoodMin");
      mQualityContributionMoodMax = data.GetFloat("ContributionMoodMax");
      mQualityContributionNumberTarget = data.GetInt("ContributionNumberTarget");
      mQualityContributionNumber = data.GetFloat("ContributionNumber");
    }

    /// <summary>
    /// The actor's skill level, mood value and count of drinks made for this mood go with this
    /// mood's contribution settings into Bartending.GetQualityValue. QualityHelper.GetQuality then
    /// maps the number to a Quality. An actor without the Bartending skill gets Quality.Neutral.
    /// </summary>
    public Quality GetQuality(Sim actor, IEnumerable<Ingredient> ingredients)
    {
      Bartending bartending = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
      if (bartending != null)
      {
        float qualityValue = GetQualityValue(mLevelUnlock, bartending.MaxSkillLevel, mQualityContributionSkill, bartending.SkillLevel, mQualityContributionMoodMin, mQualityContributionMoodMax, actor.MoodManager.MoodValue, mQualityContributionNumberTarget, mQualityContributionNumber, bartending.GetNumberOfMoodDrinksMade(mMood), ingredients);
        return QualityHelper.GetQuality(qualityValue);
      }

      return Quality.Neutral;
    }
  }

  [Persistable]
  public partial class CustomDrinkData
  {
    private const uint kHashName = 2758206509u;

    private const uint kHashMood = 429184117u;

    private const uint kHashQuality = 3906427759u;

    private const uint kHashNamedAfterId = 654157048u;

    private const uint kHashNamedAfterFullName = 3032285813u;

    private const uint kHashNumberOfTimesMixed = 794173490u;

    private string mName;

    private DrinkMood mMood;

    private DrinkGlass mGlass;

    private DrinkColor mColor;

    private DrinkPick mPick;

    private Quality mQuality;

    private ulong mNamedAfterId;

    private string mNamedAfterFullName;

    private int mNumberOfTimesMixed;

    /// <summary>
    /// The time from which the drink may be mixed again. The main constructor sets it to the
    /// current time, so IsAvailable, which uses &gt;=, is true at once.
    /// </summary>
    private DateAndTime mTimeWhenAvailable;

    private bool mIsResortDrink;

    public string Name
    {
      get
      {
        return mName;
      }
      set
      {
        mName = value;
      }
    }

    public DrinkMood Mood => mMood;

    public DrinkGlass Glass
    {
      get
      {
        return mGlass;
      }
      set
      {
        mGlass = value;
      }
    }

    public DrinkColor Color
    {
      get
      {
        return mColor;
      }
      set
      {
        mColor = value;
      }
    }

    public DrinkPick Pick
    {
      get
      {
        return mPick;
      }
      set
      {
        mPick = value;
      }
    }

    public Quality Quality => mQuality;

    public ulong NamedAfterId => mNamedAfterId;

    public string NamedAfterFullName => mNamedAfterFullName;

    public int NumberOfTimesMixed => mNumberOfTimesMixed;

    public bool IsResortDrink
    {
      get
      {
        return mIsResortDrink;
      }
      set
      {
        mIsResortDrink = value;
      }
    }

    private CustomDrinkData()
    {
    }

    /// <summary>
    /// Mood drinks take their glass, color and pick from the mood lookups and return early. Other
    /// drinks start as a plain bar glass with no color or pick.
    /// </summary>
    public CustomDrinkData(string name, DrinkMood mood, Quality quality)
    {
      mName = name;
      mMood = mood;
      mQuality = quality;
      mNamedAfterId = 0uL;
      mTimeWhenAvailable = SimClock.CurrentTime();
      if (IsMood(mood))
      {
        mGlass = GetGlassForMood(mood);
        mColor = GetColorForMood(mood);
        mPick = GetPickForMood(mood);
        return;
      }

      mGlass = DrinkGlass.Bar;
      mColor = DrinkColor.None;
      mPick = DrinkPick.None;
      // Below kUniqueDrinkCustomItemsMinimumQuality the plain look is kept. At or above it, color,
      // pick and glass are each rolled on their own chance, so any mix of the three can change.
      if (!QualityHelper.ComparesTo(quality, kUniqueDrinkCustomItemsMinimumQuality, QualityComparison.EqualOrBetter))
      {
        return;
      }

      if (RandomUtil.RandomChance01(kUniqueDrinkCustomColorChance))
      {
        mColor = RandomUtil.GetRandomObjectFromList(kUniqueDrinkCustomColors);
      }

      if (RandomUtil.RandomChance01(kUniqueDrinkCustomPickChance))
      {
        mPick = RandomUtil.GetRandomObjectFromList(kUniqueDrinkCustomPicks);
      }

      if (RandomUtil.RandomChance01(kUniqueDrinkCustomGlassChance))
      {
        // A coin flip of true gives the round glass and false gives the party glass.
        mGlass = ((!RandomUtil.CoinFlip()) ? DrinkGlass.Party : DrinkGlass.Round);
      }
    }

    /// <summary>
    /// All fields are filled by ImportContent from the stream, so mTimeWhenAvailable is whatever
    /// that call restores.
    /// </summary>
    public CustomDrinkData(IPropertyStreamReader reader)
    {
      ImportContent(reader);
    }

    /// <summary>
    /// Raises the stored quality by kLifetimeOpportunityUniqueQualityBoost steps through
    /// QualityHelper.GetBoostedQuality.
    /// </summary>
    public void BoostQuality()
    {
      mQuality = QualityHelper.GetBoostedQuality(mQuality, kLifetimeOpportunityUniqueQualityBoost);
    }

    /// <summary>
    /// The unlock level passed is 0, the unique-drink constants replace a mood's tuning, and
    /// mNumberOfTimesMixed is the practice count. The result is scaled by 10 and truncated toward
    /// zero into boost steps on the stored quality. For example, 0.37 becomes 3 steps and -0.25
    /// becomes -2. An actor without the skill gets the stored quality unchanged.
    /// </summary>
    public Quality GetQuality(Sim actor, IEnumerable<Ingredient> ingredients)
    {
      Bartending bartending = actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending);
      if (bartending != null)
      {
        float qualityValue = GetQualityValue(0f, bartending.MaxSkillLevel, kUniqueDrinkQualityContributionSkill, bartending.SkillLevel, kUniqueDrinkQualityContributionMoodMin, kUniqueDrinkQualityContributionMoodMax, actor.MoodManager.MoodValue, kUniqueDrinkQualityContributionNumberTarget, kUniqueDrinkQualityContributionNumber, mNumberOfTimesMixed, ingredients);
        return QualityHelper.GetBoostedQuality(mQuality, (int)(qualityValue * 10f));
      }

      return mQuality;
    }

    public ThumbnailKey GetThumbnailKey()
    {
      return CreateThumbnailKey(mGlass, mColor, mPick);
    }

    /// <summary>
    /// The Sim's id and full name are recorded and the drink is renamed. Calling it again
    /// overwrites the earlier dedication.
    /// </summary>
    public void NameAfter(Sim sim, string newName)
    {
      mNamedAfterId = sim.SimDescription.SimDescriptionId;
      mNamedAfterFullName = sim.FullName;
      mName = newName;
    }

    public bool IsAvailable()
    {
      return SimClock.CurrentTime() >= mTimeWhenAvailable;
    }

    /// <summary>
    /// Only the stored full name is checked, not mNamedAfterId.
    /// </summary>
    public bool IsNamedAfterSomeone()
    {
      return !string.IsNullOrEmpty(mNamedAfterFullName);
    }

    /// <summary>
    /// The cooldown is added to the current time, so after each use the drink is unavailable for
    /// kUniqueDrinkCooldownTime hours.
    /// </summary>
    public void Use()
    {
      // This count is the practice input GetQuality passes to GetQualityValue.
      mNumberOfTimesMixed++;
      mTimeWhenAvailable = SimClock.Add(SimClock.CurrentTime(), TimeUnit.Hours, kUniqueDrinkCooldownTime);
    }
  }
}
}
