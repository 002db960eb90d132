/*
 * Defines the child-only broom variant on top of MagicBroom. It swaps in a training footprint
 * shape and a single training effect used for both short and long rides. It also has its own
 * environment and CarTunables statics, which the tuning properties return instead of MagicBroom's
 * defaults. Its age rule admits only child sims, which in turn gates inventory storage,
 * CanBeUsedBy and the arena proxy tests.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Routing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class ChildMagicBroom : MagicBroom, IOwnableVehicle
	{
		/// <summary>
		/// Hashed once when the class initialises. FootprintOn and FootprintOff pass this hash in
		/// place of the base broom shape, so base calls such as PlaceAt, OnCreation and
		/// OnRouteFinished toggle the training shape instead.
		/// </summary>
		public static uint sFootprintChildHash = ResourceUtils.HashString32("magicBroomTraining_ftp_pathingPlacementShape");

		// Disable training footprint.
		public override bool FootprintOff()
		{
			return base.DisableFootprint(sFootprintChildHash);
		}
		// Enable training footprint.
		public override bool FootprintOn()
		{
			return base.EnableFootprint(sFootprintChildHash);
		}

		[TunableComment("Environment tuning for the child broom"), Tunable]
		public static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();
		[Tunable]
		[TunableComment("CarTunables for the child broom")]
		public static CarTunables kBroomTuning = new CarTunables();

		public override string BroomVfxName
		{
			get { return "ep7BroomTraining_main"; }
		}
		public override string BroomLongVfxName
		{
			get { return "ep7BroomTraining_main"; }
		}

		protected override bool ValidAgeToUse(CAS.SimDescription desc, bool bIgnoreCanDrive)
		{
			// Admits only children, so teens and older sims cannot ride, store or set this broom
			// as preferred.
			return desc.Child;
		}

		public override GameObject.EnvironmentMotive EnvironmentTuning
		{
			get
			{
				return kEnvironmentTuning;
			}
		}
		public override CarTunables CarTuning
		{
			get
			{
				return kBroomTuning;
			}
		}
	}
}
