/*
 * Extends the adult bicycle with paid exhaust tuning, parking spaces instead of bike racks, and a
 * rebel-ride buff in place of the environment buff. MotorcycleChopper is the concrete model,
 * supplying sounds, lights, animations and text keys. Tuning sets HasBeenTuned, which the concrete
 * GetRouteSoundSpecString reads to choose the engine loop, and the spec is rebuilt at once so the
 * change is heard. At the end of a route the riders get off, and the bike parks in a space on the
 * chosen lot or otherwise goes to the driver's inventory.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public abstract class Motorcycle : AdultBicycle, IUsesParkingSpace
    {
        /// <summary>
        /// Once true, TuneExhaust is hidden and the tuned sound loop is chosen.
        /// </summary>
        public bool HasBeenTuned;

        private sealed class TuneExhaust : ImmediateInteraction<Sim, Motorcycle>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // Test has already required FamilyFunds to be at least the cost before this
                // deduction runs.
                Actor.ModifyFunds(-kCostToTune);
                Target.HasBeenTuned = true;
                // The sound spec is rebuilt now because it was set at startup from the untuned
                // string.
                string text = Target.GetRouteSoundSpecString();
                RouteSoundSpec carSoundSpec = new RouteSoundSpec(text, null);
                Target.SetCarSoundSpec(carSoundSpec);
                Actor.ShowTNSIfSelectable(Localization.LocalizeString(Actor.IsFemale, Target.TuneExhaustTNSLocalizationKey, new object[]
                {
                    Actor,
                    Target
                }), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, Target.ObjectId);
                return true;
            }

            /// <summary>
            /// Default 500, shared by the menu label and the funds check.
            /// </summary>
            [Tunable]
            [TunableComment("How much it costs to tune the exhaust of the motorcycle.")]
            private static int kCostToTune = 500;

            private sealed class Definition : ImmediateInteractionDefinition<Sim, Motorcycle, TuneExhaust>
            {
                protected override string GetInteractionName(Sim a, Motorcycle target, InteractionObjectPair interaction)
                {
                    return Localization.LocalizeString(a.IsFemale, target.TuneExhaustInteractionLocalizationKey, new object[]
                    {
						TuneExhaust.kCostToTune
					});
                }

                protected override bool Test(Sim a, Motorcycle target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Hidden after tuning. Greyed out when funds fall short, as with 499 against
                    // the default cost of 500. Otherwise available.
                    if (target.HasBeenTuned)
                    {
                        return false;
                    }
                    if (a.FamilyFunds < TuneExhaust.kCostToTune)
                    {
                        greyedOutTooltipCallback = (() => {
                            return Localization.LocalizeString("Gameplay/Objects/Vehicles/MotorcycleChopper:TuneExhaustGreyedOutTooltip", new object[0]);
                        });
                        return false;
                    }
                    return true;
                }
            }
        }

        public abstract string TuneExhaustInteractionLocalizationKey
        {
            get;
        }

        public abstract string TuneExhaustTNSLocalizationKey
        {
            get;
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // The car-style SetOwner is added alongside the bicycle SetOwner that AdultBicycle
            // already registers.
            AddInteraction(TuneExhaust.Singleton);
            AddInteraction(CarOwnable.SetOwner.Singleton);
        }

        protected override string RainEffectName
        {
            get
            {
                return "ep8TireCycleWideRain";
            }
        }

        protected override string SnowEffectName
        {
            get
            {
                return "ep8TireCycleWideSnow";
            }
        }

        protected override string GetLocalizedNoPlaceToParkTnsText()
        {
            return Localization.LocalizeString("Gameplay/Objects/Vehicles/Motorcycle:NoParkingSpotTNS", new object[0]);
        }

        protected override uint GetNumberOfParkingLocation()
        {
            return Queries.CountObjects<ParkingSpace>(LotManager.ActiveLot);
        }

        public override void Park(Lot targetlot, Sim driver)
        {
            // Unlike the bicycle version, idle audio is stopped, and parking tries a parking space
            // through TryParkCarInSpace rather than a bike rack.
            mPendingUse = false;
            TurnHeadlightsOff();
            IdleAudio(false);
            if (targetlot != null && TryParkCarInSpace(targetlot, this))
            {
                return;
            }
            if (driver != null && !driver.Inventory.Contains(this))
            {
                driver.Inventory.TryToAdd(this);
            }
        }

        public override bool AddSavingTheEnvironmentBuff
        {
            // Overrides the bicycle's true, so riding gives the rebel-ride buff instead.
            get
            {
                return false;
            }
        }

        public override bool AddRebelRideBuff
        {
            get
            {
                return true;
            }
        }

        public override Origin RebelRideBuffOrigin
        {
            get
            {
                return Origin.FromRidingMotorcycle;
            }
        }

        public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
            // The base override is not called, so Bicycle's single-driver exit is replaced by
            // GetOut over Occupants. The driver is captured first, since the exit clears Driver.
            Sim driver = Driver;
            if (driver != null)
            {
                GetOut(Occupants);
                Lot lotToParkAt = GetLotToParkAt(driver, r, routeSuccess);
                if (lotToParkAt == driver.LotHome)
                {
                    driver.SetReservedVehicle(null);
                }
                Park(lotToParkAt, driver);
                NotifySelectVehicleInteractionOnRouteFinished(r, routeSuccess, atDestination, driver);
            }
        }

        public uint NumParkingSpotsOccupied
        {
            get
            {
                // Each motorcycle takes one space.
                return 1u;
            }
        }

        /// <summary>
        /// The kick stand geometry follows entering and leaving a parking space.
        /// </summary>
        public void EnterParkingSpace()
        {
            SetGeometryState("kickStandOn");
        }

        public void ExitParkingSpace()
        {
            SetGeometryState("kickStandOff");
        }
    }

    public class MotorcycleChopper : Motorcycle
    {
        [Tunable]
        private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

        public override Vehicle.CarTunables CarTuning
        {
            get
            {
                return kCarTuning;
            }
        }

        public override string TuneExhaustInteractionLocalizationKey
        {
            get
            {
                return "Gameplay/Objects/Vehicles/MotorcycleChopper:TuneExhaustInteractionName";
            }
        }

        public override string TuneExhaustTNSLocalizationKey
        {
            get
            {
                return "Gameplay/Objects/Vehicles/MotorcycleChopper:TuneExhaustTNS";
            }
        }

        protected override string GetRouteSoundSpecString()
        {
            // Read at startup and again by TuneExhaust, so the loop switches once HasBeenTuned is
            // set.
            if (HasBeenTuned)
            {
                return "veh_chopper_mod_loop";
            }
            return "veh_chopper_stock_loop";
        }

        protected override string GetHeadlightVfxName()
        {
            return "ep1ScooterHeadLight";
        }

        protected override string GetTaillightVfxName()
        {
            return "ep1ScooterTailLight";
        }

        public override string GetObjectStateMachineName()
        {
            return "entermotorcycle";
        }

        protected override string GetVehiclePostureNameKey()
        {
            return "Gameplay/Actors/Postures:SittingOnMotorcycleChopper";
        }

        public override bool IsPermittedForNPCUseInCurrentWorld()
        {
            return GameUtils.GetCurrentWorldType() != (WorldType)1;
        }
    }
}
