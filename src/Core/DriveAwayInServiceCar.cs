/*
 * An interaction that sends a Sim away from a lot in the service car its definition carries. Run
 * passes the car, Sim and lot to CarNpcManager and returns its result. If there is no usable car,
 * the Sim walks away instead and Run fails. The definition's test always passes.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    public class DriveAwayInServiceCar : Interaction<Sim, Lot>
    {
        protected override bool Run()
        {
            Definition definition = InteractionDefinition as Definition;
            CarService car = definition != null ? definition.Car : null;
            // The car is null when the definition is not this type or was built without a car.
            if (car == null || car.HasBeenDestroyed)
            {
                Actor.RouteAway(Definition.kMinDistanceToWalkAway, Definition.kMaxDistanceToWalkAway);
                return false;
            }
            return CarNpcManager.Singleton.DriveAwayInNpcCar(car, Actor, Target);
        }

        public class Definition : InteractionDefinition<Sim, Lot, DriveAwayInServiceCar>, IUsableDuringFire
        {
            public static float kMinDistanceToWalkAway = 20f;
            public static float kMaxDistanceToWalkAway = 40f;

            public CarService Car;

            /// <summary>
            /// This constructor leaves Car null, so Run takes the walk-away path.
            /// </summary>
            private Definition()
            {
            }

            public Definition(CarService car)
            {
                Car = car;
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
    }
}
