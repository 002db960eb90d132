/*
 * Snow cones are ice-cream items that carry a per-instance buff, given after eating, and a visual
 * effect released after base disposal.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class SnowCone : IceCreamItem
	{
		public BuffNames BuffToAdd;

		public VisualEffect SnowConeEffect;

		public override void Dispose()
		{
			base.Dispose();
			if (this.SnowConeEffect != null)
			{
				this.SnowConeEffect.Dispose();
				this.SnowConeEffect = null;
			}
		}
	}
}
