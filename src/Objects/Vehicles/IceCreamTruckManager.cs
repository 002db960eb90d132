/*
 * Runs the ice cream trucks on a repeating script task that calls Update on the shared instance
 * and then sleeps 300 between calls. Startup creates that instance and the task, except on
 * vacation or in the future world. It also seeds the truck list from trucks already in the world.
 * Outside winter and inside operating hours, Update adds trucks up to the cap. It ends service for
 * idle trucks once hours close or in winter. For each truck ready to move, it scores lots as
 * distance minus bonuses and sends the truck to the best lot not in that truck's recent-lot queue.
 * The lot list and its bonuses are built once per Update and shared by all trucks, but scores are
 * recomputed for each truck.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Objects.Vehicles
{
    public class IceCreamTruckManager
    {
        /// <summary>
        /// Null before Startup and after Shutdown. The task dereferences it on every loop.
        /// </summary>
        public static IceCreamTruckManager Singleton;

        [PersistableAttribute(false)]
        public class UpdateIceCreamTruckTask : ScriptTask
        {
            public override void Simulate()
            {
                try
                {
                    // Runs until a ResetException unwinds the loop; the exception is caught, so
                    // the task simply ends.
                    while (true)
                    {
                        Singleton.Update();
                        Simulator.Sleep(300u);
                    }
                }
                catch (ResetException)
                {
                }
            }
        }

        /// <summary>
        /// mDistanceReduction comes from lot traits and is the same for every truck; mScore is
        /// distance minus that reduction for one truck.
        /// </summary>
        public class LotData
        {
            public Lot mLot;

            public float mScore;

            public float mDistanceReduction;

            public LotData(Lot lot)
            {
                mLot = lot;
            }
        }

        /// <summary>
        /// Orders by ascending score so the lowest score, the nearest lot after bonuses, sorts
        /// first. Returns 0 only for the same entry.
        /// </summary>
        private class LotDataComparer : IComparer<LotData>
        {
            public int Compare(LotData l1, LotData l2)
            {
                if (l1.Equals(l2))
                {
                    return 0;
                }
                if (!(l1.mScore > l2.mScore))
                {
                    return -1;
                }
                return 1;
            }
        }

        [Tunable]
        [TunableComment("Range: 1 - +numbers  Description:  The number of unique lots the ice cream truck must visit before it can consider the same lot again. If there are not enough lots in the world, this is ignored.")]
        public static int kTruckQueueSize = 5;

        [TunableComment("Range: +numbers Description:  If this lot is a park, we reduce the disatnce to the lot by this amount.")]
        [Tunable]
        public static int kParkLotDistanceReduction = 10;

        [TunableComment("Range: +numbers Description:  For every kid on this lot we reduce the disatnce to the lot by this amount.")]
        [Tunable]
        public static int kKidsLotDistanceReduction = 10;

        [Tunable]
        [TunableComment("Range: +numbers Description:  If this lot has a school and it is after school hours, we reduce the disatnce to the lot by this amount.")]
        public static int kSchoolLotDistanceReduction = 10;

        [TunableComment("Range: +numbers Description:  If this lot the selectable sims home lot, we reduce the disatnce to the lot by this amount.")]
        [Tunable]
        public static int kSelectableSimLotDistanceReduction = 10;

        [TunableComment("Range:  int  Description:  Max Number of IceCream Trucks To Create")]
        [Tunable]
        private static int kMaxIceCreamTrucksToSpawn = 1;

        /// <summary>
        /// Index 0 is the opening hour and index 1 the closing hour, as read by Update.
        /// </summary>
        [Tunable]
        [TunableComment("The hours of the day ice cream trucks will operation.  First number represents opening hour, second closing hour.")]
        public static int[] kHoursOfOperation = new int[2]
        {
            10,
            18
        };

        [Tunable]
        [TunableComment("The hours of the day ice cream trucks will operation in the summer.  First number represents opening hour, second closing hour.")]
        public static int[] kHoursOfOperationSummer = new int[2]
        {
            10,
            21
        };

        [PersistableAttribute(false)]
        private ObjectGuid mIceCreamTruckManager = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// Grows only when AddTruckIntoWorld places a truck and shrinks through TruckDisposed.
        /// </summary>
        private List<IceCreamTruck> mIceCreamTrucks;

        public static void Startup()
        {
            if (!GameUtils.IsOnVacation() && !GameUtils.IsFutureWorld())
            {
                Singleton = new IceCreamTruckManager();
                Singleton.mIceCreamTruckManager = Simulator.AddObject(new UpdateIceCreamTruckTask());
                Singleton.mIceCreamTrucks = new List<IceCreamTruck>(Queries.GetObjects<IceCreamTruck>());
            }
        }

        public static void Shutdown()
        {
            if (Singleton != null)
            {
                Simulator.DestroyObject(Singleton.mIceCreamTruckManager);
                Singleton = null;
            }
        }

        /// <summary>
        /// Skips null and world lots. Bonuses add up: a residential lot with an active household
        /// and two kids gets 2 × 10 + 10 = 30. A commercial lot gets the school bonus only if it
        /// has a school rabbit hole, its hours lookup succeeds and the current hour falls inside
        /// those hours.
        /// </summary>
        public void PopulateLotList(List<LotData> data)
        {
            foreach (Lot allLot in LotManager.AllLots)
            {
                if (allLot == null || allLot.IsWorldLot)
                {
                    continue;
                }
                LotData lotData = new LotData(allLot);
                data.Add(lotData);
                lotData.mDistanceReduction = 0f;
                float opening = 0f;
                float closing = 0f;
                if (allLot.LotType == LotType.Commercial && Bartending.TryGetHoursOfOperation(allLot, ref opening, ref closing) && SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, opening, closing) && allLot.CountObjects<ISchoolRabbitHole>() > 0)
                {
                    lotData.mDistanceReduction += kSchoolLotDistanceReduction;
                }
                if (allLot.Household != null)
                {
                    lotData.mDistanceReduction += (float)allLot.Household.GetNumberOfKids() * kKidsLotDistanceReduction;
                    if (allLot.Household.IsActive)
                    {
                        lotData.mDistanceReduction += kSelectableSimLotDistanceReduction;
                    }
                }
                switch (allLot.CommercialLotSubType)
                {
                    case CommercialLotSubType.kEP5_CafePark:
                    case CommercialLotSubType.kEP5_PubPark:
                    case CommercialLotSubType.kEP5_GrillPark:
                    case CommercialLotSubType.kEP5_GeneralPark:
                    case CommercialLotSubType.kEP12_PizzaPark:
                        lotData.mDistanceReduction += kParkLotDistanceReduction;
                        break;
                }
            }
        }

        public void PopulateLotListDistanceAndScore(IceCreamTruck truck, List<LotData> data)
        {
            foreach (LotData datum in data)
            {
                // Residential lots with no sims get the maximum score so they sort last. Otherwise
                // a lot 50 away with a reduction of 30 scores 20.
                if (datum.mLot.IsResidentialLot && datum.mLot.GetSimsCount() <= 0)
                {
                    datum.mScore = float.MaxValue;
                }
                else
                {
                    datum.mScore = truck.GetDistanceToObject(datum.mLot) - datum.mDistanceReduction;
                }
            }
        }

        public void Update()
        {
            // In winter no trucks are added and idle trucks end service.
            bool flag = SeasonsManager.Enabled && SeasonsManager.CurrentSeason == Season.Winter;
            int[] array = (SeasonsManager.Enabled && SeasonsManager.CurrentSeason == Season.Summer) ? kHoursOfOperationSummer : kHoursOfOperation;
            // At most one truck is added per Update call.
            if (!flag && mIceCreamTrucks.Count < kMaxIceCreamTrucksToSpawn && SimClock.IsTimeBetweenTimes(array[0], array[1]))
            {
                AddTruckIntoWorld();
            }
            List<LotData> list = null;
            foreach (IceCreamTruck mIceCreamTruck in mIceCreamTrucks)
            {
                // A truck that is routing or flagged keeps going after hours and is checked again
                // on later calls.
                if ((flag || !SimClock.IsTimeBetweenTimes(array[0], array[1])) && !mIceCreamTruck.IsRoutingToLot && !mIceCreamTruck.Flagged)
                {
                    mIceCreamTruck.EndService();
                }
                else if (mIceCreamTruck.MoveToNewLot())
                {
                    // The list is built lazily, so no lot scan happens when no truck needs to
                    // move.
                    if (list == null)
                    {
                        list = new List<LotData>();
                        PopulateLotList(list);
                    }
                    PopulateLotListDistanceAndScore(mIceCreamTruck, list);
                    RouteToNextBestSpot(mIceCreamTruck, list);
                }
            }
        }

        /// <summary>
        /// With no list, falls back to the nearest non-world lot by squared distance, which gives
        /// the same order without a square root. Otherwise, after sorting, it walks the lots until
        /// one passes the queue check.
        /// </summary>
        public void RouteToNextBestSpot(IceCreamTruck truck, List<LotData> data)
        {
            Lot lot = null;
            if (data == null)
            {
                float num = float.MaxValue;
                foreach (Lot allLot in LotManager.AllLots)
                {
                    if (!allLot.IsWorldLot)
                    {
                        float distanceToObjectSquared = truck.GetDistanceToObjectSquared(allLot);
                        if (distanceToObjectSquared < num)
                        {
                            num = distanceToObjectSquared;
                            lot = allLot;
                        }
                    }
                }
            }
            else
            {
                data.Sort(new LotDataComparer());
                int num2 = 0;
                do
                {
                    lot = data[num2++].mLot;
                    // Taking the last entry triggers the fallback to the best-scored lot without a
                    // queue check. With three lots where the first two are already queued, index 2
                    // is taken and replaced by data[0].
                    if (data.Count <= num2)
                    {
                        lot = data[0].mLot;
                        break;
                    }
                }
                while (!CheckIfInQueueAndAdd(truck, lot));
            }
            truck.RouteToNewLot(lot);
            truck.AddMapTags();
        }

        /// <summary>
        /// A lot already in the queue is rejected. Otherwise the oldest lot is dropped once the
        /// count exceeds kTruckQueueSize before the new one is added. With size 5, a queue of 6
        /// drops to 5 and goes back to 6.
        /// </summary>
        private bool CheckIfInQueueAndAdd(IceCreamTruck truck, Lot newLot)
        {
            if (truck.TruckQueue.Contains(newLot))
            {
                return false;
            }
            if (truck.TruckQueue.Count > kTruckQueueSize)
            {
                truck.TruckQueue.Dequeue();
            }
            truck.TruckQueue.Enqueue(newLot);
            return true;
        }

        /// <summary>
        /// The truck is created out of the world. The street parking spot of the first non-world
        /// lot is used as the reference point for finding an off-screen road position within 150.
        /// Only a placed truck is started, tagged and listed; otherwise it is destroyed, and the
        /// next Update tries again.
        /// </summary>
        private void AddTruckIntoWorld()
        {
            IceCreamTruck iceCreamTruck = GlobalFunctions.CreateObjectOutOfWorld("carTruckIceCream", ProductVersion.EP9, "Sims3.Gameplay.Objects.Vehicles.IceCreamTruck", null) as IceCreamTruck;
            if (iceCreamTruck == null)
            {
                return;
            }
            Lot lot = null;
            foreach (Lot allLot in LotManager.AllLots)
            {
                if (!allLot.IsWorldLot)
                {
                    lot = allLot;
                    break;
                }
            }
            Matrix44 outMatrix = default(Matrix44);
            iceCreamTruck.StreetParkingBeingUsed = lot.StreetParking;
            iceCreamTruck.StreetParkingBeingUsed.GetParkingSpotForCar(iceCreamTruck, ref outMatrix);
            Vector3[] positions;
            Quaternion[] orientations;
            if (World.FindPlaceOnRoadOffScreen(iceCreamTruck.Proxy, outMatrix.pos.V3, FindPlaceOnRoadOption.kNoRoadOffStart, 150f, out positions, out orientations))
            {
                iceCreamTruck.PlaceAt(positions[0], outMatrix.at.V3, null);
                iceCreamTruck.BeginRoute(lot);
                iceCreamTruck.AddMapTags();
                mIceCreamTrucks.Add(iceCreamTruck);
            }
            else
            {
                iceCreamTruck.Destroy();
            }
        }

        /// <summary>
        /// Both checks are needed because a truck can be disposed after Shutdown has cleared
        /// Singleton.
        /// </summary>
        public static void TruckDisposed(IceCreamTruck iceCreamTruck)
        {
            if (Singleton != null && Singleton.mIceCreamTrucks != null)
            {
                Singleton.mIceCreamTrucks.Remove(iceCreamTruck);
            }
        }
    }
}
