// Stand-in for the engine's script proxies and its table of simulated objects by ObjectGuid: the simulator registers every script object and task here, and ObjectGuid lookups read it.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public sealed class ScriptProxy : IScriptProxy, ITask
    {
        private static readonly Dictionary<ulong, ITask> sTable = new Dictionary<ulong, ITask>();
        private static readonly HashSet<ulong> sWorldIds = new HashSet<ulong>();
        private static ulong sNextId = 1uL;

        private ObjectGuid mObjectId;
        private IScriptLogic mTarget;
        private ResourceKey mKey;
        private ScriptExecuteType mExecuteType;
        private bool mInitialized;

        private ScriptProxy(IScriptLogic target, ResourceKey key)
        {
            mTarget = target;
            mKey = key;
        }

        public ObjectGuid ObjectId
        {
            get { return mObjectId; }
            set { mObjectId = value; }
        }

        public IScriptLogic Target
        {
            get { return mTarget; }
        }

        public bool Initialized
        {
            get { return mInitialized; }
        }

        public string ClassName
        {
            get { return mTarget != null ? mTarget.GetType().FullName : "null"; }
        }

        public ScriptExecuteType ExecuteType
        {
            get { return mExecuteType; }
        }

        public ResourceKey GetResourceKey()
        {
            return mKey;
        }

        public void OnReset()
        {
            if (mTarget != null)
            {
                mTarget.OnReset();
            }
        }

        public void Simulate()
        {
            if (mTarget != null)
            {
                mTarget.Simulate();
            }
        }

        public void Stop()
        {
            if (mTarget != null)
            {
                mTarget.Stop();
            }
        }

        // Binds a script object to a new proxy under a fresh (or the given) id and runs its Init.
        public static ScriptProxy Attach(IScriptLogic target, ResourceKey key, ObjectGuid id, bool postLoad)
        {
            ScriptProxy proxy = new ScriptProxy(target, key);
            proxy.mObjectId = Register(proxy, id);
            target.Proxy = proxy;
            proxy.mExecuteType = target.Init(postLoad);
            proxy.mInitialized = true;
            return proxy;
        }

        // Enters a task in the table; a valid id that is still free is kept, else a fresh one is handed out.
        public static ObjectGuid Register(ITask task, ObjectGuid id)
        {
            if (!id.IsValid || sTable.ContainsKey(id.Value))
            {
                while (sTable.ContainsKey(sNextId))
                {
                    sNextId++;
                }
                id = new ObjectGuid(sNextId++);
            }
            else if (id.Value >= sNextId)
            {
                sNextId = id.Value + 1;
            }
            sTable[id.Value] = task;
            task.ObjectId = id;
            if (GameUtils.WorldLoaded)
            {
                sWorldIds.Add(id.Value);
            }
            return id;
        }

        // The script objects of the loaded world, as a save keeps them.
        public static List<ScriptProxy> WorldObjects
        {
            get
            {
                List<ScriptProxy> list = new List<ScriptProxy>();
                foreach (ulong id in sWorldIds)
                {
                    ScriptProxy proxy = Find(new ObjectGuid(id));
                    if (proxy != null && proxy.mTarget != null)
                    {
                        list.Add(proxy);
                    }
                }
                return list;
            }
        }

        // Leaving a world: its objects and tasks are dropped from the table as they are, for a save may still hold them.
        internal static List<ulong> DropWorld()
        {
            List<ulong> ids = new List<ulong>(sWorldIds);
            foreach (ulong id in ids)
            {
                ITask task;
                if (sTable.TryGetValue(id, out task))
                {
                    sTable.Remove(id);
                    Objects.Remove(new ObjectGuid(id));
                }
            }
            sWorldIds.Clear();
            return ids;
        }

        public static ITask FindTask(ObjectGuid id)
        {
            ITask task;
            return sTable.TryGetValue(id.Value, out task) ? task : null;
        }

        public static ScriptProxy Find(ObjectGuid id)
        {
            ScriptProxy proxy = FindTask(id) as ScriptProxy;
            return proxy != null && proxy.mInitialized ? proxy : null;
        }

        public static ScriptProxy FindPreInit(ObjectGuid id)
        {
            return FindTask(id) as ScriptProxy;
        }

        // Takes the entry out of the table; a script object loses its proxy and is disposed.
        public static bool Remove(ObjectGuid id)
        {
            ITask task = FindTask(id);
            if (task == null)
            {
                return false;
            }
            sTable.Remove(id.Value);
            sWorldIds.Remove(id.Value);
            Objects.Remove(id);
            ScriptProxy proxy = task as ScriptProxy;
            if (proxy != null && proxy.mTarget != null)
            {
                IScriptLogic target = proxy.mTarget;
                target.Dispose();
                // The running task's own object keeps its proxy until that task yields: its script goes on to there.
                if (id != Simulator.CurrentTask)
                {
                    target.Proxy = null;
                }
            }
            else
            {
                IDisposable disposable = task as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            return true;
        }

        public static List<ITask> AllTasks
        {
            get { return new List<ITask>(sTable.Values); }
        }

        public static int Count
        {
            get { return sTable.Count; }
        }
    }
}
