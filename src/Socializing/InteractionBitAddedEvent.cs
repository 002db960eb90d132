/*
 * Carries an interaction-bits value with the acting and other Sim on an event, set once at
 * construction and read back through Bits.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Socializing
{
    public class InteractionBitAddedEvent : Event
    {
        LongTermRelationship.InteractionBits mBits;
        /// <summary>
        /// Leaves mBits at its enum default of zero.
        /// </summary>
        protected InteractionBitAddedEvent()
        { }
        public InteractionBitAddedEvent(EventTypeId id, Sim Actor, Sim otherSim, LongTermRelationship.InteractionBits bits) : base(id, Actor, otherSim)
        {
            mBits = bits;
        }
        public LongTermRelationship.InteractionBits Bits { get { return mBits; } }
    }
}
