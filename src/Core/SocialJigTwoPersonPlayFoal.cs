/*
 * Gives a two-sim play social the foal slots for both participants, whatever their species or age.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Roles;
using Sims3.UI.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;



namespace Sims3.Gameplay.Core
{
    public class SocialJigTwoPersonPlayFoal : SocialJigTwoPerson
    {
        /// <summary>
        /// Only isInitiator matters: the initiator always gets SimAFoal and the other actor
        /// SimBFoal. An adult horse or a human in this jig still stands at a foal slot.
        /// </summary>
        public override Slot GetSlotForActor(Sim actor, bool isInitiator)
        {
            if (isInitiator)
            {
                return SocialJigTwoPerson.RoutingSlots.SimAFoal;
            }
            return SocialJigTwoPerson.RoutingSlots.SimBFoal;
        }
    }
}
