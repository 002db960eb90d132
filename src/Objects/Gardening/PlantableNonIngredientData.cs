/*
 * Holds the static registry of plantable non-ingredient definitions, with a list used for seed
 * queries and a map from key to entry used when loading objects. Each entry names the object to
 * create, the plant it grows, its localization key, model and edibility. Entries are registered
 * through AddNewPlantableNonIngredient, and the seed queries filter the list by the plant
 * definition that each entry's PlantName resolves to.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Gardening
{
	public class PlantableNonIngredientData
	{
		public static IEnumerable<PlantableNonIngredientData> PlantableNonIngredientDataList { get { return mPlantableNonIngredientDataList; } }
		static private List<PlantableNonIngredientData> mPlantableNonIngredientDataList = new List<PlantableNonIngredientData>();
		
		public PlantableNonIngredientData(string key, string medatorName, string localizationKey, string plantName, string modelName, bool isEdible)
		{
			Key = key;
			MedatorName = medatorName;
			LocalizationKey = localizationKey;
			PlantName = plantName;
			ModelName = modelName;
			IsEdible = isEdible;
		}

		/// <summary>
		/// A given entry is added to the list only once. The map keeps the first entry registered
		/// under a key and ignores later entries that share that key.
		/// </summary>
		public static void AddNewPlantableNonIngredient(PlantableNonIngredientData data)
		{
			if (!mPlantableNonIngredientDataList.Contains(data))
				mPlantableNonIngredientDataList.Add(data);
			if (!NameToDataMap.ContainsKey(data.Key))
				NameToDataMap.Add(data.Key, data);
		}
		
		/// <summary>
		/// Keeps entries whose plant definition exists, matches the given rarity and is not of
		/// limited availability.
		/// </summary>
		public static List<PlantableNonIngredientData> GetSeeds(PlantRarity rarityType)
		{
			List<PlantableNonIngredientData> result = new List<PlantableNonIngredientData>();
			foreach (PlantableNonIngredientData current in PlantableNonIngredientData.mPlantableNonIngredientDataList)
			{
				PlantDefinition plantDefinition = PlantDefinition.GetPlantDefinition(current.PlantName);
				if (plantDefinition != null && plantDefinition.Rarity == rarityType && !plantDefinition.LimitedAvailability)
				{
					result.Add(current);
				}
			}
			return result;
		}
		/// <summary>
		/// Same as the overload above but without the rarity filter.
		/// </summary>
		public static List<PlantableNonIngredientData> GetSeeds()
		{
			List<PlantableNonIngredientData> result = new List<PlantableNonIngredientData>();
			foreach (PlantableNonIngredientData current in PlantableNonIngredientData.mPlantableNonIngredientDataList)
			{
				PlantDefinition plantDefinition = PlantDefinition.GetPlantDefinition(current.PlantName);
				if (plantDefinition != null && !plantDefinition.LimitedAvailability)
				{
					result.Add(current);
				}
			}
			return result;
		}
		/// <summary>
		/// Keeps every entry that has a plant definition, including limited-availability ones.
		/// </summary>
		public static List<PlantableNonIngredientData> GetSeedsUnlimited()
		{
			List<PlantableNonIngredientData> result = new List<PlantableNonIngredientData>();
			foreach (PlantableNonIngredientData current in PlantableNonIngredientData.mPlantableNonIngredientDataList)
			{
				PlantDefinition plantDefinition = PlantDefinition.GetPlantDefinition(current.PlantName);
				if (plantDefinition != null)
				{
					result.Add(current);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the first registered entry whose PlantName matches, or null when none does.
		/// </summary>
		public static PlantableNonIngredientData GetSeedDataForName(string plantNameKey)
		{
			using (List<PlantableNonIngredientData>.Enumerator enumerator = PlantableNonIngredientData.mPlantableNonIngredientDataList.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PlantableNonIngredientData current = enumerator.Current;
					if (plantNameKey == current.PlantName)
					{
						return current;
					}
				}
			}
			return null;
		}

		public readonly string Key;

		/// <summary>
		/// Looked up through localization on every access.
		/// </summary>
		public string Name
		{
			get
			{
				return Localization.LocalizeString(LocalizationKey, new object[0]);
			}
		}

		/// <summary>
		/// Uses the "seed" model when ModelName is null or empty.
		/// </summary>
		public ThumbnailKey GetDnPIcon()
		{
			ResourceKey modelResourceKey;
			if (string.IsNullOrEmpty(ModelName))
			{
				modelResourceKey = Sims3.UI.UIUtils.GetModelResourceKey("seed");
			}
			else
			{
				modelResourceKey = Sims3.UI.UIUtils.GetModelResourceKey(ModelName);
			}
			return new ThumbnailKey(modelResourceKey, ThumbnailSize.Medium);
		}

		/// <summary>
		/// Filled by AddNewPlantableNonIngredient and read by PlantableNonIngredient.OnLoad to
		/// restore data from a saved key.
		/// </summary>
		static public Dictionary<string, PlantableNonIngredientData> NameToDataMap = new Dictionary<string, PlantableNonIngredientData>();

		/// <summary>
		/// Name of the object that Create builds out of the world.
		/// </summary>
		public readonly string MedatorName;
		public readonly string LocalizationKey;
		public readonly string PlantName;
		public readonly string ModelName;
		public readonly bool IsEdible;
	}
}
