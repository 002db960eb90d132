/*
 * Keeps one child-protection social worker service alive while the current world allows it. Create
 * either builds the instance, whose constructor stores itself in the static field, or runs the
 * load fixup on the instance already held. When the world is not valid, Create tears the instance
 * down instead. Each request then gets a new service car and a situation that decides whom to
 * take.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
    // Sends a social worker to take away the children of a household that has no one left to
    // care for them; one shared instance is kept in sSocialWorker.
    public class SocialWorkerChildAbuse : SocialWorker
    {
        private static SocialWorkerChildAbuse sSocialWorker;
        public bool NeedsSpecialRouting;

        public SocialWorkerChildAbuse()
        {
            // The constructor is the only place the shared instance is set, so Create builds a new
            // object just for this side effect.
            sSocialWorker = this;
        }

        public static SocialWorkerChildAbuse Instance
        {
            get { return sSocialWorker; }
        }

        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.SocialWorkerChildProtection))
            {
                if (sSocialWorker == null)
                {
                    new SocialWorkerChildAbuse();
                }
                else
                {
                    sSocialWorker.PostLoadFixup();
                }
            }
            else
            {
                Destroy();
            }
        }

        public static void Destroy()
        {
            Service.Destroy(sSocialWorker);
            sSocialWorker = null;
        }

        public override ServiceType ServiceType
        {
            get { return ServiceType.SocialWorkerChildProtection; }
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            CarService serviceCar = CarNpcManager.Singleton.CreateServiceCar(ServiceType);
            return new SocialWorkerChildAbuseSituation(this, assignedLot, createdSim, cost, serviceCar, requestingSim);
        }
    }
}
