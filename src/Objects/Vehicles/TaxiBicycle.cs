/*
 * Defines a single-use taxi bicycle. When its route finishes, whether or not it succeeded, the
 * driver gets off, and releasing it destroys the object after the base release. The scooter taxi
 * keeps that behavior but uses its own tuning, withholds the environmental buff, and uses the
 * scooter sound and posture name.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class AdultTaxiBicycle : BaseAdultBicycle
	{
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return AdultTaxiBicycle.kCarTuning;
			}
		}

		public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
		{
			GetOut(Driver);
		}

		protected override void Release(bool fadeOut)
		{
			base.Release(fadeOut);
			Destroy();
		}
	}

	public class ScooterTaxi : AdultTaxiBicycle
	{
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return ScooterTaxi.kCarTuning;
			}
		}

		public override bool AddSavingTheEnvironmentBuff
		{
			get
			{
				return false;
			}
		}

		protected override string GetRouteSoundSpecString()
		{
			return "veh_scooter_loop";
		}

		protected override string GetVehiclePostureNameKey()
		{
			return "Gameplay/Actors/Postures:SittingOnScooter";
		}
	}
}
