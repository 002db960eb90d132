/*
 * Runs an influence skill that adds or removes a hidden trait as the skill comes and goes. It
 * counts comic books read, trivia wins and online gaming hours, each capped at 999, and shows
 * those counts in the skill journal through three small tracked-stat wrappers. Unlock handlers for
 * levels one to five are kept in a static table filled once and shared by every instance, and are
 * passed to the base class's ExecuteUnlockDelegates. The counters are saved and loaded under fixed
 * hash keys and copied over from another instance by MergeTravelData. Trivia balloon strings read
 * from skill data rows go into a static list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Skills
{
    public class InfluenceSkillNerd : InfluenceSkill, IHasUnlockObjects
    {
        /// <summary>
        /// GetSkillHash returns this value as the identifier for this skill.
        /// </summary>
        private const uint kHashInfluenceSkillNerd = 0x8D47D850;
        /// <summary>
        /// Keys for the three saved counters. ExportContent and ImportContent must use the same key
        /// for each value, or a saved count loads as the default of 0.
        /// </summary>
        private const uint kHashNumberComicBooksRead = 0xC93A0C9D;
        private const uint kHashNumberTriviaChallengesWon = 0x96A73C59;
        private const uint kHashNumberOnlineGamingHours = 0xE6D83C96;

        /// <summary>
        /// UnlockSocialGroupTrait receives this array when the skill reaches level four.
        /// </summary>
        [Tunable]
        [TunableComment("Range: TraitNames.  Description: Suggested Traits of which one will be randomly picked on Socialite Group Level 4 unlock.")]
        public static TraitNames[] kSuggestedTraits = new TraitNames[] { TraitNames.BookWorm, TraitNames.Handy, TraitNames.Genius, TraitNames.ComputerWhiz };
        [Tunable]
        [TunableComment("The amount of nerd influence the LHR will give a sim when purchased.")]
        public static float kNerdInfluenceLHRPoints = 500f;
        #region fields
        private uint mNumberComicBooksRead = 0;
        private uint mNumberTriviaChallengesWon = 0;
        private float mHoursGamesPlayedOnline = 0;
        /// <summary>
        /// Start time of the current online session. StopOnlineGaming adds time only while Ticks is
        /// nonzero and then sets it to 0, so a second stop after the same start adds nothing.
        /// </summary>
        private DateAndTime mGameplayStartTime = DateAndTime.Invalid;
        #endregion
        /// <summary>
        /// Static and keyed by skill level, so one table serves every instance. Key 0 maps to null,
        /// which means level zero has no handler.
        /// </summary>
        protected static Dictionary<uint, UnlockFuncSimDescriptionParam> mUnlockDelegates = new Dictionary<uint, UnlockFuncSimDescriptionParam>();
        /// <summary>
        /// Shared by all instances and only appended to. GetListOfNerdTriviaBalloons returns this
        /// same list object, so changes made by a caller show up everywhere.
        /// </summary>
        protected static List<string> mNerdTriviaBalloons = new List<string>();

        public InfluenceSkillNerd(SkillNames guid)
            : base(guid)
        { }

        public InfluenceSkillNerd()
        { }

        protected override void AddTrait()
        {
            // The trait is added only if the sim lacks it, so calling this again does not add it
            // twice.
            if (!mSkillOwner.TraitManager.HasElement(TraitNames.InfluenceNerd))
            {
                mSkillOwner.TraitManager.AddHiddenElement(TraitNames.InfluenceNerd);
            }
        }

        protected override void RemoveTrait()
        {
            mSkillOwner.TraitManager.RemoveElement(TraitNames.InfluenceNerd);
        }

        #region Stats
        public void AddComicBooksRead()
        {
            ++mNumberComicBooksRead;
            //Max 999.
            if (mNumberComicBooksRead > 999) mNumberComicBooksRead = 999;
        }

        public uint GetComicBooksRead()
        {
            return mNumberComicBooksRead;
        }

        protected void AddTrackedStats()
        {
            // Each call builds a new list and replaces the old one. Calling both InitSkill and
            // CreateSkillJournalInfo therefore leaves three stats, not six.
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new ComicBooksRead(this));
            mTrackedStats.Add(new OnlineGamingHours(this));
            mTrackedStats.Add(new TriviaChallengesWon(this));
        }

        public void AddTriviaChallengesWon()
        {
            ++mNumberTriviaChallengesWon;
            // The count is raised first and then clamped, so a thousandth win still reads 999.
            if (mNumberTriviaChallengesWon > 999) mNumberTriviaChallengesWon = 999;
        }

        public uint GetTriviaChallengesWon()
        {
            return mNumberTriviaChallengesWon;
        }

        public void StartOnlineGaming()
        {
            // A second start before a stop moves the start time forward, and the earlier time is
            // lost.
            mGameplayStartTime = SimClock.CurrentTime();
        }

        public void StopOnlineGaming()
        {
            if (mGameplayStartTime.Ticks != 0)
            {
                // For example, a start at 14:00 and a stop at 16:30 give 2.5 hours added to the
                // total.
                float elapsedHours = SimClock.ElapsedTime(TimeUnit.Hours, mGameplayStartTime);
                mGameplayStartTime.Ticks = 0;
                mHoursGamesPlayedOnline += elapsedHours;
                // The running total is clamped after the add, so 998 plus 2.5 hours stores 999.
                if (mHoursGamesPlayedOnline > 999f) mHoursGamesPlayedOnline = 999;
            }
        }

        public float GetOnlineGamingHours()
        {
            return mHoursGamesPlayedOnline;
        }

        /// <summary>
        /// Each wrapper holds a reference to the skill and reads the live counter when Description
        /// is read, so the journal always shows current values.
        /// </summary>
        private class ComicBooksRead : ITrackedStat
        {
            private InfluenceSkillNerd mSkill;
            public ComicBooksRead(InfluenceSkillNerd skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return mSkill.GetComicBooksRead().ToString();
                }
            }
        }

        private class OnlineGamingHours : ITrackedStat
        {
            private InfluenceSkillNerd mSkill;
            public OnlineGamingHours(InfluenceSkillNerd skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // The cast to int truncates, so 2.9 hours shows as "2".
                    return ((int)mSkill.GetOnlineGamingHours()).ToString();
                }
            }
        }

        private class TriviaChallengesWon : ITrackedStat
        {
            private InfluenceSkillNerd mSkill;
            public TriviaChallengesWon(InfluenceSkillNerd skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return mSkill.GetTriviaChallengesWon().ToString();
                }
            }
        }
        #endregion

        public override void InitSkill()
        {
            // The tracked stats are built before the base initialization runs.
            AddTrackedStats();
            base.InitSkill();
        }

        public override void CreateSkillJournalInfo()
        {
            AddTrackedStats();
        }

        protected override void SkillLevelDecayedText()
        {
            ShowTNSWindow(LocalizeString(mSkillOwner.IsFemale, "NerdSkillLevelDecreaseDialogText", new object[] { mSkillOwner, GetLevelTitleForSim(mSkillOwner) }));
        }

        protected override void RegisterUnlockCallbacks()
        {
            // The table is static, so this check stops a second instance from adding the same keys
            // again. Dictionary.Add throws on a duplicate key.
            if (mUnlockDelegates.Count == 0)
            {
                mUnlockDelegates.Add(0, null);
                mUnlockDelegates.Add(1, new UnlockFuncSimDescriptionParam(NerdUnlockLevelOne));
                mUnlockDelegates.Add(2, new UnlockFuncSimDescriptionParam(NerdUnlockLevelTwo));
                mUnlockDelegates.Add(3, new UnlockFuncSimDescriptionParam(NerdUnlockLevelThree));
                mUnlockDelegates.Add(4, new UnlockFuncSimDescriptionParam(NerdUnlockLevelFour));
                mUnlockDelegates.Add(5, new UnlockFuncSimDescriptionParam(NerdUnlockLevelFive));
            }
        }

        private void NerdUnlockLevelOne(SimDescription simDesc)
        {
            // A video game system goes into the shared household inventory only for a selectable,
            // instantiated sim whose household has none. The unlock notification at the end is
            // shown in every case.
            if ((simDesc != null) && (simDesc.CreatedSim != null) && (simDesc.CreatedSim.IsSelectable) &&
                (simDesc.CreatedSim.Household.SharedFamilyInventory.Inventory.Find<IVideoGameSystem>() == null))
            {
                IGameObject updateGameObject = GlobalFunctions.CreateObjectOutOfWorld("VideoGameSystem", ProductVersion.BaseGame);
                if (updateGameObject != null)
                {
                    simDesc.CreatedSim.Household.SharedFamilyInventory.Inventory.TryToAdd(updateGameObject);
                }
            }

            ShowUnlockTNS(simDesc, "NerdUnlockLevelOne");
        }

        private void NerdUnlockLevelTwo(SimDescription simDesc)
        {
            ShowUnlockTNS(simDesc, "NerdUnlockLevelTwo");
        }

        private void NerdUnlockLevelThree(SimDescription simDesc)
        {
            if (simDesc.CreatedSim != null)
            {
                // The mind-meld event is sent only when the sim exists in the world. The
                // notification is shown either way.
                EventTracker.SendEvent(EventTypeId.kLearnedMindMeld, simDesc.CreatedSim);
            }

            ShowUnlockTNS(simDesc, "NerdUnlockLevelThree");
        }

        private void NerdUnlockLevelFour(SimDescription simDesc)
        {
            ShowUnlockTNS(simDesc, "NerdUnlockLevelFour");
            // The notification is shown first, and then a social group trait from kSuggestedTraits
            // is unlocked.
            UnlockSocialGroupTrait(simDesc, kSuggestedTraits);
        }

        private void NerdUnlockLevelFive(SimDescription simDesc)
        {
            ShowUnlockTNS(simDesc, "NerdUnlockLevelFive");
            // Shows the dream jobs for the sim that is in the world.
            ShowInfluenceDreamJobs(simDesc.CreatedSim);
        }

        protected override void CheckForUnlocks()
        {
            ExecuteUnlockDelegates(mUnlockDelegates);
        }

        public List<string> GetListOfNerdTriviaBalloons()
        {
            return mNerdTriviaBalloons;
        }

        public override bool ParseSkillData(XmlDbTable skillData)
        {
            if (skillData != null)
            {
                string balloonsToSay;
                // Rows whose NerdTriviaBalloons value is null or empty are skipped. Every other
                // row is appended, so parsing the same table twice adds the same strings again.
                foreach (XmlDbRow row in skillData.Rows)
                {
                    balloonsToSay = row.GetString("NerdTriviaBalloons");
                    if (!String.IsNullOrEmpty(balloonsToSay))
                    {
                        mNerdTriviaBalloons.Add(balloonsToSay);
                    }
                }
                // The base parse runs only for a non-null table. A null table returns false
                // without calling it.
                return base.ParseSkillData(skillData);
            }
            else
            {
                return false;
            }
        }

        public override uint GetSkillHash()
        {
            return kHashInfluenceSkillNerd;
        }

        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            // The base data is written first and its return value is ignored, so this method
            // always reports true.
            base.ExportContent(writer);
            writer.WriteUint32(kHashNumberComicBooksRead, mNumberComicBooksRead);
            writer.WriteUint32(kHashNumberTriviaChallengesWon, mNumberTriviaChallengesWon);
            writer.WriteFloat(kHashNumberOnlineGamingHours, mHoursGamesPlayedOnline);
            return true;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            base.ImportContent(reader);
            // Each read falls back to 0 when its key is absent from the stream.
            reader.ReadUint32(kHashNumberComicBooksRead, out mNumberComicBooksRead, 0);
            reader.ReadUint32(kHashNumberTriviaChallengesWon, out mNumberTriviaChallengesWon, 0);
            reader.ReadFloat(kHashNumberOnlineGamingHours, out mHoursGamesPlayedOnline, 0);
            return true;
        }

        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            // The other skill's counts replace the local values rather than being added to them.
            InfluenceSkillNerd nerdskill = (skill as InfluenceSkillNerd);
            mNumberComicBooksRead = nerdskill.mNumberComicBooksRead;
            mNumberTriviaChallengesWon = nerdskill.mNumberTriviaChallengesWon;
            mHoursGamesPlayedOnline = nerdskill.mHoursGamesPlayedOnline;
        }

        public void GrantUnlockObjects()
        {
            // Runs the same unlock path as CheckForUnlocks, handing the shared handler table to
            // the base class.
            CheckForUnlocks();
        }
    }
}
