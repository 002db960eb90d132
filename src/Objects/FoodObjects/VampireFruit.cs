/*
 * A cooking ingredient for vampires that shows a glowing hand effect while it sits outside an
 * inventory and hides it while stored. OnStartup, Dispose and the item component's inventory hooks
 * all go through TurnOnEffects and TurnOffEffects, which share mVfx. EatEffects applies what
 * eating the fruit does to a sim, based on vampire status, age, the Vegetarian trait and fruit
 * quality. RecipeModelAndMaterialSet holds a recipe's model and material names, with lists indexed
 * by cooking stage.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class VampireFruit : Ingredient, GameObject.IDoNotDuplicateOnClone, ICarryableHasProductVersion, INonPurgeableFromNPCInventory
	{
		public const string kKey = "VampireFruit";
		public const string kMedatorName = "VampireFruit";
		private const uint kFootprintHash = 2831057300u;

		[Tunable]
		[TunableComment("If the vampire fruit's quality is >= to this value, the vampire will get the Sated buff after eating.")]
		private static Quality kQualityForSated = Quality.VeryNice;

		[TunableComment("This value should be greater than the value in kQualityForSated. If the vampire fruit's quality is >= to this value, the vampire will get the Sanguine Snack instead of Sated buff after eating.")]
		[Tunable]
		private static Quality kQualityForSanguineSnack = Quality.Outstanding;

		[Tunable]
		[TunableComment("Each night we ensure that NPC vampires have at least this number of Vampire fruits in their inventories. Positive integer. Initial GPE Default: 3.")]
		public static int kVampireFruitCountInNpcInventory = 3;

		/// <summary>
		/// Null whenever the effect is off; both effect methods test it so neither creates or stops
		/// the effect twice.
		/// </summary>
		private VisualEffect mVfx;

		public VampireFruit()
		{
		}

		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void OnStartup()
		{
			// Stored fruit starts without the effect; removing it from an inventory later turns
			// the effect on through the item component.
			if (!InInventory)
			{
				TurnOnEffects();
			}
			base.OnStartup();
		}

		protected override void AddItemComponent()
		{
			// Installs the subclass below so that moving the fruit into or out of an inventory
			// also toggles its effect.
			AddComponent<VampireFruitItemComponent>(new object[] { GetValidInventories() });
		}

		protected override uint GetFootprintHash()
		{
			return kFootprintHash;
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		public override void Dispose()
		{
			// Stops and frees the effect before the base teardown; the item component skips
			// restarting it when removal comes from disposal.
			TurnOffEffects();
			base.Dispose();
		}

		public ProductVersion CarryProductVersion
		{
			get
			{
				return ProductVersion.BaseGame;
			}
		}

		private void TurnOnEffects()
		{
			// Startup and inventory removal can both call this, and the guard keeps only one
			// effect alive.
			if (mVfx == null)
			{
				mVfx = VisualEffect.Create("ep3BloodFruitHand");
				mVfx.ParentTo(this, Slot.FXJoint_0);
				mVfx.Start();
			}
		}

		public void TurnOffEffects()
		{
			if (mVfx != null)
			{
				mVfx.Stop();
				mVfx.Dispose();
				// Clearing the field lets a later TurnOnEffects create a fresh effect.
				mVfx = null;
			}
		}

		public static void EatEffects(Sim sim, Quality quality)
		{
			// Only young-adult-or-older vampires get the thirst refill and buffs; vampire children
			// and teens get no change but the event below.
			if (sim.SimDescription.IsVampire && sim.SimDescription.YoungAdultOrAbove)
			{
				// Thirst is filled for every qualifying vampire, whatever the quality.
				sim.Motives.SetMax(CommodityKind.VampireThirst);
				// A Vegetarian vampire gets a buff even below kQualityForSated; for example, a
				// non-vegetarian vampire eating fruit below that quality gets only the thirst
				// refill.
				if (sim.TraitManager.HasElement(TraitNames.Vegetarian) || quality >= kQualityForSated)
				{
					// Quality at or above kQualityForSanguineSnack gives Sanguine Snack; lower
					// quality gives Sated.
					BuffNames buffName = quality >= kQualityForSanguineSnack ? BuffNames.SanguineSnack : BuffNames.Sated;
					sim.BuffManager.AddElement(buffName, Origin.FromEatingVampireFruit);
				}
			}
			else if (!sim.SimDescription.IsVampire)
			{
				sim.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromEatingVampireFruit);
			}
			// Sent for every eater, including vampire children and teens who got no other effect.
			EventTracker.SendEvent(EventTypeId.kEatVampireFruit, sim);
		}

		private class VampireFruitItemComponent : IngredientItemComponent
		{
			public VampireFruitItemComponent()
			{
			}

			public VampireFruitItemComponent(GameObject o, List<Type> validInventories) : base(o, validInventories)
			{
			}

			protected override void OnAddToInventory(Inventory inventory)
			{
				base.OnAddToInventory(inventory);
				VampireFruit fruit = Owner as VampireFruit;
				if (fruit != null)
				{
					fruit.TurnOffEffects();
				}
			}

			public override void OnRemoveFromInventory(Inventory inventory, bool bFromDispose)
			{
				// During disposal Dispose has already turned the effect off, so restarting it here
				// would attach a new effect to an object being destroyed.
				if (!bFromDispose)
				{
					VampireFruit fruit = Owner as VampireFruit;
					if (fruit != null)
					{
						fruit.TurnOnEffects();
					}
				}
				base.OnRemoveFromInventory(inventory, bFromDispose);
			}
		}
	}

	/// <summary>
	/// Plain holder of asset names; it does not fill these lists itself.
	/// </summary>
	public class RecipeModelAndMaterialSet
	{
		/// <summary>
		/// Indexed 0 uncooked, 1 cooked, 2 burnt by the Model_ properties, which have no null
		/// check, so this list must hold three entries before those are read.
		/// </summary>
		public List<string> CookingProcessModels;
		public List<string> PotMaterials;
		public List<string> LargeBowlMaterials;
		/// <summary>
		/// Uses the same stage order plus index 3 for the food tray, so it needs four entries when
		/// not null.
		/// </summary>
		public List<string> GrillModels;
		public string PlateServingModel;
		public string SingleServingFull;
		public string SingleServingFullBurnt;
		public string SingleServingHalf;
		public string SingleServingHalfBurnt;
		public string SingleServingEmpty;
		public string SingleServingEmptyBurnt;
		public string GroupServingFull;
		public string GroupServingFullBurnt;
		public string GroupServingHalf;
		public string GroupServingHalfBurnt;
		public string GroupServingEmpty;
		public string GroupServingEmptyBurnt;

		public string Model_Uncooked
		{
			get
			{
				return CookingProcessModels[0];
			}
		}

		public string Model_Cooked
		{
			get
			{
				return CookingProcessModels[1];
			}
		}

		public string Model_Burnt
		{
			get
			{
				return CookingProcessModels[2];
			}
		}

		public string PotMaterial_Uncooked
		{
			get
			{
				// A missing list yields an empty name instead of an exception; a list that is set
				// must still hold three entries.
				if (PotMaterials == null)
				{
					return "";
				}
				return PotMaterials[0];
			}
		}

		public string PotMaterial_Cooked
		{
			get
			{
				if (PotMaterials == null)
				{
					return "";
				}
				return PotMaterials[1];
			}
		}

		public string PotMaterial_Burnt
		{
			get
			{
				if (PotMaterials == null)
				{
					return "";
				}
				return PotMaterials[2];
			}
		}

		public string LargeBowlMaterial_Uncooked
		{
			get
			{
				if (LargeBowlMaterials == null)
				{
					return "";
				}
				return LargeBowlMaterials[0];
			}
		}

		public string LargeBowlMaterial_Cooked
		{
			get
			{
				if (LargeBowlMaterials == null)
				{
					return "";
				}
				return LargeBowlMaterials[1];
			}
		}

		public string LargeBowlMaterial_Burnt
		{
			get
			{
				if (LargeBowlMaterials == null)
				{
					return "";
				}
				return LargeBowlMaterials[2];
			}
		}

		public string GrillModel_Uncooked
		{
			get
			{
				if (GrillModels == null)
				{
					return "";
				}
				return GrillModels[0];
			}
		}

		public string GrillModel_Cooked
		{
			get
			{
				if (GrillModels == null)
				{
					return "";
				}
				return GrillModels[1];
			}
		}

		public string GrillModel_Burnt
		{
			get
			{
				if (GrillModels == null)
				{
					return "";
				}
				return GrillModels[2];
			}
		}

		public string GrillModel_FoodTray
		{
			get
			{
				if (GrillModels == null)
				{
					return "";
				}
				return GrillModels[3];
			}
		}

		public RecipeModelAndMaterialSet()
		{
		}
	}
}
