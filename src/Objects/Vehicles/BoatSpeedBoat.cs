/*
 * A three-passenger speedboat that can also tow a waterskier. The sim in WaterSkier is switched
 * between skiing and idle animations as routes start and finish. IsSlaveRoute makes that sim ride
 * along on the boat's route instead of routing alone. Walk styles differ for the boat and for the
 * skier, and the skier's fast style is held in CurrentWaterSkiWalkStyle, a public field other code
 * can change.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace.RouteDestinations;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.CelebritySystem;
using Sims3.UI.CAS;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Controllers;
using Sims3.UI.Hud;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.ObjectComponents;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class BoatSpeedBoat : BoatMultipleOccupancy
    {
        /// <summary>
        /// Style the skier uses on fast routes; slow routes always use SpeedboatWaterski.
        /// </summary>
        public Sim.WalkStyle CurrentWaterSkiWalkStyle = Sim.WalkStyle.SpeedboatWaterskiFast;
        private const string kBackUpJigName = "BoatBackUpJigLarge";
        /// <summary>
        /// Sim currently skiing behind this boat, or null. It is read by route start, route end and
        /// IsSlaveRoute.
        /// </summary>
        public Sim WaterSkier;

        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }

        protected override string BackUpJigName
        {
            get { return kBackUpJigName; }
        }

        [Tunable]
        public new static EnvironmentMotive kEnvironmentTuning = new EnvironmentMotive();

        public override void OnStartup()
        {

            base.OnStartup();
            // Adds the waterski interactions for a skier and for the driver on top of the base
            // boat interactions.
            AddInteraction(Boat.WaterskiSki.Singleton);
            AddInteraction(Boat.WaterskiDriverSki.DriverSingleton);
        }

        public override string GetObjectStateMachineName()
        {
            return "SpeedBoat";
        }

        public override void OnRouteStarted()
        {
            // The driver's seated animation is switched to driving before the route. The skier is
            // then moved to pool idle and its ski animation stopped, in that order, and faded in
            // before the base waits for fishers and swimmers.
            if (Driver != null)
            {
                SittingInBoat sittingInBoat = Driver.Posture as SittingInBoat;
                if (sittingInBoat != null)
                {
                    StateMachineClient stateMachineClient = sittingInBoat.CurrentStateMachine;
                    if (stateMachineClient != null)
                    {
                        stateMachineClient.SetParameter("IsDriving", true);
                    }
                }
            }
            Sim waterSkier = WaterSkier;
            if (waterSkier != null)
            {
                StateMachineClient stateMachineClient2 = waterSkier.Posture.CurrentStateMachine;
                stateMachineClient2.SetParameter("IsWaterSkiing", true);
                stateMachineClient2.RequestState(true, "x", "Pool Idle", SACS.DriverRequestFlags.TurnToFaceActorOnResume | SACS.DriverRequestFlags.HighPriority);
                stateMachineClient2.RequestState(true, "x", "StopWaterskiAnim");
                waterSkier.FadeIn(false);
            }
            base.OnRouteStarted();
        }

        public override void OnRouteFinishedAsBoat()
        {
            // Mirrors OnRouteStarted: driving is switched off, and the skier goes back to pool
            // idle and is faded out before the base handling runs.
            if (Driver != null)
            {
                SittingInBoat sittingInBoat = Driver.Posture as SittingInBoat;
                if (sittingInBoat != null)
                {
                    StateMachineClient stateMachineClient = sittingInBoat.CurrentStateMachine;
                    if (stateMachineClient != null)
                    {
                        stateMachineClient.SetParameter("IsDriving", false);
                    }
                }
            }
            Sim waterSkier = WaterSkier;
            if (waterSkier != null)
            {
                StateMachineClient stateMachineClient2 = waterSkier.Posture.CurrentStateMachine;
                stateMachineClient2.SetParameter("IsWaterSkiing", false);
                stateMachineClient2.RequestState(true, "x", "Pool Idle");
                waterSkier.FadeOut(false);
            }
            base.OnRouteFinishedAsBoat();
        }

        public override BoatType GetBoatType()
        {
            return BoatType.Speedboat;
        }
        public override Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
        {
            if (!isSlow)
            {
                return Sim.WalkStyle.SpeedboatFast;
            }
            return Sim.WalkStyle.Speedboat;
        }

        public override Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
        {
            // isSlow selects the plain waterski style; otherwise the current fast style is used.
            if (isSlow)
            {
                return Sim.WalkStyle.SpeedboatWaterski;
            }
            return CurrentWaterSkiWalkStyle;
        }

		public override bool IsSlaveRoute(ref List<GameObject> slaveRiders, ref bool bSlavesRoute, Route processedPath)
        {
            bool isSlaveRoute = false;
            // The skier rides as a slave only while its current interaction is WaterskiSki aimed
            // at this boat, or any WaterskiHere. Both cases add it to slaveRiders, make the route
            // ignore the driver's object, and set bSlavesRoute.
            if (WaterSkier != null)
            {
                Boat.WaterskiSki waterskiSkiInteraction = WaterSkier.CurrentInteraction as Boat.WaterskiSki;
                WaterskiHere waterskiHereInteraction = WaterSkier.CurrentInteraction as WaterskiHere;
                if (waterskiSkiInteraction != null && waterskiSkiInteraction.Target == this)
                {
                    slaveRiders.Add(WaterSkier);
                    if (processedPath != null)
                    {
                        processedPath.AddObjectToIgnoreForRoute(Driver.ObjectId);
                    }
                    bSlavesRoute = true;
                    isSlaveRoute = true;
                }
                else if (waterskiHereInteraction != null)
                {
                    slaveRiders.Add(WaterSkier);
                    if (processedPath != null)
                    {
                        processedPath.AddObjectToIgnoreForRoute(Driver.ObjectId);
                    }
                    bSlavesRoute = true;
                    isSlaveRoute = true;
                }
            }
            return isSlaveRoute;
        }
    }
}
