/*
 * Describes one alchemy candle recipe: most properties return fixed values, and the constructor
 * keys each instance by a 32-bit hash of its recipe name. A static list of AlchemyCandle objects,
 * shared by all callers, is used to count lit candles, and two tunables hold the lit-candle limit
 * and the distance for lighting a candle. Thumbnails come from splitting ModelGeoMaterial into a
 * model name and two state names, then hashing each state, with a default used for any state that
 * is missing. AlchemyCandleParameters carries a recipe name into object creation.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Alchemy
{
    public class CandleData
    {
        /// <summary>
        /// Hash of the recipe name passed to the constructor, so recipes with equal names get equal
        /// values.
        /// </summary>
        public uint mGuid;
        public enum CandleColor
        {
            Blue = 0,
            Green,
            Purple,
            Red,
            White,
            Yellow,
            NumOfColors
        };

        public enum CandleState
        {
            Full = 0,
            Half,
            Melted,
            Gone
        };

        public enum CandleIngredientNum : uint
        {
            IngredientOne = 0,
            IngredientTwo,
            IngredientThree,
            NumOfIngredient
        };
        /// <summary>
        /// Listed in the same order as CandleColor, so Blue (0) through Yellow (5) can index this
        /// array, and NumOfColors (6) equals its length.
        /// </summary>
        public static readonly string[] kMaterialState = new string[]
        {
              "Blue",
              "Green",
              "Purple",
              "Red",
              "White",
              "Yellow"
        };

        /// <summary>
        /// Same order as CandleState, from Full at 0 to Gone at 3.
        /// </summary>
        public static readonly string[] kGeoState = new string[]
        {
              "Full",
              "Half",
              "Melted",
              "Gone"
        };

        [Tunable]
        [TunableComment("Number of candles which can be lighted up at the same time")]
        public static int kMaxNumOfLightedCandles = 10;
        [Tunable]
        [TunableComment("Distance To light or extinguish the candle")]

        public static float kDistanceToCandle = 0.5f;

        /// <summary>
        /// Static, so every instance shares one list; GetNumOfLightedCandles walks it on each call.
        /// </summary>
        public static List<AlchemyCandle> mCandleList = new List<AlchemyCandle>();

        private const string sCandleType = "AlchemyCandle";

        public string RecipeName
        {
            get
            {
                return "Candle_Default_Name";
            }
        }
        public string RecipeDescription
        {
            get
            {
                return "Candle_Default_Description";
            }
        }

        public string MedatorInstanceName
        {
            get
            {
                return "alchemyCandleLargeRound";
            }
        }

        public string mDefaultGeoState = "Full";
        public string mDefaultMeterialState = "White";
        /// <summary>
        /// GetThumbnailKey parses this string, and the two default fields above hold the same state
        /// names written here.
        /// </summary>
        public string ModelGeoMaterial
        {
            get
            {
                return "alchemyCandleLargeRound#Full:White";
            }
        }

        public bool CanBeLearnedByResearch
        {
            get { return true; }
        }

        public bool Tradeable
        {
            get
            {
                return true;
            }
        }

        public int LevelLearnable
        {
            get { return 1; }
        }

        public int EnvironmentScore
        {
            get { return 1; }
        }

        public bool DisallowOccults
        {
            get { return true; }
        }

        public ProductVersion RequiredDataVersion
        {
            get { return (ProductVersion)0x4000u; }
        }

        public string VFXEmision
        {
            get
            {
                return "DefaultVFX";
            }
        }

        public string VFXThrow
        {
            get
            {
                return "DefaultVFX";
            }
        }

        public float DefaultBurningTime
        {
            get
            {
                return 30f;
            }
        }
        public Color LightColor
        {
            get { return (Color)unchecked((Color.Preset)(-128)); }
        }

        public int Price
        {
            get { return 0; }
        }

        /// <summary>
        /// Builds a new object on every read, so changes a caller makes to the result do not carry
        /// over to the next read. Pulses reach 10 units, repeat every 5 and handle at most 5 sims
        /// per tick.
        /// </summary>
        public ReactionBroadcasterParams BroadcastingParams
        {
            get
            {
                ReactionBroadcasterParams broadcasterParams = new ReactionBroadcasterParams();
                broadcasterParams.PulseRadius = 10f;
                broadcasterParams.AutonomyLevelToReact = AutonomyLevel.Two;
                broadcasterParams.MaxSimsToProcessPerTick = 5;
                broadcasterParams.PulseRepeatTime = 5;
                return broadcasterParams;
            }
        }

        public CandleData(string recipeName)
        {
            this.mGuid = ResourceUtils.HashString32(recipeName);
        }

        /// <summary>
        /// Recounts on every call by scanning the whole list, so the result reflects IsLighted at
        /// that moment; an empty list gives 0.
        /// </summary>
        public static int GetNumOfLightedCandles()
        {
            int num = 0;
            foreach (AlchemyCandle candle in CandleData.mCandleList)
            {
                if (candle.IsLighted)
                {
                    num++;
                }
            }
            return num;
        }

        public bool AgeGenderAvailablity(CASAgeGenderFlags ageGenderFlag)
        {
            return true;
        }

        public  GameObject GetIngredient(CandleIngredientNum num)
        {
            return null;
        }

        public ThumbnailKey GetThumbnailKey()
        {
            return GetThumbnailKey(ThumbnailSize.Medium);
        }

        /// <summary>
        /// Each state name is hashed with HashString32, and a null state is replaced by the hash of
        /// its default, so the key always carries a geometry hash and a material hash. The model
        /// resource key is looked up with the parsed model name and RequiredDataVersion.
        /// </summary>
        public ThumbnailKey GetThumbnailKey(ThumbnailSize size)
        {
            string mainModelGeoStateMaterial = ModelGeoMaterial;
            string geomName;
            string geoState;
            string materialState;
            // Split the model geo material into its three parts
            Sims3.Gameplay.Utilities.ParserFunctions.ParseModelGeoStateMaterialNames(mainModelGeoStateMaterial, out geomName, out geoState, out materialState);
            uint geo;
            uint material;
            //Set the geoID
            if (geoState == null)
            {
                geo = ResourceUtils.HashString32(mDefaultGeoState);
            }
            else
            {
                geo = ResourceUtils.HashString32(geoState);
            }
            // Set the materialID
            if (materialState == null)
            {
                material = ResourceUtils.HashString32(mDefaultMeterialState);
            }
            else
            {
                material = ResourceUtils.HashString32(materialState);
            }
            // Return the thumbnail key.
            return new ThumbnailKey(UIUtils.GetModelResourceKey(geomName, RequiredDataVersion), size, geo, material);
        }
    }
    /// <summary>
    /// The protected parameterless constructor leaves mRecipeName as an empty string.
    /// </summary>
    public class AlchemyCandleParameters : Simulator.ObjectInitParameters
    {
        public string mRecipeName = string.Empty;

        protected AlchemyCandleParameters()
        {
        }
        public AlchemyCandleParameters(string recipeName)
        {
            this.mRecipeName = recipeName;
        }
    }
}
