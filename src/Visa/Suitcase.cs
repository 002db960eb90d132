/*
 * Defines a suitcase that sims can hold in their inventory and carry by hand, naming the carry
 * model, its product version and the routing radius to use while carrying it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;

namespace Sims3.Gameplay.Visa
{
	public class Suitcase : GameObject, ICarryable, IBaseCarryable, IHasRouteRadius, ICarryDestroyOnPutDown, ICarryableHasProductVersion, INonPurgeableFromNPCInventory
	{
		public override void OnStartup()
		{
			// Registers the suitcase as a sim inventory item and flags it as not stacking, before
			// base startup runs.
			AddComponent<ItemComponent>(ItemComponent.SimInventoryItem);
			AddFlags(FlagField.DoesNotStack);
			base.OnStartup();
		}

		public float CarryRouteToObjectRadius => 1f;

		public string CarryModelName => "suitcaseVintage";

		/// <summary>
		/// Tells the game which product version the carry model name belongs to.
		/// </summary>
		public ProductVersion CarryProductVersion => ProductVersion.EP10;
	}
}
