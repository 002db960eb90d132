/*
 * Keeps running scuba statistics for a skill, presents them as eight journal stats and three
 * lifetime challenges, and saves them by hash key. The stat and challenge classes are thin
 * adapters that hold a reference back to the skill and read its private fields, so their text and
 * completion follow the current values. TrackedStats and LifetimeOpportunities return lists that
 * only CreateSkillJournalInfo fills. Each challenge is complete when a counter reaches a tunable
 * threshold. Its IsNew flag lives on the skill, so it is saved with the skill. A
 * ScubaLifetimeEvent is sent whenever collectible earnings are set and when the skill reaches its
 * maximum level.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Skills
{
    public class ScubaDivingSkill : Skill
    {
		#region Challenges/Rewards
		/// <summary>
		/// Read both by PearlDiverCompleted and by the reward text, so changing it moves the goal
		/// and its description together.
		/// </summary>
		[Tunable, TunableComment("Range:  integer  Description:  Number of pearl dives for Pearl Diver challenge.")]
		private static int kNumPearlDives = 5;
		
		/// <summary>
		/// An adapter onto the skill. The title and texts are localized under the skill's key,
		/// while IsNew and Completed read and write state kept on the skill, which is what gets
		/// exported.
		/// </summary>
		private class PearlDiver : ILifetimeOpportunity
		{
			ScubaDivingSkill mSkill;
			
			public PearlDiver(ScubaDivingSkill skill)
			{
				mSkill = skill;
			}
			
			public string Title
			{
				get { return LocalizeString("PearlDiverTitle"); }
			}

			public string RewardDescription
			{
				// The threshold is the format argument, e.g. 5 with the default value.
				get { return LocalizeString("PearlDiverDescription", kNumPearlDives); }
			}
			
			public string AchievedDescription
			{
				get { return LocalizeString("PearlDiverAchieved"); }
			}

			public bool IsNew
			{
				get { return mSkill.mPearlDiverIsNew; }
				// Writes straight through to the skill's flag, so clearing it here is persisted by
				// ExportContent.
				set { mSkill.mPearlDiverIsNew = value; }
			}
			
			public bool Completed
			{
				get { return mSkill.PearlDiverCompleted; }
			}
		}
		
		[Tunable, TunableComment("Range:  float 1+ Description:  Multiplier for selling sea shells for Pearl Diver challenge completion.")]
		public static float kPearlDiverMux = 1.5F;

		/// <summary>
		/// Compared with mCavesExplored in UnderwaterSpelunkerCompleted.
		/// </summary>
		[Tunable, TunableComment("Range:  integer  Description:  Number of caves explored for Underwater Spelunker challenge.")]
		private static int kNumCavesExplored = 5;
		
		/// <summary>
		/// Same adapter pattern as PearlDiver, bound to the cave counter and its own IsNew flag.
		/// </summary>
		private class UnderwaterSpelunker : ILifetimeOpportunity
		{
			ScubaDivingSkill mSkill;
			
			public UnderwaterSpelunker(ScubaDivingSkill skill)
			{
				mSkill = skill;
			}
			
			public string Title
			{
				get { return LocalizeString("UnderwaterSpelunkerTitle"); }
			}

			public string RewardDescription
			{
				get { return LocalizeString("UnderwaterSpelunkerDescription", kNumCavesExplored); }
			}
			
			public string AchievedDescription
			{
				get { return LocalizeString("UnderwaterSpelunkerAchieved"); }
			}

			public bool IsNew
			{
				get { return mSkill.mUnderwaterSpelunkerIsNew; }
				set { mSkill.mUnderwaterSpelunkerIsNew = value; }
			}

			public bool Completed
			{
				get { return mSkill.UnderwaterSpelunkerCompleted; }
			}
		}
		
		[Tunable, TunableComment("Range:  float 0-1  Description:  Increased chance for finding collectibles in caves for Underwater Spelunker challenge completion.")]
		public static float kUnderwaterSpelunkerChance = 0.1F;

		/// <summary>
		/// An int threshold compared with the float hour total, e.g. 4.9 hours does not complete
		/// the challenge and 5.0 does.
		/// </summary>
		[Tunable, TunableComment("Range:  integer  Description:  Number of hours snorkeling for Savvy Snorkeler challenge.")]
		private static int kNumHoursSnorkeling = 5;
		
		/// <summary>
		/// Same adapter pattern as PearlDiver, bound to the snorkeling hours and its own IsNew
		/// flag.
		/// </summary>
		private class SavvySnorkeler : ILifetimeOpportunity
		{
			ScubaDivingSkill mSkill;
			
			public SavvySnorkeler(ScubaDivingSkill skill)
			{
				mSkill = skill;
			}
			
			public string Title
			{
				get { return LocalizeString("SavvySnorkelerTitle"); }
			}

			public string RewardDescription
			{
				get { return LocalizeString("SavvySnorkelerDescription", kNumHoursSnorkeling); }
			}
			
			public string AchievedDescription
			{
				get { return LocalizeString("SavvySnorkelerAchieved"); }
			}

			public bool IsNew
			{
				get { return mSkill.mSavvySnorkelerIsNew; }
				set { mSkill.mSavvySnorkelerIsNew = value; }
			}

			public bool Completed
			{
				get { return mSkill.SavvySnorkelerCompleted; }
			}
		}
		
		[Tunable, TunableComment("Range:  float 0-1  Description:  Increased chance for finding collectibles while snorkeling for Savvy Snorkeler challenge completion.")]
		public static float kSavvySnorkelerChance = 0.1F;
		#endregion
		
		#region Constants
		private const string sLocalizationKey = "Gameplay/Skills/ScubaDiving";
		
		/// <summary>
		/// Joins the key and the name with a colon, e.g. "PearlDiverTitle" becomes
		/// "Gameplay/Skills/ScubaDiving:PearlDiverTitle". It is static, so the nested classes call
		/// it without needing a skill instance.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Stream keys for the skill and each saved value. They must stay fixed for saved data to
		/// load back into the same fields.
		/// </summary>
		private const uint kHashScubaDivingSkill = 2890191374;
		
		private const uint kHoursSnorkeling = 3739852945u;
		private const uint kHoursDiving = 1261549166u; //number
		private const uint kShellsCollected = 1103560390u; //total shells
		private const uint kBottlesCollected = 3841608504u; //total bottles
		private const uint kSharkAttacks = 1448841810u; //number times
		private const uint kCavesExplored = 1684339509u; //number caves 
		private const uint kChestsOpened = 1116474645u; //num chests opened
		private const uint kSeaLifeCollected = 3625236708u; //total sea life
		private const uint kSimoleonsFromSeaCollectibles = 103235611u; //total
		private const uint kPearlDiverIsNew = 2520556394u;
		private const uint kUnderwaterSpelunkerIsNew = 318552728u;
		private const uint kSavvySnorkelerIsNew = 2709705708u;
		#endregion
		
		#region Data
		// Statistics
		private float mHoursSnorkeling = 0;
		private float mHoursDiving = 0;
		private int mShellsCollected = 0;
		private int mBottlesCollected = 0;
		private int mSharkAttacks = 0;
		private int mCavesExplored = 0;
		private int mChestsOpened = 0;
		private int mSeaLifeCollected = 0;
		private int mSimoleonsFromSeaCollectibles = 0;
		
		/// <summary>
		/// The IsNew flags start true and also default to true on import, so a challenge counts as
		/// new until something sets it false through the adapter's IsNew setter.
		/// </summary>
		private bool mPearlDiverIsNew = true;
		private bool mUnderwaterSpelunkerIsNew = true;
		private bool mSavvySnorkelerIsNew = true;

		/// <summary>
		/// Filled only by CreateSkillJournalInfo. The LifetimeOpportunities getter returns whatever
		/// this field holds until then.
		/// </summary>
		private List<ILifetimeOpportunity> mLifetimeOpportunities;
		/// <summary>
		/// Marked not persistable, unlike mLifetimeOpportunities. CreateSkillJournalInfo rebuilds
		/// both lists together.
		/// </summary>
		[Persistable(false)]
		private List<ITrackedStat> mTrackedStats;
		#endregion
		
		#region Gag-y getters/setters
		/// <summary>
		/// These accessors are plain pass-throughs with no range checks. Only
		/// SimoleonsFromSellingCollectibles has a side effect.
		/// </summary>
		public float HoursSnorkeling { get { return mHoursSnorkeling; } set { mHoursSnorkeling = value; } }
		public float HoursDiving { get { return mHoursDiving; } set { mHoursDiving = value; } }
		public int ShellsCollected { get { return mShellsCollected; } set { mShellsCollected = value; } }
		public int BottlesCollected { get { return mBottlesCollected; }  set { mBottlesCollected = value; } }
		public int SharkAttacks { get { return mSharkAttacks; } set { mSharkAttacks = value; } }
		public int CavesExplored { get { return mCavesExplored; } set { mCavesExplored = value; } }
		public int ChestsOpened { get { return mChestsOpened; } set { mChestsOpened = value; } }
		public int SeaLifeCollected { get { return mSeaLifeCollected; } set { mSeaLifeCollected = value; } }
		/// <summary>
		/// Each assignment sends one ScubaLifetimeEvent for the owner's created sim, even when the
		/// value is unchanged.
		/// </summary>
		public int SimoleonsFromSellingCollectibles { get { return mSimoleonsFromSeaCollectibles; } set { mSimoleonsFromSeaCollectibles = value; EventTracker.SendEvent(new ScubaLifetimeEvent(SkillOwner.CreatedSim, this)); } }

		#endregion

        public ScubaDivingSkill(SkillNames guid) : base(guid)
        {
        }

        /// <summary>
        /// The parameterless form is private, so code outside the class builds the skill through
        /// the SkillNames constructor.
        /// </summary>
        private ScubaDivingSkill()
        {
        }
        
        public override void SkillLeveledUp()
        {
            // The event fires only on the level-up that reaches MaxSkillLevel, and only while the
            // owner is instantiated. It is sent before base.SkillLeveledUp runs.
            if ((SkillLevel == MaxSkillLevel) && (SkillOwner.CreatedSim != null))
            {
                EventTracker.SendEvent(new ScubaLifetimeEvent(SkillOwner.CreatedSim, this));
            }
            base.SkillLeveledUp();
        }
        
		#region Stats/opportunities/journal
		/// <summary>
		/// Rebuilds both lists from scratch on each call: eight stats and three challenges, all
		/// bound to this instance. The order they are added is the order the journal lists hold
		/// them.
		/// </summary>
		public override void CreateSkillJournalInfo()
		{
			mTrackedStats = new List<ITrackedStat>();
			mTrackedStats.Add(new HoursSnorkelingStat(this));
			mTrackedStats.Add(new HoursDivingStat(this));
			mTrackedStats.Add(new ShellsCollectedStat(this));
			mTrackedStats.Add(new BottlesCollectedStat(this));
			mTrackedStats.Add(new SharkAttacksStat(this));
			mTrackedStats.Add(new CavesExploredStat(this));
			mTrackedStats.Add(new ChestsOpenedStat(this));
			mTrackedStats.Add(new SeaLifeCollectedStat(this));
			
			mLifetimeOpportunities = new List<ILifetimeOpportunity>();
			mLifetimeOpportunities.Add(new PearlDiver(this));
			mLifetimeOpportunities.Add(new UnderwaterSpelunker(this));
			mLifetimeOpportunities.Add(new SavvySnorkeler(this));
		}

		public override List<ITrackedStat> TrackedStats
		{
			get { return mTrackedStats; }
		}
		
		public override List<ILifetimeOpportunity> LifetimeOpportunities
		{
			get { return mLifetimeOpportunities; }
		}
		
		/// <summary>
		/// Compares mShellsCollected with kNumPearlDives. With the default 5, a count of 5 or more
		/// completes it. Like the other two checks, it is recomputed on every read rather than
		/// stored.
		/// </summary>
		public bool PearlDiverCompleted
		{
			get { return (mShellsCollected >= kNumPearlDives); }
		}
		
		/// <summary>
		/// With the default 5, the fifth cave explored completes it.
		/// </summary>
		public bool UnderwaterSpelunkerCompleted
		{
			get { return (mCavesExplored >= kNumCavesExplored); }
		}

		public bool SavvySnorkelerCompleted
		{
			get { return (mHoursSnorkeling >= kNumHoursSnorkeling); }
		}


		#region Stats
        /// <summary>
        /// Each stat formats one field through its own localized string, passing the raw value as
        /// the only argument. Float hours are passed unrounded.
        /// </summary>
        private class HoursSnorkelingStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public HoursSnorkelingStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("HoursSnorkeling", mSkill.mHoursSnorkeling); }
            }
        }
        
        private class HoursDivingStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public HoursDivingStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("HoursDiving", mSkill.mHoursDiving); }
            }
        }
        
        private class ShellsCollectedStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public ShellsCollectedStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("ShellsCollected", mSkill.mShellsCollected); }
            }
        }
        
        private class BottlesCollectedStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public BottlesCollectedStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("BottlesCollected", mSkill.mBottlesCollected); }
            }
        }
        
        private class SharkAttacksStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public SharkAttacksStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("SharkAttacks", mSkill.mSharkAttacks); }
            }
        }
        
        /// <summary>
        /// Reads mCavesExplored, the same counter that UnderwaterSpelunkerCompleted checks.
        /// </summary>
        private class CavesExploredStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public CavesExploredStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("CavesExplored", mSkill.mCavesExplored); }
            }
        }
        
        private class ChestsOpenedStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public ChestsOpenedStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("ChestsOpened", mSkill.mChestsOpened); }
            }
        }
        
        private class SeaLifeCollectedStat : ITrackedStat
        {
        	ScubaDivingSkill mSkill;
        	
        	public SeaLifeCollectedStat(ScubaDivingSkill skill)
        	{
        		mSkill = skill;
        	}
        	
            public string Description
            {
                get { return LocalizeString("SeaLifeCollected", mSkill.mSeaLifeCollected); }
            }
        }
        #endregion
		#endregion

		public override uint GetSkillHash()
		{
			return kHashScubaDivingSkill;
		}

		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			// Base data goes first, then nine statistics and three IsNew flags, each under its own
			// key. The base result is ignored and true is returned.
			base.ExportContent(writer);
			writer.WriteFloat(kHoursSnorkeling, mHoursSnorkeling);
			writer.WriteFloat(kHoursDiving, mHoursDiving);
			writer.WriteInt32(kShellsCollected, mShellsCollected);
			writer.WriteInt32(kBottlesCollected, mBottlesCollected);
			writer.WriteInt32(kSharkAttacks, mSharkAttacks);
			writer.WriteInt32(kCavesExplored, mCavesExplored);
			writer.WriteInt32(kChestsOpened, mChestsOpened);
			writer.WriteInt32(kSeaLifeCollected, mSeaLifeCollected);
			writer.WriteInt32(kSimoleonsFromSeaCollectibles, mSimoleonsFromSeaCollectibles);

			writer.WriteBool(kPearlDiverIsNew, mPearlDiverIsNew);
			writer.WriteBool(kUnderwaterSpelunkerIsNew, mUnderwaterSpelunkerIsNew);
			writer.WriteBool(kSavvySnorkelerIsNew, mSavvySnorkelerIsNew);
			return true;
		}

		public override bool ImportContent(IPropertyStreamReader reader)
		{
			base.ImportContent(reader);
			// The defaults match the field initializers, zeros for statistics and true for the
			// IsNew flags, so a stream missing a key loads the way a fresh skill starts.
			reader.ReadFloat(kHoursSnorkeling, out mHoursSnorkeling, 0.0F);
			reader.ReadFloat(kHoursDiving, out mHoursDiving, 0.0F);
			reader.ReadInt32(kShellsCollected, out mShellsCollected, 0);
			reader.ReadInt32(kBottlesCollected, out mBottlesCollected, 0);
			reader.ReadInt32(kSharkAttacks, out mSharkAttacks, 0);
			reader.ReadInt32(kCavesExplored, out mCavesExplored, 0);
			reader.ReadInt32(kChestsOpened, out mChestsOpened, 0);
			reader.ReadInt32(kSeaLifeCollected, out mSeaLifeCollected, 0);
			reader.ReadInt32(kSimoleonsFromSeaCollectibles, out mSimoleonsFromSeaCollectibles, 0);

			reader.ReadBool(kPearlDiverIsNew, out mPearlDiverIsNew, true);
			reader.ReadBool(kUnderwaterSpelunkerIsNew, out mUnderwaterSpelunkerIsNew, true);
			reader.ReadBool(kSavvySnorkelerIsNew, out mSavvySnorkelerIsNew, true);
			return true;
		}

		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			
			// Every statistic and flag is overwritten with the other instance's value, not summed.
			ScubaDivingSkill retVal = skill as ScubaDivingSkill;
			mHoursSnorkeling = retVal.mHoursSnorkeling;
			mHoursDiving = retVal.mHoursDiving;
			mShellsCollected = retVal.mShellsCollected;
			mBottlesCollected = retVal.mBottlesCollected;
			mSharkAttacks = retVal.mSharkAttacks;
			mCavesExplored = retVal.mCavesExplored;
			mChestsOpened = retVal.mChestsOpened;
			mSeaLifeCollected = retVal.mSeaLifeCollected;
			mSimoleonsFromSeaCollectibles = retVal.mSimoleonsFromSeaCollectibles;
			
			mPearlDiverIsNew = retVal.mPearlDiverIsNew;
			mUnderwaterSpelunkerIsNew = retVal.mUnderwaterSpelunkerIsNew;
			mSavvySnorkelerIsNew = retVal.mSavvySnorkelerIsNew;
		}
    }
}
