using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Responder = Sims3.UI.Responder;

namespace Sims3.Gameplay.Objects.Vehicles
{
   /// <summary>
   /// Abstract base for ownable cars. It fixes the open and close key-chirp sounds for the
   /// expensive cars and turns on the new-car smell, leaving subclasses to add only tuning, audio
   /// suffix and passenger slots.
   /// </summary>
   public abstract class SP2Car : CarOwnable
   {
      protected override string GetInChirpSoundName
      {
         get
         {
            return "veh_keys_car_open_exp";
         }
      }

      protected override string GetOutChirpSoundName
      {
         get
         {
            return "veh_keys_car_close_exp";
         }
      }

      protected override bool ShouldAddNewCarSmell
      {
         get
         {
            // True for all SP2Car subclasses; CarMovingVan, which is not one of them, returns
            // false.
            return true;
         }
      }
   }
}
