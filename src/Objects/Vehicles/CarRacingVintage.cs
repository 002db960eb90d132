/*
 * A car on SP2Car with its own tuning, the "race_old" audio suffix and an empty passenger slot
 * array. Unlike CarRacingFormula, it keeps the inherited state machine name.
 */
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
   public class CarRacingVintage : SP2Car
   {
      [TunableAttribute]
      public static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      public static string kCarAudioSuffix = "race_old";
      /// <summary>
      /// Empty rather than null, so the car reports no passenger slots.
      /// </summary>
      public static Slot[] mPassengerSlots = new Slot[0];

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
