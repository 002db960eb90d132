/*
 * Holds the university-era availability tests for social interactions: each public method takes
 * the same actor, target, topic, autonomy flag and tooltip-callback parameters and answers whether
 * an interaction is offered, succeeds or is rejected. The tests read traits, buffs, skills,
 * relationships, inventory, occupations and season weather. Several tests reuse one another. The
 * specific weather tests share a private helper that also accepts weather seen recently, and the
 * generic weather test gives way to them. Two professor tests set the greyed-out tooltip callback,
 * which a caller can show when the result is false. No test changes game state; the only side
 * effects are random rolls and tooltip assignment.
 */
namespace Sims3.Gameplay.Socializing
{
	using System;
	using System.Collections.Generic;
	using Sims3.SimIFace;
	using Sims3.UI.Controller;
	using Sims3.SimIFace.Enums;
	using Sims3.Gameplay;
	using Sims3.Gameplay.Abstracts;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.ActorSystems.Children;
	using Sims3.Gameplay.CelebritySystem;
	using Sims3.Gameplay.Controllers;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.CAS;
	using Sims3.Gameplay.Seasons;
	using Sims3.Gameplay.Skills;
	using Sims3.Gameplay.Utilities;
	using Sims3.Gameplay.Interfaces;

	public partial class SocialTest
	{
		/// <summary>
		/// Offered only when the actor's current lot holds a stand that is in the world and has
		/// room for two Sims. It returns true at the first such stand, and false when the lot has
		/// no stands at all.
		/// </summary>
		public static bool ChallengeToPieEatingContestTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			IPieEatingContestStand[] pieStands = actor.LotCurrent.GetObjects<IPieEatingContestStand>();
			foreach (IPieEatingContestStand standCheck in pieStands)
			{
				if (standCheck.InWorld && standCheck.HasRoomForSpecifiedNumberOfSims(2))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A hydrophobic target rules the contest out before any stands are looked at. The stand
		/// search then works exactly as in the pie contest test.
		/// </summary>
		public static bool ChallengeToAppleBobbingContestTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.HasTrait(TraitNames.Hydrophobic))
			{
				return false;
			}
			IAppleBobbingContestStand[] appleStands = actor.LotCurrent.GetObjects<IAppleBobbingContestStand>();
			foreach (IAppleBobbingContestStand standCheck in appleStands)
			{
				if (standCheck.InWorld && standCheck.HasRoomForSpecifiedNumberOfSims(2))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A true result here means the target rejects the challenge. A vegetarian target always
		/// rejects a hot dog contest, and so does a target carrying either the Stuffed or the
		/// Nauseous buff.
		/// </summary>
		public static bool IsChallengeHotDogContestSpecialReject(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.HasTrait(TraitNames.Vegetarian))
			{
				return true;
			}
			if (target.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Stuffed, BuffNames.Nauseous }))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A true result means the target rejects the challenge. Unlike the hot dog version, there
		/// is no trait check here, only the Stuffed and Nauseous buffs.
		/// </summary>
		public static bool IsChallengePieContestSpecialReject(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.BuffManager.HasAnyElement(new BuffNames[] { BuffNames.Stuffed, BuffNames.Nauseous }))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// With seasons disabled this always returns false. Otherwise the bound is inclusive, so a
		/// temperature exactly equal to kTalkAboutColdTempGate still allows the topic.
		/// </summary>
		public static bool TalkAboutColdTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (SeasonsManager.Enabled)
			{
				if (SeasonsManager.Temperature <= kTalkAboutColdTempGate)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This mirrors the cold test: it returns false with seasons off, and a temperature equal
		/// to kTalkAboutHeatTempGate passes.
		/// </summary>
		public static bool TalkAboutHeatTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (SeasonsManager.Enabled)
			{
				if (SeasonsManager.Temperature >= kTalkAboutHeatTempGate)
				{
					return true;
				}
			}
			return false;
		}

