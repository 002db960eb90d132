/*
 * Holds the tattooing skill's gameplay rules: tunable costs, times and failure odds, the NPC
 * tattoo artist role, and the social interactions for getting or removing tattoos. The Get Tattoo
 * test checks funds and then calls IsSimInValidOutfit, which returns the first reason the Sim's
 * outfit cannot change. GetChanceOfFailure and GetTimeToTattoo both interpolate their tunables by
 * the tattooer's skill level between the values for level 0 and the skill's maximum level.
 * ApplyTattoo writes a named tattoo outfit part onto every outfit of a Sim description; the artist
 * role uses it to dress its Sim when the role starts.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using System;

namespace Sims3.Gameplay.Skills
{
    public static class Tattooing
    {
        #region Constants

        const string kLocalizationKey = @"Gameplay/Skills/Tattooing";

        /// <summary>
        /// Prefixes the name with this skill's key and a colon, so "GetTattooWithCost" is looked up
        /// as "Gameplay/Skills/Tattooing:GetTattooWithCost"; the parameters fill the string's
        /// placeholders.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(kLocalizationKey + ":" + name, parameters);
        }

        #endregion

        #region Tunables

        [Tunable]
        [TunableComment("Range:  0+  Description:  The cost, in Simoleons, of getting a tattoo from a tattoo artist")]
        public static int kCostTattooFromTattooArtist = 150;

        [Tunable]
        [TunableComment("Range:  0+  Description:  The cost, in Simoleons, of getting a tattoo from somebody")]
        public static int kCostTattooFromSim = 75;

        [Tunable]
        [TunableComment("Range:  0+  Description:  The cost, in Simoleons, to tattoo yourself")]
        public static int kCostTattooSelf = 50;

        /// <summary>
        /// The four time tunables form two pairs: GetTimeToTattoo interpolates the lower bound from
        /// the two minimums and the upper bound from the two maximums.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The minimum required time, in Sim minutes, to tattoo a Sim at skill level 0")]
        static float kTimeMinTattooAtMinSkill = 15.0f;
        [Tunable]
        [TunableComment("Range:  0+  Description:  The minimum required time, in Sim minutes, to tattoo a Sim at skill level max")]
        static float kTimeMinTattooAtMaxSkill = 8.0f;

        [Tunable]
        [TunableComment("Range:  0+  Description:  The maximum required time, in Sim minutes, to tattoo a Sim at skill level 0")]
        static float kTimeMaxTattooAtMinSkill = 25.0f;
        [Tunable]
        [TunableComment("Range:  0+  Description:  The maximum required time, in Sim minutes, to tattoo a Sim at skill level max")]
        static float kTimeMaxTattooAtMaxSkill = 12.0f;

        /// <summary>
        /// GetChanceOfFailure interpolates between these two values by skill and then applies the
        /// luck multipliers below.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0.0 - 1.0  Description:  The chance that the Sim will fail at tattooing at skill level 0")]
        static float kChanceOfFailureAtMinSkill = 0.5f;
        [Tunable]
        [TunableComment("Range:  0.0 - 1.0  Description:  The chance that the Sim will fail at tattooing at skill level max")]
        static float kChanceOfFailureAtMaxSkill = 0.1f;

        /// <summary>
        /// StartRole forces one level-up per unit of this value.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0 - 10  Description:  The skill level of the NPC Tattoo Artist")]
        static int kSkillLevelTattooArtist = 10;

        /// <summary>
        /// The Lucky multiplier is below 1, so it lowers the failure chance, while the Unlucky
        /// multiplier raises it.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  1.0+  Description:  Unlucky Sims chance of failure multiplier")]
        static float kChanceOfFailureMultiplierUnlucky = 1.5f;

        [Tunable]
        [TunableComment("Range:  1.0-  Description:  Lucky Sims chance of failure multiplier")]
        static float kChanceOfFailureMultiplierLucky = .2f;

        [Tunable]
        [TunableComment("Range:  0+  Description:  The cost, in Simoleons, to get a tattoo at the Day Spa RabbitHole")]
        public static int kCostTattooDaySpa = 400;

        #endregion

        #region TattooArtist

        /// <summary>
        /// Keeps its Sim on the role-giving object's lot while active, and gives the Sim the
        /// tattooing skill and an NPC tattoo outfit when the role starts.
        /// </summary>
        public class TattooArtist : Role
        {
            private TattooArtist() { }

            public TattooArtist(RoleData data, SimDescription s, IRoleGiver roleGiver) : base(data, s, roleGiver) { }

            public override string CareerTitleKey
            {
                get { return @"Gameplay/Roles/RoleTattooArtist:TattooArtistCareerTitle"; }
            }

            public override string TooltipTitleKey
            {
                get { return CareerTitleKey; }
            }

            /// <summary>
            /// Runs only while active and only if both the Sim and the role giver exist. A Sim
            /// found on another lot is sent back by the giver's starting interaction.
            /// </summary>
            public override void SimulateRole(float minPassed)
            {
                if (IsActive == false) return;
                Sim instantiatedSim = mSim.CreatedSim;
                if (instantiatedSim != null && RoleGivingObject != null)
                {
                    if (instantiatedSim.LotCurrent != RoleGivingObject.LotCurrent)
                    {
                        RoleGivingObject.PushRoleStartingInteraction(instantiatedSim);
                    }
                }
            }

            /// <summary>
            /// Registers the giver's interaction on the Sim before adding the skill, then raises
            /// the skill with repeated forced level-ups.
            /// </summary>
            protected override void StartRole()
            {
                base.StartRole();
                mRoleGivingObject.AddRoleGivingInteraction(mSim.CreatedSim);

                mSim.SkillManager.AddElement(SkillNames.Tattooing);
                for (int i = 0; i < kSkillLevelTattooArtist; i++)
                {
                    mSim.SkillManager.ForceGainPointsForLevelUp(SkillNames.Tattooing);
                }

                Sim instantiatedSim = mSim.CreatedSim;
                if (instantiatedSim != null)
                {
                    // The part name joins the Sim's age prefix, gender prefix and
                    // "bodyNPCTattoo02", so it matches the Sim's age and gender.
                    string ruleOfTwoFilter = string.Format("{0}{1}bodyNPCTattoo02", OutfitUtils.GetAgePrefix(mSim.Age, true), OutfitUtils.GetGenderPrefix(mSim.Gender));
                    ApplyTattoo(mSim, ruleOfTwoFilter);
                    // Calls the base outfit switch directly, since this class's own
                    // SwitchIntoOutfit override does nothing.
                    base.SwitchIntoOutfit();
                }
            }

            protected override void SwitchIntoOutfit()
            {
                // Don't do anything!  Tattoo artist outfit applied in StartRole, don't allow role change outfits
            }

            /// <summary>
            /// IsActive is read before base.EndRole runs. If it was true and the Sim is still
            /// instantiated, the Sim is sent home afterwards.
            /// </summary>
            protected override void EndRole()
            {
                bool skipKick = IsActive;
                mRoleGivingObject.RemoveRoleGivingInteraction(mSim.CreatedSim);
                base.EndRole();
                if(skipKick && mSim.CreatedSim != null)
                    Sim.MakeSimGoHome(mSim.CreatedSim, false);
            }
        }

        #endregion

        #region TattooSocialInteraction

        public class TattooSocialInteraction : SocialInteractionA
        {
            /// <summary>
            /// Returns the chair stored on the interaction's definition, or null when the
            /// definition is not a TattooSocialInteraction.Definition.
            /// </summary>
            public ITattooChair TattooChair
            {
                get 
                {
                    Definition def = InteractionDefinition as Definition;

                    if (def != null)
                    {
                        return def.TattooChair;
                    }

                    return null;
                }
            }

            [DoesntRequireTuning]
            new public class Definition : SocialInteractionA.Definition
            {
                ITattooChair mTattooChair;

                public ITattooChair TattooChair
                {
                    get { return mTattooChair; }
                }

                private Definition() { }

                /// <summary>
                /// Passes an empty string array and a null value to the base social definition. The
                /// chair may be null, as both subclass definitions below do.
                /// </summary>
                public Definition(string name, ITattooChair target)
                    : base(name, new string[0], null, false)
                {
                    mTattooChair = target;
                }

                /// <summary>
                /// Always builds a plain TattooSocialInteraction. The GetTattoo and RemoveTattoos
                /// definitions do not override this method.
                /// </summary>
                protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
                {
                    InteractionInstance item = new TattooSocialInteraction();
                    item.Init(ref parameters);
                    return item;
                }
            }
        }

        #endregion

        #region GetTattoo

        public class GetTattoo : TattooSocialInteraction
        {
            public GetTattoo()
            {

            }

            [DoesntRequireTuning]
            new class Definition : TattooSocialInteraction.Definition
            {
                public Definition() : base("Get Tattoo", null) { }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The displayed name includes the artist's price, so it follows the tunable.
                    return Tattooing.LocalizeString("GetTattooWithCost", kCostTattooFromTattooArtist);
                }

                /// <summary>
                /// Checks funds first, so a Sim who can't pay sees the insufficient-funds tooltip
                /// even if the outfit would also block the tattoo.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (a.FamilyFunds < kCostTattooFromTattooArtist)
                    {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Gameplay/Objects/HobbiesSkills/TattooChair:InsufficientFunds"));
                        return false;
                    }

                    if (!IsSimInValidOutfit(a, ref greyedOutTooltipCallback)) return false;                  

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        #endregion

        #region RemoveTattoos

        public class RemoveTattoos : TattooSocialInteraction
        {
            public RemoveTattoos()
            {

            }

            [DoesntRequireTuning]
            new class Definition : TattooSocialInteraction.Definition
            {
                public Definition()
                    : base("Get Tattoos Removed", null)
                {

                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Tattooing.LocalizeString("GetTattoosRemoved");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Unlike Get Tattoo, these failures set no tooltip. The interaction is refused
                    // for visibly pregnant Sims and for Sims with no tattoo part.
                    if (a.SimDescription.IsVisuallyPregnant) return false;                    

                    if (!OutfitUtils.HasPart(a, BodyTypes.Tattoo)) return false;

                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
        }

        #endregion

        /// <summary>
        /// Checks run in a fixed order, and only the first failing one sets the greyed-out tooltip
        /// before returning false. A pregnant Sim in a singed outfit gets the pregnancy tooltip.
        /// </summary>
        public static bool IsSimInValidOutfit(Sim actor, ref GreyedOutTooltipCallback greyedOutTooltip)
        {
            if (actor.SimDescription.IsVisuallyPregnant)
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString("PregnantTooltip"));
                return false;
            }                

            if (actor.CurrentOutfitCategory == OutfitCategories.Singed)
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString("SingedOutfitTooltip"));
                return false;
            }                

            if (actor.CurrentOutfitCategory == OutfitCategories.Situation)
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString("InvalidOutfitTooltip"));
                return false;
            }                

            if (actor.OccultManager.DisallowClothesChange())
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString("OccultTooltip"));
                return false;
            }                

            if (actor.BuffManager.HasTransformBuff())
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString("TransformationBuffTooltip", actor));
                return false;
            }                

            if (actor.CurrentOutfitCategory == OutfitCategories.UnSet)
            {
                greyedOutTooltip = InteractionInstance.CreateTooltipCallback(LocalizeString("ClothesHiddenTooltip"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// The skill level comes from the actor and the luck from the target. For example, with a
        /// maximum level of 10, an actor at level 5 gives 0.5 to 0.1 interpolated to 0.3. That
        /// becomes 0.06 for a lucky target and 0.45 for an unlucky one.
        /// </summary>
        public static float GetChanceOfFailure(Sim actor, Sim target)
        {
            int skillLevelMaximum = SkillManager.GetStaticSkill(SkillNames.Tattooing).MaxSkillLevel;
            int skillLevelActor = actor.SkillManager.GetSkillLevel(SkillNames.Tattooing);

            // Math.Max clamps a negative skill level to 0, which keeps the interpolation at or
            // above the level-0 end.
            float chanceOfFailure = MathHelpers.LinearInterpolate(0, skillLevelMaximum, kChanceOfFailureAtMinSkill, kChanceOfFailureAtMaxSkill, Math.Max(0, skillLevelActor));

            // Lucky, or the LuckyLime buff, is checked first, so a target with both Lucky and
            // Unlucky gets only the lucky multiplier.
            if (target.HasTrait(TraitNames.Lucky) || target.BuffManager.HasElement(BuffNames.LuckyLime))
            {
                chanceOfFailure *= kChanceOfFailureMultiplierLucky;
            }
            else if (target.HasTrait(TraitNames.Unlucky))
            {
                chanceOfFailure *= kChanceOfFailureMultiplierUnlucky;
            }
            return chanceOfFailure;
        }

        /// <summary>
        /// The skill level sets a lower and an upper bound, and a Gaussian-distributed value is
        /// drawn between them. With a maximum level of 10, level 0 gives bounds of 15 and 25 Sim
        /// minutes, level 10 gives 8 and 12, and level 5 gives 11.5 and 18.5.
        /// </summary>
        public static float GetTimeToTattoo(Sim actor)
        {
            int skillLevelMaximum = SkillManager.GetStaticSkill(SkillNames.Tattooing).MaxSkillLevel;
            int skillLevelActor = actor.SkillManager.GetSkillLevel(SkillNames.Tattooing);

            float minTime = MathHelpers.LinearInterpolate(0, skillLevelMaximum, kTimeMinTattooAtMinSkill, kTimeMinTattooAtMaxSkill, Math.Max(0, skillLevelActor));
            float maxTime = MathHelpers.LinearInterpolate(0, skillLevelMaximum, kTimeMaxTattooAtMinSkill, kTimeMaxTattooAtMaxSkill, Math.Max(0, skillLevelActor));
            return RandomUtil.RandomFloatGaussianDistribution(minTime, maxTime);
        }

        /// <summary>
        /// Add a tattoo to the sim's outfits.
        /// </summary>
        public static void ApplyTattoo(SimDescription simDescription, string outfitName)
        {
            // The outfit name is resolved to a resource key under the EP2 product version. Only
            // the Tattoo body type of that outfit is copied onto every outfit the description has.
            ResourceKey resourceKey = ResourceKey.CreateOutfitKeyFromProductVersion(outfitName, ProductVersion.EP2);
            SimOutfit simOutfit = new SimOutfit(resourceKey);
            simDescription.ApplyBodyTypeToAllOutfits(simOutfit, BodyTypes.Tattoo, "ApplyTattoo");
        }

        [Persistable]
        public interface ITattooChair : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
        {
            /// <summary>
            /// isRemoval selects between the tattoo and the removal interactions pushed onto the
            /// actor and target.
            /// </summary>
            void PushLinkedTattooInteractions(Sim actor, Sim target, InteractionPriority priority, bool autonomous, bool cancellableByPlayer, bool mustRun, bool isRemoval);
            string GetTattooerActor();
        }
    }
}
