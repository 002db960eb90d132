/*
 * A game object that removes itself from the world before the base destroy runs.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Controllers
{
	public class Kraken : GameObject
	{
		public override void OnCreation()
		{
			base.OnCreation();
		}

		public override void Destroy()
		{
			RemoveFromWorld();
			base.Destroy();
		}
	}
}
