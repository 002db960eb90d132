/*
 * Records, for each outfit category and outfit index, a bit mask of the kinds of appearance change
 * that were made. It then answers queries and raises gameplay events from that record. One shared
 * instance is reached through Instance. A caller selects an outfit with
 * SetCurrentOutfitCategoryAndIndex and writes its mask with SetCurrentOutfitChanges. Selecting a
 * new outfit locks the old outfit's mask in, so later writes to other outfits cannot erase it.
 * Queries read current and locked bits together. ClearChanges wipes the record, and
 * SendChangedEvents turns it into events for one Sim.
 */
using System.Collections;

using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.CAS
{
    public class CASChangeReporter
    {
        /// <summary>
        /// mCurrentChanges is replaced by each SetCurrentOutfitChanges call for this outfit.
        /// mLockedChanges only grows, and only through LockInChanges.
        /// </summary>
        private class ChangeData
        {
            public uint mCurrentChanges = 0;
            public uint mLockedChanges = 0;

            public uint GetChangeFlags()
            {
                return mCurrentChanges | mLockedChanges;
            }
            /// <summary>
            /// Example: locked 0x01 and current 0x82 become locked 0x83 and current 0. A second
            /// call in a row changes nothing.
            /// </summary>
            public void LockInChanges()
            {
                mLockedChanges |= mCurrentChanges;
                mCurrentChanges = 0;
            }
        }

        #region Class Members
        /// <summary>
        /// Created when the type is initialized; every caller of Instance shares this object's
        /// state.
        /// </summary>
        private static CASChangeReporter gSingleton = new CASChangeReporter();

        public static CASChangeReporter Instance
        {
            get { return gSingleton; }
        }
        #endregion

        #region Instance Members
        /// <summary>
        /// Maps an OutfitCategories key to an ArrayList of ChangeData, where the list position is
        /// the outfit index. Lists are created on demand, and unused positions are padded with
        /// empty entries.
        /// </summary>
        private Hashtable mOutfitChangeData = new Hashtable();
        /// <summary>
        /// Until SetCurrentOutfitCategoryAndIndex is first called, these hold the enum's zero value
        /// and index 0, and writes go there.
        /// </summary>
        private OutfitCategories mCurrentCategory;
        private int mCurrentIndex;

        /// <summary>
        /// In the code shown, this is only reset by ClearChanges; other code sets it.
        /// </summary>
        public bool CasCancelled;
        #endregion

        /// <summary>
        /// The result always has the Any bit, plus at most one category bit set. The checks run in
        /// order and the first match wins, so a body type passing both the accessory and the
        /// clothing test gets only Accessory. A hair part gives 0x0001|0x0004 = 0x0005 with
        /// presetOnly true, and 0x0001|0x0002 = 0x0003 with it false.
        /// </summary>
        public static uint GetChangeFlagsFromCASPart(CASPart part, bool presetOnly)
        {
            uint flags = (uint)ChangeFlags.Any;

            if (BodyTypes.Hair == part.BodyType)
            {
                if (presetOnly)
                {
                    flags |= (uint)(ChangeFlags.HairColor);
                }
                else
                {
                    flags |= (uint)(ChangeFlags.Hairstyle);
                }
            }
            else if (BodyTypeCategoryUtils.IsTypeMakeup(part.BodyType))
            {
                // Face paint gets both FacePaint and Makeup, 0x0001|0x0100|0x0008 = 0x0109, but
                // only if IsTypeMakeup accepts it first.
                if (part.BodyType == BodyTypes.FacePaint)
                {
                    flags |= (uint)(ChangeFlags.FacePaint);
                }
                flags |= (uint)(ChangeFlags.Makeup);
            }
            else if (BodyTypes.FacialHair == part.BodyType)
            {
                flags |= (uint)(ChangeFlags.Beard);
            }
            else if (BodyTypes.Shoes == part.BodyType)
            {
                flags |= (uint)(ChangeFlags.Shoes);
            }
            else if (BodyTypeCategoryUtils.IsTypeAccessory(part.BodyType))
            {
                flags |= (uint)(ChangeFlags.Accessory);
            }
            else if (BodyTypeCategoryUtils.IsTypeClothing(part.BodyType))
            {
                flags |= (uint)(ChangeFlags.Clothing);
            }

            return flags;
        }

        /// <summary>
        /// The current category and index are kept, so the next SetCurrentOutfitChanges call writes
        /// into the same outfit slot.
        /// </summary>
        public void ClearChanges()
        {
            CasCancelled = false;
            mOutfitChangeData.Clear();
        }

        /// <summary>
        /// The mask is replaced, not ORed, so the latest call for the selected outfit wins until it
        /// is locked in. Example: with 1 entry and mCurrentIndex 3, the loop adds entries 1, 2 and
        /// 3. A negative index adds nothing, and the ArrayList indexer then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetCurrentOutfitChanges(uint changeFlags)
        {
            if (!mOutfitChangeData.ContainsKey(mCurrentCategory))
            {
                mOutfitChangeData[mCurrentCategory] = new ArrayList();
            }
            ArrayList changeList = mOutfitChangeData[mCurrentCategory] as ArrayList;

            for (int i = changeList.Count; i <= mCurrentIndex; ++i)
            {
                changeList.Add(new ChangeData());
            }

            ChangeData outfitChanges = changeList[mCurrentIndex] as ChangeData;
            outfitChanges.mCurrentChanges = changeFlags;
        }

        /// <summary>
        /// Locks in the outgoing outfit only if an entry exists for it. Reselecting the same
        /// category and index still locks, so later writes start from an empty current mask while
        /// the earlier bits stay counted.
        /// </summary>
        public void SetCurrentOutfitCategoryAndIndex(OutfitCategories category, int index)
        {
            if (mOutfitChangeData.ContainsKey(mCurrentCategory))
            {
                ArrayList changeList = mOutfitChangeData[mCurrentCategory] as ArrayList;

                if (changeList.Count > mCurrentIndex)
                {
                    ChangeData outfitChanges = changeList[mCurrentIndex] as ChangeData;
            
                    outfitChanges.LockInChanges();
                }
            }
            mCurrentCategory = category;
            mCurrentIndex = index;
        }

        /// <summary>
        /// True if any outfit in any category has the bit in its current or locked mask.
        /// </summary>
        public bool GetPropertyChanged(ChangeFlags flag)
        {
            foreach (DictionaryEntry outfitChanges in mOutfitChangeData)
            {
                if(NumOutfitsWithChanges(outfitChanges.Value as ArrayList, flag) != 0)
                    return true;
            }
            return false;
        }

        public bool GetOutfitChanged(OutfitCategories category)
        {
            return (NumOutfitsWithSpecifiedChanges(category, ChangeFlags.Any) != 0);
        }

        public uint NumOutfitsChanged(OutfitCategories category)
        {
            return NumOutfitsWithSpecifiedChanges(category, ChangeFlags.Any);
        }

        /// <summary>
        /// Stops at the first of the six named categories that has no outfit with the Any bit.
        /// Masks built by GetChangeFlagsFromCASPart always carry Any, so any part change recorded
        /// from them counts.
        /// </summary>
        public bool GetAllOutfitsChanged()
        {
            if (!GetOutfitChanged(OutfitCategories.Everyday))
            {
                return false;
            }

            if (!GetOutfitChanged(OutfitCategories.Formal))
            {
                return false;
            }

            if (!GetOutfitChanged(OutfitCategories.Sleepwear))
            {
                return false;
            }

            if (!GetOutfitChanged(OutfitCategories.Swimwear))
            {
                return false;
            }

            if (!GetOutfitChanged(OutfitCategories.Athletic))
            {
                return false;
            }

            if (!GetOutfitChanged(OutfitCategories.Career))
            {
                return false;
            }

            return true;
        }

        public uint NumOutfitsWithSpecifiedChanges(OutfitCategories category, ChangeFlags changeFlags)
        {
            if (mOutfitChangeData.ContainsKey(category))
            {
                return NumOutfitsWithChanges(mOutfitChangeData[category] as ArrayList, changeFlags);
            }
            return 0;
        }

        /// <summary>
        /// Counts entries, not bits: an outfit matching several bits counts once. A mask combining
        /// several bits matches an entry that shares any of them. Padding entries are zero and
        /// never match.
        /// </summary>
        private uint NumOutfitsWithChanges(ArrayList changeList, ChangeFlags changeFlags)
        {
            uint changeCount = 0;

            foreach (ChangeData changeData in changeList)
            {
                if ((changeData.GetChangeFlags() & (uint)changeFlags) != 0)
                {
                    ++changeCount;
                }
            }

            return changeCount;
        }


        /// <summary>
        /// Each event is sent at most once per call, however many outfits changed. The record is
        /// not cleared here, so a second call sends the same events again.
        /// </summary>
        public void SendChangedEvents(Sim sim)
        {
            if (GetPropertyChanged(ChangeFlags.FacePaint))
            {
                Sims3.Gameplay.Objects.Miscellaneous.FacePaintingBooth.RemoveTimer(sim.SimDescription);
            }

            if (GetPropertyChanged(ChangeFlags.Clothing) || GetPropertyChanged(ChangeFlags.Accessory) || GetPropertyChanged(ChangeFlags.Shoes))
            {
                EventTracker.SendEvent(EventTypeId.kChangeOutfit, sim);
            }
            if (GetPropertyChanged(ChangeFlags.Beard))
            {
                EventTracker.SendEvent(EventTypeId.kChangeFacialHair, sim);
            }
            if (GetPropertyChanged(ChangeFlags.HairColor) || GetPropertyChanged(ChangeFlags.Hairstyle))
            {
                EventTracker.SendEvent(EventTypeId.kChangeHairstyle, sim);
            }
        }

        private bool PropertyChangedInOutfit(OutfitCategories category, ChangeFlags changeFlags)
        {
            return mOutfitChangeData.ContainsKey(category) &&
                PropertyChangedInOutfit(mOutfitChangeData[category] as ArrayList, changeFlags);
        }

        /// <summary>
        /// Applies the same test as NumOutfitsWithChanges, but returns at the first matching entry
        /// instead of counting.
        /// </summary>
        private bool PropertyChangedInOutfit(ArrayList changeList, ChangeFlags changeFlags)
        {
            foreach (ChangeData changeData in changeList)
            {
                if ((changeData.GetChangeFlags() & (uint)changeFlags) != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Each member is a distinct bit so they can be ORed together. Any is its own bit, not a
        /// mask of all the others, so a query with Any matches only entries that carry that bit.
        /// </summary>
        public enum ChangeFlags
        {
            Any = 0x0001,
            Hairstyle = 0x0002,
            HairColor = 0x0004,
            Makeup = 0x0008,
            Beard = 0x0010,
            Shoes = 0x0020,
            Accessory = 0x0040,
            Clothing = 0x0080,
            FacePaint = 0x0100
        }
    }
}
