/*
 * Holds the event id, the owning script object and an optional target object for a listener.
 * DoesEventApply filters incoming events by target, and each subclass answers ProcessEvent with a
 * ListenerAction. Setting CompletionEvent marks the listener completed and runs any completion
 * delegate. StoreState and RestoreState carry only the completed flag. DelegateListener hands
 * ProcessEvent to a supplied delegate.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.EventSystem
{
    public abstract class EventListener
    {
        protected EventTypeId mEventId;
        protected ScriptObject mScriptObject;
        protected GameObject mTargetObject;
        protected bool mIsCompleted;
        private Event mCompletionEvent;
        private OnCompletion mCompletionDelegate;

        protected EventListener()
        {
        }

        protected EventListener(EventTypeId id, ScriptObject s, GameObject target)
        {
            mEventId = id;
            mScriptObject = s;
            mTargetObject = target;
        }

        public EventTypeId EventId
        {
            get { return mEventId; }
        }

        public ScriptObject ScriptObject
        {
            get { return mScriptObject; }
        }

        public GameObject TargetObject
        {
            get { return mTargetObject; }
        }

        public ulong Key
        {
            // Without a script object the key is 0, so every such listener shares key 0.
            get { return mScriptObject != null ? mScriptObject.ObjectId.Value : 0uL; }
        }

        public bool IsCompleted
        {
            get { return mIsCompleted; }
        }

        public Event CompletionEvent
        {
            get { return mCompletionEvent; }
            // Any assignment, even null, marks the listener completed and runs the delegate again;
            // the fields are set first, so the delegate already sees IsCompleted true.
            set
            {
                mCompletionEvent = value;
                mIsCompleted = true;
                if (mCompletionDelegate != null)
                {
                    mCompletionDelegate();
                }
            }
        }

        public OnCompletion CompletionDelegate
        {
            get { return mCompletionDelegate; }
            set { mCompletionDelegate = value; }
        }

        public void SetTargetObject(GameObject target)
        {
            mTargetObject = target;
        }

        public virtual bool DoesEventApply(Event e)
        {
            // With no target every event applies; otherwise only an event whose target equals this
            // listener's target does.
            return mTargetObject == null || e.TargetObject == mTargetObject;
        }

        public abstract ListenerAction ProcessEvent(Event e);

        /// <summary>
        /// Only the completed flag is written, and the base always reports success.
        /// </summary>
        public virtual bool StoreState(EventListenerExportInfo info)
        {
            info.IsCompleted = mIsCompleted;
            return true;
        }

        /// <summary>
        /// Restores only the completed flag; the completion event and delegate stay as they are.
        /// </summary>
        public virtual bool RestoreState(EventListenerExportInfo info)
        {
            mIsCompleted = info.IsCompleted;
            return true;
        }

        public override string ToString()
        {
            return mEventId.ToString();
        }
    }

    public class DelegateListener : EventListener
    {
        protected ProcessEventDelegate mProcessEvent;

        protected DelegateListener()
        {
        }

        public DelegateListener(EventTypeId id, ProcessEventDelegate d)
            : this(id, d, null, null)
        {
        }

        public DelegateListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s)
            : this(id, d, s, null)
        {
        }

        public DelegateListener(EventTypeId id, ProcessEventDelegate d, ScriptObject s, GameObject target)
            : base(id, s, target)
        {
            mProcessEvent = d;
        }

        public ProcessEventDelegate Delegate
        {
            get { return mProcessEvent; }
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            // With no delegate the event is ignored and the listener is kept.
            return mProcessEvent != null ? mProcessEvent(e) : ListenerAction.Keep;
        }

        public override string ToString()
        {
            // Appends the delegate's method name, or "no delegate", after the event id.
            return base.ToString() + " " + (mProcessEvent != null ? mProcessEvent.Method.Name : "no delegate");
        }
    }
}
