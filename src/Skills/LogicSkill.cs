/*
 * Implements the Logic skill for a Sim. It keeps per-Sim records for chess tournament rank,
 * telescope discoveries, tutoring hours and students, and potions discovered and made. Level-ups
 * change school-tutoring and homework rates and raise the gain modifier of the owner's other
 * skills. Chess rank comes from cumulative tournament wins, and the rank drives opponent selection
 * through an affinity score. The records are saved and loaded as keyed properties and child
 * streams, and merged after travel. Nested classes read the same fields to build the journal's
 * tracked stats and its lifetime opportunities.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Autonomy;
namespace Sims3.Gameplay.Skills
{
	/// <summary>
	/// Skill subclass whose level and side records feed school, chess, telescope, tutoring and
	/// potion features through the public members below.
	/// </summary>
	public class LogicSkill : Skill
	{
		private const string sLocalizationKey = "Gameplay/Skills/Logic";

		private const uint kHashLogicSkill = 2929104880u;

		private const uint kHashCurSchoolPerformanceRate = 4122347483u;

		private const uint kHashCurHomemorkCompletionRateToAdd = 1688837711u;

		private const uint kHashChessRank = 546267249u;

		private const uint kHashNumberOfChessTournamentWins = 4072456691u;

		private const uint kHashNumberOfChessTournamentLosses = 4029632375u;

		private const uint kHashRankOfHighestRankingDefeatedOpponent = 2527333715u;

		private const uint kHashChessMasterIsNew = 3434184049u;

		private const uint kHashCelestialExplorerIsNew = 1556885650u;

		private const uint kHashTeacherExtraordinaireIsNew = 797345192u;

		private const uint kHashSkillTeacherExtraordinaireIsNew = 1674204805u;

		private const uint kHashSimsTutored = 3848006604u;

		private const uint kHashNumHoursTutored = 479457163u;

		private const uint kHashNumHoursTutoredSkill = 3481115374u;

		private const uint kHashDiscoveredObjects = 2825885857u;

		public const uint kHashDiscoveredObjectData = 150311177u;

		public const uint kHashDiscoveryDataClassName = 150313899u;

		public const int kCurrentDiscoveredObjectsImportExportVersion = 1;

		private const uint kHashMasterChemistIsNew = 480522920u;

		private const uint kHashNumPotionsMade = 1134858714u;

		private const uint kHashNumPotionsDiscovered = 1931162845u;

		private const uint kHashDiscoveredPotionTypes = 1293554908u;

		private const uint kHashPotionsMadeOfType = 324739491u;

		public const int kCurrentPotionsDiscoveredImportExportVersion = 1;

		public const int kCurrentPotionsMadeOfTypeImportExportVersion = 1;

		[TunableComment("Starting skill gain rate mod to apply to skills if Sim has the logic skill")]
		[Tunable]
		private static float kBaseSkillGainMod = 1.5f;

		[TunableComment("Skill Gain rate mod to add to skills for each level of logic skill the sim has")]
		[Tunable]
		private static float kSkillGainModPerLevelUp = 0.25f;

		[TunableComment("Logic skill level sim must be at to do tutor school interaction")]
		[Tunable]
		private static int kSkillLevelForSchoolTutor = 5;

		[TunableComment("Base Number of school performance points to add per hour")]
		[Tunable]
		private static float kBaseSchoolPerformancePointsPerHour = 10f;

		[TunableComment("Number of school performance points to add for each logic skill level after the one you need to do tutor interaction")]
		[Tunable]
		private static float kSchoolPointsToAddPerLevelIncrement = 5f;

		[TunableComment("Base homework completionRate to add to sim's existing total completion rate in percent complete per Sim min")]
		[Tunable]
		private static float kBaseHomeworkCompletePercentPerMin = 0.5f;

		[TunableComment("Additional homework completion percent to add to kBaseHomeworkCompletePercentPerMin for each level")]
		[Tunable]
		private static float kHomeworkCompletePercentToAddPerLevelIncrement = 0.5f;

		/// <summary>
		/// The thresholds are cumulative tournament wins, scanned in order by UpdateChessRank. With
		/// 10 wins, 3, 5 and 9 are met and 15 is not, so the rank is 3. With 20 or more wins, every
		/// entry is met and the rank equals the array length, 5, which is what IsChessMaster tests.
		/// </summary>
		[TunableComment("Number of wins over in a tournament needed to level up in Chess Ranking. Right now we assume 6 ranks (0 to 5). Make sure this list has at least 1 number (that'll maintain at least 2 levels of ranks). Positive increasing set of integers. NOTE: If you change the size of this array, talk with Robin (or some GPE).")]
		[Tunable]
		private static int[] kTournamentGamesWinsToImproveRank = new int[5]
		{
			3,
			5,
			9,
			15,
			20
		};

		/// <summary>
		/// Indexed by the owner's current mChessRank in GetAffinity and
		/// FindSuitableChessRankOpponent, giving the chess level an opponent is scored against or
		/// raised to.
		/// </summary>
		[TunableComment("Chess skill of opponents per rank. Right now we assume 6 ranks (0 to 5). Right now we assume 6 ranks (0 to 5). Make sure this list has at least 1 number (that'll maintain at least 2 levels of ranks). Positive increasing set of integers. NOTE: If you change the size of this array, talk with Robin (or some GPE).")]
		[Tunable]
		private static int[] kChessSkillForOpponentPerRank = new int[5]
		{
			1,
			3,
			4,
			5,
			6
		};

		[TunableComment("Number of celestial objects Sim needs to discover to gain the title of Celestial Explorer")]
		[Tunable]
		private static int kNumDiscoveriesForCelestialExplorer = 30;

		[TunableComment("Number of hours a Sim needs to tutor to gain the title of Teacher Extraordinaire")]
		[Tunable]
		private static int kNumHoursForTeacherExtraordinaire = 20;

		[TunableComment("Rate multiplier to apply to mCurSchoolPerformanceRate if Sim is a Teacher Extraordinaire")]
		[Tunable]
		private static float kTutorRateBonusForTeacherExtraordinaire = 2f;

		[TunableComment("Number of hours a Sim needs to tutor skills to gain the title of Skill Teacher Extraordinaire")]
		[Tunable]
		private static int kNumHoursForSkillTeacherExtraordinaire = 20;

		[TunableComment("Rate multiplier to apply to existing skill gain rate if tutor is a Skill Teacher Extraordinaire")]
		[Tunable]
		private static float kTutorRateBonusForSkillTeacherExtraordinaire = 2f;

		[Tunable]
		[TunableComment("Maximum number of skill points to award due to toddler development activities.")]
		public static int kToddlerSkillBonusCap = 4;

		[TunableComment("How much a particular Sims chess and logic skill vary off of the tunable arrays")]
		[Tunable]
		public static int kMaxVarienceInSkillLevelForChessOpponent = 2;

		[Tunable]
		[TunableComment("How much we score elders higher for tournament")]
		public static int kRankForEldersToBeScoredHigher = 3;

		[TunableComment("How much we score elders higher for tournament")]
		[Tunable]
		public static int kScoreEldersHigher = 2;

		[Tunable]
		[TunableComment("If the candidate opponent has Logic skill, his score increases by this amount. Positive int. Initial GPE default: 2f.")]
		public static int kIncreaseInAffinityForOpponentsWithLogicSkill = 2;

		[Tunable]
		[TunableComment("TutorInSkill: Rate at which to increase LTR relationship between sims when tutoring a sim in a skill in points per sim hour")]
		public static float kTutorSkillLtrIncreaseRate = 5f;

		[Tunable]
		[TunableComment("TutorInHomework: Rate at which to increase LTR relationship between sims when tutoring a sim with their homework per sim hour")]
		public static float kTutorHomeworkLtrIncreaseRate = 5f;

		[TunableComment("Range:  6 Ranks (0-5)  Description:  Dominoes Skill of opponents per rank.")]
		[Tunable]
		private static int[] kDominoesSkillForOpponentPerRank = new int[5]
		{
			1,
			3,
			4,
			5,
			6
		};

		[Tunable]
		[TunableComment("How much a particular Sims dominoes and logic skill vary off of the tunable arrays")]
		public static int kMaxVarienceInSkillLevelForDominoesOpponent = 2;

		/// <summary>
		/// Starts at 0.1 but is overwritten with the base rate when the skill reaches level 1.
		/// After that, it grows by a fixed step on each level-up.
		/// </summary>
		private float mCurHomemorkCompletionRateToAdd = 0.1f;

		/// <summary>
		/// These IsNew flags back the ILifetimeOpportunity.IsNew properties of the nested
		/// opportunity classes and are saved with the skill.
		/// </summary>
		private bool mChessMasterIsNew = true;

		private bool mTeacherExtraordinaireIsNew = true;

		private bool mSkillTeacherExtraordinaireIsNew = true;

		private bool mCelestialExplorerIsNew = true;

		private bool mMasterChemistIsNew = true;

		/// <summary>
		/// School performance points per hour. It is zero until level 1, then set to the base rate
		/// and raised at each level from kSkillLevelForSchoolTutor upward.
		/// </summary>
		private float mCurSchoolPerformanceRate;

		/// <summary>
		/// Ranges from 0 to kTournamentGamesWinsToImproveRank.Length. It is recomputed from
		/// NumberOfChessTournamentWins in UpdateChessRank.
		/// </summary>
		private int mChessRank;

		public int NumberOfChessTournamentWins;

		public int NumberOfChessTournamentLosses;

		/// <summary>
		/// Public backing field. Read it through ChessRankingNextChallenger so that a stale
		/// challenger gets replaced.
		/// </summary>
		public SimDescription mChessRankingNextChallenger;

		private SimDescription mChessHighestRankingDefeatedOpponent;

		private int mRankOfHighestRankingDefeatedOpponent;

		/// <summary>
		/// Used as a set of tutored Sims keyed by SimDescriptionId; the bool value is always true
		/// when added here.
		/// </summary>
		private Dictionary<ulong, bool> mSimsTutored;

		private float mNumHoursTutored;

		private float mNumHoursTutoredSkill;

		private List<ITelescopeDiscovery> mDiscoveredObjects;

		public List<PotionType> DiscoveredPotionTypes;

		/// <summary>
		/// Count of potions made, per potion type. A type absent from the dictionary counts as
		/// zero.
		/// </summary>
		private PairedListDictionary<PotionType, int> mPotionsMadeOfType;

		private int mNumPotionsMade;

		private int mNumPotionsDiscovered;

		/// <summary>
		/// Not persisted. CreateSkillJournalInfo rebuilds both journal lists, so members that read
		/// them rely on that method having run.
		/// </summary>
		[Persistable(false)]
		private List<ITrackedStat> mTrackedStats;

		[Persistable(false)]
		private List<ILifetimeOpportunity> mLifetimeOpportunities;

		/// <summary>
		/// Prefixes the Logic skill localization path to the key, and passes the owner's gender so
		/// gendered string variants can be chosen.
		/// </summary>
		public new string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(base.SkillOwner.IsFemale, "Gameplay/Skills/Logic:" + name, parameters);
		}

		/// <summary>
		/// Same as LocalizeString but under the potion object's localization path, used for potion
		/// names.
		/// </summary>
		public string LocalizePotionString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(base.SkillOwner.IsFemale, "Gameplay/Objects/HobbiesSkills/Potion:" + name, parameters);
		}

		/// <summary>
		/// Counts the values of the PotionType enum, which is 10 as declared at the bottom of the
		/// class.
		/// </summary>
		public static int NumberOfPotionTypes => Enum.GetValues(typeof(PotionType)).Length;

		public float CurSchoolPerformanceRate => mCurSchoolPerformanceRate;

		public float CurHomemorkCompletionRateToAdd => mCurHomemorkCompletionRateToAdd;

		public SimDescription ChessRankingNextChallenger
		{
			get
			{
				// Picks a new challenger if none is stored, or if the stored one is dead, has no
				// instantiated Sim, has a world-builder death set, or is no longer a valid
				// description.
				if (mChessRankingNextChallenger == null || mChessRankingNextChallenger.DeathStyle != SimDescription.DeathType.None || mChessRankingNextChallenger.CreatedSim == null || mChessRankingNextChallenger.CreatedSim.WorldBuilderDeath != null || !mChessRankingNextChallenger.IsValidDescription)
				{
					FindSuitableChessRankOpponent();
				}
				return mChessRankingNextChallenger;
			}
		}

		public float NumHoursTutored
		{
			get
			{
				return mNumHoursTutored;
			}
			set
			{
				// Rounds to two decimals, for example 3.14159 becomes 3.14, and then re-checks the
				// lifetime opportunities, since the Teacher Extraordinaire state depends on this
				// total.
				mNumHoursTutored = (float)Math.Round(value, 2);
				TestForNewLifetimeOpp();
			}
		}

		public bool IsTeacherExtraordinaire => mNumHoursTutored >= (float)kNumHoursForTeacherExtraordinaire;

		public float NumHoursTutoredSkill
		{
			get
			{
				return mNumHoursTutoredSkill;
			}
			set
			{
				// Same rounding and re-check as NumHoursTutored, here for the Skill Teacher
				// Extraordinaire total.
				mNumHoursTutoredSkill = (float)Math.Round(value, 2);
				TestForNewLifetimeOpp();
			}
		}

		public bool IsSkillTeacherExtraordinaire => mNumHoursTutoredSkill >= (float)kNumHoursForSkillTeacherExtraordinaire;

		/// <summary>
		/// True once the discovery list reaches the tuned count. Duplicate entries count, because
		/// AddDiscoveredObject does not check for them.
		/// </summary>
		public bool IsCelestialExplorer => mDiscoveredObjects.Count >= kNumDiscoveriesForCelestialExplorer;

		public int DiscoveredObjectCount => mDiscoveredObjects.Count;

		public int DiscoveredStarCount
		{
			get
			{
				int num = 0;
				foreach (ITelescopeDiscovery mDiscoveredObject in mDiscoveredObjects)
				{
					// Matches the type name exactly, so only entries whose DiscoveryTypeName is
					// literally "Star" are counted.
					if (mDiscoveredObject.DiscoveryTypeName == "Star")
					{
						num++;
					}
				}
				return num;
			}
		}

		public int NumPotionsMade
		{
			get
			{
				return mNumPotionsMade;
			}
			// Unlike NumPotionsDiscovered, this setter does not re-check lifetime opportunities.
			set
			{
				mNumPotionsMade = value;
			}
		}

		public int NumPotionsDiscovered
		{
			get
			{
				return mNumPotionsDiscovered;
			}
			set
			{
				// Setting this re-checks lifetime opportunities, because MasterChemist completes
				// when this count equals NumberOfPotionTypes.
				mNumPotionsDiscovered = value;
				TestForNewLifetimeOpp();
			}
		}

		public void AddDiscoveredObject(ITelescopeDiscovery disc)
		{
			// Appends without checking for duplicates, fires the celestial discovery event for the
			// owner's instantiated Sim, and then re-checks the Celestial Explorer opportunity.
			mDiscoveredObjects.Add(disc);
			EventTracker.SendEvent(EventTypeId.kCelestialDiscovery, base.SkillOwner.CreatedSim);
			TestForNewLifetimeOpp();
		}

		public string GetLocalizedTalkAboutObjectString()
		{
			// Returns the talk text of the most recently added discovery, or null when nothing has
			// been discovered.
			int num = mDiscoveredObjects.Count;
			if (num > 0)
			{
				ITelescopeDiscovery iTelescopeDiscovery = mDiscoveredObjects[num - 1];
				return iTelescopeDiscovery.TalkAboutObjectString;
			}
			return null;
		}

		public bool HasDiscoveredObjects()
		{
			if (mDiscoveredObjects.Count > 0)
			{
				return true;
			}
			return false;
		}

		public bool HasDiscoveredObjectOfType(string typeName)
		{
			foreach (ITelescopeDiscovery mDiscoveredObject in mDiscoveredObjects)
			{
				if (mDiscoveredObject.DiscoveryTypeName == typeName)
				{
					return true;
				}
			}
			return false;
		}

		public void AddStudent(Sim student)
		{
			// Adding a Sim that is already present is ignored, so the dictionary's Count is the
			// number of distinct students shown by NumSimTutored.
			if (!mSimsTutored.ContainsKey(student.SimDescription.SimDescriptionId))
			{
				mSimsTutored.Add(student.SimDescription.SimDescriptionId, value: true);
			}
		}

		public static float BaseSkillGainMod => kBaseSkillGainMod;

		public static float SkillGainModPerLevelUp => kSkillGainModPerLevelUp;

		public static int SkillLevelForSchoolTutor => kSkillLevelForSchoolTutor;

		public static float TutorRateBonusForTeacherExtraordinaire => kTutorRateBonusForTeacherExtraordinaire;

		public static float TutorRateBonusForSkillTeacherExtraordinaire => kTutorRateBonusForSkillTeacherExtraordinaire;

		public LogicSkill(SkillNames guid)
			: base(guid)
		{
		}

		private LogicSkill()
		{
		}

		public override void InitSkill()
		{
			// Applies any boost carried over from the PegBox skill before the toddler-book bonus
			// is added.
			DoSkillBoostFromPreviousSkill(SkillNames.PegBox);
			base.SkillLevel += GetSkillBoostFromToddlerBooks();
			// The cap applies to the combined boosts. For example, a PegBox boost of 2 plus 3
			// completed books gives 5, which is capped to 4.
			base.SkillLevel = Math.Min(base.SkillLevel, kToddlerSkillBonusCap);
			if (base.SkillLevel > 0)
			{
				// Sets the point total to the PointsForNextLevel entry for the level below, so the
				// points agree with the boosted level instead of starting at zero.
				SkillPoints = PointsForNextLevel[base.SkillLevel - 1];
			}
			base.InitSkill();
		}

		public int GetSkillBoostFromToddlerBooks()
		{
			return BookToddler.CountCompletedToddlerBooks(mSkillOwner, BookToddlerData.Kinds.Logic);
		}

		public override bool OnLoadFixup()
		{
			// Saves that lack these collections leave them null. They are recreated here so that
			// later Add, Contains and Count calls work.
			if (mDiscoveredObjects == null)
			{
				mDiscoveredObjects = new List<ITelescopeDiscovery>();
			}
			if (DiscoveredPotionTypes == null)
			{
				DiscoveredPotionTypes = new List<PotionType>();
			}
			if (mPotionsMadeOfType == null)
			{
				mPotionsMadeOfType = new PairedListDictionary<PotionType, int>();
			}
			return base.OnLoadFixup();
		}

		public override void OnSkillAddition(bool suppressTNS)
		{
			// The book count and the PegBox amount are used only to choose which notification to
			// show. The level itself was already set during skill initialization.
			int skillBoostFromToddlerBooks = GetSkillBoostFromToddlerBooks();
			int SKillGainSubtraction = 0;
			// SkillBoostFromPreviousSkill reports through its out argument the amount of the
			// PegBox carry-over used to choose the message below.
			SkillBoostFromPreviousSkill(SkillNames.PegBox, out SKillGainSubtraction);
			if (!suppressTNS)
			{
				if (skillBoostFromToddlerBooks > 0 && SKillGainSubtraction > 0)
				{
					string text = LocalizeString("SkillLearnedBoostFromMultipleText", base.SkillOwner, base.SkillLevel);
					ShowTNSWindow(text);
					// After one of the boost-specific notifications is shown, suppressTNS is
					// forced true so the base class does not show a second, generic one.
					suppressTNS = true;
				}
				else if (skillBoostFromToddlerBooks > 0)
				{
					string text2 = LocalizeString("SkillLearnedBoostFromToddlerBooksText", base.SkillOwner, base.SkillLevel);
					ShowTNSWindow(text2);
					suppressTNS = true;
				}
				else if (SKillGainSubtraction > 0)
				{
					string text3 = LocalizeString("SkillLearnedBoostFromPegBoxText", base.SkillOwner, base.SkillLevel);
					ShowTNSWindow(text3);
					suppressTNS = true;
				}
			}
			base.OnSkillAddition(suppressTNS);
		}

		public override void SkillLeveledUp()
		{
			base.SkillLeveledUp();
			// First-level setup: the owner's trait-based gain modifiers for Logic are applied once
			// here, and the school and homework rates get their base values.
			if (base.SkillLevel == 1)
			{
				if (base.SkillOwner.TraitManager.HasElement(TraitNames.AbsentMinded))
				{
					// An absent-minded Sim loses 1 minus the trait multiplier. For example, a
					// multiplier of 0.8 subtracts 0.2 from the Logic gain modifier.
					base.SkillOwner.SkillManager.SubtractFromSkillGainModifier(SkillNames.Logic, 1f - TraitTuning.AbsentMindedTraitSimSkillMultiplier);
				}
				if (base.SkillOwner.TraitManager.HasElement(TraitNames.Genius))
				{
					base.SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Logic, TraitTuning.GeniusTraitSimSkillMultiplier - 1f);
				}
				if (base.SkillOwner.TraitManager.HasElement(TraitNames.Perceptive))
				{
					base.SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Logic, TraitTuning.PerceptiveLogicSkillMultiplier - 1f);
				}
				mCurSchoolPerformanceRate = kBaseSchoolPerformancePointsPerHour;
				mCurHomemorkCompletionRateToAdd = kBaseHomeworkCompletePercentPerMin;
				// Picks a first chess challenger now that the Sim has the skill and mChessRank is
				// in use.
				FindSuitableChessRankOpponent();
			}
			// Runs on every level-up from the tutoring threshold upward. With the default tuning,
			// level 5 gives 10 + 5 = 15 points per hour, and level 6 gives 20.
			if (base.SkillLevel >= kSkillLevelForSchoolTutor)
			{
				mCurSchoolPerformanceRate += kSchoolPointsToAddPerLevelIncrement;
				Sim createdSim = mSkillOwner.CreatedSim;
				if (createdSim != null)
				{
					ActiveTopic.AddToSim(createdSim, "Logic Skill");
				}
			}
			// This also runs at level 1, right after the base value is set. With the defaults, the
			// rate is 0.5 + 0.5 = 1.0 at level 1, 1.5 at level 2, and so on.
			mCurHomemorkCompletionRateToAdd += kHomeworkCompletePercentToAddPerLevelIncrement;
			SkillManager skillManager = mSkillOwner.SkillManager;
			foreach (Skill item in skillManager.List)
			{
				// Each Logic level adds kSkillGainModPerLevelUp to every other skill the owner has
				// at that moment, except Charisma and Athletic. Skills learned later do not
				// receive the earlier increments.
				if (item.Guid != SkillNames.Logic && item.Guid != SkillNames.Charisma && item.Guid != SkillNames.Athletic)
				{
					skillManager.ChangeSkillGainModifier(item.Guid, kSkillGainModPerLevelUp);
				}
			}
		}

		public override Skill Clone(SimDescription owner)
		{
			LogicSkill logicSkill = base.Clone(owner) as LogicSkill;
			// Gives the copy new, empty collections, so it starts with no discoveries, students or
			// potion records.
			logicSkill.mDiscoveredObjects = new List<ITelescopeDiscovery>();
			logicSkill.mSimsTutored = new Dictionary<ulong, bool>();
			logicSkill.DiscoveredPotionTypes = new List<PotionType>();
			logicSkill.mPotionsMadeOfType = new PairedListDictionary<PotionType, int>();
			return logicSkill;
		}

		public override void OnInstantiated()
		{
			// Re-adds the Logic conversation topic when the Sim object is instantiated, matching
			// the topic added at level-up for Sims at or above the tutoring level.
			if (base.SkillLevel >= kSkillLevelForSchoolTutor)
			{
				Sim createdSim = base.SkillOwner.CreatedSim;
				if (createdSim != null)
				{
					ActiveTopic.AddToSim(createdSim, "Logic Skill");
				}
			}
		}

		public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
		{
			classSound1 = new ObjectSound(targetGuid, "rhole_sci_school_loop");
			classSound1.StartLoop();
			classSound2 = new ObjectSound(targetGuid, "rhole_sci_school_oneshot");
			classSound2.StartLoop();
		}

		/// <summary>
		/// Scores a candidate chess opponent, where a higher score is a better match. For an owner
		/// at rank 1, the target chess level is 3. A candidate from another household with chess
		/// level 5 and the Logic skill scores 1 + (MaxSkillLevel - 2) + 2. MaxSkillLevel here is
		/// this Logic skill's maximum.
		/// </summary>
		private int GetAffinity(SimDescription simDescription)
		{
			int num = 0;
			if (mSkillOwner.Household != simDescription.Household)
			{
				num++;
			}
			int num2 = kChessSkillForOpponentPerRank[mChessRank];
			SkillManager skillManager = simDescription.SkillManager;
			if (skillManager != null)
			{
				if (skillManager.HasElement(SkillNames.Chess))
				{
					int num3 = Math.Abs(num2 - skillManager.GetSkillLevel(SkillNames.Chess));
					num += MaxSkillLevel - num3;
				}
				else
				{
					// A candidate without the chess skill is scored as if its distance from the
					// target were the target level itself, which is the same as a chess level of
					// 0.
					num += MaxSkillLevel - num2;
				}
				if (skillManager.HasElement(SkillNames.Logic))
				{
					num += kIncreaseInAffinityForOpponentsWithLogicSkill;
				}
			}
			// Once the owner reaches kRankForEldersToBeScoredHigher, elders receive a fixed bonus.
			if (mChessRank >= kRankForEldersToBeScoredHigher)
			{
				num += (simDescription.Elder ? kScoreEldersHigher : 0);
			}
			return num;
		}

		public void UpdateChessRank()
		{
			int i;
			// The loop body is empty. The loop only advances i while the win count meets each
			// threshold in order, so i ends as the count of thresholds met.
			for (i = 0; i < kTournamentGamesWinsToImproveRank.Length && NumberOfChessTournamentWins >= kTournamentGamesWinsToImproveRank[i]; i++)
			{
			}
			// The notification appears only when the rank rises. The rank is then assigned even if
			// it fell, because it is always derived from the current win count.
			if (mChessRank < i)
			{
				string text = LocalizeString("ChessRankIncreased");
				ShowTNSWindow(text);
			}
			mChessRank = i;
			TestForNewLifetimeOpp();
		}

		public void UpdateChessTournamentStatistics(SimDescription simDescription)
		{
			// An opponent without a description or a skill manager is ignored entirely, and no new
			// challenger is picked.
			if (simDescription == null || simDescription.SkillManager == null)
			{
				return;
			}
			LogicSkill skill = simDescription.SkillManager.GetSkill<LogicSkill>(SkillNames.Logic);
			// The comparison uses the opponent's chess rank against the stored defeated-opponent
			// rank, and what gets stored is the opponent's chess rank. Keep both sides consistent
			// if this is changed.
			if (skill != null && skill.mChessRank >= mRankOfHighestRankingDefeatedOpponent)
			{
				mChessHighestRankingDefeatedOpponent = simDescription;
				mRankOfHighestRankingDefeatedOpponent = skill.mChessRank;
			}
			// After every recorded tournament game, a fresh challenger is chosen for the possibly
			// new rank.
			FindSuitableChessRankOpponent();
		}

		private void FindSuitableChessRankOpponent()
		{
			// Passes GetAffinity as the scoring callback, and the current challenger, to the
			// tournament helper, which chooses among all households.
			mChessRankingNextChallenger = TournamentManagement.FindSuitableOpponent(mSkillOwner, Household.sHouseholdList, mChessRankingNextChallenger, GetAffinity);
			// Only opponents outside the active household are changed. Sims in the active
			// household keep the skills they have.
			if (mChessRankingNextChallenger != null && mChessRankingNextChallenger.SkillManager != null && (mChessRankingNextChallenger.Household == null || !mChessRankingNextChallenger.Household.IsActive))
			{
				Chess chess = mChessRankingNextChallenger.SkillManager.GetSkill<Chess>(SkillNames.Chess);
				if (chess == null)
				{
					chess = mChessRankingNextChallenger.SkillManager.AddElement(SkillNames.Chess) as Chess;
				}
				// An opponent below the rank's target chess level is raised to the target plus a
				// random extra from RandomUtil.GetInt(0, variance), limited to the chess maximum.
				// At rank 2, an opponent at level 2 is lifted to at least 4.
				if (chess != null && chess.SkillLevel < kChessSkillForOpponentPerRank[mChessRank])
				{
					int val = kChessSkillForOpponentPerRank[mChessRank];
					val += RandomUtil.GetInt(0, kMaxVarienceInSkillLevelForChessOpponent);
					val = Math.Min(val, chess.MaxSkillLevel);
					chess.ForceSkillLevelUp(val);
				}
			}
		}

		/// <summary>
		/// Lists the potion types the owner can still discover. The enum values run from 1 to 10,
		/// and potion i requires Logic level i or higher. At level 3, the candidates are
		/// MoodEnhancer, StinkJuice and LiquidHorror, minus those already discovered.
		/// </summary>
		public List<PotionType> GetUndiscoveredPotions()
		{
			List<PotionType> list = new List<PotionType>();
			// The loop casts i to PotionType, so it relies on the enum values being contiguous and
			// starting at 1.
			for (int i = 1; i <= Enum.GetValues(typeof(PotionType)).Length; i++)
			{
				if (SkillLevel >= i)
				{
					PotionType potionType = (PotionType)i;
					if (!DiscoveredPotionTypes.Contains(potionType))
					{
						list.Add(potionType);
					}
				}
			}
			return list;
		}

		public PotionType GetPotionToDiscover()
		{
			List<PotionType> undiscoveredPotions = GetUndiscoveredPotions();
			return RandomUtil.GetRandomObjectFromList(undiscoveredPotions);
		}

		public void RegisterPotionMade(PotionType potionMade)
		{
			// The total and the per-type count are updated together, so the per-type values sum to
			// NumPotionsMade for potions registered here.
			mNumPotionsMade++;
			if (mPotionsMadeOfType.TryGetValue(potionMade, out var val))
			{
				mPotionsMadeOfType[potionMade] = val + 1;
			}
			else
			{
				mPotionsMadeOfType.Add(potionMade, 1);
			}
		}

		public void RegisterPotionDiscovered()
		{
			// Goes through the property setter, not the field, so the Master Chemist check runs.
			NumPotionsDiscovered++;
		}

		public int GetNumPotionsMadeOfType(PotionType pType)
		{
			if (mPotionsMadeOfType.TryGetValue(pType, out var val))
			{
				return val;
			}
			return 0;
		}

		public bool IsMasterChemist()
		{
			bool result = false;
			// Reads the journal list, so it returns a meaningful result only after
			// CreateSkillJournalInfo has filled mLifetimeOpportunities.
			foreach (ILifetimeOpportunity mLifetimeOpportunity in mLifetimeOpportunities)
			{
				if (mLifetimeOpportunity is MasterChemist && mLifetimeOpportunity.Completed)
				{
					result = true;
					break;
				}
			}
			return result;
		}

		public static ResourceKey GetResourceKeyForPotionType(PotionType pType)
		{
			// The flask model key is the fallback. Every declared PotionType has a case below, so
			// it is returned only for values outside the enum.
			ResourceKey result = UIUtils.GetModelResourceKey("potionFlask", ProductVersion.EP2);
			switch (pType)
			{
			case PotionType.MoodEnhancer:
				result = ResourceKey.CreatePNGKey("gp_object_potion_moodenhancer", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.StinkJuice:
				result = ResourceKey.CreatePNGKey("gp_object_potion_stinkjuice", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.LiquidHorror:
				result = ResourceKey.CreatePNGKey("gp_object_potion_liquidhorror", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.RadicalReparum:
				result = ResourceKey.CreatePNGKey("gp_object_potion_radicalreparium", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.BladderFlow:
				result = ResourceKey.CreatePNGKey("gp_object_potion_bladderflow", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.SleepingElixir:
				result = ResourceKey.CreatePNGKey("gp_object_potion_sleepingelixir", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.Ghost:
				result = ResourceKey.CreatePNGKey("gp_object_potion_ghostpotion", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.ImaginaryFriend:
				result = ResourceKey.CreatePNGKey("gp_object_potion_makeimaginaryfriendreal", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.NinjaVanish:
				result = ResourceKey.CreatePNGKey("gp_object_potion_ninjavanish", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			case PotionType.YoungAgain:
				result = ResourceKey.CreatePNGKey("gp_object_potion_youngagain", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP2));
				break;
			}
			return result;
		}

		public bool IsChessMaster()
		{
			// True only at the highest rank, which is reached when every threshold in
			// kTournamentGamesWinsToImproveRank is met, 20 wins with the defaults.
			return mChessRank == kTournamentGamesWinsToImproveRank.Length;
		}

		public override List<ITrackedStat> TrackedStats => mTrackedStats;

		public override List<ILifetimeOpportunity> LifetimeOpportunities => mLifetimeOpportunities;

		public override List<TabInfo> SecondaryTabs
		{
			get
			{
				List<TabInfo> list = new List<TabInfo>();
				List<RowInfo> list2 = new List<RowInfo>();
				// First tab: one row per discovery, with three columns matching the page 1 headers
				// in HeaderInfo.
				foreach (ITelescopeDiscovery mDiscoveredObject in mDiscoveredObjects)
				{
					List<ColumnInfo> list3 = new List<ColumnInfo>();
					list3.Add(new ImageAndTextColumn(mDiscoveredObject.Image, mDiscoveredObject.DiscoveryName));
					list3.Add(new TextColumn(mDiscoveredObject.DiscoveryTypeName));
					list3.Add(new TextColumn(mDiscoveredObject.CustomText));
					list2.Add(new RowInfo(null, list3));
				}
				list.Add(new TabInfo(string.Empty, LocalizeString("StarsTabName"), list2));
				if (GameUtils.IsInstalled(ProductVersion.EP2))
				{
					List<RowInfo> list4 = new List<RowInfo>();
					{
						// Second tab: only discovered types get a row. The four columns match the
						// page 2 headers: the required Logic level, which is the enum value, the
						// name with a thumbnail, the effect, and the number made.
						foreach (PotionType value in Enum.GetValues(typeof(PotionType)))
						{
							if (DiscoveredPotionTypes.Contains(value))
							{
								List<ColumnInfo> list5 = new List<ColumnInfo>();
								// The enum value doubles as the level required to discover the
								// potion, following the rule in GetUndiscoveredPotions. It is also
								// the sort key for the level and effect columns.
								int num = (int)value;
								TextColumn textColumn = new TextColumn(LocalizationHelper.Number(num));
								textColumn.SortValue = num;
								list5.Add(textColumn);
								ThumbnailKey thumbnailKey = new ThumbnailKey(GetResourceKeyForPotionType(value), ThumbnailSize.Large);
								list5.Add(new ThumbAndTextColumn(thumbnailKey, LocalizePotionString(value.ToString())));
								textColumn = new TextColumn(LocalizeString(value.ToString() + "EffectDescription"));
								textColumn.SortValue = num;
								list5.Add(textColumn);
								textColumn = new TextColumn(LocalizationHelper.Number(GetNumPotionsMadeOfType(value)));
								textColumn.SortValue = 0;
								list5.Add(textColumn);
								list4.Add(new RowInfo(null, list5));
							}
						}
						list.Add(new TabInfo(string.Empty, LocalizeString("Potions"), list4));
						return list;
					}
				}
				return list;
			}
		}

		public override List<HeaderInfo> HeaderInfo(int page)
		{
			List<HeaderInfo> list = new List<HeaderInfo>();
			// Page numbers follow the tab order built in SecondaryTabs: page 1 is the discoveries
			// tab and page 2 the potions tab.
			if (page == 1)
			{
				list.Add(new HeaderInfo("Gameplay/Skills/Logic:StarName", "Gameplay/Skills/Logic:StarTooltip"));
				list.Add(new HeaderInfo("Gameplay/Skills/Logic:TypeName", "Gameplay/Skills/Logic:TypeNameTooltip"));
				list.Add(new HeaderInfo("Gameplay/Skills/Logic:Description", "Gameplay/Skills/Logic:DescriptionTooltip"));
			}
			if (GameUtils.IsInstalled(ProductVersion.EP2) && page == 2)
			{
				list.Add(new HeaderInfo("Gameplay/Skills/Logic:LevelRequired", "Gameplay/Skills/Logic:LevelRequiredTooltip", 70));
				list.Add(new HeaderInfo("Gameplay/Skills/Logic:RecipeName", "Gameplay/Skills/Logic:RecipeNameTooltip", 200));
				list.Add(new HeaderInfo("Gameplay/Skills/Logic:PotionEffect", "Gameplay/Skills/Logic:PotionEffectTooltip", 170));
				list.Add(new HeaderInfo("Gameplay/Skills/Logic:NumPotionsMade", "Gameplay/Skills/Logic:NumPotionsMadeTooltip", 70));
			}
			return list;
		}

		public override void CreateSkillJournalInfo()
		{
			// Rebuilds both journal lists from scratch. Each entry keeps a reference to this skill
			// and reads its live fields when displayed.
			mTrackedStats = new List<ITrackedStat>();
			mTrackedStats.Add(new ChessRank(this));
			mTrackedStats.Add(new ChessHighestRankingDefeatedOpponent(this));
			mTrackedStats.Add(new ChessWinsAndLosses(this));
			mTrackedStats.Add(new NumberOfCelestialDiscoveries(this));
			mTrackedStats.Add(new NumSimTutored(this));
			mTrackedStats.Add(new NumberOfHoursTutored(this));
			mTrackedStats.Add(new NumberOfHoursTutoredSkill(this));
			mLifetimeOpportunities = new List<ILifetimeOpportunity>();
			mLifetimeOpportunities.Add(new ChessMaster(this));
			mLifetimeOpportunities.Add(new CelestialExplorer(this));
			mLifetimeOpportunities.Add(new TeacherExtraordinaire(this));
			mLifetimeOpportunities.Add(new SkillTeacherExtraordinaire(this));
			// The potion stats and Master Chemist only appear when the EP2 product is installed,
			// and the dominoes record only with EP3, matching the EP2 check in SecondaryTabs.
			if (GameUtils.IsInstalled(ProductVersion.EP2))
			{
				mTrackedStats.Add(new NumberOfPotionsMade(this));
				mTrackedStats.Add(new NumberOfPotionsDiscovered(this));
				mLifetimeOpportunities.Add(new MasterChemist(this));
			}
			if (GameUtils.IsInstalled(ProductVersion.EP3))
			{
				mTrackedStats.Add(new DominoesWinsAndLosses(this));
			}
		}

		public override uint GetSkillHash()
		{
			return 2929104880u;
		}

		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			// Each value is written under its own hash key, and ImportContent reads the same keys
			// back. A key that is added here needs a matching read with a default there.
			base.ExportContent(writer);
			writer.WriteFloat(4122347483u, mCurSchoolPerformanceRate);
			writer.WriteFloat(1688837711u, mCurHomemorkCompletionRateToAdd);
			writer.WriteInt32(546267249u, mChessRank);
			writer.WriteInt32(4072456691u, NumberOfChessTournamentWins);
			writer.WriteInt32(4029632375u, NumberOfChessTournamentLosses);
			writer.WriteInt32(2527333715u, mRankOfHighestRankingDefeatedOpponent);
			writer.WriteBool(3434184049u, mChessMasterIsNew);
			writer.WriteBool(1556885650u, mCelestialExplorerIsNew);
			writer.WriteBool(797345192u, mTeacherExtraordinaireIsNew);
			writer.WriteBool(1674204805u, mSkillTeacherExtraordinaireIsNew);
			// Collections go into child streams rather than flat values. Their helpers skip a null
			// collection and drop a child whose export fails.
			ExportSimsTutored(writer);
			writer.WriteFloat(479457163u, mNumHoursTutored);
			writer.WriteFloat(3481115374u, mNumHoursTutoredSkill);
			ExportDiscoveredObjects(writer);
			writer.WriteBool(480522920u, mMasterChemistIsNew);
			writer.WriteInt32(1134858714u, mNumPotionsMade);
			writer.WriteInt32(1931162845u, mNumPotionsDiscovered);
			ExportDiscoveredPotions(writer);
			ExportPotionsMadeOfType(writer);
			return true;
		}

		public override bool ImportContent(IPropertyStreamReader reader)
		{
			base.ImportContent(reader);
			// Each read supplies a default for data that lacks the key. The bool flags default to
			// true, except mMasterChemistIsNew.
			reader.ReadFloat(4122347483u, out mCurSchoolPerformanceRate, 0f);
			reader.ReadFloat(1688837711u, out mCurHomemorkCompletionRateToAdd, 0f);
			reader.ReadInt32(546267249u, out mChessRank, 0);
			reader.ReadInt32(4072456691u, out NumberOfChessTournamentWins, 0);
			reader.ReadInt32(4029632375u, out NumberOfChessTournamentLosses, 0);
			reader.ReadInt32(2527333715u, out mRankOfHighestRankingDefeatedOpponent, 0);
			reader.ReadBool(3434184049u, out mChessMasterIsNew, defaultValue: true);
			reader.ReadBool(1556885650u, out mCelestialExplorerIsNew, defaultValue: true);
			reader.ReadBool(797345192u, out mTeacherExtraordinaireIsNew, defaultValue: true);
			reader.ReadBool(1674204805u, out mSkillTeacherExtraordinaireIsNew, defaultValue: true);
			ImportSimsTutored(reader);
			reader.ReadFloat(479457163u, out mNumHoursTutored, 0f);
			reader.ReadFloat(3481115374u, out mNumHoursTutoredSkill, 0f);
			ImportDiscoveredObjects(reader);
			reader.ReadBool(480522920u, out mMasterChemistIsNew, defaultValue: false);
			reader.ReadInt32(1134858714u, out mNumPotionsMade, 0);
			reader.ReadInt32(1931162845u, out mNumPotionsDiscovered, 0);
			ImportDiscoveredPotions(reader);
			ImportPotionsMadeOfType(reader);
			return true;
		}

		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			// Takes over every saved field from the travelling copy. The collections are assigned
			// by reference, so both skill objects then refer to the same list and dictionary
			// instances.
			LogicSkill logicSkill = skill as LogicSkill;
			mCurSchoolPerformanceRate = logicSkill.mCurSchoolPerformanceRate;
			mCurHomemorkCompletionRateToAdd = logicSkill.mCurHomemorkCompletionRateToAdd;
			mChessRank = logicSkill.mChessRank;
			NumberOfChessTournamentWins = logicSkill.NumberOfChessTournamentWins;
			NumberOfChessTournamentLosses = logicSkill.NumberOfChessTournamentLosses;
			mRankOfHighestRankingDefeatedOpponent = logicSkill.mRankOfHighestRankingDefeatedOpponent;
			mChessMasterIsNew = logicSkill.mChessMasterIsNew;
			mCelestialExplorerIsNew = logicSkill.mCelestialExplorerIsNew;
			mTeacherExtraordinaireIsNew = logicSkill.mTeacherExtraordinaireIsNew;
			mSkillTeacherExtraordinaireIsNew = logicSkill.mSkillTeacherExtraordinaireIsNew;
			mSimsTutored = logicSkill.mSimsTutored;
			mNumHoursTutored = logicSkill.mNumHoursTutored;
			mNumHoursTutoredSkill = logicSkill.mNumHoursTutoredSkill;
			mDiscoveredObjects = logicSkill.mDiscoveredObjects;
			DiscoveredPotionTypes = logicSkill.DiscoveredPotionTypes;
			mPotionsMadeOfType = logicSkill.mPotionsMadeOfType;
			mMasterChemistIsNew = logicSkill.mMasterChemistIsNew;
			mNumPotionsMade = logicSkill.mNumPotionsMade;
			mNumPotionsDiscovered = logicSkill.mNumPotionsDiscovered;
		}

		/// <summary>
		/// Writes the discovery list into a child stream under its key. The child is committed only
		/// if the list export succeeds, and cancelled otherwise, so no partial child is left
		/// behind.
		/// </summary>
		private bool ExportDiscoveredObjects(IPropertyStreamWriter writer)
		{
			if (mDiscoveredObjects == null)
			{
				return true;
			}
			IPropertyStreamWriter propertyStreamWriter = new LogicPropertyStreamWriter();
			writer.AdoptChild(2825885857u, propertyStreamWriter);
			bool flag = (propertyStreamWriter as LogicPropertyStreamWriter).Export(mDiscoveredObjects);
			if (flag)
			{
				writer.CommitChild();
			}
			else
			{
				writer.CancelChild(2825885857u);
			}
			return flag;
		}

		private bool ImportDiscoveredObjects(IPropertyStreamReader reader)
		{
			IPropertyStreamReader propertyStreamReader = new LogicPropertyStreamReader();
			reader.AdoptChild(2825885857u, propertyStreamReader);
			// Replaces mDiscoveredObjects with whatever the child reader produces. OnLoadFixup
			// recreates the list if it ends up null.
			return (propertyStreamReader as LogicPropertyStreamReader).Import(out mDiscoveredObjects);
		}

		/// <summary>
		/// Same commit-or-cancel pattern as ExportDiscoveredObjects, applied to the tutored-Sims
		/// dictionary.
		/// </summary>
		private bool ExportSimsTutored(IPropertyStreamWriter writer)
		{
			if (mSimsTutored == null)
			{
				return true;
			}
			IPropertyStreamWriter propertyStreamWriter = new LogicPropertyStreamWriter();
			writer.AdoptChild(3848006604u, propertyStreamWriter);
			bool flag = (propertyStreamWriter as LogicPropertyStreamWriter).Export(mSimsTutored);
			if (flag)
			{
				writer.CommitChild();
			}
			else
			{
				writer.CancelChild(3848006604u);
			}
			return flag;
		}

		private bool ImportSimsTutored(IPropertyStreamReader reader)
		{
			IPropertyStreamReader propertyStreamReader = new LogicPropertyStreamReader();
			reader.AdoptChild(3848006604u, propertyStreamReader);
			// Replaces mSimsTutored with whatever the child reader produces. Unlike the other
			// collections, OnLoadFixup does not recreate this one.
			return (propertyStreamReader as LogicPropertyStreamReader).Import(out mSimsTutored);
		}

		/// <summary>
		/// Same commit-or-cancel pattern, for the list of discovered potion types.
		/// </summary>
		private bool ExportDiscoveredPotions(IPropertyStreamWriter writer)
		{
			if (DiscoveredPotionTypes == null)
			{
				return true;
			}
			IPropertyStreamWriter propertyStreamWriter = new LogicPropertyStreamWriter();
			writer.AdoptChild(1293554908u, propertyStreamWriter);
			bool flag = (propertyStreamWriter as LogicPropertyStreamWriter).Export(DiscoveredPotionTypes);
			if (flag)
			{
				writer.CommitChild();
			}
			else
			{
				writer.CancelChild(1293554908u);
			}
			return flag;
		}

		private bool ImportDiscoveredPotions(IPropertyStreamReader reader)
		{
			IPropertyStreamReader propertyStreamReader = new LogicPropertyStreamReader();
			reader.AdoptChild(1293554908u, propertyStreamReader);
			return (propertyStreamReader as LogicPropertyStreamReader).Import(out DiscoveredPotionTypes);
		}

		/// <summary>
		/// Same commit-or-cancel pattern, for the per-type potion counts.
		/// </summary>
		private bool ExportPotionsMadeOfType(IPropertyStreamWriter writer)
		{
			if (mPotionsMadeOfType == null)
			{
				return true;
			}
			IPropertyStreamWriter propertyStreamWriter = new LogicPropertyStreamWriter();
			writer.AdoptChild(324739491u, propertyStreamWriter);
			bool flag = (propertyStreamWriter as LogicPropertyStreamWriter).Export(mPotionsMadeOfType);
			if (flag)
			{
				writer.CommitChild();
			}
			else
			{
				writer.CancelChild(324739491u);
			}
			return flag;
		}

		private bool ImportPotionsMadeOfType(IPropertyStreamReader reader)
		{
			IPropertyStreamReader propertyStreamReader = new LogicPropertyStreamReader();
			reader.AdoptChild(324739491u, propertyStreamReader);
			return (propertyStreamReader as LogicPropertyStreamReader).Import(out mPotionsMadeOfType);
		}

		private class ChessRank : ITrackedStat
		{
			private LogicSkill mSkill;

			public ChessRank(LogicSkill skill)
			{
				mSkill = skill;
			}

			/// <summary>
			/// Builds the rank name from a key with the rank number appended, such as ChessRank3,
			/// and then places that name inside the ChessRank template.
			/// </summary>
			public string Description => mSkill.LocalizeString("ChessRank", mSkill.LocalizeString("ChessRank" + mSkill.mChessRank));
		}

		private class ChessWinsAndLosses : ITrackedStat
		{
			private LogicSkill mLogicSkill;

			private Chess mChessSkill;

			public ChessWinsAndLosses(LogicSkill skill)
			{
				mLogicSkill = skill;
			}

			public string Description
			{
				get
				{
					// Looks up the owner's chess skill lazily and caches it after the first
					// successful lookup. Until the owner has the skill, it shows 0 wins and 0
					// losses.
					if (mChessSkill == null && mLogicSkill.mSkillOwner != null && mLogicSkill.mSkillOwner.SkillManager != null)
					{
						mChessSkill = mLogicSkill.mSkillOwner.SkillManager.GetSkill<Chess>(SkillNames.Chess);
					}
					if (mChessSkill == null)
					{
						return mLogicSkill.LocalizeString("WinsAndLosses", 0, 0);
					}
					return mLogicSkill.LocalizeString("WinsAndLosses", mChessSkill.NumberOfWins, mChessSkill.NumberOfLosses);
				}
			}
		}

		private class ChessHighestRankingDefeatedOpponent : ITrackedStat
		{
			private LogicSkill mSkill;

			public ChessHighestRankingDefeatedOpponent(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Description
			{
				get
				{
					// Shows the localized None text until a defeated opponent has been recorded by
					// UpdateChessTournamentStatistics.
					if (mSkill.mChessHighestRankingDefeatedOpponent == null)
					{
						return mSkill.LocalizeString("HighestRankingDefeated", mSkill.LocalizeString("None"));
					}
					return mSkill.LocalizeString("HighestRankingDefeated", mSkill.LocalizeString("DefeatedSimName", mSkill.mChessHighestRankingDefeatedOpponent));
				}
			}
		}

		private class NumberOfCelestialDiscoveries : ITrackedStat
		{
			private LogicSkill mSkill;

			public NumberOfCelestialDiscoveries(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Description => mSkill.LocalizeString("NumberOfCelestialDiscoveries", mSkill.mDiscoveredObjects.Count);
		}

		private class NumSimTutored : ITrackedStat
		{
			private LogicSkill mSkill;

			public NumSimTutored(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Description => mSkill.LocalizeString("NumSimTutored", mSkill.mSimsTutored.Count);
		}

		private class NumberOfHoursTutored : ITrackedStat
		{
			private LogicSkill mSkill;

			public NumberOfHoursTutored(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Description => mSkill.LocalizeString("NumberOfHoursTutored", mSkill.NumHoursTutored);
		}

		private class NumberOfHoursTutoredSkill : ITrackedStat
		{
			private LogicSkill mSkill;

			public NumberOfHoursTutoredSkill(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Description => mSkill.LocalizeString("NumberOfHoursTutoredSkill", mSkill.NumHoursTutoredSkill);
		}

		private class NumberOfPotionsMade : ITrackedStat
		{
			private LogicSkill mSkill;

			public NumberOfPotionsMade(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Description => mSkill.LocalizeString("NumberOfPotionsMade", mSkill.NumPotionsMade);
		}

		private class NumberOfPotionsDiscovered : ITrackedStat
		{
			private LogicSkill mSkill;

			public NumberOfPotionsDiscovered(LogicSkill skill)
			{
				mSkill = skill;
			}

			/// <summary>
			/// Shows discovered potions as a rounded percentage of all types. For example, 7 of 10
			/// gives 70.
			/// </summary>
			public string Description => mSkill.LocalizeString("NumberOfPotionsDiscovered", Convert.ToInt32(mSkill.NumPotionsDiscovered * 100d / (double)NumberOfPotionTypes));
		}

		private class DominoesWinsAndLosses : ITrackedStat
		{
			private LogicSkill mLogicSkill;

			private Dominoes mDominoesSkill;

			public DominoesWinsAndLosses(LogicSkill skill)
			{
				mLogicSkill = skill;
			}

			public string Description
			{
				get
				{
					// Same lazy lookup and caching as ChessWinsAndLosses, here for the dominoes
					// skill, with 0 and 0 shown while it is absent.
					if (mDominoesSkill == null && mLogicSkill.mSkillOwner != null && mLogicSkill.mSkillOwner.SkillManager != null)
					{
						mDominoesSkill = mLogicSkill.mSkillOwner.SkillManager.GetSkill<Dominoes>(SkillNames.Dominoes);
					}
					if (mDominoesSkill == null)
					{
						return mLogicSkill.LocalizeString("WinsAndLossesDominoes", 0, 0);
					}
					return mLogicSkill.LocalizeString("WinsAndLossesDominoes", mDominoesSkill.NumberOfWins, mDominoesSkill.NumberOfLosses);
				}
			}
		}

		private class ChessMaster : ILifetimeOpportunity
		{
			private LogicSkill mSkill;

			public ChessMaster(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Title => mSkill.LocalizeString("ChessMasterTitle");

			public string RewardDescription => mSkill.LocalizeString("ChessMasterDescription");

			public string AchievedDescription => mSkill.LocalizeString("ChessMasterAchieved", mSkill.mSkillOwner);

			/// <summary>
			/// Completion comes from the current chess rank, while IsNew is a separate saved flag
			/// that the journal can set.
			/// </summary>
			public bool Completed => mSkill.IsChessMaster();

			public bool IsNew
			{
				get
				{
					return mSkill.mChessMasterIsNew;
				}
				set
				{
					mSkill.mChessMasterIsNew = value;
				}
			}
		}

		private class CelestialExplorer : ILifetimeOpportunity
		{
			private LogicSkill mSkill;

			public CelestialExplorer(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Title => mSkill.LocalizeString("CelestialExplorerTitle");

			public string RewardDescription => mSkill.LocalizeString("CelestialExplorerDescription", kNumDiscoveriesForCelestialExplorer);

			public string AchievedDescription => mSkill.LocalizeString("CelestialExplorerAchieved", mSkill.mSkillOwner);

			/// <summary>
			/// Completes when the discovery count reaches kNumDiscoveriesForCelestialExplorer.
			/// </summary>
			public bool Completed => mSkill.IsCelestialExplorer;

			public bool IsNew
			{
				get
				{
					return mSkill.mCelestialExplorerIsNew;
				}
				set
				{
					mSkill.mCelestialExplorerIsNew = value;
				}
			}
		}

		private class TeacherExtraordinaire : ILifetimeOpportunity
		{
			private LogicSkill mSkill;

			public TeacherExtraordinaire(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Title => mSkill.LocalizeString("TeacherExtraordinaireTitle");

			public string RewardDescription => mSkill.LocalizeString("TeacherExtraordinaireDescription", kNumHoursForTeacherExtraordinaire);

			public string AchievedDescription => mSkill.LocalizeString("TeacherExtraordinaireAchieved", mSkill.mSkillOwner);

			public bool Completed => mSkill.IsTeacherExtraordinaire;

			public bool IsNew
			{
				get
				{
					return mSkill.mTeacherExtraordinaireIsNew;
				}
				set
				{
					mSkill.mTeacherExtraordinaireIsNew = value;
				}
			}
		}

		private class SkillTeacherExtraordinaire : ILifetimeOpportunity
		{
			private LogicSkill mSkill;

			public SkillTeacherExtraordinaire(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Title => mSkill.LocalizeString("SkillTeacherExtraordinaireTitle");

			public string RewardDescription => mSkill.LocalizeString("SkillTeacherExtraordinaireDescription", kNumHoursForSkillTeacherExtraordinaire);

			public string AchievedDescription => mSkill.LocalizeString("SkillTeacherExtraordinaireAchieved", mSkill.mSkillOwner);

			public bool Completed => mSkill.IsSkillTeacherExtraordinaire;

			public bool IsNew
			{
				get
				{
					return mSkill.mSkillTeacherExtraordinaireIsNew;
				}
				set
				{
					mSkill.mSkillTeacherExtraordinaireIsNew = value;
				}
			}
		}

		private class MasterChemist : ILifetimeOpportunity
		{
			private LogicSkill mSkill;

			public MasterChemist(LogicSkill skill)
			{
				mSkill = skill;
			}

			public string Title => mSkill.LocalizeString("MasterChemistTitle");

			public string RewardDescription => mSkill.LocalizeString("MasterChemistDescription", NumberOfPotionTypes);

			public string AchievedDescription => mSkill.LocalizeString("MasterChemistAchieved", mSkill.mSkillOwner);

			/// <summary>
			/// Compares the discovery counter, not the DiscoveredPotionTypes list, with the number
			/// of enum values, so it completes when NumPotionsDiscovered reaches exactly 10.
			/// </summary>
			public bool Completed => mSkill.mNumPotionsDiscovered == NumberOfPotionTypes;

			public bool IsNew
			{
				get
				{
					return mSkill.mMasterChemistIsNew;
				}
				set
				{
					mSkill.mMasterChemistIsNew = value;
				}
			}
		}

		/// <summary>
		/// The values start at 1 and are contiguous. GetUndiscoveredPotions and the potion tab both
		/// use each value as the Logic level required to discover that potion.
		/// </summary>
		public enum PotionType
		{
			MoodEnhancer = 1,
			StinkJuice,
			LiquidHorror,
			RadicalReparum,
			BladderFlow,
			SleepingElixir,
			Ghost,
			ImaginaryFriend,
			NinjaVanish,
			YoungAgain
		}
	}
}
