/*
 * Keeps a static registry of social data for each commodity and looks entries up by commodity
 * type. Callers register each entry with Add. The static helpers then read its flags, its
 * localized tone text and a three-band pet relationship change. Separately, SetMin and SetMax keep
 * a running lowest and highest value per commodity, which GetMin and GetMax return.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;

namespace Sims3.Gameplay.Socializing
{
    public class CommodityData
    {
        public readonly CommodityTypes Name;
        private readonly string ChangeToneText;
        public readonly bool mIsPositive;
        public readonly bool mIsSymmetric;
        public readonly bool mAppearsAsSubMenu;
        public readonly string EndStanceX;
        public readonly string EndStanceY;
        public readonly int NumSocialsDecremented;
        public readonly CommodityTypes NextCommodity1;
        public readonly CommodityTypes NextCommodity2;
        /// <summary>
        /// These are the thresholds and results for GetPetLTRChange: X1 and X2 split the current
        /// value into three bands, and Y1 to Y3 are the values returned for those bands.
        /// </summary>
        public readonly float X1;
        public readonly float X2;
        public readonly float Y1;
        public readonly float Y2;
        public readonly float Y3;

        public CommodityData(CommodityTypes name, string changeToneText, bool isPositive, bool isSymmetric, bool appearsAsSubMenu, string endStanceX, string endStanceY, int numSocialsDecremented, CommodityTypes nextCommodity1, CommodityTypes nextCommodity2, float x1, float x2, float y1, float y2, float y3)
        {
            this.Name = name;
            this.ChangeToneText = changeToneText;
            this.mIsPositive = isPositive;
            this.mIsSymmetric = isSymmetric;
            this.mAppearsAsSubMenu = appearsAsSubMenu;
            this.EndStanceX = endStanceX;
            this.EndStanceY = endStanceY;
            this.NumSocialsDecremented = numSocialsDecremented;
            this.NextCommodity1 = nextCommodity1;
            this.NextCommodity2 = nextCommodity2;
            this.X1 = x1;
            this.X2 = x2;
            this.Y1 = y1;
            this.Y2 = y2;
            this.Y3 = y3;
        }

        /// <summary>
        /// Add fills this in registration order with every name except Neutral. Registering a name
        /// twice lists it twice here, while sData keeps only the last entry.
        /// </summary>
        public static readonly List<CommodityTypes> AllPlayableCommodities = new List<CommodityTypes>();
        static Dictionary<CommodityTypes, CommodityData> sData = new Dictionary<CommodityTypes, CommodityData>();
        /// <summary>
        /// Holds the running extremes per commodity and is written only through SetMin and SetMax.
        /// A commodity never passed to them has no entry here.
        /// </summary>
        static Dictionary<CommodityTypes, float> sMin = new Dictionary<CommodityTypes, float>();
        static Dictionary<CommodityTypes, float> sMax = new Dictionary<CommodityTypes, float>();

        public static void Add(CommodityData data)
        {
            if (data.Name != CommodityTypes.Neutral)
            {
                AllPlayableCommodities.Add(data.Name);
            }
            sData[data.Name] = data;
        }

        /// <summary>
        /// Returns null when the commodity was never added.
        /// </summary>
        public static CommodityData Get(CommodityTypes name)
        {
            CommodityData answer = null;
            sData.TryGetValue(name, out answer);
            return answer;
        }

        /// <summary>
        /// IsSymmetric, AppearsAsSubMenu and IsPositive require the commodity to have been added:
        /// for an unknown one Get returns null and reading the field throws NullReferenceException.
        /// </summary>
        public static bool IsSymmetric(CommodityTypes commodity)
        {
            CommodityData commodityData = Get(commodity);

            return commodityData.mIsSymmetric;
        }

        public static bool AppearsAsSubMenu(CommodityTypes commodity)
        {
            CommodityData commodityData = Get(commodity);

            return commodityData.mAppearsAsSubMenu;
        }

        public static bool IsPositive(CommodityTypes commodity)
        {
            CommodityData commodityData = Get(commodity);

            return commodityData.mIsPositive;
        }

        /// <summary>
        /// Throws KeyNotFoundException unless SetMin was called for this commodity at least once;
        /// GetMax depends on SetMax in the same way.
        /// </summary>
        public static float GetMin(CommodityTypes commodity)
        {
            return sMin[commodity];
        }

        public static float GetMax(CommodityTypes commodity)
        {
            return sMax[commodity];
        }

        /// <summary>
        /// The first call stores the value and later calls can only lower it, so SetMin(c, 5), then
        /// SetMin(c, 3), then SetMin(c, 4) leaves 3.
        /// </summary>
        public static void SetMin(CommodityTypes commodity, float value)
        {
            if (!sMin.ContainsKey(commodity))
            {
                sMin[commodity] = value;
            }
            else
            {
                float oldval = sMin[commodity];
                if (value < oldval)
                {
                    sMin[commodity] = value;
                }
            }
        }

        /// <summary>
        /// Mirror of SetMin that can only raise the stored value: passing 5, then 8, then 6 leaves
        /// 8.
        /// </summary>
        public static void SetMax(CommodityTypes commodity, float value)
        {
            if (!sMax.ContainsKey(commodity))
            {
                sMax[commodity] = value;
            }
            else
            {
                float oldval = sMax[commodity];
                if (value > oldval)
                {
                    sMax[commodity] = value;
                }
            }
        }

        public string GetChangeToneText()
        {
            // ChangeToneText holds only the key suffix, which is appended to the fixed table
            // prefix before the lookup.
            return Localization.LocalizeString("Gameplay/Excel/Socializing/CommodityDefinition:" + this.ChangeToneText, new object[0]);
        }

        /// <summary>
        /// Picks one of three step values by where current falls: below X1 gives Y1, from X1 up to
        /// but not including X2 gives Y2, and X2 or above gives Y3. With X1 = -20 and X2 = 40, a
        /// current of 10 returns Y2 and a current of 40 returns Y3. As with IsSymmetric, the
        /// commodity must be registered.
        /// </summary>
        public static float GetPetLTRChange(CommodityTypes commodity, float current)
        {
            CommodityData commodityData = Get(commodity);

            if (current < commodityData.X1)
            {
                return commodityData.Y1;
            }
            else if (current < commodityData.X2)
            {
                return commodityData.Y2;
            }
            else
            {
                return commodityData.Y3;
            }
        }
    }
}
