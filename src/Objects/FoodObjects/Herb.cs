/*
 * Applies the effects of eating, drinking or inhaling herbs. Each herb kind maps by ingredient key
 * to a HerbMapData entry built once in the static constructor. A HerbData is filled either from
 * that map (key plus quality) or from a live Herb object. ApplyHerbEffects consumes a HerbData: it
 * clears the other herb buffs, keeps or rolls herb nausea, otherwise adds the herb's buff for a
 * time set by ingestion type and quality, then runs the herb's callback. Inventory helpers pick,
 * count and list herbs. With EP9 installed, each herb also gains a science experiment that raises,
 * lowers, destroys or replaces it.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using ObjectPicker = Sims3.UI.ObjectPicker;
namespace Sims3.Gameplay.Objects.FoodObjects
{
    /// <summary>
    /// Base for herb ingredients. Subclasses override NauseaChanceMultiplier and, where needed,
    /// HerbBuff, CanCureNausea and BuffDurationMultiplier, which HerbData copies when built from an
    /// object.
    /// </summary>
    public abstract class Herb : Ingredient, ICustomCarryable, ICarryableHasProductVersion
    {
        /// <summary>
        /// Per-herb hook run at the end of ApplyHerbEffects, after the nausea or buff step, whether
        /// or not nausea was rolled.
        /// </summary>
        public delegate void ApplyCustomHerbEffects(Sim actor, IngestionType ingestType, HerbData herbData);

        /// <summary>
        /// Indexed by (int)IngestionType, so its four entries must stay in the enum's order. Values
        /// are hours, which CalculateBuffTimeout turns into minutes.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Floats.  Description: Hours a Herb's buff will last based upon ingestion method. (Raw, With Food, Drink, Inhale)")]
        private static float[] kBuffLength = { 8f, 5f, 3f, 2f };

        /// <summary>
        /// Indexed by QualityHelper.GetQualityIndex, like kHerbNauseaQualityMultiplier, so both
        /// need an entry for every index that call can return.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Floats.  Description: Quality-based effect duration multiplier (Horrid-Putrid-Foul-Bad-Neutral-Nice-Very Nice-Great-Excellent-Outstanding-Perfect).")]
        private static float[] kBuffLengthQualityMultiplier = { .3f, .5f, .7f, .9f, 1f, 1.1f, 1.3f, 1.5f, 1.7f, 2f, 2.5f };

        /// <summary>
        /// Base of the nausea roll. The final chance is this times the herb's multiplier, times the
        /// quality multiplier, and for EatRaw only, times kEatRawMultiplier.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Float.  Description: Base chance that taking a Herb will give you the Herb Nausea moodlet.")]
        private static float kHerbNauseaChance = 20f;

        [Tunable]
        [TunableComment("Range: Float.  Description: Multiplier applied to the Nausea chance when eating an Herb raw.")]
        private static float kEatRawMultiplier = 2.5f;

        /// <summary>
        /// Runs opposite to the duration table: lower quality raises the nausea chance and higher
        /// quality lowers it.
        /// </summary>
        [Tunable]
        [TunableComment("Range: Floats.  Description: Quality-based Nausea chance multiplier (Horrid-Putrid-Foul-Bad-Neutral-Nice-Very Nice-Great-Excellent-Outstanding-Perfect).")]
        private static float[] kHerbNauseaQualityMultiplier = { 4f, 3.5f, 3f, 2f, 1f, .9f, .8f, .7f, .6f, .5f, .3f };

        /// <summary>
        /// ApplyHerbEffects strips every buff in this list before adding a new one, so after an
        /// application only the new herb's buff from this list remains.
        /// </summary>
        protected static BuffNames[] sHerbBuffs = { BuffNames.HerbGinseng, BuffNames.HerbCinnamon, BuffNames.HerbBasil, BuffNames.HerbLavender,
                                                     BuffNames.HerbPeppermint, BuffNames.HerbWonderpetal, BuffNames.HerbChamomile, 
                                                     BuffNames.HerbBumbleleaf, BuffNames.HerbGreenleaf, BuffNames.HerbLicorice, BuffNames.HerbBuzzberry
        };

        /// <summary>
        /// Indexed by (int)IngestionType like kBuffLength. The chosen origin tags both the herb
        /// buff and herb nausea.
        /// </summary>
        protected static Origin[] sHerbBuffOrigins = { Origin.FromHerb, Origin.FromHerbEnhancedFood, Origin.FromHerbEnhancedDrink, Origin.FromHerbEnhancedFire };

        /// <summary>
        /// The integer values 0 to 3 index kBuffLength and sHerbBuffOrigins, so adding a member
        /// needs an entry in both arrays.
        /// </summary>
        public enum IngestionType
        {
            EatRaw,
            EatWithFood,
            Drink,
            Inhale,
        }

        /// <summary>
        /// Per-use snapshot of a herb's effect settings, passed by value into ApplyHerbEffects.
        /// mInitialized decides whether that call does anything.
        /// </summary>
        public struct HerbData
        {
            internal string mKey;
            internal BuffNames mBuff;
            internal Quality mHerbQuality;
            internal float mNauseaChanceMultiplier;
            internal float mBuffDurationMultiplier;
            internal bool mCanCureNausea;
            internal ApplyCustomHerbEffects mCallback;
            internal bool mInitialized;

            public HerbData(string key, Quality quality)
                : this()
            {
                Initialize(key, quality);
            }

            public HerbData(Herb herbObject)
                : this()
            {
                Initialize(herbObject);
            }

            /// <summary>
            /// The indexer throws KeyNotFoundException for a key missing from
            /// sIngredientToHerbDataMap; the string overload of ApplyHerbEffects checks ContainsKey
            /// first. The multipliers come from the map, so they are the values read when the
            /// static constructor ran.
            /// </summary>
            public void Initialize(string key, Quality quality)
            {
                HerbMapData originalData = sIngredientToHerbDataMap[key];
                mKey = key;
                mBuff = originalData.mBuff;
                mHerbQuality = quality;
                mNauseaChanceMultiplier = originalData.mNauseaChanceMultiplier;
                mBuffDurationMultiplier = originalData.mBuffDurationMultiplier;
                mCanCureNausea = originalData.mCanCureNausea;
                mCallback = originalData.mHerbCB;
                mInitialized = true;
            }

            /// <summary>
            /// Reads the object's virtual properties at call time, but the callback still comes
            /// from the map, so IngredientKey must be a map key or the lookup throws.
            /// </summary>
            public void Initialize(Herb herbObject)
            {
                mKey = herbObject.IngredientKey;
                mBuff = herbObject.HerbBuff;
                mHerbQuality = herbObject.GetQuality();
                mNauseaChanceMultiplier = herbObject.NauseaChanceMultiplier;
                mBuffDurationMultiplier = herbObject.BuffDurationMultiplier;
                mCanCureNausea = herbObject.CanCureNausea;
                mCallback = sIngredientToHerbDataMap[herbObject.IngredientKey].mHerbCB;
                mInitialized = true;
            }

            /// <summary>
            /// Clears only the buff and the flag. The other fields keep their old values, but
            /// ApplyHerbEffects ignores uninitialized data.
            /// </summary>
            public void Reset()
            {
                mBuff = BuffNames.Undefined;
                mInitialized = false;
            }

            public BuffNames BuffName
            {
                get { return mBuff; }
            }

            public bool Initialized
            {
                get { return mInitialized; }
            }

        }

        /// <summary>
        /// Static per-kind entry in sIngredientToHerbDataMap. The two shorter constructors default
        /// the duration multiplier to 1, and the two-argument one also sets no nausea cure and no
        /// callback.
        /// </summary>
        public struct HerbMapData
        {
            public BuffNames mBuff;
            public float mNauseaChanceMultiplier;
            public float mBuffDurationMultiplier;
            public bool mCanCureNausea;
            public ApplyCustomHerbEffects mHerbCB;

            public HerbMapData(BuffNames buff, float nauseaChanceMultiplier)
            {
                mBuff = buff;
                mNauseaChanceMultiplier = nauseaChanceMultiplier;
                mBuffDurationMultiplier = 1f;
                mCanCureNausea = false;
                mHerbCB = null;
            }

            public HerbMapData(BuffNames buff, float nauseaChanceMultiplier, bool canCureNausea, ApplyCustomHerbEffects herbCB)
            {
                mBuff = buff;
                mNauseaChanceMultiplier = nauseaChanceMultiplier;
                mBuffDurationMultiplier = 1f;
                mCanCureNausea = canCureNausea;
                mHerbCB = herbCB;
            }

            public HerbMapData(BuffNames buff, float nauseaChanceMultiplier, float buffDurationMultiplier, bool canCureNausea, ApplyCustomHerbEffects herbCB)
            {
                mBuff = buff;
                mNauseaChanceMultiplier = nauseaChanceMultiplier;
                mBuffDurationMultiplier = buffDurationMultiplier;
                mCanCureNausea = canCureNausea;
                mHerbCB = herbCB;
            }
        }

        /// <summary>
        /// Keyed by ingredient key. The keys also feed the VFX names and the random picks in
        /// AddRandomHerb.
        /// </summary>
        public static Dictionary<string, HerbMapData> sIngredientToHerbDataMap = new Dictionary<string, HerbMapData>();

        /// <summary>
        /// Reads each subclass's static getters here, so entries hold the tunable values of that
        /// moment, and Add throws on a duplicate key. SweetGrass is the only entry that cures
        /// nausea and has a callback. Ginseng is the only entry with its own duration multiplier.
        /// </summary>
        static Herb()
        {
            sIngredientToHerbDataMap.Add("Ginseng", new HerbMapData(Ginseng.sHerbBuff, Ginseng.sNauseaMultiplier, Ginseng.sBuffMultiplier, false, null));
            sIngredientToHerbDataMap.Add("SweetGrass", new HerbMapData(SweetGrass.sHerbBuff, SweetGrass.sNauseaMultiplier, true, new ApplyCustomHerbEffects(SweetGrass.ApplySweetGrassEffects)));
            sIngredientToHerbDataMap.Add("Cinnamon", new HerbMapData(Cinnamon.sHerbBuff, Cinnamon.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Basil", new HerbMapData(Basil.sHerbBuff, Basil.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Lavender", new HerbMapData(Lavender.sHerbBuff, Lavender.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Peppermint", new HerbMapData(Peppermint.sHerbBuff, Peppermint.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Wonderpetal", new HerbMapData(Wonderpetal.sHerbBuff, Wonderpetal.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Chamomile", new HerbMapData(Chamomile.sHerbBuff, Chamomile.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Bumbleleaf", new HerbMapData(Bumbleleaf.sHerbBuff, Bumbleleaf.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Greenleaf", new HerbMapData(Greenleaf.sHerbBuff, Greenleaf.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Licorice", new HerbMapData(Licorice.sHerbBuff, Licorice.sNauseaMultiplier));
            sIngredientToHerbDataMap.Add("Buzzberry", new HerbMapData(Buzzberry.sHerbBuff, Buzzberry.sNauseaMultiplier));
        }

        /// <summary>
        /// When HerbData is built from an object, this feeds its nausea multiplier. The map entry
        /// instead uses the subclass's static getter.
        /// </summary>
        protected abstract float NauseaChanceMultiplier
        {
            get;
        }

        public override void OnCreation()
        {
            base.OnCreation();
        }

        /// <summary>
        /// Undefined means ApplyHerbEffects adds no herb buff.
        /// </summary>
        protected virtual BuffNames HerbBuff
        {
            get
            {
                return BuffNames.Undefined;
            }
        }

        /// <summary>
        /// Only a herb whose HerbData carries true skips the keep-existing-nausea shortcut in
        /// ApplyHerbEffects.
        /// </summary>
        protected virtual bool CanCureNausea
        {
            get
            {
                return false;
            }
        }

        protected virtual float BuffDurationMultiplier
        {
            get
            {
                return 1f;
            }
        }

        public string CustomCarryGraphName
        {
            get
            {
                return "GenericSwipe";
            }
        }

        public string CustomCarryGraphObjectName
        {
            get
            {
                return "object";
            }
        }

        /// <summary>
        /// Rather than setting the herb down, queues a PutInInventory interaction for the actor at
        /// the actor's inherited priority and passes onFailureCallback through.
        /// </summary>
        public InteractionInstance PutDownHeldObject(Sim actor, Callback onFailureCallback)
        {
            return PutInInventory.Singleton.CreateInstanceWithCallbacks(this, actor
                                                                        , actor.InheritedPriority()
                                                                        , false
                                                                        , true
                                                                        , null
                                                                        , null
                                                                        , onFailureCallback);
        }

        /// <summary>
        /// Disables the random carry version of these carries if the configuration
        /// at this product version is not active
        /// </summary>
        public ProductVersion CarryProductVersion
        {
            get
            {
                return ProductVersion.BaseGame;
            }
        }

        /// <summary>
        /// Snapshots this herb through HerbData(Herb), so its current quality and overrides apply.
        /// </summary>
        public void ApplyHerbEffects(Sim actor, IngestionType ingestType)
        {
            ApplyHerbEffects(actor, ingestType, new HerbData(this));
        }

        /// <summary>
        /// Each pass picks a key uniformly, so repeats are possible. The key must also exist in
        /// IngredientData.NameToDataMap or the indexer throws. A failed Create is skipped, and a
        /// numHerbToAdd of zero or less adds nothing.
        /// </summary>
        public static void AddRandomHerb(Sim actor, int numHerbToAdd)
        {
            for (int i = 0; i < numHerbToAdd; ++i)
            {
                string herbKey = RandomUtil.GetRandomObjectFromList(new List<string>(sIngredientToHerbDataMap.Keys));
                if (!string.IsNullOrEmpty(herbKey))
                {
                    Ingredient ingredient = Ingredient.Create(IngredientData.NameToDataMap[herbKey]);
                    if (ingredient != null)
                    {
                        actor.Inventory.TryToAdd(ingredient);
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first Herb found in any stack; an empty inventory returns false.
        /// </summary>
        public static bool HasHerbs(Sim actor)
        {
            foreach (InventoryStack stack in actor.Inventory.InventoryItems.Values)
            {
                foreach (InventoryItem item in stack.List)
                {
                    if (item.Object is Herb)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every herb item, not every stack, so a kind with more items in the inventory is
        /// more likely to be returned. Returns null when HasHerbs finds none.
        /// </summary>
        public static Herb GetRandomHerb(Sim actor)
        {
            if (!HasHerbs(actor))
            {
                return null;
            }

            List<Herb> herbs = new List<Herb>();
            foreach (InventoryStack stack in actor.Inventory.InventoryItems.Values)
            {
                foreach (InventoryItem item in stack.List)
                {
                    if (item.Object is Herb)
                    {
                        herbs.Add(item.Object as Herb);
                    }
                }
            }

            return RandomUtil.GetRandomObjectFromList(herbs);
        }

        /// <summary>
        /// Builds a single tab with one selectable row, a wide name column and a quality column.
        /// Each herb in the sim's inventory becomes one row, with the herb as the row's object.
        /// </summary>
        public static void PopulatePickerWithHerbs(ref InteractionInstanceParameters parameters, out List<ObjectPicker.TabInfo> listObjs, out List<ObjectPicker.HeaderInfo> headers, out int NumSelectableRows)
        {
            NumSelectableRows = 1;
            headers = new List<ObjectPicker.HeaderInfo>();
            listObjs = new List<ObjectPicker.TabInfo>();

            headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Herbs", "Ui/Tooltip/ObjectPicker:Name", 256));
            headers.Add(new ObjectPicker.HeaderInfo("Ui/Caption/ObjectPicker:Quality", "Ui/Tooltip/ObjectPicker:Quality"));

            List<ObjectPicker.RowInfo> rows = new List<ObjectPicker.RowInfo>();
            Sim sim = parameters.Actor as Sim;
            foreach (Herb herb in sim.Inventory.FindAll<Herb>(true))
            {
                List<ObjectPicker.ColumnInfo> columns = new List<ObjectPicker.ColumnInfo>();
                columns.Add(new ObjectPicker.ThumbAndTextColumn(herb.GetThumbnailKey(), herb.GetLocalizedName()));

                Quality quality = herb.GetQuality();
                ObjectPicker.TextColumn columnText = new ObjectPicker.TextColumn(QualityHelper.GetQualityLocalizedString(quality));
                columnText.TextColor = QualityHelper.sQualityToTooltipColorHash[quality];
                // Sorting this column orders rows by the Quality enum's integer value, not by the
                // localized text.
                columnText.SortValue = (int)quality;
                columns.Add(columnText);
                rows.Add(new ObjectPicker.RowInfo(herb, columns));
            }

            listObjs.Add(new ObjectPicker.TabInfo("Coupon", Localization.LocalizeString("SelectIngredientsTabName"), rows));
        }

        public static string GetFoodVFX(HerbData data)
        {
            return GetFoodVFX(data.mKey);
        }

        /// <summary>
        /// Spaces are stripped from the key; for example, "Ginseng" gives
        /// "ep9SpicePlateGinseng_main".
        /// </summary>
        public static string GetFoodVFX(string key)
        {
            return "ep9SpicePlate" + key.Replace(" ", "") + "_main";
        }

        public static string GetFireVFX(HerbData data)
        {
            return GetFireVFX(data.mKey);
        }

        /// <summary>
        /// Same naming scheme as GetFoodVFX, with the fire prefix.
        /// </summary>
        public static string GetFireVFX(string key)
        {
            return "ep9SpiceFire" + key.Replace(" ", "") + "_main";
        }

        /// <summary>
        /// Unknown keys return silently here, which keeps HerbData.Initialize from throwing.
        /// </summary>
        public static void ApplyHerbEffects(Sim actor, IngestionType ingestType, string key, Quality quality)
        {
            if (!sIngredientToHerbDataMap.ContainsKey(key))
            {
                return;
            }
            ApplyHerbEffects(actor, ingestType, new HerbData(key, quality));
        }

        /// <summary>
        /// The order matters. Old herb buffs go first, then the nausea decision is made, then
        /// nausea is removed and either re-added or replaced by the herb buff, and only then does
        /// the callback run.
        /// </summary>
        public static void ApplyHerbEffects(Sim actor, IngestionType ingestType, HerbData herbData)
        {
            // Children and EP11 bots get no effect at all, not even the callback.
            if (!actor.SimDescription.TeenOrAbove || actor.SimDescription.IsEP11Bot)
            {
                return;
            }

            if (!herbData.mInitialized)
            {
                return;
            }

            InfluenceSkillRebel influenceSkill = (actor.SkillManager.GetElement(SkillNames.InfluenceRebel)) as InfluenceSkillRebel;

            // Only eating, raw or with food, counts toward the rebel influence skill; drinking and
            // inhaling do not.
            if (influenceSkill != null && (ingestType == IngestionType.EatRaw || ingestType == IngestionType.EatWithFood))
            {
                influenceSkill.AddHerbsUsed();
            }

            // remove all existing herb buffs and add the new buff
            foreach (BuffNames name in sHerbBuffs)
            {
                actor.BuffManager.RemoveElement(name);
            }

            bool isNauseous = false;
            // A sim who is already nauseous stays nauseous without a roll, unless the herb can
            // cure nausea. A curing herb always rolls, so it can still leave the sim nauseous.
            if (!herbData.mCanCureNausea && actor.BuffManager.HasElement(BuffNames.HerbNausea))
            {
                isNauseous = true;
            }
            else
            {
                // Example: Ginseng eaten raw with a quality multiplier of 1 gives 20 × 2 × 1 × 2.5
                // = 100; eaten with food it gives 40.
                float chance = kHerbNauseaChance * herbData.mNauseaChanceMultiplier * kHerbNauseaQualityMultiplier[QualityHelper.GetQualityIndex(herbData.mHerbQuality)];
                chance *= ingestType == IngestionType.EatRaw ? kEatRawMultiplier : 1f;
                isNauseous = RandomUtil.RandomChance(chance);
            }

            // Cleared before it is conditionally re-added, so a sim whose decision came out false
            // ends up without herb nausea.
            actor.BuffManager.RemoveElement(BuffNames.HerbNausea);
            if (isNauseous)
            {
                // Nausea replaces the herb buff: a nauseous sim gets no herb buff from this call.
                actor.BuffManager.AddElement(BuffNames.HerbNausea, sHerbBuffOrigins[(int)ingestType]);
            }
            else if (herbData.mBuff != BuffNames.Undefined)
            {
                // add the herb effect buff
                actor.BuffManager.AddElement(herbData.mBuff, CalculateBuffTimeout(ingestType, herbData), sHerbBuffOrigins[(int)ingestType]);
            }

            if (herbData.mCallback != null)
            {
                herbData.mCallback(actor, ingestType, herbData);
            }

            herbData.mInitialized = false;
        }

        /// <summary>
        /// Minutes = hours for the ingestion type × quality multiplier × herb multiplier × 60. For
        /// example, Drink with a quality multiplier of 1.5 and a herb multiplier of 1 gives 3 × 1.5
        /// × 1 × 60 = 270.
        /// </summary>
        public static float CalculateBuffTimeout(IngestionType ingestType, HerbData herbData)
        {
            return kBuffLength[(int)ingestType] * kBuffLengthQualityMultiplier[QualityHelper.GetQualityIndex(herbData.mHerbQuality)] * herbData.mBuffDurationMultiplier * 60f;
        }

        protected override void PostConfiguration(bool trySetModelToDefault, bool onImport)
        {
            base.PostConfiguration(trySetModelToDefault, onImport);
            // The experiment is added only when the object has Data and EP9 is installed.
            if (this.Data != null && GameUtils.IsInstalled(ProductVersion.EP9))
            {
                this.AddInteraction(HerbalMedicineExperiment.Singleton); // carryable
                this.AddInventoryInteraction(HerbalMedicineExperiment.Singleton); // on lot
            }
        }

        /// <summary>
        /// Science experiment run on a herb. The tunables feed the base class overrides, and the
        /// four outcome handlers raise, lower, destroy or replace the target.
        /// </summary>
        public sealed class HerbalMedicineExperiment : ScienceExperiment<Herb>
        {
            [Tunable]
            [TunableComment("Range:  0 - 10  Description:  The level required in the Science Skill in order to use this interaction")]
            private static int kMinScienceSkillLevel = 1;
            [Tunable]
            [TunableComment("Description:  The skill gain the sim will receive to the science skill upon finishing this interaction")]
            private static float kScienceSkillGain = 10.0f;
            [Tunable]
            [TunableComment("Description:  The duration of the looping portion of the interaction in sim minutes")]
            private static float kExperimentLoopDuration = 5.0f;
            [Tunable]
            [TunableComment("Range:  0 - 1  Description:  This is the chance that the interaction will succeed (Higher value means higher success rate).")]
            private static float kSuccessChance = 0.6f;
            [Tunable]
            [TunableComment("Range:  0 - 1  Description:  The chance for a success or failure to become an Epic success or Epic Failure (Higher value means more epics).")]
            private static float kEpicChance = 0.05f;
            [Tunable]
            [TunableComment("Range:  0 - 1  Description:  This amount is added to kSuccessChance for each level the sim has in the Science skill")]
            private static float kSuccessIncreasePerLevel = 0.03f;

            public static readonly InteractionDefinition Singleton = new Definition();

            public static int MinScienceSkillLevel
            {
                get { return kMinScienceSkillLevel; }
            }

            protected override float ScienceSkillGain
            {
                get { return kScienceSkillGain; }
            }

            protected override float ExperimentLoopDuration
            {
                get { return kExperimentLoopDuration; }
            }

            protected override float SuccessChance
            {
                get { return kSuccessChance; }
            }

            protected override float EpicChance
            {
                get { return kEpicChance; }
            }

            protected override float SuccessIncreasePerLevel
            {
                get { return kSuccessIncreasePerLevel; }
            }

            public override ExperimentType Type
            {
                get
                {
                    return ExperimentType.Herbal;
                }
            }

            public override ScienceSkill.AnalysisType ObjectType
            {
                get
                {
                    return ScienceSkill.AnalysisType.Plant;
                }
            }

            protected override void OnEpicSuccess()
            {
                GameObject replacement = GlobalFunctions.CreateObjectOutOfWorld("bottleSuperSpice", ProductVersion.EP9, null, null) as GameObject;
                // Read before the herb is destroyed, because the notification needs it.
                String herbName = Target.GetLocalizedName();
                // Only a bottle that was created replaces the herb. If creation fails, the herb
                // stays, but Eureka and the success notification still follow.
                if (replacement != null)
                {
                    Target.UnParent();
                    DestroyObject(Target);

                    // OnRemoveTargetOnTray later resets this object to the Default geometry state.
                    mReplacementObject = replacement;
                    mReplacementObject.ParentToSlot(mResearchStation, Slot.RightHand);
                    mReplacementObject.AddToUseList(Actor);
                    mReplacementObject.SetGeometryState("Rotate");
                }
                Actor.BuffManager.AddElement(BuffNames.Eureka, Origin.FromSuccessfulExperiment);
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "HerbalEpicSuccess", Actor, herbName)
                                            , StyledNotification.NotificationStyle.kGameMessagePositive);
            }

            protected override void OnSuccess()
            {
                // Raised before the notification so the message reports the new quality.
                IncreaseHerbQuality(Target);
                // Feedback for Success.
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "HerbalSuccess", Actor, Target.GetLocalizedName(), QualityHelper.GetQualityLocalizedString(Target.GetQuality()))
                                            , StyledNotification.NotificationStyle.kGameMessagePositive);
            }

            protected override void OnEpicFailure()
            {
                Actor.BuffManager.AddElement(BuffNames.MinorSetback, Origin.FromFailedExperiment);
                // Captured before DestroyObject for the notification.
                string herbName = Target.GetLocalizedName();
                Target.UnParent();
                DestroyObject(Target);
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "HerbalEpicFail", Actor, herbName)
                                            , StyledNotification.NotificationStyle.kGameMessageNegative);
            }

            protected override void OnFailure()
            {
                // Lowered first, so the notification shows the reduced quality.
                DecreaseHerbQuality(Target);
                // Feedback for Failure.
                Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "HerbalFail", Actor, Target.GetLocalizedName(), QualityHelper.GetQualityLocalizedString(Target.GetQuality()))
                                            , StyledNotification.NotificationStyle.kGameMessageNegative);
            }

            public override void OnRemoveTargetOnTray(StateMachineClient sender, IEvent evt)
            {
                // Only an epic success sets a replacement, so other outcomes go straight to the
                // base handler.
                if (mReplacementObject != null)
                {
                    mReplacementObject.SetGeometryState("Default");
                }
                base.OnRemoveTargetOnTray(sender, evt);
            }

            /// <summary>
            /// Perfect stays Perfect. Otherwise the next quality is the enum value one higher, and
            /// a plantable component gets that quality's median level so planting the herb matches.
            /// </summary>
            private void IncreaseHerbQuality(Herb toIncrease)
            {
                if (toIncrease.GetQuality() != Quality.Perfect)
                {
                    Quality quality = (Quality)((int)toIncrease.GetQuality() + 1);
                    toIncrease.SetQuality(quality);
                    PlantableComponent plantable = toIncrease.Plantable;
                    if (plantable != null)
                    {
                        plantable.QualityLevel = Sims3.Gameplay.Objects.Gardening.Plant.GetQualityLevelMedian(quality);
                    }
                }
            }

            /// <summary>
            /// Horrifying stays Horrifying. One step down also updates the plantable level to match.
            /// </summary>
            private void DecreaseHerbQuality(Herb toDecrease)
            {
                if (toDecrease.GetQuality() != Quality.Horrifying)
                {
                    Quality quality = (Quality)((int)toDecrease.GetQuality() - 1);
                    toDecrease.SetQuality(quality);
                    PlantableComponent plantable = toDecrease.Plantable;
                    if (plantable != null)
                    {
                        plantable.QualityLevel = Sims3.Gameplay.Objects.Gardening.Plant.GetQualityLevelMedian(quality);
                    }
                }
            }

            public override void Cleanup()
            {
                base.Cleanup();
            }

            #region Definition
            private sealed class Definition : Definition<HerbalMedicineExperiment>
            {
                protected override string GetInteractionName(Sim actor, Herb target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "HerbExperiment");
                }

                /// <summary>
                /// Too-large ingredients are greyed out with a tooltip; seeds are rejected without
                /// one.
                /// </summary>
                protected override bool IsTargetValid(Sim actor, Sims3.Gameplay.Objects.FoodObjects.Herb target, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    bool objectTooLarge = ScienceSkill.IngredientIsTooLarge(target);
                    if (objectTooLarge)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/HobbiesSkills/ScienceResearchStation:SubjectTooLarge", new object[0]));
                        return false;
                    }

                    return !target.IsSeed;
                }

                /// <summary>
                /// A sim without the Science skill fails, as does one below kMinScienceSkillLevel.
                /// </summary>
                protected override bool IsProperScienceSkillLevel(Sim actor)
                {
                    ScienceSkill element = (ScienceSkill)actor.SkillManager.GetElement(SkillNames.Science);
                    if (element == null || element.SkillLevel < HerbalMedicineExperiment.kMinScienceSkillLevel)
                    {
                        return false;
                    }

                    return true;
                }
            }
            #endregion
        }
    }
}
