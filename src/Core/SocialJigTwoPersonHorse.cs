/*
 * Picks slots and footprint shapes for a two-sim social jig that involves horses. GetSlotForActor
 * sends every horse, whatever its age, to the horse slots. A human holding an umbrella goes to the
 * umbrella slots when the umbrella conditions hold, and everyone else gets the plain slots.
 * OnRegisterParticipants then disables the horse and dog footprint shapes that a side's species
 * does not need. SocialJigTwoPersonFoal also reads the four static hashes.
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
    public class SocialJigTwoPersonHorse : SocialJigTwoPerson
    {
        /// <summary>
        /// Each hash is computed once at type initialization from its shape name. The A hashes are
        /// used for the initiator side and the B hashes for the target side in
        /// OnRegisterParticipants.
        /// </summary>
        public static uint sHorseFootprintHashA = ResourceUtils.HashString32("horseSocial_ftp_placementPathingHorse_Shape0");

        public static uint sHorseFootprintHashB = ResourceUtils.HashString32("horseSocial_ftp_placementPathingHorse_Shape1");

        public static uint sDogFootprintHashA = ResourceUtils.HashString32("horseSocial_ftp_placementPathingDog_Shape0");

        public static uint sDogFootprintHashB = ResourceUtils.HashString32("horseSocial_ftp_placementPathingDog_Shape1");

        public override Slot GetSlotForActor(Sim actor, bool isInitiator)
        {
            // IsHorse is checked first, so a foal also takes SimAHorse or SimBHorse here.
            // SocialJigTwoPersonFoal is the variant that gives foals their own slots.
            if (actor.IsHorse)
            {
                if (isInitiator)
                {
                    return SocialJigTwoPerson.RoutingSlots.SimAHorse;
                }
                return SocialJigTwoPerson.RoutingSlots.SimBHorse;
            }
            else if (actor.IsHuman && GameUtils.IsInstalled(ProductVersion.EP8) && SocialSupportsUmbrellas && actor.Posture.Satisfies(CommodityKind.HoldingUmbrella, null))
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

        /// <summary>
        /// Footprints are only ever disabled, so a side whose species is Horse, Deer or any
        /// unlisted value keeps both its horse and dog shapes. Example: a human initiator with a
        /// dog target ends with the A-side horse and dog shapes off and only the B-side horse shape
        /// off.
        /// </summary>
        protected override void OnRegisterParticipants(Sim simA, Sim simB)
        {
            if (simA != null)
            {
                switch (simA.SimDescription.Species)
                {
                    case CASAgeGenderFlags.None:
                    case CASAgeGenderFlags.Human:
                    case CASAgeGenderFlags.Cat:
                    case CASAgeGenderFlags.LittleDog:
                    case CASAgeGenderFlags.Raccoon:
                        DisableFootprint(sHorseFootprintHashA);
                        DisableFootprint(sDogFootprintHashA);
                        break;
                    case CASAgeGenderFlags.Dog:
                        DisableFootprint(sHorseFootprintHashA);
                        break;
                }
            }
            if (simB != null)
            {
                switch (simB.SimDescription.Species)
                {
                    case CASAgeGenderFlags.None:
                    case CASAgeGenderFlags.Human:
                    case CASAgeGenderFlags.Cat:
                    case CASAgeGenderFlags.LittleDog:
                    case CASAgeGenderFlags.Raccoon:
                        DisableFootprint(sHorseFootprintHashB);
                        DisableFootprint(sDogFootprintHashB);
                        return;
                    case CASAgeGenderFlags.Dog:
                        DisableFootprint(sHorseFootprintHashB);
                        return;
                    default:
                        return;
                }
            }
        }
    }
}
