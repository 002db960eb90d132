using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.ObjectPicker;
using System;
using System.Collections.Generic;
using Sims3.Gameplay.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace.Enums;
using CommodityKind = Sims3.Gameplay.Autonomy.CommodityKind;
using ExitReason = Sims3.Gameplay.Actors.ExitReason;
using MathHelpers = Sims3.Gameplay.Core.MathHelpers;
using OccultTypes = Sims3.UI.Hud.OccultTypes;
using SimDescription = Sims3.Gameplay.CAS.SimDescription;
using Lot = Sims3.Gameplay.Core.Lot;
using Mailbox = Sims3.Gameplay.Core.Mailbox;
using Skill = Sims3.Gameplay.Skills.Skill;
using StyledNotification = Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.Skills
{
  /// <summary>
  /// Fields are persisted unless marked Persistable(false); the tuning data object and the level-up
  /// delegate type are excluded, which is why OnLoadFixup reattaches the data and resubscribes
  /// callbacks from callbackObjects.
  /// </summary>
  [Persistable]
  public class Skill : IHasGuid<SkillNames>, IExportableContent, ISkillJournalEntry
  {
    private const string sLocalizationKey = "Gameplay/Skills/Skill";
    /// <summary>
    /// Property keys that tag each value written by ExportContent and read by ImportContent; a
    /// value round-trips only when both sides use the same key. kHashGenericSkill is what
    /// GetSkillHash returns unless a subclass overrides it.
    /// </summary>
    private const uint kHashSkillLevel = 1501738158u;
    private const uint kHashSkillPoints = 2627064505u;
    private const uint kHashSkillGainRate = 3502711471u;
    private const uint kHashGenericSkill = 2557388559u;
    private const uint kHashOppsShown = 4108196078u;

    /// <summary>
    /// Owners that registered a level-up callback, kept without duplicates. OnLoadFixup walks this
    /// list to resubscribe each owner's GetSkillCallback result to SkillLevelUpEvent, dropping
    /// owners that are null or return no callback.
    /// </summary>
    private List<ISkillCallbackUser> callbackObjects = new List<ISkillCallbackUser>();

    protected SkillNames mSkillGuid;

    /// <summary>
    /// Set once through the SkillOwner setter or directly by Clone; most members dereference it
    /// without a null check, so a skill needs an owner before it gains points, decays or shows
    /// text.
    /// </summary>
    protected SimDescription mSkillOwner;

    [Tunable]
    [TunableComment("Range: (0-10).  Description:  Skill level at which a Sim is doing 'Expert' animations.")]
    private static int kSkillLevelForExpertAnimations = 10;
    [Tunable]
    [TunableComment("Range: (0-10).  Description:  Skill level at which a Sim is doing 'Skilled' animations.")]
    private static int kSkillLevelForSkilledAnimations = 8;
    [Tunable]
    [TunableComment("Range: (0-10).  Description:  Skill level at which a Sim is doing 'Normal' animations.")]
    private static int kSkillLevelForNormalAnimations = 5;
    [Tunable]
    [TunableComment("Range: (0-10).  Description:  Skill level at which a Sim is doing 'Novice' animations.")]
    private static int kSkillLevelForNoviceAnimations = 2;
    /// <summary>
    /// Multiplies the raw increase in UpdateSkill for fairy owners practising a skill listed in
    /// kFairySkills, before AddPoints applies ComputeSkillGainMod on top.
    /// </summary>
    [Tunable]
    [TunableComment("Range: (0 ...).  Description:  Fairy acquiring 'Fairy skills' speed multiplier.")]
    private static int kSkillLevelBumpMultiplierForFairies = 2;
    /// <summary>
    /// Returned as-is by GetVGnomeSkillModifier for the BotBuilding skill when the Sim carries a
    /// gnome or stands near one; the next field plays the same role for the Future skill.
    /// </summary>
    [Tunable]
    [TunableComment("Modifier for bot making skill when Vgnome is nearby (0.25 = 25% faster) - JRT")]
    private static float kVGnomeBotSkillMultiplierBoost = 0.25f;
    [Tunable]
    [TunableComment("Modifier for future skill when Vgnome is nearby (0.25 = 25% faster) - JRT")]
    private static float kVGnomeFutureSkillMultiplierBoost = 0.25f;
    /// <summary>
    /// Compared against GetDistanceToObjectSquared, so the value acts as a squared distance: the
    /// default of 1 admits gnomes within 1 unit, and a value of 4 would admit gnomes within 2
    /// units.
    /// </summary>
    [Tunable]
    [TunableComment("Max distance for a Vgnome nearby to have an effect on the sim's skill multipliers - JRT")]
    private static float kMaxGnomeDistance = 1f;
    /// <summary>
    /// Scanned by IsFairySkill; only skills in this list receive the fairy multiplier in
    /// UpdateSkill.
    /// </summary>
    [Tunable, TunableComment("Fairy Skills that have multiplier.")]
    private static SkillNames[] kFairySkills =
    {
      SkillNames.Gardening, SkillNames.Painting, SkillNames.Sculpting, SkillNames.Dancing,
      SkillNames.Entertainer, SkillNames.Guitar, SkillNames.BassGuitar, SkillNames.Drums, SkillNames.Piano
    };

    /// <summary>
    /// Index into PointsForNextLevel for the next threshold to reach, from 0 to MaxSkillLevel;
    /// within this class it changes through UpdateProgress, SkillDecay, the boost helpers,
    /// ResetStats, import and travel merge.
    /// </summary>
    public int SkillLevel;
    /// <summary>
    /// Cumulative total across all levels, not points within the current level; level-up compares
    /// it against PointsForNextLevel[SkillLevel] and decay against PointsForNextLevel[SkillLevel -
    /// 1].
    /// </summary>
    public float SkillPoints;
    /// <summary>
    /// Points per sim minute: the sum of rates passed to StartSkillGain minus those passed to
    /// StopSkillGain(float), floored at 0. UpdateSkill multiplies it by elapsed minutes.
    /// </summary>
    public float SkillGainRate;

    /// <summary>
    /// Prefixes the entry name with this class's localization table key, so callers pass only names
    /// such as "SkillLevelIncreasedDialogText".
    /// </summary>
    private static string LocalizeString(string name, params object[] parameters)
    {
      return Localization.LocalizeString("Gameplay/Skills/Skill:" + name, parameters);
    }

    private static string LocalizeString(bool isFemale, string name, params object[] parameters)
    {
      return Localization.LocalizeString(isFemale, "Gameplay/Skills/Skill:" + name, parameters);
    }

    /// <summary>
    /// Takes the name key from the shared static skill and localizes it with the actor's gender and
    /// the actor as format parameter, so it works for a Sim that does not own the skill.
    /// </summary>
    public static string GetLocalizedSkillName(SkillNames skill, Sims3.UI.CAS.ISimDescription actor)
    {
      Skill staticSkill = SkillManager.GetStaticSkill(skill);
      return Localization.LocalizeString(actor.IsFemale, staticSkill.mNonPersistableData.Name, new object[] { actor });
    }

    public SkillNames Guid
    {
      get
      {
        return mSkillGuid;
      }
      set
      {
        mSkillGuid = value;
      }
    }

    public static int SkillLevelBumpMultiplierForFairies
    {
      get { return kSkillLevelBumpMultiplierForFairies; }
    }

    public static float VGnomeBotSkillMultiplierBoost
    {
      get { return kVGnomeBotSkillMultiplierBoost; }
    }

    public static float VGnomeFutureSkillMultiplierBoost
    {
      get { return kVGnomeFutureSkillMultiplierBoost; }
    }

    /// <summary>
    /// OnLoadFixup assigns the static skill's object by reference and Clone's shallow copy keeps
    /// that reference, so edits through the category methods reach every instance holding it.
    /// </summary>
    [Persistable(false)]
    protected NonPersistableSkillData mNonPersistableData;

    /// <summary>
    /// Static tuning per skill; nothing here is saved, and instances read it through the wrapper
    /// properties below.
    /// </summary>
    [Persistable(false)]
    public class NonPersistableSkillData
    {
      public string Name;
      public string ThoughtBalloonTopicString;
      public int MaxSkillLevel;
      /// <summary>
      /// Cumulative thresholds: entry i is the total SkillPoints needed to reach level i + 1. With
      /// entries {100, 250, 500}, a Sim at 100 points is level 1 and at 250 level 2, and Progress
      /// at level 1 with 175 points is (175 - 100) / (250 - 100) = 0.5.
      /// </summary>
      public int[] PointsForNextLevel;
      public SkillCategory SkillCategory;
      public CommodityKind Commodity;
      /// <summary>
      /// Lets a skill hidden from the UI still show its level-up notifications; checked in
      /// DisplayTextForLevel and ShowTNSWindow.
      /// </summary>
      public bool AlwaysDisplayLevelUpTns;
      /// <summary>
      /// Localization keys indexed by the level passed to DisplayTextForLevel: SkillLevelUpText
      /// passes SkillLevel - 1 and SkillLevelUpToMasterText passes MaxSkillLevel, so the latter
      /// needs MaxSkillLevel + 1 entries. An empty entry leaves only the generic greeting, or
      /// nothing for skills that show the string alone.
      /// </summary>
      public string[] LevelUpStrings;
      public string Description;
      public CASAGSAvailabilityFlags AvailableAgeSpecies;
      public string DreamsAndPromisesIcon;
      public ResourceKey DreamsAndPromisesIconKey;
      public ResourceKey IconKey;
      public ResourceKey SkillUIIconKey;
      /// <summary>
      /// When set, ComputeSkillGainMod adds a bonus that grows with the owner's Logic skill level.
      /// </summary>
      public bool LogicSkillBoost;
      /// <summary>
      /// OnLoadFixup rejects the skill when this product is not installed; ShowTNSWindow also
      /// passes it to the notification.
      /// </summary>
      public ProductVersion SkillProductVersion;
      public double SkillVersion;
    }

    public NonPersistableSkillData NonPersistableData
    {
      get
      {
        return mNonPersistableData;
      }
      set
      {
        mNonPersistableData = value;
      }
    }

    /// <summary>
    /// Falls back to a bracketed placeholder with the enum value when the tuning data is missing,
    /// as before OnLoadFixup has run or when no static skill was found; ToString returns this too.
    /// </summary>
    public string Name
    {
      get
      {
        if (mNonPersistableData == null)
        {
          return string.Format("[bad skill data] {0}", mSkillGuid);
        }

        if (SkillOwner != null)
        {
          return Localization.LocalizeString(SkillOwner.IsFemale, mNonPersistableData.Name, new object[0]);
        }
        else
        {
          return Localization.LocalizeString(mNonPersistableData.Name, new object[0]);
        }
      }
    }

    /// <summary>
    /// For a bot whose skill comes from a trait chip (see IsRobotOverride) this returns a chip
    /// message naming the skill and chip; otherwise the tuned description with the owner as
    /// parameter. Both branches need SkillOwner set.
    /// </summary>
    public string Description
    {
      get
      {
        if (IsRobotOverride())
        {
          return Localization.LocalizeString(SkillOwner.IsFemale, "Ui/Caption/HUD/SkillJournal:TraitChipSkillMessage", Name, TraitChip.GetTraitChipNameForSkill((int)Guid));
        }
        else
        {
          return Localization.LocalizeString(SkillOwner.IsFemale, mNonPersistableData.Description, SkillOwner);
        }
      }
    }

    public virtual string AdditionalDescription
    {
      get
      {
        return string.Empty;
      }
    }

    public string ThoughtBalloonTopicString
    {
      get
      {
        return mNonPersistableData.ThoughtBalloonTopicString;
      }
    }

    public double SkillVersion
    {
      get
      {
        return mNonPersistableData.SkillVersion;
      }
    }

    public ResourceKey IconKey
    {
      get
      {
        return mNonPersistableData.IconKey;
      }
    }

    public ResourceKey SkillUIIconKey
    {
      get
      {
        return NonPersistableData.SkillUIIconKey;
      }
    }

    public int MaxSkillLevel
    {
      get
      {
        return mNonPersistableData.MaxSkillLevel;
      }
    }

    public int[] PointsForNextLevel
    {
      get
      {
        return mNonPersistableData.PointsForNextLevel;
      }
    }

    public string[] LevelUpStrings
    {
      get
      {
        return mNonPersistableData.LevelUpStrings;
      }
    }

    public SkillCategory SkillCategory
    {
      get
      {
        return mNonPersistableData.SkillCategory;
      }
    }

    public CommodityKind Commodity
    {
      get
      {
        return mNonPersistableData.Commodity;
      }
    }

    public CASAGSAvailabilityFlags AvailableAgeSpecies
    {
      get
      {
        return mNonPersistableData.AvailableAgeSpecies;
      }
    }

    public ResourceKey DreamsAndPromisesIconKey
    {
      get
      {
        return mNonPersistableData.DreamsAndPromisesIconKey;
      }
    }

    /// <summary>
    /// Only the first non-null assignment sticks and later ones are ignored, so an instance cannot
    /// be moved to another Sim through this setter; Clone writes the field directly for that.
    /// </summary>
    public SimDescription SkillOwner
    {
      get
      {
        return mSkillOwner;
      }
      set
      {
        if (mSkillOwner == null)
        {
          mSkillOwner = value;
        }
      }
    }

    /// <summary>
    /// True when the total already meets the next threshold but the level has not risen, as after
    /// OnGateRequirementsPending pins the points there. Once SkillLevel reaches the array length it
    /// returns false instead of indexing past the end.
    /// </summary>
    public bool GatedFromLevelingUp
    {
      get
      {
        return (SkillLevel < mNonPersistableData.PointsForNextLevel.Length) && (SkillPoints >= mNonPersistableData.PointsForNextLevel[SkillLevel]);
      }
    }

    /// <summary>
    /// UpdateSkill uses this to choose between gaining and the decay branch.
    /// </summary>
    public bool SkillGetUpdates
    {
      get
      {
        return (SkillGainRate > 0f);
      }
    }

    public bool IsHiddenWithSkillProgress
    {
      get
      {
        return HasCategory(SkillCategory.HiddenWithSkillProgress);
      }
    }
    public string ImageName
    {
      get { return "w_generic_skill_r2"; }
    }

    int ISkillJournalEntry.SkillGuid { get { return (int)mSkillGuid; } }

    int ISkillJournalEntry.SkillLevel { get { return SkillLevel; } }

    int ISkillJournalEntry.MaxSkillLevel { get { return mNonPersistableData.MaxSkillLevel; } }

    public virtual string HintText { get { return null; } }

    /// <summary>
    /// Moves the total to a fraction of the current level's span and feeds the difference to
    /// AddPoints, dividing by ComputeSkillGainMod first because AddPoints multiplies positive gains
    /// by it. Example: thresholds {100, 250, 500}, level 2, 300 points and progress 0.5 give a
    /// target of 250 + 0.5 × 250 = 375 and a delta of 75; with a modifier of 1.5, AddPoints(50)
    /// adds 75. A negative delta takes AddPoints' decay path, which acts only on CanDecay skills of
    /// selectable Sims.
    /// </summary>
    public void ChangeSkillProgress(float progress)
    {
      float deltaPoints = 0;
      if (SkillLevel != mNonPersistableData.MaxSkillLevel)
      {
        int maxpoints = mNonPersistableData.PointsForNextLevel[SkillLevel];
        if (SkillLevel > 0)
        {
          int minpoints = mNonPersistableData.PointsForNextLevel[SkillLevel - 1];
          deltaPoints = minpoints + (progress * (maxpoints - minpoints)) - SkillPoints;
        }
        else if (maxpoints > 0)
        {
          deltaPoints = progress * maxpoints - SkillPoints;
        }
      }
      if (deltaPoints != 0)
      {
        AddPoints(deltaPoints / ComputeSkillGainMod());
      }
    }
    /// <summary>
    /// Fraction of the way through the current level; 0 at max level and at level 0 when the first
    /// threshold is 0. Unlike GetSkillPointsProgress it subtracts the lower threshold, so a Sim
    /// that just levelled up reads near 0.
    /// </summary>
    public float Progress
    {
      get
      {
        if (SkillLevel != mNonPersistableData.MaxSkillLevel)
        {
          int maxpoints = mNonPersistableData.PointsForNextLevel[SkillLevel];
          if (SkillLevel > 0)
          {
            int minpoints = mNonPersistableData.PointsForNextLevel[SkillLevel - 1];
            return (float)(SkillPoints - minpoints) / (maxpoints - minpoints);
          }
          else if (maxpoints > 0)
          {
            return (float)SkillPoints / maxpoints;
          }
        }
        return 0;
      }
    }
    public virtual List<ITrackedStat> TrackedStats
    { get { return null; } }
    public virtual List<ILifetimeOpportunity> LifetimeOpportunities
    { get { return null; } }
    public virtual List<TabInfo> SecondaryTabs
    { get { return null; } }

    public virtual List<HeaderInfo> HeaderInfo(int page)
    { return null; }

    public virtual void CreateSkillJournalInfo() { }

    /// <summary>
    /// One flag per entry of LifetimeOpportunities, matched by index, recording whether that
    /// completion has been handled; it is saved, exported and copied on travel, and
    /// TestForNewLifetimeOpp resizes it to the current list length.
    /// </summary>
    private List<bool> mLifetimeOppsShown;

    /// <summary>
    /// Marks newly completed lifetime opportunities for a selectable Sim and returns true if any
    /// were marked. LifetimeOpportunities is dereferenced without a null check, so this needs a
    /// subclass that overrides it with a list.
    /// </summary>
    public bool TestForNewLifetimeOpp()
    {
      bool newOppGained = false;

      Sim simOwner = mSkillOwner.CreatedSim;
      if (simOwner != null && simOwner.IsSelectable)
      {
        // A bot without the skill garden chip gets no lifetime opportunities here, and its flags
        // are left untouched.
        if (simOwner.IsEP11Bot && simOwner.SimDescription.TraitChipManager != null && !simOwner.SimDescription.TraitChipManager.HasElement(TraitChipNames.TraitChipSkillGarden))
        {
          return false;
        }
        List<ILifetimeOpportunity> opps = LifetimeOpportunities;
        int count = opps.Count;
        // The flag list is built on first use and afterwards padded with false or trimmed at the
        // end, so index i keeps referring to opportunity i when the list length changes.
        if (mLifetimeOppsShown == null)
        {
          mLifetimeOppsShown = new List<bool>(count);
          for (int oppNum = 0; oppNum < count; ++oppNum)
          {
            mLifetimeOppsShown.Add(false);
          }
        }
        else
        {
          int savedCount = mLifetimeOppsShown.Count;
          if (savedCount < count)
          {
            for (int oppNum = savedCount; oppNum < count; ++oppNum)
            {
              mLifetimeOppsShown.Add(false);
            }
          }
          else if (savedCount > count)
          {
            mLifetimeOppsShown.RemoveRange(count, savedCount - count);
          }
        }
        for (int oppNum = 0; oppNum < count; ++oppNum)
        {
          if (!mLifetimeOppsShown[oppNum] && opps[oppNum].Completed)
          {
            // The flag is set even when the skill is not visible, so a completion reached while
            // hidden is never announced later; the return value still reports it.
            mLifetimeOppsShown[oppNum] = true;
            if (this.IsVisibleInUI())
            {
              ObjectGuid oppGainerId = simOwner.ObjectId;
              StyledNotification.Format format = new StyledNotification.Format(opps[oppNum].AchievedDescription, ObjectGuid.InvalidObjectGuid, oppGainerId, StyledNotification.NotificationStyle.kGameMessagePositive);
              StyledNotification.Show(format);
              Audio.StartObjectSound(oppGainerId, GetLifetimeOpportunityAudioStingName(), false);
              Sim oppOwnerActor = SkillOwner.CreatedSim;
              if (oppOwnerActor != null)
              {
                EventTracker.SendEvent(new HasGuidEvent<SkillNames>(EventTypeId.kCompletedSkillAchievement, oppOwnerActor, this));
              }
            }
            newOppGained = true;
          }
        }
      }
      return newOppGained;
    }

    protected virtual string GetLifetimeOpportunityAudioStingName()
    { return "sting_lifetime_opp_success"; }

    [Persistable(false)]
    public delegate void SkillLevelUpCallback(int skillLevel);

    /// <summary>
    /// Fired by UpdateProgress with the new level after each single level gain, before
    /// SkillLeveledUp runs.
    /// </summary>
    public event SkillLevelUpCallback SkillLevelUpEvent;

    /// <summary>
    /// The parameterless constructor builds journal info; the guid constructor does not, and Clone
    /// rebuilds it for each copy.
    /// </summary>
    protected Skill()
    {
      CreateSkillJournalInfo();
    }
    public Skill(SkillNames guid)
    {
      mSkillGuid = guid;
    }
    /// <summary>
    /// The delegate is added on every call, so registering the same callback twice invokes it twice
    /// per level while the owner list keeps one entry; unregistering removes one subscription and
    /// the owner.
    /// </summary>
    public void RegisterForSkillLevelUpEvent(SkillLevelUpCallback callback, ISkillCallbackUser callbackOwner)
    {
      SkillLevelUpEvent += callback;
      if (!callbackObjects.Contains(callbackOwner))
      {
        callbackObjects.Add(callbackOwner);
      }
    }

    public void UnRegisterForSkillLevelUpEvent(SkillLevelUpCallback callback, ISkillCallbackUser callbackOwner)
    {
      SkillLevelUpEvent -= callback;
      callbackObjects.Remove(callbackOwner);
    }

    public virtual void InitSkill()
    {
    }

    /// <summary>
    /// Starts this skill at the level the owner already has in another skill, with points at the
    /// lower threshold of that level so Progress reads 0. Example: another skill at level 3 gives
    /// SkillLevel 3 and SkillPoints PointsForNextLevel[2]. No level-up events fire and the UI is
    /// not refreshed.
    /// </summary>
    protected bool DoSkillBoostFromPreviousSkill(SkillNames skillName)
    {
      int initialSkillLevel = 0;

      if (SkillBoostFromPreviousSkill(skillName, out initialSkillLevel))
      {
        SkillLevel = initialSkillLevel;
        SkillPoints = mNonPersistableData.PointsForNextLevel[SkillLevel - 1];
        return true;
      }
      return false;
    }

    /// <summary>
    /// Adds the other skill's level to the current one and adds, rather than sets, the threshold of
    /// the resulting level. Example: level 1 with 150 points plus another skill at level 2 gives
    /// level 3 and 150 + PointsForNextLevel[2] points.
    /// </summary>
    protected bool DoAdditionalSkillBoostFromPreviousSkill(SkillNames skillName)
    {
      int initialSkillLevel = 0;

      if (SkillBoostFromPreviousSkill(skillName, out initialSkillLevel))
      {
        SkillLevel += initialSkillLevel;
        SkillPoints += mNonPersistableData.PointsForNextLevel[SkillLevel - 1];
        return true;
      }

      return false;
    }

    /// <summary>
    /// Reads the other skill's level through the owner's manager; only a level above 0 counts as a
    /// boost.
    /// </summary>
    protected bool SkillBoostFromPreviousSkill(SkillNames skillName, out int initialSkillLevel)
    {
      initialSkillLevel = SkillOwner.SkillManager.GetSkillLevel(skillName);

      return initialSkillLevel > 0;
    }

    /// <summary>
    /// Announces the newly learned skill unless it is a bot's trait-chip override.
    /// </summary>
    public virtual void OnSkillAddition(bool suppressTNS)
    {
      if (!IsRobotOverride())
      {
        EventTracker.SendEvent(new HasGuidEvent<SkillNames>(EventTypeId.kSkillLearnedSkill, SkillOwner.CreatedSim, this));
      }
    }
    /// <summary>
    /// Reattaches the shared tuning and repairs saved state. Returns false when there is no static
    /// skill for the guid, its product is not installed, or a Diving level exceeds the current
    /// maximum.
    /// </summary>
    public virtual bool OnLoadFixup()
    {
      // Save game migration dictates that we handle things gracefully that didn't exist in
      // the version of the game that saved, so this is more defensive than normal.
      Skill skill = SkillManager.GetStaticSkill(mSkillGuid);
      if (skill != null)
      {
        mNonPersistableData = skill.mNonPersistableData;
        if (!GameUtils.IsInstalled(mNonPersistableData.SkillProductVersion))
        {
          return false;
        }

        if (Guid == SkillNames.Diving)
        {
          if (SkillLevel > MaxSkillLevel)
          {
            // remove Diving from save
            return false;
          }
        }

        // Clamps the total into the current level's span. Example with thresholds {100, 250, 500}
        // at level 2: a total of 80 becomes 250 and a total of 600 becomes 499, so the level
        // matches the points.
        if (SkillLevel < MaxSkillLevel)
        {
          // Backwards compatibility support -- if the game was shut down before the skill
          // was applied this session, we need to make sure it's still in a valid state.
          int minPoints = 0;
          int maxPoints = 0;
          maxPoints = mNonPersistableData.PointsForNextLevel[SkillLevel];
          if (SkillLevel > 0)
          {
            minPoints = mNonPersistableData.PointsForNextLevel[SkillLevel - 1];
          }
          if (SkillPoints < minPoints)
          {
            SkillPoints = minPoints;
          }
          if (SkillPoints >= maxPoints)
          {
            SkillPoints = maxPoints - 1;
          }
        }
        // Also be defensive about callback objects.
        for (int count = callbackObjects.Count - 1; count >= 0; count--)
        {
          // The loop runs from the end so RemoveAt does not shift entries still to be visited.
          ISkillCallbackUser callbackOwner = callbackObjects[count];
          if (callbackOwner == null)
          {
            callbackObjects.RemoveAt(count);
          }
          else
          {
            SkillLevelUpCallback callback = callbackOwner.GetSkillCallback();
            if (callback == null)
            {
              callbackObjects.RemoveAt(count);
            }
            else
            {
              // Removing before adding keeps an already subscribed callback from gaining a second
              // subscription, while one that was lost is attached again.
              SkillLevelUpEvent -= callback;
              SkillLevelUpEvent += callback;
            }
          }
        }
        return true;
      }
      return false;
    }

    public virtual bool ParseSkillData(XmlDbTable skillData)
    {
      return true;
    }

    /// <summary>
    /// MemberwiseClone is a shallow copy, so the clone shares callbackObjects, mLifetimeOppsShown,
    /// the tuning object and current event subscribers with the source; the owner is written to the
    /// field directly, bypassing the setter's first-assignment rule.
    /// </summary>
    public virtual Skill Clone(SimDescription owner)
    {
      Skill skill = MemberwiseClone() as Skill;

      skill.mSkillOwner = owner;
      skill.CreateSkillJournalInfo();
      return skill;
    }

    public virtual void OnInstantiated()
    {

    }

    /// <summary>
    /// Category edits write to the tuning object, which may be shared with the static skill and
    /// other instances, so they change the skill for every holder.
    /// </summary>
    public void ClearCategories()
    {
      SkillCategory tempCategory = mNonPersistableData.SkillCategory;
      tempCategory = SkillCategory.None;
      mNonPersistableData.SkillCategory = tempCategory;
    }

    public void AddCategoryToSkill(SkillCategory cat)
    {
      mNonPersistableData.SkillCategory |= (cat);
    }

    public void RemoveCategoryFromSkill(SkillCategory cat)
    {
      SkillCategory tempCategory = mNonPersistableData.SkillCategory;
      tempCategory &= (~cat);
      mNonPersistableData.SkillCategory = tempCategory;
    }

    /// <summary>
    /// True when any bit of cat is set, so passing several flags tests for at least one of them.
    /// </summary>
    public bool HasCategory(SkillCategory cat)
    {
      return (mNonPersistableData.SkillCategory & cat) != 0;
    }

    public bool IsHiddenSkill()
    {
      return IsHiddenSkill(mSkillOwner.GetCASAGSAvailabilityFlags());
    }


    /// <summary>
    /// Hidden when the given age/species flags include any bit outside AvailableAgeSpecies, or when
    /// the skill has the Hidden category; a two-bit flag set with one bit the skill lacks is
    /// hidden.
    /// </summary>
    public virtual bool IsHiddenSkill(CASAGSAvailabilityFlags ageSpecies)
    {
      if (ageSpecies != (ageSpecies & AvailableAgeSpecies))
      {
        return true;
      }

      return HasCategory(SkillCategory.Hidden);
    }

    /// <summary>
    /// Level 0 skills are not shown even when not hidden.
    /// </summary>
    public virtual bool IsVisibleInUI()
    {
      return (!IsHiddenSkill()) && (SkillLevel >= 1);
    }

    public virtual bool IsVisibleInJournal()
    {
      return IsVisibleInUI();
    }
    // Helper
    public bool IsRobotOverride()
    {
      // True for an EP11 bot whose manager marks this as an override skill; if the bot also has
      // the skill garden chip, a skill it has learned is not treated as an override.
      bool someResult = this.mSkillOwner.IsEP11Bot && this.mSkillOwner.SkillManager.IsRobotOverrideSkill(this);
      if (this.mSkillOwner.TraitChipManager != null && this.mSkillOwner.TraitChipManager.HasElement(TraitChipNames.TraitChipSkillGarden))
      {
        someResult &= !this.mSkillOwner.SkillManager.IsRobotLearnedSkill(this);
      }
      return someResult;
    }

    public bool AddPoints(float points)
    {
      return AddPoints(points, true, true);
    }
    public bool AddPoints(float points, bool isChunkGain)
    {
      return AddPoints(points, isChunkGain, true);
    }

    /// <summary>
    /// Zero points return false. Positive points are refused at max level or when
    /// OwnerCanAcquireSkill fails; otherwise they are multiplied by ComputeSkillGainMod, added,
    /// credited to an XP-based career and passed to UpdateProgress. Negative points are applied
    /// unscaled and only for a selectable Sim with a CanDecay skill. True means the points were
    /// taken, not that the level changed.
    /// </summary>
    public virtual bool AddPoints(float points, bool isChunkGain, bool showSkillMeter)
    {
      if (points != 0)
      {
        if (points > 0f)
        {
          if (ReachedMaxLevel() || !OwnerCanAcquireSkill())
          {
            return false;
          }
          float pointsMultiplier = points * this.ComputeSkillGainMod();
          if (showSkillMeter)
          {
            if (isChunkGain)
            {
              // The chunk-gain meter shows only for visible skills or hidden ones with progress,
              // and only while the total is below the next threshold, so a Sim pinned at a gate
              // sees no meter.
              if ((!IsHiddenSkill()) || (IsHiddenWithSkillProgress))
              {
                if (SkillPoints < mNonPersistableData.PointsForNextLevel[SkillLevel])
                {
                  SkillMeter.ShowChunkGain(mSkillOwner.CreatedSim, this, pointsMultiplier,
                    mSkillOwner.SkillManager.SkillMeter);
                }
              }
            }
          }
          SkillPoints += pointsMultiplier;
          XpBasedCareer skillCareer = mSkillOwner.Occupation as XpBasedCareer;
          if (skillCareer != null)
          {
            skillCareer.UpdateXpForSkill(mSkillGuid, pointsMultiplier);
          }
          UpdateProgress();
          return true;
        }
        else
        {
          if (mSkillOwner.CreatedSim != null)
          {
            if (mSkillOwner.CreatedSim.IsSelectable && HasCategory(SkillCategory.CanDecay))
            {
              // Decay is refused at level 0 even when some points remain, and when the total is
              // already 0.
              if (ReachedMinLevel() || !OwnerCanAcquireSkill() || SkillPoints <= 0f)
              {
                return false;
              }
              // A subclass can absorb the loss in BufferInUse; the total is then left alone and
              // SkillDecay skipped, yet the call still returns true.
              if (!BufferInUse(ref points))
              {
                if (SkillPoints > 0f)
                {
                  SkillPoints += points;
                  if (SkillPoints <= 0f)
                  {
                    SkillPoints = 0f;
                  }
                }
                SkillDecay();
              }
              return true;
            }
          }
        }
      }
      return false;
    }

    #region Modifiers
    /// <summary>
    /// Adds every applicable modifier to a running sum and returns 1 plus that sum, with the sum
    /// floored at -1 so the result is never negative. Example: modifiers summing to 0.3 give 1.3,
    /// while -1.4 is raised to -1 and gives 0, so positive AddPoints calls add nothing. With no
    /// owner the result is 1.
    /// </summary>
    public virtual float ComputeSkillGainMod()
    {
      if (mSkillOwner == null)
      {
        return 1f;
      }

      // Starts from the manager's overall modifier plus the per-skill modifier that ResetStats
      // clears.
      float overallMod = mSkillOwner.SkillManager.OverallModifier + mSkillOwner.SkillManager.GetSkillGainModifier(mSkillGuid);

      if (mNonPersistableData.LogicSkillBoost)
      {
        LogicSkill logicSkill = mSkillOwner.SkillManager.GetSkill<LogicSkill>(SkillNames.Logic);
        if (logicSkill != null)
        {
          // The Logic bonus is a base amount plus a per-level step times the owner's Logic level.
          float logicBoost = LogicSkill.BaseSkillGainMod + (LogicSkill.SkillGainModPerLevelUp * logicSkill.SkillLevel);
          overallMod += logicBoost;
        }
      }

      TraitManager traitManager = mSkillOwner.TraitManager;

      // Fast Learners gain skill points more quickly.
      if (traitManager.HasElement(TraitNames.FastLearner))
      {
        overallMod += TraitTuning.FastLearnerSkillGainMod;
      }

      if (mSkillOwner.IsADogSpecies && traitManager.HasElement(TraitNames.LoyalPet))
      {
        overallMod += TraitTuning.LoyalDogSkillGainMod;
      }

      if (traitManager.HasElement(TraitNames.GeniusPet))
      {
        overallMod += TraitTuning.GeniusPetSkillGainMod;
      }

      if (traitManager.HasElement(TraitNames.SuperSmartPet))
      {
        overallMod += TraitTuning.SuperSmartPetSkillGainMod;
      }

      // Socially Awkward Sims gain Science more quickly
      if (traitManager.HasElement(TraitNames.SociallyAwkward))
      {
        // This boost applies only to the Science skill, when the owner has it.
        ScienceSkill skillResource = mSkillOwner.SkillManager.GetSkill<ScienceSkill>(SkillNames.Science);
        if (mSkillGuid == SkillNames.Science && skillResource != null)
        {
          overallMod += TraitTuning.SociallyAwkwardScienceSkillGainMod;
        }
      }

      if (mSkillOwner.IsUnicorn)
      {
        overallMod += OccultUnicorn.SkillGainRateModifier;
      }

      // Buff modifiers count only while the Sim is instantiated; a description without a created
      // Sim gets trait and occult modifiers alone.
      Sim simThis = mSkillOwner.CreatedSim;

      if (simThis != null)
      {
        BuffManager bmgr = simThis.BuffManager;

        if (bmgr != null)
        {
          if (bmgr.HasElement(BuffNames.MeditativeFocus))
          {
            overallMod += MartialArts.kMeditativeFocusSkillGainModifier;
          }
          if (bmgr.HasElement(BuffNames.NeuronicSynergy))
          {
            overallMod += BuffNeuronicSynergy.SkillGainRateModifier;
          }
          if (bmgr.HasElement(BuffNames.UnicornsBlessing))
          {
            overallMod += BuffUnicornsBlessing.SkillGain;
          }
          if (bmgr.HasElement(BuffNames.UnicornsIre))
          {
            overallMod += BuffUnicornsIre.SkillGain;
          }
          if (bmgr.HasElement(BuffNames.ExtraNutritious))
          {
            overallMod += HorseManager.kExtraNutritiousSkillGainRateModifier;
          }
        }
      }

      if (overallMod < -1f)
      {
        overallMod = -1f;
      }

      return 1f + overallMod;
    }
    #endregion

    // Specialized adding function to help ThoughtBalloonAction to handle skill level 2-5 instead of always 2.
    public void AddSkillPointsLevelClamped(float numPoints, int skillLevelClamp)
    {
      int pointsPosition = skillLevelClamp - 1 ;
      float pointsDifference = mNonPersistableData.PointsForNextLevel[pointsPosition] - SkillPoints;
      if (numPoints > pointsDifference)
      {
        numPoints = pointsDifference;
      }
      AddPoints(numPoints);
    }

    /// <summary>
    /// Raises the level one step at a time by setting points to each next threshold. Returns false
    /// if a gate stays closed and ForceLevelUpRequirementsComplete refuses, or if a step leaves the
    /// level unchanged; returns true when the target, capped at MaxSkillLevel, is reached or was
    /// not above the current level.
    /// </summary>
    public bool ForceSkillLevelUp(int targetLevel)
    {
      // the targeted level might be above the maximum level for the skill, so handle that
      targetLevel = Math.Min(targetLevel, MaxSkillLevel);

      int initialLevel = SkillLevel;
      while (initialLevel < targetLevel)
      {
        ForceGainPointsForLevelUp();
        // we need to call the level up requirements so that non-level-dependent level up
        // callbacks are still triggered.  Does skip any level-dependent setup callbacks,
        // which will backfire if this method is called when a skill update window is
        // shown, but we're currently only calling this method during levels of import and
        // while cheating.
        if (GatedFromLevelingUp)
        {
          if (ForceLevelUpRequirementsComplete() == false)
          {
            return false;
          }
        }
        int newLevel = SkillLevel;
        // if the level didn't change, bail out
        if (initialLevel == newLevel)
        {
          return false;
        }
        initialLevel = newLevel;
      }
      return true;
    }
    /// <summary>
    /// Can raise several levels from one gain: with thresholds {100, 250, 500}, a level 0 skill
    /// holding 300 points rises to 1 and then 2, firing SkillLevelUpEvent and SkillLeveledUp once
    /// per level, and stops because 300 is below 500. A failing gate pins the points and ends the
    /// loop. The UI refresh is skipped when the call starts at max level.
    /// </summary>
    public void UpdateProgress()
    {
      if (SkillLevel >= MaxSkillLevel)
      {
        return;
      }
      while (SkillLevel < MaxSkillLevel && SkillPoints >= mNonPersistableData.PointsForNextLevel[SkillLevel])
      {
        if (GateRequirementsSatisfied())
        {
          SkillLevel++;
          if (SkillLevelUpEvent != null)
          {
            SkillLevelUpEvent(SkillLevel);
          }
          SkillLeveledUp();
        }
        else
        {
          OnGateRequirementsPending();
          break;
        }
      }
      mSkillOwner.SkillManager.UpdateSkillUI(mSkillGuid);
    }

    /// <summary>
    /// Example with thresholds {100, 250} at level 1 and 175 points: this returns 175 / 250 = 0.7,
    /// while Progress returns 0.5.
    /// </summary>
    public float GetSkillPointsProgress()
    {
      // Uses the raw cumulative total over the next threshold, not the in-level span that Progress
      // uses. At max level the last threshold is used.
      return (SkillPoints / mNonPersistableData.PointsForNextLevel[Math.Min(SkillLevel, mNonPersistableData.PointsForNextLevel.Length - 1)]);
    }

    /// <summary>
    /// Subclasses return false to hold the level until their extra conditions are met;
    /// UpdateProgress then calls OnGateRequirementsPending.
    /// </summary>
    public virtual bool GateRequirementsSatisfied()
    {
      return true;
    }

    /// <summary>
    /// Pins the total exactly at the threshold, discarding any excess, which makes
    /// GatedFromLevelingUp true; the instantiated Sim gets MaxSkillPointsReached as an exit reason.
    /// </summary>
    protected virtual void OnGateRequirementsPending()
    {
      SkillPoints = mNonPersistableData.PointsForNextLevel[SkillLevel];
      if (SkillOwner.CreatedSim != null)
      {
        SkillOwner.CreatedSim.AddExitReason(ExitReason.MaxSkillPointsReached);
      }
    }

    public virtual string GateRequirementsNotSatisfiedDelegate()
    {
      return "";
    }

    protected void PlayLevelUpSting(bool reachedMaxLevel)
    {
      if (IsHiddenSkill()) return;

      Sim sim = SkillOwner.CreatedSim as Sim;
      if (sim != null)
      {
        if (reachedMaxLevel)
        {
          Audio.StartObjectSound(sim.ObjectId, "sting_lifetime_achievement", false);
        }
        else
        {
          Audio.StartObjectSound(sim.ObjectId, "sting_collect_collection", false);
        }
      }
    }

    /// <summary>
    /// Runs once per level gained: resets the ambitious-trait alarm and removes the anxious buff,
    /// drops the skill desire at max level for non-decaying skills, adds any matching topic, plays
    /// the sting and mails a certificate for selectable Sims, sends the level-up event even with no
    /// instantiated Sim, and shows level text unless a character import on game load is in
    /// progress.
    /// </summary>
    public virtual void SkillLeveledUp()
    {
      Sim ownerSim = SkillOwner.CreatedSim as Sim;
      bool reachedMaxLevel = ReachedMaxLevel();

      bool selectableSim = false;
      if (ownerSim != null)
      {
        if (ownerSim.AmbitiousToAdvanceHandle != AlarmHandle.kInvalidHandle)
        {
          ownerSim.SetNewAlarmTime(ownerSim.AmbitiousToAdvanceHandle, TraitTuning.AmbitiousTraitAnxietyDays, TimeUnit.Days);
          ownerSim.BuffManager.RemoveElement(BuffNames.AnxiousToAdvance);
        }

        if (reachedMaxLevel && !HasCategory(SkillCategory.CanDecay))
        {
          SkillOwner.SkillManager.RemoveDesire(ownerSim, Guid);
        }

        // For a skill whose enum name is Logic this builds "Acquired Logic Skill"; nothing is
        // added when no topic data of that name exists.
        string topicName = "Acquired " + Guid + " Skill";
        if (ActiveTopicData.Exists(topicName))
        {
          if (ownerSim != null)
          {
            ActiveTopic.AddToSim(ownerSim, topicName);
          }
        }
        // Play for selectable sims
        selectableSim = ownerSim.IsSelectable;
        if (selectableSim)
        {
          PlayLevelUpSting(reachedMaxLevel);
        }
      }

      EventTracker.SendEvent(new HasGuidEvent<SkillNames>(EventTypeId.kSkillLevelUp, ownerSim, this));

      if (selectableSim)
      {
        // Give certificates to Sims who reached max level, assuming the skill has certificates.
        if (reachedMaxLevel && HasCategory(SkillCategory.Certificate))
        {
          // The certificate goes to the mailbox on the household's home lot; with no home lot or
          // no mailbox, none is created.
          Lot householdLot = SkillOwner.Household.LotHome;
          if (householdLot != null)
          {
            Mailbox householdMailbox = householdLot.FindMailbox();
            if (householdMailbox != null)
            {
              Certificate cert = GlobalFunctions.CreateObjectOutOfWorld("CertificateReward") as Certificate;
              cert.OwnerSimDescription = SkillOwner;
              cert.SkillName = Guid;
              householdMailbox.AddMail(cert, false);
            }
          }
        }
      }

      if (!WorldBuilderUtil.CharacterImportOnGameLoad.InProgress)
      {
        SkillLevelUpText();
      }
    }

    /// <summary>
    /// The first level shows the skill's description (level 0 in DisplayTextForLevel) and level n
    /// shows LevelUpStrings[n - 1]; reaching level 3 shows LevelUpStrings[2].
    /// </summary>
    protected virtual void SkillLevelUpText()
    {
      DisplayTextForLevel(SkillLevel - 1);
    }

    protected void SkillLevelUpToMasterText()
    {
      DisplayTextForLevel(MaxSkillLevel);
    }

    /// <summary>
    /// Hidden skills show nothing unless they always display level-up text or are hidden with
    /// progress; those two cases show only the level's own string. Other skills show a generic
    /// greeting naming the skill and current SkillLevel, followed by a blank line and the level
    /// string when it is not empty.
    /// </summary>
    private void DisplayTextForLevel(int level)
    {
      // Hidden skill don't show TNSs.
      if ((IsHiddenSkill()) && (!(mNonPersistableData.AlwaysDisplayLevelUpTns)) && !(IsHiddenWithSkillProgress))
      {
        return;
      }

      if (level == 0)
      {
        // if there is no description there is nothing to gain by displaying an empty TNS
        if (string.IsNullOrEmpty(mNonPersistableData.Description)) return;
        ShowTNSWindow(Description);
      }
      else
      {
        string levelUpString = mNonPersistableData.LevelUpStrings[level];

        if (IsHiddenWithSkillProgress || mNonPersistableData.AlwaysDisplayLevelUpTns)
        {
          if (levelUpString != string.Empty)
          {
            ShowTNSWindow(Localization.LocalizeString(mSkillOwner.IsFemale, levelUpString, mSkillOwner));
          }
        }
        else
        {
          if (levelUpString != string.Empty)
          {
            string greeting = LocalizeString(mSkillOwner.IsFemale, "SkillLevelIncreasedDialogText", mSkillOwner, Name, SkillLevel);
            ShowTNSWindow(greeting + "\n" + "\n" + Localization.LocalizeString(mSkillOwner.IsFemale, levelUpString, mSkillOwner));
          }
          else
          {
            ShowTNSWindow(LocalizeString(mSkillOwner.IsFemale, "SkillLevelIncreasedDialogText", mSkillOwner, Name, SkillLevel));
          }
        }
      }
    }

    /// <summary>
    /// Returning true tells AddPoints the loss was handled here, so the base subtraction and
    /// SkillDecay are skipped; points is by reference so an override can change the amount.
    /// </summary>
    protected virtual bool BufferInUse(ref float points)
    {
      return false;
    }

    /// <summary>
    /// Points per sim minute used by UpdateSkill while the skill is not gaining; only a negative
    /// rate lowers the total, and the base value of 0 makes AddPoints return without effect.
    /// </summary>
    public virtual float GetDecayRate()
    {
      return 0.0f;
    }

    public virtual float GetCommodityMod()
    {
      return 1f;
    }

    /// <summary>
    /// Drops as many levels as needed: with thresholds {100, 250}, level 2 and 90 points falls to 1
    /// because 90 &lt; 250 and then to 0 because 90 &lt; 100, calling SkillLevelDecayed after each
    /// step, then refreshes the UI.
    /// </summary>
    public void SkillDecay()
    {
      if (SkillLevel <= 0)
      {
        return;
      }
      while (SkillLevel > 0 && SkillPoints < mNonPersistableData.PointsForNextLevel[SkillLevel - 1])
      {
        SkillLevel--;
        SkillLevelDecayed();
      }
      mSkillOwner.SkillManager.UpdateSkillUI(mSkillGuid);
    }

    /// <summary>
    /// Plays a sting for selectable Sims and shows decay text unless a character import on game
    /// load is in progress; the base text hook does nothing.
    /// </summary>
    public virtual void SkillLevelDecayed()
    {
      bool reachedMinLevel = ReachedMinLevel();

      Sim ownerSim = SkillOwner.CreatedSim as Sim;
      bool selectableSim = false;
      if (ownerSim != null)
      {
        selectableSim = ownerSim.IsSelectable;
        if (selectableSim)
        {
          PlayLevelDecaySting(reachedMinLevel);
        }
      }

      if (!WorldBuilderUtil.CharacterImportOnGameLoad.InProgress)
      {
        SkillLevelDecayedText();
      }
    }

    protected void PlayLevelDecaySting(bool reachedMinLevel)
    {
      if (IsHiddenSkill()) return;

      Sim sim = SkillOwner.CreatedSim as Sim;
      if (sim != null)
      {
        if (reachedMinLevel)
        {
          Audio.StartObjectSound(sim.ObjectId, "sting_collect_collection", false);
        }
        else
        {
          Audio.StartObjectSound(sim.ObjectId, "sting_collect_collection", false);
        }
      }
    }

    protected virtual void SkillLevelDecayedText()
    {
      return;
    }

    /// <summary>
    /// Sets the total straight to the next threshold, bypassing AddPoints, so no gain modifier,
    /// meter or career XP applies, then lets UpdateProgress decide whether the level rises.
    /// </summary>
    public void ForceGainPointsForLevelUp()
    {
      if (!ReachedMaxLevel())
      {
        int pointsRequiredForNextLevel = mNonPersistableData.PointsForNextLevel[SkillLevel];
        float pointsNeeded = pointsRequiredForNextLevel - SkillPoints;
        SkillPoints += pointsNeeded;
        UpdateProgress();
      }
    }

    public virtual bool ForceLevelUpRequirementsComplete()
    {
      return true;
    }

    /// <summary>
    /// Works on the total directly rather than through AddPoints, so it lowers a level regardless
    /// of the CanDecay category or the Sim's selectability. With PointsForNextLevel[1] = 250 at
    /// level 2 the total becomes 249 and SkillDecay drops one level.
    /// </summary>
    public void ForceDecayPointsForLevelDown()
    {
      if (SkillLevel > 0)
      {
        // Sets the points just below the lower threshold of the current level, so SkillDecay
        // then drops a level.
        int pointsRequiredForPreviousLevel = mNonPersistableData.PointsForNextLevel[SkillLevel - 1];
        float pointsToLose = pointsRequiredForPreviousLevel - 1 - SkillPoints;
        SkillPoints += pointsToLose;
      }
      else
      {
        // At level 0 there is no lower threshold, so the total is cleared and SkillDecay returns
        // at once.
        SkillPoints = 0f;
      }
      SkillDecay();
    }

    /// <summary>
    /// Starts the skill gain.
    /// </summary>
    /// <param name="rate">The rate.</param>
    public void StartSkillGain(float rate)
    {
      StartSkillGain(rate, false, false);
    }

    /// <summary>
    /// Starts the skill gain.
    /// </summary>
    /// <param name="rate">The rate.</param>
    /// <param name="showSkillMeterEvenForNpc">if set to <c>true</c> [show skill meter even for NPC].</param>
    public void StartSkillGain(float rate, bool showSkillMeterEvenForNpc)
    {
      StartSkillGain(rate, showSkillMeterEvenForNpc, false);
    }

    /// <summary>
    /// Starts the skill gain.
    /// </summary>
    /// <param name="rate">The rate.</param>
    /// <param name="showSkillMeterEvenForNpc">if set to <c>true</c> [show skill meter even for NPC].</param>
    /// <param name="hideSkillMeter">if set to <c>true</c> [hide skill meter].</param>
    public virtual void StartSkillGain(float rate, bool showSkillMeterEvenForNpc, bool hideSkillMeter)
    {
      // Tutorial and alien effects apply only to skills not hidden for this owner, and the alien
      // adjustment needs a Sim with a current interaction.
      if (!IsHiddenSkill())
      {
        Tutorialette.TriggerLesson(Lessons.SkillBuilding, mSkillOwner.CreatedSim);
        if (mSkillOwner.IsAlien)
        {
          if (mSkillOwner.CreatedSim != null && mSkillOwner.CreatedSim.CurrentInteraction != null)
          {
            AlienUtils.ApplyABPDeltaForSkillGain(mSkillOwner.CreatedSim, this);
          }
        }
      }

      // Rates from overlapping activities add up; the sum is floored at 0 so a stop larger than
      // the starts cannot leave a negative rate.
      SkillGainRate += rate;
      if (SkillGainRate < 0)
      {
        SkillGainRate = 0;
      }

      if (SkillGainRate != 0)
      {
        // This check uses the Hidden category alone, so a skill hidden only by age or species can
        // still show the meter.
        if ((!HasCategory(SkillCategory.Hidden)) || (IsHiddenWithSkillProgress))
        {
          if (!hideSkillMeter)
          {
            mSkillOwner.SkillManager.ShowSkillMeter(this, showSkillMeterEvenForNpc);
          }
        }
      }
    }

    /// <summary>
    /// Stops the skill gain.
    /// </summary>
    /// <param name="rate">The rate.</param>
    public void StopSkillGain(float rate)
    {
      // Removes one caller's share; the meter stays up while other callers keep the rate above 0.
      SkillGainRate -= rate;
      if (SkillGainRate <= 0)
      {
        StopSkillGain();
      }
    }

    /// <summary>
    /// Stops the skill gain.
    /// </summary>
    public virtual void StopSkillGain()
    {
      // Clears every caller's rate at once, not just one share.
      SkillGainRate = 0;
      if (!HasCategory(SkillCategory.Hidden) || (IsHiddenWithSkillProgress))
      {
        mSkillOwner.SkillManager.HideSkillMeter();
      }
    }

    /// <summary>
    /// A gaining skill below max level turns rate × minutes into points: rate 0.5 over 10 minutes
    /// gives 5, doubled to 10 for a fairy skill with the default multiplier, then scaled by
    /// ComputeSkillGainMod inside AddPoints. Otherwise a CanDecay skill applies GetDecayRate ×
    /// minutes. The fairy check dereferences CreatedSim.
    /// </summary>
    public void UpdateSkill(float simMinutesPassed, float overallMod)
    {
      float increaseAmt = 0f;
      if (!SkillGetUpdates || ReachedMaxLevel())
      {
        if (HasCategory(SkillCategory.CanDecay))
        {
          increaseAmt = GetDecayRate() * simMinutesPassed;
          AddPoints(increaseAmt, false);
        }
      }
      else
      {
        increaseAmt = SkillGainRate * simMinutesPassed;
        // Double the rate at which Fairies gain 'Fairy' skills - Unless under skill fatigue, which stops skill gains.
        if (SkillOwner.IsFairy && IsFairySkill() && !SkillOwner.CreatedSim.BuffManager.HasElement(BuffNames.StarvingForMoonlight))
        {
          increaseAmt *= kSkillLevelBumpMultiplierForFairies;
        }

        AddPoints(increaseAmt, false);
        // Sent on every gaining tick, even when AddPoints refused the points.
        EventTracker.SendEvent(new GuidEvent<SkillNames>(EventTypeId.kPracticedSkill, SkillOwner.CreatedSim, Guid));
      }
    }

    /// <summary>
    /// Returns the boost only for the Future and BotBuilding skills, and only when the Sim carries
    /// a gnome or one on its current lot is within kMaxGnomeDistance; otherwise 0.
    /// </summary>
    public float GetVGnomeSkillModifier(Sim sim)
    {
      float modValue = 0f;

      if ((Guid != SkillNames.Future) && (Guid != SkillNames.BotBuilding))
        return modValue;
      if (sim == null)
        return modValue;

      bool found = sim.Inventory.ContainsType(typeof(IVGnome), 1);
      bool closeEnough = false;
      Lot myLot = sim.LotCurrent;
      if (myLot != null)
      {
        IVGnome[] gnomes = myLot.GetObjects<IVGnome>();
        foreach (IVGnome gnome in gnomes)
        {
          float dist = sim.GetDistanceToObjectSquared(gnome as IGameObject);
          if (dist < kMaxGnomeDistance)
          {
            closeEnough = true;
            break;
          }
        }
      }
      if (found || closeEnough)
      {
        if (Guid == SkillNames.Future)
          modValue = kVGnomeFutureSkillMultiplierBoost;
        else
          modValue = kVGnomeBotSkillMultiplierBoost;
      }

      return modValue;
    }

    public bool IsFairySkill()
    {
      foreach (SkillNames guid in kFairySkills)
      {
        if (guid == Guid) return true;
      }
      return false;
    }

    /// <summary>
    /// Zeroes level, points and the per-skill gain modifier without firing decay events or stopping
    /// an active gain rate.
    /// </summary>
    public virtual void ResetStats()
    {
      SkillLevel = 0;
      SkillPoints = 0;
      mSkillOwner.SkillManager.DebugSetSkillGainModifier(mSkillGuid, 0f);
      mSkillOwner.SkillManager.UpdateSkillUI(mSkillGuid);
    }

    public void UpdateXpForEarningMoney(int simoleons)
    {
      SkillBasedCareer skillCareer = SkillOwner.OccupationAsSkillBasedCareer;
      if (skillCareer != null)
      {
        skillCareer.UpdateXpForEarningMoneyFromSkill(Guid, simoleons);
      }
    }

    public bool SkillCheck(int skillLevelRangeMin, int skillLevelRangeMax)
    {
      float successChance = GetSuccessChance(skillLevelRangeMin, skillLevelRangeMax);
      return RandomUtil.RandomChance(successChance);
    }

    public float GetSuccessChance(int skillLevelRangeMin, int skillLevelRangeMax)
    {
      return GetSuccessChance(skillLevelRangeMin, skillLevelRangeMax, SkillLevel);
    }

    /// <summary>
    /// Returns a chance on a 0 to 100 scale: 0 unless max &gt; min, the level is above min and not
    /// negative, and at least one bound is not negative; 100 at or above max. Between them the
    /// range is divided by (level + |min|) in integer arithmetic: with min 0 and max 10, level 3
    /// gives 10 / 3 = 3 and 33.3, level 4 gives 2 and 50, and level 6 gives 1 and 100.
    /// </summary>
    public static float GetSuccessChance(int skillLevelRangeMin, int skillLevelRangeMax, int currentSkillLevel)
    {
      if ((skillLevelRangeMax > skillLevelRangeMin) && (currentSkillLevel > skillLevelRangeMin) && (currentSkillLevel >= 0) && ((skillLevelRangeMin >= 0) || (skillLevelRangeMax >= 0)))
      {
        if (currentSkillLevel >= skillLevelRangeMax)
        {
          return 100f;
        }
        else
        {
          return 100f / ((skillLevelRangeMax - skillLevelRangeMin) / (currentSkillLevel + Math.Abs(skillLevelRangeMin)));
        }
      }
      return 0f;
    }

    public float InterpolateSkillValue(float min, float max, float complexity)
    {
      return InterpolateSkillValue(min, max, complexity, SkillLevel);
    }

    public static float InterpolateSkillValue(float min, float max, float complexity, int skillLevel)
    {
      return MathHelpers.LinearInterpolate(0, complexity, max, min, skillLevel);
    }

    public bool ReachedMaxLevel()
    {
      return (SkillLevel == MaxSkillLevel);
    }

    public bool ReachedMinLevel()
    {
      return (SkillLevel == 0);
    }

    /// <summary>
    /// Owners whose occult type is IsDead cannot gain; when the owner has a trait chip manager, the
    /// result is replaced entirely by whether the skill garden chip is installed.
    /// </summary>
    public virtual bool OwnerCanAcquireSkill()
    {
      bool result = ((mSkillOwner.SupernaturalData == null) || (mSkillOwner.SupernaturalData.OccultType != OccultTypes.IsDead));
      if (mSkillOwner.TraitChipManager != null)
      {
        result = mSkillOwner.TraitChipManager.HasElement(TraitChipNames.TraitChipSkillGarden);
      }
      return result;
    }

    public virtual SimIFace.Enums.SkillLevel GetSkillLevelParameterForJazzGraph()
    {
      return GetSkillLevelParameterForJazzGraph(SkillLevel);
    }

    /// <summary>
    /// Tests tiers from Expert down, so a tier is reached only when its threshold is below the one
    /// above it; with default tuning level 9 gives Skilled, 5 Normal and 1 None.
    /// </summary>
    protected static SimIFace.Enums.SkillLevel GetSkillLevelParameterForJazzGraph(int skillLevel)
    {
      if (skillLevel >= kSkillLevelForExpertAnimations)
      {
        return SimIFace.Enums.SkillLevel.eExpert;
      }
      if (skillLevel >= kSkillLevelForSkilledAnimations)
      {
        return SimIFace.Enums.SkillLevel.eSkilled;
      }
      if (skillLevel >= kSkillLevelForNormalAnimations)
      {
        return SimIFace.Enums.SkillLevel.eNormal;
      }
      if (skillLevel >= kSkillLevelForNoviceAnimations)
      {
        return SimIFace.Enums.SkillLevel.eNovice;
      }

      return SimIFace.Enums.SkillLevel.eNone;
    }

    public virtual void MoneyEarned(int money)
    {
    }

    /// <summary>
    /// Returns 0 when the Sim has no such skill, the same as a skill at level 0.
    /// </summary>
    public static uint GetSkillLevel(Sim actor, SkillNames skillName)
    {
      uint skillLevel = 0u;
      Skill skill = actor.SkillManager.GetElement(skillName);
      if (skill != null)
      {
        skillLevel = (uint)(skill.SkillLevel);
      }
      return skillLevel;
    }

    public static uint GetSkillLevel(SimDescription desc, SkillNames skillName)
    {
      uint skillLevel = 0u;
      Skill skill = desc.SkillManager.GetElement(skillName);
      if (skill != null)
      {
        skillLevel = (uint)(skill.SkillLevel);
      }
      return skillLevel;
    }

    protected void ShowTNSWindow(string text)
    {
      ShowTNSWindow(text, false);
    }

    /// <summary>
    /// Needs an instantiated Sim and uses the same visibility test as DisplayTextForLevel; unless
    /// forced, it shows only for selectable Sims, with the DreamsAndPromisesIcon name as the icon.
    /// </summary>
    protected void ShowTNSWindow(string text, bool showTNSEvenIfNotSelectable)
    {
      // Styled Notifications Baby!
      Sim sim = mSkillOwner.CreatedSim as Sim;
      if (sim != null)
      {
        bool showTns = !this.IsHiddenSkill() || this.mNonPersistableData.AlwaysDisplayLevelUpTns || this.IsHiddenWithSkillProgress;
        if (showTns)
        {
          bool selectableSim = showTNSEvenIfNotSelectable || sim.IsSelectable;
          if (selectableSim)
          {
          StyledNotification.Format format = new StyledNotification.Format(text, ObjectGuid.InvalidObjectGuid, sim.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);

          StyledNotification.Show(format, mNonPersistableData.DreamsAndPromisesIcon, null, mNonPersistableData.SkillProductVersion, ProductVersion.BaseGame);
          }
        }
      }
    }
		
		public override string ToString ()
		{
			return Name;
		}
		
		public virtual uint GetSkillHash()
		{
			return kHashGenericSkill;
		}
		
		/// <summary>
		/// Writes level, points and rate, and the lifetime opportunity flags only once they have
		/// been created.
		/// </summary>
		public virtual bool ExportContent(IPropertyStreamWriter writer)
		{
			writer.WriteInt32(kHashSkillLevel, SkillLevel);
			writer.WriteFloat(kHashSkillPoints, SkillPoints);
			writer.WriteFloat(kHashSkillGainRate, SkillGainRate);
			if (mLifetimeOppsShown != null)
			{
				writer.WriteBool(kHashOppsShown, mLifetimeOppsShown.ToArray());
			}
			return true;
		}

		/// <summary>
		/// Missing level, points and rate read as 0, and the flag list is replaced only when the
		/// stored array has entries. Values read before an exception stay assigned; the wrapper
		/// below turns the exception into false.
		/// </summary>
		public virtual bool ImportContent(IPropertyStreamReader reader)
		{
			reader.ReadInt32(kHashSkillLevel, out SkillLevel, 0);
			reader.ReadFloat(kHashSkillPoints, out SkillPoints, 0f);
			reader.ReadFloat(kHashSkillGainRate, out SkillGainRate, 0f);
			bool[] oppsShown;
			reader.ReadBool(kHashOppsShown, out oppsShown);
			if (0 < oppsShown.Length)
			{
				mLifetimeOppsShown = new List<bool>(oppsShown);
			}

			return true;
		}
		
		public virtual bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			return ExportContent(writer);
		}
		
		/// <summary>
		/// Catches any exception from reading so a damaged stream yields false instead of
		/// propagating.
		/// </summary>
		public virtual bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			try
			{
				return ImportContent(reader);
			}
			catch (Exception)
			{
				return false;
			}
		}

    public virtual void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
    {
    }

    /// <summary>
    /// Writes a Skill element holding the enum name and the level as text.
    /// </summary>
    public void DnPExport(CustomXmlWriter writer)
    {
      writer.WriteStartElement("Skill");
      writer.WriteElementString("Name", Guid.ToString());
      writer.WriteElementString("Level", SkillLevel.ToString());
      writer.WriteEndElement();
    }

    /// <summary>
    /// Hides the meter and drops all level-up subscribers and owners, so a later OnLoadFixup has no
    /// callbacks to restore; since Clone shares the owner list, an earlier clone loses its owners
    /// too.
    /// </summary>
    public void DoReset()
    {
      StopSkillGain();
      callbackObjects.Clear();
      SkillLevelUpEvent = null;
    }

    /// <summary>
    /// Copies progress from another instance; the lifetime flag list is shared by reference
    /// afterward, so marking an opportunity on either instance shows on both.
    /// </summary>
    public virtual void MergeTravelData(Skill skill)
    {
      SkillLevel = skill.SkillLevel;
      SkillPoints = skill.SkillPoints;
      SkillGainRate = skill.SkillGainRate;
      mLifetimeOppsShown = skill.mLifetimeOppsShown;
    }
  }
}
