/*
 * BandSkill is the shared base for instrument skills that tracks which compositions a Sim knows,
 * split into normal and master lists, along with play, money, venue and watch counters.
 * ParseSkillData fills the subclass-supplied Tracks and MasterTracks pools. SkillLeveledUp,
 * CompositionLearned and the lifetime opportunities move entries from those pools into the known
 * lists. MadeTips adds trait and star bonuses to tips, updates the counters and re-tests
 * opportunities, whose Completed getters can themselves grant a master track. ExportContent saves
 * the known lists as audio clip names and ImportContent resolves them back through GetComposition,
 * so the pools must be parsed before a save is read.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Skills;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Base class for band instrument skills.
    /// </summary>
    public abstract class BandSkill : MusicSkill
    {
        #region Encoding definitions

        // Since Skill is IPersistable (and we store a list of hashes and bools), we need to do our own encoding and decoding.
        const uint kHashGuitarSkill = 0xB0125186u;
        /// <summary>
        /// Keys under which ExportContent writes and ImportContent reads each field. Each key must
        /// stay unique within the stream and stable across saves, because a changed key makes
        /// ImportContent fall back to the defaults it passes.
        /// </summary>
        const uint kHashKnownCompositionsClips = 0x5F9F6E90u;
        const uint kHashKnownMasterCompositionsClips = 0xCE44C8D2u;
        const uint kHashNumberOfCompositionsPlayed = 0x30CA89CDu;
        const uint kHashMoneyMadeFromGuitarPlaying = 0x796091ACu;
        const uint kHashNumberOfVenuesPlayed = 0xC7179D28u;
        const uint kHashNumberTimesWatched = 0xCE46B6AAu;

        /// <summary>
        /// These bool keys pair with the latch and IsNew fields below. On read, the IsNew flags
        /// default to true and the latches default to false.
        /// </summary>
        const uint kHashIsMasterGuitarist = 0x93AEA923u;            // bool
        const uint kHashIsMoneyMaker = 0x04D58339u;            // bool
        const uint kHashMasterGuitaristIsNew = 0xE342083Bu;            // bool
        const uint kHashGuitarStarIsNew = 0xC8EE9573u;            // bool
        const uint kHashMoneyMakerIsNew = 0x884826A9u;            // bool

        #endregion

        #region Variables

        /// <summary>
        /// Number of MoneyEarned calls, each counted as one venue played, that GuitarStar.Completed
        /// requires.
        /// </summary>
        [Tunable]
        static int kVenuesPlayedForLifetimeOpp = 10;
        /// <summary>
        /// Total tip earnings, including bonuses, that MoneyMaker.Completed compares
        /// mMoneyMadeFromGuitarPlaying against.
        /// </summary>
        [Tunable]
        static int kMoneyMadeForLifetimeOpp = 10000;
        /// <summary>
        /// Only the part above 1 is paid as extra in MadeTips once GuitarStar is complete, so 1.5
        /// adds half of each tip.
        /// </summary>
        [Tunable]
        static float kTipMultiplierForStar = 1.5f;


        /// <summary>
        /// List of non-hidden compositions known to Sim.
        /// These are persisted manually.
        /// </summary>
        List<Guitar.Composition> mKnownCompositions = null;
        /// <summary>
        /// Subclass-supplied pool of master compositions. ParseSkillData appends to whatever list
        /// this returns, so it must return the same instance on every read or the parsed entries
        /// are lost.
        /// </summary>
        protected abstract List<Guitar.Composition> MasterTracks { get; }

        /// <summary>
        /// Returns the field itself, so callers see later additions and can modify the list. It
        /// stays null until Clone, ImportContent or MergeTravelData assigns it.
        /// </summary>
        public ICollection<Guitar.Composition> KnownCompositions => mKnownCompositions;

        /// <summary>
        /// Pool of non-master compositions. SkillLeveledUp unlocks from it, and MasterGuitarist and
        /// CompositionsKnown compare against its count.
        /// </summary>
        protected abstract List<Guitar.Composition> Tracks { get; }

        /// <summary>
        /// Starts as an empty list, unlike mKnownCompositions. Clone, ImportContent and
        /// MergeTravelData all replace it.
        /// </summary>
        List<Guitar.Composition> mKnownMasterCompositions = new List<Guitar.Composition>();
        public ICollection<Guitar.Composition> KnownMasterCompositions => mKnownMasterCompositions;

        /// <summary>
        /// A master track for which this returns true is avoided by GrantUnknownMasterTrack's
        /// random pick, and its sheet music is ignored by GetUnlearnedSheetMusic.
        /// </summary>
        protected abstract bool IsOpportunityTrack(Guitar.Composition comp);

        /// <summary>
        /// SkillLeveledUp appends "_playg" through "_playk" to this prefix to find the clips
        /// unlocked at levels 6 to 10.
        /// </summary>
        protected abstract string CompositionPrefix { get; }

        /// <summary>
        /// Name of the object added to the inventory of non-selectable Sims in OnSkillAddition,
        /// paired with MedatorInstanceProductVersionForNpcObject.
        /// </summary>
        protected abstract string MedatorInstanceNameForNpcObject { get; }

        /// <summary>
        /// Source of all journal, tab and notice text here. The parameters fill the localized
        /// string.
        /// </summary>
        protected abstract string LocalizeSkillString(string name, params object[] parameters);



        /// <summary>
        /// The number of compositions played by this skill.
        /// </summary>
        int mNumberOfCompositionsPlayed = 0;

        /// <summary>
        /// The number of simoleons made by this skill.
        /// </summary>
        int mMoneyMadeFromGuitarPlaying = 0;

        /// <summary>
        /// The number of venues where this skill owner has played.
        /// </summary>
        int mNumberOfVenuesPlayed = 0;

        /// <summary>
        /// The number of times the skill owner was watched playing.
        /// </summary>
        int mNumberTimesWatched = 0;

        /// <summary>
        /// Has this skill owner played all master compositions?
        /// </summary>
        bool mIsMasterGuitarist = false;
        /// <summary>
        /// Backs MasterGuitarist.IsNew and is persisted with the other flags.
        /// </summary>
        bool mMasterGuitaristIsNew = true;

        /// <summary>
        /// Has this skill owner play more than 10 gigs?
        /// </summary>
        bool mGuitarStarIsNew = true;

        /// <summary>
        /// Has this skill owner made 10,000 simoleons on tips?
        /// </summary>
        bool mIsMoneyMaker = false;
        /// <summary>
        /// Backs MoneyMaker.IsNew. The mIsMoneyMaker latch above is set the first time
        /// MoneyMaker.Completed grants its master track.
        /// </summary>
        bool mMoneyMakerIsNew = true;

        /// <summary>
        /// Not saved. It is built by CreateSkillJournalInfo and stays null until then.
        /// </summary>
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats = null;
        /// <summary>
        /// List order is relied on: MadeTips reads index 1 as the GuitarStar opportunity.
        /// </summary>
        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities = null;
        #endregion

        #region Setup

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="guid">guid</param>
        public BandSkill(SkillNames guid)
            : base(guid)
        {
        }

        protected BandSkill()
            : base()
        { }
        /// <summary>
        /// Parse skill compositions XML
        /// </summary>
        /// <param name="skillData">Skill data XML</param>
        /// <returns>Success</returns>
        public override bool ParseSkillData(XmlDbTable skillData)
        {
            // A null table returns false and adds nothing. Otherwise every row becomes a new
            // composition with no duplicate check, so parsing the same table twice doubles the
            // pools.
            if (skillData != null)
            {
                foreach (XmlDbRow element in skillData.Rows)
                {
                    // Each row supplies the CompositionName, AudioClipName and IsMaster columns,
                    // and the table's Name is passed with every row.
                    Guitar.Composition comp = new Guitar.Composition(skillData.Name, element["CompositionName"], element["AudioClipName"], ParserFunctions.ParseBool(element["IsMaster"]));

                    // The parsed IsMaster flag alone decides which pool receives the composition.
                    if (comp.IsMasterTrack)
                    {
                        MasterTracks.Add(comp);

                    }
                    else
                    {
                        Tracks.Add(comp);
                    }

                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Subclasses can override this to pair a different product version with the NPC object
        /// name.
        /// </summary>
        protected virtual Sims3.SimIFace.ProductVersion MedatorInstanceProductVersionForNpcObject
            => ProductVersion.BaseGame;

        /// <summary>
        /// Sets up initial skill.
        /// </summary>
        public override void InitSkill()
        {
            // The xylophone boost applies to every instrument. The switch then adds the matching
            // childhood-instrument boost, and any guid not listed falls into the default branch
            // with Guitar and gets the child guitar boost. Both boosts run before the base
            // initialisation.
            DoSkillBoostFromPreviousSkill(SkillNames.Xylophone);
            switch (Guid)
            {
                case SkillNames.Guitar:
                default:
                    DoAdditionalSkillBoostFromPreviousSkill(SkillNames.ChildGuitar);
                    break;
                case SkillNames.Piano:
                    DoAdditionalSkillBoostFromPreviousSkill(SkillNames.ChildPiano);
                    break;
                case SkillNames.Drums:
                    DoAdditionalSkillBoostFromPreviousSkill(SkillNames.ChildDrums);
                    break;
                case SkillNames.BassGuitar:
                    DoAdditionalSkillBoostFromPreviousSkill(SkillNames.ChildBassGuitar);
                    break;
            }

            base.InitSkill();
        }

        /// <summary>
        /// Called when the skill is added to Sims.
        /// </summary>
        public override void OnSkillAddition(bool suppressTNS)
        {
            // Each trait adds its multiplier minus one to the gain modifier, so a multiplier of
            // 1.5 adds 0.5. When a Sim has both traits, the two amounts add together.
            if (SkillOwner.TraitManager.HasElement(TraitNames.Artistic))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(mSkillGuid, TraitTuning.ArtisticTraitSimGuitarSkillMultiplier - 1f);
            }

            if (SkillOwner.TraitManager.HasElement(TraitNames.Virtuoso))
            {
                SkillOwner.SkillManager.AddToSkillGainModifier(mSkillGuid, TraitTuning.VirtuosoTraitSimGuitarSkillMultiplier - 1f);
            }

            int juiceBox;
            // When notices are allowed and a xylophone boost applied, this shows its own notice
            // and then sets suppressTNS. That flag is passed to the base call, so the Sim sees one
            // notice instead of two.
            if (!suppressTNS && SkillBoostFromPreviousSkill(SkillNames.Xylophone, out juiceBox))
            {
                string text = LocalizeSkillString("SkillLearnedBoostFromXylophoneText", new object[] { SkillOwner.CreatedSim, SkillLevel });
                ShowTNSWindow(text);
                suppressTNS = true;
            }

            // Only non-selectable Sims that are not currently travelling receive the object.
            // Selectable or travelling Sims get nothing here.
            if (SkillOwner.CreatedSim is Sim owner && !owner.IsSelectable && !GameStates.IsIdTravelling(owner.SimDescription.SimDescriptionId))
            {
                owner.TryAddObjectToInventory(MedatorInstanceNameForNpcObject, MedatorInstanceProductVersionForNpcObject);
            }

            base.OnSkillAddition(suppressTNS);
        }

        /// <summary>
        /// Specific code for when a skill has leveled up.
        /// </summary>
        public override void SkillLeveledUp()
        {
            // The key stays empty for levels outside 6 to 10. In that case the search and the
            // opportunity test below are skipped entirely.
            string compositionKey = "";
            switch (SkillLevel)
            {
                case 6:
                    compositionKey = CompositionPrefix + "_playg";
                    break;
                case 7:
                    compositionKey = CompositionPrefix + "_playh";
                    break;
                case 8:
                    compositionKey = CompositionPrefix + "_playi";
                    break;
                case 9:
                    compositionKey = CompositionPrefix + "_playj";
                    break;
                case 10:
                    compositionKey = CompositionPrefix + "_playk";
                    // At level 10 a Virtuoso Sim is also granted one random unknown master track,
                    // in addition to the normal tracks unlocked by "_playk".
                    if (mSkillOwner.TraitManager.HasElement(TraitNames.Virtuoso))
                    {
                       GrantUnknownMasterTrack();
                    }
                    break;
            }

            // search for compositions
            if (compositionKey.Length > 0)
            {
                // We can just search compositions for the key.
                foreach (Guitar.Composition comp in Tracks)
                {
                    // Matching is by substring, so one level unlocks every track whose clip name
                    // contains the key; the prefix "x" at level 6 matches both "x_playg1" and
                    // "x_playg2". Tracks already known are skipped, so no duplicate is added and
                    // no repeat event is sent.
                    if (comp.AudioClip.Contains(compositionKey) && !mKnownCompositions.Contains(comp))
                    {
                        mKnownCompositions.Add(comp);
                        // The composition is learned even when the Sim is not instantiated. Only
                        // the event is skipped.
                        if (SkillOwner.CreatedSim != null)
                        {
                            // The event type follows the composition's own instrument. Any
                            // instrument not listed keeps the guitar event.
                            EventTypeId type = EventTypeId.kLearnedComposition;
                            SkillNames instrument = comp.InstrumentSkillNameKey;
                            switch (instrument)
                            {
                                case SkillNames.Guitar:
                                    type = EventTypeId.kLearnedComposition;
                                    break;
                                case SkillNames.BassGuitar:
                                    type = EventTypeId.kLearnedBassComposition;
                                    break;
                                case SkillNames.Drums:
                                    type = EventTypeId.kLearnedDrumsComposition;
                                    break;
                                case SkillNames.Piano:
                                    type = EventTypeId.kLearnedPianoComposition;
                                    break;
                            }

                            Event evt = new BandEvent(type, SkillOwner.CreatedSim, null, instrument);

                            EventTracker.SendEvent(evt);
                        }
                    }
                }

                // Runs after the new tracks are added, so an opportunity that counts known tracks
                // sees them. It only runs at levels that could unlock something.
                TestForNewLifetimeOpp();
            }

            base.SkillLeveledUp();
        }

        #endregion

        #region Gameplay

        public override void MoneyEarned(int money)
        {
            // Every gig payout counts as one venue toward GuitarStar. It is then handled like a
            // venue tip, bonuses included.
            mNumberOfVenuesPlayed++;
            MadeTips(money, true);
        }
        #endregion
        #region Cloning
        /// <summary>
        /// Clone this skill with empty composition lists.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            // The clone gets new, empty composition lists instead of sharing this skill's lists.
            // The cast assumes the base clone returns a BandSkill.
            BandSkill skill = base.Clone(owner) as BandSkill;

            skill.mKnownCompositions = new List<Guitar.Composition>();
            skill.mKnownMasterCompositions = new List<Guitar.Composition>();
            return skill;
        }
        #endregion

        /// <summary>
        /// Adds every track from both pools without creating duplicates. It changes no counters or
        /// flags and sends no events.
        /// </summary>
        public void GrantAllTracksAndMasterTracks()
        {
            foreach (Guitar.Composition comp in Tracks)
            {
                if (!mKnownCompositions.Contains(comp))
                {
                    mKnownCompositions.Add(comp);
                }
            }

            foreach (Guitar.Composition comp in MasterTracks)
            {
                if (!mKnownMasterCompositions.Contains(comp))
                {
                    mKnownMasterCompositions.Add(comp);
                }
            }
        }

        /// <summary>
        /// Searches the normal pool first, then the master pool, and returns the first exact clip
        /// match or null. ImportCompositions and CompositionLearned use it to turn clip names back
        /// into compositions.
        /// </summary>
        public Guitar.Composition GetComposition(string audioClip)
        {
            foreach (Guitar.Composition comp in Tracks)
            {
                if (comp.AudioClip == audioClip)
                {
                    return comp;
                }
            }
            foreach (Guitar.Composition comp in MasterTracks)
            {
                if (comp.AudioClip == audioClip)
                {
                    return comp;
                }
            }
            return null;
        }

        /// <summary>
        /// Grants at most one master track. If the first random pick is an opportunity track, it is
        /// removed and one more pick is made from the rest without checking again. With unknown
        /// tracks {A, B}, where B is an opportunity track, picking B leads to A being granted. If B
        /// is the only unknown track, nothing is granted.
        /// </summary>
        void GrantUnknownMasterTrack()
        {
            // Works on a copy so that the removals below leave MasterTracks intact.
            List<Guitar.Composition> unknownMasterTracks = new List<Guitar.Composition>(MasterTracks);

            if (mKnownMasterCompositions != null)
            {
                foreach (Guitar.Composition comp in mKnownMasterCompositions)
                {
                    unknownMasterTracks.Remove(comp);
                }
            }

            if (unknownMasterTracks.Count > 0)
            {
                Guitar.Composition comp = RandomUtil.GetRandomObjectFromList(unknownMasterTracks);
                if (IsOpportunityTrack(comp))
                {
                    unknownMasterTracks.Remove(comp);
                    if (unknownMasterTracks.Count == 0)
                    {
                        return;
                    }
                    comp = RandomUtil.GetRandomObjectFromList(unknownMasterTracks);
                }
                mKnownMasterCompositions.Add(comp);
            }
        }

        /// <summary>
        /// Files the composition in the master or normal list according to its IsMasterTrack flag.
        /// An unrecognised clip is ignored, and the opportunity test is skipped too.
        /// </summary>
        public override void CompositionLearned(string audioClip)
        {
            Guitar.Composition comp = GetComposition(audioClip);
            if (comp != null)
            {
                List<Guitar.Composition> list = mKnownCompositions;
                if (comp.IsMasterTrack)
                {
                    list = mKnownMasterCompositions;
                }
                if (!list.Contains(comp))
                {
                    list.Add(comp);
                }
                TestForNewLifetimeOpp();
            }
        }

        /// <summary>
        /// Only this skill's sheets that are not opportunity tracks are considered. maxKnown tracks
        /// the highest-level such sheet, whether learned or not.
        /// </summary>
        public SheetMusicData GetUnlearnedSheetMusic()
        {
            SheetMusicData maxKnown = null;
            List<SheetMusicData> unlearnedSheets = new List<SheetMusicData>();
            foreach (SheetMusicData current in BookData.SheetMusicDataList.Values)
            {
                if (current.SkillName == mSkillGuid && !IsOpportunityTrack(current.Composition))
                {
                    if (maxKnown == null || current.SkillLevel > maxKnown.SkillLevel)
                    {
                        maxKnown = current;
                    }
                    if (!mKnownCompositions.Contains(current.Composition))
                    {
                        unlearnedSheets.Add(current);
                    }
                }
            }
            // When every eligible sheet is already known, the highest-level one is returned. If no
            // sheet is eligible at all, this is null.
            if (unlearnedSheets.Count == 0)
            {
                return maxKnown;
            }
            // Sorts in ascending skill level. List.Sort is unstable, so sheets with equal levels
            // can end up in any order.
            unlearnedSheets.Sort((SheetMusicData x, SheetMusicData y) => x.SkillLevel - y.SkillLevel);
            int i;
            for (i = 0; i < unlearnedSheets.Count; i++)
            {
                if (unlearnedSheets[i].SkillLevel > SkillLevel)
                {
                    break;
                }
            }
            // With Sim level 4 and unlearned sheets at levels 5 and 7, i stays 0, so the lowest
            // sheet, level 5, is returned even though it is above the Sim's level.
            if (i == 0)
            {
                return unlearnedSheets[0];
            }
            // With Sim level 4 and unlearned levels 2, 3 and 6, i stops at 2. The level-6 sheet is
            // cut off and the result is a random choice between the level-2 and level-3 sheets.
            if (i != unlearnedSheets.Count)
            {
                unlearnedSheets.RemoveRange(i, unlearnedSheets.Count - i);
            }
            return RandomUtil.GetRandomObjectFromList(unlearnedSheets);
        }

        /// <summary>
        /// Each bonus is computed from the base tip on its own and truncated, so bonuses add rather
        /// than compound. For a tip of 101 with the star bonus at 1.5, the extra is (int)(101 ×
        /// 0.5) = 50. Only the extra is added to funds here, but both counters record tip plus
        /// extra.
        /// </summary>
        public override void MadeTips(int tip, bool wasFromVenue)
        {
            int extra = 0;
            if (mSkillOwner.TraitManager.HasElement(TraitNames.Virtuoso))
            {
                extra += (int)(tip * (TraitTuning.VirtuosoTraitSimGuitarCashMultiplier - 1f));
            }

            // Requires CreateSkillJournalInfo to have run first, because index 1 is the GuitarStar
            // entry it adds second.
            if (mLifetimeOpportunities[1].Completed)
            {
                extra += (int)(tip * (kTipMultiplierForStar - 1f));
            }

            // A tuned multiplier below 1 would make extra negative. The clamp keeps this from
            // taking funds away.
            extra = Math.Max(0, extra);
            // now we give the extra money to the skill owner
            mSkillOwner.ModifyFunds(extra);
            // The counted total includes the bonus, so bonuses also move the Sim toward the
            // MoneyMaker threshold.
            mMoneyMadeFromGuitarPlaying += tip + extra;
            mTipsCurrentGig += tip + extra;
            // Non-venue tips raise a tips event that carries this skill. Venue money raises a
            // gig-money event instead.
            if (!wasFromVenue)
            {
                // Let's just send an event to bump the tips meter -- don't create a wavy money bill.
                EventTracker.SendEvent(new BandIncrementalEvent(EventTypeId.kGotTips, SkillOwner.CreatedSim, null, tip + extra, this));
            }
            else
            {
                EventTracker.SendEvent(new IncrementalEvent(EventTypeId.kGotMoneyFromGig, SkillOwner.CreatedSim, null, tip + extra));
            }

            TestForNewLifetimeOpp();
        }

        public Guitar.Composition GetRandomComposition(bool preferMasterTrack)
        {
            List<Guitar.Composition> list;

            // The preference only has an effect once a master track is known. Without one, the
            // pick always comes from the normal list.
            if (mKnownMasterCompositions.Count > 0)
            {
                if (preferMasterTrack)
                {
                    list = mKnownMasterCompositions;
                }
                else
                {
                    // Builds a copy so that mixing in master tracks leaves mKnownCompositions
                    // unchanged.
                    list = new List<Guitar.Composition>(mKnownCompositions);
                    list.AddRange(mKnownMasterCompositions);
                }
            }
            else
            {
                list = mKnownCompositions;
            }

            return RandomUtil.GetRandomObjectFromList(list);
        }

        public override void CompositionPlayed()
        {
            mNumberOfCompositionsPlayed++;
        }

        /// <summary>
        /// get number of compositions Sim played in life
        /// </summary>
        public int NumberCompositionsPlayed()
        {
            return mNumberOfCompositionsPlayed;
        }

        /// <summary>
        /// get number of compositions Sim learned to play in life
        /// </summary>
        public int NumberCompositionsKnown()
        {
            // Counts both known lists; this is the total shown by the journal.
            return mKnownCompositions.Count + mKnownMasterCompositions.Count;
        }

        /// <summary>
        /// Somebody was listening to this Sim play.
        /// </summary>
        public override void BeingWatched()
        {
            mNumberTimesWatched++;
        }

        #region Journal

        /// <summary>
        /// Null until CreateSkillJournalInfo has built the journal entries.
        /// </summary>
        public override List<ITrackedStat> TrackedStats => mTrackedStats;

        public override List<ILifetimeOpportunity> LifetimeOpportunities => mLifetimeOpportunities;

        #endregion

        #region Picker
        /// <summary>
        /// Generate the info for the secondary picker tabs.
        /// </summary>
        public override List<TabInfo> SecondaryTabs
        {
            get
            {
                // Builds a single tab with one text row per known composition, listing normal
                // tracks first and then master tracks.
                List<RowInfo> compTabInfo = new List<RowInfo>();

                foreach (Guitar.Composition comp in mKnownCompositions)
                {
                    List<ColumnInfo> columnInfoList = new List<ColumnInfo>();
                    columnInfoList.Add(new TextColumn(comp.Name));
                    compTabInfo.Add(new RowInfo(null, columnInfoList));
                }

                foreach (Guitar.Composition comp in mKnownMasterCompositions)
                {
                    List<ColumnInfo> columnInfoList = new List<ColumnInfo>();
                    columnInfoList.Add(new TextColumn(comp.Name));
                    compTabInfo.Add(new RowInfo(null, columnInfoList));
                }

                return new List<TabInfo>(new TabInfo[]
                {
                    new TabInfo("coupon", LocalizeSkillString("CompositionsTabName"), compTabInfo)
                });
            }
        }

        /// <summary>
        /// The page number is ignored, and the same Guitar string keys serve as the header for
        /// every instrument.
        /// </summary>
        public override List<HeaderInfo> HeaderInfo(int page)
        {
            return new List<HeaderInfo>
            {
                new HeaderInfo("Gameplay/Skills/Guitar:CompositionName", "Gameplay/Skills/Guitar:CompositionNameTooltip")
            };
        }
        /// <summary>
        /// Rebuilds both journal lists from scratch. The opportunity order MasterGuitarist,
        /// GuitarStar, MoneyMaker is relied on by MadeTips.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new CompositionsKnown(this));
            mTrackedStats.Add(new CompositionsPlayed(this));
            mTrackedStats.Add(new MoneyMade(this));
            mTrackedStats.Add(new TimesWatched(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new MasterGuitarist(this));
            mLifetimeOpportunities.Add(new GuitarStar(this));
            mLifetimeOpportunities.Add(new MoneyMaker(this));
        }

        #endregion
        #region Persistence

        #region Tracked Stats
        class CompositionsKnown : ITrackedStat
        {
            BandSkill mSkill;

            public CompositionsKnown(BandSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    // The denominator is the number of normal tracks plus the number of known
                    // master tracks. For 6 of 10 normal tracks known and 2 master tracks known,
                    // the result is 8 / 12 ≈ 0.667, which rounds to 0.67 and shows as 67. With no
                    // tracks and no masters known, 0 / 0 gives NaN.
                    int knownCount = mSkill.mKnownMasterCompositions.Count;
                    double known = mSkill.mKnownCompositions.Count + knownCount;
                    double all = mSkill.Tracks.Count + knownCount;

                    double percent = known / all;
                    // Rounding to two places before multiplying by 100 yields a whole-number
                    // percentage.
                    percent = Math.Round(percent, 2) * 100.0f;

                    return mSkill.LocalizeSkillString("CompositionsLearned", new object[] { percent });
                }
            }
        }

        /// <summary>
        /// Shows the counter that CompositionPlayed increments.
        /// </summary>
        class CompositionsPlayed : ITrackedStat
        {
            BandSkill mSkill;

            public CompositionsPlayed(BandSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return mSkill.LocalizeSkillString("CompositionsPlayed", new object[] { mSkill.mNumberOfCompositionsPlayed });
                }
            }
        }

        /// <summary>
        /// Shows total tip earnings, bonuses included, as counted by MadeTips.
        /// </summary>
        class MoneyMade : ITrackedStat
        {
            BandSkill mSkill;

            public MoneyMade(BandSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return mSkill.LocalizeSkillString("MoneyMade", new object[] { mSkill.mMoneyMadeFromGuitarPlaying });
                }
            }
        }

        /// <summary>
        /// Shows the counter that BeingWatched increments.
        /// </summary>
        class TimesWatched : ITrackedStat
        {
            BandSkill mSkill;

            public TimesWatched(BandSkill skill)
            {
                mSkill = skill;
            }

            public string Description
            {
                get
                {
                    return mSkill.LocalizeSkillString("TimesWatched", new object[] { mSkill.mNumberTimesWatched });
                }
            }
        }
        #endregion

        #region Lifetime Opportunities
        class MasterGuitarist : ILifetimeOpportunity
        {
            BandSkill mSkill;

            public MasterGuitarist(BandSkill skill)
            {
                mSkill = skill;
            }
            public string Title
            {
                get
                {
                    return mSkill.LocalizeSkillString("MasterGuitaristTitle");
                }
            }
            public string RewardDescription
            {
                get
                {
                    return mSkill.LocalizeSkillString("MasterGuitaristDescription");
                }
            }
            public string AchievedDescription
            {
                get
                {
                    return mSkill.LocalizeSkillString("MasterGuitaristAchieved", new object[] { mSkill.mSkillOwner });
                }
            }
            /// <summary>
            /// Reading this property has a side effect. The first read after the known normal count
            /// reaches the pool size grants one master track and latches mIsMasterGuitarist, and
            /// later reads return true without granting again. The comparison uses counts only, not
            /// which tracks are known.
            /// </summary>
            public bool Completed
            {
                get
                {
                    if (!mSkill.mIsMasterGuitarist)
                    {
                        if (mSkill.mKnownCompositions.Count < mSkill.Tracks.Count)
                        {
                            return false;
                        }
                        else
                        {
                            // You've learned all the normal compositions, grant a master track.
                            mSkill.GrantUnknownMasterTrack();
                            mSkill.mIsMasterGuitarist = true;
                        }
                    }
                    return true;
                }
            }
            public bool IsNew
            {
                get
                {
                    return mSkill.mMasterGuitaristIsNew;
                }
                set
                {
                    mSkill.mMasterGuitaristIsNew = value;
                }
            }
        }

        /// <summary>
        /// Completion has no latch: it is recomputed from the venue counter on every read, and it
        /// also enables the star tip bonus in MadeTips.
        /// </summary>
        class GuitarStar : ILifetimeOpportunity
        {
            BandSkill mSkill;

            public GuitarStar(BandSkill skill)
            {
                mSkill = skill;
            }
            public string Title
            {
                get
                {
                    return mSkill.LocalizeSkillString("GuitarStarTitle");
                }
            }
            public string RewardDescription
            {
                get
                {
                    // Passes the tuned venue count so the reward text can show the threshold.
                    return mSkill.LocalizeSkillString("GuitarStarDescription", kVenuesPlayedForLifetimeOpp);
                }
            }
            public string AchievedDescription
            {
                get
                {                    return mSkill.LocalizeSkillString("GuitarStarAchieved", new object[] { mSkill.mSkillOwner });
                }
            }
            public bool Completed
            {
                get
                {
                    return mSkill.mNumberOfVenuesPlayed >= kVenuesPlayedForLifetimeOpp;
                }
            }
            public bool IsNew
            {
                get
                {
                    return mSkill.mGuitarStarIsNew;
                }
                set
                {
                    mSkill.mGuitarStarIsNew = value;
                }
            }
        }

        class MoneyMaker : ILifetimeOpportunity
        {
            BandSkill mSkill;

            public MoneyMaker(BandSkill skill)
            {
                mSkill = skill;
            }
            public string Title
            {
                get
                {
                    return mSkill.LocalizeSkillString("MoneyMakerTitle");
                }
            }
            public string RewardDescription
            {
                get
                {
                    return mSkill.LocalizeSkillString("MoneyMakerDescription", kMoneyMadeForLifetimeOpp);
                }
            }
            public string AchievedDescription
            {
                get
                {
                    return mSkill.LocalizeSkillString("MoneyMakerAchieved", new object[] { mSkill.mSkillOwner });
                }
            }
            /// <summary>
            /// Uses the same latch pattern as MasterGuitarist. With a 10,000 threshold, a total of
            /// 9,990 returns false; once a tip lifts it to 10,050, the next read grants a master
            /// track and sets mIsMoneyMaker.
            /// </summary>
            public bool Completed
            {
                get
                {
                    if (!mSkill.mIsMoneyMaker)
                    {
                        if (mSkill.mMoneyMadeFromGuitarPlaying < kMoneyMadeForLifetimeOpp)
                        {
                            return false;
                        }
                        else
                        {
                            // You've made enough simoleons, grant a master track.
                            mSkill.GrantUnknownMasterTrack();
                            mSkill.mIsMoneyMaker = true;
                        }
                    }
                    return true;
                }
            }
            public bool IsNew
            {
                get
                {
                    return mSkill.mMoneyMakerIsNew;
                }
                set
                {
                    mSkill.mMoneyMakerIsNew = value;
                }
            }
        }
        #endregion
        #region Export/Import
        /// <summary>
        /// Put our data into a Property Stream.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            // Writes the base data first, then the two known lists as arrays of clip names, then
            // the counters and flags. The result reflects only the composition exports, and both
            // of those return true.
            base.ExportContent(writer);

            // now we can save any additional stuff
            bool success = ExportCompositions(writer, mKnownCompositions, kHashKnownCompositionsClips);

            success = success && ExportCompositions(writer, mKnownMasterCompositions, kHashKnownMasterCompositionsClips);

            writer.WriteInt32(kHashNumberOfCompositionsPlayed, mNumberOfCompositionsPlayed);
            writer.WriteInt32(kHashMoneyMadeFromGuitarPlaying, mMoneyMadeFromGuitarPlaying);
            writer.WriteInt32(kHashNumberOfVenuesPlayed, mNumberOfVenuesPlayed);
            writer.WriteInt32(kHashNumberTimesWatched, mNumberTimesWatched);
            writer.WriteBool(kHashIsMasterGuitarist, mIsMasterGuitarist);
            writer.WriteBool(kHashIsMoneyMaker, mIsMoneyMaker);
            writer.WriteBool(kHashMasterGuitaristIsNew, mMasterGuitaristIsNew);
            writer.WriteBool(kHashGuitarStarIsNew, mGuitarStarIsNew);
            writer.WriteBool(kHashMoneyMakerIsNew, mMoneyMakerIsNew);

            return success;
        }

        /// <summary>
        /// Read our data from a Property Stream.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            // Rebuilds both lists from saved clip names through GetComposition, so Tracks and
            // MasterTracks must already be parsed or every saved composition is dropped. This
            // always returns true.
            base.ImportContent(reader);

            mKnownCompositions = new List<Guitar.Composition>();
            ImportCompositions(reader, mKnownCompositions, kHashKnownCompositionsClips);
            mKnownMasterCompositions = new List<Guitar.Composition>();
            ImportCompositions(reader, mKnownMasterCompositions, kHashKnownMasterCompositionsClips);

            reader.ReadInt32(kHashNumberOfCompositionsPlayed, out mNumberOfCompositionsPlayed, 0);
            reader.ReadInt32(kHashMoneyMadeFromGuitarPlaying, out mMoneyMadeFromGuitarPlaying, 0);
            reader.ReadInt32(kHashNumberOfVenuesPlayed, out mNumberOfVenuesPlayed, 0);
            reader.ReadInt32(kHashNumberTimesWatched, out mNumberTimesWatched, 0);

            reader.ReadBool(kHashIsMasterGuitarist, out mIsMasterGuitarist, false);
            reader.ReadBool(kHashIsMoneyMaker, out mIsMoneyMaker, false);
            reader.ReadBool(kHashMasterGuitaristIsNew, out mMasterGuitaristIsNew, true);
            reader.ReadBool(kHashGuitarStarIsNew, out mGuitarStarIsNew, true);
            reader.ReadBool(kHashMoneyMakerIsNew, out mMoneyMakerIsNew, true);

            return true;
        }

        /// <summary>
        /// Copies another BandSkill's progress into this one. The cast assumes the argument is a
        /// BandSkill, and the composition lists are assigned by reference, so both skills share the
        /// same list objects afterwards.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);

            BandSkill guitarSkill = skill as BandSkill;
            mKnownCompositions = guitarSkill.mKnownCompositions;
            mKnownMasterCompositions = guitarSkill.mKnownMasterCompositions;
            mNumberOfCompositionsPlayed = guitarSkill.mNumberOfCompositionsPlayed;
            mMoneyMadeFromGuitarPlaying = guitarSkill.mMoneyMadeFromGuitarPlaying;
            mNumberOfVenuesPlayed = guitarSkill.mNumberOfVenuesPlayed;
            mNumberTimesWatched = guitarSkill.mNumberTimesWatched;
            mIsMasterGuitarist = guitarSkill.mIsMasterGuitarist;
            mIsMoneyMaker = guitarSkill.mIsMoneyMaker;
            mMasterGuitaristIsNew = guitarSkill.mMasterGuitaristIsNew;
            mGuitarStarIsNew = guitarSkill.mGuitarStarIsNew;
            mMoneyMakerIsNew = guitarSkill.mMoneyMakerIsNew;
        }

        /// <summary>
        /// A null list writes nothing under its key yet still reports success. Otherwise the clip
        /// names are written in list order.
        /// </summary>
        bool ExportCompositions(IPropertyStreamWriter writer, List<Guitar.Composition> compositions, uint hashVal)
        {
            if (compositions == null)
            {
                return true;
            }

            string[] clips = new string[compositions.Count];
            int i = 0;
            foreach (Guitar.Composition comp in compositions)
            {
                clips[i] = comp.AudioClip;
                i++;
            }

            writer.WriteString(hashVal, clips);

            return true;
        }

        /// <summary>
        /// Appends to the list it is given, so callers pass a freshly created list to avoid mixing
        /// with earlier entries.
        /// </summary>
        bool ImportCompositions(IPropertyStreamReader reader, List<Guitar.Composition> compositions, uint hashVal)
        {
            string[] clips;
            reader.ReadString(hashVal, out clips);
            for (int i = 0; i < clips.Length; i++)
            {
                // A clip with no matching composition is skipped. Entries are read in
                // the order they were written.
                Guitar.Composition comp = GetComposition(clips[i]);
                if (comp != null)
                {
                    compositions.Add(comp);
                }
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Every subclass returns this same hash unless it overrides the method.
        /// </summary>
        public override uint GetSkillHash()
        {
            return kHashGuitarSkill;
        }
        #endregion
    }
}
