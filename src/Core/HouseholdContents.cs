using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Core
{
    // A household as the bins keep it: the household itself, the content id it is stored under,
    // and the ids of its stored inventories. Inventories holds one id per Sim in the order of
    // Household.AllSimDescriptions, then the shared fridge and then the shared family inventory.
    // An id of zero means nothing is stored for that slot.
    [Persistable]
    public class HouseholdContents : IMetaTagExporter, IDisposable
    {
        private Household mHousehold;
        private ulong mContentId;
        private ulong[] mInventories = new ulong[0];
        private string mName;
        private string mDescription;

        // Filled in by DownloadContent.ImportHouseholdContents.
        public HouseholdContents()
        {
        }

        public HouseholdContents(Household household)
        {
            mHousehold = household;
            RefreshInventory();
        }

        public Household Household
        {
            get { return mHousehold; }
        }

        public ulong ContentId
        {
            get { return mContentId; }
            set { mContentId = value; }
        }

        public ulong[] Inventories
        {
            get { return mInventories; }
        }

        // The name and description written with the metadata. They fall back to the household's
        // own name and bio when they were never set.
        public string Name
        {
            get { return mName ?? ((mHousehold != null) ? mHousehold.Name : string.Empty); }
            set { mName = value; }
        }

        public string Description
        {
            get { return mDescription ?? ((mHousehold != null) ? mHousehold.BioText : string.Empty); }
            set { mDescription = value; }
        }

        // Stores the current inventories of the household again, under new ids. The ids stored
        // before are deleted first. A Sim who is not in the world gets a zero slot.
        public void RefreshInventory()
        {
            DeleteStoredInventories();
            if (mHousehold == null)
            {
                mInventories = new ulong[0];
                return;
            }

            List<SimDescription> sims = mHousehold.AllSimDescriptions;
            int count = (sims != null) ? sims.Count : 0;
            ulong[] ids = new ulong[count + 2];
            for (int i = 0; i < count; i++)
            {
                SimDescription desc = sims[i];
                if ((desc != null) && (desc.CreatedSim != null))
                {
                    ids[i] = Store(desc.CreatedSim.Inventory);
                }
            }

            if (mHousehold.SharedFridgeInventory != null)
            {
                ids[count] = Store(mHousehold.SharedFridgeInventory.Inventory);
            }
            if (mHousehold.SharedFamilyInventory != null)
            {
                ids[count + 1] = Store(mHousehold.SharedFamilyInventory.Inventory);
            }
            mInventories = ids;
        }

        // Takes a copy of another table of inventory ids. The ids are shared, not stored again.
        // Ids this contents stored itself and that the new table does not hold are deleted.
        public void CopyInventory(ulong[] inventories)
        {
            foreach (ulong id in mInventories)
            {
                if ((id != 0UL) && ((inventories == null) || (Array.IndexOf(inventories, id) < 0)))
                {
                    DownloadContent.DeleteInventory(id);
                }
            }
            mInventories = (inventories != null) ? (ulong[])inventories.Clone() : new ulong[0];
        }

        // Forgets the id in one slot, after its inventory was restored and deleted. The slot stays
        // so that the slots after it keep their positions.
        public void RemoveInventoryIndex(int index)
        {
            if ((index >= 0) && (index < mInventories.Length))
            {
                mInventories[index] = 0UL;
            }
        }

        public void Dispose()
        {
            DeleteStoredInventories();
            mInventories = new ulong[0];
        }

        public bool ExportMetaTags(IPropertyStreamWriter writer)
        {
            if (writer == null)
            {
                return false;
            }
            writer.WriteString(0xda56c66du, Name);
            writer.WriteString(0x72569652u, Description);
            return true;
        }

        private static ulong Store(Inventory inventory)
        {
            if (inventory == null)
            {
                return 0UL;
            }
            ulong id = DownloadContent.GenerateGUID();
            DownloadContent.StoreInventory(id, inventory);
            return id;
        }

        private void DeleteStoredInventories()
        {
            foreach (ulong id in mInventories)
            {
                if (id != 0UL)
                {
                    DownloadContent.DeleteInventory(id);
                }
            }
        }
    }
}
