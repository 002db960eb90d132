/*
 * Holds the tuning for one kind of minor pet, read from a single XML data row by ParseRow and then
 * exposed through read-only properties. ParseRow fills each field from a named column and falls
 * back to a default when a cell is missing or will not parse. It also picks a random value between
 * the row's minimum and maximum. Depending on the type, the row can also supply cat prey data and
 * feather scatter settings.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Abstracts
{
	public class MinorPetData
	{
		/// <summary>
		/// Object creation parameters that carry the species of the minor pet being created.
		/// </summary>
		public class MinorPetInitParameters : Simulator.ObjectInitParameters
		{
			public MinorPetSpecies Species;

			protected MinorPetInitParameters()
			{
			}

			public MinorPetInitParameters(MinorPetSpecies species)
			{
				Species = species;
			}
		}

		protected string mName;

		protected string mDescription;

		protected MinorPetTypes mMinorPetType;

		protected ProductVersion mCodeVersion;

		protected WorldName mRequiredWorld = (WorldName)(-1);

		protected string mMedatorName;

		protected string mModelName;

		protected string[] mMaterialStates;

		protected MinorPetRarity mRarity = MinorPetRarity.Common;

		protected int mValue;

		/// <summary>
		/// Taken from the MaxValue column, which is also the upper bound used when rolling mValue.
		/// </summary>
		protected int mStockCost;

		protected int mEnvironmentScore;

		protected int mLookAtInterest;

		protected bool mStockable;

		protected float mCatchChance;

		protected CatHuntingComponent.PreyData mPreyData;

		protected string mScatteredFeathersMaterial;

		protected float[] mScatteredFeathersColor;

		public string Name => mName;

		public string Description => mDescription;

		public MinorPetTypes MinorPetType => mMinorPetType;

		public ProductVersion CodeVersion => mCodeVersion;

		public WorldName RequiredWorld => mRequiredWorld;

		public string MedatorName => mMedatorName;

		public string ModelName => mModelName;

		public string[] MaterialStates => mMaterialStates;

		public MinorPetRarity Rarity => mRarity;

		public int Value => mValue;

		public int StockCost => mStockCost;

		public int EnvironmentScore => mEnvironmentScore;

		public int LookAtInterest => mLookAtInterest;

		public bool Stockable => mStockable;

		public float CatchChance => mCatchChance;

		public CatHuntingComponent.PreyData PreyData => mPreyData;

		public string ScatteredFeathersMaterial => mScatteredFeathersMaterial;

		public float[] ScatteredFeathersColor => mScatteredFeathersColor;

		/// <summary>
		/// Reads one row from sheet tabName. tabName only shapes the Name and Description key
		/// strings, while type decides which optional sections are parsed. Calling it again rolls a
		/// new mValue.
		/// </summary>
		public void ParseRow(XmlDbRow dr, string tabName, MinorPetTypes type)
		{
			mName = "Gameplay/Excel/MinorPets/" + tabName + ":" + dr["Name"];
			mDescription = "Gameplay/Excel/MinorPets/" + tabName + ":" + dr["Description"];
			mMinorPetType = type;
			// CodeVersion and RequiredWorld are assigned only when parsing succeeds, so an
			// unparsable cell leaves the field at its earlier value.
			ProductVersion outValue = (ProductVersion)512;
			if (ParserFunctions.TryParseEnum<ProductVersion>(dr["CodeVersion"], out outValue, (ProductVersion)512, true))
			{
				mCodeVersion = outValue;
			}
			WorldName outValue2 = (WorldName)(-1);
			if (ParserFunctions.TryParseEnum<WorldName>(dr["RequiredWorld"], out outValue2, (WorldName)(-1), true))
			{
				mRequiredWorld = outValue2;
			}
			mMedatorName = dr["MedatorName"];
			mModelName = dr["ModelName"];
			ParserFunctions.ParseCommaSeparatedString(dr["ModelStates"], out mMaterialStates);
			ParserFunctions.TryParseEnum<MinorPetRarity>(dr["Rarity"], out mRarity, MinorPetRarity.Common);
			int @int = ParserFunctions.ParseInt(dr["MinValue"], 0);
			mStockCost = ParserFunctions.ParseInt(dr["MaxValue"], 100);
			// Example: MinValue 10 and MaxValue 50 give a StockCost of 50 and a random Value
			// between 10 and 50. Empty cells fall back to 0 and 100.
			mValue = RandomUtil.GetInt(@int, mStockCost);
			mEnvironmentScore = ParserFunctions.ParseInt(dr["EnvironmentScore"], 5);
			mLookAtInterest = ParserFunctions.ParseInt(dr["LookAtInterest"], 20);
			mStockable = ParserFunctions.ParseBool(dr["Stockable"]);
			mCatchChance = ParserFunctions.ParseFloat(dr["CatchChance"], 0.9f);
			// Prey data is built for every type except the value cast from 0, and it parses its
			// own columns from the same row using the rarity just read.
			if (type != (MinorPetTypes)0)
			{
				mPreyData = new CatHuntingComponent.PreyData();
				mPreyData.ParseRow(dr, mRarity, mMinorPetType);
			}
			if (type == (MinorPetTypes)1 || type == (MinorPetTypes)0)
			{
				mScatteredFeathersMaterial = dr["ScatteredFeathersMaterial"];
				List<float> results = null;
				// When the color cell parses, only its first three numbers are kept, so it must
				// hold at least three. Otherwise the color is 1, 0, 0.
				mScatteredFeathersColor = (ParserFunctions.ParseCommaSeperatedFloat(dr["ScatteredFeathersColor"], out results) ? new float[3]
				{
					results[0],
					results[1],
					results[2]
				} : new float[3] { 1f, 0f, 0f });
			}
		}
	}
}
