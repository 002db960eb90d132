/*
 * Holds one parsed PostReactionWitness row: the witness age and trait filter, plus the social and
 * interaction to push onto that witness when a scripted reaction ends.
 */
using System.Collections.Generic;

using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Objects.ScriptedReactions
{
    public class PostReactionData
    {
        public List<TraitNames> Traits;
        /// <summary>
        /// Age flags the witness must share; 0 means any age.
        /// </summary>
        public CASAgeGenderFlags Age;
        public string Social;
        public InteractionDefinition Definition;

        public PostReactionData()
        {
        }

        public PostReactionData(List<TraitNames> traits, CASAgeGenderFlags age, string social,InteractionDefinition definition)
        {
            Traits = traits;
            Age = age;
            Social = social;
            Definition = definition;
        }
    }
}
