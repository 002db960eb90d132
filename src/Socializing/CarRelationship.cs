/*
 * Tracks a sim's liking for a vehicle. The starting value is interpolated from the vehicle's
 * price, and every boost first applies time decay and then clamps to 0..100. The decay rate is
 * lower for sims with the vehicle enthusiast trait. Once decay takes liking to zero or below, a
 * zero-delay alarm removes the relationship, and the sim's id is also cleared from the vehicle.
 * Saves that stored mCarDesc are read into the shared description field.
 */
using System;

using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;


namespace Sims3.Gameplay.Socializing
{
	public class CarRelationship : GameObjectRelationship
	{
		private CarRelationship()
		{
		}

		public CarRelationship(SimDescription simDesc, Vehicle vehicle)
			: base(simDesc, vehicle)
		{
		}

		/// <summary>
		/// Saved data under the field name mCarDesc is routed into this method. A null value keeps
		/// the current description.
		/// </summary>
		[SimIFace.LoadField("mCarDesc")]
		public void LoadOldCarDesc(CarDescription value)
		{
			// Backwards compatibility in case we loaded old cars
			if (value != null)
			{
				mGameObjectDesc = value;
			}
		}

		protected override GameObjectDescription GetNewDescription(IGameObject gameObject)
		{
			// Any object that is not a Vehicle gets no description.
			Vehicle vehicle = gameObject as Vehicle;
			if (vehicle == null)
			{
				return null;
			}

			return new CarDescription(vehicle);
		}

		protected override void InitializeLiking(IGameObject gameObject)
		{
			float cost = gameObject.Cost;
			if (cost <= kMinimumCost)
			{
				mLiking = kMinCarRelationshipStartingValue;
			}
			else if (cost >= kMaximumCost)
			{
				mLiking = kMaxCarRelationshipStartingValue;
			}
			else
			{
				// Liking rises linearly with price between the two cost bounds. For example, cost
				// 50500 gives 49500 / 99000 = 0.5, then 0.5 * 40 + 10 = 30.
				mLiking = kMinCarRelationshipStartingValue +
					((cost - kMinimumCost) / (kMaximumCost - kMinimumCost) * (kMaxCarRelationshipStartingValue - kMinCarRelationshipStartingValue));
			}
		}

		public override void BoostLtr(float ltrDelta)
		{
			mLiking += ltrDelta;
			// Decay runs after the delta is added and before clamping. If the sum minus decay
			// reaches zero, removal is still scheduled, even though the clamp then stores 0.
			UpdateLtrDecay();

			mLiking = MathUtils.Clamp(mLiking, 0, 100);
		}

		protected override void UpdateLtrDecay()
		{
			float elapsedDays = SimClock.ElapsedTime(TimeUnit.Days, mLastUpdate);
			// Intervals under 0.01 days keep the old timestamp, so elapsed time accumulates until
			// it exceeds the threshold.
			if (elapsedDays > 0.01f)
			{
				float ltrDecayPerDay = (mSimDesc.TraitManager.HasElement(TraitNames.VehicleEnthusiast) ? kLtrDecayPerDayForEnthusiast : kLtrDecayPerDay);
				mLiking -= elapsedDays * ltrDecayPerDay;

				mLastUpdate = SimClock.CurrentTime();

				if (mLiking <= 0)
				{
					// Removal goes through a zero-second alarm instead of running inside this
					// call. The alarm is not saved with the game.
					AlarmManager.Global.AddAlarm(0, TimeUnit.Seconds, RemoveRelationship, "Remove Car Relationship", AlarmType.NeverPersisted, null);
				}
			}
		}

		protected override void RemoveRelationship()
		{
			base.RemoveRelationship();

			// The sim's id is cleared only when the described object is still a Vehicle.
			if (mGameObjectDesc.GameObject is Vehicle)
			{
				((Vehicle)mGameObjectDesc.GameObject).ClearSimDescription(mSimDesc.SimDescriptionId);
			}
		}

		[Tunable, TunableComment("Range:  0 - 1  Description:  Ltr decay for vehicles per day of sim time.")]
		private static float kLtrDecayPerDay = 5.0f;
		[Tunable, TunableComment("Range:  0 - 1  Description:  Ltr decay for vehicles per day of sim time as a vehicle enthusiast.")]
		private static float kLtrDecayPerDayForEnthusiast = 3.0f;
		[Tunable, TunableComment("Range:  0 - 1  Description:  Ltr boost per ride for vehicles.")]
		public static float kLtrBoostPerRide = 1f;
		[Tunable, TunableComment("Range:  0 - 1  Description:  Ltr boost per ride for vehicles as a vehicle enthusiast.")]
		public static float kLtrBoostPerRideForEnthusiast = 1.5f;

		/// <summary>
		/// These bounds and the cost limits feed the price interpolation in InitializeLiking.
		/// </summary>
		[Tunable, TunableComment("Range:  0 - 100  Description:  Minimumum value for a car relationship to start at.(Linear interpolation for price between kMinimumCost and kMaximumCost)")]
		private static float kMinCarRelationshipStartingValue = 10;
		[Tunable, TunableComment("Range:  0 - 100  Description:  Maximum value for a car relationship to start at. (Linear interpolation for price between kMinimumCost and kMaximumCost)")]
		private static float kMaxCarRelationshipStartingValue = 50;
		[Tunable, TunableComment("Range:  0-?  Description:  Minimum car price for interpolation.")]
		private static int kMinimumCost = 1000;
		[Tunable, TunableComment("Range:  0-?  Description:  Maximum car price for interpolation.")]
		private static int kMaximumCost = 100000;
	}
}
