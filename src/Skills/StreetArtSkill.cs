/*
 * Tracks a sim's street art progress and decides what each new piece turns out to be. Variant rows
 * are parsed once from StreetArtVariants into a shared static list. GetMuralData and MuralForSize
 * filter that list by art type and size (0 small, 1 medium, 2 large), and GetMuralData draws one
 * row by weights for the current skill level. Counters for tags, murals, masterpieces and money
 * feed the journal stats and three lifetime opportunity checks. CreateSkillJournalInfo must run
 * before the journal lists are non-null, and ExportContent and ImportContent save the counters and
 * new-flags.
 */
using System;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.UI.Hud;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
	public class StreetArtSkill : Skill
	{
		#region Classes 
		/// <summary>
		/// Lifetime reward shown in the skill journal; Completed reads the masterpiece count live,
		/// and IsNew reads and writes the skill's own flag so it is saved with the skill.
		/// </summary>
		private class AlwaysWantedClass : ILifetimeOpportunity
        {
            private StreetArtSkill mSkill;
            public AlwaysWantedClass(StreetArtSkill skill)
            {
                mSkill = skill;
            }

            #region ILifetimeOpportunity Members

            public string Title
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "AlwaysWantedTitle"); }
            }

            public string RewardDescription
            {
                // The threshold is passed as a format parameter, so retuning
                // kMasterpiecesForAlwaysWanted also changes the text.
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "AlwaysWantedDescription", kMasterpiecesForAlwaysWanted); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "AlwaysWantedAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsAlwaysWanted(); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mAlwaysWantedNew;
                }
                set
                {
                    mSkill.mAlwaysWantedNew = value;
                }
            }
            #endregion
        }

		/// <summary>
		/// Same pattern as AlwaysWantedClass, completed once completed murals reach
		/// kWallMuralsForMasterMuralist.
		/// </summary>
		private class MasterMuralistClass : ILifetimeOpportunity
        {
            private StreetArtSkill mSkill;
            public MasterMuralistClass(StreetArtSkill skill)
            {
                mSkill = skill;
            }

            #region ILifetimeOpportunity Members

            public string Title
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterMuralistTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterMuralistDescription", kWallMuralsForMasterMuralist); }
            }

            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "MasterMuralistAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsMasterMuralist(); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mMasterMuralistNew;
                }
                set
                {
                    mSkill.mMasterMuralistNew = value;
                }
            }
            #endregion
        }

		/// <summary>
		/// Same pattern again; completion compares the same mMuralsCompleted counter, through
		/// GetNumberOfStreetArtPieces, against a higher threshold.
		/// </summary>
		private class PrecisionSprayerClass : ILifetimeOpportunity
        {
            private StreetArtSkill mSkill;
            public PrecisionSprayerClass(StreetArtSkill skill)
            {
                mSkill = skill;
            }

            #region ILifetimeOpportunity Members

            public string Title
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "PrecisionSprayerTitle"); }
            }

            public string RewardDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "PrecisionSprayerDescription", kNumberOfPiecesForPrecisionSprayer); }
            }
            
            public string AchievedDescription
            {
                get { return LocalizeString(mSkill.mSkillOwner.IsFemale, "PrecisionSprayerAchieved", mSkill.mSkillOwner); }
            }

            public bool Completed
            {
                get { return mSkill.IsPrecisionSprayer(); }
            }

            public bool IsNew
            {
                get
                {
                    return mSkill.mPrecisionSprayerNew;
                }
                set
                {
                    mSkill.mPrecisionSprayerNew = value;
                }
            }

            #endregion
        }

		/// <summary>
		/// Journal stat that formats the current tagged-object count each time Description is read,
		/// so the text follows the counter.
		/// </summary>
		private class NumberOfObjectsTagged : ITrackedStat
        {
            private StreetArtSkill mSkill;
            public NumberOfObjectsTagged(StreetArtSkill skill)
            {
                mSkill = skill;
            }

            #region ITrackedStat Members

            public string Description
            {
                get { return LocalizeString("NumberOfObjectsTagged", new object[] { mSkill.mObjectsTagged }); }
            }
            #endregion
        }

		private class NumberOfWallMuralsCompleted : ITrackedStat
        {
            private StreetArtSkill mSkill;
            public NumberOfWallMuralsCompleted(StreetArtSkill skill)
            {
                mSkill = skill;
            }

            #region ITrackedStat Members

            public string Description
            {
                get { return LocalizeString("NumberOfWallMuralsCompleted", new object[] { mSkill.mMuralsCompleted }); }
            }
            #endregion
        }

		private class NumberOfWallMuralMasterpieces : ITrackedStat
        {
            private StreetArtSkill mSkill;
            public NumberOfWallMuralMasterpieces(StreetArtSkill skill)
            {
                mSkill = skill;
            }

            #region ITrackedStat Members

            public string Description
            {
                get { return LocalizeString("NumberOfWallMuralMasterpieces", new object[] { mSkill.mMuralMasterPieces }); }
            }
            #endregion
        }

		/// <summary>
		/// Formats the running total accumulated by MoneyEarned.
		/// </summary>
		private class MoneyFromStreetArt : ITrackedStat
        {
            private StreetArtSkill mSkill;
            public MoneyFromStreetArt(StreetArtSkill skill)
            {
                mSkill = skill;
            }

            #region ITrackedStat Members

            public string Description
            {
                get { return LocalizeString("MoneyFromStreetArt", new object[] { mSkill.mMoneyFromStreetArt }); }
            }
            #endregion
        }

		/// <summary>
		/// One parsed row of the ArtPicker table: an art type, pick weights per skill level, a
		/// variation count and duration for each size, and the quality label reported for a piece
		/// drawn from it.
		/// </summary>
		private class StreetArtData
		{
			public Type mType;
			/// <summary>
			/// Eleven placeholder entries, one per skill level 0 to 10; parsing overwrites each one
			/// from the Level0 to Level10 columns.
			/// </summary>
			public int[] mWeights = new int[] {0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10};
			public int mSmallVariations;
			public int mMediumVariations;
			public int mLargeVariations;
			public float mSmallDuration;
			public float mMediumDuration;
			public float mLargeDuration;
			public string mQuality = string.Empty;

			/// <summary>
			/// Shared by every StreetArtSkill instance and filled by ParseStreetArtData.
			/// </summary>
			public static List<StreetArtData> sStreetArtData = new List<StreetArtData>();
			
			private StreetArtData()
			{
			}

			/// <summary>
			/// Returns at once if rows already exist, so constructing many skills parses only once;
			/// if the data or the ArtPicker table is missing, the list stays empty and the next
			/// construction tries again.
			/// </summary>
			public static void ParseStreetArtData()
			{
				if (sStreetArtData.Count != 0)
				{
					return;
				}
				XmlDbData xmlDbData = XmlDbData.ReadData("StreetArtVariants");
				if (xmlDbData == null)
				{
					return;
				}
				XmlDbTable table;
				xmlDbData.Tables.TryGetValue("ArtPicker", out table);
				if (table == null)
				{
					return;
				}
				foreach (XmlDbRow row in table.Rows)
				{
					StreetArtData streetArtData = new StreetArtData();
					// A MuralKey that does not parse leaves the row typed as Type.None.
					ParserFunctions.TryParseEnum(row["MuralKey"], out streetArtData.mType, Type.None, true);
					for (int i = 0; i <= 10; i++)
					{
						streetArtData.mWeights[i] = row.GetInt("Level" + i);
					}
					streetArtData.mSmallVariations = row.GetInt("SmallVariations");
					streetArtData.mMediumVariations = row.GetInt("MedVariations");
					streetArtData.mLargeVariations = row.GetInt("LargeVariations");
					streetArtData.mSmallDuration = row.GetFloat("SmallDuration");
					streetArtData.mMediumDuration = row.GetFloat("MedDuration");
					streetArtData.mLargeDuration = row.GetFloat("LargeDuration");
					streetArtData.mQuality = row.GetString("Quality");
					sStreetArtData.Add(streetArtData);
				}
			}

			/// <summary>
			/// Maps size code 0, 1, 2 to the small, medium or large duration; any other code gives
			/// 0.
			/// </summary>
			public float GetDuration(int size)
			{
				switch (size)
				{
					case 0:
						return mSmallDuration;
					case 1:
						return mMediumDuration;
					case 2:
						return mLargeDuration;
				}
				return 0f;
			}
		}
		#endregion

		#region Enums
		public enum Type
		{
			None = 0,
			Graffiti = 1,
			WallMural = 2,
			GroundMural = 3,
			Count = 4,
		}
		/// <summary>
		/// Letter names for variation indexes; GetStreetArtVariationString turns a random index
		/// into one of these names, e.g. 2 becomes "C".
		/// </summary>
		public enum Variation
		{
			A = 0,
			B = 1,
			C = 2,
			D = 3,
			E = 4,
			F = 5,
			G = 6,
			H = 7,
			I = 8,
			J = 9,
		}
		public enum ArtQuality
		{
			Low = 0,
			Medium = 1,
			High = 2,
			Masterpiece = 3,
		}
		#endregion

		#region Tunables
		/// <summary>
		/// Each of these arrays has 11 entries indexed by skill level 0 to 10; for example, level 5
		/// gives a 1.5 tip multiplier.
		/// </summary>
		[Tunable, TunableComment("Tunable modifier based on skill.  1 = 100% of tip.  1.5 = 150% tip 2 = 200% tip.")]
		static float[] kTipModifierPerLevel = new float[11] {
		1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f, 1.8f, 1.9f, 2.0f };

		[Tunable, TunableComment("Final value of project increased per level. 1 = 100% value 1.5 = 150% value and 2 = 200% value")]
		static float[] kFinalProjectValuePerLevel = new float[11] {
		1.0f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f, 1.8f, 1.9f, 2.0f };

		[Tunable, TunableComment("Chance to produce a masterpiece per level")]
		static float[] kChanceToProduceMasterPiece = new float[11] {
		0f, 3f, 6f, 9f, 12f, 14f, 16f, 18f, 20f, 21f, 22f };

		[Tunable, TunableComment("Number of Masterpieces to get the Always Wanted Reward")]
		static int kMasterpiecesForAlwaysWanted = 5;

		[Tunable, TunableComment("Number of Wall Murals to get Master Muralist")]
		static int kWallMuralsForMasterMuralist = 10;

		[Tunable, TunableComment("Number of Pieces to be complete for precision sprayer")]
		static int kNumberOfPiecesForPrecisionSprayer = 30;
		#endregion

    	// Statistics
		public int mObjectsTagged;
		/// <summary>
		/// Completed murals; with default tunables both Master Muralist (10) and Precision Sprayer
		/// (30) are measured against this one counter.
		/// </summary>
		public int mMuralsCompleted;
		public int mMuralMasterPieces;
		private int mMoneyFromStreetArt;
		/// <summary>
		/// Start true for a fresh skill so the journal marks the opportunities as new;
		/// ImportContent instead defaults them to false when a save lacks the key.
		/// </summary>
		private bool mAlwaysWantedNew = true;
		private bool mMasterMuralistNew = true;
		private bool mPrecisionSprayerNew = true;
		/// <summary>
		/// Set through PreventGettingCaught; CanGetCaught returns false while it is true.
		/// </summary>
		private bool mPreventGettingCaught = false;

		/// <summary>
		/// Prefix for every localization key; LocalizeString appends a colon and the entry name,
		/// e.g. "Gameplay/Skills/StreetArtSkill:AlwaysWantedTitle".
		/// </summary>
		const string sLocalizationKey = "Gameplay/Skills/StreetArtSkill";
		/// <summary>
		/// Property keys used by ExportContent and ImportContent; changing one makes existing saves
		/// load that value as its default.
		/// </summary>
		const uint kHashStreetArtSkill = 2258140562u;
		const uint kHashObjectsTagged = 3362173353u;
		const uint kHashWallMuralsCompleted = 3726124946u;
		const uint kHashWallMuralMasterpieces = 1406174891u;
		const uint kHashMoneyFromStreetArt = 3337495625u;
		const uint kHashAlwaysWantedNew = 1647140931u;
		const uint kHashMasterMuralistNew = 1820578924u;
		const uint kHashPrecisionSprayerNew = 2597248279u;

		private static string LocalizeString(string name, params object[] parameters)
		{
			string locKey = sLocalizationKey + ":" + name;
			return Localization.LocalizeString(locKey, parameters);
		}

		/// <summary>
		/// Gendered overload used for opportunity text, so the owner's sex selects the wording.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			string locKey = sLocalizationKey + ":" + name;
			return Localization.LocalizeString(isFemale, locKey, parameters);
		}

		public bool PreventGettingCaught
		{
			get
			{
				return mPreventGettingCaught;
			}
			set
			{
				mPreventGettingCaught = value;
			}
		}

        /// <summary>
        /// Not persisted; rebuilt by CreateSkillJournalInfo and null until that runs.
        /// </summary>
        [Persistable(false)]
        List<ILifetimeOpportunity> mLifetimeOpportunities;
        [Persistable(false)]
        List<ITrackedStat> mTrackedStats;

        
        #region Skill Public methods
        /// <summary>
        /// Both constructors make sure the shared variant table is loaded before any mural data is
        /// requested.
        /// </summary>
        public StreetArtSkill(SkillNames guid) : base(guid)
        {
			StreetArtData.ParseStreetArtData();
        }

        public StreetArtSkill() 
		{
			StreetArtData.ParseStreetArtData();
        }

        #region Skill Property accessors
        public override List<ITrackedStat> TrackedStats
        {
            get
            {
                return mTrackedStats;
            }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities
        {
            get
            {
                return mLifetimeOpportunities;
            }
        }
        #endregion

        /// <summary>
        /// Replaces both journal lists with fresh wrappers bound to this instance; the order of the
        /// Add calls is the list order.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();

            mTrackedStats.Add(new NumberOfObjectsTagged(this));
            mTrackedStats.Add(new NumberOfWallMuralsCompleted(this));
            mTrackedStats.Add(new NumberOfWallMuralMasterpieces(this));
            mTrackedStats.Add(new MoneyFromStreetArt(this));

            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new AlwaysWantedClass(this));
            mLifetimeOpportunities.Add(new MasterMuralistClass(this));
            mLifetimeOpportunities.Add(new PrecisionSprayerClass(this));
        }

        /// <summary>
        /// After the base merge, copies counters and flags from the skill carried across travel; a
        /// skill that is not a StreetArtSkill leaves artskill null and the first copy throws.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            StreetArtSkill artskill = skill as StreetArtSkill;

            mObjectsTagged = artskill.mObjectsTagged;
            mMuralsCompleted = artskill.mMuralsCompleted;
            mMuralMasterPieces = artskill.mMuralMasterPieces;
			mMoneyFromStreetArt = artskill.mMoneyFromStreetArt;
            mPreventGettingCaught = artskill.mPreventGettingCaught;
            mAlwaysWantedNew = artskill.mAlwaysWantedNew;
			mMasterMuralistNew = artskill.mMasterMuralistNew;
			mPrecisionSprayerNew = artskill.mPrecisionSprayerNew;
        }
        #endregion

		#region Skill Utility methods
		/// <summary>
		/// GetNumberOfStreetArtPieces below returns mMuralsCompleted, the same value
		/// IsMasterMuralist reads directly.
		/// </summary>
		public int GetNumberOfMasterPieces()
		{
			return mMuralMasterPieces;
		}

		public int GetNumberOfStreetArtPieces()
		{
			return mMuralsCompleted;
		}

		bool IsAlwaysWanted()
		{
			return GetNumberOfMasterPieces() >= kMasterpiecesForAlwaysWanted;
		}

		/// <summary>
		/// With default tunables, 12 completed murals satisfy Master Muralist (10) but not
		/// Precision Sprayer (30).
		/// </summary>
		bool IsMasterMuralist()
		{
			return mMuralsCompleted >= kWallMuralsForMasterMuralist;
		}

		bool IsPrecisionSprayer()
		{
			return GetNumberOfStreetArtPieces() >= kNumberOfPiecesForPrecisionSprayer;
		}

		/// <summary>
		/// Candidate rows are those of the requested type with at least one variation for the size;
		/// each candidate is weighted by its entry for the current skill level, one is drawn by
		/// weight, and that row supplies the quality label, a random variation letter and the
		/// duration.
		/// </summary>
		public void GetMuralData(Type streetArtType, int size, out string quality, out string variation, out float duration, out bool isMasterpeice)
		{
			StreetArtData[] array = null;
			List<StreetArtData> list = new List<StreetArtData>();
			foreach (StreetArtData current in StreetArtData.sStreetArtData)
			{
				if (current.mType == streetArtType)
				{
					bool flag = false;
					switch (size)
					{
						case 0:
							flag = (current.mSmallVariations > 0);
							break;
						case 1:
							flag = (current.mMediumVariations > 0);
							break;
						case 2:
							flag = (current.mLargeVariations > 0);
							break;
					}
					if (flag)
					{
						list.Add(current);
					}
				}
			}
			array = list.ToArray();
			// No row offers this type and size, so fall back to a Low, variation A piece with
			// duration 1 and no masterpiece.
			if (array.Length < 1)
			{
				quality = "Low";
				variation = "A";
				duration = 1f;
				isMasterpeice = false;
				return;
			}
			float[] array2 = new float[array.Length];
			for (int i = 0; i < array.Length; i++)
			{
				// SkillLevel indexes the 11-entry weight array directly, so at level 4 each
				// candidate contributes its Level4 column value.
				array2[i] = array[i].mWeights[this.SkillLevel];
				Sim createdSim = this.mSkillOwner.CreatedSim;
				// An AvantGarde owner adds the trait tuning boost to the weight of the fourth
				// candidate only; with fewer than four candidates nothing changes.
				if (createdSim != null && createdSim.HasTrait(TraitNames.AvantGarde) && i == 3)
				{
					array2[i] += TraitTuning.BoostCreatingStreetArtMasterpieceWithAvantGardeTrait;
				}
			}
			int weightedIndex = RandomUtil.GetWeightedIndex(array2);
			quality = array[weightedIndex].mQuality;
			variation = GetStreetArtVariationString(array[weightedIndex], weightedIndex, size);
			// The table duration for the size is multiplied by 60, e.g. 2.5 becomes 150.
			duration = array[weightedIndex].GetDuration(size) * 60f;
			// Only the quality label "Master" counts as a masterpiece.
			isMasterpeice = (quality == "Master");
		}

		/// <summary>
		/// Draws a random index bounded by the size's variation count minus one and returns its
		/// Variation name, e.g. 0 gives "A"; a size other than 0, 1 or 2 leaves the index at 0.
		/// </summary>
		string GetStreetArtVariationString(StreetArtData artData, int quality, int size)
		{
			int num = 0;
			switch (size)
			{
				case 0:
					num = RandomUtil.GetInt(artData.mSmallVariations - 1);
					break;
				case 1:
					num = RandomUtil.GetInt(artData.mMediumVariations - 1);
					break;
				case 2:
					num = RandomUtil.GetInt(artData.mLargeVariations - 1);
					break;
			}
			return ((Variation)num).ToString();
		}

		/// <summary>
		/// True when any row of the type has variations for the size; sizes other than 0, 1 and 2
		/// give false, as does an empty table.
		/// </summary>
		public static bool MuralForSize(Type muralType, int size)
		{
			bool result = false;
			foreach (StreetArtData current in StreetArtData.sStreetArtData)
			{
				if (current.mType == muralType)
				{
					switch (size)
					{
						case 0:
							if (current.mSmallVariations > 0)
							{
								result = true;
							}
							break;
						case 1:
							if (current.mMediumVariations > 0)
							{
								result = true;
							}
							break;
						case 2:
							if (current.mLargeVariations > 0)
							{
								result = true;
							}
							break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reaching Always Wanted or setting PreventGettingCaught each turns getting caught off.
		/// </summary>
		public bool CanGetCaught()
		{
			if (IsAlwaysWanted() || PreventGettingCaught)
			{
				return false;
			}
			return true;
		}
		#endregion

		#region Skill overrides
		/// <summary>
		/// Triggers the street art tutorial lesson for the owner's sim before the base addition
		/// logic runs.
		/// </summary>
		public override void OnSkillAddition(bool suppressTNS)
		{
			Tutorialette.TriggerLesson(Lessons.StreetArtSkill, this.SkillOwner.CreatedSim);
			base.OnSkillAddition(suppressTNS);
		}

		/// <summary>
		/// Accumulates into the total shown by the MoneyFromStreetArt journal stat and saved by
		/// ExportContent.
		/// </summary>
		public override void MoneyEarned(int money)
		{
			mMoneyFromStreetArt += money;
		}

		/// <summary>
		/// Sends the lifetime street art event only on reaching the maximum level while the owner
		/// has an instantiated sim, before the base level-up handling.
		/// </summary>
		public override void SkillLeveledUp()
		{
			if (SkillLevel == MaxSkillLevel && SkillOwner.CreatedSim != null)
			{
				EventTracker.SendEvent(new StreetArtEvent(EventTypeId.kStreetArtLifetime, SkillOwner.CreatedSim, null, SkillOwner.CreatedSim));
			}
			base.SkillLeveledUp();
		}

		/// <summary>
		/// Starts both class sounds looping on the target object; the caller receives them through
		/// the ref parameters.
		/// </summary>
		public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
		{
			classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
			classSound1.StartLoop();
			classSound2 = new ObjectSound(targetGuid, "rhole_school_artclass_oneshot");
			classSound2.StartLoop();
		}

		/// <summary>
		/// Writes the base data, then the four counters and three new-flags under their hash keys;
		/// always reports success.
		/// </summary>
		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			base.ExportContent(writer);
			writer.WriteInt32(kHashObjectsTagged, mObjectsTagged);
			writer.WriteInt32(kHashWallMuralsCompleted, mMuralsCompleted);
			writer.WriteInt32(kHashWallMuralMasterpieces, mMuralMasterPieces);
			writer.WriteInt32(kHashMoneyFromStreetArt, mMoneyFromStreetArt);
			writer.WriteBool(kHashAlwaysWantedNew, mAlwaysWantedNew);
			writer.WriteBool(kHashMasterMuralistNew, mMasterMuralistNew);
			writer.WriteBool(kHashPrecisionSprayerNew, mPrecisionSprayerNew);
			return true;
		}

		/// <summary>
		/// Reads the same keys back, turning missing counters into 0 and missing flags into false;
		/// reports success whatever the base import returned.
		/// </summary>
		public override bool ImportContent(IPropertyStreamReader reader)
		{
			base.ImportContent(reader);
			reader.ReadInt32(kHashObjectsTagged, out mObjectsTagged, 0);
			reader.ReadInt32(kHashWallMuralsCompleted, out mMuralsCompleted, 0);
			reader.ReadInt32(kHashWallMuralMasterpieces, out mMuralMasterPieces, 0);
			reader.ReadInt32(kHashMoneyFromStreetArt, out mMoneyFromStreetArt, 0);
			reader.ReadBool(kHashAlwaysWantedNew, out mAlwaysWantedNew, false);
			reader.ReadBool(kHashMasterMuralistNew, out mMasterMuralistNew, false);
			reader.ReadBool(kHashPrecisionSprayerNew, out mPrecisionSprayerNew, false);
			return true;
		}
		#endregion
    }
}
