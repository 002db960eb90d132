/*
 * Picks slots and footprints for a two-sim social between small pets and other sims. Pets are
 * sorted by age into small-pet or puppy/kitten slots, and humans into toddler, child or plain
 * slots, with the initiator always taking the A variant. OnRegisterParticipants disables this
 * class's own sim footprint shape on any side held by a child or younger participant.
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


using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Core
{
    public class SocialJigTwoPersonSmallPet : SocialJigTwoPerson
    {
        /// <summary>
        /// Computed once from the shape names when the type is initialized. The A hash is disabled
        /// for the initiator side and the B hash for the target side.
        /// </summary>
        public static uint sSimFootprintHashA = ResourceUtils.HashString32("smallPetSocial_ftp_placementPathingSmall_Shape0");

        public static uint sSimFootprintHashB = ResourceUtils.HashString32("smallPetSocial__ftp_placementPathingSmall_Shape1");

        public override Slot GetSlotForActor(Sim actor, bool isInitiator)
        {
            CASAgeGenderFlags species = actor.SimDescription.Species;
            switch (species)
            {
                case CASAgeGenderFlags.Cat:
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                case CASAgeGenderFlags.Raccoon:
                    // Within the four pet cases only age selects the slot family, so an adult dog
                    // and an adult cat both get SimASmallPet when initiating.
                    if (actor.SimDescription.AdultOrAbove)
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimASmallPet;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimBSmallPet;
                    }
                    else
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimAPuppyKitten;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimBPuppyKitten;
                    }
                case CASAgeGenderFlags.None:
                case CASAgeGenderFlags.Human:
                    // Unlike SocialJigTwoPersonPuppyKitten, toddlers here get the dedicated
                    // toddler slots rather than the small-pet ones. Children get the child slots,
                    // and all other ages get the plain ones.
                    switch (actor.SimDescription.Age)
                    {
                        case Sims3.SimIFace.CAS.CASAgeGenderFlags.Toddler:
                            if (isInitiator)
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimToddlerA;
                            }
                            else
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimToddlerB;
                            }
                        case Sims3.SimIFace.CAS.CASAgeGenderFlags.Child:
                            if (isInitiator)
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimChildA;
                            }
                            else
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimChildB;
                            }
                        default:
                            if (isInitiator)
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimA;
                            }
                            else
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimB;
                            }
                    }
                // Any other species takes the plain SimA or SimB slot.
                default:
                    if (isInitiator)
                    {
                        return SocialJigTwoPerson.RoutingSlots.SimA;
                    }
                    return SocialJigTwoPerson.RoutingSlots.SimB;
            }
        }

        /// <summary>
        /// Each side is checked independently, and null participants are skipped. Example: an adult
        /// initiator with a toddler target leaves sSimFootprintHashA enabled and disables
        /// sSimFootprintHashB.
        /// </summary>
        protected override void OnRegisterParticipants(Sim simA, Sim simB)
        {
            if (simA != null && simA.SimDescription.ChildOrBelow)
            {
                DisableFootprint(sSimFootprintHashA);
            }
            if (simB != null && simB.SimDescription.ChildOrBelow)
            {
                DisableFootprint(sSimFootprintHashB);
            }
        }
    }
}
