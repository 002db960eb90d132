/*
 * Contract that finds the best action, autosolves one commodity with an optional solo fallback,
 * and exposes motives and the interaction scorer.
 */
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.Interfaces
{
	public interface IAutonomy
	{
		void TryFindBestAction();
		bool AutoSolveCommodity(CommodityKind c, bool enableAutonomousSoloFallback);

		Motives Motives
		{
			get;
		}

		InteractionScorer InteractionScorer
		{
			get;
		}
	}
}
