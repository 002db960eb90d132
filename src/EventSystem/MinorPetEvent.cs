/*
 * Event that records a minor pet type along with the actor and target. StockMinorPetEvent builds
 * on it, and the type is read through PetType.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.SimIFace.Enums;

    public class MinorPetEvent : Event
    {
        private MinorPetTypes mPetType;

        protected MinorPetEvent()
        {
        }

        public MinorPetEvent(EventTypeId id, IActor a, IGameObject target, MinorPetTypes petType)
            : base(id, a, target)
        {
            this.mPetType = petType;
        }

        public MinorPetTypes PetType
        {
            get
            {
                return this.mPetType;
            }
        }

    }
}
