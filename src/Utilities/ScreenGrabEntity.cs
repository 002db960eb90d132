using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    // One thing seen in a photo or painting frame: which object (or visual effect), how much of
    // the frame it fills (mCoverage, 0 to 1) and where its centre falls in the frame, in pixels.
    // Photo subjects are scored from these.
    public class ScreenGrabEntity
    {
        public enum Type
        {
            GameEntity,
            VisualEffect
        }

        public ObjectGuid mObjectId;
        public float mCoverage;
        public Vector2 mScreenPosition;
        public Type mType;

        // Objects looked up while one grab is scored; emptied when the grab is done.
        private static Dictionary<ulong, GameObject> sObjectCache = new Dictionary<ulong, GameObject>();

        public ScreenGrabEntity(ObjectGuid objectId, float coverage, Vector2 screenPosition, ScreenGrabEntityType type)
        {
            mObjectId = objectId;
            mCoverage = coverage;
            mScreenPosition = screenPosition;
            mType = (type == ScreenGrabEntityType.VisualEffect) ? Type.VisualEffect : Type.GameEntity;
        }

        public ScreenGrabEntityType EntityType
        {
            get { return (mType == Type.VisualEffect) ? ScreenGrabEntityType.VisualEffect : ScreenGrabEntityType.GameObject; }
        }

        // The class name of the object seen (empty for an effect or a vanished object); subjects
        // match on it, e.g. "Fish" or "Sim".
        public string GetTypeName()
        {
            GameObject obj = GetObject();
            return (obj != null) ? obj.GetType().Name : string.Empty;
        }

        // The catalog instance name of the object seen (empty when it has none).
        public string GetInstanceName()
        {
            GameObject obj = GetObject();
            return (obj != null) ? (obj.ObjectInstanceName ?? string.Empty) : string.Empty;
        }

        // The object seen, or null for an effect or an object that is gone.
        public GameObject GetObject()
        {
            if (mType != Type.GameEntity)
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
