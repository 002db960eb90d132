/*
 * An event of type kOrderedService that records which sim placed the order, which sim provides it
 * and the service involved. The two sims are handed to the base Event constructor, and the service
 * is kept in a private field with a read-only property. Listeners can read the service from the
 * event instead of looking it up.
 */
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI.Controller;
using Sims3.Gameplay.Scenarios;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.Services
{
    public class ServiceRequestEvent : Event
    {
        /// <summary>
        /// Leaves mService null, so Service returns null for instances built this way.
        /// </summary>
        protected ServiceRequestEvent() { }

        public ServiceRequestEvent(Sim orderingSim, Sim serviceSim, Service service)
         : base(EventTypeId.kOrderedService, orderingSim, serviceSim)
        {
            // Set only here; nothing in this type changes it afterwards.
            mService = service;
        }

        private Service mService;

        public Service Service { get { return mService; } }
    }
}
