/*
 * Loads the build-buy collection list from UserToolUtils as delimited strings, parses each into a
 * BBCollectionData and keeps them sorted by display name. LoadCollectionsInfo clears the list,
 * then AddCollectionData splits each string and fills the fields from fixed positions.
 * CollectionName is localized when it is read, and Items fetches presets from the collection id on
 * each access.
 */
using System;
using System.Collections.Generic; //for List<>
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using StringTable = Sims3.Gameplay.Core.StringTable;
using Sims3.Gameplay;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.UI
{
    public class BBCollectionData : IBBCollectionData
    {
        private UInt64 mCollectionId;
        private string mCollectionName;
        private string mCollectionDesc;
        /// <summary>
        /// Public so AddCollectionData can set TypeId, InstanceId and GroupId on it directly, while
        /// IconKey only reads it.
        /// </summary>
        public ResourceKey mKey;
        private uint mFlags;
        private uint mRoomTypeFlag;

        public BBCollectionData()
        {
            mCollectionId = 0;
        }

        public UInt64 CollectionId
        {
            get { return mCollectionId; }
            set { mCollectionId = value; }
        }

        public string CollectionName
        {
            get 
            { 
                // The stored name may be a string-table key, and if no localized text exists for
                // it, the stored text is returned unchanged.
                if (StringTable.HasLocalizedString(mCollectionName))
                {
                    return StringTable.GetLocalizedString(mCollectionName);
                }
                else
                {
                    return mCollectionName;
                }
            }
            set { mCollectionName = value; }
        }

        public string CollectionDesc
        {
            get { return mCollectionDesc; }
            set { mCollectionDesc = value; }
        }

        public ResourceKey IconKey
        {
            get { return mKey; }
        }

        public uint Flags
        {
            get { return mFlags; }
            set { mFlags = value; }
        }

        public uint RoomTypeFlag
        {
            get { return mRoomTypeFlag; }
            set { mRoomTypeFlag = value; }
        }

        public List<object> Items
        {
            get 
            {
                // Zero is the constructor default, and for it null is returned without a preset
                // lookup.
                if (mCollectionId == 0)
                {
                    return null;
                }
                
                return UserToolUtils.GetCollectionPresetList(mCollectionId);
            }
        }
    }


    public class BBCollectionInfo : IBBCollectionInfo
	{
        private List<IBBCollectionData> mCollectionData = new List<IBBCollectionData>();

        public BBCollectionInfo()
        {
        }

        public List<IBBCollectionData> CollectionData
        {
            get
            {
                return mCollectionData;
            }
        }

        public void LoadCollectionsInfo()
        {
            //Clear the previous list
            mCollectionData.Clear();
            
            string[] myCollList = UserToolUtils.GetCollectionList();
            if (myCollList != null)
            {
                foreach (string info in myCollList)
                {
                    AddCollectionData(info);
                }
                // Sorting runs once after all entries are added, and it compares localized names;
                // a null list leaves the collection cleared and empty.
                mCollectionData.Sort(SortByCollectionName);
            }
        }


        //Sorting helper function.
        private int SortByCollectionName(IBBCollectionData lhs, IBBCollectionData rhs)
        {
            // String.Compare orders a null name before any other name.
            return String.Compare(lhs.CollectionName, rhs.CollectionName);
        }

        private void AddCollectionData(string info)
        {
            if ((info == null) || (info.Length == 0))
            {
                return;
            }

            // U+001D is the ASCII group separator, and StringSplitOptions.None keeps empty fields
            // so that the positions stay fixed.
            string[] separators = new string[] { "\u001D" };
            string[] words = info.Split(separators, StringSplitOptions.None);
            BBCollectionData data = new BBCollectionData();
            
            // Fields are positional: 0 is the hex id, 1 the name, 2 to 4 the icon type, hex
            // instance and group, 5 the flags, 6 the description and 7 the room-type flag; a
            // string with fewer than eight fields throws on indexing.
            data.CollectionId = ParserFunctions.ParseHex(words[0]);
            data.CollectionName = words[1];
            data.mKey.TypeId = ParserFunctions.ParseUInt(words[2], 0u);
            data.mKey.InstanceId = ParserFunctions.ParseHex(words[3]);
            data.mKey.GroupId = ParserFunctions.ParseUInt(words[4], 0u);
            data.Flags = ParserFunctions.ParseUInt(words[5], 0u);
            data.CollectionDesc = words[6];
            data.RoomTypeFlag = ParserFunctions.ParseUInt(words[7], 0u);
            mCollectionData.Add(data);
        }
	}
}
