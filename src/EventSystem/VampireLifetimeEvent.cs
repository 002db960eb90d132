/*
 * Event that describes a vampire either turning another Sim or drinking. A single flag decides
 * which, exposed as two complementary properties, and the other Sim is kept only as a description
 * id.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.EventSystem
{
    public class VampireLifetimeEvent : Event
    {

        private bool mTurnEvent;
        private SimDescription mVampire;
        private ulong mTargetId;

        /// <summary>
        /// The exact negation of IsTurnEvent, so every instance is exactly one of a turn or a
        /// drink.
        /// </summary>
        public bool IsDrinkEvent
        {
            get
            {
                return !mTurnEvent;
            }
        }

        public bool IsTurnEvent
        {
            get
            {
                return mTurnEvent;
            }
        }

        public SimDescription Vampire
        {
            get
            {
                return mVampire;
            }
        }

        public ulong TargetDescriptionId
        {
            get
            {
                return mTargetId;
            }
        }

        private VampireLifetimeEvent()
        {
        }

        /// <summary>
        /// The vampire's CreatedSim becomes the base event's actor, so the description itself must
        /// not be null.
        /// </summary>
        public VampireLifetimeEvent(EventTypeId typeid, SimDescription vampire, bool isTurnEvent, ulong targetId)
            : base(typeid, vampire.CreatedSim)
        {
            mTurnEvent = isTurnEvent;
            mVampire = vampire;
            mTargetId = targetId;
        }
    }
}
