/*
 * Three car types that differ from their bases only in owning a separate tunable CarTuning object.
 * Everything else comes from CarExpensive1 or CarSports.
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
   #region CarLuxurySleek (aka LuxuryExpensive)
   public class CarLuxurySleek : CarExpensive1
   {
      /// <summary>
      /// Each class needs its own static field. A single field on a base class would make all
      /// subclasses share one set of tuning values.
      /// </summary>
      [TunableAttribute]
      public static Vehicle.CarTunables kStaticCarTuning = new Vehicle.CarTunables();

      public override Vehicle.CarTunables CarTuning
      {
         get { return kStaticCarTuning; }
      }
   }
   #endregion

   #region CarLuxuryExotic (aka LuxurySports)
   /// <summary>
   /// Derives from CarSports instead of CarExpensive1, so only the tuning differs from that base.
   /// </summary>
   public class CarLuxuryExotic : CarSports
   {
      [TunableAttribute]
      public static Vehicle.CarTunables kStaticCarTuning = new Vehicle.CarTunables();

      public override Vehicle.CarTunables CarTuning
      {
         get { return kStaticCarTuning; }
      }
   }
   #endregion

   #region CarLuxurySport
   /// <summary>
   /// Has the same shape as CarLuxurySleek but a separate tuning object.
   /// </summary>
   public class CarLuxurySport : CarExpensive1
   {
      [TunableAttribute]
      public static Vehicle.CarTunables kStaticCarTuning = new Vehicle.CarTunables();

      public override Vehicle.CarTunables CarTuning
      {
         get { return kStaticCarTuning; }
      }
   }
   #endregion
}
