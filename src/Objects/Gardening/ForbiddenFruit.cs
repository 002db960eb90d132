/*
 * A gardening item that can be planted or eaten. When it starts up without seed data, it takes the
 * data for the forbidden fruit tree. Eating it adds a buff before the base post-eat handling runs.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.Gardening
{
	public class ForbiddenFruit : PlantableNonIngredient, ICarryableHasProductVersion
	{
		public ProductVersion CarryProductVersion
		{
			get
			{
				return ProductVersion.EP1;
			}
		}
		public ForbiddenFruit()
		{
			this.mKey = "ForbiddenFruit";
		}
		public override IGameObject Copy(bool movingOut)
		{
			// The copy is built from this item's seed data and is then given that same data
			// reference again.
			ForbiddenFruit forbiddenFruit = PlantableNonIngredient.Create(this.mData) as ForbiddenFruit;
			if (forbiddenFruit != null)
			{
				forbiddenFruit.mData = this.mData;
			}
			return forbiddenFruit;
		}
		public override void OnStartup()
		{
			if (this.mData == null)
			{
				this.mData = PlantableNonIngredientData.GetSeedDataForName("ForbiddenFruitTree");
			}
			base.OnStartup();
		}
		protected override uint GetFootprintHash()
		{
			uint[] footprintNameHashes = base.GetFootprintNameHashes();
			// With no footprint names, the hash falls back to 0.
			if (footprintNameHashes.Length > 0)
			{
				return footprintNameHashes[0];
			}
			return 0u;
		}
		public override void PostEatNonIngredient(Sim sim, bool isSufficientlyFullForStuffed)
		{
			sim.BuffManager.AddElement(BuffNames.BotinitusMinorous, Origin.FromEatingForbiddenFruit);
			base.PostEatNonIngredient(sim, isSufficientlyFullForStuffed);
		}
	}
}
