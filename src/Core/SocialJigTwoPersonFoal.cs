/*
 * Picks routing slots and trims placement footprints for a two-sim social jig whose participants
 * may include foals. GetSlotForActor maps each actor's species, age and, for humans, umbrella
 * posture to a slot family, and isInitiator picks the A or B variant of that family.
 * OnRegisterParticipants then disables footprint shapes on each side according to that side's
 * species. It mixes this class's two foal hashes with the horse and dog hashes published as static
 * fields on SocialJigTwoPersonHorse. Slot choice and footprint choice are made in separate
 * methods, so changing a species mapping in one usually needs a matching change in the other.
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
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Core
{
    public class SocialJigTwoPersonFoal : SocialJigTwoPerson
    {
        /// <summary>
        /// Each footprint identifier is computed once, when the type is initialized, by hashing the
        /// shape name with ResourceUtils.HashString32. DisableFootprint is given these exact
        /// values, so changing a shape string changes which footprint is affected.
        /// </summary>
        public static uint sFoalFootprintHashA = ResourceUtils.HashString32("horseSocial_ftp_placementPathingFoal_Shape1");

        public static uint sFoalFootprintHashB = ResourceUtils.HashString32("horseSocial_ftp_placementPathingFoal_Shape0");

        public override Slot GetSlotForActor(Sim actor, bool isInitiator)
        {
            // Species decides the slot family first and age second. Example: an adult dog that
            // initiates gets SimADog, while an adult dog that is the target gets SimBDog.
            switch (actor.SimDescription.Species)
            {
                case CASAgeGenderFlags.Cat:
                case CASAgeGenderFlags.LittleDog:
                case CASAgeGenderFlags.Raccoon:
                {
                    if (isInitiator)
                    {
                        return SocialJigTwoPerson.RoutingSlots.SimASmallPet;
                    }
                    return SocialJigTwoPerson.RoutingSlots.SimBSmallPet;
                }
                // Dogs split by age: AdultOrAbove uses the dog slots, and anything younger falls
                // back to the small-pet slots shared with cats, little dogs and raccoons.
                case CASAgeGenderFlags.Dog:
                {
                    if (actor.SimDescription.AdultOrAbove)
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimADog;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimBDog;
                    }
                    else
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimASmallPet;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimBSmallPet;
                    }
                }
                // A horse that is not AdultOrAbove is routed to the foal slots; adult horses keep
                // the full-size horse slots.
                case CASAgeGenderFlags.Horse:
                {
                    if (actor.SimDescription.AdultOrAbove)
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimAHorse;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimBHorse;
                    }
                    else
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimAFoal;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimBFoal;
                    }
                }
                // Deer of every age share the foal slots.
                case CASAgeGenderFlags.Deer:
                {
                    if (isInitiator)
                    {
                        return SocialJigTwoPerson.RoutingSlots.SimAFoal;
                    }
                    return SocialJigTwoPerson.RoutingSlots.SimBFoal;
                }
                case CASAgeGenderFlags.Human:
                {
                    // The conditions are evaluated left to right and stop at the first false one,
                    // so the posture is queried only when ProductVersion.EP8 is installed and
                    // SocialSupportsUmbrellas is true. A human who fails any of the three takes
                    // the plain SimA or SimB slot.
                    if (GameUtils.IsInstalled(ProductVersion.EP8) && SocialSupportsUmbrellas && actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimAUmbrella;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimBUmbrella;
                    }
                    else
                    {
                        if (isInitiator)
                        {
                            return SocialJigTwoPerson.RoutingSlots.SimA;
                        }
                        return SocialJigTwoPerson.RoutingSlots.SimB;
                    }
                }
                // Species not listed, including None, get the plain slots.
                default:
                {
                    if (isInitiator)
                    {
                        return SocialJigTwoPerson.RoutingSlots.SimA;
                    }
                    return SocialJigTwoPerson.RoutingSlots.SimB;
                }
            }
        }

        /// <summary>
        /// This method only removes footprints; nothing here re-enables one, so whatever is still
        /// enabled after both switches remains on the jig. A null participant leaves its side
        /// untouched.
        /// </summary>
        protected override void OnRegisterParticipants(Sim simA, Sim simB)
        {
            if (simA != null)
            {
                switch (simA.SimDescription.Species)
                {
                    // Humans, species None and the small pets disable all three large shapes on
                    // the A side.
                    case CASAgeGenderFlags.None:
                    case CASAgeGenderFlags.Human:
                    case CASAgeGenderFlags.Cat:
                    case CASAgeGenderFlags.LittleDog:
                    case CASAgeGenderFlags.Raccoon:
                        DisableFootprint(sFoalFootprintHashA);
                        DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashA);
                        DisableFootprint(SocialJigTwoPersonHorse.sDogFootprintHashA);
                        break;
                    case CASAgeGenderFlags.Dog:
                        DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashA);
                        DisableFootprint(sFoalFootprintHashB);
                        break;
                    // Deer lose only the adult horse shape on the A side and keep the foal and dog
                    // shapes.
                    case CASAgeGenderFlags.Deer:
                        DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashA);
                        break;
                    // An adult horse initiator keeps every A-side footprint, while a foal
                    // initiator loses the adult horse shape.
                    case CASAgeGenderFlags.Horse:
                        if (simA.IsFoal)
                        {
                            DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashA);
                        }
                        break;
                }
            }
            // The B side follows the same species table with the B-side hashes. Every case except
            // Horse returns at once, so only horses reach the IsFoal check below.
            if (simB != null)
            {
                switch (simB.SimDescription.Species)
                {
                    case CASAgeGenderFlags.None:
                    case CASAgeGenderFlags.Human:
                    case CASAgeGenderFlags.Cat:
                    case CASAgeGenderFlags.LittleDog:
                    case CASAgeGenderFlags.Raccoon:
                        DisableFootprint(sFoalFootprintHashB);
                        DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashB);
                        DisableFootprint(SocialJigTwoPersonHorse.sDogFootprintHashB);
                        return;
                    case CASAgeGenderFlags.Dog:
                        DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashB);
                        DisableFootprint(sFoalFootprintHashB);
                        return;
                    case CASAgeGenderFlags.Deer:
                        DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashB);
                        return;
                    case CASAgeGenderFlags.Horse:
                        break;
                    default:
                        return;
                }
                // Example: a foal target disables sHorseFootprintHashB, while an adult horse
                // target leaves every B-side shape enabled.
                if (simB.IsFoal)
                {
                    DisableFootprint(SocialJigTwoPersonHorse.sHorseFootprintHashB);
                }
            }
        }
    }
}
