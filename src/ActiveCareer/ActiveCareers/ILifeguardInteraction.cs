/*
 * Declares what a lifeguard interaction exposes: a callback that route events reach together with
 * a walk style, and the current route and walk style, which can be read and set.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
	[Persistable]
	public interface ILifeguardInteraction
	{
		void LifeguardRunRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle);

		Route CurrentRoute
		{
			get;
			set;
		}

		Sim.WalkStyle CurrentWalkStyle
		{
			get;
			set;
		}
	}
}
