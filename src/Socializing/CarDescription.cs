/*
 * Describes a vehicle as a GameObjectDescription, keeping the base behavior apart from mapping a
 * persisted mVehicle field into mGameObject.
 */
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.Socializing
{
    public class CarDescription : GameObjectDescription
    {
        private CarDescription()
        { }

        public CarDescription(Vehicle vehicle)
            : base(vehicle)
        { }

        /// <summary>
        /// When loaded data has a field named mVehicle, its value lands here; a null value is
        /// ignored, so mGameObject keeps what it already holds.
        /// </summary>
        [LoadField("mVehicle")]
        public void LoadOldVehicle(Vehicle value)
        {
            if (value != null)
            {
                mGameObject = value;
            }
        }
    }
}
