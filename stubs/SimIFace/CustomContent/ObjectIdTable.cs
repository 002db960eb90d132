// Stand-in for the engine's ObjectIdTable: the table of object ids in one export or clone batch; export data refers to objects by their index here, and import maps the indices back to (possibly remapped) ids.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace.CustomContent
{
    public class ObjectIdTable
    {
        private readonly List<ObjectGuid> mIds = new List<ObjectGuid>();
        private readonly List<Action> mPostImportCallbacks = new List<Action>();

        public ObjectIdTable()
        {
        }

        public int Count
        {
            get { return mIds.Count; }
        }

        public List<ObjectGuid> IdList
        {
            get { return mIds; }
        }

        public ObjectGuid this[int index]
        {
            get { return index >= 0 && index < mIds.Count ? mIds[index] : ObjectGuid.InvalidObjectGuid; }
        }

        public int AddId(ObjectGuid id)
        {
            int index = mIds.IndexOf(id);
            if (index < 0)
            {
                mIds.Add(id);
                index = mIds.Count - 1;
            }
            return index;
        }

        public int GetIndex(ObjectGuid id)
        {
            return mIds.IndexOf(id);
        }

        public void InvalidateId(ObjectGuid id)
        {
            int index = mIds.IndexOf(id);
            if (index >= 0)
            {
                mIds[index] = ObjectGuid.InvalidObjectGuid;
            }
        }

        public bool RemapId(ObjectGuid oldId, ObjectGuid newId)
        {
            int index = oldId.IsValid ? mIds.IndexOf(oldId) : -1;
            if (index < 0)
            {
                return false;
            }
            mIds[index] = newId;
            return true;
        }

        public void AddPostImportCallback(Action callback)
        {
            mPostImportCallbacks.Add(callback);
        }

        public void InvokePostImportCallbacks()
        {
            List<Action> callbacks = new List<Action>(mPostImportCallbacks);
            mPostImportCallbacks.Clear();
            foreach (Action callback in callbacks)
            {
                callback();
            }
        }
    }
}
