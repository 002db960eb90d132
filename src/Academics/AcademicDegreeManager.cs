/*
 * Tracks one Sim's university record: a map of started degrees from degree id to AcademicDegree,
 * held in the inherited mValues, plus enrollment choice, financial aid, probation, SUAT subscores
 * and first-class flags. A static table of degree definitions, loaded once by
 * CreateAcademicDegreeTable into the shared sDictionary, supplies required credits, associated
 * occupations and skills for every lookup. Term results flow in through
 * CommitAcademicProgressToDegree, which updates the degree, then re-applies bonus credits, records
 * the last studied degree and renews or revokes aid. SUAT subscores set per-degree bonus credits.
 * ExportContent and ImportContent persist the state, and MergeTravelData and the MiniDegree
 * methods copy it between managers.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Visa;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Academics
{
	public class AcademicDegreeManager : GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>, IExportableContent
	{
		/// <summary>
		/// Pairs a degree id with its selection weight so RandomUtil can make a weighted pick in
		/// ChooseWeightRandomSuitableDegree.
		/// </summary>
		private class CandidateDegree : IWeightable
		{
			public readonly AcademicDegreeNames mDegreeName;
			public readonly float mWeight;
			public CandidateDegree(AcademicDegreeNames degreeName, float weight)
			{
				mDegreeName = degreeName;
				mWeight = weight;
			}
			public float Weight
			{
				get
				{
					return mWeight;
				}
			}
		}
		private const string kAcademicDegreeSpreadsheet = "AcademicDegrees";
		private const string kAcademicDegreeTabName = "Degrees";
		private const string kAcademicDegreeEnumColumnName = "AcademicDegreeEnum";
		private const string kAcademicDegreeNameColumnName = "AcademicDegreeName";
		private const string kAcademicDegreeDescColumnName = "AcademicDegreeDesc";
		private const string kAcademicDegreeIconColumnName = "AcademicDegreeIcon";
		private const string kResponsibilitiesColumnName = "ResponsibilityTooltipKey";
		private const string kAcademicDegreeRequiredCreditHoursColumnName = "AcademicDegreeRequiredCreditHours";
		private const string kAcademicDegreeCostPerCreditColumnName = "AcademicDegreeCostPerCredit";
		private const string kAcademicDefaultCourseID = "AcademicDefaultCourseID";
		private const string kAcademicDefaultLectureID = "AcademicDefaultLectureID";
		private const string kAcademicDefaultLabID = "AcademicDefaultLabID";
		private const string kAssociatedOccupationNameEnumColumnName = "AssociatedOccupationNameEnum";
		private const string kGrantedOccupationNameEnumColumnName = "GrantedOccupationNameEnum";
		private const string kSkillsThatGrantXPColumnName = "SkillsThatGrantXP";
		private const string kBeneficialTraitsColumnName = "BeneficialTraits";
		private const string kDetrimentalTraitsColumnName = "DetrimentalTraits";
		private const string kSuggestedTraitsColumnName = "SuggestedTraits";
		[Tunable]
		[TunableComment("The max household funds for which a university needs based grant will be awarded")]
		private static int kNeedBasedGrantMaxFundsToQualify = 2000;
		[Tunable]
		[TunableComment("Per Sim honors scholarship stipend amount")]
		private static int kHonorsScholarshipAmount = 1000;
		[Tunable]
		[TunableComment("Per Sim full scholarship stipend amount")]
		private static int kFullScholarshipAmount = 500;
		[Tunable]
		[TunableComment("Per Sim partial scholarship stipend amount")]
		private static int kPartialScholarshipAmount = 150;
		[Tunable]
		[TunableComment("Per Sim need based grant stipend amount")]
		private static int kNeedBasedGrantAmount = 500;
		[Tunable]
		[TunableComment("Per Sim honors scholarship percentage(0 to 100) of credits awarded")]
		private static float kHonorsScholarshipAwardedCretitsPercent = 10f;
		[Tunable]
		[TunableComment("Per Sim full scholarship percentage(0 to 100) of credits awarded")]
		private static float kFullScholarshipAwardedCretitsPercent = 0f;
		[Tunable]
		[TunableComment("Per Sim partial scholarship percentage(0 to 100) of credits awarded")]
		private static float kPartialScholarshipAwardedCretitsPercent = 0f;
		[Tunable]
		[TunableComment("Per Sim need based grant percentage(0 to 100) of credits awarded")]
		private static float kNeedBasedGrantAwardedCretitsPercent = 0f;
		[TunableComment("Range 0-1: Bonus credit awarded to other degrees, if at least one degree is completed")]
		[Tunable]
		public static float kCompletedDegreeBonusCredit = 0.33f;
		[TunableComment("SUAT Score at which Partial scholarship is granted")]
		[Tunable]
		private static uint kPartialScholarshipThreshold = 1920u;
		[TunableComment("SUAT Score at which Full scholarship is granted")]
		[Tunable]
		private static uint kFullScholarshipThreshold = 2260u;
		[TunableComment("Low Threshold Bonus credit award based on SUAT subscore.")]
		[Tunable]
		public static int[] kBonusLowCredit = new int[]
		{
			1,
			2,
			1,
			2,
			1,
			2
		};
		[TunableComment("High Threshold Bonus credit award based on SUAT subscore.")]
		[Tunable]
		public static int[] kBonusHighCredit = new int[]
		{
			2,
			4,
			2,
			4,
			2,
			4
		};
		[TunableComment("Range 0-1: Ratio of credits to required credits at which no more bonus will be awarded")]
		[Tunable]
		public static float kBonusCreditCuttoff = 0.9f;
		[TunableComment("SUAT score threshold that gives you a low credit award. In this order - Business,Technology,Science,FineArts,Communications,PhysEd")]
		[Tunable]
		private static uint[] kLowThresholdCreditAward = new uint[]
		{
			100u,
			120u,
			110u,
			120u,
			200u,
			100u
		};
		[Tunable]
		[TunableComment("SUAT score threshold that gives you a high credit award. In this order - Business,Technology,Science,FineArts,Communications,PhysEd")]
		private static uint[] kHighThresholdCreditAward = new uint[]
		{
			150u,
			220u,
			210u,
			220u,
			200u,
			250u
		};
		[Tunable]
		[TunableComment("AcademicDegree Random Selection base weight for each degree candidate")]
		private static float kWeightBase = 1f;
		[TunableComment("AcademicDegree Random Selection weight if the candidate degree is the last studied degree")]
		[Tunable]
		private static float kWeightLastStudiedDegree = 1f;
		[TunableComment("AcademicDegree Random Selection weight if the candidate degree is a degree that was started but not finished")]
		[Tunable]
		private static float kWeightUnfinishedDegree = 1f;
		[Tunable]
		[TunableComment("AcademicDegree Random Selection weight for each course completed towards the unfinished candidate degree")]
		private static float kWeightUnfinishedDegreePerCourse = 1f;
		[Tunable]
		[TunableComment("AcademicDegree Random Selection weight for being currently employed in an associated occupation")]
		private static float kWeightCurrentOccupation = 1f;
		[Tunable]
		[TunableComment("AcademicDegree Random Selection weight for each career level when currently employed in an associated occupation")]
		private static float kWeightCurrentOccupationPerLevel = 1f;
		[TunableComment("AcademicDegree Random Selection weight when retired from an associated occupation")]
		[Tunable]
		private static float kWeightRetiredOccupation = 1f;
		[TunableComment("AcademicDegree Random Selection weight for each career level when retired from an associated occupation")]
		[Tunable]
		private static float kWeightRetiredOccupationPerLevel = 1f;
		[TunableComment("AcademicDegree Random Selection weight for each associated skill that the Sim has")]
		[Tunable]
		private static float kWeightSkill = 1f;
		[TunableComment("AcademicDegree Random Selection weight per skill level for each associated skill that the Sim has")]
		[Tunable]
		private static float kWeightSkillPerLevel = 1f;
		/// <summary>
		/// Degree and course load the Sim last enrolled with; both are copied by MergeTravelData
		/// and saved by ExportContent.
		/// </summary>
		private EnrollmentData mEnrollmentData = default(EnrollmentData);
		/// <summary>
		/// Current aid. AwardScholarship sets it, RenewSholarship revokes it, and
		/// GetScholarshipAmount and DropOut map it to a stipend.
		/// </summary>
		private FinancialAidtype mFinacialAidType;
		private AcademicDegreeNames mLastStudiedDegree;
		/// <summary>
		/// -1 until a caller or an import stores a value.
		/// </summary>
		private int mLastTimeAtUniversity = -1;
		/// <summary>
		/// Six slots indexed by degree id minus one, in the order given by the threshold tunables.
		/// A slot stays null until SetSUATAndAwardCredits first records a subscore for that degree.
		/// </summary>
		private SUATData[] mSUATScores = new SUATData[6];
		/// <summary>
		/// Stream keys for ExportContent and ImportContent, which write the same numeric values
		/// inline. Degree child records use kHashNumDegrees plus a running index, so keys from that
		/// base upward are taken.
		/// </summary>
		private const uint kHashNumDegrees = 240417020u;
		private const uint kHashDegree = 240417049u;
		private const uint kHashDegreeCredits = 240417058u;
		private const uint kHashEnrollmentDegreeName = 241102499u;
		private const uint kHashEnrollmentTermLength = 241102507u;
		private const uint kHashEnrollmentCourseLoad = 241102516u;
		private const uint kHashLastDegreeStudied = 241102501u;
		private const uint kHashFinacialAidType = 241102519u;
		private const uint kHashDaysSinceLastAtUniversity = 4036714453u;
		private const uint kHashOnProbation = 1610159046u;
		private const uint kHashSUATScores = 987928279u;
		protected bool mHasTriggeredFirstClassBuff;
		private const uint kHasTriggeredFirstClassBuff = 286762182u;
		protected bool mHasTriggeredFirstLectureBuff;
		private const uint kHasTriggeredFirstLectureBuff = 623846560u;
		protected bool mHasBeenWarnedOfFailure;
		protected bool mDroppingOut;
		/// <summary>
		/// Set when a scholarship holder first scores below C; a second such term while it is set
		/// revokes the aid.
		/// </summary>
		private bool onProbation;
		public uint EnrollmentCouseLoad
		{
			get
			{
				return mEnrollmentData.CourseLoad;
			}
		}
		public AcademicDegreeNames EnrollmentAcademicDegreeName
		{
			get
			{
				return mEnrollmentData.AcademicDegreeName;
			}
		}
		public AcademicDegreeNames LastStudiedDegree
		{
			get
			{
				return mLastStudiedDegree;
			}
		}
		public int LastTimeAtUniversity
		{
			get
			{
				return mLastTimeAtUniversity;
			}
			set
			{
				mLastTimeAtUniversity = value;
			}
		}
		public bool HasTriggeredFirstClassBuff
		{
			get
			{
				return mHasTriggeredFirstClassBuff;
			}
			set
			{
				mHasTriggeredFirstClassBuff = value;
			}
		}
		public bool HasTriggeredFirstLectureBuff
		{
			get
			{
				return mHasTriggeredFirstLectureBuff;
			}
			set
			{
				mHasTriggeredFirstLectureBuff = value;
			}
		}
		public bool HasBeenWarnedOfFailure
		{
			get
			{
				return mHasBeenWarnedOfFailure;
			}
			set
			{
				mHasBeenWarnedOfFailure = value;
			}
		}
		public bool IsDroppingOut
		{
			get
			{
				return mDroppingOut;
			}
			set
			{
				mDroppingOut = value;
			}
		}
		/// <summary>
		/// Fills the shared static degree table from the Degrees tab of the AcademicDegrees XML
		/// data; it must run before any lookup, AddNewDegree or weighted choice, which all read
		/// sDictionary. A row is skipped when its degree enum, any of the three job ids or the
		/// granted occupation fails to parse. Associated occupations that don't parse or are
		/// Undefined are dropped without dropping the row.
		/// </summary>
		public static void CreateAcademicDegreeTable()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("AcademicDegrees");
			if (xmlDbData != null && xmlDbData.Tables != null)
			{
				XmlDbTable xmlDbTable;
				if (xmlDbData.Tables.TryGetValue("Degrees", out xmlDbTable))
				{
					foreach (XmlDbRow current in xmlDbTable.Rows)
					{
						AcademicDegreeNames academicDegreeName;
						if (current.TryGetEnum<AcademicDegreeNames>("AcademicDegreeEnum", out academicDegreeName, AcademicDegreeNames.Undefined))
						{
							string name = current.GetString("AcademicDegreeName");
							string description = current.GetString("AcademicDegreeDesc");
							string icon = current.GetString("AcademicDegreeIcon");
							int requiredCredits = current.GetInt("AcademicDegreeRequiredCreditHours");
							float costPerCredit = current.GetFloat("AcademicDegreeCostPerCredit");
							string responsibilities = current.GetString("ResponsibilityTooltipKey");
							JobId courseId;
							JobId lectureId;
							JobId labId;
							// Course id falls back to the generic rabbit-hole course, while
							// lecture and lab fall back to Invalid.
							if (current.TryGetEnum<JobId>("AcademicDefaultCourseID", out courseId, JobId.AcademicsGenericRabbitHoleCourse) && current.TryGetEnum<JobId>("AcademicDefaultLectureID", out lectureId, JobId.Invalid) && current.TryGetEnum<JobId>("AcademicDefaultLabID", out labId, JobId.Invalid))
							{
								List<OccupationNames> list = new List<OccupationNames>();
								List<string> stringList = current.GetStringList("AssociatedOccupationNameEnum", ',', true);
								for (int i = 0; i < stringList.Count; i++)
								{
									OccupationNames item;
									if (ParserFunctions.TryParseEnum<OccupationNames>(stringList[i], out item, OccupationNames.Undefined))
									{
										if (item != OccupationNames.Undefined)
										{
											list.Add(item);
										}
									}
								}
								OccupationNames grantedOccupation;
								if (current.TryGetEnum<OccupationNames>("GrantedOccupationNameEnum", out grantedOccupation, OccupationNames.Undefined))
								{
									List<TraitNames> beneficialTraits;
									ParserFunctions.TryParseCommaSeparatedList<TraitNames>(current["BeneficialTraits"], out beneficialTraits, TraitNames.Unknown);
									List<TraitNames> detrimentalTraits;
									ParserFunctions.TryParseCommaSeparatedList<TraitNames>(current["DetrimentalTraits"], out detrimentalTraits, TraitNames.Unknown);
									List<TraitNames> suggestedTraits;
									ParserFunctions.TryParseCommaSeparatedList<TraitNames>(current["SuggestedTraits"], out suggestedTraits, TraitNames.Unknown);
									AcademicDegreeStaticData academicDegreeStaticData = new AcademicDegreeStaticData(academicDegreeName, name, description, responsibilities, icon, requiredCredits, costPerCredit, courseId, lectureId, labId, list, grantedOccupation, beneficialTraits, detrimentalTraits, suggestedTraits);
									// Skill list format is "Skill,amount;Skill,amount". A pair
									// without exactly two parts, with an unknown skill or with an
									// amount that fails to parse is ignored.
									string skillsText = current.GetString("SkillsThatGrantXP");
									if (!string.IsNullOrEmpty(skillsText))
									{
										string[] skillEntries = skillsText.Split(new char[]
										{
											';'
										});
										string[] entries = skillEntries;
										for (int j = 0; j < entries.Length; j++)
										{
											string text = entries[j];
											string[] skillPair = text.Split(new char[]
											{
												','
											});
											if (skillPair.Length == 2)
											{
												SkillNames skillNames;
												if (ParserFunctions.TryParseEnum<SkillNames>(skillPair[0], out skillNames, SkillNames.None))
												{
													// The odd default works as a sentinel: ParseFloat
													// returns it on failure, and the next test rejects
													// that value.
													float num = ParserFunctions.ParseFloat(skillPair[1], -1.234123E+06f);
													if (num != -1.234123E+06f && skillNames != SkillNames.None)
													{
														academicDegreeStaticData.AddSkill(skillNames, num);
													}
												}
											}
										}
									}
									GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.Add((ulong)academicDegreeName, academicDegreeStaticData);
								}
							}
						}
					}
				}
			}
		}
		public static AcademicDegreeStaticData GetStaticElement(AcademicDegreeNames guid)
		{
			if (GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.ContainsKey((ulong)guid))
			{
				return GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary[(ulong)guid];
			}
			return null;
		}
		public static AcademicDegreeStaticData GetStaticElement(ulong guid)
		{
			if (GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.ContainsKey(guid))
			{
				return GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary[guid];
			}
			return null;
		}
		/// <summary>
		/// Returns 0 for a degree id missing from the static table, which makes every
		/// percentage-based award below also 0.
		/// </summary>
		public static int GetRequiredNumberOfCredits(AcademicDegreeNames degreeName)
		{
			AcademicDegreeStaticData academicDegreeStaticData = null;
			int result;
			if (GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.TryGetValue((ulong)degreeName, out academicDegreeStaticData))
			{
				result = academicDegreeStaticData.RequiredNumberOfCredit;
			}
			else
			{
				result = 0;
			}
			return result;
		}
		public static int HonorsScholarshipAmount()
		{
			return kHonorsScholarshipAmount;
		}
		public static int FullScholarshipAmount()
		{
			return kFullScholarshipAmount;
		}
		public static int PartialScholarshipAmount()
		{
			return kPartialScholarshipAmount;
		}
		public static int NeedBasedGrantAmount()
		{
			return kNeedBasedGrantAmount;
		}
		/// <summary>
		/// Truncates a percentage of the degree's required credits. For example, with 45 required
		/// credits and the default 10 percent: 10 * 0.01 * 45 = 4.5, which becomes 4.
		/// </summary>
		public static int HonorsScholarshipCreditsAwarded(AcademicDegreeNames degreeName)
		{
			return (int)(kHonorsScholarshipAwardedCretitsPercent * 0.01f * (float)GetRequiredNumberOfCredits(degreeName));
		}
		public static int FullScholarshipCreditsAwarded(AcademicDegreeNames degreeName)
		{
			return (int)(kFullScholarshipAwardedCretitsPercent * 0.01f * (float)GetRequiredNumberOfCredits(degreeName));
		}
		public static int PartialScholarshipCreditsAwarded(AcademicDegreeNames degreeName)
		{
			return (int)(kPartialScholarshipAwardedCretitsPercent * 0.01f * (float)GetRequiredNumberOfCredits(degreeName));
		}
		public static int NeedBasedGrantCreditsAwarded(AcademicDegreeNames degreeName)
		{
			return (int)(kNeedBasedGrantAwardedCretitsPercent * 0.01f * (float)GetRequiredNumberOfCredits(degreeName));
		}
		/// <summary>
		/// False both for a degree never started and for one still in progress.
		/// </summary>
		public bool HasCompletedDegree(AcademicDegreeNames degreeName)
		{
			AcademicDegree academicDegree;
			return mValues.TryGetValue((ulong)degreeName, out academicDegree) && academicDegree.IsDegreeCompleted;
		}
		public List<IDegreeEntry> GetCompletedDegreeEntries()
		{
			List<IDegreeEntry> list = new List<IDegreeEntry>();
			foreach (AcademicDegree current in mValues.Values)
			{
				if (current.IsDegreeCompleted)
				{
					list.Add(current);
				}
			}
			return list;
		}
		public AcademicDegree AddNewDegree(AcademicDegreeNames degreeName)
		{
			return AddNewDegree(degreeName, 0);
		}
		/// <summary>
		/// Reuses an existing degree rather than adding a duplicate, but still resets it: its GPA
		/// goes to the AcademicPerformance tuning maximum (0 if there is no tuning), and its earned
		/// credits are overwritten with the given number. Returns null only when the id has no
		/// static data.
		/// </summary>
		public AcademicDegree AddNewDegree(AcademicDegreeNames degreeName, int numberOfCreditsEarnedTowardDegree)
		{
			AcademicDegree academicDegree = GetElement(degreeName);
			if (academicDegree == null)
			{
				AcademicDegreeStaticData newStaticData = null;
				if (GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.TryGetValue((ulong)degreeName, out newStaticData))
				{
					academicDegree = new AcademicDegree(degreeName, newStaticData);
					mValues.Add((ulong)degreeName, academicDegree);
				}
				else
				{
					return null;
				}
			}
			MotiveTuning tuning = MotiveTuning.GetTuning(CommodityKind.AcademicPerformance);
			float gpaAsFloat = (tuning != null) ? tuning.Max : 0f;
			academicDegree.SetGpa(gpaAsFloat);
			academicDegree.EarnedNumberOfCreditsTowardDegree = numberOfCreditsEarnedTowardDegree;
			// Re-applies any SUAT bonus already earned for this degree and, if another degree is
			// done, the generals bonus for all degrees.
			academicDegree.SetSUATBonusCredit(GetSUATBonusCredit(degreeName));
			AwardGeneralsBonusCredits();
			return academicDegree;
		}
		public bool CommitAcademicProgressToDegree(SimDescription simDescription, AcademicDegreeNames academicDegreeName, int numberOfCoursesPerDay, float gradeAsPercentage, uint termLength)
		{
			AcademicDegree element = GetElement(academicDegreeName);
			if (element == null)
			{
				return false;
			}
			int creditsEarned = AcademicDegreeManager.CalculateCreditsEarnedThisTerm(gradeAsPercentage, (uint)numberOfCoursesPerDay, termLength);
			return CommitAcademicProgressToDegree(simDescription, element, creditsEarned, gradeAsPercentage);
		}
		/// <summary>
		/// With negative creditsEarned nothing is committed and no event is sent. The bonus
		/// refresh, last-studied update and scholarship renewal still run, and RenewSholarship
		/// treats the term as a failure. The event is raised only for an instantiated Sim. Returns
		/// whether the degree is complete after the update.
		/// </summary>
		public bool CommitAcademicProgressToDegree(SimDescription simDescription, AcademicDegree degree, int creditsEarned, float gradeAsPercentage)
		{
			if (degree == null)
			{
				return false;
			}
			if (creditsEarned >= 0)
			{
				degree.CommitCreditsAndGpaEarnedForTerm(creditsEarned, gradeAsPercentage);
				if (simDescription.CreatedSim != null)
				{
					EventTracker.SendEvent(new AcademicEvent(EventTypeId.kCommittedDegreeProgress, simDescription.CreatedSim, degree, creditsEarned, AcademicsUtility.CalculateGrade(gradeAsPercentage, 100f)));
				}
			}
			AwardGeneralsBonusCredits();
			SetLastStudiedDegree(degree.AcademicDegreeName);
			RenewSholarship(simDescription, creditsEarned, gradeAsPercentage);
			return degree.IsDegreeCompleted;
		}
		/// <summary>
		/// Passing grades above D earn one credit per daily course, a D earns half rounded up and
		/// anything lower earns none; the result is multiplied by the term length. For example, 3
		/// courses with a D over a 2-day term gives (3 + 1) / 2 = 2, then 2 * 2 = 4.
		/// </summary>
		public static int CalculateCreditsEarnedThisTerm(float gradeAsPercentage, uint numberOfCoursesPerDay, uint termLength)
		{
			uint num = 0u;
			AcademicsUtility.AcademicGrade academicGrade = AcademicsUtility.CalculateGrade(gradeAsPercentage);
			if (academicGrade > AcademicsUtility.AcademicGrade.D)
			{
				num = numberOfCoursesPerDay;
			}
			else
			{
				if (academicGrade > AcademicsUtility.AcademicGrade.F)
				{
					num = (numberOfCoursesPerDay + 1u) / 2u;
				}
				else
				{
					num = 0u;
				}
			}
			num *= termLength;
			return (int)num;
		}
		/// <summary>
		/// Grants a degree outright by committing its full required credits at a random grade.
		/// Graduation effects are applied only if that completes it and the Sim is instantiated.
		/// Returns null for a null Sim or an id without static data.
		/// </summary>
		public AcademicDegree ForceAddCompletedDegree(SimDescription simDescription, AcademicDegreeNames degreeName)
		{
			AcademicDegree result;
			if (simDescription == null)
			{
				result = null;
			}
			else
			{
				AcademicDegree academicDegree = AddNewDegree(degreeName);
				if (academicDegree != null)
				{
					int requiredNumberOfCredits = AcademicDegreeManager.GetRequiredNumberOfCredits(degreeName);
					float gradeAsPercentage = AcademicCareer.GetRandomGradeAsPercentage();
					bool flag = CommitAcademicProgressToDegree(simDescription, academicDegree, requiredNumberOfCredits, gradeAsPercentage);
					if (flag && simDescription.CreatedSim != null)
					{
						CollegeGraduation.ApplyGraduationEffects(simDescription.CreatedSim, academicDegree, AcademicsUtility.kUniversityName);
					}
				}
				result = academicDegree;
			}
			return result;
		}
		/// <summary>
		/// Fakes university terms for a Sim, one weighted degree choice and one-day term per
		/// iteration. A degree not yet held may start with credits equal to the chosen course
		/// count, using up that term. If the start roll fails, the method returns false at once,
		/// keeping progress from earlier terms.
		/// </summary>
		public bool SimulateNumberOfTerms(SimDescription simDescription, int numTerms)
		{
			for (int i = 0; i < numTerms; i++)
			{
				AcademicDegreeNames academicDegreeName = AcademicDegreeManager.ChooseWeightRandomSuitableDegree(simDescription);
				int numberOfCoursesPerDay = (int)AcademicCareer.ChooseRandomCoursesPerDay();
				AcademicDegree academicDegree = GetElement(academicDegreeName);
				if (academicDegree == null)
				{
					if (RandomUtil.RandomChance01(TravelUtil.kAcademicStoryChanceOfNewStart))
					{
						academicDegree = AddNewDegree(academicDegreeName, numberOfCoursesPerDay);
						continue;
					}
					return false;
				}
				else
				{
					float gradeAsPercentage = AcademicCareer.GetRandomGradeAsPercentage();
					bool flag = CommitAcademicProgressToDegree(simDescription, academicDegreeName, numberOfCoursesPerDay, gradeAsPercentage, 1u);
					if (flag && simDescription.CreatedSim != null)
					{
						CollegeGraduation.ApplyGraduationEffects(simDescription.CreatedSim, academicDegree, AcademicsUtility.kUniversityName);
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Nothing happens until at least one degree is completed. After that, every degree below
		/// the cutoff progress, 0.9 by default, has its generals bonus overwritten, completed ones
		/// included.
		/// </summary>
		public void AwardGeneralsBonusCredits()
		{
			if (HasCompletedAnyDegree())
			{
				foreach (AcademicDegree current in mValues.Values)
				{
					if (current.Progress < kBonusCreditCuttoff)
					{
						int generalsBonusCredit = GetGeneralsBonusCredit(current.AcademicDegreeName);
						current.SetGeneralsBonusCredit(generalsBonusCredit);
					}
				}
			}
		}
		/// <summary>
		/// Truncated share of the degree's required credits. For example, 24 required at 0.33 gives
		/// 7.92, which becomes 7; without any completed degree or with unknown static data it is 0.
		/// </summary>
		public int GetGeneralsBonusCredit(AcademicDegreeNames degreeGuid)
		{
			int num = 0;
			if (!HasCompletedAnyDegree())
			{
				return num;
			}
			AcademicDegreeStaticData staticElement = AcademicDegreeManager.GetStaticElement(degreeGuid);
			if (staticElement != null)
			{
				num += (int)((float)staticElement.RequiredNumberOfCredit * AcademicDegreeManager.kCompletedDegreeBonusCredit);
			}
			return num;
		}
		/// <summary>
		/// The slot is the degree id minus one as an unsigned value, so an id of 0 wraps to the
		/// largest uint and fails the length check. A stored award of 0 adds the low bonus for that
		/// slot, 1 adds the high bonus, and anything else adds nothing.
		/// </summary>
		public int GetSUATBonusCredit(AcademicDegreeNames degreeGuid)
		{
			int num = 0;
			uint index = (uint)degreeGuid - 1u;
			if (index >= 0u && index < (uint)mSUATScores.Length && mSUATScores[index] != null)
			{
				switch (mSUATScores[index].Scholarship)
				{
				case 0:
					num += AcademicDegreeManager.kBonusLowCredit[index];
					break;
				case 1:
					num += AcademicDegreeManager.kBonusHighCredit[index];
					break;
				}
			}
			return num;
		}
		/// <summary>
		/// Returns None for an out-of-range id or for a degree that has no recorded subscore yet.
		/// </summary>
		public CreditAwardtype GetSUATBonusCreditType(AcademicDegreeNames degreeGuid)
		{
			uint num = (uint)degreeGuid - 1u;
			CreditAwardtype result;
			if (num >= 0u && num < (uint)mSUATScores.Length && mSUATScores[num] != null)
			{
				result = (CreditAwardtype)mSUATScores[num].Scholarship;
			}
			else
			{
				result = CreditAwardtype.None;
			}
			return result;
		}
		/// <summary>
		/// Folds another manager's state into this one. Degrees held in both are merged, and
		/// degrees only in the other are added when the static table knows them and skipped
		/// otherwise. The scalar fields are then overwritten from the other manager. The
		/// failure-warning and dropping-out flags keep their local values.
		/// </summary>
		public void MergeTravelData(AcademicDegreeManager degreeManager)
		{
			foreach (KeyValuePair<ulong, AcademicDegree> current in degreeManager.mValues)
			{
				AcademicDegree value = current.Value;
				AcademicDegree academicDegree = GetElement(current.Key);
				if (academicDegree != null)
				{
					academicDegree.MergeTravelData(value);
				}
				else
				{
					AcademicDegreeStaticData newStaticData = null;
					if (GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.TryGetValue(current.Key, out newStaticData))
					{
						academicDegree = new AcademicDegree((AcademicDegreeNames)current.Key, newStaticData);
						academicDegree.MergeTravelData(value);
						mValues.Add(current.Key, academicDegree);
					}
				}
			}
			mLastStudiedDegree = degreeManager.mLastStudiedDegree;
			mLastTimeAtUniversity = degreeManager.mLastTimeAtUniversity;
			mEnrollmentData.AcademicDegreeName = degreeManager.EnrollmentAcademicDegreeName;
			mEnrollmentData.CourseLoad = degreeManager.EnrollmentCouseLoad;
			mFinacialAidType = degreeManager.mFinacialAidType;
			onProbation = degreeManager.onProbation;
			// Array assignment copies the reference, so both managers now share the same SUAT
			// slots.
			mSUATScores = degreeManager.mSUATScores;
			mHasTriggeredFirstClassBuff = degreeManager.mHasTriggeredFirstClassBuff;
			mHasTriggeredFirstLectureBuff = degreeManager.mHasTriggeredFirstLectureBuff;
		}
		/// <summary>
		/// Appends one snapshot per held degree; the caller's list is not cleared first.
		/// </summary>
		public void GetMiniDegrees(List<MiniDegree> miniDegrees)
		{
			foreach (KeyValuePair<ulong, AcademicDegree> current in mValues)
			{
				MiniDegree item = new MiniDegree
				{
					AcademicDegreeName = current.Value.AcademicDegreeName,
					EarnedNumberOfCreditsTowardDegree = current.Value.EarnedNumberOfCreditsTowardDegree,
					GeneralsBonusCreditsTowardDegree = current.Value.GeneralsBonusCreditsTowardDegree,
					SUATBonusCreditsTowardDegree = current.Value.SUATBonusCreditsTowardDegree,
					GpaAsFloat = current.Value.CurrentGpaAsFloat
				};
				miniDegrees.Add(item);
			}
		}
		/// <summary>
		/// Overwrites credits, both bonuses and GPA on held degrees, and creates missing ones when
		/// the static table knows the id. Snapshots for unknown ids are skipped.
		/// </summary>
		public void AddMiniDegrees(List<MiniDegree> miniDegrees)
		{
			if (miniDegrees != null)
			{
				foreach (MiniDegree current in miniDegrees)
				{
					AcademicDegree academicDegree = GetElement(current.AcademicDegreeName);
					if (academicDegree != null)
					{
						academicDegree.EarnedNumberOfCreditsTowardDegree = current.EarnedNumberOfCreditsTowardDegree;
						academicDegree.SetSUATBonusCredit(current.SUATBonusCreditsTowardDegree);
						academicDegree.SetGeneralsBonusCredit(current.GeneralsBonusCreditsTowardDegree);
						academicDegree.SetGpa(current.GpaAsFloat);
					}
					else
					{
						AcademicDegreeStaticData newStaticData = null;
						if (GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.TryGetValue((ulong)current.AcademicDegreeName, out newStaticData))
						{
							academicDegree = new AcademicDegree(current.AcademicDegreeName, newStaticData);
							academicDegree.EarnedNumberOfCreditsTowardDegree = current.EarnedNumberOfCreditsTowardDegree;
							academicDegree.SetSUATBonusCredit(current.SUATBonusCreditsTowardDegree);
							academicDegree.SetGeneralsBonusCredit(current.GeneralsBonusCreditsTowardDegree);
							academicDegree.SetGpa(current.GpaAsFloat);
							mValues.Add((ulong)current.AcademicDegreeName, academicDegree);
						}
					}
				}
			}
		}
		public void SetEnrollmentData(IEnrollmentData enrollmentData)
		{
			// The interface exposes the degree name in another type, so it is widened to ulong and
			// cast into this manager's enum.
			mEnrollmentData.AcademicDegreeName = (AcademicDegreeNames)((ulong)enrollmentData.AcademicDegreeName);
			mEnrollmentData.CourseLoad = enrollmentData.CourseLoad;
		}
		public void SetEnrollmentData(AcademicDegreeNames degreeName, uint courseLoad)
		{
			mEnrollmentData.AcademicDegreeName = degreeName;
			mEnrollmentData.CourseLoad = courseLoad;
		}
		public bool HasCompletedDegreeForOccupation(OccupationNames occupationGuid)
		{
			bool result = false;
			AcademicDegree degreeForOccupation = GetDegreeForOccupation(occupationGuid);
			if (degreeForOccupation != null)
			{
				result = degreeForOccupation.IsDegreeCompleted;
			}
			return result;
		}
		/// <summary>
		/// Returns the first held degree, in dictionary order, whose static data lists the
		/// occupation, or null if none does. Degrees not yet started are not considered.
		/// </summary>
		public AcademicDegree GetDegreeForOccupation(OccupationNames occupationGuid)
		{
			AcademicDegree result = null;
			foreach (AcademicDegree current in mValues.Values)
			{
				if (current.AcademicDegreeStaticData.AssociatedOccupations.Contains(occupationGuid))
				{
					result = current;
					break;
				}
			}
			return result;
		}
		public List<IDegreeEntry> GetDegreeEntries()
		{
			List<IDegreeEntry> list = new List<IDegreeEntry>();
			foreach (AcademicDegree current in mValues.Values)
			{
				list.Add(current);
			}
			return list;
		}
		public FinancialAidtype GetFinacialAidType()
		{
			return mFinacialAidType;
		}
		/// <summary>
		/// Only a Sim who has never studied, with last studied still Undefined, and whose household
		/// funds are at or below the threshold (2000 by default) qualifies. A null Sim or household
		/// gives false.
		/// </summary>
		public bool DoesQualifyForGrant(SimDescription simDesc)
		{
			bool result;
			if (mLastStudiedDegree == AcademicDegreeNames.Undefined && simDesc != null && simDesc.Household != null && simDesc.Household.FamilyFunds <= AcademicDegreeManager.kNeedBasedGrantMaxFundsToQualify)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Any earlier aid is cleared first. Scores must be strictly above a threshold: with the
		/// defaults, 2260 gives a partial scholarship and 2261 a full one, while 1920 gives none.
		/// This method never assigns honors or grant aid.
		/// </summary>
		public FinancialAidtype AwardScholarship(uint SUATScore)
		{
			this.mFinacialAidType = FinancialAidtype.None;
			if (SUATScore > AcademicDegreeManager.kFullScholarshipThreshold)
			{
				this.mFinacialAidType = FinancialAidtype.FullScholarship;
			}
			else
			{
				if (SUATScore > AcademicDegreeManager.kPartialScholarshipThreshold)
				{
					this.mFinacialAidType = FinancialAidtype.PartialScholarship;
				}
			}
			return this.mFinacialAidType;
		}
		public int SetSUATAndAwardCredits(AcademicDegreeNames degreeName, uint incomingSubscore)
		{
			return SetSUATAndAwardCredits(degreeName, incomingSubscore, true);
		}
		/// <summary>
		/// The degree id minus one selects both the threshold pair and the SUAT slot. Thresholds
		/// are strict, so for the first slot (low 100, high 150) a subscore of 130 gets the low
		/// award and 151 the high one. A stored slot only changes when the new subscore beats the
		/// old one, so a later 120 leaves the 130 award in place. Returns the award of the best
		/// score so far.
		/// </summary>
		public int SetSUATAndAwardCredits(AcademicDegreeNames degreeName, uint incomingSubscore, bool awardCredits)
		{
			int num = (int)degreeName - 1;
			CreditAwardtype creditAwardtype = CreditAwardtype.None;
			if (incomingSubscore > AcademicDegreeManager.kHighThresholdCreditAward[num])
			{
				creditAwardtype = CreditAwardtype.HighCreditAward;
			}
			else
			{
				if (incomingSubscore > AcademicDegreeManager.kLowThresholdCreditAward[num])
				{
					creditAwardtype = CreditAwardtype.LowCreditAward;
				}
			}
			if (this.mSUATScores[num] == null)
			{
				this.mSUATScores[num] = new SUATData();
			}
			if (incomingSubscore > this.mSUATScores[num].SubScore)
			{
				this.mSUATScores[num].SubScore = incomingSubscore;
				this.mSUATScores[num].Scholarship = (int)creditAwardtype;
				AcademicDegree element = GetElement(degreeName);
				// With awardCredits false, as during import, only the SUAT record changes and the
				// degree's bonus credit is left alone.
				if (awardCredits && element != null)
				{
					element.SetSUATBonusCredit(GetSUATBonusCredit(degreeName));
				}
			}
			return this.mSUATScores[num].Scholarship;
		}
		public uint GetSUATSubScore(AcademicDegreeNames degree)
		{
			return mSUATScores[(int)degree - 1].SubScore;
		}
		/// <summary>
		/// Uses the first SUAT slot as the sign that any test was taken. Returns true at most once
		/// per household, because it sets the household flag as a side effect.
		/// </summary>
		public bool ShouldDisplaySUATMessage(SimDescription simdesc)
		{
			bool result;
			if (this.mSUATScores[0] == null && !simdesc.Household.HasShownSUATMessage)
			{
				simdesc.Household.HasShownSUATMessage = true;
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Reads the aid of the given Sim's own degree manager, not this instance. Unknown or None
		/// aid pays 0.
		/// </summary>
		public int GetScholarshipAmount(SimDescription desc)
		{
			int result = 0;
			if (desc != null)
			{
				FinancialAidtype finacialAidType = desc.CareerManager.DegreeManager.GetFinacialAidType();
				if (finacialAidType == FinancialAidtype.HonorsScholarship)
				{
					result = AcademicDegreeManager.HonorsScholarshipAmount();
				}
				else
				{
					if (finacialAidType == FinancialAidtype.FullScholarship)
					{
						result = AcademicDegreeManager.FullScholarshipAmount();
					}
					else
					{
						if (finacialAidType == FinancialAidtype.PartialScholarship)
						{
							result = AcademicDegreeManager.PartialScholarshipAmount();
						}
						else
						{
							if (finacialAidType == FinancialAidtype.Grant)
							{
								result = AcademicDegreeManager.NeedBasedGrantAmount();
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Called after every term commit. Any aid that is not a scholarship, such as a grant, is
		/// cleared here, so it lasts only until the first commit. A scholarship is revoked for zero
		/// or negative credits or a grade below D. A grade from D up to C gives a warning and
		/// probation the first time and revokes the aid the second time. C or better leaves both
		/// aid and probation unchanged.
		/// </summary>
		public void RenewSholarship(SimDescription simdesc, int creditsEarned, float gradePercentage)
		{
			if (this.mFinacialAidType == FinancialAidtype.PartialScholarship || this.mFinacialAidType == FinancialAidtype.FullScholarship || this.mFinacialAidType == FinancialAidtype.HonorsScholarship)
			{
				if (creditsEarned <= 0 || gradePercentage < AcademicsUtility.kGradeDPercent)
				{
					this.mFinacialAidType = FinancialAidtype.None;
					this.onProbation = false;
				}
				else
				{
					if (creditsEarned <= 0 || gradePercentage < AcademicsUtility.kGradeCPercent)
					{
						// Without an instantiated Sim the notification can't be shown, so the term
						// below C is ignored and probation is not changed.
						if (simdesc.CreatedSim == null)
						{
							return;
						}
						if (this.onProbation)
						{
							this.mFinacialAidType = FinancialAidtype.None;
							this.onProbation = false;
						}
						else
						{
							simdesc.CreatedSim.ShowTNSIfSelectable(Localization.LocalizeString(simdesc.CreatedSim.IsFemale, "Gameplay/Excel/Notifications/Notifications:LosingScholarship", new object[]
							{
								simdesc.CreatedSim
							}), StyledNotification.NotificationStyle.kSystemMessage);
							this.onProbation = true;
						}
					}
				}
			}
			else
			{
				this.mFinacialAidType = FinancialAidtype.None;
			}
		}
		/// <summary>
		/// Runs every degree's fixup even after one fails, and reports true only if all succeed.
		/// </summary>
		public bool OnLoadFixup()
		{
			bool flag = true;
			foreach (AcademicDegree current in mValues.Values)
			{
				flag &= current.OnLoadFixup();
			}
			return flag;
		}
		public bool HasCompletedAnyDegree()
		{
			foreach (AcademicDegree current in mValues.Values)
			{
				if (current.IsDegreeCompleted)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Checks degree ids 1 through 6 directly; a degree never started counts as not completed.
		/// </summary>
		public bool HasCompletedAllDegrees()
		{
			for (uint num = 1u; num < 7u; num += 1u)
			{
				AcademicDegree element = GetElement(num);
				if (element == null)
				{
					return false;
				}
				if (!element.IsDegreeCompleted)
				{
					return false;
				}
			}
			return true;
		}
		public void SetLastStudiedDegree(AcademicDegreeNames academicDegreeName)
		{
			mLastStudiedDegree = academicDegreeName;
		}
		/// <summary>
		/// Picks a random suggested trait of the Sim's last studied degree that the Sim does not
		/// already have. Returns Unknown if nothing was studied or every suggested trait is owned.
		/// </summary>
		public static TraitNames GetSuggestedTrait(Sim s)
		{
			if (s != null && s.DegreeManager != null && s.DegreeManager.mLastStudiedDegree != AcademicDegreeNames.Undefined)
			{
				AcademicDegreeStaticData academicDegreeStaticData = null;
				if (GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.TryGetValue((ulong)s.DegreeManager.mLastStudiedDegree, out academicDegreeStaticData))
				{
					List<TraitNames> list = new List<TraitNames>();
					foreach (TraitNames current in academicDegreeStaticData.SuggestedTraits)
					{
						if (!s.TraitManager.HasElement(current))
						{
							list.Add(current);
						}
					}
					if (list.Count > 0)
					{
						return list[RandomUtil.GetInt(list.Count - 1)];
					}
				}
			}
			return TraitNames.Unknown;
		}
		/// <summary>
		/// Charges back the stipend for the Sim's current aid, capped at household funds, so
		/// partial aid of 150 with 100 in funds costs 100. The Sim is then flagged as dropping out,
		/// and any academic career ends its term with a grade of 0.
		/// </summary>
		public static void DropOut(Sim sim)
		{
			if (sim != null && sim.DegreeManager != null)
			{
				int num = 0;
				switch (sim.DegreeManager.mFinacialAidType)
				{
				case FinancialAidtype.Grant:
					num = AcademicDegreeManager.kNeedBasedGrantAmount;
					break;
				case FinancialAidtype.PartialScholarship:
					num = AcademicDegreeManager.kPartialScholarshipAmount;
					break;
				case FinancialAidtype.FullScholarship:
					num = AcademicDegreeManager.kFullScholarshipAmount;
					break;
				case FinancialAidtype.HonorsScholarship:
					num = AcademicDegreeManager.kHonorsScholarshipAmount;
					break;
				}
				if (num > 0)
				{
					if (num > sim.Household.FamilyFunds)
					{
						num = sim.Household.FamilyFunds;
					}
					sim.ModifyFunds(-num);
				}
				sim.DegreeManager.IsDroppingOut = true;
			}
			AcademicCareer occupationAsAcademicCareer = sim.OccupationAsAcademicCareer;
			if (occupationAsAcademicCareer != null)
			{
				occupationAsAcademicCareer.OnTermCompleted(0f);
			}
		}
		protected override void OnRemoved(AcademicDegree value)
		{
		}
		public AcademicDegree GetElement(AcademicDegreeNames guid)
		{
			return GetElement((ulong)guid);
		}
		/// <summary>
		/// Writes the degree count first, then one child record per non-null degree at consecutive
		/// keys, then the scalar state. The SUAT subscores are written as one array only when the
		/// first slot exists; only subscores are saved, and awards are rebuilt on import.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteUint32(240417020u, (uint)mValues.Count);
			uint num = 0u;
			using (Dictionary<ulong, AcademicDegree>.Enumerator enumerator = mValues.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<ulong, AcademicDegree> current = enumerator.Current;
					if (current.Value != null)
					{
						IPropertyStreamWriter childWriter = writer.CreateChild(240417020u + num);
						current.Value.ExportContent(resKeyTable, objIdTable, childWriter);
						writer.CommitChild();
						num += 1u;
					}
				}
			}
			writer.WriteUint64(241102501u, (ulong)this.mLastStudiedDegree);
			writer.WriteUint64(241102499u, (ulong)this.mEnrollmentData.AcademicDegreeName);
			writer.WriteUint32(241102516u, this.mEnrollmentData.CourseLoad);
			writer.WriteInt32(241102519u, (int)this.mFinacialAidType);
			writer.WriteInt32(4036714453u, this.mLastTimeAtUniversity);
			writer.WriteBool(1610159046u, this.onProbation);
			if (this.mSUATScores != null && this.mSUATScores[0] != null)
			{
				uint[] array = new uint[this.mSUATScores.Length];
				for (int i = 0; i < this.mSUATScores.Length; i++)
				{
					array[i] = this.mSUATScores[i].SubScore;
				}
				writer.WriteUint32(987928279u, array);
			}
			writer.WriteBool(286762182u, this.mHasTriggeredFirstClassBuff);
			writer.WriteBool(623846560u, this.mHasTriggeredFirstLectureBuff);
			return true;
		}
		/// <summary>
		/// Mirrors ExportContent. Each child whose degree id is not Undefined goes through
		/// AddNewDegree, which resets its defaults before the child's own values are imported over
		/// them. The SUAT awards are then recomputed from the saved subscores against the current
		/// thresholds, without touching degree credits.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			uint num;
			reader.ReadUint32(240417020u, out num, 0u);
			for (uint num2 = 0u; num2 < num; num2 += 1u)
			{
				IPropertyStreamReader child = reader.GetChild(240417020u + num2);
				if (child != null)
				{
					AcademicDegreeNames degreeNameFromReader = AcademicDegree.GetDegreeNameFromReader(child);
					if (degreeNameFromReader != AcademicDegreeNames.Undefined)
					{
						AcademicDegree academicDegree = AddNewDegree(degreeNameFromReader);
						academicDegree.ImportContent(resKeyTable, objIdTable, child);
					}
				}
			}
			ulong lastStudiedDegree;
			reader.ReadUint64(241102501u, out lastStudiedDegree, 0uL);
			ulong value;
			reader.ReadUint64(241102499u, out value, 0uL);
			uint num3;
			reader.ReadUint32(241102516u, out num3, 0u);
			int num4;
			reader.ReadInt32(241102519u, out num4, 0);
			reader.ReadBool(1610159046u, out this.onProbation, false);
			uint[] array;
			reader.ReadUint32(987928279u, out array);
			this.mLastStudiedDegree = (AcademicDegreeNames)lastStudiedDegree;
			this.mEnrollmentData.AcademicDegreeName = (AcademicDegreeNames)value;
			this.mEnrollmentData.CourseLoad = num3;
			this.mFinacialAidType = (FinancialAidtype)num4;
			// Array position i maps back to degree id i + 1, the same offset used for the SUAT
			// slots.
			for (uint num5 = 0u; num5 < (uint)array.Length; num5 += 1u)
			{
				SetSUATAndAwardCredits((AcademicDegreeNames)(num5 + 1u), array[(int)num5], false);
			}
			reader.ReadInt32(4036714453u, out this.mLastTimeAtUniversity, 0);
			reader.ReadBool(286762182u, out this.mHasTriggeredFirstClassBuff, false);
			reader.ReadBool(623846560u, out this.mHasTriggeredFirstLectureBuff, false);
			return true;
		}
		public static AcademicDegreeNames ChooseRandomDegree()
		{
			AcademicDegreeNames result = (AcademicDegreeNames)RandomUtil.GetInt(1, 6);
			return result;
		}
		/// <summary>
		/// Scores every degree in the static table and makes a weighted random pick; degrees
		/// already completed are left out. With all weights at their default of 1, consider a held
		/// degree with 5 credits that was last studied, linked to the current job at level 3, with
		/// one granting skill at level 2. Its weight is 1 + (1 + 5) + 1 + (1 + 3) + (1 + 2) = 15. A
		/// null Sim, career manager or degree manager gives Undefined.
		/// </summary>
		public static AcademicDegreeNames ChooseWeightRandomSuitableDegree(SimDescription sim)
		{
			AcademicDegreeNames result;
			if (sim == null)
			{
				result = AcademicDegreeNames.Undefined;
			}
			else
			{
				CareerManager careerManager = sim.CareerManager;
				if (careerManager == null)
				{
					result = AcademicDegreeNames.Undefined;
				}
				else
				{
					AcademicDegreeManager degreeManager = careerManager.DegreeManager;
					if (degreeManager == null)
					{
						result = AcademicDegreeNames.Undefined;
					}
					else
					{
						List<AcademicDegreeManager.CandidateDegree> list = new List<AcademicDegreeManager.CandidateDegree>();
						foreach (AcademicDegreeStaticData current in GenericManager<AcademicDegreeNames, AcademicDegreeStaticData, AcademicDegree>.sDictionary.Values)
						{
							float num = AcademicDegreeManager.kWeightBase;
							AcademicDegree element = degreeManager.GetElement(current.AcademicDegreeName);
							if (element != null)
							{
								float progress = element.Progress;
								if (progress >= 1f)
								{
									continue;
								}
								num += AcademicDegreeManager.kWeightUnfinishedDegree + (float)element.NumberOfCreditsTowardDegree * AcademicDegreeManager.kWeightUnfinishedDegreePerCourse;
								if (current.AcademicDegreeName == degreeManager.LastStudiedDegree)
								{
									num += AcademicDegreeManager.kWeightLastStudiedDegree;
								}
							}
							if (current.AssociatedOccupations != null)
							{
								Occupation occupation = careerManager.Occupation;
								if (occupation != null && current.AssociatedOccupations.Contains(occupation.Guid))
								{
									num += AcademicDegreeManager.kWeightCurrentOccupation + (float)occupation.CareerLevel * AcademicDegreeManager.kWeightCurrentOccupationPerLevel;
								}
								Occupation retiredCareer = careerManager.RetiredCareer;
								if (retiredCareer != null && current.AssociatedOccupations.Contains(retiredCareer.Guid))
								{
									num += AcademicDegreeManager.kWeightRetiredOccupation + (float)retiredCareer.CareerLevel * AcademicDegreeManager.kWeightRetiredOccupationPerLevel;
								}
							}
							if (sim.SkillManager != null)
							{
								foreach (SkillNames skillName in current.SkillsThatGrantXP.Keys)
								{
									int skillLevel = sim.SkillManager.GetSkillLevel(skillName);
									// Only skill levels of 0 or more add weight; a negative level
									// from GetSkillLevel contributes nothing.
									if (skillLevel >= 0)
									{
										num += AcademicDegreeManager.kWeightSkill + (float)skillLevel * AcademicDegreeManager.kWeightSkillPerLevel;
									}
								}
							}
							list.Add(new AcademicDegreeManager.CandidateDegree(current.AcademicDegreeName, num));
						}
						AcademicDegreeNames chosenDegree = AcademicDegreeNames.Undefined;
						if (list.Count > 0)
						{
							AcademicDegreeManager.CandidateDegree weightedRandomObjectFromList = RandomUtil.GetWeightedRandomObjectFromList<AcademicDegreeManager.CandidateDegree>(list);
							chosenDegree = weightedRandomObjectFromList.mDegreeName;
						}
						else
						{
							chosenDegree = AcademicDegreeManager.ChooseRandomDegree();
						}
						result = chosenDegree;
					}
				}
			}
			return result;
		}
	}
}
