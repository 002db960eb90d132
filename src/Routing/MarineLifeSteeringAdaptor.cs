/*
 * Steering adaptor for marine life that answers every route animation request with one fixed spec.
 */
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Autonomy;
namespace Sims3.Gameplay.Routing
{
	class MarineLifeSteeringAdaptor : SteeringAdaptor
	{
		public override RouteAnimationSpec CreateRouteAnimationSpec(Route r)
		{
			// The route argument is ignored, so every route gets the same spec.
			return new RouteAnimationSpec("Shark", 32u, 0u, 17408u);
		}
	}
}
