/*
 * Holds the state of a CAS editing session and the operations that act on it: tunable defaults,
 * static caches shared by all instances, and per-session fields for the sim description being
 * edited, its SimBuilder, the household and the preview scene. An edit runs one way. An Execute
 * method writes the change into mBuilder, or into the description for data such as traits and
 * favourites, and sets mRequestModelDirty, which GetModelHandle and IsModelBuilt report to
 * whatever rebuilds the model. CommitBuilder and the load methods carry outfits the other way,
 * between the builder and the description's outfit categories and indices. The household is looked
 * up through mHouseholdScriptHandle on each access, and most builder methods dereference mBuilder
 * directly, so a builder must exist before they are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.CAS
{
    public partial class CASLogic
    {
        /// <summary>
        /// Signature for hair color handlers, which receive the body type slot whose color changed.
        /// </summary>
        public delegate void HairColorChangedDelegate(BodyTypes bodyType);

        public event HairColorChangedDelegate OnHairColorChanged;
        /// <summary>
        /// Raised by RemoveOutfit after the removal and after the current index has been adjusted,
        /// so handlers read the new index.
        /// </summary>
        public event VoidEventHandler OnRemoveOutfit;

        [Tunable, TunableComment("Starting funds of a new family, before the per-member amounts.")]
        public static int kStartingFundsForFamily = 20000;
        [Tunable, TunableComment("Funds given per adult or elder in a new household.")]
        public static int kMoneyPerAdultElder = 0;
        [Tunable, TunableComment("Funds given per teen in a new household.")]
        public static int kMoneyPerTeen = 0;
        [Tunable, TunableComment("Funds given per child in a new household.")]
        public static int kMoneyPerChild = 0;
        [Tunable, TunableComment("Funds given per toddler in a new household.")]
        public static int kMoneyPerToddler = 0;
        [Tunable, TunableComment("Funds given per baby in a new household.")]
        public static int kMoneyPerBaby = 0;
        [Tunable, TunableComment("Funds given per dog in a new household.")]
        public static int kMoneyPerDog = 0;
        [Tunable, TunableComment("Funds given per little dog in a new household.")]
        public static int kMoneyPerLittleDog = 0;
        [Tunable, TunableComment("Funds given per cat in a new household.")]
        public static int kMoneyPerCat = 0;
        [Tunable, TunableComment("Funds given per horse in a new household.")]
        public static int kMoneyPerHorse = 0;
        /// <summary>
        /// Read as a fraction of one, 0.75 stands for three chances in four; the two below work the
        /// same way.
        /// </summary>
        [Tunable, TunableComment("Chance that a random elder gets gray hair.")]
        public static float kRandomElderGrayHair = 0.75f;
        [Tunable, TunableComment("Chance that random eyebrows match the hair color.")]
        public static float kRandomEyeBrowMatchesHair = 0.8f;
        [Tunable, TunableComment("Chance that a random beard uses the hair color.")]
        public static float kRandomUseHairForBeard = 0.8f;
        [Tunable, TunableComment("Chance that a random pet is a pure breed.")]
        public static float kPureBreedChance = 0.5f;
        [Tunable, TunableComment("Random change applied to pure breed blends.")]
        public static float kPureBreedBlendChangeDelta = 0.1f;
        [Tunable, TunableComment("Random change applied to pure breed fur blends.")]
        public static float kPureBreedFurBlendChangeDelta = 0.1f;
        [Tunable, TunableComment("Random change applied to a pure breed's number of curls.")]
        public static float kPureBreedNumCurlsChangeDelta = 1f;
        [Tunable, TunableComment("Random change applied to a pure breed's curl size.")]
        public static float kPureBreedCurlSizeChangeDelta = 1f;
        /// <summary>
        /// The mutt curl tunables come in min and max pairs: 0 to 10 for the number of curls and 1
        /// to 10 for the curl size.
        /// </summary>
        [Tunable, TunableComment("Range of a mutt's number of curls.")]
        public static float kMinMuttNumCurls = 0f;
        [Tunable, TunableComment("Range of a mutt's number of curls.")]
        public static float kMaxMuttNumCurls = 10f;
        [Tunable, TunableComment("Range of a mutt's curl size.")]
        public static float kMinMuttCurlSize = 1f;
        [Tunable, TunableComment("Range of a mutt's curl size.")]
        public static float kMaxMuttCurlSize = 10f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kDogPositionOffsetBody = 0.3f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kDogPositionOffsetHead = 0.5f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kLittleDogPositionOffsetBody = 0.2f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kLittleDogPositionOffsetHead = 0.4f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kCatPositionOffsetBody = 0.2f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kCatPositionOffsetHead = 0.4f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kHorsePositionOffsetBody = 0.8f;
        [Tunable, TunableComment("Preview offsets of each pet species in CAS.")]
        public static float kHorsePositionOffsetHead = 1.2f;

        private const string kValueAttribute = "value";

        /// <summary>
        /// The shared instance that the nested operation steps reach through GetSingleton.
        /// </summary>
        internal static CASLogic sSingleton;
        internal static List<PersonaInfo> sPersonasList;
        /// <summary>
        /// Keyed by species flags and read through GetBreedOutfitList, which returns null while
        /// this dictionary is unset or has no entry for the species.
        /// </summary>
        internal static Dictionary<CASAgeGenderFlags, List<CASController.BreedOutfit>> sBreedOutfitDict;
        internal static List<string> sCreatePetBreedOutfitNames = new List<string>();
        // The clothes an age or species change keeps (a component is a body type's bit); all bits mark a mannequin's reset uniform.
        internal static ulong sDefaultPreserveComponents = (1UL << (int)BodyTypes.FullBody) | (1UL << (int)BodyTypes.UpperBody) | (1UL << (int)BodyTypes.LowerBody) | (1UL << (int)BodyTypes.Shoes);
        internal static ulong sWerewolfPreserveComponents = ulong.MaxValue;

        /// <summary>
        /// The builder that holds the look being edited; CleanBuilder disposes it and sets it to
        /// null, after which the methods that dereference it directly cannot run.
        /// </summary>
        internal SimBuilder mBuilder;
        /// <summary>
        /// May hold a SimDescriptionCore that is not a full SimDescription, in which case
        /// CurrentFullDescription is null and the members that need full data fall back to their
        /// defaults.
        /// </summary>
        internal SimDescriptionCore mCurrentSimData;
        /// <summary>
        /// Set by LoadSim(simDesc, ...) and used by SaveSimToWorld as the target that receives the
        /// edited sim's outfits.
        /// </summary>
        internal SimDescription mSimDescEditExisting;
        internal ISimDescription mOriginalRobot;
        /// <summary>
        /// The category and index pair that CommitBuilder writes into and that RemoveOutfit shifts
        /// when an earlier outfit goes away.
        /// </summary>
        internal OutfitCategories mCurrentOutfitCategory = OutfitCategories.Everyday;
        internal int mCurrentOutfitIndex;
        internal OutfitCategories mLoadedSimOutfitCategory = OutfitCategories.Everyday;
        internal int mLoadedSimOutfitIndex;
        internal int mEditSimIndex;
        /// <summary>
        /// InvalidObjectGuid means there is no household; DestroyHousehold puts it back to that
        /// value.
        /// </summary>
        internal ObjectGuid mHouseholdScriptHandle = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Resolved through Simulator.GetProxy by PreviewSim each time it is read;
        /// DestroyPreviewSim resets it to invalid.
        /// </summary>
        internal ObjectGuid mPreviewSimScriptHandle = ObjectGuid.InvalidObjectGuid;
        internal IScriptProxy mParent;
        internal CASMode mCASMode;
        /// <summary>
        /// When empty, SaveHousehold names the household after its first member's last name.
        /// </summary>
        internal string mHouseholdNameToSave = string.Empty;
        /// <summary>
        /// Set both by ExecuteSetOutfit and by CommitBuilder, so it holds whichever outfit went
        /// into or out of the builder most recently.
        /// </summary>
        internal SimOutfit mLastBuiltSimOutfit;
        internal SimOutfit mRestoreOutfit;
        /// <summary>
        /// The occult type before the latest change, saved by ExecuteSetOccultType and reset to the
        /// loaded sim's type by LoadOutfitIntoBuilder.
        /// </summary>
        internal OccultTypes mLastOccultType;
        /// <summary>
        /// Kept in step with the builder by ExecuteSetSkinTone, so SkinToneKey still has a value
        /// when no builder exists.
        /// </summary>
        internal ResourceKey mSkinToneKey;
        internal Vector3 mPosition;

        internal bool mbRandomizeDirty;
        internal bool mbFirstTimeAfterInit = true;
        /// <summary>
        /// Set by each edit that changes the model; GetModelHandle(ref bool) reports it and
        /// IsModelBuilt is false while it is set.
        /// </summary>
        internal bool mRequestModelDirty;
        internal bool mbSimAddedToHousehold;
        internal bool mIsEditingTransformedWerewolf;
        internal bool mbMakeUpNeedsPropagation;
        internal bool mbHairNeedsPropagation;
        internal bool mbHiddenInCAS;
        internal bool mSleep;
        internal bool mSleeplessActivate;
        internal bool mToQuit;
        internal bool mDoneMakingSims;
        /// <summary>
        /// Set by SaveHousehold once the household has gone to the bin; DestroyHousehold reads it
        /// to keep that household and then clears it.
        /// </summary>
        private bool mHouseholdSaved;
        internal bool mShuttingDown;
        internal bool mUIInitialized;
        internal bool mBlendComponentsUpdated;
        internal bool mTraitUpdate;
        /// <summary>
        /// Cleared by DoLerpCameraPose once a camera lerp has been worked out.
        /// </summary>
        internal bool mToLerpCamera;
        internal bool mbUseSitPosture;

        internal CASHighlightModes mHighlightMode;
        internal bool mHighlightModeDirty;
        internal uint mHighlightIndex;
        internal bool mHighlightIndexDirty;
        internal uint mSelectionIndex;

        internal float mCurrentSimOffset;
        internal float mTargetSimOffset;
        internal float mSimOffsetDelta;
        internal bool mbToLerpPositionOffset;
        internal StopWatch mTargetSimOffsetStopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);
        internal StopWatch mAnimationClock;

        internal float mZoom;
        internal float mZoomLevel;
        internal float mCameraLerpFraction;
        internal float mCameraLerpZoomDelta;
        internal string mCameraBasePose;
        internal string mCameraCloseUpPose;
        internal string mBaseCameraPose;
        internal string mCloseUpCameraPose;
        internal CASCameraLerp mLerp;

        internal GameObject mCASRoom;
        /// <summary>
        /// Set by SetCASRoom to the occult type's enum name, for example "None" when the sim has no
        /// supernatural data.
        /// </summary>
        internal string mCASRoomGeoState;

        internal ulong mCurrentCompoundBlendInstance;
        internal float mCurrentCompoundBlendAmount;
        internal Hashtable mComponentBlendBaseValues = new Hashtable();
        /// <summary>
        /// Searched in list order by GetBlendFromName and GetFacialRegionFromName, so when two
        /// entries match, the earlier one wins.
        /// </summary>
        internal List<FacialBlend> mFacialBlends = new List<FacialBlend>();
        internal List<FacialBlend> mFurBlends = new List<FacialBlend>();
        internal ArrayList mSkinTonePresets = new ArrayList();
        internal List<ResourceKey> mSkinToneRamps = new List<ResourceKey>();
        /// <summary>
        /// The pool of parts that GetVisibleCASParts filters by body type, age and gender.
        /// </summary>
        internal ArrayList mCasParts = new ArrayList();

        /// <summary>
        /// The age, gender and species that SetDefaultBuilderValues gives a fresh builder.
        /// </summary>
        internal CASAgeGenderFlags mDefaultAge = CASAgeGenderFlags.YoungAdult;
        internal CASAgeGenderFlags mDefaultSimBinGender = CASAgeGenderFlags.Male;
        internal CASAgeGenderFlags mDefaultSpecies = CASAgeGenderFlags.Human;

        internal bool mActive;
        private bool mUseTempSimDesc;
        private bool mIsEditingMannequin;
        private bool mIsEditingUniform;
        private int mPreviewSimIndex;
        /// <summary>
        /// None means that SetOverrideExitOutfit has not stored an exit outfit.
        /// </summary>
        private OutfitCategories mOverrideExitCategory = OutfitCategories.None;
        private int mOverrideExitIndex;

        #region Properties
        public bool Active
        {
            get { return mActive; }
        }

        /// <summary>
        /// Null both when nothing is loaded and when the loaded data does not implement
        /// ISimDescription.
        /// </summary>
        public ISimDescription CurrentSimDescription
        {
            get { return mCurrentSimData as ISimDescription; }
        }

        /// <summary>
        /// Members that need full SimDescription data (death type, normal map weights, household
        /// membership, werewolf outfit) go through this and fall back to defaults when it is null.
        /// </summary>
        private SimDescription CurrentFullDescription
        {
            get { return mCurrentSimData as SimDescription; }
        }

        /// <summary>
        /// Returns an empty string rather than null when nothing is loaded; the setter silently
        /// drops the value in that case, and LastName below works the same way.
        /// </summary>
        public string FirstName
        {
            get { return mCurrentSimData != null ? mCurrentSimData.FirstName : string.Empty; }
            set
            {
                if (mCurrentSimData != null)
                {
                    mCurrentSimData.FirstName = value;
                }
            }
        }

        public string LastName
        {
            get { return mCurrentSimData != null ? mCurrentSimData.LastName : string.Empty; }
            set
            {
                if (mCurrentSimData != null)
                {
                    mCurrentSimData.LastName = value;
                }
            }
        }

        public CASMode CASMode
        {
            get { return mCASMode; }
            set { mCASMode = value; }
        }

        public bool UseTempSimDesc
        {
            get { return mUseTempSimDesc; }
            set { mUseTempSimDesc = value; }
        }

        public bool IsEditingMannequin
        {
            get { return mIsEditingMannequin; }
            set { mIsEditingMannequin = value; }
        }

        public bool IsEditingUniform
        {
            get { return mIsEditingUniform; }
            set { mIsEditingUniform = value; }
        }

        public int PreviewSimIndex
        {
            get { return mPreviewSimIndex; }
            set { mPreviewSimIndex = value; }
        }

        /// <summary>
        /// Null when the handle is invalid, when no proxy is found, or when the proxy's target is
        /// not a CASSim.
        /// </summary>
        public CASSim PreviewSim
        {
            get
            {
                if (!mPreviewSimScriptHandle.IsValid)
                {
                    return null;
                }
                IScriptProxy proxy = Simulator.GetProxy(mPreviewSimScriptHandle);
                return proxy != null ? proxy.Target as CASSim : null;
            }
        }

        /// <summary>
        /// Zero when no household handle resolves, so callers can treat a missing household as an
        /// empty one.
        /// </summary>
        public int NumInHousehold
        {
            get
            {
                Household household = CurrentHousehold;
                return household != null ? household.NumMembers : 0;
            }
        }

        private Household CurrentHousehold
        {
            get
            {
                if (!mHouseholdScriptHandle.IsValid)
                {
                    return null;
                }
                IScriptProxy proxy = Simulator.GetProxy(mHouseholdScriptHandle);
                return proxy != null ? proxy.Target as Household : null;
            }
        }

        public TraitManager CurrentTraitManager
        {
            get { return mCurrentSimData != null ? mCurrentSimData.TraitManager : null; }
        }

        public OccultTypes CurrentOccultType
        {
            // Falls back to None both when no sim is loaded and when the loaded sim has no
            // supernatural data.
            get { return mCurrentSimData != null && mCurrentSimData.SupernaturalData != null ? mCurrentSimData.SupernaturalData.OccultType : OccultTypes.None; }
        }

        /// <summary>
        /// Only fairy data carries wings; for any other occult type the getter returns None and the
        /// setter has no effect.
        /// </summary>
        public WingTypes CurrentWingType
        {
            get
            {
                CASFairyData fairy = CurrentFairyData;
                return fairy != null ? fairy.WingType : WingTypes.None;
            }
            set
            {
                CASFairyData fairy = CurrentFairyData;
                if (fairy != null)
                {
                    fairy.WingType = value;
                }
            }
        }

        /// <summary>
        /// Vector3.Zero is the fallback when the sim is not a fairy, matching the None fallback of
        /// CurrentWingType.
        /// </summary>
        public Vector3 CurrentWingColor
        {
            get
            {
                CASFairyData fairy = CurrentFairyData;
                return fairy != null ? fairy.WingColor : Vector3.Zero;
            }
            set
            {
                CASFairyData fairy = CurrentFairyData;
                if (fairy != null)
                {
                    fairy.WingColor = value;
                }
            }
        }

        private CASFairyData CurrentFairyData
        {
            get { return mCurrentSimData != null ? mCurrentSimData.SupernaturalData as CASFairyData : null; }
        }

        public float VoicePitchModifier
        {
            get { return mCurrentSimData != null ? mCurrentSimData.VoicePitchModifier : 0f; }
            set
            {
                if (mCurrentSimData != null)
                {
                    mCurrentSimData.VoicePitchModifier = value;
                }
            }
        }

        public VoiceVariationType VoiceVariation
        {
            get { return mCurrentSimData != null ? mCurrentSimData.VoiceVariation : default(VoiceVariationType); }
            set
            {
                if (mCurrentSimData != null)
                {
                    mCurrentSimData.VoiceVariation = value;
                }
            }
        }

        public Zodiac Zodiac
        {
            get { return mCurrentSimData != null ? mCurrentSimData.Zodiac : default(Zodiac); }
        }

        /// <summary>
        /// Reads the builder's current skin tone when a builder exists and otherwise the cached
        /// mSkinToneKey.
        /// </summary>
        public ResourceKey SkinToneKey
        {
            get { return mBuilder != null ? mBuilder.SkinTone : mSkinToneKey; }
        }

        public SimDescription.DeathType GhostDeathType
        {
            get { return CurrentFullDescription != null ? CurrentFullDescription.DeathStyle : SimDescription.DeathType.None; }
        }

        public float[] SecondaryNormalMapWeights
        {
            // Gives a new empty array rather than null when no full description is loaded.
            get { return CurrentFullDescription != null ? CurrentFullDescription.SecondaryNormalMapWeights : new float[0]; }
        }

        public bool EyebrowsUseHairColor
        {
            // False when nothing is loaded; the same holds for BodyHairUseHairColor.
            get { return mCurrentSimData != null && mCurrentSimData.EyebrowsUseHairColor; }
        }

        public bool BodyHairUseHairColor
        {
            get { return mCurrentSimData != null && mCurrentSimData.BodyHairUsesHairColor; }
        }
        #endregion

        #region Outfits and parts
        // The outfit as the builder has it now, which the operations keep to set it again on undo and redo.
        public SimOutfit GetCurrentOutfit()
        {
            // Snapshots the builder under a fixed cache name; without a builder it returns null,
            // and ExecuteSetOutfit ignores a null outfit.
            return mBuilder != null ? new SimOutfit(mBuilder.CacheOutfit("CASLogic.CurrentOutfit")) : null;
        }

        public ArrayList GetOutfits(OutfitCategories category)
        {
            // Callers get an empty list rather than null when no sim is loaded or the category has
            // no list.
            ArrayList outfits = mCurrentSimData != null ? mCurrentSimData.GetOutfits(category) : null;
            return outfits ?? new ArrayList();
        }

        public List<CASPart> GetWornParts(BodyTypes bodyType)
        {
            // Builds a new list, so adding to or removing from it does not change what the builder
            // reports as worn.
            List<CASPart> parts = new List<CASPart>();
            if (mBuilder == null)
            {
                return parts;
            }
            foreach (CASPart part in mBuilder.GetWornParts(bodyType))
            {
                parts.Add(part);
            }
            return parts;
        }

        public ArrayList GetVisibleCASParts(BodyTypes bodyType)
        {
            ArrayList parts = new ArrayList();
            foreach (CASPart part in mCasParts)
            {
                // A part is kept only when its flags share a bit with the current Age and also
                // with the current Gender; a part flagged for Teen and Male is dropped for a
                // female teen.
                if (part.BodyType == bodyType && (part.AgeGenderSpecies & Age) != 0 && (part.AgeGenderSpecies & Gender) != 0)
                {
                    parts.Add(part);
                }
            }
            return parts;
        }

        /// <summary>
        /// Lists the five body types that may hold several parts at once; ExecuteAddPart keeps
        /// existing parts only for these.
        /// </summary>
        public static bool BodyTypeCanHaveMultiples(BodyTypes bodyType)
        {
            switch (bodyType)
            {
                case BodyTypes.Bracelet:
                case BodyTypes.RightRing:
                case BodyTypes.Necklace:
                case BodyTypes.PeltLayer:
                case BodyTypes.Tattoo:
                    return true;
                default:
                    return false;
            }
        }

        public string GetDesignPreset(CASPart part)
        {
            return mBuilder != null ? mBuilder.GetDesignPresetString(part) : string.Empty;
        }

        public void ExecuteAddPart(CASPart part)
        {
            // For a single-part slot the old parts go first, so adding a new hat replaces the worn
            // one, while a second bracelet is added beside the first.
            if (!BodyTypeCanHaveMultiples(part.BodyType))
            {
                mBuilder.RemoveParts(part.BodyType);
            }
            mBuilder.AddPart(part);
            mRequestModelDirty = true;
        }

        public void ExecuteRemovePart(CASPart part)
        {
            mBuilder.RemovePart(part);
            mRequestModelDirty = true;
        }

        public void ExecuteApplyPresetStringToPart(CASPart part, string preset)
        {
            // With no preset entry given, the preset string alone describes the change.
            mBuilder.SetPartPreset(part.Key, null, preset);
            mRequestModelDirty = true;
        }

        public void ExecuteApplyPresetEntryToPart(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
        {
            // The string is derived from the entry itself, so the two values passed to the builder
            // cannot disagree.
            mBuilder.SetPartPreset(part.Key, presetEntry, OutfitUtils.GetPresetStringFromPresetEntry(presetEntry));
            mRequestModelDirty = true;
        }

        public void ExecuteSetOutfit(SimOutfit outfit)
        {
            // A null outfit leaves the builder, mLastBuiltSimOutfit and the dirty flag all
            // untouched.
            if (outfit == null)
            {
                return;
            }
            OutfitUtils.SetOutfit(mBuilder, outfit, mCurrentSimData);
            mLastBuiltSimOutfit = outfit;
            mRequestModelDirty = true;
        }

        public void ExecuteSetOutfitWithEvent(SimOutfit outfit)
        {
            // The index is not changed here; handlers get the current index again so they can
            // refresh to the new outfit.
            ExecuteSetOutfit(outfit);
            if (OnSimOutfitIndexChanged != null)
            {
                OnSimOutfitIndexChanged(mCurrentOutfitIndex);
            }
        }

        public void ExecuteSetCategory(OutfitCategories category)
        {
            ExecuteSetCategory(category, 0);
        }

        /// <summary>
        /// The category is stored before ExecuteSetOutfitIndex runs, so the index-changed handlers
        /// see the new category, and the category event fires after the index event.
        /// </summary>
        public void ExecuteSetCategory(OutfitCategories category, int index)
        {
            mCurrentOutfitCategory = category;
            ExecuteSetOutfitIndex(index);
            if (OnSimOutfitCategoryChanged != null)
            {
                OnSimOutfitCategoryChanged(category);
            }
        }

        public void ExecuteSetOutfitIndex(int index)
        {
            // The index is stored first; then the builder's current outfit is applied again, which
            // marks the model dirty, and handlers receive the new index.
            mCurrentOutfitIndex = index;
            ExecuteSetOutfit(GetCurrentOutfit());
            if (OnSimOutfitIndexChanged != null)
            {
                OnSimOutfitIndexChanged(index);
            }
        }

        public CASAgeGenderFlags GetAge()
        {
            return Age;
        }

        public void AddOutfit(OutfitCategories category)
        {
            if (mCurrentSimData == null || mBuilder == null)
            {
                return;
            }
            // Appends at the end of the category: with two Everyday outfits present, the new one
            // goes to index 2 under the cache name "CASCore.AddOutfit_Everyday_2".
            int index = mCurrentSimData.GetOutfitCount(category);
            mCurrentSimData.AddOutfit(new SimOutfit(mBuilder.CacheOutfit("CASCore.AddOutfit_" + GetOutfitName(category, index))), category, index);
        }

        public void RemoveOutfit(OutfitCategories category, int index)
        {
            // The outfit is removed only when the index is within the category's count.
            if (mCurrentSimData != null && mCurrentSimData.GetOutfitCount(category) > index)
            {
                mCurrentSimData.RemoveOutfit(category, index, true);
            }
            // Keeps the current index pointing at the same outfit: at Everyday index 2, removing
            // index 1 moves it to 1, removing index 3 leaves it at 2, and index 0 never goes below
            // 0.
            if (mCurrentOutfitCategory == category && mCurrentOutfitIndex >= index && mCurrentOutfitIndex > 0)
            {
                mCurrentOutfitIndex--;
            }
            if (OnRemoveOutfit != null)
            {
                OnRemoveOutfit();
            }
        }

        public void SetOverrideExitOutfit(OutfitCategories category, int index)
        {
            mOverrideExitCategory = category;
            mOverrideExitIndex = index;
        }

        public void ExecuteUpdateHairColors(BodyTypes bodyType)
        {
            ExecuteUpdateHairColors(bodyType, mBuilder, mCurrentSimData);
        }

        /// <summary>
        /// Reapplies the hair color preset to each part worn in the slot; the instance overload
        /// passes this session's builder and sim data.
        /// </summary>
        public static void ExecuteUpdateHairColors(BodyTypes bodyType, SimBuilder builder, SimDescriptionCore descCore)
        {
            foreach (CASPart part in builder.GetWornParts(bodyType))
            {
                OutfitUtils.AdjustPresetForHairColor(builder, part, descCore);
            }
        }
        #endregion

        #region Body and face
        public void ExecuteSetBlendAmount(BaseBlend blend, float amount)
        {
            // The builder keys blends by blend.GetKey(), so two blend objects with the same key
            // set the same value.
            mBuilder.SetFacialBlend(blend.GetKey(), amount);
            mBlendComponentsUpdated = true;
            mRequestModelDirty = true;
        }

        /// <summary>
        /// Changes nothing in the builder; it only raises the two flags, for blend values that were
        /// changed by another route.
        /// </summary>
        public void TriggerCompoundBlendChange()
        {
            mBlendComponentsUpdated = true;
            mRequestModelDirty = true;
        }

        public float GetMorphFat()
        {
            // The morph getters read the builder directly, so they require mBuilder to be set.
            return mBuilder.MorphFat;
        }

        public float GetMorphThin()
        {
            return mBuilder.MorphThin;
        }

        public float GetMorphFit()
        {
            return mBuilder.MorphFit;
        }

        public void ExecuteSetMorphFat(float value)
        {
            mBuilder.MorphFat = value;
            mRequestModelDirty = true;
        }

        public void ExecuteSetMorphThin(float value)
        {
            mBuilder.MorphThin = value;
            mRequestModelDirty = true;
        }

        public void ExecuteSetMorphFit(float value)
        {
            mBuilder.MorphFit = value;
            mRequestModelDirty = true;
        }

        public float GetSkinTone()
        {
            return mBuilder.SkinToneIndex;
        }

        public ResourceKey GetSkinToneResource()
        {
            return mBuilder.SkinTone;
        }

        public void ExecuteSetSkinTone(ResourceKey key)
        {
            // Both the builder and the cache are written, so SkinToneKey keeps the value even
            // after the builder is gone.
            mBuilder.SkinTone = key;
            mSkinToneKey = key;
            mRequestModelDirty = true;
        }

        public void ExecuteSetSkinToneIndex(float index)
        {
            mBuilder.SkinToneIndex = index;
            mRequestModelDirty = true;
        }

        public void ExecuteSetSecondaryNormalMapWeight(uint index, float value)
        {
            mBuilder.SetSecondaryNormalMapWeight(index, value);
            mRequestModelDirty = true;
        }

        public void ExecuteSetFurMap(ResourceKey value)
        {
            mBuilder.FurMap = value;
            mRequestModelDirty = true;
        }

        public void ExecuteSetNumCurls(float value)
        {
            mBuilder.NumCurls = value;
            mRequestModelDirty = true;
        }

        public void ExecuteSetCurlSize(float value)
        {
            // The curl size is stored in the builder as CurlPixelRadius.
            mBuilder.CurlPixelRadius = value;
            mRequestModelDirty = true;
        }

        /// <summary>
        /// Static, so the colors are shared by all CASLogic instances and stay between sessions;
        /// ExecuteApplyHueShiftPelt fills it and ExtractPeltColors reads it.
        /// </summary>
        private static readonly Dictionary<ResourceKey, Vector3[]> sPeltColors = new Dictionary<ResourceKey, Vector3[]>();

        public void ExecuteApplyHueShiftPelt(Dictionary<ResourceKey, Vector3[]> sourceHSVs, CASPart basePart, Vector3 firstColorHSV)
        {
            Vector3[] baseColors;
            // Without source colors for the base part, nothing is stored and the model is not
            // marked dirty.
            if (sourceHSVs == null || !sourceHSVs.TryGetValue(basePart.Key, out baseColors) || baseColors.Length == 0)
            {
                return;
            }
            // The first color of the base part moves to the given HSV; every other color moves by the same shift.
            Vector3 shift = firstColorHSV - baseColors[0];
            // Worked example: a base first color of (0.1, 0.5, 0.5) moved to (0.3, 0.5, 0.5) gives
            // a shift of (0.2, 0, 0), so another color (0.6, 0.2, 0.8) is stored as (0.8, 0.2,
            // 0.8); the sum is stored with no wrap or clamp.
            foreach (KeyValuePair<ResourceKey, Vector3[]> pair in sourceHSVs)
            {
                Vector3[] shifted = new Vector3[pair.Value.Length];
                for (int i = 0; i < shifted.Length; i++)
                {
                    shifted[i] = pair.Value[i] + shift;
                }
                // Entries are replaced key by key, so parts that are not in sourceHSVs keep the
                // colors stored for them earlier.
                sPeltColors[pair.Key] = shifted;
            }
            mRequestModelDirty = true;
        }

        public static Vector3[] ExtractPeltColors(CASPart part)
        {
            Vector3[] colors;
            // A part with no stored colors gets a single default entry of (0, 0, 1).
            if (!sPeltColors.TryGetValue(part.Key, out colors))
            {
                colors = new Vector3[] { new Vector3(0f, 0f, 1f) };
            }
            // Callers get their own copy, so editing the returned array does not change the cached
            // colors.
            return (Vector3[])colors.Clone();
        }
        #endregion

        #region Identity
        /// <summary>
        /// Age, gender and species are set on the builder only; CommitBuilder copies them to a full
        /// description.
        /// </summary>
        public void ExecuteSetAge(CASAgeGenderFlags age)
        {
            mBuilder.Age = age;
            mRequestModelDirty = true;
        }

        public void ExecuteSetGender(CASAgeGenderFlags gender)
        {
            mBuilder.Gender = gender;
            mRequestModelDirty = true;
        }

        public void ExecuteSetSpecies(CASAgeGenderFlags species)
        {
            mBuilder.Species = species;
            mRequestModelDirty = true;
        }

        public static string AgeFromFlags(CASAgeGenderFlags age)
        {
            // Only the age bits are compared, so Teen combined with Female gives "t"; YoungAdult,
            // Adult and any unmatched value all fall through to "a".
            switch (age & CASAgeGenderFlags.AgeMask)
            {
                case CASAgeGenderFlags.Baby:
                    return "b";
                case CASAgeGenderFlags.Toddler:
                    return "p";
                case CASAgeGenderFlags.Child:
                    return "c";
                case CASAgeGenderFlags.Teen:
                    return "t";
                case CASAgeGenderFlags.Elder:
                    return "e";
                default:
                    return "a";
            }
        }

        public void MakeGenderAppropriate(SimDescriptionCore simDesc)
        {
            // Uses the category being edited; the two-argument overload lets a caller name another
            // category.
            MakeGenderAppropriate(simDesc, mCurrentOutfitCategory);
        }

        public void MakeGenderAppropriate(SimDescriptionCore simDesc, OutfitCategories category)
        {
            OutfitUtils.MakeGenderAppropriate(mBuilder, category, simDesc);
        }

        public void MakeSpeciesAppropriate(SimDescriptionCore simDesc)
        {
            OutfitUtils.MakeSpeciesAppropriate(mBuilder, mCurrentOutfitCategory, simDesc);
        }

        public void MakeAgeAppropriate()
        {
            OutfitUtils.MakeAgeAppropriate(mBuilder, mCurrentOutfitCategory, mCurrentSimData);
        }

        public void SynchronizeSimAndBuilderHairColorToOutfit(SimOutfit outfit)
        {
            OutfitUtils.SynchronizeSimAndBuilderHairColorToOutfit(outfit, mCurrentSimData, mBuilder);
        }

        public List<Trait> GetTraits()
        {
            // Returns a copy, so callers such as ExecuteSetTraits can remove traits from the
            // manager while walking this list.
            List<Trait> traits = new List<Trait>();
            TraitManager manager = CurrentTraitManager;
            if (manager != null)
            {
                foreach (Trait trait in manager.List)
                {
                    traits.Add(trait);
                }
            }
            return traits;
        }

        public void ExecuteAddTrait(TraitNames trait)
        {
            ExecuteAddTrait(trait, false);
        }

        public void ExecuteAddTrait(TraitNames trait, bool hidden)
        {
            TraitManager manager = CurrentTraitManager;
            // Adding a trait the sim already has is ignored and leaves mTraitUpdate unchanged;
            // removal below works the same way for a trait the sim lacks.
            if (manager != null && !manager.HasElement(trait))
            {
                manager.AddElement(trait);
                mTraitUpdate = true;
            }
        }

        public void ExecuteRemoveTrait(TraitNames trait)
        {
            TraitManager manager = CurrentTraitManager;
            if (manager != null && manager.HasElement(trait))
            {
                manager.RemoveElement(trait);
                mTraitUpdate = true;
            }
        }

        public void ExecuteSetTraits(List<TraitNames> traits, bool playTraitAnimation, bool keepHidden)
        {
            TraitManager manager = CurrentTraitManager;
            if (manager == null)
            {
                return;
            }
            // First pass removes traits that are not in the list; with keepHidden set, traits that
            // are not visible are kept even when missing from it.
            foreach (Trait trait in GetTraits())
            {
                if (!traits.Contains(trait.Guid) && (!keepHidden || trait.IsVisible))
                {
                    manager.RemoveElement(trait.Guid);
                }
            }
            // Second pass adds the missing traits. Example: current {A, B, hidden H}, list {B, C},
            // keepHidden true ends as {B, C, H}.
            foreach (TraitNames trait in traits)
            {
                if (!manager.HasElement(trait))
                {
                    manager.AddElement(trait);
                }
            }
            // Set even when neither pass changed anything.
            mTraitUpdate = true;
        }

        /// <summary>
        /// The favourites, sign, voice and pitch setters write the description directly; they set
        /// no dirty flag.
        /// </summary>
        public void ExecuteSetFavoriteFood(FavoriteFoodType food)
        {
            mCurrentSimData.mFavouriteFoodType = food;
        }

        public void ExecuteSetFavoriteMusic(FavoriteMusicType music)
        {
            mCurrentSimData.mFavouriteMusicType = music;
        }

        public void ExecuteSetFavoriteColor(Color color)
        {
            mCurrentSimData.mFavouriteColor = color;
        }

        public void ExecuteSetSign(Zodiac zodiac)
        {
            mCurrentSimData.Zodiac = zodiac;
        }

        public void ExecuteVoiceVariation(VoiceVariationType voice)
        {
            VoiceVariation = voice;
        }

        public void ExecuteSetPitch(float pitch)
        {
            VoicePitchModifier = pitch;
        }

        public void ExecuteSetOccultType(OccultTypes type, bool isInHousehold)
        {
            // The old type is saved before SetupSupernaturalData runs, so mLastOccultType holds
            // the type the sim had before this change.
            mLastOccultType = CurrentOccultType;
            SetupSupernaturalData(type, isInHousehold);
            mRequestModelDirty = true;
        }

        public void ExecuteSetFairyWings(WingTypes wingType, Vector3 color)
        {
            // On a sim that is not a fairy, both assignments do nothing, but the model is still
            // marked dirty.
            CurrentWingType = wingType;
            CurrentWingColor = color;
            mRequestModelDirty = true;
        }

        /// <summary>
        /// Only the names are cleared; outfits, traits and the rest of the sim's data stay as they
        /// are.
        /// </summary>
        public void ClearIdentity()
        {
            if (mCurrentSimData != null)
            {
                mCurrentSimData.FirstName = string.Empty;
                mCurrentSimData.LastName = string.Empty;
            }
        }

        public void ClearBuilder()
        {
            mBuilder.Clear();
            mRequestModelDirty = true;
        }
        #endregion

        #region Household
        public void AddSimToHousehold()
        {
            Household household = CurrentHousehold;
            SimDescription simDesc = CurrentFullDescription;
            // Needs a full description, and a sim already in the household is skipped, so repeated
            // calls add it once; the flag is set only when the add happens.
            if (household != null && simDesc != null && !household.Contains(simDesc))
            {
                household.Add(simDesc);
                mbSimAddedToHousehold = true;
            }
        }

        public void OnSimPreviewChanged(int index)
        {
            if (OnSimPreviewChange != null)
            {
                OnSimPreviewChange(index);
            }
        }

        /// <summary>
        /// Out of range indices and a missing household leave everything unchanged.
        /// </summary>
        public void ReplaceSim(int index, SimDescription simDesc)
        {
            Household household = CurrentHousehold;
            if (household == null || index < 0 || index >= household.NumMembers)
            {
                return;
            }
            SimDescription old = household.SimDescriptions[index];
            household.Remove(old);
            household.Add(simDesc);
            // Makes the new sim the edited one; its outfits reach the builder only through a
            // separate load such as SetSimDescription.
            mCurrentSimData = simDesc;
        }

        public SimDescription GetSimDescription(int index)
        {
            Household household = CurrentHousehold;
            // Null for an index out of range or when there is no household.
            return household != null && index >= 0 && index < household.NumMembers ? household.SimDescriptions[index] : null;
        }

        /// <summary>
        /// Returns the index to select next, or -1 when the index is invalid.
        /// </summary>
        public int DeleteSimFromHousehold(int index)
        {
            Household household = CurrentHousehold;
            if (household == null || index < 0 || index >= household.NumMembers)
            {
                return -1;
            }
            household.Remove(household.SimDescriptions[index]);
            // With three members, deleting index 2 returns 1 and deleting index 0 returns 0;
            // deleting the last remaining member returns Math.Min(0, -1), which is -1.
            return Math.Min(index, household.NumMembers - 1);
        }

        public void OnSimDeletedFromHousehold(int index)
        {
            if (OnSimDeleted != null)
            {
                OnSimDeleted(index);
            }
        }
        #endregion

        #region Loading and saving
        public SimDescription LoadSimDescription(ResourceKey key, ref ResourceKeyContentCategory category)
        {
            SimDescription simDesc = new SimDescription();
            // A failed import returns null, and the category passed by reference holds whatever
            // the import wrote to it.
            if (!DownloadContent.ImportSimDescription(key, simDesc, ref category))
            {
                return null;
            }
            // A sim comes in with the id it was exported with; the one loaded here gets its own, as the passport's import does.
            simDesc.SimDescriptionId = simDesc.MakeUniqueId();
            return simDesc;
        }

        public void LoadSim(ResourceKey key)
        {
            // The category found by the import is not kept, and a failed load leaves the current
            // sim as it was.
            ResourceKeyContentCategory category = ResourceKeyContentCategory.None;
            SimDescription simDesc = LoadSimDescription(key, ref category);
            if (simDesc != null)
            {
                SetSimDescription(simDesc);
            }
        }

        public void LoadSim(SimDescription simDesc, OutfitCategories category, int index)
        {
            // The sim and requested outfit are recorded even when no builder exists yet; only the
            // builder load waits for one.
            mSimDescEditExisting = simDesc;
            mLoadedSimOutfitCategory = category;
            mLoadedSimOutfitIndex = index;
            if (mBuilder != null && simDesc != null)
            {
                LoadOutfitIntoBuilder(simDesc, category, index);
            }
        }

        public void SetSimDescription(SimDescriptionCore simDesc)
        {
            // Loads the sim's first Everyday outfit.
            LoadOutfitIntoBuilder(simDesc, OutfitCategories.Everyday, 0);
        }

        private void LoadOutfitIntoBuilder(SimDescriptionCore simDesc, OutfitCategories category, int index)
        {
            mCurrentSimData = simDesc;
            // Reset to the loaded sim's own type, so the next occult change is compared with this
            // sim rather than with the previous one.
            mLastOccultType = CurrentOccultType;
            // An index past the category's count falls back to Everyday 0; asking for Formal index
            // 2 when two Formal outfits exist gives Everyday 0.
            if (simDesc.GetOutfitCount(category) <= index)
            {
                category = OutfitCategories.Everyday;
                index = 0;
            }
            mCurrentOutfitCategory = category;
            mCurrentOutfitIndex = index;
            SimOutfit outfit = simDesc.GetOutfit(category, index);
            if (outfit != null)
            {
                // The outfit's combined flags are split by the three masks and set on the builder
                // before the outfit itself is applied.
                ExecuteSetAge(outfit.AgeGenderSpecies & CASAgeGenderFlags.AgeMask);
                ExecuteSetGender(outfit.AgeGenderSpecies & CASAgeGenderFlags.GenderMask);
                ExecuteSetSpecies(outfit.AgeGenderSpecies & CASAgeGenderFlags.SpeciesMask);
                ExecuteSetOutfit(outfit);
            }
            // Set even when no outfit was found, so the model is rebuilt from the builder as it
            // stands.
            mRequestModelDirty = true;
        }

        public void UpdateCurrentSim(bool allCategories)
        {
            // Passes simSave as false; CreateSimDescription passes true for the same completion
            // step.
            CompleteSimDescription(allCategories, false);
            mRequestModelDirty = true;
        }

        private string GetOutfitName(OutfitCategories category, int index)
        {
            // Everyday and 0 give "Everyday_0"; the cache names and user outfit titles are built
            // from this.
            return category.ToString() + "_" + index;
        }

        private void CommitBuilder(bool allCategories, bool simSave)
        {
            if (mBuilder == null || mCurrentSimData == null)
            {
                return;
            }
            // The builder is snapshotted under a name tied to the slot, for example
            // "CASCore.CommitBuilder_Everyday_1".
            SimOutfit outfit = new SimOutfit(mBuilder.CacheOutfit("CASCore.CommitBuilder_" + GetOutfitName(mCurrentOutfitCategory, mCurrentOutfitIndex)));
            // The outfit already in the slot, when one exists, is removed first so that the
            // snapshot replaces it rather than sitting next to it.
            if (mCurrentSimData.GetOutfitCount(mCurrentOutfitCategory) > mCurrentOutfitIndex)
            {
                mCurrentSimData.RemoveOutfit(mCurrentOutfitCategory, mCurrentOutfitIndex, true);
            }
            // The insert position is capped at the count: with one Everyday outfit and a current
            // index of 3, nothing is removed and the snapshot goes in at index 1.
            mCurrentSimData.AddOutfit(outfit, mCurrentOutfitCategory, Math.Min(mCurrentOutfitIndex, mCurrentSimData.GetOutfitCount(mCurrentOutfitCategory)));
            mLastBuiltSimOutfit = outfit;
            // The sim is of the age, gender and species it is built as.
            SimDescription simDesc = mCurrentSimData as SimDescription;
            if (simDesc != null)
            {
                simDesc.Age = mBuilder.Age;
                simDesc.Gender = mBuilder.Gender;
                simDesc.Species = mBuilder.Species;
            }
        }

        private void CloneOutfits(SimDescriptionCore source, SimDescriptionCore target)
        {
            foreach (OutfitCategories category in Enum.GetValues(typeof(OutfitCategories)))
            {
                int count = source.GetOutfitCount(category);
                // Copies only while the target has fewer outfits than the source: with three
                // source and one target outfit, source outfits 0 and 1 are added at those indices
                // and the loop stops.
                for (int i = 0; i < count && target.GetOutfitCount(category) < count; i++)
                {
                    target.AddOutfit(source.GetOutfit(category, i), category, i);
                }
            }
        }

        public SimDescription CreateSimDescription(bool allCategories)
        {
            // Passes simSave as true.
            CompleteSimDescription(allCategories, true);
            SimDescription simDesc = mCurrentSimData as SimDescription;
            // Data that is only a SimDescriptionCore is wrapped in a new SimDescription; null
            // comes back only when no sim is loaded.
            if (simDesc == null && mCurrentSimData != null)
            {
                simDesc = new SimDescription(mCurrentSimData);
            }
            return simDesc;
        }

        public void SaveSim()
        {
            SimDescription simDesc = CreateSimDescription(true);
            // The event fires with the sim's full name only when a description was produced.
            if (simDesc != null && OnSimSaved != null)
            {
                OnSimSaved(simDesc.FullName);
            }
        }

        public void SaveSimToWorld()
        {
            UpdateCurrentSim(true);
            SimDescription simDesc = CurrentFullDescription;
            // Outfits are copied back only when the edited description is a different object from
            // the one loaded for editing.
            if (simDesc != null && mSimDescEditExisting != null && simDesc != mSimDescEditExisting)
            {
                CloneOutfits(simDesc, mSimDescEditExisting);
            }
        }

        public void SaveHousehold()
        {
            Household household = CurrentHousehold;
            if (household == null)
            {
                return;
            }
            UpdateCurrentSim(true);
            if (!string.IsNullOrEmpty(mHouseholdNameToSave))
            {
                household.Name = mHouseholdNameToSave;
            }
            else if (household.NumMembers > 0)
            {
                // A new household takes its first sim's family name.
                household.Name = household.SimDescriptions[0].LastName;
            }
            // The household made goes to the household bin, to be placed from there.
            BinModel.Singleton.AddToExportBin(household);
            // Marks the household as handed to the bin, which DestroyHousehold reads.
            mHouseholdSaved = true;
        }

        public void DestroyHousehold()
        {
            Household household = CurrentHousehold;
            // A household saved to the bin is kept (the bin holds it); any other is discarded.
            if (household != null && !mHouseholdSaved)
            {
                household.Destroy();
            }
            // Cleared whether or not the household was kept, so the next household starts unsaved
            // and CurrentHousehold returns null until a new handle is set.
            mHouseholdSaved = false;
            mHouseholdScriptHandle = ObjectGuid.InvalidObjectGuid;
        }

        public void ValidateCurrentSim()
        {
            if (mCurrentSimData == null)
            {
                return;
            }
            // An empty current category falls back to Everyday 0.
            if (mCurrentSimData.GetOutfitCount(mCurrentOutfitCategory) == 0)
            {
                mCurrentOutfitCategory = OutfitCategories.Everyday;
                mCurrentOutfitIndex = 0;
            }
            // Copies the builder's body shape to the description, in the order fat, fit, thin,
            // special.
            mCurrentSimData.ForceSetBodyShape(mBuilder.MorphFat, mBuilder.MorphFit, mBuilder.MorphThin, mBuilder.MorphSpecial);
        }

        public void OnRetrievedThumbnails()
        {
            if (OnUpdateThumbnails != null)
            {
                OnUpdateThumbnails();
            }
        }

        public void SaveOutfit(string title, ulong components)
        {
            // Nothing is saved and no event is raised without a builder or a non-empty title.
            if (mBuilder != null && !string.IsNullOrEmpty(title))
            {
                mBuilder.SaveOutfit(title, components);
                if (OnOutfitSavedDeleted != null)
                {
                    OnOutfitSavedDeleted();
                }
            }
        }

        public void SaveUserOutfit(ulong components)
        {
            // The title comes from the slot being edited, for example "Everyday_0".
            SaveOutfit(GetOutfitName(mCurrentOutfitCategory, mCurrentOutfitIndex), components);
        }

        public void DeleteUserOutfit(ResourceKey key)
        {
            if (mBuilder != null)
            {
                mBuilder.UncachePart(key);
            }
            // The event is raised even when there is no builder to uncache from.
            if (OnOutfitSavedDeleted != null)
            {
                OnOutfitSavedDeleted();
            }
        }

        /// <summary>
        /// Keyed by spreadsheet id; exporting again for the same id replaces the earlier string.
        /// </summary>
        internal static Dictionary<int, string> sExportedSupernaturalData = new Dictionary<int, string>();

        public void ExportSupernaturalDataToXML(int simSpreadsheetId)
        {
            // A sim with no supernatural data exports nothing, and any earlier string for that id
            // stays in place.
            if (mCurrentSimData == null || mCurrentSimData.SupernaturalData == null)
            {
                return;
            }
            StringWriter text = new StringWriter();
            CustomXmlWriter writer = new CustomXmlWriter(text);
            writer.WriteStartDocument();
            // The root element carries the spreadsheet id as an attribute; the occult type is
            // written below it by its enum name, followed by the sim's first and last names.
            writer.WriteStartElement("SupernaturalData", new CustomXmlAttribute[] { new CustomXmlAttribute("SpreadsheetId", simSpreadsheetId.ToString()) });
            writer.WriteElementString("OccultType", mCurrentSimData.SupernaturalData.OccultType.ToString());
            writer.WriteElementString("FirstName", mCurrentSimData.FirstName);
            writer.WriteElementString("LastName", mCurrentSimData.LastName);
            writer.WriteEndElement();
            writer.WriteEndDocument();
            // The finished XML text is stored in memory under the id; nothing here writes it to a
            // file.
            sExportedSupernaturalData[simSpreadsheetId] = text.ToString();
        }

        private void RemoveRewardTraits(SimDescription simDesc)
        {
            if (simDesc == null || simDesc.TraitManager == null)
            {
                return;
            }
            // Reward trait ids are gathered first and removed afterwards, so the list being walked
            // is not changed during the loop.
            List<TraitNames> rewards = new List<TraitNames>();
            foreach (Trait trait in simDesc.TraitManager.List)
            {
                if (trait.IsReward)
                {
                    rewards.Add(trait.Guid);
                }
            }
            foreach (TraitNames trait in rewards)
            {
                simDesc.TraitManager.RemoveElement(trait);
            }
        }
        #endregion

        #region Builder, preview sim and room
        private void CleanBuilder()
        {
            // Calling it again after the builder is gone does nothing.
            if (mBuilder != null)
            {
                mBuilder.Dispose();
                mBuilder = null;
            }
        }

        private void SetDefaultBuilderValues()
        {
            // Requires mBuilder to be set; the defaults come from the mDefault fields, and the
            // texture size is fixed at 1024.
            mBuilder.UseCompression = true;
            mBuilder.Age = mDefaultAge;
            mBuilder.Gender = mDefaultSimBinGender;
            mBuilder.Species = mDefaultSpecies;
            mBuilder.TextureSize = 1024;
        }

        public uint GetModelHandle()
        {
            // Zero stands for no model when there is no builder.
            return mBuilder != null ? mBuilder.ModelHandle : 0u;
        }

        public uint GetModelHandle(ref bool modelChanged)
        {
            // Reports the dirty flag without clearing it, so repeated calls keep saying the model
            // changed until something else clears it.
            modelChanged = mRequestModelDirty;
            return GetModelHandle();
        }

        public uint GetSimBuilderHandle()
        {
            return mBuilder != null ? mBuilder.SimBuilderHandle : 0u;
        }

        public bool IsModelBuilt()
        {
            // True only with a builder, no pending rebuild and a non-zero model handle.
            return mBuilder != null && !mRequestModelDirty && mBuilder.ModelHandle != 0;
        }

        private void DestroyPreviewSim()
        {
            // A second call finds the handle invalid and does nothing.
            if (mPreviewSimScriptHandle.IsValid)
            {
                Simulator.DestroyObject(mPreviewSimScriptHandle);
                mPreviewSimScriptHandle = ObjectGuid.InvalidObjectGuid;
            }
        }

        private void MakeCASRoom()
        {
            // No room is made in GeneticsClimate mode, and an existing room is kept; the position
            // is applied only when the room is created.
            if (mCASRoom == null && mCASMode != CASMode.GeneticsClimate)
            {
                mCASRoom = GlobalFunctions.CreateObjectOutOfWorld("CASRoom") as GameObject;
                if (mCASRoom != null)
                {
                    mCASRoom.SetPosition(mPosition);
                }
            }
        }

        private void SetCASRoom(SimDescription simDesc)
        {
            // The room shows the occult look of the sim being edited, by the occult type's name.
            mCASRoomGeoState = (simDesc != null && simDesc.SupernaturalData != null ? simDesc.SupernaturalData.OccultType : OccultTypes.None).ToString();
            UpdateCASRoom();
        }

        /// <summary>
        /// Safe to call twice in the sense that a second call finds mCASRoom null and does nothing.
        /// </summary>
        private void DestroyCASRoom()
        {
            if (mCASRoom != null)
            {
                mCASRoom.Destroy();
                mCASRoom = null;
            }
        }

        private float DoLerpCameraPose(string basePose, string closeUpPose, float fraction, float zoomDelta)
        {
            // The camera sits between the base pose (0) and the close-up pose (1).
            float zoom = Math.Max(0f, Math.Min(1f, fraction + zoomDelta));
            // Clearing the flag marks this lerp request as handled.
            mToLerpCamera = false;
            return zoom;
        }

        public void DoSetupEditWerewolfMode()
        {
            // The flag is set before the switch, so handlers of the category change already see
            // werewolf mode; the exit method clears it before returning to Everyday 0.
            mIsEditingTransformedWerewolf = true;
            ExecuteSetCategory(OutfitCategories.Supernatural, 0);
        }

        public void DoExitEditWerewolfMode()
        {
            mIsEditingTransformedWerewolf = false;
            ExecuteSetCategory(OutfitCategories.Everyday, 0);
        }

        public void StoreWerewolfOutfitToSupernaturalData(SimBuilder builder)
        {
            SimDescription simDesc = CurrentFullDescription;
            if (simDesc == null)
            {
                return;
            }
            // Snapshots the builder that is passed in, which need not be mBuilder, under a name
            // tied to the sim's description id.
            SimOutfit outfit = new SimOutfit(builder.CacheOutfit("CASCore.Werewolf_" + simDesc.SimDescriptionId));
            // Slot 0 of the Supernatural category is replaced rather than added to, so the
            // category keeps a single werewolf outfit.
            if (simDesc.GetOutfitCount(OutfitCategories.Supernatural) > 0)
            {
                simDesc.RemoveOutfit(OutfitCategories.Supernatural, 0, true);
            }
            simDesc.AddOutfit(outfit, OutfitCategories.Supernatural, 0);
        }

        /// <summary>
        /// Robot effects come from the first worn part in two slots: the idle face effect from Hair
        /// and the hover effect from LowerBody.
        /// </summary>
        private void SetupRobotSupernaturalData()
        {
            CASRobotData robotData = mCurrentSimData != null ? mCurrentSimData.SupernaturalData as CASRobotData : null;
            if (robotData != null && mBuilder != null)
            {
                robotData.IdleFaceVFXName = GetFirstWornPartVFX(BodyTypes.Hair, true);
                robotData.HoverVFXName = GetFirstWornPartVFX(BodyTypes.LowerBody, false);
            }
        }

        private string GetFirstWornPartVFX(BodyTypes bodyType, bool face)
        {
            List<CASPart> parts = GetWornParts(bodyType);
            // An empty slot gives null, so the robot data then holds no effect name for it.
            if (parts.Count == 0)
            {
                return null;
            }
            return face ? GetRobotFacialVFXIdle(parts[0]) : GetRobotHoverVFX(parts[0]);
        }

        public void RequestSetOccultType(OccultTypes type)
        {
            // Goes through the operation stack so the change can be undone; ExecuteSetOccultType
            // is the direct change the operation applies.
            CASOperationStack.Instance.Push(new SetOccultTypeOperation(type));
        }

        public void RequestSetFairyWings(WingTypes type, Vector3 color)
        {
            CASOperationStack.Instance.Push(new SetFairyWingOperation(type, color));
        }

        private void RandomizeRobot()
        {
            RequestRandomizeRobot();
        }

        private void RandomizeGhostShader()
        {
            SimDescription simDesc = CurrentFullDescription;
            if (simDesc != null && simDesc.IsGhost)
            {
                // Only ghosts get a new death style, drawn at random from the range passed to
                // RandomUtil.GetInt.
                simDesc.SetDeathStyle((SimDescription.DeathType)RandomUtil.GetInt(1, 8), false);
            }
        }

        private void RandomizeOccultPartOutfits()
        {
            // Missing parts are added for the Everyday category whatever category is being edited.
            OutfitUtils.AddMissingParts(mBuilder, OutfitCategories.Everyday, mCurrentSimData);
            mRequestModelDirty = true;
        }
        #endregion

        #region Parts and blends lookups
        private bool SlotWorn(BodyTypes bodyType)
        {
            // True when at least one part is worn in the slot.
            return GetWornParts(bodyType).Count > 0;
        }

        private CASPart GetRandomPart(BodyTypes bodyType)
        {
            ArrayList parts = GetVisibleCASParts(bodyType);
            // The default CASPart comes back when no visible part matches the slot.
            return parts.Count == 0 ? default(CASPart) : (CASPart)parts[RandomUtil.GetInt(parts.Count - 1)];
        }

        private BaseBlend GetBlendFromName(string blendName)
        {
            // Exact, case-sensitive match on the name; the first matching blend is returned, or
            // null when none matches.
            foreach (FacialBlend blend in mFacialBlends)
            {
                if (blend.Name == blendName)
                {
                    return blend;
                }
            }
            return null;
        }

        private uint GetFacialRegionFromName(string packageName)
        {
            foreach (FacialBlend blend in mFacialBlends)
            {
                // Prefix match ignoring case, in list order; a package named "NoseShape_Wide"
                // matches a blend named "Nose" if that blend comes first, and 0 comes back when
                // nothing matches.
                if (packageName.StartsWith(blend.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return blend.Region;
                }
            }
            return 0u;
        }

        private static uint GetCompoundBlendRegions(CompoundBlend compoundBlend)
        {
            return OutfitUtils.GetCompoundBlendRegions(compoundBlend);
        }

        public static List<CASController.BreedOutfit> GetBreedOutfitList(CASAgeGenderFlags species)
        {
            List<CASController.BreedOutfit> breeds;
            return sBreedOutfitDict != null && sBreedOutfitDict.TryGetValue(species, out breeds) ? breeds : null;
        }
        #endregion

        #region Hair colors
        private void InitializeHairColor()
        {
            OutfitUtils.ExtractOutfitHairColor(mCurrentSimData, mBuilder);
        }

        private void InitializeBeardColor()
        {
            if (mCurrentSimData.BeardUsesHairColor)
            {
                ExecuteUpdateHairColors(BodyTypes.FacialHair);
            }
        }

        private static int BreedComparison(CASController.BreedOutfit x, CASController.BreedOutfit y)
        {
            // Compares localized breed names under the current culture, so the order follows the
            // game's language rather than the loc keys.
            return string.Compare(Localization.LocalizeString(x.BreedLocKey), Localization.LocalizeString(y.BreedLocKey), StringComparison.CurrentCulture);
        }
        #endregion

        #region Helpers
        public static string MakeRenderSafeFloatString(float value)
        {
            // The invariant culture keeps '.' as the decimal separator whatever the locale; up to
            // six decimals are kept and trailing zeros dropped, so 1.5f gives "1.5", 2f gives "2"
            // and 0.1234567f gives "0.123457".
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rotates the point about center by theta radians, counterclockwise with y up: (1, 0)
        /// about (0, 0) by π/2 gives (0, 1), up to float rounding.
        /// </summary>
        public static Vector2 RotatePoint(Vector2 point, Vector2 center, double theta)
        {
            double cos = Math.Cos(theta);
            double sin = Math.Sin(theta);
            float x = point.x - center.x;
            float y = point.y - center.y;
            return new Vector2((float)(x * cos - y * sin) + center.x, (float)(x * sin + y * cos) + center.y);
        }

        public static bool IsSubtractiveRange(float perceivedLuminence)
        {
            // The bound is strict, so a luminance of exactly 0.5 is not subtractive.
            return perceivedLuminence > 0.5f;
        }

        public static bool IsSubtractiveRange(Vector3 color)
        {
            // Uses the common 0.299, 0.587, 0.114 luma weights, which sum to 1: pure red gives
            // 0.299 and is not subtractive, while white gives 1.0 and is.
            return IsSubtractiveRange(0.299f * color.x + 0.587f * color.y + 0.114f * color.z);
        }

        public string GetRobotFacialVFXIdle(CASPart headPart)
        {
            // The effect name ends with the part's instance id in uppercase hex without padding,
            // so instance 0x1A2B gives "ep11BotFaceIdle_1A2B"; GetRobotHoverVFX builds its name
            // the same way.
            return "ep11BotFaceIdle_" + headPart.Key.InstanceId.ToString("X");
        }

        public string GetRobotHoverVFX(CASPart legPart)
        {
            return "ep11BotHover_" + legPart.Key.InstanceId.ToString("X");
        }
        #endregion
    }
}
