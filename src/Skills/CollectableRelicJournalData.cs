/*
 * Keeps running journal totals for one kind of collectable relic: how many have been found, the
 * greatest age among analyzed finds, and the greatest value. RegisterRelicFound counts a find and
 * then passes the relic to UpdateStats, which raises the two maxima. UpdateStats can also be
 * called on its own to refresh the maxima without counting a find. ExportContent and ImportContent
 * move the four fields through a property stream under fixed keys.
 */
using System;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    [Persistable]
    public class CollectableRelicJournalData
    {
        const uint kExportGuidCollectableGuid = 0x89FD764;
        const uint kExportGuidNumFound = 0x89FD791;
        const uint kExportGuidOldestAge = 0x89FD795;
        const uint kExportGuidHighestValue = 0x089FD799;

        CollectableRelicGuid mGuid;
        public CollectableRelicGuid Guid { get { return mGuid; } }

        int mNumFound = 0;
        public int NumFound { get { return mNumFound; } }

        /// <summary>
        /// Starting at int.MinValue lets the first analyzed relic's age replace it, whatever that
        /// age is.
        /// </summary>
        int mOldestAge = int.MinValue; // min value is either default value OR age Dead
        public int OldestAge { get { return mOldestAge; } }
        
        int mHighestValue = 0;
        public int HighestValue { get { return mHighestValue; } }

        public CollectableRelicJournalData()
        { }

        public CollectableRelicJournalData(CollectableRelicGuid guid)
        {
            mGuid = guid;
        }

        public void RegisterRelicFound( Interfaces.ICollectableRelic r)
        {
            mNumFound++;

            UpdateStats(r);
        }

        public void UpdateStats( Interfaces.ICollectableRelic r )
        {
            // A relic that has not been analyzed never raises the oldest age. Its value still
            // counts, but only if it is above the current maximum; a relic with value -5 leaves a
            // starting 0 unchanged.
            if (r.HasBeenAnalyzed && r.Age > mOldestAge)
	        {
                 mOldestAge = r.Age;
	        }

            if (r.Value > mHighestValue)
	        {
                mHighestValue = r.Value;
	        }
        }

        #region IExportableContent Members

        public bool ExportContent(IPropertyStreamWriter writer)
        {
            writer.WriteUint32(kExportGuidCollectableGuid, (uint)mGuid);
            writer.WriteInt32(kExportGuidNumFound, mNumFound);
            writer.WriteInt32(kExportGuidOldestAge, mOldestAge);
            writer.WriteInt32(kExportGuidHighestValue, mHighestValue);

            return true;
        }

        public bool ImportContent(IPropertyStreamReader reader)
        {
            // A missing key reads as 0, so an imported record without an age gets OldestAge 0
            // rather than int.MinValue.
            reader.ReadInt32(kExportGuidNumFound, out mNumFound, 0);
            reader.ReadInt32(kExportGuidOldestAge, out mOldestAge, 0);
            reader.ReadInt32(kExportGuidHighestValue, out mHighestValue, 0);

            uint guid;
            // A missing key yields uint.MaxValue. If the number read is not a defined relic id,
            // the method returns false and mGuid is left unchanged, but the three counters read
            // above keep their imported values.
            reader.ReadUint32(kExportGuidCollectableGuid, out guid, uint.MaxValue);
            if (Enum.IsDefined(typeof(CollectableRelicGuid), guid))
            {
                mGuid = (CollectableRelicGuid)guid;
            }
            else
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
