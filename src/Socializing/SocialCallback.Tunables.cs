/*
 * Holds the tunable numbers and a group of social callbacks for the socializing system. Each
 * callback has the same shape (actor, target, interaction name, topic, interaction) and applies
 * one social's effect when it runs. Those effects include granting or streaming skill points,
 * stamping a relationship, queuing a follow-up interaction, showing a notification or speech
 * balloon, or sending an event. The two text functions return a localized line chosen from the
 * actor's traits and gender. Most fields are tunable values read by the callbacks, and the Get To
 * Know Sprite start callback needs a later matching end callback to stop the skill gain it begins.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.RealEstate;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.ThoughtBalloons;
// disable obsolete warning
#pragma warning disable 612,618 
namespace Sims3.Gameplay.Socializing
{
	public partial class SocialCallback
	{

		/// <summary>
		/// Names the three ways a tomb mummy attack can end; the enum carries no logic of its own
		/// here.
		/// </summary>
		public enum MummyAttackResults
		{
			GiveCurse,
			KnockOut,
			TookMummySnacks
		}

		/// <summary>
		/// Stress removed per hour while a massage is received; 50 per hour means a two-hour
		/// massage removes 100.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Stress loss per hour.  Description:  Receiving a massage causes this much stress loss per hour.")]
		private static float kMassageDestressAmountPerHour = 50f;

		/// <summary>
		/// Kept negative so the breakup lowers the relationship; a positive value here would raise
		/// liking instead.
		/// </summary>
		[TunableComment("LTR hit for sims that break up from being asked by another sim.")]
		[Tunable]
		private static float kBreakUpLTRFromBeingAsked = -20f;

		[TunableComment("How high your liking needs to be with one of the divorcees to get the witnessed divorce debuff .")]
		[Tunable]
		private static float kWitnessDivorceThreshold = 30f;

		/// <summary>
		/// Chance on a 0 to 1 scale, so 0.60 reads as 60 percent; compare it with a roll in the
		/// same range.
		/// </summary>
		[Tunable]
		[TunableComment("Tomb Mummy Attack: Base chance for mummy victory. Value: 0.0 - 1.0")]
		private static float kTombMummyAttackBaseVictoryChance = 0.60f;

		[TunableComment("Tomb Mummy Attack: If the mummy wins the attack, the chance the loser will get mummys curse. If this chance fails, the loser will be knocked out.  Value: 0.0 - 1.0")]
		[Tunable]
		private static float kTombMummyAttackMummysCurseChance = 0.40f;

		[TunableComment("Tomb Mummy Attack: If the mummy wins the attack, the chance it'll return to its sarcophagus.  If chance fails, the mummy will wander.  Value: 0.0 - 1.0")]
		[Tunable]
		private static float kTombMummyAttackReturnToSarcophagusChance = 0.50f;

		/// <summary>
		/// Mood value of the fear buff; it must stay negative to count as a bad mood effect.
		/// </summary>
		[Tunable]
		[TunableComment("Range: Negative integer. Strength of the fear buff after losing a fight with the mummy.")]
		private static int kTombMummyAttackFearBuffMoodValue = -30;
		[Tunable]
		[TunableComment("Fun gain for accepting Be Frisky interaction")]
		private static int kBeFriskyFunGain = 10;

		[TunableComment("Chance of pet with piggy trait hacking after feed treat social")]
		[Tunable]
		private static int kFeedTreatChanceHack = 50;

		[Tunable]
		[TunableComment("Hunger Gain from Feed Treat social")]
		private static int kFeedTreatHungerGain = 5;

		[TunableComment("Fun Gain from Feed Treat social")]
		[Tunable]
		private static int kFeedTreatFunGain = 10;

		/// <summary>
		/// Read together with kFeedTreatSocialMultiplierScoreRange by index: hunger at -80 pairs
		/// with multiplier 2, and hunger at 0 pairs with multiplier 1. Both arrays must keep the
		/// same length.
		/// </summary>
		[Tunable]
		[TunableComment("Range [-100,100] Hunger Motive score at which to apply corresponding scoring multiplier")]
		public static int[] kFeedTreatSocialMultiplierMotiveRange = new int[2]
		{
			-80,
			0
		};

		/// <summary>
		/// Entry n is the multiplier for entry n of kFeedTreatSocialMultiplierMotiveRange, so the
		/// hungrier pet (index 0) scores the treat social twice as high.
		/// </summary>
		[Tunable]
		[TunableComment("Range [0,1+] Social score multiplier to apply at corresponding Hunger motive levels")]
		public static float[] kFeedTreatSocialMultiplierScoreRange = new float[2]
		{
			2f,
			1f
		};

		[TunableComment("Chance of Stretching after Rub Belly Social")]
		[Tunable]
		private static int kRubBellyChanceStretch = 40;

		[Tunable]
		[TunableComment("Fun Gain for pet from Lick Sim social")]
		private static int kLickSimFunGain = 10;

		[TunableComment("Hygiene Gain for sim from Lick Sim social")]
		[Tunable]
		private static int kLickSimHygieneGain = 10;

		[TunableComment("Hygiene Gain for Pet from being brushed")]
		[Tunable]
		private static int kBrushPetHygieneGain = 50;

		[TunableComment("Amount the hairball count decreases on a brushed cat.")]
		[Tunable]
		private static int kBrushPetHairballCountDelta = -1;

		/// <summary>
		/// Chance on a 0 to 1 scale, unlike the 0 to 100 percentages used further down this file.
		/// </summary>
		[Tunable]
		[TunableComment("Range 0-1. Chance of toddler crying after tackle interaction")]
		private static float kChanceToddlerCryingAfterTackle = 0.5f;

		[TunableComment("Time for toddler to cry if they do so after tackle interaction")]
		[Tunable]
		private static float kCryingAfterTackleDuration = 10f;

		[TunableComment("Range 0-1. Chance of sim upset after tackle interaction")]
		[Tunable]
		private static float kChanceSimUpsetAfterTackle = 0.5f;

		[TunableComment("Fun Gain for pet from tackle Sim social")]
		[Tunable]
		private static int kTackleSimFunGain = 10;

		[Tunable]
		[TunableComment("Fun Gain for pet and sim from play have fun social")]
		private static int kPlayHaveFunMotiveFunGain = 25;

		/// <summary>
		/// Energy change of -50 applied to the dog through a CommodityChange; only the commodity
		/// kind and the -50 amount are meant to be tuned here.
		/// </summary>
		[TunableComment("Energy Loss for dog from playing tug of war")]
		[Tunable]
		private static CommodityChange kTugOfWarEnergyCommodityUpdate = new CommodityChange(CommodityKind.Energy, 0f, false, -50f, OutputUpdateType.First, false, true, UpdateAboveAndBelowZeroType.Either);

		/// <summary>
		/// Percentage on a 0 to 100 scale, so 50 means half the time; any roll against it must use
		/// the same scale.
		/// </summary>
		[TunableComment("Range: 0 - 100. Chance clueless dogs will bring old newspaper when Asked To Bring Newspaper.")]
		[Tunable]
		private static float kChanceCluelessDogBringOldNewspaperWhenAsked = 50;

		[Tunable]
		[TunableComment("Range: 0 - 100. Chance non-clueless non-genius dogs will bring old newspaper when Asked To Bring Newspaper.")]
		private static float kChanceDogBringOldNewspaperWhenAsked = 10f;

		[TunableComment("Fun Gain for a Vampire who successfully Intimidates")]
		[Tunable]
		private static int kIntimidateFunGain = 10;

		[TunableComment("Range: 0 - 100. Chance that a vampire who gets Intimidated will Intimidate the first vampire back")]
		[Tunable]
		private static int kIntimidateVampireIntimidateBackChance = 90;

		[TunableComment("Range: 0 - 100. Chance that an enemy who gets Intimidated will start a Fight")]
		[Tunable]
		private static int kIntimidateEnemyFightChance = 90;

		/// <summary>
		/// Six traits; a target with any one of them gets the stronger Terrified result.
		/// </summary>
		[TunableComment("Traits that cause a target to get Terrified instead of Scared when Intimidated")]
		[Tunable]
		private static TraitNames[] kIntimidateTerrifyTraits = new TraitNames[6]
		{
			TraitNames.Coward,
			TraitNames.Excitable,
			TraitNames.Insane,
			TraitNames.Neurotic,
			TraitNames.OverEmotional,
			TraitNames.Unlucky
		};

		/// <summary>
		/// Upper bound of a random count that starts at 1, so the default gives 1, 2 or 3 jars.
		/// </summary>
		[TunableComment("Number of jars of fairy dust granted when requested. From 1 to this number randomly.")]
		[Tunable]
		private static int kNumberOfFairyDustJarsGranted = 3;

		[TunableComment("Range: 0 - 100. Chance of getting Creeped Out debuff on Promise To Protect Rejection.")]
		[Tunable]
		private static float kChanceCreepedOutPromiseToProtect = 10;

		[TunableComment("Range: 0 - 100. Chance of getting Embarassed debuff on Ask To Be Protected Rejection.")]
		[Tunable]
		private static float kChanceEmbarassedAskToBeProtected = 10;

		/// <summary>
		/// The Increase and Decrease pairs for the nerd, socialite and rebel socials mirror each
		/// other at +5 and -5; the decrease values are stored already negative.
		/// </summary>
		[TunableComment("Range: 0+.  Description: Social Influence bonus for nerd socials.")]
		[Tunable]
		private static float kNerdSocialInfluenceIncrease = 5f;

		[Tunable]
		[TunableComment("Range: 0+.  Description: Social Influence penalty for nerd socials.")]
		private static float kNerdSocialInfluenceDecrease = -5f;

		[TunableComment("Range: 0+.  Description: Social Influence bonus for socialite socials.")]
		[Tunable]
		private static float kSocialiteSocialInfluenceIncrease = 5f;

		[Tunable]
		[TunableComment("Range: 0+.  Description: Social Influence penalty for socialite socials.")]
		private static float kSocialiteSocialInfluenceDecrease = -5f;

		[TunableComment("Range: 0+.  Description: Social Influence bonus for rebel socials.")]
		[Tunable]
		private static float kRebelSocialInfluenceIncrease = 5f;

		[Tunable]
		[TunableComment("Range: 0+.  Description: Social Influence penalty for rebel socials.")]
		private static float kRebelSocialInfluenceDecrease = -5f;

		/// <summary>
		/// Social influence skill level the target must reach before the AddSocialInfluence procs
		/// change anything.
		/// </summary>
		[Tunable]
		[TunableComment("Range: 0+.  Description: Level of social influence skill the target must be at for Social Influence to be modified for the AddSocial Influence proc functions.")]
		private static int kTargetSocialInfluenceLevel = 3;

		[TunableComment("Range: 0+.  Description: Amount of Simoleons charged when selling test answers.")]
		[Tunable]
		public static int kTestAnswersPrice = 100;

		/// <summary>
		/// The X and Y thresholds form two tiers: highest target influence above 5 gives the actor
		/// kInfluenceToAddX (5), and above 8 gives kInfluenceToAddY (8).
		/// </summary>
		[Tunable]
		[TunableComment("Influence level threshold for the target sim. If the target's hightest influence is above it then actor gets +Influence of that type.")]
		public static int kInfluenceLevelThresholdX = 5;

		[TunableComment("Influence level threshold for the target sim. If the target's hightest influence is above it then actor gets ++Influence of that type.")]
		[Tunable]
		public static int kInfluenceLevelThresholdY = 8;

		[Tunable]
		[TunableComment("Influence points to add to the Actor. If the target's hightest influence is above kInfluenceThresholdX")]
		public static float kInfluenceToAddX = 5f;

		[TunableComment("Influence points to add to the Actor. If the target's hightest influence is above kInfluenceThresholdY")]
		[Tunable]
		public static float kInfluenceToAddY = 8f;

		[Tunable]
		[TunableComment("Range: 0+  Description: Bonus value to add to bonfire party score when doing a school cheer at a bonfire party.")]
		public static float kSchoolCheerBonfireBonusPartyScore = 1f;

		/// <summary>
		/// Indexed in step with kTuneUpMaxReward, with 11 entries each. Entry n is 100 + 50n, so
		/// index 4 gives a minimum of 300.
		/// </summary>
		[TunableComment("Description: When performing tuneup, this is the lowest reward a sim can get in simoleons.")]
		[Tunable]
		public static int[] kTuneUpMinReward = new int[11]
		{
			100,
			150,
			200,
			250,
			300,
			350,
			400,
			450,
			500,
			550,
			600
		};

		/// <summary>
		/// Each entry is exactly 100 above the matching minimum, so index 4 pays between 300 and
		/// 400 simoleons; both arrays must stay the same length.
		/// </summary>
		[TunableComment("Description: When performing tuneup, this is the highest reward a sim can get in simoleons.")]
		[Tunable]
		public static int[] kTuneUpMaxReward = new int[11]
		{
			200,
			250,
			300,
			350,
			400,
			450,
			500,
			550,
			600,
			650,
			700
		};

		[Tunable]
		[TunableComment("Description: How much skill gains do we earn for performing a Tune Up.")]
		public static float kTuneUpSkillReward = 40;

		[Tunable]
		[TunableComment("Description: How much skill gains do we earn for performing Upgrade Chip Slots.")]
		public static float kUpgradeChipSlotsSkillReward = 40;

		/// <summary>
		/// Chance on a 0 to 1 scale, so 0.25 means one tune-up in four raises the bot's quality.
		/// </summary>
		[Tunable]
		[TunableComment("Range: 0.0f - 1.0f Description: Chance of increasing a bots quality level when performing a tune up.")]
		public static float kChanceToUpgrade = 0.25f;

		[Tunable]
		[TunableComment("Range:  0.0f to 100.0f  Description:  The rate at which a servobot gains maintenance from the tune up social.")]
		private static float kTuneUpMaintenanceGains = 30;

		[TunableComment("Range:  0.0f to 100.0f  Description:  The rate at which a person gains Bot Building Skill from the tune up social.")]
		[Tunable]
		private static float kTuneUpBotBuildingGaims = 30;

		[Tunable]
		[TunableComment("Range:  0.0f to 100.0f  Description:  The rate at which a servobot gains maintenance from the PRO tune up social.")]
		private static float kProTuneUpMaintenanceGains = 30;

		[Tunable]
		[TunableComment("Range:  0.0f to 100.0f  Description:  The rate at which a person gains Bot Building Skill from the PRO tune up social.")]
		private static float kProTuneUpBotBuildingGains = 30;

		[Tunable]
		[TunableComment("Range: 0.0f+ Description: How much skill gains do we earn for performing a PRO Tune Up.")]
		public static float kProTuneUpSkillReward = 40;

		[Tunable]
		[TunableComment("Range: 0.0f+ Description: How much career XP gain do we earn for performing a PRO Tune Up.")]
		public static float kProTuneUpCareerXPReward = 50;

		/// <summary>
		/// Scales the tune-up cash; a payout of 300 under a PRO Tune Up becomes 600 with the
		/// default of 2.
		/// </summary>
		[TunableComment("Range: 0.0f+ Description: Multiplier for cash earned when performing a PRO Tune Up.")]
		[Tunable]
		public static float kProTuneUpCashBonusMultiplier = 2;

		[Tunable]
		[TunableComment("Range: Positive Float.  Description: Bug-Eating Skill gained from eating a bug in the Offer Bug social.")]
		private static float kOfferBugSkillGain = 100;

		[TunableComment("Range: 0.0f+  Description: How much Future Skill is earned from a successful Share Sprite social.")]
		[Tunable]
		public static float kShareSpriteSkillReward = 100;

		[Tunable]
		[TunableComment("Range: 0.0f+  Description: How much Future Skill is earned from a successful Ask for Sprite social.")]
		public static float kAskSpriteSkillReward = 100;

		[Tunable]
		[TunableComment("Range: 0.0f+  Description: How much Future Skill is earned from a successful Show-off Sprite social.")]
		public static float kShowOffSpriteSkillReward = 100;

		/// <summary>
		/// A rate per minute rather than a one-off grant; OnGetToKnowSpriteFriendlyStart starts it
		/// and OnGetToKnowSpriteFriendlyEnd stops it.
		/// </summary>
		[TunableComment("Range: 0.0f+  Description: Rate at which Future Skill is earned per minute during a successful Get To Know Sprite social.")]
		[Tunable]
		public static float kGetToKnowSpriteSkillReward = 25;

		/// <summary>
		/// Plain mutable static, not tunable, shared by every use of SocialCallback; it starts at
		/// -1.
		/// </summary>
		public static int mLastDocHowCanIHelpChosenOpportunity = -1;

		[Tunable]
		[TunableComment("Amount that a successful feed harvestable interaction increases wildlife friend skilll")]
		public static float kFeedHarvestableWildFriendUpdateAmount = 10f;

		/// <summary>
		/// Occurs when the target eats the bug offered in the Offer Bug social.
		/// </summary>
		public static void OfferBugEaten(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The bug-eating skill goes to the target, who ate the bug, not the actor who offered
			// it. AddElement returns the skill object, and the points are added to it directly.
			Skill skill = target.SkillManager.AddElement(SkillNames.BugEating);
			skill.AddPoints(kOfferBugSkillGain);
		}

		/// <summary>
		/// Called when a sim lets their descendant know they are allowed to stay at his house.
		/// </summary>
		public static void OnAskToStayOverDescendantHomeAccepted(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// A relationship stores its two sims as A and B, so the timestamp goes to whichever
			// slot holds the actor. If no relationship is returned, no timestamp is recorded but
			// the rest still runs.
			Relationship relationship = Relationship.Get(actor, target, false);
			if (relationship != null)
			{
				if (relationship.SimDescriptionA == actor.SimDescription)
				{
					relationship.mWhenAllowedToStayOverSimA = SimClock.CurrentTime();
				}
				else
				{
					relationship.mWhenAllowedToStayOverSimB = SimClock.CurrentTime();
				}
			}
			// The actor is greeted on the target's home lot first. If the actor is elsewhere,
			// GoHome to that lot is put at the front of the actor's queue with user-directed
			// priority.
			actor.GreetSimOnLot(target.LotHome);
			if (actor.LotCurrent != target.LotHome)
			{
				actor.InteractionQueue.AddNext(GoHome.Singleton.CreateInstance(target.LotHome, actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true));
			}
			// The visit situation is looked up before the invite and updated after it, so both
			// flags are set whether or not the actor was outside.
			VisitSituation situation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
			// An actor still outdoors is invited in, and the level the actor is shown on is
			// refreshed.
			if (actor.IsOutside)
			{
				InviteInSingleTarget(target, actor, interaction, topic, i);
				SetBestLevelToDisplayForSim(actor);
			}
			if (situation != null)
			{
				situation.IsVisitingDescendants = true;
				situation.AllowedToStayOver = true;
			}
			// The notification is only built for a sim the player can select, so unplayed actors
			// produce no message.
			if (actor.IsSelectable)
			{
				StyledNotification.Format format = new StyledNotification.Format(LocalizeString(actor.IsFemale, "DescendantStayOverAccepted", new object[]
				{
					actor.FirstName
				}), actor.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
				StyledNotification.Show(format);
			}
		}

		/// <summary>
		/// A dew fight is the Dew variant of the shared snow and water ball fight.
		/// </summary>
		public static void OnHaveDewFightAccept(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			StartSnowWaterFight(actor, target, i, SnowWaterFight.BallFightType.Dew);
		}

		/// <summary>
		/// Only the actor's traits and gender pick the string. Daredevil is tested before Evil, so
		/// a sim with both gets the Daredevil line, for example
		/// "Gameplay/Excel/Socializing/Action:InitiateDewFightDaredevil".
		/// </summary>
		public static string InititateDewFightTextFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			string actionLoc = "Gameplay/Excel/Socializing/Action:";

			string type = String.Empty;

			if (actor.HasTrait(TraitNames.Daredevil))
			{
				type = "InitiateDewFightDaredevil";
			}
			else if (actor.HasTrait(TraitNames.Evil))
			{
				type = "InitiateDewFightEvil";
			}
			else
			{
				type = "InitiateDewFight";
			}

			return Localization.LocalizeString(actor.IsFemale, actionLoc + type);
		}

		/// <summary>
		/// Same trait order as InititateDewFightTextFunction, using the BeAskedToDewFight keys;
		/// key, target and parameter do not affect the result.
		/// </summary>
		public static string BeAskedToDewFightTextFunction(string key, Sim actor, Sim target, SimDescription parameter)
		{
			string actionLoc = "Gameplay/Excel/Socializing/Action:";

			string type = String.Empty;

			if (actor.HasTrait(TraitNames.Daredevil))
			{
				type = "BeAskedToDewFightDaredevil";
			}
			else if (actor.HasTrait(TraitNames.Evil))
			{
				type = "BeAskedToDewFightEvil";
			}
			else
			{
				type = "BeAskedToDewFight";
			}

			return Localization.LocalizeString(actor.IsFemale, actionLoc + type);
		}

		//### AstroShop CC callbacks ###
		public static void GrantAstronomerExp (Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Make sure the sim is an astronomer
			Astronomer astronomerCareer = actor.Occupation as Astronomer;
			// The as-cast yields null for any other occupation, so non-astronomers get no
			// performance change and no UI refresh.
			if (astronomerCareer != null)
			{
				// Performance is raised first, and then the career UI is refreshed so the shown
				// value matches.
				astronomerCareer.UpdatePerformanceOrExperience(Astronomer.OccupationPerformanceGainOnSocialSuccess);
				actor.CareerManager.UpdatePerformanceUI(actor.Occupation);
			}
		}

		/// <summary>
		/// The good and bad variants differ only in the flag passed on, which decides whether the
		/// balloon shows a dislike axis.
		/// </summary>
		public static void StartAstronomerSocialGood (Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			StartAstronomerSocialCommon( actor, target, interaction, topic, i, false );
		}

		public static void StartAstronomerSocialBad (Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			StartAstronomerSocialCommon(actor, target, interaction, topic, i, true);
		}

		private static void StartAstronomerSocialCommon(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i, bool showBadResult)
		{
			// Convert the interaction names into GUIDs for the balloons
			String balloonGuid = "";

			// The balloon is picked by exact, case-sensitive match on the interaction name. Any
			// other name leaves balloonGuid empty, and no balloon is shown.
			if (interaction == "Talk about the Cosmos")
			{
				balloonGuid = "ep11_balloon_galaxy";
			}
			else if (interaction == "Talk About Astrology Sign")
			{
				balloonGuid = "ep11_balloon_astrology_sign";
			}

			if (balloonGuid != "")
			{
				// Get the balloon
				ThoughtBalloonManager.BalloonData balloonData = new ThoughtBalloonManager.BalloonData( balloonGuid );

				// Change it to a speech balloon
				balloonData.BalloonType = ThoughtBalloonTypes.kSpeechBalloon;

				// Only the bad variant sets LowAxis to dislike; the good variant shows the balloon
				// with its default axis.
				if (showBadResult == true)
				{
					balloonData.LowAxis = ThoughtBalloonAxis.kDislike;
				}

				// Show it
				target.ThoughtBalloonManager.ShowBalloon( balloonData );
			}
		}
		//### End AstroShop CC Callbacks ###
		public static void PushTimeTravelerRepair(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The portal is marked unbroken before the repair is queued on the target. When there
			// is no opportunity portal, nothing is queued, but the delivery event below is still
			// sent.
			ITimePortal portal = CauseEffectService.OpportunityPortal;
			if (portal != null)
			{
				portal.IsBroken = false;
				// The target repairs the portal at its inherited priority, and the actor is
				// recorded as the sim who asked.
				TimeTravelerSituation.TimeTravelerRepair repair = TimeTravelerSituation.TimeTravelerRepair.Singleton.CreateInstance(portal, target, target.InheritedPriority(), false, false) as TimeTravelerSituation.TimeTravelerRepair;
				repair.RequestingSim = actor;
				target.InteractionQueue.AddNext(repair);
			}
			EventTracker.SendEvent(new GuidEvent<OpportunityNames>(EventTypeId.kDeliveredToSim, actor, target, OpportunityNames.EP11_HelpingTheTimeTraveler02));
		}

		/// <summary>
		/// Both sims get the skill, and each gets the full kShareSpriteSkillReward (100 by default)
		/// rather than a split.
		/// </summary>
		public static void OnShareSpriteFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.SkillManager.AddElement(SkillNames.Future);
			actor.SkillManager.AddSkillPoints(SkillNames.Future, kShareSpriteSkillReward);

			target.SkillManager.AddElement(SkillNames.Future);
			target.SkillManager.AddSkillPoints(SkillNames.Future, kShareSpriteSkillReward);
		}

		/// <summary>
		/// Same pattern as sharing: both actor and target receive kAskSpriteSkillReward.
		/// </summary>
		public static void OnAskSpriteFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.SkillManager.AddElement(SkillNames.Future);
			actor.SkillManager.AddSkillPoints(SkillNames.Future, kAskSpriteSkillReward);

			target.SkillManager.AddElement(SkillNames.Future);
			target.SkillManager.AddSkillPoints(SkillNames.Future, kAskSpriteSkillReward);
		}

		/// <summary>
		/// Only the actor gains here, since showing off benefits the sim doing it.
		/// </summary>
		public static void OnShowOffSpriteFriendly(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.SkillManager.AddElement(SkillNames.Future);
			actor.SkillManager.AddSkillPoints(SkillNames.Future, kShowOffSpriteSkillReward);
		}

		/// <summary>
		/// Starts continuous Future skill gain for both sims at kGetToKnowSpriteSkillReward. It
		/// keeps running until OnGetToKnowSpriteFriendlyEnd stops it, so the two must be used as a
		/// pair.
		/// </summary>
		public static void OnGetToKnowSpriteFriendlyStart(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.SkillManager.AddElement(SkillNames.Future);
			actor.SkillManager.StartSkillGain(SkillNames.Future, kGetToKnowSpriteSkillReward);

			target.SkillManager.AddElement(SkillNames.Future);
			target.SkillManager.StartSkillGain(SkillNames.Future, kGetToKnowSpriteSkillReward);
		}

		/// <summary>
		/// Stops the gain started by OnGetToKnowSpriteFriendlyStart for both sims.
		/// </summary>
		public static void OnGetToKnowSpriteFriendlyEnd(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			actor.SkillManager.StopSkillGain(SkillNames.Future);
			target.SkillManager.StopSkillGain(SkillNames.Future);
		}

		public static void BoastAboutBeingResortOwnerCallback(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The boast counts only when the lot the target stands on is one of the actor
			// household's properties. The resort manager's count is raised once for each listed
			// property whose lot id matches.
			Lot lotCurrent = target.LotCurrent;
			if (actor.Household.RealEstateManager != null)
			{
				foreach (PropertyData data in actor.Household.RealEstateManager.AllProperties)
				{
					if (data.LotId == lotCurrent.LotId)
					{
						ResortManager rm = lotCurrent.ResortManager;
						if (rm != null)
						{
							rm.IncrementBoastCount();
						}
					}
				}
			}
		}

		public static void OnAskToChangePort(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// Starts as the reject text and is replaced only on success. Liking below
			// Houseboat.kLtrForNpcAcceptRequestToChangePort, no relationship, or a failed push all
			// leave the reject message.
			string loc = "AskToChangePortReject";
			Relationship relationship = actor.GetRelationship(target, false);
			if ((relationship != null) && (relationship.CurrentLTRLiking >= Houseboat.kLtrForNpcAcceptRequestToChangePort))
			{
				// With enough liking, the outcome is either that no valid port exists for the
				// target's household or that the target is pushed to sail there.
				Lot portLot = Helm.GetRandomValidPortForHousehold(target.Household);
				if (portLot == null)
				{
					loc = "AskToChangePortNoneAvailable";
				}
				else
				{
					if (Houseboat.PushSimToMoveHouseboatToPort(target, portLot))
					{
						loc = "AskToChangePortAccept";
					}
				}
			}
			// The chosen suffix is appended to Houseboat.sLocalizationKey, and the text is shown
			// only if the actor is selectable.
			actor.ShowTNSIfSelectable(Localization.LocalizeGenderString(Houseboat.sLocalizationKey + loc, new object[] { actor, target }), StyledNotification.NotificationStyle.kGameMessagePositive, target.ObjectId, actor.ObjectId);
		}

		public static void AfterHighFive(Sim actor, Sim target, string interaction, ActiveTopic topic, InteractionInstance i)
		{
			// The event is sent twice with the roles swapped, so each sim is recorded as having
			// high-fived the other.
			EventTracker.SendEvent(EventTypeId.kHighFiveSim, actor, target);
			EventTracker.SendEvent(EventTypeId.kHighFiveSim, target, actor);
		}
	}
}
