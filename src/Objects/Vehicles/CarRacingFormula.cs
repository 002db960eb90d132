/*
 * A car on SP2Car with its own tuning, the "race_new" audio suffix and no passenger slots. It also
 * returns its own object state machine name, "enterFormulaCar".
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
   public class CarRacingFormula : SP2Car
   {
      [TunableAttribute]
      public static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      public static string kCarAudioSuffix = "race_new";
      /// <summary>
      /// An empty array rather than null, so GetPassengerSlots hands callers zero slots.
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

      public override string GetObjectStateMachineName()
      {
         return "enterFormulaCar";
      }
   }
}
