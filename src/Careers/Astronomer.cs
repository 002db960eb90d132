/*
 * Astronomer career that gates its features by current career level and, for some, by branch.
 * Discoveries need the AstroPhysicist branch, while the life-on-other-planets social and Light
 * Travel to Simulon V need SpaceExplorer. Promotion or demotion can unlock a holo pet sprite and,
 * at level 10, an opportunity; starting and finishing work switch sounds at the work location.
 * Simulon V travel has a cooldown: DisableTravelToSimulonV clears a flag and schedules a global
 * alarm that calls EnableTravelToSimulonV. The file also defines CheckAlignmentOfStars, an outdoor
 * solo interaction that pays performance and may trigger a meteor shower.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Careers
{
    public class Astronomer : Career
    {
        /// <summary>
        /// The level thresholds below are compared with CurLevel.Level using &gt;=, so a Sim at
        /// exactly that level qualifies. With the defaults, level 5 unlocks the holo pet and the
        /// astrology social together.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Talk About Cosmos' social. -XJP")]
        static int kUnlockTalkAboutCosmosLevel = 2;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'CheckAlignmentOfStars' interaction. -XJP")]
        static int kUnlockCheckAlignmentOfStarsLevel = 4;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the new Holo Pet. -XJP")]
        static int kUnlockHoloPetLevel = 5;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Talk About Astrology Sign' social. -XJP")]
        static int kUnlockTalkAboutAstrologySignLevel = 5;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Gamma Ray Burst' Discovery. -XJP")]
        static int kUnlockGammaRayBurstLevel = 6;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Super Nova' Discovery. -XJP")]
        static int kUnlockuperNovaLevel = 7;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Life on Another Planet' Discovery. -XJP")]
        static int kUnlockLifeOnAnotherPlanetLevel = 8;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Event Horizon' Discovery. -XJP")]
        static int kUnlockEventHorizonLevel = 9;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Where the Universe Ends' Discovery. -XJP")]
        static int kUnlockWhereUniverseEndsLevel = 10;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Talk about Life on other Planets' social. -XJP")]
        static int kUnlockTalkAboutLifeOnOtherPlanetsLevel = 8;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Light Travel to Simulon V' interaction. -XJP")]
        static int kUnlockLightTravelToSimulonVLevel = 10;

        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The Career level that a Sim unlocks the 'Search For Stellar Activity' interaction. -XJP")]
        static int kUnlockSearchForStellarActivityLevel = 1;

        [Tunable]
        [TunableComment("Range: 0+  Description:  The tunable of Occupation performance gained for successfully completing a Social Interaction. -XJP")]
        private static float kOccupationPerformanceGainOnSocialSuccess = 1f;

        [Tunable]
        [TunableComment("Range: 0+  Description:  The tunable of Occupation performance gained for successfully completing an Interaction. -XJP")]
        private static float kOccupationPerformanceGainOnInteractionSuccess = 1f;

        /// <summary>
        /// Passed in minutes to the alarm that DisableTravelToSimulonV schedules.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The cool down duration in Sim Min before being able to perform the 'TravelToSimulonV' interaction. -XJP")]
        static int kSimulonVCoolDownDuration = 120;

        /// <summary>
        /// Cleared by DisableTravelToSimulonV and set again by the cooldown alarm. The ref overload
        /// of CanPerformLightTravelToSimulonV reports it with a tooltip.
        /// </summary>
        bool mIsTravelToSimulonVEnabled = true;
        /// <summary>
        /// Handle of the most recent cooldown alarm; each call to DisableTravelToSimulonV replaces
        /// it.
        /// </summary>
        AlarmHandle mTravelToSimulonVCoolDownAlarm = AlarmHandle.kInvalidHandle;

        public static float OccupationPerformanceGainOnSocialSuccess
        {
            get { return kOccupationPerformanceGainOnSocialSuccess; }
        }

        public static float OccupationPerformanceGainOnInteractionSuccess
        {
            get { return kOccupationPerformanceGainOnInteractionSuccess; }
        }

        #region Callbacks

        /// <summary>
        /// Solo interaction in which the Sim watches the sky until the loop has run longer than
        /// kTimeToLookAtTheStars. Finishing pays performance and may start a meteor shower.
        /// </summary>
        public sealed class CheckAlignmentOfStars : Interaction<Sim, Sim>
        {
            [Tunable]
            [TunableComment("Range: 0+  Description:  The tunable time in Sim Minutes the Interaction will play the 'looping' animation of the Sim looking at the sky.")]
            private static float kTimeToLookAtTheStars = 30;

            [Tunable]
            [TunableComment("Range: 0+  Description:  The tunable of Occupation performance gained for successfully completing this Interaction.")]
            private static float kOccupationPerformanceGain = 1f;

            [Tunable]
            [TunableComment("Range: 0 - 100  Description:  The tunable chance of calling down a meteor storm for successfully completing this Interaction.")]
            private static float kChanceToCallDownMeteorStorm = 50f;

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            public sealed class Definition : SoloSimInteractionDefinition<CheckAlignmentOfStars>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    //We don't want this to be able to happen inside
                    if(a.RoomId != 0)
                    {
                        return false; 
                    }

                    // Any occupation other than Astronomer fails the cast. An Astronomer also
                    // needs CurLevel.Level >= kUnlockCheckAlignmentOfStarsLevel (4 by default).
                    Astronomer astronomerCareer = a.Occupation as Astronomer;
                    if (astronomerCareer != null && astronomerCareer.CanPerformCheckAlignmentOfStarsInteraction())
                    {
                        return true;
                    }

                    return false;
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey key = new ThumbnailKey(ResourceKey.CreatePNGKey("w_check_alignment_of_stars", 
                    ResourceUtils.ProductVersionToGroupId(ProductVersion.EP11)), ThumbnailSize.Large);
                return key;
            }

            /// <summary>
            /// DoLoop's result decides the reward: performance, the UI refresh and the meteor roll
            /// happen only when it is true. The exit animation, look-at restore and
            /// EndCommodityUpdates run either way.
            /// </summary>
            protected override bool Run()
            {
                StandardEntry();
                BeginCommodityUpdates();
                // Paired with EnableLookAts after the loop and again in Cleanup, so look-ats come
                // back even if Run stops before reaching its own call.
                Actor.LookAtManager.DisableLookAts();

                EnterStateMachine("CheckAlignmentStars", "Enter", "x");
                AnimateSim("loop");

                bool flag = DoLoop(ExitReason.Default, InteractionLoopDelegate, null);

                AnimateSim("Exit");
                Actor.LookAtManager.EnableLookAts();

                if (flag)
                {
                    Actor.Occupation.UpdatePerformanceOrExperience(kOccupationPerformanceGain);
                    Actor.CareerManager.UpdatePerformanceUI(Actor.Occupation);

                    // kChanceToCallDownMeteorStorm is a percentage from 0 to 100; the default of
                    // 50 gives even odds of a shower at the Sim's position.
                    if (RandomUtil.RandomChance(kChanceToCallDownMeteorStorm))
                    {
                        MeteorShower.TriggerMeteorShowerEvent(Actor.Position);
                    }
                }

                EndCommodityUpdates(flag);
                StandardExit();

                return flag;
            }

            public override void Cleanup()
            {
                Actor.LookAtManager.EnableLookAts();
                base.Cleanup();
            }

            /// <summary>
            /// Called on each loop tick. Once the loop's lifetime passes kTimeToLookAtTheStars (30
            /// by default), it adds ExitReason.Finished to end DoLoop.
            /// </summary>
            private void InteractionLoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime > kTimeToLookAtTheStars)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }
        }

        #endregion

        #region Constructors

        public Astronomer()
        {
        }

        public Astronomer(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
            : base(myRow, levelTable, eventDataTable)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Both methods write and read nothing and report success, so they do not carry the Simulon
        /// V flag or the alarm handle.
        /// </summary>
        protected override bool ExportContent(IPropertyStreamWriter writer)
        {
            return true;
        }

        protected override bool ImportContent(IPropertyStreamReader reader)
        {
            return true;
        }

        /// <summary>
        /// Runs on every promotion and demotion. While the level is at or above
        /// kUnlockHoloPetLevel, the Future skill is requested from the skill manager and its PetL
        /// sprite unlocked. Landing on level 10 in the SpaceExplorer branch with travel enabled
        /// adds the observatory opportunity immediately.
        /// </summary>
        protected override void OnPromoteDemote(CareerLevel oldLevel, CareerLevel newLevel)
        {
            base.OnPromoteDemote(oldLevel, newLevel);

            if (CanHaveCareerHoloPet() && OwnerSim != null)
            {
                FutureSkill pewterSkill = OwnerSim.SkillManager.AddElement(SkillNames.Future) as FutureSkill;
                pewterSkill.UnlockSprite(HoloPetType.PetL);
            }

            if (newLevel.Level == 10 && CanPerformLightTravelToSimulonV())
            {
                OwnerSim.OpportunityManager.AddOpportunityNow(Opportunities.OpportunityNames.EP11_Career_StellerObservatory05, true, true);
            }
        }

        /// <summary>
        /// Only work locations whose owner implements IStellarObservatory get sounds; any other
        /// location just runs the base behaviour.
        /// </summary>
        public override void StartWorking()
        {
            IStellarObservatory workLocation = CareerLoc.Owner as IStellarObservatory;
            if (workLocation != null)
            {
                workLocation.StartWorkingSounds();
            }

            base.StartWorking();
        }

        public override void FinishWorking()
        {
            IStellarObservatory workLocation = CareerLoc.Owner as IStellarObservatory;
            if (workLocation != null)
            {
                workLocation.StopWorkingSounds();
            }

            base.FinishWorking();
        }

        #endregion

        #region Methods

        public bool CanPreformTalkAboutCosmosSocial()
        {
            if (CurLevel.Level >= kUnlockTalkAboutCosmosLevel)
            {
                return true;
            }

            return false;
        }

        public bool CanPerformCheckAlignmentOfStarsInteraction()
        {
            if (CurLevel.Level >= kUnlockCheckAlignmentOfStarsLevel)
            {
                return true;
            }

            return false;
        }

        public bool CanHaveCareerHoloPet()
        {
            if (CurLevel.Level >= kUnlockHoloPetLevel)
            {
                return true;
            }

            return false;
        }

        public bool CanPreformTalkAboutAstrologySignSocial()
        {
            if (CurLevel.Level >= kUnlockTalkAboutAstrologySignLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Discoveries need both the AstroPhysicist branch and the level. With the defaults, a
        /// level 7 AstroPhysicist can discover gamma ray bursts and supernovae but not life on
        /// another planet, which needs level 8.
        /// </summary>
        public bool CanDiscoverGammaRayBurst()
        {
            if (CurLevelBranchName == "AstroPhysicist" && CurLevel.Level >= kUnlockGammaRayBurstLevel)
            {
                return true;
            }

            return false;
        }

        public bool CanDiscoverSuperNova()
        {
            if (CurLevelBranchName == "AstroPhysicist" && CurLevel.Level >= kUnlockuperNovaLevel)
            {
                return true;
            }


            return false;
        }

        public bool CanDiscoverLifeOnAnotherPlanet()
        {
            if (CurLevelBranchName == "AstroPhysicist" && CurLevel.Level >= kUnlockLifeOnAnotherPlanetLevel)
            {
                return true;
            }

            return false;
        }

        public bool CanDiscoverEventHorizon()
        {
            if (CurLevelBranchName == "AstroPhysicist" && CurLevel.Level >= kUnlockEventHorizonLevel)
            {
                return true;
            }


            return false;
        }

        public bool CanDiscoverWhereUniverseEnds()
        {
            if (CurLevelBranchName == "AstroPhysicist" && CurLevel.Level >= kUnlockWhereUniverseEndsLevel)
            {
                return true;
            }

            return false;
        }

        public bool CanPreformTalkAboutLifeOnOtherPlanetsSocial()
        {
            if (CurLevelBranchName == "SpaceExplorer" && CurLevel.Level >= kUnlockTalkAboutLifeOnOtherPlanetsLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false with no tooltip when branch or level don't qualify. When they do, it
        /// returns the cooldown flag and, if that flag is off, sets a tooltip saying the Sim is
        /// unable to travel.
        /// </summary>
        public bool CanPerformLightTravelToSimulonV(ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (CurLevelBranchName == "SpaceExplorer" && CurLevel.Level >= kUnlockLightTravelToSimulonVLevel)
            {
                if (!mIsTravelToSimulonVEnabled)
                {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(this.OwnerSim.IsFemale,
                        "Gameplay/Objects/RabbitHoles/StellarObservatory:UnableToTravel", new object[] { OwnerSim }));
                }

                return mIsTravelToSimulonVEnabled;
            }

            return false;
        }

        /// <summary>
        /// Same rule without a tooltip; OnPromoteDemote uses this form.
        /// </summary>
        public bool CanPerformLightTravelToSimulonV()
        {
            return CurLevelBranchName == "SpaceExplorer" && CurLevel.Level >= kUnlockLightTravelToSimulonVLevel && mIsTravelToSimulonVEnabled;
        }

        public bool CanPerformSearchForStellarActivity()
        {
            if (CurLevel.Level >= kUnlockSearchForStellarActivityLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback for the cooldown alarm; being public, it can also end the cooldown directly.
        /// </summary>
        public void EnableTravelToSimulonV()
        {
            mIsTravelToSimulonVEnabled = true;
        }

        /// <summary>
        /// Starts the cooldown. Travel stays off until the AlwaysPersisted alarm fires after
        /// kSimulonVCoolDownDuration minutes (120 by default) and calls EnableTravelToSimulonV.
        /// </summary>
        public void DisableTravelToSimulonV()
        {
            mIsTravelToSimulonVEnabled = false;
            mTravelToSimulonVCoolDownAlarm = AlarmManager.Global.AddAlarm(kSimulonVCoolDownDuration, TimeUnit.Minutes, EnableTravelToSimulonV,
                "Astronomer.SimulonV.Cooldown", AlarmType.AlwaysPersisted, null);
        }

        #endregion
    }
}
