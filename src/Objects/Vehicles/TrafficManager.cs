/*
 * Spawns driverless NPC cars in downtown worlds in proportion to how many objects of each tuned
 * type exist on lots. ParseTrafficTuning loads per-type car ranges with time windows, chosen by
 * processor level. StartSimulating then starts a background task that wakes every half hour to
 * hour of game time. On each pass, the task compares the live generated-car count for a type with
 * the range times the objects counted so far, and may spawn a car on each lot. Each spawned car is
 * placed off screen near the lot's street parking and drives around for a while. The Increment and
 * Decrement count methods keep the counts keyed by type name.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
namespace Sims3.Gameplay.Objects.Vehicles
{
	public class TrafficManager
	{
		[Persistable(false)]
		public class UpdateTrafficTask : ScriptTask
		{
			public override void Simulate()
			{
				try
				{
					// Loops until the task is reset. The ResetException handler below ends the
					// task quietly.
					while (true)
					{
						// While disabled, traffic is skipped but food trucks keep updating on the
						// same schedule.
						if (!Enabled)
						{
							FoodTruckManager.Update();
							Simulator.Sleep((uint)SimClock.ConvertToTicks(RandomUtil.GetFloat(kTrafficCheckTime[0], kTrafficCheckTime[1]), TimeUnit.Hours));
							continue;
						}
						List<Lot> lots = new List<Lot>();
						foreach (Lot lot in LotManager.AllLots)
						{
							// Lots whose LotId is ulong.MaxValue are left out of the pass.
							if (lot.LotId != ulong.MaxValue)
							{
								lots.Add(lot);
							}
						}
						// Running object total per type for this pass. It builds up lot by lot, so
						// later lots compare against a higher target.
						PairedListDictionary<Type, int> objectCounts = new PairedListDictionary<Type, int>();
						foreach (Type lotType in GeneratedTrafficTuning.sLotTuning.Keys)
						{
							if (!Enabled)
							{
								break;
							}
							int[] carRange = GeneratedTrafficTuning.GetCarRange(lotType);
							if (Math.Max(carRange[0], carRange[1]) > 0)
							{
								// One random cars-per-object value is drawn per type per pass and
								// shared by all lots.
								int carsPerObject = RandomUtil.GetInt(carRange[0], carRange[1]);
								foreach (Lot lot in lots)
								{
									if (!Enabled)
									{
										break;
									}
									int objectCount = (int)Sims3.SimIFace.Queries.CountObjects(lotType, lot.LotId);
									if (objectCount > 0)
									{
										int generatedCount = 0;
										if (TrafficManager.sGeneratedCarCount != null)
										{
											TrafficManager.sGeneratedCarCount.TryGetValue(lotType.ToString(), out generatedCount);
										}
										if (!objectCounts.ContainsKey(lotType))
										{
											objectCounts.Add(lotType, 0);
										}
										objectCounts[lotType] += objectCount;
										// Example: 2 cars per object, 1 object on the first lot
										// and 3 on the second gives targets of 2 and then 8
										// against the generated count. At most one car is spawned
										// per lot per type in a pass.
										if (generatedCount < carsPerObject * objectCounts[lotType])
										{
											CarNpcWithNoDriver car = GlobalFunctions.CreateObjectOutOfWorld("CarTaxiLightweight", ProductVersion.EP3) as CarNpcWithNoDriver;
											if (car != null)
											{
												Matrix44 mat = default(Matrix44);
												// The parking spot is only used to find a position
												// near the lot. It is freed again below whether or
												// not the car is placed.
												if (lot.StreetParking.GetParkingSpotForCar(car, ref mat))
												{
													Vector3[] positions;
													Quaternion[] orientations;
													// Searches for an off-screen road position within
													// 100 units of the parking spot. If none is found,
													// the car is destroyed.
													if (World.FindPlaceOnRoadOffScreen(car.Proxy, mat.pos.V3, FindPlaceOnRoadOption.None, 100f, out positions, out orientations))
													{
														car.GeneratingClassName = lotType.ToString();
														car.PlaceAt(positions[0], mat.at.V3, null);
														car.DriveAroundFor(RandomUtil.GetFloat(kCarDriveAroundTimeRange[0], kCarDriveAroundTimeRange[1]), TimeUnit.Hours);
													}
													else
													{
														car.Destroy();
													}
													lot.StreetParking.FreeParkingSpotForCar(car);
													// Waits after each attempt that got a parking
													// transform, to spread spawns over time.
													Simulator.Sleep((uint)RandomUtil.GetInt(kAfterSpawnWaitTime[0], kAfterSpawnWaitTime[1]));
												}
												else
												{
													car.Destroy();
												}
											}
										}
									}
								}
							}
						}
						FoodTruckManager.Update();
						uint ticks = (uint)SimClock.ConvertToTicks(RandomUtil.GetFloat(kTrafficCheckTime[0], kTrafficCheckTime[1]), TimeUnit.Hours);
						Simulator.Sleep(ticks);
					}
				}
				catch (ResetException)
				{
				}
			}
		}
		[Tunable]
		[TunableComment("Range in sim minutes a car will wait before routing to a new location.")]
		public static float[] kCarWaitingTimeRange = new float[]
		{
			5f,
			10f
		};

		[Tunable]
		[TunableComment("Range in sim hours that a car will drive around for before getting destroyed.")]
		public static float[] kCarDriveAroundTimeRange = new float[]
		{
			0.5f,
			1f
		};

		[Tunable]
		[TunableComment("Range in sim hours that the traffic manager update will fire to create new cars for lots.")]
		public static float[] kTrafficCheckTime = new float[]
		{
			0.5f,
			1f
		};

		[Tunable]
		[TunableComment("Random range in ticks that the simulator sleeps after creating a car.  Setting this range to be too small will cause choppy performance; setting it too high will cause cars to be created too slowly.")]
		public static int[] kAfterSpawnWaitTime = new int[]
		{
			100,
			100
		};

		/// <summary>
		/// Live count of generated cars per type name. It stays null until the first increment.
		/// </summary>
		public static PairedListDictionary<string, int> sGeneratedCarCount = null;

		/// <summary>
		/// Checked before each pass and between types and lots, so clearing it stops a pass partway
		/// through.
		/// </summary>
		public static bool Enabled = true;

		public static TrafficManager Singleton;

		[Persistable(false)]
		private ObjectGuid mUpdateTrafficTask = ObjectGuid.InvalidObjectGuid;

		private AlarmHandle mTrafficUpdateAlarm = AlarmHandle.kInvalidHandle;

		public class GeneratedTrafficTuning
		{
			private int mMinCarCount;

			private int mMaxCarCount;

			private float mStartTime;

			private float mEndTime;

			public float StartTime
			{
				get
				{
					return this.mStartTime;
				}
			}

			public float EndTime
			{
				get
				{
					return this.mEndTime;
				}
			}

			public int[] CarRange
			{
				get
				{
					return new int[]
					{
						this.mMinCarCount,
						this.mMaxCarCount
					};
				}
			}

			public static Dictionary<Type, List<TrafficManager.GeneratedTrafficTuning>> sLotTuning;

			public GeneratedTrafficTuning(XmlDbRow row)
			{
				this.mStartTime = row.GetFloat("StartTime", 0f);
				this.mEndTime = row.GetFloat("EndTime", 0f);
				// High and Ultra processors read the MaxSpec columns and Medium reads MidSpec. Any
				// other level reads MinSpec.
				switch (DeviceConfig.GetProcessorLevel())
				{
				case DeviceConfig.ProcessorLevel.High:
				case DeviceConfig.ProcessorLevel.Ultra:
					this.mMinCarCount = row.GetInt("MaxSpec_MinCars", 0);
					this.mMaxCarCount = row.GetInt("MaxSpec_MaxCars", 0);
					return;
				case DeviceConfig.ProcessorLevel.Medium:
					this.mMinCarCount = row.GetInt("MidSpec_MinCars", 0);
					this.mMaxCarCount = row.GetInt("MidSpec_MaxCars", 0);
					return;
				}
				this.mMinCarCount = row.GetInt("MinSpec_MinCars", 0);
				this.mMaxCarCount = row.GetInt("MinSpec_MaxCars", 0);
			}

			public static void Parse()
			{
				XmlDbData data = XmlDbData.ReadData("Traffic");
				XmlDbTable table = data.Tables["EP3"];
				// A row with an empty ObjectInterfaceName reuses the last named class, so the rows
				// after a named row add time windows to that same type.
				string className = string.Empty;
				foreach (XmlDbRow row in table.Rows)
				{
					string name = row.GetString("ObjectInterfaceName");
					if (!string.IsNullOrEmpty(name))
					{
						className = name;
					}
					if (TrafficManager.GeneratedTrafficTuning.sLotTuning == null)
					{
						TrafficManager.GeneratedTrafficTuning.sLotTuning = new Dictionary<Type, List<TrafficManager.GeneratedTrafficTuning>>();
					}
					Type type = Type.GetType(className);
					if (!TrafficManager.GeneratedTrafficTuning.sLotTuning.ContainsKey(type))
					{
						TrafficManager.GeneratedTrafficTuning.sLotTuning.Add(type, new List<TrafficManager.GeneratedTrafficTuning>());
					}
					TrafficManager.GeneratedTrafficTuning.sLotTuning[type].Add(new TrafficManager.GeneratedTrafficTuning(row));
				}
			}

			public static int[] GetCarRange(Type objectClass)
			{
				List<TrafficManager.GeneratedTrafficTuning> tunings;
				if (!TrafficManager.GeneratedTrafficTuning.sLotTuning.TryGetValue(objectClass, out tunings))
				{
					// An untuned type, or a time outside every window, gives {0,0}. The update
					// loop skips any type whose range maximum is not above 0.
					return new int[2];
				}
				foreach (TrafficManager.GeneratedTrafficTuning tuning in tunings)
				{
					// The first tuning in file order whose time window contains the current time
					// wins.
					if (SimClock.IsTimeBetweenTimes(tuning.StartTime, tuning.EndTime))
					{
						return tuning.CarRange;
					}
				}
				return new int[2];
			}
		}

		public static void Startup()
		{
			TrafficManager.Singleton = new TrafficManager();
		}

		public static void Shutdown()
		{
			if (TrafficManager.Singleton != null)
			{
				Simulator.DestroyObject(TrafficManager.Singleton.mUpdateTrafficTask);
				TrafficManager.Singleton = null;
			}
		}

		public static void StartSimulating()
		{
			// The update task only runs when that expansion is installed and the world is a
			// downtown world. In any other world, Shutdown passes an unset guid to DestroyObject.
			if (GameUtils.IsInstalled(ProductVersion.EP3) && GameUtils.IsDowntownWorld())
			{
				TrafficManager.Singleton.mUpdateTrafficTask = Simulator.AddObject(new TrafficManager.UpdateTrafficTask());
			}
		}

		public static void ParseTrafficTuning()
		{
			TrafficManager.GeneratedTrafficTuning.Parse();
		}

		public static void DecrementGeneratingClassNameCount(string className)
		{
			// An unknown or never-counted name is ignored, so it never gets a negative entry.
			if (TrafficManager.sGeneratedCarCount != null && TrafficManager.sGeneratedCarCount.ContainsKey(className))
			{
				TrafficManager.sGeneratedCarCount[className] = TrafficManager.sGeneratedCarCount[className] - 1;
			}
		}

		public static void IncrementGeneratingClassNameCount(string className)
		{
			if (TrafficManager.sGeneratedCarCount == null)
			{
				TrafficManager.sGeneratedCarCount = new PairedListDictionary<string, int>();
			}
			if (!TrafficManager.sGeneratedCarCount.ContainsKey(className))
			{
				TrafficManager.sGeneratedCarCount.Add(className, 0);
			}
			TrafficManager.sGeneratedCarCount[className] = TrafficManager.sGeneratedCarCount[className] + 1;
		}
	}
}
