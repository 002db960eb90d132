/*
 * Adds the social availability tests for future-world content. Every method here has the
 * SocialTestDelegate signature and returns whether a social may be offered between an actor and a
 * target. The tests read world state (utopia or dystopia through CauseEffectService), jetpack
 * flight space, future-descendant ties, the actor's occupation and robot status. A few of them
 * also set greyedOutTooltipCallback so a failed check can show a reason. The tunable statics hold
 * thresholds, and the only helper shared between methods is CommonDewFightTests, used by the two
 * dew-fight tests.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.UI;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.Socializing
{
	public partial class SocialTest
	{
        [Tunable]
        [TunableComment("Number of sim hours after a weather type has stopped at which Talk about that weather type is no longer available")]
        private static float kTalkAboutWeatherTimeOut = 2f;

        [TunableComment("Current temperature must less than or equal to this value for Talk About Cold social to be available.  Min temp is 0")]
        [Tunable]
        private static float kTalkAboutColdTempGate = 30f;

        [TunableComment("Current temperature must greater than or equal to this value for Talk About Heat social to be available.")]
        [Tunable]
        private static float kTalkAboutHeatTempGate = 80f;

        [TunableComment("Range: 0+.  Description: Chance of getting socially awkward socials")]
        [Tunable]
        private static float kChanceOfSociallyAwkwardSocials = 25f;

        [Tunable]
        [TunableComment("Success rate for GreatSuccessChance.")]
        private static float kGreatSuccessChanceRate = 75f;

        [TunableComment("Success rate for SuaveSuccessChance when you have Irresistible Trait.")]
        [Tunable]
        private static float kSuaveIrresistibleSuccessRate = 80f;

        [Tunable]
        [TunableComment("Success rate for SuaveSuccessChance when you have Irresistible & Charismatic Trait.")]
        private static float kSuaveCharismaticSuccessRate = 90f;

        /// <summary>
        /// Twelve entries that step down by 0.05, from 0.55 at the first index to 0 at the last.
        /// </summary>
        [TunableComment("Range: 0.0 - 1.0. Description: Chance to fail tune up based on botBuildingSkillLevel")]
        [Tunable]
        private static float[] kChanceToFailTuneUp = new float[] { 0.55f, 0.5f, 0.45f, 0.4f, 0.35f, 0.3f, 0.25f, 0.2f, 0.15f, 0.1f, 0.05f, 0f };

        [TunableComment("Range: 0-10.  Description: Future Skill level required to run Jetpack Kiss.")]
        [Tunable]
        public static int kFutureSkillRequiredJetpackKiss = 4;

        [Tunable]
        [TunableComment("Range: 0-10.  Description: Future Skill level required to run Jetpack Fly Around With")]
        public static int kFutureSkillRequiredJetpackFlyAroundWith = 2;

        [TunableComment("Range: 0-10.  Description: Future Skill level required to run Jetpack Slow-Dance.")]
        [Tunable]
        public static int kFutureSkillRequiredJetpackSlowDance = 6;

        [Tunable]
        [TunableComment("Range: 0-10.  Description: Future Skill level required to run Jetpack Woohoo.")]
        public static int kFutureSkillRequiredJetpackWoohoo = 4;

        /// <summary>
        /// The name reads as a minimum, but the comment calls it the highest maintenance level; the
        /// value is a float in the stated range of -100 to 100.
        /// </summary>
        [TunableComment("Range: -100.0f - 100.0f.  Description: Highest Maintenence level requred to Auto do Tune Up socials.")]
        [Tunable]
        public static float kMinMaintenenceToAutoTuneUp = 0f;

        /// <summary>
        /// Shared shape of every test in this class; the ref callback lets a test hand back a
        /// tooltip when the social is shown greyed out instead of hidden.
        /// </summary>
        public delegate bool SocialTestDelegate(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

        /// <summary>
        /// Only the target is checked, for an active topic named "Time Traveler"; the actor, the
        /// passed topic and the autonomy flag play no part.
        /// </summary>
        public static bool TestHasFutureTopic(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (ActiveTopic.HasTopic(target, "Time Traveler"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Depends on world state alone, so it gives the same answer for every pair of sims.
        /// </summary>
        public static bool IsDumpsterWorld(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return CauseEffectService.IsDystopiaWorld;
        }

        public static bool IsRainbowWorld(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return CauseEffectService.IsUtopiaWorld;
        }

        /// <summary>
        /// The Wonderland buff is looked for on the actor only, and the world must also be in its
        /// utopia state.
        /// </summary>
        public static bool IsRainbowWorldWonderland(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (actor.BuffManager.HasElement(BuffNames.Wonderland) && CauseEffectService.IsUtopiaWorld)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes everything straight to TestKiss2, so the dip kiss is available exactly when that
        /// kiss test passes.
        /// </summary>
        public static bool TestDipKiss(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return TestKiss2(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// The checks run in order: common jetpack rules, then no pregnant target, then flight
        /// space, then a target of teen age or older. Because the age check comes last, a too-young
        /// target with no room nearby gets the not-enough-space tooltip rather than a silent
        /// failure.
        /// </summary>
        public static bool TestPrankWhileFlying(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!Jetpack.JetpackTestCommon(actor, target))
            {
                return false;
            }

            if (target.SimDescription.IsPregnant)
            {
                return false;
            }

            // The local receives, by ref, the jig that the space check finds; this test uses only
            // the check's true or false result.
            SocialJig socialJig = null;
            if (!Jetpack.CheckSpaceForFlyAroundJig(actor, target, ref socialJig, true, true))
            {
                // The target is passed as the format argument of the localized not-enough-space
                // message.
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/EP11/Jetpack:NotEnoughSpace", new object[] {target}));
                return false;
            }

            if (target.SimDescription.TeenOrAbove)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as the prank test but without the pregnancy and age checks, so the only
        /// tooltip it can set is the space failure.
        /// </summary>
        public static bool TestShowOffFlying(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!Jetpack.JetpackTestCommon(actor, target))
            {
                return false;
            }

            SocialJig socialJig = null;
            if (!Jetpack.CheckSpaceForFlyAroundJig(actor, target, ref socialJig, true, true))
            {
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/EP11/Jetpack:NotEnoughSpace", new object[] {target}));
                return false;
            }

            return true;
        }

        public static bool IsFutureDescendant(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // The argument order asks whether the target descends from the actor;
            // IsActorFutureDescendant below swaps the arguments.
            if (!FutureDescendantService.IsDescendantOf(target.SimDescription, actor.SimDescription))
            {
                return false;
            }
            return true;
        }

        public static bool IsActorFutureDescendant(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!FutureDescendantService.IsDescendantOf(actor.SimDescription, target.SimDescription))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs cheap checks first and returns false with no tooltip for each of them; only a
        /// missing liked descendant, found at the end, gets an explanation.
        /// </summary>
        public static bool TestAskToStayOverDescendantHome(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!GameUtils.IsFutureWorld())
            {
                return false;
            }

            Household household = target.Household;
            // The household must exist, have members and have a home lot flagged as a
            // future-descendant lot; checking for null first keeps the later member access safe.
            if (household == null || household.Sims.Count == 0 || household.LotHome == null || !household.LotHome.IsFutureDescendantLot)
            {
                return false;
            }

            if (actor.LotCurrent != target.LotCurrent)
            {
                return false;
            }

            // Autonomous use is refused, and the selectable-actor check below then limits the
            // social to a sim the player controls.
            if (isAutonomous)
            {
                return false;
            }

            if (!actor.IsSelectable)
            {
                return false;
            }

            // The current hour must fall in the descendant stay-over window defined on
            // VisitSituation.
            if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, VisitSituation.AskToStayOverTimeStart_Descendants, VisitSituation.AskToStayOverTimeEnd_Descendants))
            {
                return false;
            }

            Relationship relationship = Relationship.Get(actor, target, false);
            // Grouping makes this relationship != null && (sideA || sideB). Each side blocks when
            // its stored permission time has a nonzero tick count and fewer days than
            // AskToStayOverDaysPermission_Descendants have passed since then. A zero tick count
            // skips that side.
            if ((relationship != null) && ((relationship.mWhenAllowedToStayOverSimA.Ticks != 0L) && (SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimA) < VisitSituation.AskToStayOverDaysPermission_Descendants) || ((relationship.mWhenAllowedToStayOverSimB.Ticks != 0L) && (SimClock.ElapsedTime(TimeUnit.Days, relationship.mWhenAllowedToStayOverSimB) < VisitSituation.AskToStayOverDaysPermission_Descendants)))) 
            {
                return false;
            }

            // Stops at the first household member whom the actor likes at least MinLTRToStayOver
            // and who descends from the actor. Liking is read from the actor's relationship with
            // that member, not with the target.
            bool bFoundDescendant = false;
            foreach (Sim member in household.Sims)
            {
                Relationship memberRelationship = Relationship.Get(actor, member, false);
                if (memberRelationship != null && (memberRelationship.LTR.Liking >= AskToStayOverDescendantHome.MinLTRToStayOver)
                    && (FutureDescendantService.IsDescendantOf(member.SimDescription, actor.SimDescription)))
                {
                    bFoundDescendant = true;
                    break;
                }
            }

            if (!bFoundDescendant)
            {
                // Uses an empty argument array because this message takes no format values.
                greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Core/AskToStayOverDescendantHome:NoDescendantHome", new object[0]));
                return false;
            }

            return true;
        }


        public static bool TestDewFightTargetIsInside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Short-circuit order means the shared dew-fight checks run only once the target's
            // inside or outside location matches.
            return !target.IsOutside && CommonDewFightTests(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        public static bool TestDewFightTargetIsOutside(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return target.IsOutside && CommonDewFightTests(actor, target, topic, isAutonomous, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Requires a utopia world and neither sim pregnant, then fetches the first curious dew
        /// recipe. Both the actor and the target must be able to consume it, so a missing recipe or
        /// either sim failing the consume check rules the fight out.
        /// </summary>
        private static bool CommonDewFightTests(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!CauseEffectService.IsUtopiaWorld)
            {
                return false;
            }

            if (actor.SimDescription.IsPregnant || target.SimDescription.IsPregnant)
            {
                return false;
            }

            AlchemyRecipe recipe = AlchemyRecipe.GetFirstCuriousDewRecipe();
            if (recipe == null)
            {
                return false;
            }

            if (!recipe.CanSimConsumeAlchemyRecipe(actor))
            {
                return false;
            }

            if (!recipe.CanSimConsumeAlchemyRecipe(target))
            {
                return false;
            }

            return true;
        }


        public static bool TestPreformTalkAboutCosmosSocial(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // A failed cast leaves null, so any actor without the Astronomer occupation fails this
            // test and the two that follow.
            Astronomer astronomer = actor.Occupation as Astronomer;

            if (astronomer != null && astronomer.CanPreformTalkAboutCosmosSocial())
            {
                return true;
            }

            return false;
        }

        public static bool TestPreformTalkAboutAstrologySignSocial(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Astronomer astronomer = actor.Occupation as Astronomer;

            if (astronomer != null && astronomer.CanPreformTalkAboutAstrologySignSocial())
            {
                return true;
            }

            return false;
        }

        public static bool TestPreformTalkAboutLifeOnOtherPlanetsSocial(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            Astronomer astronomer = actor.Occupation as Astronomer;

            if (astronomer != null && astronomer.CanPreformTalkAboutLifeOnOtherPlanetsSocial())
            {
                return true;
            }

            return false;
        }

        public static bool CanAskToRepairTimePortalTest(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Succeeds only when the service instance exists, it reports a time traveler, that
            // traveler is the target, and the actor has the EP11_HelpingTheTimeTraveler02
            // opportunity. In every other case the method falls through to false.
            CauseEffectService instance = CauseEffectService.GetInstance();
            if (instance != null)
            {
                Sim timeTraveler = instance.GetTimeTraveler();
                if (timeTraveler != null && target == timeTraveler && actor.OpportunityManager != null
                    && actor.OpportunityManager.HasOpportunity(OpportunityNames.EP11_HelpingTheTimeTraveler02))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool TestCanUploadFeelings(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Either condition is enough: the actor's description marks it as a bot, or the actor
            // currently has the RobotForm buff.
            if (actor.SimDescription.IsEP11Bot || actor.BuffManager.HasElement(BuffNames.RobotForm))
            {
                return true;
            }
            return false;
        }


        public static bool TestCanComplimentHardware(Sim actor, Sim target, ActiveTopic topic, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // Depends only on the target's bot flag, read from the Sim itself rather than its
            // description; the actor is not checked.
            if (target.IsEP11Bot)
            {
                return true;
            }
            return false;
        }

	}
}
