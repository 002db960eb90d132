using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.ActorSystems
{
    // The event listeners a trait keeps for its sim. Trait data names a public static method of
    // this class that makes them for an owner; Remove drops them all.
    public class TraitListener
    {
        protected Sim mOwner;
        private List<EventListener> mListeners = new List<EventListener>();

        public TraitListener(Sim owner)
        {
            mOwner = owner;
        }

        protected void AddListener(EventTypeId id, ProcessEventDelegate callback)
        {
            mListeners.Add(EventTracker.AddListener(id, callback, mOwner));
        }

        public void Remove()
        {
            foreach (EventListener listener in mListeners)
            {
                EventTracker.RemoveListener(listener);
            }
            mListeners.Clear();
        }
    }
}
