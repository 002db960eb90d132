/*
 * Runs registered Service objects one at a time on a threaded simulator loop, and routes the
 * static API to a single shared instance. PreWorldLoadStartup must run before Add, Remove,
 * ClearAllServicePools, FinishAllServices or PreWorldLoadShutdown, because those call sInstance
 * without a null check. After a world loads, PostWorldLoadStartup drops tutorial services and
 * services whose type is not valid for the current world, then cleans each remaining pool.
 * PostWorldLoadShutdown destroys every service and nulls the list; the AllServices getter rebuilds
 * it on next use.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.Enums;
using AutonomyRestrictionLevel = Sims3.Gameplay.Autonomy.AutonomyLevel;

namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// The scheduler object itself is not saved; the service list is kept through the
    /// PersistableStatic field below.
    /// </summary>
    [Persistable(false)]
    public class Services : Sims3.Gameplay.Abstracts.ScriptObject
    {
        private static Services sInstance = null;
        [PersistableStatic]
        private static List<Service> sAllServices = new List<Service>();
        private static bool sAllowAddNPC = true;
        [Tunable, TunableComment("Num ticks to sleep between ticking the Services")]
        private static int kSimulatorSleepCount = 30;
        /// <summary>
        /// Round-robin cursor into AllServices, advanced once per loop iteration while autonomy is
        /// on.
        /// </summary>
        private int mServiceIndex;

        /// <summary>
        /// Registering with the simulator lets it call Init, which asks for a threaded script, and
        /// then run Simulate.
        /// </summary>
        public Services()
        {
            Simulator.AddObject(this);
        }

        public override ScriptExecuteType Init(bool postLoad)
        {
            return ScriptExecuteType.Threaded;
        }

        public override void Simulate()
        {
            try
            {
                while (true)
                {
                    // A pending edit-in-game mode switch ends the loop for good: the thread sleeps
                    // for the longest time it can and then returns.
                    if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
                    {
                        Simulator.Sleep(uint.MaxValue);
                        return;
                    }

                    AutonomyRestrictionLevel autonomyRestriction = AutonomyRestrictions.GetLevel();
                    // While autonomy is off, no service runs and the cursor stays put, but the
                    // loop still sleeps so it does not spin.
                    if (autonomyRestriction != AutonomyRestrictionLevel.kOff)
                    {
                        // A full round over N services takes N+1 iterations, because the reset
                        // step simulates nothing. For example, 5 services with
                        // kSimulatorSleepCount 30 means 6 sleeps of 30 ticks, so each service runs
                        // once every 180 ticks.
                        if (mServiceIndex < AllServices.Count)
                        {
                            Service service = AllServices[mServiceIndex];
                            service.Simulate();
                            mServiceIndex++;
                        }
                        else
                        {
                            mServiceIndex = 0;
                        }
                    }

                    uint sleep_duration = (uint)kSimulatorSleepCount;
                    Simulator.Sleep(sleep_duration);
                }
            }
            catch (ResetException)
            {
            }
        }

        /// <summary>
        /// Create only builds the instance if none exists, so calling this twice keeps the first
        /// scheduler.
        /// </summary>
        public static void PreWorldLoadStartup()
        {
            Create();
        }

        public static void PreWorldLoadShutdown()
        {
            sInstance.Destroy();
            sInstance = null;
        }

        public static void PostWorldLoadStartup()
        {
            List<Service>.Enumerator enumerator = sAllServices.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Service service = enumerator.Current;
                // Tutorial NPC services and services not valid for the current world are both
                // destroyed.
                bool placeholderNotInWorld = service is ITutorialNPCService;
                placeholderNotInWorld |= !ServiceNPCSpecifications.ValidForCurrentWorld(service.ServiceType);
                if (placeholderNotInWorld)
                {
                    Service.Destroy(service);
                    // Walking starts over from the first element after each destroy. This keeps
                    // the walk valid if Service.Destroy changed the list, and services already
                    // kept simply pass the test again.
                    enumerator = sAllServices.GetEnumerator();
                }
            }
            foreach (Service value in sAllServices)
            {
                value.RemoveInvalidSimDescriptionsFromPoolOnWorldLoad();
            }
        }

        public static void PostWorldLoadShutdown()
        {
            List<Service>.Enumerator enumerator = sAllServices.GetEnumerator();
            // Repeats until a fresh enumerator finds no element, destroying the current first
            // entry each time.
            while (enumerator.MoveNext())
            {
                Service.Destroy(enumerator.Current);
                enumerator = sAllServices.GetEnumerator();
            }
            // Code that reads sAllServices directly, not through AllServices, sees null after this
            // until the getter rebuilds the list.
            sAllServices = null;
        }

        public static void Add(Service s)
        {
            sInstance.AddService(s);
        }

        public static void Remove(Service s)
        {
            sInstance.RemoveService(s);
        }

        public static void ClearAllServicePools()
        {
            sInstance.ClearPoolsForAllServices();
        }

        public static void RemoveAll()
        {
            if (Services.sInstance != null)
            {
                sInstance.RemoveAllServices();
            }
        }

        public static bool FinishAllServices(Sim s)
        {
            return sInstance.MakeSimFinishAllServices(s);
        }

        public static void RemoveSimFromAllServices(Sim sim)
        {
            if (sInstance != null)
            {
                sInstance.RemoveSim(sim);
            }
        }

        public static bool SetServiceSimToLeave(Sim actor)
        {
            return ServiceSituation.SetToLeavingState(actor);
        }

        public static void ClearServicesForLot(Lot lot)
        {
            foreach (Service service in AllServices)
            {
                service.ClearServiceForLot(lot);
            }
        }

        public static List<Service> AllServices
        {
            get
            {
                if (sAllServices == null)
                {
                    sAllServices = new List<Service>();
                }
                return sAllServices;
            }
        }

        public static bool AllowAddNPC
        {
            get
            {
                return sAllowAddNPC;
            }
            set
            {
                sAllowAddNPC = value;
            }
        }

        private static void Create()
        {
            if (sInstance == null)
            {
                sInstance = new Services();
            }
        }

        private void AddService(Service s)
        {
            // Null services and types not valid for the current world are dropped silently.
            // Duplicates are not checked, so a service added twice is simulated twice per round.
            if (s != null && ServiceNPCSpecifications.ValidForCurrentWorld(s.ServiceType))
            {
                AllServices.Add(s);
            }
        }

        private void RemoveService(Service s)
        {
            AllServices.Remove(s);
        }

        private void ClearPoolsForAllServices()
        {
            foreach (Service service in AllServices)
            {
                service.ClearServicePool();
            }
        }

        private void RemoveAllServices()
        {
            // Always takes the first entry and removes it, so the loop ends when the list is
            // empty. Only pool members with a live Sim are sent EndService.
            while (AllServices.Count > 0)
            {
                Service service = AllServices[0];
                foreach (SimDescription desc in service.Pool)
                {
                    if (desc.CreatedSim != null)
                    {
                        service.EndService(desc);
                    }
                }
                AllServices.Remove(service);
            }
        }

        private void RemoveSim(Sim sim)
        {
            foreach (Service service in AllServices)
            {
                service.RemoveAssignment(sim);
            }
        }

        /// <summary>
        /// Stops at the first service whose EndService succeeds, so at most one service is ended
        /// for the Sim.
        /// </summary>
        private bool MakeSimFinishAllServices(Sim sim)
        {
            foreach (Service service in AllServices)
            {
                bool success = service.EndService(sim.SimDescription);
                if (success)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null description returns false.
        /// </summary>
        public static bool IsSimDescriptionInAnyServicePool(SimDescription desc)
        {
            if (desc != null)
            {
                foreach (Service service in sAllServices)
                {
                    if (service.IsSimDescriptionInPool(desc))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
