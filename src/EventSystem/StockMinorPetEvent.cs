/*
 * Minor pet event with the fixed id kStockMinorPet that also records the terrarium involved. The
 * pet type, actor and target pass through MinorPetEvent.
 */
namespace Sims3.Gameplay.EventSystem
{
    using Sims3.Gameplay.Interfaces;
    using Sims3.SimIFace.Enums;

    public class StockMinorPetEvent : MinorPetEvent
    {
        private IMinorPetTerrarium mTerrarium;

        protected StockMinorPetEvent()
        {
        }

        public StockMinorPetEvent(IActor a, IGameObject target, IMinorPetTerrarium terrarium, MinorPetTypes petType)
            : base(EventTypeId.kStockMinorPet, a, target, petType)
        {
            this.mTerrarium = terrarium;
        }

        public IMinorPetTerrarium Terrarium
        {
            get
            {
                return this.mTerrarium;
            }
        }

    }
}
