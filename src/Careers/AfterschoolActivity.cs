using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Careers
{
	[Persistable]
	public class AfterschoolActivity : IAfterschoolActivity
	{
		public AfterschoolActivity()
		{
		}

		public AfterschoolActivity(AfterschoolActivityType activityType)
		{
			CurrentActivityType = activityType;
			InitActivity();
		}

		public static bool IsTeenActivity(AfterschoolActivityType activityType)
		{
			// Every type other than Ballet and Scouts is treated as a teen activity, including any
			// type added later.
			if (activityType == AfterschoolActivityType.Ballet || activityType == AfterschoolActivityType.Scouts)
			{
				return false;
			}

			return true;
		}

		public static bool IsChildActivity(AfterschoolActivityType activityType)
		{
			if (!IsTeenActivity(activityType))
			{
				return true;
			}

			return false;
		}

		public static bool AddNewActivity(Sim actor, AfterschoolActivityType activityType)
		{
			School school = actor.School;

			// The first sign-up creates the list and skips the duplicate and child-club checks,
			// which are safe to skip while the list is still empty.
			if (school.AfterschoolActivities == null)
			{
				school.AfterschoolActivities = new List<AfterschoolActivity>();
			}
			else if (AlreadyHasChildActivity(actor) || HasAfterschoolActivityOfType(actor, activityType))
			{
				return false;
			}

			AfterschoolActivity newActivity = new AfterschoolActivity(activityType);
			school.AfterschoolActivities.Add(newActivity);
			string activityName = activityType.ToString();
			actor.ShowTNSIfSelectable(TNSNames.SignUpForAfterschoolActivityTNS, actor, null, null, actor.IsFemale, actor.IsFemale, actor.SimDescription, LocalizeString(actor, activityName), LocalizeString(actor, activityName + "Description"));
			actor.CareerManager.UpdateCareerUI();
			return true;
		}

		public static void RemoveActivityOfType(Sim actor, AfterschoolActivityType activityType)
		{
			List<AfterschoolActivity> activities = actor.School.AfterschoolActivities;

			if (activities != null)
			{
				AfterschoolActivity activityToRemove = null;

				foreach (AfterschoolActivity activity in activities)
				{
					if (activity.CurrentActivityType == activityType)
					{
						activityToRemove = activity;
						break;
					}
				}

				if (activityToRemove != null)
				{
					activities.Remove(activityToRemove);
				}

				actor.CareerManager.UpdateCareerUI();
			}
		}

		public static AfterschoolActivity GetAfterschoolActivityForToday(Sim actor)
		{
			School school = actor.School;

			if (school != null)
			{
				List<AfterschoolActivity> activities = school.AfterschoolActivities;

				if (activities == null)
				{
					return null;
				}

				foreach (AfterschoolActivity activity in activities)
				{
					// The first activity whose day flags include today is returned. Sign-up rules
					// forbid two activities sharing a day, so at most one should match.
					if ((activity.DaysForActivity & SimClock.CurrentDayOfWeek) != DaysOfTheWeek.None)
					{
						return activity;
					}
				}
			}

			return null;
		}

		public static bool HasAfterschoolActivityOnDays(Sim actor, DaysOfTheWeek daysToCheck)
		{
			School school = actor.School;

			if (school != null)
			{
				List<AfterschoolActivity> activities = school.AfterschoolActivities;

				if (activities != null)
				{
					foreach (AfterschoolActivity activity in activities)
					{
						if ((activity.DaysForActivity & daysToCheck) != DaysOfTheWeek.None)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public static bool HasAfterschoolActivityOfType(Sim actor, AfterschoolActivityType activity)
		{
			School school = actor.School;

			if (school != null)
			{
				List<AfterschoolActivity> activities = school.AfterschoolActivities;

				if (activities != null)
				{
					foreach (AfterschoolActivity existingActivity in activities)
					{
						if (existingActivity.CurrentActivityType == activity)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public static bool AlreadyHasChildActivity(Sim actor)
		{
			if (HasAfterschoolActivityOfType(actor, AfterschoolActivityType.Ballet) || HasAfterschoolActivityOfType(actor, AfterschoolActivityType.Scouts))
			{
				return true;
			}

			return false;
		}

		public static DaysOfTheWeek GetDaysForActivityType(AfterschoolActivityType activityType)
		{
			DaysOfTheWeek days = DaysOfTheWeek.None;

			switch (activityType)
			{
				case AfterschoolActivityType.ArtClub:
					days = CombineDaysFromTuningArray(kArtClubDays);
					break;
				case AfterschoolActivityType.Ballet:
					days = CombineDaysFromTuningArray(kBalletDays);
					break;
				case AfterschoolActivityType.Debate:
					days = CombineDaysFromTuningArray(kDebateDays);
					break;
				case AfterschoolActivityType.DramaClub:
					days = CombineDaysFromTuningArray(kDramaClubDays);
					break;
				case AfterschoolActivityType.MusicClub:
					days = CombineDaysFromTuningArray(kMusicClubDays);
					break;
				case AfterschoolActivityType.NewspaperClub:
					days = CombineDaysFromTuningArray(kNewspaperClubDays);
					break;
				case AfterschoolActivityType.Scouts:
					days = CombineDaysFromTuningArray(kScoutsDays);
					break;
				case AfterschoolActivityType.ShopClub:
					days = CombineDaysFromTuningArray(kShopClubDays);
					break;
				case AfterschoolActivityType.SportsClub:
					days = CombineDaysFromTuningArray(kSportsClubDays);
					break;
				case AfterschoolActivityType.StudyClub:
					days = CombineDaysFromTuningArray(kStudyClubDays);
					break;
			}

			return days;
		}

		public static string GetSpecialOutfitNameForType(bool isFemale, AfterschoolActivityType activityType)
		{
			string outfitName = string.Empty;

			switch (activityType)
			{
				case AfterschoolActivityType.Ballet:
					outfitName = isFemale ? "cfBodyEP4BalletTutu" : "cmBodyEP4Ballet";
					break;
				case AfterschoolActivityType.Scouts:
					outfitName = "cuBodyEP4Scout";
					break;
			}

			return outfitName;
		}

		/// <summary>
		/// The day flags are ORed together. An empty array gives None, so the activity never
		/// matches any day.
		/// </summary>
		private static DaysOfTheWeek CombineDaysFromTuningArray(DaysOfTheWeek[] dayArray)
		{
			DaysOfTheWeek combinedDays = DaysOfTheWeek.None;

			foreach (DaysOfTheWeek day in dayArray)
			{
				combinedDays |= day;
			}

			return combinedDays;
		}

		private void InitActivity()
		{
			switch (CurrentActivityType)
			{
				case AfterschoolActivityType.ArtClub:
					ActivitySkillNameList.Add(SkillNames.Painting);

					// Extra skills are added only when their expansion is installed. The primary
					// skill stays first either way.
					if (GameUtils.IsInstalled(ProductVersion.EP2))
					{
						ActivitySkillNameList.Add(SkillNames.Sculpting);
					}

					DaysForActivity = CombineDaysFromTuningArray(kArtClubDays);
					break;
				case AfterschoolActivityType.Ballet:
					ActivitySkillNameList.Add(SkillNames.Ballet);
					DaysForActivity = CombineDaysFromTuningArray(kBalletDays);
					break;
				case AfterschoolActivityType.Debate:
					ActivitySkillNameList.Add(SkillNames.Logic);
					DaysForActivity = CombineDaysFromTuningArray(kDebateDays);
					break;
				case AfterschoolActivityType.DramaClub:
					ActivitySkillNameList.Add(SkillNames.Charisma);
					DaysForActivity = CombineDaysFromTuningArray(kDramaClubDays);
					break;
				case AfterschoolActivityType.MusicClub:
					ActivitySkillNameList.Add(SkillNames.Guitar);

					if (GameUtils.IsInstalled(ProductVersion.EP3))
					{
						ActivitySkillNameList.Add(SkillNames.BassGuitar);
						ActivitySkillNameList.Add(SkillNames.Piano);
						ActivitySkillNameList.Add(SkillNames.Drums);
					}

					DaysForActivity = CombineDaysFromTuningArray(kMusicClubDays);
					break;
				case AfterschoolActivityType.NewspaperClub:
					ActivitySkillNameList.Add(SkillNames.Writing);

					if (GameUtils.IsInstalled(ProductVersion.EP1))
					{
						ActivitySkillNameList.Add(SkillNames.Photography);
					}

					DaysForActivity = CombineDaysFromTuningArray(kNewspaperClubDays);
					break;
				case AfterschoolActivityType.Scouts:
					ActivitySkillNameList.Add(SkillNames.Scouting);
					ActivitySkillNameList.Add(SkillNames.Fishing);
					DaysForActivity = CombineDaysFromTuningArray(kScoutsDays);
					break;
				case AfterschoolActivityType.ShopClub:
					ActivitySkillNameList.Add(SkillNames.Handiness);
					DaysForActivity = CombineDaysFromTuningArray(kShopClubDays);
					break;
				case AfterschoolActivityType.SportsClub:
					ActivitySkillNameList.Add(SkillNames.Athletic);
					DaysForActivity = CombineDaysFromTuningArray(kSportsClubDays);
					break;
				case AfterschoolActivityType.StudyClub:
					ActivitySkillNameList.Add(SkillNames.Homework);
					DaysForActivity = CombineDaysFromTuningArray(kStudyClubDays);
					break;
			}
		}

		public void StartAmbientSounds(Sim actor, RabbitHole rh)
		{
			StartAmbientSoundsForType(actor, rh, CurrentActivityType);
		}

		public static void StartAmbientSoundsForType(Sim actor, RabbitHole rh, AfterschoolActivityType activityType)
		{
			// Clearing first stops one club's sounds from stacking onto another's at the same
			// rabbit hole.
			rh.ClearAmbientSounds(rh);

			switch (activityType)
			{
				case AfterschoolActivityType.ArtClub:
					rh.AddAmbientSound("rhole_school_artclass_loop");
					rh.AddAmbientSound("rhole_school_artclass_oneshot");
					break;
				case AfterschoolActivityType.Ballet:
					rh.AddAmbientSound("rhole_school_ballet_loop");
					rh.AddAmbientSound("rhole_school_ballet_oneshot");
					break;
				case AfterschoolActivityType.Debate:
					rh.AddAmbientSound("rhole_school_debate_loop");
					rh.AddAmbientSound("rhole_school_debate_oneshot");
					break;
				case AfterschoolActivityType.DramaClub:
					rh.AddAmbientSound("rhole_school_drama_oneshot");
					break;
				case AfterschoolActivityType.MusicClub:
					rh.AddAmbientSound("rhole_school_music_oneshot");
					break;
				case AfterschoolActivityType.NewspaperClub:
					rh.AddAmbientSound("rhole_journal_loop");
					rh.AddAmbientSound("rhole_journal_oneshot");
					break;
				case AfterschoolActivityType.Scouts:
					rh.AddAmbientSound("rhole_school_scout_loop");
					rh.AddAmbientSound("rhole_school_scout_oneshot");
					break;
				case AfterschoolActivityType.ShopClub:
					rh.AddAmbientSound("rhole_school_shop_loop");
					rh.AddAmbientSound("rhole_school_shop_oneshot");
					break;
				case AfterschoolActivityType.SportsClub:
					rh.AddAmbientSound("rhole_school_sports_loop");
					rh.AddAmbientSound("rhole_school_sports_oneshot");
					break;
				case AfterschoolActivityType.StudyClub:
					rh.AddAmbientSound("rhole_school_study_loop");
					rh.AddAmbientSound("rhole_school_study_oneshot");
					break;
			}

			rh.StartAmbientSounds(actor, rh);
		}

		public static string LocalizeString(Sim actor, string name, params object[] parameters)
		{
			// A null actor falls back to the non-female form of the string.
			return Localization.LocalizeString((actor != null) && actor.IsFemale, sLocalizationKey + ":" + name, parameters);
		}

		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}


		private float GetGainRateForSkill(Sim actor, SkillNames skillName)
		{
			int skillLevel = 0;
			float skillGainRateBasedOnLevel = 0;
			skillLevel = actor.SkillManager.GetSkillLevel(skillName);
			// Each gain-rate table has ten entries, so the level is clamped to 0..9 to keep the
			// lookup inside the array, whatever the skill's real maximum is. Any skill not listed
			// below falls through with a rate of 0.
			skillLevel = MathUtils.Clamp(skillLevel, 0, 9);
			Boolean afterschoolActivityIsAChildActivity = false;

			if (skillName == SkillNames.Ballet)
			{
				skillGainRateBasedOnLevel = kSkillGainRateBallet[skillLevel];
				afterschoolActivityIsAChildActivity = true;
			}
			else if (skillName == SkillNames.Scouting)
			{
				skillGainRateBasedOnLevel = kSkillGainRateScouting[skillLevel];
				afterschoolActivityIsAChildActivity = true;
			}
			else if (skillName == SkillNames.Athletic)
			{
				skillGainRateBasedOnLevel = kSkillGainRateAthletic[skillLevel];
			}
			else if (skillName == SkillNames.BassGuitar)
			{
				skillGainRateBasedOnLevel = kSkillGainRateBassGuitar[skillLevel];
			}
			else if (skillName == SkillNames.Charisma)
			{
				skillGainRateBasedOnLevel = kSkillGainRateCharisma[skillLevel];
			}
			else if (skillName == SkillNames.Drums)
			{
				skillGainRateBasedOnLevel = kSkillGainRateDrums[skillLevel];
			}
			else if (skillName == SkillNames.Fishing)
			{
				skillGainRateBasedOnLevel = kSkillGainRateFishing[skillLevel];
			}
			else if (skillName == SkillNames.Guitar)
			{
				skillGainRateBasedOnLevel = kSkillGainRateGuitar[skillLevel];
			}
			else if (skillName == SkillNames.Handiness)
			{
				skillGainRateBasedOnLevel = kSkillGainRateHandiness[skillLevel];
			}
			else if (skillName == SkillNames.Homework)
			{
				skillGainRateBasedOnLevel = kSkillGainRateHomework[skillLevel];
			}
			else if (skillName == SkillNames.Logic)
			{
				skillGainRateBasedOnLevel = kSkillGainRateLogic[skillLevel];
			}
			else if (skillName == SkillNames.Painting)
			{
				skillGainRateBasedOnLevel = kSkillGainRatePainting[skillLevel];
			}
			else if (skillName == SkillNames.Photography)
			{
				skillGainRateBasedOnLevel = kSkillGainRatePhotography[skillLevel];
			}
			else if (skillName == SkillNames.Piano)
			{
				skillGainRateBasedOnLevel = kSkillGainRatePiano[skillLevel];
			}
			else if (skillName == SkillNames.Sculpting)
			{
				skillGainRateBasedOnLevel = kSkillGainRateSculpting[skillLevel];
			}
			else if (skillName == SkillNames.Writing)
			{
				skillGainRateBasedOnLevel = kSkillGainRateWriting[skillLevel];
			}

			// Only Ballet and Scouting, the child skills, are rescaled by the aging-stage length.
			// Teen skill rates come straight from their table.
			if (afterschoolActivityIsAChildActivity)
			{
				AgingManager agingManager = AgingManager.Singleton;
				float stageLengthInStatDays = agingManager.AgingYearsToSimDays(agingManager.GetCurrentAgingStageLength(actor.SimDescription));
				float totalStageLengthInStatDays = SimClock.kDaysInWeek;
				// The divisor is this Sim's current stage length in weeks (the tunables' "number
				// of weeks a child activity will last"), clamped to
				// kMinChildSkillRateDivisor..kMaxChildSkillRateDivisor (default 1..4). For
				// example, a stage ratio of 2.5 divides a base rate of 3 down to 1.2, and a ratio
				// of 6 is capped at 4, giving 0.75.
				float divisor = MathUtils.Clamp(stageLengthInStatDays / totalStageLengthInStatDays, kMinChildSkillRateDivisor, kMaxChildSkillRateDivisor);
				skillGainRateBasedOnLevel /= divisor;
			}

			return skillGainRateBasedOnLevel;
		}

		public void StartSkillGainForActivity(Sim actor)
		{
			foreach (SkillNames skillName in ActivitySkillNameList)
			{
				float skillGainRateBasedOnLevel = GetGainRateForSkill(actor, skillName);
				actor.SkillManager.StartGainWithoutSkillMeter(skillName, skillGainRateBasedOnLevel, true);
			}

			//We need to save the skill level here for checking against when it's time to give a new painting
			SkillLevelAtStartOfActivity = actor.SkillManager.GetSkillLevel(ActivitySkillNameList[0]);
		}

		public void CheckForNewPainting(Sim actor)
		{
			//We only check for paintings on the Art Club activity
			if (CurrentActivityType != AfterschoolActivityType.ArtClub)
			{
				return;
			}

			//If a sim has successfully improved its Paint skill by practicing Art Club, then we give them a "free" painting
			if (actor.SkillManager.GetSkillLevel(ActivitySkillNameList[0]) > SkillLevelAtStartOfActivity)
			{
				PaintingSkill.PaintingQuality newPaintingQuality = PaintingSkill.PaintingQuality.Amazing;
				ResourceKey paintingKey;
				PaintingSkill.CanvasSize newPaintingSize = PaintingSkill.CanvasSize.Large;

				//Create 1 random painting of a random size
				newPaintingSize = (PaintingSkill.CanvasSize)RandomUtil.GetInt(0, 2);
				PaintingSkill.PickPainting(actor, SkillNames.Painting, OccupationNames.Undefined, newPaintingSize, out paintingKey, out newPaintingQuality);
				int paintingLevel = 0;
				PaintingSkill skill = actor.SkillManager.GetSkill<PaintingSkill>(SkillNames.Painting);

				if (skill != null)
				{
					// The count is read before NotifyPaintingComplete updates it, so that the
					// count plus one numbers the new painting.
					paintingLevel = skill.GetNumPaintingsPaintedPerSize(newPaintingSize);
					skill.NotifyPaintingComplete(actor, newPaintingQuality, newPaintingSize);
				}

				Simulator.ObjectInitParameters objectInitParams = new ImageObjectInitParameters(actor, paintingKey, paintingLevel + 1, newPaintingQuality, null, PaintingStyle.Painting);
				string canvasKey = "EaselCanvasPaintingSmall";

				switch (newPaintingSize)
				{
					case PaintingSkill.CanvasSize.Medium:
						canvasKey = "EaselCanvasPaintingMedium";
						break;
					case PaintingSkill.CanvasSize.Large:
						canvasKey = "EaselCanvasPaintingLarge";
						break;
				}

				IGameObject canvasObject = GlobalFunctions.CreateObjectOutOfWorld(canvasKey, ProductVersion.BaseGame, null, objectInitParams);

				if (canvasObject != null)
				{
					IImageObject image = (IImageObject)canvasObject;

					// This step sets the canvas to its final painting stage before it is added to
					// the inventory.
					image.SetPaintingStageMax();

					// If the inventory rejects the canvas, it is destroyed so that no out-of-world
					// object is left behind. The notification is shown only on success.
					if (!actor.Inventory.TryToAdd(canvasObject))
					{
						canvasObject.Destroy();
						canvasObject = null;
					}
					else
					{
						actor.ShowTNSIfSelectable(TNSNames.AfterschoolActivityGotPaintingTNS, actor, null, actor.SimDescription);
					}
				}
			}

			return;
		}

		public static void AddCompletedRecitalType(School school, AfterschoolActivityType activityType)
		{
			if (school != null)
			{
				if (school.CompletedAfterschoolActivityRecitals == null)
				{
					school.CompletedAfterschoolActivityRecitals = new List<AfterschoolActivityType>();
				}

				// Repeated calls can add the same type more than once. Lookups only test
				// membership, so duplicates have no effect.
				school.CompletedAfterschoolActivityRecitals.Add(activityType);
			}
		}

		public static bool HasCompletedRecitalForType(School school, AfterschoolActivityType activityType)
		{
			if (school != null)
			{
				List<AfterschoolActivityType> list = school.CompletedAfterschoolActivityRecitals;

				if (list != null)
				{
					return list.Contains(activityType);
				}
			}

			return false;
		}

		//This function is called after a sim has successfully completed an opportunity/audition step for a club
		public static void GiveActivityAuditionReward(Sim s, GameObject target, OpportunityNames oppGuid)
		{
			string key = string.Empty;

			switch (oppGuid)
			{
				case OpportunityNames.EP4_Activity_ScoutingAudition:
					key = "sculptureRewardWallBadge";
					break;
				case OpportunityNames.EP4_Activity_BalletAudition:
					key = "sculptureRewardBalletShoes";
					break;
				case OpportunityNames.EP4_Activity_MusicAudition:
					key = "sculptureRewardWallRecord";
					break;
				case OpportunityNames.EP4_Activity_ArtAudition:
					key = "paintingRewardCupcake2x1";
					break;
				case OpportunityNames.EP4_Activity_NewspaperAudition:
					key = "sculptureRewardWallFramedNewspaper";
					break;
				case OpportunityNames.EP4_Activity_DebateAudition:
					key = "sculptureRewardGavelToy";
					break;
				case OpportunityNames.EP4_Activity_DramaAudition:
					key = "PaintingRewardMoviePosterSigned";
					break;
				case OpportunityNames.EP4_Activity_ShopAudition:
					key = "sculptureRewardWallSawGolden";
					break;
				case OpportunityNames.EP4_Activity_SportsAudition:
					key = "SculptureRewardWallSportsJersey";
					break;
				default:
					return;
			}

			// Rewards are created out of the world and go straight into the inventory. If the add
			// fails, the object is destroyed.
			GameObject gameObject = GlobalFunctions.CreateObject(key, ProductVersion.EP4, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as GameObject;

			if (gameObject != null)
			{
				if (!s.Inventory.TryToAdd(gameObject))
				{
					gameObject.Destroy();
					gameObject = null;
				}
			}

			return;
		}

		//This function is called after a sim has successfully completed a recital step for a club. The recital is the last step and completes the activity.
		public static void GiveActivityRecitalReward(Sim s, GameObject target, OpportunityNames oppGuid)
		{
			School school = s.School;
			List<String> recitalReward = new List<string>();

			switch (oppGuid)
			{
				case OpportunityNames.EP4_Activity_ScoutingRecital:
					recitalReward.Add("sculptureRewardTrophyScout");
					AddCompletedRecitalType(school, AfterschoolActivityType.Scouts);
					break;
				case OpportunityNames.EP4_Activity_BalletRecital:
					recitalReward.Add("sculptureRewardTrophyBallet");
					AddCompletedRecitalType(school, AfterschoolActivityType.Ballet);
					break;
				// One teen recital covers every enrolled club. Each club is marked completed and
				// earns its own trophy, and clubs with no case here still get marked but receive
				// no trophy.
				case OpportunityNames.EP4_Activity_TeenRecital:
					// school is dereferenced here and below without a null check, so the caller
					// must have a School.
					List<AfterschoolActivity> activityList = school.AfterschoolActivities;

					if (activityList != null)
					{
						//We set this flag so that we know this is a teen who's finished the recital.
						//This helps with a logic check later on that makes sure the player can't sign up for a new club after the recital is completed
						school.HasCompletedTeenAfterschoolActivityRecital = true;

						foreach (AfterschoolActivity activity in activityList)
						{
							AddCompletedRecitalType(school, activity.CurrentActivityType);

							switch (activity.CurrentActivityType)
							{
								case AfterschoolActivityType.MusicClub:
									recitalReward.Add("sculptureRewardTrophyMusic");
									break;
								case AfterschoolActivityType.ArtClub:
									recitalReward.Add("sculptureRewardTrophyArtShow");
									break;
								case AfterschoolActivityType.NewspaperClub:
									recitalReward.Add("sculptureRewardTrophyNewspaper");
									break;
								case AfterschoolActivityType.Debate:
									recitalReward.Add("sculptureRewardTrophyDebate");
									break;
								case AfterschoolActivityType.DramaClub:
									recitalReward.Add("sculptureRewardTrophyDrama");
									break;
								case AfterschoolActivityType.ShopClub:
									recitalReward.Add("sculptureRewardTrophyShop");
									break;
								case AfterschoolActivityType.SportsClub:
									recitalReward.Add("sculptureRewardTrophySportsClub");
									break;
							}
						}
					}

					break;
				default:
					return;
			}

			foreach (String key in recitalReward)
			{
				GameObject gameObject = GlobalFunctions.CreateObject(key, ProductVersion.EP4, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, null) as GameObject;

				if (gameObject != null)
				{
					if (!s.Inventory.TryToAdd(gameObject))
					{
						gameObject.Destroy();
						gameObject = null;
					}
				}
			}

			//All activities are de-enrolled after the recital
			school.AfterschoolActivities = null;
			s.CareerManager.UpdateCareerUI();
		}

		//This is the check to see if the sim has maxed out their skills or is about to age up
		public static void CheckForSpecialEvent(Sim actor)
		{
			List<AfterschoolActivity> activities = actor.School.AfterschoolActivities;

			//This is a null check, but the skill managers or our school code should be reporting null and disenrolling the actor. I put the check here just in case.
			if (activities == null)
			{
				return;
			}

			OpportunityManager om = actor.OpportunityManager;
			Opportunity activeOpp = om.GetActiveOpportunity(OpportunityCategory.Special);

			// Any active Special-category opportunity blocks new offers, including ones unrelated
			// to clubs, because only one Special opportunity is handled at a time.
			if (activeOpp != null)
			{
				return;
			}

			SimDescription sd = actor.SimDescription;
			bool isActorChild = sd.Child;
			bool afterschoolRecitalOffered = false;

			//Check to see if the actor is a teen, and if we've already offered a recital opportunity
			if (!isActorChild)
			{
				// For teens, the recital is shared by every club they belong to, so one activity
				// already having been offered it suppresses recital and audition offers for all of
				// them.
				foreach (AfterschoolActivity activity in activities)
				{
					if (activity.HasHadRecitalOffered)
					{
						afterschoolRecitalOffered = true;
						break;
					}
				}
			}

			foreach (AfterschoolActivity activity in activities)
			{
				// The first listed skill is the club's primary skill; InitActivity always adds it
				// before any expansion-dependent extras.
				SkillNames skillName = activity.ActivitySkillNameList[0];
				Skill activitySkill = actor.SkillManager.GetElement(skillName);

				if (activitySkill != null)
				{
					AfterschoolActivityType activityType = activity.CurrentActivityType;

					//Cancel if this is the study club, we don't do recitals or auditions for that
					if (activityType == AfterschoolActivityType.StudyClub)
					{
						continue;
					}

					//Look up our opp names
					OpportunityNames recitalOppName = GetRecitalOppNameForActivityType(activityType);
					OpportunityNames auditionOppName = GetAuditionOppNameForActivityType(activityType);

					//If the actor is a child, we'll do things first if they are max level in their skill
					//We'll do the same check for teen but that can wait until the aging up check later on
					if (!afterschoolRecitalOffered)
					{
						if (isActorChild)
						{
							if (!activity.HasHadRecitalOffered && activitySkill.SkillLevel >= activitySkill.MaxSkillLevel)
							{
								bool recitalSuccessfullyOffered = om.AddOpportunityNow(recitalOppName, true, false);

								// A rejected offer is also recorded as offered, so a refused
								// recital is not offered again on later checks.
								if (recitalSuccessfullyOffered || (!recitalSuccessfullyOffered && sd.OpportunityHistory.HasRejectedOpportunity(recitalOppName)))
								{
									activity.HasHadRecitalOffered = true;
								}

								// Only one opportunity is handed out per call. For a child at max
								// skill the recital is tried first, and the method ends here
								// whether or not the offer succeeded.
								return; //return, because we only want 1 opportunity, and for kids the recital has priority
							}
						}
					}

					//Lots of variables to do the aging-related opportunity checks...
					//Gets the total age length for this stage for this actor
					AgingManager am = AgingManager.Singleton;
					float actorStageLengthInStatDays = am.AgingYearsToSimDays(am.GetCurrentAgingStageLength(sd));
					//Gets the actual amount of years the actor has been in this stage
					float actorYearsInCurrentStageInStatDays = am.AgingYearsToSimDays(sd.AgingYearsSinceLastAgeTransition);
					// This is the number of stat days left before aging up. For example, a 14-day
					// stage with 12 days elapsed leaves 2, which is at or below the default
					// kDaysBeforeAgingTrigger of 3.
					float actorYearsUntilAgingUpInStatDays = actorStageLengthInStatDays - actorYearsInCurrentStageInStatDays;
					// This is the share of the current stage already lived, as 0..100. For
					// example, 7 days into a 14-day stage gives 50, which meets the default
					// kPercentageOfAgeForTeenAudition of 50. A stage length of zero would divide
					// by zero here.
					float actorYearsInStageAsPercentage = (actorYearsInCurrentStageInStatDays * 100) / actorStageLengthInStatDays;
					bool agingCheckIsEnabled = am.Enabled;

					//Check to see if we're close to aging up. If we are, show recital, then audition
					if (!afterschoolRecitalOffered)
					{
						//Recital offered if this is a teen and close to aging up
						if (agingCheckIsEnabled == true)
						{
							// This branch runs for children as well as teens once they are near
							// aging up. It only runs while aging is enabled, because with aging
							// off the remaining-days value does not count down toward a real
							// age-up.
							if (!activity.HasHadRecitalOffered && actorYearsUntilAgingUpInStatDays <= kDaysBeforeAgingTrigger)
							{
								bool recitalSuccessfullyOffered = om.AddOpportunityNow(recitalOppName, true, false);

								if (recitalSuccessfullyOffered || (!recitalSuccessfullyOffered && sd.OpportunityHistory.HasRejectedOpportunity(recitalOppName)))
								{
									activity.HasHadRecitalOffered = true;
								}

								return; //return, because for teens the recital has priority and we know we won't need to do any further checks. We consider this a special type of check that gets a higher priority than an audition check.
							}
						}
					}

					//We define our check for the audition. We decide what kind of actor this is first (child, teen) then do our checks
					if (!activity.HasHadAuditionOffered)
					{
						bool auditionCheck = false;

						if (isActorChild)
						{
							//Hasn't had a recital offered, but has the skill level required for an audition? Good - offer the audition
							auditionCheck = (!activity.HasHadRecitalOffered && (activitySkill.SkillLevel >= kChildSkillLevelRequiredForAudition));
						}
						else
						{
							//Teens have a simple time based check but we also won't check this if a recital is offered
							auditionCheck = !afterschoolRecitalOffered && (agingCheckIsEnabled == true) && (actorYearsInStageAsPercentage >= kPercentageOfAgeForTeenAudition);
						}

						//If our aging up check succeeds, we offer the actor the chance to sign up for the audition
						if (auditionCheck)
						{
							bool auditionSuccessfullyOffered = om.AddOpportunityNow(auditionOppName, true, false);

							if (auditionSuccessfullyOffered || (!auditionSuccessfullyOffered && sd.OpportunityHistory.HasRejectedOpportunity(auditionOppName)))
							{
								activity.HasHadAuditionOffered = true;
							}
						}
					}
				}
			}
		}

		//This function ties each activity type to its corresponding opp IDs
		public static OpportunityNames GetAuditionOppNameForActivityType(AfterschoolActivityType activityType)
		{
			OpportunityNames oppName;

			switch (activityType)
			{
				case AfterschoolActivityType.ArtClub:
					oppName = OpportunityNames.EP4_Activity_ArtAudition;
					break;
				case AfterschoolActivityType.Ballet:
					oppName = OpportunityNames.EP4_Activity_BalletAudition;
					break;
				case AfterschoolActivityType.Debate:
					oppName = OpportunityNames.EP4_Activity_DebateAudition;
					break;
				case AfterschoolActivityType.DramaClub:
					oppName = OpportunityNames.EP4_Activity_DramaAudition;
					break;
				case AfterschoolActivityType.MusicClub:
					oppName = OpportunityNames.EP4_Activity_MusicAudition;
					break;
				case AfterschoolActivityType.NewspaperClub:
					oppName = OpportunityNames.EP4_Activity_NewspaperAudition;
					break;
				case AfterschoolActivityType.Scouts:
					oppName = OpportunityNames.EP4_Activity_ScoutingAudition;
					break;
				case AfterschoolActivityType.ShopClub:
					oppName = OpportunityNames.EP4_Activity_ShopAudition;
					break;
				case AfterschoolActivityType.SportsClub:
					oppName = OpportunityNames.EP4_Activity_SportsAudition;
					break;
				default:
					//set activity back to none becuase we don't have a type to check against
					oppName = OpportunityNames.Undefined;
					break;
			}

			return oppName;
		}

		//This function ties each activity type to its corresponding opp IDs
		public static OpportunityNames GetRecitalOppNameForActivityType(AfterschoolActivityType activityType)
		{
			OpportunityNames oppName;

			switch (activityType)
			{
				case AfterschoolActivityType.Ballet:
					oppName = OpportunityNames.EP4_Activity_BalletRecital;
					break;
				case AfterschoolActivityType.Scouts:
					oppName = OpportunityNames.EP4_Activity_ScoutingRecital;
					break;
				case AfterschoolActivityType.MusicClub:
				case AfterschoolActivityType.ArtClub:
				case AfterschoolActivityType.NewspaperClub:
				case AfterschoolActivityType.Debate:
				case AfterschoolActivityType.DramaClub:
				case AfterschoolActivityType.ShopClub:
				case AfterschoolActivityType.SportsClub:
					oppName = OpportunityNames.EP4_Activity_TeenRecital;
					break;
				default:
					//set activity back to none becuase we don't have a type to check against
					oppName = OpportunityNames.Undefined;
					break;
			}

			return oppName;
		}

		//This function returns the AfterschoolActivity opportunity that's currently active to us
		public static bool GetActivityTypeForCurrentOpportunity(Sim actor, ref AfterschoolActivityType activityType)
		{
			Opportunity activeOpp = actor.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Special);
			bool retValue = true;

			if (activeOpp == null)
			{
				return false;
			}

			OpportunityNames oppGuid = activeOpp.Guid;

			switch (oppGuid)
			{
				case OpportunityNames.EP4_Activity_MusicAudition:
					activityType = AfterschoolActivityType.MusicClub;
					break;
				case OpportunityNames.EP4_Activity_ArtAudition:
					activityType = AfterschoolActivityType.ArtClub;
					break;
				case OpportunityNames.EP4_Activity_NewspaperAudition:
					activityType = AfterschoolActivityType.NewspaperClub;
					break;
				case OpportunityNames.EP4_Activity_DebateAudition:
					activityType = AfterschoolActivityType.Debate;
					break;
				case OpportunityNames.EP4_Activity_DramaAudition:
					activityType = AfterschoolActivityType.DramaClub;
					break;
				case OpportunityNames.EP4_Activity_ShopAudition:
					activityType = AfterschoolActivityType.ShopClub;
					break;
				case OpportunityNames.EP4_Activity_SportsAudition:
					activityType = AfterschoolActivityType.SportsClub;
					break;
				case OpportunityNames.EP4_Activity_ScoutingRecital:
				case OpportunityNames.EP4_Activity_ScoutingAudition:
					activityType = AfterschoolActivityType.Scouts;
					break;
				case OpportunityNames.EP4_Activity_BalletRecital:
				case OpportunityNames.EP4_Activity_BalletAudition:
					activityType = AfterschoolActivityType.Ballet;
					break;
				default:
					retValue = false;
					break;
			}

			return retValue;
		}

		//Does a check to see if we have any School RabbitHoles on the residential network
		public static bool WorldHasSchoolRabbitHole()
		{
			List<RabbitHole> schools = RabbitHole.GetRabbitHolesOfType(RabbitHoleType.School);

			if (schools == null || schools.Count == 0)
			{
				return false;
			}

			return true;
		}

		//FUNCTION: Checks for a valid school
		// IF Game is currently quitting
		//    Bail out
		// End if
		// IF a world does not have a school rabbit hole currently
		//    Attempt to remove ALL after school activities from all sims in the active household
		// END IF
		// END FUNCTION
		public static void CheckForValidSchool()
		{
			if (GameStates.IsGameShuttingDown)
			{
				return;
			}

			if (!WorldHasSchoolRabbitHole())
			{
				Household house = Household.ActiveHousehold;

				if (house != null)
				{
					foreach (Sim actor in house.Sims)
					{
						School school = actor.School;

						if (school != null)
						{
							List<AfterschoolActivity> activities = school.AfterschoolActivities;

							if (activities != null)
							{
								// The lists are cleared rather than set to null, so the Sims keep
								// an empty list.
								activities.Clear();
							}
						}
					}
				}
			}
		}

		//FUNCTION: Does this activity conflict with any day that the actor is already working?
		// IF no school career exists
		//    Bail out
		// END IF
		// IF no job exists
		//    Bail out
		// END IF
		// Find out which days the former activity happens on and combine those days into a Daysoftheweek enum variable.
		// Use the bitwise and operator on the combined day enum variable from the former step and the current actor job to see if any of the days match.
		// IF there are no days that match
		//    Bail out
		// END IF
		// Get the school career finish time
		// Get the job start time
		// IF the school career finish time + the activity time + the buffer time between afterschool activities and a job starting is after the job start time
		//    Bail out. We don't allow actors to take jobs that would start inside the buffer time after any afterschool activities. This is to give actors more time to be able to make it to work ontime.
		// END IF
		// Bail out and return false if we're here
		// END FUNCTION
		public static bool DoesActivityConflictWithJob(Sim actor, AfterschoolActivityType activityToCheck)
		{
			School schoolCareer = actor.School;

			if (schoolCareer == null)
			{
				// With no school the answer is treated as a conflict, so the sign-up is refused.
				return true;
			}

			Career actorCareer = actor.OccupationAsCareer;

			if (actorCareer == null)
			{
				return false;
			}

			if ((GetDaysForActivityType(activityToCheck) & actorCareer.DaysOfWeekToWork) != DaysOfTheWeek.None)
			{
				// The activity is considered to end at school finish plus its length plus the
				// buffer. With the defaults, a school finish of 15.0 gives 15 + 2 + 0.9 = 17.9, so
				// any job starting before 17.9 on a shared day conflicts.
				float schoolEndTime = schoolCareer.CurLevel.FinishTime() + kAfterschoolActivityLength + kBufferTimeBetweenActivityAndJobStarting;

				if (schoolEndTime > actorCareer.StartTime)
				{
					return true;
				}
			}

			return false;
		}

		//This method checks to see if a career conflicts (i.e. time or days of the week) with an existing child or teen activity. It's used when showing the simpicker for jobs.
		public static bool DoesJobConflictWithActivities(Sim actor, Career career)
		{
			CareerLevel level1 = career.Level1;

			if (level1 == null)
			{
				return true;
			}

			School school = actor.School;

			if (school == null)
			{
				return true;
			}

			List<AfterschoolActivity> activities = school.AfterschoolActivities;

			if (activities != null)
			{
				// Downtown worlds use the level's downtown start time for the comparison.
				float jobStartTime = (GameUtils.IsDowntownWorld()) ? level1.DowntownStartTime : level1.StartTime;
				// The same end time is computed once here for every activity, since all clubs
				// start when school finishes.
				float afterschoolLeaveTimeByJobEndTime = school.CurLevel.FinishTime() + kAfterschoolActivityLength + kBufferTimeBetweenActivityAndJobStarting;

				foreach (AfterschoolActivity activity in activities)
				{
					if ((GetDaysForActivityType(activity.CurrentActivityType) & level1.DaysToWork) != DaysOfTheWeek.None)
					{
						if (afterschoolLeaveTimeByJobEndTime > jobStartTime)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public static bool MeetsCommonAfterschoolActivityRequirements(Sim actor, AfterschoolActivityType activityToCheck, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			SimDescription sd = actor.SimDescription;

			bool isTeen = sd.Teen;

			if (!(sd.Child || isTeen))
			{
				return false;
			}

			School school = actor.School;

			if (school == null)
			{
				return false;
			}

			if (sd.IsEnrolledInBoardingSchool())
			{
				return false;
			}

			if (!WorldHasSchoolRabbitHole())
			{
				return false;
			}

			if (HasAfterschoolActivityOfType(actor, activityToCheck))
			{
				return false;
			}

			// Only one club is allowed per weekday. Any overlap greys the option out with the
			// DayConflict tooltip.
			if (HasAfterschoolActivityOnDays(actor, GetDaysForActivityType(activityToCheck)))
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(actor.IsFemale, "DayConflict"));
				return false;
			}

			if (DoesActivityConflictWithJob(actor, activityToCheck))
			{
				return false;
			}

			//Pretty complex logic for teens because teens should only be able to sign up for 1 club (even if updated) but they also should be enrolled in 1 club at least before doing their recital
			if (isTeen)
			{
				// Once a teen has done the shared recital, no new club can be joined.
				if (school.HasCompletedTeenAfterschoolActivityRecital)
				{
					return false;
				}
			}

			if (HasCompletedRecitalForType(school, activityToCheck))
			{
				return false;
			}

			if (IsChildActivity(activityToCheck) && AlreadyHasChildActivity(actor))
			{
				return false;
			}

			//Get the total age length for this stage for this actor
			AgingManager am = AgingManager.Singleton;
			float actorStageLengthInStatDays = am.AgingYearsToSimDays(am.GetCurrentAgingStageLength(sd));
			//Gets the actual amount of years the actor has been in this stage
			float actorYearsInCurrentStageInStatDays = am.AgingYearsToSimDays(sd.AgingYearsSinceLastAgeTransition);
			float actorYearsUntilAgingUpInStatDays = actorStageLengthInStatDays - actorYearsInCurrentStageInStatDays;

			// Sign-ups are closed inside the same window that triggers the recital, so there is no
			// time to join a club and then miss its recital.
			if (actorYearsUntilAgingUpInStatDays <= kDaysBeforeAgingTrigger)
			{
				greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(actor.IsFemale, "AboutToAgeUp", new object[] { sd }));
				return false;
			}

			return true;
		}

		public static bool CanSimBeEnrolledInAnyAfterschoolActivity(Sim actor)
		{
			//Children
			if (actor.SimDescription.Child)
			{
				if (AlreadyHasChildActivity(actor))
				{
					return false;
				}

				//General case check, we just need a true/false answer
				GreyedOutTooltipCallback voidTooltipCallback = null;

				//All children just have the ballet and scouting activities, so let's use those to check
				if (MeetsCommonAfterschoolActivityRequirements(actor, AfterschoolActivityType.Ballet, ref voidTooltipCallback) ||
					MeetsCommonAfterschoolActivityRequirements(actor, AfterschoolActivityType.Scouts, ref voidTooltipCallback))
				{
					return true;
				}

				return false;
			}

			//Teens
			if (actor.SimDescription.Teen)
			{
				//Use the function above for the common checks, but run that for all Types
				foreach (AfterschoolActivityType atype in Enum.GetValues(typeof(AfterschoolActivityType)))
				{
					GreyedOutTooltipCallback voidTooltipCallback = null;

					if (MeetsCommonAfterschoolActivityRequirements(actor, atype, ref voidTooltipCallback))
					{
						return true;
					}
				}
			}

			//If we're here it must be some other life stage, so we just say no
			return false;
		}
		
		//This method is used when filling out the simpickerrow.
		public static bool IsValidSimForSimPicker(Sim actor, AfterschoolActivityType activityToCheck)
		{
			GreyedOutTooltipCallback tooltipCallback = null;

			if (!MeetsCommonAfterschoolActivityRequirements(actor, activityToCheck, ref tooltipCallback))
			{
				return false;
			}

			CASAgeGenderFlags age = actor.SimDescription.Age;
			bool activityIsAChildActivity = IsChildActivity(activityToCheck);
			bool actorIsChild = (age == CASAgeGenderFlags.Child);

			// The Sim must be selectable and the activity must match the Sim's age group;
			// otherwise it is left out of the picker.
			if (actor.IsSelectable && ((actorIsChild && activityIsAChildActivity) || (age == CASAgeGenderFlags.Teen && IsTeenActivity(activityToCheck))))
			{
				//We know they're a child or teen so the class will exist
				School school = actor.School;

				if (school != null && school.AfterschoolActivities != null)
				{
					//Child specific checks. An actor can really only be enrolled in one child activity - this is in addition to the one child-appropriate career the actor is also enrolled in.
					if (actorIsChild)
					{
						if (activityIsAChildActivity && !AlreadyHasChildActivity(actor))
						{
							return true;
						}

						//OR could be the child activity they're already enrolled in
						return false;
					}

					return true;
				}

				return true;
			}

			return false;
		}

		public static void CancelAllAfterschoolActivityOpportunities(Sim actor)
		{
			OpportunityManager om = actor.OpportunityManager;
			Opportunity activeOpp = om.GetActiveOpportunity(OpportunityCategory.Special);

			if (activeOpp != null)
			{
				switch (activeOpp.Guid)
				{
					case OpportunityNames.EP4_Activity_ArtAudition:
					case OpportunityNames.EP4_Activity_ScoutingAudition:
					case OpportunityNames.EP4_Activity_BalletAudition:
					case OpportunityNames.EP4_Activity_BalletRecital:
					case OpportunityNames.EP4_Activity_DebateAudition:
					case OpportunityNames.EP4_Activity_DramaAudition:
					case OpportunityNames.EP4_Activity_MusicAudition:
					case OpportunityNames.EP4_Activity_NewspaperAudition:
					case OpportunityNames.EP4_Activity_ScoutingRecital:
					case OpportunityNames.EP4_Activity_ShopAudition:
					case OpportunityNames.EP4_Activity_SportsAudition:
					case OpportunityNames.EP4_Activity_TeenRecital:
						// This cancels the whole Special category, and only when the active
						// opportunity is a club audition or recital.
						om.CancelOpportunityByCategory(OpportunityCategory.Special);
						break;
				}
			}

			return;
		}

		public static bool IsCurrentlyInAfterschoolActivity(Sim actor)
		{
			bool isInActivity = false;

			if (HasAfterschoolActivityOnDays(actor, SimClock.CurrentDayOfWeek))
			{
				float schoolFinishTime = actor.School.CurLevel.FinishTime();
				float activityFinishTime = schoolFinishTime + kAfterschoolActivityLength;

				if (SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, schoolFinishTime, activityFinishTime))
				{
					// Being inside the time window is not enough. The Sim must also be on the lot
					// of some school rabbit hole.
					ISchoolRabbitHole[] schools = Queries.GetObjects<ISchoolRabbitHole>();

					if (schools.Length > 0)
					{
						Lot currentLot = actor.LotCurrent;

						foreach (ISchoolRabbitHole schoolRabbitHole in schools)
						{
							RabbitHole rabbitHole = (RabbitHole)schoolRabbitHole;

							if (rabbitHole.RabbitHoleProxy.LotCurrent == currentLot)
							{
								isInActivity = true;
								break;
							}
						}
					}
				}
			}

			return isInActivity;
		}

		#region Variables
		public AfterschoolActivityType CurrentActivityType;

		DaysOfTheWeek mDaysForActivity;

		[TunableComment("How long after school activities last in hours")]
		[Tunable]
		public static float kAfterschoolActivityLength = 2.0f;

		[TunableComment("Percentage of the total stage length for the teen age when auditions should start being offered. (occurs after the next activity session is completed)")]
		[Tunable]
		public static float kPercentageOfAgeForTeenAudition = 50.0f;

		[TunableComment("Skill level required for a child to be offered an audition opportunity.")]
		[Tunable]
		public static int kChildSkillLevelRequiredForAudition = 2;

		[TunableComment("Number of days before aging up a recital will be triggered")]
		[Tunable]
		public static float kDaysBeforeAgingTrigger = 3.0f;
		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kBalletDays = new DaysOfTheWeek[] { DaysOfTheWeek.Monday, DaysOfTheWeek.Wednesday, DaysOfTheWeek.Friday };

		//Child Activity numbers
		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kScoutsDays = new DaysOfTheWeek[] { DaysOfTheWeek.Monday, DaysOfTheWeek.Tuesday, DaysOfTheWeek.Thursday };

		//Teen Activity numbers
		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kMusicClubDays = new DaysOfTheWeek[] { DaysOfTheWeek.Monday, DaysOfTheWeek.Wednesday };

		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kArtClubDays = new DaysOfTheWeek[] { DaysOfTheWeek.Monday, DaysOfTheWeek.Thursday };

		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kNewspaperClubDays = new DaysOfTheWeek[] { DaysOfTheWeek.Wednesday, DaysOfTheWeek.Friday };

		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kStudyClubDays = new DaysOfTheWeek[] { DaysOfTheWeek.Tuesday, DaysOfTheWeek.Thursday };

		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kDebateDays = new DaysOfTheWeek[] { DaysOfTheWeek.Monday, DaysOfTheWeek.Wednesday };

		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kDramaClubDays = new DaysOfTheWeek[] { DaysOfTheWeek.Tuesday, DaysOfTheWeek.Friday };

		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kShopClubDays = new DaysOfTheWeek[] { DaysOfTheWeek.Tuesday, DaysOfTheWeek.Wednesday };

		[TunableComment("Day of the week for this activity")]
		[Tunable]
		public static DaysOfTheWeek[] kSportsClubDays = new DaysOfTheWeek[] { DaysOfTheWeek.Thursday, DaysOfTheWeek.Friday };

		[TunableComment("Number of hours after any activity were we disallow taking a job that starts during this time. This is to give the teen enough time to get to work without penalty.")]
		[Tunable]
		public static float kBufferTimeBetweenActivityAndJobStarting = 0.9f;

		[TunableComment("Min value that child activity skill gain will be divided by, based on age slider settings. See Dana or Sam for more info before adjusting this. Roughly: The mininum number of weeks a child activity will last.")]
		[Tunable]
		public static float kMinChildSkillRateDivisor = 1.0f;

		[TunableComment("Max value that child activity skill gain will be divided by, based on age slider settings. See Dana or Sam for more info before adjusting this. Roughly: The maximum number of weeks a child activity will last.")]
		[Tunable]
		public static float kMaxChildSkillRateDivisor = 4.0f;

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateAthletic = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateBallet = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateBassGuitar = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateCharisma = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateDrums = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateFishing = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateGuitar = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateHandiness = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateHomework = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateLogic = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRatePainting = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRatePhotography = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRatePiano = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateScouting = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateSculpting = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		[TunableComment("Skill gain rate in points per sim minute for this skill, per level")]
		[Tunable]
		private static float[] kSkillGainRateWriting = new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

		public List<SkillNames> ActivitySkillNameList = new List<SkillNames>();

		public int SkillLevelAtStartOfActivity;

		/// <summary>
		/// The audition and recital flags live on each activity and are persisted with it, so
		/// offers are not repeated after a reload.
		/// </summary>
		bool HasHadAuditionOffered = false;

		private bool HasHadRecitalOffered = false;

		public DaysOfTheWeek DaysForActivity
		{
			get { return mDaysForActivity; }
			set { mDaysForActivity = value; }
		}

		private static readonly string sLocalizationKey = "Gameplay/Abstracts/Careers/AfterschoolActivity";
		#endregion

		#region IAfterschoolActivity
		public uint DayForActivityAsInt
		{
			get
			{
				return (uint)DaysForActivity;
			}
		}

		public string ActivityTypeAsString
		{
			get
			{
				return CurrentActivityType.ToString();
			}
		}

		public string GetActivityDaysAsString(ISimDescription simDesc)
		{
			DaysOfTheWeek combinedActivityDays = DaysOfTheWeek.None;
			
			//Simple run through all activities and check their days, combine the days into 1 enum
			foreach (IAfterschoolActivity activity in ((SimDescription)simDesc).GetAfterschoolActivities)
			{
				// The flags go through uint and int because the interface exposes days only as an
				// unsigned integer.
				DaysOfTheWeek activityDays = (DaysOfTheWeek)((int)activity.DayForActivityAsInt);
				combinedActivityDays |= activityDays;
			}

			return ParserFunctions.ParseDaysFlagFieldToString(combinedActivityDays);
		}

		public string GetWorkHoursText(ISimDescription simDesc)
		{
			float activityFinishTime = ((SimDescription)simDesc).SchoolFinishTime + kAfterschoolActivityLength;

			return ((SimDescription)simDesc).SchoolFinishTimeText + " - " + SimClockUtils.GetText(activityFinishTime);
		}

		public List<String> GetActivityNamesByDay(ISimDescription simDesc)
		{
			List<String> activities = new List<string>(7);

			// There are six slots, Monday through Saturday, and a seventh that is never filled.
			// Sunday is skipped below.
			for (int i = 0; i < 7; i++)
			{
				activities.Add(string.Empty);
			}

			//We run through all the activities and we store the name of each activity at every weekday index it takes place on
			foreach (IAfterschoolActivity activity in ((SimDescription)simDesc).GetAfterschoolActivities)
			{
				DaysOfTheWeek activityDays = (DaysOfTheWeek)((int)activity.DayForActivityAsInt);
				string name = Localization.LocalizeString("Gameplay/Abstracts/Careers/AfterschoolActivity:" + activity.ActivityTypeAsString);
				//So that activities don't overlap, we make sure each day only has one activity, if multiple activities exist then we have to overlap them and
				//this just isn't supported
				int dayCounter = 0;

				// This walks the enum's single-day values in declaration order, so dayCounter
				// lines up with the slots. If two activities share a day, the later one overwrites
				// the earlier.
				foreach (DaysOfTheWeek day in Enum.GetValues(typeof(DaysOfTheWeek)))
				{
					//Since I want to control what kinds of enums we support per character I check manually here then loop
					if (day != DaysOfTheWeek.None && day != DaysOfTheWeek.Sunday && day != DaysOfTheWeek.All)
					{
						if ((day & activityDays) != DaysOfTheWeek.None)
						{
							//This adds to each day of the week that the activity is available
							activities[dayCounter] = name;
						}

						dayCounter++;
					}
				}
			}

			return activities;
		}

		public bool IsDuringActivityTime(ISimDescription simDesc)
		{
			// The cast and CreatedSim are used without null checks, so this method expects a
			// SimDescription whose Sim is currently instantiated.
			SimDescription sd = simDesc as SimDescription;
			Sim actor = sd.CreatedSim;
			float schoolFinishTime = actor.CareerManager.School.FinishTime;
			// SimClock.IsTimeBetweenTimes is given only the start and end hours here, so it tests
			// the current hour of the day against the window from school finish to school finish
			// plus kAfterschoolActivityLength. For example, a finish of 15.0 with the default
			// length of 2.0 gives a window of 15.0 to 17.0.
			bool isPassedSchoolFinishTime = SimClock.IsTimeBetweenTimes(schoolFinishTime, schoolFinishTime + AfterschoolActivity.kAfterschoolActivityLength);

			if (HasAfterschoolActivityOnDays(actor, SimClock.CurrentDayOfWeek))
			{
				if (isPassedSchoolFinishTime)
				{
					return true;
				}
			}

			return false;
		}

		public string GetHeaderText(ISimDescription simDesc)
		{
			string actionText = string.Empty;

			//We do teens differently
			if (simDesc.Teen)
			{
				actionText = "TeenHUDCaption";
			}
			else
			{
				//We're going to check for the skill level of the activity the child has and set that to one of the 4 text variants:
				//None, Some, A Lot, A Whole Lot. It's a little Teen-like but more appropriate for children.
				//We keep our skill channels to their 0-3 channel for easy localization
				SimDescription sd = SimDescription.Find(simDesc.SimDescriptionId);

				if (sd != null)
				{
					Sim actor = sd.CreatedSim;

					if (actor != null)
					{
						SkillManager sm = actor.SkillManager;

						if (sm != null)
						{
							int balletOrscoutingCurrentLevel = 0;

							if (CurrentActivityType == AfterschoolActivityType.Scouts)
							{
								if (sm.HasElement(SkillNames.Scouting))
								{
									// The level is clamped to 0..3 to pick one of four text keys,
									// such as Scouts0 through Scouts3.
									balletOrscoutingCurrentLevel = MathUtils.Clamp(sm.GetElement(SkillNames.Scouting).SkillLevel, 0, 3);
								}

								//We're going to add these numbers for the current textkeys to clean it up and to make the narrative design stuff a little easier, since they can count the categories easily
								actionText = "Scouts" + balletOrscoutingCurrentLevel.ToString();
							}
							else
							{
								// Any child activity other than Scouts is treated as Ballet here.
								if (sm.HasElement(SkillNames.Ballet))
								{
									balletOrscoutingCurrentLevel = MathUtils.Clamp(sm.GetElement(SkillNames.Ballet).SkillLevel, 0, 3);
								}

								//We're going to add these numbers for the new textkeys to clean it up and to make the narrative design stuff a little easier, since they can count the categories easily
								actionText = "Ballet" + balletOrscoutingCurrentLevel.ToString();
							}
						}
					}
				}
			}

			return LocalizeString(simDesc.IsFemale, actionText);
		}

		public string GetHeaderTooltipText(ISimDescription simDesc)
		{
			string actionText = string.Empty;

			if (simDesc.Teen)
			{
				actionText = "TeenHeaderTooltipText";
			}
			else
			{
				if (CurrentActivityType == AfterschoolActivityType.Scouts)
				{
					actionText = "Scouts";
				}
				else
				{
					actionText = "Ballet";
				}
			}

			return LocalizeString(simDesc.IsFemale, actionText);
		}
		#endregion

	}
}
