/*
 * Parses reward descriptions written as comma-separated strings, such as "Money, 250", into
 * RewardInfo objects, grants them to a Sim, and builds localized text listing what was granted.
 * TryParseReward dispatches on the first field's RewardType to a per-type parser that fills
 * mAmount, mGuid and mData; GiveRewards reads those fields back to apply each reward, while
 * RewardTextOnly only previews the text. OnStartup runs ClearParseData and then the table parse,
 * which fills the static dream map and has each occupation row register listeners that count
 * events and later deliver its reward. Win-chance and occult helpers scan the same lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Text;
using System.Text.RegularExpressions;
using Sims3.SimIFace;

using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.HobbiesSkills.Inventing;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.TuningValues;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Rewards
{
    /// <summary>
    /// Every member of the outer class is static, including the parsed dream map and the used-guid
    /// list, so there is a single reward registry for the process. The nested types are the
    /// per-reward data objects that the parsers build and that the granting code reads back.
    /// </summary>
    public class RewardsManager
    {
        /// <summary>
        /// Prefix of the string table used by the TraitChip branch of GiveRewards. LocalizeString
        /// below writes the same prefix out literally rather than reading this constant, so
        /// renaming the table means changing both places.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Rewards/RewardsManager";

        /// <summary>
        /// Localizes the string in this class.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            // The name goes after a colon, so LocalizeString("Money", 50) looks up
            // "Gameplay/Rewards/RewardsManager:Money" and passes 50 as the first format argument.
            // Every reward line built by GiveRewards and RewardTextOnly goes through here.
            return Localization.LocalizeString("Gameplay/Rewards/RewardsManager:" + name, parameters);
        }

        /// <summary>
        /// The five ancient coin sizes are chosen by the RewardAmount word in ParseAncientCoinInfo,
        /// so "AncientCoin, Medium" becomes mAmount 10 with these defaults. The number is copied
        /// into the RewardInfo at parse time, so a later change to these fields does not alter
        /// rewards that were already parsed.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Number of ancient coins.  Description:  Smallest reward in the form of ancient coins.")]
        public static readonly int kAncientCoinRewardSmallest = 1;

        [Tunable]
        [TunableComment("Range:  Number of ancient coins.  Description:  Small reward in the form of ancient coins.")]
        public static readonly int kAncientCoinRewardSmall = 5;

        [Tunable]
        [TunableComment("Range:  Number of ancient coins.  Description:  Medium reward in the form of ancient coins.")]
        public static readonly int kAncientCoinRewardMedium = 10;

        [Tunable]
        [TunableComment("Range:  Number of ancient coins.  Description:  Large reward in the form of ancient coins.")]
        public static readonly int kAncientCoinRewardLarge = 20;

        /// <summary>
        /// The largest coin size, picked by the word Largest. Any word that does not parse as a
        /// RewardAmount falls to None and gives 0 coins instead of a parse failure.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Number of ancient coins.  Description:  Largest reward in the form of ancient coins.")]
        public static readonly int kAncientCoinRewardLargest = 50;

        /// <summary>
        /// The visa point sizes use the same word-to-number scheme in ParseVisaPointsInfo, so
        /// "VisaPoints, Large" yields 20. An unrecognized word yields 0, and the reward is still
        /// returned as valid.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Smallest reward in the form of visa points.")]
        public static readonly int kVisaPointsRewardSmallest = 1;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Small reward in the form of visa points.")]
        public static readonly int kVisaPointsRewardSmall = 5;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Medium reward in the form of visa points.")]
        public static readonly int kVisaPointsRewardMedium = 10;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Large reward in the form of visa points.")]
        public static readonly int kVisaPointsRewardLarge = 20;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Largest reward in the form of visa points.")]
        public static readonly int kVisaPointsRewardLargest = 50;

        /// <summary>
        /// Applied when the target world's visa is already at its maximum level, and GiveRewards
        /// then pays coins instead of points. It computes (int)(amount * this), which truncates
        /// toward zero: with 1.0 a Large visa reward of 20 becomes 20 coins, and with 0.75 it would
        /// become 15.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Number of ancient coins per visa point.  Description:  Used when visa points are maxed out and we give ancient coins instead.  Multiplier.")]
        public static readonly float kAncientCoinsPerVisaPoint = 1.0f;

        /// <summary>
        /// Scrap sizes are mapped by ParseScrapInfo in the same way. Unlike the coin and visa sizes
        /// these fields are not readonly, so code can reassign them at run time, but that only
        /// affects rewards parsed afterwards.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Smallest reward in the form of scrap.")]
        public static int kScrapRewardSmallest = 1;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Small reward in the form of scrap.")]
        public static int kScrapRewardSmall = 5;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Medium reward in the form of scrap.")]
        public static int kScrapRewardMedium = 10;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Large reward in the form of scrap.")]
        public static int kScrapRewardLarge = 20;

        [Tunable]
        [TunableComment("Range:  Number of visa points.  Description:  Largest reward in the form of scrap.")]
        public static int kScrapRewardLargest = 50;

        /// <summary>
        /// SnapToDaytime compares the current game-clock hour with the window from this value to
        /// kOccupationRewardTimeEnd when it schedules a ceremony. With 8 and 14, a ceremony
        /// scheduled at 06:00 is pushed two hours later, and one scheduled at 20:00 is pulled six
        /// hours earlier.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Hour.  Description:  Earliest time occupation rewards will be announced.")]
        public static float kOccupationRewardTimeStart = 8.0f;

        /// <summary>
        /// The two window tests in SnapToDaytime run independently. If this value were set below
        /// the start hour, an hour lying between the two would be both pushed forward and pulled
        /// back, so the window only behaves as a window while end is at least start.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Hour.  Description:  Latest time occupation rewards will be announced.")]
        public static float kOccupationRewardTimeEnd = 14.0f;

        /// <summary>
        /// Resolved once, when the class is initialized, from an assembly-qualified name.
        /// Type.GetType returns null when the type or assembly cannot be found, and in that case
        /// ParseMoneyRewardInfo leaves "Money, Variable, Name" rewards with no delegate.
        /// </summary>
        private static System.Type sOpportunitiesVariableRewardsClassType = System.Type.GetType(
            "Sims3.Gameplay.Opportunities.OpportunitiesVariableRewardFunctions,Sims3GameplayObjects");

        /// <summary>
        /// Maps each dream to the reward rows attached to it; several rows may share one dream, and
        /// all of them fire. ClearParseData creates the dictionary and DreamRewardInfo.Parse fills
        /// it, so parsing must come after ClearParseData or Parse would find no dictionary.
        /// </summary>
        static Dictionary<DreamNames, List<DreamRewardInfo>> sDreamRewards;

        /// <summary>
        /// Persistable base for rows of the Rewards database that carry up to two reward strings,
        /// in the columns Reward0 and Reward1. ParseAutoRewardsTable creates one subclass instance
        /// per row through new() and calls Parse on it, and the subclass decides how a parsed row
        /// hooks into the game.
        /// </summary>
        [PersistableAttribute]
        public abstract class AutoRewardInfoBase
        {
            /// <summary>
            /// Parsed from the Reward0 column. A row is only usable when this is set, while
            /// mRewardInfo1 may stay null.
            /// </summary>
            public RewardInfo mRewardInfo0;
            public RewardInfo mRewardInfo1;

            public virtual bool Parse(XmlDbRow row)
            {
                // Both columns are parsed even when the first one fails, and TryParseReward's bool
                // result is ignored. Success is judged only by whether an object came back for
                // Reward0: an entry the default branch rejected for its field count still yields
                // an object and the row counts as parsed, while a celebrity reward when
                // GameUtils.IsInstalled(ProductVersion.EP3) is false yields null and the row is
                // refused.
                RewardsManager.TryParseReward(row["Reward0"], out mRewardInfo0);
                RewardsManager.TryParseReward(row["Reward1"], out mRewardInfo1);

                return mRewardInfo0 != null;
            }

            /// <summary>
            /// Builds a new ArrayList on each call, in Reward0 then Reward1 order, skipping the
            /// null slots, so the list holds zero to two entries. That list is the form GiveRewards
            /// accepts.
            /// </summary>
            protected ArrayList GetRewardInfoArrayList()
            {
                ArrayList rewards = new ArrayList();
                if (mRewardInfo0 != null) rewards.Add(mRewardInfo0);
                if (mRewardInfo1 != null) rewards.Add(mRewardInfo1);
                return rewards;
            }
        }

        /// <summary>
        /// Reward granted when a particular dream's conditions are satisfied. Instances are
        /// reachable only through sDreamRewards, where ProcessDreamConditionsSatisfiedEvent finds
        /// them by dream name.
        /// </summary>
        public class DreamRewardInfo : AutoRewardInfoBase
        {
            /// <summary>
            /// Notification shown after the grant. TryGetEnum leaves it at TNSNames.Invalid when
            /// the NotificationId column is missing or unreadable.
            /// </summary>
            public TNSNames mNotificationId;

            /// <summary>
            /// Registration is a side effect of a successful parse: the row adds itself to
            /// sDreamRewards, and ParseAutoRewardsTable keeps no other reference to it. A row whose
            /// Reward0 fails returns before this point and is therefore never reachable.
            /// </summary>
            public override bool Parse(XmlDbRow row)
            {
                if (!base.Parse(row))
                {
                    return false;
                }

                // A missing or unknown DreamName column gives DreamNames.none, and the row is
                // filed under that key like any other.
                DreamNames dreamName = row.GetEnum("DreamName", DreamNames.none);

                List<DreamRewardInfo> dreamInfoList;

                // The list for a dream is created the first time one of its rows appears. Later
                // rows for the same dream append to it, in table order.
                if (!sDreamRewards.TryGetValue(dreamName, out dreamInfoList))
                {
                    dreamInfoList = new List<DreamRewardInfo>();
                    sDreamRewards[dreamName] = dreamInfoList;
                }

                dreamInfoList.Add(this);

                // Read after registration, so a bad notification id never stops the reward from
                // being granted.
                row.TryGetEnum("NotificationId", out this.mNotificationId, TNSNames.Invalid);

                return true;
            }

            /// <summary>
            /// Called once per matching dream event. The rewards are granted first, and their text
            /// lines are then passed to the notification as its only parameter.
            /// </summary>
            public void ProcessEvent(DreamEvent dreamEvent)
            {
                ArrayList rewards = GetRewardInfoArrayList();

                // The text starts as an empty string, not null, because GiveRewards only appends
                // reward lines when the text is non-null. LocalizedRewardPrefix adds no newline
                // before the first line of an empty string.
                string rewardsText = "";
                Sim actor = (dreamEvent.Actor as Sim);
                RewardsManager.GiveRewards(rewards, actor, null, null, null, Origin.None, ref rewardsText);

                // Runs after GiveRewards, so rewardsText already holds one bullet line for each
                // reward that produced text.
                actor.ShowTNSIfSelectable(mNotificationId, actor, null, new object[] { rewardsText });
            }
        }

        /// <summary>
        /// Career reward unlocked once a sim in the named occupation, at or above mMinLevel, has
        /// had mCount qualifying events. Parse registers listeners, and Count keeps the tally in
        /// the sim's CareerManager under mGuid. Deliver announces the reward, either as a City Hall
        /// pickup or as a ceremony alarm. The actual grant happens in CallbackOnCompletion, when a
        /// kSimAcceptedReward event arrives carrying the same guid.
        /// </summary>
        public class OccupationRewardInfo : AutoRewardInfoBase
        {
            /// <summary>
            /// Chooses the path Deliver takes. Parse rejects Undefined, so a registered row is
            /// always PickUp or Ceremony.
            /// </summary>
            public enum DeliveryMethod
            {
                Undefined,
                PickUp,
                Ceremony,
            }

            /// <summary>
            /// Says what the Key column holds. Event, Job and Opportunity rows list enum values of
            /// that kind, while an AnyJob row needs no keys and counts any completed job except
            /// GetRewardFromRabbitHole. Parse rejects Undefined.
            /// </summary>
            public enum KeyKind
            {
                Undefined,
                Event,
                Job,
                AnyJob,
                Opportunity,
            }

            /// <summary>
            /// Nonzero and unique within one parse pass, which Parse enforces through sUsedIds. It
            /// keys the per-sim tally in CareerManager, and it is handed to City Hall for the
            /// pickup or the celebration, so the later kSimAcceptedReward event can be matched back
            /// to this row.
            /// </summary>
            public uint mGuid;
            public OccupationNames mOccupation;
            /// <summary>
            /// Occupation.Level must be at least this value for any event to count, and for the
            /// accepted-reward event to grant.
            /// </summary>
            public uint mMinLevel;
            public KeyKind mKeyKind;
            /// <summary>
            /// Each key enum is stored as ulong, so one list serves all three key kinds.
            /// ProcessEvent converts the incoming id the same way before calling Contains.
            /// </summary>
            List<ulong> mKeys;
            /// <summary>
            /// The exact tally at which Count calls Deliver. The test is ==, so delivery happens
            /// once, when the tally reaches this value, and later increments past it do not deliver
            /// again.
            /// </summary>
            public int mCount;
            /// <summary>
            /// Keys into the OccupationRewards string table. The award name is inserted into both
            /// the notify message and the award message by LocalizeDreamRewardString.
            /// </summary>
            public string mAwardNameKey;
            public string mNotifyMessageKey;
            public string mAwardMessageKey;
            public DeliveryMethod mDeliveryMethod;

            /// <summary>
            /// Guids accepted so far in the current parse pass. It is static and survives between
            /// passes, so ClearParseData must empty it before reparsing, or every row would be
            /// rejected as a duplicate of itself.
            /// </summary>
            static List<uint> sUsedIds = new List<uint>();

            /// <summary>
            /// Looks up the award name first, then formats the given key with a gendered lookup and
            /// the parameters {actor, awardName, career name, mCount}. It reads
            /// actor.Occupation.CareerName, so the actor must have an occupation; Deliver checks
            /// this before calling.
            /// </summary>
            string LocalizeDreamRewardString(string key, Sim actor)
            {
                string awardName = Localization.LocalizeString("Gameplay/Excel/Rewards/OccupationRewards:" + mAwardNameKey);
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Rewards/OccupationRewards:" + key,
                    new object[] { actor, awardName, actor.Occupation.CareerName, mCount });
            }

            public static void ClearParseData()
            {
                sUsedIds.Clear();
            }

            /// <summary>
            /// The checks run in order: reward columns, then fields, then validation. The guid is
            /// recorded and listeners are added only after every check passes, so a rejected row
            /// never listens to events and never reserves its guid.
            /// </summary>
            public override bool Parse(XmlDbRow row)
            {
                if (!base.Parse(row))
                {
                    return false;
                }

                // The parsed hex value is narrowed to int and then reinterpreted as uint, so only
                // its low 32 bits survive. A value such as 0x80000001 becomes the uint 2147483649
                // rather than a negative number.
                mGuid = (uint)(int)row.GetHex("GUID");
                mOccupation = row.GetEnum("Occupation", OccupationNames.Undefined);
                mMinLevel = row.GetUInt("MinLevel");
                mKeyKind = row.GetEnum("Type", KeyKind.Undefined);
                mKeys = new List<ulong>();
                List<EventTypeId> events;
                // The Key column is parsed as a comma list of the enum that matches mKeyKind, and
                // at most one of the three blocks below can run. When the list does not parse,
                // mKeys stays empty, and the row is rejected further down unless its kind is
                // AnyJob.
                if ((mKeyKind == KeyKind.Event) && ParserFunctions.TryParseCommaSeparatedList(row.GetString("Key"),
                    out events, EventTypeId.kEventNone))
                {
                    foreach (EventTypeId eventId in events)
                    {
                        mKeys.Add((ulong)eventId);
                    }
                }

                List<JobId> jobs;
                if ((mKeyKind == KeyKind.Job) && ParserFunctions.TryParseCommaSeparatedList(row.GetString("Key"),
                    out jobs, JobId.Invalid))
                {
                    foreach (JobId jobId in jobs)
                    {
                        mKeys.Add((ulong)jobId);
                    }
                }

                List<OpportunityNames> opportunities;
                if ((mKeyKind == KeyKind.Opportunity) && ParserFunctions.TryParseCommaSeparatedList(row.GetString("Key"),
                    out opportunities, OpportunityNames.Undefined))
                {
                    foreach (OpportunityNames opportunity in opportunities)
                    {
                        mKeys.Add((ulong)opportunity);
                    }
                }

                // Each of these columns is read unconditionally. A missing localization key only
                // shows up later, as a failed lookup when the reward is announced.
                mCount = row.GetInt("Count");
                mAwardNameKey = row.GetString("NameKey");
                mNotifyMessageKey = row.GetString("NotifyMessageKey");
                mAwardMessageKey = row.GetString("AwardNameMessageKey");
                mDeliveryMethod = row.GetEnum("DeliveryMethod", DeliveryMethod.Undefined);

                // An unknown delivery method or key kind means no listener could ever act on the
                // row, so it is dropped here.
                if ((mDeliveryMethod == DeliveryMethod.Undefined) || (mKeyKind == KeyKind.Undefined))
                {
                    return false;
                }

                // Zero is refused as a guid. Among duplicates, the first row that passes all
                // checks wins and later rows with the same guid are dropped.
                if ((mGuid == 0) || sUsedIds.Contains(mGuid))
                {
                    return false;
                }

                // AnyJob rows need no keys. Every other kind needs at least one key that parsed,
                // since ProcessEvent matches events against mKeys.
                if ((mKeys.Count == 0) && (mKeyKind != KeyKind.AnyJob))
                {
                    return false;
                }

                // Recorded only once every check has passed, so a row rejected above leaves its
                // guid free for a later row.
                sUsedIds.Add(mGuid);

                AddEventListeners();

                return true;
            }

            /// <summary>
            /// Each key kind subscribes to the event that its branch in ProcessEvent inspects, and
            /// every row also subscribes to kSimAcceptedReward to catch its own acceptance. So
            /// every accepted-reward event reaches all registered rows, and each row filters by
            /// guid. ProcessEvent returns Keep on every path, so these listeners stay for the rest
            /// of the session.
            /// </summary>
            void AddEventListeners()
            {
                if (mKeyKind == KeyKind.Event)
                {
                    // Event rows listen to each listed event id separately, so a row with three
                    // ids holds three subscriptions.
                    foreach (ulong key in mKeys)
                    {
                        EventTracker.AddListener((EventTypeId)key, ProcessEvent);
                    }
                }

                // Opportunity and job rows listen to a single completion event and then filter by
                // key inside ProcessEvent.
                if (mKeyKind == KeyKind.Opportunity)
                {
                    EventTracker.AddListener(EventTypeId.kOpportunityCompleted, ProcessEvent);
                }

                if ((mKeyKind == KeyKind.Job) || (mKeyKind == KeyKind.AnyJob))
                {
                    EventTracker.AddListener(EventTypeId.kOccupationJobCompleted, ProcessEvent);
                }

                EventTracker.AddListener(EventTypeId.kSimAcceptedReward, ProcessEvent);
            }

            /// <summary>
            /// Shared entry point for every subscription this row makes. Events whose actor has no
            /// occupation, the wrong occupation, or too low a level are ignored before any
            /// kind-specific test, and that includes the accepted-reward event.
            /// </summary>
            ListenerAction ProcessEvent(Event e)
            {
                if ((e.Actor == null) || (e.Actor.CareerManager == null) || (e.Actor.CareerManager.Occupation == null))
                {
                    return ListenerAction.Keep;
                }

                // Occupation.Guid is compared directly with the row's OccupationNames value, so
                // the row only reacts to sims currently in that occupation.
                if (e.Actor.CareerManager.Occupation.Guid != mOccupation)
                {
                    return ListenerAction.Keep;
                }

                // Level is widened to long for the comparison. With mMinLevel 3, a level-2 sim is
                // ignored and a level-3 sim counts.
                if (e.Actor.CareerManager.Occupation.Level < (long)mMinLevel)
                {
                    return ListenerAction.Keep;
                }

                // Any completed job counts except GetRewardFromRabbitHole, so the job of
                // collecting a reward does not itself advance a reward tally.
                if ((mKeyKind == KeyKind.AnyJob) && (e.Id == EventTypeId.kOccupationJobCompleted))
                {
                    OccupationJobEvent jobEvent = e as OccupationJobEvent;
                    if ((jobEvent != null) && (jobEvent.Job.Id != JobId.GetRewardFromRabbitHole))
                    {
                        Count(e.Actor as Sim);
                    }
                }

                if ((mKeyKind == KeyKind.Job) && (e.Id == EventTypeId.kOccupationJobCompleted))
                {
                    OccupationJobEvent jobEvent = e as OccupationJobEvent;
                    // The job id is cast to uint and widened to ulong for the lookup, matching the
                    // ulong values Parse stored.
                    if ((jobEvent != null) && (mKeys.Contains((uint)jobEvent.Job.Id)))
                    {
                        Count(e.Actor as Sim);
                    }
                }

                // For Event rows the event id itself is the key, so any listed id that fires
                // advances the tally by one.
                if ((mKeyKind == KeyKind.Event) && (mKeys.Contains((ulong)e.Id)))
                {
                    Count(e.Actor as Sim);
                }

                // The completed opportunity's Guid must be one of the row's keys. The actor is
                // taken from the opportunity event, which is the same event object as e.
                if ((mKeyKind == KeyKind.Opportunity) && (e.Id == EventTypeId.kOpportunityCompleted))
                {
                    OpportunityEvent opportunityEvent = e as OpportunityEvent;
                    if ((opportunityEvent != null) && (mKeys.Contains((ulong)opportunityEvent.Opportunity.Guid)))
                    {
                        Count(opportunityEvent.Actor as Sim);
                    }
                }

                // Independent of the key kind. When City Hall reports acceptance with this row's
                // guid, the rewards are granted, but only if the sim still passed the occupation
                // and level checks above.
                if (e.Id == EventTypeId.kSimAcceptedReward)
                {
                    GuidEvent<uint> guidEvent = e as GuidEvent<uint>;
                    if ((guidEvent != null) && (guidEvent.Guid == mGuid))
                    {
                        CallbackOnCompletion(e.Actor as Sim, 0);
                    }
                }

                return ListenerAction.Keep;
            }

            /// <summary>
            /// Adds one to this row's tally in the sim's CareerManager and delivers when the tally
            /// equals mCount. With mCount 3, the third qualifying event delivers and the fourth
            /// does not. A sim without a CareerManager is skipped entirely.
            /// </summary>
            void Count(Sim actor)
            {
                CareerManager careerManager = actor.CareerManager;
                if (careerManager != null)
                {
                    careerManager.IncrementRewardCount(mGuid);
                    int count = careerManager.GetRewardCount(mGuid);
                    if (count == mCount)
                    {
                        Deliver(actor);
                    }
                }
            }

            /// <summary>
            /// Marked persistable, and the alarm that calls StartCelebration is AlwaysPersisted, so
            /// this object carries the reward, sim, occupation and guid across saves until the
            /// ceremony can start.
            /// </summary>
            [PersistableAttribute]
            class OccupationRewardInfoHelper
            {
                public OccupationRewardInfo Reward;
                public Sim Sim;
                public Occupation Occupation;
                public uint Guid;

                /// <summary>
                /// Picks a random City Hall, shows the notify message, and asks it to hold the
                /// ceremony. If City Hall refuses, the method schedules itself again for the sim's
                /// next day off, snapped into the daytime window, so it keeps retrying and shows
                /// the message on each attempt. When no City Hall exists nothing happens and no
                /// retry is scheduled.
                /// </summary>
                public void StartCelebration()
                {
                    List<RabbitHole> list = RabbitHole.GetRabbitHolesOfType(RabbitHoleType.CityHall);
                    if (list != null && list.Count > 0)
                    {
                        // The random pick is cast to ICityHall, and a City Hall rabbit hole that
                        // does not implement it ends the attempt without a retry.
                        ICityHall cityHall = RandomUtil.GetRandomObjectFromList<RabbitHole>(list) as ICityHall;
                        if (cityHall != null)
                        {
                            Occupation.ShowOccupationTNS(Reward.LocalizeDreamRewardString(Reward.mNotifyMessageKey, Sim));

                            if (!cityHall.CreateCelebration(Sim, Guid))
                            {
                                // The retry uses the occupation saved in the helper rather than
                                // re-reading the sim's current one.
                                float daysFromNow = Occupation.DaysUntilDayOff();
                                daysFromNow = SnapToDaytime(daysFromNow);

                                AlarmManager.Global.AddAlarm(daysFromNow, TimeUnit.Days, StartCelebration,
                                    "Start Celebration", AlarmType.AlwaysPersisted, Sim);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Only announces the reward; the grant waits for the accepted-reward event. A sim
            /// without an occupation is skipped, because both the messages and the day-off timing
            /// read it.
            /// </summary>
            void Deliver(Sim actor)
            {
                Occupation occupation = actor.Occupation;
                if (occupation == null)
                {
                    return;
                }

                // PickUp needs no alarm: a random City Hall is told to hold a pickup for this
                // guid, and the notify message is shown right away. No City Hall means no
                // announcement and no pickup.
                if (mDeliveryMethod == DeliveryMethod.PickUp)
                {
                    List<RabbitHole> list = RabbitHole.GetRabbitHolesOfType(RabbitHoleType.CityHall);
                    if (list != null && list.Count > 0)
                    {
                        ICityHall cityHall = RandomUtil.GetRandomObjectFromList<RabbitHole>(list) as ICityHall;
                        if (cityHall != null)
                        {
                            occupation.ShowOccupationTNS(LocalizeDreamRewardString(mNotifyMessageKey, actor));

                            cityHall.AddRewardPickup(actor, mGuid);
                        }
                    }
                }

                // Ceremony defers everything to StartCelebration on the sim's next day off. The
                // helper object holds the state, because the persisted alarm can only call back a
                // method on an object.
                if (mDeliveryMethod == DeliveryMethod.Ceremony)
                {
                    OccupationRewardInfoHelper helper = new OccupationRewardInfoHelper();
                    helper.Reward = this;
                    helper.Sim = actor;
                    helper.Occupation = occupation;
                    helper.Guid = mGuid;

                    float daysFromNow = occupation.DaysUntilDayOff();
                    daysFromNow = SnapToDaytime(daysFromNow);

                    AlarmManager.Global.AddAlarm(daysFromNow, TimeUnit.Days, helper.StartCelebration,
                        "Start Celebration", AlarmType.AlwaysPersisted, actor);
                }
            }

            /// <summary>
            /// Shifts the delay by how far the current hour lies outside the window from
            /// kOccupationRewardTimeStart to kOccupationRewardTimeEnd, on the assumption that the
            /// alarm fires at the same hour of day as now plus whole days. At 06:00 with start 8,
            /// 2/24 of a day is added, so 1.0 becomes about 1.083; at 20:00 with end 14, 6/24 is
            /// subtracted, giving 0.75. Hours inside the window leave the delay unchanged.
            /// </summary>
            static float SnapToDaytime(float daysFromNow)
            {
                float hours = SimClock.CurrentTime().Hour;

                if (hours < kOccupationRewardTimeStart)
                {
                    daysFromNow += (kOccupationRewardTimeStart - hours) / 24.0f;
                }

                if (hours > kOccupationRewardTimeEnd)
                {
                    daysFromNow -= (hours - kOccupationRewardTimeEnd) / 24.0f;
                }

                return daysFromNow;
            }

            /// <summary>
            /// Grants both rewards with a null text, so no reward lines are collected, and then
            /// shows the award message. When a City Hall exists, the message plays as a positive
            /// notification with a sting and names the first City Hall as its object; otherwise it
            /// goes through the occupation's own notification. Parse never accepts Undefined, so in
            /// practice the branch depends only on whether a City Hall exists.
            /// </summary>
            void CallbackOnCompletion(Sim actor, float x)
            {
                ArrayList rewards = GetRewardInfoArrayList();
                string awardText = null;
                RewardsManager.GiveRewards(rewards, actor, null, null, null, Origin.None, ref awardText);

                string message = LocalizeDreamRewardString(mAwardMessageKey, actor);

                List<RabbitHole> list = RabbitHole.GetRabbitHolesOfType(RabbitHoleType.CityHall);

                if ((mDeliveryMethod != DeliveryMethod.Undefined) && (list != null) && (list.Count > 0))
                {
                    actor.ShowTNSAndPlayStingIfSelectable(message, StyledNotification.NotificationStyle.kGameMessagePositive, list[0].ObjectId, actor.ObjectId, "sting_good_event");
                }
                else
                {
                    actor.Occupation.ShowOccupationTNS(message);
                }
            }
        }

        /// <summary>
        /// Entry point at startup. Occupation rows subscribe themselves during the parse, whereas
        /// the dream listener is added only when at least one dream row registered, so an empty
        /// DreamRewards table leaves that event unheard.
        /// </summary>
        public static void OnStartup()
        {
            ParseDreamRewardsData();

            if (sDreamRewards.Count > 0)
            {
                EventTracker.AddListener(EventTypeId.kDreamConditionsSatisfied, ProcessDreamConditionsSatisfiedEvent);
            }
        }

        /// <summary>
        /// Clears first, so the dream map starts empty and no guid from an earlier pass blocks a
        /// row. Both tables come from the one Rewards database, and dream rows are parsed before
        /// occupation rows.
        /// </summary>
        static void ParseDreamRewardsData()
        {
            ClearParseData();

            XmlDbData data = XmlDbData.ReadData("Rewards");

            XmlDbTable dreamRewardsData = data.Tables["DreamRewards"];
            XmlDbTable occupationRewardsData = data.Tables["OccupationRewards"];

            ParseAutoRewardsTable<DreamRewardInfo>(dreamRewardsData);
            ParseAutoRewardsTable<OccupationRewardInfo>(occupationRewardsData);
        }

        /// <summary>
        /// Replaces the dream map with a new one rather than clearing it, so lists captured before
        /// the call keep their old contents.
        /// </summary>
        static void ClearParseData()
        {
            sDreamRewards = new Dictionary<DreamNames, List<DreamRewardInfo>>();
            OccupationRewardInfo.ClearParseData();
        }

        /// <summary>
        /// Rows are used only when the SKU column passes IsInstalled and the RegisteredSKU column
        /// passes IsRegistered. The result of Parse is ignored: successful rows make themselves
        /// reachable through the dream map or event listeners, and failed rows are simply dropped
        /// with their object.
        /// </summary>
        static void ParseAutoRewardsTable<T>(XmlDbTable defaultTable) where T : AutoRewardInfoBase, new()
        {
            foreach (XmlDbRow row in defaultTable.Rows)
            {
                if (row.IsInstalled("SKU") && row.IsRegistered("RegisteredSKU"))
                {
                    T rewardInfo = new T();
                    rewardInfo.Parse(row);
                }
            }
        }

        /// <summary>
        /// Checks the event id and type again, because the listener's signature takes any Event.
        /// Every row registered for the dream then runs in table order, and each one grants its
        /// rewards and shows its own notification.
        /// </summary>
        static ListenerAction ProcessDreamConditionsSatisfiedEvent(Event e)
        {
            if (e.Id != EventTypeId.kDreamConditionsSatisfied)
            {
                return ListenerAction.Keep;
            }

            DreamEvent dEvent = e as DreamEvent;
            if (dEvent == null)
            {
                return ListenerAction.Keep;
            }

            List<DreamRewardInfo> rewards;
            if (sDreamRewards.TryGetValue(dEvent.DreamName, out rewards))
            {
                foreach (DreamRewardInfo rewardInfo in rewards)
                {
                    rewardInfo.ProcessEvent(dEvent);
                }
            }

            return ListenerAction.Keep;
        }

        /// <summary>
        /// Format "PaintingValueBoost, amount, multiplier". The multiplier is kept as text in mData
        /// and parsed as a float only when the reward is granted. There is no field-count check, so
        /// fewer than three fields throws ArgumentOutOfRangeException, and a non-numeric amount
        /// makes int.Parse throw FormatException, both of which escape to TryParseReward's caller.
        /// </summary>
        private static RewardInfo ParsePaintingValueBoostRewardInfo(List<string> entry)
        {
            RewardInfo info = new RewardInfo();

            info.mType = RewardType.PaintingValueBoost;
            info.mAmount = int.Parse(entry[1]);
            info.mData = entry[2];

            return info;
        }

        /// <summary>
        /// Processes an active career performance reward
        /// </summary>
        private static RewardInfo ParseActiveCareerPerformance(List<string> entry)
        {
            // Format "ActiveCareerPerformance, amount". Any other field count returns null, and
            // TryParseReward reports that as a failure. A non-numeric amount makes int.Parse
            // throw.
            RewardInfo rewardInfo = new RewardInfo();
            rewardInfo.mType = RewardType.ActiveCareerPerformance;

            if (entry.Count != 2)
            {
                return null;
            }

            rewardInfo.mAmount = int.Parse(entry[1]);
            return rewardInfo;
        }

        /// <summary>
        /// Parses the MedatorInstance reward - an object that is created and put into the inventory
        /// </summary>
        private static RewardInfo ParseMedatorInstance(List<string> entry)
        {
            // Format "MedatorInstance, name[:ProductVersion][, count][, data2][, False]". The
            // count defaults to 1 when omitted. CreateRewardObject later splits the name on ':' to
            // find an optional product version.
            RewardInfo info = new RewardInfo();
            info.mType = RewardType.MedatorInstance;

            if (entry.Count < 2)
            {
                return null;
            }

            info.mData = entry[1];

            // Optional parameters.
            if (entry.Count >= 3)
            {
                info.mAmount = int.Parse(entry[2]);
            }
            else
            {
                info.mAmount = 1;
            }

            if(entry.Count >= 4)
            {
                info.mData2 = entry[3];
            }
            else
            {
                info.mData2 = null;
            }

            // Only the exact string "False" is stored. Any other fifth value, including "True" or
            // "false", leaves mData3 null, and GiveRewards then keeps the live-dragging check when
            // it places the object.
            if (entry.Count >= 5 && entry[4] == "False")
            {
                info.mData3 = entry[4];
            }
            else
            {
                info.mData3 = null;
            }

            return info;
        }

        /// <summary>
        /// Format "TreasureComponentRow, row[, count]". Other field counts return null.
        /// </summary>
        private static RewardInfo ParseTreasureComponentRow(List<string> entry)
        {
            RewardInfo info = new RewardInfo();

            if ((entry.Count != 2) && (entry.Count != 3))
            {
                return null;
            }

            info.mType = RewardType.TreasureComponentRow;
            info.mData = entry[1];

            info.mAmount = 1;
            if (entry.Count == 3)
            {
                info.mAmount = int.Parse(entry[2]);
            }

            // Counts below one are raised to one, so "TreasureComponentRow, X, 0" and
            // "TreasureComponentRow, X, -3" both ask for a single treasure.
            if (info.mAmount < 1) info.mAmount = 1;

            return info;
        }

        /// <summary>
        /// Process visa specific rewards.
        /// </summary>
        /// <param name="entry">Reward properties.  Format:  "VisaPoints, 1-5, optional:  Visa type, where it's one of smallest small medium large largest, and the visa type is:  0, 1, 2"</param>
        /// <returns>RewardInfo which defines how many visa point to give, and which type, or null if the data is wrong</returns>
        private static RewardInfo ParseVisaPointsInfo(List<string> entry)
        {
            // Takes two or three fields; other counts return null. The amount word selects a tuned
            // size, and mGuid records the target world. The value 10 means no explicit world, and
            // GiveRewards and RewardTextOnly then use the current world; 0, 1 and 2 select one of
            // three fixed world ids.
            RewardInfo info = new RewardInfo();

            if ((entry.Count != 2) && (entry.Count != 3))
            {
                return null;
            }

            info.mType = RewardType.VisaPoints;

            RewardAmount amount;
            // An unknown word falls to None, which the switch maps to 0, and the reward is still
            // returned as valid.
            ParserFunctions.TryParseEnum(entry[1], out amount, RewardAmount.None);

            switch (amount)
            {
                case RewardAmount.None:
                    default:
                    info.mAmount = 0;
                    break;

                case RewardAmount.Smallest:
                    info.mAmount = kVisaPointsRewardSmallest;
                    break;

                case RewardAmount.Small:
                    info.mAmount = kVisaPointsRewardSmall;
                    break;

                case RewardAmount.Medium:
                    info.mAmount = kVisaPointsRewardMedium;
                    break;

                case RewardAmount.Large:
                    info.mAmount = kVisaPointsRewardLarge;
                    break;

                case RewardAmount.Largest:
                    info.mAmount = kVisaPointsRewardLargest;
                    break;
            }

            // When a third field is present, the world index is chosen at random. Only whether the
            // field exists matters here.
            info.mGuid = 10;
            if (entry.Count == 3)
            {
                // The switch copies a result of 0, 1 or 2 into mGuid. Any other result would leave
                // the value 10, meaning the current world.
                int random = RandomUtil.GetInt(0, 2);
                switch (random)
                {
                    case 0:
                        info.mGuid = 0;
                        break;

                    case 1:
                        info.mGuid = 1;
                        break;

                    case 2:
                        info.mGuid = 2;
                        break;
                }
            }

            return info;
        }

        /// <summary>
        /// Format "CelebrityPoints, amount" or "CelebrityPointsFromGig, amount". There is no
        /// field-count check, so a missing or non-numeric amount throws from int.Parse.
        /// </summary>
        private static RewardInfo ParseCelebrityPointsInfo(RewardType type, List<string> entry)
        {
            RewardInfo info = new RewardInfo();

            info.mType = type;
            info.mAmount = int.Parse(entry[1]);

            return info;
        }

        /// <summary>
        /// Process ancient coins specific rewards.
        /// </summary>
        /// <param name="entry">Reward properties.  Format:  "AncientCoin, 1-5"</param>
        /// <returns>RewardInfo which defines how many ancient coins to give</returns>
        private static RewardInfo ParseAncientCoinInfo(List<string> entry)
        {
            // Format "AncientCoin, size". With any field count other than two the size lookup is
            // skipped, and the info is still returned, so TryParseReward accepts the reward
            // without setting an amount.
            RewardInfo info = new RewardInfo();

            info.mType = RewardType.AncientCoin;

            if (entry.Count == 2)
            {
                RewardAmount amount;
                ParserFunctions.TryParseEnum(entry[1], out amount, RewardAmount.None);

                switch (amount)
                {
                    case RewardAmount.None:
                        default:
                        info.mAmount = 0;
                        break;

                    case RewardAmount.Smallest:
                        info.mAmount = kAncientCoinRewardSmallest;
                        break;

                    case RewardAmount.Small:
                        info.mAmount = kAncientCoinRewardSmall;
                        break;

                    case RewardAmount.Medium:
                        info.mAmount = kAncientCoinRewardMedium;
                        break;

                    case RewardAmount.Large:
                        info.mAmount = kAncientCoinRewardLarge;
                        break;

                    case RewardAmount.Largest:
                        info.mAmount = kAncientCoinRewardLargest;
                        break;
                }
            }

            return info;
        }

        /// <summary>
        /// Process scrap specific rewards.
        /// </summary>
        /// <param name="entry">Reward properties.  Format:  "Scrap, 1-5"</param>
        /// <returns>RewardInfo which defines how much scrap to give</returns>
        private static RewardInfo ParseScrapInfo(List<string> entry)
        {
            // Same scheme as ancient coins, with the scrap sizes. "Scrap, Small" becomes 5 with
            // the default tuning.
            RewardInfo info = new RewardInfo();

            info.mType = RewardType.Scrap;

            if (entry.Count == 2)
            {
                RewardAmount amount;
                ParserFunctions.TryParseEnum(entry[1], out amount, RewardAmount.None);

                switch (amount)
                {
                    case RewardAmount.None:
                        default:
                        info.mAmount = 0;
                        break;

                    case RewardAmount.Smallest:
                        info.mAmount = kScrapRewardSmallest;
                        break;

                    case RewardAmount.Small:
                        info.mAmount = kScrapRewardSmall;
                        break;

                    case RewardAmount.Medium:
                        info.mAmount = kScrapRewardMedium;
                        break;

                    case RewardAmount.Large:
                        info.mAmount = kScrapRewardLarge;
                        break;

                    case RewardAmount.Largest:
                        info.mAmount = kScrapRewardLargest;
                        break;
                }
            }

            return info;
        }

        /// <summary>
        /// Two forms. "Money, 250" stores 250, and a non-numeric amount leaves 0, because
        /// int.TryParse writes 0 when it fails. "Money, Variable, Name" binds a public static
        /// method of that name on the variable-rewards type as a VariableMoneyRewardDelgate. The
        /// method always returns an info, so TryParseReward treats every Money entry as valid.
        /// </summary>
        private static RewardInfo ParseMoneyRewardInfo(List<string> entry)
        {
            RewardInfo info = new RewardInfo();

            info.mType = RewardType.Money;

            if (entry.Count == 2)
            {
                int.TryParse(entry[1], out info.mAmount);
            }
            else if (entry.Count == 3)
            {
                if (entry[1] == "Variable")
                {
                    if (sOpportunitiesVariableRewardsClassType != null)
                    {
                        // Looked up by name through reflection. A missing method leaves no
                        // delegate, and Delegate.CreateDelegate throws if the method's signature
                        // does not fit the delegate type.
                        MethodInfo methodInfo = sOpportunitiesVariableRewardsClassType.GetMethod(entry[2],
                            BindingFlags.Public | BindingFlags.Static);

                        if (methodInfo != null)
                        {
                            info.mVariableDelegate = Delegate.CreateDelegate(typeof(VariableMoneyRewardDelgate), methodInfo)
                            as VariableMoneyRewardDelgate;
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Format "RockBandGigPay, pay1, pay2, pay3, pay4": four pays, chosen in GiveRewards by how
        /// many band members live in the actor's household. The values are re-joined into a plain
        /// comma string. Any other field count leaves mData unset.
        /// </summary>
        private static RewardInfo ParseRockBandGigPayRewardInfo(List<string> entry)
        {
            RewardInfo info = new RewardInfo();

            info.mType = RewardType.RockBandGigPay;

            if (entry.Count == 5)
            {
                int[] values = new int[4];

                for (int i = 0; i < 4; ++i)
                {
                    // A non-numeric value stops the loop, and int.TryParse has already written 0
                    // into its slot. So "100, 200, x, 400" is stored as "100,200,0,0", with the
                    // remaining slots at the array's default of zero.
                    if (!int.TryParse(entry[i + 1], out values[i]))
                    {
                        break;
                    }
                }

                info.mData = values[0] + "," + values[1] + "," + values[2] + "," + values[3];
            }

            return info;
        }

        /// <summary>
        /// Format "RandomFish, count". Any other field count returns null, and a non-numeric count
        /// makes int.Parse throw.
        /// </summary>
        private static RewardInfo ParseRandomFishRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new RewardInfo()
                {
                    mType = RewardType.RandomFish,
                    mAmount = int.Parse(entry[1])
                };
            }

            return null;
        }

        /// <summary>
        /// Format "SkillPercentage, skill, percent". The word "any", in any letter case, is stored
        /// as SkillNames.None with mData set to lowercase "any", and GiveRewards and RewardTextOnly
        /// compare against exactly that spelling. A percent that is not an integer returns null.
        /// </summary>
        private static RewardInfo ParseSkillRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.SkillPercentage;
                SkillNames skillName;
                string arg1 = entry[1].ToLower();
                if (arg1 == "any")
                {
                    skillName = SkillNames.None;
                    info.mData = arg1;
                }
                else
                {
                    // An unknown skill name falls back to SkillNames.None without the "any"
                    // marker, and the reward is still returned.
                    ParserFunctions.TryParseEnum<SkillNames>(entry[1], out skillName, SkillNames.None);
                }
                info.mGuid = (ulong)skillName;
                if (int.TryParse(entry[2], out info.mAmount))
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a CustomizableBuffRewardInfo so the optional title, description and thumbnail
        /// overrides can travel with the reward, then overwrites the type its constructor sets.
        /// Format "Buff, name[, amount][, duration][, title][, desc][, thumbnail]". An unknown name
        /// becomes BuffNames.Undefined and is still returned.
        /// </summary>
        private static RewardInfo ParseBuffRewardInfo(List<string> entry)
        {
            if (entry.Count > 1)
            {
                CustomizableBuffRewardInfo info = new CustomizableBuffRewardInfo();
                info.mType = RewardType.Buff;
                info.mAmount = 0;
                BuffNames buffName;
                ParserFunctions.TryParseEnum<BuffNames>(entry[1], out buffName, BuffNames.Undefined);
                info.mGuid = (ulong)buffName;
                if (entry.Count > 2)
                {
                    // Parsed with 0 as the fallback. GiveRewards treats an amount of 0 as a
                    // request for the plain, one-argument AddElement.
                    info.mAmount = ParserFunctions.ParseInt(entry[2], 0);
                }
                if (entry.Count > 3)
                {
                    // The duration stays text here and is parsed when the buff is granted. "Buff,
                    // X, 2, 120" adds X with amount 2 for 120 units of buff time.
                    info.mData = entry[3];
                }
                if (entry.Count > 4)
                {
                    info.mData2 = entry[4];   //buff title
                }
                if (entry.Count > 5)
                {
                    info.mData3 = entry[5];   //buff desc
                }
                if (entry.Count > 6)
                {
                    info.mBuffThumbnailOverride = entry[6];
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "Ingredient, name, quality, count". An unknown quality falls back to
        /// Quality.Neutral, which is stored in mGuid. Any other field count returns null.
        /// </summary>
        private static RewardInfo ParseIngredientRewardInfo(List<string> entry)
        {
            if (entry.Count == 4)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.Ingredient;
                info.mData = entry[1];
                Quality quality;
                ParserFunctions.TryParseEnum<Quality>(entry[2], out quality, Quality.Neutral);
                info.mGuid = (ulong)quality;
                int.TryParse(entry[3], out info.mAmount);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "TraitChip, chip or Any, count". The chip name stays text, and both
        /// RewardTextOnly and GiveRewards test it against "Any" with that exact case.
        /// </summary>
        private static RewardInfo ParseTraitChipRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.TraitChip;
                info.mData = entry[1];
                int.TryParse(entry[2], out info.mAmount);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "RandomGroupMeal, number, number". The first number goes to mAmount, and the
        /// second stays text, parsed by int.Parse only when the meal is granted, where a
        /// non-numeric value throws. Both numbers become the skill-level range handed to
        /// Recipe.RandomRecipeOfSkillLevelRange.
        /// </summary>
        private static RewardInfo ParseRandomGroupMealRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RandomGroupMeal;
                int.TryParse(entry[1], out info.mAmount);
                info.mData = entry[2];
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "BookSkill, key". The key is looked up in BookData.BookSkillDataList only when
        /// granting or previewing, so an unknown key parses fine and simply grants nothing.
        /// </summary>
        private static RewardInfo ParseBookSkillRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                return new RewardInfo()
                {
                    mType = RewardType.BookSkill,
                    mData = entry[1],
                };
            }
            return null;
        }

        /// <summary>
        /// Format "RandomPlantable, rarity, quality, count[, extra][, allowDupe]". The word
        /// RandomRarity stores an empty mData, which GiveRewards reads as "any rarity".
        /// RandomQuality stores UInt64.MaxValue, which GiveRewards reads as "roll a random
        /// quality". The two flags are kept only when they are exactly "True" or "False".
        /// </summary>
        private static RewardInfo ParseRandomPlantableRewardInfo(List<string> entry)
        {
            if (entry.Count >= 4)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RandomPlantable;
                if (entry[1] == "RandomRarity")
                {
                    info.mData = string.Empty;
                }
                else
                {
                    info.mData = entry[1];
                }

                if (entry[2] == "RandomQuality")
                {
                    info.mGuid = UInt64.MaxValue;
                }
                else
                {
                    Quality quality;
                    // An unknown quality word falls back to Quality.Neutral rather than rejecting
                    // the entry.
                    ParserFunctions.TryParseEnum<Quality>(entry[2], out quality, Quality.Neutral);
                    info.mGuid = (ulong)quality;
                }

                if (entry.Count > 4)
                {
                    if (entry[4] == "True" || entry[4] == "False")
                    {
                        info.mData2 = entry[4];
                    }
                }
                
                if (entry.Count > 5)
                {
                    if (entry[5] == "True" || entry[5] == "False")
                    {
                        info.mData3 = entry[5];
                    }
                    
                }
                
                // The count is parsed last, and a non-numeric count leaves 0, which grants no
                // plants.
                int.TryParse(entry[3], out info.mAmount);
                return info;
                
            }
            return null;
        }

        /// <summary>
        /// Format "RandomObject, count, name;name;...". Each of the count objects is drawn
        /// independently from the semicolon list when granted.
        /// </summary>
        private static RewardInfo ParseRandomObjectReward(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RandomObject;
                int.TryParse(entry[1], out info.mAmount);
                info.mData = entry[2];
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "GroupMeal, recipe, quality". The quality is stored in mAmount as its int value,
        /// and GiveRewards casts it back to Quality. An unknown quality word returns null, unlike
        /// Ingredient, which falls back to Neutral.
        /// </summary>
        private static RewardInfo ParseGroupMealReward(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.GroupMeal;
                info.mData = entry[1];

                Quality quality = Quality.Neutral;
                if (ParserFunctions.TryParseEnum<Quality>(entry[2], out quality, Quality.Neutral))
                {
                    info.mAmount = (int)quality;

                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Format "ObjectInMail, name;name;..., relationship". The two fields are joined back with
        /// a comma, and GiveRewards splits them again and expects exactly two parts: the object
        /// list and the argument passed to FindSimOfRelationshipType.
        /// </summary>
        private static RewardInfo ParseObjectInMailReward(List<string> entry)
        {
            if (entry.Count == 3)
            {
                return new RewardInfo()
                {
                    mType = RewardType.ObjectInMail,
                    mData = entry[1] + ',' + entry[2],
                };
            }
            return null;
        }

        /// <summary>
        /// Format "Harvestable, name, count". The name is only resolved when
        /// Gardening.AddHarvestablesToSimInventory runs during the grant.
        /// </summary>
        private static RewardInfo ParseHarvestableRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.Harvestable;
                info.mData = entry[1];
                int.TryParse(entry[2], out info.mAmount);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "OmniPlantSeeds, quality or RandomQuality, count". It uses the same
        /// UInt64.MaxValue marker for a random quality as RandomPlantable, but GiveRewards rolls
        /// over all Quality values here.
        /// </summary>
        private static RewardInfo ParseOmniPlantSeedsRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.OmniPlantSeeds;
                if (entry[1] == "RandomQuality")
                {
                    info.mGuid = UInt64.MaxValue;
                }
                else
                {
                    Quality quality;
                    ParserFunctions.TryParseEnum<Quality>(entry[1], out quality, Quality.Neutral);
                    info.mGuid = (ulong)quality;
                }
                int.TryParse(entry[2], out info.mAmount);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "UnlearnedComposition[, skill]". With one field the skill defaults to "Guitar". A
        /// name that fails TryParseEnum returns null, so a typo rejects the entry instead of
        /// silently meaning guitar.
        /// </summary>
        private static RewardInfo ParseUnlearnedCompositionInfo(List<string> entry)
        {
            if (entry.Count == 1 || entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.UnlearnedComposition;
                string skillName = (entry.Count == 1) ? "Guitar" : entry[1];
                SkillNames skill;
                if (!ParserFunctions.TryParseEnum<SkillNames>(skillName, out skill, SkillNames.Guitar))
                {
                    return null;
                }
                info.mGuid = (ulong)skill;
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "PetSkillPercentage, skill, percent". Unlike SkillPercentage, both an unknown
        /// skill and a non-integer percent return null.
        /// </summary>
        private static RewardInfo ParsePetSkillPercentageRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.PetSkillPercentage;
                SkillNames skillName;
                if (ParserFunctions.TryParseEnum<SkillNames>(entry[1], out skillName, SkillNames.None))
                {
                    info.mGuid = (ulong)skillName;
                    if (int.TryParse(entry[2], out info.mAmount))
                    {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Format "RemoveBuff, name". An unknown name becomes BuffNames.Undefined and is still
        /// returned, and the grant then finds no such buff on the sim.
        /// </summary>
        private static RewardInfo ParseRemoveBuffRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RemoveBuff;
                info.mAmount = 0;
                BuffNames buffName;
                ParserFunctions.TryParseEnum<BuffNames>(entry[1], out buffName, BuffNames.Undefined);
                info.mGuid = (ulong)buffName;
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "CommodityDecayModifier, commodity, multiplier, duration[, title][, desc][,
        /// thumbnail][, slot]". The entry is rejected when the commodity or duration does not
        /// parse, or when the multiplier does not parse or equals exactly 1, which would leave
        /// decay unchanged. Everything is carried in a CustomizableBuffRewardInfo, whose properties
        /// GiveRewards reads.
        /// </summary>
        private static RewardInfo ParseCommodityDecayModifierRewardInfo(List<string> entry)
        {
            if (entry.Count >= 4)
            {
                CustomizableBuffRewardInfo info = new CustomizableBuffRewardInfo();
                info.mType = RewardType.CommodityDecayModifier;
                CommodityKind commodity;
                if (!ParserFunctions.TryParseEnum<CommodityKind>(entry[1], out commodity, CommodityKind.None))
                {
                    return null;
                }
                // The commodity value is stored through int into mGuid, and CommodityKindDecay
                // casts it back.
                info.mGuid = (ulong)(int)commodity;
                float mult = 0;
                if (!float.TryParse(entry[2], out mult))
                {
                    return null;
                }
                if (mult == 1)
                {
                    return null;
                }
                info.mDecayMultiplier = mult;
                info.mAmount = -1;
                if (!int.TryParse(entry[3], out info.mAmount))
                {
                    return null;
                }
                if (entry.Count >= 5)
                {
                    info.mData2 = entry[4];   //buff title
                }
                if (entry.Count >= 6)
                {
                    info.mData3 = entry[5];   //buff desc
                }
                if (entry.Count >= 7)
                {
                    info.mBuffThumbnailOverride = entry[6];
                }
                // The slot picks one of kNumCommodityDecayBuffs separate decay buffs. "..., 2"
                // selects CommodityDecayModifier2 when granted, while a slot that is missing,
                // non-numeric or out of range, such as 5, stays 0.
                info.mDecayBuffNumber = 0;
                int decayMultBuffNumber;
                if (entry.Count >= 8 && int.TryParse(entry[7], out decayMultBuffNumber) && decayMultBuffNumber >= 0
                    && decayMultBuffNumber < CustomizableBuffRewardInfo.kNumCommodityDecayBuffs)
                {
                    info.mDecayBuffNumber = decayMultBuffNumber;
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "SetCommodity, commodity, value". GiveRewards sets the motive to this value
        /// instead of adding to it.
        /// </summary>
        private static RewardInfo ParseSetCommodityRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.SetCommodity;
                CommodityKind commodity;
                if (!ParserFunctions.TryParseEnum<CommodityKind>(entry[1], out commodity, CommodityKind.None))
                {
                    return null;
                }
                info.mGuid = (ulong)(int)commodity;

                info.mAmount = -1;
                if (!int.TryParse(entry[2], out info.mAmount))
                {
                    return null;
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "AddToCommodity, commodity, delta". GiveRewards adds the delta through
        /// Motives.ChangeValue, so negative numbers lower the motive.
        /// </summary>
        private static RewardInfo ParseAddToCommodityRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.AddToCommodity;
                CommodityKind commodity;
                if (!ParserFunctions.TryParseEnum<CommodityKind>(entry[1], out commodity, CommodityKind.None))
                {
                    return null;
                }
                info.mGuid = (ulong)(int)commodity;

                info.mAmount = -1;
                if (!int.TryParse(entry[2], out info.mAmount))
                {
                    return null;
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "AddOccult, type". The OccultTypes value is stored in mGuid, where CanAddOccults
        /// and GetOccultsThatCanBeAdded treat it as flags.
        /// </summary>
        private static RewardInfo ParseAddOccultRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.AddOccult;
                OccultTypes occult;
                if (!ParserFunctions.TryParseEnum<OccultTypes>(entry[1], out occult, OccultTypes.None))
                {
                    return null;
                }
                info.mGuid = (uint)occult;

                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "RemoveOccult, type". It is stored the same way as AddOccult, and
        /// CanRemoveOccults and GetOccultsThatCanBeRemoved read it as flags.
        /// </summary>
        private static RewardInfo ParseRemoveOccultRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RemoveOccult;
                OccultTypes occult;
                if (!ParserFunctions.TryParseEnum<OccultTypes>(entry[1], out occult, OccultTypes.None))
                {
                    return null;
                }
                info.mGuid = (uint)occult;

                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "SetBodyShapeFitness, percent". GiveRewards divides by 100, so 75 sets a fitness
        /// of 0.75 and keeps the current weight.
        /// </summary>
        private static RewardInfo ParseSetBodyShapeFitnessRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.SetBodyShapeFitness;

                if (!int.TryParse(entry[1], out info.mAmount))
                {
                    return null;
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "SetBodyShapeWeight, percent". It is divided by 100 in the same way and keeps the
        /// current fitness.
        /// </summary>
        private static RewardInfo ParseSetBodyShapeWeightRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.SetBodyShapeWeight;

                if (!int.TryParse(entry[1], out info.mAmount))
                {
                    return null;
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "Trait, name". An unknown trait name returns null.
        /// </summary>
        private static RewardInfo ParseTraitRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.Trait;
                TraitNames trait;
                if (!ParserFunctions.TryParseEnum<TraitNames>(entry[1], out trait, TraitNames.Unknown))
                {
                    return null;
                }
                info.mGuid = (ulong)trait;

                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "RandomizeTraits, count". The count goes unchanged to
        /// TraitManager.RandomizeTraitsDuringGameplay.
        /// </summary>
        private static RewardInfo ParseRandomizeTraitsRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RandomizeTraits;

                if (!int.TryParse(entry[1], out info.mAmount))
                {
                    return null;
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "OppositeTraits, count". The count goes to
        /// TraitManager.MakeOppositeDuringGameplay, and the grant counts as successful only when
        /// that reports at least one change.
        /// </summary>
        private static RewardInfo ParseOppositeTraitsRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.OppositeTraits;

                if (!int.TryParse(entry[1], out info.mAmount))
                {
                    return null;
                }

                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "IncreaseToSkillLevel, skill, level". The word "any" picks a random skill the sim
        /// already has, "new" adds a random one, and anything else must be a skill name. Note that
        /// the markers are stored as "Any" and "New" with capitals, unlike SkillPercentage's
        /// lowercase "any", and GiveRewards compares them with exact case.
        /// </summary>
        private static RewardInfo ParseIncreaseToSkillLevelRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.IncreaseToSkillLevel;
                SkillNames skillName;
                string arg1 = entry[1].ToLower();
                if (arg1 == "any")
                {
                    skillName = SkillNames.None;
                    info.mData = "Any";
                }
                else if (arg1 == "new")
                {
                    //add a random level one skill if the sim doesn't already have any skills
                    skillName = SkillNames.None;
                    info.mData = "New";
                }
                else if (!ParserFunctions.TryParseEnum<SkillNames>(entry[1], out skillName, SkillNames.None))
                {
                    return null;
                }
                info.mGuid = (ulong)skillName;

                if (!int.TryParse(entry[2], out info.mAmount))
                {
                    return null;
                }

                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "BookGeneral, genre[, title]". It is public, unlike its sibling parsers. A genre
        /// that does not parse leaves mGuid unset but still returns the info. When a non-empty
        /// title is given, GiveRewards grants that title and ignores the genre.
        /// </summary>
        public static RewardInfo ParseBookGeneralRewardInfo(List<string> entry)
        {
            if (entry.Count >= 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.BookGeneral;
                
                BookData.BookGenres genre = BookData.BookGenres.None;
                if(ParserFunctions.TryParseEnum<BookData.BookGenres>(entry[1], out genre, BookData.BookGenres.None))
                {
                    info.mGuid = (uint)genre;
                }
                //genre string, optional title
                if (entry.Count >= 3 && !string.IsNullOrEmpty(entry[2]))
                {
                    info.mData = entry[2];
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "RandomAlchemyPotion, count, name;name;...". Each potion is drawn independently
        /// from the semicolon list when granted.
        /// </summary>
        private static RewardInfo ParseRandomAlchemyPotionRewardInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RandomAlchemyPotion;
                int.TryParse(entry[1], out info.mAmount);
                info.mData = entry[2];
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "UnchartedIslandDiscovery, type[, successKey][, alreadyKey]". The type must parse
        /// and must not be None. The two optional string keys are the messages GiveRewards shows
        /// for a new discovery and for a type already discovered before.
        /// </summary>
        private static RewardInfo ParseUnchartedIslandDiscoveryRewardInfo(List<string> entry)
        {
            if (entry.Count >= 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.UnchartedIslandDiscovery;

                UnchartedIslandMarker.DiscoveryType discoveryType = UnchartedIslandMarker.DiscoveryType.None;
                if (!Sims3.Gameplay.Utilities.ParserFunctions.TryParseEnum<UnchartedIslandMarker.DiscoveryType>(
                    entry[1], out discoveryType, UnchartedIslandMarker.DiscoveryType.None))
                {
                    return null;
                }

                if (discoveryType == UnchartedIslandMarker.DiscoveryType.None)
                {
                    return null;
                }

                info.mGuid = (ulong)((int)discoveryType);

                if (entry.Count >= 3)
                {
                    info.mData = entry[2];
                }

                if (entry.Count >= 4)
                {
                    info.mData2 = entry[3];
                }

                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "RequestCauseEffectWorldType, state". An unknown state leaves mGuid unset, and
        /// the entry is still accepted.
        /// </summary>
        private static RewardInfo ParseRequestCauseEffectWorldTypeRewardInfo(List<string> entry)
        {
            if (entry.Count == 2)
            {
                RewardInfo info = new RewardInfo();
                info.mType = RewardType.RequestCauseEffectWorldType;

                CauseEffectWorldState eventType = CauseEffectWorldState.NumWorldTypes;
                if (ParserFunctions.TryParseEnum<CauseEffectWorldState>(entry[1], out eventType, CauseEffectWorldState.NumWorldTypes))
                {
                    info.mGuid = (uint)eventType;
                }

                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "TemporaryTrait, trait, duration[, title][, desc][, thumbnail]". GiveRewards
        /// applies the trait through the TemporaryTraitSwap buff. A duration of zero or less adds
        /// that buff with its default length.
        /// </summary>
        private static RewardInfo ParseTemporaryTraitRewardInfo(List<string> entry)
        {
            if (entry.Count >= 3)
            {
                CustomizableBuffRewardInfo info = new CustomizableBuffRewardInfo();
                info.mType = RewardType.TemporaryTrait;
                TraitNames trait;
                if (!ParserFunctions.TryParseEnum<TraitNames>(entry[1], out trait, TraitNames.Unknown))
                {
                    return null;
                }
                info.mGuid = (ulong)trait;
                info.mAmount = -1;
                if (!int.TryParse(entry[2], out info.mAmount))
                {
                    return null;
                }
                if (entry.Count >= 4)
                {
                    info.mData2 = entry[3];   //buff title
                }
                if (entry.Count >= 5)
                {
                    info.mData3 = entry[4];   //buff desc
                }
                if (entry.Count >= 6)
                {
                    info.mBuffThumbnailOverride = entry[5];
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "SkillMultiplier, skill, multiplier, duration[, title][, desc][, thumbnail]". The
        /// multiplier is kept in mDecayMultiplier, the same field that decay rewards use, and
        /// GiveRewards reads it back through the CommodityDecayMultiplier property.
        /// </summary>
        private static RewardInfo ParseSkillMultiplierRewardInfo(List<string> entry)
        {
            if (entry.Count >= 4)
            {
                CustomizableBuffRewardInfo info = new CustomizableBuffRewardInfo();
                info.mType = RewardType.SkillMultiplier;
                SkillNames skill;
                if (!ParserFunctions.TryParseEnum<SkillNames>(entry[1], out skill, SkillNames.None))
                {
                    return null;
                }
                info.mGuid = (ulong)skill;
                info.mDecayMultiplier = 1.0f;
                if (!float.TryParse(entry[2], out info.mDecayMultiplier))
                {
                    return null;
                }
                info.mAmount = -1;
                if (!int.TryParse(entry[3], out info.mAmount))
                {
                    return null;
                }
                if (entry.Count >= 5)
                {
                    info.mData2 = entry[4];   //buff title
                }
                if (entry.Count >= 6)
                {
                    info.mData3 = entry[5];   //buff desc
                }
                if (entry.Count >= 7)
                {
                    info.mBuffThumbnailOverride = entry[6];
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// Format "RandomBuff, name[:weight], ...". Each field is a buff name with an optional
        /// weight that defaults to 1, so "A:3, B" gives A three times B's weight. Names that do not
        /// parse, or that parse to Undefined, are skipped, and the entry is rejected only when no
        /// buff survives.
        /// </summary>
        private static RewardInfo ParseRandomBuffRewardInfo(List<string> entry)
        {
            if (entry.Count >= 2)
            {
                BuffListRewardInfo info = new BuffListRewardInfo();
                info.mType = RewardType.RandomBuff;
                info.mAmount = 0;
                BuffNames buffName = BuffNames.Undefined;
                for (int i = 1; i < entry.Count; i++)
                {
                    string buffTryName = null;
                    string[] wholeString;
                    int buffTryWeight = 1;
                    // When the field has no colon, or splits into fewer than two parts,
                    // buffTryName stays null and the whole field is used as the name.
                    if (ParserFunctions.ParseDelimitedString(entry[i], ':', out wholeString, true))
                    {
                        if (wholeString.Length >= 2)
                        {
                            buffTryName = wholeString[0];
                            buffTryWeight = ParserFunctions.ParseInt(wholeString[1], 1);
                        }
                    }
                    if (string.IsNullOrEmpty(buffTryName))
                    {
                        buffTryName = entry[i];
                    }
                    bool isBuff = ParserFunctions.TryParseEnum<BuffNames>(buffTryName, out buffName, BuffNames.Undefined, true);
                    if (isBuff && buffName != BuffNames.Undefined)
                    {
                        info.AddWeightedBuffToList(buffName, buffTryWeight);
                    }
                }
                if (info.mBuffs.Count > 0)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Format "RemoveBuffs, name, ...". Buffs are added without weights, so mWeights stays
        /// null, and GiveRewards removes every listed buff the sim has.
        /// </summary>
        private static RewardInfo ParseRemoveBuffsRewardInfo(List<string> entry)
        {
            if (entry.Count >= 2)
            {
                BuffListRewardInfo info = new BuffListRewardInfo();
                info.mType = RewardType.RemoveBuffs;
                info.mAmount = 0;
                BuffNames buffName = BuffNames.Undefined;
                for (int i = 1; i < entry.Count; i++)
                {
                    bool isBuff = ParserFunctions.TryParseEnum<BuffNames>(entry[i], out buffName, BuffNames.Undefined, true);
                    if (isBuff && buffName != BuffNames.Undefined)
                    {
                        info.mBuffs.Add(buffName);
                    }
                }
                if (info.mBuffs.Count > 0)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// A RewardInfo with extra fields for buff-based rewards: Buff, CommodityDecayModifier,
        /// TemporaryTrait and SkillMultiplier. Its properties rename the shared fields: Duration
        /// reads mAmount, BuffNameOverride reads mData2, and BuffDescOverride reads mData3.
        /// </summary>
        public class CustomizableBuffRewardInfo : RewardInfo
        {
            /// <summary>
            /// Size of the slot array in GiveRewards and the exclusive upper bound for
            /// mDecayBuffNumber. The slot switch in GiveRewards names only slots 1 and 2 and maps
            /// everything else to the base buff, so raising this number also needs a new case
            /// there.
            /// </summary>
            public const int kNumCommodityDecayBuffs = 3;

            /// <summary>
            /// Commodity decay multiplier for CommodityDecayModifier rewards, and the skill
            /// multiplier for SkillMultiplier rewards.
            /// </summary>
            public float mDecayMultiplier;

            public string mBuffThumbnailOverride;

            /// <summary>
            /// Which commodity-decay buff slot receives this reward. The parser keeps it within 0
            /// to kNumCommodityDecayBuffs - 1.
            /// </summary>
            public int mDecayBuffNumber;

            public CustomizableBuffRewardInfo()
            {
                // Parsers that reuse this class for other reward types set mType again after
                // construction.
                mType = RewardType.CommodityDecayModifier;
            }

            public CommodityKind CommodityKindDecay
            {
                get
                {
                    return (CommodityKind)mGuid;
                }
            }

            public float CommodityDecayMultiplier { get { return mDecayMultiplier; } }
            
            public int Duration
            {
                get
                {
                    return mAmount;
                }
            }

            public string BuffNameOverride
            {
                get
                {
                    return mData2;
                }
            }

            public string BuffThumbnailOverride
            {
                get
                {
                    return mBuffThumbnailOverride;
                }
            }

            public string BuffDescOverride
            {
                get
                {
                    return mData3;
                }
            }

            public int DecayBuffNumber { get { return mDecayBuffNumber; } }
        }

        /// <summary>
        /// RewardInfo that carries a list of buffs, used by RandomBuff, where one weighted pick is
        /// made, and RemoveBuffs, where all are removed. mBuffs is always allocated, while mWeights
        /// appears only once a weighted add has happened.
        /// </summary>
        public class BuffListRewardInfo : RewardInfo
        {
            public List<int> mWeights;

            public List<BuffNames> mBuffs = new List<BuffNames>();

            public BuffListRewardInfo()
            { }

            /// <summary>
            /// Adds a buff and weight to the database from a parse
            /// </summary>
            /// <param name="buffName">The buff to add to the list</param>
            /// <param name="weight">The amount weighted towards this name - higher number give it more chance</param>
            public void AddWeightedBuffToList(BuffNames buffName, int weight)
            {
                // Buffs and weights are appended as pairs, so the two lists stay the same length,
                // which GetRandomBuff checks before it uses the weights.
                if (mWeights == null)
                {
                    mWeights = new List<int>();
                }
                mBuffs.Add(buffName);
                mWeights.Add(weight);
            }

            /// <summary>
            /// Picks a random buff from the lists.  If it has a weight lists, use the random weight
            /// </summary>
            /// <returns>A random buff</returns>
            public BuffNames GetRandomBuff()
            {
                // Returns BuffNames.Undefined for an empty list. It draws by weight only when the
                // weights exist and match the buffs one to one, and otherwise draws uniformly,
                // which is the case for lists built by RemoveBuffs.
                BuffNames random = BuffNames.Undefined;
                //if it has a weight, use the weighted random, else, get a default random
                if (mBuffs != null && mBuffs.Count > 0)
                {
                    if (mWeights != null && mWeights.Count > 0 && mWeights.Count == mBuffs.Count)
                    {
                        int index = 0;
                        random = RandomUtil.GetWeightedRandomObjectFromList(mWeights, mBuffs, out index);
                    }
                    else
                    {
                        random = RandomUtil.GetRandomObjectFromList(mBuffs);
                    }
                }
                return random;
            }

            /// <summary>
            /// Determines if this reward possibly awards a transformation buff that is blocked by the existing transformation buff.
            /// </summary>
            /// <param name="existingTransformBuff">The sim's current transformation buff</param>
            /// <returns>True if it confers a transformation buff that is blocked, else false</returns>
            public bool CouldPossiblyAwardATransformationBuffThatGetsBlocked(BuffNames existingTransformBuff)
            {
                // True as soon as any listed buff would be blocked by the existing transformation
                // buff, since a random pick could land on it. An Undefined existing buff always
                // gives false.
                if (mBuffs != null && existingTransformBuff != BuffNames.Undefined)
                {
                    foreach(BuffNames buff in mBuffs)
                    {
                        if (BuffTransformation.ShouldBlockByPriority(buff, existingTransformBuff))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the first numRewards column names from columnKeys, so the array must hold at least
        /// that many. Blank columns and entries that TryParseReward rejects are skipped. It returns
        /// null rather than an empty list, so callers test for null. An accepted entry can still be
        /// a null info, such as a celebrity reward whose product is absent, which is why
        /// GiveRewards and RewardTextOnly skip null elements.
        /// </summary>
        public static ArrayList ParseRewards(XmlDbRow dr, string[] columnKeys, int numRewards)
        {
            ArrayList list = new ArrayList();

            for (int i = 0; i < numRewards; ++i)
            {
                RewardInfo info;

                string entry = dr.GetString(columnKeys[i]);

                if (!string.IsNullOrEmpty(entry))
                {
                    if (TryParseReward(entry, out info))
                    {
                        list.Add(info);
                    }
                }
            }

            if (list.Count == 0)
            {
                return null;
            }

            return list;
        }

        /// <summary>
        /// Splits on commas, trims each field, and reads the first field as a RewardType name. The
        /// bool result and the out value are separate: a celebrity reward whose product is not
        /// installed gives true with null, and the default branch can give false with an object
        /// already built.
        /// </summary>
        public static bool TryParseReward(string p, out RewardInfo info)
        {
            List<string> entry;
            string[] output;

            if (!ParserFunctions.ParseCommaSeparatedString(p, out output, false))
            {
                info = null;
                return false;
            }

            entry = new List<string>(output);

            for (int i = 0; i < entry.Count; i++)
            {
                entry[i] = entry[i].Trim();
            }

            RewardType type;
            bool good = false;
            // An unknown type name fails here, before any per-type parser runs.
            if (!ParserFunctions.TryParseEnum<RewardType>(entry[0], out type, RewardType.Undefined))
            {
                info = null;
                return false;
            }
            switch (type)
            {
                case RewardType.Money:
                    info = RewardsManager.ParseMoneyRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RockBandGigPay:
                    info = ParseRockBandGigPayRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.SkillPercentage:
                    info = ParseSkillRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.BookSkill:
                    info = ParseBookSkillRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.Buff:
                    info = ParseBuffRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.Ingredient:
                    info = ParseIngredientRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.TraitChip:
                    info = ParseTraitChipRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RandomPlantable:
                    info = ParseRandomPlantableRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RandomGroupMeal:
                    info = ParseRandomGroupMealRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RandomObject:
                    info = ParseRandomObjectReward(entry);
                    good = (info != null);
                    break;
                case RewardType.RandomFish:
                    info = ParseRandomFishRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.PaintingValueBoost:
                    info = ParsePaintingValueBoostRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.GroupMeal:
                    info = ParseGroupMealReward(entry);
                    good = (info != null);
                    break;
                case RewardType.ObjectInMail:
                    info = ParseObjectInMailReward(entry);
                    good = (info != null);
                    break;
                case RewardType.Harvestable:
                    info = ParseHarvestableRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.OmniPlantSeeds:
                    info = ParseOmniPlantSeedsRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.AncientCoin:
                    info = ParseAncientCoinInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.Scrap:
                    info = ParseScrapInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.VisaPoints:
                    info = ParseVisaPointsInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.TreasureComponentRow:
                    info = ParseTreasureComponentRow(entry);
                    good = (info != null);
                    break;
                case RewardType.ActiveCareerPerformance:
                    info = ParseActiveCareerPerformance(entry);
                    good = (info != null);
                    break;
                case RewardType.MedatorInstance:
                    info = ParseMedatorInstance(entry);
                    good = (info != null);
                    break;
                // These types carry no data. Any extra fields are ignored and the entry is always
                // accepted.
                case RewardType.CareerDemotion:
                case RewardType.CareerFired:
                case RewardType.CareerPromotion:
                case RewardType.UnknownRecipe:
                case RewardType.CompedMeal:
                case RewardType.BookQualityIncrease:
                case RewardType.ConcertsPerformed:
                case RewardType.RandomInvention:
                case RewardType.AgeUp:
                case RewardType.AgeDown:
                    info = new RewardInfo();
                    info.mType = type;
                    good = true;
                    break;
                // When GameUtils.IsInstalled(ProductVersion.EP3) is false, the entry is accepted
                // with a null info, so the row still loads and the reward is skipped when
                // granting.
                case RewardType.CelebrityPoints:
                case RewardType.CelebrityPointsFromGig:
                    if (GameUtils.IsInstalled(ProductVersion.EP3))
                    {
                        info = ParseCelebrityPointsInfo(type, entry);
                        good = (info != null);
                    }
                    else
                    {
                        info = null;
                        good = true;
                    }
                    break;
                case RewardType.UnlearnedComposition:
                    info = ParseUnlearnedCompositionInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.PetSkillPercentage:
                    info = ParsePetSkillPercentageRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RemoveBuff:
                    info = ParseRemoveBuffRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.CommodityDecayModifier:
                    info = ParseCommodityDecayModifierRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.SetCommodity:
                    info = ParseSetCommodityRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.AddToCommodity:
                    info = ParseAddToCommodityRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.AddOccult:
                    info = ParseAddOccultRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RemoveOccult:
                    info = ParseRemoveOccultRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.SetBodyShapeFitness:
                    info = ParseSetBodyShapeFitnessRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.SetBodyShapeWeight:
                    info = ParseSetBodyShapeWeightRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.Trait:
                    info = ParseTraitRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RandomizeTraits:
                    info = ParseRandomizeTraitsRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.OppositeTraits:
                    info = ParseOppositeTraitsRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.IncreaseToSkillLevel:
                    info = ParseIncreaseToSkillLevelRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.BookGeneral:
                    info = ParseBookGeneralRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RandomAlchemyPotion:
                    info = ParseRandomAlchemyPotionRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.UnchartedIslandDiscovery:
                    info = ParseUnchartedIslandDiscoveryRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RequestCauseEffectWorldType:
                    info = ParseRequestCauseEffectWorldTypeRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.TemporaryTrait:
                    info = ParseTemporaryTraitRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.SkillMultiplier:
                    info = ParseSkillMultiplierRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RandomBuff:
                    info = ParseRandomBuffRewardInfo(entry);
                    good = (info != null);
                    break;
                case RewardType.RemoveBuffs: 
                    info = ParseRemoveBuffsRewardInfo(entry);
                    good = (info != null);
                    break;
                // Every other reward type expects exactly "Type, integer": "LifetimeHappiness,
                // 500" stores 500, and "CareerRaise, 10" stores 10. A different field count leaves
                // good false, even though info is already built.
                default:
                    info = new RewardInfo();
                    info.mType = type;
                    if (entry.Count == 2)
                    {
                        good = int.TryParse(entry[1], out info.mAmount);
                    }
                    break;
            }

            return good;
        }

        /// <summary>
        /// Puts a newline between entries and a localized bullet before each one. For "" it returns
        /// just the bullet, and for any other text a newline followed by the bullet, so the lines
        /// read as a list with no leading blank line.
        /// </summary>
        private static string LocalizedRewardPrefix(string stringSoFar)
        {
            string returnValue = string.Empty;
            if (stringSoFar != string.Empty)
            {
                returnValue += '\n';
            }
            return returnValue + Localization.LocalizeString("Ui/Caption/Global:BulletPoint");
        }

        /// <summary>
        /// This method returns just the reward text, no rewards are given out.
        /// </summary>
        /// <param name="rewardsList">what to give</param>
        /// <param name="Actor">who gets the reward</param>
        public static string RewardTextOnly(ArrayList rewardsList, Sim Actor, GameObject Target)
        {
            // Mirrors the grant logic for each type, checking the same preconditions without
            // applying anything, and produces one line per reward that would show. The four flags
            // fold repeats into a single line: money with daily pay, coins with maxed-out visa
            // points, the two meal kinds, and random objects with mail objects and potions. When
            // nothing qualifies, the localized "None" is returned.
            string rewardText = string.Empty;

            if (rewardsList != null)
            {
                bool moneyAlreadyRewarded = false;
                bool ancientCoinsAlreadyRewarded = false;
                bool groupMealAlreadyRewarded = false;
                bool randomObjectAlreadyRewarded = false;

                foreach (RewardInfo Info in rewardsList)
                {
                    string tempText = string.Empty;

                    if (Info == null)
                    {
                        continue;
                    }

                    switch (Info.mType)
                    {
                        case RewardType.Money:
                        case RewardType.RockBandGigPay:
                            if (!moneyAlreadyRewarded)
                            {
                                tempText = LocalizeString("JustMoney");
                            }
                            moneyAlreadyRewarded = true;
                            break;

                        case RewardType.AncientCoin:
                            if (!ancientCoinsAlreadyRewarded)
                            {
                                tempText = LocalizeString("JustAncientCoins");
                            }
                            ancientCoinsAlreadyRewarded = true;
                            break;

                        // Follows the same choice as GiveRewards: an explicit world index or the
                        // current world, with coins in place of points once that world's visa is
                        // at its maximum level, so the preview names what the grant would actually
                        // give.
                        case RewardType.VisaPoints:
                            if (Info.mGuid != 10)
                            {
                                // The three literal world ids here must match those in
                                // GiveRewards's VisaPoints case, or the preview and the grant
                                // would look at different worlds.
                                WorldName world = (WorldName)(-1);

                                switch (Info.mGuid)
                                {
                                    case 0:
                                        world = (WorldName)140106572;
                                        break;
                                    case 1:
                                        world = (WorldName)140106568;
                                        break;
                                    case 2:
                                        world = (WorldName)140106576;
                                        break;
                                }

                                //see if it's max visa level sailed into, give them ancient coins instead
                                if (Actor.VisaManager.IsMaxVisaLevel(world))
                                {
                                    if (!ancientCoinsAlreadyRewarded)
                                    {
                                        tempText = LocalizeString("JustAncientCoins");
                                    }
                                    ancientCoinsAlreadyRewarded = true;
                                }
                                else
                                {
                                    tempText = LocalizeString("JustVisaPoints");
                                }
                            }
                            else
                            {
                                //see if they are in max visa and give them ancient coins instead
                                if (Actor.VisaManager.IsMaxVisaLevel(GameUtils.GetCurrentWorld()))
                                {
                                    if (!ancientCoinsAlreadyRewarded)
                                    {
                                        tempText = LocalizeString("JustAncientCoins");
                                    }
                                    ancientCoinsAlreadyRewarded = true;
                                }
                                else
                                {
                                    tempText = LocalizeString("JustVisaPoints");
                                }
                            }
                            break;

                        case RewardType.TreasureComponentRow:
                            tempText = LocalizeString("JustTreasure");
                            break;

                        // Shown only when the sim has the cooking skill and a next recipe book
                        // exists, the same tests the grant makes before creating the book.
                        case RewardType.UnknownRecipe:
                            Cooking cookingElement = Actor.SkillManager.GetElement(SkillNames.Cooking) as Cooking;
                            if (cookingElement != null)
                            {
                                BookRecipeData nextRecipeData = cookingElement.GetNextRecipeBook();
                                if (nextRecipeData != null)
                                {
                                    tempText = LocalizeString("JustRecipeBook");
                                }
                            }
                            break;

                        // Shown only when the key is found in BookData.BookSkillDataList, so an
                        // entry with a bad key previews as nothing, matching a grant that gives
                        // nothing.
                        case RewardType.BookSkill:
                            BookSkillData skillBookData;
                            if (BookData.BookSkillDataList.TryGetValue(Info.mData, out skillBookData))
                            {
                                tempText = LocalizeString("JustSkillBook");
                            }
                            break;

                        case RewardType.CareerRaise:
                            if (Actor.Occupation != null)
                            {
                                tempText = LocalizeString("JustRaise");
                            }
                            break;

                        case RewardType.CareerPromotion:
                            if (Actor.Occupation != null)
                            {
                                tempText = LocalizeString("JustPromotion");
                            }
                            break;

                        case RewardType.RelationshipWithTarget:
                            tempText = LocalizeString("JustRelationship");
                            break;

                        case RewardType.ActiveCareerPerformance:
                            if (Actor.OccupationOrSchool != null)
                            {
                                tempText = LocalizeString("JustActiveCareerPerformance");
                            }
                            break;

                        // Students see the grades line and workers the career performance line.
                        // The school test comes first.
                        case RewardType.CareerPerformance:
                            if (Actor.School != null)
                            {
                                tempText = LocalizeString("JustGrades");
                            }
                            else if (Actor.Occupation != null)
                            {
                                tempText = LocalizeString("JustCareerPerformance");
                            }
                            break;

                        case RewardType.CelebrityPoints:
                        case RewardType.CelebrityPointsFromGig:
                            if (GameUtils.IsInstalled(ProductVersion.EP3))
                            {
                                tempText = LocalizeString("CelebrityPoints");
                            }
                            break;

                        case RewardType.MedatorInstance:
                            tempText = LocalizeString("JustRandomObject");
                            break;

                        // All random objects share one generic line however many are drawn, and
                        // the same flag also covers ObjectInMail and RandomAlchemyPotion.
                        case RewardType.RandomObject:
                            string rawData = Info.mData.Replace(" ", "");
                            string[] values = rawData.Split(';');

                            // Can hand out multiple random objects, but they get the same name.
                            if (values.Length >= 1)
                            {
                                if (!randomObjectAlreadyRewarded)
                                {
                                    tempText = LocalizeString("JustRandomObject");
                                }
                                randomObjectAlreadyRewarded = true;
                            }
                            break;

                        case RewardType.RelationshipWithCoworkers:
                            if (Actor.OccupationOrSchool != null)
                            {
                                tempText = LocalizeString("JustCoworkerRelationship");
                            }
                            break;

                        case RewardType.RelationshipWithBoss:
                            if (Actor.Occupation != null && Actor.Occupation.Boss != null)
                            {
                                tempText = LocalizeString("JustBossRelationship");
                            }
                            break;

                        // Shows the line if any visible sim, other than the actor, who is a young
                        // adult or older has no relationship with the actor yet, which is the same
                        // test the grant uses before it picks the first such sim.
                        case RewardType.RelationshipWithStranger:
                            //we don't actually know which sim got our weeny bit of change yet, so just say something nice
                            foreach (Sim neighbor in Sim.VisibleActors)
                            {
                                if (neighbor != null && neighbor != Actor
                                    && neighbor.SimDescription.YoungAdultOrAbove)
                                {
                                    Relationship rel = Relationship.Get(Actor, neighbor, false);
                                    if (rel == null)
                                    {
                                        tempText = LocalizeString("JustRelationshipWithStranger");
                                    }
                                }
                            }
                            break;

                        case RewardType.LifetimeHappiness:
                            tempText = LocalizeString("JustLifetimeHappiness");
                            break;

                        // The "any" marker previews a random-skill line. A named skill previews
                        // only when the sim already has it and has not reached its maximum level.
                        case RewardType.SkillPercentage:
                            SkillNames skillName = (SkillNames)Info.mGuid;
                            if (skillName == SkillNames.None && Info.mData == "any")
                            {
                                tempText = LocalizeString("JustSkillGainRandom");
                                break;
                            }
                            Skill tryGetSkill = Actor.SkillManager.GetElement(skillName);
                            if (tryGetSkill != null && !tryGetSkill.ReachedMaxLevel())
                            {
                                tempText = LocalizeString("JustSkillGain", tryGetSkill.Name);
                            }
                            break;

                        case RewardType.RandomPlantable:
                            tempText = LocalizeString("JustPlantable");
                            break;

                        case RewardType.Ingredient:
                            tempText = LocalizeString("JustIngredients");
                            break;

                        // The singular or plural chip word follows mAmount, so "TraitChip, Any, 1"
                        // reads as one chip and a count of 3 as plural.
                        case RewardType.TraitChip:
                            string chip = string.Empty;
                            if (Info.mAmount == 1)
                            {
                                chip = LocalizeString("SingularChip");
                            }
                            else
                            {
                                chip = LocalizeString("PluralChip");
                            }
                            if (Info.mData == "Any")
                            {
                                tempText = LocalizeString("JustTraitChipRandom", Info.mAmount, chip);
                            }
                            else
                            {
                                TraitChipName tc;
                                ParserFunctions.TryParseEnum<TraitChipName>(Info.mData, out tc, TraitChipName.Undefined);
                                string traitName = Localization.LocalizeString(TraitChipManager.GetStaticElement(tc).TraitChipNameKey);
                                tempText = LocalizeString("JustTraitChip", traitName, Info.mAmount, chip);
                            }
                            break;

                        case RewardType.RandomGroupMeal:
                            if (!groupMealAlreadyRewarded)
                            {
		                        tempText = LocalizeString("JustGroupMeal");
                            }
                            groupMealAlreadyRewarded = true;
                            break;

                        // Daily pay is reported as money and shares the money flag, so a list
                        // holding both Money and DailyPayMultiplier shows one money line.
                        case RewardType.DailyPayMultiplier:
                            if (Actor.Occupation != null)
                            {
                                if (!moneyAlreadyRewarded)
                                {
                                    tempText = LocalizeString("JustMoney");
                                }
                                moneyAlreadyRewarded = true;
                            }
                            break;

                        case RewardType.RandomFish:
                            tempText = LocalizeString("JustFish");
                            break;

                        // Needs Target to be a rabbit hole, whose localized name goes into the
                        // line.
                        case RewardType.RelationshipWithRabbitHoleWorkers:
                            RabbitHole targetRabbitHole = Target as RabbitHole;
                            if (targetRabbitHole != null)
                            {
                                tempText = LocalizeString("JustRabbitHoleWorkersRelationships", targetRabbitHole.GetLocalizedName());
                            }
                            break;

                        case RewardType.PaintingValueBoost:
                            PaintingSkill painting = Actor.SkillManager.GetSkill<PaintingSkill>(SkillNames.Painting);

                            if (painting != null)
                            {
                                tempText = LocalizeString("JustBetterPaintings");
                            }
                            break;

                        case RewardType.UnlearnedComposition:
                            BandSkill band = Actor.SkillManager.GetSkill<BandSkill>((SkillNames)Info.mGuid);
                            if (band != null)
                            {
                                SheetMusicData unlearnedSong = band.GetUnlearnedSheetMusic();
                                if (unlearnedSong != null)
                                {
                                    tempText = LocalizeString("JustNewSong");
                                }
                            }
                            break;

                        // Previews only when the recipe name is found in Recipe.NameToRecipeHash,
                        // and shares one line with RandomGroupMeal.
                        case RewardType.GroupMeal:
                            Recipe mealRecipe = null;

                            if (Recipe.NameToRecipeHash.TryGetValue(Info.mData, out mealRecipe))
                            {
                                if (!groupMealAlreadyRewarded)
                                {
									tempText = LocalizeString("JustGroupMeal");
                                }
                                groupMealAlreadyRewarded = true;
                            }
                            break;

                        case RewardType.CompedMeal:
                            if (Actor.CurrentInteraction is IRestaurantInteraction)
                            {
                                tempText = LocalizeString("JustCompedMeal");
                            }
                            break;

                        case RewardType.RoyaltyIncreasePercentage:
                            Writing royaltyWritingSkill = Actor.SkillManager.GetElement(SkillNames.Writing) as Writing;
                            if (royaltyWritingSkill != null)
                            {
                                tempText = LocalizeString("JustImprovedBookRoyalties");
                            }
                            break;

                        case RewardType.BookQualityIncrease:
                            Writing bookWritingSkill = Actor.SkillManager.GetElement(SkillNames.Writing) as Writing;
                            if (bookWritingSkill != null)
                            {
                                tempText = LocalizeString("JustImprovedWriting");
                            }
                            break;

                        case RewardType.ObjectInMail:
                            string[] values2;

                            if (ParserFunctions.ParseCommaSeparatedString(Info.mData, out values2) && (values2.Length == 2))
                            {
                                // Can hand out multiple Objects, but they get the same name.
                                if (!randomObjectAlreadyRewarded)
                                {
                                    tempText = LocalizeString("JustRandomObject");
                                }
                                randomObjectAlreadyRewarded = true;
                            }
                            break;

                        case RewardType.Harvestable:
                            tempText = LocalizeString("JustHarvestable");
                            break;

                        case RewardType.OmniPlantSeeds:
                            tempText = LocalizeString("JustOmniPlantSeeds");
                            break;

                        case RewardType.Scrap:
                            tempText = LocalizeString("JustScrap");
                            break;

                        case RewardType.RandomInvention:
                            tempText = LocalizeString("JustRandomInvention");
                            break;

                        // Uses the static skill's name without checking any pet, so the line shows
                        // even when no pet would gain.
                        case RewardType.PetSkillPercentage:
                            SkillNames petSkill = (SkillNames)Info.mGuid;
                            Skill staticSkill = SkillManager.GetStaticSkill(petSkill);
                            tempText = LocalizeString("JustPetSkillGain", staticSkill.Name);
                            break;

                        case RewardType.RemoveBuff:
                            BuffInstance buffRemoved;
                            if (BuffManager.BuffDictionary.TryGetValue(Info.mGuid, out buffRemoved))
                            {
                                tempText = LocalizeString("JustRemoveBuff", Localization.LocalizeString(buffRemoved.BuffName));
                            }
                            break;

                        case RewardType.CommodityDecayModifier:
                            tempText = LocalizeString("JustCommodityDecayModifier");
                            break;

                        case RewardType.SetCommodity:
                            tempText = LocalizeString("JustSetCommodity");
                            break;

                        case RewardType.AddOccult:
                            tempText = LocalizeString("JustAddOccult");
                            break;

                        case RewardType.RemoveOccult:
                            tempText = LocalizeString("JustRemoveOccult");
                            break;

                        case RewardType.AgeUp:
                            tempText = LocalizeString("JustAgeUp");
                            break;

                        case RewardType.AgeDown:
                            tempText = LocalizeString("JustAgeDown");
                            break;

                        case RewardType.SetBodyShapeFitness:
                            tempText = LocalizeString("JustSetBodyShapeFitness");
                            break;

                        case RewardType.SetBodyShapeWeight:
                            tempText = LocalizeString("JustSetBodyShapeWeight");
                            break;

                        case RewardType.BookGeneral:
                            tempText = LocalizeString("JustBookGeneral");
                            break;

                        case RewardType.RandomAlchemyPotion:
                            string rawData3 = Info.mData.Replace(" ", "");
                            string[] values3 = rawData3.Split(';');

                            // Can hand out multiple random potion choices, but they get the same name.
                            if (values3.Length >= 1)
                            {
                                if (!randomObjectAlreadyRewarded)
                                {
                                    tempText = LocalizeString("JustRandomAlchemyPotion");
                                }
                                randomObjectAlreadyRewarded = true;
                            }
                            break;

                        case RewardType.RequestCauseEffectWorldType:
                            tempText = LocalizeString("JustRequestCauseEffectWorldType");
                            break;

                        // Previews only when the sim does not already hold the trait. The grant
                        // itself does not make this check.
                        case RewardType.TemporaryTrait:
                            if (!Actor.TraitManager.HasElement(Info.mGuid))
                            {
                                Trait trait = TraitManager.GetTraitFromDictionary((TraitNames)Info.mGuid);
                                tempText = LocalizeString("JustTemporaryTrait", trait.TraitName(Actor.IsFemale));
                            }
                            break;

                        case RewardType.SkillMultiplier:
                            SkillNames multSkillName = (SkillNames)Info.mGuid;
                            Skill multSkill = SkillManager.GetStaticSkill(multSkillName);
                            if (multSkill != null)
                            {
                                tempText = LocalizeString("JustSkillMulitiplier", multSkill.Name);
                            }
                            break;
                    }

                    // Lines are joined with a bare newline here, without the bullet prefix that
                    // GiveRewards adds.
                    if (!string.IsNullOrEmpty(tempText))
                    {
                        if (!string.IsNullOrEmpty(rewardText))
                        {
                            rewardText += '\n';
                        }
                        rewardText += tempText;
                    }
                }
            }

            if (string.IsNullOrEmpty(rewardText))
            {
                rewardText = LocalizeString("None");
            }

            return rewardText;
        }

        /// <summary>
        /// give visa rewards
        /// </summary>
        public static void GivePassportRewards(ArrayList rewardsList, Sim Actor, Origin origin, bool isHost)
        {
            // Passport rewards apply the host and traveller multipliers, and collect no text,
            // since rewardText is null.
            string rewardText = null;
            GiveRewards(rewardsList, Actor, null, null, null, origin, ref rewardText, true, isHost);
        }

        /// <summary>
        /// Plain grant with no target, object list or opportunity, and no collected text.
        /// </summary>
        public static void GiveRewards(ArrayList rewardsList, Sim Actor, Origin origin)
        {
            string rewardText = null;
            GiveRewards(rewardsList, Actor, null, null, null, origin, ref rewardText, false, false);
        }

        /// <summary>
        /// Gives a list of rewards to the opportunity owner and appends rewards text to the rewardText paramater
        /// </summary>
        /// <param name="rewardsList">reward descriptions</param>
        /// <param name="objectList">game objects for use by special routines inside the variable reward functions</param>
        /// <param name="opportunity">The opportunity</param>
        /// <param name="rewardText">will contain descriptive reward text upon completion (you must initialize it to an empty string)</param>
        public static void GiveRewards(ArrayList rewardsList, Sim Actor, GameObject Target, List<IGameObject> objectList, Opportunity opportunity, Origin origin, ref string rewardText)
        {
            // Caller-provided text is extended with bullet lines. Passing null suppresses the
            // text, since every text append checks for null first.
            GiveRewards(rewardsList, Actor, Target, objectList, opportunity, origin, ref rewardText, false, false);
        }

        /// <summary>
        /// Returns true when at least one reward in the list took effect, because good is only ever
        /// set, never cleared. The loop walks a copy made by ToArray, so it keeps going even if
        /// granting changes rewardsList.
        /// </summary>
        public static bool GiveRewards(ArrayList rewardsList, Sim Actor, GameObject Target, List<IGameObject> objectList, Opportunity opportunity, Origin origin, ref string rewardText, bool isPassport, bool isHost)
        {
            bool good = false;

            if (rewardsList != null)
            {
                // Per-call cache of the commodity-decay buff in each slot, so several
                // CommodityDecayModifier rewards in one list that target the same slot share one
                // buff instance and each adds its multiplier to it.
                BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier[] decayModifierBuffs = new BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier[CustomizableBuffRewardInfo.kNumCommodityDecayBuffs];

                foreach (RewardInfo reward in rewardsList.ToArray())
                {
                    if (reward == null)
                    {
                        continue;
                    }

                    // Starts as the listed amount. The passport and Opportunistic branches below
                    // each recompute it from reward.mAmount, so a later branch replaces an earlier
                    // result instead of stacking on it. With mAmount 10 and a traveller multiplier
                    // of 1.5, amount becomes 15.
                    int amount = reward.mAmount;

                    //if passport - larger reward
                    if (isPassport)
                    {
                        //if isHost, larger reward, otherwise, if has fearless, more
                        if (isHost && Actor != null)
                        {
                            // The host bonus applies once if anyone in the household has
                            // PerfectHost, and the break stops the search at the first match.
                            Household actorHousehold = Actor.Household;
                            foreach (Sim sim in actorHousehold.Sims)
                            {
                                if (sim.HasTrait(TraitNames.PerfectHost))
                                {
                                    amount = (int)(reward.mAmount * TraitTuning.PerfectHostRewardMultiplier);
                                    break;
                                }
                            }
                        }
                        // The traveller bonus applies only to non-host passport rewards when the
                        // actor has FearlessVoyager.
                        if (!isHost && Actor.HasTrait(TraitNames.FearlessVoyager))
                        {
                            amount = (int)(reward.mAmount * TraitTuning.FearlessVoyagerRewardMultiplier);
                        }
                    }

                    //no GroupMeal trait okay, since that's a feast
                    if (opportunity != null && Actor.HasTrait(TraitNames.Opportunistic) && reward.mType != RewardType.GroupMeal && reward.mType != RewardType.RandomGroupMeal && reward.mAmount > 0)
                    {
                        amount = reward.mAmount * TraitTuning.OpportunisticRewardMultiplier;
                    }

                    switch (reward.mType)
                    {
                        case RewardType.Money:
                        case RewardType.RockBandGigPay:
                            {
                                int moneyAmount = 0;
                                Occupation certainOccupation = null;
                                // Gig pay comes from the four stored values, indexed by how many
                                // band members share the actor's household, with a minimum of one.
                                // With "100,150,200,250" and two members at home, the pay is 150.
                                if (reward.mType == RewardType.RockBandGigPay)
                                {
                                    RockBand band = Actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
                                    if (band != null)
                                    {
                                        //counting the number of people in the band that live here, or 1 if there's no bandgroup
                                        int numSimsInGroup = 0;
                                        List<SimDescription> bandMembers = band.GetBandMembers();
                                        Household actorHousehold = Actor.Household;
                                        foreach (SimDescription sim in bandMembers)
                                        {
                                            if (sim.Household == actorHousehold)
                                            {
                                                numSimsInGroup++;
                                            }
                                        }
                                        if (numSimsInGroup < 1)
                                        {
                                            numSimsInGroup = 1;
                                        }
                                        string[] result = reward.mData.Split(new char[] { ',' });
                                        if (result.Length == 4 && int.TryParse(result[numSimsInGroup - 1], out moneyAmount))
                                        {
                                            if (moneyAmount > 0)
                                            {
                                                // If any instantiated band member has NextBigThing,
                                                // the pay rises once by
                                                // kNextBigThingIncreasePercentOfPay of itself; the
                                                // break prevents stacking. With 150 and a fraction
                                                // of 0.2, the pay becomes 180.
                                                foreach (SimDescription sim in band.GetBandMembers())
                                                {
                                                    Sim bandMember = sim.CreatedSim;
                                                    if (bandMember != null && bandMember.HasTrait(TraitNames.NextBigThing))
                                                    {
                                                        moneyAmount += (int)(moneyAmount * TraitTuning.kNextBigThingIncreasePercentOfPay);
                                                        break;
                                                    }
                                                }
                                            }
                                            // The gig is recorded whenever the stored pay parsed,
                                            // including when that pay is zero.
                                            band.PlayedGig(moneyAmount);
                                        }
                                    }
                                }
                                else
                                {
                                    // A variable reward is used only when an object list is
                                    // supplied. Because the earlier Opportunistic scaling only
                                    // touched amount, it is applied again to the delegate's
                                    // positive result. Without both the delegate and the list, the
                                    // scaled amount is paid.
                                    if (reward.mVariableDelegate != null && objectList != null)
                                    {
                                        moneyAmount = reward.mVariableDelegate(objectList);

                                        if (Actor.HasTrait(TraitNames.Opportunistic) && moneyAmount > 0)
                                        {
                                            moneyAmount *= TraitTuning.OpportunisticRewardMultiplier;
                                        }
                                    }
                                    else
                                    {
                                        moneyAmount = amount;
                                    }

                                    // The Basil herb buff scales money only for rewards that come
                                    // from completing an opportunity.
                                    if (origin == Origin.FromCompletingOpportunity && Actor.BuffManager.HasElement(BuffNames.HerbBasil))
                                    {
                                        moneyAmount = (int)(moneyAmount * Basil.OpportunityAwardMultiplier);
                                    }
                                }

                                // For a career opportunity taken by a private eye, Perceptive
                                // raises the pay, and the money is routed through the occupation
                                // instead of the household funds.
                                if ((Actor.Occupation is PrivateEye) && (opportunity != null) && (opportunity.IsCareer))
                                {
                                    if (Actor.TraitManager.HasElement(TraitNames.Perceptive))
                                    {
                                        moneyAmount = (int)(moneyAmount * TraitTuning.PerceptiveMultiplierOppMoney);
                                    }

                                    certainOccupation = Actor.Occupation;
                                }

                                // The opportunity's required skill is credited with the money
                                // earned, as long as the sim has that skill.
                                if (opportunity != null)
                                {
                                    SkillNames skillNameOpportunityNeeds = opportunity.GetSkillFromRequirement();
                                    Skill opportunitySkill = Actor.SkillManager.GetElement(skillNameOpportunityNeeds);

                                    if (opportunitySkill != null)
                                    {
                                        opportunitySkill.MoneyEarned(moneyAmount);
                                    }
                                }


                                // Money from outside a job goes to the household funds and sends a
                                // GotPaidEvent of the opportunity-reward kind. Job money goes
                                // through PayOwnerSim as normal career pay.
                                if (certainOccupation == null)
                                {
                                    Actor.ModifyFunds(moneyAmount);
                                    // Event for money gained outside of employment.
                                    EventTracker.SendEvent(new GotPaidEvent(Actor, moneyAmount, GotPaidEvent.PayType.kOpportunityReward));
                                }
                                else
                                {
                                    certainOccupation.PayOwnerSim(moneyAmount, GotPaidEvent.PayType.kCareerNormalPay);
                                }

                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("Money", moneyAmount);
                                }

                                good = true;
                            }
                            break;

                        case RewardType.AncientCoin:
                            {
                                // Coins go to the household's shared count, with the actor passed
                                // along.
                                Actor.Household.AddAncientCoinCount(amount, Actor);

                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("AncientCoins", amount);
                                }

                                good = true;
                            }
                            break;

                        case RewardType.VisaPoints:
                            {
                                // An explicit world index sends points to that world's visa. Value
                                // 10 uses the current world. Either way, a visa already at its
                                // maximum level turns the points into coins through
                                // kAncientCoinsPerVisaPoint.
                                if (reward.mGuid != 10)
                                {
                                    WorldName world = (WorldName)(-1);

                                    switch (reward.mGuid)
                                    {
                                        case 0:
                                            world = (WorldName)140106572;
                                            break;
                                        case 1:
                                            world = (WorldName)140106568;
                                            break;
                                        case 2:
                                            world = (WorldName)140106576;
                                            break;
                                    }

                                    if (Actor.VisaManager.IsMaxVisaLevel(world))
                                    {
                                        int ancientCoinsToGive = (int)(amount * kAncientCoinsPerVisaPoint);

                                        Actor.Household.AddAncientCoinCount(ancientCoinsToGive, Actor);

                                        if (rewardText != null)
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("AncientCoins", ancientCoinsToGive);
                                        }
                                    }
                                    else
                                    {
                                        Actor.VisaManager.UpdateVisaPoints(world, amount);

                                        if (rewardText != null)
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("VisaPoints", amount);
                                        }
                                    }

                                    good = true;
                                }
                                else
                                {
                                    //see if they are in max visa and give them ancient coins instead
                                    if (Actor.VisaManager.IsMaxVisaLevel(GameUtils.GetCurrentWorld()))
                                    {
                                        int ancientCoinsToGive = (int)(amount * kAncientCoinsPerVisaPoint);

                                        Actor.Household.AddAncientCoinCount(ancientCoinsToGive, Actor);

                                        if (rewardText != null)
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("AncientCoins", ancientCoinsToGive);
                                        }
                                    }
                                    else
                                    {
                                        Actor.VisaManager.UpdateVisaPoints(GameUtils.GetCurrentWorld(), amount);

                                        if (rewardText != null)
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("VisaPoints", amount);
                                        }
                                    }

                                    good = true;
                                }
                            }
                            break;

                        case RewardType.TreasureComponentRow:
                            {
                                string winText = null;
                                // Uses reward.mAmount and not the scaled amount, so the passport
                                // and Opportunistic bonuses do not change how many treasures are
                                // rolled. The reward counts only when at least one treasure came
                                // back.
                                List<IGameObject> treasure = TreasureComponent.GetTreasureForAdventures(Actor, reward.mData, reward.mAmount, out winText, true);
                                if (treasure != null && treasure.Count > 0)
                                {
                                    if (rewardText != null)
                                    {
                                        if (!string.IsNullOrEmpty(winText))
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText) + winText;
                                        }
                                    }

                                    good = true;
                                }
                            }
                            break;

                        case RewardType.ActiveCareerPerformance:
                            {
                                // Experience goes only to an active career, but the career UI is
                                // refreshed either way.
                                ActiveCareer.ActiveCareer ac = Actor.OccupationAsActiveCareer;
                                if (ac != null)
                                {
                                    ac.UpdateXp(amount);
                                    if (rewardText != null)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("ActiveCareerPerformance");
                                    }
                                    good = true;
                                }
                                if (Actor.CareerManager != null)
                                {
                                    Actor.CareerManager.UpdateCareerUI();
                                }
                            }
                            break;

                        case RewardType.MedatorInstance:
                            {
                                // Creates the scaled number of objects one at a time. Each object
                                // that is created gets placed, or is destroyed by
                                // AddRewardObjectToInventory when it does not fit. A stored
                                // "False" turns off the live-dragging check for these objects.
                                for (int i = 0; i < amount; i++)
                                {
                                    GameObject rewardObj = CreateRewardObject(reward);
                                    if (rewardObj != null)
                                    {
                                        bool placeholderBool = true;
                                        if (reward.mData3 == "False")
                                            placeholderBool = false;
                                        AddRewardObjectToInventory(Actor, rewardObj, placeholderBool);
                                        good = true;
                                    }
                                }
                            }
                            break;

                        // The book is created out of the world and put in the sim's inventory. The
                        // reward counts only if that add succeeds.
                        case RewardType.UnknownRecipe:
                            Cooking cookingElement = Actor.SkillManager.GetElement(SkillNames.Cooking) as Cooking;
                            if (cookingElement != null)
                            {
                                BookRecipeData nextRecipeData = cookingElement.GetNextRecipeBook();
                                if (nextRecipeData != null)
                                {
                                    BookRecipe bookRecipe = BookRecipe.CreateOutOfWorld(nextRecipeData);
                                    if (bookRecipe != null)
                                    {
                                        bool successTryToAddBook = Actor.Inventory.TryToAdd(bookRecipe);
                                        if (successTryToAddBook)
                                        {
                                            good = true;
                                        }
                                    }
                                }
                            }
                            break;

                        case RewardType.BookSkill:
                            BookSkillData skillBookData;
                            if (BookData.BookSkillDataList.TryGetValue(reward.mData, out skillBookData))
                            {
                                BookSkill bookSkill = BookSkill.CreateOutOfWorld(skillBookData);
                                if (bookSkill != null)
                                {
                                    bool successTryToAddBook = Actor.Inventory.TryToAdd(bookSkill);
                                    if (successTryToAddBook)
                                    {
                                        good = true;
                                    }
                                }
                            }
                            break;

                        // Any existing copy of the buff is removed first, so the reward replaces
                        // it. Adding then tries, in order: a timed add when mData holds a nonzero
                        // duration and amount is nonzero, an add with the amount, and a plain add.
                        // The reward counts if the buff is on the sim afterwards.
                        case RewardType.Buff:
                            {
                                BuffNames buffName = (BuffNames)reward.mGuid;
                                bool buffAdded = false;
                                //remove first if it's already there - so I can replace
                                Actor.BuffManager.RemoveElement(buffName);
                                if (!string.IsNullOrEmpty(reward.mData))
                                {
                                    //amount, length type - will always succeed amd add a level if it already has it
                                    int buffLength = ParserFunctions.ParseInt(reward.mData, 0);
                                    if (amount != 0 && buffLength != 0)
                                    {
                                        buffAdded = Actor.BuffManager.AddElement(buffName, amount, (float)buffLength, origin);
                                    }
                                }
                                if (!buffAdded && amount != 0)
                                {
                                    buffAdded = Actor.BuffManager.AddElement(buffName, amount, origin);
                                }
                                if (!buffAdded)
                                {
                                    Actor.BuffManager.AddElement(buffName, origin);
                                }
                                BuffInstance buff = Actor.BuffManager.GetElement(buffName);
                                if (buff != null)
                                {
                                    CustomizableBuffRewardInfo buffRewardInfo = reward as CustomizableBuffRewardInfo;
                                    BuffCustomizable.BuffInstanceCustomizable customizableBuffInstance = buff as BuffCustomizable.BuffInstanceCustomizable;
                                    // Overrides apply only when the reward was parsed as a
                                    // customizable reward and the buff instance itself is
                                    // customizable. Otherwise the buff keeps its default name,
                                    // description and icon.
                                    if (buffRewardInfo != null && customizableBuffInstance != null)
                                    {
                                        if (!string.IsNullOrEmpty(buffRewardInfo.BuffNameOverride))
                                        {
                                            customizableBuffInstance.SetCustomBuffInstanceName(buffRewardInfo.BuffNameOverride);
                                        }
                                        if (!string.IsNullOrEmpty(buffRewardInfo.BuffDescOverride))
                                        {
                                            customizableBuffInstance.SetCustomBuffInstanceDescription(buffRewardInfo.BuffDescOverride);
                                        }
                                        if (!string.IsNullOrEmpty(buffRewardInfo.BuffThumbnailOverride))
                                        {
                                            customizableBuffInstance.SetThumbnail(buffRewardInfo.BuffThumbnailOverride, ProductVersion.BaseGame, Actor);
                                        }
                                    }
                                    if (rewardText != null)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText)
                                            + LocalizeString("Buff", Localization.LocalizeString(buff.BuffName));
                                    }

                                    good = true;
                                }
                            }
                            break;

                        // The amount is a percent: 10 calls IncrementPayPerHourExtra(0.1). The
                        // returned money figure goes to the raise notification.
                        case RewardType.CareerRaise:
                            if (Actor.Occupation != null)
                            {
                                int moneyAmount = Actor.OccupationAsCareer.IncrementPayPerHourExtra(amount * 0.01f);
                                Actor.OccupationAsCareer.ShowRaiseTNS(false, moneyAmount);
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("CareerRaise",
                                        Actor.OccupationAsCareer.CareerName, amount);
                                }

                                good = true;
                            }
                            break;

                        // Only sets the ShouldPromote flag, and nothing here performs the
                        // promotion.
                        case RewardType.CareerPromotion:
                            if (Actor.Occupation != null)
                            {
                                Actor.OccupationAsCareer.ShouldPromote = true;
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("CareerPromotion",
                                          Actor.OccupationAsCareer.CareerName);
                                }

                                good = true;
                            }
                            break;

                        case RewardType.CareerFired:
                            if (Actor.Occupation != null)
                            {
                                Actor.Occupation.FireSim(false);

                                good = true;
                            }
                            break;

                        case RewardType.CareerDemotion:
                            if (Actor.OccupationAsCareer != null)
                            {
                                Actor.OccupationAsCareer.DemoteSim();

                                good = true;
                            }
                            break;

                        // Needs Target to be a Sim. The liking between the actor and that sim
                        // changes by the scaled amount.
                        case RewardType.RelationshipWithTarget:
                            Sim simHost = Target as Sim;
                            if (simHost != null)
                            {
                                Relationship rel = Actor.GetRelationship(simHost, true);
                                if (rel != null)
                                {
                                    rel.LTR.UpdateLiking(amount);
                                    if (rewardText != null)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RelationshipWithTarget", simHost);
                                    }

                                    good = true;
                                }
                            }
                            break;

                        case RewardType.CareerPerformance:
                            // Passport rewards add experience to a performance career. Other
                            // rewards add performance to a Career, which may be a school, and a
                            // school gets the grades line. The career UI is refreshed in both
                            // branches.
                            if (isPassport)
                            {
                                PerformanceCareer pcareer = Actor.OccupationAsPerformanceCareer;
                                if (pcareer != null)
                                {
                                    pcareer.UpdateXp(amount);
                                    good = true;
                                }
                                if (Actor.CareerManager != null)
                                {
                                    Actor.CareerManager.UpdateCareerUI();
                                }
                            }
                            else
                            {
                                Occupation occupationOrSchool = Actor.OccupationOrSchool;
                                if (occupationOrSchool != null)
                                {
                                    Career currentCareer = occupationOrSchool as Career;
                                    if (currentCareer != null)
                                    {
                                        currentCareer.AddPerformance(amount);
                                        if (rewardText != null)
                                        {
                                            if (currentCareer is School)
                                            {
                                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("JustGrades");
                                            }
                                            else
                                            {
                                                rewardText = rewardText + LocalizedRewardPrefix(rewardText)
                                                    + LocalizeString("CareerPerformance", currentCareer.Name);
                                            }
                                        }

                                        good = true;
                                    }
                                }
                                if (Actor.CareerManager != null)
                                {
                                    Actor.CareerManager.UpdateCareerUI();
                                }
                            }
                            break;

                        // Points are cast to uint before they are added.
                        case RewardType.CelebrityPoints:
                            if (GameUtils.IsInstalled(ProductVersion.EP3))
                            {
                                int pts = amount;
                                Actor.CelebrityManager.AddPoints((uint)pts);
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("CelebrityPointsTns", pts);
                                }

                                good = true;
                            }
                            break;

                        // The NextBigThing bonus is applied once, and every instantiated band
                        // member then receives the same boosted points. With 100 points and a
                        // fraction of 0.25, each member gets 125. The text shows the boosted
                        // figure.
                        case RewardType.CelebrityPointsFromGig:
                            if (GameUtils.IsInstalled(ProductVersion.EP3))
                            {
                                int celebPoints = amount;
                                RockBand band = Actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
                                if (band != null)
                                {
                                    // Do NBT trait bonus
                                    List<SimDescription> bandMembers = band.GetBandMembers();

                                    foreach (SimDescription sim in bandMembers)
                                    {
                                        Sim bandMember = sim.CreatedSim;
                                        if (bandMember != null && bandMember.HasTrait(TraitNames.NextBigThing))
                                        {
                                            celebPoints += (int)(celebPoints * TraitTuning.kNextBigThingIncreasePercentOfCelebPoints);
                                            break;
                                        }
                                    }

                                    // Then give celeb points to all band members
                                    foreach (SimDescription sim in bandMembers)
                                    {
                                        Sim bandMember = sim.CreatedSim;
                                        if (bandMember != null)
                                        {
                                            bandMember.CelebrityManager.AddPoints((uint)celebPoints);
                                            good = true;
                                        }
                                    }

                                    if (rewardText != null)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("CelebrityPointsFromGigTns", celebPoints);
                                    }
                                }
                            }
                            break;

                        // Each of the scaled number of objects is drawn independently from the
                        // list. An object that fails to create, or that does not fit in the
                        // household's shared inventory, is destroyed, so nothing is left out of
                        // the world.
                        case RewardType.RandomObject:
                            {
                                string rawData = reward.mData.Replace(" ", "");
                                string[] values = rawData.Split(';');

                                // Can hand out multiple random objects, but they get the same name.
                                if (values.Length >= 1)
                                {
                                    for (int i = 0; i < amount; i++)
                                    {

                                        string random = RandomUtil.GetRandomStringFromList(values);
                                        ProductVersion pv = ProductVersion.BaseGame;

                                        // When the magic gnome is drawn and the EP8 product
                                        // version is installed, EvilMagicGnomeUtil may swap it for
                                        // the evil variant from that product version.
                                        if (random == "MagicGnome" && GameUtils.IsInstalled(ProductVersion.EP8))
                                        {
                                            if (EvilMagicGnomeUtil.ShouldSimGetEvilGnomeInsteadOfRegular(Actor))
                                            {
                                                random = "MagicGnomeEvil";
                                                pv = ProductVersion.EP8;
                                            }
                                        }

                                        GameObject RandomObject =
                                            GlobalFunctions.CreateObject(random, pv, Vector3.OutOfWorld) as Sims3.Gameplay.Abstracts.GameObject;

                                        if (!(RandomObject is FailureObject))
                                        {
                                            if (Actor.Household != null && Actor.Household.SharedFamilyInventory != null)
                                            {
                                                bool add = Actor.Household.SharedFamilyInventory.Inventory.TryToAdd(RandomObject);
                                                if (!add)
                                                {
                                                    RandomObject.Destroy();
                                                }
                                                else
                                                {
                                                    good = true;
                                                }
                                            }
                                            else
                                            {
                                                RandomObject.Destroy();
                                            }
                                        }
                                        else
                                        {
                                            RandomObject.Destroy();
                                        }
                                    }
                                }
                            }
                            break;

                        // Every coworker's liking changes. The text line is added only when the
                        // actor has an occupation, so a school reward changes liking silently.
                        case RewardType.RelationshipWithCoworkers:
                            if (Actor.OccupationOrSchool != null)
                            {
                                foreach (SimDescription coworker in Actor.OccupationOrSchool.Coworkers)
                                {
                                    Relationship rel = Actor.SimDescription.GetRelationship(coworker, true);
                                    if (rel != null)
                                    {
                                        rel.LTR.UpdateLiking(amount);

                                        good = true;
                                    }
                                }

                                if (rewardText != null && Actor.Occupation != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RelationshipWithCoworkers");
                                }
                            }
                            break;

                        // Needs both an occupation and a boss. The text line is added even if no
                        // relationship could be obtained.
                        case RewardType.RelationshipWithBoss:
                            if (Actor.Occupation != null && Actor.Occupation.Boss != null)
                            {
                                Relationship rel = Actor.SimDescription.GetRelationship(Actor.Occupation.Boss, true);
                                if (rel != null)
                                {
                                    rel.LTR.UpdateLiking(amount);

                                    good = true;
                                }

                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RelationshipWithBoss");
                                }
                            }
                            break;

                        // Gives the liking to the first visible sim, other than the actor, who is
                        // a young adult or older and has no relationship with the actor, then
                        // stops. Nobody qualifying means no effect.
                        case RewardType.RelationshipWithStranger:
                            foreach (Sim neighbor in Sim.VisibleActors)
                            {
                                if (neighbor != null && neighbor != Actor && neighbor.SimDescription.YoungAdultOrAbove)
                                {
                                    Relationship isStranger = Relationship.Get(Actor, neighbor, false);
                                    if (isStranger == null)
                                    {
                                        Relationship relNeighbor = Relationship.Get(Actor, neighbor, true);
                                        if (relNeighbor != null)
                                        {
                                            relNeighbor.LTR.UpdateLiking(amount);

                                            good = true;

                                            break;
                                        }
                                    }
                                }
                            }
                            break;

                        // Positive amounts only. A host's passport reward gives the points to
                        // every member of the household, and any other reward gives them to the
                        // actor. A headline effect shows "+" and the amount.
                        case RewardType.LifetimeHappiness:
                            if (amount > 0)
                            {
                                if (isPassport && isHost == true)
                                {
                                    Household actorHousehold = Actor.Household;

                                    foreach (SimDescription sim in actorHousehold.SimDescriptions)
                                    {
                                        sim.IncrementLifetimeHappiness(amount);
                                    }
                                }
                                else
                                {
                                    Actor.SimDescription.IncrementLifetimeHappiness(amount);
                                }

                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("LifetimeHappinessPoints", amount);
                                }

                                good = true;

                                VisualEffect vfx = VisualEffect.Create("boxOpenFx");
                                Actor.ParentHeadlineFx(vfx);
                                vfx.SetEffectHeadlineTextureOverride("+" + amount.ToString());
                                vfx.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                            }
                            break;

                        // Adds amount percent of the skill's current SkillPoints, truncated: 250
                        // points at amount 20 adds 50, and 249 adds 49. The "any" marker picks a
                        // random visible skill the sim has.
                        case RewardType.SkillPercentage:
                            SkillNames skillName = (SkillNames)reward.mGuid;
                            Skill chosenSkill = null;
                            if (skillName == SkillNames.None && reward.mData == "any")
                            {
                                chosenSkill = Actor.SkillManager.GetRandomVisibleSkillSimHas();
                            }
                            else
                            {
                                chosenSkill = Actor.SkillManager.GetElement(skillName);
                            }
                            if (chosenSkill != null && chosenSkill.AddPoints((int)(chosenSkill.SkillPoints * amount * 0.01f)))
                            {
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("SkillPercentage", chosenSkill.Name);
                                }

                                good = true;
                            }
                            break;

                        // Makes the scaled number of attempts and counts only the plants that land
                        // in the inventory, and the text reports that count. The RandomQuality
                        // marker rolls the quality with a different lower bound when the extra
                        // flag is set.
                        case RewardType.RandomPlantable:
                            int amountGiven = 0;
                            for (int i = 0; i < amount; i++)
                            {
                                bool extra = false;
                                if (!string.IsNullOrEmpty(reward.mData2))
                                {
                                    if (reward.mData2 == "True")
                                    {
                                        extra = true;
                                    }
                                }
                                bool allowDupe = false;
                                if (!string.IsNullOrEmpty(reward.mData3))
                                {
                                    if (reward.mData3 == "True")
                                    {
                                        allowDupe = true;
                                    }
                                }
                                Quality quality;
                                if (reward.mGuid == UInt64.MaxValue)
                                {
                                    if (extra)
                                    {
                                        quality = (Quality)RandomUtil.GetInt(4, 11);
                                    }
                                    else
                                    {
                                        quality = (Quality)RandomUtil.GetInt(1, 11);
                                    }
                                }
                                else
                                {
                                    quality = (Quality)reward.mGuid;
                                }
                                IGameObject newPlantRewardObject = null;
                                // A stored rarity restricts the choice. An empty mData means any
                                // rarity, in which case the first plant of the chosen quality is
                                // taken.
                                if (reward.mData != string.Empty)
                                {
                                    PlantRarity rarity;
                                    ParserFunctions.TryParseEnum<PlantRarity>(reward.mData, out rarity, PlantRarity.Common);
                                    newPlantRewardObject = PlantHelper.CreateRandomPlantable(rarity, quality, extra, allowDupe, PlayerDisclosure.Exposed);
                                }
                                else
                                {
                                    List<IGameObject> newPlantRewardObjects = PlantHelper.CreateRandomPlantableOfQuality(quality, extra, allowDupe, PlayerDisclosure.Exposed);
                                    if (newPlantRewardObjects.Count > 0)
                                    {
                                        newPlantRewardObject = newPlantRewardObjects[0];
                                    }
                                }
                                if (newPlantRewardObject != null)
                                {
                                    if (Actor.Inventory.TryToAdd(newPlantRewardObject))
                                    {
                                        amountGiven++;
                                        good = true;
                                    }
                                }
                            }
                            if (rewardText != null && amountGiven > 0)
                            {
                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RandomPlantable", amountGiven);
                            }
                            break;

                        case RewardType.Ingredient:
                            List<IGameObject> newObjects = null;
                            // The quality was stored in mGuid as ulong and is converted back with
                            // Enum.ToObject.
                            Quality meanQuality = (Quality)System.Enum.ToObject(typeof(Quality), reward.mGuid);
                            bool success = Ingredient.AddIngredientsToSimInventory(Actor, amount, reward.mData, meanQuality,
                                false, PlayerDisclosure.Exposed, ref newObjects);
                            if (success)
                            {
                                if (rewardText != null)
                                {
                                    string QualityString = QualityHelper.GetQualityLocalizedString(meanQuality);
                                    // The plural key is chosen by the requested amount, while the
                                    // count and name shown come from the objects actually created.
                                    if (amount > 1)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("Ingredient",
                                            newObjects.Count, QualityString, newObjects[0].GetLocalizedName());
                                    }
                                    else
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("IngredientSingle",
                                            newObjects.Count, QualityString, newObjects[0].GetLocalizedName());
                                    }
                                }

                                good = true;
                            }
                            break;

                        // Uses reward.mAmount, so the bonuses do not change the number of chips.
                        // "Any" casts a random value from RandomUtil.GetInt(1, 21) to a chip name.
                        // A chip that does not fit is destroyed, and the flag then drops to false,
                        // so the text line and success need every chip to fit.
                        case RewardType.TraitChip:
                            bool anyCreatedAndAdded = true;
                            TraitChipName tc = TraitChipName.Undefined;
                            if (reward.mData == "Any")
                            {
                                int random = RandomUtil.GetInt(1, 21);
                                tc = (TraitChipName)(ulong)random;
                            }
                            else
                            {
                                ParserFunctions.TryParseEnum<TraitChipName>(reward.mData, out tc, TraitChipName.Undefined);
                            }
                            if (tc != TraitChipName.Undefined)
                            {
                                for (int i = 0; i < reward.mAmount; i++)
                                {
                                    TraitChip newChip = TraitChipManager.CreateTraitChip(tc);
                                    bool chipAdded = Actor.Inventory.TryToAdd(newChip);
                                    if (!chipAdded)
                                    {
                                        Simulator.DestroyObject(newChip.ObjectId);
                                        anyCreatedAndAdded = false;
                                    }
                                }
                                if (anyCreatedAndAdded)
                                {
                                    string chip = string.Empty;
                                    if (reward.mAmount == 1)
                                    {
                                        chip = Localization.LocalizeString(sLocalizationKey + ":SingularChip");
                                    }
                                    else
                                    {
                                        chip = Localization.LocalizeString(sLocalizationKey + ":PluralChip");
                                    }
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("TraitChip",
                                        Localization.LocalizeString(TraitChipManager.GetStaticElement(tc).TraitChipNameKey), reward.mAmount, chip);

                                    good = true;
                                }
                            }
                            break;

                        // Picks one random recipe in the stored level range and puts that food in
                        // the inventory. The second bound is parsed from mData here and throws if
                        // it is not a number.
                        case RewardType.RandomGroupMeal:
                            {
                                List<Recipe> mealList = new List<Recipe>();

                                Recipe recipe = Recipe.RandomRecipeOfSkillLevelRange(reward.mAmount, int.Parse(reward.mData));

                                if (recipe != null)
                                {
                                    mealList.Add(recipe);

                                    Sims3.Gameplay.Objects.FoodObjects.Recipe.CreateRandomFoodAndPutInInventory(Actor, mealList);

                                    good = true;
                                }
                            }
                            break;

                        // Pays whole days: pay per hour, times day length, times amount. At 20 per
                        // hour, an 8-hour day and amount 2, that is 320.
                        case RewardType.DailyPayMultiplier:
                            Career oc = Actor.OccupationAsCareer;
                            if (oc != null)
                            {
                                Actor.ModifyFunds((int)(oc.PayPerHourOrStipend * oc.DayLength * amount));

                                good = true;
                            }
                            break;

                        case RewardType.RandomFish:
                            List<IGameObject> fish = null;
                            if (Fish.CreateRandomFishAndPutInInventory(Actor, amount, ref fish))
                            {
                                if (rewardText != null)
                                {
                                    if (fish.Count > 1)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RandomFish", fish.Count);
                                    }
                                    else
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RandomFishSingle", fish.Count,
                                            fish[0].GetLocalizedName());
                                    }
                                }

                                good = true;
                            }
                            break;

                        // Works on the rabbit hole's proxy, and every worker at each of its career
                        // locations gets the liking change.
                        case RewardType.RelationshipWithRabbitHoleWorkers:
                            RabbitHole targetRabbitHole = Target as RabbitHole;
                            if (targetRabbitHole != null)
                            {
                                targetRabbitHole = targetRabbitHole.RabbitHoleProxy;
                                foreach (CareerLocation location in targetRabbitHole.CareerLocations.Values)
                                {
                                    foreach (SimDescription worker in location.Workers)
                                    {
                                        Relationship workerRelationship = Actor.SimDescription.GetRelationship(worker, true);
                                        if (workerRelationship != null)
                                        {
                                            workerRelationship.LTR.UpdateLiking(amount);

                                            good = true;
                                        }
                                    }
                                }

                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText)
                                        + LocalizeString("RelationshipWithRabbitHoleWorkers", Target.GetLocalizedName());
                                }
                            }
                            break;

                        // The multiplier text is parsed with float.TryParse, which writes 0 when
                        // the text is not a number. The scaled amount is the second argument to
                        // SetValueMultiplier.
                        case RewardType.PaintingValueBoost:
                            PaintingSkill painting = Actor.SkillManager.GetSkill<PaintingSkill>(SkillNames.Painting);

                            if (painting != null)
                            {
                                float valueAdd = 1.0f;
                                float.TryParse(reward.mData, out valueAdd);
                                painting.SetValueMultiplier(valueAdd, amount);

                                good = true;
                            }
                            break;

                        // Gives sheet music for a song the sim has not learned on the skill named
                        // in mGuid. A sim without that skill, or with nothing left to learn, gets
                        // nothing.
                        case RewardType.UnlearnedComposition:
                            {
                                BandSkill band = Actor.SkillManager.GetSkill<BandSkill>((SkillNames)reward.mGuid);
                                if (band != null)
                                {
                                    SheetMusicData sheetMusicData = band.GetUnlearnedSheetMusic();

                                    if (sheetMusicData != null)
                                    {
                                        SheetMusic sheetMusic = SheetMusic.CreateOutOfWorld(sheetMusicData);

                                        if (Actor.Inventory.TryToAdd(sheetMusic))
                                        {
                                            good = true;
                                        }
                                    }
                                }
                            }
                            break;

                        // The meal's quality comes from mAmount, where the parser stored it. The
                        // recipe must exist in Recipe.NameToRecipeHash.
                        case RewardType.GroupMeal:
                            Recipe mealRecipe = null;

                            if (Recipe.NameToRecipeHash.TryGetValue(reward.mData, out mealRecipe))
                            {
                                IFoodContainer meal = mealRecipe.CreateFinishedFood(Recipe.MealQuantity.Group, (Quality)reward.mAmount);

                                if ((Actor.Inventory.TryToAdd(meal)))
                                {
                                    good = true;
                                }
                            }
                            break;

                        // Marks the current restaurant interaction as free. It only works while
                        // the sim is in one.
                        case RewardType.CompedMeal:
                            if (Actor.CurrentInteraction is IRestaurantInteraction)
                            {
                                IRestaurantInteraction restaurantInteraction = Actor.CurrentInteraction as IRestaurantInteraction;
                                restaurantInteraction.IsFree = true;

                                good = true;
                            }
                            break;

                        // Adds to the existing royalty bonus, so repeated rewards stack.
                        case RewardType.RoyaltyIncreasePercentage:
                            Writing royaltyWritingSkill = Actor.SkillManager.GetElement(SkillNames.Writing) as Writing;
                            if (royaltyWritingSkill != null)
                            {
                                royaltyWritingSkill.OpportunityRoyaltyIncreasePercentage = royaltyWritingSkill.OpportunityRoyaltyIncreasePercentage + amount;

                                good = true;
                            }
                            break;

                        case RewardType.BookQualityIncrease:
                            Writing bookWritingSkill = Actor.SkillManager.GetElement(SkillNames.Writing) as Writing;
                            if (bookWritingSkill != null)
                            {
                                bookWritingSkill.HasOpportunityRewardQualityIncrease = true;

                                good = true;
                            }
                            break;

                        // Adds one concert regardless of amount.
                        case RewardType.ConcertsPerformed:
                            Music musician = Actor.Occupation as Music;
                            if (musician != null)
                            {
                                musician.ConcertsPerformed = musician.ConcertsPerformed + 1;

                                good = true;
                            }
                            break;

                        // Splits the stored "list,relationship" pair again, picks one object at
                        // random, and marks a colleague found through the second part as its
                        // giver. The object goes to the home lot's mailbox. When there is no
                        // mailbox, or it refuses the mail, the object is destroyed.
                        case RewardType.ObjectInMail:
                            string[] values2;

                            if (ParserFunctions.ParseCommaSeparatedString(reward.mData, out values2) && (values2.Length == 2))
                            {
                                string rawData = values2[0].Replace(" ", "");
                                string[] values = rawData.Split(';');

                                int num = RandomUtil.GetInt(values.Length - 1);

                                Sims3.Gameplay.Abstracts.GameObject RandomObject =
                                    GlobalFunctions.CreateObject(values[num], Vector3.OutOfWorld) as GameObject;

                                if (!(RandomObject is FailureObject))
                                {
                                    Sim boss = Actor.SocialComponent.FindSimOfRelationshipType(OpportunityRelationshipTypes.Colleague, new object[] { values2[1] });
                                    if (boss != null)
                                    {
                                        RandomObject.SetRewardGiver(boss);
                                    }

                                    Mailbox mailbox = (Actor.LotHome != null) ? Actor.LotHome.FindMailbox() : null;

                                    if ((mailbox != null) && mailbox.AddMail(RandomObject))
                                    {
                                        good = true;
                                    }
                                    else
                                    {
                                        RandomObject.Destroy();
                                    }
                                }
                                else
                                {
                                    RandomObject.Destroy();
                                }
                            }
                            break;

                        case RewardType.Harvestable:
                            List<IGameObject> harvestables = null;

                            if (Gardening.AddHarvestablesToSimInventory(Actor, reward.mData, amount, ref harvestables))
                            {
                                if (rewardText != null)
                                {
                                    if (harvestables.Count > 1)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("Harvestable", harvestables.Count,
                                            harvestables[0].GetLocalizedName());
                                    }
                                    else
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("HarvestableSingle", harvestables.Count,
                                            harvestables[0].GetLocalizedName());
                                    }
                                }

                                good = true;
                            }
                            break;

                        // The RandomQuality marker picks from every value of the Quality enum.
                        // Each seed is added separately, so one that does not fit does not cancel
                        // the others.
                        case RewardType.OmniPlantSeeds:
                            for (int i = 0; i < amount; i++)
                            {
                                Quality quality;
                                if (reward.mGuid == UInt64.MaxValue)
                                {
                                    Array qualityArray = Enum.GetValues(typeof(Quality));
                                    quality = (Quality)(qualityArray.GetValue(RandomUtil.GetInt(qualityArray.Length - 1)));
                                }
                                else
                                {
                                    quality = (Quality)reward.mGuid;
                                }
                                PlantableNonIngredientData plantData = PlantableNonIngredientData.GetSeedDataForName("Omni Plant");
                                IGameObject plant = PlantableNonIngredient.Create(plantData, quality, true, PlayerDisclosure.Exposed);
                                if (Actor.Inventory.TryToAdd(plant))
                                {
                                    good = true;
                                }
                            }
                            break;

                        // Scrap.CreateAndAddToInventory does the creation and placement. The text
                        // shows the scaled amount.
                        case RewardType.Scrap:
                            if (Scrap.CreateAndAddToInventory(Actor, amount, true))
                            {
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("Scrap", amount);
                                }
                                good = true;
                            }
                            break;

                        // Teaches one invention picked by the inventing skill. The text names its
                        // type.
                        case RewardType.RandomInvention:
                            InventingSkill inventingSkill = Actor.SkillManager.GetSkill<InventingSkill>(SkillNames.Inventing);
                            if (inventingSkill != null)
                            {
                                InventionData addedInventionData = inventingSkill.PickInventionAndAddToKnownInventions();
                                if (addedInventionData != null)
                                {
                                    if (rewardText != null)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText)
                                            + LocalizeString("RandomInvention", addedInventionData.GetInventionTypeString());
                                    }
                                    good = true;
                                }
                            }
                            break;

                        // Needs an opportunity, since its target type decides which pets gain. On
                        // a lot, every animal from the actor's household that can learn the skill
                        // gains the percent. At a rabbit hole, the pet selected in the actor's
                        // current interaction gains it.
                        case RewardType.PetSkillPercentage:
                            SkillNames petSkillName = (SkillNames)reward.mGuid;
                            if (opportunity.TargetType == OpportunityTargetTypes.OpportunityLot)
                            {
                                Lot lot = Target as Lot;
                                if (lot != null)
                                {
                                    Household actorHousehold = Actor.Household;
                                    foreach (Sim animal in lot.GetAnimals())
                                    {
                                        if (animal.Household == actorHousehold && SkillManager.SimCanLearnSkill(petSkillName, animal.SimDescription))
                                        {
                                            Skill animalSkill = animal.SkillManager.GetElement(petSkillName);
                                            if (animalSkill != null && animalSkill.AddPoints((int)(animalSkill.SkillPoints * amount * 0.01f)))
                                            {
                                                if (rewardText != null)
                                                {
                                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString(
                                                        "PetSkillGainPercentage", animalSkill.Name, animal);
                                                }

                                                good = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (opportunity.TargetType == OpportunityTargetTypes.RabbitHoleWithUserChosenPet)
                            {
                                RabbitHole rabbitHole = Target as RabbitHole;
                                if (rabbitHole != null)
                                {
                                    InteractionInstance interaction = Actor.InteractionQueue.GetCurrentInteraction();
                                    if (interaction != null)
                                    {
                                        Sim animal = interaction.GetSelectedObject() as Sim;
                                        if (animal != null)
                                        {
                                            Skill animalSkill = animal.SkillManager.GetElement(petSkillName);
                                            if (animalSkill != null && animalSkill.AddPoints((int)(animalSkill.SkillPoints * amount * 0.01f)))
                                            {
                                                if (rewardText != null)
                                                {
                                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString(
                                                        "PetSkillGainPercentage", animalSkill.Name, animal);
                                                }

                                                good = true;
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        // Removes the buff only if the sim has it, and reads its name first for
                        // the text line.
                        case RewardType.RemoveBuff:
                            BuffNames buffName2 = (BuffNames)reward.mGuid;
                            BuffInstance buff2 = Actor.BuffManager.GetElement(buffName2);
                            if (buff2 != null)
                            {
                                Actor.BuffManager.RemoveElement(buffName2);

                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText)
                                        + LocalizeString("RemoveBuff", Localization.LocalizeString(buff2.BuffName));
                                }

                                good = true;
                            }
                            break;

                        // The first reward for a slot adds that slot's buff, timed when Duration
                        // is positive, and caches the instance. Later rewards for the same slot
                        // reuse the cached buff. Each one adds its commodity multiplier and
                        // re-applies its overrides, so the last override wins. Two slot-0 rewards,
                        // for two commodities at 0.5, end as one buff holding both multipliers and
                        // one text line.
                        case RewardType.CommodityDecayModifier:
                            CustomizableBuffRewardInfo rewardInfo = reward as CustomizableBuffRewardInfo;
                            if (rewardInfo != null)
                            {
                                int commodityDecayBuffNum = rewardInfo.DecayBuffNumber;

                                if (decayModifierBuffs[commodityDecayBuffNum] == null)
                                {
                                    BuffNames commodityDecayBuffName;

                                    switch (commodityDecayBuffNum)
                                    {
                                        case 1:
                                            commodityDecayBuffName = BuffNames.CommodityDecayModifier1;
                                            break;

                                        case 2:
                                            commodityDecayBuffName = BuffNames.CommodityDecayModifier2;
                                            break;

                                        default:
                                            commodityDecayBuffName = BuffNames.CommodityDecayModifier;
                                            break;
                                    }

                                    if (rewardInfo.Duration > 0)
                                    {
                                        Actor.BuffManager.AddElement(commodityDecayBuffName, 0, (float)rewardInfo.Duration, origin);
                                    }
                                    else
                                    {
                                        Actor.BuffManager.AddElement(commodityDecayBuffName, origin);
                                    }
                                    decayModifierBuffs[commodityDecayBuffNum] = Actor.BuffManager.GetElement(commodityDecayBuffName) as BuffCommodityDecayModifier.BuffInstanceCommodityDecayModifier;
                                    if (rewardText != null && decayModifierBuffs[commodityDecayBuffNum] != null)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("CommodityDecayModifier",
                                            Localization.LocalizeString(decayModifierBuffs[commodityDecayBuffNum].BuffName));
                                    }
                                    good = true;
                                }
                                if (decayModifierBuffs[commodityDecayBuffNum] != null)
                                {
                                    if (!string.IsNullOrEmpty(rewardInfo.BuffNameOverride))
                                    {
                                        decayModifierBuffs[commodityDecayBuffNum].SetCustomBuffInstanceName(rewardInfo.BuffNameOverride);
                                    }
                                    if (!string.IsNullOrEmpty(rewardInfo.BuffDescOverride))
                                    {
                                        decayModifierBuffs[commodityDecayBuffNum].SetCustomBuffInstanceDescription(rewardInfo.BuffDescOverride);
                                    }
                                    if (!string.IsNullOrEmpty(rewardInfo.BuffThumbnailOverride))
                                    {
                                        decayModifierBuffs[commodityDecayBuffNum].SetThumbnail(rewardInfo.BuffThumbnailOverride, ProductVersion.BaseGame, Actor);
                                    }

                                    decayModifierBuffs[commodityDecayBuffNum].AddCommodityMultiplier(rewardInfo.CommodityKindDecay, rewardInfo.CommodityDecayMultiplier);
                                }
                            }
                            break;

                        // Sets the motive to the listed value, not the scaled amount.
                        case RewardType.SetCommodity:
                            CommodityKind commodity = (CommodityKind)reward.mGuid;
                            Actor.Motives.SetValue(commodity, (float)reward.mAmount);
                            if (rewardText != null)
                            {
                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("SetCommodity");
                            }

                            good = true;
                            break;

                        // Changes the motive by the listed value, not the scaled amount.
                        case RewardType.AddToCommodity:
                            CommodityKind commodity2 = (CommodityKind)reward.mGuid;
                            Actor.Motives.ChangeValue(commodity2, (float)reward.mAmount);
                            if (rewardText != null)
                            {
                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("AddToCommodity");
                            }

                            good = true;
                            break;

                        // Skips sims that already have this occult and the Grim Reaper service
                        // sim. All occults are removed before the new one is added, so the sim
                        // ends with only the new type.
                        case RewardType.AddOccult:
                            //this assumes you can only have one occult or no occults at a time right now, override into abstract classes if needed
                            OccultTypes newOccult = (OccultTypes)reward.mGuid;
                            if (Actor.OccultManager.HasOccultType(newOccult))
                            {
                                break;
                            }
                            if (Actor.Service != null && Actor.Service is GrimReaper)
                            {
                                break;
                            }
                            Actor.OccultManager.RemoveAllOccultTypes();
                            bool added = Actor.OccultManager.AddOccultType(newOccult, true, false, false);
                            if (added)
                            {
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("AddOccult");
                                }
                                good = true;
                            }
                            break;

                        // Removes only a type the sim has. The reward counts when RemoveOccultType
                        // reports success.
                        case RewardType.RemoveOccult:
                            OccultTypes removeOccult = (OccultTypes)reward.mGuid;
                            if (Actor.OccultManager.HasOccultType(removeOccult))
                            {
                                bool removed = Actor.OccultManager.RemoveOccultType(removeOccult);
                                if (removed)
                                {
                                    if (rewardText != null)
                                    {
                                        rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RemoveOccult");
                                    }
                                    good = true;
                                }
                            }
                            break;

                        // Ages the sim up once through the aging manager, without a cake.
                        case RewardType.AgeUp:
                            AgingManager.Singleton.AgeTransitionWithoutCake(Actor.SimDescription.AgingState, true);
                            if (rewardText != null)
                            {
                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("AgeUp");
                            }
                            good = true;
                            break;

                        // Ages the sim down, then ends any midlife crisis.
                        case RewardType.AgeDown:
                            SimDescription simDesc = Actor.SimDescription;
                            AgeDown.Execute(simDesc, null);
                            //kill any midlife crisis for this sim if you aged them down
                            if (simDesc.MidlifeCrisisManager != null)
                            {
                                simDesc.MidlifeCrisisManager.ForceEndCrisis(true);
                            }
                            if (rewardText != null)
                            {
                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("AgeDown");
                            }
                            good = true;
                            break;

                        // The listed percent becomes the new fitness, and the current weight is
                        // kept: 75 sets a fitness of 0.75.
                        case RewardType.SetBodyShapeFitness:
                            Actor.SimDescription.SetBodyShape(Actor.SimDescription.Weight, (float)reward.mAmount / 100);
                            if (rewardText != null)
                            {
                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("SetBodyShapeFitness");
                            }
                            good = true;
                            break;

                        // The listed percent becomes the new weight, and the current fitness is
                        // kept.
                        case RewardType.SetBodyShapeWeight:
                            Actor.SimDescription.SetBodyShape((float)reward.mAmount / 100, Actor.SimDescription.Fitness);
                            if (rewardText != null)
                            {
                                rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("SetBodyShapeWeight");
                            }
                            good = true;
                            break;

                        // Adds the trait, or swaps it in, through AddReplaceTraitDuringGameplay.
                        // The reward counts only when that reports success.
                        case RewardType.Trait:
                            TraitNames traitName = (TraitNames)reward.mGuid;
                            bool traitAdded = Actor.TraitManager.AddReplaceTraitDuringGameplay(traitName);
                            if (traitAdded)
                            {
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("Trait");
                                }
                                good = true;
                            }
                            break;

                        // The count is passed as listed, not scaled.
                        case RewardType.RandomizeTraits:
                            bool traitRandomized = Actor.TraitManager.RandomizeTraitsDuringGameplay(reward.mAmount);
                            if (traitRandomized)
                            {
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("RandomizeTraits");
                                }
                                good = true;
                            }
                            break;

                        // The reward counts only when at least one trait was flipped.
                        case RewardType.OppositeTraits:
                            int traitsOpposited = Actor.TraitManager.MakeOppositeDuringGameplay(reward.mAmount);
                            if (traitsOpposited > 0)
                            {
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("OppositeTraits");
                                }
                                good = true;
                            }
                            break;

                        // Raises the skill to the target level only if it is below. At level 3
                        // with target 5, ForceSkillLevelUp(5) runs and the text reports a change
                        // of 2. When the level did not actually rise, the reward does not count.
                        case RewardType.IncreaseToSkillLevel:
                            Skill highlightSkill = null;
                            SkillNames skillName2 = (SkillNames)reward.mGuid;
                            if (skillName2 == SkillNames.None)
                            {
                                if (reward.mData == "Any")
                                {
                                    highlightSkill = Actor.SkillManager.GetRandomVisibleSkillSimHas();
                                }
                                else if (reward.mData == "New")
                                {
                                    highlightSkill = Actor.SkillManager.AddRandomVisibleSkill();
                                }
                            }
                            else
                            {
                                highlightSkill = Actor.SkillManager.AddElement(skillName2);    //will get the skill if the sim already has it
                            }
                            if (highlightSkill != null)
                            {
                                int targetLevel = reward.mAmount;
                                int currentLevel = highlightSkill.SkillLevel;
                                if (currentLevel < targetLevel)
                                {
                                    highlightSkill.ForceSkillLevelUp(targetLevel);
                                    int change = highlightSkill.SkillLevel - currentLevel;
                                    //added a safety in case there is any way at all to just add points without raising a level
                                    //so it doesn't celebrate with 0
                                    if (change > 0)
                                    {
                                        if (rewardText != null)
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("IncreaseToSkillLevel",
                                                change, highlightSkill.SkillLevel);
                                        }
                                        good = true;
                                    }
                                }
                            }
                            break;

                        // With no title, a random book of the stored genre goes straight to the
                        // inventory. With a title, that book is looked up and added.
                        case RewardType.BookGeneral:
                            if (string.IsNullOrEmpty(reward.mData))
                            {
                                BookData.BookGenres genre = (BookData.BookGenres)(uint)reward.mGuid;
                                good |= BookGeneralData.PutRandomBookOfGenreInInventory(genre, Actor);
                            }
                            else
                            {
                                BookGeneral book = BookGeneralData.GetBookGeneralByTitle(reward.mData);
                                if (book != null)
                                {
                                    bool bookAdded = Actor.Inventory.TryToAdd(book);
                                    if (bookAdded)
                                    {
                                        good = true;
                                    }
                                }
                            }
                            break;

                        // Draws each potion independently from the list. An unknown name is
                        // skipped, and a potion that does not fit is destroyed.
                        case RewardType.RandomAlchemyPotion:
                            {
                                string rawData4 = reward.mData.Replace(" ", "");
                                string[] values4 = rawData4.Split(';');

                                // Can hand out multiple random potions.
                                if (values4.Length >= 1)
                                {
                                    for (int i = 0; i < amount; i++)
                                    {
                                        string potionName = RandomUtil.GetRandomStringFromList(values4);

                                        AlchemyRecipe recipe = AlchemyRecipe.GetAlchemyRecipe(potionName);

                                        if (recipe != null)
                                        {
                                            AlchemyPotion newPotion = AlchemyPotion.CreatePotion(recipe, false, 0uL);

                                            if (newPotion != null)
                                            {
                                                bool successTryToAddPotion = Actor.Inventory.TryToAdd(newPotion);

                                                if (successTryToAddPotion)
                                                {
                                                    good = true;
                                                }
                                                else
                                                {
                                                    newPotion.Destroy();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        // A fresh discovery shows the success key from mData. If nothing new was
                        // found but a lot of that type was discovered before, the reward still
                        // counts and shows the key from mData2.
                        case RewardType.UnchartedIslandDiscovery:

                            UnchartedIslandMarker.DiscoveryType discoveryType = (UnchartedIslandMarker.DiscoveryType)((int)reward.mGuid);
                            if (discoveryType != UnchartedIslandMarker.DiscoveryType.None)
                            {
                                if (UnchartedIslandMarker.DiscoverByType(Actor, discoveryType))
                                {
                                    good = true;
                                    if (!string.IsNullOrEmpty(reward.mData))
                                    {
                                        Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, reward.mData, Actor), Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
                                    }
                                }
                                else if (UnchartedIslandMarker.HasDiscoveredAnyLotOfDiscoveryType(discoveryType))
                                {
                                    good = true;
                                    if (!string.IsNullOrEmpty(reward.mData2))
                                    {
                                        Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, reward.mData2, Actor), Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
                                    }
                                }
                            }
                            break;

                        // Only sends the request event and always counts as granted.
                        case RewardType.RequestCauseEffectWorldType:
                            EventTracker.SendEvent(new CauseEffectEvent(EventTypeId.kTriggeredCauseEffectWorldChange, Actor, (CauseEffectWorldState)(uint)reward.mGuid));

                            good = true;
                            break;

                        // The trait rides on the TemporaryTraitSwap buff, timed when Duration is
                        // positive. Overrides apply to that buff instance. The text uses the
                        // trait's gendered name.
                        case RewardType.TemporaryTrait:
                            CustomizableBuffRewardInfo rewardTrait = reward as CustomizableBuffRewardInfo;
                            if (rewardTrait != null)
                            {
                                if (rewardTrait.Duration > 0)
                                {
                                    Actor.BuffManager.AddElement(BuffNames.TemporaryTraitSwap, 0, (float)rewardTrait.Duration, origin);
                                }
                                else
                                {
                                    Actor.BuffManager.AddElement(BuffNames.TemporaryTraitSwap, origin);
                                }
                                BuffTemporaryTrait.BuffInstanceTemporaryTrait tempTrait = Actor.BuffManager.GetElement(BuffNames.TemporaryTraitSwap) as BuffTemporaryTrait.BuffInstanceTemporaryTrait;
                                if (tempTrait != null)
                                {
                                    tempTrait.AddTemporaryTrait((TraitNames)rewardTrait.mGuid);
                                    if (!string.IsNullOrEmpty(rewardTrait.BuffNameOverride))
                                    {
                                        tempTrait.SetCustomBuffInstanceName(rewardTrait.BuffNameOverride);
                                    }
                                    if (!string.IsNullOrEmpty(rewardTrait.BuffDescOverride))
                                    {
                                        tempTrait.SetCustomBuffInstanceDescription(rewardTrait.BuffDescOverride);
                                    }
                                    if (!string.IsNullOrEmpty(rewardTrait.BuffThumbnailOverride))
                                    {
                                        tempTrait.SetThumbnail(rewardTrait.BuffThumbnailOverride, ProductVersion.BaseGame, Actor);
                                    }
                                }
                                Trait newTrait = TraitManager.GetTraitFromDictionary((TraitNames)rewardTrait.mGuid);
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("TemporaryTrait", newTrait.TraitName(Actor.IsFemale));
                                }
                                good = true;
                            }
                            break;

                        // Adds the TemporarySkillMultiplier buff and gives it the skill with the
                        // multiplier that was stored in mDecayMultiplier. The text names the
                        // skill.
                        case RewardType.SkillMultiplier:
                            CustomizableBuffRewardInfo rewardSkill = reward as CustomizableBuffRewardInfo;
                            if (rewardSkill != null)
                            {
                                if (rewardSkill.Duration > 0)
                                {
                                    Actor.BuffManager.AddElement(BuffNames.TemporarySkillMultiplier, 0, (float)rewardSkill.Duration, origin);
                                }
                                else
                                {
                                    Actor.BuffManager.AddElement(BuffNames.TemporarySkillMultiplier, origin);
                                }
                                BuffSkillMultiplier.BuffInstanceSkillMultiplier tempSkill = Actor.BuffManager.GetElement(BuffNames.TemporarySkillMultiplier) as BuffSkillMultiplier.BuffInstanceSkillMultiplier;
                                if (tempSkill != null)
                                {
                                    tempSkill.AddSkillMultiplier((SkillNames)rewardSkill.mGuid, rewardSkill.CommodityDecayMultiplier);
                                    if (!string.IsNullOrEmpty(rewardSkill.BuffNameOverride))
                                    {
                                        tempSkill.SetCustomBuffInstanceName(rewardSkill.BuffNameOverride);
                                    }
                                    if (!string.IsNullOrEmpty(rewardSkill.BuffDescOverride))
                                    {
                                        tempSkill.SetCustomBuffInstanceDescription(rewardSkill.BuffDescOverride);
                                    }
                                    if (!string.IsNullOrEmpty(rewardSkill.BuffThumbnailOverride))
                                    {
                                        tempSkill.SetThumbnail(rewardSkill.BuffThumbnailOverride, ProductVersion.BaseGame, Actor);
                                    }
                                }
                                Skill desiredSkill = SkillManager.GetStaticSkill((SkillNames)rewardSkill.mGuid);
                                if (rewardText != null)
                                {
                                    rewardText = rewardText + LocalizedRewardPrefix(rewardText) + LocalizeString("SkillMultiplier", desiredSkill.Name);
                                }
                                good = true;
                            }
                            break;

                        // Picks one buff by weight. The reward counts whenever a buff was picked,
                        // even if adding it failed, but the text line appears only when the add
                        // succeeded.
                        case RewardType.RandomBuff:
                            BuffListRewardInfo rewardRandomBuff = reward as BuffListRewardInfo;
                            if (rewardRandomBuff != null)
                            {
                                //use weight if there is one
                                BuffNames randomBuffName = rewardRandomBuff.GetRandomBuff();
                                if (randomBuffName != BuffNames.Undefined)
                                {
                                    bool buffAdded = Actor.BuffManager.AddElement(randomBuffName, origin);
                                    if (buffAdded && rewardText != null)
                                    {
                                        BuffInstance buff = Actor.BuffManager.GetElement(randomBuffName);
                                        if (buff != null)
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText)
                                                + LocalizeString("Buff", Localization.LocalizeString(buff.BuffName));
                                        }
                                    }

                                    good = true;
                                }
                            }
                            break;

                        // Removes each listed buff the sim has, with one text line per removal.
                        // The reward counts if at least one was removed.
                        case RewardType.RemoveBuffs:
                            BuffListRewardInfo rewardRemoveBuffs = reward as BuffListRewardInfo;
                            if (rewardRemoveBuffs != null && rewardRemoveBuffs.mBuffs != null)
                            {
                                foreach(BuffNames currentBuffName in rewardRemoveBuffs.mBuffs)
                                {
                                    BuffInstance buffToRemove = Actor.BuffManager.GetElement(currentBuffName);
                                    if (buffToRemove != null)
                                    {
                                        Actor.BuffManager.RemoveElement(currentBuffName);

                                        if (rewardText != null)
                                        {
                                            rewardText = rewardText + LocalizedRewardPrefix(rewardText)
                                                + LocalizeString("RemoveBuff", Localization.LocalizeString(buffToRemove.BuffName));
                                        }

                                        good = true;
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return good;
        }

        /// <summary>
        /// Only MedatorInstance rewards with data produce an object. mData is "Name" or
        /// "Name:ProductVersion" with spaces stripped. A version that does not parse defaults to
        /// BaseGame, and a version that is not installed returns null.
        /// </summary>
        public static GameObject CreateRewardObject(RewardInfo info)
        {
            if (info.mData == null)
            {
                return null;
            }

            if (info.mType != RewardType.MedatorInstance)
            {
                return null;
            }

            string rawData = info.mData.Replace(" ", "");
            string[] values = rawData.Split(':');

            ProductVersion productVersion = ProductVersion.BaseGame;

            if (values.Length > 1)
            {
                ParserFunctions.TryParseEnum<ProductVersion>(values[1], out productVersion, ProductVersion.BaseGame);

                if (!GameUtils.IsInstalled(productVersion))
                {
                    return null;
                }
            }

            // The reward info is handed to the new object as its init data.
            RewardInitData initData = new RewardInitData(info);

            GameObject rewardObject = null;
            try
            {
                rewardObject = GlobalFunctions.CreateObjectOutOfWorld(values[0], productVersion, null, initData) as Sims3.Gameplay.Abstracts.GameObject;
            }
            catch
            {
                if (rewardObject != null)
                {
                    rewardObject.Destroy();
                    rewardObject = null;
                }
                throw;
            }
            finally
            {
                // A failed creation comes back as a FailureObject, which is destroyed here so the
                // caller gets null instead.
                if (rewardObject is FailureObject)
                {
                    rewardObject.Destroy();
                    rewardObject = null;
                }
            }

            return rewardObject;
        }

        /// <summary>
        /// Tries the sim's inventory first. When verifyLiveDraggingEnabled is true, the object must
        /// also pass World.IsLiveDraggingEnabled. Next it tries the household's shared inventory,
        /// and it destroys the object when neither accepts it, so a created object never stays out
        /// of the world.
        /// </summary>
        public static void AddRewardObjectToInventory(Sim Actor, GameObject rewardObject, bool verifyLiveDraggingEnabled)
        {
            bool success = false;

            if (!(rewardObject is FailureObject))
            {
                success = ((verifyLiveDraggingEnabled == false || World.IsLiveDraggingEnabled(rewardObject.ObjectId)) &&
                           (Actor.Inventory.TryToAdd(rewardObject)));

                if (!success && (Actor.Household != null) && (Actor.Household.SharedFamilyInventory != null))
                {
                    success = Actor.Household.SharedFamilyInventory.Inventory.TryToAdd(rewardObject);

                    if (!success)
                    {
                        rewardObject.Destroy();
                        return;
                    }
                }
            }

            if (!success)
            {
                rewardObject.Destroy();
            }
        }

        /// <summary>
        /// Format "Skill, name, amount". An unknown skill becomes SkillNames.None, and a
        /// non-numeric amount leaves 0.
        /// </summary>
        private static ModifierInfo ParseSkillModifierInfo(List<string> entry)
        {
            if (entry.Count == 3)
            {
                ModifierInfo info = new ModifierInfo();
                info.mType = ModifierType.Skill;
                SkillNames skillName;
                ParserFunctions.TryParseEnum<SkillNames>(entry[1], out skillName, SkillNames.None);
                info.mGuid = (ulong)skillName;
                int.TryParse(entry[2], out info.mAmount);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Builds the win-chance modifiers that CalculateWinModifiers reads. Mood and both
        /// relationship types take "Type, amount". Unknown types and bad amounts are skipped, and
        /// like ParseRewards it returns null when nothing parsed.
        /// </summary>
        public static ArrayList ParseModifiers(XmlDbRow dr, string[] columnKeys, int numRewards)
        {
            ArrayList list = new ArrayList();

            for (int i = 0; i < numRewards; ++i)
            {
                bool good = false;
                List<string> entry = dr.GetStringList(columnKeys[i], ',');
                if (entry.Count > 0)
                {
                    ModifierType type;
                    ParserFunctions.TryParseEnum<ModifierType>(entry[0], out type, ModifierType.Undefined);
                    ModifierInfo info = null;

                    switch (type)
                    {
                        case ModifierType.Skill:
                            info = ParseSkillModifierInfo(entry);
                            good = (info != null);
                            break;
                        case ModifierType.Mood:
                        case ModifierType.RelationshipWithBoss:
                        case ModifierType.RelationshipWithCoworkers:
                            info = new ModifierInfo();
                            info.mType = type;
                            good = int.TryParse(entry[1], out info.mAmount);
                            break;
                        default:
                            break;
                    }

                    if (good)
                    {
                        list.Add(info);
                    }
                }
            }

            if (list.Count == 0)
            {
                return null;
            }

            return list;
        }

        /// <summary>
        /// Determines whether a sim wins an object, based on the chances set in the xml and any occupation modifiers
        /// </summary>
        /// <param name="baseWinChance">value in xml</param>
        /// <param name="modifiersList">any modifiers</param>
        /// <param name="Actor">sim</param>
        public static bool CheckForWin(float baseWinChance, ArrayList modifiersList, Sim Actor)
        {
            //shortcut
            if (baseWinChance >= 100)
            {
                // A base chance of 100 or more wins outright, without rolling and without buff
                // effects.
                return true;
            }
            // Modifiers are added to the base first, then the lucky and unlucky buffs multiply the
            // result. The chance is capped at 100 before the roll, so a base of 50 plus 10 from
            // modifiers, with a lucky multiplier of 1.5, rolls at 90.
            float skillGolfWinRate = CalculateWinModifiers(baseWinChance, modifiersList, Actor);
            //needs to be buffed up a lot beyond the 100% above to seem that much better than sims not feeling extreme
            BuffManager cbm = Actor.BuffManager;
            if (cbm.HasLuckyBuff())
            {
                skillGolfWinRate *= TraitTuning.FeelingLuckyTraitCareerOpportunitySuccessMultiplier;
            }
            if (cbm.HasUnluckyBuff())
            {
                skillGolfWinRate *= TraitTuning.FeelingUnluckyTraitCareerOpportunitySuccessMultiplier;
            }
            return RandomUtil.RandomChance(Math.Min(100, skillGolfWinRate));
        }

        /// <summary>
        /// Each modifier adds a fraction times its mAmount. Mood adds MoodValue/100, the boss adds
        /// liking/100, coworkers add their average liking/100, and a skill adds level/max level. A
        /// skill at level 5 of 10 with amount 20 adds 10. Negative mood or liking lowers the
        /// chance.
        /// </summary>
        private static float CalculateWinModifiers(float baseWinChance, ArrayList modifiersList, Sim Actor)
        {
            //calculate the chance to win, based on the base and any modifiers given
            float chance = baseWinChance;
            if (modifiersList != null)
            {
                foreach (ModifierInfo info in modifiersList)
                {
                    switch (info.mType)
                    {
                        case ModifierType.Mood:
                            chance += (Actor.MoodManager.MoodValue / 100f) * info.mAmount;
                            break;

                        case ModifierType.RelationshipWithBoss:
                            if ((Actor.Occupation != null) && (Actor.Occupation.Boss != null))
                            {
                                Relationship rel = Actor.SimDescription.GetRelationship(Actor.Occupation.Boss, false);
                                if (rel != null)
                                {
                                    chance += (rel.LTR.Liking / 100) * info.mAmount;
                                }
                            }
                            break;

                        case ModifierType.RelationshipWithCoworkers:
                            if (Actor.Occupation != null)
                            {
                                float totalLiking = 0;
                                float totalCoworkers = 0;

                                // Only coworkers the actor is not a stranger to count, and when
                                // there are none the coworker modifier adds nothing.
                                foreach (SimDescription coworker in Actor.Occupation.Coworkers)
                                {
                                    if (!Relationship.AreStrangers(Actor.SimDescription, coworker))
                                    {
                                        Relationship rel = Relationship.Get(Actor.SimDescription, coworker, true);
                                        if (rel != null)
                                        {
                                            totalLiking += rel.LTR.Liking;
                                            ++totalCoworkers;
                                        }
                                    }
                                }

                                if (totalCoworkers > 0)
                                {
                                    chance += ((totalLiking / totalCoworkers) / 100) * info.mAmount;
                                }
                            }
                            break;

                        case ModifierType.Skill:
                            SkillNames skillName = (SkillNames)info.mGuid;
                            Skill skill = Actor.SkillManager.GetElement(skillName);
                            if (skill != null)
                            {
                                chance += ((float)skill.SkillLevel / (float)skill.MaxSkillLevel) * info.mAmount;
                            }

                            break;

                        default:
                            break;
                    }
                }
            }

            return chance;
        }

        /// <summary>
        /// Will find all occults that can be removed - better to use a sim's valid occults and use this array to compare
        /// </summary>
        /// <param name="rewardsList">A list of possible rewards</param>
        /// <param name="occults">The sim's list of current occults</param>
        /// <returns></returns>
        public static bool CanRemoveOccults(ArrayList rewardsList, OccultTypes occults)
        {
            // True when any reward could remove one of the given occult flags. A Buff reward with
            // the literal id below counts as able to remove any occult, and
            // GetOccultsThatCanBeRemoved uses the same literal, so the two must match.
            if (rewardsList != null)
            {
                foreach (RewardInfo Info in rewardsList)
                {
                    if (Info.mType == RewardType.Buff && Info.mGuid == 15559656649237428736ul)
                    {
                        return true;
                    }
                    else if (Info.mType == RewardType.RemoveOccult && (occults & (OccultTypes)Info.mGuid) != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Will find all occults that can be removed - better to use a sim's valid occults and use this array to compare
        /// </summary>
        /// <param name="rewardsList">A list of possible rewards</param>
        /// <returns>OccultTypes that can be removed</returns>
        public static OccultTypes GetOccultsThatCanBeRemoved(ArrayList rewardsList)
        {
            // Unions every occult that the list can remove. The special Buff id contributes the
            // full set named below, and each RemoveOccult reward adds its stored type.
            OccultTypes occults = (OccultTypes)0;

            if (rewardsList != null)
            {
                foreach (RewardInfo info in rewardsList)
                {
                    if (info.mType == RewardType.Buff && info.mGuid == 15559656649237428736ul)
                    {
                        occults |= OccultTypes.Mummy;
                        occults |= OccultTypes.Frankenstein;
                        occults |= OccultTypes.Vampire;
                        occults |= OccultTypes.ImaginaryFriend;
                        occults |= OccultTypes.Unicorn;
                        occults |= OccultTypes.Genie;
                        occults |= OccultTypes.Werewolf;
                        occults |= OccultTypes.Witch;
                        occults |= OccultTypes.PlantSim;
                        occults |= OccultTypes.TimeTraveler;
                    }
                    if (info.mType == RewardType.RemoveOccult)
                    {
                        occults |= (OccultTypes)info.mGuid;
                    }
                }
            }

            return occults;
        }

        /// <summary>
        /// Will find all occults that can be added - you can't have more than one occult at a time right now
        /// </summary>
        /// <param name="rewardsList">A list of possible rewards</param>
        /// <param name="occults">The sim's list of current occults</param>
        /// <returns></returns>
        public static bool CanAddOccults(ArrayList rewardsList, OccultTypes occults)
        {
            // True when any AddOccult reward's type overlaps the given flags. The OccultTypes
            // value is used as a mask of types to ask about.
            if (rewardsList != null)
            {
                foreach (RewardInfo Info in rewardsList)
                {
                    if (Info.mType == RewardType.AddOccult && (occults & (OccultTypes)Info.mGuid) != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Will find all occults that can be added.
        /// </summary>
        /// <param name="rewardsList">A list of possible rewards</param>
        /// <returns>OccultTypes that can be added</returns>
        public static OccultTypes GetOccultsThatCanBeAdded(ArrayList rewardsList)
        {
            // Unions every occult that the list can add. Specific Buff ids map to Werewolf or
            // Vampire, and each AddOccult reward adds its stored type.
            OccultTypes occults = (OccultTypes)0;

            if (rewardsList != null)
            {
                foreach (RewardInfo info in rewardsList)
                {
                    if (info.mType == RewardType.Buff)
                    {
                        if (info.mGuid == 8593712822369258960ul || info.mGuid == 15559656646038734032ul)
                        {
                            occults |= OccultTypes.Werewolf;
                        }
                        if (info.mGuid == 13069728919406188560ul)
                        {
                            occults |= OccultTypes.Vampire;
                        }
                    }
                    if (info.mType == RewardType.AddOccult)
                    {
                        occults |= (OccultTypes)info.mGuid;
                    }
                }
            }

            return occults;
        }

        /// <summary>
        /// Determines if this reward possibly awards a transformation buff that is blocked by the existing transformation buff.
        /// </summary>
        /// <param name="rewardsList">A list of possible rewards</param>
        /// <param name="existingTransformBuff">The sim's current transformation buff</param>
        /// <returns>True if it confers a transformation buff that is blocked, else false</returns>
        public static bool CouldPossiblyAwardATransformationBuffThatGetsBlocked(ArrayList rewardsList, BuffNames existingTransformBuff)
        {
            // True as soon as a direct Buff reward would be blocked by the existing transformation
            // buff, or a RandomBuff list holds a buff that would be. An Undefined existing buff
            // always returns false.
            if (rewardsList != null && existingTransformBuff != BuffNames.Undefined)
            {
                foreach (RewardInfo info in rewardsList)
                {
                    if (info.mType == RewardType.Buff)
                    {
                        if (!BuffTransformation.ShouldBlockByPriority((BuffNames)info.mGuid, existingTransformBuff))
                        {
                            continue;
                        }
                        return true;
                    }
                    else if (info.mType == RewardType.RandomBuff)
                    {
                        BuffListRewardInfo randomInfo = info as BuffListRewardInfo;
                        if (randomInfo != null)
                        {
                            if (randomInfo.CouldPossiblyAwardATransformationBuffThatGetsBlocked(existingTransformBuff))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
