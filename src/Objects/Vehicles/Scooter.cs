/*
 * Defines a scooter as a kind of adult bicycle. It keeps the bicycle's routing behavior and
 * supplies its own tuning, looping route sound, sitting posture name, head and tail light effects
 * and no-parking notice text. It withholds the environmental buff, limits NPC use to one world and
 * lets the object be packed when a household moves. The rockabilly variant inherits all of that
 * and changes only its tuning block and engine sound.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Skills;
using Sims3.UI;


namespace Sims3.Gameplay.Objects.Vehicles
{
	public class Scooter : AdultBicycle
	{
		/// <summary>
		/// Each class declares its own tunable block so its routing values can be tuned apart from
		/// the base bicycle's; the CarTuning override is what hands it out.
		/// </summary>
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return Scooter.kCarTuning;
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

		public override bool IsPermittedForNPCUseInCurrentWorld()
		{
			// NPCs may use scooters only when the current world equals this single enum value;
			// every other world returns false.
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			return currentWorld == (WorldName)140106576;
		}

		protected override string GetLocalizedNoPlaceToParkTnsText()
		{
			return Localization.LocalizeString("Gameplay/Objects/Vehicles/Scooter:NoBikeRacksTns", new object[0]);
		}

		protected override string GetHeadlightVfxName()
		{
			return "ep1ScooterHeadLight";
		}

		protected override string GetTaillightVfxName()
		{
			return "ep1ScooterTailLight";
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}
	}

	public class ScooterRockabilly : Scooter
	{
		[Tunable]
		private static Vehicle.CarTunables kCarTuning = new Vehicle.CarTunables();

		public override Vehicle.CarTunables CarTuning
		{
			get
			{
				return ScooterRockabilly.kCarTuning;
			}
		}

		protected override string GetRouteSoundSpecString()
		{
			return "veh_scooter_flair_loop";
		}
	}
}
