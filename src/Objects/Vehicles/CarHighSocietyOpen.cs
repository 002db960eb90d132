/*
 * A car variant built on SP2Car. It supplies its own tunable CarTuning object, the "limo" audio
 * suffix and one passenger slot, which the base classes read through the overridden members.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay.Objects.Vehicles
{
   public class CarHighSocietyOpen : SP2Car
   {
      [TunableAttribute]
      public static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      public static string kCarAudioSuffix = "limo";
      /// <summary>
      /// Filled once by the static constructor. GetPassengerSlots hands every caller this same
      /// array, so changing it affects every instance.
      /// </summary>
      public static Slot[] mPassengerSlots;

      static CarHighSocietyOpen()
      {
         mPassengerSlots = new Slot[] { (Slot)2820733092u };
      }

      protected override string CarAudioSuffix
      {
         get
         {
            return kCarAudioSuffix;
         }
      }

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      public override Slot[] GetPassengerSlots()
      {
         return mPassengerSlots;
      }
   }
}
