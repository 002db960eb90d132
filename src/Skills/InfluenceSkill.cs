/*
 * Shared base for the influence skills. ParseSkillData loads per-level decay rates, commodity
 * modifiers, buffer pools and level titles into static tables, which later calls use to set decay
 * and to title each level. A points buffer is refilled on every level-up and absorbs point changes
 * before they reach the skill; it is saved, loaded and carried across travel together with the
 * unlock tier. Level-ups also add the subclass trait and call CheckForUnlocks, which a subclass
 * can route to ExecuteUnlockDelegates so that one callback runs for each new tier of two levels.
 * AddPoints refuses gains for unselectable sims, children and bots lacking the MimicHumanSocial
 * chip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Array = System.Array;
using CareerManager = Sims3.Gameplay.Careers.CareerManager;
using Relationship = Sims3.Gameplay.Socializing.Relationship;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Tutorial;
using Tuple = Sims3.UI.Tuple;

namespace Sims3.Gameplay.Skills
{
  public abstract class InfluenceSkill : Skill
  {
    #region Override properties

    #endregion

    #region Global Statics
    protected string mCurrentTopicText = "";
    private const string sLocalizationKey = "Gameplay/Skills/Influence";

    [Tunable, TunableComment("For Testing Only - Compiled out in Release : This is a boolean to turn off the skill decay for testing.")]
    static bool kDisableSkillDecay = false;

    /// <summary>
    /// Compared in AddPoints with &gt;=, so a gain of exactly 3 shows the headline effect.
    /// </summary>
    [Tunable, TunableComment("Minimum amount the skill needs to change to warrent showing the skill gain pips.")]
    static float kMinSkillChangeToShowPips = 3f;

    const string sLTRLocalizationKey = "Gameplay/Excel/Socializing/LTR";

    // string localization section
    public static string LocalizeString(bool isFemale, string name, params object[] parameters)
    {
      return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
    }
    

    // string localization section
    public static string LocalizeString(string name, params object[] parameters)
    {
      return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
    }

    public static string LocalizeLTRString(string name, params object[] parameters)
    {
      return Localization.LocalizeString(sLTRLocalizationKey + ":" + name, parameters);
    } // end of string localization section

    [Tunable, TunableComment("The number of HAL strings for activities for each of the influence skills.")]
    static int kNumberOfHALActivities = 20;

    [Tunable, TunableComment("The number activity strings we are displaying in the UI.")]
    static int kNumberOfDisplayedActivities = 3;

    public static int NumberOfHALActivities
    {
      get { return kNumberOfHALActivities; }
    }

    public static int NumberOfDisplayedActivities
    {
      get { return kNumberOfDisplayedActivities; }
    }

    /// <summary>
    /// Number of unlock tiers, since ExecuteUnlockDelegates opens one tier per two skill levels; a
    /// maximum level of 10 gives 5.0.
    /// </summary>
    public float MaxUnlockLevels
    {
      get { return MaxSkillLevel / 2f; }
    }

    public const string kParticpantEffect = "ep3Grouping";

    public static void RewardInfluenceSkillExp(Sim sim, SkillNames skill, float expGain)
    {
      SkillManager manager = sim.SkillManager;

      if (manager != null)
      {
        manager.AddElement(skill);
        manager.AddSkillPoints(skill, expGain);
      }
    }

    public void ResetBalloonCount()
    {
      mCurrentBalloonCount = 0;
    }
    #endregion

    #region Hashing
    /// <summary>
    /// Property-stream keys for this class; subclasses return their own hash from GetSkillHash.
    /// </summary>
    const uint kHashInfluenceSkill = 0xB432C03B;
    const uint kHashBufferPoints = 0x38B8CCE;
    const uint kHashCurrentUnlockLevel = 0xF527C21E;

    // tuned values which specify the rate at which skill-levels decay based on skill level
    protected static float[] mInfluenceDecayRate;
    /// <summary>
    /// Like the decay table, these arrays are static and indexed by skill level from 0 to
    /// MaxSkillLevel; being on the base class, one set serves every influence subclass and holds
    /// whatever ParseSkillData loaded last.
    /// </summary>
    protected static float[] mCommodityModifier;
    protected static float[] mBufferPointsPool;
    /// <summary>
    /// Points still held back from the skill; SkillLeveledUp refills it from mBufferPointsPool and
    /// BufferInUse drains it.
    /// </summary>
    protected float mCurrentPointsBuffer = 0;
    protected int mCurrentBalloonCount = 0;

    /// <summary>
    /// Not saved; subclasses rebuild it, and GetStatsAndValues needs it non-null.
    /// </summary>
    [Persistable(false)]
    protected List<ITrackedStat> mTrackedStats = null;

    /// <summary>
    /// Highest unlock tier already run; ExecuteUnlockDelegates only ever raises it.
    /// </summary>
    protected uint mCurrentUnlockLevel=0;

    /// <summary>
    /// Set by ShowInfluenceDreamJobs once this skill's career has been offered, so later calls skip
    /// that skill.
    /// </summary>
    public bool mHaveShownJobDialog;

    #endregion

    public InfluenceSkill(SkillNames guid)
      : base(guid)
    {
      RegisterUnlockCallbacks();
    }

    public InfluenceSkill()
    {
    }

    public uint CurrentUnlockLevel
    {
      get { return mCurrentUnlockLevel; }
    }

    #region Override Methods
    protected virtual void AddTrait() { return; }
    protected virtual void RemoveTrait() { return; }
    protected virtual void RegisterUnlockCallbacks() { }
    protected virtual void CheckForUnlocks() { }

    /// <summary>
    /// Only an instantiated, selectable sim gets the notification; keyHAL is localized under the
    /// influence key with the sim's gender and the sim as parameter.
    /// </summary>
    protected void ShowUnlockTNS(SimDescription simDesc, string keyHAL)
    {
      if (simDesc.CreatedSim != null && simDesc.CreatedSim.IsSelectable)
      {
        string text = LocalizeString(simDesc.CreatedSim.IsFemale, keyHAL, new object[] { simDesc.CreatedSim });
        StyledNotification.Format format = new StyledNotification.Format(text, simDesc.CreatedSim.ObjectId, StyledNotification.NotificationStyle.kSimTalking);
        StyledNotification.Show(format);
      }
    }

    public override uint GetSkillHash()
    {
      return kHashInfluenceSkill;
    }

    /// <summary>
    /// Daily decay for the current level from the parsed table; a level outside 0 to MaxSkillLevel
    /// gives 0.
    /// </summary>
    public override float GetDecayRate()
    {
      float decayDay = 0;

      if (SkillLevel >= 0 && SkillLevel <= MaxSkillLevel)
      {
        decayDay = mInfluenceDecayRate[SkillLevel];
      }
      return decayDay;
    }

    /// <summary>
    /// Same lookup as GetDecayRate, but the out-of-range fallback is 1.
    /// </summary>
    public override float GetCommodityMod()
    {
      float commodityMod = 1;
      if (SkillLevel >= 0 && SkillLevel <= MaxSkillLevel)
      {
        commodityMod = mCommodityModifier[SkillLevel];
      }
      
      return commodityMod;
    }

    /// <summary>
    /// Dropping below level 1 removes the trait that SkillLeveledUp adds, before the base class
    /// handles the decay.
    /// </summary>
    public override void SkillLevelDecayed()
    {
      // Make sure we remove traits at demotion
      if (SkillLevel < 1)
      {
        RemoveTrait();
      }
      base.SkillLevelDecayed();
    }

    /// <summary>
    /// With a positive buffer the change is added to it, and if the buffer goes negative the
    /// overdraft is passed back through points and the buffer empties. Buffer 30 with points -50
    /// leaves buffer 0, points -20 and returns false; buffer 30 with points -10 leaves buffer 20
    /// and returns true. A buffer at or below zero is cleared and false is returned with points
    /// untouched.
    /// </summary>
    protected override bool BufferInUse(ref float points)
    {
      if (mCurrentPointsBuffer > 0f)
      {
        mCurrentPointsBuffer += points;

        if (mCurrentPointsBuffer < 0)
        {
          points = mCurrentPointsBuffer;
          mCurrentPointsBuffer = 0;
        }
      }
      else
      {
        mCurrentPointsBuffer = 0f;
      }

      return !mCurrentPointsBuffer.Equals(0);
    }

    public static float kDefaultPoolValue = 100f;
    /// <summary>
    /// Allocates fresh tables on each call, then fills them from rows whose Level is at most
    /// MaxSkillLevel; a row without Level defaults to MaxSkillLevel + 1 and is skipped. Levels with
    /// no row keep 0 in all three tables. Null data returns false and leaves the tables allocated
    /// but empty.
    /// </summary>
    public override bool ParseSkillData(XmlDbTable skillData)
    {
      // load up the buffer and decay rates for this skill
      mInfluenceDecayRate = new float[MaxSkillLevel + 1];
      mCommodityModifier = new float[MaxSkillLevel + 1];
      mBufferPointsPool = new float[MaxSkillLevel + 1];

      if (skillData != null)
      {
        // Set Our Skill Level Titles
        List<string> influenceTitles = new List<string>();

        // skill level starting from 1
        foreach (XmlDbRow row in skillData.Rows)
        {
          int skillLevel = row.GetInt("Level", MaxSkillLevel + 1);

          if (skillLevel <= MaxSkillLevel)
          {
            mInfluenceDecayRate[skillLevel] = row.GetFloat("DecayRate", 0f);
            mCommodityModifier[skillLevel] = row.GetFloat("CommodityDecayModifier", 1f);
            mBufferPointsPool[skillLevel] = row.GetFloat("BufferPointsPool", kDefaultPoolValue);

            // Hack to save having to alter the excel data again
            influenceTitles.Add(row.GetString(mSkillGuid.ToString() + "Title"));
          }
          else
          {
            row.Exists("Level");
          }
        }

        // Titles are stored in the order the rows are kept, while GetLevelTitleForSim indexes them
        // by skill level, so the title for level n is the n-th kept row counting from zero.
        // Dictionary.Add throws if this skill guid already has titles.
        mSkillLevelTitles.Add(mSkillGuid, influenceTitles);

        return true;
      }

      return false;
    }

    protected static Dictionary<SkillNames, List<string>> mSkillLevelTitles = new Dictionary<SkillNames, List<string>>();

    public override void OnSkillAddition(bool suppressTNS)
    {
      base.OnSkillAddition(suppressTNS);
    }

    /// <summary>
    /// From level 1 up: adds the trait, sets the buffer to the new level's pool, dropping any
    /// remainder, and checks unlocks before the base class handles the level-up.
    /// </summary>
    public override void SkillLeveledUp()
    {
      if (SkillLevel >= 1)
      {
        AddTrait();
        
        // Set the current point buffer to the new buffer value 
        // (The pool will increase by a defined delta relative to the buffer amount depleted)
        if (SkillLevel <= MaxSkillLevel)
        {
          mCurrentPointsBuffer = mBufferPointsPool[SkillLevel];
        }

        CheckForUnlocks();
      }
      base.SkillLeveledUp();
    }

    public override void InitSkill()
    {
      base.InitSkill();
    }

    /// <summary>
    /// By precedence this is base &amp;&amp; (teen-or-older human ? true : traitsAllowInfluence). A
    /// bot with a chip manager needs the MimicHumanSocial chip; every non-bot passes once the base
    /// check does, since traitsAllowInfluence stays true for non-bots.
    /// </summary>
    public override bool OwnerCanAcquireSkill()
    {
      bool isActualRobot = base.OwnerCanAcquireSkill();
      bool traitsAllowInfluence = true;
      if (SkillOwner.IsEP11Bot && SkillOwner.TraitChipManager != null)
      {
        traitsAllowInfluence = SkillOwner.TraitChipManager.HasElement((ulong)TraitChipName.MimicHumanSocial);
      }
      isActualRobot &= SkillOwner.TeenOrAbove && SkillOwner.IsHuman ? true : traitsAllowInfluence; 
      return isActualRobot;
    }

    /// <summary>
    /// Returns false without calling the base for a sim that is not instantiated or not selectable,
    /// a bot without the MimicHumanSocial chip, or a child or younger.
    /// </summary>
    public override bool AddPoints(float points, bool isChunkGain, bool showSkillMeter)
    {
      bool traitsAllowInfluence = true;
      if (SkillOwner.IsEP11Bot)
      {
        traitsAllowInfluence = SkillOwner.TraitChipManager.HasElement((ulong)TraitChipName.MimicHumanSocial);
      }

      if (SkillOwner.CreatedSim == null || !SkillOwner.CreatedSim.IsSelectable || !traitsAllowInfluence)
      {
        return false;
      }

      if (SkillOwner.CreatedSim.SimDescription.ChildOrBelow)
      {
        return false;
      }

      // The headline effect needs the meter requested, the manager's permission and a gain of at
      // least kMinSkillChangeToShowPips. A guid other than the three listed gets no effect but
      // still triggers the tutorial lesson.
      if (showSkillMeter && SkillOwner.CreatedSim.SkillManager.CanFireAnotherInfluenceSkillGainEffect() && points >= kMinSkillChangeToShowPips)
      {
        VisualEffect effect = null;
        switch (Guid)
        {
          case SkillNames.InfluenceNerd:
            effect = VisualEffect.Create("ep9InfluenceNerdPlus_main");
            break;
          case SkillNames.InfluenceRebel:
            effect = VisualEffect.Create("ep9InfluenceRebelPlus_main");
            break;
          case SkillNames.InfluenceSocialite:
            effect = VisualEffect.Create("ep9InfluenceSocialitePlus_main");
            break;
        }

        if (effect != null)
        {
          SkillOwner.CreatedSim.ParentHeadlineFx(effect);
          effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
          SkillOwner.CreatedSim.SkillManager.SetInfluenceSkillGainEffectFired();
        }

        Tutorialette.TriggerLesson(Lessons.SocialGrouping, SkillOwner.CreatedSim);
      }

      return base.AddPoints(points, isChunkGain, showSkillMeter);
    }
    #endregion

    #region Virtual methods
    public override bool ExportContent(IPropertyStreamWriter writer)
    {
      base.ExportContent(writer);
      writer.WriteFloat(kHashBufferPoints, mCurrentPointsBuffer);
      writer.WriteUint32(kHashCurrentUnlockLevel, mCurrentUnlockLevel);

      return true;
    }

    public override bool ImportContent(IPropertyStreamReader reader)
    {
      base.ImportContent(reader);
      // A save lacking these keys loads a full buffer of kDefaultPoolValue and tier 0, so the
      // current tier's unlock can run again at the next level-up.
      reader.ReadFloat(kHashBufferPoints, out mCurrentPointsBuffer, kDefaultPoolValue);
      reader.ReadUint32(kHashCurrentUnlockLevel, out mCurrentUnlockLevel, 0);

      return true;
    }

    /// <summary>
    /// Expects skill to be an InfluenceSkill; the buffer and unlock tier are copied after the base
    /// merge.
    /// </summary>
    public override void MergeTravelData(Skill skill)
    {
      base.MergeTravelData(skill);
      InfluenceSkill inf = skill as InfluenceSkill;
      mCurrentPointsBuffer = inf.mCurrentPointsBuffer;
      mCurrentUnlockLevel = inf.mCurrentUnlockLevel;
    }

    /// <summary>
    /// A negative level is clamped to 0, and "Unknown" is used as the key when no titles were
    /// parsed for this skill. The chosen key is localized under the Excel influence table with the
    /// sim's gender.
    /// </summary>
    public string GetLevelTitleForSim(SimDescription sim)
    {
      int iSkillLevel = sim.SkillManager.GetSkillLevel(mSkillGuid);

      if (iSkillLevel < 0)
        iSkillLevel = 0;

      List<string> mInfluenceTitlesKeys;
      string title = "Unknown";

      if (mSkillLevelTitles.TryGetValue(mSkillGuid, out mInfluenceTitlesKeys))
      {
        title = mInfluenceTitlesKeys[iSkillLevel];
      }

      return Localization.LocalizeString(sim.IsFemale, "Gameplay/Excel/Skills/Influence:" + title);
    }

    /// <summary>
    /// Replaces stats with a new array holding each tracked stat's Description in list order.
    /// </summary>
    public virtual void GetStatsAndValues(Sim sim, ref string[] stats)
    {
      int i = 0;
      stats = new string[mTrackedStats.Count];

      foreach (ITrackedStat stat in mTrackedStats)
      {
        stats[i] = stat.Description;
        i++;
      }
    }

    public virtual void GetUnlockData(ref int numUnlocks)
    {
      numUnlocks = (int)mCurrentUnlockLevel;
    }
    #endregion

    #region Unlock delegate methods

    /// <summary>
    /// Runs at most one callback per call. The tier is SkillLevel / 2 in integer division, and it
    /// runs only if it is nonzero, above mCurrentUnlockLevel and registered. Level 5 gives tier 2.
    /// A jump from level 1 to 6 gives tier 3, so tiers 1 and 2 never run and the stored tier
    /// becomes 3.
    /// </summary>
    protected void ExecuteUnlockDelegates(Dictionary<uint, UnlockFuncSimDescriptionParam> delegates)
    {
      uint iExecute = (uint)(SkillLevel / 2);

      if (iExecute != 0 && iExecute > mCurrentUnlockLevel && delegates.ContainsKey(iExecute))
      {
        // Stored before the invoke, so a null entry still advances the tier.
        mCurrentUnlockLevel = iExecute;

        // Execute Level 0 = null
        if (delegates[iExecute] != null)
          delegates[iExecute].Invoke(SkillOwner);
      }
    }

    public delegate void UnlockFuncSimDescriptionParam(SimDescription simDesc);

    /// <summary>
    /// Enables the social-group trait slot and picks a trait only when none is set, then queues the
    /// trait picker for a selectable sim.
    /// </summary>
    protected void UnlockSocialGroupTrait(SimDescription simDesc, TraitNames[] traits)
    {
      // Bots can not have traits
      if (simDesc.IsEP11Bot)
      {
        return;
      }
      
      // make sure a trait is assigned 
      simDesc.TraitManager.SocialGroupTraitEnabled = true;
      Trait foundTrait = simDesc.TraitManager.SocialGroupTrait;

      if (foundTrait == null)
      {
        TraitNames newTraitNameEnum = TraitNames.Unknown;

        // Start from random spot
        int start = RandomUtil.GetInt(traits.Length - 1);

        for (int i = 0; i < traits.Length; i++)
        {
          if (simDesc.TraitManager.CanAddTrait((ulong)traits[start]))
          {
            newTraitNameEnum = traits[start];
            break;
          }
          else
          {
            start = ++start % traits.Length;
          }
        }

        foundTrait = TraitManager.GetTraitFromDictionary(newTraitNameEnum);
      }

      if (simDesc.CreatedSim != null && simDesc.CreatedSim.IsSelectable)
      {
        // The dialog is deferred through a one-shot simulator object, with NewTraitTuple carrying
        // the sim and the proposed trait.
        Simulator.AddObject(new OneShotFunctionWithParams(HudModel.ShowTraitsPickerDialogForSocialGroupTrait, new NewTraitTuple(simDesc.CreatedSim, foundTrait)));
      }
    }

    public class NewTraitTuple
    {
      public Sim mSim;
      public Trait mTrait;

      public NewTraitTuple(Sim sim, Trait trait)
      {
        mSim = sim;
        mTrait = trait;
      }
    }
    #endregion

    #region Utility methods

    /// <summary>
    /// Returns at once without an actor or the EP9 pack. For each of the three influence skills
    /// that the actor has and has not yet shown, its career is offered if the static career accepts
    /// the actor and a closest location exists. Only then are the flag set and the event sent. All
    /// offered careers share one queued selection dialog.
    /// </summary>
    public static void ShowInfluenceDreamJobs(Sim actor)
    {
      if (actor == null)
      {
        return;
      }

      if (!GameUtils.IsInstalled(ProductVersion.EP9))
      {
        return;
      }

      Dictionary<OccupationNames, CareerLocation> colOccupations = new Dictionary<OccupationNames, CareerLocation>(3);

      // Show "Sports Agent" career picker
      InfluenceSkillSocialite skillSocialite = actor.SkillManager.GetElement(SkillNames.InfluenceSocialite) as InfluenceSkillSocialite;
      if (skillSocialite != null && skillSocialite.mHaveShownJobDialog == false)
      {
        Career career = Sims3.Gameplay.Careers.CareerManager.GetStaticCareer(OccupationNames.SportsAgent);
        GreyedOutTooltipCallback callback = null;
        if (career != null && career.CanAcceptCareer(actor.ObjectId, ref callback))
        {
          CareerLocation location = Career.FindClosestCareerLocation(actor, career.Guid);
          if (location != null)
          {
            skillSocialite.mHaveShownJobDialog = true;
            colOccupations.Add(location.Career.Guid, location);
            EventTracker.SendEvent(EventTypeId.kSportsAgentJob, actor);
          }
        }
      }

      // Show "Game Developer" career picker
      InfluenceSkillNerd skillNerd = actor.SkillManager.GetElement(SkillNames.InfluenceNerd) as InfluenceSkillNerd;
      if (skillNerd != null && skillNerd.mHaveShownJobDialog == false)
      {
        Career career = Sims3.Gameplay.Careers.CareerManager.GetStaticCareer(OccupationNames.GameDeveloper);
        GreyedOutTooltipCallback callback = null;
        if (career != null && career.CanAcceptCareer(actor.ObjectId, ref callback))
        {
          CareerLocation location = Career.FindClosestCareerLocation(actor, career.Guid);
          if (location != null)
          {
            skillNerd.mHaveShownJobDialog = true;
            colOccupations.Add(location.Career.Guid, location);
            EventTracker.SendEvent(EventTypeId.kGameDeveloperJob, actor);
          }
        }
      }

      // Show "Art Appraiser" career picker
      InfluenceSkillRebel skillRebel = actor.SkillManager.GetElement(SkillNames.InfluenceRebel) as InfluenceSkillRebel;
      if (skillRebel != null && skillRebel.mHaveShownJobDialog == false)
      {
        Career career = Sims3.Gameplay.Careers.CareerManager.GetStaticCareer(OccupationNames.ArtAppraiser);
        GreyedOutTooltipCallback callback = null;
        if (career != null && career.CanAcceptCareer(actor.ObjectId, ref callback))
        {
          CareerLocation location = Career.FindClosestCareerLocation(actor, career.Guid);
          if (location != null)
          {
            skillRebel.mHaveShownJobDialog = true;
            colOccupations.Add(location.Career.Guid, location);
            EventTracker.SendEvent(EventTypeId.kArtAppraiserJob, actor);
          }
        }
      }

      if (colOccupations.Count > 0)
      {
        Simulator.AddObject(new OneShotFunctionWithParams(Sims3.Gameplay.Careers.CareerSelectionModel.Singleton.ShowCareerSelection, new Tuple(actor, actor.ObjectId, colOccupations)));
      }
    }

    #endregion
  }
}
