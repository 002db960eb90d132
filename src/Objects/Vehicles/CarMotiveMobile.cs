/*
 * Defines a car that freezes a fixed set of its riders' motives while they are inside and raises
 * those motives on a timer instead. When a sim enters, the listed motives are disabled for that
 * sim and for any child they carry, and one shared repeating alarm starts if none exists. Each
 * alarm tick goes through the current users and adds a delta to each motive that is still under
 * its cap. Getting out re-enables the motives, and the alarm is removed once the car is no longer
 * in use; reset and disposal also remove it.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class CarMotiveMobile : CarOwnable, ICantBeDetonated
    {
        /// <summary>
        /// CarTuning returns this static instance, so every motive mobile shares one tuning object.
        /// </summary>
        [Tunable]
        private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

        /// <summary>
        /// This value is both the first delay and the repeat interval of the alarm. With the
        /// default of 1, the first update comes one sim minute after entry and then one comes every
        /// minute.
        /// </summary>
        [Tunable]
        [TunableComment("Time in sim minutes between motive updates for the sim riding.")]
        private static float kTimeBetweenMotiveUpdates = 1;

        /// <summary>
        /// Index i here pairs with index i of the delta and max-level arrays. Those arrays must be
        /// at least this long, or UpdateSimMotives fails when it indexes them.
        /// </summary>
        [Tunable]
        [TunableComment("List of commodities to update while riding in the Motive Mobile.")]
        private static CommodityKind[] kCommoditiesToUpdate = 
            new CommodityKind[5] { CommodityKind.Fun, CommodityKind.Hunger, CommodityKind.Hygiene, CommodityKind.Energy, CommodityKind.Bladder };

        [Tunable]
        [TunableComment("List of values to update each commodity when the motives get updated.  Should match the commodities listed in 'kCommoditiesToUpdate'.")]
        private static float[] kCommoditiesToUpdateDeltas = new float[5] { 5f, 5f, 5f, 5f, 5f };

        /// <summary>
        /// The cap is checked against the value before the delta is added. With the defaults, a
        /// motive at 88 passes and gets the full 5, while a motive at 90 or more gets nothing.
        /// </summary>
        [Tunable]
        [TunableComment("List of maximum values to update each commodity to when the motives get updated.  Motives will not be updated past this value.  Should match the commodities listed in 'kCommoditiesToUpdate'.")]
        private static float[] kCommoditiesToUpdateMaxLevels = new float[5] { 90f, 90f, 90f, 90f, 90f };

        [Tunable]
        [TunableComment("Distance the motive mobile should be moved forward to give the illusion that the sim is entering the rear of the van.")]
        private static float kDistanceToMoveMotiveMobileForward = 2;

        /// <summary>
        /// Holds kInvalidHandle whenever no alarm is active. This is what stops OnCarEntered from
        /// starting a second alarm.
        /// </summary>
        private AlarmHandle mMotiveUpdateAlarmHandle = AlarmHandle.kInvalidHandle;

        public override Vehicle.CarTunables CarTuning
        {
            get { return kCarTuning; }
        }

        public override Slot DriverSlot
        {
            get { return (Slot)2820733090u; }
        }

        /// <summary>
        /// These static arrays are shared by every instance and returned as the same reference, so
        /// a caller that writes into one changes it for all motive mobiles.
        /// </summary>
        private static Slot[] mPassengerSlots = new Slot[1] { (Slot)2820733093u };

        public override Slot[] GetPassengerSlots()
        {
            return mPassengerSlots;
        }

        private static Slot[] mCarDoorSlots = new Slot[1] { (Slot)824351309u };

        protected override Slot[] GetCarDoorSlots()
        {
            return mCarDoorSlots;
        }

        protected override string GetVehiclePostureNameKey()
        {
            return "Gameplay/Actors/Postures:SittingInMotiveMobile";
        }

        /// <summary>
        /// Sets IsDriver to false for any rider and ignores the sim and seat passed in.
        /// </summary>
        public override void SetStateMachineParameters(Sim sim, StateMachineClient smc, Slot seatSlot)
        {
            smc.SetParameter("IsDriver", false);
        }

        protected override string CarAudioSuffix
        {
            get { return "motivemobile"; }
        }

        protected override string GetInChirpSoundName
        {
            get { return "veh_keys_car_open_motivemobile"; }
        }

        protected override string GetOutChirpSoundName
        {
            get { return "veh_keys_car_close_motivemobile"; }
        }

        protected override bool ShouldAddNewCarSmell
        {
            get { return true; }
        }

        protected override string IdleAudioName
        {
            get { return "veh_idleloop_minivan"; }
        }

        /// <summary>
        /// The alarm belongs to the car, not the rider: a second sim entering finds a valid handle
        /// and only has its own motives frozen.
        /// </summary>
        protected override void OnCarEntered(Sim s)
        {
            base.OnCarEntered(s);

            if (mMotiveUpdateAlarmHandle == AlarmHandle.kInvalidHandle)
            {
                mMotiveUpdateAlarmHandle = AddAlarmRepeating(kTimeBetweenMotiveUpdates, TimeUnit.Minutes, UpdateMotives, kTimeBetweenMotiveUpdates, TimeUnit.Minutes, "Motive Mobile UpdateMotives Alarm", AlarmType.AlwaysPersisted);
            }

            FreezeSelectedMotives(s, true);
        }

        /// <summary>
        /// Base exit runs first, then the rider's motives are unfrozen. The alarm is removed only
        /// when InUse is false, so anyone still riding keeps getting updates.
        /// </summary>
        public override void GetOut(Sim a, bool bOnReset)
        {
            base.GetOut(a, bOnReset);

            FreezeSelectedMotives(a, false);

            if (!InUse) 
            {
                RemoveMotiveUpdateAlarm();
            }
        }

        /// <summary>
        /// Every sim in the group is unfrozen, and the alarm check runs once after all of them.
        /// </summary>
        public override void GetOut(Sim[] sims, bool bOnReset)
        {
            base.GetOut(sims, bOnReset);

            foreach (Sim sim in sims)
            {
                FreezeSelectedMotives(sim, false);
            }

            if (!InUse) 
            {
                RemoveMotiveUpdateAlarm();
            }
        }

        /// <summary>
        /// For example, with carFwd (0,0,1) and the default distance of 2, a requested position of
        /// (10,0,5) becomes (10,0,7). A forward vector that is not unit length scales the shift by
        /// its length.
        /// </summary>
        public override void PlaceAt(Vector3 carPos, Vector3 carFwd, Sim sim)
        {
            // To give the illusion that the sim is entering the rear of the van, we need to move the car forward
            Vector3 newCarPos = carPos + carFwd * kDistanceToMoveMotiveMobileForward;

            base.PlaceAt(newCarPos, carFwd, sim);
        }

        /// <summary>
        /// This is the alarm callback. A carried child is updated before the sim carrying it, so
        /// both get the deltas on each tick.
        /// </summary>
        private void UpdateMotives()
        {
            foreach (Sim sim in ActorsUsingMe) 
            {
                if (sim.CarryingChildPosture != null)
                {
                    UpdateSimMotives(sim.CarryingChildPosture.Child);
                }

                // There should only ever be one sim riding the mini van, but we'll treat it like all the other cars in this method
                UpdateSimMotives(sim);
            }
        }

        /// <summary>
        /// Each commodity is tested and changed on its own, so one that is at its cap does not stop
        /// the rest.
        /// </summary>
        private void UpdateSimMotives(Sim sim)
        {
            Motives motives = sim.Motives;

            for (int i = 0; i < kCommoditiesToUpdate.Length; i++)
            {
                if(motives.GetValue(kCommoditiesToUpdate[i]) < kCommoditiesToUpdateMaxLevels[i])
                {
                    // The motives will generate an error if we attempt to set the value over it's max, so we need to make sure that we're under the max before calling
                    motives.ChangeValue(kCommoditiesToUpdate[i], kCommoditiesToUpdateDeltas[i]);
                }
            }
        }
        
        /// <summary>
        /// While the motives are disabled, the alarm is what raises them; exit reverses this. Null
        /// or destroyed sims are skipped, and that check also applies to a carried child through
        /// the recursion.
        /// </summary>
        private void FreezeSelectedMotives(Sim sim, bool shouldFreeze)
        {
            if (sim == null || sim.HasBeenDestroyed)
            {
                return;
            }

            if (sim.CarryingChildPosture != null)
            {
                FreezeSelectedMotives(sim.CarryingChildPosture.Child, shouldFreeze);
            }

            Motives motives = sim.Motives;

            foreach (CommodityKind motiveKind in kCommoditiesToUpdate) 
            {
                Motive motive = motives.GetMotive(motiveKind);
                // When GetMotive returns null for a kind, that kind is skipped and the loop goes
                // on with the others.
                if (motive != null) 
                {
                    if (shouldFreeze)
                    {
                        motive.DisableMotive();
                    }
                    else 
                    {
                        motive.EnableMotive();
                    }
                }
            }

            // Sims seem to get singed when we teleport them into the van unless we remove the smell of smoke when they first get into the van.  They seem to also get 
            // the dirtied bath outfit if they were in a bath before entering the van, so fix that as well!
            if (shouldFreeze)
            {
                sim.BuffManager.RemoveElement(BuffNames.Singed);
                sim.BuffManager.RemoveElement(BuffNames.SingedElectricity);
            }
            else if (sim.CurrentOutfitCategory == (OutfitCategories)64u) 
            {
                sim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.GettingOutOfBath);
            }
        }

        /// <summary>
        /// Setting the field back to the sentinel lets a later entry create a new alarm, and a
        /// repeated call removes nothing twice.
        /// </summary>
        private void RemoveMotiveUpdateAlarm()
        {
            if (mMotiveUpdateAlarmHandle != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mMotiveUpdateAlarmHandle);
                mMotiveUpdateAlarmHandle = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// The alarm is removed and its handle cleared before the base reset runs.
        /// </summary>
        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            RemoveMotiveUpdateAlarm();

            base.DoReset(resetInformation);
        }

        /// <summary>
        /// The repeating alarm is removed before base disposal, so no UpdateMotives callback is
        /// left for this car.
        /// </summary>
        public override void Dispose()
        {
            RemoveMotiveUpdateAlarm();

            base.Dispose();
        }
    }
}
