/*
 * A chauffeured limousine built on CarpoolWithDriver. It supplies its tuning, horn sound,
 * headlight effect, seating posture key, three passenger slots and two door slots, and it takes up
 * two parking spots. Its driver is requested from the shared NPC driver manager as the Limo kind,
 * through the retrying creation call.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Interfaces;
using Sims3.UI;
using Sims3.SimIFace;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay.Objects.Vehicles
{
   public class CarLimo : CarpoolWithDriver
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      public override string HonkSound
      {
         get
         {
            return "veh_horn_limo";
         }
      }

      public override uint NumParkingSpotsOccupied
      {
         get
         {
            // Because this returns 2, the car counts against two parking spots instead of one.
            return 2;
         }
      }

      /// <summary>
      /// Three passenger slots shared by every limo. GetPassengerSlots returns this same array.
      /// </summary>
      static Slot[] mPassengerSlots = new Slot[] { (Slot)2820733092u,
                                                   (Slot)2820733093u,
                                                   (Slot)2820733090u };

      public override Slot[] GetPassengerSlots()
      {
         return mPassengerSlots;
      }

      protected override Slot[] GetCarDoorSlots()
      {
         // Unlike the passenger slots, this builds a new two-element array on each call.
         return new Slot[] { (Slot)824351310u, (Slot)824351311u };
      }

      public override Sim CreateDriver()
      {
         // Uses the retrying creation call, while CarMovingVanWithDriver and Taxi use
         // CreateNpcDriver.
         return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriverWithYieldingRetry(NpcDriversManager.NpcDrivers.Limo);
      }

      protected override string GetVehiclePostureNameKey()
      {
         return "Gameplay/Actors/Postures:SittingInLimo";
      }

      protected override string CarAudioSuffix
      {
         get
         {
            return "limo";
         }
      }

      protected override string HeadlightEffectName
      {
         get
         {
            return "limoHeadLight";
         }
      }

      /// <summary>
      /// Always answers true for this type, replacing whatever the base class decides.
      /// </summary>
      public override bool PackForMovingOverride()
      {
         return true;
      }
   }
}
