/*
 * Water scooter: a single-occupancy boat with jetski walk styles, its own state machine name and
 * tunable environment values. At route start it waits for the driver's Sit idle to finish before
 * the base handling runs. At route finish it moves the driver's state machine to SimIdle first.
 * For routing, the driver is added as a slave rider and ignored by the processed path.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class BoatWaterScooter : BoatSingleOccupancy
    {
        [Tunable]
        public static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();
        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }
        public override string GetObjectStateMachineName()
        {
            return "WaterScooter";
        }
        public override void OnRouteStarted()
        {
            // Reads Driver without a null check, so a driver must be set when a route starts.
            // OnRouteFinishedAsBoat has the same precondition.
            StateMachineClient stateMachine = Driver.Posture.CurrentStateMachine;
            WaitForSimToFinishIdle(stateMachine, "Sit");
            base.OnRouteStarted();
        }
        public override void OnRouteFinishedAsBoat()
        {
            StateMachineClient stateMachine = Driver.Posture.CurrentStateMachine;
            stateMachine.RequestState(true, "x", "SimIdle");
            base.OnRouteFinishedAsBoat();
        }
        public override void SetStateMachineParameters(Sim sim, StateMachineClient smc, Slot seatSlot)
        {
            // Only enters the EnterSim state for the "boat" actor; the sim and seat slot arguments
            // are not used.
            smc.EnterState("boat", "EnterSim");
        }

        protected override void DoSpecificBoatStateMachineBehaviorOnGetOutIntoWater(Sim actor, Slot seatSlot, StateMachineClient smc)
        {
            base.DoSpecificBoatStateMachineBehaviorOnGetOutIntoWater(actor, seatSlot, smc);
            // Runs the shared get-out-into-water behavior first, then restarts the boat's idle.
            StartBoatIdle(true);
        }

        public override BoatType GetBoatType()
        {
            return BoatType.WaterScooter;
        }
        /// <summary>
        /// Returns JetskiFast unless isSlow is set, in which case it returns Jetski. Rider and boat
        /// get the same style.
        /// </summary>
        public override Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
        {
            if (!isSlow)
            {
                return Sim.WalkStyle.JetskiFast;
            }
            return Sim.WalkStyle.Jetski;
        }
        public override Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
        {
            if (!isSlow)
            {
                return Sim.WalkStyle.JetskiFast;
            }
            return Sim.WalkStyle.Jetski;
        }
        /// <summary>
        /// Adds the driver to slaveRiders and sets bSlavesRoute to false. When processedPath is
        /// given, the path ignores the driver's object. Always returns true.
        /// </summary>
        public override bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath)
        {
            slaveRiders.Add(Driver);
            bSlavesRoute = false;
            if (processedPath != null)
            {
                processedPath.AddObjectToIgnoreForRoute(Driver.ObjectId);
            }
            return true;
        }
    }
}
