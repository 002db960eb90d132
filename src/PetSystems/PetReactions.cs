/*
 * Defines three pet reaction interactions, positive, neutral and negative, that share one Run
 * shape: if a target exists, a standing pet routes into the kRadiusMin to kRadiusMax band around
 * it and turns to face it, then the pet is given a look-at toward it whatever its posture, after
 * which the reaction plays between StandardEntry and StandardExit with commodity updates around
 * it. Each class's static Play method picks the reaction by trait and rolls a per-variant tunable
 * chance for a looping version. Each Definition's Test always passes, and one static Singleton per
 * class serves as its definition.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.PetSystems
{
    public static class PetReactions
    {
        /// <summary>
        /// Lower bound of the distance band passed to RouteToDynamicObjectRadius in every Run;
        /// routing happens only while the actor is standing.
        /// </summary>
        [Tunable][TunableComment("Min radius to route to broadcaster radius before playing back reaction")]
        public static float kRadiusMin = 2.5f;
        /// <summary>
        /// Upper bound of the same band; keep it at or above kRadiusMin, since the two are passed
        /// as min and max.
        /// </summary>
        [Tunable][TunableComment("Max radius to route to broadcaster radius before playing back reaction")]
        public static float kRadiusMax = 3.5f;
        /// <summary>
        /// Each of these looping flags feeds RandomUtil.RandomChance in exactly one branch of a
        /// Play method; a true roll swaps the plain reaction for its Looping counterpart.
        /// </summary>
        [Tunable][TunableComment("Chance that NegativePetAggressive reactions play a looping variant")]
        public static float kNegativePetAggressiveIsLooping = 0f;
        [Tunable][TunableComment("Chance that NegativePetSkittish reactions play a looping variant")]
        public static float kNegativePetSkittishIsLooping = 0f;
        [Tunable][TunableComment("Chance that NegativePet reactions play a looping variant")]
        public static float kNegativePetIsLooping = 0f;
        /// <summary>
        /// Read only by PlayNeutralReaction, which has no trait branches, so it governs every
        /// neutral reaction.
        /// </summary>
        [Tunable][TunableComment("Chance that NeutralPet reactions play a looping variant")]
        public static float kNeutralPetIsLooping = 0.0f;
        [Tunable][TunableComment("Chance that PositivePet reactions play a looping variant")]
        public static float kPositivePetIsLooping = 0f;
        [Tunable][TunableComment("Chance that PositivePetLoud reactions play a looping variant")]
        public static float kPositivePetLoudIsLooping = 0f;
        [Tunable][TunableComment("Chance that PositivePetQuiet reactions play a looping variant")]
        public static float kPositivePetQuietIsLooping = 0f;

        /// <summary>
        /// Positive reaction interaction; PlayPositiveReaction is public and static, so it can be
        /// called with any Sim without running this interaction.
        /// </summary>
        public sealed class ReactPositivePet : Interaction<Sim, IGameObject>
        {
            // Methods
            public static void PlayPositiveReaction(Sim Actor)
            {
                ReactionTypes reaction;
                // NoisyPet is checked first, so a pet with both NoisyPet and QuietPet gets the
                // loud variant; a pet with neither falls to the plain PositivePet pair.
                if (Actor.HasTrait(TraitNames.NoisyPet))
                {
                    reaction = (RandomUtil.RandomChance(kPositivePetLoudIsLooping) ? ReactionTypes.PositivePetLoudLooping : ReactionTypes.PositivePetLoud);
                }
                else if (Actor.HasTrait(TraitNames.QuietPet))
                {
                    reaction = (RandomUtil.RandomChance(kPositivePetQuietIsLooping) ? ReactionTypes.PositivePetQuietLooping : ReactionTypes.PositivePetQuiet);
                }
                else
                {
                    reaction = (RandomUtil.RandomChance(kPositivePetIsLooping) ? ReactionTypes.PositivePetLooping : ReactionTypes.PositivePet);
                }
                // ImmediateWithoutOverlay is the speed used for every reaction in this file.
                Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);
            }

            protected override bool Run()
            {
                // A null target skips routing, facing and look-at entirely, but the reaction still
                // plays below.
                if (Target != null)
                {
                    // Only a standing pet routes; in any other posture it reacts where it is,
                    // though it still gets the look-at.
                    if (this.Actor.Posture is Sim.StandingPosture)
                    {
                        this.Actor.RouteToDynamicObjectRadius(Target, kRadiusMin, kRadiusMax);
                        this.Actor.RouteTurnToFace(Target.Position);
                    }
                    // Target is cast with as, so a target that is not a GameObject passes null
                    // here.
                    this.Actor.LookAtManager.ConsiderReactionLookAt((Target as GameObject), 0x32, LookAtJointFilter.TorsoBones);
                }

                // Entry, commodity updates, reaction, end of updates and exit run in strict
                // nesting order; Run returns true on every path.
                base.StandardEntry();
                base.BeginCommodityUpdates();
                PlayPositiveReaction(this.Actor);
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }

            // Nested Types
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, ReactPositivePet>
            {
                /// <summary>
                /// Always true: this Test ignores actor, target and autonomy and never greys the
                /// interaction out.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
            }
            // Fields
            public static readonly InteractionDefinition Singleton = new Definition();
        }
        /// <summary>
        /// Neutral reaction interaction; unlike the other two it has no trait check, so one tunable
        /// decides looping for all pets.
        /// </summary>
        public sealed class ReactNeutralPet : Interaction<Sim, IGameObject>
        {

            public static void PlayNeutralReaction(Sim Actor)
            {
                ReactionTypes reaction = (RandomUtil.RandomChance(kNeutralPetIsLooping)
                    ? ReactionTypes.NeutralPetLooping
                    : ReactionTypes.NeutralPet);
                Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);
            }

            protected override bool Run()
            {
                if (Target != null)
                {
                    if (this.Actor.Posture is Sim.StandingPosture)
                    {
                        this.Actor.RouteToDynamicObjectRadius(Target, kRadiusMin, kRadiusMax);
                        this.Actor.RouteTurnToFace(Target.Position);
                    }
                    // Same Run sequence as ReactPositivePet; only the Play call differs.
                    this.Actor.LookAtManager.ConsiderReactionLookAt((Target as GameObject), 0x32, LookAtJointFilter.TorsoBones);
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                PlayNeutralReaction(this.Actor);
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }

            // Nested Types
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, ReactNeutralPet>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
            }
            // Fields
            public static readonly InteractionDefinition Singleton = new ReactNeutralPet.Definition();
        }
        /// <summary>
        /// Negative reaction interaction, mirroring ReactPositivePet with AggressivePet and
        /// SkittishPet in place of NoisyPet and QuietPet.
        /// </summary>
        public sealed class ReactNegativePet : Interaction<Sim, IGameObject>
        { 
            public static void PlayNegativeReaction(Sim Actor)
            {
                ReactionTypes reaction;
                // AggressivePet wins over SkittishPet when a pet has both; with neither trait the
                // plain NegativePet pair is used.
                if (Actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.AggressivePet))
                {
                    reaction = (RandomUtil.RandomChance(kNegativePetAggressiveIsLooping) ? ReactionTypes.NegativePetAggressiveLooping : ReactionTypes.NegativePetAggressive);
                }
                else if (Actor.HasTrait(Sims3.Gameplay.ActorSystems.TraitNames.SkittishPet))
                {
                    reaction = (RandomUtil.RandomChance(kNegativePetSkittishIsLooping) ? ReactionTypes.NegativePetSkittishLooping : ReactionTypes.NegativePetSkittish);
                }
                else
                {
                    reaction = (RandomUtil.RandomChance(kNegativePetIsLooping) ? ReactionTypes.NegativePetLooping : ReactionTypes.NegativePet);
                }
                Actor.PlayReaction(reaction, ReactionSpeed.ImmediateWithoutOverlay);
            }

            protected override bool Run()
            {
                // Same route, face and look-at steps as the other two Run methods.
                if (Target != null)
                {
                    if (this.Actor.Posture is Sim.StandingPosture)
                    {
                        this.Actor.RouteToDynamicObjectRadius(Target, kRadiusMin, kRadiusMax);
                        this.Actor.RouteTurnToFace(Target.Position);
                    }
                    this.Actor.LookAtManager.ConsiderReactionLookAt((Target as GameObject), 0x32, LookAtJointFilter.TorsoBones);
                }
                base.StandardEntry();
                base.BeginCommodityUpdates();
                PlayNegativeReaction(this.Actor);
                base.EndCommodityUpdates(true);
                base.StandardExit();
                return true;
            }

            // Nested Types
            private sealed class Definition : InteractionDefinition<Sim, IGameObject, ReactNegativePet>
            {
                /// <summary>
                /// Always passes, as in the other two definitions.
                /// </summary>
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();
            }
            // Fields
            public static readonly InteractionDefinition Singleton = new ReactNegativePet.Definition();
        }
    }
}
