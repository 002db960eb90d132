/*
 * Loads the performance tricks table from XML data and keeps, for each trick, an icon key chosen
 * by product version. ParseTrickData replaces the shared static dictionary that GetTrickData,
 * AllTrickKeys and AllTrickData read from, so those lookups see an empty set until it has run.
 * Only rows whose product versions overlap the installed product flags become entries.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;

namespace Sims3.Gameplay.DreamsAndPromises
{
    public class TrickData
    {
        const string kLocalizationKey = "Gameplay/Excel/TrickData/Categories:";
        private static Dictionary<PerformanceTricks, TrickData> sTrickData =
            new Dictionary<PerformanceTricks, TrickData>();
        ResourceKey mDreamsAndPromisesIconKey;

        public TrickData(ResourceKey iconKey)
        {
            mDreamsAndPromisesIconKey = iconKey;
        }

        public ResourceKey DreamsAndPromisesIconKey
        {
            get { return mDreamsAndPromisesIconKey; }
        }

        public static IEnumerable<PerformanceTricks> AllTrickKeys
        {
            get { return sTrickData.Keys; }
        }

        public static IEnumerable<TrickData> AllTrickData
        {
            get { return sTrickData.Values; }
        }

        public static TrickData GetTrickData(PerformanceTricks key)
        {
            TrickData trickData = null;
            // TryGetValue leaves trickData null when the key is absent, so unknown or filtered-out
            // tricks return null.
            sTrickData.TryGetValue(key, out trickData);
            return trickData;
        }

        public static void ParseTrickData()
        {
            uint productFlags = GameUtils.GetProductFlags();          

            // A fresh dictionary is built on each call, so reparsing discards earlier entries
            // instead of merging with them.
            sTrickData = new Dictionary<PerformanceTricks, TrickData>();
            XmlDbData trickData = XmlDbData.ReadData("TrickData");
            XmlDbTable merchTable = trickData.Tables["Categories"];
            foreach (XmlDbRow row in merchTable.Rows)
            {
                string keyStr = row.GetString("Key");
                PerformanceTricks key;
                // Rows whose Key text does not parse as a PerformanceTricks value are skipped.
                if (ParserFunctions.TryParseEnum<PerformanceTricks>(keyStr, out key, PerformanceTricks.Invalid))
                {
                    // Check if this category exists for this version of the object...
                    TrickData pt = null;
                    // For each key, the first row that also passes the product check is kept, and
                    // later rows for that key are ignored.
                    if (!sTrickData.TryGetValue(key, out pt))
                    {
                        string iconID = row.GetString("DreamsAndPromisesIcon");

                        ProductVersion versions = ObjectCategoryInfo.ParseProductVersions(row);
                        if ((productFlags & (uint)versions) != 0)
                        {
                            // A row that names exactly one product version takes its icon from
                            // that product's resource group. A row naming several versions falls
                            // back to the base game group.
                            int numKeyNames = MathUtils.CountBits((uint)versions);
                            ResourceKey iconKey;
                            
                            if (numKeyNames == 1)
                                iconKey = ResourceKey.CreatePNGKey(iconID,
                                    ResourceUtils.ProductVersionToGroupId(versions));
                            else
                                iconKey = ResourceKey.CreatePNGKey(iconID,
                                    ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));

                            pt = new TrickData(iconKey);
                            sTrickData.Add(key, pt);
                        }
                    }
                }
            }
        }
    }
}
