// Stand-in for the engine's design swap: the set of complates to put on an object, and the table of what each object wears.
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
    public class DesignModeSwap
    {
        public delegate void DesignModeSwapCompleteCallback(ObjectGuid objectId);

        private class ObjectDesign
        {
            public SortedList<string, Complate> Patterns = new SortedList<string, Complate>();
            public SortedList<string, bool> Overrides = new SortedList<string, bool>();
            public string Preset;
        }

        private static readonly Dictionary<ObjectGuid, ObjectDesign> sDesigns = new Dictionary<ObjectGuid, ObjectDesign>();

        public static event DesignModeSwapCompleteCallback DesignModeSwapComplete;

        private ObjectGuid mTarget = ObjectGuid.InvalidObjectGuid;
        private readonly ObjectDesign mDesign = new ObjectDesign();
        private bool mClearOld;

        public ObjectGuid Target
        {
            get { return mTarget; }
        }

        public bool SetSourceObject(ObjectGuid objectId)
        {
            if (objectId == ObjectGuid.InvalidObjectGuid)
            {
                return false;
            }
            mTarget = objectId;
            return true;
        }

        internal void SetTargetObject(ObjectGuid objectId)
        {
            mTarget = objectId;
        }

        public void ClearOldCompositors()
        {
            mClearOld = true;
        }

        internal void SetPatterns(SortedList<string, Complate> patterns, SortedList<string, bool> overrides, string preset)
        {
            foreach (KeyValuePair<string, Complate> pair in patterns)
            {
                mDesign.Patterns[pair.Key] = (Complate)pair.Value.Clone();
            }
            if (overrides != null)
            {
                foreach (KeyValuePair<string, bool> pair in overrides)
                {
                    mDesign.Overrides[pair.Key] = pair.Value;
                }
            }
            mDesign.Preset = preset;
        }

        public void ApplyToObject()
        {
            if (mTarget == ObjectGuid.InvalidObjectGuid)
            {
                return;
            }
            ObjectDesign design;
            if (mClearOld || !sDesigns.TryGetValue(mTarget, out design))
            {
                design = new ObjectDesign();
                sDesigns[mTarget] = design;
            }
            foreach (KeyValuePair<string, Complate> pair in mDesign.Patterns)
            {
                design.Patterns[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, bool> pair in mDesign.Overrides)
            {
                design.Overrides[pair.Key] = pair.Value;
            }
            if (mDesign.Preset != null)
            {
                design.Preset = mDesign.Preset;
            }
            if (DesignModeSwapComplete != null)
            {
                DesignModeSwapComplete(mTarget);
            }
        }

        internal static SortedList<string, Complate> GetPatterns(ObjectGuid objectId, SortedList<string, bool> overrides)
        {
            SortedList<string, Complate> result = new SortedList<string, Complate>();
            ObjectDesign design;
            if (sDesigns.TryGetValue(objectId, out design))
            {
                foreach (KeyValuePair<string, Complate> pair in design.Patterns)
                {
                    result.Add(pair.Key, (Complate)pair.Value.Clone());
                }
                if (overrides != null)
                {
                    foreach (KeyValuePair<string, bool> pair in design.Overrides)
                    {
                        overrides[pair.Key] = pair.Value;
                    }
                }
            }
            return result;
        }
    }
}
