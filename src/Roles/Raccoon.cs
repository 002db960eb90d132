/*
 * Defines the raccoon NPC animal role on top of NPCAnimal: its tuning, text keys, outfit and
 * description lookup, wander style and lot preference. ScoreLot raises a lot's base score when any
 * outdoor food source is present, which draws raccoons toward trash and pet food. The static
 * helpers get raccoon descriptions from the NPCRaccoon pet pool and outfits from the current
 * world's raccoon role data.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.PetSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Roles
{
	public class Raccoon : NPCAnimal
	{
		[TunableComment("NPC Animal Tuning for Raccoons")]
		[Tunable]
		static NPCAnimal.Tuning kRaccoonNPCAnimalTuning = new NPCAnimal.Tuning();

		[Tunable, TunableComment("If a lot has a food source outside, this multiplier is applied to that lot's preference.")]
		static float kPreferFoodSourceMultiplier = 2;

		/// <summary>
		/// Hunger values are negative here, so the default -50 sits halfway toward the -100 end of
		/// the range.
		/// </summary>
		[TunableComment("Range negative floats 0 to -100. If the raccoon's hunger motive is below this threshold, they have an increased chance to bite people when pet.")]
		[Tunable]
		public static float kHungerThresholdForHigherChanceBite = -50f;

		[Tunable, TunableComment("The path length tuning for raccoons wandering around.")]
		static GameObject.RunAroundPathLengthTuning kWanderAroundPathLengthTuning = new GameObject.RunAroundPathLengthTuning();

		public Raccoon()
		{ }

		public Raccoon(RoleData data, SimDescription s, IRoleGiver roleGiver)
			: base(data, s, roleGiver)
		{ }

		public override string TooltipTitleKey
		{
			get
			{
				return "Gameplay/Roles/Raccoon:RaccoonToolTip";
			}
		}

		public override string CareerTitleKey
		{
			get
			{
				return "Gameplay/Roles/Raccoon:RaccoonCareerTitle";
			}
		}

		protected override void StartRole()
		{
			base.StartRole();
			Sim simInRole = base.SimInRole;
		}

		internal static SimDescription GetRaccoonSimDescription()
		{
			return GetNPCAnimalDescription(PetPoolType.NPCRaccoon);
		}

		public static ResourceKey GetRaccoonOutfit(CASAgeGenderFlags gender)
		{
			// The outfit is chosen by NPCAnimal from the current world's raccoon role data and the
			// requested gender.
			RoleData dataForCurrentWorld = RoleData.GetDataForCurrentWorld(RoleType.Raccoon, true);

			return NPCAnimal.GetNPCAnimalOutfit(gender, dataForCurrentWorld);
		}

		public override NPCAnimal.Tuning NPCAnimalTuning
		{
			get
			{
				return kRaccoonNPCAnimalTuning;
			}
		}

		protected override float ScoreLot(Lot lot)
		{
			float score = base.ScoreLot(lot);

			// Any one of these three kinds in room 0 is enough, and the multiplier applies once
			// however many are found. With default tuning, a base score of 3 becomes 6.
			if (lot.GetObjectsInRoom<TrashcanOutside>(0).Count > 0
				|| lot.GetObjectsInRoom<ICatFoodSource>(0).Count > 0
				|| lot.GetObjectsInRoom<TrashPile>(0).Count > 0)
			{
				score *= kPreferFoodSourceMultiplier;
			}

			return score;
		}

		protected override Sim.WalkStyle GetWanderWalkStyle()
		{
			// Unlike deer, raccoons walk on every wander and never trot.
			return Sim.WalkStyle.PetWalk;
		}

		protected override GameObject.RunAroundPathLengthTuning RunAroundPathLengthTuning
		{
			get
			{
				return kWanderAroundPathLengthTuning;
			}
		}
	}
}
