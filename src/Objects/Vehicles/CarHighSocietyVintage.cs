using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Responder = Sims3.UI.Responder;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
   /// <summary>
   /// A car type on SP2Car with the same shape as CarHighSocietyOpen. It has a separate tuning
   /// object, the "limo" suffix and a single passenger slot.
   /// </summary>
   public class CarHighSocietyVintage : SP2Car
   {
      [TunableAttribute]
      public static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      public static string kCarAudioSuffix = "limo";
      /// <summary>
      /// Set once in the static constructor and returned as the same shared array on every call, so
      /// every instance sees the same slot list.
      /// </summary>
      public static Slot[] mPassengerSlots;

      static CarHighSocietyVintage()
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
