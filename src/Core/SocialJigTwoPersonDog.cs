/*
 * Places the two participants of a dog-capable social jig. Routing slots are chosen by species, by
 * age and by whether the Sim starts the social. For participants that are not full-size adult
 * dogs, the matching dog pathing footprint is turned off. Footprint A follows the first registered
 * Sim and footprint B follows the second.
 */
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace.CAS;
using System.Runtime.CompilerServices;

namespace Sims3.Gameplay.Core
{
	public class SocialJigTwoPersonDog : SocialJigTwoPerson
	{
		/// <summary>
		/// Hashed footprint names. OnRegisterParticipants pairs A with simA and B with simB.
		/// </summary>
		public static uint sDogFootprintHashA = ResourceUtils.HashString32("dogSocial_ftp_placementPathingDog_Shape0");
		public static uint sDogFootprintHashB = ResourceUtils.HashString32("dogSocial__ftp_placementPathingDog_Shape1");

		/// <summary>
		/// Pets (cat, dog, little dog, raccoon) use SimA/SimB as adults and the puppy-kitten slots
		/// when younger. Humans and None use the toddler slots for toddlers and SimA/SimB
		/// otherwise. Any other species falls back to SimA/SimB. The initiator always gets the A
		/// variant.
		/// </summary>
		public override Slot GetSlotForActor(Sim actor, bool isInitiator)
		{
			Slot result;

			switch (actor.SimDescription.Species)
			{
			case CASAgeGenderFlags.Cat:
			case CASAgeGenderFlags.Dog:
			case CASAgeGenderFlags.LittleDog:
			case CASAgeGenderFlags.Raccoon:
				{
					if (actor.SimDescription.AdultOrAbove)
					{
						result = isInitiator ? RoutingSlots.SimA : RoutingSlots.SimB;
					}
					else
					{
						result = isInitiator ? RoutingSlots.SimAPuppyKitten : RoutingSlots.SimBPuppyKitten;
					}
					break;
				}
			case CASAgeGenderFlags.None:
			case CASAgeGenderFlags.Human:
			{
				if (actor.SimDescription.Toddler)
				{
					result = isInitiator ? RoutingSlots.SimToddlerA : RoutingSlots.SimToddlerB;
				}
				else
				{
					result = isInitiator ? RoutingSlots.SimA : RoutingSlots.SimB;
				}
				break;
			}
			default:
				{
					result = isInitiator ? RoutingSlots.SimA : RoutingSlots.SimB;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// A null participant leaves its footprint as it is. Any Sim that is not a full-size dog,
		/// or is a puppy, has its side's footprint disabled.
		/// </summary>
		protected override void OnRegisterParticipants(Sim simA, Sim simB)
		{
			if (simA != null)
			{
				if (!simA.IsFullSizeDog || simA.IsPuppy)
				{
					DisableFootprint(SocialJigTwoPersonDog.sDogFootprintHashA);
				}
			}
			if (simB != null)
			{
				if (!simB.IsFullSizeDog || simB.IsPuppy)
				{
					DisableFootprint(SocialJigTwoPersonDog.sDogFootprintHashB);
				}
			}
		}
	}
}
