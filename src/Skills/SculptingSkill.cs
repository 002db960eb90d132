/*
 * Tracks one Sim's sculpting progress and works out what each finished sculpture is worth.
 * ParseSkillData loads two static tables from XML, the sculpture rows and the per-material rows,
 * and every instance shares them. Each instance keeps its own counters. SculptureMade and
 * SculptureSold update those counters and then fire events. The value methods combine skill level,
 * material, past counts and random quality rolls into a price. Nested stat and
 * lifetime-opportunity objects hold a reference to the skill and read its fields each time they
 * are asked. ExportContent and ImportContent persist the counters under fixed numeric keys, and
 * MergeTravelData copies them from another instance.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.HobbiesSkills.Inventing;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Skills
{
  /// <summary>
  /// Instance fields hold one Sim's counts and known designs, while sSculptureData and
  /// sMaterialData are static, so reloading them changes the data seen by every Sim's skill at
  /// once.
  /// </summary>
  public class SculptingSkill : Skill {
    /// <summary>
    /// The same prefix is repeated as a literal inside LocalizeString, so changing this constant
    /// alone does not change the keys that are looked up.
    /// </summary>
    private const string sLocalizationKey = "Gameplay/Skills/Sculpting";
    /// <summary>
    /// These are numeric keys for the save stream. ExportContent and ImportContent write the same
    /// numbers as literals rather than through these constants, so a key must be edited in all
    /// three places to stay consistent.
    /// </summary>
    private const uint kGUIDSculptingSkill = 153418708u;
    private const uint kGUIDClaySculpturesMade = 153418807u;
    private const uint kGUIDStoneSculpturesMade = 154030340u;
    private const uint kGUIDWoodSculpturesMade = 153418812u;
    private const uint kGUIDIceSculpturesMade = 153418817u;
    private const uint kGUIDMetalSculpturesMade = 153418822u;
    private const uint kGUIDTopiarySculpturesMade = 153418827u;
    private const uint kGUIDNumSimSculpturesMade = 153418831u;
    private const uint kGUIDBrilliantSculpturesMade = 153418836u;
    private const uint kGUIDMasterpieceSculpturesMade = 153418840u;
    private const uint kGUIDHighestValueSculptureSold = 153418845u;
    private const uint kGUIDTotalMoneyEarned = 153418849u;
    private const uint kGUIDKnownSculptures = 153418853u;
    /// <summary>
    /// This is the base key for the known-sculpture pairs. Entry i is stored with its name under
    /// base + 2i and its count under base + 2i + 1, so entry 0 uses base and base + 1, and entry 1
    /// uses base + 2 and base + 3.
    /// </summary>
    private const uint kGUIDKnownSculpturesKey = 154448351u;
    private const uint kGUIDChiselmeisterIsNew = 153418860u;
    private const uint kGUIDProlificSculptorIsNew = 153418863u;
    private const uint kGUIDMasterSculptorIsNew = 153418867u;
    private const uint kGUIDIcePersonalityIsNew = 153418870u;
    private const uint kGUIDLastBlowTorchFail = 155413713u;
    /// <summary>
    /// This stays null until LoadSculptureTable runs. AllSculptureData, the random and chosen
    /// filters and GetSculptingData all read it directly, so they need the XML to have been parsed
    /// first.
    /// </summary>
    private static List<SculptingSkill.SkillSculptureData> sSculptureData = (List<SculptingSkill.SkillSculptureData>) null;
    /// <summary>
    /// This maps each material to its tuning row. CanAfford, BaseValueAndQuality and
    /// GetLocalizedMaterialNameWithCost index it without checking the key, so they rely on a row
    /// existing for the material passed. HasLevelForMaterial is the only method here that checks
    /// ContainsKey first.
    /// </summary>
    public static PairedListDictionary<SculptureComponent.SculptureMaterial, SculptingSkill.MaterialData>
      sMaterialData;
    /// <summary>
    /// The count is compared against TotalSculptures, which adds up the six material counters, so
    /// sculptures of every material count toward it.
    /// </summary>
    [TunableComment("Number of sculptures to be made before becoming a Chiselmeister")]
    [Tunable]
    public static int kChiselmeisterNumRequired = 20;
    [TunableComment("Number of sculptures to be made before becoming a Prolific Sculptor")]
    [Tunable]
    public static int kProlificSculptorNumRequired = 50;
    /// <summary>
    /// IsMasterSculptor needs each of the six material counters to reach this value on its own, not
    /// the combined total.
    /// </summary>
    [TunableComment("Number of sculptures to be made in each medium before becoming a master sculptor")]
    [Tunable]
    public static int kMasterSculptorNumEachRequired = 30;
    [TunableComment("Number of ice sculptures to be made in ice before becoming achieving ice personality")]
    [Tunable]
    public static int kIcePersonalityNumRequired = 30;
    /// <summary>
    /// BaseValueAndQuality multiplies the material-scaled base by this before any quality bonus is
    /// added. The brilliant or masterpiece bonus and the per-material overmax amount are therefore
    /// not multiplied.
    /// </summary>
    [TunableComment("Value multiplier for Master Sculptors")]
    [Tunable]
    public static float kMasterSculptorValueMultiplier = 1.5f;
    [TunableComment("Chiselmeister reward: Multiplier for time per stage to sculpt (higher means takes longer)")]
    [Tunable]
    public static float kChieselmeisterSpeedMultiplier = 0.75f;
    [TunableComment("Level where sculptors you make will appreciate")]
    [Tunable]
    public static int kLevelForAppreciation = 4;
    /// <summary>
    /// A sculpture can only roll brilliant at or above this level, and only roll masterpiece at or
    /// above kLevelForMasterpiece once the brilliant roll has already succeeded.
    /// </summary>
    [TunableComment("Level where you can start making brilliant sculptures")]
    [Tunable]
    public static int kLevelForBrilliant = 7;
    [TunableComment("Level where you can start making masterpiece sculptures")]
    [Tunable]
    public static int kLevelForMasterpiece = 9;
    [TunableComment("Level where you can start sculpting sims")]
    [Tunable]
    public static int kLevelSculptSimBecomesAvailable = 5;
    /// <summary>
    /// BaseValueAndQuality indexes this by SkillLevel, so its 11 entries cover levels 0 to 10 and a
    /// level outside that range would throw. Level 5 adds 40 to the sculpture's starting value.
    /// </summary>
    [TunableComment("Value per level for sculptures made.")]
    [Tunable]
    public static float[] kValueAtLevelOfSkill = new float[11]
        {1f, 5f, 10f, 20f, 30f, 40f, 50f, 75f, 100f, 200f, 500f};
    /// <summary>
    /// This is rolled first. kMasterpieceSculptureChance is rolled only after it succeeds, so at
    /// level 9 or above a masterpiece comes out 0.2 × 0.2 = 0.04 of the time and a plain brilliant
    /// 0.16.
    /// </summary>
    [TunableComment("Chance of a sculpture being brilliant")]
    [Tunable]
    public static float kBrilliantSculptureChance = 0.2f;
    [TunableComment("Min value bonus for brilliant sculptures")]
    [Tunable]
    public static float kBrilliantBonusValueMin = 200f;
    [TunableComment("Max value bonus for brilliant sculptures")]
    [Tunable]
    public static float kBrilliantBonusValueMax = 500f;
    [TunableComment("Chance of a sculpture being masterpiece if it is already brilliant")]
    [Tunable]
    public static float kMasterpieceSculptureChance = 0.2f;
    [TunableComment("Min value bonus for masterpiece sculptures")]
    [Tunable]
    public static float kMasterpieceBonusValueMin = 750f;
    [TunableComment("Max value bonus for masterpiece sculptures")]
    [Tunable]
    public static float kMasterpieceBonusValueMax = 1000f;
    /// <summary>
    /// CanHaveBlowtorchFail compares this gap against TotalSculptures minus the total recorded at
    /// the last fail.
    /// </summary>
    [TunableComment("Number of sculptures (not just metal) the sim must make before the blowtorch fail can happen again")]
    [Tunable]
    private static int kSculpturesMadeBetweenBlowtorchFail = 6;
    /// <summary>
    /// CalculateValueOfSimSculpture adds this once for every sim sculpture already counted, so 12
    /// earlier ones add 24.
    /// </summary>
    [TunableComment("Overmax amount per each sim sculpture made")]
    [Tunable]
    private static float kSimSculptureOvermaxAmount = 2f;
    /// <summary>
    /// This is indexed by SkillLevel and rolled only when the high-quality roll has failed. At
    /// level 8 a sim sculpture comes out high 0.3 of the time, medium 0.7 × 0.5 = 0.35 and low the
    /// remaining 0.35.
    /// </summary>
    [TunableComment("Chance per level for sim sculpture being medium quality.")]
    [Tunable]
    public static float[] kSimSculptureMediumChance = new float[11]
    {
      0.0f,
      0.0f,
      0.0f,
      0.0f,
      0.0f,
      0.0f,
      0.3f,
      0.4f,
      0.5f,
      0.6f,
      0.8f
    };
    /// <summary>
    /// Only a High result passes canBeBrilliant into BaseValueAndQuality, so this roll also decides
    /// whether a sim sculpture can turn brilliant or masterpiece at all.
    /// </summary>
    [TunableComment("Chance per level for sim sculpture being high quality.")]
    [Tunable]
    public static float[] kSimSculptureHighChance = new float[11]
    {
      0.0f,
      0.0f,
      0.0f,
      0.0f,
      0.0f,
      0.0f,
      0.0f,
      0.2f,
      0.3f,
      0.4f,
      0.6f
    };
    /// <summary>
    /// For sim sculptures these fixed bases take the place of the random MinValue to MaxValue draw
    /// that CalculateValueOfSculpture uses for table designs.
    /// </summary>
    [TunableComment("base value of low quality sim sculpture")]
    [Tunable]
    private static float kLowQualitySimSculptureValue = 100f;
    [TunableComment("base value of medium quality sim sculpture")]
    [Tunable]
    private static float kMediumQualitySimSculptureValue = 200f;
    [TunableComment("base value of high quality sim sculpture")]
    [Tunable]
    private static float kHighQualitySimSculptureValue = 500f;
    /// <summary>
    /// SculptureMade bumps one of these per call whatever the quality, Failure included, and sim
    /// sculptures count toward their material as well.
    /// </summary>
    private int mNumClaySculpturesMade;
    private int mNumWoodSculpturesMade;
    private int mNumStoneScultpuresMade;
    private int mNumIceSculpturesMade;
    private int mNumMetalSculpturesMade;
    private int mNumTopiarySculpturesMade;
    /// <summary>
    /// Failed sim sculptures are left out of this count, although their material counter still
    /// rises.
    /// </summary>
    private int mNumSimSculpturesMade;
    private int mNumBrilliantSculpturesMade;
    private int mNumMasterpieceSculpturesMade;
    /// <summary>
    /// mTotalMoneyEarned accumulates as a float, and the public TotalMoneyEarned property truncates
    /// it when read.
    /// </summary>
    private float mHighestValueSculptureSold;
    private float mTotalMoneyEarned;
    /// <summary>
    /// Starting at int.MinValue lets CanHaveBlowtorchFail pass from the first sculpture.
    /// int.MinValue + 6 does not overflow and stays below any non-negative total.
    /// </summary>
    private int mLastBlowtorchFail = int.MinValue;
    /// <summary>
    /// This maps a design's instance name to the number of times it was made. LearnSculpture adds a
    /// name with 0 and SculptureMade adds 1. The keys decide which RewardOnly designs are offered
    /// and which designs ValidChosenSculpturesForMaterial returns.
    /// </summary>
    private PairedListDictionary<string, int> mKnownSculptures = new PairedListDictionary<string, int>();
    /// <summary>
    /// The four IsNew flags start true on a new instance and are read and written only through the
    /// matching lifetime-opportunity wrappers below.
    /// </summary>
    private bool mChiselmeisterIsNew = true;
    private bool mProlificSculptorIsNew = true;
    private bool mMasterSculptorIsNew = true;
    private bool mIcePersonalityIsNew = true;
    /// <summary>
    /// These lists are not persisted and stay null until CreateSkillJournalInfo builds them, so
    /// TrackedStats and LifetimeOpportunities return null before that.
    /// </summary>
    [Persistable(false)] private List<ITrackedStat> mTrackedStats;
    [Persistable(false)] private List<ILifetimeOpportunity> mLifetimeOpportunities;

    private static string LocalizeString(string name, params object[] parameters) {
      return SculptingSkill.LocalizeString(false, name, parameters);
    }

    /// <summary>
    /// The name is appended after the table path and a colon, so "Clay" is looked up as
    /// "Gameplay/Skills/Sculpting:Clay". isFemale selects the gendered form of the string.
    /// </summary>
    private static string LocalizeString(bool isFemale, string name, params object[] parameters) {
      return Localization.LocalizeString(isFemale, "Gameplay/Skills/Sculpting:" + name, parameters);
    }

    /// <summary>
    /// Sim sculptures are already counted through the material they were carved from, so
    /// mNumSimSculpturesMade is not added here.
    /// </summary>
    private int TotalSculptures {
      get {
        return this.mNumWoodSculpturesMade + this.mNumClaySculpturesMade + this.mNumIceSculpturesMade + this.mNumMetalSculpturesMade + this.mNumTopiarySculpturesMade + this.mNumStoneScultpuresMade;
      }
    }

    /// <summary>
    /// The cast drops the fraction, so 149.9 earned is reported as 149.
    /// </summary>
    public int TotalMoneyEarned {
      get {
        return (int) this.mTotalMoneyEarned;
      }
    }

    public static List<SculptingSkill.SkillSculptureData> AllSculptureData {
      get {
        return SculptingSkill.sSculptureData;
      }
    }

    /// <summary>
    /// The bitwise &amp; evaluates both operands. The skill is acquirable only when the base check
    /// passes and the owner is a teen or older.
    /// </summary>
    public override bool OwnerCanAcquireSkill() {
      bool flag = base.OwnerCanAcquireSkill();
      return flag & this.SkillOwner.TeenOrAbove;
    }

    /// <summary>
    /// The known-sculpture dictionary is replaced with a new empty one, so the copy starts knowing
    /// no designs and adding to either skill's list leaves the other untouched.
    /// </summary>
    public override Skill Clone(SimDescription owner) {
      SculptingSkill sculptingSkill = base.Clone(owner) as SculptingSkill;
      sculptingSkill.mKnownSculptures = new PairedListDictionary<string, int>();
      return (Skill) sculptingSkill;
    }

    /// <summary>
    /// The skillData argument is not read here. The data comes from the "SculptingData" resource,
    /// and the method returns false only when that resource is missing. The same table variable is
    /// reused for both lookups, and each loader returns early on null, leaving any earlier static
    /// data in place.
    /// </summary>
    public override bool ParseSkillData(XmlDbTable skillData) {
      XmlDbData xmlDbData = XmlDbData.ReadData("SculptingData");
      if (xmlDbData == null)
        return false;
      XmlDbTable table;
      xmlDbData.Tables.TryGetValue("Sculptures", out table);
      this.LoadSculptureTable(table);
      xmlDbData.Tables.TryGetValue("Materials", out table);
      this.LoadMaterialsTable(table);
      return true;
    }

    /// <summary>
    /// This builds a new static list, replacing the previous one for every instance. Rows for
    /// products that are not installed, or that need an unregistered product, are skipped.
    /// </summary>
    private void LoadSculptureTable(XmlDbTable table) {
      if (table == null)
        return;
      SculptingSkill.sSculptureData = new List<SculptingSkill.SkillSculptureData>();
      foreach (XmlDbRow row in table.Rows) {
        ProductVersion result1;
        // A row is kept when it has no SKU column or when its SKU is installed. The result is then
        // stored as the row's ProductVersion.
        if (!row.TryGetEnum("SKU", out result1, ProductVersion.Undefined) || GameUtils.IsInstalled(result1)) {
          ProductVersion result2;
          // A second gate keeps the row when no registration column exists, when the column is
          // Undefined, or when that product is registered.
          if (!row.TryGetEnum("ProductRegistrationRequired", out result2, ProductVersion.Undefined) || result2 == ProductVersion.Undefined || GameUtils.IsProductRegistered(result2)) {
            SculptingSkill.SkillSculptureData skillSculptureData = new SculptingSkill.SkillSculptureData();
            skillSculptureData.ProductVersion = result1;
            skillSculptureData.MedatorInstanceName = row.GetString("Medator_Instance_Name");
            skillSculptureData.Category = row.GetString("Category");
            // Column defaults: weight 1, levels 0 to 10 and value 5 to 50. The level range is
            // later tested inclusively at both ends.
            skillSculptureData.RandomLearnWeight = row.GetInt("Weight_Random_Learn", 1);
            skillSculptureData.MinLevel = row.GetInt("Min_Level", 0);
            skillSculptureData.MaxLevel = row.GetInt("Max_Level", 10);
            skillSculptureData.MinValue = row.GetInt("Min_Value", 5);
            skillSculptureData.MaxValue = row.GetInt("Max_Value", 50);
            skillSculptureData.OvermaxMult = row.GetFloat("Overmax_Mult", 0.1f);
            // Each true column ORs in one material flag, so a single design can allow several
            // materials. The filters accept a material when (MaterialsAllowed & material) ==
            // material.
            if (row.GetBool("Clay"))
              skillSculptureData.MaterialsAllowed |= SculptureComponent.SculptureMaterial.Clay;
            if (row.GetBool("Wood"))
              skillSculptureData.MaterialsAllowed |= SculptureComponent.SculptureMaterial.Wood;
            if (row.GetBool("Stone"))
              skillSculptureData.MaterialsAllowed |= SculptureComponent.SculptureMaterial.Stone;
            if (row.GetBool("Ice"))
              skillSculptureData.MaterialsAllowed |= SculptureComponent.SculptureMaterial.Ice;
            if (row.GetBool("Metal"))
              skillSculptureData.MaterialsAllowed |= SculptureComponent.SculptureMaterial.Metal;
            if (row.GetBool("Topiary"))
              skillSculptureData.MaterialsAllowed |= SculptureComponent.SculptureMaterial.Topiary;
            // These flags drive the filters: RewardOnly needs the design to be known, RandomOnly
            // keeps it out of the chosen list, and TraitOnly needs the Savvy Sculptor trait.
            skillSculptureData.RewardOnly = row.GetBool("Reserved_For_Reward");
            skillSculptureData.RandomOnly = row.GetBool("Random_Only");
            skillSculptureData.TraitOnly = row.GetBool("Trait_Only");
            SculptingSkill.sSculptureData.Add(skillSculptureData);
          }
        }
      }
    }

    /// <summary>
    /// This rebuilds the static material map from scratch, with one entry per row keyed by the
    /// row's parsed material.
    /// </summary>
    private void LoadMaterialsTable(XmlDbTable table) {
      if (table == null)
        return;
      SculptingSkill.sMaterialData =
        new PairedListDictionary<SculptureComponent.SculptureMaterial, SculptingSkill.MaterialData>();
      foreach (XmlDbRow row in table.Rows) {
        SculptingSkill.MaterialData materialData = new SculptingSkill.MaterialData();
        // The enum is parsed straight into the struct's field, which works because materialData is
        // a local variable and not a copy. A row without a name falls back to None.
        row.TryGetEnum<SculptureComponent.SculptureMaterial>("MaterialName", out materialData.Material, SculptureComponent.SculptureMaterial.None);
        // A missing column leaves -1, which HasLevelForMaterial treats as unlocked at every level
        // from 0 up.
        materialData.LevelUnlocked = row.GetInt("LevelUnlocked", -1);
        materialData.OvermaxMult = row.GetFloat("OvermaxMult", 0.1f);
        materialData.ValueMult = row.GetFloat("ValueMult", 1f);
        materialData.SpeedMult = row.GetFloat("SpeedMult", 1f);
        materialData.Cost = row.GetFloat("Cost", 1f);
        SculptingSkill.sMaterialData.Add(materialData.Material, materialData);
      }
    }

    /// <summary>
    /// Owners with Savvy Sculptor get the trait multiplier minus one as an additive gain modifier.
    /// A tuning of 1.5 would add 0.5.
    /// </summary>
    public override void OnSkillAddition(bool suppressTNS) {
      base.OnSkillAddition(suppressTNS);
      if (!this.SkillOwner.TraitManager.HasElement(TraitNames.SavvySculptor))
        return;
      this.SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Sculpting, TraitTuning.SavvySculptorSkillMultiplier - 1f);
    }

    public SculptingSkill(SkillNames guid)
      : base(guid) {
    }

    private SculptingSkill() {
    }

    public override void InitSkill() {
      // The Sandbox boost runs before the base initialisation, so it takes effect ahead of
      // whatever base.InitSkill sets up.
      this.DoSkillBoostFromPreviousSkill(SkillNames.Sandbox);
      base.InitSkill();
    }

    /// <summary>
    /// With the default tuning this becomes true at 20 sculptures of any mix of materials.
    /// </summary>
    public bool IsChieselmeister() {
      return this.TotalSculptures >= SculptingSkill.kChiselmeisterNumRequired;
    }

    public bool IsProlificSculptor() {
      return this.TotalSculptures >= SculptingSkill.kProlificSculptorNumRequired;
    }

    /// <summary>
    /// All six material counters must reach kMasterSculptorNumEachRequired. Clay, wood, stone, ice
    /// and metal at 30 with topiary at 29 still returns false.
    /// </summary>
    public bool IsMasterSculptor() {
      if (this.mNumWoodSculpturesMade >= SculptingSkill.kMasterSculptorNumEachRequired && this.mNumClaySculpturesMade >= SculptingSkill.kMasterSculptorNumEachRequired && (this.mNumStoneScultpuresMade >= SculptingSkill.kMasterSculptorNumEachRequired && this.mNumIceSculpturesMade >= SculptingSkill.kMasterSculptorNumEachRequired) && this.mNumMetalSculpturesMade >= SculptingSkill.kMasterSculptorNumEachRequired)
        return this.mNumTopiarySculpturesMade >= SculptingSkill.kMasterSculptorNumEachRequired;
      return false;
    }

    public bool IsIcePersonality() {
      // Only the ice counter is checked, so failed ice pieces count as well, since SculptureMade
      // increments the counter regardless of quality.
      return this.mNumIceSculpturesMade >= SculptingSkill.kIcePersonalityNumRequired;
    }

    public override List<ITrackedStat> TrackedStats {
      get {
        return this.mTrackedStats;
      }
    }

    public override List<ILifetimeOpportunity> LifetimeOpportunities {
      get {
        return this.mLifetimeOpportunities;
      }
    }

    /// <summary>
    /// Each wrapper keeps a reference to this skill and reads its fields when its text or status is
    /// requested, so the journal needs no refresh after counters change. The list order is the
    /// order in which the entries are added here.
    /// </summary>
    public override void CreateSkillJournalInfo() {
      this.mTrackedStats = new List<ITrackedStat>();
      this.mTrackedStats.Add(new SculptingSkill.TotalScultpuresMade(this));
      this.mTrackedStats.Add(new SculptingSkill.ClaySculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.StoneSculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.WoodSculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.IceSculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.MetalSculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.TopiarySculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.BrilliantSculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.MasterPieceSculpturesMade(this));
      this.mTrackedStats.Add(new SculptingSkill.MoneyMadeSellingSculptures(this));
      this.mTrackedStats.Add(new SculptingSkill.HighestValueSculpture(this));
      this.mTrackedStats.Add(new SculptingSkill.FavoriteMedium(this));
      this.mTrackedStats.Add(new SculptingSkill.NumSimsSculpted(this));
      this.mLifetimeOpportunities = new List<ILifetimeOpportunity>();
      this.mLifetimeOpportunities.Add(new SculptingSkill.Chiselmeister(this));
      this.mLifetimeOpportunities.Add(new SculptingSkill.ProlificSculptor(this));
      this.mLifetimeOpportunities.Add(new SculptingSkill.MasterSculptor(this));
      this.mLifetimeOpportunities.Add(new SculptingSkill.IcePersonality(this));
    }

    /// <summary>
    /// A null sculpture marks a sculpture of a Sim rather than a table design. Known designs get
    /// their make count raised on every call, Failure included. The counters are all updated before
    /// the event and TestForNewLifetimeOpp run, so both see the new totals.
    /// </summary>
    public void SculptureMade(SculptingSkill.SkillSculptureData sculpture, SculptureComponent.SculptureMaterial material, SculptingSkill.SculptureQuality quality, GameObject sculptureObject) {
      if (sculpture != null) {
        if (this.mKnownSculptures.ContainsKey(sculpture.MedatorInstanceName)) {
          PairedListDictionary<string, int> pairedListDictionary = this.mKnownSculptures;
          string medatorInstanceName = sculpture.MedatorInstanceName;
          // The count is read through the indexer and written back one higher, so a design made
          // three times now shows 4.
          pairedListDictionary[medatorInstanceName] = pairedListDictionary[medatorInstanceName] + 1;
        } else
          this.mKnownSculptures.Add(sculpture.MedatorInstanceName, 1);
      } else if (quality != SculptingSkill.SculptureQuality.Failure)
        ++this.mNumSimSculpturesMade;
      // A material other than these six changes no counter, and so adds nothing to
      // TotalSculptures.
      switch (material) {
        case SculptureComponent.SculptureMaterial.Clay:
          ++this.mNumClaySculpturesMade;
          break;
        case SculptureComponent.SculptureMaterial.Ice:
          ++this.mNumIceSculpturesMade;
          break;
        case SculptureComponent.SculptureMaterial.Metal:
          ++this.mNumMetalSculpturesMade;
          break;
        case SculptureComponent.SculptureMaterial.Stone:
          ++this.mNumStoneScultpuresMade;
          break;
        case SculptureComponent.SculptureMaterial.Topiary:
          ++this.mNumTopiarySculpturesMade;
          break;
        case SculptureComponent.SculptureMaterial.Wood:
          ++this.mNumWoodSculpturesMade;
          break;
      }
      // Normal and Failure results change no quality counter. Only Brilliant and Masterpiece are
      // tallied.
      switch (quality) {
        case SculptingSkill.SculptureQuality.Brilliant:
          ++this.mNumBrilliantSculpturesMade;
          break;
        case SculptingSkill.SculptureQuality.Masterpiece:
          ++this.mNumMasterpieceSculpturesMade;
          break;
      }
      EventTracker.SendEvent(EventTypeId.kSculptureMade, (IActor) this.SkillOwner.CreatedSim, (IGameObject) sculptureObject);
      this.TestForNewLifetimeOpp();
    }

    /// <summary>
    /// The sale value is added to the running total first. The highest-sale record changes only on
    /// a strictly greater value, so an equal sale leaves it as it is.
    /// </summary>
    public void SculptureSold(float value, GameObject sculpture) {
      this.mTotalMoneyEarned += value;
      if ((double) value > (double) this.mHighestValueSculptureSold)
        this.mHighestValueSculptureSold = value;
      EventTracker.SendEvent(EventTypeId.kSculptureSold, (IActor) this.SkillOwner.CreatedSim, (IGameObject) sculpture);
      this.TestForNewLifetimeOpp();
    }

    public static bool IsSculptorAProlificSculptor(Sim actor) {
      // The actor's Sculpting skill is looked up, and an actor without one is not prolific.
      SculptingSkill skill = actor.SkillManager.GetSkill<SculptingSkill>(SkillNames.Sculpting);
      if (skill != null && skill.IsProlificSculptor())
        return true;
      return false;
    }

    /// <summary>
    /// This check spends nothing. Prolific sculptors pass at once. Other materials compare
    /// household funds with the material's Cost, while metal compares the number of Scrap items in
    /// the inventory, so a Cost of 3 needs three Scrap items.
    /// </summary>
    public static bool CanAfford(Sim Actor, SculptureComponent.SculptureMaterial material) {
      if (SculptingSkill.IsSculptorAProlificSculptor(Actor))
        return true;
      if (material != SculptureComponent.SculptureMaterial.Metal)
        return (double) Actor.FamilyFunds >= (double) SculptingSkill.sMaterialData[material].Cost;
      return (double) Actor.Inventory.FindAll<Scrap>(true).Count >= (double) SculptingSkill.sMaterialData[material].Cost;
    }

    /// <summary>
    /// The level argument is used as given rather than the skill's own level. An unaffordable
    /// material returns an empty list before any design is looked at.
    /// </summary>
    public static List<SculptingSkill.SkillSculptureData> ValidRandomSculpturesForLevelAndMaterial(int level, SculptureComponent.SculptureMaterial material, Sim actor) {
      SculptingSkill skill = actor.SkillManager.GetSkill<SculptingSkill>(SkillNames.Sculpting);
      List<SculptingSkill.SkillSculptureData> list = new List<SculptingSkill.SkillSculptureData>();
      if (!SculptingSkill.CanAfford(actor, material))
        return list;
      foreach (SculptingSkill.SkillSculptureData skillSculptureData in SculptingSkill.sSculptureData) {
        // A RewardOnly design is kept only if this Sim's skill already knows it, so an actor
        // without the skill gets none of them.
        if (!skillSculptureData.RewardOnly || skill != null && skill.mKnownSculptures.ContainsKey(skillSculptureData.MedatorInstanceName)) {
          if (!skillSculptureData.TraitOnly || actor.TraitManager.HasElement(TraitNames.SavvySculptor)) {
            // Both level bounds are inclusive, so a design with MinLevel 5 and MaxLevel 5 is
            // offered only at exactly level 5. The design must also allow the requested material.
            if (level >= skillSculptureData.MinLevel && skillSculptureData.MaxLevel >= level && (skillSculptureData.MaterialsAllowed & material) == material)
              list.Add(skillSculptureData);
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Only designs the Sim knows are returned, with no level or cost check. Each known name is
    /// looked up by a linear Find over the table, and a name with no loaded row, or a RandomOnly
    /// design, is skipped.
    /// </summary>
    public List<SculptingSkill.SkillSculptureData> ValidChosenSculpturesForMaterial(SculptureComponent.SculptureMaterial material) {
      List<SculptingSkill.SkillSculptureData> list = new List<SculptingSkill.SkillSculptureData>();
      foreach (string instanceName in this.mKnownSculptures.Keys) {
        SculptingSkill.SculptureFinderHelper finderHelper = new SculptingSkill.SculptureFinderHelper(instanceName);
        SculptingSkill.SkillSculptureData skillSculptureData = SculptingSkill.sSculptureData.Find(new Predicate<SculptingSkill.SkillSculptureData>(finderHelper.FindSculpture));
        if (skillSculptureData != null && !skillSculptureData.RandomOnly && (skillSculptureData.MaterialsAllowed & material) == material)
          list.Add(skillSculptureData);
      }
      return list;
    }

    /// <summary>
    /// forceLow skips both quality rolls and gives the low base value. Both chance arrays are
    /// indexed by SkillLevel, so the level must fall between 0 and 10.
    /// </summary>
    public float CalculateValueOfSimSculpture(SculptureComponent.SculptureMaterial material, out SculptingSkill.SculptureQuality quality, out SculptingSkill.SimSculptureQuality simQuality, bool forceLow) {
      simQuality = SculptingSkill.SimSculptureQuality.Low;
      float initialValue = SculptingSkill.kLowQualitySimSculptureValue;
      if (!forceLow && RandomUtil.RandomChance01(SculptingSkill.kSimSculptureHighChance[this.SkillLevel])) {
        simQuality = SculptingSkill.SimSculptureQuality.High;
        initialValue = SculptingSkill.kHighQualitySimSculptureValue;
      } else if (!forceLow && RandomUtil.RandomChance01(SculptingSkill.kSimSculptureMediumChance[this.SkillLevel])) {
        simQuality = SculptingSkill.SimSculptureQuality.Medium;
        initialValue = SculptingSkill.kMediumQualitySimSculptureValue;
      }
      // Only a High sim sculpture passes true here, so Low and Medium results always come back
      // Normal quality.
      float num = this.BaseValueAndQuality(initialValue, material, out quality, simQuality == SculptingSkill.SimSculptureQuality.High);
      // The sim-sculpture overmax is added after all multipliers. At level 5 a low clay sim
      // sculpture with 12 earlier ones gets 24 added to the value BaseValueAndQuality returned.
      return num + SculptingSkill.kSimSculptureOvermaxAmount * (float) this.mNumSimSculpturesMade;
    }

    /// <summary>
    /// The level value is added to initialValue and multiplied by the material's ValueMult, then by
    /// the master multiplier if earned. The quality bonus is added next, and the material overmax
    /// last. Level 5, initial 30, ValueMult 1.2 and 10 clay pieces at OvermaxMult 0.1 give (40 +
    /// 30) × 1.2 = 84, plus 1, which is 85.
    /// </summary>
    private float BaseValueAndQuality(float initialValue, SculptureComponent.SculptureMaterial material, out SculptingSkill.SculptureQuality quality, bool canBeBrilliant) {
      quality = SculptingSkill.SculptureQuality.Normal;
      float num = SculptingSkill.kValueAtLevelOfSkill[this.SkillLevel] + initialValue;
      float a = num * SculptingSkill.sMaterialData[material].ValueMult;
      float num2 = 0.0f;
      // The overmax amount uses the counter for the same material as the piece being priced, times
      // that material's OvermaxMult. Any other material leaves it at 0.
      switch (material) {
        case SculptureComponent.SculptureMaterial.Clay:
          num2 = (float) this.mNumClaySculpturesMade * SculptingSkill.sMaterialData[material].OvermaxMult;
          break;
        case SculptureComponent.SculptureMaterial.Ice:
          num2 = (float) this.mNumIceSculpturesMade * SculptingSkill.sMaterialData[material].OvermaxMult;
          break;
        case SculptureComponent.SculptureMaterial.Metal:
          num2 = (float) this.mNumMetalSculpturesMade * SculptingSkill.sMaterialData[material].OvermaxMult;
          break;
        case SculptureComponent.SculptureMaterial.Stone:
          num2 = (float) this.mNumStoneScultpuresMade * SculptingSkill.sMaterialData[material].OvermaxMult;
          break;
        case SculptureComponent.SculptureMaterial.Topiary:
          num2 = (float) this.mNumTopiarySculpturesMade * SculptingSkill.sMaterialData[material].OvermaxMult;
          break;
        case SculptureComponent.SculptureMaterial.Wood:
          num2 = (float) this.mNumWoodSculpturesMade * SculptingSkill.sMaterialData[material].OvermaxMult;
          break;
      }
      if (this.IsMasterSculptor())
        a *= SculptingSkill.kMasterSculptorValueMultiplier;
      // The masterpiece roll happens only inside a successful brilliant roll. A failed masterpiece
      // roll falls back to the brilliant bonus, so quality moves at most one step above Normal per
      // path.
      if (canBeBrilliant && this.SkillLevel >= SculptingSkill.kLevelForBrilliant && RandomUtil.RandomChance01(SculptingSkill.kBrilliantSculptureChance))
        if (this.SkillLevel >= SculptingSkill.kLevelForMasterpiece && RandomUtil.RandomChance01(SculptingSkill.kMasterpieceSculptureChance)) {
          a += RandomUtil.GetFloat(SculptingSkill.kMasterpieceBonusValueMin, SculptingSkill.kMasterpieceBonusValueMax);
          quality = SculptingSkill.SculptureQuality.Masterpiece;
        } else {
          a += RandomUtil.GetFloat(SculptingSkill.kBrilliantBonusValueMin, SculptingSkill.kBrilliantBonusValueMax);
          quality = SculptingSkill.SculptureQuality.Brilliant;
        }
      // num2 is added after the master multiplier and quality bonus, so experience in a material
      // is never scaled by them.
      return a + num2;
    }

    /// <summary>
    /// The base value is drawn between the design's MinValue and MaxValue, and quality can always
    /// roll. The design's own OvermaxMult is then applied per time it was made, so 0.1 × 8 adds
    /// 0.8.
    /// </summary>
    public float CalculateValueOfSculpture(SculptureComponent.SculptureMaterial material, SculptingSkill.SkillSculptureData data, out SculptingSkill.SculptureQuality quality) {
      float initialValue = RandomUtil.GetFloat((float) data.MinValue, (float) data.MaxValue);
      float num = this.BaseValueAndQuality(initialValue, material, out quality, true);
      if (this.mKnownSculptures.ContainsKey(data.MedatorInstanceName))
        num += data.OvermaxMult * (float) this.mKnownSculptures[data.MedatorInstanceName];
      return num;
    }

    /// <summary>
    /// List.Find returns null when no row matches the name, so callers must handle a missing
    /// design.
    /// </summary>
    public static SculptingSkill.SkillSculptureData GetSculptingData(string instanceName) {
      SculptingSkill.SculptureFinderHelper finderHelper = new SculptingSkill.SculptureFinderHelper(instanceName);
      return SculptingSkill.sSculptureData.Find(new Predicate<SculptingSkill.SkillSculptureData>(finderHelper.FindSculpture));
    }

    public static bool HasLevelForMaterial(int skillLevel, SculptureComponent.SculptureMaterial material) {
      // A material with no table row is treated as locked rather than throwing.
      if (SculptingSkill.sMaterialData.ContainsKey(material))
        return skillLevel >= SculptingSkill.sMaterialData[material].LevelUnlocked;
      return false;
    }

    public static string GetLocalizedMaterialName(SculptureComponent.SculptureMaterial material) {
      // The enum name is used as the string key, so renaming an enum member changes which string
      // is shown.
      return SculptingSkill.LocalizeString(material.ToString(), new object[0]);
    }

    public static string GetLocalizedMaterialNameForActor(SculptureComponent.SculptureMaterial material, Sim actor) {
      // Prolific sculptors pay nothing in CanAfford, so they see the plain name without the cost.
      if (SculptingSkill.IsSculptorAProlificSculptor(actor))
        return SculptingSkill.GetLocalizedMaterialName(material);
      return SculptingSkill.GetLocalizedMaterialNameWithCost(material);
    }

    public static string GetLocalizedMaterialNameWithCost(SculptureComponent.SculptureMaterial material) {
      // The key is the enum name plus "Cost", for example "ClayCost", with the material's Cost
      // passed as the format argument.
      return SculptingSkill.LocalizeString(material.ToString() + "Cost", new object[1]
        {
          (object) SculptingSkill.sMaterialData[material].Cost
        });
    }

    public static string GetLocalizedCategoryName(string category) {
      return SculptingSkill.LocalizeString(category, new object[0]);
    }

    public bool DoesKnowSculpture(string name) {
      return this.mKnownSculptures.ContainsKey(name);
    }

    /// <summary>
    /// An already known design keeps its make count. A new one starts at 0, which adds no overmax
    /// until it is actually made.
    /// </summary>
    public void LearnSculpture(string name) {
      if (this.DoesKnowSculpture(name))
        return;
      this.mKnownSculptures.Add(name, 0);
    }

    /// <summary>
    /// The gap must be strictly exceeded. After a fail at total 10 with a gap of 6, another fail
    /// becomes possible at 17 sculptures.
    /// </summary>
    public bool CanHaveBlowtorchFail() {
      return SculptingSkill.kSculpturesMadeBetweenBlowtorchFail + this.mLastBlowtorchFail < this.TotalSculptures;
    }

    public void HaveBlowtorchFail() {
      // The current total becomes the new reference point for CanHaveBlowtorchFail.
      this.mLastBlowtorchFail = this.TotalSculptures;
    }

    public static bool IsSculptureOfMaterial(IGameObject sculpture, SculptureComponent.SculptureMaterial material) {
      // An object without a SculptureComponent is never treated as matching any material.
      if (sculpture.SculptureComponent != null)
        return sculpture.SculptureComponent.Material == material;
      return false;
    }

    public override uint GetSkillHash() {
      return SculptingSkill.kGUIDSculptingSkill;
    }

    /// <summary>
    /// The base state is written first. The count of known designs is written before the pairs so
    /// that ImportContent knows how many pairs to read back.
    /// </summary>
    public override bool ExportContent(IPropertyStreamWriter writer) {
      base.ExportContent(writer);
      writer.WriteInt32(153418807U, this.mNumClaySculpturesMade);
      writer.WriteInt32(154030340U, this.mNumStoneScultpuresMade);
      writer.WriteInt32(153418812U, this.mNumWoodSculpturesMade);
      writer.WriteInt32(153418817U, this.mNumIceSculpturesMade);
      writer.WriteInt32(153418822U, this.mNumMetalSculpturesMade);
      writer.WriteInt32(153418827U, this.mNumTopiarySculpturesMade);
      writer.WriteInt32(153418831U, this.mNumSimSculpturesMade);
      writer.WriteInt32(153418836U, this.mNumBrilliantSculpturesMade);
      writer.WriteInt32(153418840U, this.mNumMasterpieceSculpturesMade);
      writer.WriteFloat(153418845U, this.mHighestValueSculptureSold);
      writer.WriteFloat(153418849U, this.mTotalMoneyEarned);
      int num = this.mKnownSculptures.Count;
      writer.WriteInt32(153418853U, num);
      uint num2 = 0U;
      // num2 numbers the entries in enumeration order. The name and count keys share the base from
      // kGUIDKnownSculpturesKey, written here once as a literal and once through the constant, and
      // both equal the same value.
      foreach (string index in this.mKnownSculptures.Keys) {
        writer.WriteString(154448351U + num2 * 2U, index);
        writer.WriteInt32((uint) ((ulong) SculptingSkill.kGUIDKnownSculpturesKey + (ulong) num2 * 2UL + 1UL), this.mKnownSculptures[index]);
        ++num2;
      }
      writer.WriteBool(153418860U, this.mChiselmeisterIsNew);
      writer.WriteBool(153418863U, this.mProlificSculptorIsNew);
      writer.WriteBool(153418867U, this.mMasterSculptorIsNew);
      writer.WriteBool(153418870U, this.mIcePersonalityIsNew);
      writer.WriteInt32(155413713U, this.mLastBlowtorchFail);
      return true;
    }

    /// <summary>
    /// Values are read back under the keys ExportContent used. A missing counter reads as 0, a
    /// missing IsNew flag reads as false rather than the true a new instance starts with, and a
    /// missing blowtorch value reads as int.MinValue.
    /// </summary>
    public override bool ImportContent(IPropertyStreamReader reader) {
      base.ImportContent(reader);
      reader.ReadInt32(153418807U, out this.mNumClaySculpturesMade, 0);
      reader.ReadInt32(154030340U, out this.mNumStoneScultpuresMade, 0);
      reader.ReadInt32(153418812U, out this.mNumWoodSculpturesMade, 0);
      reader.ReadInt32(153418817U, out this.mNumIceSculpturesMade, 0);
      reader.ReadInt32(153418822U, out this.mNumMetalSculpturesMade, 0);
      reader.ReadInt32(153418827U, out this.mNumTopiarySculpturesMade, 0);
      reader.ReadInt32(153418831U, out this.mNumSimSculpturesMade, 0);
      reader.ReadInt32(153418836U, out this.mNumBrilliantSculpturesMade, 0);
      reader.ReadInt32(153418840U, out this.mNumMasterpieceSculpturesMade, 0);
      reader.ReadFloat(153418845U, out this.mHighestValueSculptureSold, 0.0f);
      reader.ReadFloat(153418849U, out this.mTotalMoneyEarned, 0.0f);
      // The known designs are rebuilt from scratch, so nothing from before the import survives.
      this.mKnownSculptures = new PairedListDictionary<string, int>();
      int val;
      reader.ReadInt32(153418853U, out val, 0);
      for (int index1 = 0; index1 < val; ++index1) {
        string key;
        // The i-th pair is read from base + 2i and base + 2i + 1, matching the export layout. A
        // missing name comes back as an empty string and a missing count as 0.
        reader.ReadString((uint) (154448351L + (long) index1 * 2L), out key, "");
        int num = 0;
        reader.ReadInt32((uint) (154448351L + (long) index1 * 2L + 1L), out num, 0);
        this.mKnownSculptures.Add(key, num);
      }
      reader.ReadBool(153418860U, out this.mChiselmeisterIsNew, false);
      reader.ReadBool(153418863U, out this.mProlificSculptorIsNew, false);
      reader.ReadBool(153418867U, out this.mMasterSculptorIsNew, false);
      reader.ReadBool(153418870U, out this.mIcePersonalityIsNew, false);
      reader.ReadInt32(155413713U, out this.mLastBlowtorchFail, int.MinValue);
      return true;
    }

    /// <summary>
    /// The argument must be a SculptingSkill, otherwise the as-cast yields null and the first field
    /// read throws. The known-sculpture dictionary is assigned by reference, so both skills then
    /// share one dictionary.
    /// </summary>
    public override void MergeTravelData(Skill skill) {
      base.MergeTravelData(skill);
      SculptingSkill sculptingSkill = skill as SculptingSkill;
      this.mNumClaySculpturesMade = sculptingSkill.mNumClaySculpturesMade;
      this.mNumStoneScultpuresMade = sculptingSkill.mNumStoneScultpuresMade;
      this.mNumWoodSculpturesMade = sculptingSkill.mNumWoodSculpturesMade;
      this.mNumIceSculpturesMade = sculptingSkill.mNumIceSculpturesMade;
      this.mNumMetalSculpturesMade = sculptingSkill.mNumMetalSculpturesMade;
      this.mNumTopiarySculpturesMade = sculptingSkill.mNumTopiarySculpturesMade;
      this.mNumSimSculpturesMade = sculptingSkill.mNumSimSculpturesMade;
      this.mNumBrilliantSculpturesMade = sculptingSkill.mNumBrilliantSculpturesMade;
      this.mNumMasterpieceSculpturesMade = sculptingSkill.mNumMasterpieceSculpturesMade;
      this.mHighestValueSculptureSold = sculptingSkill.mHighestValueSculptureSold;
      this.mTotalMoneyEarned = sculptingSkill.mTotalMoneyEarned;
      this.mKnownSculptures = sculptingSkill.mKnownSculptures;
      this.mChiselmeisterIsNew = sculptingSkill.mChiselmeisterIsNew;
      this.mProlificSculptorIsNew = sculptingSkill.mProlificSculptorIsNew;
      this.mMasterSculptorIsNew = sculptingSkill.mMasterSculptorIsNew;
      this.mIcePersonalityIsNew = sculptingSkill.mIcePersonalityIsNew;
      this.mLastBlowtorchFail = sculptingSkill.mLastBlowtorchFail;
    }

    /// <summary>
    /// Holds one row of the Sculptures table as read by LoadSculptureTable. The filters and the
    /// value methods read its fields directly.
    /// </summary>
    [Persistable]
    public class SkillSculptureData : IWeightable {
      public ProductVersion ProductVersion;
      public string MedatorInstanceName;
      public string Category;
      public float RandomLearnWeight;
      public int MinLevel;
      public int MaxLevel;
      public int MinValue;
      public int MaxValue;
      public float OvermaxMult;
      public SculptureComponent.SculptureMaterial MaterialsAllowed;
      public bool RewardOnly;
      public bool RandomOnly;
      public bool TraitOnly;

      /// <summary>
      /// The Weight exposed through IWeightable is the row's Weight_Random_Learn, which defaults to
      /// 1 when the column is missing.
      /// </summary>
      public float Weight {
        get {
          return this.RandomLearnWeight;
        }
      }

      /// <summary>
      /// The row's fields are copied into a new instance. ProductVersion is not among them, so the
      /// copy keeps that field's default.
      /// </summary>
      public SculptingSkill.SkillSculptureData Clone() {
        return new SculptingSkill.SkillSculptureData() {
          MedatorInstanceName = this.MedatorInstanceName,
          Category = this.Category,
          RandomLearnWeight = this.RandomLearnWeight,
          MinLevel = this.MinLevel,
          MaxLevel = this.MaxLevel,
          MinValue = this.MinValue,
          MaxValue = this.MaxValue,
          OvermaxMult = this.OvermaxMult,
          MaterialsAllowed = this.MaterialsAllowed,
          RewardOnly = this.RewardOnly,
          RandomOnly = this.RandomOnly,
          TraitOnly = this.TraitOnly
        };
      }
    }

    /// <summary>
    /// Each stat wrapper formats a localized line from the skill's live fields whenever Description
    /// is read.
    /// </summary>
    private class TotalScultpuresMade : ITrackedStat {
      private SculptingSkill mSkill;

      public TotalScultpuresMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("TotalSculpturesMade", new object[1]
            {
          (object) this.mSkill.TotalSculptures
            });
        }
      }
    }

    private class ClaySculpturesMade : ITrackedStat {
      private SculptingSkill mSkill;

      public ClaySculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("ClaySculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumClaySculpturesMade
            });
        }
      }
    }

    private class StoneSculpturesMade : ITrackedStat {
      /// <summary>
      /// This stat alone uses its own key prefix and its own LocalizeString, not the shared
      /// Sculpting table.
      /// </summary>
      private const string sLocalizationKey = "Gameplay/Skills/SculptingSkill/StoneSculpturesMade";
      private SculptingSkill mSkill;

      private static string LocalizeString(string name, params object[] parameters) {
        return Localization.LocalizeString("Gameplay/Skills/SculptingSkill/StoneSculpturesMade:" + name, parameters);
      }

      public StoneSculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.StoneSculpturesMade.LocalizeString("StoneSculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumStoneScultpuresMade
            });
        }
      }
    }

    private class WoodSculpturesMade : ITrackedStat {
      private SculptingSkill mSkill;

      public WoodSculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("WoodSculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumWoodSculpturesMade
            });
        }
      }
    }

    private class IceSculpturesMade : ITrackedStat {
      private SculptingSkill mSkill;

      public IceSculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("IceSculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumIceSculpturesMade
            });
        }
      }
    }

    private class MetalSculpturesMade : ITrackedStat {
      private SculptingSkill mSkill;

      public MetalSculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("MetalSculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumMetalSculpturesMade
            });
        }
      }
    }

    private class TopiarySculpturesMade : ITrackedStat {
      private SculptingSkill mSkill;

      public TopiarySculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("TopiarySculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumTopiarySculpturesMade
            });
        }
      }
    }

    private class BrilliantSculpturesMade : ITrackedStat {
      private SculptingSkill mSkill;

      public BrilliantSculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("BrilliantSculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumBrilliantSculpturesMade
            });
        }
      }
    }

    private class MasterPieceSculpturesMade : ITrackedStat {
      private SculptingSkill mSkill;

      public MasterPieceSculpturesMade(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("MasterPieceSculpturesMade", new object[1]
            {
          (object) this.mSkill.mNumMasterpieceSculpturesMade
            });
        }
      }
    }

    private class MoneyMadeSellingSculptures : ITrackedStat {
      private SculptingSkill mSkill;

      public MoneyMadeSellingSculptures(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        // The money total is passed as the raw float, not the truncated TotalMoneyEarned.
        get {
          return SculptingSkill.LocalizeString("MoneyMadeSellingSculptures", new object[1]
            {
          (object) this.mSkill.mTotalMoneyEarned
            });
        }
      }
    }

    private class HighestValueSculpture : ITrackedStat {
      private SculptingSkill mSkill;

      public HighestValueSculpture(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("HighestValueSculpture", new object[1]
            {
          (object) this.mSkill.mHighestValueSculptureSold
            });
        }
      }
    }

    private class FavoriteMedium : ITrackedStat {
      private SculptingSkill mSkill;

      public FavoriteMedium(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        // This picks the material with the most sculptures. The counts are listed in a fixed
        // order, Clay, Wood, Stone, Ice, Metal, Topiary, and the index of the largest is mapped
        // back to a material.
        get {
          List<int> list = new List<int>();
          list.Add(this.mSkill.mNumClaySculpturesMade);
          list.Add(this.mSkill.mNumWoodSculpturesMade);
          list.Add(this.mSkill.mNumStoneScultpuresMade);
          list.Add(this.mSkill.mNumIceSculpturesMade);
          list.Add(this.mSkill.mNumMetalSculpturesMade);
          list.Add(this.mSkill.mNumTopiarySculpturesMade);
          // Starting the best count at 1 means zero counts never win. Because the comparison is
          // <=, a tie goes to the later entry, so clay 3 and wood 3 gives Wood.
          int num1 = 1;
          int num2 = 0;
          for (int index = 0; index < list.Count; ++index) {
            if (num1 <= list[index]) {
              num1 = list[index];
              num2 = index;
            }
          }
          // With no sculptures at all, num2 stays 0 and the favorite reported is Clay.
          SculptureComponent.SculptureMaterial material = SculptureComponent.SculptureMaterial.Clay;
          switch (num2) {
            case 0:
              material = SculptureComponent.SculptureMaterial.Clay;
              break;
            case 1:
              material = SculptureComponent.SculptureMaterial.Wood;
              break;
            case 2:
              material = SculptureComponent.SculptureMaterial.Stone;
              break;
            case 3:
              material = SculptureComponent.SculptureMaterial.Ice;
              break;
            case 4:
              material = SculptureComponent.SculptureMaterial.Metal;
              break;
            case 5:
              material = SculptureComponent.SculptureMaterial.Topiary;
              break;
          }
          return SculptingSkill.LocalizeString("FavoriteMedium", new object[1]
            {
          (object) SculptingSkill.GetLocalizedMaterialName(material)
            });
        }
      }
    }

    private class NumSimsSculpted : ITrackedStat {
      private SculptingSkill mSkill;

      public NumSimsSculpted(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Description {
        get {
          return SculptingSkill.LocalizeString("NumSimsSculpted", new object[1]
            {
          (object) this.mSkill.mNumSimSculpturesMade
            });
        }
      }
    }

    /// <summary>
    /// Wraps a name so that an instance method can serve as the Predicate for List.Find.
    /// string.Equals compares ordinally, so the match is case-sensitive.
    /// </summary>
    private class SculptureFinderHelper {
      private string mSculptureName;

      public SculptureFinderHelper(string sculptureName) {
        this.mSculptureName = sculptureName;
      }

      public bool FindSculpture(SculptingSkill.SkillSculptureData otherSculpture) {
        return this.mSculptureName.Equals(otherSculpture.MedatorInstanceName);
      }
    }

    /// <summary>
    /// Completed is computed from the counters each time it is read. IsNew is stored on the skill
    /// itself, so it is saved and restored along with the other fields.
    /// </summary>
    private class Chiselmeister : ILifetimeOpportunity {
      private SculptingSkill mSkill;

      public Chiselmeister(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Title {
        get {
          // The owner's gender selects the gendered form of the localized title.
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "ChiselmeisterTitle", new object[0]);
        }
      }

      public string RewardDescription {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "ChiselmeisterDescription", new object[1]
            {
          (object) SculptingSkill.kChiselmeisterNumRequired
            });
        }
      }

      public string AchievedDescription {
        get {
          // The owner's description is passed as the format argument, so the achieved text can
          // name the Sim.
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "ChiselmeisterAchieved", new object[1]
            {
          (object) this.mSkill.mSkillOwner
            });
        }
      }

      public bool Completed {
        get {
          return this.mSkill.IsChieselmeister();
        }
      }

      public bool IsNew {
        get {
          return this.mSkill.mChiselmeisterIsNew;
        }
        set {
          this.mSkill.mChiselmeisterIsNew = value;
        }
      }
    }

    private class ProlificSculptor : ILifetimeOpportunity {
      private SculptingSkill mSkill;

      public ProlificSculptor(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Title {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "ProlificSculptorTitle", new object[0]);
        }
      }

      public string RewardDescription {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "ProlificSculptorDescription", new object[1]
            {
          (object) SculptingSkill.kProlificSculptorNumRequired
            });
        }
      }

      public string AchievedDescription {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "ProlificSculptorAchieved", new object[1]
            {
          (object) this.mSkill.mSkillOwner
            });
        }
      }

      public bool Completed {
        get {
          return this.mSkill.IsProlificSculptor();
        }
      }

      public bool IsNew {
        get {
          return this.mSkill.mProlificSculptorIsNew;
        }
        set {
          this.mSkill.mProlificSculptorIsNew = value;
        }
      }
    }

    private class MasterSculptor : ILifetimeOpportunity {
      private SculptingSkill mSkill;

      public MasterSculptor(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Title {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "MasterSculptorTitle", new object[0]);
        }
      }

      public string RewardDescription {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "MasterSculptorDescription", new object[1]
            {
          (object) SculptingSkill.kMasterSculptorNumEachRequired
            });
        }
      }

      public string AchievedDescription {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "MasterSculptorAchieved", new object[1]
            {
          (object) this.mSkill.mSkillOwner
            });
        }
      }

      public bool Completed {
        get {
          return this.mSkill.IsMasterSculptor();
        }
      }

      public bool IsNew {
        get {
          return this.mSkill.mMasterSculptorIsNew;
        }
        set {
          this.mSkill.mMasterSculptorIsNew = value;
        }
      }
    }

    private class IcePersonality : ILifetimeOpportunity {
      private SculptingSkill mSkill;

      public IcePersonality(SculptingSkill skill) {
        this.mSkill = skill;
      }

      public string Title {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "IcePersonalityTitle", new object[0]);
        }
      }

      public string RewardDescription {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "IcePersonalityDescription", new object[1]
            {
          (object) SculptingSkill.kIcePersonalityNumRequired
            });
        }
      }

      public string AchievedDescription {
        get {
          return SculptingSkill.LocalizeString(this.mSkill.mSkillOwner.IsFemale, "IcePersonalityAchieved", new object[1]
            {
          (object) this.mSkill.mSkillOwner
            });
        }
      }

      public bool Completed {
        get {
          return this.mSkill.IsIcePersonality();
        }
      }

      public bool IsNew {
        get {
          return this.mSkill.mIcePersonalityIsNew;
        }
        set {
          this.mSkill.mIcePersonalityIsNew = value;
        }
      }
    }

    /// <summary>
    /// This is a struct, so each lookup through the sMaterialData indexer returns a copy, and
    /// changing that copy leaves the stored row unchanged.
    /// </summary>
    public struct MaterialData {
      public SculptureComponent.SculptureMaterial Material;
      public int LevelUnlocked;
      public float OvermaxMult;
      public float ValueMult;
      public float SpeedMult;
      public float Cost;
    }

    /// <summary>
    /// The numbering runs downward, High = 1 to Low = 3, so ordering by value puts the best quality
    /// first.
    /// </summary>
    public enum SimSculptureQuality {
      Low = 3,
      Medium = 2,
      High = 1,
    }

    public enum SculptureQuality {
      /// <summary>
      /// SculptureMade uses Failure to leave a sim sculpture out of mNumSimSculpturesMade. Only
      /// Brilliant and Masterpiece have counters of their own.
      /// </summary>
      Failure = 0,
      Normal = 1,
      Brilliant = 2,
      Masterpiece = 3,
    }
  }
}
