/*
 * Implements the photography skill a Sim owns: it loads per-level unlocks, per-size and per-style
 * costs and multipliers, and pose data from the "Photography" XML tables. It also scores each
 * photo as it is taken and keeps the records behind the skill journal and its lifetime
 * opportunities. A photo passes through OnPhotoTakenPreInstantiate, which updates subject,
 * collection, style and size records and the unique Sim, stranger and landmark lists, then
 * computes the photo's value and awards skill points. OnPhotoTakenPostInstantiate follows and
 * counts the photo. ParsePhotographyData must run before any unlock, cost or value lookup, because
 * those methods index static arrays and dictionaries it fills. The nested interactions let one Sim
 * ask another to pose, pick an object on the lot to photograph, and route to it and photograph or
 * point at it.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations; 
using Sims3.Gameplay.ActiveCareer;
using Sims3.Metadata;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.UI;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Skill subclass holding all per-Sim photography state; the static tables are shared by every
    /// instance and filled once by ParsePhotographyData.
    /// </summary>
    public class Photography : Skill
    {
        #region Constants

        /// <summary>
        /// Prefix for the skill's own strings; LocalizeString appends ":" and a name, so
        /// "PhotographsTaken" becomes "Gameplay/Skills/Photography:PhotographsTaken".
        /// </summary>
        public static readonly string sLocalizationKey = "Gameplay/Skills/Photography";
        /// <summary>
        /// Format string for table-driven strings; worksheet "Styles" and key "DrawingName" give
        /// "Gameplay/Excel/Photography/Styles:DrawingName".
        /// </summary>
        public static readonly string sExcelLocalizationKey = "Gameplay/Excel/Photography/{0}:{1}";

        //! Ideal number of photographs to have in your inventory at a time (camera or cell phone).
        // <summary>"The number of photos allowed in a Sim inventory."</summary>
        [Tunable]
        public static uint kMaxPhotosInSimInventory = 5;

        //! Cost to take a photo with a plain camera.
        // <summary>"The cost to take a photo with a plain camera"</summary>
        [Tunable]
        static public int kBaseCostToTakeNonSkillPhoto = 0;

        //! Cost to take a photo with a skilled camera.
        // <summary>"The cost to take a photo when skilled"</summary>
        [Tunable]
        static public int kBaseCostToTakeSkillPhoto = 5;

        //<summary>"Allow Sims without skill to use the TakePhoto keyboard shortcut"</summary>
        [Tunable]
        public static bool kAllowSimsWithoutSkillToUseKeyboardShortcut = true;

        //! The base skill gain per photograph.
        // <summary>"Base skill gain per photo"</summary>
        [Tunable]
        static public float kBaseSkillGainPerPhoto = 10f;

        //! The base value of a photograph without any bonuses.
        // <summary>"Base value per photo"</summary>
        [Tunable]
        static public int kBaseValuePerPhoto = 10;

        //! This factor multiplies the value of bad photos.
        // <summary>"    Value multiplier for bad photographs"</summary>
        [Tunable]
        static public float kBadPhotoValueMultiplier = 0.1f;

        //! Apply this multiplier to the value of photographs if the sim has completed this opportunity.
        // <summary>"    Lifetime Opp Photog value multiplier (1=no bonus)"</summary>
        [Tunable]
        static public float kLifetimeOppPhotogMultiplier = 1.25f;

        //! The step bonus skill gain for the first photo of the day of the same subject (only for non-brand new photos).
        // <summary>"Daily skill gain bonus for first photo of a subject (ex: 0.20=20%)."</summary>
        [Tunable]
        static public float kFirstShotOfTheDaySkillGainMultiplier = 0.20f;

        //! The step bonus value multiplier for the first photo of the day of the same subject (only for non-brand new photos)..
        // <summary>"Daily value bonus for first photo of a subject (ex: 0.20=20%)."</summary>
        [Tunable]
        static public float kFirstShotOfTheDayValueMultiplier = 0.20f;

        // <summary>Styles that the user can choose.</summary>
        [Tunable]
        static public PaintingStyle[] kEnabledPhotographStyles = new PaintingStyle[]{
            PaintingStyle.Drawing,
            PaintingStyle.Watercolor,
            PaintingStyle.Painting,
            PaintingStyle.PopArt
        };

        //<summary>Photograph sizes that the user can choose</summary>
        [Tunable]
        static public PhotographSize[] kEnabledPhotographSizes = new PhotographSize[]{
            PhotographSize.Small,
            PhotographSize.Medium,
            PhotographSize.Large,
            PhotographSize.Panorama
        };

        // <summary>"How many ancient coins are awarded for new bonus subject captures?"</summary>
        [Tunable]
        static public int kAncientCoinsPerBonusSubjectCaptured = 2;

        //<summary>"Lifetime Opportunity: Photog: number of unique captured subjects required."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Photog: number of unique captured subjects required.")]
        public static int kOppPhotogSubjectsCapturedForAward = 50;

        //<summary>"Lifetime Opportunity: Architecture Eye: number of unique captured landmarks required."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Architecture Eye: number of unique captured landmarks required.")]
        public static int kOppLandmarksCapturedForAward = 30;

        //<summary>"Lifetime Opportunity: Architecture Eye: value multiplier for pictures of landmarks."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Architecture Eye: value multiplier for pictures of landmarks.")]
        public static float kOppLandmarksValueMultiplier = 2.0f;

        //<summary>"Lifetime Opportunity: Human Form Expert: number of unique captured Sims required."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Human Form Expert: number of unique captured Sims required.")]
        public static int kOppSimsCapturedForAward = 55;

        //<summary>"Lifetime Opportunity: Human Form Expert: gain in LTR with photographed Sims."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Human Form Expert: gain in LTR with photographed Sims.")]
        public static float kOppHumanFormExpertLTRGain = 20.0f;

        //<summary>"Lifetime Opportunity: Paparazzi: number of unique captured strangers required."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Paparazzi: number of unique captured strangers required.")]
        public static int kOppStrangersCapturedForAward = 70;

        //<summary>"Lifetime Opportunity: Paparazzi: value multiplier for pictures of strangers."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Paparazzi: value multiplier for pictures of strangers.")]
        public static float kOppPaparazziValueMultiplier = 2.0f;

        //<summary>"Lifetime Opportunity: Shutternut: number of completed collections required."</summary>
        [Tunable, TunableComment("Lifetime Opportunity: Shutternut: number of completed collections required.")]
        public static int kOppShutternutCollectionsCompletedForAward = 5;

        //<summary>"Override color for the subject name in the skill journal if you have taken the picture."</summary>
        [Tunable, TunableComment("Override color for the subject name in the skill journal if you have taken the picture.")]
        public static uint kSkillJournalNameTakenColor = 0xFF008140;
        #endregion

        #region Types
        /// <summary>
        /// Abilities granted by skill level; the SkillProgression table lists them by name in its
        /// FeatureUnlocks column and FeatureUnlocked checks them.
        /// </summary>
        public enum FeatureUnlock
        {
            ZoomUpgrade,
            TakePhotoOnObjects
        }

        /// <summary>
        /// Per-key tally shared by subject, collection, style and size tracking: how often it was
        /// captured, when last, the last grab, and a journal highlight state.
        /// </summary>
        [Persistable]
        private class SubjectRecord
        {
            /// <summary>
            /// Incremented only by UpdateRecord; zero means the record exists but nothing has been
            /// captured under it yet.
            /// </summary>
            public uint mCaptureCount;
            /// <summary>
            /// Highlight shown in the journal; SetUIState only raises it and ConsumeUIState resets
            /// it to None.
            /// </summary>
            public UIState mUIState;
            /// <summary>
            /// Compared with the current sim time by WouldBeNewToday and written by UpdateRecord on
            /// every capture.
            /// </summary>
            public DateAndTime mLastCaptured;
            /// <summary>
            /// Screen grab of the last capture; ExportSubjectRecord does not write it, so a record
            /// read back by ImportSubjectRecord starts with it null.
            /// </summary>
            public ScreenGrab mLastGrab;

            public uint CaptureCount
            {
                get { return mCaptureCount; }
            }

            /// <summary>
            /// True when the highlight is either of the two lower "new" levels; NewlyAvailable and
            /// NewlyCompleted do not count.
            /// </summary>
            public bool NewToday
            {
                get
                {
                    return mUIState == UIState.NewToday ||
                        mUIState == UIState.NewlyDiscovered;
                }
            }

            /// <summary>
            /// Raises the highlight but never lowers it, so a record marked NewlyDiscovered (2000)
            /// keeps that mark when a later UpdateRecord asks for NewToday (1000).
            /// </summary>
            public void SetUIState(UIState uiState)
            {
                if (uiState > mUIState)
                {
                    mUIState = uiState;
                }
            }

            /// <summary>
            /// Returns the pending highlight and clears it, so each highlight is reported once;
            /// SecondaryTabs relies on this to show "new" marks a single time.
            /// </summary>
            public UIState ConsumeUIState()
            {
                UIState result = mUIState;

                mUIState = UIState.None;

                return result;
            }

            /// <summary>
            /// Loads the image of the last grab through UIManager on every read; returns null if no
            /// grab has been stored.
            /// </summary>
            public UIImage LastPhotoImage
            {
                get
                {
                    if (mLastGrab != null)
                    {
                        return UIManager.LoadUIImage(mLastGrab.Key);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Kinds of thing a subject definition can ask to be counted; OnPhotoTakenPreInstantiate
        /// switches on each entry of the subject's TrackedStats.
        /// </summary>
        public enum TrackedStat
        {
            UniqueSims,
            Ghosts,
            Burglars,
            Landmarks
        }

        /// <summary>
        /// Numbered in rising priority so that plain "&gt;" comparisons pick the more important
        /// highlight; SetUIState and SecondaryTabs both depend on this order.
        /// </summary>
        public enum UIState : uint
        {
            None = 0,
            NewToday = 1000,
            NewlyDiscovered = 2000,
            NewlyAvailable = 3000,
            NewlyCompleted = 4000
        }

        /// <summary>
        /// Each ITrackedStat class below holds a back reference to the skill and builds its journal
        /// line on every read, so the text always reflects the live counters.
        /// </summary>
        private class PhotographsTaken : ITrackedStat
        {
            private Photography mSkill;

            public PhotographsTaken(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return Photography.LocalizeString("PhotographsTaken", mSkill.mNumPhotosTaken); }
            }
        }

        private class UniqueSimsPhotographed : ITrackedStat
        {
            private Photography mSkill;

            public UniqueSimsPhotographed(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // Shows the number of unique Sims photographed, taken from the size of the
                // mSimsCaptured list.
                get { return LocalizeString("UniqueSimsPhotographed", mSkill.mSimsCaptured.Count); }
            }
        }

        private class StrangersPhotographed : ITrackedStat
        {
            private Photography mSkill;

            public StrangersPhotographed(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                // mStatStrangers counts every stranger appearance, so this can exceed the number
                // of unique strangers held in mStrangersCaptured.
                get { return LocalizeString("StrangersPhotographed", mSkill.mStatStrangers); }
            }
        }

        private class LandmarksPhotographed : ITrackedStat
        {
            private Photography mSkill;

            public LandmarksPhotographed(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("LandmarksPhotographed", mSkill.mStatLandmarks); }
            }
        }

        private class GhostsPhotographed : ITrackedStat
        {
            private Photography mSkill;

            public GhostsPhotographed(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("GhostsPhotographed", mSkill.mStatGhosts); }
            }
        }

        private class BurglarsPhotographed : ITrackedStat
        {
            private Photography mSkill;

            public BurglarsPhotographed(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("BurglarsPhotographed", mSkill.mStatBurglars); }
            }
        }

        private class MoneySpent : ITrackedStat
        {
            private Photography mSkill;

            public MoneySpent(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("MoneySpent", mSkill.mStatMoneySpent); }
            }
        }

        private class MoneyEarnedStat : ITrackedStat
        {
            private Photography mSkill;

            public MoneyEarnedStat(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return LocalizeString("MoneyEarned", mSkill.mStatMoneyEarned); }
            }
        }

        /// <summary>
        /// Reports the subject with the highest capture count across mSubjectRecords.
        /// </summary>
        private class FavoriteSubject : ITrackedStat
        {
            private Photography mSkill;

            public FavoriteSubject(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get 
                {
                    uint HighestCount = 0;
                    string HighestKey = null;
                    
                    // Strict ">" keeps the first record met on a tie, so with equal counts the
                    // winner depends on dictionary enumeration order.
                    foreach (KeyValuePair<string, SubjectRecord> element in mSkill.mSubjectRecords)
                    {
                        if (element.Value.mCaptureCount > HighestCount)
                        {
                            HighestKey = element.Key;
                            HighestCount = element.Value.mCaptureCount;
                        }
                    }

                    // With no records, or only records with zero captures, the "none" string is
                    // shown instead of a subject name.
                    if (HighestCount == 0 || HighestKey == null)
                    {
                        return LocalizeString("FavoriteSubjectNone");
                    }

                    // Passes the subject's display name looked up from its key, plus the count, as
                    // the format arguments.
                    return LocalizeString("FavoriteSubject", PhotographySubjects.GetDefinitionName(HighestKey), HighestCount);
                }
            }
        }

        /// <summary>
        /// Same scan as FavoriteSubject but over mStyleRecords; NoStyle is only a placeholder and
        /// is never shown because HighestCount is checked first.
        /// </summary>
        private class FavoriteStyle : ITrackedStat
        {
            private Photography mSkill;

            public FavoriteStyle(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    uint HighestCount = 0;
                    PaintingStyle HighestKey = PaintingStyle.NoStyle;

                    foreach (KeyValuePair<PaintingStyle, SubjectRecord> element in mSkill.mStyleRecords)
                    {
                        if (element.Value.mCaptureCount > HighestCount)
                        {
                            HighestKey = element.Key;
                            HighestCount = element.Value.mCaptureCount;
                        }
                    }

                    if (HighestCount == 0)
                    {
                        return LocalizeString("FavoriteStyleNone");
                    }

                    return LocalizeString("FavoriteStyle", LocalizeStyleName(HighestKey), HighestCount);
                }
            }
        }

        /// <summary>
        /// Same scan over mSizeRecords; the Tiny placeholder is replaced by the first size with a
        /// nonzero count.
        /// </summary>
        private class FavoriteAspect : ITrackedStat
        {
            private Photography mSkill;

            public FavoriteAspect(Photography skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    uint HighestCount = 0;
                    PhotographSize HighestKey = PhotographSize.Tiny;

                    foreach (KeyValuePair<PhotographSize, SubjectRecord> element in mSkill.mSizeRecords)
                    {
                        if (element.Value.mCaptureCount > HighestCount)
                        {
                            HighestKey = element.Key;
                            HighestCount = element.Value.mCaptureCount;
                        }
                    }

                    if (HighestCount == 0)
                    {
                        return LocalizeString("FavoriteAspectNone");
                    }

                    return LocalizeString("FavoriteAspect", LocalizeSizeName(HighestKey), HighestCount);
                }
            }
        }

        /// <summary>
        /// Each ILifetimeOpportunity class below exposes one lifetime goal to the journal; it reads
        /// progress from the skill and stores its IsNew flag on the skill so the flag is saved and
        /// restored.
        /// </summary>
        private class OppPhotog : ILifetimeOpportunity
        {
            private Photography mSkill;

            public OppPhotog(Photography skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("PhotogTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Arguments are the required count and the current number of distinct subject
                    // keys recorded, which includes subjects that have a record.
                    return LocalizeString("PhotogDescription", kOppPhotogSubjectsCapturedForAward, mSkill.mSubjectRecords.Count);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("PhotogAchieved", mSkill.mSkillOwner);
                }
            }

            /// <summary>
            /// Writes through to the skill field, so clearing the flag from the journal persists
            /// through ExportContent.
            /// </summary>
            public bool IsNew
            {
                get
                {
                    return mSkill.mOppPhotogIsNew;
                }
                set
                {
                    mSkill.mOppPhotogIsNew = value;
                }
            }

            /// <summary>
            /// Reads the latched completion flag; it is only set by CheckForCompletedOpportunities.
            /// </summary>
            public bool Completed
            {
                get
                {
                    return mSkill.OppPhotogCompleted;
                }
            }
        }

        /// <summary>
        /// Lifetime goal for photographing distinct landmarks, counted by object id in
        /// mLandmarksCaptured.
        /// </summary>
        private class OppArchitectureEye : ILifetimeOpportunity
        {
            private Photography mSkill;

            public OppArchitectureEye(Photography skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("ArchitectureEyeTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Arguments are the required landmark count and the number of distinct
                    // landmark object ids captured so far.
                    return LocalizeString("ArchitectureEyeDescription", kOppLandmarksCapturedForAward, mSkill.mLandmarksCaptured.Count);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("ArchitectureEyeAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppArchitectureEyeIsNew;
                }
                set
                {
                    mSkill.mOppArchitectureEyeIsNew = value;
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.OppArchitectureEyeCompleted;
                }
            }
        }

        /// <summary>
        /// Lifetime goal for photographing distinct Sims, counted by description id in
        /// mSimsCaptured.
        /// </summary>
        private class OppHumanFormExpert : ILifetimeOpportunity
        {
            private Photography mSkill;

            public OppHumanFormExpert(Photography skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("HumanFormExpertTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Arguments are the required count and the number of distinct Sim description
                    // ids captured so far.
                    return LocalizeString("HumanFormExpertDescription", kOppSimsCapturedForAward, mSkill.mSimsCaptured.Count);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("HumanFormExpertAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppHumanFormExpertIsNew;
                }
                set
                {
                    mSkill.mOppHumanFormExpertIsNew = value;
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.OppHumanFormExpertCompleted;
                }
            }
        }

        /// <summary>
        /// Lifetime goal for photographing distinct Sims who have no relationship with the
        /// photographer, tracked in mStrangersCaptured.
        /// </summary>
        private class OppPaparazzi : ILifetimeOpportunity
        {
            private Photography mSkill;

            public OppPaparazzi(Photography skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("PaparazziTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Arguments are the required count and the number of distinct strangers
                    // captured so far.
                    return LocalizeString("PaparazziDescription", kOppStrangersCapturedForAward, mSkill.mStrangersCaptured.Count);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("PaparazziAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppPaparazziIsNew;
                }
                set
                {
                    mSkill.mOppPaparazziIsNew = value;
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.OppPaparazziCompleted;
                }
            }
        }

        /// <summary>
        /// Lifetime goal for completing a number of photo collections, counted in
        /// mCollectionsCompleted.
        /// </summary>
        private class OppShutternut : ILifetimeOpportunity
        {
            private Photography mSkill;

            public OppShutternut(Photography skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get
                {
                    return LocalizeString("ShutternutTitle");
                }
            }

            public string RewardDescription
            {
                get
                {
                    // Recounts first because mCollectionsCompleted holds uint.MaxValue until it
                    // has been counted, and that sentinel must not reach the displayed text.
                    mSkill.CheckForCompletedOpportunities();

                    return LocalizeString("ShutternutDescription", kOppShutternutCollectionsCompletedForAward,
                        mSkill.mCollectionsCompleted);
                }
            }

            public string AchievedDescription
            {
                get
                {
                    return LocalizeString("ShutternutAchieved", mSkill.mSkillOwner);
                }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppShutternutIsNew;
                }
                set
                {
                    mSkill.mOppShutternutIsNew = value;
                }
            }

            public bool Completed
            {
                get
                {
                    return mSkill.OppShutternutCompleted;
                }
            }
        }

        #endregion

        #region Static Localization Utility Methods

        /// <summary>
        /// Resolves a string under sLocalizationKey with no gender form.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Gender-aware variant; the caller supplies the gender directly.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Gender-aware variant taking the gender from the given Sim; actor must not be null.
        /// </summary>
        public static string LocalizeString(Sim actor, string name, params object[] parameters)
        {
            return Localization.LocalizeString(actor.IsFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Resolves a string from a named worksheet of the photography tables through
        /// sExcelLocalizationKey.
        /// </summary>
        public static string LocalizeExcelString(string worksheet, string key, params object[] args)
        {
            return Localization.LocalizeString(string.Format(sExcelLocalizationKey, worksheet, key), args);
        }

        /// <summary>
        /// Same as above but gender-aware through the given Sim; actor must not be null.
        /// </summary>
        public static string LocalizeExcelString(Sim actor, string worksheet, string key, params object[] args)
        {
            return Localization.LocalizeString(actor.IsFemale, string.Format(sExcelLocalizationKey, worksheet, key), args);
        }

        #endregion

        #region Public localization utility methods

        /// <summary>
        /// Builds the key from the enum name, so PaintingStyle.Watercolor looks up "WatercolorName"
        /// on the "Styles" worksheet; renaming an enum member changes its string key.
        /// </summary>
        public static string LocalizeStyleName(PaintingStyle style)
        {
            return LocalizeExcelString("Styles", style.ToString() + "Name");
        }

        /// <summary>
        /// Looks up the "&lt;Style&gt;Description" key on the "Styles" worksheet.
        /// </summary>
        public static string LocalizeStyleDescription(PaintingStyle style)
        {
            return LocalizeExcelString("Styles", style.ToString() + "Description");
        }

        /// <summary>
        /// Same naming rule on the "Sizes" worksheet, e.g. PhotographSize.Large looks up
        /// "LargeName".
        /// </summary>
        public static string LocalizeSizeName(PhotographSize size)
        {
            return LocalizeExcelString("Sizes", size.ToString() + "Name");
        }

        /// <summary>
        /// Looks up the "&lt;Size&gt;Description" key on the "Sizes" worksheet.
        /// </summary>
        public static string LocalizeSizeDescription(PhotographSize size)
        { 
            return LocalizeExcelString("Sizes", size.ToString() + "Description");
        }

        #endregion

        #region Member variables
        /// <summary>
        /// Journal stat objects, not saved; CreateSkillJournalInfo rebuilds them and TrackedStats
        /// returns this list as is.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;

        /// <summary>
        /// Lifetime opportunity wrappers, not saved; CreateSkillJournalInfo rebuilds them as well.
        /// </summary>
        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities;

        /// <summary>
        /// Total photos counted by OnPhotoTakenPostInstantiate; saved and merged on travel.
        /// </summary>
        private uint mNumPhotosTaken;

        /// <summary>
        /// uint.MaxValue means "not counted yet"; CheckForCompletedOpportunities replaces it with a
        /// real count by scanning every collection definition.
        /// </summary>
        private uint mCollectionsCompleted = uint.MaxValue;

        /// <summary>
        /// Running counters raised once per matching entity per photo, not deduplicated; the unique
        /// lists below hold the deduplicated ids.
        /// </summary>
        private uint mStatStrangers;
        private uint mStatLandmarks;
        private uint mStatGhosts;
        private uint mStatBurglars;
        /// <summary>
        /// Money counters raised only through SpentMoneyOnPhotography and
        /// EarnedMoneyFromPhotography.
        /// </summary>
        private uint mStatMoneySpent;
        private uint mStatMoneyEarned;

        /// <summary>
        /// Completion flags latch: once CheckForCompletedOpportunities sets one to true, it never
        /// clears it.
        /// </summary>
        private bool mOppPhotogCompleted;
        private bool mOppArchitectureEyeCompleted;
        private bool mOppHumanFormExpertCompleted;
        private bool mOppPaparazziCompleted;
        private bool mOppShutternutCompleted;

        /// <summary>
        /// Start true so each lifetime opportunity is shown as new until the journal clears it
        /// through IsNew.
        /// </summary>
        private bool mOppPhotogIsNew = true;
        private bool mOppArchitectureEyeIsNew = true;
        private bool mOppHumanFormExpertIsNew = true;
        private bool mOppPaparazziIsNew = true;
        private bool mOppShutternutIsNew = true;

        /// <summary>
        /// Keyed by subject definition key; holds one record per subject ever photographed, except
        /// the "nothing" subject, which is never added here.
        /// </summary>
        private Dictionary<string, SubjectRecord> mSubjectRecords;
        /// <summary>
        /// Keyed by collection key; entries are also created without captures by SkillLeveledUp and
        /// SecondaryTabs, so a zero count is normal here.
        /// </summary>
        private Dictionary<string, SubjectRecord> mCollectionRecords;
        /// <summary>
        /// Per-style and per-size tallies; unlike subjects these are updated for every photo, even
        /// one with no subject.
        /// </summary>
        private Dictionary<PaintingStyle, SubjectRecord> mStyleRecords;
        private Dictionary<PhotographSize, SubjectRecord> mSizeRecords;

        /// <summary>
        /// Distinct ids for the lifetime goals; Contains checks before Add keep each id once.
        /// </summary>
        private List<ulong> mSimsCaptured;
        private List<ulong> mLandmarksCaptured;
        private List<ulong> mStrangersCaptured;
        #endregion

        #region Photography methods

        /// <summary>
        /// Parameterless constructor kept private; Sims are given the skill through the SkillNames
        /// constructor or through Clone.
        /// </summary>
        private Photography() { }

        /// <summary>
        /// Leaves the record collections unset; Clone or ImportContent creates them before any
        /// photo can be recorded.
        /// </summary>
        public Photography(SkillNames skill) : base(skill) { }

        /// <summary>
        /// Indexed by skill level; each entry holds all styles unlocked at that level and at every
        /// level listed in earlier rows.
        /// </summary>
        private static PaintingStyle[][] sStyleUnlocks;

        private static PhotographSize[][] sSizeUnlocks;

        private static FeatureUnlock[][] sFeatureUnlocks;

        /// <summary>
        /// Per-level probability that a photo fails, read by FlipCoinForPhotoFailure.
        /// </summary>
        private static float[] sBadPhotoChances;

        /// <summary>
        /// Per-level value multiplier applied to every photo in OnPhotoTakenPreInstantiate.
        /// </summary>
        private static float[] sValueMultipliers;

        /// <summary>
        /// Costs and value multiplier per size and per style; GetCostToTakePhoto and the value
        /// calculation look up entries by key.
        /// </summary>
        private static Dictionary<PhotographSize, SizeData> sSizeData; 

        private static Dictionary<PaintingStyle, StyleData> sStyleData;

        /// <summary>
        /// Parallel lists: entry i of the styles pairs with weight i of the chances, and both are
        /// filled together in LoadStyleData.
        /// </summary>
        private static List<PaintingStyle> sFailureChanceStyles;

        private static List<float> sFailureChanceChances;

        /// <summary>
        /// Loads all static photography data; must run before any unlock, cost, value or pose
        /// lookup, and the subject definitions load last from the same database.
        /// </summary>
        public static void ParsePhotographyData()
        {
            XmlDbData database = XmlDbData.ReadData("Photography");

            // With no database every static table stays null, and later lookups into them would
            // fail.
            if (database == null)
            {
                return;
            }

            XmlDbTable table = null;

            database.Tables.TryGetValue("SkillProgression", out table);

            // Each loader returns at once when given a null table, so a missing table skips only
            // its own data.
            LoadSkillProgressionData(table);

            database.Tables.TryGetValue("Sizes", out table);

            LoadSizeData(table);

            database.Tables.TryGetValue("Styles", out table);

            LoadStyleData(table);

            database.Tables.TryGetValue("Poses", out table);

            // Pose data is owned by the nested Pose class but comes from the same database.
            Pose.LoadPoseData(table);

            PhotographySubjects.Startup(database);
        }

        /// <summary>
        /// Two passes over the rows: the first finds the highest level so the arrays can be sized,
        /// the second fills them.
        /// </summary>
        private static void LoadSkillProgressionData(XmlDbTable table)
        {
            if (table == null)
            {
                return;
            }

            int MaximumSkillLevel = 0;

            foreach (XmlDbRow row in table.Rows)
            {
                ProductVersion skuEnum;

                // A row without a parseable SKU is treated as base content and kept; a row naming
                // a product is kept only if that product is installed.
                if (!row.TryGetEnum<ProductVersion>("SKU", out skuEnum, ProductVersion.BaseGame) || GameUtils.IsInstalled(skuEnum))
                {
                    int CurrentSkillLevel = row.GetInt("SkillLevel");

                    if (CurrentSkillLevel > MaximumSkillLevel)
                    {
                        MaximumSkillLevel = CurrentSkillLevel;
                    }
                }
            }

            // Size is highest level + 1 so the arrays can be indexed directly by SkillLevel, e.g.
            // a top level of 10 gives 11 slots, 0 through 10.
            sStyleUnlocks = new PaintingStyle[MaximumSkillLevel + 1][];

            sSizeUnlocks = new PhotographSize[MaximumSkillLevel + 1][];

            sFeatureUnlocks = new FeatureUnlock[MaximumSkillLevel + 1][];

            sBadPhotoChances = new float[MaximumSkillLevel + 1];

            sValueMultipliers = new float[MaximumSkillLevel + 1];

            //  Unlocks accumulate from row to row.
            List<PaintingStyle> styleEnums = new List<PaintingStyle>();

            List<PhotographSize> sizeEnums = new List<PhotographSize>();

            List<FeatureUnlock> featureEnums = new List<FeatureUnlock>();

            // Second pass; the accumulating lists are not cleared between rows, so unlocks build
            // up in row order.
            foreach (XmlDbRow row in table.Rows)
            {
                ProductVersion skuEnum;

                if (!row.TryGetEnum<ProductVersion>("SKU", out skuEnum, ProductVersion.BaseGame) || GameUtils.IsInstalled(skuEnum))
                {
                    int currentSkillLevel = row.GetInt("SkillLevel");

                    List<string> styles = row.GetStringList("StyleUnlocks", ',', true);

                    foreach (string style in styles)
                    {
                        PaintingStyle styleEnum;

                        // Names that do not parse as a PaintingStyle are dropped rather than
                        // stored as NoStyle.
                        if (ParserFunctions.TryParseEnum<PaintingStyle>(style, out styleEnum, PaintingStyle.NoStyle))
                        {
                            styleEnums.Add(styleEnum);
                        }
                    }

                    // ToArray takes a snapshot, so if level 0 unlocks Drawing and level 3 adds
                    // Watercolor, level 3 holds both while level 0 keeps only Drawing.
                    sStyleUnlocks[currentSkillLevel] = styleEnums.ToArray();

                    List<string> sizes = row.GetStringList("SizeUnlocks", ',', true);

                    foreach (string size in sizes)
                    {
                        PhotographSize sizeEnum;

                        if (ParserFunctions.TryParseEnum<PhotographSize>(size, out sizeEnum, PhotographSize.Tiny))
                        {
                            sizeEnums.Add(sizeEnum);
                        }
                    }

                    // Same accumulation for sizes; unparseable names are skipped.
                    sSizeUnlocks[currentSkillLevel] = sizeEnums.ToArray();

                    List<string> features = row.GetStringList("FeatureUnlocks", ',', true);

                    foreach (string feature in features)
                    {
                        FeatureUnlock featureEnum;

                        if (ParserFunctions.TryParseEnum<FeatureUnlock>(feature, out featureEnum, FeatureUnlock.ZoomUpgrade))
                        {
                            featureEnums.Add(featureEnum);
                        }
                    }

                    // Same accumulation for features.
                    sFeatureUnlocks[currentSkillLevel] = featureEnums.ToArray();

                    // Failure chance and value multiplier are per level and do not accumulate
                    // across rows.
                    sBadPhotoChances[currentSkillLevel] = row.GetFloat("BadPhotoChance");

                    sValueMultipliers[currentSkillLevel] = row.GetFloat("ValueMultiplier");
                }
            }
        }

        /// <summary>
        /// One row of the Sizes table: flat costs for skilled and unskilled photographers and a
        /// value multiplier.
        /// </summary>
        private struct SizeData
        {
            public int NonSkillCost;
            public int SkillCost;
            public float ValueMultiplier;
        }

        /// <summary>
        /// Builds sSizeData from the Sizes table; rows whose Size column does not parse are
        /// ignored.
        /// </summary>
        private static void LoadSizeData(XmlDbTable table)
        {
            if (table == null)
            {
                return;
            }

            sSizeData = new Dictionary<PhotographSize, SizeData>();

            foreach (XmlDbRow row in table.Rows)
            {
                ProductVersion skuEnum;

                if (!row.TryGetEnum<ProductVersion>("SKU", out skuEnum, ProductVersion.BaseGame) || GameUtils.IsInstalled(skuEnum))
                {
                    PhotographSize size;

                    if (row.TryGetEnum<PhotographSize>("Size", out size, PhotographSize.Tiny))
                    {
                        SizeData sizeData = new SizeData();

                        sizeData.SkillCost = row.GetInt("SkillCost");
                        sizeData.NonSkillCost = row.GetInt("NonSkillCost");
                        sizeData.ValueMultiplier = row.GetFloat("ValueMultiplier");

                        // Indexer assignment, so a later row for the same size replaces an earlier
                        // one instead of throwing.
                        sSizeData[size] = sizeData;
                    }
                }
            }
        }

        /// <summary>
        /// One row of the Styles table, with the same fields as SizeData.
        /// </summary>
        private struct StyleData
        {
            public int NonSkillCost;
            public int SkillCost;
            public float ValueMultiplier;
        }

        /// <summary>
        /// Builds sStyleData and the weighted list FlipCoinForPhotoFailure draws failed styles
        /// from.
        /// </summary>
        private static void LoadStyleData(XmlDbTable table)
        {
            if (table == null)
            {
                return;
            }

            sStyleData = new Dictionary<PaintingStyle, StyleData>();

            sFailureChanceStyles = new List<PaintingStyle>();

            sFailureChanceChances = new List<float>();

            foreach (XmlDbRow row in table.Rows)
            {
                ProductVersion skuEnum;

                if (!row.TryGetEnum<ProductVersion>("SKU", out skuEnum, ProductVersion.BaseGame) || GameUtils.IsInstalled(skuEnum))
                {
                    PaintingStyle styleEnum;

                    if (row.TryGetEnum<PaintingStyle>("Style", out styleEnum, PaintingStyle.NoStyle))
                    {
                        StyleData styleData = new StyleData();

                        styleData.SkillCost = row.GetInt("SkillCost");
                        styleData.NonSkillCost = row.GetInt("NonSkillCost");
                        styleData.ValueMultiplier = row.GetFloat("ValueMultiplier");

                        // A duplicate style row replaces the earlier data, but both rows still get
                        // an entry in the failure lists below.
                        sStyleData[styleEnum] = styleData;
                        
                        sFailureChanceStyles.Add(styleEnum);
                        // A row without a UseForFailureChance value gets weight 0.
                        sFailureChanceChances.Add(row.GetFloat("UseForFailureChance", 0.0f));
                    }
                }
            }
        }

        /// <summary>
        /// Gives the clone its own empty record collections so it starts fresh instead of sharing
        /// records with the source skill.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            Photography result = base.Clone(owner) as Photography;

            result.mSubjectRecords = new Dictionary<string, SubjectRecord>();
            result.mCollectionRecords = new Dictionary<string, SubjectRecord>();
            result.mStyleRecords = new Dictionary<PaintingStyle, SubjectRecord>();
            result.mSizeRecords = new Dictionary<PhotographSize, SubjectRecord>();

            result.mSimsCaptured = new List<ulong>();
            result.mLandmarksCaptured = new List<ulong>();
            result.mStrangersCaptured = new List<ulong>();

            return result;
        }

        /// <summary>
        /// Static form usable when the Sim has no photography skill; then only Drawing is treated
        /// as unlocked.
        /// </summary>
        public static bool StyleUnlocked(Photography skill, PaintingStyle style)
        {
            if (skill == null)
            {
                return style == PaintingStyle.Drawing;
            }

            return skill.StyleUnlocked(style);
        }

        /// <summary>
        /// Checks the accumulated unlock array for the current level; SkillLevel must lie within
        /// the array loaded by LoadSkillProgressionData.
        /// </summary>
        public bool StyleUnlocked(PaintingStyle style)
        {
            PaintingStyle[] styles = sStyleUnlocks[SkillLevel];

            // The scan direction does not affect the result; it stops at the first match.
            for (int i = styles.Length - 1; i >= 0; i--)
            {
                if (styles[i] == style)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Without the skill, only the Small size is treated as unlocked.
        /// </summary>
        public static bool SizeUnlocked(Photography skill, PhotographSize size)
        {
            if (skill == null)
            {
                return size == PhotographSize.Small;
            }

            return skill.SizeUnlocked(size);
        }

        /// <summary>
        /// Same lookup as StyleUnlocked, over the size array for the current level.
        /// </summary>
        public bool SizeUnlocked(PhotographSize size)
        {
            PhotographSize[] sizes = sSizeUnlocks[SkillLevel];

            for (int i = sizes.Length - 1; i >= 0; i--)
            {
                if (sizes[i] == size)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Without the skill, no feature is unlocked.
        /// </summary>
        public static bool FeatureUnlocked(Photography skill, FeatureUnlock feature)
        {
            if (skill == null)
            {
                return false;
            }

            return skill.FeatureUnlocked(feature);
        }

        /// <summary>
        /// Same lookup as StyleUnlocked, over the feature array for the current level.
        /// </summary>
        public bool FeatureUnlocked(FeatureUnlock feature)
        {
            FeatureUnlock[] features = sFeatureUnlocks[SkillLevel];

            for (int i = features.Length - 1; i >= 0; i--)
            {
                if (features[i] == feature)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Converts the grab's frame index to a size by adding one, so frame 0 maps to the enum
        /// value 1 and frame 1 to 2; the PhotographSize ordering has to follow the frame order.
        /// </summary>
        public static PhotographSize GetPhotographSizeForScreenGrab(ScreenGrab grab)
        {
            return (PhotographSize)(grab.Frame + 1);
        }

        /// <summary>
        /// Works out the cost of one photo from the base tuning, the size and style tables and the
        /// camera's extra cost, then truncates to an int.
        /// </summary>
        public static int GetCostToTakePhoto(Photography skill, ICamera camera, PhotographSize size, PaintingStyle style)
        {
            // Completing the Shutternut goal makes every photo free; the getter also refreshes the
            // opportunity flags as a side effect.
            if (skill != null && skill.OppShutternutCompleted)
            {
                return 0;
            }

            // Without a camera there is nothing to charge for.
            if (camera == null)
            {
                return 0;
            }

            float result;

            // The unskilled price applies when there is no skill or the camera gives no skill
            // gain.
            if (skill == null || camera.CameraTuning.SkillGainMultiplier == 0)
            {
                result = kBaseCostToTakeNonSkillPhoto;

                result += sSizeData[size].NonSkillCost;

                result += sStyleData[style].NonSkillCost;
            }
            else
            {
                // Phone sizes cost nothing on the skilled path, apart from the camera's extra cost
                // added below.
                if (size == PhotographSize.SmartPhone || size == PhotographSize.SmartPhoneHorizontal)
                {
                    //  A cell phone is an 'unlimited' supply of film
                    result = 0;
                }
                else
                {
                    // At default tuning, a size with SkillCost 3 and a style with SkillCost 2 cost
                    // 5 + 3 + 2 = 10; a size or style missing from the tables makes the dictionary
                    // lookup throw KeyNotFoundException.
                    result = kBaseCostToTakeSkillPhoto;

                    result += sSizeData[size].SkillCost;

                    result += sStyleData[style].SkillCost;
                }
            }

            // Added in every case that reaches here, including phone sizes.
            result += camera.CameraTuning.AdditionalCostToTakePhoto;

            // The cast truncates toward zero, so a total of 7.9 becomes 7.
            return (int)result;
        }

        /// <summary>
        /// Runs the base setup, then the tutorial lesson, trait modifier and NPC camera grant that
        /// come with gaining the skill.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            base.OnSkillAddition(suppressTNS);

            Tutorialette.TriggerLesson(Lessons.PhotographySkill, SkillOwner.CreatedSim);

            if (SkillOwner.TraitManager.HasElement(TraitNames.PhotographersEye))
            {
                // The modifier is additive, so the trait's multiplier minus one is added; a
                // multiplier of 1.5 would add 0.5 to the gain modifier.
                SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Photography, TraitTuning.PhotographersEyeSkillMultiplier - 1);
            }

            // Checks CreatedSim first, because a Sim description without an instantiated Sim has
            // no inventory to give a camera to.
            if (SkillOwner.CreatedSim != null && GameUtils.IsInstalled(ProductVersion.EP2) && SkillOwner.CreatedSim.IsNPC)
            {
                //The NPC version of this base game skill needs a camera or else they can never get points
                SkillOwner.CreatedSim.Inventory.ForceAdd(GlobalFunctions.CreateObjectOutOfWorld("CameraMedium"));
            }
        }
        #endregion

        #region Sims Method
        /// <summary>
        /// Runs the base fixup first and only recounts the opportunities if that succeeded.
        /// </summary>
        public override bool OnLoadFixup()
        {
            if (base.OnLoadFixup())
            {
                CheckForCompletedOpportunities();   //  In case opportunity support has been added since last save.

                return true;
            }

            return false;
        }
        #endregion

        #region Opportunity support

        /// <summary>
        /// Reads the first required item's comma-separated data as subject, world, then an optional
        /// minimum value and an optional flag; values not present in the string leave the ref
        /// arguments unchanged.
        /// </summary>
        public static void ParseOpportunityTargetInteractionItemData(Opportunity op, ref string subject, 
            ref WorldName location, ref int minValue, ref string useOpTarget)
        {
            string[] Words = null;
            // Fewer than two words leaves every ref argument untouched.
            if (ParserFunctions.ParseCommaSeparatedString(op.SharedData.mRequiredItems[0].mTargetInteractionItemData, 
                out Words, false
            ) && Words.Length >= 2)
            {
                subject = Words[0];

                // If the world name does not parse, location receives (WorldName)(-1).
                ParserFunctions.TryParseEnum<WorldName>(Words[1], out location, (WorldName)(-1));
                if (Words.Length >= 3)
                {
                    // int.Parse throws FormatException if the third word is not an integer.
                    minValue = int.Parse(Words[2]);
                }

                if (Words.Length >= 4)
                {
                    useOpTarget = Words[3];
                }
            }
        }

        #endregion

        #region Event hooking

        /// <summary>
        /// Called after the photo object exists: announces the event with the photo and counts it.
        /// </summary>
        public void OnPhotoTakenPostInstantiate(Sim Actor, IPhotograph photo)
        {
            EventTracker.SendEvent(EventTypeId.kTookPhoto, Actor, photo);

            mNumPhotosTaken++;
        }

        /// <summary>
        /// True if the subject has no record or a record with zero captures.
        /// </summary>
        public bool WouldBeNewSubject(SubjectDefinition definition)
        {
            string subjectKey = definition.Key;

            SubjectRecord subjectRecord;
            if (!mSubjectRecords.TryGetValue(subjectKey, out subjectRecord))
            {
                return true;
            }

            return subjectRecord.mCaptureCount == 0;
        }
        
        /// <summary>
        /// A subject with no record counts as new today; otherwise the date test on its record
        /// decides.
        /// </summary>
        public bool WouldBeNewToday(SubjectDefinition definition)
        {
            string subjectKey = definition.Key;

            SubjectRecord subjectRecord;
            if (!mSubjectRecords.TryGetValue(subjectKey, out subjectRecord))
            {
                return true;
            }

            return WouldBeNewToday(subjectRecord);
        }

        /// <summary>
        /// Records one photo and works out its value and skill gain; value is an out parameter, and
        /// skill points are awarded here through AddPoints.
        /// </summary>
        public void OnPhotoTakenPreInstantiate(Sim Actor, ICamera camera, ScreenGrab grab, SubjectDefinition definition,
            SubjectScoringFunctionResult result, bool badPhoto, out int value, out bool newSubject, out bool firstShotTodayOfSubject)
        {
            PaintingStyle style = grab.Style;

            // The size comes from the grab's frame, so style and size are both taken from the grab
            // rather than from the camera.
            PhotographSize size = GetPhotographSizeForScreenGrab(grab);

            string subjectKey = definition.Key;

            string collectionKey = definition.Collection.Key;

            newSubject = false;

            firstShotTodayOfSubject = false;

            /*  It's possible for this subject to be 'Nothing', which must include:
             *      [animals]/nothing
             *      portraits/people/peoplenothing
             *      [buildings]/nothing
             *      The user has not ever been in the viewfinder mode long enough, and the camera's viewfinder gives it nothing.
             *      A non-skill photo was taken.
             */
            SubjectRecord subjectRecord;

            // Stays false for the "nothing" subject, so a photo without a subject never uses the
            // complete-collection multiplier.
            bool completedCollection = false;

            // The "nothing" subject skips all subject and collection tracking; style and size are
            // still tracked below.
            if (subjectKey != PhotographySubjects.NothingKey)
            {
                //  track the fact you took this picture.
                if (!mSubjectRecords.TryGetValue(subjectKey, out subjectRecord))
                {
                    // A first capture is marked NewlyDiscovered before UpdateRecord, so that mark
                    // outranks the NewToday mark UpdateRecord would set.
                    subjectRecord = new SubjectRecord();

                    subjectRecord.SetUIState(UIState.NewlyDiscovered);

                    // Awards any bonus coins before the record is stored, so the subject counts as
                    // captured only after OnNewSubjectCaptured returns.
                    OnNewSubjectCaptured(Actor, definition, camera);

                    mSubjectRecords[subjectKey] = subjectRecord;

                    // Called after the record is added so the new count is visible to it.
                    TestForNewLifetimeOpp();
                }

                // Must be read before UpdateRecord, because UpdateRecord sets the last capture
                // time to now, after which the test would always be false.
                firstShotTodayOfSubject = WouldBeNewToday(subjectRecord);

                UpdateRecord(subjectRecord, grab);

                newSubject = subjectRecord.mCaptureCount == 1;  //  if only once, we've just taken the first one.

                //  did this picture taking log a 'new collection completed'?
                if (!mCollectionRecords.TryGetValue(collectionKey, out subjectRecord))
                {
                    subjectRecord = new SubjectRecord();

                    mCollectionRecords[collectionKey] = subjectRecord;
                }

                // Creating the collection record does not count as discovering it; only the first
                // photo that lands in it does.
                if (subjectRecord.mCaptureCount == 0) //  i.e. was not taken before this picture
                {
                    subjectRecord.SetUIState(UIState.NewlyDiscovered);

                    OnNewCollectionDiscovered(Actor, definition.Collection, definition, camera);
                }

                // The collection record is counted on every photo of any of its subjects, so its
                // count is the number of photos in the collection, not the number of distinct
                // subjects.
                UpdateRecord(subjectRecord, grab);

                // Evaluated after the subject record has been updated, so the photo being recorded
                // can be the one that completes the collection.
                completedCollection = HasCompletedCollection(collectionKey);

                // A completion is counted only on the photo that captures a new subject, so later
                // photos in an already completed collection do not raise mCollectionsCompleted
                // again.
                if (newSubject)
                {
                    if (completedCollection)
                    {
                        subjectRecord.SetUIState(UIState.NewlyCompleted);

                        // If no count has been made yet the field still holds uint.MaxValue here,
                        // and the increment wraps it in unchecked arithmetic.
                        ++(mCollectionsCompleted);

                        TestForNewLifetimeOpp();
                    }
                }
            }

            //  track by style anyway, even if no subject was there.
            if (!mStyleRecords.TryGetValue(style, out subjectRecord))
            {
                subjectRecord = new SubjectRecord();

                mStyleRecords[style] = subjectRecord;
            }

            UpdateRecord(subjectRecord, grab);

            //  track by size anyway, even if no subject was there.
            if (!mSizeRecords.TryGetValue(size, out subjectRecord))
            {
                subjectRecord = new SubjectRecord();

                mSizeRecords[size] = subjectRecord;
            }

            UpdateRecord(subjectRecord, grab);

            // Value is (base + bonuses) × product of multipliers, and skill gain is (base + bonus)
            // × camera multiplier; the float locals below accumulate both.
            float finalSkillGain = kBaseSkillGainPerPhoto;

            float skillGainBonus = 0.0f;

            float skillGainMultiplier = 1.0f;

            float finalValue = kBaseValuePerPhoto;

            float valueBonus = 0.0f;

            float valueMultiplier = 1.0f;

            // The camera's value multiplier applies to every photo, with or without a subject.
            ApplyMultiplier(ref valueMultiplier, camera.CameraTuning.ValueMultiplier, "Value", "CameraTuning");

            // A new subject gets the full subject bonus; a repeat subject gets a fraction only on
            // its first photo of the day, and otherwise no bonus.
            if (newSubject)
            {
                ApplyBonus(ref skillGainBonus, definition.SkillPoints, "Skill Gain", "Subject Tuning (New Subject)");

                ApplyBonus(ref valueBonus, definition.Value, "Value", "Subject Tuning (New Subject)");
            }
            else if (firstShotTodayOfSubject)
            {
                // With default tuning and a subject worth 40 value and 30 skill points, the first
                // repeat photo of the day adds 40 × 0.2 = 8 value and 30 × 0.2 = 6 skill points.
                ApplyBonus(ref skillGainBonus, definition.SkillPoints * kFirstShotOfTheDaySkillGainMultiplier, "Skill Gain", "Subject Tuning (First Time Today)");

                ApplyBonus(ref valueBonus, definition.Value * kFirstShotOfTheDayValueMultiplier, "Value", "Subject Tuning (First Time Today)");
            }

            if (badPhoto)
            {
                // A bad photo keeps only 0.1 of its value at default tuning, e.g. 50 × 0.1 = 5.
                ApplyMultiplier(ref valueMultiplier, kBadPhotoValueMultiplier, "Value", "Bad Photo (kBadPhotoValueMultiplier)");
            }

            // Indexes by the current level, so the progression table must cover it; size and style
            // lookups below need entries in the loaded tables.
            ApplyMultiplier(ref valueMultiplier, sValueMultipliers[SkillLevel], "Value", "Sim's Skill Level");

            ApplyMultiplier(ref valueMultiplier, sSizeData[size].ValueMultiplier, "Value", "Photo Size");

            ApplyMultiplier(ref valueMultiplier, sStyleData[style].ValueMultiplier, "Value", "Photo Style");

            // For the "nothing" subject, completedCollection is false and the collection's
            // ordinary multiplier applies.
            if (completedCollection)
            {
                ApplyMultiplier(ref valueMultiplier, definition.Collection.ValueMultiplierWhenComplete, "Value", "Collection Tuning (Complete)");
            }
            else
            {
                ApplyMultiplier(ref valueMultiplier, definition.Collection.ValueMultiplier, "Value", "Collection Tuning");
            }

            if (Actor.TraitManager.HasElement(TraitNames.PhotographersEye))
            {
                ApplyMultiplier(ref valueMultiplier, TraitTuning.PhotographersEyePhotographValueMultiplier, "Value", "Photographer's Eye (TraitTuning)");
            }

            // Reads the latched flag; it is set by CheckForCompletedOpportunities, which runs at
            // the end of this method.
            if (OppPhotogCompleted)
            {
                ApplyMultiplier(ref valueMultiplier, kLifetimeOppPhotogMultiplier, "Value", "Lifetime Opp Photog Multiplier");
            }

            // Looked up again by key; the tracked-stat work below is skipped when no definition is
            // found.
            SubjectDefinition subject = PhotographySubjects.GetDefinition(subjectKey);

            if (subject != null)
            {
                // These flags cap the Paparazzi and Architecture Eye multipliers at one
                // application per photo, however many strangers or landmarks are in the frame.
                bool crowdProblem = false;

                bool landmarkBonus = false;

                // Works on a copy of the scoring result's key objects.
                List<ScreenGrabEntity> entities = new List<ScreenGrabEntity>(result.KeyObjects);

                foreach (ScreenGrabEntity entity in entities)
                {
                    // Each key object is checked against every stat the subject tracks, so one
                    // entity can raise several counters.
                    foreach (TrackedStat stat in subject.TrackedStats)
                    {
                        switch (stat)
                        {
                            case TrackedStat.UniqueSims:
                                {
                                    // Entities that are not Sims end this stat with continue,
                                    // which moves on to the subject's next tracked stat.
                                    Sim target = entity.GetObject() as Sim;

                                    if (target == null)
                                    {
                                        continue;
                                    }

                                    // Ids are deduplicated, so the Human Form Expert count rises
                                    // only for Sims not seen before.
                                    if (!mSimsCaptured.Contains(target.SimDescription.SimDescriptionId))
                                    {
                                        mSimsCaptured.Add(target.SimDescription.SimDescriptionId);

                                        TestForNewLifetimeOpp();
                                    }

                                    // A null relationship is treated as a stranger; any existing
                                    // relationship, whatever its state, is not.
                                    Relationship relationship = Relationship.Get(SkillOwner, target.SimDescription, false);

                                    if (relationship == null)
                                    {
                                        // Deduplicated stranger id for the Paparazzi goal; the
                                        // counter below still rises on every appearance.
                                        if (!mStrangersCaptured.Contains(target.SimDescription.SimDescriptionId))
                                        {
                                            mStrangersCaptured.Add(target.SimDescription.SimDescriptionId);

                                            TestForNewLifetimeOpp();
                                        }

                                        ++mStatStrangers;

                                        // Once the Paparazzi goal is complete, photos of strangers
                                        // are worth kOppPaparazziValueMultiplier more, applied
                                        // once per photo.
                                        if (OppPaparazziCompleted)
                                        {
                                            if (!crowdProblem)
                                            {
                                                ApplyMultiplier(ref valueMultiplier, kOppPaparazziValueMultiplier, "Value",
                                                    "Paparazzi (kOppPaparazziValueMultiplier)");

                                                crowdProblem = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Once Human Form Expert is complete, each photo of a
                                        // known Sim raises liking by kOppHumanFormExpertLTRGain.
                                        if (OppHumanFormExpertCompleted)
                                        {
                                            relationship.LTR.UpdateLiking(kOppHumanFormExpertLTRGain);
                                        }
                                    }

                                    break;
                                }

                            case TrackedStat.Burglars:
                                {
                                    // Ghost and burglar counters rise once per entity for each
                                    // photo, with no deduplication.
                                    ++mStatBurglars;

                                    break;
                                }

                            case TrackedStat.Ghosts:
                                {
                                    ++mStatGhosts;

                                    break;
                                }

                            case TrackedStat.Landmarks:
                                {
                                    ++mStatLandmarks;

                                    // Landmarks are deduplicated by object id, so the same
                                    // landmark in a later photo adds nothing to the Architecture
                                    // Eye count.
                                    if (!mLandmarksCaptured.Contains(entity.mObjectId.mValue))
                                    {
                                        mLandmarksCaptured.Add(entity.mObjectId.mValue);

                                        TestForNewLifetimeOpp();
                                    }

                                    // Once Architecture Eye is complete, landmark photos get
                                    // kOppLandmarksValueMultiplier once per photo.
                                    if (OppArchitectureEyeCompleted)
                                    {
                                        if (!landmarkBonus)
                                        {
                                            ApplyMultiplier(ref valueMultiplier, kOppLandmarksValueMultiplier, "Value",
                                                "Architecture Eye (kOppLandmarksValueMultiplier)");

                                            landmarkBonus = true;
                                        }
                                    }

                                    break;
                                }
                        }
                    }
                }
            }

            // A camera whose SkillGainMultiplier is 0 grants no skill points for any photo.
            ApplyMultiplier(ref skillGainMultiplier, camera.CameraTuning.SkillGainMultiplier, "Skill Gain", "CameraTuning");

            // Truncated to int; at default tuning a new subject worth 40 with all multipliers at 1
            // gives (10 + 40) × 1 = 50.
            value = (int)((finalValue + valueBonus) * valueMultiplier);

            // With the defaults and a subject worth 30 skill points, a new-subject photo on a
            // camera with multiplier 2 gives (10 + 30) × 2 = 80 points.
            float personalValue = (finalSkillGain + skillGainBonus) * skillGainMultiplier;
            AddPoints(personalValue);
            // Rechecks the goals after all lists and counters have been updated for this photo.
            CheckForCompletedOpportunities();
        }

        /// <summary>
        /// Adds y to x; the label parameters do not affect the result.
        /// </summary>
        private void ApplyBonus(ref float x, float y, string xLabel, string yLabel)
        {
            x = x + y;
        }

        /// <summary>
        /// Multiplies x by y; multipliers compound, so 2 and 1.25 give 2.5.
        /// </summary>
        private void ApplyMultiplier(ref float x, float y, string xLabel, string yLabel)
        {
            x = x * y;
        }

        /// <summary>
        /// Only bonus subjects award ancient coins to the household, and only on their first
        /// capture, since this is called once per new record.
        /// </summary>
        private void OnNewSubjectCaptured(Sim Actor, SubjectDefinition definition, ICamera camera)
        {
            if (definition.Bonus)
            {
                Actor.Household.AddAncientCoinCount(kAncientCoinsPerBonusSubjectCaptured, Actor);
            }
        }

        /// <summary>
        /// Announces the discovery with the collection key, then shows a notification if a subject
        /// caused it.
        /// </summary>
        private void OnNewCollectionDiscovered(Sim Actor, CollectionDefinition collection, 
            SubjectDefinition subject, ICamera camera)
        {
            EventTracker.SendEvent(new StringEvent(EventTypeId.kDiscoveredNewPhotoCollection, 
                Actor, null, collection.Key));

            if (subject != null)  //  i.e. this collection was created because of taking this subject.
            {
                // Format arguments are the collection name, subject name, subject count, and
                // remaining count (count − 1, since this subject is already captured).
                string message = LocalizeExcelString(
                    "Strings",
                    "NewCollectionDiscoveredByTakingPhotoTNS",
                    collection.Name,        //  {0}
                    subject.Name,           //  {1}
                    collection.Subjects.Count,  //  {2}
                    collection.Subjects.Count - 1   //  {3}
                );

                // The notification is shown only when the actor is selectable and points at the
                // camera's object id.
                Actor.ShowTNSIfSelectable(
                    message,
                    StyledNotification.NotificationStyle.kSystemMessage,
                    camera.ObjectId
                );
            }
        }

        /// <summary>
        /// Counts completed collections if not yet counted, then latches any goal whose requirement
        /// is now met.
        /// </summary>
        private void CheckForCompletedOpportunities()
        {
            // The full scan over every collection definition runs once; after that the count is
            // kept up to date by OnPhotoTakenPreInstantiate.
            if (mCollectionsCompleted == uint.MaxValue)
            {
                uint newValue = 0;

                foreach (CollectionDefinition collection in PhotographySubjects.sCollectionDefinitions.Values)
                {
                    if (HasCompletedCollection(collection.Key))
                    {
                        ++(newValue);
                    }
                }

                mCollectionsCompleted = newValue;
            }

            // Each flag is only ever set, never cleared, so losing progress cannot undo a
            // completed goal.
            if (!mOppPhotogCompleted)
            {
                // Uses the number of subject records; subjects are only added on capture, so this
                // matches subjects captured.
                mOppPhotogCompleted = mSubjectRecords.Count >= kOppPhotogSubjectsCapturedForAward;
            }

            if (!mOppArchitectureEyeCompleted)
            {
                mOppArchitectureEyeCompleted = mLandmarksCaptured.Count >= kOppLandmarksCapturedForAward;
            }

            if (!mOppHumanFormExpertCompleted)
            {
                mOppHumanFormExpertCompleted = mSimsCaptured.Count >= kOppSimsCapturedForAward;
            }

            if (!mOppPaparazziCompleted)
            {
                mOppPaparazziCompleted = mStrangersCaptured.Count >= kOppStrangersCapturedForAward;
            }

            if (!mOppShutternutCompleted)
            {
                mOppShutternutCompleted = mCollectionsCompleted >= kOppShutternutCollectionsCompletedForAward;
            }
        }

        /// <summary>
        /// After leveling up, collections whose MinLevel equals the new level and that have no
        /// captures are marked NewlyAvailable for the journal.
        /// </summary>
        public override void SkillLeveledUp()
        {
            base.SkillLeveledUp();

            SubjectRecord subjectRecord;

            foreach (CollectionDefinition collection in PhotographySubjects.sCollectionDefinitions.Values)
            {
                // Creates an empty record where needed, so the highlight has somewhere to live
                // before any photo in that collection exists.
                if (!mCollectionRecords.TryGetValue(collection.Key, out subjectRecord))
                {
                    subjectRecord = new SubjectRecord();

                    mCollectionRecords[collection.Key] = subjectRecord;
                }

                if (collection.MinLevel == SkillLevel && subjectRecord.CaptureCount == 0)
                {
                    subjectRecord.SetUIState(UIState.NewlyAvailable);
                }
            }
        }

        /// <summary>
        /// Money counters are unsigned; amounts are added without a cap.
        /// </summary>
        public void SpentMoneyOnPhotography(uint amount)
        {
            mStatMoneySpent += amount;
        }

        public void EarnedMoneyFromPhotography(uint amount)
        {
            mStatMoneyEarned += amount;
        }

        #endregion

        #region Record utility methods

        /// <summary>
        /// Shared bookkeeping for all record kinds: the NewToday mark, the count, the time and the
        /// last grab.
        /// </summary>
        private static void UpdateRecord(SubjectRecord record, ScreenGrab grab)
        {
            // Tested before mLastCaptured is overwritten below, which is why the order of these
            // steps matters.
            if (WouldBeNewToday(record))
            {
                record.SetUIState(UIState.NewToday);
            }

            ++(record.mCaptureCount);

            record.mLastCaptured = SimClock.CurrentTime();

            record.mLastGrab = grab;
        }

        /// <summary>
        /// New if the weekday differs or more than one day has passed: Monday 23:00 to Tuesday
        /// 01:00 is new, Monday 08:00 to Monday 20:00 is not, and Monday to the next Monday is new.
        /// </summary>
        private static bool WouldBeNewToday(SubjectRecord record)
        {
            DateAndTime now = SimClock.CurrentTime();

            return record.mLastCaptured.DayOfWeek != now.DayOfWeek ||
                   SimClock.ElapsedTime(TimeUnit.Days, record.mLastCaptured, now) > 1.0f;
        }

        /// <summary>
        /// True only if the subject has a record with at least one capture.
        /// </summary>
        public bool HasCapturedSubject(string subjectKey)
        {
            SubjectRecord record;

            if (!mSubjectRecords.TryGetValue(subjectKey, out record))
            {
                return false;
            }

            if (record.CaptureCount < 1)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Complete when every subject in the collection has been captured; an unknown key returns
        /// false and a collection with no subjects returns true.
        /// </summary>
        public bool HasCompletedCollection(string collectionKey)
        {
            CollectionDefinition definition = PhotographySubjects.GetCollection(collectionKey);

            if (definition == null)
            {
                return false;
            }

            foreach (SubjectDefinition subject in definition.Subjects)
            {
                if (!HasCapturedSubject(subject.Key))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Journal Info and Statistics

        /// <summary>
        /// Returns the list built by CreateSkillJournalInfo, which is null until that has run.
        /// </summary>
        public override List<ITrackedStat> TrackedStats
        {
            get { return mTrackedStats; }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get { return mLifetimeOpportunities; }
        }

        /// <summary>
        /// Builds one journal tab per collection with rows of subjects; reading it consumes pending
        /// highlights, so a second read shows no "new" marks.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                SubjectRecord record = null;

                List<TabInfo> result = new List<TabInfo>();

                foreach (KeyValuePair<string, CollectionDefinition> element in PhotographySubjects.sCollectionDefinitions)
                {
                    // Collections from products that are not installed are skipped entirely, and
                    // their records are left untouched.
                    if (GameUtils.IsInstalled(element.Value.RequiredProductVersion))
                    {
                        CollectionDefinition collectionDefinition = element.Value;

                        UIState collectionUIState = UIState.None;

                        UIState subjectsUIState = UIState.None;

                        // Creates a missing collection record so its highlight can be read.
                        if (!mCollectionRecords.TryGetValue(collectionDefinition.Key, out record))
                        {
                            record = new SubjectRecord();

                            mCollectionRecords[collectionDefinition.Key] = record;
                        }

                        // Consumed before the availability check, so a highlight on a collection
                        // not yet available is cleared without being shown.
                        collectionUIState = record.ConsumeUIState();

                        // Only collections available at this skill level produce subject rows.
                        if (collectionDefinition != null && collectionDefinition.AvailableForSkill(this))
                        {
                            List<RowInfo> subjects = new List<RowInfo>();

                            foreach (SubjectDefinition definition in collectionDefinition.Subjects)
                            {
                                // Hidden rows: the "nothing" subject and subjects not available at
                                // this skill level; their highlights stay pending.
                                if (definition != null && definition.Key != PhotographySubjects.NothingKey &&
                                    definition.AvailableForSkill(this))
                                {
                                    int count = 0;

                                    UIState uiState = UIState.None;

                                    // Cleared so a failed lookup cannot leave the collection's
                                    // record in this variable.
                                    record = null;

                                    if (mSubjectRecords.TryGetValue(definition.Key, out record) && record != null)
                                    {
                                        count = (int)record.CaptureCount;

                                        uiState = record.ConsumeUIState();
                                    }

                                    // Keeps the strongest subject highlight in the collection for
                                    // the tab label.
                                    if (uiState > subjectsUIState)
                                    {
                                        subjectsUIState = uiState;
                                    }

                                    List<ColumnInfo> columns = new List<ColumnInfo>();

                                    string hintText = definition.Description;

                                    string pictureTaken, pictureTakenTooltip;

                                    // Picks the icon and tooltip: alert for a new subject, a
                                    // separate icon for a first shot today, an "old" icon for
                                    // earlier captures, and nothing if never captured.
                                    switch (uiState)
                                    {
                                        case UIState.NewlyDiscovered:
                                            {
                                                pictureTaken = "w_photography_alert";

                                                pictureTakenTooltip = LocalizeExcelString("Strings",
                                                    "RecentlyCapturedColumnTooltipNewlyCaptured");

                                                break;
                                            }

                                        case UIState.NewToday:
                                            {
                                                pictureTaken = "w_photography_new_today";

                                                pictureTakenTooltip = LocalizeExcelString("Strings",
                                                    "RecentlyCapturedColumnTooltipNewToday");

                                                break;
                                            }

                                        default:
                                            {
                                                if (count > 0)
                                                {
                                                    pictureTaken = "w_photography_old";

                                                    pictureTakenTooltip = LocalizeExcelString("Strings", 
                                                        "RecentlyCaptureColumnTooltipOld");
                                                }
                                                else
                                                {
                                                    pictureTaken = string.Empty;

                                                    pictureTakenTooltip = string.Empty;
                                                }

                                                break;
                                            }
                                    }

                                    // Sort key for the icon column: newly captured 0, new today 1,
                                    // captured before 2, never captured 3.
                                    int uiStateComparisonValue;

                                    switch (uiState)
                                    {
                                        case UIState.NewToday:
                                            {
                                                uiStateComparisonValue = 1;

                                                break;
                                            }

                                        case UIState.NewlyDiscovered:
                                            {
                                                uiStateComparisonValue = 0;

                                                break;
                                            }

                                        default:
                                            {
                                                if (count > 0)
                                                {
                                                    uiStateComparisonValue = 2;
                                                }
                                                else
                                                {
                                                    uiStateComparisonValue = 3;
                                                }

                                                break;
                                            }
                                    }

                                    // Column order must match HeaderInfo: capture icon, name,
                                    // difficulty, count.
                                    columns.Add(new ImageColumn(pictureTaken));

                                    columns[0].SortValue = uiStateComparisonValue;

                                    columns[0].TooltipText = pictureTakenTooltip;

                                    columns.Add(new TextColumn(definition.Name));

                                    // Captured subjects get the override color and text style on
                                    // their name.
                                    if (count > 0)
                                    {
                                        columns[1].TextColor = new Color(kSkillJournalNameTakenColor);

                                        columns[1].TextStyle = 103722498u;  //  gameplay/excel/hashstring:photography/strings:skilljournalnametakenstyleindex
                                    }

                                    columns[1].TooltipText = hintText;

                                    // Maps Difficulty to 1–5 images: 0.6 gives round(3.0) + 1 = 4,
                                    // 0.3 gives round(1.5) + 1 = 3 (Math.Round rounds half to
                                    // even), and 1.0 gives 6, clamped to 5.
                                    int Difficulty = (int)Math.Max(1, Math.Min(5, Math.Round(definition.Difficulty * 5) + 1));

                                    columns.Add(new FiveImageColumn(ResourceUtils.HashString64("w_photography_32"), Difficulty));

                                    columns[2].SortValue = Difficulty;

                                    columns[2].TooltipText = hintText;

                                    // Shows the capture count as text and sorts by the number.
                                    columns.Add(new TextColumn(count.ToString()));

                                    columns[3].SortValue = count;

                                    columns[3].TooltipText = hintText;

                                    if (count > 0)
                                    {
                                        columns[3].TextColor = new Color(kSkillJournalNameTakenColor);

                                        columns[3].TextStyle = 103722498u;  //  gameplay/excel/hashstring:photography/strings:skilljournalnametakenstyleindex
                                    }

                                    subjects.Add(new RowInfo(null, columns));
                                }
                            }

                            string collectionLabel;

                            string collectionLabelIndicator;

                            // The tab label shows one indicator, checked in this order: collection
                            // newly discovered or available, collection newly completed, subject
                            // newly captured, subject new today, collection complete.
                            if (collectionUIState == UIState.NewlyDiscovered || collectionUIState == UIState.NewlyAvailable)
                            {
                                collectionLabelIndicator = LocalizeExcelString("Strings", "SkillTabIndicatorNewlyDiscovered");
                            }
                            else if (collectionUIState == UIState.NewlyCompleted)
                            {
                                collectionLabelIndicator = LocalizeExcelString("Strings", "SkillTabIndicatorCollectionNewlyCompleted");
                            }
                            else if (subjectsUIState == UIState.NewlyDiscovered)
                            {
                                collectionLabelIndicator = LocalizeExcelString("Strings", "SkillTabIndicatorNewSubjectTaken");
                            }
                            else if (subjectsUIState == UIState.NewToday)
                            {
                                collectionLabelIndicator = LocalizeExcelString("Strings", "SkillTabIndicatorNewSubjectToday");
                            }
                            else if (HasCompletedCollection(collectionDefinition.Key))
                            {
                                collectionLabelIndicator = LocalizeExcelString("Strings", "SkillTabIndicatorCollectionComplete");
                            }
                            else
                            {
                                collectionLabelIndicator = null;
                            }

                            if (collectionLabelIndicator != null)
                            {
                                collectionLabel = LocalizeExcelString("Strings", "SkillTabLabelCollectionWithIndicator",
                                    collectionDefinition.Name, collectionLabelIndicator);
                            }
                            else
                            {
                                collectionLabel = LocalizeExcelString("Strings", "SkillTabLabelCollectionWithoutIndicator",
                                    collectionDefinition.Name);
                            }

                            // A collection with no visible subjects adds no tab, but its highlight
                            // has already been consumed.
                            if (subjects.Count > 0)
                            {
                                result.Add(new TabInfo(string.Empty, collectionLabel, subjects));
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Column headers for the rows built in SecondaryTabs; the first three have fixed widths
        /// and the count column uses the default.
        /// </summary>
        public override List<Sims3.UI.ObjectPicker.HeaderInfo> HeaderInfo(int page)
        {
            return new List<Sims3.UI.ObjectPicker.HeaderInfo>(new Sims3.UI.ObjectPicker.HeaderInfo[]
                {
                    new Sims3.UI.ObjectPicker.HeaderInfo(sLocalizationKey + ":RecentlyCapturedName",
                        sLocalizationKey + ":RecentlyCapturedTooltip", 60),

                    new Sims3.UI.ObjectPicker.HeaderInfo(sLocalizationKey + ":SubjectName",
                        sLocalizationKey + ":SubjectTooltip", 200),

                    new Sims3.UI.ObjectPicker.HeaderInfo(sLocalizationKey + ":DifficultyName",
                        sLocalizationKey + ":DifficultyTooltip", 200),

                    new Sims3.UI.ObjectPicker.HeaderInfo(sLocalizationKey + ":NumCapturedName",
                        sLocalizationKey + ":NumCapturedTooltip")
                });
        }

        /// <summary>
        /// Creates the stat and opportunity wrappers that hold a reference to this skill; they are
        /// not saved, so this has to run before the journal reads them.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();

            mTrackedStats.Add(new PhotographsTaken(this));
            mTrackedStats.Add(new UniqueSimsPhotographed(this));
            mTrackedStats.Add(new StrangersPhotographed(this));
            mTrackedStats.Add(new LandmarksPhotographed(this));
            mTrackedStats.Add(new GhostsPhotographed(this));

            mTrackedStats.Add(new BurglarsPhotographed(this));
            mTrackedStats.Add(new MoneySpent(this));
            mTrackedStats.Add(new MoneyEarnedStat(this));
            mTrackedStats.Add(new FavoriteSubject(this));
            mTrackedStats.Add(new FavoriteStyle(this));

            mTrackedStats.Add(new FavoriteAspect(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();

            mLifetimeOpportunities.Add(new OppPhotog(this));
            mLifetimeOpportunities.Add(new OppArchitectureEye(this));
            mLifetimeOpportunities.Add(new OppHumanFormExpert(this));
            mLifetimeOpportunities.Add(new OppPaparazzi(this));
            mLifetimeOpportunities.Add(new OppShutternut(this));
        }

        /// <summary>
        /// The Opp*Completed properties read the latched flags; only OppShutternutCompleted
        /// refreshes them first.
        /// </summary>
        private bool OppPhotogCompleted
        {
            get { return mOppPhotogCompleted; }
        }

        private bool OppArchitectureEyeCompleted
        {
            get { return mOppArchitectureEyeCompleted; }
        }

        private bool OppHumanFormExpertCompleted
        {
            get { return mOppHumanFormExpertCompleted; }
        }

        private bool OppPaparazziCompleted
        {
            get { return mOppPaparazziCompleted; }
        }

        public bool OppShutternutCompleted
        {
            get
            {
                // Recounts before reading, so callers such as GetCostToTakePhoto see a current
                // result; this can trigger the one-time scan over all collections.
                CheckForCompletedOpportunities();

                return mOppShutternutCompleted;
            }
        }

        #endregion

        #region Export and import

        /// <summary>
        /// Identifies this skill's block in exported data.
        /// </summary>
        public override uint GetSkillHash()
        {
            return kHashPhotographySkill;
        }

        /// <summary>
        /// Property keys for export and import; an import reads each key with a default, so
        /// changing a value leaves old data under the old key unread and the field falls back to
        /// its default.
        /// </summary>
        private const uint kHashPhotographySkill = 0xD4BDBC55;
        private const uint kHashNumPhotosTaken = 0x60CF83F5;
        private const uint kHashStatUniqueSims = 0x3DD642CE;
        private const uint kHashStatUniqueStrangers = 0x4F6906D7;
        private const uint kHashStatUniqueLandmarks = 0xA64EE3F1;
        private const uint kHashStatStrangers = 0x13924C84;
        private const uint kHashStatLandmarks = 0x30666A36;
        private const uint kHashStatGhosts = 0x92FC2F93;
        private const uint kHashStatBurglars = 0xBC2FD5A1;
        private const uint kHashStatMoneySpent = 0x4CEE765B;
        private const uint kHashStatMoneyEarned = 0x90757480;
        private const uint kHashOppPhotogCompleted = 0x08900883;
        private const uint kHashOppArchitectureEyeCompleted = 0x08900884;
        private const uint kHashOppHumanFormExpertCompleted = 0x08900885;
        private const uint kHashOppPaparazziCompleted = 0x08900886;
        private const uint kHashOppShutternutCompleted = 0x08005888;
        private const uint kHashOppPhotogIsNew = 0x08965883;
        private const uint kHashOppArchitectureEyeIsNew = 0x08965884;
        private const uint kHashOppHumanFormExpertIsNew = 0x08965885;
        private const uint kHashOppPaparazziIsNew = 0x08965886;
        private const uint kHashOppShutternutIsNew = 0x08965887;
        private const uint kHashSubjectRecords = 0xB098AA67;
        private const uint kHashCollectionRecords = 0x08965888;
        private const uint kHashStyleRecords = 0xDA300736;
        private const uint kHashSizeRecords = 0xA298A740;
        private const uint kHashDateLastCaptured = 0x92273D97;
        private const uint kHashUIState = 0x08965888;

        /// <summary>
        /// Writes the base skill data, then counters and flags, then one child stream per list and
        /// dictionary; ImportContent reads the same keys.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            base.ExportContent(writer);

            writer.WriteUint32(kHashNumPhotosTaken, mNumPhotosTaken);
            writer.WriteUint32(kHashStatStrangers, mStatStrangers);
            writer.WriteUint32(kHashStatLandmarks, mStatLandmarks);
            writer.WriteUint32(kHashStatGhosts, mStatGhosts);
            writer.WriteUint32(kHashStatBurglars, mStatBurglars);
            writer.WriteUint32(kHashStatMoneySpent, mStatMoneySpent);
            writer.WriteUint32(kHashStatMoneyEarned, mStatMoneyEarned);

            writer.WriteBool(kHashOppPhotogCompleted, mOppPhotogCompleted);
            writer.WriteBool(kHashOppArchitectureEyeCompleted, mOppArchitectureEyeCompleted);
            writer.WriteBool(kHashOppHumanFormExpertCompleted, mOppHumanFormExpertCompleted);
            writer.WriteBool(kHashOppPaparazziCompleted, mOppPaparazziCompleted);
            writer.WriteBool(kHashOppShutternutCompleted, mOppShutternutCompleted);

            writer.WriteBool(kHashOppPhotogIsNew, mOppPhotogIsNew);
            writer.WriteBool(kHashOppArchitectureEyeIsNew, mOppArchitectureEyeIsNew);
            writer.WriteBool(kHashOppHumanFormExpertIsNew, mOppHumanFormExpertIsNew);
            writer.WriteBool(kHashOppPaparazziIsNew, mOppPaparazziIsNew);
            writer.WriteBool(kHashOppShutternutIsNew, mOppShutternutIsNew);

            // Each child is filled and then committed before the next one is created.
            ExportUniqueSims(writer.CreateChild(kHashStatUniqueSims));          writer.CommitChild();
            ExportUniqueStrangers(writer.CreateChild(kHashStatUniqueStrangers));  writer.CommitChild();
            ExportUniqueLandmarks(writer.CreateChild(kHashStatUniqueLandmarks));  writer.CommitChild();

            ExportSubjectRecords(writer.CreateChild(kHashSubjectRecords));       writer.CommitChild();
            ExportCollectionRecords(writer.CreateChild(kHashCollectionRecords));   writer.CommitChild();
            ExportStyleRecords(writer.CreateChild(kHashStyleRecords));         writer.CommitChild();
            ExportSizeRecords(writer.CreateChild(kHashSizeRecords));          writer.CommitChild();

            return true;
        }

        /// <summary>
        /// Layout: key 0 holds the count and keys 1..count hold the ids in list order; the
        /// strangers and landmarks lists use the same layout.
        /// </summary>
        private void ExportUniqueSims(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(0, mSimsCaptured.Count);

            for (int i = 0; i < mSimsCaptured.Count; ++i)
            {
                writer.WriteUint64((uint)(i + 1), mSimsCaptured[i]);
            }
        }

        private void ExportUniqueStrangers(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(0, mStrangersCaptured.Count);

            for (int i = 0; i < mStrangersCaptured.Count; ++i)
            {
                writer.WriteUint64((uint)(i + 1), mStrangersCaptured[i]);
            }
        }

        private void ExportUniqueLandmarks(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(0, mLandmarksCaptured.Count);

            for (int i = 0; i < mLandmarksCaptured.Count; ++i)
            {
                writer.WriteUint64((uint)(i + 1), mLandmarksCaptured[i]);
            }
        }

        /// <summary>
        /// Layout: key 0 holds the count, then key 2i+1 holds the key and child 2i+2 holds the
        /// record of entry i; three entries use keys 1 to 6.
        /// </summary>
        private void ExportSubjectRecords(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(0, mSubjectRecords.Count);

            uint index = 1;
           
            foreach (KeyValuePair<string, SubjectRecord> element in mSubjectRecords)
            {
                writer.WriteString(index++, element.Key);

                ExportSubjectRecord(writer.CreateChild(index++), element.Value);

                writer.CommitChild();
            }
        }

        private void ExportCollectionRecords(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(0, mCollectionRecords.Count);

            uint index = 1;

            foreach (KeyValuePair<string, SubjectRecord> element in mCollectionRecords)
            {
                writer.WriteString(index++, element.Key);

                ExportSubjectRecord(writer.CreateChild(index++), element.Value);

                writer.CommitChild();
            }
        }

        /// <summary>
        /// Same layout as subject records, with the enum key written as a uint.
        /// </summary>
        private void ExportStyleRecords(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(0, mStyleRecords.Count);

            uint index = 1;

            foreach (KeyValuePair<PaintingStyle, SubjectRecord> element in mStyleRecords)
            {
                writer.WriteUint32(index++, (uint)element.Key);

                ExportSubjectRecord(writer.CreateChild(index++), element.Value);

                writer.CommitChild();
            }
        }

        /// <summary>
        /// Same layout as style records, for sizes.
        /// </summary>
        private void ExportSizeRecords(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(0, mSizeRecords.Count);

            uint index = 1;

            foreach (KeyValuePair<PhotographSize, SubjectRecord> element in mSizeRecords)
            {
                writer.WriteUint32(index++, (uint)element.Key);

                ExportSubjectRecord(writer.CreateChild(index++), element.Value);

                writer.CommitChild();
            }
        }

        /// <summary>
        /// Writes count, highlight and last capture time; the last grab is not written.
        /// </summary>
        private void ExportSubjectRecord(IPropertyStreamWriter writer, SubjectRecord record)
        {
            writer.WriteUint32(kHashNumPhotosTaken, record.mCaptureCount);
            writer.WriteUint32(kHashUIState, (uint)record.mUIState);
            writer.WriteInt64(kHashDateLastCaptured, record.mLastCaptured.Ticks);
        }

        /// <summary>
        /// Reads every field with a default, so data missing from older exports starts at zero,
        /// false, or true for the IsNew flags.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);

            reader.ReadUint32(kHashNumPhotosTaken, out mNumPhotosTaken, 0);
            reader.ReadUint32(kHashStatStrangers, out mStatStrangers, 0);
            reader.ReadUint32(kHashStatLandmarks, out mStatLandmarks, 0);
            reader.ReadUint32(kHashStatGhosts, out mStatGhosts, 0);
            reader.ReadUint32(kHashStatBurglars, out mStatBurglars, 0);
            reader.ReadUint32(kHashStatMoneySpent, out mStatMoneySpent, 0);
            reader.ReadUint32(kHashStatMoneyEarned, out mStatMoneyEarned, 0);

            reader.ReadBool(kHashOppPhotogCompleted, out mOppPhotogCompleted, false);
            reader.ReadBool(kHashOppArchitectureEyeCompleted, out mOppArchitectureEyeCompleted, false);
            reader.ReadBool(kHashOppHumanFormExpertCompleted, out mOppHumanFormExpertCompleted, false);
            reader.ReadBool(kHashOppPaparazziCompleted, out mOppPaparazziCompleted, false);
            reader.ReadBool(kHashOppShutternutCompleted, out mOppShutternutCompleted, false);

            // Missing IsNew flags default to true, so the journal shows those goals as new.
            reader.ReadBool(kHashOppPhotogIsNew, out mOppPhotogIsNew, true);
            reader.ReadBool(kHashOppArchitectureEyeIsNew, out mOppArchitectureEyeIsNew, true);
            reader.ReadBool(kHashOppHumanFormExpertIsNew, out mOppHumanFormExpertIsNew, true);
            reader.ReadBool(kHashOppPaparazziIsNew, out mOppPaparazziIsNew, true);
            reader.ReadBool(kHashOppShutternutIsNew, out mOppShutternutIsNew, true);

            // Rebuilds the lists and dictionaries from their child streams, replacing the ones the
            // skill held before.
            ImportUniqueSims(reader.GetChild(kHashStatUniqueSims));
            ImportUniqueStrangers(reader.GetChild(kHashStatUniqueStrangers));
            ImportUniqueLandmarks(reader.GetChild(kHashStatUniqueLandmarks));

            ImportSubjectRecords(reader.GetChild(kHashSubjectRecords));
            ImportCollectionRecords(reader.GetChild(kHashCollectionRecords));
            ImportStyleRecords(reader.GetChild(kHashStyleRecords));
            ImportSizeRecords(reader.GetChild(kHashSizeRecords));

            // Recomputes the completion flags from the imported data, which can only turn flags
            // on.
            CheckForCompletedOpportunities();

            return true;
        }

        /// <summary>
        /// Takes counters, IsNew flags and collections from the skill carried back from travel;
        /// skill must be a Photography instance.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            Photography photographySkill = skill as Photography;

            mNumPhotosTaken = photographySkill.mNumPhotosTaken;
            mStatStrangers = photographySkill.mStatStrangers;
            mStatLandmarks = photographySkill.mStatLandmarks;
            mStatGhosts = photographySkill.mStatGhosts;
            mStatBurglars = photographySkill.mStatBurglars;
            mStatMoneySpent = photographySkill.mStatMoneySpent;
            mStatMoneyEarned = photographySkill.mStatMoneyEarned;

            mOppPhotogIsNew = photographySkill.mOppPhotogIsNew;
            mOppArchitectureEyeIsNew = photographySkill.mOppArchitectureEyeIsNew;
            mOppHumanFormExpertIsNew = photographySkill.mOppHumanFormExpertIsNew;
            mOppPaparazziIsNew = photographySkill.mOppPaparazziIsNew;
            mOppShutternutIsNew = photographySkill.mOppShutternutIsNew;

            // These are reference assignments, so afterwards both skill objects hold the same list
            // and dictionary instances.
            mSimsCaptured = photographySkill.mSimsCaptured;
            mStrangersCaptured = photographySkill.mStrangersCaptured;
            mLandmarksCaptured = photographySkill.mLandmarksCaptured;

            mSubjectRecords = photographySkill.mSubjectRecords;
            mCollectionRecords = photographySkill.mCollectionRecords;
            mStyleRecords = photographySkill.mStyleRecords;
            mSizeRecords = photographySkill.mSizeRecords;
        }

        /// <summary>
        /// Reads the count from key 0 and ids from keys 1..count; a missing count gives an empty
        /// list and unreadable entries are skipped.
        /// </summary>
        private void ImportUniqueSims(IPropertyStreamReader reader)
        {
            int count;

            reader.ReadInt32(0, out count, 0);

            mSimsCaptured = new List<ulong>(count);

            // The loop bound compares uint with int, and C# evaluates that comparison as long.
            for (uint i = 1; i <= count; ++i)
            {
                ulong SimId;

                if (reader.ReadUint64(i, out SimId, 0))
                {
                    mSimsCaptured.Add(SimId);
                }
            }
        }

        private void ImportUniqueStrangers(IPropertyStreamReader reader)
        {
            int count;

            reader.ReadInt32(0, out count, 0);

            mStrangersCaptured = new List<ulong>(count);

            for (uint i = 1; i <= count; ++i)
            {
                ulong SimId;

                if (reader.ReadUint64(i, out SimId, 0))
                {
                    mStrangersCaptured.Add(SimId);
                }
            }
        }

        private void ImportUniqueLandmarks(IPropertyStreamReader reader)
        {
            int count;

            reader.ReadInt32(0, out count, 0);

            mLandmarksCaptured = new List<ulong>(count);

            for (uint i = 1; i <= count; ++i)
            {
                ulong SimId;

                if (reader.ReadUint64(i, out SimId, 0))
                {
                    mLandmarksCaptured.Add(SimId);
                }
            }
        }

        /// <summary>
        /// Reads entries back to front: a count of 3 becomes 6, then child 6 pairs with string 5,
        /// child 4 with string 3, and child 2 with string 1, matching ExportSubjectRecords.
        /// </summary>
        private void ImportSubjectRecords(IPropertyStreamReader reader)
        {
            int count;

            reader.ReadInt32(0, out count, 0);

            count *= 2;     //  1st entry is the key, 2nd entry is the value

            mSubjectRecords = new Dictionary<string, SubjectRecord>();

            // Each pass uses two keys; a missing key string defaults to "" and the entry is stored
            // under "".
            while (count > 0)
            {
                SubjectRecord value = ImportSubjectRecord(reader.GetChild((uint)count--));

                string key;

                reader.ReadString((uint)count--, out key, "");

                // Indexer assignment, so a repeated key keeps the last record read, which is the
                // earliest exported one.
                mSubjectRecords[key] = value;
            }
        }

        /// <summary>
        /// Same reverse pairing as ImportSubjectRecords, for collection records.
        /// </summary>
        private void ImportCollectionRecords(IPropertyStreamReader reader)
        {
            int count;

            reader.ReadInt32(0, out count, 0);

            count *= 2;     //  1st entry is the key, 2nd entry is the value

            mCollectionRecords = new Dictionary<string, SubjectRecord>();

            while (count > 0)
            {
                SubjectRecord value = ImportSubjectRecord(reader.GetChild((uint)count--));

                string key;

                reader.ReadString((uint)count--, out key, "");

                mCollectionRecords[key] = value;
            }
        }

        /// <summary>
        /// Same reverse pairing; the key is read as an int and cast to PaintingStyle.
        /// </summary>
        private void ImportStyleRecords(IPropertyStreamReader reader)
        {
            int count;

            reader.ReadInt32(0, out count, 0);

            count *= 2;     //  1st entry is the key, 2nd entry is the value

            mStyleRecords = new Dictionary<PaintingStyle, SubjectRecord>();

            while (count > 0)
            {
                SubjectRecord value = ImportSubjectRecord(reader.GetChild((uint)count--));

                PaintingStyle key;

                int keyInt;

                reader.ReadInt32((uint)count--, out keyInt, 0);

                key = (PaintingStyle)keyInt;

                mStyleRecords[key] = value;
            }
        }

        /// <summary>
        /// Same reverse pairing; the key is read as an int and cast to PhotographSize.
        /// </summary>
        private void ImportSizeRecords(IPropertyStreamReader reader)
        {
            int count;

            reader.ReadInt32(0, out count, 0);

            count *= 2;     //  1st entry is the key, 2nd entry is the value

            mSizeRecords = new Dictionary<PhotographSize, SubjectRecord>();

            while (count > 0)
            {
                SubjectRecord value = ImportSubjectRecord(reader.GetChild((uint)count--));

                PhotographSize key;

                int keyInt;

                reader.ReadInt32((uint)count--, out keyInt, 0);

                key = (PhotographSize)keyInt;

                mSizeRecords[key] = value;
            }
        }

        /// <summary>
        /// A missing date defaults to the current time, so a record without one does not count as
        /// new today until the date changes.
        /// </summary>
        private SubjectRecord ImportSubjectRecord(IPropertyStreamReader reader)
        {
            SubjectRecord result = new SubjectRecord();

            reader.ReadUint32(kHashNumPhotosTaken, out result.mCaptureCount, 0);

            uint UIStateInt;

            reader.ReadUint32(kHashUIState, out UIStateInt, 0);

            result.mUIState = (UIState)UIStateInt;

            long date;

            reader.ReadInt64(kHashDateLastCaptured, out date, SimClock.CurrentTicks);

            result.mLastCaptured = new DateAndTime(date);

            return result;
        }
        #endregion

        #region TakePhotoOfObject interaction

        /// <summary>
        /// Picks the camera with the highest ShortcutPriority that has a take-photo interaction; on
        /// a tie the first found is kept because the test is strict "&gt;".
        /// </summary>
        public static ICamera GetBestCameraFromInventory(Sim actor) //  To simplify picking the camera of a Sim
        {
            List<ICamera> cameras = actor.Inventory.FindAll<ICamera>(false);

            // Starts at int.MinValue so any real priority above it wins.
            int shortestPriority = int.MinValue;

            ICamera bestCamera = null;

            foreach (ICamera camera in cameras)
            {
                int priority = camera.CameraTuning.ShortcutPriority;

                if (priority > shortestPriority && camera.TakePhotoSingleton != null)
                {
                    bestCamera = camera;

                    shortestPriority = priority;
                }
            }

            return bestCamera;
        }

        /// <summary>
        /// Builds a user-directed take-photo interaction on the best camera, or returns null when
        /// the actor, skill rule or camera rules it out.
        /// </summary>
        public static InteractionInstance GetBestInteractionForTakePhoto(Sim actor)
        {
            if (actor == null)
            {
                return null;
            }

            // Without a camera this returns null. The caller OnTriggerTakePhotograph checks the
            // result before AddNext.
            if (!kAllowSimsWithoutSkillToUseKeyboardShortcut && !actor.SkillManager.HasElement(SkillNames.Photography))
            {
                return null;
            }

            // Runs only once the skill rule has passed.
            ICamera camera = GetBestCameraFromInventory(actor);

            if (camera == null)
            {
                return null;
            }

            // The camera is the target and the actor takes the photo at user-directed priority.
            InteractionInstance ii = camera.TakePhotoSingleton.CreateInstance(
                camera, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);

            return ii;
        }

        /// <summary>
        /// Handler for the take-photo shortcut: queues the interaction next for the active Sim.
        /// </summary>
        internal static void OnTriggerTakePhotograph()
        {
            Sim Actor = Sim.ActiveActor;

            if (Actor == null)
            {
                return;
            }

            InteractionInstance ii = GetBestInteractionForTakePhoto(Actor);
            
            if (ii != null)
            {
                Actor.InteractionQueue.AddNext(ii);
            }
        }

        /// <summary>
        /// Returns NoStyle when the photo succeeds or the Sim has no skill; otherwise returns the
        /// style a failed photo turns into.
        /// </summary>
        public static PaintingStyle FlipCoinForPhotoFailure(Photography skill)
        {
            if (skill == null)
            {
                return PaintingStyle.NoStyle;
            }

            // The chance comes from the current skill level, e.g. 0.25 fails about one photo in
            // four.
            if (RandomUtil.RandomChance01(sBadPhotoChances[skill.SkillLevel]))
            {
                float dummy;

                // Draws a style weighted by each style's UseForFailureChance; the total weight is
                // not used.
                return RandomUtil.GetWeightedRandomObjectFromList<PaintingStyle>(sFailureChanceChances, sFailureChanceStyles, out dummy);
            }
            else
            {
                return PaintingStyle.NoStyle;
            }
        }
        #endregion

        #region Pose subsystem

        #region PushPose interaction

        /// <summary>
        /// Immediate social interaction that asks another Sim to pose for the actor, or to change
        /// or stop a pose already in progress.
        /// </summary>
        public class PushPose : ImmediateInteraction<Sim, Sim>
        {
            /// <summary>
            /// Hides the outer sLocalizationKey so LocalizeString here resolves under the PushPose
            /// prefix.
            /// </summary>
            private const string sLocalizationKey = "Gameplay/Skills/Photography/PushPose";

            private static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            [DoesntRequireTuning]
            private class Definition : ImmediateInteractionDefinition<Sim, Sim, PushPose>
            {
                /// <summary>
                /// Null means no particular pose: "stop posing" when the target is already posing,
                /// or a random pose when starting.
                /// </summary>
                public Pose.PoseData ChosenPose;

                /// <summary>
                /// Chosen when the menu is built; it decides both the label and whether Run
                /// redirects an existing pose or starts a new one.
                /// </summary>
                public bool TargetAlreadyPosing;

                public Definition() { }

                /// <summary>
                /// Used by AddInteractions to make one menu entry per pose.
                /// </summary>
                private Definition(Pose.PoseData chosenPose, bool targetAlreadyPosing)
                {
                    ChosenPose = chosenPose;

                    TargetAlreadyPosing = targetAlreadyPosing;
                }

                /// <summary>
                /// Label depends on the menu state: a named pose, the generic entry for stopping,
                /// or the invitation to start.
                /// </summary>
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    if (TargetAlreadyPosing)
                    {
                        if (ChosenPose != null)
                        {
                            //  The localization key is specified in the XML, rather than hard-coding the prefix here.
                            return LocalizeExcelString("Poses", ChosenPose.LocalizationKey, actor.IsFemale);
                        }
                        else
                        {
                            return PushPose.LocalizeString("AnyPoseInteractionName");
                        }
                    }
                    else
                    {
                        return PushPose.LocalizeString("NotYetPosingInteractionName");
                    }
                }

                /// <summary>
                /// Rules out targets in a boat, asleep, toddlers or younger, already holding this
                /// pose, or blocked by their current interaction; then the posture must allow being
                /// called over.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (Boat.IsEitherSimInABoat(a, target))
                    {
                        return false;
                    }

                    if (target.IsSleeping)
                    {
                        return false;
                    }

                    if (target.SimDescription.ToddlerOrBelow)
                    {
                        return false;
                    }

                    // Can't pose a posing Sim to pose in the same way -- that results in them holding two of each prop.
                    Pose CurrentPoseInteraction = target.CurrentInteraction as Pose;
                    if (CurrentPoseInteraction != null)
                    {
                        if ((CurrentPoseInteraction.InteractionDefinition as Pose.Definition).ChosenPose == ChosenPose)
                        {
                            return false;
                        }
                    }

                    // The target's current interaction can refuse socializing, and then supplies
                    // the grayed-out tooltip.
                    IPreventSocialization silly = (target.CurrentInteraction as IPreventSocialization);

                    if (silly != null)
                    {
                        if (!silly.SocializationAllowed(a, target))
                        {
                            greyedOutTooltipCallback = new GreyedOutTooltipCallback(new GrayedOutTooltipHelperIPS(silly, a, target).GetTooltip);

                            return false;
                        }
                    }

                    // Sims performing a service qualify only while socializing during a visit.
                    return (target.Posture.AllowsCallOver() && (!target.IsPerformingAService || VisitSituation.IsSocializing(target)));
                }

                /// <summary>
                /// With the target already posing, lists one entry per pose that can be asked for
                /// and that the actor passes, plus a stop entry; otherwise lists the single default
                /// entry.
                /// </summary>
                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    bool targetAlreadyPosing = (target.CurrentInteraction is Pose);

                    if (targetAlreadyPosing)
                    {
                        // Interactions to request specific poses:
                        foreach (Pose.PoseData pose in Pose.sPoseData)
                        {
                            if (pose.CanPoseBeAskedFor && pose.Test(actor))
                            {
                                InteractionDefinition definition = new Definition(pose, targetAlreadyPosing);

                                InteractionObjectPair interObjectPair = new InteractionObjectPair(definition, target);

                                results.Add(interObjectPair);
                            }
                        }

                        // Generic interaction to stop posing.
                        {
                            // Definition with no pose: Run uses it to stop the current pose.
                            InteractionDefinition def = new Definition(null, targetAlreadyPosing);

                            InteractionObjectPair iopResult = new InteractionObjectPair(def, target);

                            results.Add(iopResult);
                        }
                    }
                    else
                    {
                        base.AddInteractions(iop, actor, target, results);
                    }
                }

                /// <summary>
                /// Entries for a target already posing are grouped under their own submenu path.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    if (TargetAlreadyPosing)
                    {
                        return new string[] { PushPose.LocalizeString("AlreadyPosingPathName") };
                    }
                    else
                    {
                        return base.GetPath(isFemale);
                    }
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
            
            /// <summary>
            /// Redirects a running Pose by editing its definition, or queues a new Pose on the
            /// target posing for the actor.
            /// </summary>
            protected override bool Run()
            {
                bool targetAlreadyPosing = (InteractionDefinition as Definition).TargetAlreadyPosing;
                Pose.PoseData chosenPose = (InteractionDefinition as Definition).ChosenPose;

                Pose pose = Target.CurrentInteraction as Pose;

                if (pose != null)
                {
                    // The running Pose reads ChosenPose again the next time it enters SetPose, so
                    // writing it here is enough to change the pose.
                    if (targetAlreadyPosing)
                    {
                        // Changing or stopping Pose; just set new instructions, and the 
                        // existing interaction will run its loop until it gets new orders,
                        // switching animations or ending as soon the NEW pose tells it to:
                        (pose.InteractionDefinition as Pose.Definition).ChosenPose = chosenPose;
                        return true;
                    }
                }

                // Just starting to pose
                Pose.Definition definition = new Pose.Definition(Actor, chosenPose);

                // The target runs the Pose on itself; the actor it poses for is carried in the
                // definition.
                return Target.InteractionQueue.Add(definition.CreateInstance(Target, Target, GetPriority(), false, true));
            }
        }

        #endregion

        #region Pose interaction

        /// <summary>
        /// Long-running interaction in which a Sim stands facing the photographer, lines up beside
        /// others posing for them, and cycles between idling and posing.
        /// </summary>
        public class Pose : Interaction<Sim, Sim>
        {
            /// <summary>
            /// One row of the Poses table; Weight drives random selection and Test limits a pose to
            /// Sims with its trait.
            /// </summary>
            internal class PoseData : IWeightable
            {
                public string Pose;
                public TraitNames Trait;
                public float MinTime;
                public float MaxTime;
                public string LocalizationKey;
                public bool CanPoseBeAskedFor;
                
                float mWeight;
                public float Weight
                {
                    get { return mWeight; }
                    set { mWeight = value; }
                }

                /// <summary>
                /// Poses with no trait are open to everyone; others need the trait.
                /// </summary>
                internal bool Test(Sim Actor)
                {
                    return (Trait == TraitNames.Unknown || Actor.TraitManager.HasElement(Trait));
                }
            }

            /// <summary>
            /// LoopDel ends posing once the loop has run longer than this, measured by the loop's
            /// mLifeTime.
            /// </summary>
            [Tunable]
            public static float kMaxWaitTime = 600.0f;

            [TunableComment("If the Sim they are posing for goes (or is going) farther away than this limit, they'll stop posing.")]
            [Tunable]
            public static float kMaxWaitDistance = 10.0f;

            /// <summary>
            /// Cone and radii used to place a Sim next to a friend already posing; the preferred
            /// radius keeps them close together.
            /// </summary>
            [Tunable]
            public static float kPoseTogetherConeAngle = (float)(Math.PI / 4.0);

            [Tunable]
            public static float kPoseTogetherMinRadius = 0.5f;

            [Tunable]
            public static float kPoseTogetherMaxRadius = 6.0f;

            [Tunable]
            public static float kPoseTogetherBestRadius = 0.7f;

            [Tunable]
            public static TraitNames[] kTraitsWithCustomPoses = new TraitNames[]{
                TraitNames.BookWorm,
            };

            /// <summary>
            /// Carries whom to pose for and, optionally, the pose to hold.
            /// </summary>
            public class Definition : InteractionDefinition<Sim, Sim, Pose>
            {
                public Sim PosingForSim;

                public InteractionInstance PosingForInteraction;

                /// <summary>
                /// Null lets GoToState pick a weighted random pose each time the Sim sets a pose.
                /// </summary>
                internal PoseData ChosenPose = null;

                private Definition() { }

                public Definition(Sim toPoseFor)
                {
                    PosingForSim = toPoseFor;
                }

                internal Definition(Sim toPoseFor, PoseData chosenPose)
                {
                    PosingForSim = toPoseFor;

                    ChosenPose = chosenPose;
                }

                /// <summary>
                /// Takes the photographer from the given interaction's actor.
                /// </summary>
                public Definition(InteractionInstance toPoseFor)
                {
                    PosingForInteraction = toPoseFor;

                    PosingForSim = PosingForInteraction.InstanceActor;
                }

                /// <summary>
                /// Always passes; PushPose.Definition.Test does the gating.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            /// <summary>
            /// StateCount is not a real state; it is only the modulus for cycling in LoopDel.
            /// </summary>
            private enum State
            {
                Idling,
                SetPose,
                Posing,
                StateCount,
            }

            /// <summary>
            /// Filled by LoadPoseData; the "idle" row is kept out and used only for the idle
            /// timing.
            /// </summary>
            internal static List<PoseData> sPoseData = new List<PoseData>();

            public static void LoadPoseData(XmlDbTable table)
            {
                // Cleared first so reloading does not duplicate entries, and so a missing table
                // leaves no poses.
                sPoseData.Clear();

                if (table == null)
                {
                    return;
                }

                foreach (XmlDbRow row in table.Rows)
                {
                    PoseData data = new PoseData();

                    data.Pose = row.GetString("Pose");

                    // A missing or unparseable trait leaves the pose open to everyone.
                    row.TryGetEnum<TraitNames>("Trait", out data.Trait, TraitNames.Unknown);

                    data.Weight = row.GetFloat("Chance");

                    data.MinTime = row.GetFloat("MinTime");

                    data.MaxTime = row.GetFloat("MaxTime");

                    data.LocalizationKey = row.GetString("LocalizationKey");

                    data.CanPoseBeAskedFor = row.GetBool("CanAskFor");

                    // The "idle" row sets the idle time range instead of becoming a selectable
                    // pose.
                    if (data.Pose == "idle")
                    {
                        kMinIdleTime = data.MinTime;

                        kMaxIdleTime = data.MaxTime;
                    }
                    else
                    {
                        sPoseData.Add(data);
                    }
                }
            }

            /// <summary>
            /// Copied from the definition at the start of Run; other Pose instances read it to find
            /// Sims posing for the same photographer.
            /// </summary>
            public Sim mPosingForSim;

            /// <summary>
            /// Range for the idle countdown; LoadPoseData overwrites both from the "idle" row.
            /// </summary>
            public static float kMinIdleTime = 1.0f;

            public static float kMaxIdleTime = 5.0f;

            /// <summary>
            /// Matches the animation state entered at the start of Run, so GoToState(Idling) at
            /// that point does nothing.
            /// </summary>
            private State mCurrentState = State.Idling;

            private float mCountdown = 0f;

            /// <summary>
            /// Moves next to any friends posing for the same photographer, then enters the pose
            /// state machine and loops until LoopDel or an exit reason ends it.
            /// </summary>
            protected override bool Run()
            {
                mPosingForSim = (InteractionDefinition as Definition).PosingForSim;

                // Searches within kMaxWaitDistance of the photographer for other Sims already
                // posing for them.
                foreach (Sim FriendOfPosee in Queries.GetObjects<Sim>(mPosingForSim.Position, Pose.kMaxWaitDistance))
                {
                    if (FriendOfPosee != Actor && FriendOfPosee.CurrentInteraction is Pose && (FriendOfPosee.CurrentInteraction as Pose).mPosingForSim == mPosingForSim)
                    {
                        Vector3 Center = FriendOfPosee.Position;

                        if (Actor.SimDescription.Age < FriendOfPosee.SimDescription.Age)
                        {
                            Center = Center + (mPosingForSim.Position - FriendOfPosee.Position).Normalize();
                        }

                        // A route is planned and run for each matching friend in turn, so with
                        // several friends the Sim ends near the last one.
                        Route PoseTogetherRoute = Actor.CreateRoute();

                        RouteDestinations.RadialRangeDestination radialRangeDestination;

                        // Make Sim get in front of their friend hopefully

                        radialRangeDestination = new RouteDestinations.RadialRangeDestination();
                        // The cone points along the friend's side vector from a point just off
                        // their side, so the Sim lands beside the friend.
                        radialRangeDestination.mCenterPoint = FriendOfPosee.Position - FriendOfPosee.SideVector * 0.1f;
                        radialRangeDestination.mConeVector = FriendOfPosee.SideVector;
                        radialRangeDestination.mfConeAngle = Pose.kPoseTogetherConeAngle;
                        radialRangeDestination.mfMinRadius = Pose.kPoseTogetherMinRadius;
                        radialRangeDestination.mfMaxRadius = Pose.kPoseTogetherMaxRadius;
                        radialRangeDestination.mfPreferredRadius = Pose.kPoseTogetherBestRadius;
                        radialRangeDestination.mfPreferredSpacing = 0.1f;
                        radialRangeDestination.ScoreFunctionWeights[(int)RouteDestination.ScoreFunctionType.kPreferredRadius] = 10.0f;
                        PoseTogetherRoute.AddDestination(radialRangeDestination);

                        // Then get behind

                        radialRangeDestination = new RouteDestinations.RadialRangeDestination();
                        // Fallback destination on the opposite side with the cone reversed; the
                        // route chooses among both destinations.
                        radialRangeDestination.mCenterPoint = FriendOfPosee.Position + FriendOfPosee.SideVector * 0.1f;
                        radialRangeDestination.mConeVector = -FriendOfPosee.SideVector;
                        radialRangeDestination.mfConeAngle = Pose.kPoseTogetherConeAngle;
                        radialRangeDestination.mfMinRadius = Pose.kPoseTogetherMinRadius;
                        radialRangeDestination.mfMaxRadius = Pose.kPoseTogetherMaxRadius;
                        radialRangeDestination.mfPreferredRadius = Pose.kPoseTogetherBestRadius;
                        radialRangeDestination.mfPreferredSpacing = 0.1f;
                        radialRangeDestination.ScoreFunctionWeights[(int)RouteDestination.ScoreFunctionType.kPreferredRadius] = 10.0f;
                        PoseTogetherRoute.AddDestination(radialRangeDestination);

                        // Turns these route restrictions off so a spot can be found indoors or out
                        // and close to objects.
                        PoseTogetherRoute.SetOption(Route.RouteOption.StayOffObjectsAtDest, false);
                        PoseTogetherRoute.SetOption(Route.RouteOption.DontFinalizeBestDestinationAfterRefinement, false);
                        PoseTogetherRoute.SetOption(Route.RouteOption.MustBeOutside, false);
                        PoseTogetherRoute.SetOption(Route.RouteOption.DisallowIntermediateOpps, false);

                        PoseTogetherRoute.Plan();

                        Actor.DoRoute(PoseTogetherRoute);

                        // Faces the photographer after arriving; CheckFacing turns the Sim only
                        // when needed.
                        CheckFacing();
                    }
                }

                // Acquire the shared statemachine for this interaction
                AcquireStateMachine("PoseForPhoto");
                // The state machine starts in the current state's name, Idling, which matches
                // mCurrentState.
                SetActorAndEnter("x", Actor, mCurrentState.ToString());

                StandardEntry();

                BeginCommodityUpdates();

                // Posing runs at lowered priority, so other interactions can take over the Sim.
                LowerPriority();

                // LoopDel runs every tick until an exit reason is set.
                bool finished = DoLoop(ExitReason.Default, LoopDel, null);

                EndCommodityUpdates(finished);

                // Returns to idle before StandardExit so the Sim leaves in the idle state.
                GoToState(State.Idling);

                StandardExit();

                return finished;
            }

            private void LoopDel(StateMachineClient smc, InteractionInstance.LoopData data)
            {
                // Ends when the loop has run too long or the Sim is farther than kMaxWaitDistance
                // from the photographer.
                if (data.mLifeTime > kMaxWaitTime || (Actor.Position - mPosingForSim.Position).Length() > kMaxWaitDistance)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // Checked every tick, so the Sim turns back whenever the photographer moves around
                // them.
                CheckFacing();

                mCountdown -= data.mDeltaTime;

                // Cycles Idling to SetPose to Posing and back to Idling, because StateCount is one
                // past the last real state. SetPose moves straight on to Posing inside GoToState,
                // so each time the countdown runs out it alternates between idling and holding a pose.
                if (mCountdown <= 0f)
                {
                    GoToState((State)(((int)mCurrentState + 1) % (int)State.StateCount));
                }
            }

            /// <summary>
            /// Turns the Sim to the photographer when they face away, dropping to idle first.
            /// </summary>
            private void CheckFacing()
            {
                float facing = Actor.GetDotProductToObject(mPosingForSim);

                // Dot product threshold: below 0.8 counts as not facing the photographer.
                if (facing < 0.8f)
                {
                    GoToState(State.Idling);

                    Route TurnRoute = Actor.CreateRouteTurnToFace(mPosingForSim.Position);

                    TurnRoute.SetOption(Route.RouteOption.StayOffObjectsAtDest, false);

                    TurnRoute.SetOption(Route.RouteOption.DontFinalizeBestDestinationAfterRefinement, false);

                    TurnRoute.SetOption(Route.RouteOption.MustBeOutside, false);

                    TurnRoute.SetOption(Route.RouteOption.DisallowIntermediateOpps, false);

                    // A failed turn must not end posing, so route failure is disabled here and its
                    // exit reason is removed below.
                    TurnRoute.DoRouteFail = false;

                    Actor.DoRoute(TurnRoute);

                    Actor.RemoveExitReason(ExitReason.RouteFailed);

                    Actor.LoopIdle();
                }
            }

            /// <summary>
            /// Switches animation state and sets the countdown for the new state; asking for the
            /// current state does nothing.
            /// </summary>
            private void GoToState(State state)
            {
                if (state == mCurrentState)
                {
                    return;
                }

                mCurrentState = state;

                // The countdown restarts at zero for every state change, and the state's own
                // branch may then set it.
                mCountdown = 0;

                AnimateSim(mCurrentState.ToString());

                if (mCurrentState == State.Idling)
                {
                    Actor.LoopIdle();

                    // Idle lasts a random time drawn between kMinIdleTime and kMaxIdleTime.
                    mCountdown = RandomUtil.RandomFloatGaussianDistribution(Pose.kMinIdleTime, Pose.kMaxIdleTime);
                }
                else
                {
                    if (mCurrentState == State.SetPose)
                    {
                        PoseData ChosenPose = (InteractionDefinition as Definition).ChosenPose;

                        // With no requested pose, a pose is chosen at random from those the Sim
                        // passes, weighted by each pose's Weight.
                        if (ChosenPose == null)
                        {
                            List<PoseData> options = new List<PoseData>();

                            foreach (PoseData pose in sPoseData)
                            {
                                if (pose.Test(Actor))
                                {
                                    options.Add(pose);
                                }
                            }

                            // The chosen pose is not stored, so each pass through SetPose can draw
                            // a different pose.
                            ChosenPose = RandomUtil.GetWeightedRandomObjectFromList(options.ToArray()) as PoseData;
                        }

                        SetParameter("Pose", ChosenPose.Pose);

                        mCountdown = RandomUtil.RandomFloatGaussianDistribution(ChosenPose.MinTime, ChosenPose.MaxTime);

                        // Passes straight on to Posing, so SetPose never stays the current state
                        // once this returns.
                        GoToState(State.Posing);
                    }
                }
            }
        }
        #endregion

        #region TakePhotoOfObject interaction

        /// <summary>
        /// Hidden solo interaction that picks an object on the current lot, weighted by interest
        /// and traits, and continues into TakePhotoOfObject on it.
        /// </summary>
        public class ChooseObjectToPhotograph : Interaction<Sim, Sim>
        {
            /// <summary>
            /// Weight multiplier for objects that are photographable over plain viewable ones.
            /// </summary>
            [Tunable]
            public static float kBonusForPhotographableObjects = 10.0f;

            [Tunable]
            public static float kTraitHatesTheOutdoorsBonusForIndoorObjects = 10.0f;

            [Tunable]
            public static float kTraitLovesTheOutdoorsBonusForOutdoorObjects = 10.0f;

            [Tunable]
            public static float kTraitInappropriateBonusForInappropriateObjects = 10.0f;

            /// <summary>
            /// User-directed use needs the TakePhotoOnObjects unlock; autonomous use skips that
            /// check. Both need at least one candidate object.
            /// </summary>
            sealed class Definition : SoloSimInteractionDefinition<ChooseObjectToPhotograph>, IHasTraitIcon
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!isAutonomous)
                    {
                        Photography skill = a.SkillManager.GetSkill<Photography>(SkillNames.Photography);

                        if (!FeatureUnlocked(skill, FeatureUnlock.TakePhotoOnObjects))
                        {
                            return false;
                        }
                    }

                    List<GameObject> targets;
                    List<float> weights;

                    // Builds the full candidate list just to check that it is not empty.
                    GetPossibleSubjects(a, out targets, out weights);

                    return targets.Count > 0;
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("w_photography_skill", 0);
                }
            }

            /// <summary>
            /// Shared definition that creates ChooseObjectToPhotograph instances.
            /// </summary>
            public static readonly ISoloInteractionDefinition Singleton = new Definition();
            
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();

                // Hidden, so only the continuation it pushes is seen in the queue.
                Hidden = true;
            }

            /// <summary>
            /// Draws one target by weight and pushes TakePhotoOfObject as a continuation; the
            /// continuation singleton skips the subject check in Test.
            /// </summary>
            protected override bool Run()
            {
                List<GameObject> targets;
                List<float> weights;

                GetPossibleSubjects(Actor, out targets, out weights);

                if (targets.Count == 0)
                {
                    return false;
                }

                float totalWeight;

                // The draw can yield null, e.g. when the weights add up to nothing, and Run then
                // fails.
                GameObject target = RandomUtil.GetWeightedRandomObjectFromList<GameObject>(weights, targets, out totalWeight);

                if (target == null)
                {
                    return false;
                }

                InteractionInstance ii = TakePhotoOfObject.PushAsContinuationSingleton.CreateInstance(
                    target, Actor, GetPriority(), Autonomous, CancellableByPlayer);

                return Actor.InteractionQueue.PushAsContinuation(ii, false);
            }

            /// <summary>
            /// Fills parallel lists of objects on the actor's current lot and their weights; entry
            /// n of weights belongs to entry n of targets.
            /// </summary>
            private static void GetPossibleSubjects(Sim Actor, out List<GameObject> targets, out List<float> weights)
            {
                bool Insane = Actor.TraitManager.HasElement(TraitNames.Insane);

                bool HatesOutdoors = Actor.TraitManager.HasElement(TraitNames.HatesOutdoors);

                bool LovesOutdoors = Actor.TraitManager.HasElement(TraitNames.LovesTheOutdoors);

                bool Inapporpriate = Actor.TraitManager.HasElement(TraitNames.Inappropriate);

                targets = new List<GameObject>();

                weights = new List<float>();

                // Insane or Inappropriate Sims consider every object on the lot; Insane ones weigh
                // them all 1.0, the others use interestingness.
                if (Insane || Inapporpriate)
                {
                    foreach (GameObject target in Queries.GetObjects<GameObject>(Actor.LotCurrent))
                    {
                        targets.Add(target);

                        // Insane takes precedence over Inappropriate in choosing the base weight.
                        if (Insane)
                        {
                            weights.Add(1.0f);
                        }
                        else
                        {
                            weights.Add(target.GetLookAtInterestingness(Actor));
                        }
                    }
                }
                else
                {
                    // Photographable objects get a bonus to be chosen.
                    foreach (IPhotographable target in Queries.GetObjects<IPhotographable>(Actor.LotCurrent))
                    {
                        GameObject gameObject = (GameObject)target;

                        targets.Add(gameObject);

                        weights.Add(gameObject.GetLookAtInterestingness(Actor) * kBonusForPhotographableObjects);
                    }

                    // Viewables determine their own interestingness to Sims.
                    foreach (IViewable target in Queries.GetObjects<IViewable>(Actor.LotCurrent))
                    {
                        GameObject gameObject = (GameObject)target;

                        // Skips viewables already added as photographable so nothing is listed
                        // twice.
                        if (gameObject is IPhotographable)
                        {
                            continue;
                        }

                        targets.Add(gameObject);

                        weights.Add(gameObject.GetLookAtInterestingness(Actor));
                    }
                }

                // Trait multipliers stack on the base weight; a Sim with several of these traits
                // gets each multiplier that applies.
                if (LovesOutdoors || HatesOutdoors || Inapporpriate)
                {
                    for (int n = 0; n < targets.Count; ++n)
                    {
                        GameObject GO = targets[n];

                        float weight = weights[n];

                        // Indoor objects for HatesOutdoors and outdoor objects for
                        // LovesTheOutdoors are multiplied by 10 at default tuning.
                        if (HatesOutdoors && !GO.IsOutside)
                        {
                            weight *= kTraitHatesTheOutdoorsBonusForIndoorObjects;
                        }

                        if (LovesOutdoors && GO.IsOutside)
                        {
                            weight *= kTraitLovesTheOutdoorsBonusForOutdoorObjects;
                        }

                        // Toilets, urinals, baths, showers and beds get a further 10× at default
                        // tuning for Inappropriate Sims.
                        if (Inapporpriate)
                        {
                            if (GO is IToiletOrUrinal ||
                                GO is IBathtub ||
                                GO is IShower ||
                                GO is IBed)
                            {
                                weight *= kTraitInappropriateBonusForInappropriateObjects;
                            }
                        }

                        weights[n] = weight;
                    }
                }
            }
        }

        /// <summary>
        /// Routes to an object and photographs it with the best camera, or points at it; autonomous
        /// runs may repeat on the same object.
        /// </summary>
        public class TakePhotoOfObject : Interaction<Sim, GameObject>
        {
            [Tunable]
            public static float kMinTimeToTakePhoto = 1f;

            [Tunable]
            public static float kMaxTimeToTakePhoto = 2f;

            /// <summary>
            /// Chance that an autonomous run that ends cleanly queues itself again on the same
            /// target.
            /// </summary>
            [Tunable]
            public static float kChanceOfRephotographingSameObject = 0.6f;

            /// <summary>
            /// Scales an object's footprint into routing distances in Run for objects that are
            /// neither photographable nor viewable.
            /// </summary>
            [TunableComment("GPE default: 1.2"), Tunable]
            public static float kBoundingBoxScalingFactorForPhotographingLargeObjects = 1.2f;
            
            /// <summary>
            /// Chance that an autonomous NPC points instead of photographing; Sims that are not
            /// NPCs use the household-specific chance below.
            /// </summary>
            [Tunable]
            public static float kChanceOfUsingPointAnimations = 0.6f;

            [Tunable]
            public static float kChanceOfUsingPointAnimationsForSimsInActiveHousehold = 0.0f;
    
            /// <summary>
            /// The plain singleton runs the subject check in Test; the continuation singleton used
            /// by ChooseObjectToPhotograph skips it.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition(false);
            public static readonly InteractionDefinition PushAsContinuationSingleton = new Definition(true);

            sealed class Definition : InteractionDefinition<Sim, GameObject, TakePhotoOfObject>, IHasTraitIcon
            {
                /// <summary>
                /// When set, Test does not require the target to score for an uncaptured subject.
                /// </summary>
                private bool mbBypassPhotoSubjectCheck;

                public Definition() { }

                public Definition(bool bypassPhotoSubjectCheck) : this()
                {
                    mbBypassPhotoSubjectCheck = bypassPhotoSubjectCheck;
                }

                protected override bool Test(Sim a, GameObject target, bool isAutonomous, 
                    ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // A Sim cannot photograph itself with this interaction.
                    if (a == target)
                    {
                        return false;
                    }

                    // Autonomous use passes at once, skipping the unlock, subject, position and
                    // camera checks below.
                    if (isAutonomous)
                    {
                        return true;
                    }

                    Photography skill = a.SkillManager.GetSkill<Photography>(SkillNames.Photography);

                    // User-directed use needs the TakePhotoOnObjects unlock; without the skill,
                    // FeatureUnlocked returns false.
                    if (!FeatureUnlocked(skill, FeatureUnlock.TakePhotoOnObjects))
                    {
                        return false;
                    }

                    if (!mbBypassPhotoSubjectCheck)
                    {
                        // Starts true and becomes false when the target alone scores above zero
                        // for any visible subject not yet captured; if it stays true, the object
                        // offers nothing new and the menu entry is hidden.
                        bool potOfGold = true;

                        List<ScreenGrabEntity> entities = new List<ScreenGrabEntity>();

                        ScreenGrabEntity entity = new ScreenGrabEntity(target.ObjectId, 1, new Vector2(512, 384),
                            ScreenGrabEntityType.GameObject);

                        entities.Add(entity);

                        SubjectScoringHelper score = new SubjectScoringHelper(a, entities);

                        foreach (KeyValuePair<string, SubjectDefinition> element in PhotographySubjects.sSubjectDefinitions)
                        {
                            string subjectKey = element.Key;

                            SubjectDefinition subject = element.Value;

                            // Skips the "nothing" subject, hidden subjects and subjects already
                            // captured.
                            if (subjectKey != PhotographySubjects.NothingKey && !subject.Hidden &&
                                !skill.HasCapturedSubject(subjectKey) && score.Score(subjectKey).Score > 0.0f)
                            {
                                potOfGold = false;

                                break;
                            }
                        }

                        if (potOfGold)
                        {
                            return false;
                        }
                    }

                    // Objects at the origin and terrain are not offered.
                    if (target.Position == Vector3.Zero || target is Terrain)
                    {
                        return false;
                    }

                    ICamera camera = GetBestCameraFromInventory(a);

                    // Needs a camera that is not a phone.
                    if (camera == null || camera is IPhone)
                    {
                        return false;
                    }

                    return true;
                }

                public ResourceKey GetTraitIcon(Sim actor, GameObject target)
                {
                    return ResourceKey.CreatePNGKey("w_photography_skill", 0);
                }
            }

            /// <summary>
            /// Camera held in use during the photo; CleanupCamera releases it.
            /// </summary>
            private ICamera mCamera;

            /// <summary>
            /// Set once per instance in ConfigureInteraction, and also changes the display name and
            /// the balloon icon.
            /// </summary>
            private bool mUsePointInsteadOfPhotoAnims;

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();

                // Only autonomous runs may point; user-directed runs always use the camera path or
                // the artistic animation.
                if (Autonomous)
                {
                    mUsePointInsteadOfPhotoAnims = RandomUtil.RandomChance01(
                        Actor.IsNPC ? kChanceOfUsingPointAnimations : kChanceOfUsingPointAnimationsForSimsInActiveHousehold);
                }
            }

            /// <summary>
            /// Shows the pointing name when pointing or when running autonomously for the active
            /// household.
            /// </summary>
            public override string GetInteractionName()
            {
                if (mUsePointInsteadOfPhotoAnims || (Autonomous && Actor.IsInActiveHousehold))
                {
                    return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Abstracts/GameObject/TakePhotoOfObject:PointInteractionName");
                }

                return base.GetInteractionName();
            }

            /// <summary>
            /// Routes by the target's kind (photographable, viewable, lot, or plain object),
            /// retests, then photographs, points or plays the artistic animation.
            /// </summary>
            protected override bool Run()
            {
                IPhotographable Photographable = Target as IPhotographable;

                IViewable Viewable = Target as IViewable;

                // Photographable objects supply their own route; a null route or a failed route
                // ends the interaction.
                if (Photographable != null)
                {
                    Route routeToPosition = Photographable.GetRouteForTakePhoto(Actor);

                    if (routeToPosition == null || !Actor.DoRoute(routeToPosition))
                    {
                        return false;
                    }
                }
                else if (Viewable != null)
                {
                    // Viewables route through the shared viewing logic.
                    if (!ViewObjects.RouteToObject(Actor, Viewable))
                    {
                        return false;
                    }
                }
                else if (Target is Lot)
                {
                    // Lots route to the lot itself.
                    Lot lot = Target as Lot;

                    if (!Actor.RouteToLot(lot.LotId))
                    {
                        return false;
                    }
                }
                else
                {
                    BoundingBox boundingBox = Target.BoundingBox;

                    // The larger of the box's x and z extents; a 4 m object gives min max(1, 4.8)
                    // = 4.8 and max max(3, 5.76) = 5.76, and a 0.5 m object gives 1 and 3.
                    float boundingBoxDiameter = Math.Max(Math.Abs(boundingBox.max.x - boundingBox.min.x),
                        Math.Abs(boundingBox.max.z - boundingBox.min.z));

                    float minDistance = Math.Max(1.0f,
                        boundingBoxDiameter * kBoundingBoxScalingFactorForPhotographingLargeObjects);

                    float maxDistance = Math.Max(3.0f,
                        minDistance * kBoundingBoxScalingFactorForPhotographingLargeObjects);

                    // Routes to the outermost holder of the target, so an object carried by or
                    // sitting on something is approached via that holder.
                    GameObject obj = GetRouteTarget();

                    // Route to a position in the general vicinity of the object:
                    if ((Actor.Position - obj.Position).LengthSqr() > minDistance * minDistance
                        && !ViewObjects.RouteToObject(Actor, obj, minDistance, maxDistance)
                        && !Actor.RouteToPointRadialRange(obj.PositionOnFloor, minDistance, maxDistance))
                    {
                        return false;
                    }
                }

                // Tested again after routing, since the target may no longer qualify.
                if (!Test())
                {
                    return false;
                }

                StandardEntry();

                Actor.LookAtManager.SetInteractionLookAt(Target, 200, LookAtJointFilter.Head);

                // The balloon shows the target's thumbnail, with the photography icon added only
                // when not pointing.
                ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());

                if (!mUsePointInsteadOfPhotoAnims)
                {
                    balloonData.LowIcon = "w_photography_skill";
                }

                Actor.ThoughtBalloonManager.ShowBalloon(balloonData);

                bool success = false;

                // The camera path runs for user-directed Sims and for autonomous NPCs that are not
                // pointing; autonomous non-NPCs fall through to the solo animations.
                if (!mUsePointInsteadOfPhotoAnims && (Actor.IsNPC || !Autonomous))
                {
                    // Releases any camera from an earlier run, since a rephotograph resumes this
                    // same instance with mCamera possibly still set.
                    CleanupCamera();

                    mCamera = Photography.GetBestCameraFromInventory(Actor);

                    // A phone is not held as a prop; the animation runs without a camera actor.
                    if (mCamera is IPhone)
                    {
                        mCamera = null;
                    }
                    else
                    {
                        if (mCamera != null)
                        {
                            // Marked in use so the inventory keeps it while it is held;
                            // CleanupCamera undoes this.
                            Actor.Inventory.SetInUse(mCamera);
                        }
                    }

                    EnterStateMachine("TakePhoto", "Enter", "x");

                    // NPCs run the photo animation loop once.
                    SetParameter("ForceOneLoop", Actor.IsNPC);

                    if (mCamera != null)
                    {
                        SetActor("camera", mCamera);
                    }

                    AnimateSim("Taking Photo");

                    BeginCommodityUpdates();

                    // Autonomous photos only wait and chat for a random 1–2 s at default tuning;
                    // success means no default exit reason was raised.
                    if (Autonomous)
                    {
                        Actor.WaitAndGroupTalk(kMinTimeToTakePhoto, kMaxTimeToTakePhoto);

                        success = !Actor.HasExitReason(ExitReason.Default);
                    }
                    else
                    {
                        // User-directed photos hand off to the real take-photo interaction on the
                        // best camera and succeed only if it does.
                        InteractionInstance ii = Photography.GetBestInteractionForTakePhoto(Actor);

                        if (ii != null)
                        {
                            success = ii.RunInteraction();
                        }
                    }

                    AnimateSim("Exit");

                    EndCommodityUpdates(success);
                }
                else
                {
                    BeginCommodityUpdates();

                    // Based on the object's size, determine which animation looks best --
                    // Point at a high-floating vase or hanging banner vs. pointing at a 
                    // rug, electronics, or even empty ground / lot.
                    if (mUsePointInsteadOfPhotoAnims)
                    {
                        // Compares the top of the target's box, offset by its height, with the
                        // Sim's spine to choose a high or low point.
                        float upwardPointOrigin = Target.BoundingBox.max.y + Target.Position.y;

                        if (upwardPointOrigin > Actor.GetPositionOfSlot(Sim.ContainmentSlots.Spine0).y)
                        {
                            Actor.PlaySoloAnimation("a_museum_pointHigh_x", true);
                        }
                        else
                        {
                            Actor.PlaySoloAnimation("a_museum_pointLow_x", true);
                        }
                    }
                    else
                    {
                        // Autonomous Sims outside the camera path that are not pointing play the
                        // artistic animation instead.
                        Actor.PlaySoloAnimation("a_trait_artistic_x", true);
                    }

                    success = true;

                    EndCommodityUpdates(success);
                }

                StandardExit();

                // Only a clean autonomous run can repeat, and then only with
                // kChanceOfRephotographingSameObject.
                if (!Actor.HasExitReason() && Autonomous)
                {
                    if (RandomUtil.RandomChance01(kChanceOfRephotographingSameObject))
                    {
                        // Resumes this instance so it can be pushed again as its own continuation.
                        Resume();

                        Actor.InteractionQueue.PushAsContinuation(this, false);
                    }
                }

                return success;
            }

            /// <summary>
            /// Climbs to the top parent; if that is a Sim, continues from its posture container,
            /// stopping when the container is the Sim itself.
            /// </summary>
            private GameObject GetRouteTarget()
            {
                GameObject route = Target;

                Sim sim;

                // Repeats while the last step moved from a Sim to a different container, so a
                // container with its own parents is climbed as well.
                do
                {
                    while (route.Parent != null)
                    {
                        route = route.Parent as GameObject;
                    }

                    sim = route as Sim;

                    if (sim != null)
                    {
                        route = sim.Posture.Container as GameObject;
                    }
                }
                while (sim != null && sim != route);

                return route;
            }

            /// <summary>
            /// Releases the camera even when the interaction ends early.
            /// </summary>
            public override void Cleanup()
            {
                base.Cleanup();

                CleanupCamera();
            }

            /// <summary>
            /// Marks the camera not in use, detaches it and clears the field, so repeated calls do
            /// nothing.
            /// </summary>
            private void CleanupCamera()
            {
                if (mCamera != null)
                {
                    Actor.Inventory.SetNotInUse(mCamera);

                    // Since we could have this inventory camera parented to an invisible statemachine
                    // bone, lets put it back as a regular inventory item and let it fall to the ground
                    // if it needs to upon unparenting.
                    mCamera.UnParent();

                    mCamera = null;
                }
            }
        }

        #endregion

        #endregion
    }
}
