using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
   /// <summary>
   /// A driverless taxi built on CarNpcWithNoDriver, with its own tuning and the "taxi" audio
   /// suffix. GetPassengerSlots returns a new empty array on each call, so it offers no passenger
   /// slots.
   /// </summary>
   public class LightweightTaxi : CarNpcWithNoDriver
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      protected override string CarAudioSuffix
      {
         get
         {
            return "taxi";
         }
      }

      public override Slot[] GetPassengerSlots()
      {
         return new Slot[0];
      }
   }
}
