/*
 * Binds this type to a private static SeedSpawnerTuning, so its rarity chances and quality bounds
 * can be tuned without touching sibling spawners.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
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
	public class SeedSpawnerRare3 : SeedSpawnerRarity
	{
		/// <summary>
		/// Defaults come straight from SeedSpawnerTuning; any lean toward one rarity has to be set
		/// in tuning data.
		/// </summary>
		[Tunable]
		static SeedSpawnerTuning kTuningSeedSpawner = new SeedSpawnerTuning();

		public override SeedSpawnerTuning TuningSeedSpawner { get { return kTuningSeedSpawner; } }
	}
}
