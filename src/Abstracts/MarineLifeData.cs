/*
 * Holds one marine life species' display and spawning settings, filled from a single spreadsheet
 * row by ParseRow and then read through getter-only properties. Name and Description are stored as
 * localization keys rather than text, and the nested init parameters carry a species into object
 * creation.
 */
using System;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	[Persistable(false)]
	public class MarineLifeData
	{
		/// <summary>
		/// Creation parameters that pass the chosen species to a newly created marine life object.
		/// </summary>
		public class MarineLifeInitParameters : Simulator.ObjectInitParameters
		{
			public MarineLifeSpecies Species;

			protected MarineLifeInitParameters()
			{
			}

			public MarineLifeInitParameters(MarineLifeSpecies species)
			{
				this.Species = species;
			}
		}

		private const string kExcelLocalizationPrefix = "Gameplay/Excel/MarineLife/";

		private const string kColumnSpecies = "Species";

		private const string kColumnName = "Name";

		private const string kColumnDescription = "Description";

		private const string kColumnCodeVersion = "CodeVersion";

		private const string kColumnsRequiredWorld = "RequiredWorld";

		private const string kColumnMedatorName = "MedatorName";

		private const string kColumnModelStates = "ModelStates";

		private const string kColumnRarity = "Rarity";

		private const string kColumnLookAtInterest = "LookAtInterest";

		private string mName;

		private string mDescription;

		private ProductVersion mProductVersion;

		private WorldName mRequiredWorld = WorldName.Undefined;

		private string mMedatorName;

		private string mMaterialState;

		private MarineLifeRarity mRarity;

		private int mLookAtInterest;

		public string Name { get { return this.mName; } }

		public string Description { get { return this.mDescription; } }

		public ProductVersion CodeVersion { get { return this.mProductVersion; } }

		public WorldName RequiredWorld { get { return this.mRequiredWorld; } }

		public string MedatorName { get { return this.mMedatorName; } }

		public string MaterialState { get { return this.mMaterialState; } }

		public MarineLifeRarity Rarity
		{
			get
			{
				return this.mRarity;
			}
		}

		public int LookAtInterest
		{
			get
			{
				return this.mLookAtInterest;
			}
		}

		public void ParseRow(XmlDbRow dr, string tabName, MarineLifeType type)
		{
			// Builds a localization key from the prefix, the tab and the cell, so tab "Fish" with
			// Name cell "Ray" gives "Gameplay/Excel/MarineLife/Fish:Ray".
			this.mName = "Gameplay/Excel/MarineLife/" + tabName + ":" + dr["Name"];
			this.mDescription = "Gameplay/Excel/MarineLife/" + tabName + ":" + dr["Description"];
			this.mMedatorName = dr["MedatorName"];
			this.mMaterialState = dr["ModelStates"];
			// An empty or unparsable LookAtInterest cell falls back to 20.
			this.mLookAtInterest = ParserFunctions.ParseInt(dr["LookAtInterest"], 20);
			// A failed enum parse leaves the given default: EP10 for the version, Undefined for
			// the required world and Random for the rarity.
			ParserFunctions.TryParseEnum<ProductVersion>(dr["CodeVersion"], out this.mProductVersion, ProductVersion.EP10, true);
			ParserFunctions.TryParseEnum<WorldName>(dr["RequiredWorld"], out this.mRequiredWorld, WorldName.Undefined, true);
			ParserFunctions.TryParseEnum<MarineLifeRarity>(dr["Rarity"], out this.mRarity, MarineLifeRarity.Random);
		}
	}
}
