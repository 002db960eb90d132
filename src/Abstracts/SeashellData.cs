/*
 * Holds one seashell entry read from a data row, kept by SeashellTypes in the static sData
 * dictionary, along with a static count of parsed rows. ParseRow stores the raw name, localizes
 * the description at once, reads rarity, the value range, scores and a model-material string, and
 * then bumps the count. Name localizes on every read, while UnlocalizedName gives the raw row
 * text. GetThumbnailKey turns the model-material string into a large thumbnail key, and the rarity
 * helpers map the four known rarities to localized or plain text.
 */
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Decorations;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Abstracts
{
    public class SeashellData
    {
        protected string mName;
        protected string mDescription;
        protected SeashellTypes mShellType;
        protected ProductVersion mCodeVersion;
        protected WorldName mRequiredWorld = (WorldName)(-1);
        protected string mMedatorName;
        protected SeashellRarity mRarity = SeashellRarity.Common;
        protected int mEnvironmentScore;
        protected int mLookAtInterest;
        protected string mModelMaterial;
        protected int mMaxValue;
        protected int mMinValue;
        /// <summary>
        /// Static, so it counts across all instances; each ParseRow call adds one, duplicate types
        /// included.
        /// </summary>
        private static int sTotalNumberSeashells = 0;
        
        #region Get Properties
        public static int TotalNumberSeashells
        {
          get
          {
            return sTotalNumberSeashells;
          }
        }
        /// <summary>
        /// Localized on each read, unlike Description, which holds text localized once in ParseRow.
        /// </summary>
        public string Name
        {
          get
          {
            return Localization.LocalizeString("Gameplay/Excel/Seashells/Shells:" + mName, new object[0]);
          }
        }
        public string UnlocalizedName
        {
          get
          {
            return mName;
          }
        }
        public string Description
        {
          get
          {
            return mDescription;
          }
        }
        public SeashellTypes ShellType
        {
          get
          {
            return mShellType;
          }
        }
        public ProductVersion CodeVersion
        {
          get
          {
            return mCodeVersion;
          }
        }
        public WorldName RequiredWorld
        {
          get
          {
            return mRequiredWorld;
          }
        }
        public string MedatorName
        {
          get
          {
            return mMedatorName;
          }
        }
        public SeashellRarity Rarity
        {
          get
          {
            return mRarity;
          }
        }
        public int MaxValue
        {
          get
          {
            return mMaxValue;
          }
        }
        public int MinValue
        {
          get
          {
            return mMinValue;
          }
        }
        public int EnvironmentScore
        {
          get
          {
            return mEnvironmentScore;
          }
        }
        public int LookAtInterest
        {
          get
          {
            return mLookAtInterest;
          }
        }
        /// <summary>
        /// Splits the model-material string into mesh, geometry and state names. The mesh gives the
        /// model key for this entry's CodeVersion. When a state name exists, its hash becomes the
        /// icon hash and the mesh material is 0. The size is always Large.
        /// </summary>
        public ThumbnailKey GetThumbnailKey
        {
          get
          {
            string mesh;
            string state;
            string geo;
            ParserFunctions.ParseModelGeoStateMaterialNames(mModelMaterial, out mesh, out geo, out state);
            ResourceKey meshResKey = UIUtils.GetModelResourceKey(mesh, CodeVersion);
            if (state != null)
            {
              return new ThumbnailKey(meshResKey, ThumbnailSize.Large, 0U, ResourceUtils.HashString32(state));
            }
            else
            {
              return new ThumbnailKey(meshResKey, ThumbnailSize.Large);
            }
          }
        }
        #endregion

        private const string kSeashellStringPath = "Gameplay/Excel/Seashells/Shells:";
        public static Dictionary<SeashellTypes, SeashellData> sData = new Dictionary<SeashellTypes, SeashellData>();
        
        /// <summary>
        /// An instance method that changes only the shared static count.
        /// </summary>
        public void IncreaseTotalNumber()
        {
            sTotalNumberSeashells++;
        }

        public void ParseRow(XmlDbRow dr, SeashellTypes shellType)
        {
            mName = dr["Name"];
            // Localized once at parse time, unlike Name.
            mDescription = Localization.LocalizeString("Gameplay/Excel/Seashells/Shells:" + dr["Description"]);
            mShellType = shellType;
            ParserFunctions.TryParseEnum<ProductVersion>(dr["CodeVersion"], out mCodeVersion, ProductVersion.EP10, true);
            mMedatorName = dr["MedatorName"];
            ParserFunctions.TryParseEnum<SeashellRarity>(dr["Rarity"], out mRarity, SeashellRarity.Common);
            // The minimum defaults to 1 here, and no random value is drawn; the range is kept as
            // MinValue and MaxValue.
            mMinValue = ParserFunctions.ParseInt(dr["MinValue"], 1);
            mMaxValue = ParserFunctions.ParseInt(dr["MaxValue"], 100);
            mEnvironmentScore = ParserFunctions.ParseInt(dr["EnvironmentScore"], 5);
            mLookAtInterest = ParserFunctions.ParseInt(dr["LookAtInterest"], 20);
            mModelMaterial = dr["ModelMaterial"];
            IncreaseTotalNumber();
        }

        public string GetRarityString()
        {
          switch (mRarity)
          {
            case SeashellRarity.Common:
              return Localization.LocalizeString("Gameplay/Excel/Seashells/Shells:Common", new object[0]);
            case SeashellRarity.Uncommon:
              return Localization.LocalizeString("Gameplay/Excel/Seashells/Shells:Uncommon", new object[0]);
            case SeashellRarity.Rare:
              return Localization.LocalizeString("Gameplay/Excel/Seashells/Shells:Rare", new object[0]);
            case SeashellRarity.ExtraordinarilyUnusual:
              return Localization.LocalizeString("Gameplay/Excel/Seashells/Shells:ExtraordinarilyUnusual", new object[0]);
            default:
              // Any rarity outside the four cases gets this fixed placeholder text rather than a
              // localized string.
              return "*** Unlocalized seashell rarity ***";
          }
        }

        /// <summary>
        /// Returns the enum member names as plain text, with the same placeholder for other values.
        /// </summary>
        public string UnlocalizedRaityString()
        {
          switch (mRarity)
          {
            case SeashellRarity.Common:
              return "Common";
            case SeashellRarity.Uncommon:
              return "Uncommon";
            case SeashellRarity.Rare:
              return "Rare";
            case SeashellRarity.ExtraordinarilyUnusual:
              return "ExtraordinarilyUnusual";
            default:
              return "*** Unlocalized seashell rarity ***";
          }
        }
    }
}
