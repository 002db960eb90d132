/*
 * Socialite influence skill. Level-ups add a hidden socialite trait, and five unlock tiers run
 * callbacks that show notifications, offer a social-group trait at tier 4 and offer dream jobs at
 * tier 5. Parties thrown and keg-stander IDs are kept per instance, saved under their own keys and
 * carried on travel. The socialite friend count is recomputed on each read from live relationships
 * and from relationships with uninstantiated MiniSims. Three tracked-stat wrappers hold the skill
 * and read these counters for the journal.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using TraitNames = Sims3.Gameplay.ActorSystems.TraitNames;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Skills
{
  public class InfluenceSkillSocialite : InfluenceSkill, IHasUnlockObjects
  {
    #region Hashing
    const uint kHashInfluenceSkillSocialite = 0x1C682533;
    const uint kHashNumberPartiesThrown = 0x447AFD47;
    const uint kHashSimIDsKissed = 0x0E489E3C;
    #endregion

    /// <summary>
    /// Passed to UnlockSocialGroupTrait at tier 4, which begins at skill level 8 because tiers are
    /// SkillLevel / 2.
    /// </summary>
    [Tunable, TunableComment("Range: TraitNames.  Description: Suggested Traits of which one will be randomly picked on Socialite Group Level 4 unlock.")]
    public static TraitNames[] kSuggestedTraits = new TraitNames[]
    {
        TraitNames.Irresistible,
        TraitNames.PartyAnimal,
        TraitNames.Flirty,
        TraitNames.Daredevil
    };

    [Tunable, TunableComment("The amount of socialite influence the LHR will give a sim when purchased.")]
    public static float kSocialiteInfluenceLHRPoints = 500;

    #region Instantiation

    uint mNumberPartiesThrown = 0;
    /// <summary>
    /// Static and shared by every socialite instance; RegisterUnlockCallbacks fills it only while
    /// it is empty.
    /// </summary>
    protected static Dictionary<uint, UnlockFuncSimDescriptionParam> mUnlockDelegates = new Dictionary<uint, UnlockFuncSimDescriptionParam>();
    /// <summary>
    /// Adds the trait hidden and only when absent, so repeated level-ups leave a single copy.
    /// </summary>
    protected override void AddTrait()
    {
      if (!mSkillOwner.TraitManager.HasElement(TraitNames.InfluenceSocialite))
      {
        mSkillOwner.TraitManager.AddHiddenElement(TraitNames.InfluenceSocialite);
      }
    }

    protected override void RemoveTrait()
    {
      mSkillOwner.TraitManager.RemoveElement(TraitNames.InfluenceSocialite);
    }

    /// <summary>
    /// Builds a new list on each call; this order is the order GetStatsAndValues reports.
    /// </summary>
    protected void AddTrackedStats()
    {
      mTrackedStats = new List<ITrackedStat>();
      mTrackedStats.Add(new NumberOfSocialiteFriends(this));
      mTrackedStats.Add(new NumberOfPartiesThrown(this));
      mTrackedStats.Add(new NumberOfKegStands(this));
    }

    public override void InitSkill()
    {
      AddTrackedStats();
      base.InitSkill();
    }

    /// <summary>
    /// Rebuilds the same list as InitSkill, because mTrackedStats is not saved.
    /// </summary>
    public override void CreateSkillJournalInfo()
    {
      AddTrackedStats();
    }

    protected override void SkillLevelDecayedText()
    {
      ShowTNSWindow(LocalizeString(mSkillOwner.IsFemale, "SocialiteSkillLevelDecreaseDialogText", mSkillOwner, GetLevelTitleForSim(mSkillOwner)));
    }

    #region Socialite Skill Constructors
    /// <summary>
    /// IDs of sims counted as keg standers, kept unique and capped at 999 by AddKegsStands.
    /// </summary>
    List<ulong> mSimIDsKegStanders = new List<ulong>();
    
    public InfluenceSkillSocialite(SkillNames guid)
                : base(guid)
    {
    }

    public InfluenceSkillSocialite()
    {
    }
    #endregion
    #endregion

    #region Unlock functions
    protected override void RegisterUnlockCallbacks()
    {
      if (mUnlockDelegates.Count == 0)
      {
        // Tier 0 maps to null, and ExecuteUnlockDelegates never runs tier 0.
        mUnlockDelegates.Add(0, null);
        mUnlockDelegates.Add(1, SocialiteUnlockLevelOne);
        mUnlockDelegates.Add(2, SocialiteUnlockLevelTwo);
        mUnlockDelegates.Add(3, SocialiteUnlockLevelThree);
        mUnlockDelegates.Add(4, SocialiteUnlockLevelFour);
        mUnlockDelegates.Add(5, SocialiteUnlockLevelFive);
      }
    }

    void SocialiteUnlockLevelOne(SimDescription simDesc)
    {
      ShowUnlockTNS(simDesc, "SocialiteUnlockLevelOne");
    }

    void SocialiteUnlockLevelTwo(SimDescription simDesc)
    {
      ShowUnlockTNS(simDesc, "SocialiteUnlockLevelTwo");
    }

    void SocialiteUnlockLevelThree(SimDescription simDesc)
    {
      ShowUnlockTNS(simDesc, "SocialiteUnlockLevelThree");
    }

    void SocialiteUnlockLevelFour(SimDescription simDesc)
    {
      ShowUnlockTNS(simDesc, "SocialiteUnlockLevelFour");

      UnlockSocialGroupTrait(simDesc, kSuggestedTraits);
    }

    /// <summary>
    /// Tier 5 begins at skill level 10. ShowInfluenceDreamJobs returns at once when simDesc has no
    /// created sim.
    /// </summary>
    void SocialiteUnlockLevelFive(SimDescription simDesc)
    {
      ShowUnlockTNS(simDesc, "SocialiteUnlockLevelFive");

      InfluenceSkill.ShowInfluenceDreamJobs(simDesc.CreatedSim);
    }

    protected override void CheckForUnlocks()
    {
      ExecuteUnlockDelegates(mUnlockDelegates);
    }

    /// <summary>
    /// Repeat calls change nothing unless the level has reached a tier above the stored one.
    /// </summary>
    public void GrantUnlockObjects()
    {
      CheckForUnlocks();
    }
    #endregion

    #region Socialite statistic methods

    /// <summary>
    /// Counts instantiated relationships whose other sim has the socialite skill and a friendly or
    /// romantic LTR. It then adds relationships with MiniSims that are not instantiated, are alive
    /// or playable ghosts, carry the checked trait and are friends or romantic. The total is capped
    /// at 999.
    /// </summary>
    public uint SocialiteFriendCount()
    {
      IEnumerable<Relationship> enumRel = Relationship.Get(mSkillOwner);

      uint iFriendCount = 0;

      foreach (Relationship rel in enumRel)
      {
        SimDescription simDesc = rel.GetOtherSimDescription(mSkillOwner);

        if ((simDesc != null) &&
            (simDesc.SkillManager != null) &&
            (simDesc.SkillManager.HasElement(SkillNames.InfluenceSocialite)))
        {
          LTRData ltrData = LTRData.Get(rel.LTR.CurrentLTR);

          if (ltrData.IsFriendly || ltrData.IsRomantic)
            iFriendCount++;
        }
      }

      // get all uninstantiated MiniSims first generation friends

      MiniSimDescription miniSimDesc = MiniSimDescription.Find(mSkillOwner.SimDescriptionId);
      if (miniSimDesc != null)
      {
        foreach (MiniRelationship miniRel in miniSimDesc.MiniRelationships)
        {
          MiniSimDescription miniFriendDesc = MiniSimDescription.Find(miniRel.SimDescriptionId);

          if (miniFriendDesc != null && !miniFriendDesc.Instantiated)
          {
            // is this uninstantiated MiniSim alive or a playable ghost ?
            if ((miniFriendDesc.DeathStyle == SimDescription.DeathType.None) || (miniFriendDesc.IsPlayableGhost == true))
            {
              // does this uninstantiated MiniSim have the influence skill
              if (miniFriendDesc.HasTrait(16434198322647429984ul))
              {
                // is this a friendship or a romance
                if ((miniRel.AreFriends()) || (miniRel.AreRomantic()))
                {
                  iFriendCount++;
                }
              }
            }
          }
        }
      }

      // cap the count at 999
      if (iFriendCount > 999)
        iFriendCount = 999;

      return iFriendCount;
    }

    /// <summary>
    /// Saturates at 999, so the counter never wraps.
    /// </summary>
    public void AddPartiesThrown()
    {
      mNumberPartiesThrown++;

      if (mNumberPartiesThrown > 999)
        mNumberPartiesThrown = 999;
    }

    public uint PartiesThrown
    {
      get { return mNumberPartiesThrown; }
    }

    /// <summary>
    /// Adds an ID only if it is new and fewer than 999 IDs are stored, so KegStands never exceeds
    /// 999.
    /// </summary>
    public void AddKegsStands(ulong mSimID)
    {
      if ((mSimIDsKegStanders.IndexOf(mSimID) == -1) && (mSimIDsKegStanders.Count<999))
        mSimIDsKegStanders.Add(mSimID);
    }

    public int KegStands
    {
      get { return mSimIDsKegStanders.Count; }
    }

    /// <summary>
    /// Each wrapper formats its counter when Description is read, so values are never cached.
    /// </summary>
    private class NumberOfSocialiteFriends : ITrackedStat
    {
      private InfluenceSkillSocialite mSkill = null;

      public NumberOfSocialiteFriends(InfluenceSkillSocialite skill)
      {
        mSkill = skill;
      }

      string ITrackedStat.Description
      {
        get
        {
          return mSkill.SocialiteFriendCount().ToString();
        }
      }
    }

    private class NumberOfPartiesThrown : ITrackedStat
    {
      private InfluenceSkillSocialite mSkill = null;

      public NumberOfPartiesThrown(InfluenceSkillSocialite skill)
      {
        mSkill = skill;
      }

      string ITrackedStat.Description
      {
        get
        {
          return mSkill.PartiesThrown.ToString();
        }
      }
    }

    private class NumberOfKegStands : ITrackedStat
    {
      private InfluenceSkillSocialite mSkill = null;

      public NumberOfKegStands(InfluenceSkillSocialite skill)
      {
        mSkill = skill;
      }

      string ITrackedStat.Description
      {
        get
        {
          return mSkill.KegStands.ToString();
        }
      }
    }

    #endregion

    #region IO
    public override uint GetSkillHash()
    {
      return kHashInfluenceSkillSocialite;
    }

    public override bool ExportContent(IPropertyStreamWriter writer)
    {
      base.ExportContent(writer);
      writer.WriteUint32(kHashNumberPartiesThrown, mNumberPartiesThrown);
      // The keg-stander IDs are written under kHashSimIDsKissed, the key ImportContent reads them
      // back from.
      writer.WriteUint64(kHashSimIDsKissed, mSimIDsKegStanders.ToArray());

      return true;
    }

    public override bool ImportContent(IPropertyStreamReader reader)
    {
      base.ImportContent(reader);
      reader.ReadUint32(kHashNumberPartiesThrown, out mNumberPartiesThrown, 0);

      ulong[] rgSimDescID;
      reader.ReadUint64(kHashSimIDsKissed, out rgSimDescID);

      // A missing or empty array yields a new empty list, so the field is non-null after loading.
      if (rgSimDescID != null && rgSimDescID.Length > 0)
      {
        mSimIDsKegStanders = new List<ulong>(rgSimDescID);
      }
      else
      {
        mSimIDsKegStanders = new List<ulong>();
      }

      return true;
    }

    /// <summary>
    /// Copies the party count and takes the other instance's keg-stander list object itself, so
    /// both instances share one list afterward.
    /// </summary>
    public override void MergeTravelData(Skill skill)
    {
      base.MergeTravelData(skill);
      InfluenceSkillSocialite iSkill = skill as InfluenceSkillSocialite;
      mNumberPartiesThrown = iSkill.mNumberPartiesThrown;
      mSimIDsKegStanders = iSkill.mSimIDsKegStanders;
    }

    /// <summary>
    /// The clone gets a new empty keg-stander list in place of whatever the base Clone left there.
    /// </summary>
    public override Skill Clone(SimDescription owner)
    {
      InfluenceSkillSocialite clone = base.Clone(owner) as InfluenceSkillSocialite;
      clone.mSimIDsKegStanders = new List<ulong>();
      return clone;
    }
    #endregion
  }
}
