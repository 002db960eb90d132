/*
 * Holds the Dreams and Promises icon for each job, loaded from the Categories table of the
 * JobTypeData XML into a static dictionary keyed by JobId. ParseJobTypeData rebuilds the
 * dictionary from scratch and skips three kinds of row: keys that don't parse, repeats of a key
 * already read, and products missing from the game's product flags. GetJobTypeData returns null
 * for an id that was not loaded. The static enumerations expose the loaded keys and entries.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay;

namespace Sims3.Gameplay.DreamsAndPromises
{
    public class JobTypeData
    {
        #region Constants

        private const string kLocalizationKey           = "Gameplay/Excel/JobTypeData/Categories:";

        #endregion

        #region Members

        ResourceKey mDreamsAndPromisesIconKey;

        static Dictionary<JobId, JobTypeData>   sJobTypeData = new Dictionary<JobId, JobTypeData>();

        #endregion

        #region Constructors

        public JobTypeData(ResourceKey iconKey)
        {
            mDreamsAndPromisesIconKey = iconKey;
        }

        #endregion

        #region Properties

        public ResourceKey DreamsAndPromisesIconKey
        {
            get { return mDreamsAndPromisesIconKey; }
        }

        public static IEnumerable<JobId> AllJobKeys
        {
            get { return sJobTypeData.Keys; }
        }

        public static IEnumerable<JobTypeData> AllJobData
        {
            get { return sJobTypeData.Values; }
        }

        #endregion

        #region Methods

        static public JobTypeData GetJobTypeData(JobId key)
        {
            JobTypeData value;

            sJobTypeData.TryGetValue(key, out value);

            return value;
        }

        static public void ParseJobTypeData()
        {
            uint productFlags = GameUtils.GetProductFlags();

            // Replaced rather than cleared, so enumerables taken earlier from AllJobKeys or
            // AllJobData still refer to the old dictionary.
            sJobTypeData = new Dictionary<JobId, JobTypeData>();
            XmlDbData xmlDbData = XmlDbData.ReadData("JobTypeData");
            XmlDbTable categoryTable = xmlDbData.Tables["Categories"];

            foreach (XmlDbRow row in categoryTable.Rows)
            {
                string keyString = row.GetString("Key");

                JobId key;
                if (!ParserFunctions.TryParseEnum<JobId>(keyString, out key, JobId.Invalid))
                        continue;

                JobTypeData jobTypeData = null;
                // The first row for a key wins; later rows with the same key are ignored.
                if(sJobTypeData.TryGetValue(key, out jobTypeData)) continue;

                string dnpIconName = row.GetString("DreamsAndPromisesIcon");

                ProductVersion cat = ObjectCategoryInfo.ParseProductVersions(row);
                // Rows whose product versions share no bit with the installed product flags are
                // skipped, which also rejects rows with no product at all.
                if ((productFlags & (uint)cat) == 0) continue;

                int productCount = MathUtils.CountBits((uint)cat);

                ResourceKey dnpIconKey;

                // An icon tied to a single product is looked up in that product's resource group.
                // A row tagged with two or more products, e.g. base game plus one expansion giving
                // a count of 2, uses the base game group.
                if (productCount == 1)
                {
                    dnpIconKey = ResourceKey.CreatePNGKey(dnpIconName, ResourceUtils.ProductVersionToGroupId(cat));
                }
                else
                {
                    dnpIconKey = ResourceKey.CreatePNGKey(dnpIconName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
                }

                jobTypeData = new JobTypeData(dnpIconKey);
                sJobTypeData.Add(key, jobTypeData);
            }
        }
        #endregion
    }
}; // DreamsAndPromises