		public static bool TalkAboutRainTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return TalkAboutWeatherTest(Weather.Rain);
		}

		public static bool TalkAboutSnowTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return TalkAboutWeatherTest(Weather.Snow);
		}

		public static bool TalkAboutHailTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return TalkAboutWeatherTest(Weather.Hail);
		}

		public static bool TalkAboutFogTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return TalkAboutWeatherTest(Weather.Fog);
		}

		/// <summary>
		/// The current weather counts, and so does the same weather seen recently. For example,
		/// rain that has stopped still allows rain talk until kTalkAboutWeatherTimeOut hours have
		/// passed.
		/// </summary>
		private static bool TalkAboutWeatherTest(Weather weatherType)
		{
			if (SeasonsManager.Enabled)
			{
				if (SeasonsManager.CurrentWeather == weatherType)
				{
					return true;
				}
				return CanStillTalkAboutWeather(weatherType);
			}
			return false;
		}

		/// <summary>
		/// DateAndTime.Invalid marks a weather type with no recorded time stamp, and that case
		/// returns false. Otherwise the elapsed time is measured in hours. With a timeout of 4, fog
		/// last seen 3 hours ago gives true and fog seen 5 hours ago gives false.
		/// </summary>
		private static bool CanStillTalkAboutWeather(Weather weatherType)
		{
			DateAndTime last = SeasonsManager.GetLastWeatherTimeStampForType(weatherType);
			return (last != DateAndTime.Invalid && SimClock.ElapsedTime(TimeUnit.Hours, last) < kTalkAboutWeatherTimeOut);
		}

		/// <summary>
		/// This generic weather topic is the complement of the specific ones. It is blocked while
		/// fog, rain, snow or hail is current or still within its timeout, so it appears only when
		/// no specific weather topic is available. With seasons disabled it is always allowed.
		/// </summary>
		public static bool TalkAboutWeatherTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (!SeasonsManager.Enabled)
			{
				return true;
			}
			switch (SeasonsManager.CurrentWeather)
			{
				case Weather.Fog:
				case Weather.Rain:
				case Weather.Snow:
				case Weather.Hail:
					return false;
				default:
					if (CanStillTalkAboutWeather(Weather.Fog))
					{
						return false;
					}
					if (CanStillTalkAboutWeather(Weather.Rain))
					{
						return false;
					}
					if (CanStillTalkAboutWeather(Weather.Snow))
					{
						return false;
					}
					if (CanStillTalkAboutWeather(Weather.Hail))
					{
						return false;
					}
					return true;
			}
		}

		/// <summary>
		/// If either Sim is a zombie, the test fails before the weather is checked. Otherwise it
		/// needs seasons enabled and the snow level at exactly Deep.
		/// </summary>
		public static bool AskToMakeSnowmanProceduralTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsZombie || target.SimDescription.IsZombie)
			{
				return false;
			}
			else
			{
				return SeasonsManager.Enabled && SeasonsManager.CurrentSnowLevel == SnowLevel.Deep;
			}
		}

		/// <summary>
		/// Having the Science skill at any level is enough; the level itself is not checked.
		/// </summary>
		public static bool TestIsScientist(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SkillManager.HasElement(Sims3.Gameplay.Skills.SkillNames.Science))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The actor needs the Science skill. A missing relationship, or a rival or enemy one,
		/// blocks the test.
		/// </summary>
		public static bool TestInkBlot(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SkillManager.HasElement(Sims3.Gameplay.Skills.SkillNames.Science))
			{
				Relationship rel = Relationship.Get(actor, target, true);
				if (rel == null)
				{
					return false;
				}
				if (rel.CurrentLTR == LongTermRelationshipTypes.Rival || rel.CurrentLTR == LongTermRelationshipTypes.Enemy)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The negated less-than check means the actor's Science level must be at least
		/// LevelReqForDnaSample. SimBot targets are excluded even when the skill requirement is
		/// met.
		/// </summary>
		public static bool TestDnaSample(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sims3.Gameplay.Skills.ScienceSkill sci = (Sims3.Gameplay.Skills.ScienceSkill)actor.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.Science);
			bool flag1 = (sci != null && !(sci.SkillLevel < Sims3.Gameplay.Skills.ScienceSkill.TakeDnaSample.LevelReqForDnaSample));
			return (flag1 && !target.IsSimBot);
		}

		/// <summary>
		/// The result is a random roll whose chance grows with Science level, computed as
		/// TestSuccessRate plus level times SuccessRateSkillBonusPerLevel. For example, a base of
		/// 0.5 with a bonus of 0.05 at level 4 gives 0.7. An actor without the Science skill
		/// returns false without rolling.
		/// </summary>
		public static bool DnaFailureTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sims3.Gameplay.Skills.ScienceSkill science = (Sims3.Gameplay.Skills.ScienceSkill)actor.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.Science);
			if (science == null)
			{
				return false;
			}
			float chance = Sims3.Gameplay.Skills.ScienceSkill.TakeDnaSample.TestSuccessRate + (science.SkillLevel * Sims3.Gameplay.Skills.ScienceSkill.TakeDnaSample.SuccessRateSkillBonusPerLevel);
			return RandomUtil.RandomChance01(chance);
		}

		/// <summary>
		/// The actor's Science level must be at least LevelReqForStimulusResponseTest. A missing
		/// skill fails the test.
		/// </summary>
		public static bool TestStimulusResponseTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sims3.Gameplay.Skills.ScienceSkill sci = (Sims3.Gameplay.Skills.ScienceSkill)actor.SkillManager.GetElement(Sims3.Gameplay.Skills.SkillNames.Science);
			return (sci != null && !(sci.SkillLevel < Sims3.Gameplay.Skills.ScienceSkill.StimulusResponseTest.LevelReqForStimulusResponseTest));
		}

		public static bool TestIhaveASmartPhone(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.Inventory.Find<IPhoneSmart>() != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The trait check reads the target's traits, even though the variable is named for the
		/// actor. A target with none of the three influence traits is rejected. If the target's
		/// trait manager is null, the trait check is skipped. The relationship is fetched with
		/// false, and a null result counts as the social groups not being known yet.
		/// </summary>
		public static bool TestAskAboutSocialCircles(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			TraitManager actorTraits = target.TraitManager;
			if (actorTraits != null)
			{
				if (!actorTraits.HasAnyElement(new TraitNames[]
				{
					TraitNames.InfluenceNerd,
					TraitNames.InfluenceRebel,
					TraitNames.InfluenceSocialite,
				}))
				{
					return false;
				}
			}
			Relationship rel = Relationship.Get(actor, target, false);
			if (rel != null && rel.InformationAbout(target).IsSocialGroupsKnown)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Both Sims must have the Socialite influence skill at an unlock level of at least
		/// kSocialiteUnlockLevelRequired. The same local variable is reused for the target's skill
		/// after the actor passes.
		/// </summary>
		public static bool CanSchoolCheer(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sims3.Gameplay.Skills.InfluenceSkillSocialite skill = actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.InfluenceSkillSocialite>(Sims3.Gameplay.Skills.SkillNames.InfluenceSocialite);
			if (skill == null || skill.CurrentUnlockLevel < Sims3.Gameplay.Actors.Sim.PracticeSchoolCheer.kSocialiteUnlockLevelRequired)
			{
				return false;
			}
			skill = target.SkillManager.GetSkill<Sims3.Gameplay.Skills.InfluenceSkillSocialite>(Sims3.Gameplay.Skills.SkillNames.InfluenceSocialite);
			if (skill == null || skill.CurrentUnlockLevel < Sims3.Gameplay.Actors.Sim.PracticeSchoolCheer.kSocialiteUnlockLevelRequired)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Null actors and null trait managers return false instead of throwing.
		/// </summary>
		public static bool TestActorIsNerd(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor == null)
			{
				return false;
			}
			else if (actor.TraitManager == null)
			{
				return false;
			}
			else if (!actor.TraitManager.HasElement(TraitNames.InfluenceNerd))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A missing relationship counts as a failure here, not as "not enemies".
		/// </summary>
		public static bool SimsAreNotEnemies(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Relationship rel = Relationship.Get(actor, target, true);
			if (rel == null)
			{
				return false;
			}
			if (rel.CurrentLTR != LongTermRelationshipTypes.Rival && rel.CurrentLTR != LongTermRelationshipTypes.Enemy)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// This is the reverse of the ink blot relationship rule. Only a plant Sim actor qualifies,
		/// and only toward a rival or enemy target.
		/// </summary>
		public static bool TestPoisonKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsPlantSim)
			{
				Relationship rel = Relationship.Get(actor, target, true);
				if (rel == null)
				{
					return false;
				}
				if (rel.CurrentLTR == LongTermRelationshipTypes.Rival || rel.CurrentLTR == LongTermRelationshipTypes.Enemy)
				{
					return true;
				}
			}
			return false;
		}

		public static bool TestIsPlantSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (actor.SimDescription.IsPlantSim)
			{
				return true;
			}
			return false;
		}

		public static bool TestTargetIsPlantSim(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			if (target.SimDescription.IsPlantSim)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A null career or degree manager counts as having no completed degree.
		/// </summary>
		public static bool TargetHasSomeDegrees(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (target.CareerManager != null && target.CareerManager.DegreeManager != null && target.CareerManager.DegreeManager.HasCompletedAnyDegree());
		}

		/// <summary>
		/// A major counts when the degree manager holds at least one degree entry, completed or
		/// not.
		/// </summary>
		public static bool TargetHasSomeMajor(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (target.CareerManager != null && target.CareerManager.DegreeManager != null && target.CareerManager.DegreeManager.GetDegreeEntries().Count > 0);
		}

		/// <summary>
		/// Built as the plain negation, so a target with no career or degree manager passes.
		/// </summary>
		public static bool TargetHasNoDegrees(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !TargetHasSomeDegrees(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		public static bool TargetHasNoMajor(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !TargetHasSomeMajor(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
		}

		/// <summary>
		/// The random roll happens only for actors with the SociallyAwkward trait, because the
		/// &amp;&amp; short-circuits.
		/// </summary>
		public static bool SociallyAwkwardChanceTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.TraitManager.HasElement(TraitNames.SociallyAwkward) && RandomUtil.RandomChance(kChanceOfSociallyAwkwardSocials);
		}

		/// <summary>
		/// The actor must be the organizer of a protest, and that protest must accept the target
		/// for canvassing.
		/// </summary>
		public static bool CanHandOutFlyerForProtest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Situations.ImprovedProtestSituation protestSituation = Sims3.Gameplay.Situations.ImprovedProtestSituation.FindProtestByOrganizer(actor);
			if (protestSituation != null && protestSituation.CanCanvassSim(target))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the target's buff is checked; the actor's state plays no part.
		/// </summary>
		public static bool DidSimRecentlyGraduate(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.BuffManager.HasElement(BuffNames.IGraduatedFromUniversity);
		}

		/// <summary>
		/// Needs an upcoming test in the actor's academic career, checked through IsTestComingUp,
		/// and the StolenTestAnswers buff on the actor.
		/// </summary>
		public static bool TestOfferTestAnswers(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (IsTestComingUp(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && actor.BuffManager.HasElement(BuffNames.StolenTestAnswers));
		}

		/// <summary>
		/// Adds a funds condition to the offer test: the target's family funds must be at least
		/// kTestAnswersPrice. An amount exactly equal to the price passes.
		/// </summary>
		public static bool CanSellTestAnswers(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (IsTestComingUp(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback) && actor.BuffManager.HasElement(BuffNames.StolenTestAnswers) && target.FamilyFunds >= SocialCallback.kTestAnswersPrice);
		}

		/// <summary>
		/// Any occupation that is not an AcademicCareer, including none at all, gives false.
		/// </summary>
		public static bool IsTestComingUp(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sims3.Gameplay.Academics.AcademicCareer career = actor.Occupation as Sims3.Gameplay.Academics.AcademicCareer;
			return (career != null && career.IsTestComingUp());
		}

		/// <summary>
		/// This checks the target's buff; SimHasGotAwayWithIt checks the actor's.
		/// </summary>
		public static bool TalkingToSimWhoGotAwayWithIt(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return target.BuffManager.HasElement(BuffNames.GotAwayWithIt);
		}

		public static bool SimHasGotAwayWithIt(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.BuffManager.HasElement(BuffNames.GotAwayWithIt);
		}

		/// <summary>
		/// Checks whether the actor, not the target, is graduating. A missing graduation rabbit
		/// hole, or one that does not implement IHandleUniversityGraduation, gives false.
		/// </summary>
		public static bool TestInviteSimToAttendGraduation(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			bool returnValue = false;
			IHandleUniversityGraduation handler = Sims3.Gameplay.Academics.CollegeGraduation.GetGraduationRabbitHole() as IHandleUniversityGraduation;
			if (handler != null)
			{
				returnValue = handler.IsSimGraduating(actor.SimDescription);
			}
			return returnValue;
		}

		/// <summary>
		/// While the actor carries AskedSimToAttendClass, the interaction stays unavailable.
		/// </summary>
		public static bool CanAskSimToAttendClass(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return !actor.BuffManager.HasElement(BuffNames.AskedSimToAttendClass);
		}

		/// <summary>
		/// The megaphone lookup always runs; after that, the Sims must be strangers and the
		/// celebrity rules must allow them to socialize.
		/// </summary>
		public static bool TestLoudIntro(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			bool megaPhone = actor.Inventory.ContainsType(typeof(IMegaphone), 1);
			return Relationship.AreStrangers(actor, target) && megaPhone && CelebrityManager.CanSocialize(actor, target);
		}

		public static bool EitherHasPreparingForUniversityBuff(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (actor.BuffManager.HasElement(BuffNames.PreparingForUniversity) || target.BuffManager.HasElement(BuffNames.PreparingForUniversity));
		}

		public static bool ActorHasPreparingForUniversityBuff(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return (actor.BuffManager.HasElement(BuffNames.PreparingForUniversity));
		}

		/// <summary>
		/// The callback is assigned only once the target is known to be a professor. It therefore
		/// accompanies a false result caused by a degree mismatch. Earlier failures leave the
		/// caller's callback unchanged.
		/// </summary>
		public static bool AskForExtraCreditTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Are we a university world?
			if (!GameUtils.IsUniversityWorld())
			{
				return false;
			}

			// Are we both the same degree?
			if (target.OccupationAsAcademicCareer != null && actor.OccupationAsAcademicCareer != null && target.OccupationAsAcademicCareer.IsProfessor)
			{
				greyedOutTooltipCallback = new GreyedOutTooltipCallback(TargetIsNotProfessorTooltip);
				return target.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName ==
				       actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName;
			}
			return false;
		}

		/// <summary>
		/// Resolves the localized text for the tooltip set by AskForExtraCreditTest, with no format
		/// arguments.
		/// </summary>
		private static string TargetIsNotProfessorTooltip()
		{
			return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:NotProfessorTooltip", new object[0]);
		}

		/// <summary>
		/// Same rule as the extra-credit test, with one more condition: the actor's term must have
		/// started. A false result caused by a different degree carries the wrong-professor
		/// tooltip.
		/// </summary>
		public static bool EnquireAboutGradeTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			// Are we a university world?
			if (!GameUtils.IsUniversityWorld())
			{
				return false;
			}

			// Are we both the same degree?
			if (target.OccupationAsAcademicCareer != null && actor.OccupationAsAcademicCareer != null && actor.OccupationAsAcademicCareer.HasTermStarted && target.OccupationAsAcademicCareer.IsProfessor)
			{
				greyedOutTooltipCallback = new GreyedOutTooltipCallback(TargetIsNotCorrectProfessor);
				return target.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName == actor.OccupationAsAcademicCareer.DegreeInformation.AcademicDegreeName;
			}
			return false;
		}

		private static string TargetIsNotCorrectProfessor()
		{
			return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:NotCorrectProfessor", new object[0]);
		}

		/// <summary>
		/// The count comes from the actor's household. If the target lives there too, one extra
		/// member is required. For example, a three-member household including the target passes,
		/// while two members including the target fail.
		/// </summary>
		public static bool isRoommateOrInHouseholdNotTarget(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
		     List<Sim> simList = actor.Household.CurrentMembers.SimList;
             
		     int minMembersRequired = 2;
			if (actor.Household == target.Household)
			{
				minMembersRequired = 3;// at least 3 because target would be 1, but we still need someone else as well to avoid castoff
			}
			return (simList.Count >= minMembersRequired);
		}

		/// <summary>
		/// Math.Max clamps a negative skill level to 0. A Sim with level -1 therefore uses
		/// SocialiteSuccessRates[0], and a Sim at level 3 uses entry 3.
		/// </summary>
		public static bool ChanceFriendWillEndorseCoolness(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			int socialiteSkillLevel = Math.Max(actor.SkillManager.GetSkillLevel(SkillNames.InfluenceSocialite), 0);
			return RandomUtil.RandomChance(Sims3.Gameplay.Actors.Sim.AskToEndorseCoolness.SocialiteSuccessRates[socialiteSkillLevel]);
		}

		/// <summary>
		/// Any LastStudiedDegree other than zero counts as having studied before.
		/// </summary>
		public static bool HasAttendedUniversityBefore(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			return actor.SimDescription.LastStudiedDegree != 0;
			}

			public static bool TestHasGeniusIQBuff(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return actor.BuffManager.HasElement(BuffNames.GeniusIQ);
				}

				/// <summary>
				/// The actor must be standing or in a socializing posture. Neither Sim may be
				/// carrying a child, and the actor must hold a sketch book.
				/// </summary>
				public static bool TestCanSketchTarget(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if ((!actor.Posture.Satisfies(CommodityKind.Standing, null)) && (!actor.Posture.Satisfies(CommodityKind.PostureSocializing, null)))
					{
						return false;
					}
					if (actor.Posture is CarryingChildPosture || target.Posture is CarryingChildPosture)
					{
						return false;
					}
					ISketchBook book = actor.Inventory.Find<ISketchBook>();
					if(book == null)
					{
						return false;
					}
					return true;
				}

				/// <summary>
				/// Runs the same posture, child-carrying and sketch book checks as
				/// TestCanSketchTarget. It then also excludes teens and younger on either side, and
				/// requires that the target can switch to a naked outfit for sketching.
				/// </summary>
				public static bool TestCanSketchTargetNude(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if ((!actor.Posture.Satisfies(CommodityKind.Standing, null)) && (!actor.Posture.Satisfies(CommodityKind.PostureSocializing, null)))
					{
						return false;
					}
					if (actor.Posture is CarryingChildPosture || target.Posture is CarryingChildPosture)
					{
						return false;
					}
					ISketchBook book = actor.Inventory.Find<ISketchBook>();
					if(book == null)
					{
						return false;
					}
					if ((actor.SimDescription.TeenOrBelow) || (target.SimDescription.TeenOrBelow)) 
					{
						return false;
					}
					if (!CanSimSwitchToNakedOutfitForSketching(target))
					{
						return false;
					}
					return true;
				}
	}
}
