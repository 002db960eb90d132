/*
 * Provides the stick a dog carries during fetch, with carry model "stick" and a 0.7 radius for
 * routing to it.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;

namespace Sims3.Gameplay.PetObjects
{
	public class PlayFetchStick : GameObject, IPetCarryable, ICarryable, IBaseCarryable, IHasRouteRadius
	{
		public float CarryRouteToObjectRadius
		{
			get
			{
				return 0.7f;
			}
		}

		public string CarryModelName
		{
			get
			{
				return "stick";
			}
		}
	}
}
