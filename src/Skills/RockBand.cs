/*
 * Implements a skill that tracks a Sim's band membership and per-band gig history, and shows both
 * in the skill journal. Band membership lives in one RockBandInfo object, and AddBandMember copies
 * its reference into every member's RockBand skill, so roster and name changes made through one
 * member are seen by all. PlayedGig walks that shared roster and calls UpdateGigStats on each
 * member's skill, which adds to that member's per-band-name counters, raises a pay event and
 * grants XP. ExportContent and ImportContent save the gig table through nested writer and reader
 * classes that must agree on field order. Three interactions let a Sim quit the band, rename it,
 * or call members to the lot through a phone.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Controllers;
using Sims3.SimIFace;
using Sims3.UI.ObjectPicker;
using Sims3.UI.Hud;
using Sims3.UI;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// A skill subclass whose state is the band link mBandInfo, the gig table mBandGigsStats keyed
    /// by band name, and the journal flag mOppGigMasterIsNew. The journal lists are built on
    /// demand.
    /// </summary>
    public class RockBand : Skill
    {
        #region  RockBandData
        /// <summary>
        /// Writes the gig table as a flat stream: a version number, the entry count, then the band
        /// name, gig count and total pay for each entry. RockBandPropertyStreamReader reads the
        /// same fields in the same order, so any change here must be mirrored there.
        /// </summary>
        private class RockBandPropertyStreamWriter : PropertyStreamWriter
        {
            public bool Export(Utilities.PairedListDictionary<string, PlayedGigStats> data)
            {
                // A null table writes nothing at all and still reports success, so the child
                // stream is left empty.
                if (data == null)
                {
                    return true;
                }

                // Version 0 is the only layout the reader accepts; it rejects anything higher.
                Int32 version = 0;
                mStream.Write(version);
               

                // The count goes first so the reader knows how many name/count/pay triples follow.
                // For example, two bands write 0, 2, then two triples.
                Int32 numGigs = data.Count;
                mStream.Write(numGigs);
                foreach (KeyValuePair<string, PlayedGigStats> elem in data)
                {
                    mStream.Write(elem.Key);
                    PlayedGigStats playedGigStats = elem.Value;
                    mStream.Write(playedGigStats.NumPlayed);
                    mStream.Write(playedGigStats.TotalPaid);
                }           

                return true;
            }
        }

        /// <summary>
        /// Reads back what RockBandPropertyStreamWriter wrote, field for field.
        /// </summary>
        private class RockBandPropertyStreamReader : PropertyStreamReader
        {
            public bool Import(out Utilities.PairedListDictionary<string, PlayedGigStats> data)
            {
                // The table is allocated before any check, so the out value is an empty, non-null
                // table even when the import fails.
                data = new Utilities.PairedListDictionary<string, PlayedGigStats>();

                if (mStream == null)
                {
                    return false;
                }

                // A version above 0 means a layout this reader does not handle, so it stops and
                // reports failure without reading further.
                Int32 version = mStream.ReadInt32();
               
                if (version > 0)
                {
                    return false;
                }

                // Each loop pass reads exactly one name, one gig count and one pay total, matching
                // the writer.
                Int32 numGigs = mStream.ReadInt32();
                for( Int32 i = 0; i < numGigs; ++i )
                {
                    string bandName = mStream.ReadString();
                    Int32 numPlayed = mStream.ReadInt32();
                    Int32 moneyPaid = mStream.ReadInt32();
                    PlayedGigStats brockBandPlayedGigStats = new PlayedGigStats(numPlayed, moneyPaid);
                    data.Add(bandName, brockBandPlayedGigStats);
                }

                return true;
            }
        }
        #endregion
        /// <summary>
        /// Prefix for every string key built by the LocalizeString overloads and by HeaderInfo.
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Skills/RockBand";
        public enum GenreTypes : int
        {
            Blues,
            Jam,
            Jazz,
            Rock
        };
        [Tunable, TunableComment("Range:  integer  Description:  Max length for band name")]
        public static int kMaxLengthBandName = 15;

        #region  SkillJournalInfo
        /// <summary>
        /// A journal stat line whose text is recomputed from GetTotalGigsPlayed each time
        /// Description is read, so it reflects the current table.
        /// </summary>
        private class TotalGigsPlayed : ITrackedStat
        {
            private RockBand mSkill;

            public TotalGigsPlayed(RockBand skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get { return RockBand.LocalizeString("GigsPlayed", mSkill.GetTotalGigsPlayed()); }
            }
        }

        /// <summary>
        /// A journal entry for the lifetime goal of playing kNumGigsToBecomeGigMaster gigs. It
        /// holds no state of its own and reads and writes through the owning skill.
        /// </summary>
        private class OppGigMaster : ILifetimeOpportunity
        {
            private RockBand mSkill;

            public OppGigMaster(RockBand skill)
            {
                mSkill = skill;
            }

            public string Title
            {
                get { return LocalizeString("GigMasterTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString("GigMasterDescription", kNumGigsToBecomeGigMaster); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString("GigMasterAchieved", mSkill.mSkillOwner); }
            }

            public bool IsNew
            {
                get { return mSkill.mOppGigMasterIsNew; }
                // The flag is stored on the skill, which saves it in ExportContent, so marking the
                // entry as seen survives a save and load.
                set { mSkill.mOppGigMasterIsNew = value; }
            }

            public bool Completed
            {
                // Completion comes from the total across all band names, not from any single band.
                get { return mSkill.OppGigMasterCompleted; }
            }
        }
        #endregion

        /// <summary>
        /// Active topic name that is added to a Sim when it joins or forms a band and removed when
        /// it leaves.
        /// </summary>
        private const string kActiveTopicName = "Rock Band";
        /// <summary>
        /// Property keys for the saved gig-table child and the journal flag. ExportContent and
        /// ImportContent must use the same keys.
        /// </summary>
        private const UInt32 kHashPlayedGigStats = 0xA122D99u; 
        private const uint kHashOppGigMasterIsNew = 0xA122B26u;
        /// <summary>
        /// Cap on band size, counting the owner. The owner is added first, so at most three other
        /// Sims can join; with four members, AddBandMember returns before adding anyone.
        /// </summary>
        private const int kMaxNumMembers = 4;
        

        /// <summary>
        /// Widths of the three journal columns, indexed in the same order as the columns built in
        /// SecondaryTabs: name, gig count, pay.
        /// </summary>
        [Tunable, TunableComment("Description:  Width Sizes for columns in skill journal")]
        static int[] kColumnWidthSize = new int[] { 160, 70, 130 };

        [Tunable, TunableComment("Range:    Description:  Celebrity level difference between two sims (actor level - target level >= this value band is acceptable")]
        public static int kCelebrityLevelToFormBand = -1;

        /// <summary>
        /// Threshold read by OppGigMasterCompleted and shown in the goal's reward text.
        /// </summary>
        [Tunable, TunableComment("Range:  integer  Description:  Number of gigs to satisfy Guitar")]
        static int kNumGigsToBecomeGigMaster = 10;

        [Tunable, TunableComment("Description: Peformance Genre types")]
        public static GenreTypes[] kPerformanceGenreTypes = {GenreTypes.Blues, GenreTypes.Jam, GenreTypes.Jazz, GenreTypes.Rock};

        [Tunable, TunableComment("Description: Jam Genre types")]
        public static GenreTypes[] kJamGenreTypes = { GenreTypes.Blues, GenreTypes.Jam, GenreTypes.Jazz, GenreTypes.Rock };

        [Tunable, TunableComment("Range:  TraitNames  Description:  Traits target sim must have to start a fight if kicked out")]
        public static Sims3.Gameplay.ActorSystems.TraitNames[] kTraitsToStartFight = 
        { Sims3.Gameplay.ActorSystems.TraitNames.Evil, Sims3.Gameplay.ActorSystems.TraitNames.Insane, Sims3.Gameplay.ActorSystems.TraitNames.Grumpy };

        [Tunable, TunableComment("Range:  Opportuninty Names  Description:  If any houshold has a skill opportunity on this lot with this guid instrument interaction will be disabled except for perform gig")]
        public static Sims3.Gameplay.Opportunities.OpportunityNames[] kOppNamesDisableBandInstrumentInteractions =
        { OpportunityNames.EP3_SkillRockBand_Gigs };

        /// <summary>
        /// These journal lists are marked not persistable. They stay null until
        /// CreateSkillJournalInfo fills them, and TrackedStats and LifetimeOpportunities return
        /// them as they are.
        /// </summary>
        [PersistableAttribute(false)]
        List<Sims3.UI.Hud.ITrackedStat> mTrackedStats;

        [PersistableAttribute(false)]
        List<Sims3.UI.Hud.ILifetimeOpportunity> mLifetimeOpportunities;

        /// <summary>
        /// Starts true, so the goal counts as new until OppGigMaster.IsNew is set to false.
        /// </summary>
        private bool mOppGigMasterIsNew = true;

        /// <summary>
        /// Gig history keyed by band name; a Sim keeps one row for every band name it has been
        /// given or played under. It stays null until Clone, ImportContent or ForceNumPlayedGigs
        /// assigns it, and UpdateGigStats and BandNameUpdate leave it untouched while it is null.
        /// </summary>
        PairedListDictionary<string, PlayedGigStats> mBandGigsStats = null;
        /// <summary>
        /// Roster and name of the band. The same object is shared by every member's skill, and null
        /// means the owner is in no band.
        /// </summary>
        RockBandInfo mBandInfo;

        public RockBand()
            : base()
        {
            
        }

        public RockBand(Sims3.Gameplay.Skills.SkillNames guid) : base(guid)
        {   
        }

        /// <summary>
        /// Gender-neutral form: forwards the call with bIsFemale set to false.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return LocalizeString(false, name, parameters);
        }

        /// <summary>
        /// Builds a key such as "Gameplay/Skills/RockBand:GigsPlayed" from the name and passes the
        /// parameters through for substitution.
        /// </summary>
        public static string LocalizeString(bool bIsFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(bIsFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Inserts a sub-path between the prefix and the name: keyAddition "A" and name "B" give
        /// "Gameplay/Skills/RockBand/A:B".
        /// </summary>
        public static string LocalizeString(string keyAddition, bool isFemale, string name, params object[] parameters)
        {
            string key = string.Format("{0}/{1}:{2}", sLocalizationKey, keyAddition, name);
            return Localization.LocalizeString(isFemale, key);
        }

        public override string AdditionalDescription
        {
            get
            {
                // With a band, the base description is replaced by a title plus one bullet line
                // per other member. A band made up of only the owner yields just the title.
                if (mBandInfo != null)
                {
                    string text = "\n\n" + RockBand.LocalizeString("BandMembersListTitle");
                    foreach (SimDescription sim in GetBandMembers())
                    {
                        if (sim == SkillOwner)
                        {
                            continue;
                        }

                        text = text + "\n" + Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/InteriorDesigner/Strings:BulletItem", sim.FullName );
                    }

                    return text;
                }
                else
                {
                    return base.AdditionalDescription;
                }
            }
        }

        /// <summary>
        /// Static entry point for crediting pay through a Sim; nothing happens when the actor has
        /// no RockBand skill.
        /// </summary>
        public static void GiveXpForMoney(Sim actor, int money)
        {
            RockBand rockBand = actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
 
            if (rockBand != null)
            {
                rockBand.UpdateXpForEarningMoney(money);
            }
        }
       
        /// <summary>
        /// The clone starts with an empty gig table, so gig history is not carried over into the
        /// copy.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            RockBand clone = base.Clone(owner) as RockBand;
            clone.mBandGigsStats = new PairedListDictionary<string, PlayedGigStats>();
            return clone as RockBand;
        }
          
        /// <summary>
        /// Rebuilds the table by recording num gigs, each paid 1, through PlayedGig, so each pass
        /// also updates the other members and grants XP. While the owner is in no band, PlayedGig
        /// does nothing and the table stays empty.
        /// </summary>
        public void ForceNumPlayedGigs(int num)
        {
            mBandGigsStats = null;
            mBandGigsStats = new PairedListDictionary<string, PlayedGigStats>();
            for (int i = 0; i < num; i++)
            {
                PlayedGig(1);
            }
        }

        /// <summary>
        /// Sums gig counts over every band name the Sim has played under; for example, rows of 3
        /// and 4 give 7. A null table yields 0.
        /// </summary>
        public int GetTotalGigsPlayed()
        {
            int total = 0;
            if ( mBandGigsStats != null )
            {
                foreach( PlayedGigStats playedGig in mBandGigsStats.Values )
                {
                    total += playedGig.NumPlayed;
                }
            }

            return total;
        }

        /// <summary>
        /// Records one gig for the whole band: first the owner's table, then each other member that
        /// has the skill, all under the current band name with the same pay. For example, a
        /// four-member band paid 100 gives every member's row +1 gig and +100, a pay event, and XP
        /// for 100. Without a band, nothing is recorded.
        /// </summary>
        public void PlayedGig(int paidAmount)
        {
            if (mBandInfo != null)
            {
                UpdateGigStats(paidAmount);

                foreach (SimDescription sim in mBandInfo.BandMemberDescriptions())
                {
                    // The owner is skipped here because its table was already updated above;
                    // otherwise its gig would count twice.
                    if (sim != mSkillOwner)
                    {
                        RockBand bandSkill = sim.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);

                        if (bandSkill != null)
                        {
                            bandSkill.UpdateGigStats(paidAmount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one gig and the pay to the row for the current band name, creating the row on first
        /// use, then raises the pay event and grants XP. Callers must make sure mBandInfo is
        /// non-null, because its name is read first.
        /// </summary>
        private void UpdateGigStats(int paidAmount)
        {
            PlayedGigStats gigs;
            string bandName = mBandInfo.BandName;
            if (mBandGigsStats != null)
            {
                if (mBandGigsStats.TryGetValue(bandName, out gigs))
                {
                    gigs.NumPlayed = gigs.NumPlayed + 1;
                    gigs.TotalPaid = gigs.TotalPaid + paidAmount;
                    // Writing the value back under its key keeps the table current even if
                    // TryGetValue returned a copy.
                    mBandGigsStats[bandName] = gigs;
                }
                else
                {
                    gigs = new PlayedGigStats(1, paidAmount);
                    mBandGigsStats.Add(bandName, gigs);
                }

                // The event needs a live Sim, so it is skipped for a Sim that is not instantiated;
                // XP is still granted.
                Sim playingSim = SkillOwner.CreatedSim;
                if (playingSim != null)
                {
                    EventTracker.SendEvent(new GotPaidEvent(playingSim, (float)paidAmount, GotPaidEvent.PayType.kGig));
                }

                UpdateXpForEarningMoney(paidAmount);
            }
        }



        /// <summary>
        /// Always shown, even before the Sim has played any gig.
        /// </summary>
        public override bool IsVisibleInJournal()
        {
            return true;
        }

        /// <summary>
        /// TrackedStats and LifetimeOpportunities return null until this runs. Each call replaces
        /// both lists with new ones that point back at this skill.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<Sims3.UI.Hud.ITrackedStat>();
            mTrackedStats.Add(new TotalGigsPlayed(this));

            mLifetimeOpportunities = new List<Sims3.UI.Hud.ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new OppGigMaster(this));
        }


        /// <summary>
        /// Builds one journal row per band name. Each row's columns must stay in the order
        /// HeaderInfo uses: name, gig count, total pay. A null table gives a tab with no rows.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                // Create a list of rows
                List<RowInfo> rows = new List<RowInfo>();

                if (mBandGigsStats != null)
                {
               
                    foreach (KeyValuePair<string, PlayedGigStats> elem in mBandGigsStats)
                    {
                        PlayedGigStats gigs = elem.Value;
                        List<ColumnInfo> cols = new List<ColumnInfo>();
                        cols.Add(new TextColumn(elem.Key));
                       
                        cols.Add(new TextColumn(gigs.NumPlayed.ToString()));
                        // The numeric sort value makes the column sort by count, so 10 comes after
                        // 9 instead of before it, as it would when sorted as text.
                        cols[1].SortValue = gigs.NumPlayed;

                        cols.Add(new MoneyColumn(gigs.TotalPaid));

                        rows.Add(new RowInfo(null, cols));
                    }  
                }

                List<TabInfo> tabs = new List<TabInfo>();
                tabs.Add(new TabInfo("coupon", LocalizeString("RockBandInfoTabName"), rows));
                return tabs;
            }
        }

        /// <summary>
        /// Returns the same three headers for every page. Each key is the localization prefix plus
        /// a column name, and widths come from kColumnWidthSize by column index.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            // Create a list of column headers.
            List<HeaderInfo> headerInfos = new List<HeaderInfo>();


            headerInfos.Add(new HeaderInfo(sLocalizationKey + ":BandName", sLocalizationKey + ":BandNameTooltip", kColumnWidthSize[0]));
            headerInfos.Add(new HeaderInfo(sLocalizationKey + ":NumGigsPlayed", sLocalizationKey + ":NumGigsPlayedTooltip", kColumnWidthSize[1]));
            headerInfos.Add(new HeaderInfo(sLocalizationKey + ":TotalPaid", sLocalizationKey + ":TotalPaidTooltip", kColumnWidthSize[2]));

            return headerInfos;
        }

        public override List<Sims3.UI.Hud.ITrackedStat> TrackedStats
        {
            get
            {
                return mTrackedStats;
            }
        }

        public override List<Sims3.UI.Hud.ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mLifetimeOpportunities;
            }
        }

        private bool OppGigMasterCompleted
        {
            get
            {
                // Greater than or equal: with the default of 10, the goal completes on the 10th
                // gig.
                return GetTotalGigsPlayed() >= kNumGigsToBecomeGigMaster;
            }
        }

        /// <summary>
        /// Order matters: base data first, then the journal flag, then the gig table as a child
        /// stream. The child must be adopted before Export writes into it and committed afterwards,
        /// and the result of Export becomes the result of the save.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            if (!base.ExportContent(writer))
            {
                return false;
            }
            writer.WriteBool(kHashOppGigMasterIsNew, mOppGigMasterIsNew);

            RockBandPropertyStreamWriter bandGigWriter = new RockBandPropertyStreamWriter();
            writer.AdoptChild(kHashPlayedGigStats, bandGigWriter);
            bool ret = bandGigWriter.Export(mBandGigsStats);             
            writer.CommitChild();

            return ret;
        }

        public override bool ImportContent(IPropertyStreamReader reader)
        {
            if (!base.ImportContent(reader))
            {
                return false;
            }
            // Keys and order mirror ExportContent.
            reader.ReadBool(kHashOppGigMasterIsNew, out mOppGigMasterIsNew, true);

            RockBandPropertyStreamReader bandGigReader = new RockBandPropertyStreamReader();
            reader.AdoptChild(kHashPlayedGigStats, bandGigReader);
            // The gig import decides the result. Even when it fails, mBandGigsStats is left as an
            // empty table rather than null.
            return bandGigReader.Import(out mBandGigsStats);
        }

        public bool HasBandInfo()
        {
            return (mBandInfo != null);
        }

        /// <summary>
        /// Returns an empty string when the owner is in no band.
        /// </summary>
        public string BandName()
        {
            if (mBandInfo != null)
            {
                return mBandInfo.BandName;
            }

            return string.Empty;
        }

        /// <summary>
        /// Does nothing without a band. Because the RockBandInfo is shared, whatever the rename
        /// changes on it is seen through every member's skill.
        /// </summary>
        public void RenameBandInfo()
        {
            if (mBandInfo != null)
            {
               mBandInfo.RenameBandName();                
            }
        }


        /// <summary>
        /// Gives a new band name a zero row so it appears in the journal before any gig. An
        /// existing row is left alone, so history under that name is kept. Null or empty names and
        /// a null table are ignored.
        /// </summary>
        public void BandNameUpdate(string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }

            if (mBandGigsStats != null && !mBandGigsStats.ContainsKey(newName))
            {
                mBandGigsStats.Add(newName, new PlayedGigStats(0, 0));
            }
        }

        /// <summary>
        /// Adds one Sim to the owner's band, first forming the band with the owner as its first
        /// member if none exists. The new member gets the skill if it lacks it and is pointed at
        /// the very same RockBandInfo object, so both share one roster and name.
        /// </summary>
        public void AddBandMember(SimDescription otherSimDesc)
        {
            if (mBandInfo == null)
            {
                mBandInfo = new RockBandInfo();
                mBandInfo.AddBandMember(SkillOwner.SimDescriptionId);
                Sim mySim = SkillOwner.CreatedSim;
                if (mySim != null)
                {
                    ActiveTopic.AddToSim(mySim, kActiveTopicName);
                }                
            }

            // A full band refuses the new member without any message. A band formed just above has
            // only one member, so it never stops here.
            if (mBandInfo.NumBandMembers >= kMaxNumMembers)
            {
                return;
            }

            mBandInfo.AddBandMember(otherSimDesc.SimDescriptionId);

            Sim otherSim = otherSimDesc.CreatedSim;
            if( otherSim != null )
            {
                ActiveTopic.AddToSim(otherSim, kActiveTopicName);
            }

            SkillManager otherSimSM = otherSimDesc.SkillManager;
            RockBand rockBand = otherSimSM.GetSkill<RockBand>(SkillNames.RockBand);
            if (rockBand == null)
            {
                // A Sim without the skill is given it so it can hold the shared band link and a
                // gig table.
                otherSimSM.AddAutomaticSkill(SkillNames.RockBand);
                rockBand = otherSimSM.GetSkill<RockBand>(SkillNames.RockBand);
            }

            // This copies the reference, not the data: later roster and name changes made through
            // either skill affect both.
            rockBand.mBandInfo = this.mBandInfo;
            // Seeds the joiner's table with a zero row for the current band name.
            rockBand.BandNameUpdate(this.mBandInfo.BandName);
        }

        /// <summary>
        /// Asks the player only when the owner is in a band and belongs to the active household.
        /// Otherwise it returns true, so callers go ahead without a dialog.
        /// </summary>
        public bool ConfirmLeaveGroup()
        {
            if (mBandInfo != null && mSkillOwner.Household == Household.ActiveHousehold)
            {
                return TwoButtonDialog.Show(LocalizeString("ConfirmLeaveGroup", mSkillOwner, mBandInfo.BandName),           
                    Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/Global:Yes"),
                    Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/Global:No"));
            }

            return true;
        }

        /// <summary>
        /// Leaves the band only if the shared roster actually removed the owner. The topic is then
        /// dropped and this skill's link cleared, while the other members keep the shared object
        /// without the owner.
        /// </summary>
        public void RemoveOwnerFromBand()
        {
            if (mBandInfo != null && mBandInfo.RemoveBandMember(mSkillOwner.SimDescriptionId))
            {
                ActiveTopic.RemoveTopicFromSim(mSkillOwner.CreatedSim, kActiveTopicName);
                mBandInfo = null;
            }
        }

        /// <summary>
        /// False whenever the owner has no band.
        /// </summary>
        public bool IsBandMember( SimDescription sd )
        {
            return (mBandInfo != null && mBandInfo.IsBandMember(sd.SimDescriptionId));
        }

        /// <summary>
        /// True when RockBandInfo reports at least one band member in the active household.
        /// </summary>
        public bool IsAnyBandMemberSelectable()
        {
            return (mBandInfo != null && mBandInfo.GetAnyActiveHouseholdBandMember() != null);
        }

        /// <summary>
        /// True only at exactly kMaxNumMembers; having no band counts as not full.
        /// </summary>
        public bool IsBandFull()
        {
            return (mBandInfo != null && mBandInfo.NumBandMembers == kMaxNumMembers);
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no band, so callers must check for it.
        /// </summary>
        public List<SimDescription> GetBandMembers()
        {
            if (mBandInfo != null)
            {
                return mBandInfo.BandMemberDescriptions();
            }
            else
            {
                return null;
            }
        }

        public int GetNumberOfMembers()
        {
            if (mBandInfo != null)
            {
                return mBandInfo.BandMemberDescriptions().Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sends a negative notification about the skill owner to one active-household band member,
        /// then removes the owner from the band. Two members before removal leave one behind, so
        /// the last-member message is used; with three or four members, the plain message is used.
        /// </summary>
        public void BandMemberDied()
        {
            if (mBandInfo != null)
            {
                SimDescription choosenOne = mBandInfo.GetAnyActiveHouseholdBandMember();
                if (choosenOne != null)
                {
                    Sim sim = choosenOne.CreatedSim;
                    if (sim != null)
                    {
                        // Without a live owner Sim, the notification has no target object.
                        ObjectGuid target = ObjectGuid.InvalidObjectGuid;
                        Sim ownerSim = SkillOwner.CreatedSim;
                        if( ownerSim != null )
                        {
                            target = ownerSim.ObjectId;
                        }

                        string localizationKey = string.Empty;
                        if(mBandInfo.NumBandMembers == 2)
                        {
                            localizationKey = "LastBandMemberDied";
                        }
                        else
                        {
                            localizationKey = "BandMemberDied";
                        }
                        
                        string message = LocalizeString(SkillOwner.IsFemale, localizationKey, SkillOwner, mBandInfo.BandName );
                        sim.ShowTNSIfSelectable(message, StyledNotification.NotificationStyle.kGameMessageNegative, ObjectGuid.InvalidObjectGuid, target);
                    }
                }
                // Runs whether or not a notification was shown.
                RemoveOwnerFromBand();
            }
        }

        /// <summary>
        /// A self-targeted interaction that removes the actor from its band, with no confirmation
        /// step of its own.
        /// </summary>
        public class QuitBand : Interaction<Sim, GameObject>
        {
            [DoesntRequireTuning]
            private sealed class Definition : InteractionDefinition<Sim, GameObject, QuitBand>
            {
                protected override bool Test (Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Only offered on the actor itself, and only while the actor is in a band.
                    if (a == target)
                    {
                        RockBand rockBand = a.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
                        if (rockBand != null)
                        {
                            return rockBand.HasBandInfo();
                        }
                    }

                    return false;
                }
            }

            protected override bool Run()
            {
                RockBand rockBand = Actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
                if (rockBand != null)
                {
                    // Clears only the actor's link; the other members keep the band.
                    rockBand.RemoveOwnerFromBand();
                }

                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

        }

        /// <summary>
        /// Lets a band member rename its band, starting from itself, another member, or an object.
        /// </summary>
        public class RenameBand : Interaction<Sim, GameObject>
        {
            protected override bool Run()
            {
                RockBand rockBand = Actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
                if (rockBand != null)
                {
                    rockBand.RenameBandInfo();
                }

                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            private sealed class Definition : InteractionDefinition<Sim, GameObject, RenameBand>
            {
                protected override bool Test (Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    RockBand rockBand = a.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
                    if (rockBand != null && rockBand.HasBandInfo())
                    {
                        // Another Sim must be a band member. An object that is in use counts only
                        // if its first user is a member, and an object not in use passes.
                        if (a != target)
                        {
                            Sim targetSim = target as Sim;
                            if (targetSim != null)
                            {
                                return rockBand.IsBandMember(targetSim.SimDescription);                                
                            }
                            else
                            {
                                if (target.InUse)
                                {
                                    Sim targetUser = target.ActorsUsingMe[0];
                                    return rockBand.IsBandMember(targetUser.SimDescription); 
                                }
                            }
                        }

                        return true;
                    }
                    return false;
                }

                /// <summary>
                /// Places the interaction under the RockBand active-topic menu.
                /// </summary>
                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
                    {
                        Localization.LocalizeString("Gameplay/Excel/SocializingActiveTopics/ActiveTopic:RockBand")
                    };
                }
                
            }
        }

        /// <summary>
        /// Forwards to the phone's call-band interaction, so it works only when the actor carries a
        /// phone that offers one.
        /// </summary>
        public class GetBandMemberToLot : Interaction<Sim, GameObject>
        {
            private sealed class Definition : InteractionDefinition<Sim, GameObject, GetBandMemberToLot>
            {
                protected override bool Test (Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Refuses other Sims as targets; the actor itself or any object passes.
                    Sim targetSim = target as Sim;
                    if ( targetSim != null && a != targetSim  )
                    {
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Once the basic test passes, the result comes from the phone interaction's own
                /// test, run with the phone as the target. No phone, or no call-band interaction,
                /// means failure.
                /// </summary>
                public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    InteractionTestResult result = base.Test(ref parameters, ref greyedOutTooltipCallback);
                    if (IUtil.IsPass(result))
                    {
                        IPhone phone = parameters.Actor.Inventory.Find<IPhone>();
                        if (phone != null)
                        {
                            InteractionDefinition entireBand = phone.GetCallBandToLocation();
                            if (entireBand != null)
                            {
                                // The parameters are retargeted to the phone so the phone
                                // interaction is tested as if it had been chosen on the phone.
                                InteractionInstanceParameters entireBandParams = parameters;
                                entireBandParams.SetInteractionObjectPair(new InteractionObjectPair(entireBand, phone));
                                return entireBand.Test(ref entireBandParams, ref greyedOutTooltipCallback);
                            }
                        }

                        return InteractionTestResult.Def_TestFailed;
                    }

                    return result;
                }

                public override string[] GetPath(bool isFemale)
                {
                    return new string[]
                    {
                        Localization.LocalizeString("Gameplay/Excel/SocializingActiveTopics/ActiveTopic:RockBand")
                    };
                }

            }

            /// <summary>
            /// Queues the phone interaction next, with this interaction's priority, autonomy and
            /// cancel setting. Returns true even if nothing was queued.
            /// </summary>
            protected override bool Run()
            {
                IPhone phone = Actor.Inventory.Find<IPhone>();
                if (phone != null)
                {
                    InteractionDefinition interactionDef = phone.GetCallBandToLocation();
                    if (interactionDef != null)
                    {
                        Actor.InteractionQueue.AddNext(interactionDef.CreateInstance(phone, Actor, GetPriority(), this.Autonomous, this.CancellableByPlayer));
                    }
                }

                return true;
            }

            public static readonly InteractionDefinition Singleton = new Definition();

        }
    }
}
