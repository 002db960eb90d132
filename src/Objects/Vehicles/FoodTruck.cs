/*
 * Spawns, relocates and retires food trucks across the world each time FoodTruckManager.Update
 * runs. Update collects lots that are open (or report no hours), have a WideParkingSpace and hold
 * no truck. It compares that lot count and the current truck count with two tunables and turns the
 * result into a signed quota: positive spawns one truck, negative sends trucks away.
 * AddTruckIntoWorld creates a truck on the road near a lot and hands it to FoodTruckBase routing,
 * while FoodTruck itself only supplies the tuning objects its base class reads.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class FoodTruck : FoodTruckBase
    {
        /// <summary>
        /// Static, so every FoodTruck shares one CarTunables and one FoodTruckTunables;
        /// FoodTruckBase reads HoursToStayOnLot and RecipeNames through FoodTruckTuning.
        /// </summary>
        [Tunable]
        static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();
        public override Vehicle.CarTunables CarTuning
        {
            get { return kCarTuning; }
        }

        [Tunable]
        static FoodTruckBase.FoodTruckTunables kFoodTruckTuning = new FoodTruckBase.FoodTruckTunables();
        public override FoodTruckBase.FoodTruckTunables FoodTruckTuning
        {
            get { return kFoodTruckTuning;}
        }

        [TunableComment("Range:  0-1  Description:  Chance sim will get Greasy buff")]
        [Tunable]
        public static float kChanceGetGreasyBuff = .5f;

        [TunableComment("Range:  0-1  Description:  addition to chance of getting greasy buff if slob")]
        [Tunable]
        public static float kChanceIncreaseForGreasyBuff = .15f;

        [TunableComment("Range:  0-1  Description:  Chance sim will get food poisoning if did not get greasy buff")]
        [Tunable]
        public static float kChanceToGetFoodPoisoningBuff = .5f;

        [TunableComment("Range:  0-1  Description:  Addition to chance of getting food poison bufff if a snob")]
        [Tunable]
        public static float kChanceIncreaseForFoodPoisonBuff = .15f;
    }

    public static class FoodTruckManager
    {
        public static void Update()
        {
            List<Sims3.Gameplay.Core.Lot> parkingLots = new List<Sims3.Gameplay.Core.Lot>();
            foreach(Sims3.Gameplay.Core.Lot lot in LotManager.AllLots)
            {
                if(lot.IsWorldLot == false)
                {
                    float hoursOpen = 0;
                    float hoursClosed = 0;
                    // A lot qualifies if Bartending reports no hours of operation for it, or if
                    // the current hour lies between its opening and closing hours.
                    if(Sims3.Gameplay.Skills.Bartending.TryGetHoursOfOperation(lot, ref hoursOpen, ref hoursClosed) == false || Sims3.Gameplay.Utilities.SimClock.IsTimeBetweenTimes( Sims3.Gameplay.Utilities.SimClock.HoursPassedOfDay, hoursOpen, hoursClosed) == true)
                    {
                        if(lot.CountObjects<WideParkingSpace>() > 0 && lot.CountObjects<FoodTruck>() == 0)
                        {
                            parkingLots.Add(lot);
                        }
                    }
                }
            }

            // Snapshot taken before any spawn, so a truck created below in this same call is
            // neither ended nor moved in this pass.
            List<FoodTruck> foodTruckList = new List<FoodTruck>(Queries.GetObjects<FoodTruck>());

            int diff = 0;
             
            int numTrucks = foodTruckList.Count;
            int numLots = parkingLots.Count;

            // With the default tunables (max 2 trucks, min 3 lots): 1 truck and 5 lots gives diff
            // 1; 1 truck and 3 lots gives 0; 1 truck and 1 lot gives -2; 2 trucks and 2 lots gives
            // -1; 3 trucks gives -1 whatever the lot count. kMinWideParkingSpaceRequired is
            // compared with the number of qualifying lots, not of spaces.
            if(numTrucks < kMaxFoodTrucksToSpawn)
            {
                if(numLots > kMinWideParkingSpaceRequired)
                {
                    diff = 1;
                }
                else if(numLots < kMinWideParkingSpaceRequired)
                {
                    diff = (numLots - kMinWideParkingSpaceRequired);
                }
            }
            else if(numTrucks > kMaxFoodTrucksToSpawn)
            {
                diff = (kMaxFoodTrucksToSpawn - numTrucks);
            }
            else if(numLots < kMinWideParkingSpaceRequired)
            {
                diff = (numLots - kMinWideParkingSpaceRequired);
            }

            if (diff > (0) && numLots > 0)
            {
                Sims3.Gameplay.Core.Lot parkingLot = RandomUtil.GetRandomObjectFromList(parkingLots);
                parkingLots.Remove(parkingLot);

                AddTruckIntoWorld(parkingLot);
            }

            if (foodTruckList.Count > 0)
            {
                // Shuffled so the trucks sent away while diff is negative are a random pick; with
                // diff -2 and a single truck, only that one is ended.
                RandomUtil.RandomizeListOfObjects(foodTruckList);
                foreach (FoodTruck ft in foodTruckList)
                {
                    if (diff < (0))
                    {
                        ft.EndService();
                        ++diff;
                        continue;
                    }

                    // A lot taken here or by the spawn above is removed from parkingLots, so no
                    // two trucks are sent to the same lot in one call; a truck stays put when no
                    // lot is left.
                    if(ft.MoveToNewLot() && parkingLots.Count > 0)
                    {
                        Sims3.Gameplay.Core.Lot newParkLot = RandomUtil.GetRandomObjectFromList(parkingLots);
                        parkingLots.Remove(newParkLot);
                        ft.RouteToNewLot(newParkLot);
                    }
                }
            }
        }

        [TunableComment("Range:  int  Description:  Min Num Wide Parking Space Required")]
        [Tunable]
        static int kMinWideParkingSpaceRequired =3;

        [TunableComment("Range:  int  Description:  Max Number of Food Trucks To Cretae")]
        [Tunable]
        static int kMaxFoodTrucksToSpawn =2;

        private static FoodTruck AddTruckIntoWorld(Sims3.Gameplay.Core.Lot lot)
        {
            FoodTruck foodTruck = GlobalFunctions.CreateObjectOutOfWorld("carTruckFood", ProductVersion.EP3) as FoodTruck;
            if (foodTruck == null)
            {
                return null;
            }

            Matrix44 parkingSpotForCar = new Matrix44();
            // The lot's street parking spot is the point searched around and gives the facing the
            // truck is placed with.
            lot.StreetParking.GetParkingSpotForCar(foodTruck, ref parkingSpotForCar);

            Vector3[] carPlacementRandomArray;
            Quaternion[] carPlacementRandomArray2;

            // Looks for a road position off screen within 150 of that spot; on success the truck
            // appears at the first result and starts driving to the lot, otherwise it is
            // destroyed.
            if(World.FindPlaceOnRoadOffScreen(foodTruck.Proxy, parkingSpotForCar.pos.V3, FindPlaceOnRoadOption.kNone, 150f, out carPlacementRandomArray, out carPlacementRandomArray2))
            {
                foodTruck.PlaceAt(carPlacementRandomArray[0], parkingSpotForCar.at.V3, null);
                foodTruck.BeginRoute(lot);
            }
            else
            {
                foodTruck.Destroy();
            }

            return foodTruck;
        }
    }
}
