/*
 * Tracks a pet's progress on six tricks: practice time becomes learned tricks, and the skill
 * counts performances, exhibitions and exhibition money. The skill holds one data object per trick
 * type, created on first use, and each subclass has its own static tuning; every public call
 * reaches those objects through GetTrickData. Learning a trick, by practice or by force, adds its
 * type to a learned list and raises tracker events, and forcing also pushes the skill level up to
 * the next trick's required level. Saving writes one child stream per stored trick, and loading
 * rebuilds the learned list from each trick's flag. OnLoadFixup then raises the level if the
 * learned tricks need more than the saved level.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using static Sims3.UI.StyledNotification;
using Sims3.UI.Controller;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.Skills
{
    public class TrickSkill : Skill
    {


        /// <summary>
        /// Trick types are saved as their integer values. Adding a member at the end keeps each
        /// stored number pointing at the same trick, but reordering changes what stored numbers
        /// mean. The member count is also what the all-tricks-learned checks compare against.
        /// </summary>
        public enum TrickTypes
        {
            Sit,
            SitUp,
            Shake,
            RollOver,
            PlayDead,
            Speak,

        }

        public TrickSkill()
            : base()
        { }

        public TrickSkill(SkillNames guid)
            : base(guid)
        { }


		/// <summary>
		/// Minimum skill level for CanPerformExhibition; 5 unless tuning overrides it.
		/// </summary>
		[Tunable]
		[TunableComment("TrickSkill level required on dog")]
		private static int kTrickSkillRequired = 5;

        /// <summary>
        /// Basic, abstract data class for data about the trick itself for maintaining
        /// skill level across loads.
        /// </summary>
        [Persistable]
        private class TrickData
        {
            /// <summary>
            /// Property keys for this trick's three saved fields inside its child stream;
            /// ImportContent and ExportContent must use the same keys.
            /// </summary>
            const uint kIsLearned = 198850340u;
            const uint kPracticeTracking = 198850383u;
            const uint kTimesPerformed = 198850419u;

			private static string kPerformedStatLocKeyBase = "Gameplay/Skills/TrickSkill/TrickPerformedStat:";

            /// <summary>
            /// Tuning for the base class. Every subclass overrides Tuning with its own static
            /// instance, so this block is reached only by a TrickData built for a type value that
            /// CreateTrickData has no case for.
            /// </summary>
            [Tunable]
            private static TrickTuning mTuning = new TrickTuning();

            /// <summary>
            /// Accumulated practice points, compared with Tuning.kPracticePointsNeededToLearn and
            /// also used as the learn chance in IsPracticeTrySuccessfull.
            /// </summary>
            protected float mPracticeTracking;
            protected bool mIsLearned;
            protected uint mTimesPerformed;
            protected TrickTypes mTrickType;

            /// <summary>
            /// Owning skill, set only by the two-argument constructor and not saved. Loading goes
            /// through GetTrickData, so CreateTrickData sets it again.
            /// </summary>
            protected TrickSkill mTrickSkill;

			[Persistable]
			protected class TrickPerformedStat : ITrackedStat
			{
				private string mKey;
				private TrickData mTrickData;

				public string Description
				{
					get
					{
                        // Reads mTimesPerformed from the trick at the moment the text is asked
                        // for, so it shows the current count, not the count when the stat was
                        // made. The owner's sex picks the localized variant.
                        return Localization.LocalizeString(mTrickData.mTrickSkill.SkillOwner.IsFemale, mKey,
							new object[] { mTrickData.mTimesPerformed });
					}
				}

				public TrickPerformedStat(string locKey, TrickData data)
				{
					mKey = locKey;
					mTrickData = data;
				}

                public TrickPerformedStat() { }
			}
            public bool IsLearned
            {
                get { return mIsLearned; }
            }

			/// <summary>
			/// Taken directly from the enum name, e.g. RollOver gives "RollOver".
			/// </summary>
			public string SMCStateName
            {
                get { return mTrickType.ToString(); }
            }

            
            public ThoughtBalloonManager.BalloonData ThoughtBalloonData
            {
                get 
                {
					// Builds a new descriptor on each call, named from the lowercased enum name,
					// e.g. Sit gives "ep5_balloon_trick_sit".
					return new ThoughtBalloonManager.BalloonData("ep5_balloon_trick_" + mTrickType.ToString().ToLower());

                }
            }

            
            public int RequiredSkillLevel
            {
                // Comes from the per-trick tuning. The field initializer leaves it at 0, which
                // makes the trick learnable at any level unless tuning sets it.
                get { return Tuning.kTrickSkillLevelRequired; }
            }


            public virtual ITrackedStat PerformedStat
            {
                get
                {
					// A new stat object on each call, keyed by the base key plus the enum name,
					// e.g. the key ending in ":Shake".
					return new TrickPerformedStat(kPerformedStatLocKeyBase + mTrickType.ToString(), this);
                }
            }

			protected virtual TrickTuning Tuning
			{
				get { return mTuning; }
			}

            public TrickData(TrickTypes type, TrickSkill skill)
                : base()
            {
                mTrickType = type;
                mTrickSkill = skill;
            }

            // Used by children only
            public TrickData()
            { }

            /// <summary>
            /// Missing keys fall back to zero progress, not learned and zero performances, so such
            /// a stream loads as an untouched trick. The trick type is read by the skill before
            /// this is called.
            /// </summary>
            public virtual bool ImportContent(IPropertyStreamReader reader)
            {
                reader.ReadFloat(kPracticeTracking, out mPracticeTracking, 0);
                reader.ReadBool(kIsLearned, out mIsLearned, false);
                reader.ReadUint32(kTimesPerformed, out mTimesPerformed, 0);
                return true;
            }

            public virtual bool ExportContent(IPropertyStreamWriter writer)
            {
                writer.WriteFloat(kPracticeTracking, mPracticeTracking);
                writer.WriteBool(kIsLearned, mIsLearned);
                writer.WriteUint32(kTimesPerformed, mTimesPerformed);
                return true;
            }

            // Returns true if the trick has been learned
            public bool TrickPracticed(Sim trickTeacher, float timePracticed)
            {            
                // Without a live instantiated pet nothing is added and false is returned, even if
                // the trick was learned earlier.
                if (mTrickSkill.SkillOwner == null || mTrickSkill.SkillOwner.CreatedSim == null)
                {    
                    return false;
                }
                
                // Points scale with timePracticed: a base rate, a mood share and a liking share
                // per minute, then flat per-minute trait adjustments, and last the best-friend
                // multiplier over the whole sum.
                Sim student = mTrickSkill.SkillOwner.CreatedSim;

                // Add points to practice toward learning trick


    

                float basePoints = timePracticed * Tuning.kBasePracticePointsPerSimMinute;


                // Add in bonus from pet's mood
                basePoints += (float)student.MoodManager.MoodValue / (float)MoodManager.kMoodSuperBarEnd * Tuning.kMoodBonusPoints * timePracticed;

                // Add in bonus from pet's relationship with sim
                Relationship studentTeacherLTR = Relationship.Get(student, trickTeacher, false);
                // Only positive liking adds points; e.g. liking 50 adds 0.5 × kLTRBonusPoints ×
                // timePracticed.
                if( studentTeacherLTR != null && studentTeacherLTR.CurrentLTRLiking > 0)
                {
                    basePoints += studentTeacherLTR.CurrentLTRLiking / 100.0f * Tuning.kLTRBonusPoints * timePracticed;
                }
                      

                if (student.HasTrait(TraitNames.CluelessPet))
                {
                    // The penalty can make this session's total negative, and then the stored
                    // progress goes down.
                    basePoints -= Tuning.kCluelessDogPracticePenalty * timePracticed;  
                }

                if (student.HasTrait(TraitNames.GeniusPet))
                {
                    basePoints += Tuning.kGeniusDogPracticeBonus * timePracticed;
                }


                if (trickTeacher.HasTrait(TraitNames.DogPerson))
                {
                    basePoints += Tuning.kDogPersonTrickPracticeBonus * timePracticed;
                }

                // Applied last, so it also scales the mood, liking and trait terms, any penalty
                // included.
                if (studentTeacherLTR != null && studentTeacherLTR.LTR.CurrentLTR == LongTermRelationshipTypes.BestFriend)
                {
                    basePoints *= Tuning.kTrickBFFMultiplier;
                }
                

                // Worked example with the field initializer values and the other bonuses at 0: 10
                // minutes with a Dog Person teacher who is the pet's best friend gives (10 × 1.0 +
                // 10 × 0.25) × 1.1 = 13.75 points. Four such sessions reach 55, passing the 50
                // needed.
                mPracticeTracking += basePoints;

                if (mPracticeTracking >= Tuning.kPracticePointsNeededToLearn)
                {
                    // This class never clears the flag once it is set here.
                    mIsLearned = true;

                    student.ShowTNSAndPlayStingIfSelectable(Localization.LocalizeString(student.IsFemale, "Gameplay/Skills/TrickSkill/LearnedTrick:" + mTrickType.ToString(), new object[] { student }),
                        NotificationStyle.kGameMessagePositive, student.ObjectId);
                }



                // The flag stays true on later calls, so the skill checks its learned list to tell
                // a newly learned trick from an old one.
                return mIsLearned;
            }

            public virtual void TrickPerformed()
            {
                // Only the counter shown by TrickPerformedStat; the skill's TrickPerformed adds
                // the buff.
                mTimesPerformed++;
            }

            public void ForceLearnTrick()
            {
                // Sets the flag without touching practice points; the skill's ForceLearnTrick adds
                // the list entry, sends the events and raises the level.
                mIsLearned = true;
            }


            /// <summary>
            /// The chance is progress divided by the threshold, scaled by 100: 25 of 50 points
            /// passes 50. Progress at or past the threshold passes 100 or more.
            /// </summary>
            public bool IsPracticeTrySuccessfull()
            {
                
                const float kChanceToLearnByDefault = 0.50f; // Used if Tuning.kPracticePointsNeededToLearn is set to a zero value

                float chanceToLearn = kChanceToLearnByDefault;

                // A zero threshold would divide by zero, so the fixed 0.5 is kept instead.
                if (Tuning.kPracticePointsNeededToLearn != 0)
                {
                    chanceToLearn = mPracticeTracking / Tuning.kPracticePointsNeededToLearn;
                
                }

				return RandomUtil.RandomChance(100.0f * chanceToLearn);

            }


        }

        /// <summary>
        /// Each subclass differs only in the trick type it passes and the static tuning block it
        /// returns, so every trick can be tuned on its own. The parameterless constructor leaves
        /// type and owner unset.
        /// </summary>
        private class SitTrickData : TrickData
        {
            [Tunable]
            private static TrickTuning mSitTuning = new TrickTuning();

            public SitTrickData(TrickSkill skill)
                : base(TrickTypes.Sit, skill)
            { }

            public SitTrickData()
            { }

			protected override TrickTuning Tuning
			{
				get { return mSitTuning; }
			}
           

        }

        private class SitUpTrickData : TrickData
        {
            [Tunable]
            private static TrickTuning mSitUpTuning = new TrickTuning();

            public SitUpTrickData(TrickSkill skill)
                : base(TrickTypes.SitUp, skill)
            { }

            public SitUpTrickData()
            { }

			protected override TrickTuning Tuning
			{
				get { return mSitUpTuning; }
			}

           
        }

        private class PlayDeadTrickData : TrickData
        {
            [Tunable]
            private static TrickTuning mPlayDeadTuning = new TrickTuning();

            public PlayDeadTrickData(TrickSkill skill)
                : base(TrickTypes.PlayDead, skill)
            { }

            public PlayDeadTrickData()
            { }

			protected override TrickTuning Tuning
			{
				get { return mPlayDeadTuning; }
			}            
        }

        private class RollOverTrickData : TrickData
        {
            [Tunable]
            private static TrickTuning mRollOverTuning = new TrickTuning();

            public RollOverTrickData(TrickSkill skill)
                : base(TrickTypes.RollOver, skill)
            { }

            public RollOverTrickData()
            { }

			protected override TrickTuning Tuning
			{
				get { return mRollOverTuning; }
			}

        }

        private class SpeakTrickData : TrickData
        {
            [Tunable]
            private static TrickTuning mSpeakTuning = new TrickTuning();

            public SpeakTrickData(TrickSkill skill)
                : base(TrickTypes.Speak, skill)
            { }

            public SpeakTrickData()
            { }

			protected override TrickTuning Tuning
			{
				get { return mSpeakTuning; }
			}

        }

        private class ShakeTrickData : TrickData
        {
            [Tunable]
            private static TrickTuning mShakeTuning = new TrickTuning();

            public ShakeTrickData(TrickSkill skill)
                : base(TrickTypes.Shake, skill)
            { }

            public ShakeTrickData()
            { }

			protected override TrickTuning Tuning
			{
				get { return mShakeTuning; }
			}

        }

        // Bundle of tuning data out of which we can access data about a trick
        private class TrickTuning
        {
            [TunableComment("Range: 0-5, Trick skill level needed to learn the trick.")]
            public int kTrickSkillLevelRequired;

            [TunableComment("Base level of practice points given each minute the trick is practiced")]
            public float kBasePracticePointsPerSimMinute = 1.0f;

            [TunableComment("Number of practice points required to learn the trick")]
            public float kPracticePointsNeededToLearn = 50.0f;

            [TunableComment("Number of bonus practice points per sim minute for genius dogs")]
            public float kGeniusDogPracticeBonus;

            [TunableComment("Number of penalty practice points subtracted per sim minute for clueless dogs")]
            public float kCluelessDogPracticePenalty;

            [TunableComment("Number of bonus practice points per sim minute for dogs when the trainer has Dog Person trait")]
            public float kDogPersonTrickPracticeBonus = 0.25f;

            /// <summary>
            /// The code computes liking / 100 × this value × minutes; e.g. liking 80 with a value
            /// of 2 over 5 minutes adds 8.
            /// </summary>
            [TunableComment("Bonus points added to base practice points for LTR between dog and sim. Calculated as (100/LTRLiking) * kLTRBonusPoints")]
            public float kLTRBonusPoints;

            /// <summary>
            /// The code computes MoodValue / MoodManager.kMoodSuperBarEnd × this value × minutes.
            /// </summary>
            [TunableComment("Bonus points added to base practice points for dog mood. Calculated as (Mood/MoodManager.kMoodSuperBarEnd) * kMoodBonusPoints")]
            public float kMoodBonusPoints;

            /// <summary>
            /// Multiplies the whole session total, penalties included.
            /// </summary>
            [TunableComment("Range: Floats above 1.0. Description: Multipler to the number of points earned after all other modifers when the sim is the pet's BFF.")]
            public float kTrickBFFMultiplier = 1.1f;

        }
        

        /// <summary>
        /// Top-level keys: the trick count, the type key inside each child, and the base id of the
        /// children. Child i is stored at kTricks + i.
        /// </summary>
        private const uint kTrickCount = 198851690u;
        private const uint kTrickType = 198850472u;
        private const uint kTricks = 198862695u;

        // Description of Exhibition performed
        private const uint kExhibitionMoneyEarned = 199827514u;
        private const uint kExhibitionsPerformed = 202401798u;
        /// <summary>
        /// Running total that MoneyEarned adds to; it is saved and shown by MoneyEarnedStat.
        /// </summary>
        private int mMoneyEarnedFromExhibitions;
        /// <summary>
        /// Counted by TrickExhibitionPerformed. The money stat appears only while this is above
        /// zero.
        /// </summary>
        private int mExhibitionsPerformed;
  
        /// <summary>
        /// Filled on demand by GetTrickData, so any lookup through it, even a query, adds an entry,
        /// and every entry is saved.
        /// </summary>
        private Dictionary<TrickTypes, TrickData> mTricks = new Dictionary<TrickTypes, TrickData>();
        /// <summary>
        /// Learned types in the order they were learned or loaded. TrickPracticed, ForceLearnTrick
        /// and ImportContent keep it in step with each TrickData's flag.
        /// </summary>
        private List<TrickTypes> mLearnedTricks = new List<TrickTypes>();

		private List<ITrackedStat> mTrackedStats = new List<ITrackedStat>();


		/// <summary>
		/// Whatever base.Clone copies, the clone gets its own empty collections and zero exhibition
		/// totals. It starts with no tricks and shares no collection with the original.
		/// </summary>
		public override Skill Clone(CAS.SimDescription owner)
        {
            TrickSkill result = base.Clone(owner) as TrickSkill;
            result.mTricks = new Dictionary<TrickTypes, TrickData>();
            result.mLearnedTricks = new List<TrickTypes>();
			result.mTrackedStats = new List<ITrackedStat>();
            result.mMoneyEarnedFromExhibitions = 0;
            result.mExhibitionsPerformed = 0;
            return result;
        }

		public override List<ITrackedStat> TrackedStats
		{
			get 
			{
				// Rebuilt on every read, so the list always matches the current learned tricks and
				// exhibition count.
				GenerateTrackedStats();
				return mTrackedStats; 
			}
		}

		/// <summary>
		/// Adds one performed-count stat per learned trick in list order, then one money stat once
		/// at least one exhibition is counted. Money earned with no counted exhibition does not add
		/// it.
		/// </summary>
		public void GenerateTrackedStats()
		{
			mTrackedStats = new List<ITrackedStat>();
			TrickData data;
			foreach (TrickTypes type in mLearnedTricks)
			{
				data = GetTrickData(type);
				mTrackedStats.Add(data.PerformedStat);
			}

            if (mExhibitionsPerformed > 0)
            {
                mTrackedStats.Add(new MoneyEarnedStat(this));
            }

		}

        [Persistable]
        protected class MoneyEarnedStat : ITrackedStat
        {
            const string kKey = "Gameplay/Skills/TrickSkill/MoneyEarnedStat:Exhibitions";

            TrickSkill mTrickSkill;

            public string Description
            {
                get
                {
                    // Reads both totals from the skill at the moment the text is asked for.
                    return Localization.LocalizeString(mTrickSkill.SkillOwner.IsFemale, kKey,
                        new object[] { mTrickSkill.mExhibitionsPerformed, mTrickSkill.mMoneyEarnedFromExhibitions });
                }
            }

            public MoneyEarnedStat(TrickSkill skill)
            {
                mTrickSkill = skill;
            }

            public MoneyEarnedStat()
            { }
        }

        /// <summary>
        /// Debug menu interaction that a sim runs on a dog to mark one chosen trick as learned at
        /// once, without practice.
        /// </summary>
        public sealed class DEBUG_LearnTrick : ImmediateInteraction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            const string sLocalizationKey = "Gameplay/Abstracts/ScriptObject/";

            static string LocalizeTrickString(bool isFemale, string trickName, params object[] parameters)
            {
                return Localization.LocalizeString(isFemale, sLocalizationKey + trickName + ":InteractionName", parameters);
            }

            [DoesntRequireTuning]
            private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_LearnTrick>
            {
                public TrickSkill.TrickTypes TrickType;

                public Definition()
                { }

                public Definition(TrickSkill.TrickTypes trickType)
                {
                    TrickType = trickType;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Offered only for dogs that are not puppies, and only while the trick is not
                    // yet in the learned list. A dog without the skill counts as having learned
                    // nothing.
                    if (!target.IsADogSpecies)
                    {
                        return false;
                    }

                    if (target.IsPuppy)
                    {
                        return false;
                    }

                    TrickSkill skill = target.SkillManager.GetSkill<TrickSkill>(SkillNames.Trick);
                    if (skill != null && skill.GetLearnedTricks().Contains(TrickType))
                    {
                        return false;
                    }

                    return true;
                }

                public override string[] GetPath(bool isFemale)
                {
                    // All variants return the same single-entry path, so the per-trick names are
                    // grouped under one menu entry.
                    return new string[] { Localization.LocalizeString(isFemale, "Gameplay/Skills/TrickSkill/DEBUG_LearnTrick:InteractionName", new object[0]) };
                }

                protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
                {
                    // Expands the one registered interaction into one pair per trick type, each
                    // with its own Definition carrying that type; Test then filters them for the
                    // target.
                    TrickSkill.TrickTypes[] types = (TrickSkill.TrickTypes[])Enum.GetValues(typeof(TrickSkill.TrickTypes));

                    foreach (TrickSkill.TrickTypes type in types)
                    {
                        results.Add(new InteractionObjectPair(new Definition(type), target));
                    }

                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {

                    switch (TrickType)
                    {
                        case TrickSkill.TrickTypes.PlayDead:
                            return LocalizeTrickString(actor.IsFemale, "TeachPlayDeadTrick");
                        case TrickSkill.TrickTypes.RollOver:
                            return LocalizeTrickString(actor.IsFemale, "TeachRollOverTrick");
                        case TrickSkill.TrickTypes.Shake:
                            return LocalizeTrickString(actor.IsFemale, "TeachShakeTrick");
                        case TrickSkill.TrickTypes.Sit:
                            return LocalizeTrickString(actor.IsFemale, "TeachSitTrick");
                        case TrickSkill.TrickTypes.SitUp:
                            return LocalizeTrickString(actor.IsFemale, "TeachSitUpTrick");
                        case TrickSkill.TrickTypes.Speak:
                            return LocalizeTrickString(actor.IsFemale, "TeachSpeakTrick");
                        default:
                            // Reached only for a type value outside the enum.
                            return "Unrecognized Trick Name";
                    }

                }



            }

            protected override bool Run()
            {
                TrickSkill skill = Target.SkillManager.GetSkill<TrickSkill>(SkillNames.Trick);

                if (skill == null)
                {
                    // Adds the skill if the dog lacks it. The run fails only if adding yields no
                    // TrickSkill.
                    skill = Target.SkillManager.AddElement(SkillNames.Trick) as TrickSkill;
                }

                if (skill == null)
                {
                    return false;
                }

                Definition teachDef = InteractionDefinition as Definition;

                // Does nothing for a trick already in the learned list.
                skill.ForceLearnTrick(teachDef.TrickType);

                return true;
            }



        }

        private TrickData GetTrickData(TrickTypes trickType)
        {
            // Creates and stores the data on first request, so every later caller gets the same
            // object for that type.
            if (!mTricks.ContainsKey(trickType))
            {
                TrickData newData = CreateTrickData(trickType);

                mTricks.Add(trickType, newData);

                return newData;
            }

            return mTricks[trickType];
        }

        private TrickData CreateTrickData(TrickTypes trickType)
        {
            switch (trickType)
            {
                case TrickTypes.PlayDead:
                    return new PlayDeadTrickData(this);
                case TrickTypes.RollOver:
                    return new RollOverTrickData(this);
                case TrickTypes.Shake:
                    return new ShakeTrickData(this);
                case TrickTypes.SitUp:
                    return new SitUpTrickData(this);
                case TrickTypes.Speak:
                    return new SpeakTrickData(this);
                case TrickTypes.Sit:
                    return new SitTrickData(this);
                default:
                    // Every named member has its own case, so this branch only handles integer
                    // values outside the enum, such as one read from a save, and it uses the base
                    // tuning.
                    return new TrickData(trickType, this);
            }
        }

        private int GetNextTrickLevel()
        {
            // Takes the highest required level among learned tricks, then the lowest required
            // level among unlearned tricks that is at least that high and below MaxSkillLevel, or
            // MaxSkillLevel if none qualifies. Example: learned tricks at 1 and 3 with unlearned
            // ones at 2, 3 and 4 give a maximum of 3, and the result is 3.
            int maxLevelTricksToDate = 0;

            List<TrickTypes> learnedTricks = GetLearnedTricks();

            foreach (TrickTypes type in learnedTricks)
            {
                TrickData data = GetTrickData(type);

                if (data.RequiredSkillLevel > maxLevelTricksToDate)
                {
                    maxLevelTricksToDate = data.RequiredSkillLevel;
                }

            }

            int lowestLevelTrick = MaxSkillLevel;

            // Going through GetTrickData creates data for every trick type, so after this call
            // mTricks holds all of them and all are saved.
            foreach (TrickTypes type in Enum.GetValues(typeof(TrickTypes)))
            {
                TrickData data = GetTrickData(type);

                if (!data.IsLearned && data.RequiredSkillLevel < lowestLevelTrick && data.RequiredSkillLevel >= maxLevelTricksToDate)
                {
                    lowestLevelTrick = data.RequiredSkillLevel;
                }
            }

            return lowestLevelTrick;
        }

        #region Public Interface
        public bool IsTrickLearned(TrickTypes trickType)
        {
            // Checks ContainsKey first so this query does not create an entry, unlike the calls
            // that use GetTrickData.
            return mTricks.ContainsKey(trickType) && mTricks[trickType].IsLearned;
        }

        public bool TrickPracticed(TrickTypes trickType, Sim trickTeacher, float timePracticed)
        {
            // Only the first time the trick reaches learned is it recorded and the events raised.
            // Unlike ForceLearnTrick, this path leaves the skill level alone.
            TrickData data = GetTrickData(trickType);

            bool newlyLearned = data.TrickPracticed(trickTeacher, timePracticed);

            if (newlyLearned && !mLearnedTricks.Contains(trickType))
            {
                mLearnedTricks.Add(trickType);

                // The learned event lists the pet then the teacher, and the taught event reverses
                // them. TrickData returns true only when CreatedSim exists, so both carry a live
                // pet.
                EventTracker.SendEvent(new GuidEvent<TrickTypes>(EventTypeId.kTrickLearned, SkillOwner.CreatedSim,
                    trickTeacher, trickType));

                EventTracker.SendEvent(new GuidEvent<TrickTypes>(EventTypeId.kTrickTaught, trickTeacher,
                    SkillOwner.CreatedSim, trickType));

                // The all-learned event fires when the list size equals the member count, six
                // here.
                if (mLearnedTricks.Count == Enum.GetValues(typeof(TrickTypes)).Length)
                {
                    EventTracker.SendEvent(EventTypeId.kAllTricksLearned, SkillOwner.CreatedSim);
                }
            }

            return newlyLearned;
        }

        public bool GetIsTrickPracticeTrySuccessful(TrickTypes trickType)
        {
            TrickData data = GetTrickData(trickType);
            // A random try whose odds grow with stored progress; see IsPracticeTrySuccessfull.
            return data.IsPracticeTrySuccessfull();
        }


        public void TrickPerformed(TrickTypes trickType)
        {
            TrickData data = GetTrickData(trickType);
            data.TrickPerformed();

            // CreatedSim is used without a null check, so call this only while the pet is
            // instantiated.
            SkillOwner.CreatedSim.BuffManager.AddElement(BuffNames.GoodDog, Origin.FromPerformingTrick);

        }

        public void TrickExhibitionPerformed()
        {
            // Counts the exhibition only; the money arrives through MoneyEarned. The event is sent
            // without a sim.
            mExhibitionsPerformed++;
            EventTracker.SendEvent(EventTypeId.kTrickExhibitionPerformed);
        }

        public string GetTrickSMCStateName(TrickTypes trickType)
        {
            TrickData data = GetTrickData(trickType);
            return data.SMCStateName;
        }


        public List<TrickTypes> GetLearnedTricks()
        {
            // Returns the live list, so a caller that changes it changes the skill's record.
            return mLearnedTricks;
        }


        public ThoughtBalloonManager.BalloonData GetTrickBalloonData(TrickTypes trickType)
        {
            TrickData data = GetTrickData(trickType);
            return data.ThoughtBalloonData;
        }

		public bool CanLearnTrick(TrickTypes trickType)
        {
			// Creates the trick's data if absent. True when the trick is not learned and its
			// required level is at or below the current level.
			TrickData data = GetTrickData(trickType);
			return (!data.IsLearned && (data.RequiredSkillLevel <= this.SkillLevel));
		}

		

        public void ForceLearnTrick(TrickTypes trickType)
        {
            // Keyed on the learned list, so repeated calls do nothing. A learned event is sent
            // with no teacher and no taught event follows.
            if (!mLearnedTricks.Contains(trickType))
            {
                TrickData data = GetTrickData(trickType);

                data.ForceLearnTrick();

                mLearnedTricks.Add(trickType);

                EventTracker.SendEvent(new GuidEvent<TrickTypes>(EventTypeId.kTrickLearned, SkillOwner.CreatedSim,
                    trickType));

                if (mLearnedTricks.Count == Enum.GetValues(typeof(TrickTypes)).Length)
                {
                    EventTracker.SendEvent(EventTypeId.kAllTricksLearned, SkillOwner.CreatedSim);
                }

                ForceLevelToNextTrickSkill();

            }

        }

        public void ForceLevelToNextTrickSkill()
        {
            int nextLevel = GetNextTrickLevel();

            // Passes the level chosen by GetNextTrickLevel.
            ForceSkillLevelUp(nextLevel);
        }

        public bool CanPerformExhibition()
        {
            return (SkillLevel >= kTrickSkillRequired);
        }

		#endregion

		#region Static Interface
		public static bool TrickLearned(Sim target, TrickTypes trickType)
		{
			TrickSkill trickSkill = target.SkillManager.GetSkill<TrickSkill>(SkillNames.Trick);
			// Returns false when the sim has no skill, without adding one.
			return (trickSkill != null && trickSkill.IsTrickLearned(trickType));
		}

		public static bool CanLearnTrick( Sim target, TrickTypes trickType )
		{
			TrickSkill trickSkill = target.SkillManager.GetSkill<TrickSkill>( SkillNames.Trick );
			if(trickSkill != null)
			{
				return trickSkill.CanLearnTrick(trickType);
			}

			// If the sim lacks the skill but its age/species flags overlap the skill's available
			// ones, the skill is added as a side effect before the check; otherwise false.
			Skill staticSkill = SkillManager.GetStaticSkill(SkillNames.Trick);

            if ((target.SimDescription.GetCASAGSAvailabilityFlags() & staticSkill.AvailableAgeSpecies) != (CASAGSAvailabilityFlags)0)
            {
                trickSkill = target.SkillManager.AddElement(SkillNames.Trick) as TrickSkill;
                return trickSkill.CanLearnTrick(trickType);
            }

            return false;
		}

		public static bool CanPerformExhibition(Sim target)
		{
			TrickSkill trickSkill = target.SkillManager.GetSkill< TrickSkill >( SkillNames.Trick );
			return ( trickSkill != null && trickSkill.CanPerformExhibition() );
		}
		#endregion

        #region Persistence
        /// <summary>
        /// Import persistable data.
        /// </summary>
        /// <param name="reader">A reader that can import property/value pairs in
        /// the form uint/bool, uint/uint8,  uint/int32, uint/int16, uint/uint16
        /// uint/uint32, uint/float, uint/ulong, uint/ string</param>
        /// <returns>Return TRUE for success.</returns>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            bool success = base.ImportContent(reader);

            // Replaces all collections first, so loaded data never merges with what was there.
            mTricks = new Dictionary<TrickTypes, TrickData>();
            mLearnedTricks = new List<TrickTypes>();
			mTrackedStats = new List<ITrackedStat>();

            int trickCount;
            reader.ReadInt32(kTrickCount, out trickCount, 0);

            // Child i is read at kTricks + i, matching the ids ExportContent assigns counting up
            // from kTricks. A missing type key reads as 0, which is Sit.
            for (uint i = 0; i < trickCount; i++)
            {
                // Each trick is stored as a property sub-stream with a data type and then a data type specific data stream
                IPropertyStreamReader trickSubStreamReader = reader.GetChild(kTricks + i);

                int trickType;
                trickSubStreamReader.ReadInt32(kTrickType, out trickType, 0);
                TrickTypes currentType = (TrickTypes)trickType;

                // Goes through GetTrickData rather than a constructor, so the right subclass and
                // its owner reference exist before the trick's fields load.
                TrickData data = GetTrickData(currentType);

                data.ImportContent(trickSubStreamReader);

                // The learned list is rebuilt from the flags in stream order, not the order the
                // tricks were learned.
                if (data.IsLearned)
                {
                    mLearnedTricks.Add(currentType);
                }
                

              }

            // Missing keys load as 0.
            reader.ReadInt32(kExhibitionMoneyEarned, out mMoneyEarnedFromExhibitions, 0);
            reader.ReadInt32(kExhibitionsPerformed, out mExhibitionsPerformed, 0);

            return success;
        }
        /// <summary>
        /// Export persistable data.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            bool success = base.ExportContent(writer);

            // Store 1 child sub-stream per data type
            writer.WriteInt32(kTrickCount, mTricks.Count);

            uint currentId = kTricks;

            foreach (KeyValuePair<TrickTypes, TrickData> item in mTricks)
            {
                IPropertyStreamWriter subWriter = writer.CreateChild(currentId++);

                subWriter.WriteInt32(kTrickType, (int)item.Key);
                item.Value.ExportContent(subWriter);

                // Each child is committed before the next one is created.
                writer.CommitChild();

            }

            writer.WriteInt32(kExhibitionMoneyEarned, mMoneyEarnedFromExhibitions);
            writer.WriteInt32(kExhibitionsPerformed, mExhibitionsPerformed);

            return success;
        }


        #endregion


        public override bool IsVisibleInJournal()
        {
			// The skill shows in the journal only once a trick is learned.
			return (mLearnedTricks.Count > 0);
        }


        public override void MoneyEarned(int money)
        {
			mMoneyEarnedFromExhibitions += money;

			// The event carries the running total, not this payment; e.g. payments of 100 then 50
			// send 100 then 150.
			EventTracker.SendEvent( new IncrementalEvent(EventTypeId.kSimoleansMadeFromTrickExhibition,
				SkillOwner.CreatedSim, null, mMoneyEarnedFromExhibitions ));
        }

        /// <summary>
        /// This function is called after the game has completely loaded. It gives an
        /// opportunity to fix up inconsistencies that may happen because of
        /// modifications to the skills or traits.
        /// </summary>
        public override bool OnLoadFixup()
        {
            bool success = base.OnLoadFixup();

            List<TrickTypes> tricks = GetLearnedTricks();

            // Learned tricks at level 0 always trigger a level-up. Otherwise one level-up runs if
            // any learned trick needs more than the current level.
            if (SkillLevel == 0 && tricks.Count > 0)
            {
                // Pet has no trick level, but has learned tricks. Apply tricklevel up.
                ForceLevelToNextTrickSkill();
            }
            else
            {
                foreach (TrickTypes type in tricks)
                {
                    TrickData data = GetTrickData(type);

                    if (data.RequiredSkillLevel > SkillLevel)
                    {
                        ForceLevelToNextTrickSkill();
                        // One call is enough, since GetNextTrickLevel already looks at every
                        // learned trick.
                        break;
                    }
                }
            }


            return success;
        }
    }

}
