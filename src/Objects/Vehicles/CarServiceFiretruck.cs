/*
 * A siren-equipped service vehicle. It provides its own tuning object, the siren effect name and
 * the "fire" audio suffix, and CarServiceWithSiren creates and releases the effect.
 */
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay.Objects.Vehicles
{
   public class CarServiceFiretruck : CarServiceWithSiren
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      public override string SirenEffectName
      {
         // Matches CarServiceFireEngine, so the two types differ only in tuning.
         get { return "firetruckSirenLights"; }
      }

      protected override string CarAudioSuffix
      {
         get
         {
            return "fire";
         }
      }
   }
}
