/*
 * A van on CarOwnable that supplies its own tuning, the "pickup" audio suffix, three passenger
 * slots and van key-chirp sounds. Unlike SP2Car and CarMoviesSuper, it turns the new-car smell
 * off.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Responder = Sims3.UI.Responder;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
   public class CarMovingVan : CarOwnable
   {
      [TunableAttribute]
      public static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      public static string kCarAudioSuffix = "pickup";
      /// <summary>
      /// Three shared passenger slots in the same order as CarLimo and CarMovingVanWithDriver. Taxi
      /// lists the same values in reverse.
      /// </summary>
      public static Slot[] mPassengerSlots = new Slot[] { (Slot)2820733092u,
                                                          (Slot)2820733093u,
                                                          (Slot)2820733090u };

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

      protected override string GetInChirpSoundName
      {
         get
         {
            return "veh_keys_car_open_van";
         }
      }

      protected override string GetOutChirpSoundName
      {
         get
         {
            return "veh_keys_car_close_van";
         }
      }

      protected override bool ShouldAddNewCarSmell
      {
         get
         {
            // Returns false here, while SP2Car and CarMoviesSuper return true.
            return false;
         }
      }
   }
}
