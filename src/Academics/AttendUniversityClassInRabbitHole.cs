/*
 * Runs the university class and test sessions inside the rabbit hole for an AcademicCourse, plus a
 * paid after-hours study session. A per-course definition, added by AddInteractions from the Sim's
 * job at that lot, creates the interaction and hands it the course. ConfigureInteraction then sets
 * up the shared tones, and InRabbitHole times the session to the course's scheduled end. Loop
 * repeatedly sets the Academic Performance multiplier from tone, gnomes, buffs, degree, course
 * load and term length while checking for cheating. After the loop, InRabbitHole grades a test or
 * records attendance, and may show a chat notification or grant an opportunity;
 * TakeTestInRabbitHole reuses this path on test days and adds only the exit animation.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.MapTags;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using StyledNotification = Sims3.UI.StyledNotification;

using Sims3.UI;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.Academics
{
	public partial class AcademicCourse
	{
		/// <summary>
		/// Class attendance interaction; it is also the base for the test interaction, which takes
		/// the same path through InRabbitHole and Loop.
		/// </summary>
		public class AttendUniversityClassInRabbitHole : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>, ITakeSimToWorkLocation
		{
			/// <summary>
			/// The parameterless Singleton has no course, so its Test always fails; usable entries
			/// come from AddInteractions, one for the course found for the target lot.
			/// </summary>
			public sealed class AttendClassDefinition : InteractionDefinition<Sim, RabbitHole, AttendUniversityClassInRabbitHole>
			{
				private AcademicCourse mCourse;
				public AttendClassDefinition()
				{ }
				public AttendClassDefinition(AcademicCourse course)
				{
					mCourse = course;
				}

				protected override bool Test(Sim actor, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)

				{
					// Offered only to academic Sims, for the course at this rabbit hole's lot, on
					// days that are not test days.
					if (actor.CareerManager.Occupation is AcademicCareer && mCourse != null && mCourse.Lot == target.RabbitHoleProxy.LotCurrent && mCourse.IsTest() == false)
					{
						return true;
					}
					else
					{
						return false;
					}
				}

				/// <summary>
				/// Passes the definition's course into the new instance; InRabbitHole does nothing
				/// without it.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					AttendUniversityClassInRabbitHole instance = base.CreateInstance(ref parameters) as AttendUniversityClassInRabbitHole;
					instance.SetCourse(mCourse);
					return instance;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					if (mCourse == null)
						return "Error, can't find the course for this interaction!  Tell Pat Morrow.";
					return mCourse.JobInteractionName;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, RabbitHole target, List<InteractionObjectPair> results)
				{
					if (actor.CareerManager.Occupation != null)
					{
						// The Sim's job for the rabbit hole's lot, if any, taken only when it is
						// an AcademicCourse.
						AcademicCourse course = actor.CareerManager.Occupation.FindJobForLot(target.LotCurrent, true) as AcademicCourse;
						if (course != null)
						{
							results.Add(new InteractionObjectPair(new AttendClassDefinition(course), target));
						}
					}
				}
			}

			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new AttendClassDefinition();

			/// <summary>
			/// Set through SetTakingSimToWork and reported by IsTakingSimToWork for
			/// ITakeSimToWorkLocation.
			/// </summary>
			private bool mIsTakingSimToWorkLocation = false;

			private AcademicCourse mCourse;

			protected void SetCourse(AcademicCourse course)
			{
				mCourse = course;
			}

			public AcademicCourse Course
			{
				get { return mCourse; }
			}

            /// <summary>
            /// If backpacks are allowed and none is active, turns on the first backpack in the
            /// inventory before routing to class.
            /// </summary>
            protected override bool BeforeRouting(Sim actor)
            {
                if (Backpack.IsAllowedToUseBackpack(actor) && Actor.GetActiveBackpack() == null)
                {
                    Backpack backpack = Actor.Inventory.Find<Backpack>();
                    if (backpack != null)
                        backpack.UsingBackpack = true;
                }

                return base.BeforeRouting(actor);
            }

			/// <summary>
			/// The tone that drives Loop's multiplier and the chat notification. The normal tone
			/// stands in when no tone is set, such as after the stressed check clears Work Hard.
			/// </summary>
			protected virtual AcademicCourse.AcademicCourseTone AcademicTone
			{
				get
				{
					if (CurrentTone != null)
						return CurrentTone as AcademicCourse.AcademicCourseTone;
					else
						return sNormalClassTone;
				}
			}

			/// <summary>
			/// Time accumulated toward the next buff check. Starting at 10 makes checks run right
			/// away, and since each check subtracts only kTimeBetweenBuffChecks, that starting
			/// surplus is worked off with one check per loop.
			/// </summary>
			private float mTimeToUpdate = 10f;

            static float kTimeBetweenBuffChecks = 1f;

            /// <summary>
            /// Parallel arrays. Loop applies them only when all three have the same length, adding
            /// kBuffMultipliers[i] to the multiplier and rolling kBuffChanceToGetCaught[i] for each
            /// listed buff the Sim has. All three are empty by default.
            /// </summary>
            [Tunable]
            [TunableComment("List of Buffs that affect academics. Must match with kBuffMultipliers and kBuffChanceToGetCaught")]
            public static BuffNames[] kBuffsThatModifyAcademic = new BuffNames[0];

            [Tunable]
            [TunableComment("List of multipliers for the buffs in kBuffsThatModifyAcademic.")]
            public static float[] kBuffMultipliers = new float[0];


            [Tunable]
            [TunableComment("List of chance to get caught if sim has buffs in kBuffSThatModifyAcademic")]
            public static float[] kBuffChanceToGetCaught = new float[0];

            [Tunable]
            [TunableComment("Chance to get caught cheating from Cheating Tone this is checked once every time the Buff Check runs. ")]
            static float kChanceToGetCaughtInCheatingTone = 5;

            /// <summary>
            /// Applied per Rebel skill level, but only from kRebelSkillLevelForCheating up: level 5
            /// lowers every catch roll by 10, while level 3 lowers it by nothing.
            /// </summary>
            [Tunable]
            [TunableComment("Range: 0-100  Description: Reduced percentage chance of getting caught per skill level when Sim has Level 4+ Rebel Skill.")]
            static float kRebelReducedChanceToGetCaught = 2;

            static int kRebelSkillLevelForCheating = 4;

			/// <summary>
			/// Returns false without starting when the course is missing or its scheduled end has
			/// already passed.
			/// </summary>
			protected override bool InRabbitHole()
			{
				if (mCourse != null)
				{
                    mNumStudyLoops = 0;
					// The scheduled end is the start time plus hours available, and the session
					// lasts only the minutes left until then; 1.5 hours remaining gives a
					// 90-minute stage.
					DateAndTime endClassTime = SimClock.Add(mCourse.Specification.mStartTime, TimeUnit.Hours, mCourse.Specification.mHoursAvailable);
					float mTotalRaiseMinutes = SimClock.HoursUntil(endClassTime);
					mTotalRaiseMinutes = mTotalRaiseMinutes * 60.0f;
					if (mTotalRaiseMinutes < 0)
						return false;
					// Starts at 1.0; Loop replaces the multiplier through SetMotiveMultiplier.
					BeginCommodityUpdate(Sims3.Gameplay.Autonomy.CommodityKind.AcademicPerformance, 1.0f);

                    ActivateTone();

					TimedStage stage = new TimedStage(GetInteractionName(), mTotalRaiseMinutes, false, false, true);
					Stages = new List<Stage>(new Stage[] { stage });
					StartStages();

					IUniversityRabbitHole uni = Target as IUniversityRabbitHole;
					// The class sound plays only for selectable Sims; Cleanup stops and disposes
					// it.
					if (Actor.IsSelectable && Target != null)
					{
						mClassSound = uni.CreateClassSound();
						if (mClassSound != null)
						{
							mClassSound.StartLoop();
						}
					}

					bool result = DoLoop(ExitReason.Default, new InsideLoopFunction(Loop), null);

					// The Sim may have left school during class; commodity updates end and failure
					// is reported without grading.
					if (Actor.CareerManager.OccupationAsAcademicCareer == null)
					{
						EndCommodityUpdates(result);
						return false;
					}

					// A timed-out Sim still counts as having attended, since the timeout only
					// marked the course.
					if (result == true || Course.HasTimedOut == true)
					{
						// Tests are graded only when the Sim was not caught; getting away with
						// cheating adds GotAwayWithIt.
						if (mCourse.IsTest() == true && mCaughtCheating == false)
						{
							if (mCheated == true)
							{
								Actor.BuffManager.AddElement(BuffNames.GotAwayWithIt, Origin.FromCheating);
							}
							// The score averages normalized mood and Academic Performance; mood
							// 0.6 and performance 0.5 give 0.55. A random offset of up to
							// kTestScoreRandomness either way then gives 0.45 to 0.65, and the
							// test passes at kTestPassingThreshold 0.5 or above.
							float moodNormalized = ((float)Actor.MoodManager.MoodValue - (float)MoodManager.kMoodMinValue) / ((float)MoodManager.kMoodSuperBarEnd - (float)MoodManager.kMoodMinValue);
							float gradeNormalized = (Actor.Motives.GetValue(CommodityKind.AcademicPerformance) - Actor.Motives.GetMin(CommodityKind.AcademicPerformance)) / (Actor.Motives.GetMax(CommodityKind.AcademicPerformance) - Actor.Motives.GetMin(CommodityKind.AcademicPerformance));
							float luck = ((moodNormalized + gradeNormalized) * 0.5f) + RandomUtil.GetFloat(kTestScoreRandomness * 2) - kTestScoreRandomness;  // Make up to kTestScoreRandomness of this depend on luck
							bool passedTest = luck >= kTestPassingThreshold; 
							if (passedTest == true)
							{
								Actor.BuffManager.AddElement(BuffNames.WithFlyingColors, Origin.FromPassingTest);
								Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "PassedTest", Actor, mCourse.LocalizedCourseName), StyledNotification.NotificationStyle.kAddToGameplayHistory);
								mCourse.AdjustAcademicPerformanceForTest(true);
							}
							else
							{
								Actor.BuffManager.AddElement(BuffNames.BadTestTaker, Origin.FromFailingTest);
								Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "FailedTest", Actor, mCourse.LocalizedCourseName), StyledNotification.NotificationStyle.kAddToGameplayHistory);
								mCourse.AdjustAcademicPerformanceForTest(false);
							}
							// Reports a pass as 1 and a fail as 0.
							EventTracker.SendEvent(new AcademicEvent(EventTypeId.kTakeUniversityTest, Actor, (AcademicDegree)null, passedTest == true ? 1 : 0, AcademicsUtility.AcademicGrade.A));
						}
						else
						{
							EventTracker.SendEvent(new AcademicEvent(EventTypeId.kAttendedUniversityClass, Actor, Actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName));
							if (Actor.BuffManager != null && Actor.DegreeManager != null)
							{
								// The first class ever attended gives FirstClass once, tracked on
								// the degree manager.
								if (Actor.DegreeManager.HasTriggeredFirstClassBuff == false)
								{
									Actor.DegreeManager.HasTriggeredFirstClassBuff = true;
									Actor.BuffManager.AddElement(BuffNames.FirstClass, Origin.None);
								}
							}
						}
						Occupation.SimCompletedTask(Actor, TaskId.AcademicsAttendClass, Target);
					}
					// Commodity updates end whether or not the session completed.
					EndCommodityUpdates(result);

					// Being caught ends the course job now.
					if (mCaughtCheating)
					{
						mCourse.Cleanup();
					}

					// ConfigureInteraction restores this remembered tone at the next class.
					Actor.CareerManager.OccupationAsAcademicCareer.LastAcademicTone = CurrentTone as AcademicCourse.AcademicCourseTone;

					// On leaving class, selectable Sims have a kChanceToGetTNSorOpporunity percent
					// chance of a follow-up. A coin flip then picks a chatty notification or, when
					// not on cooldown, a career opportunity.
					if (RandomUtil.RandomChance(kChanceToGetTNSorOpporunity) && Actor.IsSelectable)
					{
						if (RandomUtil.CoinFlip())
						{
							AcademicCareer c = Actor.CareerManager.OccupationAsAcademicCareer;
							if (c != null)
							{
								List<Sim> listOfSims = new List<Sim>();

                                // The tone key selects who the notification is about: the degree's
                                // professor for study-type tones, or instantiated coworkers for
                                // social ones.
                                switch (AcademicTone.GetToneKeyName())
                                {
                                    case "SuckUpName":   //always suck up to the professor
                                    case "WorkHardName":
                                    case "NormalName":
                                    case "TakeItEasyName":
                                    case "SleepName":
                                        {
                                            if (c != null)
                                            {
                                                SimDescription professor = AcademicCareer.GetProfessorForMajor(c.DegreeInformation.AcademicDegreeName);
                                                if (professor != null && professor.CreatedSim != null)
                                                {
                                                    listOfSims.Add(professor.CreatedSim);
                                                }
                                            }
                                        }
                                        break;
                                    case "SocializeName":    //always socialize with one of my coworkers
                                    case "CheatName":
                                    case "TextChatName":     //always text with one of my coworkers
                                        {
                                            foreach (SimDescription classmate in Actor.CareerManager.Occupation.Coworkers)
                                            {
                                                if (classmate.CreatedSim != null)
                                                {
                                                    listOfSims.Add(classmate.CreatedSim);
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }

								if (listOfSims.Count > 0)
								{
									Sim chattySim = RandomUtil.GetRandomObjectFromList(listOfSims);

									// Text chat also makes the chosen Sim an acquaintance.
									if (AcademicTone is TextChatTone)
									{
										Relationship relation = Actor.GetRelationship(chattySim, true);
										relation.MakeAcquaintances();
									}

									// No message is shown for a Sim caught while cheating.
									if (!((AcademicTone is CheatTone) && mCaughtCheating))
									{
										// The string key is "ChattyTNS" followed by the tone key.
										Actor.ShowTNSIfSelectable(LocalizeString("ChattyTNS" + AcademicTone.GetToneKeyName(), Actor), StyledNotification.NotificationStyle.kGameMessagePositive, chattySim.ObjectId);
									}
								}
							}
						}
						else if (Actor.TraitManager.HasElement(TraitNames.RecentlyGotUniversityOpportunity) == false)
						{
							Opportunity opp = OpportunityManager.GetRandomOpportunityForSim(Actor, OpportunityAvailability.OutsideOfSchool, new List<OpportunityNames>(), OpportunityCategory.Career);
							// The trait marks the cooldown, and the persisted alarm removes it
							// after kOpportunityCooldown hours, even when no opportunity was
							// found.
							Actor.TraitManager.AddElement(TraitNames.RecentlyGotUniversityOpportunity);
							AlarmManager.Global.AddAlarm(kOpportunityCooldown, TimeUnit.Hours, RemoveRecentlyGotUniversityOpportunityAlarm, "Remove The Alarm that tracks Getting University Opps", AlarmType.AlwaysPersisted, Actor);
							if (opp != null)
							{
								Actor.OpportunityManager.AddOpportunityNow(opp.Guid, true, true);
							}
						}
					}

					return result;
				}
				return false;
			}

			[Tunable]
			[TunableComment("Chance when leaving class to get an Opportunity or Chatty TNS")]
			static float kChanceToGetTNSorOpporunity = 50f;

			[Tunable]
			[TunableComment("Duration in Sim Hours of Cooldown for getting another University App")]
			private static float kOpportunityCooldown = 16f;

			/// <summary>
			/// Per-tick body of the class. It counts loops for the gnome check and marks cheating.
			/// When enough time has accumulated, it rebuilds the Academic Performance multiplier
			/// and rolls catch chances. On every tick it also applies sucking-up effects while a
			/// professor is set.
			/// </summary>
			void Loop(StateMachineClient smc, LoopData data)
			{
				mTimeToUpdate += data.mDeltaTime;
                mNumStudyLoops++;

				if (Actor.CareerManager.OccupationAsAcademicCareer == null)
				{
					return;
				}

				//Check for graduation gnome
				if (mNumStudyLoops % kGraduationGnomeLoops == 0 && AcademicTone.GetToneKeyName() == "WorkHardName")
				{
					TryToAddGnomeToInventory(Actor);
				}

				if (AcademicTone is CheatTone)
				{
					mCheated = true;
				}

				// Multiplier example: Work Hard 3.0 + inventory gnome 0.2 + degree bonus 0 = 3.2,
				// then × 1.0 for two courses a day and × 0.5 for a two-week term = 1.6.
				if (mTimeToUpdate > kTimeBetweenBuffChecks)
				{
                    float mult = AcademicTone.GetMultiplier();

					float graduationGnomeMultiplier = GetGraduationGnomeStudyModifier(Actor);

					mult += graduationGnomeMultiplier;

					int skillLevel = 0;

					if (Actor.SkillManager != null)
					{
						skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.InfluenceRebel);
					}

					if (skillLevel < kRebelSkillLevelForCheating)
					{
						skillLevel = 0;
					}

					
					float reducedChanceToGetCaughtFromSkill = kRebelReducedChanceToGetCaught * skillLevel;

                    if (kBuffsThatModifyAcademic.Length == kBuffMultipliers.Length && kBuffMultipliers.Length == kBuffChanceToGetCaught.Length)
                    {
                        for (int i = 0; i < kBuffsThatModifyAcademic.Length; i++)
                        {
                            if (Actor.BuffManager.HasElement(kBuffsThatModifyAcademic[i]))
                            {
                                mult += kBuffMultipliers[i];
								// HerbBumbleleaf prevents any catch; a catch adds the buff, shows
								// a notification and adds an exit reason so the loop ends.
								if (Actor.BuffManager.HasElement(BuffNames.HerbBumbleleaf) == false && RandomUtil.RandomChance(kBuffChanceToGetCaught[i] - reducedChanceToGetCaughtFromSkill))
                                {
                                    Actor.BuffManager.AddElement(BuffNames.CaughtCheating, Origin.FromCheating);
                                    Actor.ShowTNSIfSelectable(TNSNames.GotCaughtCheating, Actor, null, new object[] { Actor });
                                    mCaughtCheating = true;
                                    Actor.AddExitReason(ExitReason.CanceledByScript);
                                }

                                // Any listed buff with a positive catch chance counts as cheating
                                // for GotAwayWithIt, caught or not.
                                if (kBuffChanceToGetCaught[i] > 0)
                                {
                                    mCheated = true;
                                }
                            }
                        }
                    }

					AcademicCareer c = Actor.OccupationAsAcademicCareer;
					if (c != null && c.DegreeInformation != null)
					{
						float academicMultiplierFromDegree = c.DegreeInformation.GetPerformanceMultiplier(Actor.SimDescription);
						mult += academicMultiplierFromDegree;
					}

					// These bounds checks skip a factor, rather than index out of range, when the
					// value falls outside the tuning arrays.
					int index = (int)Actor.OccupationAsAcademicCareer.NumberOfCoursesPerDay - 1;
					if (index >= 0 && index < kCourseLoadMultipliersToAcademicPerformance.Length)
					{
						mult *= kCourseLoadMultipliersToAcademicPerformance[index];
					}

					index = (int)AcademicCareer.sTermLengthEx - 1;
					if (index >= 0 && index < kTermLengthMultipliersToAcademicPerformance.Length)
					{
						mult *= kTermLengthMultipliersToAcademicPerformance[index];
					}

					SetMotiveMultiplier(CommodityKind.AcademicPerformance, mult);

					// The cheat tone rolls its own catch chance once per check, reduced by Rebel
					// skill.
					if (AcademicTone is CheatTone && Actor.BuffManager.HasElement(BuffNames.HerbBumbleleaf) == false && RandomUtil.RandomChance(kChanceToGetCaughtInCheatingTone - reducedChanceToGetCaughtFromSkill))
					{
						Actor.BuffManager.AddElement(BuffNames.CaughtCheating, Origin.FromCheating);
                        Actor.ShowTNSIfSelectable(TNSNames.GotCaughtCheating, Actor, null, new object[] { Actor });
						mCaughtCheating = true;
						Actor.AddExitReason(ExitReason.CanceledByScript);
					}

					mTimeToUpdate -= kTimeBetweenBuffChecks;
				}

				// Professor is set only by the suck-up tone. Liking grows at kRelationshipPerHour,
				// scaled by the Charisma table for the Sim's level (level 3 uses entry 2) and by
				// the Schmoozer multiplier, for the time this tick covers.
				if (Professor != null)
				{
					float relationshipPointsPerHour = kRelationshipPerHour;

					int skillLevel = Actor.SkillManager.GetSkillLevel(SkillNames.Charisma) - 1;
					if( skillLevel >= 0 && skillLevel < Charisma.ImproveRelationshipWithBossForLevel.Length )
					{
						relationshipPointsPerHour = kRelationshipPerHour * Charisma.ImproveRelationshipWithBossForLevel[ skillLevel ];
					}

					if (Actor.TraitManager.HasElement(TraitNames.Schmoozer))
					{
						relationshipPointsPerHour *= TuningValues.TraitTuning.SchmoozerTraitCareerToneMultiplier;
					}

					Actor.GetRelationship(Professor, true).LTR.UpdateLiking(((data.mDeltaTime / 60) * relationshipPointsPerHour));

                    // SellOut is added paused while sucking up; the tone's End unpauses it.
                    Actor.BuffManager.AddElementPaused(BuffNames.SellOut, Origin.FromSuckingUp);
				}
			}

			private bool mCaughtCheating = false;

			[Tunable]
			[TunableComment("LTR per hour when using the SuckUpToProfessor tone")]
			static float kRelationshipPerHour = 3f;

			/// <summary>
			/// Set and cleared by SuckUpToProfessorTone.
			/// </summary>
			public SimDescription Professor = null;

			/// <summary>
			/// Set by the cheat tone or a cheating buff; read after the loop for GotAwayWithIt.
			/// </summary>
			private bool mCheated = false;

			/// <summary>
			/// Alarm callback that ends the opportunity cooldown.
			/// </summary>
			private void RemoveRecentlyGotUniversityOpportunityAlarm()
			{
				Actor.TraitManager.RemoveElement(TraitNames.RecentlyGotUniversityOpportunity);
			}

			/// <summary>
			/// Reset at the start of each InRabbitHole; drives the every-N-loops gnome check.
			/// </summary>
			public int mNumStudyLoops = 0;
			/// <summary>
			/// Because tones are shared, the test flag is set on each one before the tones are
			/// offered, so names and descriptions match today. The session starts with the tone
			/// remembered from the last class, or the normal tone.
			/// </summary>
			public override void ConfigureInteraction()
			{
				base.ConfigureInteraction();
				foreach (AcademicCourse.AcademicCourseTone tone in sClassToneList)
				{
					tone.SetIsTest(Course.IsTest());
				}
				sNormalClassTone.SetIsTest(Course.IsTest());
				SetAvailableTones(sClassToneList);

				if (Actor.CareerManager.OccupationAsAcademicCareer.LastAcademicTone == null)
				{
					CurrentTone = sNormalClassTone;
				}
				else
				{
					CurrentTone = Actor.CareerManager.OccupationAsAcademicCareer.LastAcademicTone;
				}
			}

			private Sims3.SimIFace.ObjectSound mClassSound;

			public override string DefaultToneText
			{
				get { return sNormalClassTone.Name(); }
			}
			public override string DefaultToneDescription
			{
				get { return sNormalClassTone.Description(); }
			}

			/// <summary>
			/// Finishes a course cleanup that OnJobTimeout left to this interaction for Sims who
			/// stayed in class, and stops the class sound.
			/// </summary>
			public override void Cleanup()
			{
				if (Actor.IsSelectable)
				{
					Target.StopAmbientSounds(Target);
				}
				if (mCourse.HasTimedOut)
				{
					mCourse.Cleanup();
				}
				if (mClassSound != null)
				{
					mClassSound.Stop();
					mClassSound.Dispose();
					mClassSound = null;
				}
				base.Cleanup();
			}

			public bool IsTakingSimToWork()
			{
				return mIsTakingSimToWorkLocation;
			}

			public void SetTakingSimToWork()
			{
				mIsTakingSimToWorkLocation = true;
			}
		}

		/// <summary>
		/// Test-day version: the same definition rules, except that a test day is required. After
		/// leaving, it plays a pass or fail reaction chosen by whether the Sim has
		/// WithFlyingColors.
		/// </summary>
		public class TakeTestInRabbitHole : AttendUniversityClassInRabbitHole
		{
			public sealed class TakeTestDefinition : InteractionDefinition<Sim, RabbitHole, TakeTestInRabbitHole>
			{
				private AcademicCourse mCourse;
				public TakeTestDefinition()
				{ }
				// use this constructor to create a custom (not cached_) definition
				public TakeTestDefinition(AcademicCourse course)
				{
					mCourse = course;
				}

				protected override bool Test(Sim actor, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (actor.CareerManager.Occupation is AcademicCareer && mCourse != null && mCourse.Lot == target.RabbitHoleProxy.LotCurrent && mCourse.IsTest() == true)
					{
						return true;
					}
					else
					{
						return false;
					}
				}

				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					TakeTestInRabbitHole instance = base.CreateInstance(ref parameters) as TakeTestInRabbitHole;
					instance.SetCourse(mCourse);
					return instance;
				}

				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					if (mCourse == null)
						return "Error, can't find the course for this interaction!  Tell Pat Morrow.";

					return mCourse.JobInteractionName;
				}

				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, RabbitHole target, List<InteractionObjectPair> results)
				{
					if (actor.CareerManager.Occupation != null)
					{
						AcademicCourse course = actor.CareerManager.Occupation.FindJobForLot(target.LotCurrent, true) as AcademicCourse;
						if (course != null)
						{
							results.Add(new InteractionObjectPair(new TakeTestDefinition(course), target));
						}
					}
				}
			}

			public static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new TakeTestDefinition();

			/// <summary>
			/// The animation outcome is taken from the buff, which InRabbitHole adds on a pass.
			/// </summary>
			protected override bool AfterExitingRabbitHole()
			{
				EnterStateMachine("FinalExamReaction", "Enter", "x");
				bool passed = Actor.BuffManager.HasElement(BuffNames.WithFlyingColors);
                if( passed )
                {
				    AnimateSim("SuccessExit");
                }
                else
                {
				    AnimateSim("FailExit");
                }
				return true;
			}
		}

		/// <summary>
		/// Paid study session offered in the evening to students of the listed degrees.
		/// </summary>
		public sealed class AttendAfterHoursStudyService : RabbitHole.RabbitHoleInteraction<Sim, RabbitHole>
		{
			[Tunable]
			[TunableComment("Hour that the after hours studying becomes available")]
			public static float kStartAvailibilityTime = 18.0f;
			[Tunable]
			[TunableComment("Hour that the after hours studying becomes unavailable")]
			public static float kEndAvailibilityTime = 23.0f;
			[Tunable]
			[TunableComment("Cost of attending after hours study session")]
			public static int kCostOfStudySession = 30;
			[Tunable]
			[TunableComment("Length of the rabbit hole itneraction to study after hours in Minutes")]
			public static float kLengthOfStudySession = 60.0f;

			/// <summary>
			/// The definition offers the session only to Sims whose degree is in degrees.
			/// </summary>
			public static InteractionDefinition GetDefinition(List<AcademicDegreeNames> degrees)
			{
				return new Definition(degrees);
			}
			private Definition Def
			{
				get { return InteractionDefinition as Definition; }
			}
			private sealed class Definition : InteractionDefinition<Sim, RabbitHole, AttendAfterHoursStudyService>
			{
				public List<AcademicDegreeNames> mDegrees = new List<AcademicDegreeNames>();

				private Definition()
				{
				}
				public Definition(List<AcademicDegreeNames> degrees)
				{
					mDegrees = degrees;
				}

				/// <summary>
				/// Available when the family can pay, the clock is between kStartAvailibilityTime
				/// and kEndAvailibilityTime, and the Sim is enrolled in one of mDegrees.
				/// </summary>
				protected override bool Test(Sim a, RabbitHole target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.FamilyFunds < kCostOfStudySession)
					{
						return false;
					}
					if (SimClock.IsTimeBetweenTimes(kStartAvailibilityTime, kEndAvailibilityTime) == false)
					{
						return false;
					}

					if (a.CareerManager == null || a.CareerManager.OccupationAsAcademicCareer == null)
					{
						return false;
					}

					return mDegrees.Contains(a.CareerManager.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName);
				}

				public override string GetInteractionName(ref Sims3.Gameplay.Interactions.InteractionInstanceParameters parameters)
				{
					return Localization.LocalizeString("Gameplay/Abstracts/ScriptObject/AttendAfterHoursStudyService:InteractionName", new object[] { kCostOfStudySession });
				}
			}

			/// <summary>
			/// Sets a single timed stage of kLengthOfStudySession minutes before base
			/// configuration.
			/// </summary>
			public override void ConfigureInteraction()
			{
				TimedStage stage = new TimedStage(GetInteractionName(), kLengthOfStudySession, false, false, true);
				Stages = new List<Stage>(new Stage[] { stage });
				base.ConfigureInteraction();
			}

			protected override bool InRabbitHole()
			{
				// The fee is charged on entry, before it is known whether the session finishes.
				Actor.ModifyFunds(-kCostOfStudySession);
				StartStages();
				BeginCommodityUpdates();
				bool success = DoLoop(ExitReason.Default);
				EndCommodityUpdates(success);
				if (success)
				{
					// Completing the session grants one of two study buffs at random and reports
					// the event.
					BuffNames buff = RandomUtil.GetRandomObjectFromList(new BuffNames[] { BuffNames.StudiousStudier, BuffNames.StudyHolic });
					Actor.BuffManager.AddElement(buff, Origin.FromAfterHoursStudy);
					EventTracker.SendEvent(new AcademicEvent(EventTypeId.kAttendedAfterHoursStudySession, Actor, Actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName));
				}
				return success;
			}
		}
	}
}
