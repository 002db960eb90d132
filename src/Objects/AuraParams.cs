/*
 * Holds the tunable settings for an aura, with their defaults: which traits and occupations make a
 * nearby sim run away, boo or cheer, how much liking changes, how long the effects last, and which
 * interaction priorities to use. SimpleAura reads these fields each time a sim enters its
 * broadcaster's range.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects
{
    [Sims3.SimIFace.Persistable]
    public class AuraParams
    {
        // Methods
        public AuraParams Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares the same trait, occupation
            // and reaction arrays as the original.
            return (AuraParams) base.MemberwiseClone();
        }

        // Fields
        [Sims3.SimIFace.TunableComment("Max relationship level for a sim to run away")]
        public int RelationshipToRunAway = 10;
        /// <summary>
        /// Running away is tested first and needs three things: no relationship, strangers, or
        /// liking at or below RelationshipToRunAway; any one of these traits; and a different home
        /// lot.
        /// </summary>
        [Sims3.SimIFace.TunableComment("The traits a sim must have to run away")]
        public Sims3.Gameplay.ActorSystems.TraitNames[] RunAwayTraits = new Sims3.Gameplay.ActorSystems.TraitNames[] { Sims3.Gameplay.ActorSystems.TraitNames.Coward, Sims3.Gameplay.ActorSystems.TraitNames.Neurotic, Sims3.Gameplay.ActorSystems.TraitNames.Loser, Sims3.Gameplay.ActorSystems.TraitNames.OverEmotional };
        [Sims3.SimIFace.TunableComment("Occupations that will always have a negative reaction to this aura")]
        public Sims3.Gameplay.Careers.OccupationNames[] BooOccupations = new Sims3.Gameplay.Careers.OccupationNames[] { Sims3.Gameplay.Careers.OccupationNames.LawEnforcement };
        /// <summary>
        /// The boo test runs before the cheer test, so a sim with both a boo trait and a cheer
        /// trait boos. Pets never use the boo or cheer lists.
        /// </summary>
        [Sims3.SimIFace.TunableComment("The traits a sim must have to boo")]
        public Sims3.Gameplay.ActorSystems.TraitNames[] BooTraits = new Sims3.Gameplay.ActorSystems.TraitNames[] { Sims3.Gameplay.ActorSystems.TraitNames.Good, Sims3.Gameplay.ActorSystems.TraitNames.Friendly, Sims3.Gameplay.ActorSystems.TraitNames.FamilyOriented };
        [Sims3.SimIFace.TunableComment("Occupations that will always have a positive reaction to this aura")]
        public Sims3.Gameplay.Careers.OccupationNames[] CheerOccupations = new Sims3.Gameplay.Careers.OccupationNames[] { Sims3.Gameplay.Careers.OccupationNames.Criminal };
        [Sims3.SimIFace.TunableComment("The traits a sim must have to cheer")]
        public Sims3.Gameplay.ActorSystems.TraitNames[] CheerTraits = new Sims3.Gameplay.ActorSystems.TraitNames[] { Sims3.Gameplay.ActorSystems.TraitNames.Evil, Sims3.Gameplay.ActorSystems.TraitNames.MeanSpirited, Sims3.Gameplay.ActorSystems.TraitNames.Insane };
        /// <summary>
        /// Liking changes only when a relationship already exists, so a sim with no relationship
        /// reacts but its liking stays as it was.
        /// </summary>
        [Sims3.SimIFace.TunableComment("How much relationship an opposed sim loses")]
        public int RelationshipToLose = -3;
        [Sims3.SimIFace.TunableComment("How much relationship an aligned sim gains")]
        public int RelationshipToGain = 5;
        /// <summary>
        /// StopVFX runs at VFXLength and DestroyVFX at VFXLength plus VFXDieLength, so the defaults
        /// give 3 and then 6 sim minutes.
        /// </summary>
        [Sims3.SimIFace.TunableComment("How long in sim minutes the aura should last.")]
        public float VFXLength = 3f;
        [Sims3.SimIFace.TunableComment("The time it takes for the vfx to fade")]
        public float VFXDieLength = 3f;
        /// <summary>
        /// One entry is picked at random for each cheer.
        /// </summary>
        [Sims3.SimIFace.TunableComment("The ReactionTypes used positively")]
        public Sims3.Gameplay.ActorSystems.ReactionTypes[] PositiveReactions = new Sims3.Gameplay.ActorSystems.ReactionTypes[] { Sims3.Gameplay.ActorSystems.ReactionTypes.Cheer, Sims3.Gameplay.ActorSystems.ReactionTypes.Wave };
        [Sims3.SimIFace.TunableComment("The ReactionTypes used negatively")]
        public Sims3.Gameplay.ActorSystems.ReactionTypes[] NegativeReactions = new Sims3.Gameplay.ActorSystems.ReactionTypes[] { Sims3.Gameplay.ActorSystems.ReactionTypes.Boo };
        /// <summary>
        /// Pet reactions use this priority too.
        /// </summary>
        [Sims3.SimIFace.TunableComment("The priority the boo and cheer reactions will be run at.")]
        public InteractionPriorityLevel ReactionPriority = InteractionPriorityLevel.Autonomous;
        [Sims3.SimIFace.TunableComment("Range:  Interaction priority levels.  Description:  The priority that the 'run away' interaction gets ")]
        public InteractionPriorityLevel RunAwayPriority = InteractionPriorityLevel.NonCriticalNPCBehavior;
    }
}
