/*
 * Picks slots and footprints for a two-sim social built around young pets. GetSlotForActor sorts
 * pets by age into puppy/kitten or small-pet slots, and humans by age into small-pet, child or
 * plain slots, with the initiator on the A side. OnRegisterParticipants turns off the large
 * footprint shape on any side whose participant is a child or younger.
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
    public class SocialJigTwoPersonPuppyKitten : SocialJigTwoPerson
    {
        /// <summary>
        /// Hashed once at type initialization. OnRegisterParticipants uses the A hash for the
        /// initiator side and the B hash for the target side.
        /// </summary>
        public static uint sLargeFootprintHashA = ResourceUtils.HashString32("smallPetSocial__ftp_placementPathingLarge_Shape1");

        public static uint sLargeFootprintHashB = ResourceUtils.HashString32("smallPetSocial_ftp_placementPathingLarge_Shape0");

        public override Slot GetSlotForActor(Sim actor, bool isInitiator)
        {
            CASAgeGenderFlags species = actor.SimDescription.Species;
            switch (species)
            {
                case CASAgeGenderFlags.Cat:
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                case CASAgeGenderFlags.Raccoon:
                    // Adult or older cats, dogs, little dogs and raccoons take the small-pet
                    // slots, and younger ones take the puppy/kitten slots.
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
                    // Human ages are matched exactly. Toddler shares the small-pet slots with
                    // adult pets, Child gets the child slots, and every other age value gets the
                    // plain SimA or SimB slot.
                    switch (actor.SimDescription.Age)
                    {
                        case Sims3.SimIFace.CAS.CASAgeGenderFlags.Toddler:
                            if (isInitiator)
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimASmallPet;
                            }
                            else
                            {
                                return SocialJigTwoPerson.RoutingSlots.SimBSmallPet;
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
                // Species not listed, such as horses or deer, fall through to the plain slots.
                default:
                    if (isInitiator)
                    {
                        return SocialJigTwoPerson.RoutingSlots.SimA;
                    }
                    return SocialJigTwoPerson.RoutingSlots.SimB;
            }
        }

        /// <summary>
        /// Each side is checked on its own, and a null participant or one older than child leaves
        /// that side's shape enabled. Example: a child initiator with an adult target disables only
        /// sLargeFootprintHashA.
        /// </summary>
        protected override void OnRegisterParticipants(Sim simA, Sim simB)
        {
            if (simA != null && simA.SimDescription.ChildOrBelow)
            {
                DisableFootprint(sLargeFootprintHashA);
            }
            if (simB != null && simB.SimDescription.ChildOrBelow)
            {
                DisableFootprint(sLargeFootprintHashB);
            }
        }
    }
}
