using System;
using System.Collections.Generic;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using PlantInfo = Sims3.Gameplay.Skills.Gardening.PlantInfo;

namespace Sims3.Gameplay.Skills
{
    /// <summary>
    /// Reads data from PropertyStreamReader to build dictionary of plant counts and qualities
    /// </summary>
    internal class HarvestCountsPropertyStreamReader : PropertyStreamReader
    {
        /// <summary>
        /// Import the saved data into PlantInfo passed in
        /// </summary>
        /// <param name="data">Instance of a PlantInfo object to read into</param>
        public bool Import(PlantInfo data)
        {
            // Without a stream there is nothing to read, so the target is left untouched and the
            // caller gets false.
            if (mStream == null)
            {
                return false;
            }

            // read version
            Int32 Version = mStream.ReadInt32();
            // Only version 0 is understood. A newer record makes this return false after its
            // version word has already been consumed, so its remaining fields stay unread.
            if (Version > 0) 
            {
                return false;
            }

            // read actual data
            data.BestQuality = (Quality)mStream.ReadInt32();
            // The read order must match the writer exactly: version, then quality as an int, then
            // count.
            data.HarvestablesCount = mStream.ReadInt32();

            return true;
        }

        /// <summary>
        /// Import the saved data and return instance of harvestCounts Dictionary
        /// </summary>
        /// <param name="harvestCounts">Returned Dictionary of plants by name with counts and qualities</param>
        public bool Import(out Dictionary<string, PlantInfo> harvestCounts)
        {
            // On every failure path the caller gets null, never a partial dictionary.
            harvestCounts = null;

            if (mStream == null) {
                return false;
            }
       
            // read version
            uint version = mStream.ReadUInt32();
            if (version > 0) {
                return false;
            }

            // read actual data
            harvestCounts = new Dictionary<string, PlantInfo>();
            // The writer stores this count as uint and it is read back as Int32. The bytes match
            // for any count up to Int32.MaxValue.
            Int32 count = mStream.ReadInt32();
            for (Int32 i = 0; i < count; ++i) {
                string name;
                ReadString(out name);

                PlantInfo data = new PlantInfo();
                // An entry whose record fails to import is dropped, but its bytes have still been
                // read, so the loop carries on with the next name. A repeated name overwrites the
                // earlier entry.
                if (Import(data)) {
                    harvestCounts[name] = data;
                }
            }

            return true;
        }
    }
}
