// Stand-in for the engine's Task: the base of script tasks that the simulator runs on their own coroutine.
using System;

namespace Sims3.SimIFace
{
    public abstract class Task : ITask, IDisposable
    {
        private ObjectGuid mObjectId = ObjectGuid.InvalidObjectGuid;

        public ObjectGuid ObjectId
        {
            get { return mObjectId; }
            set { mObjectId = value; }
        }

        public virtual string ClassName
        {
            get { return GetType().FullName; }
        }

        public virtual ScriptExecuteType ExecuteType
        {
            get { return ScriptExecuteType.Threaded; }
        }

        public abstract void Simulate();

        public virtual void Stop()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
