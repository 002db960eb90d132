using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.SimIFace;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay.Objects.Vehicles
{
   /// <summary>
   /// An NPC-driven taxi on CarNpcWithNpcDriver with its own tuning, the "sedan" audio suffix and
   /// three shared passenger slots. Its driver is requested from the shared NPC driver manager as
   /// the Taxi kind.
   /// </summary>
   public class Taxi : CarNpcWithNpcDriver
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      /// <summary>
      /// The same three slot values as CarLimo and the moving vans, listed in reverse order. If
      /// callers fill slots front to back, this order decides which slot is taken first.
      /// </summary>
      static Slot[] mPassengerSlots = new Slot[] { (Slot)2820733090u,
                                                   (Slot)2820733093u,
                                                   (Slot)2820733092u };

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      public override Slot[] GetPassengerSlots()
      {
         return mPassengerSlots;
      }

      protected override string CarAudioSuffix
      {
         get
         {
            return "sedan";
         }
      }

      public override Sim CreateDriver()
      {
         // CarMovingVanWithDriver makes this same request, so both vehicles get a Taxi-kind
         // driver.
         return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriver(NpcDriversManager.NpcDrivers.Taxi);
      }
   }
}
