/*
 * Snapshots a raw ingredient's data, quality and freshness for use after cooking; only the key
 * string is saved, and after a load the IngredientData reference is found again from that key.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	[Persistable]
	public class CookedIngredient : IPersistPostLoad
	{
		public IngredientData Data
		{
			get
			{
				return this.mData;
			}
		}

		public string IngredientKey
		{
			get
			{
				return this.mIngredientKey;
			}
		}

		public Quality Quality
		{
			get
			{
				return this.mQuality;
			}
		}

		public bool IsFresh
		{
			get
			{
				return this.mIsFresh;
			}
		}

		protected CookedIngredient()
		{
		}

		public CookedIngredient(Ingredient ing)
		{
			this.mData = ing.Data;
			this.mIngredientKey = this.mData.Key;
			this.mQuality = ing.GetQuality();
			this.mIsFresh = ing.IsFresh;
		}

		public void PersistPostLoad()
		{
			IngredientData data = null;
			// If the map is missing or has no entry for the saved key, mData is left unchanged.
			if (IngredientData.NameToDataMap != null && IngredientData.NameToDataMap.TryGetValue(this.mIngredientKey, out data))
			{
				this.mData = data;
			}
		}

		public int GetFoodPoints()
		{
			return Ingredient.QualityToIngredientPointMap[this.mQuality];
		}

		/// <summary>
		/// Not saved; PersistPostLoad restores it from mIngredientKey.
		/// </summary>
		[Persistable(false)]
		private IngredientData mData;

		private string mIngredientKey;

		private Quality mQuality = Quality.Neutral;

		private bool mIsFresh;
	}
}
