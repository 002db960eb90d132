/*
 * Defines three France seed spawner variants that differ only in having separate tunable
 * LocationSeedSpawnerTuning objects. Each variant overrides TuningLocationSeedSpawner to give the
 * inherited spawner logic its own static, so the three can be tuned apart while sharing all
 * behavior.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.UI;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.Objects.Gardening
{
	/// <summary>
	/// France Object seed spawners, each with its own location seed spawner tuning.
	/// </summary>
    public class SeedSpawnerFrance2 : FranceSeedSpawner
	{
		/// <summary>
		/// Holds one static instance per class. It is default-built and remains so unless tuning
		/// data sets it.
		/// </summary>
		[Tunable]
		private static LocationSeedSpawner.LocationSeedSpawnerTuning kTuningLocationSeedSpawner = new LocationSeedSpawner.LocationSeedSpawnerTuning();

		/// <summary>
		/// Returns this class's own static, never a sibling's, so changing one variant's tuning
		/// leaves the others untouched.
		/// </summary>
		public override LocationSeedSpawner.LocationSeedSpawnerTuning TuningLocationSeedSpawner
		{
			get { return SeedSpawnerFrance2.kTuningLocationSeedSpawner; }
		}
	}
	public class SeedSpawnerFrance3 : FranceSeedSpawner
	{
		/// <summary>
		/// This is separate from the fields of the other two France variants even though it has the
		/// same name, because each class declares its own static.
		/// </summary>
		[Tunable]
		private static LocationSeedSpawner.LocationSeedSpawnerTuning kTuningLocationSeedSpawner = new LocationSeedSpawner.LocationSeedSpawnerTuning();

		/// <summary>
		/// Names the class explicitly, which makes clear which variant's tuning is returned.
		/// </summary>
		public override LocationSeedSpawner.LocationSeedSpawnerTuning TuningLocationSeedSpawner
		{
			get { return SeedSpawnerFrance3.kTuningLocationSeedSpawner; }
		}
	}
	public class SeedSpawnerFrance4 : FranceSeedSpawner
	{
		/// <summary>
		/// Like its siblings, this field is its own static and is tuned on its own.
		/// </summary>
		[Tunable]
		private static LocationSeedSpawner.LocationSeedSpawnerTuning kTuningLocationSeedSpawner = new LocationSeedSpawner.LocationSeedSpawnerTuning();

		/// <summary>
		/// Returns SeedSpawnerFrance4's tuning alone.
		/// </summary>
		public override LocationSeedSpawner.LocationSeedSpawnerTuning TuningLocationSeedSpawner
		{
			get { return SeedSpawnerFrance4.kTuningLocationSeedSpawner; }
		}
	}
}
