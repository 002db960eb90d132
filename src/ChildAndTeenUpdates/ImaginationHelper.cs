/*
 * Static helpers for a child's imaginary play: a shared eligibility test that needs a child
 * without the NoSenseOfHumor trait, a sound cue, and lookup of a costume in the sim's Imaginary
 * outfit category. GetSimOutfitForActor fills that category the first time it finds it empty,
 * using PopulateImaginationCostumes. It then uses an ImaginationUniformType value as an index into
 * the category's outfit list.
 */
using System;
using System.Collections;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ChildAndTeenUpdates
{
	public static class ImaginationHelper
	{
		public static ResourceKey sImaginationIcon = ResourceKey.CreatePNGKey("piemenu_imagination", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP4));
		public static string sImaginationStingName = "sting_magic_imagination";
		public static string sPresideRoyalCourtLoop = "sting_child_court_loop";
		/// <summary>
		/// The underlying values (0 and 1) are used directly as list indexes in
		/// GetSimOutfitForActor.
		/// </summary>
		public enum ImaginationUniformType : short
		{
			GoForJoyRide,
			PresideOverRoyalCourt
		}
		public static bool ImaginaryItemsCommonTest(Sim actor)
		{
			if (!actor.SimDescription.Child)
			{
				return false;
			}
			if (actor.HasTrait(TraitNames.NoSenseOfHumor))
			{
				return false;
			}
			return true;
		}
		public static void PlayImaginationSting(Sim actor)
		{
			// The sting is skipped for a null actor and for any sim that is not the active sim.
			if (actor != null && actor.IsActiveSim)
			{
				Audio.StartObjectSound(actor.ObjectId, sImaginationStingName, false);
			}
		}
		private static bool PopulateImaginationCostumes(SimDescription simDescription)
		{
			bool isFemale = simDescription.IsFemale;
			// The key name is built from a gender letter and a random variant number; the second
			// key also inserts Queen or King.
			string keyName = string.Format("c{0}AccessoriesJoyrideVar{1}", isFemale ? "f" : "m", RandomUtil.GetInt(1, 4));
			string keyName2 = string.Format("c{0}BodyEP4{1}Var{2}", isFemale ? "f" : "m", isFemale ? "Queen" : "King", RandomUtil.GetInt(1, 4));
			SimOutfit simOutfit = OutfitUtils.CreateOutfitForSim(simDescription, ResourceKey.CreateOutfitKeyFromProductVersion(keyName, ProductVersion.EP4), OutfitCategories.Imaginary, OutfitCategories.Formalwear, true);
			SimOutfit simOutfit2 = OutfitUtils.CreateOutfitForSim(simDescription, ResourceKey.CreateOutfitKeyFromProductVersion(keyName2, ProductVersion.EP4), OutfitCategories.Imaginary, OutfitCategories.Formalwear, true);
			// Reports success only when both outfits were created.
			if (simOutfit != null && simOutfit2 != null)
			{
				return true;
			}
			return false;
		}
		public static SimOutfit GetSimOutfitForActor(SimDescription simDescription, ImaginationUniformType imaginationType)
		{
			ArrayList outfits = simDescription.GetOutfits(OutfitCategories.Imaginary);
			// When the category is empty, the costumes are created here and the list is read again
			// so the index below sees them.
			if (outfits.Count == 0)
			{
				if (!PopulateImaginationCostumes(simDescription))
				{
					return null;
				}
				outfits = simDescription.GetOutfits(OutfitCategories.Imaginary);
			}
			// An index past the end gives null; for example, with one outfit present,
			// PresideOverRoyalCourt (1) >= 1 returns null.
			if ((short)imaginationType >= outfits.Count)
			{
				return null;
			}
			return outfits[(int)((short)imaginationType)] as SimOutfit;
		}
	}
}
