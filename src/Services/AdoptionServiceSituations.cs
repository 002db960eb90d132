/*
 * Defines the adoption social-worker services. SocialWorker holds what both kinds share: one
 * static tuning object, a lot needs assignment only while service is requested and nobody is
 * assigned yet, a random set of traits, and fixed NPC properties. SocialWorkerAdoption and
 * SocialWorkerPetAdoption each keep one static instance, set by their constructor. Their Create
 * methods build that instance, run PostLoadFixup on an existing one, or destroy it when the world
 * does not support the service type. When a visit is due, InternalCreateSituation picks a service
 * car and builds the matching situation.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Telemetry;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Gameplay.ActorSystems;
namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// Both subclasses inherit this base, so they read the same static kServiceTuning through
    /// Tuning.
    /// </summary>
    public abstract class SocialWorker : Service
    {
        #region Tunable
        [Tunable]
        static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();
        #endregion

        #region Properties
        protected override Service.ServiceTuning Tuning
        {
            get
            {
                return kServiceTuning;
            }
        }

        public static float DelayBeforeArriving
        {
            get
            {
                return kDelayBeforeArriving;
            }
        }
        #endregion

        /// <summary>
        /// A lot needs a new assignment only when service is requested for it and no sim is
        /// assigned yet, so a second request on the same lot does not send a second worker.
        /// </summary>
        protected override bool NeedsAssignment(Lot lot)
        {
            return this.IsServiceRequested(lot) && !this.IsAnySimAssignedToLot(lot);
        }

        protected override void SetTraits(SimDescription simDescription)
        {
            /* Social workers get a random number of these 
             * traits so they appear somewhat different
             */
            List<TraitNames> traitList = new List<TraitNames>(new TraitNames[] { TraitNames.FamilyOriented, TraitNames.Frugal, TraitNames.Grumpy, TraitNames.Neat, TraitNames.Perfectionist });
            // The count is drawn first. Each pick is then removed from traitList, so one sim never
            // gets the same trait twice, and the loop never runs past the five entries.
            int num2 = RandomUtil.GetInt(1, traitList.Count);
            for (int i = 0; i < num2; i++)
            {
                TraitNames item = RandomUtil.GetRandomObjectFromList<TraitNames>(traitList);
                simDescription.TraitManager.AddElement(item);
                traitList.Remove(item);
            }
        }

        /// <summary>
        /// Returning null gives these workers no service topic.
        /// </summary>
        public override string GetServiceTopic(Sim serviceSim)
        {
           return null;
        }
        /// <summary>
        /// Motives never decay and the worker cannot be killed on the job. The worker stays
        /// marryable and contactable and shows socials, so the player can treat them like an
        /// ordinary sim.
        /// </summary>
        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = false;

            simDescription.Marryable = true;
            simDescription.Contactable = true;

            simDescription.ShowSocialsOnSim = true;
        
        }

           #region Constants
        /// <summary>
        /// Length of time (in hours) that SocialWorker waits before routing
        /// to lot.
        /// Default 0.5f
        /// </summary>
        [Tunable]
        [TunableComment("Length of time (in hours) that SocialWorker waits before routing to lot. Default 0.5f")]
        static float kDelayBeforeArriving = .5f;
        #endregion
 
    }

    #region SocialWorkerAdoption
    class SocialWorkerAdoption : SocialWorker
    {
        /// <summary>
        /// Holds the single live instance. It is set in the constructor, not in Create, so any
        /// construction replaces it.
        /// </summary>
        static SocialWorkerAdoption sSocialWorker;
        public static SocialWorkerAdoption Instance
        {
            get
            {
                return sSocialWorker;
            }
        }

        public SocialWorkerAdoption()
        {
            sSocialWorker = this;
        }

        /// <summary>
        /// Call this on each world load. If the world is valid, it builds the instance once, or
        /// runs PostLoadFixup on the one already there. Otherwise it tears down whatever instance
        /// exists.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.SocialWorkerAdoption))
            {
                if (sSocialWorker == null)
                {
                    new SocialWorkerAdoption();
                }
                else
                {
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

        /// <summary>
        /// The field is cleared after Service.Destroy, so a later Create builds a fresh instance
        /// instead of fixing up a destroyed one.
        /// </summary>
        static void DestroySocialWorker()
        {
            Service.Destroy(sSocialWorker);
            sSocialWorker = null;
        }

        #region Properties
        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.SocialWorkerAdoption;
            }
        }
        #endregion

        /// <summary>
        /// Each visit gets a new service car for this service type, handed to the situation
        /// together with the cost and the requesting sim.
        /// </summary>
        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            CarService service = CarNpcManager.Singleton.CreateServiceCar(this.ServiceType);
            return new SocialWorkerAdoptionSituation(this, assignedLot, createdSim, cost, service, requestingSim);
        }
    }
    #endregion

    #region SocialWorkerPetAdoption
    class SocialWorkerPetAdoption : SocialWorker
    {
        #region Private Members
        static SocialWorkerPetAdoption sSocialWorker;
        #endregion

        #region Accessors
        public static SocialWorkerPetAdoption Instance
        {
            get
            {
                return sSocialWorker;
            }
        }

        /// <summary>
        /// Must be set before a situation is created. InternalCreateSituation reads it, and whether
        /// it is a horse decides which car is used.
        /// </summary>
        public SimDescription PetToAdopt
        {
            get
            {
                return mPetToAdopt;
            }
            set
            {
                mPetToAdopt = value;
            }
        }
        #endregion
        /// <summary>
        /// The instance is stored only when ProductVersion.EP5 is installed. Without it the field
        /// stays null, and each Create call constructs again instead of running PostLoadFixup.
        /// </summary>
        public SocialWorkerPetAdoption()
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

        /// <summary>
        /// Follows the same create, fix-up or destroy path as SocialWorkerAdoption.Create.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.SocialWorkerPetAdoption))
            {
                if (sSocialWorker == null)
                {
                    new SocialWorkerPetAdoption();
                }
                else
                {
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

        static void DestroySocialWorker()
        {
            Service.Destroy(sSocialWorker);
            sSocialWorker = null;
        }

        #region Properties
        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.SocialWorkerPetAdoption;
            }
        }
        #endregion

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            // With no pet chosen, no situation is created and null is returned.
            if (mPetToAdopt == null)
            {
                return null;
            }

            CarService carInstance;
            // A horse gets the object created out of world from "carBusHorse". The as cast leaves
            // carInstance null if that object is not a CarService. Every other pet uses the
            // standard service car for this service type.
            if (mPetToAdopt.IsHorse == true)
            {
                carInstance = GlobalFunctions.CreateObjectOutOfWorld("carBusHorse", ProductVersion.EP5) as CarService;
            }
            else
            {
                carInstance = CarNpcManager.Singleton.CreateServiceCar(this.ServiceType);
            }

            // The chosen pet goes into the situation itself, so later changes to PetToAdopt do not
            // touch a visit already under way.
            return new SocialWorkerPetAdoptionSituation(this, assignedLot, createdSim, cost, carInstance, requestingSim, mPetToAdopt);

        }

        #region Member variables
        SimDescription mPetToAdopt;
        #endregion
    }
    #endregion

}
