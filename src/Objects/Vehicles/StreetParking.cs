/*
 * Lays out ten roadside parking spots near a lot and records which car holds each one. The
 * constructor finds five road points and places two spots at each, 8 units apart along the road
 * direction. Spots already covered by a car are marked as taken. GetParkingSpotForCar claims a
 * block of free spots for a car and returns its transform, and it registers a disposal listener so
 * that deleting the car frees the block. FreeParkingSpotForCar clears the car's spots and removes
 * that listener.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using System.Collections.Generic;

using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class StreetParking
	{
		/// <summary>
		/// Holds one spot's placement and the id of the car in it. ObjectGuid.InvalidObjectGuid
		/// means the spot is free.
		/// </summary>
		private class ParkingSpot
		{
			public Vector3 Position;

			public Quaternion Orientation;

			public ObjectGuid ParkedCarId = ObjectGuid.InvalidObjectGuid;

			public CarService ParkedCar
			{
				get
				{
					// Looks the car up by id on each read, so nothing ties the spot to the car
					// object itself.
					return GameObject.GetObject<CarService>(this.ParkedCarId);
				}
			}

			public ParkingSpot(Vector3 pos, Quaternion orient)
			{
				this.Position = pos;
				this.Orientation = orient;
			}
		}

		private const uint kNumParkingSpots = 10u;

		private const uint kMaxParkingSpotsPerCar = 2u;

		private const float kParkingSpotSeparation = 8f;

		private StreetParking.ParkingSpot[] mParkingSpots;

		/// <summary>
		/// One disposal listener per claimed car, keyed by car id. It is only added when the car
		/// has none yet.
		/// </summary>
		private Dictionary<ObjectGuid, EventListener> mObjectIdToEventListenerDictionary = new Dictionary<ObjectGuid, EventListener>();

		public StreetParking(Vector3 origin)
		{
			Vector3[] positions;
			Quaternion[] orientations;
			// If no road points are found, mParkingSpots stays null and every other method treats
			// the lot as having no parking.
			if (World.FindPlacesOnRoad(null, null, origin, FindPlaceOnRoadOption.None, 5u, 16f, out positions, out orientations))
			{
				this.mParkingSpots = new StreetParking.ParkingSpot[kNumParkingSpots];
				for (uint placeIndex = 0u; placeIndex < 5u; placeIndex += 1u)
				{
					Matrix44 matrix = orientations[placeIndex].ToMatrix();
					for (uint spotOffset = 0u; spotOffset < 2u; spotOffset += 1u)
					{
						// The spot index is placeIndex*2+spotOffset, so road point 3 gives spots 6
						// and 7. Spot 7 lies 8 units back along that point's -Z axis.
						Vector3 vector = positions[placeIndex] + matrix.TransformVector(new Vector3(0f, 0f, -8f * spotOffset));
						vector.y = World.GetTerrainHeight(vector.x, vector.z, true);
						this.mParkingSpots[placeIndex * 2u + spotOffset] = new StreetParking.ParkingSpot(vector, orientations[placeIndex]);
						// Any car within 8 units of the spot at build time counts as parked there,
						// and the first one found is recorded.
						Car[] cars = Queries.GetObjects<Car>(vector, 8f);
						if (cars.Length > 0)
						{
							this.mParkingSpots[placeIndex * 2u + spotOffset].ParkedCarId = cars[0].ObjectId;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when the test point is land-connected to every spot. With no spots it
		/// returns true.
		/// </summary>
		public bool ParkingIsOnSamePieceOfLand(Vector3 testPosition)
		{
			bool result = true;
			if (this.mParkingSpots != null)
			{
				for (int i = 0; i < this.mParkingSpots.Length; i++)
				{
					if (!Terrain.ArePointsConnectedByLand(testPosition, this.mParkingSpots[i].Position))
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}

		public bool GetParkingSpotForCar(Car car, ref Matrix44 mat)
		{
			if (car == null || this.mParkingSpots == null)
			{
				return false;
			}
			uint numParkingSpotsOccupied = car.NumParkingSpotsOccupied;
			// Blocks start only at multiples of the car's size. A two-spot car can start at 0, 2,
			// 4, 6 or 8, so its block never straddles two road points.
			for (uint start = 0u; start < 10u; start += 1u)
			{
				if (start % numParkingSpotsOccupied == 0u && this.mParkingSpots[start].ParkedCarId == ObjectGuid.InvalidObjectGuid)
				{
					uint freeCount = 1u;
					uint index = start + 1u;
					// Counts free spots after the start. The scan stops at the first taken spot or
					// at the end of the array.
					while (freeCount < numParkingSpotsOccupied)
					{
						if (index >= 10u)
						{
							break;
						}
						if (this.mParkingSpots[index].ParkedCarId != ObjectGuid.InvalidObjectGuid)
						{
							break;
						}
						freeCount += 1u;
						index += 1u;
					}
					if (freeCount == numParkingSpotsOccupied)
					{
						// The car's transform comes from the block's first spot. Every spot in the
						// block is then claimed for the car.
						mat = this.mParkingSpots[start].Orientation.ToMatrix();
						mat.pos = this.mParkingSpots[start].Position.P4;
						uint spot = start;
						while (spot - start < numParkingSpotsOccupied)
						{
							this.mParkingSpots[spot].ParkedCarId = car.ObjectId;
							spot += 1u;
						}
						EventListener listener = EventTracker.AddListener(EventTypeId.kEventObjectDisposed, new ProcessEventDelegate(this.CarDeletedEventDelegate), null, car);
						if (!this.mObjectIdToEventListenerDictionary.ContainsKey(car.ObjectId))
						{
							this.mObjectIdToEventListenerDictionary.Add(car.ObjectId, listener);
						}
						return true;
					}
				}
			}
			// When no block is free, the method still returns true with spot 0's transform, so
			// callers always get a placement once spots exist.
			mat = this.mParkingSpots[0].Orientation.ToMatrix();
			mat.pos = this.mParkingSpots[0].Position.P4;
			return true;
		}

		public void FreeParkingSpotForCar(Car car)
		{
			if (car != null && this.mParkingSpots != null)
			{
				// Clears every spot holding this car, which covers each spot of a multi-spot
				// claim.
				for (int i = 0; i < 10L; i++)
				{
					if (this.mParkingSpots[i].ParkedCarId == car.ObjectId)
					{
						this.mParkingSpots[i].ParkedCarId = ObjectGuid.InvalidObjectGuid;
					}
				}
				EventListener listener;
				if (this.mObjectIdToEventListenerDictionary.TryGetValue(car.ObjectId, out listener))
				{
					EventTracker.RemoveListener(listener);
					this.mObjectIdToEventListenerDictionary.Remove(car.ObjectId);
				}
			}
		}

		private ListenerAction CarDeletedEventDelegate(Event e)
		{
			// A disposed object that is not a CarNpc is passed as null, which the free method
			// ignores.
			this.FreeParkingSpotForCar(e.TargetObject as CarNpc);
			return ListenerAction.Keep;
		}

		/// <summary>
		/// Draws each spot for 15 seconds: even spots red and odd spots blue, a green line along
		/// its facing, and a second circle 3 units higher.
		/// </summary>
		public void DebugDrawTimed()
		{
			if (this.mParkingSpots != null)
			{
				for (int i = 0; i < 10L; i++)
				{
					Vector3 p = this.mParkingSpots[i].Position;
					p.y += 0.1f;
					DebugDraw.DrawCircleTimed(p, 0.1f, (Color)((i % 2L == 0L) ? Color.Preset.Red : Color.Preset.Blue), 15f);
					DebugDraw.DrawLineTimed(p, p + this.mParkingSpots[i].Orientation.ToMatrix().TransformVector(Vector3.UnitZ), (Color)Color.Preset.Green, 15f);
					p.y += 3f;
					DebugDraw.DrawCircleTimed(p, 0.1f, (Color)((i % 2L == 0L) ? Color.Preset.Red : Color.Preset.Blue), 15f);
				}
			}
		}
	}
}
