/*
 * Manages the one shared service that sends a social worker to take away a pet. The constructor
 * registers the new instance as the shared one only when EP5 is installed. Create either builds
 * that instance, fixes up one that already exists, or destroys it when the current world does not
 * support the service. PetToPutUp must be set before a situation is created, because situation
 * creation reads it.
 */
namespace Sims3.Gameplay.Services
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Objects.Vehicles;
    using Sims3.SimIFace;

    public class SocialWorkerPetPutUp : SocialWorker
    {
        /// <summary>
        /// The shared instance returned by Instance; it stays null when EP5 is missing, because the
        /// constructor then clears it instead of storing itself.
        /// </summary>
        private static SocialWorkerPetPutUp sSocialWorker = null;
        /// <summary>
        /// The pet handed to the next situation; InternalCreateSituation returns null while this is
        /// unset.
        /// </summary>
        private SimDescription mPetToPutUp = null;

        public SocialWorkerPetPutUp()
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP5))
            {
                sSocialWorker = null;
            }
            else
            {
                sSocialWorker = this;
            }
        }

        public static void Create()
        {
            // In a world that does not support this service, any existing instance is torn down
            // instead of created.
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.SocialWorkerPetPutUp))
            {
                if (sSocialWorker == null)
                {
                    new SocialWorkerPetPutUp();
                }
                else
                {
                    // An instance that already exists, for example one kept across a load, is
                    // fixed up and reused rather than replaced.
                    sSocialWorker.PostLoadFixup();
                }
            }
            else
            {
                DestroySocialWorker();
            }
        }

        public static void Destroy()
        {
            DestroySocialWorker();
        }

        private static void DestroySocialWorker()
        {
            Service.Destroy(sSocialWorker);
            sSocialWorker = null;
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            if (mPetToPutUp == null)
            {
                return null;
            }
            CarService serviceCar = null;
            // Horses get the EP5 horse-trailer object, and other pets get this service type's
            // regular service car; the as cast leaves the car null if the created object is not a
            // CarService.
            if (mPetToPutUp.IsHorse)
            {
                Sims3.SimIFace.Simulator.ObjectInitParameters initProps = null;
                serviceCar = GlobalFunctions.CreateObjectOutOfWorld("carBusHorse", ProductVersion.EP5, null, initProps) as CarService;
            }
            else
            {
                serviceCar = CarNpcManager.Singleton.CreateServiceCar(ServiceType);
            }
            return new SocialWorkerPetPutUpSituation(this, assignedLot, createdSim, cost, serviceCar, requestingSim, mPetToPutUp);
        }

        public static SocialWorkerPetPutUp Instance
        {
            get
            {
                return sSocialWorker;
            }
        }

        public SimDescription PetToPutUp
        {
            get
            {
                return mPetToPutUp;
            }
            set
            {
                mPetToPutUp = value;
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.SocialWorkerPetPutUp;
            }
        }
    }
}
