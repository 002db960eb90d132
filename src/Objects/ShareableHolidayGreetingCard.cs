/*
 * Holds a holiday greeting card's id, title, description, image key and friend id list. The public
 * constructor sets these fields and read-only properties return them, with no way to change them
 * afterwards.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
    [Persistable]
    public class ShareableHolidayGreetingCard : IGameShareableItem
    {
        uint mId;
        string mTitle;
        string mDescription;
        ResourceKey mImage;
        /// <summary>
        /// This is a reference to the caller's array, so the constructor's argument and the
        /// CrossroadsFriends getter share one array, and changes to its elements show through.
        /// </summary>
        ulong[] mCrossroadsFriends;

        /// <summary>
        /// Leaves every field at its default (zero, null or default key) and can only be called
        /// from inside the class.
        /// </summary>
        private ShareableHolidayGreetingCard()
        {
        }

        public ShareableHolidayGreetingCard(uint id, string title, string description, ResourceKey image, ulong[] friends)
        {
            mId = id;
            mTitle = title;
            mDescription = description;
            mImage = image;
            mCrossroadsFriends = friends;
        }

        public uint Id
        {
            get
            {
                return mId;
            }
        }

        public string Title
        {
            get
            {
                return mTitle;
            }
        }

        public string Description
        {
            get
            {
                return mDescription;
            }
        }

        public ResourceKey Image
        {
            get
            {
                return mImage;
            }
        }

        public ulong[] CrossroadsFriends
        {
            get
            {
                return mCrossroadsFriends;
            }
        }
    }
}
