/*
 * Holds the core identity and appearance data of a sim description and manages its outfits.
 * Outfits live in two category maps, regular and maternity, and each maps a category to an
 * ArrayList of SimOutfit. The Pregnant morph of the current body shape decides which map the
 * overloads without a map flag use. Special outfits are also indexed by a 32-bit key whose value
 * is a position in the Special list, so every add or remove in that category has to keep the
 * dictionary and the list aligned. The rebuild helpers load an outfit into a SimBuilder, edit its
 * parts, cache a new outfit and swap it in at the same index, while hair colors, body shape, names
 * and special indices each have their own copy, import and export paths.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;


namespace Sims3.Gameplay.CAS
{
    [Persistable]
    public class SimDescriptionCore
    {
        /// <summary>
        /// Sentinel index. Passed to AddOutfit, it appends to the end of a category list.
        /// GetSpecialOutfitIndexFromKey returns it for an unknown key, and GetOutfit then returns
        /// null because the index is negative.
        /// </summary>
        public const int kLastOutfitIndex = -1;

        protected string mDescription = "";

        protected Household mHousehold;

        /// <summary>
        /// Raw name strings, which may be localization keys. The FirstName and LastName getters
        /// resolve those keys, while Set copies the strings unresolved.
        /// </summary>
        protected string mFirstName;
        protected string mLastName;
        /// <summary>
        /// Null for sims with no occult data. The unicorn type changes how FullName and
        /// CopyAllOutfits behave.
        /// </summary>
        protected CASSupernaturalData mSupernaturalData;

        protected float mVoicePitchModifier = 0.5f;

        protected VoiceVariationType mVoiceVariation;

        protected TraitManager mTraitManager = new TraitManager();

        /// <summary>
        /// Sim Outfits
        /// </summary>
        protected System.Collections.Generic.Dictionary<uint, int> mSpecialOutfitIndices;

        /// <summary>
        /// Regular and maternity outfit maps. Each key is an OutfitCategories value and each value
        /// an ArrayList of SimOutfit, created lazily by AddOutfitInternal.
        /// </summary>
        protected OutfitCategoryMap mOutfits = new OutfitCategoryMap();
        protected OutfitCategoryMap mMaternityOutfits = new OutfitCategoryMap();

        /// <summary>
        /// ForceSetBodyShape writes both the initial and the current shape. Weight, Fitness and the
        /// maternity test read only mCurrentShape.
        /// </summary>
        protected BodyShape mInitialShape;
        protected BodyShape mCurrentShape;
        protected BodyShape mDisplayedShape;

        /// <summary>
        /// Pre-surgery snapshot filled by ImportSurgeryBlends. The -1 defaults match what import
        /// yields when no fitness or weight was stored.
        /// </summary>
        public SimOutfit.BlendInfo[] PreSurgeryFacialBlends = null;
        public float PreSurgeryBodyWeight = -1;
        public float PreSurgeryBodyFitness = -1;

        /// <summary>
        /// Property-stream keys for the surgery snapshot. The blend count is stored under the
        /// facial-blends key, and each blend's four fields go on the keys just after it.
        /// </summary>
        private const UInt32 kPreSurgeryFacialBlendsKey = 0x0bbbd283;
        private const UInt32 kPreSurgeryBodyFitnessKey = 0x0bbbdce4;
        private const UInt32 kPreSurgeryBodyWeightKey = 0x0bbbdce5;

        /// <summary>
        /// Zodiac.LENGTH marks an unset sign; the Zodiac property replaces it with a random sign on
        /// the first read.
        /// </summary>
        protected Zodiac mZodiacSign = Zodiac.LENGTH;
        public Color mFavouriteColor = Color.Undefined;
        public FavoriteMusicType mFavouriteMusicType;
        public FavoriteFoodType mFavouriteFoodType;
        public string mBio = "";

        protected Genealogy mGenealogy;
        public uint LifetimeWish = 0;

        /// <summary>
        /// Four hair color slots, indices 0 to 3. Eyebrow and body hair borrow slot 2 while their
        /// use-hair-color flags are set. Facial hair slot i borrows hair slot i.
        /// </summary>
        protected GeneticColor[] mHairColors = new GeneticColor[] { 
            new GeneticColor(), new GeneticColor(), new GeneticColor(), new GeneticColor() };
        protected GeneticColor mEyebrowColor = new GeneticColor();
        protected GeneticColor[] mFacialHairColors = new GeneticColor[] { 
            new GeneticColor(), new GeneticColor(), new GeneticColor(), new GeneticColor() };
        protected GeneticColor mBodyHairColor = new GeneticColor();

        /// <summary>
        /// These start true, so until a specific color is assigned the eyebrow, beard and body hair
        /// getters mirror the hair colors.
        /// </summary>
        protected bool mBeardUsesHairColor = true;
        protected bool mEyebrowsUseHairColor = true;
        protected bool mBodyHairUsesHairColor = true;
        public bool PropagateHairStyle = true;
        public bool PropagateMakeupStyle = true;

        protected ResourceKey mGeneticHairstyleKey;

        /// <summary>
        /// Eight body hair style slots, all starting as the invalid resource key.
        /// </summary>
        protected ResourceKey[] mGeneticBodyhairStyleKeys = new ResourceKey[] { 
            ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey };
        /// <summary>
        /// -1 stays until something assigns a value; Set copies it across.
        /// </summary>
        public float AgingYearsSinceLastAgeTransition = -1;
        public WorldName mHomeWorld = WorldName.UserDefined;
        private int mCurrentCareerOutfitIndex;
        protected float mAlienDNAPercentage = 0f;

        /// <summary>
        /// A new description records the world it is created in as its home world.
        /// </summary>
        public SimDescriptionCore ()
        {
            mHomeWorld = GameUtils.GetCurrentWorld();
        }

        public SimDescriptionCore (SimDescriptionCore sdCore)
        {
            // Set runs first and never writes mHomeWorld, so the copy gets the current world
            // rather than the source's.
            Set(sdCore);
            mHomeWorld = GameUtils.GetCurrentWorld();
        }

        /// <summary>
        /// If you change any information here, remeber to change it seperately in SimDescription::Set
        /// </summary>
        /// <param name="sdCore"></param>
        public virtual void Set(SimDescriptionCore sdCore)
        {
            // The unlocalized sources are used so the raw keys, not text in the current language,
            // are stored. The setters also refresh the genealogy name when a genealogy is
            // attached.
            FirstName = sdCore.FirstNameUnlocalized;
            LastName = sdCore.LastNameUnlocalized;

            // A new TraitManager is built from the source's rather than taking the same instance.
            TraitManager = new TraitManager(sdCore.TraitManager);
            // Existing regular outfits are released through SimDescription.SafeUncacheOutfit
            // before the source's outfits are added, so none of the old regular set remains.
            ClearOutfits(true);
            CopyAllOutfits(sdCore);

            // These arrays and colour objects are copied from the source. A later in-place edit
            // such as the ActiveColor setters touches only this description.
            mHairColors = sdCore.HairColors;
            // Each color object is rebuilt with the GeneticColor copy constructor. The facial
            // array is resized to the source's length.
            mEyebrowColor = new GeneticColor(sdCore.mEyebrowColor);
            mBodyHairColor = new GeneticColor(sdCore.mBodyHairColor);
            mFacialHairColors = new GeneticColor[sdCore.mFacialHairColors.Length];
            for (int i = 0; i < mFacialHairColors.Length; i++)
            {
                mFacialHairColors[i] = new GeneticColor(sdCore.mFacialHairColors[i]);
            }

            mBeardUsesHairColor = sdCore.mBeardUsesHairColor;
            mEyebrowsUseHairColor = sdCore.mEyebrowsUseHairColor;
            mBodyHairUsesHairColor = sdCore.mBodyHairUsesHairColor;
            PropagateHairStyle = sdCore.PropagateHairStyle;

            AgingYearsSinceLastAgeTransition = sdCore.AgingYearsSinceLastAgeTransition;
            LifetimeWish = sdCore.LifetimeWish;
            Zodiac = sdCore.Zodiac;
            mFavouriteColor = sdCore.mFavouriteColor;
            mFavouriteFoodType = sdCore.mFavouriteFoodType;
            mFavouriteMusicType = sdCore.mFavouriteMusicType;
            mBio = sdCore.mBio;
            mVoiceVariation = sdCore.VoiceVariation;
            mVoicePitchModifier = sdCore.VoicePitchModifier;
            mCurrentCareerOutfitIndex = sdCore.CareerOutfitIndex;
            // The supernatural data reference is assigned, not rebuilt, so both descriptions refer
            // to the same instance.
            mSupernaturalData = sdCore.SupernaturalData;
        }

        /// <summary>
        /// Copies the source's regular outfits into this description, category by category, through
        /// the normal add paths. Invalid outfits are therefore dropped, and special outfits get
        /// fresh index entries here. The source's maternity map is not read.
        /// </summary>
        protected void CopyAllOutfits(SimDescriptionCore sdCore)
        {
            foreach (OutfitCategories key in sdCore.Outfits.Keys)
            {
                bool condition = (sdCore.Outfits[key] != null);
                // For a unicorn source only the Everyday category passes; other occults and
                // non-occult sources copy every non-null category. For example, a unicorn with
                // Everyday and Athletic lists copies just Everyday.
                condition &= (sdCore.SupernaturalData == null || (sdCore.SupernaturalData.OccultType != OccultTypes.Unicorn) || (key == OutfitCategories.Everyday));
                if (condition)
                {
                    if (key == OutfitCategories.Special)
                    {
                        // Special outfits are walked by index, retrieving each key
                        // from the Dictionary<uint,int> that holds the key/index pairs.
                        int nTotalSpecialOutfits = sdCore.TotalSpecialOutfitsIndexed;

                        // Indices run from 0 to the dictionary count minus one. An index with no
                        // key yields key 0, and GetSpecialOutfit then returns null unless key 0 is
                        // registered, so that slot is skipped.
                        for (int i = 0; i < nTotalSpecialOutfits; i++)
                        {
                            uint nKey = sdCore.GetSpecialOutfitKeyForIndex(i);

                            SimOutfit specialOutfit = sdCore.GetSpecialOutfit(nKey);

                            if (specialOutfit != null && specialOutfit.IsValid)
                            {
                                // AddSpecialOutfit gives each outfit this description's next
                                // Special position. The copy's order therefore follows the
                                // source's index order, not its raw list order.
                                AddSpecialOutfit(specialOutfit, nKey);
                            }
                        }
                    }
                    else
                    {
                        // Other categories keep their list order. AddOutfit appends each outfit,
                        // into the maternity map instead if this description is currently
                        // pregnant.
                        foreach (SimOutfit outfit in sdCore.Outfits[key] as ArrayList)
                        {
                            if (outfit.IsValid)
                            {
                                AddOutfit(outfit, key);
                            }
                        }
                    }
                }
            }

            // Set assigns the same value again afterwards.
            CareerOutfitIndex = sdCore.CareerOutfitIndex;
        }

        /// <summary>
        /// Reads the snapshot that ExportSurgeryBlends writes. A missing or zero count leaves
        /// PreSurgeryFacialBlends as it was. The two body values fall back to -1 when absent.
        /// </summary>
        public void ImportSurgeryBlends(IPropertyStreamReader reader)
        {
            int numBlends = 0;

            if (reader.ReadInt32(kPreSurgeryFacialBlendsKey, out numBlends, 0))
            {
                if (numBlends != 0)
                {
                    // The array is sized from the stored count. Each element is a struct that is
                    // filled in place through the out parameters.
                    PreSurgeryFacialBlends = new SimOutfit.BlendInfo[numBlends];

                    for (int i = 0; i < numBlends; i++)
                    {
                        // the keys need to be in an order
                        // the same as in the SimOutfit ExportBlends function
                        UInt32 key = kPreSurgeryFacialBlendsKey + (uint)(i * 4) + 1;
                        // Blend i owns four consecutive keys starting at the count key plus 4*i
                        // plus 1. For i = 0 the group, type, instance and amount sit at offsets 1
                        // to 4 from the count key; for i = 1 they sit at 5 to 8. key++ steps
                        // through them in that fixed order.
                        reader.ReadUint32(key++, out PreSurgeryFacialBlends[i].key.GroupId, 0);
                        reader.ReadUint32(key++, out PreSurgeryFacialBlends[i].key.TypeId, 0);
                        reader.ReadUint64(key++, out PreSurgeryFacialBlends[i].key.InstanceId, 0);
                        reader.ReadFloat(key++, out PreSurgeryFacialBlends[i].amount, 0);

                    }
                }
            }

            // These reads run even when no blends exist. Because out parameters are always
            // assigned, both fields are overwritten with the stored value or -1.
            reader.ReadFloat(kPreSurgeryBodyFitnessKey, out PreSurgeryBodyFitness, -1);
            reader.ReadFloat(kPreSurgeryBodyWeightKey, out PreSurgeryBodyWeight, -1);
        }

        /// <summary>
        /// Writes the mirror image of ImportSurgeryBlends. With no blend array the count key is not
        /// written at all, and reading it back then leaves the array unchanged. Fitness and weight
        /// are written every time, including -1.
        /// </summary>
        public void ExportSurgeryBlends(IPropertyStreamWriter writer)
        {
            if (PreSurgeryFacialBlends != null)
            {
                writer.WriteInt32(kPreSurgeryFacialBlendsKey, PreSurgeryFacialBlends.Length);
                for (int i = 0; i < PreSurgeryFacialBlends.Length; ++i)
                {
                    // the keys need to be in an order
                    // the same as in the SimOutfit ExportBlends function
                    UInt32 key = kPreSurgeryFacialBlendsKey + (uint)(i * 4) + 1;
                    writer.WriteUint32(key++, PreSurgeryFacialBlends[i].key.GroupId);
                    writer.WriteUint32(key++, PreSurgeryFacialBlends[i].key.TypeId);
                    writer.WriteUint64(key++, PreSurgeryFacialBlends[i].key.InstanceId);
                    writer.WriteFloat(key++, PreSurgeryFacialBlends[i].amount);
                }
            }

            writer.WriteFloat(kPreSurgeryBodyFitnessKey, PreSurgeryBodyFitness);
            writer.WriteFloat(kPreSurgeryBodyWeightKey, PreSurgeryBodyWeight);
        }

        // -- Hair Colors -------------------------------------------------
        //
        public GeneticColor[] HairColors
        {
            // Returns four fresh copies, so editing the returned array or its colors does not
            // change this description; only assigning through the setter does.
            get
            {
                GeneticColor[] array = new GeneticColor[4];
                for (int i = 0; i < 4; i++)
                {
                    array[i] = new GeneticColor(mHairColors[i]);
                }
                return array;
            }
            // Copies the first four entries of value into the existing array, so value must hold
            // at least four.
            set
            {
                for (int i = 0; i < 4; i++)
                {
                    mHairColors[i] = new GeneticColor(value[i]);
                }
            }
        }

        public GeneticColor EyebrowColor
        {
            get
            {
                // While the flag is set, the eyebrow color mirrors hair slot 2. In either case a
                // copy is returned.
                return new GeneticColor(EyebrowsUseHairColor ? HairColors[2] : mEyebrowColor);
            }
            set
            {
                // Assigning a color ends the mirroring. Setting EyebrowsUseHairColor back to true
                // restores it and leaves this stored color for later.
                mEyebrowColor = new GeneticColor(value);
                mEyebrowsUseHairColor = false;
            }
        }

        public GeneticColor BodyHairColor
        {
            get
            {
                // Same rule as EyebrowColor, also mirroring hair slot 2.
                return new GeneticColor(BodyHairUsesHairColor ? HairColors[2] : mBodyHairColor);
            }
            set
            {
                mBodyHairColor = new GeneticColor(value);
                mBodyHairUsesHairColor = false;
            }
        }

        public GeneticColor[] FacialHairColors
        {
            get
            {
                GeneticColor[] array = new GeneticColor[4];
                for (int i = 0; i < 4; i++)
                {
                    // With the beard flag set, each facial slot copies the matching hair slot:
                    // slot 0 mirrors hair slot 0, and so on.
                    array[i] = new GeneticColor(BeardUsesHairColor ? HairColors[i] : mFacialHairColors[i]);
                }
                return array;
            }
            set
            {
                for (int i = 0; i < 4; i++)
                {
                    mFacialHairColors[i] = new GeneticColor(value[i]);
                }
                // Setting facial colors switches the beard to its own stored colors.
                mBeardUsesHairColor = false;
            }
        }

        /// <summary>
        /// Plain flag access. Unlike the color setters, these do not touch the stored colors, so
        /// setting a flag to true brings back mirroring without losing the custom color.
        /// </summary>
        public bool BeardUsesHairColor
        {
            get
            {
                return mBeardUsesHairColor;
            }
            set
            {
                mBeardUsesHairColor = value;
            }
        }

        public bool EyebrowsUseHairColor
        {
            get
            {
                return mEyebrowsUseHairColor;
            }
            set
            {
                mEyebrowsUseHairColor = value;
            }
        }

        public bool BodyHairUsesHairColor
        {
            get
            {
                return mBodyHairUsesHairColor;
            }
            set
            {
                mBodyHairUsesHairColor = value;
            }
        }

        public Color[] ActiveHairColors
        {
            get
            {
                Color[] array = new Color[4];
                for (int i = 0; i < 4; i++)
                {
                    // Each pass calls the HairColors getter, which builds a fresh four-copy array.
                    // The value read is the stored active color of slot i.
                    array[i] = HairColors[i].ActiveColor;
                }
                return array;
            }
            set
            {
                // An array shorter than four is ignored entirely, and a longer one contributes
                // only its first four entries. The colors are changed in place on the stored
                // objects.
                if (value.Length >= 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        mHairColors[i].ActiveColor = value[i];
                    }
                }
            }
        }

        public Color[] ActiveFacialHairColors
        {
            get
            {
                Color[] array = new Color[4];
                for (int i = 0; i < 4; i++)
                {
                    array[i] = FacialHairColors[i].ActiveColor;
                }
                return array;
            }
            set
            {
                // If we're trying to set the color we should probably use it instead of the hair color
                BeardUsesHairColor = false;
                // The beard flag was already cleared above, even when the array turns out too
                // short to apply.
                if (value.Length >= 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        mFacialHairColors[i].ActiveColor = value[i];
                    }
                }
            }
        }

        public Color ActiveEyebrowColor
        {
            get
            {
                return EyebrowColor.ActiveColor;
            }
            set
            {
                // The flag is cleared first so the getter reports the new color; otherwise it
                // would keep returning hair slot 2.
                EyebrowsUseHairColor = false;
                mEyebrowColor.ActiveColor = value;
            }
        }

        public Color ActiveBodyHairColor
        {
            get
            {
                return BodyHairColor.ActiveColor;
            }
            set
            {
                // Same ordering as ActiveEyebrowColor, for body hair.
                BodyHairUsesHairColor = false;
                mBodyHairColor.ActiveColor = value;
            }
        }

        /// <summary>
        /// Walks the outfit's parts and, for every hair-type part with a preset string, pushes the
        /// preset's colors through the Active* setters. Those setters clear the matching
        /// use-hair-color flag, so a preset on eyebrows, beard or body hair detaches it from the
        /// hair colors. When several parts of one kind carry presets, the last one processed wins.
        /// </summary>
        public void InitHairColors(SimOutfit outfit)
        {
            // Hair colors need to be initialized as they
            // could have been modified from the defaults (preset
            // eye/hair combinations do this.
            foreach (CASPart part in outfit.Parts)
            {
                switch (part.BodyType)
                {
                    case BodyTypes.Hair:
                    case BodyTypes.FacialHair:
                    case BodyTypes.Eyebrows:
                    case BodyTypes.BodyHairChest:
                    case BodyTypes.BodyHairBack:
                    case BodyTypes.BodyHairUpperArm:
                    case BodyTypes.BodyHairLowerArm:
                    case BodyTypes.BodyHairUpperLeg:
                    case BodyTypes.BodyHairLowerLeg:
                    case BodyTypes.BodyHairHands:
                    case BodyTypes.BodyHairFeet:
                        // A part whose preset is null or empty leaves the colors as they are.
                        string preset = outfit.GetPartPreset(part.Key);
                        if (!string.IsNullOrEmpty(preset))
                        {
                            switch (part.BodyType)
                            {
                                case BodyTypes.Hair:
                                    // The result goes to ActiveHairColors, which does nothing if
                                    // fewer than four colors come back.
                                    ActiveHairColors = CASUtils.ExtractHairColor(preset);
                                    break;
                                case BodyTypes.FacialHair:
                                    ActiveFacialHairColors = CASUtils.ExtractHairColor(preset);
                                    break;
                                case BodyTypes.Eyebrows:
                                    // Only the first extracted color is used, and a null result
                                    // skips the part.
                                    Color[] eyebrowColors = CASUtils.ExtractEyebrowColor(preset);
                                    if (eyebrowColors == null)
                                    {
                                        break;
                                    }
                                    ActiveEyebrowColor = eyebrowColors[0];
                                    break;
                                case BodyTypes.BodyHairChest:
                                case BodyTypes.BodyHairBack:
                                case BodyTypes.BodyHairUpperArm:
                                case BodyTypes.BodyHairLowerArm:
                                case BodyTypes.BodyHairUpperLeg:
                                case BodyTypes.BodyHairLowerLeg:
                                case BodyTypes.BodyHairHands:
                                case BodyTypes.BodyHairFeet:
                                    // Body hair presets are parsed with the eyebrow extractor and
                                    // likewise use only the first color.
                                    Color[] bodyHairColor = CASUtils.ExtractEyebrowColor(preset);
                                    if (bodyHairColor != null)
                                    {
                                        ActiveBodyHairColor = bodyHairColor[0];
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the live map, not a copy. Which map is returned follows the Pregnant morph at
        /// the moment of the call.
        /// </summary>
        public Hashtable GetCurrentOutfits()
        {
            if (IsUsingMaternityOutfits)
            {
                return mMaternityOutfits;
            }
            else
            {
                return mOutfits;
            }
        }

        /// <summary>
        /// Is the sim using there standard outfits, not pregnancy outfits.
        /// </summary>
        public bool IsUsingRegularOutfits
        {
            get
            {
                return !IsUsingMaternityOutfits;
            }
        }

        /// <summary>
        /// Is the sim using there maternity outfits
        /// </summary>
        public bool IsUsingMaternityOutfits
        {
            get
            {
                // Any positive Pregnant morph switches reads and default-map writes to the
                // maternity map. ForceSetBodyShape with a positive morphPregnant is one way this
                // happens.
                return mCurrentShape.Pregnant > 0;
            }
        }

        /// <summary>
        /// Searches the regular map first, then the maternity map, and returns the first category
        /// whose list holds the key, with its position. When the key is absent the result is None
        /// with index 0, so callers must test the category, not the index.
        /// </summary>
        public OutfitCategories GetOutfitCategoryFromResKey(ResourceKey outfitKey, out int outfitIndex)
        {
            foreach (OutfitCategories category in mOutfits.Keys)
            {
                if (mOutfits[category] != null)
                {
                    // index counts every entry in the list, so it matches the positions that
                    // GetOutfit and RemoveOutfit expect.
                    int index = 0;
                    foreach (SimOutfit outfit in mOutfits[category] as ArrayList)
                    {
                        if (outfit.Key == outfitKey)
                        {
                            outfitIndex = index;
                            return category;
                        }
                        index++;
                    }
                }
            }
            foreach (OutfitCategories category in mMaternityOutfits.Keys)
            {
                if (mMaternityOutfits[category] != null)
                {
                    int index = 0;
                    foreach (SimOutfit outfit in mMaternityOutfits[category] as ArrayList)
                    {
                        if (outfit.Key == outfitKey)
                        {
                            outfitIndex = index;
                            return category;
                        }
                        index++;
                    }
                }
            }
            outfitIndex = 0;
            return OutfitCategories.None;
        }

        /// <summary>
        /// Search for an outfit category from an outfit key
        /// It returns the first category found
        /// If you need the specific index call GetOutfitCategoryFromResKey(ResourceKey outfitKey, out int outfitIndex) instead.
        /// </summary>
        /// <param name="outfitKey"></param>
        /// <returns></returns>
        public OutfitCategories GetOutfitCategoryFromResKey(ResourceKey outfitKey)
        {
            // Same search order as the overload above, regular map first. When a key appears in
            // several categories, the one returned depends on the map's key enumeration order.
            foreach (OutfitCategories category in mOutfits.Keys)
            {
                if (mOutfits[category] != null)
                {
                    foreach (SimOutfit outfit in mOutfits[category] as ArrayList)
                    {
                        if (outfit.Key == outfitKey)
                        {
                            return category;
                        }
                    }
                }
            }
            foreach (OutfitCategories category in mMaternityOutfits.Keys)
            {
                if (mMaternityOutfits[category] != null)
                {
                    foreach (SimOutfit outfit in mMaternityOutfits[category] as ArrayList)
                    {
                        if (outfit.Key == outfitKey)
                        {
                            return category;
                        }
                    }
                }
            }
            return OutfitCategories.None;
        }

        /// <summary>
        /// This function removes hidden CAS parts and replaces those outfits
        /// with ones of the same components that doesn't have say parts
        /// </summary>
        /// <returns>If any outfits have been rebuilt</returns>
        public bool ReplaceHiddenCasParts()
        {
            // Both maps are processed. |= evaluates the second call regardless and keeps the
            // result true if either call rebuilt something.
            bool changed = ReplaceHiddenCasPartsForOutifts(mOutfits);
            changed |= ReplaceHiddenCasPartsForOutifts(mMaternityOutfits);
            return changed;
        }

        /// <summary>
        /// This function removes hidden CAS parts and replaces those outfits
        /// with ones of the same components that doesn't have say parts
        /// </summary>
        /// <returns>If any outfits have been rebuilt</returns>
        private bool ReplaceHiddenCasPartsForOutifts(OutfitCategoryMap outfits)
        {
            bool changed = false;

            // A null map is treated as nothing to rebuild.
            if (outfits == null)
            {
                return changed;
            }

            // This walks the map that was passed in.
            bool isMaternity = (outfits == mMaternityOutfits);
            // isMaternity, set just above by reference comparison, makes the remove and re-add
            // target the map being walked, whatever the current Pregnant morph.
            foreach (OutfitCategories category in outfits.Keys)
            {
                ArrayList outfitsIn = outfits[category] as ArrayList;

                if (outfitsIn != null)
                {
                    // One builder serves every outfit in the category. It is cleared after each
                    // outfit and disposed once the list is done.
                    SimBuilder outfitComponents = new SimBuilder();

                    for (int i = 0; i < outfitsIn.Count; ++i)
                    {
                        bool rebuildOutfit = false;

                        SimOutfit outfit = outfitsIn[i] as SimOutfit;

                        // The builder is loaded before scanning so that flagged parts can be
                        // removed from it. The outfit's own part list is not changed.
                        OutfitUtils.SetOutfit(outfitComponents, outfit, this);

                        foreach (CASPart caspart in outfit.Parts)
                        {
                            // The test is on bit 0x01000000 of the part's CategoryFlags.
                            if ((caspart.CategoryFlags & 0x01000000u) != 0)
                            {
                                // Part should be hidden replace it with a default part
                                rebuildOutfit = true;

                                outfitComponents.RemovePart(caspart);
                            }
                        }

                        if (rebuildOutfit == true)
                        {
                            // AddMissingParts fills the gaps left by the removed parts, for this
                            // category.
                            OutfitUtils.AddMissingParts(outfitComponents, category, this);

                            // The old outfit is removed at i with release set, so it is uncached
                            // unless another regular outfit shares its key. The rebuilt outfit is
                            // inserted back at i only when caching gave a valid key.
                            RemoveOutfit(category, i, true, isMaternity);

                            // The cache name combines the full name, category and index; for
                            // example, category Everyday at index 2 gives a name ending in
                            // _Everyday_2.
                            ResourceKey key = outfitComponents.CacheOutfit("ReplaceHiddenCasParts_" + FullName + "_" + category.ToString() + "_" + i.ToString());

                            if (key != ResourceKey.kInvalidResourceKey)
                            {
                                SimOutfit newOutfit = new SimOutfit(key);
                                AddOutfit(newOutfit, category, i, isMaternity);
                                changed = true;
                            }
                        }

                        outfitComponents.Clear();
                    }
                    outfitComponents.Dispose();
                }
            }
            return changed;
        }

        /// <summary>
        /// With no category, the outfit is appended to Everyday.
        /// </summary>
        public void AddOutfit(SimOutfit outfit)
        {
            AddOutfit(outfit, OutfitCategories.Everyday, false);
        }

        public void AddOutfit(SimOutfit outfit, OutfitCategories category)
        {
            AddOutfit(outfit, category, false);
        }

        /// <summary>
        /// isDefault puts the outfit at position 0, ahead of the others; otherwise it is appended.
        /// </summary>
        public void AddOutfit(SimOutfit outfit, OutfitCategories category, bool isDefault)
        {
            AddOutfit(outfit, category, isDefault ? 0 : kLastOutfitIndex);
        }

        /// <summary>
        /// Without an explicit map flag, the target map follows IsUsingMaternityOutfits at call
        /// time.
        /// </summary>
        public void AddOutfit(SimOutfit outfit, OutfitCategories category, int index)
        {
            AddOutfitInternal(outfit, category, index, IsUsingMaternityOutfits, false);
        }

        public void AddOutfit(SimOutfit outfit, OutfitCategories category, int index, bool bMaternity)
        {
            AddOutfitInternal(outfit, category, index, bMaternity, false);
        }

        /// <summary>
        /// Every add ends here. Aggregate and mask categories are silently ignored, invalid outfits
        /// are dropped unless ignoreInvalid is set, and the category list is created on first use.
        /// </summary>
        private void AddOutfitInternal(SimOutfit outfit, OutfitCategories category, int index, bool bMaternity, bool ignoreInvalid)
        {
            switch (category)
            {
                case OutfitCategories.None:
                case OutfitCategories.PrimaryCategories:
                case OutfitCategories.All:
                case OutfitCategories.CategoryMask:
                    return;
            }

            if (!outfit.IsValid && !ignoreInvalid)
            {
                return;
            }

            ArrayList outfits;
            if (bMaternity)
            {
                outfits = mMaternityOutfits[category] as ArrayList;
            }
            else
            {
                outfits = mOutfits[category] as ArrayList;
            }

            if (outfits == null)
            {
                outfits = new ArrayList();
                if (bMaternity)
                {
                    mMaternityOutfits[category] = outfits;
                }
                else
                {
                    mOutfits[category] = outfits;
                }
            }

            // kLastOutfitIndex appends. Any other index goes to ArrayList.Insert, which throws for
            // a negative index or one greater than the count: with three outfits, index 3 appends
            // and index 4 throws.
            if (index == kLastOutfitIndex)
            {
                outfits.Add(outfit);
            }
            else
            {
                outfits.Insert(index, outfit);
            }
        }


        /// <summary>
        /// Counts the list in the map that GetCurrentOutfits picks; a category with no list counts
        /// as 0.
        /// </summary>
        public int GetOutfitCount(OutfitCategories category)
        {
            ArrayList outfits = GetCurrentOutfits()[category] as ArrayList;

            if (outfits == null)
            {
                return 0;
            }
            return outfits.Count;
        }

        /// <summary>
        /// With both maps requested, the category is emptied in the regular map and then in the
        /// maternity map. Otherwise only the map chosen by the Pregnant morph is emptied.
        /// </summary>
        public void RemoveOutfits(OutfitCategories category, bool release, bool lookInBothMaternityAndRegularOutfits)
        {
            if (lookInBothMaternityAndRegularOutfits == true)
            {
                ArrayList outfits = GetOutfits(category, false);
                // Walking from the last index down means each RemoveAt leaves the positions still
                // to be visited unchanged. GetOutfits supplies an empty list when the category has
                // none, so the loop then does not run.
                for (int i = outfits.Count - 1; i >= 0; --i)
                {
                    RemoveOutfit(category, i, release, false);
                }

                ArrayList maternityOutfits = GetOutfits(category, true);
                for (int i = maternityOutfits.Count - 1; i >= 0; --i)
                {
                    RemoveOutfit(category, i, release, true);
                }
            }
            else
            {
                RemoveOutfits(category, release);
            }
        }

        public void RemoveOutfits(OutfitCategories category, bool release)
        {
            ArrayList outfits = GetOutfits(category);
            for (int i = outfits.Count - 1; i >= 0; --i)
            {
                RemoveOutfit(category, i, release);
            }
        }

        /// <summary>
        /// The target map follows the current Pregnant morph; the overload below names the map
        /// explicitly.
        /// </summary>
        public SimOutfit RemoveOutfit(OutfitCategories category, int index, bool release)
        {
            return RemoveOutfitInternal(category, index, release, IsUsingMaternityOutfits);
        }

        public SimOutfit RemoveOutfit(OutfitCategories category, int index, bool release, bool bMaternity)
        {
            return RemoveOutfitInternal(category, index, release, bMaternity);
        }

        /// <summary>
        /// Removes the entry at index and returns it. Returns null when the map has no list for the
        /// category or the index is past the end.
        /// </summary>
        private SimOutfit RemoveOutfitInternal(OutfitCategories category, int index, bool release, bool bMaternity)
        {
            ArrayList outfits;
            if (bMaternity)
            {
                outfits = mMaternityOutfits[category] as ArrayList;
            }
            else
            {
                outfits = mOutfits[category] as ArrayList;
            }

            if (outfits == null)
            {
                return null;
            }

            SimOutfit outfit = null;
            // For Special only, an index equal to the count is pulled back to the last entry: with
            // three special outfits, index 3 removes the one at 2.
            if ((index >= outfits.Count) && (index == outfits.Count) && (category == OutfitCategories.Special))
            {
                index = (outfits.Count - 1);
            }

            if (index < outfits.Count)
            {
                outfit = (SimOutfit)outfits[index];
                outfits.RemoveAt(index);

                if (release)
                {
                    // With release set, only the regular map is searched for another outfit with
                    // the same key. The removed outfit is uncached only when no such outfit
                    // remains, so a cached outfit that another entry still uses stays cached.
                    bool stillExists = true;
                    foreach (OutfitCategories key in mOutfits.Keys)
                    {
                        ArrayList list2 = mOutfits[key] as ArrayList;
                        if (list2 != null)
                        {
                            foreach (SimOutfit outfit2 in list2)
                            {
                                SimOutfit outfit3 = outfit2;
                                if (outfit3.Key == outfit.Key)
                                {
                                    stillExists = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (stillExists)
                    {
                        outfit.Uncache();
                    }
                }
            }
            return outfit;
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller alter this description. A
        /// missing category yields a new empty list that is not stored.
        /// </summary>
        public ArrayList GetOutfits(OutfitCategories category, bool maternity)
        {
            ArrayList outfits;

            if (maternity)
            {
                outfits = mMaternityOutfits[category] as ArrayList;
            }
            else
            {
                outfits = mOutfits[category] as ArrayList;
            }

            if (outfits == null)
            {
                return new ArrayList();
            }
            else
            {
                return outfits;
            }
        }

        public ArrayList GetOutfits(OutfitCategories category)
        {
            return GetOutfits(category, IsUsingMaternityOutfits);
        }

        /// <summary>
        /// For a pregnant sim in a category that allows maternity, the requested index is ignored
        /// and position 0 is used. A maternity outfit is first built from the first regular outfit
        /// if none exists yet. If the maternity list is still empty, the first regular outfit is
        /// used instead.
        /// </summary>
        public SimOutfit GetOutfit(OutfitCategories category, int index)
        {
            ArrayList outfits = null;

            if (IsUsingMaternityOutfits && AllowOutfitCategoryForPregnancy(category))
            {
                index = 0;
                BuildPregnantOutfit(category);
                outfits = mMaternityOutfits[category] as ArrayList;

                if (outfits != null && outfits.Count == 0)
                {
                    outfits = null;
                }
            }
            if (outfits == null)
            {
                outfits = mOutfits[category] as ArrayList;
            }

            // Out-of-range or negative indices return null rather than throwing. For example,
            // GetSpecialOutfit with an unregistered key passes -1 and gets null.
            if ((outfits == null) || (index < 0) || (outfits.Count <= index))
            {
                return null;
            }
            SimOutfit outfit = (SimOutfit)outfits[index];
            return outfit;
        }

        /// <summary>
        /// Returns the position of the first regular outfit with the key in that category, or -1.
        /// The maternity map is not searched.
        /// </summary>
        public int HasOutfit(OutfitCategories category, ResourceKey outfitKey)
        {
            ArrayList outfits = mOutfits[category] as ArrayList;

            if (outfits == null)
            {
                return -1;
            }

            for (int i = 0; i < outfits.Count; ++i)
            {
                SimOutfit outfit = outfits[i] as SimOutfit;
                if (outfit.Key == outfitKey)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds the category's maternity outfit from its first regular outfit. Does nothing when
        /// the category is excluded for pregnancy or has no regular outfits.
        /// </summary>
        private void BuildPregnantOutfit(OutfitCategories category)
        {
            if (!AllowOutfitCategoryForPregnancy(category))
            {
                return;
            }

            ArrayList outfits = mOutfits[category] as ArrayList;
            if ((outfits != null) && (outfits.Count > 0))
            {
                SimOutfit outfit = (SimOutfit)outfits[0];
                BuildPregnantOutfit(outfit, category);
            }
        }

        /// <summary>
        /// Only an empty maternity list receives an outfit, so each category holds at most one
        /// outfit built here, and later calls keep the first one.
        /// </summary>
        protected void BuildPregnantOutfit(SimOutfit outfit, OutfitCategories category)
        {
            if (!AllowOutfitCategoryForPregnancy(category))
            {
                return;
            }

            if (mMaternityOutfits[category] == null)
            {
                mMaternityOutfits[category] = new ArrayList();
            }

            ArrayList maternityOutfits = mMaternityOutfits[category] as ArrayList;

            if (maternityOutfits.Count == 0)
            {
                SimBuilder builder = new SimBuilder();
                builder.UseCompression = true;

                // The source outfit is loaded and adjusted for maternity in this category, then
                // cached under a name made from the category and the source key.
                OutfitUtils.SetOutfit(builder, outfit, this);
                OutfitUtils.MakePartsCategoryAppropriateForMaternity(builder, category, this);

                ResourceKey key = builder.CacheOutfit("maternity" + category.ToString() + "_" + outfit.Key.ToString());

                maternityOutfits.Add(new SimOutfit(key));
            }
        }

        /// <summary>
        /// When pregnant, the maternity version is built first, and only if that list is empty. The
        /// regular version is built when not pregnant, or during pregnancy when
        /// forceAddRegularOutfit is set, and is inserted at position 0 of the regular map.
        /// </summary>
        public void BuildOutfitWithMaternityIfNecessary(SimOutfit sourceOutfit, OutfitCategories category, bool forceAddRegularOutfit)
        {
            bool isMaternity = false;
            if (this.IsUsingMaternityOutfits)
            {
                isMaternity = true;
                BuildPregnantOutfit(sourceOutfit, category);
            }

            if (isMaternity == false || (isMaternity == true && forceAddRegularOutfit == true))
            {
                SimBuilder outfitComponents = new SimBuilder();
                outfitComponents.TextureSize = 1024;
                outfitComponents.UseCompression = true;

                // An invalid source adds nothing, but the builder is still disposed below.
                if (sourceOutfit.IsValid == true)
                {
                    OutfitUtils.SetOutfit(outfitComponents, sourceOutfit, this);

                    OutfitUtils.MakeCategoryAppropriate(outfitComponents, category, this);

                    // The cache name is made from age, elapsed ticks and category. The ticks part
                    // lets repeated calls for the same age and category produce different names.
                    ResourceKey key = outfitComponents.CacheOutfit(string.Format("BuildOutfitWithMaternityIfNcessary_{0}_{1}_{2}", outfitComponents.Age, Simulator.TicksElapsed(), category));

                    SimOutfit outfit = new SimOutfit(key);
                    AddOutfit(outfit, category, 0, false);
                }

                outfitComponents.Dispose();
            }
        }

        /// <summary>
        /// Empties the category's regular list from the end, uncaching each outfit through either
        /// SimDescription.SafeUncacheOutfit or a direct Uncache. The empty list stays in the map.
        /// </summary>
        public void ClearOutfits(OutfitCategories category, bool safeUncache)
        {
            ArrayList outfits = mOutfits[category] as ArrayList;

            if (outfits != null)
            {
                for (int i = outfits.Count - 1; i >= 0; --i)
                {
                    SimOutfit outfit = (SimOutfit)outfits[i];
                    outfits.RemoveAt(i);
                    if (safeUncache)
                    {
                        SimDescription.SafeUncacheOutfit(outfit);
                    }
                    else
                    {
                        outfit.Uncache();
                    }
                }
            }

            // Clearing Special also drops every special key, since the positions those keys record
            // no longer exist.
            if (category == OutfitCategories.Special)
            {
                ClearSpecialOutfitIndices();
            }
        }

        /// <summary>
        /// Empties every regular list through SimDescription.SafeUncacheOutfit, then clears the map
        /// itself. The special key dictionary is left as it is.
        /// </summary>
        public void AssertClearOutfitsUnsafeWorks()
        {
            foreach (OutfitCategories category in mOutfits.Keys)
            {
                ArrayList outfits = mOutfits[category] as ArrayList;

                if (outfits != null)
                {
                    for (int i = outfits.Count - 1; i >= 0; --i)
                    {
                        SimOutfit outfit = (SimOutfit)outfits[i];
                        outfits.RemoveAt(i);

                        SimDescription.SafeUncacheOutfit(outfit);
                    }
                }
            }

            mOutfits.Clear();
        }

        /// <summary>
        /// ClearOutfits(category) changes only list contents, not map keys, so enumerating the keys
        /// here stays valid. The map is emptied after the loop, and special keys are dropped if a
        /// Special list was present.
        /// </summary>
        public void ClearOutfits(bool safeUncache)
        {
            foreach (OutfitCategories category in mOutfits.Keys)
            {
                ClearOutfits(category, safeUncache);
            }
            mOutfits.Clear();
        }

        // This is used when the player decorates/renovates a lot. This removes any outfits the Sim owns
        // so that the new settings take effect immediately and CAS won't make them change outfits when
        // they go to the restroom
        public void ClearOutfitsExcept(OutfitCategories categoryToKeep, bool safeUncache)
        {
            // The kept category's list object is moved into a new map, and every other category is
            // cleared and uncached. Keys are therefore never deleted from the map being
            // enumerated. If Special is not the kept category, its key dictionary is cleared as
            // well.
            OutfitCategoryMap savedOutfits = new OutfitCategoryMap();
            foreach (OutfitCategories category in mOutfits.Keys)
            {
                if (category != categoryToKeep)
                {
                    ClearOutfits(category, safeUncache);
                }
                else
                {
                    savedOutfits[category] = mOutfits[category];
                }
            }
            mOutfits = savedOutfits;
        }

        public void ClearMaternityOutfits()
        {
            if (mMaternityOutfits == null)
            {
                return;
            }

            // The field points at a fresh map before any uncaching, so during the loop the
            // description already reports no maternity outfits. The old map is only read.
            OutfitCategoryMap copyOfOutfitMap = mMaternityOutfits;
            mMaternityOutfits = new OutfitCategoryMap();

            foreach (OutfitCategories category in copyOfOutfitMap.Keys)
            {
                ArrayList outfits = copyOfOutfitMap[category] as ArrayList;

                if (outfits != null)
                {
                    foreach (SimOutfit outfit in outfits)
                    {
                        SimDescription.SafeUncacheOutfit(outfit);
                    }
                }
            }
        }

        // We use this to add a bunch of 'special' outfits for use in various
        // places in the game. We need to add their indices and return the
        // index for easier lookup later on.
        public int AddSpecialOutfit(SimOutfit outfit, string key)
        {
            // String keys are hashed with ResourceUtils.HashString32, so a string and its hash
            // address the same entry.
            return AddSpecialOutfit(outfit, ResourceUtils.HashString32(key));
        }

        /// <summary>
        /// The IgnoreInvalid variants let an outfit that is not valid still be stored in the list.
        /// </summary>
        public int AddSpecialOutfitAndIgnoreInvalid(SimOutfit outfit, string key)
        {
            return AddSpecialOutfit(outfit, ResourceUtils.HashString32(key), true);
        }

        public int AddSpecialOutfitAndIgnoreInvalid(SimOutfit outfit, uint key)
        {
            return AddSpecialOutfit(outfit, key, true);
        }

        public int AddSpecialOutfit(SimOutfit outfit, uint key)
        {
            return AddSpecialOutfit(outfit, key, false);
        }

        // If a matching entry already exists, it'll return the existing
        // outfit index, otherwise it'll return a new one
        public int AddSpecialOutfit(SimOutfit outfit, uint key, bool ignoreInvalid)
        {
            // The candidate index is the current Special count in the map that the Pregnant morph
            // selects, which is where AddOutfitInternal appends. For example, with two special
            // outfits a new key is recorded as 2 and the outfit becomes entry 2.
            int newIndex = GetOutfitCount(OutfitCategories.Special);
            if (mSpecialOutfitIndices == null)
            {
                mSpecialOutfitIndices = new System.Collections.Generic.Dictionary<uint, int>();
            }

            // An existing key returns its recorded index, and the passed outfit is not stored.
            if (mSpecialOutfitIndices.ContainsKey(key))
            {
                newIndex = mSpecialOutfitIndices[key];
            }
            else
            {
                mSpecialOutfitIndices.Add(key, newIndex);
                AddOutfitInternal(outfit, OutfitCategories.Special, kLastOutfitIndex, IsUsingMaternityOutfits, ignoreInvalid);
            }
            return newIndex;
        }

        public SimOutfit GetSpecialOutfit(string key)
        {
            return GetSpecialOutfit(ResourceUtils.HashString32(key));
        }

        /// <summary>
        /// An unregistered key maps to -1, which GetOutfit turns into null.
        /// </summary>
        public SimOutfit GetSpecialOutfit(uint key)
        {
            return GetOutfit(OutfitCategories.Special, GetSpecialOutfitIndexFromKey(key));
        }

        public void RemoveSpecialOutfit(string key)
        {
            RemoveSpecialOutfit(ResourceUtils.HashString32(key));
        }

        /// <summary>
        /// This doesn't work for zombies because their looks are 
        /// different between casts. This should be changed so that the
        /// visual hashcode is used instead of names becauses names change
        /// per zombies...the contant throughout casts is the visual color!
        /// </summary>
        /// <param name="key"></param>
        public void RemoveSpecialOutfit(uint key)
        {
            // Removes the key, shifts every higher index down by one, then removes the list entry,
            // keeping keys and positions aligned. For example, with A at 0, B at 1 and C at 2,
            // removing B leaves A at 0 and C at 1.
            if (HasSpecialOutfit(key))
            {
                int index = mSpecialOutfitIndices[key];
                mSpecialOutfitIndices.Remove(key);
                // The keys are copied to a list first, so the loop changes values without
                // enumerating the live dictionary.
                foreach (uint outfitName in new List<uint>(mSpecialOutfitIndices.Keys))
                {
                    if (mSpecialOutfitIndices[outfitName] > index)
                    {
                        mSpecialOutfitIndices[outfitName]--;
                    }
                }
                RemoveOutfitInternal(OutfitCategories.Special, index, true, IsUsingMaternityOutfits);
            }
        }

        /// <summary>
        /// Drops every key recorded for index, then the list entry at that index. Unlike
        /// RemoveSpecialOutfit, it does not renumber the keys above it. SetSkinAndHairForAllOutfits
        /// re-adds the outfit under its key right after.
        /// </summary>
        public void RemoveSpecialOutfitAtIndex(int index)
        {
            List<uint> keysToRemove = new List<uint>();
            foreach (uint key in mSpecialOutfitIndices.Keys)
            {
                if (mSpecialOutfitIndices[key] == index)
                {
                    keysToRemove.Add(key);
                }
            }

            foreach (uint key in keysToRemove)
            {
                mSpecialOutfitIndices.Remove(key);
            }
            RemoveOutfitInternal(OutfitCategories.Special, index, true, IsUsingMaternityOutfits);

        }

        /// <summary>
        /// Only the key mapping is emptied; the list entries stay in place.
        /// </summary>
        public void ClearSpecialOutfitIndices()
        {
            if (mSpecialOutfitIndices != null)
            {
                mSpecialOutfitIndices.Clear();
            }
        }

        public bool HasSpecialOutfit(string key)
        {
            return HasSpecialOutfit(ResourceUtils.HashString32(key));
        }

        /// <summary>
        /// Returns false when no special outfit has ever been keyed, because the dictionary is
        /// created lazily.
        /// </summary>
        public bool HasSpecialOutfit(uint key)
        {
            return mSpecialOutfitIndices != null && mSpecialOutfitIndices.ContainsKey(key);
        }

        /// <summary>
        /// Checks only the regular map's Supernatural list.
        /// </summary>
        public bool HasSupernaturalOutfit(ResourceKey outfitKey)
        {
            bool found = false;
            if (mOutfits.ContainsKey(OutfitCategories.Supernatural))
            {
                ArrayList outfits = mOutfits[OutfitCategories.Supernatural] as ArrayList;

                if (outfits != null)
                {
                    foreach (SimOutfit outfit in outfits)
                    {
                        if (outfit.Key == outfitKey)
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }
            return found;
        }

        // Get the special outfit key for a given special outfit index
        public uint GetSpecialOutfitKeyForIndex(int index)
        {
            // A linear scan that returns the first key recorded at index. 0 comes back when no key
            // is recorded, which cannot be told apart from a key that really is 0.
            if (mSpecialOutfitIndices != null)
            {

                foreach (System.Collections.Generic.KeyValuePair<uint, int> key in mSpecialOutfitIndices)
                {
                    if (key.Value == index)
                    {
                        return key.Key;
                    }
                }
            }
            return 0;
        }

        // Get the special outfit index for a given string key
        public int GetSpecialOutfitIndexFromKey(uint key)
        {
            // Returns the recorded index, or kLastOutfitIndex when the key is unknown or no key
            // was ever added.
            int val;

            if (mSpecialOutfitIndices != null && mSpecialOutfitIndices.TryGetValue(key, out val))
            {
                return val;
            }

            return kLastOutfitIndex;
        }

        /// <summary>
        /// Use this function if you are trying to set the Sim's 
        /// body shape all at once and don't have individual morphs
        /// </summary>
        /// <param name="weight"></param>
        /// <param name="fitness"></param>
        public void ForceSetBodyShape(float weight, float fitness)
        {
            // Both shapes get the same values through the Weight and Fit setters. A positive
            // weight becomes Fat with Thin 0, and a negative one becomes Thin: weight -0.4 gives
            // Fat 0 and Thin 0.4.
            mCurrentShape.Weight = weight;
            mInitialShape.Weight = weight;
            mCurrentShape.Fit = fitness;
            mInitialShape.Fit = fitness;
        }

        /// <summary>
        /// This function enables you to modified all of the morphs at once
        /// without having each call get propagated to the Sim.
        /// </summary>
        /// <param name="morphFit"></param>
        /// <param name="morphThin"></param>
        /// <param name="morphFat"></param>
        /// <param name="morphPregnant"></param>
        public void ForceSetBodyShape(float morphFat, float morphFit, float morphThin, float morphPregnant)
        {
            // Fat, Thin and Pregnant are plain fields and change without events. Fit goes through
            // its setter on both shapes, which can send a fitness event when an Owner with a
            // created sim is set.
            mInitialShape.Fat = mCurrentShape.Fat = morphFat;
            mInitialShape.Fit = mCurrentShape.Fit = morphFit;
            mInitialShape.Thin = mCurrentShape.Thin = morphThin;
            mInitialShape.Pregnant = mCurrentShape.Pregnant = morphPregnant;
        }

        public bool AllowOutfitCategoryForPregnancy(OutfitCategories category)
        {
            // These six categories never get maternity versions; GetOutfit and BuildPregnantOutfit
            // fall back to regular outfits for them.
            switch (category)
            {
                case OutfitCategories.Athletic:
                case OutfitCategories.Pajamas:
                case OutfitCategories.Swimwear:
                case OutfitCategories.Outerwear:
                case OutfitCategories.Special:
                case OutfitCategories.Supernatural:
                    return false;
                default:
                    return true;
            }
        }

        public void ApplyBodyTypeToAllOutfits(SimOutfit uniformToApply, BodyTypes bodyType, string uniformTag)
        {
            // Categories are tested bitwise below, so this value acts as the mask of categories
            // left untouched.
            OutfitCategories skipCategories = OutfitCategories.Supernatural; //This is so we don't change the werewolf outfits.

            // The single body type becomes a one-bit component mask: a BodyTypes value of 3 gives
            // 1ul << 3, which is 8.
            ApplyBodyTypeToAllOutfits(uniformToApply, 1ul << (int)bodyType, uniformTag, null, skipCategories);
        }

        public void ApplyBodyTypeToAllOutfits(SimOutfit uniformToApply, ulong uniformComponents, string uniformTag)
        {
            OutfitCategories skipCategories = OutfitCategories.Supernatural; //This is so we don't change the werewolf outfits.

            ApplyBodyTypeToAllOutfits(uniformToApply, uniformComponents, uniformTag, null, skipCategories);
        }

        public void ApplyBodyTypeToAllOutfits(SimOutfit uniformToApply, BodyTypes bodyType, string uniformTag, SimBuilder builder)
        {
            OutfitCategories skipCategories = OutfitCategories.Supernatural; //This is so we don't change the werewolf outfits.

            ApplyBodyTypeToAllOutfits(uniformToApply, 1ul << (int)bodyType, uniformTag, builder, skipCategories);
        }

        /// <summary>
        /// Walks a snapshot of the regular categories, skipping any that share a bit with
        /// categoriesToSkipOver, and rebuilds each outfit with the uniform's components applied.
        /// Mermaids' Special outfits are handled by key, everything else by position.
        /// </summary>
        public void ApplyBodyTypeToAllOutfits(SimOutfit uniformToApply, ulong uniformComponents, string uniformTag, SimBuilder builder, OutfitCategories categoriesToSkipOver)
        {
            // Only a SimDescription can report mermaid status; for any other type isMermaid stays
            // false.
            SimDescription sim = this as SimDescription;

            bool isMermaid = sim != null ? sim.IsMermaid : false;

            foreach (OutfitCategories category in ListOfCategories)
            {
                if ((category & categoriesToSkipOver) == 0)
                {
                    if (category == OutfitCategories.Special && isMermaid == true)
                    {
                        ArrayList outfits = mOutfits[category] as ArrayList;

                        if (outfits != null)
                        {
                            // All keys are gathered before any outfit is replaced, because
                            // RemoveSpecialOutfit and AddSpecialOutfit renumber the dictionary,
                            // and index lookups made afterwards could return different keys.
                            List<uint> specialOutfitKeys = new List<uint>();

                            // retrieving the key for a given special outfit
                            for (int i = 0; i < outfits.Count; ++i)
                            {
                                uint key = GetSpecialOutfitKeyForIndex(i);

                                specialOutfitKeys.Add(key);
                            }

                            // we build the outfit with a given special key ID
                            foreach (uint key in specialOutfitKeys)
                            {
                                SimOutfit outfit = GetSpecialOutfit(key);

                                // The cache name includes the category, the special key and the
                                // tag.
                                ResourceKey resKey = OutfitUtils.ApplyUniformToOutfit(outfit, uniformToApply, this, uniformComponents, "ApplyBodyTypeToAllOutfits_" + category + "_" + key + "_" + uniformTag, builder);

                                SimOutfit newOutfit = new SimOutfit(resKey);
                                if (newOutfit.IsValid)
                                {
                                    // we remove the outfit with the given special key ID...
                                    RemoveSpecialOutfit(key);

                                    // ...and add it at the proper index, this is obviously necessary for
                                    // prexisting outfits(otherwise we would break all outfits) and also because
                                    // these functions mean that we can retrieve the outfit when we need it.
                                    // -----------------------------------------------------------------------
                                    AddSpecialOutfit(newOutfit, key);
                                }
                            }
                        }

                    }
                    else
                    {
                        ArrayList outfits = mOutfits[category] as ArrayList;

                        if (outfits != null)
                        {
                            for (int i = 0; i < outfits.Count; ++i)
                            {
                                // Each outfit is replaced at the same index only when the rebuilt
                                // outfit is valid; otherwise the old one stays.
                                SimOutfit outfit = outfits[i] as SimOutfit;

                                ResourceKey key = OutfitUtils.ApplyUniformToOutfit(outfit, uniformToApply, this, uniformComponents, "ApplyBodyTypeToAllOutfits_" + category + "_" + i + "_" + uniformTag, builder);

                                SimOutfit newOutfit = new SimOutfit(key);
                                if (newOutfit.IsValid)
                                {
                                    RemoveOutfit(category, i, true); // releases outfit
                                    AddOutfit(newOutfit, category, i);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Strips one body type from every regular outfit outside Supernatural. It uses the
        /// caller's builder, which is cleared for each outfit and left undisposed for the caller.
        /// </summary>
        public void RemoveBodyTypeOnAllOutfits(BodyTypes bodyType, SimBuilder builder)
        {
            foreach (OutfitCategories category in ListOfCategories)
            {
                if (category != OutfitCategories.Supernatural)
                {
                    ArrayList outfits = mOutfits[category] as ArrayList;

                    if (outfits != null)
                    {
                        for (int i = 0; i < outfits.Count; ++i)
                        {
                            SimOutfit outfit = outfits[i] as SimOutfit;

                            // The builder is reset and loaded with each outfit before removal.
                            // The result is cached even if nothing was removed.
                            builder.Clear();
                            OutfitUtils.SetOutfit(builder, outfit, this);
                            foreach (CASPart part in outfit.Parts)
                            {
                                if (part.BodyType == bodyType)
                                {
                                    builder.RemovePart(part);
                                }
                            }

                            // Category and index are joined without a separator, so Everyday and 0
                            // give a name ending in Everyday0. Every outfit is replaced, whether
                            // or not it had the part.
                            ResourceKey key = builder.CacheOutfit("ApplyBodyTypeToAllOutfits_" + category + i);

                            SimOutfit newOutfit = new SimOutfit(key);

                            RemoveOutfit(category, i, true);
                            AddOutfit(newOutfit, category, i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every regular outfit outside Supernatural with a new skin tone and, optionally,
        /// new hair and hair colors. Each outfit gets its own builder, which is disposed once the
        /// outfit is cached.
        /// </summary>
        public void SetSkinAndHairForAllOutfits(CASAgeGenderFlags simsAge, ResourceKey skinToneKey, float skinToneIndex, ResourceKey hairKey,
                                                bool randomHair, Color[] hairColors)
        {
            foreach (OutfitCategories category in this.ListOfCategories)
            {
                if (category != OutfitCategories.Supernatural)
                {
                    ArrayList outfits = Outfits[category] as ArrayList;

                    for (int i = 0; i < outfits.Count; ++i)
                    {
                        SimOutfit outfit = outfits[i] as SimOutfit;

                        SimBuilder builder = new SimBuilder();

                        builder.Clear();
                        builder.UseCompression = true;
                        builder.Age = simsAge;

                        OutfitUtils.SetAutomaticModifiers(builder);

                        // The outfit is loaded without passing this description.
                        OutfitUtils.SetOutfit(builder, outfit, null);
                        // randomHair wins over hairKey. The hair is removed and AddMissingParts
                        // fills it in for the Naked category; otherwise a valid hairKey replaces
                        // the hair part, and an invalid key keeps the existing hair.
                        if (randomHair == true)
                        {
                            builder.RemoveParts(BodyTypes.Hair);
                            OutfitUtils.AddMissingParts(builder, OutfitCategories.Naked, true, this, false);
                        }
                        else if (hairKey != ResourceKey.kInvalidResourceKey)
                        {
                            builder.RemoveParts(BodyTypes.Hair);
                            builder.AddPart(hairKey);
                        }

                        // Colors are injected after the hair choice, so they reach whichever hair
                        // part is now in place.
                        if (hairColors != null)
                        {
                            OutfitUtils.InjectHairColor(builder, hairColors, BodyTypes.Hair);
                        }

                        builder.SkinTone = skinToneKey;
                        builder.SkinToneIndex = skinToneIndex;

                        // Cache names are only the category and index, for example
                        // RebuiltOccult_Everyday_1.
                        ResourceKey key = builder.CacheOutfit(string.Format("RebuiltOccult_{0}_{1}", category, i));
                        builder.Dispose();

                        SimOutfit newOutfit = new SimOutfit(key);

                        // Special outfits are swapped by key. The key held for index i is read
                        // first, the entries at i are dropped, and AddSpecialOutfit appends the
                        // new outfit, recording it under that key with the current Special count
                        // as its index.
                        if (category == OutfitCategories.Special)
                        {
                            uint specialOutfitKey = GetSpecialOutfitKeyForIndex(i);
                            RemoveSpecialOutfitAtIndex(i);
                            AddSpecialOutfit(newOutfit, specialOutfitKey);
                        }
                        else
                        {
                            RemoveOutfit(category, i, true);
                            AddOutfit(newOutfit, category, i);
                       }
                    }
                }
            }
        }

        /// <summary>
        /// The invalid hair key, no random hair and null colors leave the hair alone, so only the
        /// skin tone changes.
        /// </summary>
        public void SetSkinToneForAllOutfits(CASAgeGenderFlags simsAge, ResourceKey skinToneKey, float skinToneIndex)
        {
            SetSkinAndHairForAllOutfits(simsAge, skinToneKey, skinToneIndex, ResourceKey.kInvalidResourceKey, false, null);
        }

        public void SetSkinToneForAllOutfits(CASAgeGenderFlags simsAge, CASSkinTones skinTone, float skinToneIndex)
        {
            // The enum value is cast to a 64-bit number and combined with a fixed number and zero
            // to form the skin tone key.
            ResourceKey key = new ResourceKey((ulong)skinTone, 0x0354796Au, 0);

            SetSkinToneForAllOutfits(simsAge, key, skinToneIndex);
        }

        /// <summary>
        /// Morph weights of a body, with Weight derived as Fat minus Thin. The Fit and Weight
        /// setters report each change as an incremental event when an Owner with a created sim is
        /// set.
        /// </summary>
        public struct BodyShape : IExportableContent
        {
            /// <summary>
            /// Property-stream keys for export. Pregnant has no key, so it is neither written nor
            /// read.
            /// </summary>
            private const uint kHashFat = 1183803290u;
            private const uint kHashFit = 1049582370u;
            private const uint kHashThin = 3191397080u;

            /// <summary>
            /// Owner is not exported. Without an owner, or before the owner's sim exists, the
            /// setters send no events.
            /// </summary>
            public SimDescription Owner;
            public float Fat;
            public float Thin; float mFit;
            public float Pregnant;

            public float Fit
            {
                get { return mFit; }
                set
                {
                    // delta is taken before the store: raising Fit from 0.2 to 0.5 sends +0.3, and
                    // an unchanged value sends nothing.
                    float delta = value - Fit;
                    mFit = value;

                    if ((delta != 0) && (Owner != null) && (Owner.CreatedSim != null))
                    {
                        EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kFitnessChanged, Owner.CreatedSim, null, delta));
                    }
                }
            }

            public float Weight
            {
                // For example, Weight 0.3 means Fat 0.3 and Thin 0, and Weight -0.2 means Fat 0
                // and Thin 0.2.
                get { return Fat - Thin; }
                set
                {
                    float delta = value - Weight;

                    // At most one of Fat and Thin is non-zero afterwards, and a zero weight clears
                    // both.
                    if (value > 0)
                    {
                        Fat = value;
                        Thin = 0.0f;
                    }
                    else
                    {
                        Fat = 0.0f;
                        Thin = -value;
                    }

                    if ((delta != 0) && (Owner != null) && (Owner.CreatedSim != null))
                    {
                        EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kWeightChanged, Owner.CreatedSim, null, delta));
                    }
                }
            }

            /// <summary>
            /// Writes three floats and always reports success.
            /// </summary>
            public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
            {
                // export
                writer.WriteFloat(kHashFat, Fat);
                writer.WriteFloat(kHashFit, Fit);
                writer.WriteFloat(kHashThin, Thin);

                return true;
            }

            public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
            {
                // import
                reader.ReadFloat(kHashFat, out Fat, 0);
                // mFit is read directly, so loading never sends a fitness event. Missing values
                // become 0.
                reader.ReadFloat(kHashFit, out mFit, 0);
                reader.ReadFloat(kHashThin, out Thin, 0);

                return true;
            }
        }

        // -- Accesors -----

        protected OutfitCategories[] ListOfCategories
        {
            // A snapshot of the regular map's keys, so loops over it can replace map entries
            // without enumerating the live key collection.
            get
            {
                OutfitCategories[] list = new OutfitCategories[mOutfits.Keys.Count];

                int index = 0;

                foreach (OutfitCategories category in mOutfits.Keys)
                {
                    list[index++] = category;
                }

                return list;
            }
        }

        public CASSupernaturalData SupernaturalData
        {
            get { return mSupernaturalData; }
        }

        /// <summary>
        /// Any existing data is dropped before a new object is created for the occult type.
        /// </summary>
        public void AddSupernaturalData(Sims3.UI.Hud.OccultTypes occultType)
        {
            if (mSupernaturalData != null)
            {
                RemoveSupernaturalData();
            }

            mSupernaturalData = CASSupernaturalData.Create(occultType);
        }

        public void RemoveSupernaturalData()
        {
            if (mSupernaturalData == null)
            {
                return;
            }

            mSupernaturalData = null;
        }

        /// <summary>
        /// Counts keyed special outfits, which need not match the Special list length.
        /// CopyAllOutfits walks this many indices.
        /// </summary>
        public int TotalSpecialOutfitsIndexed
        {
            get
            {
                if (mSpecialOutfitIndices == null)
                {
                    return 0;
                }
                else
                {
                    return mSpecialOutfitIndices.Count;
                }
            }
        }

        public Genealogy Genealogy
        {
            get { return mGenealogy; }
        }

        public IGenealogy CASGenealogy
        {
            get { return mGenealogy; }
            // A null assignment is ignored. A value that is not a Genealogy becomes null through
            // the as cast and clears the field.
            set
            {
                if (value == null)
                {
                    return;
                }

                mGenealogy = value as Genealogy;
            }
        }

        public Zodiac Zodiac
        {
            get
            {
                // The first read of an unset sign fixes a random one, so later reads return the
                // same sign. RandomUtil.GetInt receives 0 and LENGTH - 1 as bounds.
                if (mZodiacSign == Zodiac.LENGTH)
                {
                    mZodiacSign = (Zodiac)RandomUtil.GetInt(0, (int)Zodiac.LENGTH - 1);
                }

                return mZodiacSign;
            }
            set
            {
                // Assigning LENGTH never unsets a sign: it keeps the current one, or picks a
                // random one when none is set.
                if (value == Zodiac.LENGTH)
                {
                    if (mZodiacSign == Zodiac.LENGTH)
                    {
                        mZodiacSign = (Zodiac)RandomUtil.GetInt(0, (int)Zodiac.LENGTH - 1);
                    }

                    return;
                }

                if (mZodiacSign != value)
                {
                    mZodiacSign = value;
                }
            }
        }


        public string FirstName
        {
            get
            {
                // A name that is a localization key is shown in the current language; other names
                // come back as stored.
                if (Localization.HasLocalizationString(mFirstName) == true)
                {
                    return Localization.LocalizeString(mFirstName);
                }
                else
                {
                    return mFirstName;
                }
            }
            set
            {
                mFirstName = value;
                // The genealogy's name is rebuilt from FullName after each change. With no
                // genealogy, the name is only stored.
                if (mGenealogy != null)
                {
                    mGenealogy.Name = FullName;
                }
            }
        }

        public string LastName
        {
            get
            {
                if (Localization.HasLocalizationString(mLastName) == true)
                {
                    return Localization.LocalizeString(mLastName);
                }
                else
                {
                    return mLastName;
                }
            }
            set
            {
                mLastName = value;
                if (mGenealogy != null)
                {
                    mGenealogy.Name = FullName;
                }
            }
        }

        public string FirstNameUnlocalized
        {
            get { return mFirstName; }
        }

        public string LastNameUnlocalized
        {
            get { return mLastName; }
        }

        public string FullName
        {
            get
            {
                // Unicorns use the first name only; others combine the localized first and last
                // names through SimDescription.GetLocalizedFullName.
                if ((mSupernaturalData != null) && (mSupernaturalData.OccultType == OccultTypes.Unicorn))
                {
                    return FirstName;
                }
                else
                {
                    return SimDescription.GetLocalizedFullName(FirstName, LastName);
                }
            }
        }

        public string FullNameUnlocalized
        {
            get
            {
                // Raw first and last names are joined with all spaces removed: Ab Cd and Ef give
                // AbCdEf.
                string name = mFirstName + mLastName;
                name = name.Replace(" ", "");
                return name;
            }
        }

        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }

        public VoiceVariationType VoiceVariation
        {
            get { return mVoiceVariation; }
            set { mVoiceVariation = value; }
        }

        public float VoicePitchModifier
        {
            get { return mVoicePitchModifier; }
            set { mVoicePitchModifier = value; }
        }

        public TraitManager TraitManager
        {
            get { return mTraitManager; }
            set { mTraitManager = value; }
        }

        public ITraitManager ITraitManager
        {
            get { return mTraitManager; }
        }

        public OutfitCategoryMap Outfits
        {
            get { return mOutfits; }
            set { mOutfits = value; }
        }

        /// <summary>
        /// Virtual, and it reads and writes only the current shape, leaving the initial shape
        /// untouched.
        /// </summary>
        public virtual float Weight
        {
            get { return mCurrentShape.Weight; }
            set { mCurrentShape.Weight = value; }
        }

        public virtual float Fitness
        {
            get { return mCurrentShape.Fit; }
            set { mCurrentShape.Fit = value; }
        }

        public uint SimLifetimeWish
        {
            get { return LifetimeWish;}
            set { LifetimeWish = value; }
        }

        /// <summary>
        /// The base type has no wish node and returns null.
        /// </summary>
        public virtual IDreamAndPromise LifetimeWishNode
        {
            get
            {
                return null;
            }
        }

        public ResourceKey GeneticHairstyleKey
        {
            get { return mGeneticHairstyleKey; }
            set { mGeneticHairstyleKey = value; }
        }

        public ResourceKey[] GeneticBodyhairStyleKeys
        {
            // Returns the stored array, so element edits by callers change this description.
            get { return mGeneticBodyhairStyleKeys; }
            set { mGeneticBodyhairStyleKeys = value; }
        }

        public WorldName HomeWorld
        {
            get { return mHomeWorld; }
            set { mHomeWorld = value; }
        }

        public int CareerOutfitIndex
        {
            get { return mCurrentCareerOutfitIndex; }
            set { mCurrentCareerOutfitIndex = value; }
        }

        public float AlienDNAPercentage
        {
            get { return mAlienDNAPercentage; }
        }

        /// <summary>
        /// Writes the key count under property key 0 and each pair on the next two keys: the first
        /// pair's hash and index go under keys 1 and 2, the second pair's under 3 and 4. Pair order
        /// follows the dictionary's enumeration.
        /// </summary>
        public bool ExportSpecialOutfitIndicies(IPropertyStreamWriter writer)
        {
            int dictionaryCount = (mSpecialOutfitIndices != null) ? mSpecialOutfitIndices.Count : 0;
            writer.WriteInt32(0, dictionaryCount);

            if (mSpecialOutfitIndices != null)
            {
                uint dictionaryKeyBase = 0;
                foreach (System.Collections.Generic.KeyValuePair<uint, int> keypair in mSpecialOutfitIndices)
                {
                    writer.WriteUint32(++dictionaryKeyBase, keypair.Key);
                    writer.WriteInt32(++dictionaryKeyBase, keypair.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the layout that ExportSpecialOutfitIndicies writes, after clearing existing
        /// entries. A count of 0 or a missing count leaves the dictionary empty or null. Pair i is
        /// read from keys 2i+1 and 2i+2 and is added only when both reads succeed.
        /// </summary>
        public bool ImportSpecialOutfitIndicies(IPropertyStreamReader reader)
        {
            if (mSpecialOutfitIndices != null)
            {
                mSpecialOutfitIndices.Clear();
            }

            int dictionaryCount;
            reader.ReadInt32(0, out dictionaryCount, 0);

            if (dictionaryCount > 0)
            {
                if (mSpecialOutfitIndices == null)
                {
                    mSpecialOutfitIndices = new System.Collections.Generic.Dictionary<uint, int>();
                }

                for (uint i = 0; i < dictionaryCount; i++)
                {
                    uint dictionaryKeyBase = i * 2;

                    uint hashSet;
                    int indexSet;
                    if (reader.ReadUint32(dictionaryKeyBase + 1, out hashSet, 0) && reader.ReadInt32(dictionaryKeyBase + 2, out indexSet, 0))
                    {
                        // Dictionary.Add throws if the same hash appears twice in the stream.
                        mSpecialOutfitIndices.Add(hashSet, indexSet);
                    }
                }
            }


            return true;

        }
    }
}
