using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using PlantInfo = Sims3.Gameplay.Skills.Gardening.PlantInfo;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Writes saved data to PropertyStreamWriter
    /// </summary>
    internal class HarvestCountsPropertyStreamWriter : PropertyStreamWriter
    {
        /// <summary>
        /// Exports the PlantInfo object passed in to the save file using PropertyStreamWriter
        /// </summary>
        /// <param name="data">PlantInfo object to export</param>
        public bool Export(PlantInfo data)
        {
            // write version
            int version = 0;
            // The reader rejects any version above 0, so raising this makes older readers skip the
            // record.
            mStream.Write(version);
            
            // write actual data
            mStream.Write((int)data.BestQuality);
            // The field order must match the reader: version, then quality as an int, then count.
            mStream.Write(data.HarvestablesCount);
            return true;
        }

        /// <summary>
        /// Exports the passed in harvestCounts dictionary to the save file using PropertyStreamWriter
        /// </summary>
        /// <param name="harvestCounts">Dictionary instance to export</param>
        public bool Export(Dictionary<string, PlantInfo> harvestCounts)
        {
            // write version
            uint version = 0;
            // The dictionary version is a uint while the per-plant version is an int. The reader
            // reads each with the matching width.
            mStream.Write(version);

            // write actual data
            mStream.Write((uint)harvestCounts.Count);
            // Each entry is written as the plant name followed by a full versioned PlantInfo
            // record, which is the layout the reader walks.
            foreach (KeyValuePair<string, PlantInfo> plant in harvestCounts)
            {
                WriteString(plant.Key);
                Export(plant.Value);
            }

            return true;
        }
    }
}
