using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Vehicles
{
   /// <summary>
   /// Traffic car that drives itself: a LiteDriver script task wanders it between residential lots
   /// until its cleanup alarm fires, then it drives off and is destroyed.
   /// </summary>
   public abstract class CarNpcWithNoDriver : CarNpc
   {

      protected override bool ShouldRelease()
      {
         return true;
      }

      public override void OnStartup()
      {
         base.OnStartup();

         // The task guid is kept so Dispose can destroy the task; it is not persisted, so it is
         // created again on every startup.
         mLiteDriverTask = Simulator.AddObject(new LiteDriver(this));
      }

      public override void OnLoad()
      {
         // A loaded car was not assigned through the setter, so the per-class traffic count must
         // be raised here to stay balanced with the decrement in Dispose.
         TrafficManager.IncrementGeneratingClassNameCount(mGeneratingClassName);

         // Routing state is reset before base load so any route saved with the car is not resumed.
         CarRoutingComponent.OnReset();
         base.OnLoad();
      }

      public override void Dispose()
      {
         // Destroying the task first keeps it from touching the car while the car is torn down.
         if (mLiteDriverTask.IsValid)
         {
            Simulator.DestroyObject(mLiteDriverTask);
            mLiteDriverTask = ObjectGuid.InvalidObjectGuid;
         }

         // Pairs with the increment in the setter or in OnLoad; each car counts once for its
         // generating class.
         TrafficManager.DecrementGeneratingClassNameCount(mGeneratingClassName);

         base.Dispose();
      }

      protected override bool ShouldTurnHeadlightsOn()
      {
         return IsValidTimeToTurnHeadlightsOn();
      }

      private AlarmHandle mCleanupAlarm = AlarmHandle.kInvalidHandle;
      private string mGeneratingClassName = string.Empty;
      public string GeneratingClassName
      {
         get
         {
            return mGeneratingClassName;
         }
         set
         {
            // Every assignment increments the count, so this should be set once per car or the
            // count rises above the number of live cars.
            mGeneratingClassName = value;
            TrafficManager.IncrementGeneratingClassNameCount(mGeneratingClassName);
         }
      }
      /// <summary>
      /// Restarts the lifetime timer: a second call replaces the earlier alarm instead of adding a
      /// second one.
      /// </summary>
      public void DriveAroundFor(float time, TimeUnit unit)
      {
         if (mCleanupAlarm != AlarmHandle.kInvalidHandle)
         {
            RemoveAlarm(mCleanupAlarm);
         }

         // The alarm is persisted, so a saved car still drives off after load.
         mCleanupAlarm = AddAlarm(time, unit, TriggerRouteAwayAndDestroy
            , "Destroy traffic car.", AlarmType.AlwaysPersisted);
      }

      /// <summary>
      /// Only raises a flag; the LiteDriver loop sees it after its current sleep and then drives
      /// the car away.
      /// </summary>
      private void TriggerRouteAwayAndDestroy()
      {
         mShouldRouteOff = true;
      }

      private bool mShouldRouteOff;
      public bool ShouldDriveOff
      {
         get
         {
            return mShouldRouteOff;
         }
      }

      /// <summary>
      /// Sends the car off its current lot, then releases and destroys it at once so nothing keeps
      /// treating it as in the world.
      /// </summary>
      public void DriveOffscreenAndRelease()
      {
         CarNpcManager.Singleton.DriveAwayInNpcCar(this, null, LotCurrent);
         Release(true);

         // HACK - Odds are that release will cause the object to be removed from the world
         // and then deleted. That is not done -in place-, so we will find that the UI may
         // think that we are still in world. So we call Destroy here to remove the
         // lingering UI influences.
         Destroy();
      }

      [Persistable(false)]
      private class LiteDriver : ScriptTask
      {
         private CarNpcWithNoDriver mCar;
         public LiteDriver(CarNpcWithNoDriver c)
         {
            mCar = c;
         }

         /// <summary>
         /// Runs for the car's whole life; the finally block destroys the car on any exit other
         /// than a normal drive-off.
         /// </summary>
         public override void Simulate()
         {
            try
            {
               // Poor Man's Pathfinding (PMPF is catchier)

               mCar.CarRoutingComponent.OnReset();

               // Candidate destinations are gathered once: lots added later are not used, and the
               // car's own lot is left out.
               List<Lot> otherLots = new List<Lot>();
               foreach (Lot lot in LotManager.AllLots)
               {
                  if (mCar.LotCurrent != lot)
                  {
                     if (lot.LotType == LotType.Residential)
                     {
                        otherLots.Add(lot);
                     }
                  }
               }

               // Keep wandering until we are asked to drive off.
               while (!mCar.ShouldDriveOff)
               {
                  // The car may have been removed while the task slept; stop and destroy it rather
                  // than route a car that is out of the world.
                  if (!mCar.InWorld)
                  {
                     mCar.Destroy();
                     return;
                  }

                  // If there is no other residential lot the list is empty; the random pick would
                  // throw on it, so no lot is picked and the car only idles.
                  Lot randomLot = (otherLots.Count > 0) ? RandomUtil.GetRandomObjectFromList<Lot>(otherLots) : null;

                  Matrix44 chosenSpot = Matrix44.Invalid;
                  if (randomLot != null && randomLot.StreetParking.GetParkingSpotForCar(mCar, ref chosenSpot))
                  {
                     Vector3 spotPos = chosenSpot.pos.V3;
                     Vector3 delta = mCar.Position - spotPos;

                     const float kMinDistFromParkedCar = 10.0f; // meters.
                     // Squared lengths avoid a square root; 10 m gives a threshold of 100. Closer
                     // spots are taken without a route.
                     if (delta.LengthSqr() > kMinDistFromParkedCar * kMinDistFromParkedCar)
                     {
                        // If we are far away, then also route. (We don't want cars to
                        // suddenly teleport from place to place.)
                        Route r = mCar.CarRoutingComponent.CreateRoute();
                        r.PlanToPoint(spotPos);

                        if (r.PlanResult.Succeeded())
                        {
                           mCar.DoRoute(r);
                        }
                     }

                     // The spot is only a target, so it is freed right away for other cars.
                     randomLot.StreetParking.FreeParkingSpotForCar(mCar);
                  }

                  // Idle time is a random number of minutes in the tunable range, turned into
                  // ticks for Sleep.
                  uint timeIdle = (uint)SimClock.ConvertToTicks(
                     RandomUtil.GetFloat(TrafficManager
                        .kCarWaitingTimeRange[0], TrafficManager
                           .kCarWaitingTimeRange[1])
                     , TimeUnit.Minutes);

                  Simulator.Sleep(timeIdle);
               }

               mCar.DriveOffscreenAndRelease();

               // Cleared so the finally block does not destroy a car that has already been
               // released.
               mCar = null;
            }
            catch (ResetException)
            {
            }
            finally
            {
               // Reached on a reset or an exception; the car is destroyed so it does not stay in
               // the world with no driver task.
               if (mCar != null)
               {
                  mCar.Destroy();
                  mCar = null;
               }
            }
         }
      }
      [Persistable(false)]
      private ObjectGuid mLiteDriverTask = ObjectGuid.InvalidObjectGuid;
   }
}
