/*
 * Defines the deer NPC animal role on top of NPCAnimal: its tuning, text keys, random gender,
 * outfit lookup, wander style and lot preferences. Every deer shares one static lot id,
 * sDesiredFulFillingLotId. SimulateRole seeds that id, checks against it and updates it around the
 * base simulation step. ScoreLot rewards the shared lot heavily, so deer tend to gather on one
 * lot, and lots with harvest plants also score higher.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.PetSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Roles
{
	public class Deer : NPCAnimal
	{
		[TunableComment("NPC Animal Tuning for Deer")]
		[Tunable]
		static NPCAnimal.Tuning kDeerNPCAnimalTuning = new NPCAnimal.Tuning();

		[TunableComment("Range: 0 - 100. Chance of making a Male Deer.")]
		[Tunable]
		static float kMaleDeerChance = 25f;

		[Tunable, TunableComment("If a lot has harvestables outside, this multiplier is applied to that lot's preference.")]
		static float kPreferHarvestableSourceMultiplier = 2;
		
		[Tunable, TunableComment("Prefered Same lot multiplier, this will try to keep the deers going to the same lot")]
		static float kPreferSameLotMultiplier = 80;

		[Tunable, TunableComment("The path length tuning for deer wandering around.")]
		static GameObject.RunAroundPathLengthTuning kWanderAroundPathLengthTuning = new GameObject.RunAroundPathLengthTuning();

		public Deer()
		{ }

		public Deer(RoleData data, SimDescription s, IRoleGiver roleGiver)
			: base(data, s, roleGiver)
		{ }

		public override string TooltipTitleKey
		{
			get
			{
				return "Gameplay/Roles/Deer:DeerToolTip";
			}
		}

		public override string CareerTitleKey
		{
			get
			{
				return "Gameplay/Roles/Deer:DeerCareerTitle";
			}
		}

		protected override void StartRole()
		{
			base.StartRole();
			Sim simInRole = base.SimInRole;
		}

		/// <summary>
		/// Shared by every deer instance; 0 means no shared lot has been chosen yet.
		/// </summary>
		public static ulong sDesiredFulFillingLotId = 0;

		public override void SimulateRole(float minPassed)
		{
			// The first deer to simulate while no shared lot exists seeds it with its own lot,
			// which may itself be 0.
			if (sDesiredFulFillingLotId == 0)
			{
				sDesiredFulFillingLotId = mFulfillingLotId;
			}


			Sim sim = mSim.CreatedSim;
			// Only a deer that exists in the world and is not routing drops a lot that differs
			// from the shared one, so a deer already walking is left alone.
			if (sim != null && sim.IsRouting == false)
			{
				if (sDesiredFulFillingLotId != mFulfillingLotId)
				{
					mFulfillingLotId = 0;
				}
			}

			ulong prevLotID = mFulfillingLotId;

			base.SimulateRole(minPassed);

			// If the base step changed this deer's lot, that lot becomes the shared target for all
			// deer.
			if (prevLotID != mFulfillingLotId)
			{
				sDesiredFulFillingLotId = mFulfillingLotId;
			}
		}

		public static CASAgeGenderFlags GetDeerGender()
		{


			// With the default of 25 on the 0 - 100 range, about one deer in four is male.
			if (RandomUtil.RandomChance(kMaleDeerChance))
			{
				return CASAgeGenderFlags.Male;
			}
			return CASAgeGenderFlags.Female;


		}

		public static ResourceKey GetDeerOutfit(CASAgeGenderFlags gender)
		{
			RoleData dataForCurrentWorld = RoleData.GetDataForCurrentWorld(RoleType.Deer, true);

			return NPCAnimal.GetNPCAnimalOutfit(gender, dataForCurrentWorld);
		}

		internal static SimDescription GetDeerSimDescription()
		{
			return GetNPCAnimalDescription(PetPoolType.NPCDeer);
		}

		public override NPCAnimal.Tuning NPCAnimalTuning
		{
			get
			{
				return kDeerNPCAnimalTuning;
			}
		}


		protected override float ScoreLot(Lot lot)
		{
			float score = base.ScoreLot(lot);

			if (lot.GetObjectsInRoom<HarvestPlant>(0).Count > 0)
			{
				score *= kPreferHarvestableSourceMultiplier;
			}

			// The multipliers stack: with default tuning, a base score of 1.5 on the shared lot
			// with a harvest plant becomes 1.5 × 2 × 80 = 240.
			if (sDesiredFulFillingLotId != 0 && lot.LotId == sDesiredFulFillingLotId)
			{
				score *= kPreferSameLotMultiplier;
			}

			return score;
		}

		protected override Sim.WalkStyle GetWanderWalkStyle()
		{
			// Each wander picks trot or walk with roughly even odds.
			if (!RandomUtil.CoinFlip())
			{
				return Sim.WalkStyle.PetTrot;
			}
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
