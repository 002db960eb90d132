/*
 * Tracks one Sim's celebrity standing: its level, the points gathered toward the next level, and
 * the counters shown in the celebrity journal. Points reach the manager indirectly: AddPoints
 * sends a CelebrityActivityEvent, the listener registered for the owner Sim receives it, and
 * AddPointsInternal raises the level before OnLevelModified runs the level-up or level-down work
 * and refreshes the free-stuff alarm. Static helpers score the "Try to Impress" socials, using the
 * per-impresser attempt history in mImpressAttempts for the repetition penalty, the cooldown and
 * point decay. Disgrace follows the same event path: a disgraceful action is queued, and a delayed
 * alarm later applies the PubliclyDisgraced buff. Listeners and some alarms are not persisted, so
 * OnStartup has to run after loading to rebuild them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Tutorial;

using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.RouteDestinations;

using Sims3.UI;
using Sims3.UI.CAS;

using Sims3.UI.Hud;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Abstracts;


namespace Sims3.Gameplay.CelebritySystem
{
    [Persistable]
    public class CelebrityManager : IExportableContent, ICelebrityJournalEntry
    {
        #region Fields       
        /// <summary>
        /// Prefixes joined to a short name by the three Localize helpers. For example,
        /// LocalizeString(isFemale, "FreeStuffPlacedInMailbox") looks up the manager prefix
        /// followed by that name, and LocalizeSpreadsheetString looks up level names and
        /// descriptions under the spreadsheet prefix.
        /// </summary>
        private const string sLocalizationKeySpreadsheet = @"Gameplay/Excel/Celebrity/Levels:";
        private const string sLocalizationKeyCelebrityManager = "Gameplay/CelebritySystem/CelebrityManager:";
        private const string sLocalizationKeyDebugInteraction = "Gameplay/CelebritySystem/DebugInteractions:";
        /// <summary>
        /// Short key names for menu paths and journal stat lines. They are passed to
        /// LocalizeString, so each resolves under the celebrity manager prefix.
        /// </summary>
        public const string sLocalizationKeyTryToImpressMenuPath = "TryToImpressMenuPath";
        public const string sLocalizationKeyTalkAboutSkillMenuPath = "TalkAboutSkillMenuPath";
        public const string sLocalizationKeyTalkAboutOccupationMenuPath = "TalkAboutOccupationMenuPath";
        public const string sLocalizationKeyTalkAboutWealthMenuName = "TalkAboutWealthMenuName";
        public const string sLocalizationKeyNameDropMenuName = "NameDropMenuName";
        public const string sLocalizationKeyCelebrityLevelForSimPicker = "CelebrityLevelForSimPicker";
        public const string sLocalizationKeyNumberCelebritiesKnown = "NumberCelebritiesKnown";
        public const string sLocalizationKeyCelebrityDiscountsCount = "NumberCelebrityDiscountsObtained";
        public const string sLocalizationKeyCelebrityFreebiesCount = "NumberCelebrityFreebiesObtained";
        public const string sLocalizationKeyCelebrityMoneySaved = "NumberCelebrityMoneySaved";
        public const string sLocalizationKeyPubliclyDisgracedCount = "NumberOfTimesPubliclyDisgraced";
        public const string sLocalizationKeyFalselyAccusedCount = "NumberOfTimesFalselyAccused";
        public const string sLocalizationKeyVisitedBarsCount = "NumberOfTimesVisitedBars";
        public const string sLocalizationKeyTimesPhotographed = "NumberOfTimesPhotographed";
        public const string sLocalizationKeySignedAutographs = "NumberOfTimesSignedAutographs";
        /// <summary>
        /// Keys for debug interactions. LocalizeDebugString resolves them under the debug
        /// interaction prefix rather than the manager prefix.
        /// </summary>
        public const string sLocalizationKeyDebugInteractionPath = "CelebritySystemPath";
        public const string sDebugInteractionKeySetCelebrityLevel = "SetCelebrityLevel";
        public const string sDebugInteractionKeyAddCelebrityPoints = "AddCelebrityPoints";
        public const string sDebugInteractionKeyForceImpressedOn = "ForceImpressedOn";
        public const string sDebugInteractionKeyForceImpressedOff = "ForceImpressedOff";
        public const string sDebugInteractionKeyLevelRange = "LevelRange";
        public const string sDebugInteractionKeyCurrentLevelAndPoints = "CurrentLevelAndPoints";

        /// <summary>
        /// Same value that LowestVisibleLevel returns. Level 0 is handled everywhere as having no
        /// celebrity status: the opportunity check, CantBeDisgraced and OnLevelDown all test
        /// against it.
        /// </summary>
        private const int kLowestVisibleCelebrityLevel = 1;
        public const string kVfxNameImpressPointsLow = "ep3CelebrityImpressLow";
        public const string kVfxNameImpressPointsHigh = "ep3CelebrityImpressHigh";
        public const string kVfxNameImpressPointsFull = "ep3CelebrityImpressFull";

        /// <summary>
        /// Index order matters. Position i here matches position i in
        /// kMinCelebrityLevelForReactionToCelebrity and kReactionToCelebrityRelativeWeights, which
        /// ReactionToCelebrityTypeTest relies on. For example, Ep3StarStruck sits at index 1 and so
        /// needs celebrity level 2.
        /// </summary>
        public static readonly Sims3.Gameplay.Careers.Celebrity.ReactionToCelebrity[] sEp3ReactionsToCelebrities = new Sims3.Gameplay.Careers.Celebrity.ReactionToCelebrity[]
        {
            Sims3.Gameplay.Careers.Celebrity.ReactionToCelebrity.Ep3AskForAutograph,
            Sims3.Gameplay.Careers.Celebrity.ReactionToCelebrity.Ep3StarStruck,
            Sims3.Gameplay.Careers.Celebrity.ReactionToCelebrity.Ep3TakeCellPhonePhotoSingleSim,
            Sims3.Gameplay.Careers.Celebrity.ReactionToCelebrity.Ep3TakeCellPhonePhotoPaired
        };

        /// <summary>
        /// mLevel is the key into the level data table, and the per-level tunable arrays are
        /// indexed with mLevel - 1, because their five entries cover levels 1 to 5. mPoints is
        /// progress within the current level only: a level-up leaves the remainder and a forced set
        /// clears it. mBabyLevel is held until the Sim grows into a child.
        /// </summary>
        private uint mLevel = 0;
        private uint mPoints = 0;
        private uint mBabyLevel = 0;

        /// <summary>
        /// Only the id is persisted. mOwner is a cache that the Owner property fills on demand.
        /// </summary>
        private ulong mSimDescriptionId;
        [Persistable(false)]
        private SimDescription mOwner;

        /// <summary>
        /// Listeners are not persisted. RegisterForCelebrityEvents re-creates them from the
        /// constructor or from OnStartup.
        /// </summary>
        [Persistable(false)]
        private EventListener mCelebrityActivityEventListener;
        [Persistable(false)]
        private EventListener mDisgracefulActionEventListener;

        /// <summary>
        /// Actions that passed their chance roll and are waiting for their delay alarm. Each
        /// TriggerDisgrace call consumes the head of the queue. Duplicates (same target and same
        /// action type) are refused while one is still queued.
        /// </summary>
        private List<DisgracefulActionEvent> mDisgracefulActionQueue;

        /// <summary>
        /// Keyed by the SimDescriptionId of the Sim trying to impress this owner. Each list grows
        /// by appending, so it stays in time order, which PruneImpressAttempts depends on. The
        /// field is set back to null whenever it becomes empty, so every reader checks for null.
        /// </summary>
        private Dictionary<ulong, List<ImpressAttempt>> mImpressAttempts = null;

        /// <summary>
        /// Journal counters. ExportContent and ImportContent carry them across, and the nested
        /// ITrackedStat classes display them.
        /// </summary>
        private uint mDiscountCount = 0;
        private uint mFreebiesCount = 0;
        private uint mMoneySaved = 0;
        private uint mPaparazziCallOverCount = 0;
        private uint mPubliclyDisgracedCount = 0;
        private uint mFalselyAccusedCount = 0;
        private uint mBarsVisitedCount = 0;
        private uint mNumberOfTimesPhotographed = 0;
        private uint mAutographsSignedCount = 0;
        /// <summary>
        /// Together with mLastTrackedBarVisit, this stops IncrementBarsVisitedCount from counting
        /// repeated visits to the same bar within the time threshold.
        /// </summary>
        private Lot mLastBarVisited = null;

        /// <summary>
        /// Built once by CreateCelebrityJournalInfo. It is not persisted, so it is rebuilt on
        /// import or on the next level-up.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;

        /// <summary>
        /// -1 means the name has never been cleared. ClearName stores the elapsed sim minutes at
        /// clearing, and CantBeDisgraced compares against that value to give a cooldown window.
        /// </summary>
        private float mClearNameCooldown = -1f;
        /// <summary>
        /// kInvalidHandle means no alarm is pending. The opportunity handle is checked so that a
        /// persisted alarm is not duplicated at startup. The existence of the deflect-scandal alarm
        /// is itself the cooldown flag.
        /// </summary>
        private AlarmHandle mOpportunitiesAlarmHandle = AlarmHandle.kInvalidHandle;
        private AlarmHandle mFreeStuffAlarmHandle = AlarmHandle.kInvalidHandle;
        private AlarmHandle mDeflectScandalCoolDownAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Never persisted, so OnStartup adds this daily reset alarm again every time.
        /// </summary>
        [Persistable(false)]
        private AlarmHandle mPaparazziCallOverAlarmHandle = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Set back from the current time when the manager is created.
        /// IsGiveCelebrityGossipCooldownInProgress measures hours elapsed since this start against
        /// kGiveCelebrityGossipCooldownHours, and OnGaveCelebrityGossip moves it to now.
        /// </summary>
        private DateAndTime mCelebrityGossipCooldownStart = (SimClock.CurrentTime() - new DateAndTime(1, DaysOfTheWeek.Sunday, 0, 0, 0));
        private DateAndTime mLastTrackedBarVisit = new DateAndTime(0);
        #endregion
        #region Delegates
        [Persistable(false)]
        public delegate void CelebrityInfoChangedCallback();
        
        #endregion
        #region Events
        /// <summary>
        /// Raised by AddPointsInternal and ForceSetLevelWithoutChecks so that listeners can refresh
        /// their display. RemoveCelebrityStatus changes the level without raising it.
        /// </summary>
        public event CelebrityInfoChangedCallback CelebrityInfoChanged;
        #endregion

        #region Enums
        /// <summary>
        /// The declared order does not matter: both users copy the values into a list and shuffle
        /// it before trying each kind of information in turn.
        /// </summary>
        private enum CelebrityGossipInfoType : short
        {
            Trait,
            Occupation,
            Skill
        }

        /// <summary>
        /// Stored with each ImpressAttempt. The repetition penalty matches Skill and Occupation
        /// attempts on both type and value, and the other kinds on type alone.
        /// </summary>
        public enum CelebrityImpressType : short
        {
            Unemployment,
            Occupation,
            Skill,
            Wealth,
            NameDrop
        }

        /// <summary>
        /// Bits kept in the static PlayerHasObtainedCelebrityStatus. OnLevelUp sets the first two
        /// together the first time any manager reaches a visible level. The third bit is not set in
        /// this class.
        /// </summary>
        [Flags]
        public enum CelebrityJournalButtonGlowMask : short
        {
            HasEverBeenCelebrity = (1 << 0),
            HasReachedVisibleCelebrityLevel = (1 << 1),
            HasPressedTheJournalButton = (1 << 2)
        }
       
        #endregion
        #region Persisted Enums
        /// <summary>
        /// Static and persisted, so it is shared by every CelebrityManager rather than belonging to
        /// one Sim.
        /// </summary>
        [PersistableStatic]
        public static uint PlayerHasObtainedCelebrityStatus = 0;
        #endregion

        #region Support Methods
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKeyCelebrityManager + name, parameters);
        }

        public static string LocalizeSpreadsheetString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKeySpreadsheet + name, parameters);
        }

        public static string LocalizeDebugString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKeyDebugInteraction + name, parameters);
        }

        /// <summary>
        /// Ellipsis is appended so that the string works as a submenu path in the pie menu.
        /// </summary>
        public static string GetLocalizedImpressPieMenuPath(bool isFemale)
        {
            return LocalizeString(isFemale, sLocalizationKeyTryToImpressMenuPath) + Localization.Ellipsis;
        }

        /// <summary>
        /// Always uses the male form, because the debug path does not depend on a Sim.
        /// </summary>
        public static string GetLocalizedCelebritySystemDebugPieMenuPath()
        {
            return LocalizeDebugString(false, sLocalizationKeyDebugInteractionPath) + Localization.Ellipsis;
        }
        #endregion

        #region Properties
        public uint Level
        {
            get { return mLevel; }
        }

        /// <summary>
        /// Returns an empty string when the owner cannot be resolved or the level table is missing.
        /// Otherwise the owner's gender picks the localized form.
        /// </summary>
        public string LevelName
        {
            get 
            {
                SimDescription simDescription;
                CelebrityLevelStaticData levelStaticData;
                if (TryGetOwnerAndLevelStaticData(out simDescription, out levelStaticData))
                {
                    return LocalizeSpreadsheetString(simDescription.IsFemale, levelStaticData.LevelNameLocalizationKey);
                }

                return string.Empty;
            }
        }

        public string LevelDescription
        {
            get
            {
                SimDescription simDescription;
                CelebrityLevelStaticData levelStaticData;
                if (TryGetOwnerAndLevelStaticData(out simDescription, out levelStaticData))
                {
                    return LocalizeSpreadsheetString(simDescription.IsFemale, levelStaticData.LevelDescriptionLocalizationKey);
                }

                return string.Empty;
            }
        }

        public uint Points
        {
            get { return mPoints; }
        }

        /// <summary>
        /// Scans every key for the maximum instead of assuming sorted keys. For example, keys 0 to
        /// 5 give 5. It returns 0 when no level data is loaded, which also stops AddPointsInternal
        /// from ever levelling up.
        /// </summary>
        public static uint HighestLevel
        {
            get
            {
                PairedListDictionary<uint, CelebrityLevelStaticData> dict = CelebrityUtil.sCelebrityLevelData;
                if (dict == null || dict.Count == 0)
                {
                    return 0;
                }

                uint highestLevel = 0;
                foreach (uint level in dict.Keys)
                {
                    if (level > highestLevel)
                    {
                        highestLevel = level;
                    }
                }

                return highestLevel;
            }
        }

        public static uint LowestVisibleLevel
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The cached description is reused only while it still reports itself valid. Otherwise it
        /// is looked up again by id. An id of 0 returns null without searching. A failed Find
        /// caches null, so the next call searches again.
        /// </summary>
        public SimDescription Owner
        {
            get
            {
                if (mOwner != null && mOwner.IsValid && mOwner.IsValidDescription)
                {
                    return mOwner;
                }

                if (mSimDescriptionId == 0)
                {
                    return null;
                }
                
                mOwner = SimDescription.Find(mSimDescriptionId);
                return mOwner;
            }
        }

        /// <summary>
        /// Null whenever the owner has no instantiated Sim, for example while the Sim is out of the
        /// world.
        /// </summary>
        private Sim OwnerSim
        {
            get
            {
                SimDescription owner = Owner;
                return (owner != null ? owner.CreatedSim : null);
            }
        }

        /// <summary>
        /// Requires level 1 or higher, an instantiated Sim with an OpportunityManager, an age above
        /// teen and selectability. It is checked both when the call is scheduled and again when the
        /// alarm fires, because any of these can change in between.
        /// </summary>
        private bool IsOwnerValidForOpportunityPhoneCall
        {
            get
            {
                if (mLevel < 1)
                {
                    return false;
                }

                Sim ownerSim = OwnerSim;
                if (ownerSim == null || ownerSim.OpportunityManager == null || ownerSim.SimDescription.TeenOrBelow || !ownerSim.IsSelectable)
                {
                    return false;
                }

                return true;
            }
        }

        public uint CallOverPaparazziCount
        {
            get
            {
                return mPaparazziCallOverCount;
            }
        }

        public uint DiscountsObtained
        {
            get
            {
                return mDiscountCount;
            }
        }

        public uint FreebiesObtained
        {
            get
            {
                return mFreebiesCount;
            }
        }

        public uint MoneySaved
        {
            get
            {
                return mMoneySaved;
            }
        }

        public uint PubliclyDisgracedCount
        {
            get
            {
                return mPubliclyDisgracedCount;
            }
        }

        public uint FalselyAccusedCount
        {
            get
            {
                return mFalselyAccusedCount;
            }
        }

        public uint BarsVisitedCount
        {
            get
            {
                return mBarsVisitedCount;
            }
        }

        public uint NumberOfTimesPhotographed
        {
            get
            {
                return mNumberOfTimesPhotographed;
            }
        }

        public uint AutographsSignedCount
        {
            get
            {
                return mAutographsSignedCount;
            }
        }
        #endregion

        #region Constructors
        private CelebrityManager()
        { }

        /// <summary>
        /// Listeners are registered only if the Sim already exists. Otherwise OnStartup or a later
        /// RegisterForCelebrityEvents call must do it.
        /// </summary>
        public CelebrityManager(ulong simDescriptionId)
        {
            mSimDescriptionId = simDescriptionId;
            RegisterForCelebrityEvents();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Runs after load. Listeners come first, stale impress attempts are dropped, and an
        /// opportunity call is scheduled only if no persisted alarm survived. The two daily alarms
        /// are NeverPersisted, so they are added here on each startup. The falsely-accuse alarm
        /// handle is not kept.
        /// </summary>
        public void OnStartup()
        {
            RegisterForCelebrityEvents();
            PruneImpressAttempts();
            ScheduleOpportunityCallIfNecessary();
            mPaparazziCallOverAlarmHandle = AlarmManager.Global.AddAlarmDay(kCallOverPaparazziResetTime,
                DaysOfTheWeek.All, new AlarmTimerCallback(ResetCallOverPaparazziCount), 
                "Celebrity Manager: Reset paparazzi callover count alarm", AlarmType.NeverPersisted, OwnerSim);


            AlarmManager.Global.AddAlarmDay(kFalselyAccuseTime, DaysOfTheWeek.All,
                new AlarmTimerCallback(FalselyAccuseCheck), "Celebrity Manager: Check for FalselyAccused Alarm", AlarmType.NeverPersisted, OwnerSim);

        }

        /// <summary>
        /// Removes only the two event listeners.
        /// </summary>
        public void OnDispose()
        {
            UnregisterCelebrityEvents();
        }
        
        /// <summary>
        /// Clearing mOwner makes the next Owner access look up the new id. Listeners registered
        /// earlier stay tied to the previous Sim until RegisterForCelebrityEvents runs again.
        /// </summary>
        public void ResetOwnerSimDescription(ulong simDescriptionId)
        {
            mSimDescriptionId = simDescriptionId;
            mOwner = null;
        }

        /// <summary>
        /// Refreshes celebrity state on every actor in the world, then resets the costs of the
        /// pay-off and sue interactions.
        /// </summary>
        public static void PostWorldLoad()
        {
            foreach (Sim sim in Sims3.Gameplay.Core.LotManager.Actors)
            {
                sim.UpdateCelebrity();
            }

            PayOffPaparazzi.ResetInteractionCost();
            SueForSlander.ResetInteractionCost();
        }

        /// <summary>
        /// Copies only level and points. OnLevelModified is not run, no event is raised and the
        /// journal counters are left unchanged.
        /// </summary>
        public void MergeTravelData(CelebrityManager cm)
        {
            mLevel = cm.mLevel;
            mPoints = cm.mPoints;
        }

        /// <summary>
        /// Expects the actor's current interaction to be TalkAboutOccupation. It returns the first
        /// of the target's traits whose auto-reject list contains the chosen occupation value, or
        /// null when none do. When several traits match, their order in TraitManager.List decides
        /// which one is returned.
        /// </summary>
        public static Trait AutoRejectOccupation(Sim actor, Sim target)
        {
            TalkAboutOccupation.Definition definition = actor.CurrentInteraction.InteractionDefinition as TalkAboutOccupation.Definition;
            OccupationNames occupation = definition.Occupation;
            foreach (Trait trait in target.TraitManager.List)
            {
                List<ulong> list = CelebrityUtil.GetAutoRejectOccupations(trait.TraitGuid);
                if (list != null && list.Contains((ulong)occupation))
                {
                    return trait;
                }
            }

            return null;
        }


        /// <summary>
        /// Same as AutoRejectOccupation, but the skill comes from the current interaction in the
        /// actor's queue, and each trait's auto-reject skill list is searched.
        /// </summary>
        public static Trait AutoRejectSkill(Sim actor, Sim target)
        {
            TalkAboutSkill.Definition definition = actor.InteractionQueue.GetCurrentInteraction().InteractionDefinition as TalkAboutSkill.Definition;
            SkillNames skill = definition.Skill;
            foreach (Trait trait in target.TraitManager.List)
            {
                List<ulong> list = CelebrityUtil.GetAutoRejectSkills(trait.TraitGuid);
                if (list != null && list.Contains((ulong)skill))
                {
                    return trait;
                }
            }

            return null;
        }

        /// <summary>
        /// The wealth auto-reject list does not depend on the trait; it is a single list of trait
        /// GUIDs. The first of the target's traits found in it is returned.
        /// </summary>
        public static Trait AutoRejectWealth(Sim actor, Sim target)
        {
            foreach (Trait trait in target.TraitManager.List)
            {
                List<ulong> list = CelebrityUtil.GetAutoRejectWealthTraits();
                if (list != null && list.Contains(trait.TraitGuid))
                {
                    return trait;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when there is no relationship table, when the long-term relationship type
        /// has no entry, or when the entry is 0. So true always comes with a positive point value.
        /// </summary>
        public static bool TryGetBonusCelebrityPoints(LongTermRelationshipTypes ltr, out uint points)
        {
            points = 0;

            if (CelebrityUtil.sCelebrityRelationshipData == null)
            {
                return false;
            }

            if (!CelebrityUtil.sCelebrityRelationshipData.TryGetValue(ltr, out points))
            {
                return false;
            }

            return (points != 0);
        }

        /// <summary>
        /// Scales base points by the level gap between source and target and drops any fraction.
        /// Returns false when the base is 0, when the gap index falls past the tunable array, or
        /// when the result floors to 0.
        /// </summary>
        public static bool TryGetEffectiveCelebrityPointsForLtrUpdate(SimDescription source, SimDescription target, uint baseCelebrityPoints, out uint effectiveCelebrityPoints)
        {
            effectiveCelebrityPoints = 0;
            if (baseCelebrityPoints == 0)
            {
                return false;
            }

            // The index is HighestLevel + sourceLevel - targetLevel, so equal levels land in the
            // middle. With a highest level of 5, a source at 3 and a target at 1 give index 7 and
            // a multiplier of 0.75. A base of 10 then yields 7.5, which becomes 7 points, or 16
            // with X Factor (10 × 0.75 × 2.2 = 16.5).
            int delta = (int)(HighestLevel + source.CelebrityManager.Level - target.CelebrityManager.Level);
            if (delta >= kCelebrityPointsMultiplierForLtrUpdates.Length)
            {
                return false;
            }

            float multiplier = kCelebrityPointsMultiplierForLtrUpdates[delta];
            if (source.HasTrait(TraitNames.XFactor))
            {
                multiplier *= kXFactorCelebrityPointsForRelationshipMultipler;
            }

            float multipliedPointsUnrounded = (float)baseCelebrityPoints * multiplier;
            effectiveCelebrityPoints = (uint)multipliedPointsUnrounded; // floor()
            return (effectiveCelebrityPoints != 0);
        }

        /// <summary>
        /// A null receiving Sim fails at once; otherwise the check is delegated to the
        /// description-based overload.
        /// </summary>
        public static bool CanSocialize(Sim simInitiatingSocial, Sim simReceivingSocial, string interactionKey)
        {
            if (simReceivingSocial == null)
            {
                return false;
            }

            return CanSocialize(simInitiatingSocial.SimDescription, simReceivingSocial.SimDescription, interactionKey);
        }

        public static bool CanSocialize(Sim simInitiatingSocial, Sim simReceivingSocial)
        {
            if (simReceivingSocial == null)
            {
                return false;
            }

            return CanSocialize(simInitiatingSocial.SimDescription, simReceivingSocial.SimDescription);
        }

        public static bool CanSocialize(SimDescription simInitiatingSocial, IMiniSimDescription simReceivingSocial)
        {
            return CanSocialize(simInitiatingSocial, simReceivingSocial, null);
        }

        /// <summary>
        /// Any one of these conditions, tested in order, allows the social: same household, pet
        /// initiator, non-celebrity receiver, receiver teen or younger, friends or romantic,
        /// impressed bit set between the two, or met through online dating. If none hold, only the
        /// celebrity pre-social interactions are allowed, and a null key means nothing is.
        /// </summary>
        public static bool CanSocialize(SimDescription simInitiatingSocial, IMiniSimDescription simReceivingSocial, string interactionKey)
        {
            if (simInitiatingSocial == null || simReceivingSocial == null)
            {
                return false;
            }

            // social is from one member of my household to another
            if (simInitiatingSocial.IsMemberOfMyHousehold(simReceivingSocial))
            {
                return true;
            }

            if (simInitiatingSocial.IsPet)
            {
                return true;
            }

            if (simReceivingSocial.IsCelebrity == false)
            {
                return true;
            }

            if (simReceivingSocial.TeenOrBelow)
            {
                return true;
            }

            // Uses the mini relationship so that the check also works when the receiver is not
            // instantiated.
            IMiniRelationship relationship = simReceivingSocial.GetMiniRelationship(simInitiatingSocial);
            if (relationship != null)
            {
                if (relationship.AreFriends() || relationship.AreRomantic())
                {
                    return true;
                }
            }

            if (simInitiatingSocial.CelebrityManager.HasBeenImpressedBy(simReceivingSocial))
            {
                return true;
            }

            if (OnlineDatingManager.DidSimsMeetOnline(simInitiatingSocial.SimDescriptionId, simReceivingSocial.SimDescriptionId))
            {
                return true;
            }

            // These keys name the socials (greet, name drop, the impress topics and so on) that
            // are used to win a celebrity over, so they have to be available before any other
            // social is.
            if (interactionKey != null)
            {
                return sEp3CelebrityPreSocialInteractions.Contains(interactionKey);
            }

            return false;
        }

        /// <summary>
        /// Does nothing for a null actor or an empty name. The effect is parented to the Sim's
        /// headline and played once.
        /// </summary>
        private static void TriggerVisualEffect(string vfxName, Sim actor)
        {
            if (actor == null || String.IsNullOrEmpty(vfxName))
            {
                return;
            }

            VisualEffect fx = VisualEffect.Create(vfxName);
            actor.ParentHeadlineFx(fx);
            fx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
        }
            
        /// <summary>
        /// Static counterpart of LevelName for any level. It returns an empty string when the table
        /// or the level's row is missing.
        /// </summary>
        public static string GetLevelName(uint level, bool isFemale)
        {
            if (CelebrityUtil.sCelebrityLevelData == null)
            {
                return string.Empty;
            }

            CelebrityLevelStaticData data;
            if (CelebrityUtil.sCelebrityLevelData.TryGetValue(level, out data))
            {
                return LocalizeSpreadsheetString(isFemale, data.LevelNameLocalizationKey);
            }

            return string.Empty;
        }

        /// <summary>
        /// discount is the fraction of the price that is charged: 0 is a freebie, below 1 is a
        /// discount, and 1 or more shows nothing. A freebie on a cost of 100 records 100 saved; a
        /// discount of 0.7 on 100 with a final cost of 70 records 30 saved. Non-selectable actors
        /// get no notice and no counter update.
        /// </summary>
        public static void ShowPositiveReactionToDiscount(Sim actor, IGameObject target, int originalCost, int finalCost, float discount)
        {
            IGameObject reactTo;

            // Chooses what the notice points at: the current rabbit hole, otherwise the current
            // lot unless it is a lot with no venue type or a miscellaneous one (then nothing),
            // otherwise the target when the actor has no lot.
            RabbitHole currentRabbitHole = actor.RabbitHoleCurrent;
            if (currentRabbitHole != null)
            {
                reactTo = currentRabbitHole;
            }
            else
            {
                Lot lot = actor.LotCurrent;
                if (lot != null)
                {
                    switch (lot.GetMetaAutonomyType)
                    {
                        case Lot.MetaAutonomyType.None:
                        case Lot.MetaAutonomyType.MiscellaneousExpectingPeople:
                        case Lot.MetaAutonomyType.MiscellaneousEmpty:
                            reactTo = null;
                            break;

                        default:
                            reactTo = lot;
                            break;

                    }
                }
                else
                {
                    reactTo = target;
                }
            }

            if (!actor.IsSelectable)
            {
                return;
            }
            else if (discount == 0)
            {
                actor.ShowTNSIfSelectable(TNSNames.CelebrityFreebieTNS, reactTo, actor, actor);
                actor.BuffManager.AddElement(BuffNames.GotRecognized, Origin.FromBeingRecognizedAsACelebrity);
                actor.CelebrityManager.AddFreebie();
                actor.CelebrityManager.AddSavedMoney(originalCost);
            }
            else if (discount < 1)
            {
                actor.ShowTNSIfSelectable(TNSNames.CelebrityDiscountTNS, reactTo, actor, actor, originalCost, finalCost);
                actor.BuffManager.AddElement(BuffNames.GotRecognized, Origin.FromBeingRecognizedAsACelebrity);
                actor.CelebrityManager.AddDiscount();
                actor.CelebrityManager.AddSavedMoney(originalCost - finalCost);
            }
        }

        /// <summary>
        /// Draws a discount for the actor with freebies allowed, so this overload can also produce
        /// a free purchase.
        /// </summary>
        public static bool TryModifyFundsWithCelebrityDiscount(Sim actor, IGameObject target, int cost, bool forceReaction)
        {
            float discount = actor.CelebrityManager.GetCelebrityDiscount(true);
            return TryModifyFundsWithCelebrityDiscount(actor, target, cost, discount, forceReaction);
        }

        /// <summary>
        /// A freebie returns true without charging anything. A discount below 1 charges the
        /// truncated fraction: a cost of 150 at 0.6 charges 90. A discount of 1 or more charges the
        /// full cost. Insufficient family funds return false with nothing charged and no notice.
        /// The notice appears only when forceReaction is set.
        /// </summary>
        public static bool TryModifyFundsWithCelebrityDiscount(Sim actor, IGameObject target, int cost, float discount, bool forceReaction)
        {
            if (discount == 0)
            {
                if (forceReaction)
                {
                    ShowPositiveReactionToDiscount(actor, target, cost, 0, discount);
                }
                return true;
            }

            int originalCost = cost;
            int costAfterDiscount = originalCost;

            if (discount < 1)
            {
                costAfterDiscount = (int)(originalCost * discount);
            }

            if (actor.FamilyFunds < costAfterDiscount)
            {
                return false;
            }

            if (actor.IsSelectable && discount < 1)
            {
                if (forceReaction)
                {
                    ShowPositiveReactionToDiscount(actor, target, originalCost, costAfterDiscount, discount);
                }
            }

            actor.ModifyFunds(-costAfterDiscount);

            return true;
        }

        /// <summary>
        /// Passes for Sims in a different household when the target is alive or a ghost.
        /// </summary>
        public static bool CelebrityInteractionsCommonTest(Sim a, Sim target)
        {
            if (a.Household != target.Household)
            {
                if (!target.SimDescription.IsDead || target.SimDescription.IsGhost)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the same value in 0..modulus-1 for a pair of Sims all day, whichever order they
        /// are passed in. For example, object ids 10 and 20 with a day value of 3 and a modulus of
        /// 4 give 33 % 4 = 1.
        /// </summary>
        internal static int GetRandomSeed(Sim x, Sim y, int modulus)
        {
            return (int)((ulong)((long)(x.ObjectId.Value + y.ObjectId.Value) + (int)SimClock.CurrentDayOfWeek) % (ulong)modulus);
        }

        #region Events

        /// <summary>
        /// Two independent checks run each time. The first triggers the "see a celebrity" tutorial
        /// lesson. The second counts a dive-bar visit. Nothing happens outside live mode.
        /// </summary>
        internal static void PerformCelebritySystemUpdates(Sim actor)
        {
            if (actor == null || !GameStates.IsLiveState)
            {
                return;
            }

            Lot lot = actor.LotCurrent;

            // World lots skip the tutorial check but still reach the bar check below.
            if (!lot.IsWorldLot)
            {
                // Has the Sim seen a Celebrity?
                bool selectableTest = actor.IsSelectable;

                // A selectable Sim triggers the lesson on meeting a celebrity it cannot yet
                // socialize with. A non-selectable celebrity triggers it on meeting a selectable
                // Sim that cannot socialize with it. The loop stops at the first match.
                if (selectableTest || actor.SimDescription.IsCelebrity)
                {
                    bool celebTest = false;
                    foreach (Sim testSim in lot.GetSims())
                    {
                        if ((testSim != actor) && (!CanSocialize(actor, testSim)))
                        {
                            if (selectableTest)
                            {
                                celebTest = testSim.SimDescription.IsCelebrity;
                            }
                            else
                            {
                                celebTest = testSim.IsSelectable;
                            }
                        }

                        if (celebTest)
                        {
                            Tutorialette.TriggerLesson(Lessons.CelebritySystemSeeACelebrity, actor);
                            break;
                        }
                    }
                }
            }

            // A bar with no velvet ropes always counts. Otherwise the visit counts only if an
            // outside rope would let the Sim in. IncrementBarsVisitedCount then drops repeats at
            // the same bar.
            if (Bartending.IsVenueDiveBar(lot.GetMetaAutonomyType))
            {
                SimDescription owner = actor.SimDescription;

                IVelvetRopes[] velvetRopes = lot.GetObjects<IVelvetRopes>();

                if (velvetRopes.Length == 0)
                {
                    owner.CelebrityManager.IncrementBarsVisitedCount(lot);
                    return;
                }

                foreach (IVelvetRopes ropeObj in velvetRopes)
                {
                    if (((IGameObject)ropeObj).IsOutside)
                    {
                        if (ropeObj.CanSimEnter(owner, false))
                        {
                            owner.CelebrityManager.IncrementBarsVisitedCount(lot);
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds points to the owner and raises the level as many times as the total allows. With a
        /// goal of 100 at the current level and 80 held, adding 50 gives 130, one level-up and 30
        /// carried over. The loop continues while the carry-over also meets the next goal.
        /// </summary>
        private void AddPointsInternal(uint points)
        {
            SimDescription owner = Owner;
            if (owner == null || !owner.CanBeCelebrity)
            {
                return;
            }

            // Film-career owners at or above the starting level get their points scaled and
            // truncated: 50 points at ×1.1 become 55.
            Film film = owner.Occupation is Film ? (owner.Occupation as Film) : null;
            if (film != null && film.Level >= kFilmSimMultiplierStartingLevel)
            {
                points = (uint)(points * kFilmSimCelebrityPointMultiplier); // floor()
            }

            // Points are added before the maximum-level check, so a Sim at the top level keeps
            // accumulating points.
            mPoints += points;

            bool showVfx = true;
            Sim ownerSim = OwnerSim;

            // The tutorial lesson and the gain event fire on every gain, before any level check.
            Tutorialette.TriggerLesson(Lessons.CelebritySystemBuildingLevels, ownerSim);

            EventTracker.SendEvent(EventTypeId.kGainCelebrityPoints, ownerSim);

            uint goalPointsForCurrentLevel = GetGoalPointsForCurrentLevel();
            // At the top level with the goal already met, the method returns early, so no VFX and
            // no CelebrityInfoChanged.
            if (mLevel >= HighestLevel && mPoints >= goalPointsForCurrentLevel)
            {
                return;
            }

            while (mLevel < HighestLevel && mPoints >= goalPointsForCurrentLevel)
            {
                uint oldLevel = mLevel;
                mLevel++;

                OnLevelModified(oldLevel, true);

                // The loop condition guarantees mPoints >= goalPointsForCurrentLevel, so this
                // subtraction never goes below zero.
                mPoints = Math.Max(0, mPoints - goalPointsForCurrentLevel);
                goalPointsForCurrentLevel = GetGoalPointsForCurrentLevel();

                // A level-up plays its own effect in OnLevelUp, so the small points-gain effect is
                // shown only when no level was gained.
                showVfx = false;
            }

            if (showVfx)
            {
                TriggerVisualEffect(kPointsGainVfxName, owner.CreatedSim);
            }

            if (CelebrityInfoChanged != null)
            {
                CelebrityInfoChanged();
            }
        }

        /// <summary>
        /// Equal old and new levels count as a level-up, so forcing a Sim to its current level
        /// still runs OnLevelUp. The free-stuff alarm is rebuilt afterwards so that it matches the
        /// new level.
        /// </summary>
        private void OnLevelModified(uint oldLevel, bool notifyPlayer)
        {
            if (oldLevel <= mLevel)
            {
                OnLevelUp(notifyPlayer);
            }
            else
            {
                OnLevelDown();
            }

            Sim ownerSim = OwnerSim;
            if (ownerSim != null)
            {
                ownerSim.UpdateCelebrity();
            }

            UpdateFreeStuffAlarm();
        }

        /// <summary>
        /// Gives a non-selectable celebrity at level 1 or above that has no visible skill one
        /// random visible skill suited to its age and species, at a level from the tunable range
        /// capped by that skill's maximum. Owners with any visible skill, selectable owners and
        /// level-0 owners are left alone.
        /// </summary>
        private void EnsureCelebrityHasSkill()
        {
            if (mLevel == 0)
            {
                return;
            }

            SimDescription owner = Owner;
            Sim ownerSim = owner.CreatedSim;
            if (ownerSim != null && ownerSim.IsSelectable)
            {
                return;
            }

            SkillManager skillManager = owner.SkillManager;
            if (skillManager != null)
            {
                foreach (Skill skill in skillManager.List)
                {
                    if (!skill.IsHiddenSkill())
                    {
                        return;
                    }
                }
            }

            List<Skill> possibleSkills = new List<Skill>();

            CASAGSAvailabilityFlags ageGenderSpeciesFlags = owner.GetCASAGSAvailabilityFlags();
            foreach (Skill skill in SkillManager.SkillDictionary)
            {
                if (!skillManager.HasElement(skill.Guid))
                {
                    if ((skill.AvailableAgeSpecies & ageGenderSpeciesFlags) != 0)
                    {
                        if (!skill.IsHiddenSkill(ageGenderSpeciesFlags))
                        {
                            possibleSkills.Add(skill);
                        }
                    }
                }
            }

            int id = possibleSkills.Count;
            if (id == 0)
            {
                return;
            }

            // count - 1 is passed as the highest index, so every candidate can be picked.
            int index = RandomUtil.GetInt(id - 1);
            Skill possibleSkill = possibleSkills[index];
            SkillNames skillGuid = possibleSkill.Guid;

            Skill skillInstance = skillManager.AddElement(skillGuid);
            if (skillInstance == null)
            {
                return;
            }

            // Draws a level from kSkillLevelForForceAddSkill's range (1 to 3 by default), then
            // lowers it to the skill's maximum if needed.
            int forceSkillLevel = RandomUtil.GetInt(kSkillLevelForForceAddSkill[0], kSkillLevelForForceAddSkill[1]);
            if (forceSkillLevel > possibleSkill.MaxSkillLevel)
            {
                forceSkillLevel = possibleSkill.MaxSkillLevel;
            }

            skillInstance.ForceSkillLevelUp(forceSkillLevel);
        }

        /// <summary>
        /// The skill and journal set-up runs for every level-up. The notice, sting, effect, event
        /// and a fresh opportunity-call schedule follow only when notifyPlayer is set and the owner
        /// is selectable. Forced level sets pass false and skip them.
        /// </summary>
        private void OnLevelUp(bool notifyPlayer)
        {
            EnsureCelebrityHasSkill();

            // Check for Journal Info
            CreateCelebrityJournalInfo();

            //    Allows the number at the top of the status bar to flash, and opens the journal for the
            //     first celebrity point gain.
            if ((mLevel >= LowestVisibleLevel) && ((PlayerHasObtainedCelebrityStatus & (uint)CelebrityJournalButtonGlowMask.HasEverBeenCelebrity) == 0))
            {
                PlayerHasObtainedCelebrityStatus |= (uint)CelebrityJournalButtonGlowMask.HasEverBeenCelebrity;
                PlayerHasObtainedCelebrityStatus |= (uint)CelebrityJournalButtonGlowMask.HasReachedVisibleCelebrityLevel;
            }

            if (!notifyPlayer)
            {
                return;
            }

            Sim ownerSim = OwnerSim;
            if (ownerSim == null || !ownerSim.IsSelectable)
            {
                return;
            }

            CelebrityLevelStaticData data = GetCurrentLevelStaticData();
            if (data == null)
            {
                return;
            }

            string tnsKey = data.LevelUpTnsLocalizationKey;
            // Levels without a level-up message key skip the notice but still get the sting,
            // effect and event below.
            if (tnsKey != null)
            {
                string levelUpText = LocalizeSpreadsheetString(ownerSim.IsFemale, tnsKey, LevelName, ownerSim);
                StyledNotification.Format format = new StyledNotification.Format(levelUpText,
                    ObjectGuid.InvalidObjectGuid, ownerSim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
                StyledNotification.Show(format);
            }

            string vo = data.LevelUpSting;
            if (!string.IsNullOrEmpty(vo))
            {
                ownerSim.Play3dStingIfSelectable(vo);
            }

            string vfxName = data.LevelUpVfxName;
            TriggerVisualEffect(vfxName, ownerSim);
            EventTracker.SendEvent(EventTypeId.kGainCelebrityLevel, ownerSim);

            ScheduleOpportunityCall();
        }

        /// <summary>
        /// Only reaching level 0 does anything. The impressed bit is removed from every in-world
        /// relationship and from mini relationships to uninstantiated Sims, and the pending
        /// opportunity call is cancelled. The free-stuff alarm is dropped afterwards by
        /// UpdateFreeStuffAlarm in OnLevelModified.
        /// </summary>
        private void OnLevelDown()
        {
            if (mLevel == 0)
            {
                SimDescription owner = Owner;
                Relationship[] relList = Relationship.GetRelationships(owner);
                if (relList != null)
                {
                    foreach (Relationship relationship in relList)
                    {
                        SimDescription otherSim = relationship.GetOtherSimDescription(owner);
                        RemoveImpressedBy(otherSim);
                    }
                }

                MiniSimDescription ownerMiniSim = MiniSimDescription.Find(owner.SimDescriptionId);
                if (ownerMiniSim != null)
                {
                    foreach (MiniRelationship miniRelationship in ownerMiniSim.MiniRelationships)
                    {
                        MiniSimDescription otherMiniSim = MiniSimDescription.Find(miniRelationship.SimDescriptionId);
                        if (otherMiniSim != null && !otherMiniSim.Instantiated)
                        {
                            RemoveImpressedBy(miniRelationship);
                        }
                    }
                }

                RemoveOppotunityAlarm();
            }
        }

        /// <summary>
        /// Shows the stored impress points as a share of the absolute threshold, after applying
        /// decay: 50 of 200 gives 0.25. A value of 0 is shown as 0.01 so that the meter still
        /// appears. It does nothing if the celebrity already has this meter.
        /// </summary>
        public static void ShowImpressProgressMeterIfNecessary(Sim actor, Sim celebrity)
        {
            if (celebrity.ProgressMeter is CelebrityImpressProgressMeter)
            {
                return;
            }

            uint impressPerAttempt;
            if (TryGetImpressCelebrityPoints(actor, celebrity, true, out impressPerAttempt))
            {
                float impressPerc = (impressPerAttempt == 0 ? 0.01f : (float)impressPerAttempt / (float)kAbsoluteCelebrityImpressThreshold);

                ProgressMeter.ShowProgressMeterBase(celebrity, impressPerc, ProgressMeter.GlowType.Strong, "Sims3.Gameplay.Core.CelebrityImpressProgressMeter");
            }
        }

        /// <summary>
        /// This loops over all sims known to me and figures out how many of them are celebs.
        /// </summary>
        private int GetCelebritiesKnownCount()
        {
            SimDescription owner = Owner;
            if (owner == null)
            {
                return 0;
            }

            // Counts both in-world and out-of-world relationships. The full description is used
            // when it can be found, and the mini description otherwise.
            int count = 0;
            foreach (IMiniRelationship relationship in Relationship.GetAllInAndOutOfWorld(owner))
            {
                ulong targetSimDescriptionId = relationship.GetOtherSimDescriptionId(owner);
                SimDescription targetSimDescription = SimDescription.Find(targetSimDescriptionId);
                if (targetSimDescription == null)
                {
                    MiniSimDescription miniSimDescription = MiniSimDescription.Find(targetSimDescriptionId);
                    if (miniSimDescription != null && miniSimDescription.IsCelebrity)
                    {
                        count++;
                    }
                }
                else if (targetSimDescription.IsCelebrity)
                {
                    count++;
                }
            }

            return count;
        }

        private CelebrityLevelStaticData GetCurrentLevelStaticData()
        {
            if (CelebrityUtil.sCelebrityLevelData == null)
            {
                return null;
            }

            // Uses the indexer rather than TryGetValue, so null is returned only when the whole
            // table is missing.
            return CelebrityUtil.sCelebrityLevelData[mLevel];
        }

        /// <summary>
        /// True only when both the owner and the current level's row are available.
        /// </summary>
        private bool TryGetOwnerAndLevelStaticData(out SimDescription owner, out CelebrityLevelStaticData levelStaticData)
        {
            owner = Owner;
            levelStaticData = GetCurrentLevelStaticData();

            return (owner != null && levelStaticData != null);
        }

        /// <summary>
        /// Called by the daily alarm set in OnStartup at kCallOverPaparazziResetTime.
        /// </summary>
        private void ResetCallOverPaparazziCount()
        {
            mPaparazziCallOverCount = 0;
        }

        #endregion
        /// <summary>
        /// Does not change points directly. It sends a CelebrityActivityEvent, and
        /// OnSimPerformedCelebrityActivity applies the points through the listener registered for
        /// the owner Sim. Nothing is sent when the Sim is not instantiated or cannot be a
        /// celebrity.
        /// </summary>
        public void AddPoints(uint celebrityPoints)
        {
            Sim ownerSim = OwnerSim;
            if (ownerSim == null)
            {
                return;
            }

            if (!ownerSim.SimDescription.CanBeCelebrity)
            {
                return;
            }

            CelebrityActivityEvent e = new CelebrityActivityEvent(EventTypeId.kSimPerformedCelebrityActivity, ownerSim, celebrityPoints);
            EventTracker.SendEvent(e);
        }

        /// <summary>
        /// Stored only. The two methods below apply it when the Sim ages.
        /// </summary>
        public void SetBabyLevel(uint level)
        {
            mBabyLevel = level;
        }

        /// <summary>
        /// Skips the CanBeCelebrity check when applying the stored level. MakeChildCelebrity uses
        /// ForceSetLevel, which keeps that check.
        /// </summary>
        public void MakeToddlerTransitioningToChildACelebrity()
        {
            if (mBabyLevel != 0)
            {
                ForceSetLevelWithoutChecks(Owner, mBabyLevel);
            }
        }

        public void MakeChildCelebrity()
        {
            if (mBabyLevel != 0)
            {
                ForceSetLevel(mBabyLevel);
            }

        }

        /// <summary>
        /// Only in-world relationships are walked, unlike GetCelebritiesKnownCount, which also
        /// counts Sims out of the world.
        /// </summary>
        public List<SimDescription> GetCelebritiesKnownInThisWorld()
        {
            List<SimDescription> celebrities = new List<SimDescription>();

            SimDescription owner = Owner;
            if (owner != null)
            {
                Relationship[] relationships = Relationship.GetRelationships(owner);
                foreach (Relationship rel in relationships)
                {
                    SimDescription otherSim = rel.GetOtherSimDescription(owner);
                    if (otherSim.IsCelebrity)
                    {
                        celebrities.Add(otherSim);
                    }
                }
            }

            return celebrities;
        }

        #region Discounts

        /// <summary>
        /// The query Sim's level minus this owner's level. The unsigned subtraction wraps, but the
        /// cast to int gives the signed result: 1 - 3 becomes -2.
        /// </summary>
        public int GetCelebrityLevelDelta(SimDescription querySim)
        {
            return (int)(querySim.CelebrityManager.Level - Level);
        }

        #endregion
        /// <summary>
        /// Returns 0 when the level table is missing.
        /// </summary>
        public uint GetGoalPointsForCurrentLevel()
        {
            CelebrityLevelStaticData data = GetCurrentLevelStaticData();
            if (data == null)
            {
                GameUtils.IsInstalled(ProductVersion.EP3);
                return 0;
            }

            return data.GoalPoints;
        }

        public void IncrementCallOverPaparazziCount()
        {
            mPaparazziCallOverCount++;
        }

        /// <summary>
        /// Shy Sims never react to celebrities.
        /// </summary>
        internal static bool CelebrityReactionCommonTest(Sim sim)
        {
            return !sim.HasTrait(TraitNames.Shy);
        }

        /// <summary>
        /// Marks that simWhoImpressed has impressed the owner. When requested, each selectable side
        /// gets kCelebrityPointsGiftedWhenYouImpressASim points (50 by default, or 110 with X
        /// Factor) and each instantiated side gets an impressed event. The relationship is created
        /// if missing, and both sides learn each other's celebrity level.
        /// </summary>
        public void AddImpressedBy(SimDescription simWhoImpressed, bool addPointsAndSendEvents)
        {
            SimDescription owner = Owner;
            Sim ownerSim = OwnerSim;
            Sim celebritySim = simWhoImpressed.CreatedSim;
            if (addPointsAndSendEvents)
            {
                if (ownerSim != null && ownerSim.IsSelectable)
                {
                    uint points = kCelebrityPointsGiftedWhenYouImpressASim;
                    if (ownerSim.HasTrait(TraitNames.XFactor))
                    {
                        // The scaled points are truncated: 50 × 2.2 = 110.
                        points = (uint)(points * kXFactorCelebrityPointsForRelationshipMultipler); // floor
                    }
                    ownerSim.CelebrityManager.AddPoints(points);
                }
                if (celebritySim != null && celebritySim.IsSelectable)
                {
                    uint points = kCelebrityPointsGiftedWhenYouImpressASim;
                    if (celebritySim.HasTrait(TraitNames.XFactor))
                    {
                        points = (uint)(points * kXFactorCelebrityPointsForRelationshipMultipler); // floor
                    }
                    celebritySim.CelebrityManager.AddPoints(points);
                }
            }

            Relationship relationship = Relationship.Get(owner, simWhoImpressed, true);
            if (relationship == null)
            {
                return;
            }

            relationship.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.CelebrityImpressed);

            if (addPointsAndSendEvents)
            {
                if (ownerSim != null)
                {
                    EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kImpressedCelebritySim, ownerSim, simWhoImpressed));
                }
                if (celebritySim != null)
                {
                    EventTracker.SendEvent(new SimDescriptionTargetEvent(EventTypeId.kImpressedCelebritySim, celebritySim, owner));
                }
            }

            InformationLearnedAboutSim ownerInfoAboutOther = relationship.InformationAbout(simWhoImpressed);
            ownerInfoAboutOther.KnowsCelebrityLevel = true;

            InformationLearnedAboutSim otherInfoAboutOwner = relationship.InformationAbout(owner);                        
            otherInfoAboutOwner.KnowsCelebrityLevel = true;
        }

        /// <summary>
        /// Does not create a relationship. With no relationship there is no bit to remove.
        /// </summary>
        public void RemoveImpressedBy(SimDescription simToRemove)
        {
            Relationship relationship = Relationship.Get(Owner, simToRemove, false);
            if (relationship != null)
            {
                relationship.LTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.CelebrityImpressed);
            }
        }

        public void RemoveImpressedBy(MiniRelationship miniRelationship)
        {
            if (miniRelationship != null)
            {
                miniRelationship.RemoveInteractionBit(LongTermRelationship.InteractionBits.CelebrityImpressed);
            }
        }

        /// <summary>
        /// Uses the mini relationship seen from the given Sim, so it also works for Sims that are
        /// not instantiated.
        /// </summary>
        public bool HasBeenImpressedBy(IMiniSimDescription sim)
        {
            IMiniRelationship miniRelationship = sim.GetMiniRelationship(Owner);
            return (miniRelationship != null && miniRelationship.HasInteractionBitSet(32768ul));
        }

        /// <summary>
        /// Full-relationship version. A missing relationship counts as not impressed and is not
        /// created.
        /// </summary>
        public bool HasBeenImpressedBy(SimDescription sim)
        {
            Relationship relationship = Relationship.Get(Owner, sim, false);
            return (relationship != null && relationship.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.CelebrityImpressed));
        }

        /// <summary>
        /// Prunes first so that the count covers only recent attempts, then appends a timestamped
        /// attempt. The fifth attempt within kImpressAttemptHours (the default limit and window)
        /// triggers the cooldown notice, if one was requested.
        /// </summary>
        public void AddImpressAttempt(SimDescription simAttemptingImpress, bool bShowTnsForDisablingTryToImpressSocials, 
            CelebrityImpressType impressType, ulong impressValue)
        {
            PruneImpressAttempts();

            if (mImpressAttempts == null)
            {
                mImpressAttempts = new Dictionary<ulong, List<ImpressAttempt>>();
            }

            List<ImpressAttempt> impressAttempts;
            ulong impressingSimId = simAttemptingImpress.SimDescriptionId;
            if (!mImpressAttempts.TryGetValue(impressingSimId, out impressAttempts))
            {
                impressAttempts = new List<ImpressAttempt>();
                mImpressAttempts.Add(impressingSimId, impressAttempts);
            }

            impressAttempts.Add(new ImpressAttempt(SimClock.CurrentTime(), impressType, impressValue));
            if (bShowTnsForDisablingTryToImpressSocials && impressAttempts.Count >= kImpressAttemptCount)
            {
                Sim ownerSim = OwnerSim;
                Sim simAttemptingImpressActor = simAttemptingImpress.CreatedSim;
                if (simAttemptingImpressActor != null && ownerSim != null)
                {
                    simAttemptingImpressActor.ShowTNSIfSelectable(TNSNames.ImpressCelebrityPieMenuCooldown, null, ownerSim, simAttemptingImpressActor, ownerSim);
                }
            }
        }
        
        /// <summary>
        /// With the default of 5 attempts in 2 hours, the cooldown lasts until pruning brings that
        /// Sim's list below 5, that is, until its oldest attempts are more than 2 hours old.
        /// </summary>
        public bool IsImpressCooldownInProgress(SimDescription simAttemptingImpress)
        {
            PruneImpressAttempts();
            if (mImpressAttempts == null)
            {
                return false;
            }

            List<ImpressAttempt> impressAttempts;
            if (!mImpressAttempts.TryGetValue(simAttemptingImpress.SimDescriptionId, out impressAttempts))
            {
                return false;
            }

            return (impressAttempts.Count >= kImpressAttemptCount);
        }

        /// <summary>
        /// Removes entries for Sims that can no longer be found and attempts older than
        /// kImpressAttemptHours. Keys are collected first and removed after the loop, because the
        /// dictionary cannot change while it is enumerated.
        /// </summary>
        private void PruneImpressAttempts()
        {
            if (mImpressAttempts == null)
            {
                return;
            }

            Dictionary<ulong, List<ImpressAttempt>>.Enumerator e = mImpressAttempts.GetEnumerator();
            List<ulong> removalList = new List<ulong>();
            while (e.MoveNext())
            {
                ulong key = e.Current.Key;
                if (SimDescription.Find(key) == null)
                {
                    removalList.Add(key);
                    continue;
                }

                List<ImpressAttempt> list = e.Current.Value;
                // Works from the front because lists are in time order. Attempts aged 3, 2.5 and 1
                // hours, with a 2-hour limit, lose the first two and keep the last.
                while (list.Count > 0 && SimClock.ElapsedTime(TimeUnit.Hours, list[0].Timestamp) > kImpressAttemptHours)
                {
                    list.RemoveAt(0);
                }

                // If the list is empty, remove it from the "master" list of lists.
                if (list.Count == 0)
                {
                    removalList.Add(key);
                    continue;
                }
            }

            foreach (ulong itemToRemove in removalList)
            {
                mImpressAttempts.Remove(itemToRemove);
            }

            if (mImpressAttempts.Count == 0)
            {
                mImpressAttempts = null;
            }
        }

        /// <summary>
        /// After a weak impress attempt, there is a 70% default chance that the owner shows a
        /// thought balloon with one of its traits, its occupation or a skill. The three kinds are
        /// tried in random order until one produces an icon. Nothing is marked as learned, so the
        /// hint is only visual.
        /// </summary>
        public void ConsiderThoughtBalloonImpressHint(Sim simAttemptingImpress)
        {
            if (!RandomUtil.RandomChance01(kChanceThoughtBalloonImpressHint))
            {
                return;
            }

            Sim simDisplayingThoughtBalloon = OwnerSim;
            if (simDisplayingThoughtBalloon == null)
            {
                return;
            }

            Relationship relationshipBetweenSims = Relationship.Get(simDisplayingThoughtBalloon, simAttemptingImpress, false);
            if (relationshipBetweenSims == null)
            {
                return;
            }

            // Looks at what is known about the owner, the celebrity showing the balloon, within
            // this relationship.
            InformationLearnedAboutSim infoLearned = relationshipBetweenSims.InformationAbout(simDisplayingThoughtBalloon);
            if (infoLearned == null)
            {
                return;
            }
            
            ThumbnailKey thoughtBalloonKey = ThumbnailKey.kInvalidThumbnailKey;

            Array enumValues = Enum.GetValues(typeof(CelebrityGossipInfoType));
            List<CelebrityGossipInfoType> gossipTypeList = new List<CelebrityGossipInfoType>(enumValues.Length);
            foreach (CelebrityGossipInfoType enumValue in enumValues)
            {
                gossipTypeList.Add(enumValue);
            }
           
            RandomUtil.RandomizeListOfObjects(gossipTypeList);

            // Runs at least once and stops at the first valid icon, or when all three kinds have
            // been tried.
            do
            {
                CelebrityGossipInfoType gossipType = gossipTypeList[0];

                switch (gossipType)
                {
                    case CelebrityGossipInfoType.Trait:
                        thoughtBalloonKey = TryGetThumbnailKeyTrait(simDisplayingThoughtBalloon, simAttemptingImpress, infoLearned);
                        break;

                    case CelebrityGossipInfoType.Occupation:
                        thoughtBalloonKey = TryGetThumbnailKeyOccupation(simDisplayingThoughtBalloon, simAttemptingImpress, infoLearned);
                        break;

                    case CelebrityGossipInfoType.Skill:
                        thoughtBalloonKey = TryGetThumbnailKeySkill(simDisplayingThoughtBalloon, simAttemptingImpress);
                        break;
                }

                gossipTypeList.RemoveAt(0);
            } while (thoughtBalloonKey == ThumbnailKey.kInvalidThumbnailKey && gossipTypeList.Count > 0);

            if (thoughtBalloonKey == ThumbnailKey.kInvalidThumbnailKey)
            {
                return;
            }

            ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData(thoughtBalloonKey);
            balloonData.BalloonType = ThoughtBalloonTypes.kThoughtBalloon;
            simDisplayingThoughtBalloon.ThoughtBalloonManager.ShowBalloon(balloonData);
            return;
        }

        /// <summary>
        /// Picks one trait at random from the candidates FindRandomTraitToLearn returns. LearnTrait
        /// is not called, so the trait stays unlearned.
        /// </summary>
        private static ThumbnailKey TryGetThumbnailKeyTrait(Sim celebrityDisplayingThoughtBalloon, Sim simAttemptingImpress, InformationLearnedAboutSim infoLearned)
        {
            List<Trait> traits = infoLearned.FindRandomTraitToLearn(simAttemptingImpress.SimDescription,
                celebrityDisplayingThoughtBalloon.SimDescription, 100, 5);
            if (traits == null)
            {
                return ThumbnailKey.kInvalidThumbnailKey;
            }

            int numTraitsLearned = traits.Count;
            if (numTraitsLearned == 0)
            {
                return ThumbnailKey.kInvalidThumbnailKey;
            }

            int iRand = RandomUtil.GetInt(numTraitsLearned - 1);
            Trait traitDiscovered = traits[iRand];

            return GetThumbnailForTrait(traitDiscovered);
        }

        /// <summary>
        /// Gives no icon when the career is already known, or when the celebrity has no occupation.
        /// </summary>
        private static ThumbnailKey TryGetThumbnailKeyOccupation(Sim celebrityDisplayingThoughtBalloon, Sim simAttemptingImpress, InformationLearnedAboutSim infoLearned)
        {
            if (infoLearned.CareerKnown)
            {
                return ThumbnailKey.kInvalidThumbnailKey;
            }

            // Attempt to give information about the occupation.
            Occupation occDiscovered = celebrityDisplayingThoughtBalloon.CareerManager.Occupation;
            if (occDiscovered != null)
            {
                return GetThumbnailForOccupation(occDiscovered);
            }

            return ThumbnailKey.kInvalidThumbnailKey;
        }

        /// <summary>
        /// A skill hint ignores what the other Sim already knows and picks any visible skill.
        /// </summary>
        private static ThumbnailKey TryGetThumbnailKeySkill(Sim celebrityDisplayingThoughtBalloon, Sim simAttemptingImpress)
        {
            Skill skillDiscovered = ChooseRandomSkillToReveal(celebrityDisplayingThoughtBalloon);
            if (skillDiscovered == null)
            {
                return ThumbnailKey.kInvalidThumbnailKey;
            }

            return GetThumbnailForSkill(skillDiscovered);
        }

        /// <summary>
        /// Adds the base points for the actor's level in this skill, a bonus if the celebrity has
        /// the skill too, and trait bonuses. Every earlier attempt on the same skill then
        /// multiplies the total by 0.8, and the X Factor and disgrace multipliers apply. A total of
        /// 60 with two repeats gives 60 × 0.8 × 0.8 = 38.4.
        /// </summary>
        internal static float GetCelebrityImpressPointsForTalkAboutSkill(Sim actor, Sim celebrity, SkillNames skillTalkingAbout, 
            bool calculateRepetitionDecreasedScore)
        {
            float totalPoints = 0.0f;
            uint celebrityLevel = celebrity.CelebrityManager.Level;

            Skill skill = actor.SkillManager.GetElement(skillTalkingAbout);
            if (skill != null && skill.SkillLevel > 0)
            {
                totalPoints += CelebrityUtil.GetBaseImpressPointsForSkill(skill.SkillLevel, celebrityLevel);
            }

            Skill celebSkill = celebrity.SkillManager.GetElement(skillTalkingAbout);
            if (celebSkill != null && celebSkill.SkillLevel > 0)
            {
                // The bonus table is indexed by celebrityLevel - 1, so the celebrity is taken to
                // be at level 1 or above.
                totalPoints += TalkAboutSkill.kBonusImpressPointsForSameSkillOrGoodChoiceOfSkill[celebrityLevel - 1];
            }

            ulong skillValue = (ulong)skillTalkingAbout;

            foreach (Trait trait in celebrity.TraitManager.List)
            {
                totalPoints += CelebrityUtil.GetBonusImpressPointsForSkill(trait.TraitGuid, skillValue);
            }

            Dictionary<ulong, List<ImpressAttempt>> impressAttempts = celebrity.CelebrityManager.mImpressAttempts;
            List<ImpressAttempt> impressAttemptsForSimBeingImpressed;
            if (calculateRepetitionDecreasedScore && impressAttempts != null &&
                impressAttempts.TryGetValue(actor.SimDescription.SimDescriptionId, out impressAttemptsForSimBeingImpressed))
            {
                foreach (ImpressAttempt impressAttempt in impressAttemptsForSimBeingImpressed)
                {
                    if (impressAttempt.ImpressType == CelebrityImpressType.Skill && impressAttempt.ImpressValue == skillValue)
                    {
                        // The penalty compounds once for each matching earlier attempt rather than
                        // being applied once.
                        totalPoints = (1 - kRepeatedImpressTopicPercentageDecreaser) * totalPoints;
                    }
                }
            }
            
            totalPoints *= GetXFactorImpressBonusMultipler(actor);
            totalPoints *= GetDisgracedImpressBonusMultiplier(actor);
            return totalPoints;
        }

        /// <summary>
        /// The actor's level in the discussed occupation comes from its current job, then its
        /// retired career, then its quit careers. -1 means the actor never held it, so no base
        /// points are given. Bonuses follow for the celebrity holding the occupation and for
        /// celebrity traits, then come the repetition penalty and the multipliers.
        /// </summary>
        internal static float GetCelebrityImpressPointsForTalkAboutOccupation(Sim actor, Sim celebrity, OccupationNames occupationTalkingAbout,
            bool calculateRepetitionDecreasedScore)
        {
            float totalPoints = 0.0f;
            int occupationLevel = -1;
            Occupation simOccupation = actor.Occupation;
            uint celebrityLevel = celebrity.CelebrityManager.Level;
            ulong occupationValue = (ulong)occupationTalkingAbout;
            CareerManager careerManager;

            // Full bonus for level of impressee if they currently work or recently retired from the occupation.
            if (simOccupation != null && simOccupation.CareerGuid == occupationValue)
            {
                occupationLevel = simOccupation.CareerLevel;
            }
            else
            {
                careerManager = actor.CareerManager;
                simOccupation = careerManager.RetiredCareer;
                if (simOccupation != null && simOccupation.CareerGuid == occupationValue)
                {
                    occupationLevel = simOccupation.CareerLevel;
                }
                else if (careerManager.QuitCareers.TryGetValue(occupationTalkingAbout, out simOccupation))
                {
                    occupationLevel = simOccupation.CareerLevel;
                }
            }

            if (occupationLevel != -1)
            {
                totalPoints = CelebrityUtil.GetBaseImpressPointsForOccupation(occupationLevel, celebrityLevel);
            }

            Occupation celebOccupation = celebrity.Occupation;
            if (celebOccupation != null && celebOccupation.CareerGuid == occupationValue)
            {
                totalPoints += TalkAboutOccupation.kBonusImpressPointsForSameOccupationOrGoodChoiceOfOccupation[celebrityLevel - 1];
            }

            foreach (Trait trait in celebrity.TraitManager.List)
            {
                totalPoints += CelebrityUtil.GetBonusImpressPointsForOccupation(trait.TraitGuid, occupationValue);
            }

            // simOccupation holds the career found for the discussed occupation, or null. When the
            // current job differs from that occupation, the current job is not what is tested
            // here.
            if (simOccupation is Film)
            {
                totalPoints += TalkAboutOccupation.kBonusImpressPointsForHavingFilmCareer;
            }

            Dictionary<ulong, List<ImpressAttempt>> impressAttempts = celebrity.CelebrityManager.mImpressAttempts;
            List<ImpressAttempt> impressAttemptsForSimBeingImpressed;
            if (calculateRepetitionDecreasedScore && impressAttempts != null &&
                impressAttempts.TryGetValue(actor.SimDescription.SimDescriptionId, out impressAttemptsForSimBeingImpressed))
            {
                foreach (ImpressAttempt impressAttempt in impressAttemptsForSimBeingImpressed)
                {
                    if (impressAttempt.ImpressType == CelebrityImpressType.Occupation && impressAttempt.ImpressValue == occupationValue)
                    {
                        totalPoints = (1 - kRepeatedImpressTopicPercentageDecreaser) * totalPoints;
                    }
                }
            }

            totalPoints *= GetXFactorImpressBonusMultipler(actor);
            totalPoints *= GetDisgracedImpressBonusMultiplier(actor);
            return totalPoints;
        }

        /// <summary>
        /// Scores only when the celebrity has no occupation: kUnemploymentImpressCareerPoints (50
        /// by default), plus the same-occupation bonus when the actor is also unemployed. An
        /// employed celebrity gives 0. Repeats are matched on type alone.
        /// </summary>
        internal static float GetCelebrityImpressPointsForTalkAboutUnemployment(Sim actor, Sim celebrity, bool calculateRepetitionDecreasedScore)
        {
            float totalPoints = 0.0f;
            uint celebrityLevel = celebrity.CelebrityManager.Level;
            Occupation celebOccupation = celebrity.Occupation;
            Occupation occupation = actor.Occupation;

            if (celebOccupation == null)
            {
                totalPoints = kUnemploymentImpressCareerPoints;

                if (occupation == null)
                {
                    totalPoints += TalkAboutOccupation.kBonusImpressPointsForSameOccupationOrGoodChoiceOfOccupation[celebrityLevel - 1];
                }
            }
            
            Dictionary<ulong, List<ImpressAttempt>> impressAttempts = celebrity.CelebrityManager.mImpressAttempts;
            List<ImpressAttempt> impressAttemptsForSimBeingImpressed;
            if (calculateRepetitionDecreasedScore && impressAttempts != null &&
                impressAttempts.TryGetValue(actor.SimDescription.SimDescriptionId, out impressAttemptsForSimBeingImpressed))
            {
                foreach (ImpressAttempt impressAttempt in impressAttemptsForSimBeingImpressed)
                {
                    if (impressAttempt.ImpressType == CelebrityImpressType.Unemployment)
                    {
                        totalPoints = (1 - kRepeatedImpressTopicPercentageDecreaser) * totalPoints;
                    }
                }
            }

            totalPoints *= GetXFactorImpressBonusMultipler(actor);
            totalPoints *= GetDisgracedImpressBonusMultiplier(actor);
            return totalPoints;
        }

        /// <summary>
        /// Base points come from the actor's family funds against the celebrity's level, plus trait
        /// bonuses. Repeats are matched on type alone.
        /// </summary>
        internal static float GetCelebrityImpressPointsForTalkAboutWealth(Sim actor, Sim celebrity, bool calculateRepetitionDecreasedScore)
        {
            float totalPoints = CelebrityUtil.GetBaseImpressPointsForWealth(actor.FamilyFunds, celebrity.CelebrityManager.Level);

            foreach (Trait trait in celebrity.TraitManager.List)
            {
                totalPoints += CelebrityUtil.GetBonusImpressPointsForWealth(trait.TraitGuid);
            }

            Dictionary<ulong, List<ImpressAttempt>> impressAttempts = celebrity.CelebrityManager.mImpressAttempts;
            List<ImpressAttempt> impressAttemptsForSimBeingImpressed;
            if (calculateRepetitionDecreasedScore && impressAttempts != null &&
                impressAttempts.TryGetValue(actor.SimDescription.SimDescriptionId, out impressAttemptsForSimBeingImpressed))
            {
                foreach (ImpressAttempt impressAttempt in impressAttemptsForSimBeingImpressed)
                {
                    if (impressAttempt.ImpressType == CelebrityImpressType.Wealth)
                    {
                        totalPoints = (1 - kRepeatedImpressTopicPercentageDecreaser) * totalPoints;
                    }
                }
            }

            totalPoints *= GetXFactorImpressBonusMultipler(actor);
            totalPoints *= GetDisgracedImpressBonusMultiplier(actor);
            return totalPoints;
        }

        /// <summary>
        /// The gap is the celebrity's level minus the dropped name's level. With a threshold of 1
        /// and 50 points per level, dropping a level-4 name to a level-3 celebrity gives (1 - (-1))
        /// × 50 = 100, an equal level gives 50, and a gap above the threshold gives 0.
        /// </summary>
        internal static float GetCelebrityImpressPointsForNameDrop(Sim actor, Sim celebrity, SimDescription simThatIsBeingNameDropped, bool calculateRepetitionDecreasedScore)
        {
            float totalPoints = 0.0f;

            int levelDelta = simThatIsBeingNameDropped.CelebrityManager.GetCelebrityLevelDelta(celebrity.SimDescription);
            if (levelDelta <= NameDrop.kCelebrityLevelDeltaThresholdForNameDropAccept)
            {
                totalPoints = (NameDrop.kCelebrityLevelDeltaThresholdForNameDropAccept - levelDelta) * NameDrop.kCelebrityLevelDeltaConversionToImpressPoints;
            }

            Dictionary<ulong, List<ImpressAttempt>> impressAttempts = celebrity.CelebrityManager.mImpressAttempts;
            List<ImpressAttempt> impressAttemptsForSimBeingImpressed;
            if (calculateRepetitionDecreasedScore && impressAttempts != null &&
                impressAttempts.TryGetValue(actor.SimDescription.SimDescriptionId, out impressAttemptsForSimBeingImpressed))
            {
                foreach (ImpressAttempt impressAttempt in impressAttemptsForSimBeingImpressed)
                {
                    if (impressAttempt.ImpressType == CelebrityImpressType.NameDrop)
                    {
                        totalPoints = (1 - kRepeatedImpressTopicPercentageDecreaser) * totalPoints;
                    }
                }
            }

            totalPoints *= GetXFactorImpressBonusMultipler(actor);
            totalPoints *= GetDisgracedImpressBonusMultiplier(actor);
            return totalPoints;
        }

        /// <summary>
        /// Returns 1.5 by default for actors with X Factor, and 1 otherwise, including for a null
        /// actor.
        /// </summary>
        private static float GetXFactorImpressBonusMultipler(Sim actor)
        {
            if (actor != null && actor.HasTrait(TraitNames.XFactor))
            {
                return kXFactorBonusMultiplerForImpressSocials;
            }

            return 1f;
        }

        /// <summary>
        /// Returns 0.75 by default for a publicly disgraced actor. Combined with X Factor, the
        /// total is scaled by 1.125.
        /// </summary>
        private static float GetDisgracedImpressBonusMultiplier(Sim actor)
        {
            if (actor != null && actor.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
            {
                return kDisgracedBonusMultiplerForImpressSocials;
            }

            return 1f;
        }

        /// <summary>
        /// Accepts when this attempt alone reaches kCelebrityImpressSocialAcceptThreshold (60 by
        /// default), or when the stored total plus this attempt reaches
        /// kAbsoluteCelebrityImpressThreshold (200 by default). The stored total is read without
        /// decay. 45 points on top of 160 stored gives 205 and is accepted; on top of 100 it is
        /// rejected.
        /// </summary>
        internal static bool DoImpressPointsTriggerAcceptingSocial(Sim actor, Sim target, float impressPoints)
        {
            bool doesImpressPointsTriggerAcceptingSocial = impressPoints >= kCelebrityImpressSocialAcceptThreshold;
            uint record;
            if (!doesImpressPointsTriggerAcceptingSocial && TryGetImpressCelebrityPoints(actor, target, false, out record))
            {
                doesImpressPointsTriggerAcceptingSocial = (impressPoints + record >= kAbsoluteCelebrityImpressThreshold);
            }

            return doesImpressPointsTriggerAcceptingSocial;
        }

        /// <summary>
        /// Returns false when the two Sims have no relationship. When decay is requested, points
        /// are removed from the relationship according to the time since the impresser's last
        /// recorded attempt on this celebrity. The relationship's current total is then returned.
        /// </summary>
        internal static bool TryGetImpressCelebrityPoints(Sim simAttemptingImpress, Sim celebrity, bool decayImpressPoints, out uint impressPoints)
        {
            impressPoints = 0;
            
            Relationship relationship = Relationship.Get(simAttemptingImpress, celebrity, false);
            if (relationship == null)
            {
                return false;
            }

            if (decayImpressPoints)
            {
                ulong impressingSimId = simAttemptingImpress.SimDescription.SimDescriptionId;

                List<ImpressAttempt> impressAttempts;
                Dictionary<ulong, List<ImpressAttempt>> impressAttemptsByCelebrity = celebrity.CelebrityManager.mImpressAttempts;
                if (impressAttemptsByCelebrity != null && 
                    impressAttemptsByCelebrity.TryGetValue(impressingSimId, out impressAttempts))
                {
                    int iIndex = 0;
                    // Both branches select the last attempt; with one attempt, index 0 is the
                    // last.
                    if (impressAttempts.Count > 1)
                    {
                        // The last attempt matters.
                        iIndex = impressAttempts.Count - 1;
                    }

                    DateAndTime startOfDecayTime = impressAttempts[iIndex].Timestamp;
                    float simHoursElapsed = SimClock.ElapsedTime(TimeUnit.Hours, startOfDecayTime);
                    if (simHoursElapsed >= kMinimumTimeToDecayImpressCelebrityPoints)
                    {
                        // Decay starts after kMinimumTimeToDecayImpressCelebrityPoints: with
                        // defaults of 1 hour and 30 per hour, a last attempt 3.5 hours ago removes
                        // (3.5 - 1) × 30 = 75 points.
                        float pointsToRemove = (simHoursElapsed - kMinimumTimeToDecayImpressCelebrityPoints)*kImpressCelebrityPointsLostPerSimHour;
                        relationship.SubtractImpressCelebrityPoints((uint)pointsToRemove); // floor
                    }
                }
            }

            impressPoints = relationship.LTR.ImpressCelebrityPoints;

            return true;
        }

        /// <summary>
        /// Stores points only while the target is a celebrity that the actor has not yet impressed,
        /// and only on an existing relationship.
        /// </summary>
        public static void AddImpressCelebrityPoints(Sim actor, Sim celebrity, uint impressPoints)
        {
            if (celebrity.SimDescription.IsCelebrity && !celebrity.CelebrityManager.HasBeenImpressedBy(actor.SimDescription))
            {
                Relationship relationship = Relationship.Get(actor, celebrity, false);
                if (relationship != null)
                {
                    relationship.AddImpressCelebrityPoints(impressPoints, actor);
                }
            }
        }

        #region ICelebrityManager properties

        /// <summary>
        /// Null until CreateCelebrityJournalInfo has run for a player-controlled owner.
        /// </summary>
        public List<ITrackedStat> TrackedStats
        {
            get
            {
                return mTrackedStats;
            }
        }

        public ICelebrityJournalEntry CelebrityJournalEntry
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region ICelebrityManager Methods

        /// <summary>
        /// Built once, for an instantiated owner that is not an NPC. Each stat object reads the
        /// manager's current values whenever its description is requested, so the list never needs
        /// rebuilding after counters change.
        /// </summary>
        private void CreateCelebrityJournalInfo()
        {
            Sim ownerSim = OwnerSim;
            if (ownerSim == null)
            {
                return;
            }

            if (ownerSim.IsNPC || mTrackedStats != null)
            {
                return;
            }

            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new NumberCelebritiesKnown(this));
            mTrackedStats.Add(new NumberDiscountsObtained(this));
            mTrackedStats.Add(new NumberFreebiesObtained(this));
            mTrackedStats.Add(new MoneySavedStat(this));
            mTrackedStats.Add(new NumberBarsVisited(this));
            mTrackedStats.Add(new NumberOfTimesBeenPhotographed(this));
            mTrackedStats.Add(new NumberOfAutographsSigned(this));
            mTrackedStats.Add(new NumberOfTimesPubliclyDisgraced(this));
            mTrackedStats.Add(new NumberOfTimesFalselyAccused(this));
        }

        /// <summary>
        /// Clears level and points without notifying the player. Because the new level is 0,
        /// OnLevelDown strips impressed bits and cancels the opportunity call. CelebrityInfoChanged
        /// is not raised.
        /// </summary>
        public void RemoveCelebrityStatus()
        {
            uint oldLevel = mLevel;
            mLevel = 0;
            mPoints = 0;

            OnLevelModified(oldLevel, false);
        }

        /// <summary>
        /// Blocks raising a level above 0 for owners that cannot be celebrities. Setting level 0 is
        /// always allowed, and an owner that cannot be resolved goes through unchecked.
        /// </summary>
        public void ForceSetLevel(uint level)
        {
            SimDescription owner = Owner;
            if (owner != null)
            {
                if (!owner.CanBeCelebrity && level > 0)
                {
                    return;
                }
            }

            ForceSetLevelWithoutChecks(owner, level);
        }

        /// <summary>
        /// Resets points to 0, runs the level change without player notices, then raises
        /// CelebrityInfoChanged.
        /// </summary>
        private void ForceSetLevelWithoutChecks(SimDescription owner, uint level)
        {
            uint oldLevel = mLevel;
            mLevel = level;
            mPoints = 0;

            OnLevelModified(oldLevel, false);

            if (CelebrityInfoChanged != null)
            {
                CelebrityInfoChanged();
            }
        }

        public void AddDiscount()
        {
            mDiscountCount++;
        }

        public void AddFreebie()
        {
            mFreebiesCount++;
        }

        /// <summary>
        /// The amount is stored as unsigned. The callers in this class pass the full cost or cost
        /// minus final cost, which are not negative for discounts below 1.
        /// </summary>
        public void AddSavedMoney(int money)
        {
            mMoneySaved += (uint)money;
        }

        public void IncrementPubliclyDisgraced()
        {
            mPubliclyDisgracedCount++;
        }

        public void IncrementFalselyAccused()
        {
            mFalselyAccusedCount++;
        }

        /// <summary>
        /// Repeat visits to the same bar within kTimeThresholdBetweenTwoTrackedBarVisitsAtSameLot
        /// (60 minutes by default) are ignored, and a different bar always counts. Timing starts
        /// from the last counted visit: counted at 10:00, a return at 10:45 is ignored and one at
        /// 11:30 is counted.
        /// </summary>
        public void IncrementBarsVisitedCount(Lot bar)
        {
            if (bar == mLastBarVisited && 
                SimClock.ElapsedTime(TimeUnit.Minutes, mLastTrackedBarVisit) < kTimeThresholdBetweenTwoTrackedBarVisitsAtSameLot)
            {
                return;
            }

            mLastTrackedBarVisit = SimClock.CurrentTime();
            mLastBarVisited = bar;
            mBarsVisitedCount++;
        }

        public void IncrementNumberOfTimesPhotographed()
        {
            mNumberOfTimesPhotographed++;
        }

        public void IncrementAutographsCount()
        {
            mAutographsSignedCount++;
        }

        /// <summary>
        /// i indexes kMinCelebrityLevelForReactionToCelebrity; index 0, asking for an autograph,
        /// needs level 4 by default.
        /// </summary>
        public bool ReactionToCelebrityTypeTest(int i)
        {
            return Level >= kMinCelebrityLevelForReactionToCelebrity[i];
        }

        /// <summary>
        /// Turns the reaction value into its index in sEp3ReactionsToCelebrities. Reactions not in
        /// that array return false.
        /// </summary>
        public bool ReactionToCelebrityTypeTest(Sims3.Gameplay.Careers.Celebrity.ReactionToCelebrity reactionToCelebrity)
        {
            for (int i = 0; i < sEp3ReactionsToCelebrities.Length; i++)
            {
                if (sEp3ReactionsToCelebrities[i] == reactionToCelebrity)
                {
                    return ReactionToCelebrityTypeTest(i);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the fraction of the price to charge: 1 for no reward, 0 for a freebie, or a
        /// random value between the two kMinMaxCelebrityDiscount entries. The freebie roll comes
        /// first when allowed, then the discount roll. A level without a data row gives 1.
        /// </summary>
        public float GetCelebrityDiscount(bool allowsFreebie)
        {
            if (CelebrityUtil.sCelebrityLevelData == null)
            {
                return 1f;
            }

            CelebrityLevelStaticData data;
            float chanceForDiscount = 1f;
            if (CelebrityUtil.sCelebrityLevelData.TryGetValue(mLevel, out data))
            {
                if (allowsFreebie && RandomUtil.RandomChance01(data.FreebieChance))
                {
                    chanceForDiscount = 0;
                }
                else if (RandomUtil.RandomChance01(data.DiscountChance))
                {
                    chanceForDiscount = RandomUtil.GetFloat(kMinMaxCelebrityDiscount[0], kMinMaxCelebrityDiscount[1]);
                }
            }

            // A publicly disgraced owner loses any reward won by the rolls and sees a notice
            // explaining why.
            if (chanceForDiscount != 1f)
            {
                Sim ownerSim = OwnerSim;
                if (ownerSim.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
                {
                    ownerSim.ShowTNSIfSelectable(TNSNames.DisgraceNoDiscount, null, ownerSim);
                    return 1f;
                }
            }

            return chanceForDiscount;
        }
        #endregion

        /// <summary>
        /// Selectability decides whether the free-stuff alarm exists, and player control decides
        /// whether the journal stats are built, so both are refreshed together.
        /// </summary>
        internal void OnOwnerSelectabilityChanged()
        {
            UpdateFreeStuffAlarm();
            CreateCelebrityJournalInfo();
        }

        private void RegisterForCelebrityEvents()
        {
            Sim ownerSim = OwnerSim;
            if (ownerSim != null)
            {
                // Removing any previous listeners first keeps the constructor and OnStartup from
                // registering the same handlers twice.
                UnregisterCelebrityEvents();

                mCelebrityActivityEventListener = EventTracker.AddListener(EventTypeId.kSimPerformedCelebrityActivity,
                    new ProcessEventDelegate(OnSimPerformedCelebrityActivity), ownerSim);

                mDisgracefulActionEventListener = EventTracker.AddListener(EventTypeId.kSimCommittedDisgracefulAction,
                    new ProcessEventDelegate(OnSimCommittedDisgracefulAction), ownerSim);
            }
        }

        private void UnregisterCelebrityEvents()
        {
            if (mCelebrityActivityEventListener != null)
            {
                EventTracker.RemoveListener(mCelebrityActivityEventListener);
                mCelebrityActivityEventListener = null;
            }

            if (mDisgracefulActionEventListener != null)
            {
                EventTracker.RemoveListener(mDisgracefulActionEventListener);
                mDisgracefulActionEventListener = null;
            }
        }

        /// <summary>
        /// Always keeps the listener, even for events it ignores. The points go to this manager,
        /// not to whatever manager the event's actor has.
        /// </summary>
        private ListenerAction OnSimPerformedCelebrityActivity(Event e)
        {
            CelebrityActivityEvent celebrityActivity = e as CelebrityActivityEvent;
            if (celebrityActivity == null)
            {
                return ListenerAction.Keep;
            }

            Sim sim = celebrityActivity.Actor as Sim;
            if (sim == null)
            {
                return ListenerAction.Keep;
            }

            SimDescription owner = sim.SimDescription;
            if (owner == null || !owner.IsValid || !owner.IsValidDescription)
            {
                return ListenerAction.Keep;
            }

            AddPointsInternal(celebrityActivity.CelebrityPoints);
            return ListenerAction.Keep;
        }

        #region Opportunity Management
        private void RemoveOppotunityAlarm()
        {
            if (mOpportunitiesAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(mOpportunitiesAlarmHandle);
                mOpportunitiesAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Schedules only when no alarm is pending, so a persisted alarm from the save survives
        /// startup.
        /// </summary>
        public void ScheduleOpportunityCallIfNecessary()
        {
            if (mOpportunitiesAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                ScheduleOpportunityCall();
            }
        }

        /// <summary>
        /// Always drops the old alarm first. If the owner is no longer eligible, no new alarm is
        /// set. The wait is a random whole number of days from kMinimumDaysToOpportunity to
        /// kMaximumDaysToOpportunity (0 to 1 by default), converted to minutes by the opportunity
        /// manager, and the alarm is persisted.
        /// </summary>
        private void ScheduleOpportunityCall()
        {
            RemoveOppotunityAlarm();

            if (!IsOwnerValidForOpportunityPhoneCall)
            {
                return;
            }

            int daysToNextCall = RandomUtil.GetInt(kMinimumDaysToOpportunity, kMaximumDaysToOpportunity);
            float minutesUntilNextCall = OpportunityManager.GetMinutesFromNowToPlaceOpportunityCall(daysToNextCall);
            mOpportunitiesAlarmHandle = AlarmManager.Global.AddAlarm(minutesUntilNextCall, TimeUnit.Minutes,
                new AlarmTimerCallback(PlaceOpportunityCall), "Celebrity Manager: Opportunity alarm", AlarmType.AlwaysPersisted, OwnerSim);
        }

        /// <summary>
        /// The handle is cleared first because this alarm has already fired. A call is placed only
        /// when the owner has no special opportunity and such calls are allowed. If no opportunity
        /// can be found, the last special opportunity is cleared. An ineligible owner stops the
        /// chain here until OnLevelUp or OnStartup schedules again.
        /// </summary>
        private void PlaceOpportunityCall()
        {
            mOpportunitiesAlarmHandle = AlarmHandle.kInvalidHandle;
            
            if (!IsOwnerValidForOpportunityPhoneCall)
            {
                return;
            }

            Sim sim = OwnerSim;
            if (!sim.HasOpportunity(OpportunityCategory.Special))
            {
                if (OpportunityManager.IsAllowedToPlaceOpportunityPhoneCall(OpportunityCategory.Special))
                {
                    Opportunity opp = OpportunityManager.GetRandomOpportunityForSim(sim, OpportunityAvailability.kAvailableForContact,
                        new List<OpportunityNames>(), OpportunityCategory.Special);
                    if (opp != null)
                    {
                        PhoneService.PlaceCall(new OpportunityCall(sim, opp.Guid), OpportunityManager.PhoneCallTimeout);
                    }
                    else
                    {
                        sim.OpportunityManager.ClearLastOpportunity(OpportunityCategory.Special);
                    }
                }
            }

            ScheduleOpportunityCall();
        }

        #endregion

        #region Free Stuff Management
        /// <summary>
        /// The alarm was added on the owner Sim, so it is removed through that Sim as well.
        /// </summary>
        private void RemoveFreeStuffAlarm()
        {
            if (mFreeStuffAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                OwnerSim.RemoveAlarm(mFreeStuffAlarmHandle);
                mFreeStuffAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }       

        /// <summary>
        /// Selectable owners at level 1 or above get a repeating alarm whose period comes from
        /// kFreeStuffAlarmFrequencyHours[mLevel - 1]; level 3 fires every 36 hours by default.
        /// Everyone else is left with no alarm.
        /// </summary>
        private void UpdateFreeStuffAlarm()
        {
            RemoveFreeStuffAlarm();
            Sim ownerSim = OwnerSim;
            if (mLevel > 0 && ownerSim != null && ownerSim.IsSelectable)
            {
                float freeStuffFrequency = kFreeStuffAlarmFrequencyHours[mLevel - 1];
                mFreeStuffAlarmHandle = ownerSim.AddAlarmRepeating(freeStuffFrequency, TimeUnit.Hours, new AlarmTimerCallback(GiveFreeStuff),
                    freeStuffFrequency, TimeUnit.Hours, "Celebrity Free Stuff alarm", AlarmType.AlwaysPersisted);
            }
        }

        /// <summary>
        /// Each firing is skipped for disgraced owners, then rolls kFreeStuffChance for the level
        /// (85% at level 5 by default). It picks a weighted gift for the level and tries the
        /// mailbox, then the household inventory. A gift that fits neither is destroyed rather than
        /// left out of the world.
        /// </summary>
        private void GiveFreeStuff()
        {
            Sim ownerSim = OwnerSim;
            // An owner that stopped being selectable loses the alarm here.
            if (!ownerSim.IsSelectable)
            {
                RemoveFreeStuffAlarm();
                return;
            }

            if (ownerSim.BuffManager.HasElement(BuffNames.PubliclyDisgraced))
            {
                return;
            }

            float chanceForFreeStuff = kFreeStuffChance[mLevel - 1];
            if (!RandomUtil.RandomChance01(chanceForFreeStuff))
            {
                return;
            }

            if (CelebrityUtil.sCelebrityFreeStuffData == null)
            {
                return;
            }

            List<CelebrityFreeStuffStaticData> dataList;
            if (!CelebrityUtil.sCelebrityFreeStuffData.TryGetValue(mLevel, out dataList))
            {
                return;
            }

            CelebrityFreeStuffStaticData data = RandomUtil.GetWeightedRandomObjectFromList<CelebrityFreeStuffStaticData>(dataList);
            if (data == null)
            {
                return;
            }

            IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld(data.MedatorName, data.ProductVersion);
            if (obj == null)
            {
                return;
            }

            bool bPlacedInLocation = false;
            string locationText = string.Empty;
            Mailbox mailbox = ownerSim.LotHome.FindMailbox();
            if (mailbox != null && mailbox.Inventory.ValidForThisInventory(obj) && mailbox.AddMail(obj, false))
            {
                bPlacedInLocation = true;
                locationText = LocalizeString(ownerSim.IsFemale, "FreeStuffPlacedInMailbox", ownerSim, obj);
            }
            else if (ownerSim.Household.SharedFamilyInventory.Inventory.TryToAdd(obj))
            {
                bPlacedInLocation = true;
                locationText = LocalizeString(ownerSim.IsFemale, "FreeStuffPlacedInFamilyInventory", ownerSim, obj);
            }

            if (bPlacedInLocation)
            {
                string notificationText = Localization.LocalizeString( ownerSim.IsFemale, 
                    "Gameplay/Excel/Notifications/Notifications:CelebrityFreeStuffReceived", ownerSim, obj, locationText);
                StyledNotification.Show(new StyledNotification.Format(notificationText, null, null, StyledNotification.NotificationStyle.kConsoleMessage)
                {
                    mObject1 = ObjectGuid.InvalidObjectGuid,
                    mObject2 = ObjectGuid.InvalidObjectGuid,
                    mObject2Key = new ThumbnailKey(obj.GetResourceKey(), ThumbnailSize.Small),
                    mTNSCategory = NotificationManager.TNSCategory.Generic
                });

                AddFreebie();
            }
            else
            {
                obj.Destroy();
            }
        }

        #endregion

        #region Disgrace Management
        /// <summary>
        /// Level 0, a non-selectable owner, or being within kCooldownAfterClearingName (300 minutes
        /// by default) after ClearName all block disgrace. Clearing at minute 1000 and checking at
        /// minute 1200 leaves 200 &lt; 300, so the owner is still protected. The initial -1 never
        /// counts as a clearing.
        /// </summary>
        private bool CantBeDisgraced()
        {
            return (Level < 1 || !OwnerSim.IsSelectable || (mClearNameCooldown > 0f && 
                    SimClock.ElapsedTime(TimeUnit.Minutes) - mClearNameCooldown < kCooldownAfterClearingName));
        }
        
        public const string kDisgracedSting = "sting_generic_tragic";
        public const string kDisgracedRemovedSting = "sting_generic_great";

        [Tunable, TunableComment("LTR lost with relationships when Disgraced")]
        public static float kLTRLostFromDisgrace = 10f;

        [Tunable, TunableComment("Cooldown after clearing name (in minutes)")]
        public static float kCooldownAfterClearingName = 5f * 60f;
        #region Falsely Accused
        [Tunable, TunableComment("Time of day that the FalselyAccused check is made.")]
        public static float kFalselyAccuseTime = 6f;

        [Tunable, TunableComment("Minimum time (in minutes) before accusation is made.")]
        public static float kFalselyAccuseMinDelay = 0f;

        [Tunable, TunableComment("Maximum time (in minutes) before accusation is made.  Max 1440 (24 hours)")]
        public static float kFalselyAccuseMaxDelay = 24 * 60f;

        /// <summary>
        /// Indexed by Level - 1. At level 3 with 4 enemies, the chance is 0.03 + 4 × 0.003 = 0.042,
        /// under the 0.12 cap. At level 5 with 30 enemies, 0.05 + 0.15 = 0.2 is capped to 0.14.
        /// </summary>
        [Tunable, TunableComment("Base chance (0 to 1) that that the celebrity will be falsely accused.  Format: (celebrityLevel1Chance, celebrityLevel2Chance, celebrityLevel3Chance, celebrityLevel4Chance, celebrityLevel5Chance).")]
        private static float[] kBaseAccusationChance = new float[5] { 0.01f, 0.02f, 0.03f, 0.04f, 0.05f };
        [Tunable, TunableComment("Per Enemy Chance (0 to 1) that that the celebrity will be falsely accused.  Format: (celebrityLevel1Chance, celebrityLevel2Chance, celebrityLevel3Chance, celebrityLevel4Chance, celebrityLevel5Chance).")]
        private static float[] kPerEnemyAccusationChance = new float[5] { 0.001f, 0.002f, 0.003f, 0.004f, 0.005f };
        [Tunable, TunableComment("Max Chance (0 to 1) that that the celebrity will be falsely accused.  Format: (celebrityLevel1Chance, celebrityLevel2Chance, celebrityLevel3Chance, celebrityLevel4Chance, celebrityLevel5Chance).")]
        private static float[] kMaxAccusationChance = new float[5] { 0.1f, .11f, .12f, .13f, .14f};

        [Tunable, TunableComment("During the Impress socials, a sim with that's disgraced will scale the impress points by this fraction per social. Positive float. Initial GPE default: 0.75")]
        private static float kDisgracedBonusMultiplerForImpressSocials = 0.75f;
        #endregion

        #endregion
        /// <summary>
        /// Ignores the event if the owner cannot be disgraced, if the action type has no data, or
        /// if the same target and type are already queued. Otherwise it rolls the action's chance,
        /// queues the event and starts a persisted delay alarm. Each alarm takes the queue head, so
        /// equal delays handle actions first in, first out.
        /// </summary>
        private ListenerAction OnSimCommittedDisgracefulAction(Event e)
        {
            if (CantBeDisgraced())
            {
                return ListenerAction.Keep;
            }

            DisgracefulActionEvent disgracefulAction = e as DisgracefulActionEvent;
            if (disgracefulAction == null)
            {
                return ListenerAction.Keep;
            }

            Sim sim = disgracefulAction.Actor as Sim;
            if (sim == null)
            {
                return ListenerAction.Keep;
            }

            SimDescription owner = sim.SimDescription;
            if (owner == null || !owner.IsValid || !owner.IsValidDescription)
            {
                return ListenerAction.Keep;
            }

            CelebrityDisgracefulActionStaticData data;
            DisgracefulActionType disgracefulActionType = disgracefulAction.DisgracefulActionType;
            if (!CelebrityUtil.sCelebrityDisgracefulActionData.TryGetValue(disgracefulActionType, out data))
            {
                return ListenerAction.Keep;
            }

            if (mDisgracefulActionQueue != null)
            {
                foreach (DisgracefulActionEvent queuedAction in mDisgracefulActionQueue)
                {
                    if (queuedAction.TargetId == disgracefulAction.TargetId && queuedAction.DisgracefulActionType == disgracefulAction.DisgracefulActionType)
                    {
                        return ListenerAction.Keep;
                    }
                }
            }

            if (RandomUtil.RandomChance01(data.Chance))
            {
                if (mDisgracefulActionQueue == null)
                {
                    mDisgracefulActionQueue = new List<DisgracefulActionEvent>();
                }

                mDisgracefulActionQueue.Add(disgracefulAction);
                sim.AddAlarm(kDelayBeforeDisgracefulActionIsKnown, TimeUnit.Minutes, new AlarmTimerCallback(TriggerDisgrace), "CelebrityManager: Disgrace delay alarm", AlarmType.AlwaysPersisted);
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// 20 × 17 = 340 sim minutes.
        /// </summary>
        [Tunable, TunableComment("Delay in minutes before Disgraceful Action becomes known.")]
        public static float kDelayBeforeDisgracefulActionIsKnown = 20.0f * 17.0f;

        /// <summary>
        /// Takes the head of the queue before rechecking eligibility, so an action that no longer
        /// applies is dropped rather than retried. The old disgrace buff is replaced with one
        /// carrying this action's origin. Every relationship except the one with the action's
        /// target loses liking. Falsely accused and publicly disgraced are counted separately.
        /// </summary>
        private void TriggerDisgrace()
        {
            Sim ownerSim = OwnerSim;
            BuffManager buffManager = OwnerSim.BuffManager;

            if (mDisgracefulActionQueue == null || mDisgracefulActionQueue.Count == 0)
            {
                return;
            }

            // Disgrace the Sim for the next queued action.
            DisgracefulActionEvent evt = mDisgracefulActionQueue[0];
            DisgracefulActionType disgracefulActionType = evt.DisgracefulActionType;
            mDisgracefulActionQueue.Remove(evt);

            // Check once again in case the information wasn't known.
            if (CantBeDisgraced())
            {
                return;
            }
            
            CelebrityDisgracefulActionStaticData data;
            if (!CelebrityUtil.sCelebrityDisgracefulActionData.TryGetValue(disgracefulActionType, out data))
            {
                return;
            }

            buffManager.RemoveElement(BuffNames.PubliclyDisgraced);

            SimDescription target = SimDescription.Find(evt.TargetId);
            // Only cheating triggers jealousy, and owners with the NoJealousy trait never cause
            // it.
            bool showJealousyStings = (disgracefulActionType == DisgracefulActionType.Cheating && !ownerSim.HasTrait(TraitNames.NoJealousy));

            IEnumerable<Relationship> relList = ownerSim.SocialComponent.Relationships;
            foreach (Relationship rel in relList)
            {
                if (rel.SimDescriptionB != target)
                {
                    if (showJealousyStings && rel.AreRomantic())
                    {
                        Sim otherSim = rel.SimDescriptionB.CreatedSim;
                        if (otherSim != null)
                        {
                            SocialComponent.OnIWasCheatedOn(otherSim, ownerSim.SimDescription, target, JealousyLevel.Medium);
                        }
                    }

                    rel.LTR.UpdateLiking(-kLTRLostFromDisgrace);
                }
            }

            buffManager.AddElement(BuffNames.PubliclyDisgraced, data.DisgracedOrigin);
            if (data.DisgracedOrigin == Origin.FromFalselyAccused)
            {
                ownerSim.CelebrityManager.IncrementFalselyAccused();
            }
            else
            {
                ownerSim.CelebrityManager.IncrementPubliclyDisgraced();
            }

            ownerSim.ShowTNSAndPlayStingIfSelectable(kDisgracedSting, data.TnsId, null, ownerSim, null, null, new bool[] { ownerSim.IsFemale }, ownerSim.IsFemale, ownerSim);
        }

        /// <summary>
        /// Removes the buff and records the current elapsed minutes, which starts CantBeDisgraced's
        /// protection window.
        /// </summary>
        public void ClearName()
        {
            BuffManager buffManager = OwnerSim.BuffManager;
            OwnerSim.Play3dStingIfSelectable(kDisgracedRemovedSting);
            buffManager.RemoveElement(BuffNames.PubliclyDisgraced);
            mClearNameCooldown = SimClock.ElapsedTime(TimeUnit.Minutes);
        }

        /// <summary>
        /// Runs daily at kFalselyAccuseTime. It counts Enemy and Ex_Enemy mini relationships, rolls
        /// the capped per-level chance, and on success sets a random delay of up to 24 hours.
        /// TriggerFalseAccusation then goes through OnSimCommittedDisgracefulAction, so that path's
        /// own chance roll and 340-minute delay follow as well.
        /// </summary>
        private void FalselyAccuseCheck()
        {
            if (OwnerSim == null)
            {
                return;
            }
            if ( CantBeDisgraced() )
            {
                return;
            }

            Sim ownerSim = OwnerSim;
            float enemyCount = 0f;
            List<IMiniRelationship> rels = Relationship.GetMiniRelationships(ownerSim.SimDescription);
            foreach (IMiniRelationship relationship in rels)
            {
                switch (relationship.CurrentLTR)
                {
                    case LongTermRelationshipTypes.Enemy:
                    case LongTermRelationshipTypes.Ex_Enemy:
                        enemyCount += 1f;
                        break;
                }
            }

            float myFalseAccusChance = kBaseAccusationChance[Level - 1] + (enemyCount  * kPerEnemyAccusationChance[Level - 1]);
            if (RandomUtil.RandomChance01(Math.Min(myFalseAccusChance, kMaxAccusationChance[Level - 1])))
            {
                ownerSim.AddAlarm(RandomUtil.GetFloat(kFalselyAccuseMinDelay, kFalselyAccuseMaxDelay), TimeUnit.Minutes, new AlarmTimerCallback(TriggerFalseAccusation), "CelebrityManager: False Accusation delay alarm", AlarmType.AlwaysPersisted);
            }
        }
        /// <summary>
        /// Sends a FalselyAccused action with the owner as actor. It has no target id, so the
        /// duplicate check groups these by type alone.
        /// </summary>
        private void TriggerFalseAccusation()
        {
            DisgracefulActionEvent e = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, OwnerSim, DisgracefulActionType.FalselyAccused);
            EventTracker.SendEvent(e);
        }

        /// <summary>
        /// On a community lot, both partners get a caught-woohooing action naming the other as
        /// target. When they differ in occult type or ghost state, each occult or ghost partner
        /// causes an action whose actor is the other partner: a human with a vampire gives one
        /// event with the human as actor. Two different occults give two events.
        /// </summary>
        public static void WoohooDisgraceChecks(Sim actor, Sim target)
        {
            SimDescription targetDesc = target.SimDescription;
            SimDescription actorDesc = actor.SimDescription;

            if (actor.LotCurrent.IsCommunityLot)
            {
                DisgracefulActionEvent evt1 = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actor, DisgracefulActionType.CaughtWoohooing);
                evt1.TargetId = targetDesc.SimDescriptionId;
                EventTracker.SendEvent(evt1);

                DisgracefulActionEvent evt2 = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, target, DisgracefulActionType.CaughtWoohooing);
                evt2.TargetId = actorDesc.SimDescriptionId;
                EventTracker.SendEvent(evt2);
            }

            OccultTypes targetOccultType = targetDesc.OccultManager.CurrentOccultTypes;
            OccultTypes actorOccultType = actorDesc.OccultManager.CurrentOccultTypes;

            if (targetOccultType != actorOccultType || (targetDesc.IsGhost != actorDesc.IsGhost))
            {
                if ((targetOccultType != OccultTypes.None) || targetDesc.IsGhost)
                {
                    DisgracefulActionEvent evt = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, actor, DisgracefulActionType.WasUncoveredAsShapeshifterOrGhost);
                    evt.TargetId = targetDesc.SimDescriptionId;
                    EventTracker.SendEvent(evt);
                }

                if ((actorOccultType != OccultTypes.None) || actorDesc.IsGhost)
                {
                    DisgracefulActionEvent evt = new DisgracefulActionEvent(EventTypeId.kSimCommittedDisgracefulAction, target, DisgracefulActionType.WasUncoveredAsShapeshifterOrGhost);
                    evt.TargetId = actorDesc.SimDescriptionId;
                    EventTracker.SendEvent(evt);
                }
            }
        }
        #region Deflect Scandal
        /// <summary>
        /// The cooldown is simply whether its alarm exists.
        /// </summary>
        public bool CanDeflectScandal()
        {
            return (mDeflectScandalCoolDownAlarmHandle == AlarmHandle.kInvalidHandle);
        }

        /// <summary>
        /// Replaces any running cooldown. When the alarm fires, RemoveDeflectScandalCooldown clears
        /// the handle again.
        /// </summary>
        public void SetDeflectScandalCooldown(float simMinutes)
        {
            RemoveDeflectScandalCooldown();
            mDeflectScandalCoolDownAlarmHandle = OwnerSim.AddAlarm(simMinutes, TimeUnit.Minutes, new AlarmTimerCallback(RemoveDeflectScandalCooldown), "Deflect Scandal Cooldown", AlarmType.AlwaysPersisted);
        }

        private void RemoveDeflectScandalCooldown()
        {
            if (mDeflectScandalCoolDownAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                OwnerSim.RemoveAlarm(mDeflectScandalCoolDownAlarmHandle);
                mDeflectScandalCoolDownAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        #endregion

        /// <summary>
        /// The target tells the actor about a celebrity on the target's lot. The three kinds of
        /// information are tried in random order until one is learned. The balloon shows the
        /// celebrity, and the learned icon when there is one. A known occupation-less celebrity can
        /// succeed without an icon. The target's gossip cooldown starts whatever the result.
        /// </summary>
        public static void OnGossipCelebrityAccept(Sim actor, Sim target)
        {
            bool foundInfo = false;
            ThumbnailKey traitThumbnailKey = ThumbnailKey.kInvalidThumbnailKey;

            Sim celebrityToDishInfoAbout = GetCelebrityToDishInfoAbout(actor, target);
            if (celebrityToDishInfoAbout != null)
            {
                Array enumValues = Enum.GetValues(typeof(CelebrityGossipInfoType));
                List<CelebrityGossipInfoType> gossipTypeList = new List<CelebrityGossipInfoType>(enumValues.Length);
                foreach (CelebrityGossipInfoType enumValue in enumValues)
                {
                    gossipTypeList.Add(enumValue);
                }

                RandomUtil.RandomizeListOfObjects(gossipTypeList);

                do
                {
                    CelebrityGossipInfoType gossipType = gossipTypeList[0];

                    switch (gossipType)
                    {
                        case CelebrityGossipInfoType.Trait:
                            foundInfo = TryLearnTrait(actor, celebrityToDishInfoAbout, target, out traitThumbnailKey);
                            break;

                        case CelebrityGossipInfoType.Occupation:
                            foundInfo = TryLearnOccupation(actor, celebrityToDishInfoAbout, out traitThumbnailKey);
                            break;

                        case CelebrityGossipInfoType.Skill:
                            foundInfo = TryLearnSkill(actor, celebrityToDishInfoAbout, target, out traitThumbnailKey);
                            break;
                    }

                    gossipTypeList.RemoveAt(0);
                } while (!foundInfo && gossipTypeList.Count > 0);
            }

            if (foundInfo)
            {
                ThumbnailKey celebrityThumbnailKey = celebrityToDishInfoAbout.GetThumbnailKey();
                ThoughtBalloonManager.BalloonData balloonData;
                if (traitThumbnailKey != ThumbnailKey.kInvalidThumbnailKey)
                {
                    balloonData = new ThoughtBalloonManager.DoubleBalloonData(celebrityThumbnailKey, traitThumbnailKey);
                }
                else
                {
                    balloonData = new ThoughtBalloonManager.BalloonData(celebrityThumbnailKey);
                }
                balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;
                target.ThoughtBalloonManager.ShowBalloon(balloonData);
            }
            else
            {
                actor.ShowTNSIfSelectable(TNSNames.GossipCelebrityNoInfo, target, null, target, actor);
            }

            target.CelebrityManager.OnGaveCelebrityGossip();
        }

        /// <summary>
        /// Shows only the cooldown notice. It does not reset the target's cooldown.
        /// </summary>
        public static void OnGossipCelebrityReject(Sim actor, Sim target)
        {
            // This just displays a cooldown message TNS.
            actor.ShowTNSIfSelectable(TNSNames.GossipCelebrityCooldown, target, null, target, actor);
        }

        /// <summary>
        /// Considers celebrities on the target's lot other than the two Sims. It prefers ones the
        /// actor has no relationship with, or cannot yet socialize with and still has traits or a
        /// career to learn about. Otherwise it falls back to any such celebrity. World lots and
        /// lots without a celebrity give null.
        /// </summary>
        private static Sim GetCelebrityToDishInfoAbout(Sim actor, Sim target)
        {
            Lot lot = target.LotCurrent;
            if (lot.IsWorldLot)
            {
                return null;
            }

            List<Sim> celebrities = new List<Sim>();
            List<Sim> potentials = new List<Sim>();
            foreach (Sim candidate in lot.GetSims())
            {
                if (candidate == actor || candidate == target || !candidate.SimDescription.IsCelebrity)
                {
                    continue;
                }

                celebrities.Add(candidate);

                Relationship relationship = Relationship.Get(candidate, actor, false);
                if (relationship != null)
                {
                    if (CanSocialize(actor, candidate))
                    {
                        continue;
                    }

                    InformationLearnedAboutSim infoLearned = relationship.InformationAbout(candidate);
                    if (!infoLearned.CanSimLearnAnyMoreTraits(actor, candidate) && infoLearned.CareerKnown)
                    {
                        continue;
                    }
                }

                potentials.Add(candidate);
            }

            if (celebrities.Count == 0)
            {
                return null;
            }

            List<Sim> potentialsAndCelebs = potentials.Count > 0 ? potentials : celebrities;
            int index = RandomUtil.GetInt(potentialsAndCelebs.Count - 1);
            Sim retVal = potentialsAndCelebs[index];
            return retVal;
        }

        /// <summary>
        /// Learns one of the celebrity's traits for the learner and creates their relationship if
        /// needed. Without an existing relationship, any randomly learnable trait is enough to try.
        /// The chance passed to the trait search depends on how well the gossiping Sim knows the
        /// celebrity.
        /// </summary>
        private static bool TryLearnTrait(Sim simLearningInfo, Sim celebrityToDishInfoAbout, Sim simDishingInfo, out ThumbnailKey traitIconKey)
        {
            bool retVal = false;
            bool foundPotentialNewInfo = false;
            traitIconKey = ThumbnailKey.kInvalidThumbnailKey;

            InformationLearnedAboutSim infoKnown = null;

            Relationship relationship = Relationship.Get(celebrityToDishInfoAbout, simLearningInfo, false);
            if (relationship != null)
            {
                infoKnown = relationship.InformationAbout(celebrityToDishInfoAbout);
                if (infoKnown.CanSimLearnAnyMoreTraits(simLearningInfo, celebrityToDishInfoAbout))
                {
                    foundPotentialNewInfo = true;
                }
            }
            else
            {
                foreach (Trait trait in celebrityToDishInfoAbout.TraitManager.List)
                {
                    if (trait.CanBeLearnedRandomly)
                    {
                        foundPotentialNewInfo = true;
                        break;
                    }
                }
            }

            if (foundPotentialNewInfo)
            {
                if (relationship == null)
                {
                    relationship = Relationship.Get(celebrityToDishInfoAbout, simLearningInfo, true);
                }

                if (infoKnown == null)
                {
                    infoKnown = relationship.InformationAbout(celebrityToDishInfoAbout);
                }

                if (infoKnown != null)
                {
                    int howWellWeKnowEachOther = 0;

                    Relationship otherRelationship = Relationship.Get(simDishingInfo, celebrityToDishInfoAbout, false);
                    if (otherRelationship != null)
                    {
                        howWellWeKnowEachOther = LTRData.Get(otherRelationship.LTR.CurrentLTR).HowWellWeKnowEachOther;
                    }

                    if (simDishingInfo.Genealogy.IsBloodRelated(celebrityToDishInfoAbout.Genealogy))
                    {
                        howWellWeKnowEachOther = 5;
                    }

                    // Ten times the closeness value, with a floor of 10: a closeness of 3 gives
                    // 30, no relationship gives 10, and blood relatives are set to 5, giving 50.
                    float outgoingChance = howWellWeKnowEachOther * 10;
                    if (outgoingChance < 10) outgoingChance = 10;

                    List<Trait> traitsLearned = infoKnown.FindRandomTraitToLearn(simLearningInfo.SimDescription,
                        celebrityToDishInfoAbout.SimDescription, (int)outgoingChance, 5);

                    int numTraitsLearned = traitsLearned != null ? traitsLearned.Count : 0;
                    if (traitsLearned != null && numTraitsLearned > 0)
                    {
                        int iRand = RandomUtil.GetInt(numTraitsLearned - 1);
                        Trait traitDiscovered = traitsLearned[iRand];
                        infoKnown.LearnTrait(traitDiscovered, simLearningInfo.SimDescription, celebrityToDishInfoAbout.SimDescription, false, false);

                        string traitText = traitDiscovered.Predicate(celebrityToDishInfoAbout);
                        simLearningInfo.ShowTNSIfSelectable(TNSNames.GossipCelebrityTrait, simDishingInfo, celebrityToDishInfoAbout, celebrityToDishInfoAbout, simDishingInfo, traitText);
                        traitIconKey = GetThumbnailForTrait(traitDiscovered);
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Marks the career as known even when the celebrity has no occupation. It then returns
        /// true with an invalid icon.
        /// </summary>
        private static bool TryLearnOccupation(Sim simLearningInfo, Sim celebrityToDishInfoAbout, out ThumbnailKey occupationIconKey)
        {
            bool retVal = false;
            bool foundPotentialNewInfo = true;

            occupationIconKey = ThumbnailKey.kInvalidThumbnailKey;
            InformationLearnedAboutSim infoKnown = null;

            Relationship relationship = Relationship.Get(celebrityToDishInfoAbout, simLearningInfo, false);
            if (relationship != null)
            {
                infoKnown = relationship.InformationAbout(celebrityToDishInfoAbout);
                if (infoKnown.CareerKnown)
                {
                    foundPotentialNewInfo = false;
                }
            }

            if (foundPotentialNewInfo)
            {
                if (relationship == null)
                {
                    relationship = Relationship.Get(celebrityToDishInfoAbout, simLearningInfo, true);
                }

                if (infoKnown == null)
                {
                    infoKnown = relationship.InformationAbout(celebrityToDishInfoAbout);
                }

                if (infoKnown != null)
                {
                    infoKnown.CareerKnown = true;

                    // Attempt to give information about the occupation.
                    Occupation occDiscovered = celebrityToDishInfoAbout.CareerManager.Occupation;
                    if (occDiscovered != null)
                    {
                        occupationIconKey = GetThumbnailForOccupation(occDiscovered);
                    }

                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Nothing is recorded as learned; the actor only gets a notice and an icon for a random
        /// visible skill.
        /// </summary>
        private static bool TryLearnSkill(Sim simLearningInfo, Sim celebrityToDishInfoAbout, Sim simDishingInfo, out ThumbnailKey skillIconKey)
        {
            skillIconKey = ThumbnailKey.kInvalidThumbnailKey;

            Skill skillDiscovered = ChooseRandomSkillToReveal(celebrityToDishInfoAbout);
            if (skillDiscovered == null)
            {
                return false;
            }

            simLearningInfo.ShowTNSIfSelectable(TNSNames.GossipCelebritySkill, simDishingInfo, celebrityToDishInfoAbout, celebrityToDishInfoAbout, skillDiscovered.Name);
            skillIconKey = GetThumbnailForSkill(skillDiscovered);
            return true;
        }

        /// <summary>
        /// Hidden skills are never revealed. Returns null when the Sim has no visible skill.
        /// </summary>
        private static Skill ChooseRandomSkillToReveal(Sim sim)
        {
            List<Skill> skills = new List<Skill>();

            foreach (Skill skill in sim.SkillManager.List)
            {
                if (!skill.IsHiddenSkill())
                {
                    skills.Add(skill);
                }
            }

            int numSkillsDiscoverable = skills.Count;
            if (numSkillsDiscoverable == 0)
            {
                return null;
            }

            int iRand = RandomUtil.GetInt(numSkillsDiscoverable - 1);
            return skills[iRand];
        }

        private static ThumbnailKey GetThumbnailForTrait(Trait trait)
        {
            ResourceKey traitIconKey = trait.IconKey;
            return new ThumbnailKey(traitIconKey, ThumbnailSize.Small);
        }

        private static ThumbnailKey GetThumbnailForOccupation(Occupation occupation)
        {
            ResourceKey occupationIcon = ResourceKey.CreatePNGKey(occupation.CareerIconColored, 0);
            return new ThumbnailKey(occupationIcon, ThumbnailSize.Small);
        }

        private static ThumbnailKey GetThumbnailForSkill(Skill skill)
        {
            ResourceKey skillIcon = skill.SkillUIIconKey;
            return new ThumbnailKey(skillIcon, ThumbnailSize.Small);
        }

        /// <summary>
        /// Gossip given at hour 10 and asked for again at hour 12 leaves 2 hours elapsed, under the
        /// 3.5-hour default, so the cooldown is still in progress.
        /// </summary>
        public bool IsGiveCelebrityGossipCooldownInProgress()
        {
            float hoursElapsed = SimClock.ElapsedTime(TimeUnit.Hours, mCelebrityGossipCooldownStart);
            return (hoursElapsed < kGiveCelebrityGossipCooldownHours);
        }

        private void OnGaveCelebrityGossip()
        {
            mCelebrityGossipCooldownStart = SimClock.CurrentTime();
        }

        [Tunable, TunableComment("When running 'Greet Celebrity' interaction on a not-yet-impressed Celebrity Sim, the greet will be accepted if the two Sims are within this many Celebrity Levels of each other.")]
        public static int kCelebrityLevelDeltaForGreetAccept = 1;

        [Tunable,
        TunableComment("When running 'Greet Celebrity' or a 'Try to Impress' interaction on a not-yet-impressed Celebrity Sim and we've determined the Celebrity will reject the greet, the Celebrity will do the 'mean reject' if they have any of these traits  (otherwise will do the 'nice reject').")]  
        public static TraitNames[] kTraitsForRejectMean = new TraitNames[2] { TraitNames.MeanSpirited, TraitNames.Evil };

        /// <summary>
        /// The same threshold sets the progress meter's scale in
        /// ShowImpressProgressMeterIfNecessary and the cumulative acceptance test in
        /// DoImpressPointsTriggerAcceptingSocial.
        /// </summary>
        [Tunable, TunableComment("Using Impress socials adds Impress Points to a cumulative total per celebrity. Once we reach this threshold we claim that the celebrity has been impressed. Unsigned integer. Initial GPE default: 200.")]
        public static uint kAbsoluteCelebrityImpressThreshold = 200;

        [Tunable, TunableComment("During the Impress socials, a sim with X Factor trait will scale the impress points by this fraction per social. Positive float. Initial GPE default: 1.5")]
        private static float kXFactorBonusMultiplerForImpressSocials = 1.5f;

        [Tunable,
        TunableComment("Each time a sim attempts to impress a celebrity, the impress points being delivered to that sim is compared to this number to decide whether the celebrity plays an accept social animation. Positive float. Initial GPE default: 60.")]
        public static float kCelebrityImpressSocialAcceptThreshold = 60.0f;

        [Tunable, TunableComment("This is the minimum number of sim hours that we wait before decaying the impress celebrity points. Units: Sim Hours. Positive float. Initial GPE Default: 1.")]
        private static float kMinimumTimeToDecayImpressCelebrityPoints = 1.0f;

        [Tunable, TunableComment("For every sim hour past kMinimumTimeToDecayImpressCelebrityPoints, the sim loses these many impress points per sim hour. Positive float. Initial GPE Default: 30.")]
        private static float kImpressCelebrityPointsLostPerSimHour = 30.0f;

        /// <summary>
        /// Together with kImpressAttemptHours, this defines the window that AddImpressAttempt and
        /// IsImpressCooldownInProgress check after pruning.
        /// </summary>
        [Tunable, TunableComment("Number of 'Try to Impress' attempts (within 'kImpressAttemptHours') to trigger a cooldown period (during which the 'Try to Impress' interaction in the pie menu is greyed out).")]
        private static int kImpressAttemptCount = 5;

        [Tunable, TunableComment("Number of Sim Hours within which 'kImpressAttemptCount' impress rejections must occur to be considered in a cooldown period (during which the 'Try to Impress' interaction in the pie menu is greyed out).")]
        private static float kImpressAttemptHours = 2f;

        /// <summary>
        /// Applied once per matching earlier attempt: at 0.2, three repeats leave 0.8³ ≈ 51% of the
        /// score.
        /// </summary>
        [Tunable, TunableComment("Porcentage of decreased score when a topic has been repeated. The higher the value, the less score the sim will get the next time it tries the same topic.")]
        private static float kRepeatedImpressTopicPercentageDecreaser = 0.2f;

        [Tunable, TunableComment("After this amount of time, we gift impress points to a sim performing gig. Positive float. Units: Sim Minutes. Initial GPE default: 30f.")]
        public static float kMinimumTimeToPerformGigInteractionToGiftImpressPoints = 30.0f;

        [Tunable, TunableComment("The amount of celebrity impress points we award sim for each celebrity in the same lot. Positive float. Initial GPE default: 20.")]
        public static uint kCelebrityImpressPointsForPerformingAGig = 20;

        [Tunable, TunableComment("The amount of celebrity impress points we award sim for each celebrity we grant access in the bar. Positive float. Initial GPE default: 20.")]
        public static uint kCelebrityImpressPointsForGrantingAccessInBar = 20;


        [Tunable, TunableComment("Base chance that a Sim (who enters a Celebrity's reaction broadcaster) will react in some way (e.g. take cell phone photo, etc).")]
        public static float kBaseChanceNearbySimReactsToCelebrity = 0.4f;

        [Tunable, TunableComment("Bonus chance that a Sim (who enters a Celebrity's reaction broadcaster) will react in some way (e.g. take cell phone photo, etc) based on the Celebrity Level of the Celeb.  This value is added to the base chance to get the total chance.  Format: (bonusChanceAtMinCelebrityLevel, bonusChanceAtMaxCelebrityLevel).  Specify 0 for no effect, 0.5 for 50% additional chance, etc.  We'll linearly interpolate between these 2 values if the Celebrity Level falls between min & max.")]
        public static float[] kBonusChanceNearbySimReactsToCelebrityFromCelebrityLevel = { 0, .35f };

        [Tunable, TunableComment("Celebrity Levels at which the various 'reactions to celebrities' become available.  Format: (minCelebLevelForAskForAutograph, minCelebLevelForStarStruck, minCelebLevelForTakeCellPhonePhotoSingleSim, minCelebLevelForTakeCellPhonePhotoPaired).")]
        public static uint[] kMinCelebrityLevelForReactionToCelebrity = { 4, 2, 3, 1 };

        [Tunable, TunableComment("Relative weightings of the various types of 'reactions to celebrities' (e.g. after we've determined a Sim in the broadcaster range of a Celebrity will react, these values determine which type of reaction they'll do).  Format: (relativeWeightAskForAutograph, relativeWeightStarStruck, relativeWeightTakeCellPhonePhotoSingleSim, relativeWeightTakeCellPhonePhotoPaired).")]
        public static float[] kReactionToCelebrityRelativeWeights = { 3, 2, 2, 2 };


        /// <summary>
        /// Both bounds are passed to RandomUtil.GetInt as given, then converted to minutes by the
        /// opportunity manager.
        /// </summary>
        [Tunable, TunableComment("The minimum number of days between opportunity calls for Celebrities. Initial GPE Default: 0. Units: Positive integer.")]
        private static int kMinimumDaysToOpportunity = 0;

        [Tunable, TunableComment("The maximum number of days between opportunity calls for Celebrities. Initial GPE Default: 1. Units: Positive integer.")]
        private static int kMaximumDaysToOpportunity = 1;

        /// <summary>
        /// Indexed by HighestLevel + sourceLevel - targetLevel in
        /// TryGetEffectiveCelebrityPointsForLtrUpdate. The 11 entries cover gaps of -5 to +5. An
        /// index at or past the end makes that method return false.
        /// </summary>
        [Tunable, TunableComment("This tunable represents a scaling for celebrity points gain based on a difference in the celebrity levels. This tunable needs to be of size (2 * HighestLevel + 1). The left end (0th index) represents the highest difference between sim X and Y's celebrity levels such that sim X is at level 0 and sim Y is at highest level. The right end (last index) represents the case when sim X is at the highest level and sim Y is at level 0. Units: float. This multiplier is applied to an unsigned interger number of points specified in RelationshipBenefits tab for Celebrities tuning and then we floor the values.")]
        private static float[] kCelebrityPointsMultiplierForLtrUpdates = new float[] { 3, 2.8f, 2, 1.8f, 1.3f, 1.0f, .8f, .75f, .6f, .45f, 0 };

        [Tunable, TunableComment("Number of Celebrity Levels apart that two Sims can be before being allowed to socialize with each other (doesn't matter who initiates, could be the lower-celeb-level Sim or the higher-celeb-level Sim). Specify 0 to restrict socializing to Sims of the same Celebrity Level, specify 1 to allow socializing 1 level above or below you, etc.")] 
        public static uint kCelebrityLevelsApartForAutonomousSocialization = 1;

        [Tunable, TunableComment("Whenever Sim X impresses Sim Y (or vice versa) they both get celebrity points if they are selectable. Positive integer. Initial GPE Default: 50.")]
        public static uint kCelebrityPointsGiftedWhenYouImpressASim = 50;

        [Tunable, TunableComment("Whenever a sim with XFactor trait gains celebrity points for impressing a sim or crossing LTR threshold with Celebrity, the sim gains scaled number of points. Positive float. Initial GPE Default: 2.2f.")]
        private static float kXFactorCelebrityPointsForRelationshipMultipler = 2.2f;

        [Tunable, TunableComment("When we force add a random Skill to an NPC that has just been made a Celebrity, these values define the min/max Level of the Skill.  Format: (minSkillLevel, maxSkillLevel).")]
        private static int[] kSkillLevelForForceAddSkill = { 1, 3 };

        [Tunable, TunableComment("Number of hours between asking for Celebrity Gossip from a specific Sim.  If the Sim is asked again within this cooldown then they will display a cooldown TNS (e.g. 'stop bugging me!').")]
        private static float kGiveCelebrityGossipCooldownHours = 3.5f;

        [Tunable, TunableComment("When an impress attempt 'fails' (i.e. small amount of impress points granted + unenthusiastic animation from celebrity) this is the chance we'll display a thought balloon above the celebrity with an icon of a random trait, occupation or skill he/she has.")]
        private static float kChanceThoughtBalloonImpressHint = 0.7f;

        [Tunable, TunableComment("When a celebrity visits the same bar, we will not update the bar visit statistic unless the time interval between the two visits is greater than this threshold. Positive float. Units: Sim Minutes. Initial GPE default: 60.")]
        private static float kTimeThresholdBetweenTwoTrackedBarVisitsAtSameLot = 60;

        #region Free Stuff Alarm Tunables
        /// <summary>
        /// Indexed by mLevel - 1 in UpdateFreeStuffAlarm, so level 1 maps to the first entry and
        /// level 5 to the last.
        /// </summary>
        [Tunable, TunableComment("Frequency (in Sim hours) that the 'free stuff' alarm fires for a playable Celebrity Sim.  Format: (celebrityLevel1Hours, celebrityLevel2Hours, celebrityLevel3Hours, celebrityLevel4Hours, celebrityLevel5Hours).")]
        private static float[] kFreeStuffAlarmFrequencyHours = { 48.0f, 42.0f, 36.0f, 30.0f, 24.0f };

        [Tunable, TunableComment("Chance (0 to 1) that we'll give the Celebrity Sim a free object whenever the 'free stuff' alarm fires.  Format: (celebrityLevel1Chance, celebrityLevel2Chance, celebrityLevel3Chance, celebrityLevel4Chance, celebrityLevel5Chance).")]
        private static float[] kFreeStuffChance = { 0.65f, 0.70f, 0.75f, 0.8f, 0.85f };
        #endregion

        /// <summary>
        /// These are price fractions to charge, not amounts taken off: 0.6 means the Sim pays 60%.
        /// </summary>
        [Tunable, TunableComment("Range of new price percentage for celebrity discounted value, between 0.0 and 0.9")]
        public static float[] kMinMaxCelebrityDiscount = new float[] { 0.6f, 0.8f };

        [Tunable, TunableComment("Max number of items allowed for getting a celebrity freebie in a cart")]
        public static uint kCelebrityMaxItemsFreebieAllowed = 8;

        [Tunable, TunableComment("Time of day that the CallOverPaparazzi count gets reset back to 0.")]
        public static float kCallOverPaparazziResetTime = 6f;

        [Tunable, TunableComment("Max number of times using the call over paparazzi interaction before maxing out the failure chance.")]
        public static uint kCallOverPaparazziMaxTries = 3;

        [Tunable, TunableComment("Chance of failing the call over paparazzi interpolated between 0 and kCallOverPaparazziMaxTries.")]
        public static float[] kCallOverPaparazziFailureChance = { 0, 1.0f };

        [Tunable, TunableComment("Time in sim hours before the sim can use the 'Dispel Rumors' interaction on the same sim.")]
        public static float kDispelRumorsCooldownTimeInSimHours = 1f;

        [Tunable, TunableComment("Time in sim hours before the sim can use the 'Ask for Autograph' interaction on the same sim.")]
        public static float kAskForAutographCooldownTimeInSimHours = 1f;

        [Tunable, TunableComment("Time in sim minutes that the publicly disgraced buff will decrease when the player successfully carries out the dispel rumors social.")]
        public static float kDispelRumorsSimMinutesBuffDecrement = 1440f;

        [Tunable, TunableComment("If the sim is in the film career, and has a level of this value or higher, any celebrity points will be multiplied by kFilmSimCelebrityPointMultiplier.  Initial GPE Default: 4. Units: Positive int.")]
        private static int kFilmSimMultiplierStartingLevel = 4;

        [Tunable, TunableComment("Any time celebrity points are added to a sim with a film career level of kFilmSimMultiplierStartingLevel or higher, the points will be multiplied by this value. Initial GPE Default: 1.1. Units: Positive float.")]
        private static float kFilmSimCelebrityPointMultiplier = 1.1f;

        [Tunable, TunableComment("Point added when you talk about unemployment to a celebrity that is unemployed. Units: Positive float.")]
        private static float kUnemploymentImpressCareerPoints = 50f;

        /// <summary>
        /// Each journal stat keeps its manager and formats the current counter with the owner's
        /// gender whenever its description is read, so the owner has to resolve when the journal is
        /// shown.
        /// </summary>
        private class NumberBarsVisited : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberBarsVisited(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyVisitedBarsCount, mCelebrityManager.BarsVisitedCount);
                }
            }
        }

        private class NumberOfTimesBeenPhotographed : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberOfTimesBeenPhotographed(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyTimesPhotographed, mCelebrityManager.NumberOfTimesPhotographed);
                }
            }
        }

        private class NumberOfAutographsSigned : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberOfAutographsSigned(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeySignedAutographs, mCelebrityManager.AutographsSignedCount);
                }
            }
        }

        private class NumberDiscountsObtained : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberDiscountsObtained(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyCelebrityDiscountsCount, mCelebrityManager.DiscountsObtained);
                }
            }
        }

        private class NumberFreebiesObtained : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberFreebiesObtained(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyCelebrityFreebiesCount, mCelebrityManager.FreebiesObtained);
                }
            }
        }

        private class MoneySavedStat : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public MoneySavedStat(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyCelebrityMoneySaved, mCelebrityManager.MoneySaved);
                }
            }
        }

        /// <summary>
        /// Unlike the other stats, which read stored counters, this one walks every relationship
        /// again each time it is displayed.
        /// </summary>
        private class NumberCelebritiesKnown : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberCelebritiesKnown(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyNumberCelebritiesKnown, mCelebrityManager.GetCelebritiesKnownCount());
                }
            }
        }

        private class NumberOfTimesPubliclyDisgraced : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberOfTimesPubliclyDisgraced(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyPubliclyDisgracedCount, mCelebrityManager.PubliclyDisgracedCount);
                }
            }
        }

        private class NumberOfTimesFalselyAccused : ITrackedStat
        {
            CelebrityManager mCelebrityManager;

            public NumberOfTimesFalselyAccused(CelebrityManager celebrityManager)
            {
                mCelebrityManager = celebrityManager;
            }

            public string Description
            {
                get
                {
                    return LocalizeString(mCelebrityManager.Owner.IsFemale, sLocalizationKeyFalselyAccusedCount, mCelebrityManager.FalselyAccusedCount);
                }
            }
        }

        #region IExportableContent Members

        /// <summary>
        /// Writes level, points, baby level and the counters as keyed 32-bit values. ImportContent
        /// reads the same keys back into the same fields.
        /// </summary>
        public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteUint32(kKeyLevel, mLevel);
            writer.WriteUint32(kKeyPoints, mPoints);
            writer.WriteUint32(kBabyLevel, mBabyLevel);
            writer.WriteUint32(kPubliclyDiscracedCount, mFalselyAccusedCount);
            writer.WriteUint32(kFalselyAccusedCount, mPubliclyDisgracedCount);
            writer.WriteUint32(kDiscountCount, mDiscountCount);
            writer.WriteUint32(kFreebiesCount, mFreebiesCount);
            writer.WriteUint32(kMoneySaved, mMoneySaved);
            writer.WriteUint32(kBarsVisitedCount, mBarsVisitedCount);
            writer.WriteUint32(kNumberOfTimesPhotographed, mNumberOfTimesPhotographed);
            writer.WriteUint32(kAutographsSignedCount, mAutographsSignedCount);
            return true;
        }

        /// <summary>
        /// Fixed keys shared by export and import. Changing one would stop existing exported data
        /// from being read into that field.
        /// </summary>
        private const uint kKeyLevel = 159035949u;
        private const uint kKeyPoints = 159035950u;
        private const uint kBabyLevel = 159035951u;
        private const uint kMoneySaved = 159035962u;
        private const uint kDiscountCount = 159035963u;
        private const uint kFreebiesCount = 159035967u;
        private const uint kPubliclyDiscracedCount = 174577676u;
        private const uint kFalselyAccusedCount = 174577691u;
        private const uint kBarsVisitedCount = 174577692u;
        private const uint kNumberOfTimesPhotographed = 174577693u;
        private const uint kAutographsSignedCount = 174577694u;

        /// <summary>
        /// Level, points and baby level are read with their current values as the third argument,
        /// and the counters with 0. The journal stats are rebuilt because they are not persisted.
        /// OnLevelModified is not run, so level-dependent alarms are not refreshed here.
        /// </summary>
        public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            reader.ReadUint32(kKeyLevel, out mLevel, mLevel);
            reader.ReadUint32(kKeyPoints, out mPoints, mPoints);
            reader.ReadUint32(kBabyLevel, out mBabyLevel, mBabyLevel);
            reader.ReadUint32(kPubliclyDiscracedCount, out mFalselyAccusedCount, 0);
            reader.ReadUint32(kFalselyAccusedCount, out mPubliclyDisgracedCount, 0);
            reader.ReadUint32(kMoneySaved, out mMoneySaved, 0);
            reader.ReadUint32(kDiscountCount, out mDiscountCount, 0);
            reader.ReadUint32(kFreebiesCount, out mFreebiesCount, 0);
            reader.ReadUint32(kBarsVisitedCount, out mBarsVisitedCount, 0);
            reader.ReadUint32(kNumberOfTimesPhotographed, out mNumberOfTimesPhotographed, 0);
            reader.ReadUint32(kAutographsSignedCount, out mAutographsSignedCount, 0);

            CreateCelebrityJournalInfo();
            return true;
        }

        #endregion

        /// <summary>
        /// CanSocialize checks interaction keys against this list, letting these socials run on a
        /// celebrity the Sim cannot otherwise approach. The action key constants below repeat
        /// several of these strings, so the two have to stay spelled alike.
        /// </summary>
        public static readonly List<String> sEp3CelebrityPreSocialInteractions = new List<string>(
            new string[] { "Gossip Celebrity",
                            "Greet Celebrity",
                            "Name Drop",
                            "Talk About Occupation",
                            "Talk About Skill",
                            "Talk About Wealth",
                            "Ask for Autograph" });

        public const string kTalkAboutSkillActionKey = "Talk About Skill";
        public const string kTalkAboutOccupationActionKey = "Talk About Occupation";
        public const string kTalkAboutWealthActionKey = "Talk About Wealth";
        public const string kNameDropActionKey = "Name Drop";
        public const string kAskForAutographActionKey = "Ask for Autograph";
        public const string kPointsGainVfxName = "ep3CelebrityPoints";

        /// <summary>
        /// Built at compile time from the manager prefix, so it resolves like a LocalizeString key.
        /// </summary>
        public const string kNotAbleToSocializeLocalizationKey = sLocalizationKeyCelebrityManager + "NotAbleToSocialize";
    }
}
