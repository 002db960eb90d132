/*
 * Lets a seed spawner favour ingredients native to one world. On each spawn, SpawnObject rolls the
 * tuned force-native chance. On success, SpawnNativeSeed picks a rarity with the inherited
 * ChooseRarity and draws a random ingredient from the NativeWorld table for that rarity, or from
 * all of that world's ingredients when the rarity has no entry. It then builds the ingredient with
 * a quality and disclosure taken from the plant definition's own rarity and places it the same way
 * as any other spawned seed. When the roll fails, SeedSpawnerRarity's path runs instead, and that
 * path can also yield pets and wildflowers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.RouteDestinations;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Objects.Gardening
{
	public abstract class LocationSeedSpawner : SeedSpawnerRarity
	{
		public abstract LocationSeedSpawnerTuning TuningLocationSeedSpawner { get; }
		/// <summary>
		/// Routes every base-class tuning lookup to the seed tuning nested inside the location
		/// tuning, so a subclass only has to provide one tuning object.
		/// </summary>
		public override SeedSpawnerTuning TuningSeedSpawner { get { return this.TuningLocationSeedSpawner.TuningSeedSpawner; } }

		public class LocationSeedSpawnerTuning
		{
			public SeedSpawnerTuning TuningSeedSpawner = new SeedSpawnerTuning();
			[TunableComment("Range: float 0 to 1.  Description:  When this location-specific seed spawner decides to spawn a seed this is the first roll we make, which determines whether we force a native seed, or whether we use our 'regular' rules (i.e. choose any seed of a randomly-chosen rarity level).")]
			public float ChanceForceNativeSeed = 0.80f;
		}

		/// <summary>
		/// A failed native attempt returns null without falling back to the base path, so with the
		/// default 0.80 chance about four spawns in five can give only a native seed or nothing.
		/// </summary>
		protected override IGameObject SpawnObject()
		{
			if (RandomUtil.RandomChance01(this.TuningLocationSeedSpawner.ChanceForceNativeSeed))
			{
				return SpawnNativeSeed();
			}
			else
			{
				return base.SpawnObject();
			}
		}

		private IGameObject SpawnNativeSeed()
		{
			PlantRarity selectedRarity;
			// If the rarity chances total zero or less, this path produces nothing.
			if (!this.ChooseRarity(out selectedRarity))
			{
				return null;
			}
			WorldName world = this.NativeWorld;
			GameUtils.GetCurrentWorld();
			Dictionary<PlantRarity, List<IngredientData>> nativeIngredientsByRarity = IngredientData.GetIngredientsForWorld(world);

			if (nativeIngredientsByRarity != null && nativeIngredientsByRarity.Count > 0)
			{
				IngredientData selectedIngredientData = null;

				// Get ingredient(s) of our selected rarity.
				List<IngredientData> nativeIngredientsWithSelectedRarity;
				// A key that exists with an empty list is not pooled; the count check below then
				// leads to a null result.
				if (!nativeIngredientsByRarity.TryGetValue(selectedRarity, out nativeIngredientsWithSelectedRarity))
				{
					nativeIngredientsWithSelectedRarity = new List<IngredientData>();
					// We don't necessarily have ingredients in the world we're in with the selected rarity.  So, let's
					// just grab all the native ingredients from this world.
					foreach (List<IngredientData> nativeIngredientList in nativeIngredientsByRarity.Values)
					{
						nativeIngredientsWithSelectedRarity.AddRange(nativeIngredientList);
					}
				}

				// Randomly select the data for a native ingredient of the selected rarity.
				if (nativeIngredientsWithSelectedRarity != null && nativeIngredientsWithSelectedRarity.Count > 0)
				{
					int selectedIndx = RandomUtil.GetInt(nativeIngredientsWithSelectedRarity.Count - 1);
					selectedIngredientData = nativeIngredientsWithSelectedRarity[selectedIndx];

					PlantDefinition pDef;
					// An ingredient whose PlantName has no PlantDefinition gives null rather than
					// a second draw.
					if (PlantDefinition.mDictionary.TryGetValue(selectedIngredientData.PlantName, out pDef))
					{
						// Quality and disclosure come from the definition's rarity, not
						// selectedRarity. After pooling these can differ: a Rare roll that pooled
						// and drew a Common plant gets Common quality bounds and is exposed.
						PlantRarity chosenRarity = pDef.Rarity;

						Quality chosenQuality = ChooseQuality(chosenRarity);

						PlayerDisclosure revealedRarity = GetPlayerDisclosure(chosenRarity);

						// The seed flag and the mushroom flag are always passed as opposites, both
						// driven by IsMushrooms.
						Ingredient objSpawned = Ingredient.Create(selectedIngredientData, chosenQuality, !selectedIngredientData.IsMushrooms, selectedIngredientData.IsMushrooms, revealedRarity);

						if (objSpawned != null)
						{
							PlaceSpawnedSeed(objSpawned);

						}
						return objSpawned;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Picks the world whose ingredient table the forced path reads; each of the three abstract
		/// subclasses below fixes it to one world.
		/// </summary>
		public abstract WorldName NativeWorld { get; }
	}

	/// <summary>
	/// France-specific seed spawner that can force seeds native to France.
	/// </summary>
	public abstract class FranceSeedSpawner : LocationSeedSpawner
	{
		public override WorldName NativeWorld { get { return WorldName.Natur08_Normandy; } }
	}
		
	/// <summary>
	/// Egypt-specific seed spawner that can force seeds native to Egypt.
	/// </summary>
	public abstract class EgyptSeedSpawner : LocationSeedSpawner
	{
		public override WorldName NativeWorld { get { return WorldName.Natur04_Egypt; } }
	}

	/// <summary>
	/// China-specific seed spawner that can force seeds native to China.
	/// </summary>
	public abstract class ChinaSeedSpawner : LocationSeedSpawner
	{
		public override WorldName NativeWorld { get { return WorldName.NaturalWonders02_China_Guilin; } }
	}
}
