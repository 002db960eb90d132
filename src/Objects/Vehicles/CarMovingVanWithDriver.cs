/*
 * An NPC-driven van built on CarNpcWithNpcDriver, with its own tuning, the "minivan" audio suffix
 * and three shared passenger slots. Its driver is created from the Taxi driver kind, the same
 * request that Taxi makes.
 */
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
   public class CarMovingVanWithDriver : CarNpcWithNpcDriver
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      /// <summary>
      /// Shared by every instance. These are the same three values, in the same order, as
      /// CarMovingVan.
      /// </summary>
      static Slot[] mPassengerSlots = new Slot[] { (Slot)2820733092u,
                                                   (Slot)2820733093u,
                                                   (Slot)2820733090u };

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
            return "minivan";
         }
      }

      public override Sim CreateDriver()
      {
         // Requests the Taxi driver kind instead of a kind of its own.
         return CarNpcManager.Singleton.NpcDriversManager.CreateNpcDriver(NpcDriversManager.NpcDrivers.Taxi);
      }
   }
}
