/*
 * Concrete France spawner that supplies a static LocationSeedSpawnerTuning, which carries both the
 * force-native chance and the nested seed tuning that the base classes read.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Interactions;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Situations;

namespace Sims3.Gameplay.Objects.Gardening
{
	public class SeedSpawnerFrance1 : FranceSeedSpawner
	{
		/// <summary>
		/// Each spawner type has its own instance, so the native chance and the rarity chances here
		/// can be tuned apart from all other spawners.
		/// </summary>
		[Tunable]
		static LocationSeedSpawner.LocationSeedSpawnerTuning kTuningLocationSeedSpawner = new LocationSeedSpawnerTuning();
		public override LocationSeedSpawnerTuning TuningLocationSeedSpawner { get { return kTuningLocationSeedSpawner; } }
	}
}
