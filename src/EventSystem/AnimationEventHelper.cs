/*
 * Turns an animation state-machine callback into an event-tracker message. Create binds an event
 * id and an actor into a helper, and the returned handler sends that event for that actor whenever
 * the animation event fires.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.EventSystem
{
    [Persistable]
    public class AnimationEventHelper
    {
        private EventTypeId mId;

        private Sim mActor;

        private AnimationEventHelper()
        { }

        private AnimationEventHelper(EventTypeId id, Sim actor)
        {
            mId = id;
            mActor = actor;
        }

        /// <summary>
        /// The state machine and event arguments are ignored; only the stored id and actor are
        /// sent.
        /// </summary>
        private void OnEvent(StateMachineClient smc, IEvent evt)
        {
            EventTracker.SendEvent(mId, mActor);
        }

        public static SacsEventHandler Create(EventTypeId id, Sim actor)
        {
            AnimationEventHelper helper = new AnimationEventHelper(id, actor);
            return new SacsEventHandler(helper.OnEvent);
        }
    }
}
