/*
 * Defines dried-food morsels whose eating rules live in an abstract base, while each concrete
 * grade supplies its own tunable hunger gain and Meal buff through the DriedFoodTuning property.
 * The base limits autonomous eating, applies a buff and hunger after eating, and counts each meal
 * in the sim's tomb stats. A spawner flag blocks hand-tool pickup. The flag is cleared when the
 * object starts up inside an inventory, and it is saved and loaded with the object's exported
 * content.
 */
using System;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Rewards;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public abstract class DriedFood : Morsel, ITreasureSpawnableObject
	{
		/// <summary>
		/// Per-grade values read by PostConsumptionBehavior; each subclass holds one static
		/// instance of it, marked tunable.
		/// </summary>
		protected class Tuning
		{
			[TunableComment("Range: Positive float. How much hunger the sim should gain from eating this dried food.")]
			public float HungerGain;

			[TunableComment("Range: Positive int. Strength of the Meal buff the sim gets form eating this. Reference Cooking tunables to see ranges for Good/Great/Amazing buffs. Set to 0 for no buff.")]
			public int MealBuffStrength;

			[TunableComment("Range: Positive float. Duration of the Meal buff the sim gets form eating this. Reference Cooking tunables to see ranges for Good/Great/Amazing buffs.")]
			public float MealBuffDuration = 120f;
		}

		private const uint kExportGuidIsOnSpawner = 148561561u;

		private bool mIsOnSpawner;

		/// <summary>
		/// Lets the shared base read the tuning of whichever concrete grade this object is.
		/// </summary>
		protected abstract DriedFood.Tuning DriedFoodTuning
		{
			get;
		}

		public override bool EatMorselTest(Sim sim, bool bIsAutonomous)
		{
			// User-directed eating is always allowed. Autonomy is refused to robots, and to snobs
			// unless they are Very Hungry or Starving.
			if (bIsAutonomous)
			{
				if ((sim.HasTrait(TraitNames.Snob) && !sim.BuffManager.HasAnyElement(new BuffNames[]
				{
					BuffNames.VeryHungry,
					BuffNames.Starving
				})) || sim.SimDescription.IsRobot)
				{
					return false;
				}
			}
			return true;
		}

		public override void PreConsumptionBehavior(Sim sim, InteractionInstance ii, out bool checkForStuffed)
		{
			ii.AddMotiveArrow(CommodityKind.Hunger, true);
			checkForStuffed = true;
		}

		public override void PostConsumptionBehavior(Sim sim)
		{
			// Snobs get Foul Food in place of any Meal buff but still gain hunger below; a
			// MealBuffStrength of 0 gives no buff at all.
			if (sim.HasTrait(TraitNames.Snob))
			{
				sim.BuffManager.AddElement(BuffNames.FoulFood, Origin.FromEatingDriedFood);
			}
			else if (this.DriedFoodTuning.MealBuffStrength > 0)
			{
				sim.BuffManager.AddElement(BuffNames.Meal, this.DriedFoodTuning.MealBuffStrength, this.DriedFoodTuning.MealBuffDuration, Origin.FromEatingDriedFood);
			}
			sim.Motives.ChangeValue(CommodityKind.Hunger, this.DriedFoodTuning.HungerGain);
			sim.SimDescription.TombStats.IncrementDriedFoodConsumed();
		}

		public override bool HandToolAllowUserPickup()
		{
			// Food on a spawner can't be picked up with the hand tool until the flag is cleared.
			if (this.mIsOnSpawner)
			{
				return false;
			}
			return base.HandToolAllowUserPickup();
		}

		public override void OnStartup()
		{
			base.OnStartup();
			// Food that starts up in an inventory is no longer on a spawner, whatever value was
			// loaded.
			if (this.InInventory)
			{
				this.mIsOnSpawner = false;
			}
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			// Import reads the same key back and defaults to false when it is absent, so the two
			// keys must stay equal.
			writer.WriteBool(148561561u, this.mIsOnSpawner);
			return result;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			reader.ReadBool(148561561u, out this.mIsOnSpawner, false);
			return result;
		}

		public void OnTreasureCollected(Sim s, bool playCollectionBehavior)
		{
		}

		/// <summary>
		/// Always reports collected, and OnTreasureCollected does nothing, so collection as
		/// treasure adds no behaviour to this food.
		/// </summary>
		public bool HasBeenCollected
		{
			get
			{
				return true;
			}
		}

		public bool IsOnSpawner
		{
			get
			{
				return this.mIsOnSpawner;
			}
			set
			{
				this.mIsOnSpawner = value;
			}
		}
	}

	public class DriedFoodLow : DriedFood
	{
		[Tunable]
		private static DriedFood.Tuning kTuning = new DriedFood.Tuning();

		protected override DriedFood.Tuning DriedFoodTuning
		{
			get
			{
				return DriedFoodLow.kTuning;
			}
		}
	}

	public class DriedFoodMid : DriedFood
	{
		[Tunable]
		private static DriedFood.Tuning kTuning = new DriedFood.Tuning();

		protected override DriedFood.Tuning DriedFoodTuning
		{
			get
			{
				return DriedFoodMid.kTuning;
			}
		}
	}

	public class DriedFoodHigh : DriedFood
	{
		[Tunable]
		private static DriedFood.Tuning kTuning = new DriedFood.Tuning();

		protected override DriedFood.Tuning DriedFoodTuning
		{
			get
			{
				return DriedFoodHigh.kTuning;
			}
		}
	}
}
