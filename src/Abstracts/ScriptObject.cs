/*
 * Base class for script-driven objects that reach the engine through a proxy stored in mParent.
 * The object's id, resource key, execute type and destroyed state are all read through that proxy
 * or the simulator. With no proxy set, ObjectId is the invalid guid and GetResourceKey returns the
 * invalid key. Subclasses supply behaviour by overriding Init, Simulate, Stop, OnReset and
 * Destroy, and the base Init returns NeverRun.
 */
namespace Sims3.Gameplay.Abstracts
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.SimIFace;
    using System;
    using System.Diagnostics;

    [Persistable]
    public abstract class ScriptObject : IScriptObject, IScriptLogic, IHasScriptProxy
    {
        /// <summary>
        /// Engine proxy for this object, assigned through Proxy and read by ObjectId,
        /// GetResourceKey and ExecuteType.
        /// </summary>
        protected IScriptProxy mParent;

        protected ScriptObject()
        {
        }

        public virtual ScriptExecuteType Init(bool postLoad)
        {
            return ScriptExecuteType.NeverRun;
        }

        public string GetClassName()
        {
            // object.ToString gives the runtime type's full name, so "A.B.Lamp" yields "Lamp"; a
            // nested name such as "A.Outer+Inner" has no dot after the plus and stays
            // "Outer+Inner".
            string str = base.ToString();
            char[] separator = new char[] { '.' };
            string[] strArray = str.Split(separator);
            return strArray[strArray.Length - 1];
        }

        protected virtual string DefineToString()
        {
            return null;
        }

        public virtual void Destroy()
        {
            // Both calls use the same ObjectId, which is read through the proxy; the object leaves
            // the world's object manager before the simulator destroys it.
            World.RemoveObjectFromObjectManager(this.ObjectId);
            Simulator.DestroyObject(this.ObjectId);
        }

        public virtual void Dispose()
        {
        }

        public ResourceKey GetResourceKey()
        {
            if (this.Proxy != null)
            {
                return this.Proxy.GetResourceKey();
            }
            return ResourceKey.kInvalidResourceKey;
        }

        public virtual void OnReset()
        {
        }

        [Conditional("EA_DEBUG"), Conditional("EA_DEBUGRELEASE")]
        public void RedefineToString()
        {
        }

        public virtual void Simulate()
        {
        }

        public virtual void Stop()
        {
        }

        public ScriptExecuteType ExecuteType
        {
            get
            {
                // Throws if mParent is null or does not implement ITask.
                return (((ITask)this.mParent).ExecuteType);
            }
        }

        public virtual bool HasBeenDestroyed
        {
            get
            {
                // Destroyed means the simulator no longer returns a proxy for this object's id.
                return (Simulator.GetProxy(this.ObjectId) == null);
            }
        }

        public ObjectGuid ObjectId
        {
            get
            {
                IScriptProxy proxy = this.Proxy;
                if (proxy != null)
                {
                    return proxy.ObjectId;
                }
                return ObjectGuid.InvalidObjectGuid;
            }
        }

        public IScriptProxy Proxy
        {
            get
            {
                return this.mParent;
            }
            set
            {
                this.mParent = value;
            }
        }
    }
}
