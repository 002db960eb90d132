using Sims3.Gameplay.Passport;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Responder = Sims3.UI.Responder;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects.Vehicles
{
   /// <summary>
   /// A service vehicle on CarService that supplies only its own tuning object and the "minivan"
   /// audio suffix. It sets no passenger slots, so it keeps what CarService returns.
   /// </summary>
   public class CarServiceHorse : CarService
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
            return "minivan";
         }
      }
   }
}
