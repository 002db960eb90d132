/*
 * Drives the actor in the service car toward the world position held by the nested Definition,
 * letting CarNpcManager run the drive and getting the actor out only when that drive reports
 * success.
 */
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    public class DriveToWorldLotPositionInServiceCar : Interaction<Sim, Lot>
    {
        protected override bool Run()
        {
            CarService car = (InteractionDefinition as Definition).Car;
            Vector3 destPosition = (InteractionDefinition as Definition).DestPosition;
            
            // The 15f argument is fixed here; on a failed drive the actor is not unloaded and Run
            // returns false.
            if (CarNpcManager.Singleton.DriveToWorldLotPositionInServiceCar(car, this.Actor, destPosition, 15f))
            {
                car.GetOut(Actor);
                return true;
            }

            return false;
        }

        public class Definition : InteractionDefinition<Sim, Lot, DriveToWorldLotPositionInServiceCar>
        {
            public CarService Car;
            public Vector3 DestPosition;

            private Definition()
            { }

            public Definition(CarService carService, Vector3 destPosition)
            {
                Car = carService;
                DestPosition = destPosition;
            }
            
            /// <summary>
            /// No conditions are checked; the interaction is always available.
            /// </summary>
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }
    }
}
