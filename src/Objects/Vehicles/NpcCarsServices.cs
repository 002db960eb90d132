/*
 * Six service vehicle types on CarService, each with its own tunable tuning object and an audio
 * suffix. Only the maid van and the hatchback override passenger slots, each with one shared slot;
 * the others keep what CarService supplies. The handyman and repo pickups share the "pickup"
 * suffix, and the maid van uses the "minivan" suffix that CarServiceHorse also returns.
 */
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
   /// Uses the "sedan" suffix, the same one Taxi returns.
   /// </summary>
   public class CarServiceSedan : CarService
   {
      /// <summary>
      /// Each class keeps a separate static tuning field so its values can be tuned apart from the
      /// other service cars.
      /// </summary>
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
            return "sedan";
         }
      }
   }

   /// <summary>
   /// Uses the "limo" suffix, the same one CarLimo and the high society cars return.
   /// </summary>
   public class CarServiceLimo : CarService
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
            return "limo";
         }
      }
   }

   /// <summary>
   /// Has the same shape as CarServiceRepomanPickup, with a separate tuning object.
   /// </summary>
   public class CarServiceHandymanPickup : CarService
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
            return "pickup";
         }
      }
   }

   public class CarServiceMaidVan : CarService
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      /// <summary>
      /// A single slot with the same value the one-seat cars in these files use. GetPassengerSlots
      /// returns this same array every time.
      /// </summary>
      static Slot[] mPassengerSlots = new Slot[] { (Slot)2820733092u };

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

      public override Slot[] GetPassengerSlots()
      {
         return mPassengerSlots;
      }
   }

   /// <summary>
   /// Identical in shape to CarServiceHandymanPickup but tuned separately.
   /// </summary>
   public class CarServiceRepomanPickup : CarService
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
            return "pickup";
         }
      }
   }

   public class CarServiceHatchback : CarService
   {
      [TunableAttribute]
      static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
      /// <summary>
      /// One shared passenger slot, returned as the same array on every call.
      /// </summary>
      static Slot[] mPassengerSlots = new Slot[] { (Slot)2820733092u };

      public override Vehicle.CarTunables CarTuning
      {
         get { return kCarTuning; }
      }

      protected override string CarAudioSuffix
      {
         get
         {
            // "car_chp" is the only suffix here that no other type in these files shares.
            return "car_chp";
         }
      }

      public override Slot[] GetPassengerSlots()
      {
         return mPassengerSlots;
      }
   }
}
