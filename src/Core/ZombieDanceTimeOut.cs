/*
 * Keeps, per lot id, a countdown float and the id of a dance-target stereo, in one saved singleton
 * that exists only when GameUtils reports EP5 installed. Callers set a timeout with
 * ResetTimeOutOnTheLot, wind it down with UpdateTimeOutOnTheLots and read it back. The stereo id
 * is set, checked and fetched, and an id whose object is gone is reset to invalid on lookup.
 * PostWorldStartup runs after load to drop the whole record and its stereos when EP5 is absent, or
 * to prune entries for lots that no longer exist.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    [Persistable]
    public class ZombieDanceTimeOut
    {
        #region persistable
        [Persistable]
        class ZombieDanceInfo
        {
            /// <summary>
            /// Remaining timeout, counted down by UpdateTimeOutOnTheLots and never left below zero.
            /// </summary>
            public float mTimeOut;
            public ObjectGuid mStereoId;

            public ZombieDanceInfo()
            {
                mTimeOut = 0.0f;
                // A new entry has no timeout and no stereo until a setter fills it.
                mStereoId = ObjectGuid.InvalidObjectGuid;
            }
        }

        // Singleton Instance
        [PersistableStatic]
        static ZombieDanceTimeOut mObject = null;
        // Dictionary of dance time-out
        private Dictionary<ulong, ZombieDanceInfo> mZombieDanceTimeOutOnLots;
        #endregion

        public static ZombieDanceTimeOut Instance()
        {
            // Returns null when EP5 is not installed, so every caller must check the result before
            // using the instance methods.
            if (mObject == null && GameUtils.IsInstalled(ProductVersion.EP5))
            {
                mObject = new ZombieDanceTimeOut();
            }
            return mObject;
        }

        private ZombieDanceTimeOut()
        {
            mZombieDanceTimeOutOnLots = new Dictionary<ulong, ZombieDanceInfo>();
        }

        public float GetTimeOutOnTheLot(ulong lotId)
        {
            ZombieDanceInfo danceInfo = null;
            // Reading an unknown lot adds an entry with a zero timeout, so this getter also grows
            // the dictionary.
            if (!mZombieDanceTimeOutOnLots.TryGetValue(lotId, out danceInfo))
            {
                // Not found, Create a new one
                danceInfo = new ZombieDanceInfo();
                mZombieDanceTimeOutOnLots.Add(lotId, danceInfo);

            }
            return danceInfo.mTimeOut;
        }

        public IZombieDanceTarget GetTargetStereo(ulong lotId)
        {
            ZombieDanceInfo danceInfo = null;
            if (mZombieDanceTimeOutOnLots.TryGetValue(lotId, out danceInfo))
            {
                IZombieDanceTarget stereo = danceInfo.mStereoId.ObjectFromId<IZombieDanceTarget>();
                if (stereo == null)
                {
                    // A stale id whose object no longer exists is cleared, so later
                    // HasStereoOnTheLot calls skip the lookup.
                    danceInfo.mStereoId = ObjectGuid.InvalidObjectGuid;
                }
                return stereo;
            }
            return null;
        }

        public void UpdateTimeOutOnTheLots(ulong lotId, float timeElapsed)
        {
            ZombieDanceInfo danceInfo = null;
            if (mZombieDanceTimeOutOnLots.TryGetValue(lotId, out danceInfo))
            {
                // Example: a timeout of 5 with 8 elapsed gives -3, which is clamped to 0; unknown
                // lots are ignored rather than added.
                danceInfo.mTimeOut -= timeElapsed;

                if (danceInfo.mTimeOut < 0.0f)
                    danceInfo.mTimeOut = 0.0f;
            }
        }

        public void ResetTimeOutOnTheLot(ulong lotId, float timeOut)
        {
            ZombieDanceInfo danceInfo = null;
            if (mZombieDanceTimeOutOnLots.TryGetValue(lotId, out danceInfo))
            {
                danceInfo.mTimeOut = timeOut;
            }
            else
            {
                // Not found, Create a new one
                danceInfo = new ZombieDanceInfo();
                // Creating the entry here keeps the stereo id invalid until SetStereoOnTheLot is
                // called.
                danceInfo.mTimeOut = timeOut;
                mZombieDanceTimeOutOnLots.Add(lotId, danceInfo);
            }
        }

        public bool HasStereoOnTheLot(ulong lotId)
        {
            ZombieDanceInfo danceInfo = null;
            if (mZombieDanceTimeOutOnLots.TryGetValue(lotId, out danceInfo))
            {
                // True only when a valid id still resolves to an IZombieDanceTarget; a dangling id
                // is reset to invalid and false is returned.
                if (danceInfo.mStereoId != ObjectGuid.InvalidObjectGuid)
                {
                    if (danceInfo.mStereoId.ObjectFromId<IZombieDanceTarget>() != null)
                    {
                        return true;
                    }
                    else
                    {
                        danceInfo.mStereoId = ObjectGuid.InvalidObjectGuid;
                    }
                }
            }
            return false;
        }

        public void SetStereoOnTheLot(ulong lotId, ObjectGuid stereoId)
        {
            ZombieDanceInfo danceInfo = null;
            if (mZombieDanceTimeOutOnLots.TryGetValue(lotId, out danceInfo))
            {
                danceInfo.mStereoId = stereoId;
            }
            else
            {
                // Not found, Create a new one
                danceInfo = new ZombieDanceInfo();
                danceInfo.mStereoId = stereoId;
                mZombieDanceTimeOutOnLots.Add(lotId, danceInfo);
            }
        }

        public static void PostWorldStartup()
        {
            // Clean up the dance timeout objects, including remove the target stereo from the world
            // if the EP5 is not installed and these are leftover.
            if (!GameUtils.IsInstalled(ProductVersion.EP5) && mObject != null)
            {
                // Entries whose stereo id no longer resolves are skipped; the rest have their
                // stereo removed and destroyed before the singleton is dropped.
                foreach (KeyValuePair<ulong, ZombieDanceInfo> entry in mObject.mZombieDanceTimeOutOnLots)
                {
                    ZombieDanceInfo danceInfo = entry.Value;
                    IZombieDanceTarget stereo = danceInfo.mStereoId.ObjectFromId<IZombieDanceTarget>();
                    if (stereo != null)
                    {
                        stereo.RemoveFromWorld();
                        stereo.Destroy();
                    }
                }
                // Clean up the object, garbage collected.
                mObject = null;
                return;
            }

            // Clean up the timeout dance object if the lot no longer exists
            if (mObject != null)
            {
                // Keys are gathered first because removing from a Dictionary while enumerating it
                // throws InvalidOperationException.
                List<ulong> list = new List<ulong>();
                foreach (KeyValuePair<ulong, ZombieDanceInfo> entry in mObject.mZombieDanceTimeOutOnLots)
                {
                    ulong lotId = entry.Key;
                    if (LotManager.GetLot(lotId) == null)
                    {
                        list.Add(lotId);
                    }
                }
                foreach (ulong key in list)
                {
                    mObject.mZombieDanceTimeOutOnLots.Remove(key);
                }
            }
        }

        public static void ClearStatics()
        {
            // Drops the singleton so the next Instance call builds a fresh, empty one when EP5 is
            // installed.
            mObject = null;
        }
    }
}
