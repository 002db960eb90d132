/*
 * A police service car. CarServiceWithSiren gives it siren lights, it uses the "police" audio
 * suffix, and it has no idle audio name. On startup it installs a route sound spec whose first
 * sound is the locale-dependent siren from CarPoliceOwnable and whose second sound is built from
 * the suffix.
 */
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Responder = Sims3.UI.Responder;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Objects.Vehicles
{
   public class CarPolice : CarServiceWithSiren
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      public override string SirenEffectName
      {
         get { return "policeSirenLights"; }
      }

      protected override string CarAudioSuffix
      {
         get
         {
            return "police";
         }
      }

      protected override string IdleAudioName
      {
         get
         {
            return null;
         }
      }

      public override void OnStartup()
      {
         base.OnStartup();

         string sirenAudioName = CarPoliceOwnable.GetSirenSoundForCurrentLocale();
         // With the suffix "police", the second sound name becomes "veh_stop_police".
         RouteSoundSpec soundSpec= new RouteSoundSpec(sirenAudioName, "veh_stop_" + CarAudioSuffix);
         SetCarSoundSpec(soundSpec);
      }
   }
}
