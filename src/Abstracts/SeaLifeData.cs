/*
 * Holds one sea-life entry read from a data row, stored by FishType in the shared static sData
 * dictionary. ParseRow fills every field except the required world, giving each parse call a
 * default, and the read-only properties expose the result. Name and Description are kept as
 * string-table keys, not localized text.
 */
using Sims3.Gameplay.Objects.Fishing;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Core;
using System.Collections.Generic;

namespace Sims3.Gameplay.Abstracts
{
    public class SeaLifeData
    {
        protected string mName;
        protected string mDescription;
        protected FishType mShellType;
        protected ProductVersion mCodeVersion;
        /// <summary>
        /// ParseRow does not set this, so it stays at -1 cast to WorldName.
        /// </summary>
        protected WorldName mRequiredWorld = (WorldName)(-1);
        protected string mMedatorName;
        protected SeaLifeRarity mRarity = SeaLifeRarity.Common;
        protected int mValue;
        protected int mEnvironmentScore;
        protected int mLookAtInterest;
        public static Dictionary<FishType, SeaLifeData> sData = new Dictionary<FishType, SeaLifeData>();

        public string Name
        {
          get
          {
            return this.mName;
          }
        }

        public string Description
        {
          get
          {
            return this.mDescription;
          }
        }

        public FishType SeaLifeType
        {
          get
          {
            return this.mShellType;
          }
        }

        public ProductVersion CodeVersion
        {
          get
          {
            return this.mCodeVersion;
          }
        }

        public WorldName RequiredWorld
        {
          get
          {
            return this.mRequiredWorld;
          }
        }

        public string MedatorName
        {
          get
          {
            return this.mMedatorName;
          }
        }

        public SeaLifeRarity Rarity
        {
          get
          {
            return this.mRarity;
          }
        }

        public int Value
        {
          get
          {
            return this.mValue;
          }
        }

        public int EnvironmentScore
        {
          get
          {
            return this.mEnvironmentScore;
          }
        }

        public int LookAtInterest
        {
          get
          {
            return this.mLookAtInterest;
          }
        }

        /// <summary>
        /// Value is drawn once here from the MinValue and MaxValue columns through
        /// RandomUtil.GetInt, with defaults 0 and 100, so it stays fixed for this entry until the
        /// row is parsed again. The FXName column supplies MedatorName. Environment score and
        /// look-at interest default to 5 and 20.
        /// </summary>
        public void ParseRow(XmlDbRow dr, FishType seaLifeType)
        {
          // The prefix plus the row text forms a key; callers must localize it themselves.
          this.mName = "Gameplay/Excel/SeaLife/SeaLife:" + dr["Name"];
          this.mDescription = "Gameplay/Excel/SeaLife/SeaLife:" + dr["Description"];
          this.mShellType = seaLifeType;
          ParserFunctions.TryParseEnum<ProductVersion>(dr["CodeVersion"], out this.mCodeVersion, ProductVersion.EP10, true);
          this.mMedatorName = dr["FXName"];
          ParserFunctions.TryParseEnum<SeaLifeRarity>(dr["Rarity"], out this.mRarity, SeaLifeRarity.Common);
          int min = ParserFunctions.ParseInt(dr["MinValue"], 0);
          int max = ParserFunctions.ParseInt(dr["MaxValue"], 100);
          this.mValue = RandomUtil.GetInt(min, max);
          this.mEnvironmentScore = ParserFunctions.ParseInt(dr["EnvironmentScore"], 5);
          this.mLookAtInterest = ParserFunctions.ParseInt(dr["LookAtInterest"], 20);
        }
    }
}
