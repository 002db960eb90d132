/*
 * Two plain data holders for scripted reactions. One pairs a reaction level with the distance
 * within which the reaction can be witnessed. The other groups a trait list, age/gender flags, a
 * reaction type and thought-balloon strings. Each has a parameterless constructor that leaves
 * fields at defaults and a constructor that fills every field. Neither validates its input, and
 * the list and array are stored as the same references the caller passed.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.ScriptedReactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace.CAS;
using System.Xml.Serialization;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.UI.Hud;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Objects.ScriptedReactions
{
    public class ReactionListData
    {
        /// <summary>
        /// Left at the enum's default value when the parameterless constructor is used.
        /// </summary>
        public ScriptedReactionLevel Level;
        public float WitnessDistance;

        public ReactionListData()
        { }

        public ReactionListData(ScriptedReactionLevel level, float witnessDistance)
        {
            Level = level;
            WitnessDistance = witnessDistance;
        }
    }

    public class GenericReactionData
    {
        // Reaction data
        public List<TraitNames> Traits;
        /// <summary>
        /// A flags value, so it may combine several ages or genders in one field.
        /// </summary>
        public CASAgeGenderFlags Age;
        public ReactionTypes Reaction;
        /// <summary>
        /// Stored as given, so later changes to the caller's array show up here.
        /// </summary>
        public string[] ThoughtBalloons;

        public GenericReactionData()
        { }
        

        public GenericReactionData(List<TraitNames> traits, CASAgeGenderFlags age, ReactionTypes reaction, string[] thoughtBalloons)
        {
            Traits = traits;
            Age = age;
            Reaction = reaction;
            ThoughtBalloons = thoughtBalloons;
        }
    }
}
