/*
 * Generic delegate listener that calls its delegate only for events whose Guid equals the value
 * given at construction.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class GuidListener<T> : DelegateListener where T : struct , IConvertible, IComparable
    {
        protected T mGuid;

        protected GuidListener() { }
        public GuidListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, T guid)
            : base(id, d, s,null)
        {
            mGuid = guid;
        }
        public GuidListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s,GameObject target, T guid)
            : base(id, d, s,target)
		{
            mGuid = guid;
		}

        public override ListenerAction ProcessEvent(Event eventName)
        {
            // Uses T's Equals, so enum or numeric guids compare by value; any mismatch keeps the
            // listener registered without calling the delegate.
            if ((eventName as IHasGuid<T>).Guid.Equals(mGuid))
            {
                return mProcessEvent(eventName);
            }

            return ListenerAction.Keep;
        }
    }
}
