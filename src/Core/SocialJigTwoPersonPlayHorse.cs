/*
 * Gives each participant in a two-sim play social either a foal slot or an adult horse slot,
 * chosen by IsFoal.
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
    public class SocialJigTwoPersonPlayHorse : SocialJigTwoPerson
    {
        /// <summary>
        /// The initiator flag picks the A or B side and IsFoal picks the slot size. Any actor that
        /// is not a foal, including a non-horse, gets the adult horse slot. Example: a foal
        /// initiator with an adult horse target yields SimAFoal and SimBHorse.
        /// </summary>
        public override Slot GetSlotForActor(Sim actor, bool isInitiator)
        {
            if (isInitiator)
            {
                if (actor.IsFoal)
                {
                    return SocialJigTwoPerson.RoutingSlots.SimAFoal;
                }
                return SocialJigTwoPerson.RoutingSlots.SimAHorse;
            }
            else
            {
                if (actor.IsFoal)
                {
                    return SocialJigTwoPerson.RoutingSlots.SimBFoal;
                }
                return SocialJigTwoPerson.RoutingSlots.SimBHorse;
            }
        }
    }
}
