/*
 * Declares pushes of WooHoo or try-for-baby from an actor onto a target.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Interfaces
{
	public interface IWooHooSocialInteraction
	{
		void PushWooHoo(Sim actor, Sim target);

		void PushTryForBaby(Sim actor, Sim target);
	}
}
