/*
 * Defines a vacuum-styled broom that inherits the teen-or-above age rule from AdultMagicBroom and
 * keeps the base broom footprint. It replaces only its visual effects and tuning. Unlike the
 * default and training brooms, its short and long effect names differ. Its two tunable statics are
 * separate objects from MagicBroom's defaults, so editing one set of tuning leaves the others
 * unchanged.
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
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Objects.Vehicles
{
	public class FlyingVacuum : AdultMagicBroom
	{
		[Tunable]
		[TunableComment("Environment tuning for the flying vacuum")]
		public static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();
		[Tunable]
		[TunableComment("CarTunables for the flying vacuum")]
		public static CarTunables kBroomTuning = new CarTunables();

		public override string BroomVfxName
		{
			get
			{
				return "ep7BroomVacuum_main";
			}
		}
		public override string BroomLongVfxName
		{
			get
			{
				return "ep7BroomVacuumLong_main";
			}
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
