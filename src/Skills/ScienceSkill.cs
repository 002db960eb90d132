namespace Sims3.Gameplay.Skills {
    using System;
    using System.Collections.Generic;

    using Sims3.SimIFace;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.EventSystem;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Objects;
    using Sims3.Gameplay.Objects.Gardening;
    using Sims3.Gameplay.Objects.Insect;
    using Sims3.Gameplay.Objects.Fishing;
    using Sims3.Gameplay.Objects.FoodObjects;
    using Sims3.Gameplay.ObjectComponents;
    using Sims3.Gameplay.Interfaces;
    using Sims3.Gameplay.Objects.Miscellaneous;
    using Sims3.Gameplay.Utilities;
    using Sims3.Gameplay.Socializing;
    using Sims3.Gameplay.Services;
    using Sims3.Gameplay.ThoughtBalloons;
    using Sims3.Gameplay.Skills;
    using Sims3.Gameplay.Tutorial;
    using Sims3.UI;
    using Sims3.UI.ObjectPicker;
    using Sims3.UI.Hud;

    using SampleSubject = Sims3.Gameplay.Objects.ScientificSample.SampleSubject;
    using FishSampleSubject = Sims3.Gameplay.Objects.ScientificSample.FishSampleSubject;
    using MineralSampleSubject = Sims3.Gameplay.Objects.ScientificSample.MineralSampleSubject;
    using PlantSampleSubject = Sims3.Gameplay.Objects.ScientificSample.PlantSampleSubject;
    using InsectSampleSubject = Sims3.Gameplay.Objects.ScientificSample.InsectSampleSubject;
    using DnaSampleSubject = Sims3.Gameplay.Objects.ScientificSample.DnaSampleSubject;
    using ResearchSample = Sims3.Gameplay.Objects.ScientificSample.ResearchSample;

    /// <summary>
    /// One instance per sim that has the skill. The static tunables below are shared by every
    /// instance, while the m-prefixed counters belong to the owning sim and are what the journal
    /// wrappers, the lifetime opportunities and import/export read.
    /// </summary>
    public class ScienceSkill : Skill {
        // Points for clearing challenges
        [Tunable]
        [TunableComment("Range:  integer  Description:  Number of collectables to analyze for Free Range Scientist challenge.")]
        public static int kNumCollectablesFreeRangeScientist = 100;
        [Tunable]
        [TunableComment("Range:  integer  Description:  Number of completed experiments required for Experienced Experimentalist challenge.")]
        public static int kNumExperimentsForExperiencedExperimentalist = 100;
        [Tunable]
        [TunableComment("Range:  integer  Description:  Cash amount rewarded for completing Experienced Experimentalist Challenge")]
        public static int kCashForExperiencedExperimentalist = 1000;

        [Tunable, TunableComment("Range: 0-1  Description: Success chance bonus to fishing per skill level.")]
        public static float[] kSuccessRateBonusesFishing = new[] { .0f, .04f, .08f, .12f, .16f, .20f, .24f, .28f, .32f, .36f, .40f };

        [Tunable, TunableComment("Range:  0 - 1  Description:  This bonus percantage will be applied to the weight(quality) of each fish that is caught")]
        public static float[] kFishBonusWeight = new[] { .0f, .01f, .02f, .03f, .04f, .05f, .06f, .07f, .08f, .09f, .20f };

        [Tunable, TunableComment("Range: 0-1  Description: The chance that a sim will find extra harvestables while harvesting.")]
        public static float[] kSuccessRateBonusesGardening = new[] { .0f, .01f, .02f, .03f, .04f, .05f, .06f, .07f, .08f, .09f, .1f };
        [Tunable, TunableComment("Range:  0 - 100  Description:  The number of extra harvestables that a science sim will find IF they find extras")]
        public static int[] kNumExtraHarvestables = new[] { 0, 1, 1, 1, 1, 1, 2, 2, 2, 2, 3 };
        [Tunable, TunableComment("Range: 0-1  Description: The chance that harvested harvestables will be of a higher quality")]
        public static float[] kQualityBoostRateGardening = new[] { .0f, .01f, .02f, .03f, .04f, .05f, .06f, .07f, .08f, .09f, .1f };

        [Tunable, TunableComment("Range: 0-1  Description: Success chance modifier for catching insects.")]
        public static float[] kSuccessRateBonusesCollecting = new[] { .0f, .04f, .08f, .12f, .16f, .20f, .24f, .28f, .32f, .36f, .40f };

        [Tunable, TunableComment("Range: 0-1  Description: Quality multiplier for seeds")]
        public static float[] kSeedQualityBonus = new[] { .0f, .04f, .08f, .12f, .16f, .20f, .24f, .28f, .32f, .36f, .40f };

        [Tunable, TunableComment("Range: 0-1  Description: Percent of science skill level to start Medical and Science careers.")]
        public static float kCareerStartBonusPercent = 0.5f;

        [Tunable]
        [TunableComment("Range:  Positive  Description:  This is the percentage bonus that will be applied to performance for the Science and Medical career")]
        static float kBonusCareerPerformance = 5;

        [TunableComment("Range:  0 - 1  Description:  This is the percentage bonus that will be applied to salary for the Science and Medical career")]
        [Tunable]
        static float kBonusCareerSalary = .3f;

        [Tunable, TunableComment("How much the Science class costs, in Simoleons")]
        public static int kClassScienceCost = 300;

        [TunableComment("How much the Science class lasts, in Sim minutes")]
        [Tunable]
        public static float kClassScienceDuration = 120;

        [TunableComment("Description:  Array of InsectTypes that a sim will receive when reaching the minimum level for analyzing insects")]
        [Tunable]
        static InsectType[] kGrantedInsectTypes = { InsectType.BeetleCockroach, InsectType.BeetleLady };
        [TunableComment("Description:  Array of RGMs that a sim will receive when they become able to analyze minerals")]
        [Tunable]
        static RockGemMetal[] kGrantedRockGemMetalTypes = { RockGemMetal.Smoky, RockGemMetal.Aqua };
        [Tunable]
        [TunableComment("Description:  Array of Ingredient names that a sim will receive when they become able to analyze plants")]
        static string[] kGrantedIngredientNames = { "Apple", "Lettuce" };
        [TunableComment("Description:  Array of FishTypes that a sim will receive when they become able to analyze fish")]
        [Tunable]
        static FishType[] kGrantedFishTypes = { FishType.Anchovy, FishType.AlleyCatfish };


        [Tunable]
        [TunableComment("Description:  Array of RGMs that are blocked from being cloned from samples")]
        static RockGemMetal[] kRockGemMetalBlacklist = { RockGemMetal.SpaceRockLarge, RockGemMetal.SpaceRockMedium };

        [TunableComment("Description:  Array of Ingredient names that are blocked from being cloned or experimented on.")]
        [Tunable]
        static string[] kIngredientBlacklist = { "Pumpkin", "Pumpkin Vine" };

        private const string sLocalizationKey = "Gameplay/Skills/Science";

        /// <summary>
        /// Prepends the science string table path and a colon, so LocalizeString("PlantsAnalyzed",
        /// 12) looks up "Gameplay/Skills/Science:PlantsAnalyzed" with 12 as its parameter; the
        /// prefix equals sLocalizationKey followed by ':'.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters) {
            return Localization.LocalizeString("Gameplay/Skills/Science:" + name, parameters);
        }
        
        /// <summary>
        /// Same prefixing, passing isFemale through to the localization call for gender-specific
        /// text.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters) {
            return Localization.LocalizeString(isFemale, "Gameplay/Skills/Science:" + name, parameters);
        }
        /// <summary>
        /// Backed by mAwarded, which is saved under kHashAwarded and copied by MergeTravelData.
        /// </summary>
        public bool PlaqueAwarded {
            get { 
                return mAwarded; 
            }
            set { 
                mAwarded = value; 
            }
        }
        /// <summary>
        /// Raised by AddEpicFail; read-only here.
        /// </summary>
        public int ExperimentsEpicFailCount {
            get { 
                return mExperimentsEpicFailed; 
            }
        }

        /// <summary>
        /// Accumulated by AddCorrelatedDataEarnings; read-only here.
        /// </summary>
        public int SimoleonsEarnedFromDataCount {
            get { 
                return mSimoleonsEarnedFromData; 
            }
        }

        /// <summary>
        /// The setter is the way code outside this class records completed experiments; the
        /// Experienced Experimentalist opportunity and the journal entry both read this count.
        /// </summary>
        public int NumExperimentsCompleted {
            get {
                return mExperimentsCompleted;
            }
            set {
                mExperimentsCompleted = value;
            }
        }
        public static float BonusCareerPerformance {
            get { 
                return kBonusCareerPerformance; 
            }
        }

        public static float BonusCareerSalary {
            get { 
                return kBonusCareerSalary; 
            }
        }
        /// <summary>
        /// Returns the array field itself, so writing into the returned array changes the blacklist
        /// for every later MineralIsTooLarge call.
        /// </summary>
        public static RockGemMetal[] RockGemMetalBlacklist {
            get { 
                return kRockGemMetalBlacklist; 
            }
        }

        /// <summary>
        /// Returns the array field itself, so a write into it changes what IngredientIsTooLarge
        /// matches.
        /// </summary>
        public static string[] IngredientBlacklist {
            get { 
                return kIngredientBlacklist; 
            }
        }
        // Stats for skill journal
        int mPlantsAnalyzed;
        /// <summary>
        /// With mPlantsAnalyzed above, these four per-kind counters are raised by AddAnalysis and
        /// summed for Free Range Scientist; each is shown by its own journal entry.
        /// </summary>
        int mFishAnalyzed;
        int mInsectsAnalyzed;
        int mRocksAnalyzed;
        /// <summary>
        /// Set from outside through NumExperimentsCompleted; compared against
        /// kNumExperimentsForExperiencedExperimentalist.
        /// </summary>
        int mExperimentsCompleted;
        int mExperimentsEpicFailed;
        int mSimoleonsEarnedFromData;
        /// <summary>
        /// Raised by AddSellingSampleEarnings by the amount passed in.
        /// </summary>
        int mSimoleonsEarnedFromSellingSamples;
        int mObjectsCreated;
        /// <summary>
        /// Shared by two sources: AddAnalysis with AnalysisType.Dna and AddSimTested, which the ink
        /// blot test calls on success.
        /// </summary>
        int mSimsTested;
        bool mAwarded;

        // Lifetime opportunities
        bool mFreeRangeScientistIsNew = true;
        /// <summary>
        /// Both IsNew flags start true, are read and written through the opportunity objects' IsNew
        /// properties, and import falls back to true when a key is absent.
        /// </summary>
        bool mExperiencedExperimentalistIsNew = true;

        // Non-persistable stat trackers
        [PersistableAttribute(false)]
        List<ITrackedStat> mTrackedStats;
        /// <summary>
        /// Built together with mTrackedStats in CreateSkillJournalInfo; until that runs both are
        /// null, and TrackedStats and LifetimeOpportunities return null.
        /// </summary>
        List<ILifetimeOpportunity> mLifetimeOpportunities;

        #region Skill journal classes

        /// <summary>
        /// Selects which counter AddAnalysis raises, which table CalculateSuccess reads and which
        /// scanner effect plays. None is the unresolved value that ScienceAnalyze.Run replaces
        /// through GetAnalysisType.
        /// </summary>
        public enum AnalysisType {
            None,
            Fish,
            Plant,
            Insect,
            Mineral,
            Dna
        };

        /// <summary>
        /// Each journal entry keeps the owning skill and formats that skill's counter every time
        /// Description is read, so the text follows counter changes without being notified; the
        /// tracked-stat classes below follow the same pattern with their own counter and string
        /// key.
        /// </summary>
        private class PlantsAnalyzed : ITrackedStat {
            ScienceSkill mSkill;

            public PlantsAnalyzed(ScienceSkill skill) {
                this.mSkill = skill;
            }

            public string Description {
                get {
                    return LocalizeString("PlantsAnalyzed", this.mSkill.mPlantsAnalyzed);
                }
            }
        } //PlantsAnalyzed


        private class FishAnalyzed : ITrackedStat {
            ScienceSkill mSkill;

            public FishAnalyzed(ScienceSkill skill) {
                this.mSkill = skill;
            }

            public string Description {
                get {
                    return LocalizeString("FishAnalyzed", this.mSkill.mFishAnalyzed);
                }
            }
        } //FishAnalyzed

        private class InsectsAnalyzed : ITrackedStat
        {
            ScienceSkill mSkill;

            public InsectsAnalyzed(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("InsectsAnalyzed", this.mSkill.mInsectsAnalyzed);
                }
            }
        } //InsectsAnalyzed

        private class RocksAnalyzed : ITrackedStat
        {
            ScienceSkill mSkill;

            public RocksAnalyzed(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("RocksAnalyzed", this.mSkill.mRocksAnalyzed);
                }
            }
        } //RocksAnalyzed

        private class ExperimentsCompleted : ITrackedStat
        {
            ScienceSkill mSkill;

            public ExperimentsCompleted(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("ExperimentsCompleted", this.mSkill.mExperimentsCompleted);
                }
            }
        } //ExperimentsCompleted

        private class ExperimentsEpicFailed : ITrackedStat
        {
            ScienceSkill mSkill;

            public ExperimentsEpicFailed(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("ExperimentsEpicFailed", this.mSkill.mExperimentsEpicFailed);
                }
            }
        } //ExperimentsEpicFailed

        private class SimoleonsEarnedFromData : ITrackedStat
        {
            ScienceSkill mSkill;

            public SimoleonsEarnedFromData(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("SimoleonsEarnedFromData", this.mSkill.mSimoleonsEarnedFromData);
                }
            }
        } //SimoleonsEarnedFromData

        private class SimoleonsEarnedFromSellingSamples : ITrackedStat
        {
            ScienceSkill mSkill;

            public SimoleonsEarnedFromSellingSamples(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("SimoleonsEarnedFromSellingSamples", this.mSkill.mSimoleonsEarnedFromSellingSamples);
                }
            }
        } //SimoleonsEarnedFromSellingSamples

        private class ObjectsCreated : ITrackedStat
        {
            ScienceSkill mSkill;

            public ObjectsCreated(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("ObjectsCreated", this.mSkill.mObjectsCreated);
                }
            }
        } //ObjectsCreated

        /// <summary>
        /// Shows mSimsTested, which counts DNA analyses and ink blot tests together.
        /// </summary>
        private class SimsTested : ITrackedStat
        {
            ScienceSkill mSkill;

            public SimsTested(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return LocalizeString("SimsTested", this.mSkill.mSimsTested);
                }
            }
        } //SimsTested

        #endregion //Skill journal classes

        #region Lifetime opportunity classes
        /// <summary>
        /// Opportunity view over the skill: the IsNew flag lives on the skill so
        /// ExportLifetimeOpportunities saves it, and Completed is recomputed from the analysis
        /// counters on every read.
        /// </summary>
        private class FreeRangeScientist : ILifetimeOpportunity {
            ScienceSkill mSkill;

            public FreeRangeScientist(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Title {
                get { 
                    return LocalizeString("FreeRangeScientistTitle"); 
                }
            }

            public string RewardDescription {
                get { 
                    // Passes the tunable target count as the string parameter, so the shown goal
                    // follows kNumCollectablesFreeRangeScientist.
                    return LocalizeString("FreeRangeScientistDescription", kNumCollectablesFreeRangeScientist); 
                }
            }

            public string AchievedDescription {
                get { 
                    return LocalizeString("FreeRangeScientistAchieved"); 
                }
            }

            public bool IsNew {
                get { 
                    return this.mSkill.mFreeRangeScientistIsNew; 
                }
                set { 
                    this.mSkill.mFreeRangeScientistIsNew = value; 
                }
            }

            public bool Completed {
                get { 
                    return this.mSkill.FreeRangeScientistCompleted; 
                }
            }
        } //FreeRangeScientist

        /// <summary>
        /// Same pattern as FreeRangeScientist, backed by mExperiencedExperimentalistIsNew and
        /// ExperiencedExperimentalistCompleted.
        /// </summary>
        private class ExperiencedExperimentalist : ILifetimeOpportunity {
            ScienceSkill mSkill;

            public ExperiencedExperimentalist(ScienceSkill skill)
            {
                this.mSkill = skill;
            }

            public string Title {
                get { 
                    return LocalizeString("ExperiencedExperimentalistTitle"); 
                }
            }

            public string RewardDescription {
                get { 
                    // Shows kNumExperimentsForExperiencedExperimentalist as the goal count.
                    return LocalizeString("ExperiencedExperimentalistDescription", kNumExperimentsForExperiencedExperimentalist); 
                }
            }

            public string AchievedDescription {
                get { 
                    return LocalizeString("ExperiencedExperimentalistAchieved"); 
                }
            }

            public bool IsNew {
                get { 
                    return this.mSkill.mExperiencedExperimentalistIsNew; 
                }
                set { 
                    this.mSkill.mExperiencedExperimentalistIsNew = value; 
                }
            }

            public bool Completed {
                get { 
                    return this.mSkill.ExperiencedExperimentalistCompleted; 
                }
            }
        } //ExperiencedExperimentalist
        #endregion //Lifetime opportunity classes

        /// <summary>
        /// Creates the skill for the given skill name; all setup is left to the base class.
        /// </summary>
        public ScienceSkill(SkillNames guid) : base(guid) {
        }

        /// <summary>
        /// Parameterless and private; field initializers still set both IsNew flags to true
        /// whichever constructor runs.
        /// </summary>
        ScienceSkill() {
        }

        public override void InitSkill() {
            base.InitSkill();
        }

        public override bool OnLoadFixup() {
            return base.OnLoadFixup();
        }

        /// <summary>
        /// Triggers the science tutorial lesson, adds the "Science Skill" conversation topic only
        /// when the sim is instantiated, then lets the base class finish the addition.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS) {
            Tutorialette.TriggerLesson(Lessons.ScienceSkill, SkillOwner.CreatedSim);
            if (SkillOwner.CreatedSim != null)
            {
                ActiveTopic.AddToSim(SkillOwner.CreatedSim, "Science Skill");
            }
            base.OnSkillAddition(suppressTNS);
        }

        /// <summary>
        /// Each block compares the new level with one threshold using equality, so a grant fires on
        /// the level-up that lands exactly on it; with the tunables shown that is 2 for minerals, 3
        /// for insects, 4 for plants, 6 for fish, 8 for DNA and 10 for the group station. The base
        /// call runs after all grants.
        /// </summary>
        public override void SkillLeveledUp() {
            // At ResearchSample.MinScienceSkillLevel six starter samples are built (one fish, one
            // mineral, two plants, two insects); the subjects are constructed even without an
            // instantiated sim but only added when CreatedSim exists.
            if (SkillLevel == ResearchSample.MinScienceSkillLevel) {
                FishSampleSubject tFish = new FishSampleSubject(FishType.Goldfish);
                MineralSampleSubject tMineral = new MineralSampleSubject(RockGemMetal.Aqua, false, string.Empty);
                PlantSampleSubject tPlant1 = new PlantSampleSubject(false, PlantDefinition.GetPlantDefinition("Lettuce Plant"), "Lettuce");
                PlantSampleSubject tPlant2 = new PlantSampleSubject(false, PlantDefinition.GetPlantDefinition("Tomato Plant"), "Tomato");
                InsectSampleSubject tInsect1 = new InsectSampleSubject(InsectType.BeetleLady);
                InsectSampleSubject tInsect2 = new InsectSampleSubject(InsectType.BeetleCockroach);
                if (null != SkillOwner.CreatedSim) {
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, tFish);
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, tMineral);
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, tPlant1);
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, tPlant2);
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, tInsect1);
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, tInsect2);
                }
            }
            if (SkillLevel == ScienceAnalyze.MineralMinLevelReq && null != SkillOwner.CreatedSim) {
                // Each granted object is created out of world; when the inventory refuses it, it
                // is destroyed rather than left outside the world.
                for (int i = 0; i < kGrantedRockGemMetalTypes.Length; ++i) {
                    RockGemMetal type = kGrantedRockGemMetalTypes[i];
                    if (RockGemMetalBase.sData.ContainsKey(type)) {
                        IGameObject obj = RockGemMetalBase.Make(type, true);
                        if (obj != null && !SkillOwner.CreatedSim.Inventory.TryToAdd(obj)) {
                            obj.Destroy();
                        }
                    }
                }
            }
            if (SkillLevel == ScienceAnalyze.PlantMinLevelReq && null != SkillOwner.CreatedSim) {
                for (int i = 0; i < kGrantedIngredientNames.Length; ++i) {
                    String ingredientName = kGrantedIngredientNames[i];
                    // Names that are not keys are skipped, so a misspelled tunable entry grants
                    // nothing for that name while the remaining names are still granted.
                    if (IngredientData.NameToDataMap.ContainsKey(ingredientName)) {
                        IngredientData data = IngredientData.NameToDataMap[ingredientName];
                        Ingredient ingredient = Ingredient.Create(data);
                        if (ingredient != null && !SkillOwner.CreatedSim.Inventory.TryToAdd(ingredient)) {
                            ingredient.Destroy();
                        }
                    }
                }
            }
            if (SkillLevel == ScienceAnalyze.InsectMinLevelReq && null != SkillOwner.CreatedSim) {
                for (int i = 0; i < kGrantedInsectTypes.Length; ++i) {
                    InsectType type = kGrantedInsectTypes[i];
                    if (InsectData.sData.ContainsKey(type)) {
                        InsectInitParameters initParams = new InsectInitParameters(type);
                        // Insects are granted as terrarium objects built from per-type init
                        // parameters; a null result is neither added nor destroyed.
                        IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld("TerrariumInsect", 
                                                                                 ProductVersion.BaseGame, 
                                                                                 "Sims3.Gameplay.Objects.Insect.NormalTerrarium",
                                                                                 initParams);
                        if (obj != null && !SkillOwner.CreatedSim.Inventory.TryToAdd(obj)) {
                            obj.Destroy();
                        }
                    }
                }
            }
            if (SkillLevel == ScienceAnalyze.FishMinLevelReq && null != SkillOwner.CreatedSim) {
                for (int i = 0; i < kGrantedFishTypes.Length; ++i) {
                    FishType type = kGrantedFishTypes[i];
                    if (Fish.sFishData.ContainsKey(type)) {
                        // The second argument of MakeFish is false here; a null fish is skipped.
                        IGameObject obj = Fish.MakeFish(type, false);
                        if (obj != null && !SkillOwner.CreatedSim.Inventory.TryToAdd(obj)) {
                            obj.Destroy();
                        }
                    }
                }
            }
            if (SkillLevel == TakeDnaSample.LevelReqForDnaSample && null != SkillOwner.CreatedSim) {
                // One DNA subject for the skill owner is passed twice below, giving two samples of
                // the same subject.
                DnaSampleSubject dnaSample = new DnaSampleSubject(this.SkillOwner); //make two samples from this object
                if (null != SkillOwner.CreatedSim) {
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, dnaSample);
                    ScientificSample.CreateAndAddToInventory(SkillOwner.CreatedSim, dnaSample);
                }
            }
            // From level 10 upward kScientificSpecialist is sent on each level-up call, while the
            // station object is created only on the call where the level equals 10.
            if (SkillLevel >= 10) {
                if (SkillLevel == 10) {
                    // The station is created and assembled before any checks; if the sim, its
                    // household or the shared family inventory is missing, or the add is refused,
                    // it is destroyed.
                    IGroupScienceStation jig = (IGroupScienceStation)GlobalFunctions.CreateObjectOutOfWorld("groupScience_jig", ProductVersion.EP9);
                    jig.ForceAssemblyIfNeeded();
                    if (SkillOwner.CreatedSim == null ||
                        SkillOwner.CreatedSim.Household == null ||
                        SkillOwner.CreatedSim.Household.SharedFamilyInventory == null ||
                        !SkillOwner.CreatedSim.Household.SharedFamilyInventory.Inventory.TryToAdd(jig)) {
                        jig.Destroy();
                    }
                }
                EventTracker.SendEvent(EventTypeId.kScientificSpecialist, SkillOwner.CreatedSim);
            }
            base.SkillLeveledUp();
        }
     
        /// <summary>
        /// base.Clone makes the copy; the as-cast hands it back typed as ScienceSkill, or null if
        /// the base returned some other type.
        /// </summary>
        public override Skill Clone(SimDescription owner) {
            return base.Clone(owner) as ScienceSkill;
        }

        /// <summary>
        /// Starts both class sounds looping on the target object and returns them through the ref
        /// parameters so the caller holds them and can stop them later.
        /// </summary>
        public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2) {
            classSound1 = new ObjectSound(targetGuid, "rhole_sci_school_loop");
            classSound1.StartLoop();

            classSound2 = new ObjectSound(targetGuid, "rhole_sci_school_oneshot");
            classSound2.StartLoop();
        }
        public override List<ITrackedStat> TrackedStats {
            get {
                return mTrackedStats;
            }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities {
            get {
                return mLifetimeOpportunities;
            }
        }

        /// <summary>
        /// Replaces both lists with new wrapper objects; the add order below is the order callers
        /// get from TrackedStats and LifetimeOpportunities. Calling it again drops the old wrappers
        /// but loses no data, since the counters stay on the skill.
        /// </summary>
        public override void CreateSkillJournalInfo() {
            /* Create new trackable stat objects and append them to our stat lists */
            mTrackedStats = new List<ITrackedStat>();

            mTrackedStats.Add(new ExperimentsCompleted(this));
            mTrackedStats.Add(new ObjectsCreated(this));
            mTrackedStats.Add(new ExperimentsEpicFailed(this));
            mTrackedStats.Add(new PlantsAnalyzed(this));
            mTrackedStats.Add(new FishAnalyzed(this));
            mTrackedStats.Add(new InsectsAnalyzed(this));
            mTrackedStats.Add(new RocksAnalyzed(this));
            mTrackedStats.Add(new SimsTested(this));
            mTrackedStats.Add(new SimoleonsEarnedFromData(this));
            mTrackedStats.Add(new SimoleonsEarnedFromSellingSamples(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();

            mLifetimeOpportunities.Add(new FreeRangeScientist(this));
            mLifetimeOpportunities.Add(new ExperiencedExperimentalist(this));
        }

        /// <summary>
        /// Returns a new empty list for any page, so this skill supplies no header entries.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page) {
            List<HeaderInfo> list = new List<HeaderInfo>();
            return list;
        }

        /// <summary>
        /// A new empty list on every read, so this skill supplies no secondary tabs.
        /// </summary>
        public override List<TabInfo> SecondaryTabs {
            get {
                List<TabInfo> list = new List<TabInfo>();
                return list;
            }
        }

        /// <summary>
        /// With the default target of 100, e.g. 40 plants + 30 fish + 20 insects + 10 rocks = 100
        /// meets the &gt;= check; sims tested do not count.
        /// </summary>
        private bool FreeRangeScientistCompleted {
            get {
                int collectables = mPlantsAnalyzed + mFishAnalyzed + mInsectsAnalyzed + mRocksAnalyzed;
                return collectables >= kNumCollectablesFreeRangeScientist;
            }
        }

        /// <summary>
        /// Uses &gt;=, so reaching exactly the tunable count (100 by default) completes it.
        /// </summary>
        private bool ExperiencedExperimentalistCompleted {
            get {
                return mExperimentsCompleted >= kNumExperimentsForExperiencedExperimentalist;
            }
        }

        #region Import/Export

        /// <summary>
        /// Keys under which ExportMembers writes and ImportMembers reads each value; each value
        /// must use the same key on both sides, and a key changed on one side makes the stored
        /// value fall back to its import default.
        /// </summary>
        private const uint kHashPlantsAnalyzed = 0x9D61CB47;
        private const uint kHashFishAnalyzed = 0x9DA96E87;
        private const uint kHashInsectsAnalyzed = 0xFAE34764;
        private const uint kHashRocksAnalyzed = 0xD72C5175;
        private const uint kHashExperimentsCompleted = 0x2EB2A15A;
        private const uint kHashExperimentsEpicFailed = 0x68A0169B;
        private const uint kHashSimoleonsEarnedFromData = 0x2B577AC3;
        private const uint kHashSimoleonsEarnedSellingSamples = 0xCBD6D4F1;
        private const uint kHashObjectsCreated = 0x578FC1F1;
        private const uint kHashSimsTested = 0x5529C306;
        private const uint kHashAwarded = 0x0EB34AD6;

        /// <summary>
        /// Keys for the two opportunity IsNew flags, written by ExportLifetimeOpportunities and
        /// read by ImportLifetimeOpportunities.
        /// </summary>
        private const uint kHashFreeRangeScientistIsNew = 0x0300660E;
        private const uint kHashExperiencedExperimentalistIsNew = 0xC738DD0F;

        /// <summary>
        /// Writes the base data first and returns false without writing this class's values if that
        /// fails; on success the counters come before the opportunity flags.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer) {
            if (!base.ExportContent(writer)) {
                return false;
            }

            ExportMembers(writer);
            ExportLifetimeOpportunities(writer);

            return true;
        }

        /// <summary>
        /// Mirrors ExportContent; if the base import fails, this class's counters and flags keep
        /// their current values.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader) {
            if (!base.ImportContent(reader)) {
                return false;
            }

            ImportMembers(reader);
            ImportLifetimeOpportunities(reader);

            return true;
        }

        /// <summary>
        /// Expects skill to be a ScienceSkill. Overwrites, rather than adds to, each journal
        /// counter and the awarded flag with the incoming values; the two IsNew flags are not
        /// touched here.
        /// </summary>
        public override void MergeTravelData(Skill skill) {
            base.MergeTravelData(skill);

            ScienceSkill ss = skill as ScienceSkill;

            mPlantsAnalyzed = ss.mPlantsAnalyzed;
            mFishAnalyzed = ss.mFishAnalyzed;
            mInsectsAnalyzed = ss.mInsectsAnalyzed;
            mRocksAnalyzed = ss.mRocksAnalyzed;
            mExperimentsCompleted = ss.mExperimentsCompleted;
            mExperimentsEpicFailed = ss.mExperimentsEpicFailed;
            mSimoleonsEarnedFromData = ss.mSimoleonsEarnedFromData;
            mSimoleonsEarnedFromSellingSamples = ss.mSimoleonsEarnedFromSellingSamples;
            mObjectsCreated = ss.mObjectsCreated;
            mSimsTested = ss.mSimsTested;
            mAwarded = ss.mAwarded;
        }

        /// <summary>
        /// Writes ten integer counters and the awarded flag, each tagged with its hash key.
        /// </summary>
        private void ExportMembers(IPropertyStreamWriter writer) {

            writer.WriteInt32(kHashPlantsAnalyzed, this.mPlantsAnalyzed);
            writer.WriteInt32(kHashFishAnalyzed, this.mFishAnalyzed);
            writer.WriteInt32(kHashInsectsAnalyzed, this.mInsectsAnalyzed);
            writer.WriteInt32(kHashRocksAnalyzed, this.mRocksAnalyzed);
            writer.WriteInt32(kHashExperimentsCompleted, this.mExperimentsCompleted);
            writer.WriteInt32(kHashExperimentsEpicFailed, this.mExperimentsEpicFailed);
            writer.WriteInt32(kHashSimoleonsEarnedFromData, this.mSimoleonsEarnedFromData);
            writer.WriteInt32(kHashSimoleonsEarnedSellingSamples, this.mSimoleonsEarnedFromSellingSamples);
            writer.WriteInt32(kHashObjectsCreated, this.mObjectsCreated);
            writer.WriteInt32(kHashSimsTested, this.mSimsTested);
            writer.WriteBool(kHashAwarded, this.mAwarded);
        }

        /// <summary>
        /// Reads each value by key with a default, so a key absent from the stream gives 0 for a
        /// counter and false for the awarded flag.
        /// </summary>
        private void ImportMembers(IPropertyStreamReader reader) {


            reader.ReadInt32(kHashPlantsAnalyzed, out this.mPlantsAnalyzed, 0);
            reader.ReadInt32(kHashFishAnalyzed, out this.mFishAnalyzed, 0);
            reader.ReadInt32(kHashInsectsAnalyzed, out this.mInsectsAnalyzed, 0);
            reader.ReadInt32(kHashRocksAnalyzed, out this.mRocksAnalyzed, 0);
            reader.ReadInt32(kHashExperimentsCompleted, out this.mExperimentsCompleted, 0);
            reader.ReadInt32(kHashExperimentsEpicFailed, out this.mExperimentsEpicFailed, 0);
            reader.ReadInt32(kHashSimoleonsEarnedFromData, out this.mSimoleonsEarnedFromData, 0);
            reader.ReadInt32(kHashSimoleonsEarnedSellingSamples, out this.mSimoleonsEarnedFromSellingSamples, 0);
            reader.ReadInt32(kHashObjectsCreated, out this.mObjectsCreated, 0);
            reader.ReadInt32(kHashSimsTested, out this.mSimsTested, 0);
            reader.ReadBool(kHashAwarded, out this.mAwarded, false);
        }

        private void ExportLifetimeOpportunities(IPropertyStreamWriter writer) {
            writer.WriteBool(kHashFreeRangeScientistIsNew, this.mFreeRangeScientistIsNew);
            writer.WriteBool(kHashExperiencedExperimentalistIsNew, this.mExperiencedExperimentalistIsNew);
        }

        /// <summary>
        /// Defaults are true, so a stream without these keys shows both opportunities as new.
        /// </summary>
        private void ImportLifetimeOpportunities(IPropertyStreamReader reader) {
            reader.ReadBool(kHashFreeRangeScientistIsNew, out this.mFreeRangeScientistIsNew, true);
            reader.ReadBool(kHashExperiencedExperimentalistIsNew, out this.mExperiencedExperimentalistIsNew, true);
        }

        #endregion //Import/Export

        #region Science Utilities
        /// <summary>
        /// Expects a non-null ingredient. For each blacklist entry it compares the ingredient key
        /// (skipped when null or empty), then the plant definition's name when the plantable chain
        /// is present, and stops at the first match; e.g. with the defaults, an ingredient whose
        /// plant is named "Pumpkin Vine" matches the second entry. An empty blacklist returns
        /// false.
        /// </summary>
        public static bool IngredientIsTooLarge(Sims3.Gameplay.Objects.FoodObjects.Ingredient toCheck) {
            bool isBlacklisted = false;
            for (int i = 0; i < IngredientBlacklist.Length; i++) {
                if (!String.IsNullOrEmpty(toCheck.IngredientKey) && (IngredientBlacklist[i] == toCheck.IngredientKey)) {
                    isBlacklisted = true;
                    break;
                }
                else if (null != toCheck.Plantable && null != toCheck.Plantable.PlantDef && 
                         null != toCheck.Plantable.PlantDef.PlantName && IngredientBlacklist[i] == toCheck.Plantable.PlantDef.PlantName) {
                    isBlacklisted = true;
                    break;
                }
            }
            return isBlacklisted;
        }

        /// <summary>
        /// Linear scan returning true on the first equal entry; an empty blacklist returns false.
        /// </summary>
        public static bool MineralIsTooLarge(Sims3.Gameplay.Abstracts.RockGemMetal toCheck) {
            for (int i = 0; i < RockGemMetalBlacklist.Length; i++) {
                if (RockGemMetalBlacklist[i] == toCheck) {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Science Skill Helper Methods
        /// <summary>
        /// A null subject returns before any counter change or sample creation. Otherwise the
        /// counter for the kind is raised (None raises none, Dna raises mSimsTested) and a sample
        /// of the subject is created for the owner's sim.
        /// </summary>
        public void AddAnalysis(AnalysisType type, SampleSubject subject) {
            if(null == subject) {
                return;
            }

            switch (type) {
            case AnalysisType.Fish: mFishAnalyzed++;
                break;
            case AnalysisType.Insect: mInsectsAnalyzed++;
                break;
            case AnalysisType.Mineral: mRocksAnalyzed++;
                break;
            case AnalysisType.Plant: mPlantsAnalyzed++;
                break;
            case AnalysisType.Dna: mSimsTested++;
                break;
            }
            // Uses SkillOwner.CreatedSim, so the owner is expected to be instantiated when an
            // analysis is recorded.
            ScientificSample.CreateAndAddToInventory(this.SkillOwner.CreatedSim, subject); //make the sample
        } //AddAnalysis

        /// <summary>
        /// Called by InkBlotTest after a successful test; shares mSimsTested with DNA analyses.
        /// </summary>
        public void AddSimTested() {
            mSimsTested++;
        } //AddSimTested

        /// <summary>
        /// Adds the amount to the running total and sends kEarnedSimoleonsFromData for the owner's
        /// sim so listeners on that event can react.
        /// </summary>
        public void AddCorrelatedDataEarnings(int amount) {
            mSimoleonsEarnedFromData += amount;
            EventTracker.SendEvent(EventTypeId.kEarnedSimoleonsFromData, SkillOwner.CreatedSim);
        } //AddCorrelatedDataEarnings

        /// <summary>
        /// Same pattern for sample sales, sending kSimoleonsEarnedFromSellingSamples after adding
        /// the amount.
        /// </summary>
        public void AddSellingSampleEarnings(int amount) {
            mSimoleonsEarnedFromSellingSamples += amount;
            EventTracker.SendEvent(EventTypeId.kSimoleonsEarnedFromSellingSamples, SkillOwner.CreatedSim);
        } //AddSellingSampleEarnings

        public void AddObjectsCreated() {
            mObjectsCreated++;
        } //AddObjectsCreated

        /// <summary>
        /// Raises the epic-fail count and sends kEpicScienceFail for the owner's sim.
        /// </summary>
        public void AddEpicFail() {
            mExperimentsEpicFailed++;
            EventTracker.SendEvent(EventTypeId.kEpicScienceFail, SkillOwner.CreatedSim);
        }


        /// <summary>
        /// Creates the scanner prop out of world; the as-cast yields null if creation fails or the
        /// object is not a GameObject, and callers check for null before entering the animation.
        /// </summary>
        protected static GameObject CreateScanner() {
            return GlobalFunctions.CreateObjectOutOfWorld("accessoryScienceScanner", ProductVersion.EP9, null, null) as GameObject;
        }

        /// <summary>
        /// Plain accessor for the rock analysis counter.
        /// </summary>
        public int GetNumberRocksAnalyzed() {
            return mRocksAnalyzed;
        }
        #endregion //Science Skill Helper Methods

        /// <summary>
        /// Interaction a sim runs on an object, directly or from inventory: it resolves the kind of
        /// target, rolls success from the level table, plays the scanner animation and, on success,
        /// records a sample and grants points in a related skill.
        /// </summary>
        public sealed class ScienceAnalyze : Interaction<Sim, GameObject> {
            [TunableComment("Range: 0-10  Description: Minimum level to analyze minerals.")]
            [Tunable]
            static int kMinLevelMinerals = 2;

            [Tunable]
            [TunableComment("Range: 0-10  Description: Minimum level to analyze insects.")]
            static int kMinLevelInsects = 3;

            [TunableComment("Range: 0-10  Description: Minimum level to analyze plants.")]
            [Tunable]
            static int kMinLevelPlants = 4;

            [Tunable]
            [TunableComment("Range: 0-10  Description: Minimum level to analyze fish.")]
            static int kMinLevelFish = 6;

            [Tunable]
            [TunableComment("Range: 0-100  Description: Success chance for mineral analysis per by level.")]
            static float[] kSuccessRatesMinerals = {0f, 0f, 20.0f, 30.0f, 40.0f, 50.0f, 60.0f, 70.0f, 80.0f, 90.0f, 100.0f};

            [Tunable]
            [TunableComment("Range: 0-100  Description: Success chance for insect analysis per by level.")]
            static float[] kSuccessRatesInsects = { 0f, 0f, 0f, 30.0f, 40.0f, 50.0f, 60.0f, 70.0f, 80.0f, 90.0f, 100.0f };
            
            [Tunable]
            [TunableComment("Range: 0-100  Description: Success chance for plant analysis per by level.")]
            static float[] kSuccessRatesPlants = { 0f, 0f, 0f, 0f, 40.0f, 50.0f, 60.0f, 70.0f, 80.0f, 90.0f, 100.0f };
            
            [Tunable]
            [TunableComment("Range: 0-100  Description: Success chance for fish analysis per by level.")]
            static float[] kSuccessRatesFish = { 0f, 0f, 0f, 0f, 0f, 0f, 60.0f, 70.0f, 80.0f, 90.0f, 100.0f };

            [Tunable]
            [TunableComment("Range: positive float  Description: Distance from object when analyzing.")]
            static float kAnalyzeRange = 2f;

            [TunableComment("Description:  The skill points that the sim will receive in the Gardening skill when analyzing a plant")]
            [Tunable]
            static float kAnalyzePlantGardeningPoints = 50.0f;
            
            [Tunable]
            [TunableComment("Description:  The skill points that the sim will receive in the Collection skill when analyzing an insect")]
            static float kAnalyzeInsectCollectionPoints = 50.0f;

            [TunableComment("Description:  The skill points that the sim will receive in the Collection skill when analyzing a mineral")]
            [Tunable]
            static float kAnalyzeMineralCollectionPoints = 50.0f;

            [TunableComment("Description:  The skill points that the sim will receive in the Fishing skill when analyzing a fish")]
            [Tunable]
            static float kAnalyzeFishFishingPoints = 50.0f;

            /// <summary>
            /// Shared definition instance used to offer this interaction.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Starts as None and is resolved once in Run; CalculateSuccess and StartAnalysisVfx
            /// read it afterwards.
            /// </summary>
            AnalysisType mAnalysisType;
            /// <summary>
            /// Created during Run and by the animation events, and released in Cleanup.
            /// </summary>
            GameObject mScannerObject = null;
            VisualEffect mRingVfx = null;

            public static float AnalysisRange {
                get { return kAnalyzeRange; }
            }

            public static float AnalyzePlantGardeningPoints {
                get { return kAnalyzePlantGardeningPoints; }
            }

            public static float AnalyzeFishFishingPoints {
                get { return kAnalyzeFishFishingPoints; }
            }

            public static int MineralMinLevelReq {
                get { return kMinLevelMinerals; }
            }

            public static int InsectMinLevelReq {
                get { return kMinLevelInsects; }
            }

            public static int FishMinLevelReq {
                get { return kMinLevelFish; }
            }

            public static int PlantMinLevelReq {
                get { return kMinLevelPlants; }
            }

            /// <summary>
            /// Inventory runs take the same Run path; Run detects an inventoried target itself
            /// through InInventory.
            /// </summary>
            protected override bool RunFromInventory() {
                return Run();
            }

            /// <summary>
            /// Order: resolve the kind, take an inventoried target in hand, route within
            /// kAnalyzeRange, stop if the target is in use or the sim must exit, roll success
            /// before animating, play the exit that matches the roll and grant rewards, then put an
            /// inventoried target back.
            /// </summary>
            protected override bool Run() {
                bool success = true;
                // Resolving only while None keeps a type already set on this instance.
                if (mAnalysisType == AnalysisType.None) {
                    mAnalysisType = GetAnalysisType(Target);
                }
                bool putBackIntoInventory = false;
                // The target is first taken in hand through the put-down interaction; its result
                // is kept in success and checked after routing rather than stopping at once.
                if (Target.InInventory) {
                    putBackIntoInventory = true;
                    InteractionInstance pickUp = PutDown.DisallowCarrySingleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    success = pickUp.RunInteraction();
                    // Ingredients are switched to their in-hand geometry state while held.
                    if (Target is Ingredient) {
                        Ingredient ingredient = Target as Ingredient;
                        ingredient.SetGeoStateInHandOnSurface();
                    }
                }
                // These returns happen before StandardEntry, so no commodity updates or state
                // machine have started.
                if (!Actor.RouteToPointRadius(Target.Position, kAnalyzeRange) || Target.InUse) {
                    return false;
                }
                if (!success || Actor.HasExitReason()) {
                    return false;
                }
                ScienceSkill skill = Actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                int skillLevel = skill.SkillLevel;
                // The roll comes before any animation so the exit clip chosen below matches the
                // outcome; e.g. a plant at level 5 reads 50 from kSuccessRatesPlants.
                success = CalculateSuccess(skillLevel);

                StandardEntry();
                BeginCommodityUpdates();
                // Reuses a scanner left on this instance by an earlier Run.
                if (mScannerObject == null) {
                    mScannerObject = CreateScanner();
                }
                if (mScannerObject != null) {
                    EnterStateMachine("ScienceAnalyze", "Enter", "x");
                    mCurrentStateMachine.SetActor("device", mScannerObject);
                    // Animation events 101 and 102 from the ScienceAnalyze state machine start and
                    // stop the ring effect on the scanner.
                    AddPersistentScriptEventHandler(101, StartAnalysisVfx);
                    AddPersistentScriptEventHandler(102, StopAnalysisVfx);
                    if (success) {
                        AnimateSim("SuccessExit");
                        // The subject is null for targets CreateSampleSubjectFromTarget does not
                        // recognise; AddAnalysis then records nothing, yet the switch below still
                        // grants points for the resolved kind.
                        SampleSubject sample = CreateSampleSubjectFromTarget();
                        skill.AddAnalysis(mAnalysisType, sample);
                        // Plants give Gardening, fish give Fishing, minerals and insects give
                        // Collecting; DNA and None fall through with no related-skill points.
                        switch (mAnalysisType) {
                        case AnalysisType.Plant:
                            if (!Actor.SkillManager.HasElement(SkillNames.Gardening)) {
                                Actor.SkillManager.AddElement(SkillNames.Gardening);
                            }
                            Actor.SkillManager.AddSkillPoints(SkillNames.Gardening, kAnalyzePlantGardeningPoints);
                            break;
                        case AnalysisType.Fish:
                            if (!Actor.SkillManager.HasElement(SkillNames.Fishing)) {
                                Actor.SkillManager.AddElement(SkillNames.Fishing);
                            }
                            Actor.SkillManager.AddSkillPoints(SkillNames.Fishing, kAnalyzeFishFishingPoints);
                            break;
                        case AnalysisType.Mineral:
                            if (!Actor.SkillManager.HasElement(SkillNames.Collecting)) {
                                Actor.SkillManager.AddElement(SkillNames.Collecting);
                            }
                            Actor.SkillManager.AddSkillPoints(SkillNames.Collecting, kAnalyzeMineralCollectionPoints);
                            break;
                        case AnalysisType.Insect:
                            if (!Actor.SkillManager.HasElement(SkillNames.Collecting)) {
                                Actor.SkillManager.AddElement(SkillNames.Collecting);
                            }
                            Actor.SkillManager.AddSkillPoints(SkillNames.Collecting, kAnalyzeInsectCollectionPoints);
                            break;
                        }
                        EventTracker.SendEvent(EventTypeId.kAnalyzedObject, Actor, Target);
                    }
                    else {
                        AnimateSim("FailExit");
                    }
                }
                // Gets the rolled outcome even when no scanner could be made, in which case the
                // animation and rewards above were skipped.
                EndCommodityUpdates(success);
                StandardExit();
                // Routes to 0.5-1 of the target and, only if it is not in use, plays the pickup
                // and re-adds it; a refused add makes the result false even after a successful
                // analysis.
                if (putBackIntoInventory) {
                    bool NotInUse = Actor.RouteToObjectRadialRangeAndCheckInUse(Target, .5f, 1f);
                    if (NotInUse) {
                        Actor.PlaySoloAnimation("A_genericSwipe_pickUp_counter_x");
                        if (!Actor.Inventory.TryToAdd(Target)) {
                            success = false;
                        }
                    }
                }
                return success;
            }

            /// <summary>
            /// Releases the scanner and any effect still running, e.g. when event 102 did not
            /// arrive, and nulls the fields so a second call does nothing.
            /// </summary>
            public override void Cleanup() {
                if (mScannerObject != null) {
                    mScannerObject.Destroy();
                    mScannerObject = null;
                }
                if (mRingVfx != null) {
                    mRingVfx.Stop();
                    mRingVfx.Dispose();
                    mRingVfx = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Chooses the effect by mAnalysisType with a fallback for None, then parents it to the
            /// scanner's beam slot and starts it; the handler is registered only after a scanner
            /// exists.
            /// </summary>
            private void StartAnalysisVfx(StateMachineClient sender, IEvent evt) {
                switch (mAnalysisType) {
                case AnalysisType.Dna:
                    mRingVfx = VisualEffect.Create("ep9sciencescannerdna_main");
                    break;
                case AnalysisType.Insect:
                    mRingVfx = VisualEffect.Create("ep9sciencescannerdnainsect_main");
                    break;
                case AnalysisType.Mineral:
                    mRingVfx = VisualEffect.Create("ep9sciencescannerringsblue_main");
                    break;
                case AnalysisType.Plant:
                    mRingVfx = VisualEffect.Create("ep9ScienceScanner_main");
                    break;
                case AnalysisType.Fish:
                    mRingVfx = VisualEffect.Create("ep9sciencescannerdnafish");
                    break;
                default:
                    mRingVfx = VisualEffect.Create("ep9ScienceScannerRingsOrange_main");
                    break;
                }
                if (null != mRingVfx) {
                    mRingVfx.ParentTo(mScannerObject, Slot.BeamPosition);
                    mRingVfx.Start();
                }
            }

            /// <summary>
            /// Stops and disposes the effect and nulls the field so Cleanup does not release it
            /// twice.
            /// </summary>
            private void StopAnalysisVfx(StateMachineClient sender, IEvent evt) {
                if (null != mRingVfx) {
                    mRingVfx.Stop();
                    mRingVfx.Dispose();
                    mRingVfx = null;
                }
            }

            /// <summary>
            /// Checks in order: plantable ingredient or non-ingredient plant, insect jig,
            /// rock/gem/metal, fish bowl holding a fish, insect holder with a defined insect; the
            /// first match builds the subject and anything else returns null.
            /// </summary>
            private SampleSubject CreateSampleSubjectFromTarget() {
                PlantableComponent plantable = Target.Plantable;
                if (null != plantable) {
                    Ingredient ingredient = Target as Ingredient;
                    PlantableNonIngredient plant = Target as PlantableNonIngredient;
                    if (null != ingredient) {
                        // Ingredients keep whether they are a seed, their plant definition and
                        // their type name.
                        return new PlantSampleSubject(plantable.IsSeed, plantable.PlantDef, ingredient.IngredientTypeName);
                    }
                    else if (null != plant) {
                        // Non-ingredient plants are sampled by key; a plantable that is neither
                        // type falls through to the later checks.
                        return new PlantSampleSubject(plant.Key, plant.Plantable.PlantDef);
                    }
                }
                IInsectJig jig = Target as IInsectJig;
                if(null != jig) {
                    return new InsectSampleSubject(jig.InsectType);
                }
                RockGemMetalBase rgm = Target as RockGemMetalBase;
                IGem gem = Target as IGem;
                IMetal metal = Target as IMetal;
                bool metalSmelt = false;
                string typeName = string.Empty;
                // Gems record their cut name and metals whether they were smelted; other rocks
                // keep the empty name and false.
                if (null != rgm) {
                    if (null != gem) {
                        typeName = gem.CutName;
                    }
                    else if (null != metal) {
                        metalSmelt = metal.HasBeenSmelt;
                    }
                    return new MineralSampleSubject(rgm.Guid, metalSmelt, typeName);
                }
                Fish.IFishBowl fishBowl = Target as Fish.IFishBowl;
                // A bowl with no fish gives no subject from this check.
                if(null != fishBowl && null != fishBowl.FishInBowl) {
                    return new FishSampleSubject(fishBowl.FishInBowl.Type);
                }
                IHazInsect hazInsect = Target as IHazInsect;
                if (hazInsect != null && hazInsect.InsectType != InsectType.Undefined) {
                    return new InsectSampleSubject(hazInsect.InsectType);
                }
                return null;
            }

            /// <summary>
            /// Ordered checks where the first match wins, so a plantable target is Plant even if it
            /// also matches another kind. A bare Fish resolves to Fish, though Definition.Test
            /// refuses bare fish targets.
            /// </summary>
            private AnalysisType GetAnalysisType(GameObject target) {
                PlantableComponent plantable = target.Plantable;
                if (null != plantable) {
                    return AnalysisType.Plant;
                }
                Fish fish = target as Fish;
                if (fish != null) {
                    return AnalysisType.Fish;
                }
                Fish.IFishBowl fishBowl = target as Fish.IFishBowl;
                if (fishBowl != null) {
                    return AnalysisType.Fish;
                }
                IInsectJig jig = target as IInsectJig;
                if (jig != null) {
                    return AnalysisType.Insect;
                }
                IHazInsect hazInsect = target as IHazInsect;
                if (hazInsect != null) {
                    return AnalysisType.Insect;
                }
                RockGemMetalBase rockBase = target as RockGemMetalBase;
                if (rockBase != null) {
                    return AnalysisType.Mineral;
                }
                return AnalysisType.None;
            }

            /// <summary>
            /// Uses the type resolved for this instance.
            /// </summary>
            public bool CalculateSuccess(int skillLevel) {
                return CalculateSuccess(skillLevel, mAnalysisType);
            }

            /// <summary>
            /// skillLevel indexes the tables directly, so it is expected to be 0-10. Dna and None
            /// leave the rate at 0. Example: an insect at level 3 reads 30 from
            /// kSuccessRatesInsects and passes that to RandomChance.
            /// </summary>
            public static bool CalculateSuccess(int skillLevel, AnalysisType type) {
                float successRate = 0;
                switch (type) {
                case AnalysisType.Fish:
                    successRate = kSuccessRatesFish[skillLevel];
                    break;
                case AnalysisType.Insect:
                    successRate = kSuccessRatesInsects[skillLevel];
                    break;
                case AnalysisType.Mineral:
                    successRate = kSuccessRatesMinerals[skillLevel];
                    break;
                case AnalysisType.Plant:
                    successRate = kSuccessRatesPlants[skillLevel];
                    break;
                }
                return RandomUtil.RandomChance(successRate);
            } //CalculateSuccess

            private sealed class Definition : InteractionDefinition<Sim, GameObject, ScienceAnalyze> {
                /// <summary>
                /// Checks run in sequence and a target must pass every one that applies; with the
                /// tunables shown, plantables need level 4, insect jigs 3, rocks, gems and metals
                /// 2, fish bowls a fish and level 6, insect holders a defined insect and level 3,
                /// and bare fish are refused. A target matching none of these passes.
                /// </summary>
                protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    ScienceSkill skill = actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                    if (null == skill) {
                        return false;
                    }
                    int skillLevel = skill.SkillLevel;
                    PlantableComponent plantable = target.Plantable;
                    if (null != plantable && skillLevel < kMinLevelPlants) {
                        return false;
                    }
                    Fish fish = target as Fish;
                    if (fish != null) {
                        // At fish level the greyed-out tooltip points the player to a fish bowl;
                        // below it the test returns false with no tooltip.
                        if (skillLevel >= kMinLevelFish) {
                            greyedOutTooltipCallback = delegate { return ScienceSkill.LocalizeString("PutFishInBowlToAnalyze"); };
                        }
                        return false;
                    }
                    IInsectJig jig = target as IInsectJig;
                    if (null != jig && skillLevel < kMinLevelInsects) {
                        return false;
                    }
                    RockGemMetalBase rgm = target as RockGemMetalBase;
                    if (null != rgm && skillLevel < kMinLevelMinerals) {
                        return false;
                    }
                    Fish.IFishBowl fishBowl = target as Fish.IFishBowl;
                    if (fishBowl != null) {
                        if (fishBowl.FishInBowl == null) {
                            return false;
                        }
                        if (skillLevel < kMinLevelFish) {
                            return false;
                        }
                    }
                    IHazInsect hazInsect = target as IHazInsect;
                    if (hazInsect != null) {
                        if (hazInsect.InsectType == InsectType.Undefined) {
                            return false;
                        }
                        if (skillLevel < kMinLevelInsects) {
                            return false;
                        }
                    }
                    return true;
                }

                /// <summary>
                /// Builds the science skill icon key in the pack's resource group; the other
                /// GetTraitIcon methods in this document build the same key.
                /// </summary>
                public ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            } //Definition
        } //ScienceAnalyze

        /// <summary>
        /// Analysis on pond water: routes to the water, rolls with the fish table and, on success,
        /// records a fish sample of a random type rather than one read from the pond.
        /// </summary>
        public sealed class ScienceAnalyzePond : TerrainInteraction {
            public static readonly InteractionDefinition Singleton = new Definition();

            GameObject mScannerObject = null;   
            VisualEffect mRingVfx = null;

            protected override bool Run() {
                bool success = true;
                // Reuses the pond drinking route helper to reach a spot at the clicked point;
                // failing to route ends the run before entry.
                if(!Terrain.DrinkFromPondHelper.RouteToDrinkLocation(Hit.mPoint, Actor, Hit.mType, Hit.mId)) {
                    return false;
                }
                if (!success || Actor.HasExitReason()) {
                    return false;
                }
                ScienceSkill skill = Actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                int skillLevel = skill.SkillLevel;
                success = ScienceSkill.ScienceAnalyze.CalculateSuccess(skillLevel, AnalysisType.Fish); //pond allways gives fish

                StandardEntry();
                BeginCommodityUpdates();
                if (mScannerObject == null) {
                    mScannerObject = CreateScanner();
                }
                if (mScannerObject != null) {
                    EnterStateMachine("ScienceAnalyze", "Enter", "x");
                    mCurrentStateMachine.SetActor("device", mScannerObject);
                    AddPersistentScriptEventHandler(101, StartAnalysisVfx);
                    AddPersistentScriptEventHandler(102, StopAnalysisVfx);
                    if (success) {
                        AnimateSim("SuccessExit");
                        // The fish type comes from Fish.GetRandomFishType, not from the clicked
                        // pond.
                        FishSampleSubject sample = new FishSampleSubject(Fish.GetRandomFishType());
                        skill.AddAnalysis(AnalysisType.Fish, sample);
                        if (!Actor.SkillManager.HasElement(SkillNames.Fishing)) {
                            Actor.SkillManager.AddElement(SkillNames.Fishing);
                        }
                        // Uses the same Fishing points as a fish analysis in ScienceAnalyze,
                        // adding the Fishing skill first if needed.
                        Actor.SkillManager.AddSkillPoints(SkillNames.Fishing, ScienceAnalyze.AnalyzeFishFishingPoints);
                        EventTracker.SendEvent(EventTypeId.kAnalyzedObject, Actor, Target);
                    }
                    else {
                        AnimateSim("FailExit");
                    }
                }
                EndCommodityUpdates(success);
                StandardExit();
                return success;
            }

            /// <summary>
            /// Builds a medium thumbnail key from the hashed pond icon name.
            /// </summary>
            public override Sims3.SimIFace.ThumbnailKey GetIconKey() {
                ResourceKey key = new ResourceKey(ResourceUtils.HashString64("hud_interactions_object_pond"), 0x2F7D0004, 0x0);
                return new ThumbnailKey(key, ThumbnailSize.Medium);
            }

            /// <summary>
            /// Releases the scanner and any running effect, as in ScienceAnalyze.Cleanup.
            /// </summary>
            public override void Cleanup() {
                if (mScannerObject != null) {
                    mScannerObject.Destroy();
                    mScannerObject = null;
                }
                if (mRingVfx != null) {
                    mRingVfx.Stop();
                    mRingVfx.Dispose();
                    mRingVfx = null;
                }
                base.Cleanup();
            }

            /// <summary>
            /// Always the fish effect, and started only when both the effect and the scanner exist.
            /// </summary>
            private void StartAnalysisVfx(StateMachineClient sender, IEvent evt) {
                mRingVfx = VisualEffect.Create("ep9sciencescannerdnafish");
                if (null != mRingVfx && null != mScannerObject) { //fish vfx
                    mRingVfx.ParentTo(mScannerObject, Slot.BeamPosition);
                    mRingVfx.Start();
                }
            }

            private void StopAnalysisVfx(StateMachineClient sender, IEvent evt) {
                if (null != mRingVfx) {
                    mRingVfx.Stop();
                    mRingVfx.Dispose();
                    mRingVfx = null;
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, Terrain, ScienceAnalyzePond> {
                /// <summary>
                /// Only the science level gate is checked here; the hit-type filter lives in the
                /// other Test overload.
                /// </summary>
                protected override bool Test(Sim actor, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    ScienceSkill skill = actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                    if (null == skill) {
                        return false;
                    }
                    if(skill.SkillLevel < ScienceAnalyze.FishMinLevelReq) { //pond only gives fish
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Runs before the actor/target test: pond or fish-pond water hits continue to the
                /// base test, and any other hit returns Gen_BadTerrainType.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (parameters.Hit.mType == GameObjectHitType.PondWater || parameters.Hit.mType == GameObjectHitType.FishPondWater) { //water only
                        return base.Test(ref parameters, ref greyedOutTooltipCallback);
                    }
                    return InteractionTestResult.Gen_BadTerrainType;
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            } //Definition
        } //ScienceAnalyzePond

        /// <summary>
        /// Analyzes the harvestable slotted on a HarvestPlant rather than the plant itself, with
        /// the plant success table and Gardening points.
        /// </summary>
        public sealed class ScienceAnalyzePlant : Interaction<Sim, HarvestPlant> {
            public static readonly InteractionDefinition Singleton = new Definition();

            GameObject mScannerObject = null;
            VisualEffect mRingVfx = null;

            protected override bool Run() {
                // Starts false, so a run with no slotted object or a pending exit returns false
                // without entering the interaction.
                bool success = false;
                if (!Actor.RouteToPointRadius(Target.Position, ScienceAnalyze.AnalysisRange) || Target.InUse) {
                    return false;
                }
                // The object slotted on the plant is what gets sampled.
                IGameObject gameObject = Target.FindSlotted(typeof(IGameObject));
                if (!Actor.HasExitReason() && gameObject != null) {
                    ScienceSkill skill = Actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                    int skillLevel = skill.SkillLevel;
                    success = ScienceSkill.ScienceAnalyze.CalculateSuccess(skillLevel, AnalysisType.Plant);

                    StandardEntry();
                    BeginCommodityUpdates();
                    if (mScannerObject == null) {
                        mScannerObject = CreateScanner();
                    }
                    if (mScannerObject != null) {
                        EnterStateMachine("ScienceAnalyze", "Enter", "x");
                        mCurrentStateMachine.SetActor("device", mScannerObject);
                        AddPersistentScriptEventHandler(101, StartAnalysisVfx);
                        AddPersistentScriptEventHandler(102, StopAnalysisVfx);
                        if (success) {
                            AnimateSim("SuccessExit");
                            PlantSampleSubject results = null;
                            PlantableComponent plantable = gameObject.Plantable;
                            if (null != plantable) {
                                Ingredient ingredient = gameObject as Ingredient;
                                PlantableNonIngredient plant = gameObject as PlantableNonIngredient;
                                if (null != ingredient) {
                                    results = new PlantSampleSubject(plantable.IsSeed, plantable.PlantDef, ingredient.IngredientTypeName);
                                }
                                else if (null != plant) {
                                    results = new PlantSampleSubject(plant.Key, plant.Plantable.PlantDef);
                                }
                            }
                            // When the slotted object yields no plant subject, the success clip
                            // has already played but nothing is recorded and no points or event
                            // are given, while the method still returns true.
                            if (null != results) {
                                skill.AddAnalysis(AnalysisType.Plant, results);
                                if (!Actor.SkillManager.HasElement(SkillNames.Gardening)) {
                                    Actor.SkillManager.AddElement(SkillNames.Gardening);
                                }
                                Actor.SkillManager.AddSkillPoints(SkillNames.Gardening, ScienceAnalyze.AnalyzePlantGardeningPoints);
                                // The event carries the slotted harvestable as its target, not the
                                // plant.
                                EventTracker.SendEvent(EventTypeId.kAnalyzedObject, Actor, gameObject);
                            }
                        }
                        else {
                            AnimateSim("FailExit");
                        }
                    }
                    EndCommodityUpdates(success);
                    StandardExit();
                }
                return success;
            }

            public override void Cleanup() {
                if (mScannerObject != null) {
                    mScannerObject.Destroy();
                    mScannerObject = null;
                }
                if (mRingVfx != null) {
                    mRingVfx.Stop();
                    mRingVfx.Dispose();
                    mRingVfx = null;
                }
                base.Cleanup();
            }

            private void StartAnalysisVfx(StateMachineClient sender, IEvent evt) {
                mRingVfx = VisualEffect.Create("ep9ScienceScanner_main");
                if (null != mRingVfx && null != mScannerObject) {
                    mRingVfx.ParentTo(mScannerObject, Slot.BeamPosition);
                    mRingVfx.Start();
                }
            }

            private void StopAnalysisVfx(StateMachineClient sender, IEvent evt) {
                if (null != mRingVfx) {
                    mRingVfx.Stop();
                    mRingVfx.Dispose();
                    mRingVfx = null;
                }
            }

            private sealed class Definition : InteractionDefinition<Sim, HarvestPlant, ScienceAnalyzePlant> {
                /// <summary>
                /// Needs the science skill at PlantMinLevelReq or above and a plant that passes
                /// HarvestPlant.HarvestTest; failing the harvest test shows the
                /// NoHarvestableToAnalyze tooltip.
                /// </summary>
                protected override bool Test(Sim actor, HarvestPlant target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    ScienceSkill skill = actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                    if (null == skill) {
                        return false;
                    }
                    if(skill.SkillLevel < ScienceAnalyze.PlantMinLevelReq) {
                        return false;
                    }
                    if(!HarvestPlant.HarvestTest(target, actor)) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(ScienceSkill.LocalizeString("NoHarvestableToAnalyze"));
                        return false;
                    }
                    return true;
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            } //Definition
        } //ScienceAnalyzePlant

        /// <summary>
        /// Only a social definition here: its test checks both sims' postures and visibility, that
        /// no greeting is needed and they are not strangers, and lets the target's current
        /// interaction veto; no science level is checked.
        /// </summary>
        public sealed class AskForInkBlotTest : SocialInteractionA {
            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : SocialInteractionA.Definition {
                public Definition() : base("Ink Blot Test", new string[0], null, false) {}

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters) {
                    AskForInkBlotTest instance = new AskForInkBlotTest();
                    instance.Init(ref parameters);
                    return instance;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (!a.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if (!target.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if(!a.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if(!target.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if (a.NeedsToBeGreeted(target)) {
                        return false;
                    }
                    if (Relationship.AreStrangers(a, target)) {
                        return false;
                    }
                    IPreventSocialization entity = target.CurrentInteraction as IPreventSocialization;
                    if (entity != null && !entity.SocializationAllowed(a, target)) {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Menu path is Special, then the Science label with an ellipsis, so the option
                /// sits under a Science submenu.
                /// </summary>
                public override string[] GetPath(bool isFemale) {
                    string label = Localization.LocalizeString("Gameplay/Excel/Skills/SkillList:Science") + Localization.Ellipsis;
                    string back = Localization.LocalizeString("Gameplay/Socializing:Special");
                    return new string[] { back, label};
                }

                /// <summary>
                /// Adds one new Definition paired with the target sim.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results) {
                    results.Add(new InteractionObjectPair(new Definition(), iop.Target));
                }

                public override ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            } //Definition
        } //AskForInkBlotTest

        /// <summary>
        /// Looped social where the actor shows ink blot cards to the target; each card may reveal
        /// one piece of information about the target, and a completed run grants science and
        /// charisma points and the ForScience buff to both sims.
        /// </summary>
        public sealed class InkBlotTest : SocialInteractionA {
            public enum InformationType
            {
                Traits,
                Relationships,
                Career,
                Sign
            }

            [TunableAttribute, TunableComment("Range:  integer  Description:  Science Skill level required to perform Ink Blot Test.")]
            public static int kLevelReqForInkBlotTest = 1;
            [Tunable, TunableComment("Range:  float  Description:  The number of cards that will be shown.")]
            public static float kCardCount = 8;
            [Tunable]
            [TunableComment("Range:  0 - 1  Description:  This is the chance (for each card shown) that the actor will uncover information about the target")]
            static float kInformationLearnedChance = .0625f;

            [TunableComment("Description:  The number of science skill points that the actor will gain at the end of the interaction.")]
            [Tunable]
            static int kScienceSkillGain = 600;
            [Tunable]
            [TunableComment("Description:  The number of charisma skill points that the actor will gain at the end of the interaction")]
            static int kCharismaSkillGain = 250;

            [Tunable]
            [TunableComment("Range:  0-1  Description:  This is the amount that will be added to kInformationLearnedChance for each level that the sim has in the Science skill")]
            static float kInfoLearnedChancePerLevel = .0125f;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Card events counted in this run; mCard is the card prop and mInfoLearned is the
            /// actor's knowledge record about the target, changed as information is revealed.
            /// </summary>
            int mLoopCount;
            InkBlotCard mCard;
            InformationLearnedAboutSim mInfoLearned;

            protected override bool Run() {
                // Creates the card prop first; if it cannot be made the run returns false before
                // any social setup.
                mCard = GlobalFunctions.CreateObjectOutOfWorld("accessoryInkBlotTest", ProductVersion.EP9, "Sims3.Gameplay.Skills.InkBlotCard", null) as InkBlotCard;
                if (mCard == null) {
                    return false;
                }
                Relationship rel = Relationship.Get(Actor, Target, true);
                // The knowledge record comes from the actor-target relationship, so what is
                // learned is kept on that relationship.
                mInfoLearned = rel.InformationAbout(Target);
                bool success = false;
                // Look-ats are off during the test and turned back on after the loop and again in
                // Cleanup.
                Actor.LookAtManager.DisableLookAts();
                // The target runs the PerformInkBlotTest side; if the social cannot begin, success
                // stays false and no rewards follow.
                if (BeginSocialInteraction(new SocialInteractionB.Definition("PerformInkBlotTest", Localization.LocalizeString(Target.IsFemale, "Gameplay/Excel/Socializing/Action:BeInkBlotTested"), false), true, 1.5f, false)) {
                    Actor.EnterSocializingPosture(Target);
                    Actor.SocialComponent.UpdateUI = false;
                    Target.SocialComponent.UpdateUI = false;
                    Actor.SocialComponent.StartSocializingWith(Target);
                    InitiateSocialUI(Actor, Target);
                    AcquireStateMachine("InkBlotTest");
                    // Event 101 fires once per card shown in the Loop state; LoopDel ends the loop
                    // once enough cards have been shown.
                    AddPersistentScriptEventHandler(101, OnShowCardLooped);
                    SetActor("x", Actor);
                    SetActor("y", Target);
                    SetActor("inkblot", mCard);
                    EnterState("x", "Enter");
                    EnterState("y", "Enter");
                    StartSocial("Ink Blot Test");
                    AnimateJoinSims("Loop");
                    // DoLoop ends when LoopDel adds ExitReason.Finished; its result decides the
                    // rewards.
                    success = DoLoop(ExitReason.Default, LoopDel, mCurrentStateMachine);
                    PostLoop();
                    AnimateJoinSims("Exit");
                }
                Actor.LookAtManager.EnableLookAts();
                // Waits for both sims to finish syncing before rewards are handed out.
                WaitForSyncComplete();
                if (success) {
                    // Without a science skill the event, sim-tested count and science points are
                    // skipped, but charisma points and buffs are still given.
                    ScienceSkill skill = Actor.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
                    if (null != skill) {
                        EventTracker.SendEvent(EventTypeId.kPerformedInkBlotTest, Actor);
                        skill.AddSimTested();
                        skill.AddPoints(kScienceSkillGain);
                    }
                    if (!Actor.SkillManager.HasElement(SkillNames.Charisma)) {
                        Actor.SkillManager.AddElement(SkillNames.Charisma);
                    }
                    Actor.SkillManager.AddSkillPoints(SkillNames.Charisma, kCharismaSkillGain);
                    Actor.BuffManager.AddElement(BuffNames.ForScience, Origin.FromInkBlotTest);
                    Target.BuffManager.AddElement(BuffNames.ForScience, Origin.FromInkBlotTest);
                }

                return success;
            }

            /// <summary>
            /// Per card: randomize the card picture, count it, clear the target's balloon, then
            /// roll for information.
            /// </summary>
            public void OnShowCardLooped(StateMachineClient sender, IEvent evt) {
                mCard.RandomizeState();
                mLoopCount++;
                Target.ThoughtBalloonManager.KillBalloon(Target.ThoughtBalloonManager.CurrentBalloon);
                ThoughtBalloonManager.BalloonData infoBalloon = null;
                // Reads the actor's science element directly, so the actor is expected to have the
                // skill while the test runs.
                if (RandomUtil.RandomChance01(kInformationLearnedChance +
                    (kInfoLearnedChancePerLevel * Actor.SkillManager.GetElement(SkillNames.Science).SkillLevel))) {
                    // Picks one of the four InformationType names at random and parses it back, so
                    // each lucky card rolls one category; if that category is already known or
                    // unavailable (no occupation, no partner, no traits left) nothing is learned
                    // from that card.
                    string infoName = RandomUtil.GetRandomStringFromList(System.Enum.GetNames(typeof(InformationType)));
                    InformationType infoType = (InformationType)System.Enum.Parse(typeof(InformationType), infoName);
                    switch (infoType) {
                    case InformationType.Career:
                        if (null != Target.CareerManager.Occupation) {
                            if (!mInfoLearned.CareerKnown) {
                                mInfoLearned.CareerKnown = true;
                                infoBalloon = new ThoughtBalloonManager.BalloonData(Conversation.GetSpeechBalloonIconForCareer(Target));
                            }
                        }
                        break;
                    case InformationType.Relationships:
                        if (mInfoLearned.PartnerKnown == false) {
                            if (null != Target.Partner) {
                                mInfoLearned.PartnerKnown = true;
                                infoBalloon = new ThoughtBalloonManager.BalloonData(Target.Partner.GetThumbnailKey(ThumbnailSize.Small, 0));
                            }
                        }
                        break;
                    case InformationType.Traits:
                        // Traits are learned one per card while CanSimLearnAnyMoreTraits allows
                        // it, and the balloon shows that trait's icon.
                        if (mInfoLearned.CanSimLearnAnyMoreTraits(Actor, Target)) {
                            Trait newTrait = mInfoLearned.LearnOneTrait(Actor, Target);
                            infoBalloon = new ThoughtBalloonManager.BalloonData(newTrait.ThumbnailIcon);
                        }
                        break;
                    case InformationType.Sign:
                        if (mInfoLearned.SignKnown == false) {
                            mInfoLearned.SignKnown = true;
                            // The balloon key is "sign_" followed by the zodiac enum name.
                            infoBalloon = new ThoughtBalloonManager.BalloonData("sign_" + Target.SimDescription.Zodiac.ToString());
                        }
                        break;
                    }
                }
                // With nothing learned, a random balloon for the target is shown instead.
                if (infoBalloon == null) {
                    infoBalloon = ThoughtBalloonManager.GetRandomBalloon(Target);
                }
                // The balloon is shown only in high-detail simulation; the learned information
                // stays in mInfoLearned either way.
                if (Target.Autonomy.IsRunningHighLODSimulation) {
                    infoBalloon.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
                    infoBalloon.mCoolDown = ThoughtBalloonCooldown.Medium;
                    Target.ThoughtBalloonManager.ShowBalloon(infoBalloon);
                }
            } //OnShowCardLooped

            /// <summary>
            /// Polled by DoLoop; adds Finished once mLoopCount reaches kCardCount.
            /// </summary>
            public void LoopDel(StateMachineClient smc, InteractionInstance.LoopData loopData) {
                if (mLoopCount >= kCardCount) {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            } //LoopDel

            /// <summary>
            /// Clears sync data, restores look-ats only if the actor still exists, and destroys the
            /// card prop created in Run.
            /// </summary>
            public override void Cleanup() {
                Actor.ClearSynchronizationData();
                if (!Actor.HasBeenDestroyed) {
                    Actor.LookAtManager.EnableLookAts();
                }
                if (mCard != null) {
                    mCard.Destroy();
                }
                base.Cleanup();
            }

            public ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
            }

            private sealed class Definition : SocialInteractionA.Definition {
                public Definition() : base("Ink Blot Test", new string[0], null, false) { }

                /// <summary>
                /// Creates an InkBlotTest instance; this definition has no Test override, so
                /// availability comes from the base definition.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters) {
                    InkBlotTest tInteraction = new InkBlotTest();
                    tInteraction.Init(ref parameters);
                    return tInteraction;
                }

                public override ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            }
        } //InkBlotTest

        public sealed class PostulateTheory : SocialInteractionA {
            public static readonly InteractionDefinition Singleton = new Definition();

            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Science skill rewarded for the Insulting response")]
            public static int kInsultingScienceSkillPoints = 80;
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Science skill rewarded for the Friendly response")]
            public static int kFriendlyScienceSkillPoints = 140;
            [TunableComment("Range:  0 - 100  Description:  Nerd Influence rewarded for the Friendly response")]
            [Tunable]
            public static int kFriendlyNerdInfluencePoints = 50;
            /// <summary>
            /// Empty until CreateSpeechBalloon runs; BalloonKey exposes the captured icon
            /// afterwards.
            /// </summary>
            String mBalloonKey = string.Empty;

            public string BalloonKey {
                get {
                    return mBalloonKey;
                }
            }

            /// <summary>
            /// Builds the balloon through the base class, records its icon and returns it
            /// unchanged.
            /// </summary>
            protected override ThoughtBalloonManager.BalloonData CreateSpeechBalloon(string actionKey, Sim actor, Sim target, ActiveTopic topic) {
                ThoughtBalloonManager.BalloonData data = base.CreateSpeechBalloon(actionKey, actor, target, topic);
                mBalloonKey = data.Icon;
                return data;
            }

            private sealed class Definition : SocialInteractionA.Definition {
                public Definition() : base("Postulate Theory", new string[0], null, false) { }

                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters) {
                    PostulateTheory tInteraction = new PostulateTheory();
                    tInteraction.Init(ref parameters);
                    return tInteraction;
                }

                /// <summary>
                /// Refuses self-targeting, blocked postures, sims needing a greeting, strangers,
                /// hidden socials, a target the current interaction keeps from socializing, and the
                /// Grim Reaper, who gets the NoDeathDna tooltip.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a == target) {
                        return false;
                    }
                    if (!a.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if (!target.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if (a.NeedsToBeGreeted(target)) {
                        return false;
                    }
                    if (Relationship.AreStrangers(a, target)) {
                        return false;
                    }
                    if (!a.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if (!target.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if(null != target.Service && target.Service.ServiceType == ServiceType.GrimReaper) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SocialInteractionA.LocalizeString(a.IsFemale, "NoDeathDna"));
                        return false;
                    }
                    IPreventSocialization entity = target.CurrentInteraction as IPreventSocialization;
                    if (entity != null  && !entity.SocializationAllowed(a, target)) {
                        return false;
                    }
                    return true;
                }

                public override string[] GetPath(bool isFemale) {
                    string label = Localization.LocalizeString("Gameplay/Excel/Skills/SkillList:Science") + Localization.Ellipsis;
                    string back = Localization.LocalizeString("Gameplay/Socializing:Special");
                    return new string[] { back, label};
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results) {
                    results.Add(new InteractionObjectPair(new Definition(), iop.Target));
                }

                public override ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            } //Definition
        } //PostulateTheory

        /// <summary>
        /// Holds the stimulus response tunables behind read-only properties and a social definition
        /// gated on science level.
        /// </summary>
        public sealed class StimulusResponseTest : SocialInteractionA {
            [Tunable]
            [TunableComment("Range:  0 - 10  Description:  This is the skill level requirement that needs to be met in order to do a stimulus response test ")]
            static int kLevelReqForStimulusResponseTest = 7;
            [Tunable, TunableComment("Range:  0-1  Description:  This number is multiplied by the target's Logic/Athletic skill level and used as a weight for which response will occur.")]
            static float kRelevantSkillWeightFactor = .25f;

            [TunableComment("Range:  0 - 100  Description:  Number of points to add for the Athletic skill if the sim catches the object")]
            [Tunable]
            static int kSkillPointsAthletic = 10;
            [Tunable]
            [TunableComment("Range:  0 - 100  Description:  Number of points to add for the Logic skill if the sim flinches")]
            static int kSkillPointsLogic = 10;
            [TunableComment("Range:  0 - 100  Description:  Number of points to add for the science skill on the actor")]
            [Tunable]
            static int kSkillPointsScience = 10;

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Read by Definition.Test through the field; the default is 7.
            /// </summary>
            public static int LevelReqForStimulusResponseTest {
                get { 
                    return kLevelReqForStimulusResponseTest; 
                }
            }

            public static float RelevantSkillWeightFactor {
                get { 
                    return kRelevantSkillWeightFactor; 
                }
            }

            public static int SkillPointsAthletic {
                get { 
                    return kSkillPointsAthletic; 
                }
            }

            public static int SkillPointsLogic {
                get { 
                    return kSkillPointsLogic; 
                }
            }

            public static int SkillPointsScience { 
                get {
                    return kSkillPointsScience; 
                }
            } 

            private sealed class Definition : SocialInteractionA.Definition {
                public Definition() : base("Stimulus Response Test", new string[0], null, false) { }

                /// <summary>
                /// Refuses self-targeting and actors without the science skill at
                /// kLevelReqForStimulusResponseTest, then applies the usual posture, visibility,
                /// greeting, stranger and socialization checks.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a == target) {
                        return false;
                    }
                    // The element is cast to ScienceSkill before the null and level checks.
                    ScienceSkill skill = (ScienceSkill)a.SkillManager.GetElement(SkillNames.Science);
                    if (null == skill || skill.SkillLevel < kLevelReqForStimulusResponseTest) {
                        return false;
                    }
                    if (!a.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if (!target.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if (!a.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if (!target.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if (a.NeedsToBeGreeted(target)) {
                        return false;
                    }
                    if (Relationship.AreStrangers(a, target)) {
                        return false;
                    }
                    IPreventSocialization entity = target.CurrentInteraction as IPreventSocialization;
                    if (entity != null && !entity.SocializationAllowed(a, target)) {
                        return false;
                    }
                    return true;
                }

                public override string[] GetPath(bool isFemale) {
                    string label = Localization.LocalizeString("Gameplay/Excel/Skills/SkillList:Science") + Localization.Ellipsis;
                    string back = Localization.LocalizeString("Gameplay/Socializing:Special");
                    return new string[] { back, label};
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results) {
                    results.Add(new InteractionObjectPair(new Definition(), iop.Target));
                }

                public override ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            } //Definition
        } //StimulusResponseTest

        /// <summary>
        /// Social definition gated on science level; LevelReqForDnaSample is also read by
        /// SkillLeveledUp, which grants two DNA samples on reaching that level.
        /// </summary>
        public sealed class TakeDnaSample : SocialInteractionA {
            [Tunable, TunableComment("Range:  integer  Description:  Science Skill level required to perform Ink Blot Test.")]
            static int kLevelReqForDnaSample = 8;
            [Tunable]
            [TunableComment("Range:  0 - 1  Description:  The base chance of success for this interaction (not considering skill level).")]
            static float kTestSuccessRate = .45f;
            [TunableComment("Range:  0 - 1  Description:  This value is added to kTestSuccessRate for each level of the science skill that the sim has. ")]
            [Tunable]
            static float kSuccessRateSkillBonusPerLevel = .05f;
            [Tunable, TunableComment("Description:  The number of skill points to add to the Science skill for the sim who successfully analyzed another sim")]
            static int kScienceSkillPointsOnSuccess = 500;

            public static readonly InteractionDefinition Singleton = new Definition();

            public static int LevelReqForDnaSample {
                get { 
                    return kLevelReqForDnaSample; 
                }
            }

            public static float TestSuccessRate { 
                get { 
                    return kTestSuccessRate; 
                }
            }

            public static float SuccessRateSkillBonusPerLevel {
                get { 
                    return kSuccessRateSkillBonusPerLevel; 
                }
            }

            public static int ScienceSkillPointsOnSuccess { 
                get { 
                    return kScienceSkillPointsOnSuccess; 
                }
            }

            private sealed class Definition : SocialInteractionA.Definition {
                public Definition() : base("Ask for DNA Sample", new string[0], null, false) { }

                /// <summary>
                /// Refuses self-targeting and actors below kLevelReqForDnaSample (8 by default),
                /// then applies the posture, greeting, stranger and visibility checks and blocks
                /// the Grim Reaper with the NoDeathDna tooltip before the socialization veto.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    if (a == target) {
                        return false;
                    }
                    ScienceSkill skill = (ScienceSkill)a.SkillManager.GetElement(SkillNames.Science);
                    if (null == skill || skill.SkillLevel < kLevelReqForDnaSample) {
                        return false;
                    }
                    if (!a.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if (!target.Posture.AllowsNormalSocials()) {
                        return false;
                    }
                    if (a.NeedsToBeGreeted(target)) {
                        return false;
                    }
                    if (Relationship.AreStrangers(a, target)) {
                        return false;
                    }
                    if (!a.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if (!target.SimDescription.ShowSocialsOnSim) {
                        return false;
                    }
                    if(null != target.Service && target.Service.ServiceType == ServiceType.GrimReaper) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(SocialInteractionA.LocalizeString(a.IsFemale, "NoDeathDna"));
                        return false;
                    }
                    IPreventSocialization entity = target.CurrentInteraction as IPreventSocialization;
                    if (entity != null && !entity.SocializationAllowed(a, target)) {
                        return false;
                    }
                    return true;
                }

                public override string[] GetPath(bool isFemale) {
                    string label = Localization.LocalizeString("Gameplay/Excel/Skills/SkillList:Science") + Localization.Ellipsis;
                    string back = Localization.LocalizeString("Gameplay/Socializing:Special");
                    return new string[] { back, label};
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results) {
                    results.Add(new InteractionObjectPair(new Definition(), iop.Target));
                }

                public override ResourceKey GetTraitIcon(Sim actor, GameObject target) {
                    return ResourceKey.CreatePNGKey("w_science_skill", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
                }
            } //Definition
        } //TakeDnaSample
    } //ScienceSkill
} //Sims3.Gameplay.Skills
