using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.FoodObjects
{
    /// <summary>
    /// The box of pizza that the delivery courier brings (the object "FoodPizza" the delivery situation makes): carried
    /// to the door, handed over, and served by the one who took it by putting it down.
    /// </summary>
    public class PizzaBox : GameObject, IPizzaBox
    {
        public float CarryRouteToObjectRadius
        {
            get
            {
                return 0.45f;
            }
        }

        public string CarryModelName
        {
            get
            {
                return "pizzabox";
            }
        }

        public InteractionDefinition GetServeInteractionDefinition()
        {
            return PutDown.Singleton;
        }
    }
}
