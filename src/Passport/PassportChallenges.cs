/*
 * Keeps the passport stamp challenges: definitions read once from the PassportChallenges game
 * data, and per-profile completion rows loaded from and written back to an XML save through
 * LoadSaveManager. Each definition yields two stamps, an inbound one keyed by the plain id and an
 * outbound one keyed by the id with its lowest bit set, and lookups into the definitions mask that
 * bit off again. MarkChallengeAsComplete is the write path: it raises a row's count, fires
 * MarkChallengeAsCompleteEvent, checks whether the career or venue group and then every stamp is
 * done, grants the matching reward table and saves. The singleton is built on first access, which
 * parses the definitions and loads the logged-in profile's rows; logout and online-message
 * notifications later clear or reload those rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Passport
{
    /// <summary>
    /// This class is the API to set the awarding of achievments based on the Passport
    ///  stamp challenges.  You can retrieve the challenges you completed on Gigs, on
    ///  each career, and unlocks a set of rewards based on your status of those 
    ///  challenges.
    /// </summary>
    public class PassportChallenges
    : ISocialFeaturesEventListener
    {
      #region Passport IDs
      /// <summary>
      /// All of the challenge IDs that are specified by Excel for the Passport. 
      /// </summary>
      public enum ChallengeIds : uint
      {
        /// <summary>
        /// Passed as the default when a GUID in the data does not parse. Every real id below is
        /// even, so the lowest bit is free for IS_OUTBOUND_CHALLENGE_FLAG: ParkSingerChallenge1
        /// 0xC662904 becomes 0xC662905 for its outbound stamp and masks back to 0xC662904.
        /// </summary>
        InvalidChallenge = 0x0,

        ParkSingerChallenge1 = 0xC662904,
        ParkSingerChallenge2 = 0xC662902,
        ParkSingerChallenge3 = 0xC662952,

        ParkMagicianChallenge1 = 0xC662906,
        ParkMagicianChallenge2 = 0xC662908,
        ParkMagicianChallenge3 = 0xC66290A,

        ParkPerformerChallenge1 = 0xC66290C,
        ParkPerformerChallenge2 = 0xC66290E,
        ParkPerformerChallenge3 = 0xC662910,

        BistroMagicianChallenge1 = 0xC662912,
        BistroMagicianChallenge2 = 0xC662914,
        BistroMagicianChallenge3 = 0xC662916,

        BistroPerformerChallenge1 = 0xC662954,
        BistroPerformerChallenge2 = 0xC662956,
        BistroPerformerChallenge3 = 0xC662958,

        BistroSingerChallenge1 = 0xC662918,
        BistroSingerChallenge2 = 0xC66291A,
        BistroSingerChallenge3 = 0xC66291C,

        HangoutSingerChallenge1 = 0xC662922,
        HangoutSingerChallenge2 = 0xC662924,
        HangoutSingerChallenge3 = 0xC66291E,

        HangoutMagicianChallenge1 = 0xC662926,
        HangoutMagicianChallenge2 = 0xC662928,
        HangoutMagicianChallenge3 = 0xC662920,

        HangoutPerformerChallenge1 = 0xC66292A,
        HangoutPerformerChallenge2 = 0xC66292C,
        HangoutPerformerChallenge3 = 0xC66295A,

        PrivateSingerChallenge1 = 0xC662932,
        PrivateSingerChallenge2 = 0xC662934,
        PrivateSingerChallenge3 = 0xC66292E,

        PrivateMagicianChallenge1 = 0xC662936,
        PrivateMagicianChallenge2 = 0xC662938,
        PrivateMagicianChallenge3 = 0xC662930,

        PrivatePerformerChallenge1 = 0xC66293A,
        PrivatePerformerChallenge2 = 0xC66293C,
        PrivatePerformerChallenge3 = 0xC66295C,

        BigShowSingerChallenge1 = 0xC662942,
        BigShowSingerChallenge2 = 0xC662944,
        BigShowSingerChallenge3 = 0xC66293E,

        BigShowMagicianChallenge1 = 0xC662946,
        BigShowMagicianChallenge2 = 0xC662948,
        BigShowMagicianChallenge3 = 0xC66294A,

        BigShowPerformerChallenge1 = 0xC66294C,
        BigShowPerformerChallenge2 = 0xC66294E,
        BigShowPerformerChallenge3 = 0xC662950,
      };
      #endregion

      /// <summary>
      /// Payload of MarkChallengeAsCompleteEvent: the object that raised it and a copy of the
      /// updated status row, since ChallengeStatus is a struct.
      /// </summary>
      public class ChallengeCompleteEventArgs : EventArgs
      {
        public PassportChallenges mChallenge;
        public PassportChallenges.ChallengeStatus mStatus;

        public ChallengeCompleteEventArgs(PassportChallenges challenge, PassportChallenges.ChallengeStatus s)
        {
          mChallenge = challenge;
          mStatus = s;
        }
      }

      public delegate void ChallengeCompleteHandler(object sender, ChallengeCompleteEventArgs eventArgs);
      /// <summary>
      /// Static, so subscribers attach without holding the instance; raised only through
      /// OnMarkChallengeAsComplete, with a null sender.
      /// </summary>
      public static event ChallengeCompleteHandler MarkChallengeAsCompleteEvent;

      /// <summary>
      /// Static rather than per instance, so the definition parse and first status load in
      /// Initialize run once per session even if Initialize is called again.
      /// </summary>
      private static bool mFirstTime = true;

      /// <summary>
      /// One row of the Challenges table. As a struct, every value read from mPassportChallenges is
      /// a copy, so changing challengeId on it, as the career queries do, leaves the stored
      /// definition alone, while the three ArrayList fields still refer to the same lists.
      /// </summary>
      public struct ChallengeEntry
      {
        public ChallengeIds challengeId;
        public OccupationNames requiredCareer;
        public int requiredCareerLevel;

        public JobId gigType;

        public string inboundStampImage;
        public string outboundStampImage;

        public ArrayList outboundRewards;
        public ArrayList inboundRewards;
        public ArrayList minorRewards;

        public string inboundDesc;
        public string outboundDesc;

        public int inboundPageIndex;
        public int outboundPageIndex;
      }

      /// <summary>
      /// Save-file row for one stamp. challengeId is the full key, with the outbound bit set for
      /// outbound stamps, and a timesCompleted of 0 means the stamp is not earned yet.
      /// </summary>
      public struct ChallengeStatus
      {
        public uint challengeId;
        public uint timesCompleted;
        public string lastFriendCompletedWith;
        public string lastSimCompletedWith;
      }

      /// <summary>
      /// Definitions keyed by the plain, even challenge id; filled by ParseChallengeData and not
      /// changed afterwards.
      /// </summary>
      private Dictionary<ChallengeIds, ChallengeEntry> mPassportChallenges;
      /// <summary>
      /// Status rows keyed by the full id, two per definition once CreateNewSave or a load has run;
      /// empty before a load and after logout.
      /// </summary>
      private Dictionary<uint, ChallengeStatus> mPassportChallengesStatus;

      /// <summary>
      /// Keys of objects and CAS parts granted by group rewards, written to the save as
      /// UnlockedObjectKey elements; null until a save is loaded or created.
      /// </summary>
      private List<ResourceKey> mUnlockedGameObjects;

      /// <summary>
      /// Low bit marking the outbound stamp of a challenge; definition ids never use it, so OR-ing
      /// it in and clearing it with &amp; ~flag round-trips an id.
      /// </summary>
      const uint IS_OUTBOUND_CHALLENGE_FLAG = 0x1;

      // We need to know the name of the user - mostly used to load data
      private string mCurrentUserName = "";

      // Rewards Constants
      const int kNumRewards = 4;

      /// <summary>
      /// Column names handed to RewardsManager.ParseRewards, one per reward column; each of the
      /// three arrays has kNumRewards entries.
      /// </summary>
      private static String[] OutBountRewardColumnNames = 
          {"OutboundReward1", "OutboundReward2", "OutboundReward3", "OutboundReward4"};
      private static String[] InBountRewardColumnNames = 
          {"InboundReward1", "InboundReward2", "InboundReward3", "InboundReward4"};
      private static String[] MinorRewardColumnNames = 
          {"MinorReward1", "MinorReward2", "MinorReward3", "MinorReward4"};
      /// <summary>
      /// Number of status rows with timesCompleted above zero, counting inbound and outbound rows
      /// separately; recounted on load and raised by MarkChallengeAsComplete on a first completion.
      /// </summary>
      private int mNumCompleteStamps;

      /// <summary>
      /// Created lazily by Instance and kept for the rest of the session.
      /// </summary>
      private static PassportChallenges sSingleton;

      #region Initialization
      /// <summary>
      /// Constructor
      /// </summary>
      private PassportChallenges()
      {
        // From here on the instance receives Notify calls for logout and online messages.
        SocialFeaturesEventSystem.Instance.RegisterListener(this);
        mPassportChallenges =
                new Dictionary<ChallengeIds, ChallengeEntry>();
        mPassportChallengesStatus =
                new Dictionary<uint, ChallengeStatus>();
        // Runs the one-time parse and load, so both dictionaries must already exist at this point.
        Initialize();
      }

      /// <summary>
      /// Returns the cached count rather than scanning, so it is only as current as the last load
      /// or MarkChallengeAsComplete.
      /// </summary>
      public int StampsComplete
      {
        get { return mNumCompleteStamps; }
      }

      /// <summary>
      /// Counts status rows, inbound and outbound together, so it is twice the number of
      /// definitions once a save exists and 0 before any load.
      /// </summary>
      public int TotalStamps
      {
        get { return mPassportChallengesStatus.Count; }
      }

      /// <summary>
      /// Returns the singleton object for the PassportChallenges.
      /// </summary>
      public static PassportChallenges Instance
      {
        // The first call constructs the object, which parses the data and loads status for the
        // logged-in profile; later calls return the same object.
        get
        {
          if (sSingleton == null)
            sSingleton = new PassportChallenges();
          return sSingleton;
        }
      }

      /// <summary>
      /// Definitions are parsed before status is loaded because CreateNewSave, reached from
      /// LoadChallengeStatus when no save exists, builds the status rows from the parsed
      /// definitions.
      /// </summary>
      public void Initialize()
      {
        // Only want to parse what was loaded once per session.
        if (mFirstTime == true)
        {
          // If the data cannot be read, no definitions are parsed but the status load still runs,
          // and a new save then holds no rows.
          XmlDbData accomplishmentData = XmlDbData.ReadData("PassportChallenges", true);
          if (accomplishmentData != null)
          {
            ParseChallengeData(accomplishmentData);
          }

          LoadChallengeStatus();

          // Cleared even when the load failed, for example with no user logged in; later loads
          // come from Notify or IsObjectUnlocked.
          mFirstTime = false;
        }
      }

      /// <summary>
      /// Turns each row of the Challenges table into a ChallengeEntry and stores it under its
      /// parsed id.
      /// </summary>
      private void ParseChallengeData(XmlDbData challengeData)
      {
        XmlDbTable challengeTable = null;
        challengeData.Tables.TryGetValue("Challenges", out challengeTable);

        ChallengeEntry entry;

        foreach (XmlDbRow row in challengeTable.Rows)
        {
          entry = new ChallengeEntry();
          string challengeId = row.GetString("GUID");
          // GUID, required career and gig type are text in the data and are converted to enums,
          // with InvalidChallenge, Undefined and Invalid passed as the defaults.
          ParserFunctions.TryParseEnum<ChallengeIds>(challengeId, out entry.challengeId, ChallengeIds.InvalidChallenge);
          string careerRequired = row.GetString("CareerRequired");
          ParserFunctions.TryParseEnum<OccupationNames>(careerRequired, out entry.requiredCareer, OccupationNames.Undefined);
          entry.requiredCareerLevel = row.GetInt("CareerLevel");
          string gigType = row.GetString("GigType");
          ParserFunctions.TryParseEnum<JobId>(gigType, out entry.gigType, JobId.Invalid);
          entry.inboundStampImage = row.GetString("InboundStampImage");
          entry.outboundStampImage = row.GetString("OutboundStampImage");

          // Each ParseRewards call reads the row's named reward columns, up to the given count.
          entry.outboundRewards = RewardsManager.ParseRewards(row, OutBountRewardColumnNames, kNumRewards);
          entry.inboundRewards = RewardsManager.ParseRewards(row, InBountRewardColumnNames, kNumRewards);

          // Uses the literal 4, the same value as kNumRewards and the length of
          // MinorRewardColumnNames.
          entry.minorRewards = RewardsManager.ParseRewards(row, MinorRewardColumnNames, 4);

          entry.inboundDesc = row.GetString("InboundStringKey");
          entry.outboundDesc = row.GetString("OutboundStringKey");

          // These indexes order the entries for the passport pages through the two comparers at
          // the end of the class.
          entry.inboundPageIndex = row.GetInt("InboundPageIndex");
          entry.outboundPageIndex = row.GetInt("OutboundPageIndex");

          // Add throws ArgumentException on a duplicate key, such as two rows whose GUIDs both
          // fall back to InvalidChallenge, and nothing here catches it.
          mPassportChallenges.Add(entry.challengeId, entry);
        }
      }

      /// <summary>
      /// Grants the reward table of a finished group. The first non-default argument picks the
      /// table: an occupation selects a career table, otherwise a venue selects a gig table, and
      /// with neither set the UberReward table applies.
      /// </summary>
      private void ParseRewardData(OccupationNames occupation, JobId venue)
      {
        XmlDbTable rewardTable = null;
        // The data file is read again on every grant rather than kept from Initialize.
        XmlDbData rewardData = XmlDbData.ReadData("PassportChallenges", true);

        if (rewardData == null)
          return;

        if (occupation != OccupationNames.Undefined)
        {
          switch (occupation)
          {
            case OccupationNames.MagicianCareer:
              rewardData.Tables.TryGetValue("MagicianReward", out rewardTable);
              break;
            case OccupationNames.SingerCareer:
              rewardData.Tables.TryGetValue("SingerReward", out rewardTable);
              break;
            case OccupationNames.PerformanceArtistCareer:
              rewardData.Tables.TryGetValue("PerformanceArtistReward", out rewardTable);
              break;
          }
        }
        else if (venue != JobId.Invalid)
        {
          switch (venue)
          { 
            case JobId.GigHangout:
              rewardData.Tables.TryGetValue("HangoutReward", out rewardTable);
              break; 
            case JobId.GigBistro: 
              rewardData.Tables.TryGetValue("BistroReward", out rewardTable);
              break; 
            case JobId.GigPark: 
              rewardData.Tables.TryGetValue("ParkReward", out rewardTable);
              break; 
            case JobId.GigPrivate: 
              rewardData.Tables.TryGetValue("PrivateReward", out rewardTable);
              break; 
            case JobId.GigBigShow: 
              rewardData.Tables.TryGetValue("BigShowReward", out rewardTable);
              break;
          }
        }
        else
        {
          rewardData.Tables.TryGetValue("UberReward", out rewardTable);
        }

        // Each Reward value is colon-separated: a kind token, a name and an optional product
        // version. "Object:name:version" splits into three tokens; with only two, the version
        // stays BaseGame.
        foreach (XmlDbRow row in rewardTable.Rows)
        {
          string rewardString = row.GetString("Reward");
          string[] itemTokens = rewardString.Split(new char[] { ':' });

          // Rewards go to the household of the currently selected sim.
          SimDescription sim = PlumbBob.SelectedActor.SimDescription;

          if (String.Compare(itemTokens[0], "Object") == 0)
          { // Game Object
            // method stays null until the object is placed in the family inventory, and the
            // finally block relies on that to destroy an object that was created but not handed
            // over, including when a call inside the try throws.
            GameObject obj = null;
            string method = null;
            ProductVersion pv = ProductVersion.BaseGame;
            try
            {
              if (itemTokens.Length > 2)
              {
                ParserFunctions.TryParseEnum<ProductVersion>(itemTokens[2], out pv, ProductVersion.BaseGame);
              }
              // A FailureObject result means the object could not be created; it is neither added
              // nor recorded.
              obj = GlobalFunctions.CreateObjectOutOfWorld(itemTokens[1], pv) as GameObject;
              if ((!(obj is FailureObject)) && (method == null))
              {
                if ((sim.Household != null) && (sim.Household.SharedFamilyInventory != null) &&
                    sim.Household.SharedFamilyInventory.Inventory.TryToAdd(obj))
                {
                  // Recording the product key lets IsObjectUnlocked answer for it and lets Save
                  // write it out.
                  mUnlockedGameObjects.Add(obj.Product.ProductResourceKey);
                    method = "ObjectRewardFamilyInventory";
                }
              }
            }
            finally
            {
              if ((method == null) && (obj != null))
              {
                obj.Destroy();
              }
            }
          }

          // CAS part rewards are not created as objects; only a key is built and recorded as
          // unlocked.
          if (String.Compare(itemTokens[0], "CAS") == 0)
          { // CAS Part
            ProductVersion pv = ProductVersion.BaseGame;

            if (itemTokens.Length > 2)
            {
              ParserFunctions.TryParseEnum<ProductVersion>(itemTokens[2], out pv, ProductVersion.BaseGame);
            }
            // Instance is the 64-bit hash of the part name, type is a fixed value and group comes
            // from the product version, so the same name and version always give the same key.
            ResourceKey rk = new ResourceKey(ResourceUtils.HashString64(itemTokens[1])
                                            , 0x034AEECB
                                            , ResourceUtils.ProductVersionToGroupId(pv));
            mUnlockedGameObjects.Add(rk);
          }
        }
      }

      /// <summary>
      /// Linear search over the recorded keys. If nothing has been loaded yet it tries a load first
      /// and returns false when that load reports failure or had no prior save.
      /// </summary>
      public bool IsObjectUnlocked(ResourceKey objectKey)
      {
        if (mUnlockedGameObjects == null)
        {
          if (!LoadChallengeStatus())
            return false;
        }
        foreach (ResourceKey key in mUnlockedGameObjects)
        {
          if (key == objectKey)
            return true;
        }
        return false;
      }

      /// <summary>
      /// Definitions for one gig venue with their plain ids, which address the inbound status rows,
      /// ordered by inboundPageIndex. JobId.Invalid returns the definitions that have no gig type.
      /// </summary>
      public List<ChallengeEntry> GetChallengesForVenue(JobId gigType)
      {
        List<ChallengeEntry> entries = new List<ChallengeEntry>();

        foreach (ChallengeIds entry in mPassportChallenges.Keys)
        {
          if (mPassportChallenges[entry].gigType == gigType)
          { 
            entries.Add(mPassportChallenges[entry]);
          }
        }

        entries.Sort(new InboundListComparer());
        return entries;
      }
      
      /// <summary>
      /// Career challenges a sim qualifies for: the same occupation and a required level at or
      /// below the sim's current level. The sim must have an occupation.
      /// </summary>
      public List<ChallengeEntry> GetChallengesForSim(Sim sim)
      {
        List<ChallengeEntry> entries = new List<ChallengeEntry>();

        foreach (ChallengeIds entry in mPassportChallenges.Keys)
        {
          if ((mPassportChallenges[entry].requiredCareerLevel <= sim.Occupation.CareerLevel) &&
              (mPassportChallenges[entry].requiredCareer == sim.Occupation.Guid))
          {
            ChallengeEntry cEntry = mPassportChallenges[entry];
            // The flag is set on the copy so the returned ids address the outbound status rows;
            // the stored definition keeps its plain id.
            cEntry.challengeId = cEntry.challengeId | (ChallengeIds)(IS_OUTBOUND_CHALLENGE_FLAG);
            entries.Add(cEntry);
          }
        }

        // Career lists are ordered by outboundPageIndex, venue lists by inboundPageIndex.
        entries.Sort(new OutboundListComparer());

        return entries;
      }

      /// <summary>
      /// Like GetChallengesForSim without the level check, so every stamp of a career is listed,
      /// flagged as outbound. MarkChallengeAsComplete and the page helpers judge a whole career
      /// through this list.
      /// </summary>
      public List<ChallengeEntry> GetChallengesForCareer(OccupationNames careerType)
      {
        List<ChallengeEntry> entries = new List<ChallengeEntry>();

        foreach (ChallengeIds entry in mPassportChallenges.Keys)
        {
          if (mPassportChallenges[entry].requiredCareer == careerType)
          {
            ChallengeEntry cEntry = mPassportChallenges[entry];
            cEntry.challengeId = cEntry.challengeId | (ChallengeIds)(IS_OUTBOUND_CHALLENGE_FLAG);
            entries.Add(cEntry);
          }
        }

        entries.Sort(new OutboundListComparer());
        return entries;
      }

      public OccupationNames GetCareerRequiredForChallenge(uint challengeID)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;
        // This getter and the ones after it take either form of id and mask the flag before
        // looking up the definition; an unknown id yields a neutral value such as Undefined, 0, an
        // empty string, null or Invalid.
        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          return mPassportChallenges[(ChallengeIds)localChallengeID].requiredCareer;
        }

        return OccupationNames.Undefined;
      }

      public int GetCareerLevelRequiredForChallenge(uint challengeID)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;
        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          return mPassportChallenges[(ChallengeIds)localChallengeID].requiredCareerLevel;
        }

        return 0;
      }

      /// <summary>
      /// The flag picks the inbound or outbound description and reward list; the localized string
      /// gets the money amount and the lifetime happiness amount as its two arguments, each 0 when
      /// the list has no such reward.
      /// </summary>
      public string GetChallengeTooltip(uint challengeID)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;

        ChallengeEntry challengeEntry = new ChallengeEntry();

        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          challengeEntry = mPassportChallenges[(ChallengeIds)localChallengeID];
        }
        else
        {
          return string.Empty;
        }

        // The description key from the data is appended to this table prefix to form the full
        // localization key.
        string descStr = "Gameplay/Excel/PassportChallenges/Challenges:";
        int awardedMoney = 0;
        int awardedFame = 0;

        // Check for outbound status
        if ((challengeID & IS_OUTBOUND_CHALLENGE_FLAG) == 0)
        {// Inbound Challenge
          descStr += challengeEntry.inboundDesc;

          // When a list holds several rewards of one type, the last one wins.
          foreach (RewardInfo reward in challengeEntry.inboundRewards)
          {
            if (reward.mType == RewardType.Money)
              awardedMoney = reward.mAmount;

            if (reward.mType == RewardType.LifetimeHappiness)
              awardedFame = reward.mAmount;
          }
        }
        else
        {// Outbound Challenge
          descStr += challengeEntry.outboundDesc;

          foreach (RewardInfo reward in challengeEntry.outboundRewards)
          {
            if (reward.mType == RewardType.Money)
              awardedMoney = reward.mAmount;

            if (reward.mType == RewardType.LifetimeHappiness)
              awardedFame = reward.mAmount;
          }
        }

        return Localization.LocalizeString(descStr, awardedMoney, awardedFame);
      }

      /// <summary>
      /// Two lines: the title of the required career level, then the venue caption. The result is
      /// empty when the career or its level has no static data.
      /// </summary>
      public string GetChallengeWizardTooltip(uint challengeID)
      {
        string result = "";

        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;

        ChallengeEntry challengeEntry = new ChallengeEntry();

        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          challengeEntry = mPassportChallenges[(ChallengeIds)localChallengeID];
        }
        else
        {
          return string.Empty;
        }

        OccupationLevelStaticData levelData = null;
        OccupationStaticData data = Occupation.GetOccupationStaticData(challengeEntry.requiredCareer);
        
        if (data != null)
          data.LevelStaticDataMap.TryGetValue(challengeEntry.requiredCareerLevel, out levelData);

        if (levelData != null)
        {
          // Expects level data for these careers to be active-career level data.
          ActiveCareerLevelStaticData aData = levelData as ActiveCareerLevelStaticData;

          result += Localization.LocalizeString(aData.LevelTitle);
          result += "\n";
          result += GetVenueString(challengeEntry.gigType);
        }
 
        return result;
      }

      /// <summary>
      /// A clear flag returns inboundStampImage and a set flag returns outboundStampImage; an
      /// unknown id returns the literal "Empty".
      /// </summary>
      public string GetChallengeStampImageName(uint challengeID)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;
        // Holds whether the outbound bit is set; when it is, the branch below returns the outbound
        // image.
        bool isInbound = ((challengeID & IS_OUTBOUND_CHALLENGE_FLAG) != 0x0);

        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          if (isInbound == false)
          {
            return mPassportChallenges[(ChallengeIds)localChallengeID].inboundStampImage;
          }
          else
          {
            return mPassportChallenges[(ChallengeIds)localChallengeID].outboundStampImage;
          }
        }

        return "Empty";
      }

      /// <summary>
      /// Caption for the five gig venues; any other value, including JobId.Invalid, gives an empty
      /// string.
      /// </summary>
      public string GetVenueString(JobId venue)
      {
        switch (venue)
        {
          case JobId.GigBigShow:
            return Localization.LocalizeString("Ui/Caption/Passport/Requirement:BigShowStage");
          case JobId.GigPrivate:
            return Localization.LocalizeString("Ui/Caption/Passport/Requirement:PrivateStage");
          case JobId.GigPark:
            return Localization.LocalizeString("Ui/Caption/Passport/Requirement:ParkStage");
          case JobId.GigBistro:
            return Localization.LocalizeString("Ui/Caption/Passport/Requirement:BistroStage");
          case JobId.GigHangout:
            return Localization.LocalizeString("Ui/Caption/Passport/Requirement:HangoutStage");
        }

        return "";
      }

      /// <summary>
      /// The side is chosen by getOutboundAwards, not by the bit in challengeID, so the id may be
      /// passed in either form. The stored list itself is returned; an unknown id gives null.
      /// </summary>
      public ArrayList GetRewardsForChallenge(uint challengeID, bool getOutboundAwards)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;

        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          if (getOutboundAwards == false)
          {
            return mPassportChallenges[(ChallengeIds)localChallengeID].inboundRewards;
          }
          else
          {
            return mPassportChallenges[(ChallengeIds)localChallengeID].outboundRewards;
          }
        }

        return null;
      }

      /// <summary>
      /// Minor rewards have no inbound or outbound split, so the flag only needs to be masked off.
      /// </summary>
      public ArrayList GetMinorRewardsForChallenge(uint challengeID)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;

        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          return mPassportChallenges[(ChallengeIds)localChallengeID].minorRewards;
        }

        return null;
      }

      /// <summary>
      /// Returns the venue of the definition, Invalid for an unknown id or a career challenge
      /// without a gig type.
      /// </summary>
      public JobId GetVenueForChallenge(uint challengeID)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;

        if (mPassportChallenges.ContainsKey((ChallengeIds)localChallengeID))
        {
          return mPassportChallenges[(ChallengeIds)localChallengeID].gigType;
        }

        return JobId.Invalid;
      }
      #endregion
      #region Functions

      /// <summary>
      /// Pure bit test; it does not check that the id exists.
      /// </summary>
      public bool IsOutboundChallenge(uint challengeID)
      {
        return (challengeID & IS_OUTBOUND_CHALLENGE_FLAG) == IS_OUTBOUND_CHALLENGE_FLAG;
      }

      /// <summary>
      /// The id is used unmasked, so the caller picks the stamp: the plain id for inbound, the
      /// flagged id for outbound. A missing row counts as not completed.
      /// </summary>
      public bool IsChallengeCompleted(uint challengeID)
      {
        return (mPassportChallengesStatus.ContainsKey(challengeID) &&
                    (mPassportChallengesStatus[challengeID].timesCompleted != 0x0));
      }

      /// <summary>
      /// isOutbound alone decides which stamp is marked, whatever bit challengeID already carries.
      /// </summary>
      public void MarkChallengeAsComplete(uint challengeID, string simWhoCompleted, string friendWhoCompleted, bool isOutbound)
      {
        // Lets mask off that last bit for the outbound/inbound info.
        uint localChallengeID;

        if (isOutbound == true)
        {
          // For example 0xC662904 with isOutbound true gives 0xC662905, and 0xC662905 with
          // isOutbound false gives 0xC662904.
          localChallengeID = challengeID | IS_OUTBOUND_CHALLENGE_FLAG;
        }
        else
        {
          localChallengeID = challengeID & ~IS_OUTBOUND_CHALLENGE_FLAG;
        }
        ChallengeStatus status;
        bool firstCompletion = false;

        // A status row exists only for ids that are known to the loaded or newly created save. For
        // an unknown id the count is not raised, no event fires and no group reward is given, but
        // the message below is still sent.
        if (mPassportChallengesStatus.TryGetValue(localChallengeID, out status))
        {
          // Only a first completion raises the stamp count and can trigger group rewards; repeats
          // just raise timesCompleted and update the names.
          if (status.timesCompleted == 0x0)
          {
            firstCompletion = true;
            mNumCompleteStamps++;
          }
          status.timesCompleted += 1;
          status.lastSimCompletedWith = simWhoCompleted;
          status.lastFriendCompletedWith = friendWhoCompleted;


          // Remove and Add for update
          mPassportChallengesStatus.Remove(localChallengeID);
          // status is a copy of the struct, so the changed value has to be written back into the
          // dictionary to take effect.
          mPassportChallengesStatus.Add(localChallengeID, status);

          // Listeners see the row after the update, for example timesCompleted 1 on a first
          // completion.
          OnMarkChallengeAsComplete(this, status);
        }

        // Send the "Notify" about the achievement status for the user to the 
        //  connected global network.
        ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.Passport_ChallengeComplete, localChallengeID);

        // Set only when a career or venue group has just been finished, which gates the check
        // across all stamps.
        bool checkRewards = false;

        #region Determine Entire Career Stamp completion
        // Determine if all the requisite Challenges for an occupation have been completed
        if (isOutbound)
        {
          // The career list carries flagged ids, so the check below looks at that career's
          // outbound rows.
          OccupationNames career = GetCareerRequiredForChallenge(localChallengeID);
            List<ChallengeEntry> entriesList = GetChallengesForCareer(career);

            // Group rewards are given only when this completion is the first for the challenge.
            if (firstCompletion && VerifyAllChallengesComplete(entriesList))
            {
                // An occupation argument makes ParseRewardData grant that career's reward table.
                ParseRewardData(career, JobId.Invalid);
                checkRewards = true;
            }
        }
        #endregion
        #region Determine Entire Venue Stamp completion
        else
        {
          // The venue list carries plain ids, so the check below looks at that venue's inbound
          // rows.
          JobId gigType = GetVenueForChallenge(localChallengeID);
            List<ChallengeEntry> entriesList = GetChallengesForVenue(gigType);

            if (firstCompletion && VerifyAllChallengesComplete(entriesList))
            {
                // Undefined occupation with a venue selects that venue's reward table.
                ParseRewardData(OccupationNames.Undefined, gigType);
                checkRewards = true;
            }
        }
        #endregion

        // Runs only right after a group was completed, so the last stamp overall first earns its
        // group reward and then the UberReward table.
        if (checkRewards && VerifyAllChallengesComplete())
        {
          // Award "Master of All"
            ParseRewardData(OccupationNames.Undefined, JobId.Invalid);
        }

        // Saved after every call, even when the id had no status row.
        Save();
      }
      
      /// <summary>
      /// Each entry's challengeId, in the form the list helpers return it, is used directly as the
      /// status key; a missing row counts as incomplete. An empty list gives true.
      /// </summary>
      private bool VerifyAllChallengesComplete(List<ChallengeEntry> challengeList)
      {
        foreach (ChallengeEntry challenge in challengeList)
        {
          if ((!mPassportChallengesStatus.ContainsKey((uint)challenge.challengeId)) ||
              (mPassportChallengesStatus[(uint)challenge.challengeId].timesCompleted == 0x0))
            return false;
        }
        return true;
      }

      /// <summary>
      /// True only when every status row has a count above zero; with no rows at all it also
      /// returns true.
      /// </summary>
      private bool VerifyAllChallengesComplete()
      {
        foreach (KeyValuePair<uint, ChallengeStatus> pair in mPassportChallengesStatus)
        {
          if ((pair.Value.timesCompleted == 0x0))
            return false;
        }
        return true;
      }

      /// <summary>
      /// Counts entries whose status row exists with a positive count, using the ids exactly as the
      /// list carries them.
      /// </summary>
      private int NumberOfChallengesComplete(List<ChallengeEntry> challengeList)
      {
        int completed = 0;
        foreach (ChallengeEntry challenge in challengeList)
        {
          if ((mPassportChallengesStatus.ContainsKey((uint)challenge.challengeId)) &&
              (mPassportChallengesStatus[(uint)challenge.challengeId].timesCompleted > 0x0))
            completed ++;
        }
        return completed;
      }

      /// <summary>
      /// Gives the same number as mNumCompleteStamps, but by scanning the rows.
      /// </summary>
      private int NumberOfChallengesComplete()
      {
        int completed = 0;
        foreach (KeyValuePair<uint, ChallengeStatus> pair in mPassportChallengesStatus)
        {
          if ((pair.Value.timesCompleted > 0x0))
            completed ++;
        }
        return completed;
      }


      #endregion

      #region Saving Functions
      /// <summary>
      /// Builds a blank save for the profile: two zeroed ChallengeStatus elements per definition,
      /// the matching rows in the dictionary and an empty unlocked list.
      /// </summary>
      public void CreateNewSave()
      {
        try
        {
          StringWriter stringWriter = new StringWriter();
          CustomXmlWriter xmlWriter = new CustomXmlWriter(stringWriter);
          xmlWriter.WriteStartDocument();
          xmlWriter.WriteStartElement("PassportChallengesSave");

          // The profile name is read from the account here, while PackageIsSaveFile stores the
          // file under mCurrentUserName.
          xmlWriter.WriteElementString("ProfileName", SocialFeatures.Profile.GetProfileName(SocialFeatures.Accounts.GetID()));

          foreach (ChallengeIds challenge in mPassportChallenges.Keys)
          {
            // Add the Innbound for the profile
            xmlWriter.WriteStartElement("ChallengeStatus");
            xmlWriter.WriteElementString("challengeId", ((uint)(challenge)).ToString());
            xmlWriter.WriteElementString("timesCompleted", "0");
            xmlWriter.WriteElementString("lastFriendCompletedWith", "");
            xmlWriter.WriteElementString("lastSimCompletedWith", "");
            xmlWriter.WriteEndElement();

            // Add the Outbound for the profile
            xmlWriter.WriteStartElement("ChallengeStatus");
            uint challengeID = (((uint)(challenge)) | IS_OUTBOUND_CHALLENGE_FLAG);
            xmlWriter.WriteElementString("challengeId", challengeID.ToString());
            xmlWriter.WriteElementString("timesCompleted", "0");
            xmlWriter.WriteElementString("lastFriendCompletedWith", "");
            xmlWriter.WriteElementString("lastSimCompletedWith", "");
            xmlWriter.WriteEndElement();

            // Also add a complete version in the inner class.
            ChallengeStatus newChallengeStatus = new ChallengeStatus();
            newChallengeStatus.challengeId = (uint)challenge;
            // Add requires these ids to be absent; a duplicate throws, the catch below ends the
            // method and nothing is saved.
            mPassportChallengesStatus.Add((uint)challenge, newChallengeStatus);

            ChallengeStatus newChallengeOutboundStatus = new ChallengeStatus();
            newChallengeOutboundStatus.challengeId = challengeID;
            mPassportChallengesStatus.Add(challengeID, newChallengeOutboundStatus);
          }

          xmlWriter.WriteEndElement();
          xmlWriter.WriteEndDocument();

          // Assigned only after the XML is complete, just before it is stored.
          mUnlockedGameObjects = new List<ResourceKey>();
          {
            string xmlFile = stringWriter.ToString();

            PackageIsSaveFile(xmlFile);
          }
        }
        catch (Exception e)
        {
          // Any failure while building or storing the save is swallowed, and the caller sees no
          // error.
          e.ToString(); // Here to avoid warning 168.
        }
      }

      /// <summary>
      /// Stores the XML through LoadSaveManager under mCurrentUserName, then reads the passport
      /// data back for that name.
      /// </summary>
      private void PackageIsSaveFile(string compiledXMLFile)
      {
        LoadSaveManager.SavePassportData(compiledXMLFile, mCurrentUserName);

        string retString = LoadSaveManager.LoadPassportData(mCurrentUserName);
      }

      public void Save()
      {
        // Logging out only clears the dictionary, so an empty set of rows is not written for the
        // current user name.
        if (mCurrentUserName == null || mPassportChallengesStatus == null || mPassportChallengesStatus.Count == 0)
          return;

        try
        {
          // Each row is written with its stored challengeId, which already carries the outbound
          // bit where needed, followed by one UnlockedObjectKey element per recorded key.
          StringWriter stringWriter = new StringWriter();
          CustomXmlWriter xmlWriter = new CustomXmlWriter(stringWriter);
          xmlWriter.WriteStartDocument();
          xmlWriter.WriteStartElement("PassportChallengesSave");

          // The user name loaded last, not a fresh profile lookup, goes into the file.
          xmlWriter.WriteElementString("ProfileName", mCurrentUserName);

          if (mPassportChallengesStatus != null)
          {
            foreach (KeyValuePair<uint, ChallengeStatus> challenge in mPassportChallengesStatus)
            {
              xmlWriter.WriteStartElement("ChallengeStatus");
              xmlWriter.WriteElementString("challengeId", (challenge.Value.challengeId).ToString());
              xmlWriter.WriteElementString("timesCompleted", (challenge.Value.timesCompleted).ToString());
              xmlWriter.WriteElementString("lastFriendCompletedWith", challenge.Value.lastFriendCompletedWith);
              xmlWriter.WriteElementString("lastSimCompletedWith", challenge.Value.lastSimCompletedWith);
              xmlWriter.WriteEndElement();
            }

            // Keys are written with ResourceKey.ToString and read back by ParseLoadedKeyXml with
            // ResourceKey.Parse.
            foreach (ResourceKey key in mUnlockedGameObjects)
            {
              xmlWriter.WriteStartElement("UnlockedObjectKey");
              xmlWriter.WriteElementString("key", key.ToString());
              xmlWriter.WriteEndElement();
            }
          }
          xmlWriter.WriteEndElement();
          xmlWriter.WriteEndDocument();

          {
            string xmlFile = stringWriter.ToString();

            PackageIsSaveFile(xmlFile);
          }
        }
        catch (Exception e)
        {
          // As in CreateNewSave, errors are dropped and the earlier save stays as it was.
          e.ToString(); // Here to avoid warning 168.
        }
      }

      /// <summary>
      /// Returns false for a logged-out user, for an unreadable save (no later save is written) or
      /// when no save existed yet, even though a new one has just been created. A null profile name
      /// leaves the data empty and returns true without loading anything.
      /// </summary>
      public bool LoadChallengeStatus()
      {
        // Don't attempt to load for people who aren't logged in.
        if (SocialFeatures.Accounts.IsLoggedIn() == false)
          return false;

        // Stays empty when the profile name is null, which makes the final comparison return true.
        string data = String.Empty;

        // Refreshed on every load, so a Save after a profile change writes under the new name.
        mCurrentUserName = SocialFeatures.Profile.GetProfileName(SocialFeatures.Accounts.GetID());
        if (mCurrentUserName != null)
        {
          data = LoadSaveManager.LoadPassportData(mCurrentUserName);

          XmlDocument newDoc = new XmlDocument();
          // With no resolver, LoadXml fetches no external DTDs or entities.
          newDoc.XmlResolver = null;
          
          // Sentinel from LoadSaveManager meaning no save exists for this name; a blank save is
          // created and the method returns false.
          if (data == "NotLoaded")
          {
            mNumCompleteStamps = 0;
            CreateNewSave();
          }
          else
          {
            try
            {
              newDoc.LoadXml(data);
            }
            catch (Exception e)
            {
              e.ToString(); // Here to avoid warning 168.
              // Clearing the name makes Save return at once, so data that could not be parsed is
              // not overwritten; the rows already in memory stay untouched.
              mCurrentUserName = null;
              return false;
            }

            XmlNodeList challengeCompleteList = newDoc.GetElementsByTagName("ChallengeStatus");
            XmlNodeList unlockedObjectKeyList = newDoc.GetElementsByTagName("UnlockedObjectKey");

            if (mPassportChallengesStatus == null)
              mPassportChallengesStatus = new Dictionary<uint, ChallengeStatus>();

            // Emptied before refilling so rows from an earlier profile do not linger.
            mPassportChallengesStatus.Clear();

            if (mUnlockedGameObjects == null)
              mUnlockedGameObjects = new List<ResourceKey>();

            mUnlockedGameObjects.Clear();
            mNumCompleteStamps = 0;
            foreach (XmlNode currentChallenge in challengeCompleteList)
            {
              ChallengeStatus status = ParseLoadedChallengeXml(currentChallenge);

              // Add throws on a duplicate challengeId in the file, and that is not caught here.
              mPassportChallengesStatus.Add(status.challengeId, status);

              // The stamp count is rebuilt from the loaded rows, inbound and outbound counted
              // separately.
              if (status.timesCompleted > 0x0)
                  mNumCompleteStamps ++;
            }

            foreach (XmlNode currentKey in unlockedObjectKeyList)
            {
              ResourceKey key = ParseLoadedKeyXml(currentKey);
              mUnlockedGameObjects.Add(key);
            }
          }
        }

        // True after a successful parse and when the profile name was null; false only for the
        // new-save case, since parse failures returned earlier.
        return (data != "NotLoaded");
      }

      /// <summary>
      /// Each of the four child elements must exist and both counts must parse as uint; a missing
      /// element makes the indexer return null and an unparseable count makes uint.Parse throw.
      /// </summary>
      public ChallengeStatus ParseLoadedChallengeXml(XmlNode currentChallenge)
      {
        ChallengeStatus status = new ChallengeStatus();
        status.challengeId = uint.Parse(currentChallenge["challengeId"].InnerText);
        status.timesCompleted = uint.Parse(currentChallenge["timesCompleted"].InnerText);
        status.lastFriendCompletedWith = currentChallenge["lastFriendCompletedWith"].InnerText;
        status.lastSimCompletedWith = currentChallenge["lastSimCompletedWith"].InnerText;

        return status;
      }

      /// <summary>
      /// The empty key created first is replaced by the parsed one.
      /// </summary>
      public ResourceKey ParseLoadedKeyXml(XmlNode currentKey)
      {
        ResourceKey key = new ResourceKey();
        string keyString = currentKey["key"].InnerText;
        key = ResourceKey.Parse(keyString);

        return key;
      }

      #endregion

      #region Debugging Functions

      /// <summary>
      /// Debug functionality for developers to complete all Challenges.  Used
      ///   to test the reward unlocking.
      /// </summary>
      public void DEBUG_CompleteMostChallenges()
      {
        // Does nothing when no status dictionary exists.
        if (mPassportChallengesStatus != null)
        {
          // Keys are copied first because changing a Dictionary while enumerating its Keys throws
          // InvalidOperationException.
          List<uint> keys = new List<uint>();
          foreach (uint key in mPassportChallengesStatus.Keys)
          {
            keys.Add(key);
          }

          ChallengeStatus status;
          foreach (uint key in keys)
          {
            mPassportChallengesStatus.TryGetValue(key, out status);

            // Every row, inbound and outbound, is marked as completed once.
            status.timesCompleted = 0x1; // Magic 1x Completed.
            status.lastSimCompletedWith = "DEBUG COMPLETED";
            status.lastFriendCompletedWith = "DEBUG COMPLETED";

            mPassportChallengesStatus.Remove(key);
            mPassportChallengesStatus.Add(key, status);
          }

          // Unset a few for InCompletion.
          uint unSetKey;

          // Eight rows are set back to zero: the inbound Magician Challenge1 stamp of each of the
          // five venue groups and the outbound Park Challenge1 stamps for singer, magician and
          // performer. If a key is missing, TryGetValue yields a default status and Add stores it
          // with challengeId 0.
          unSetKey = (uint)ChallengeIds.ParkMagicianChallenge1;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          unSetKey = (uint)ChallengeIds.HangoutMagicianChallenge1;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          unSetKey = (uint)ChallengeIds.BistroMagicianChallenge1;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          unSetKey = (uint)ChallengeIds.PrivateMagicianChallenge1;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          unSetKey = (uint)ChallengeIds.BigShowMagicianChallenge1;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          unSetKey = (uint)ChallengeIds.ParkSingerChallenge1 | IS_OUTBOUND_CHALLENGE_FLAG;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          unSetKey = (uint)ChallengeIds.ParkMagicianChallenge1 | IS_OUTBOUND_CHALLENGE_FLAG;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          unSetKey = (uint)ChallengeIds.ParkPerformerChallenge1 | IS_OUTBOUND_CHALLENGE_FLAG;
          mPassportChallengesStatus.TryGetValue(unSetKey, out status);
          status.timesCompleted = 0x0;
          mPassportChallengesStatus.Remove(unSetKey);
          mPassportChallengesStatus.Add(unSetKey, status);

          // mNumCompleteStamps is not updated here, so StampsComplete reflects these edits only
          // after the next load.
          Save();
        }
      }

      #endregion

      #region UI Utility Functions
      /// <summary>
      /// Returns an image name of the form Unlockables_Page_Unlocked or Unlockables_Page_Locked;
      /// "Park" with every Park stamp complete gives "Unlockables_Park_Unlocked".
      /// </summary>
      public string GetPageRewardImage(string page)
      {
        List<ChallengeEntry> entries;
        string statket = "Unlockables_";
        switch (page)
        {
          case "Singer":
            statket += "Singer";
            entries = GetChallengesForCareer(OccupationNames.SingerCareer);
            break;

          case "Performer":
            statket += "Performer";
            entries = GetChallengesForCareer(OccupationNames.PerformanceArtistCareer);
            break;

          case "Magician":
            statket += "Magician";
            entries = GetChallengesForCareer(OccupationNames.MagicianCareer);
            break;

          case "Park":
            statket += "Park";
            entries = GetChallengesForVenue(JobId.GigPark);
            break;
          case "Bistro":
            statket += "Bistro";
            entries = GetChallengesForVenue(JobId.GigBistro);
            break;
          case "Hangout":
            statket += "Hangout";
            entries = GetChallengesForVenue(JobId.GigHangout);
            break;
          case "Private":
            statket += "Private";
            entries = GetChallengesForVenue(JobId.GigPrivate);
            break;
          case "BigShow":
            statket += "BigShow";
            entries = GetChallengesForVenue(JobId.GigBigShow);
            break;

          // Any unknown page name is handled like Uber, with an empty list.
          default:
          case "Uber":
            statket += "Uber";
            entries = new List<ChallengeEntry>();
            break;
        }

        // An empty list, in the Uber case or for a page with no definitions, is judged by every
        // status row instead.
        if (entries.Count == 0)
        {
          if (VerifyAllChallengesComplete())
          {
            statket += "_Unlocked";
          }
          else
          {
            statket += "_Locked";
          }
        }
        else
        {
          if (VerifyAllChallengesComplete(entries))
          {
            statket += "_Unlocked";
          }
          else
          {
            statket += "_Locked";
          }
        }

        return statket;
      }

      /// <summary>
      /// Career pages count their outbound stamps and venue pages their inbound ones; totalStamps
      /// is the number of definitions on the page.
      /// </summary>
      public void GetPageProgression(string page, out int numComplete, out int totalStamps)
      {
        List<ChallengeEntry> entries;
        switch (page)
        {
          case "Singer":
            entries = GetChallengesForCareer(OccupationNames.SingerCareer);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;

          case "Performer":
            entries = GetChallengesForCareer(OccupationNames.PerformanceArtistCareer);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;

          case "Magician":
            entries = GetChallengesForCareer(OccupationNames.MagicianCareer);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;

          case "Park":
            entries = GetChallengesForVenue(JobId.GigPark);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;
          case "Bistro":
            entries = GetChallengesForVenue(JobId.GigBistro);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;
          case "Hangout":
            entries = GetChallengesForVenue(JobId.GigHangout);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;
          case "Private":
            entries = GetChallengesForVenue(JobId.GigPrivate);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;
          case "BigShow":
            entries = GetChallengesForVenue(JobId.GigBigShow);
            numComplete = NumberOfChallengesComplete(entries);
            totalStamps = entries.Count;
            return;
        }

        // Any other page reports all completed rows against a fixed total of 90, not TotalStamps.
        numComplete = NumberOfChallengesComplete();
        totalStamps = 90;
      }
      #endregion


      #region - sorting classes
      /// <summary>
      /// Orders by ascending inboundPageIndex; List.Sort is not stable, so entries with equal
      /// indexes come out in no fixed order.
      /// </summary>
      class InboundListComparer : IComparer<ChallengeEntry>
      {
        public InboundListComparer()
        {
        }

        public int Compare(ChallengeEntry x, ChallengeEntry y)
        {
          return x.inboundPageIndex - y.inboundPageIndex;
        }
      }

      /// <summary>
      /// Orders career lists by ascending outboundPageIndex, with the same tie behaviour as the
      /// inbound comparer.
      /// </summary>
      class OutboundListComparer : IComparer<ChallengeEntry>
      {
        public OutboundListComparer()
        {
        }

        public int Compare(ChallengeEntry x, ChallengeEntry y)
        {
          return x.outboundPageIndex - y.outboundPageIndex;
        }
      }
      #endregion

      #region - oldstyle ISocialFeaturesEventListener

      /// <summary>
      /// The raw function id is mapped onto CR_FUNC_ID; events other than the two below are
      /// ignored.
      /// </summary>
      public void Notify(uint functionID, uint result, long param)
      {
        CR_FUNC_ID eventID = (CR_FUNC_ID)(int)functionID;
        switch (eventID)
        {
          case CR_FUNC_ID.CR_FUNC_ID_ONLINE_MSG_RECEIVED:
            // Replaces the in-memory rows with whatever the save now holds.
            LoadChallengeStatus();
            break;

          case CR_FUNC_ID.CR_FUNC_ID_LOGOUT:
            if (mPassportChallengesStatus != null)
            {
              // Only status rows are cleared; mCurrentUserName and the unlocked keys stay.
              mPassportChallengesStatus.Clear();
            }
            break;
        }
      }

      /// <summary>
      /// Raises the event only when there is a subscriber, always passing null as the sender.
      /// </summary>
      public static void OnMarkChallengeAsComplete(PassportChallenges challenge, PassportChallenges.ChallengeStatus status)
      {
        if (MarkChallengeAsCompleteEvent != null)
        {
          MarkChallengeAsCompleteEvent(null, new PassportChallenges.ChallengeCompleteEventArgs(challenge, status));
        }
      }
      #endregion
  }
}
