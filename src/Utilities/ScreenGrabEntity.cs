using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>
    /// One thing seen in a photo or painting frame: which object (or visual effect), how much of
    /// the frame it fills (mCoverage, 0 to 1) and where its centre falls in the frame, in pixels.
    /// Photo subjects are scored from these.
    /// </summary>
    public class ScreenGrabEntity
    {
        public ObjectGuid mObjectId;
        public float mCoverage;
        public Vector2 mScreenPosition;
        public ScreenGrabEntityType mType;

        // Objects looked up while one grab is scored; emptied when the grab is done.
        private static Dictionary<ulong, GameObject> sObjectCache = new Dictionary<ulong, GameObject>();

        public ScreenGrabEntity(ObjectGuid objectId, float coverage, Vector2 screenPosition, ScreenGrabEntityType type)
        {
            mObjectId = objectId;
            mCoverage = coverage;
            mScreenPosition = screenPosition;
            mType = type;
        }

        /// <summary>The object seen, or null for an effect or an object that is gone.</summary>
        public GameObject GetObject()
        {
            if (mType != ScreenGrabEntityType.GameObject)
            {
                return null;
            }
            GameObject obj;
            if (sObjectCache.TryGetValue(mObjectId.Value, out obj))
            {
                if (obj != null && !obj.HasBeenDestroyed)
                {
                    return obj;
                }
                sObjectCache.Remove(mObjectId.Value);
            }
            obj = GameObject.GetObject(mObjectId);
            if (obj != null)
            {
                sObjectCache[mObjectId.Value] = obj;
            }
            return obj;
        }

        public static void ClearCaches()
        {
            sObjectCache.Clear();
        }

        public override string ToString()
        {
            return mType + " " + mObjectId.Value.ToString("X") + " (" + mCoverage.ToString("0.00") + ")";
        }
    }
}
