/*
 * Listens for unique-object-taken events and forwards to Opportunity.DefaultDelegate only those
 * whose target's spawned key equals this listener's key.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Opportunities;

namespace Sims3.Gameplay.EventSystem
{
    public class UniqueObjectTakenLister : DelegateListener
    {
        UniqueObjectKey mKey;

        private UniqueObjectTakenLister()
        { }

        /// <summary>
        /// The event id and delegate are fixed here; callers supply only the script object and the
        /// key.
        /// </summary>
        public UniqueObjectTakenLister(ScriptObject s, UniqueObjectKey key)
            : base(EventTypeId.kUniqueObjectTaken, new ProcessEventDelegate(Opportunity.DefaultDelegate), s, null)
        {
            mKey = key;
        }

        public override ListenerAction ProcessEvent(Event e)
        {
            UniqueObject uo = e.TargetObject as UniqueObject;
            // Targets that are not unique objects keep the listener.
            if (uo != null)
            {
                if (uo.SpawnedObjectKey == mKey)
                {
                    return mProcessEvent(e);
                }
            }

            return ListenerAction.Keep;
        }
    }
}
