/*
 * Marks interactions that carry a settable helper for switching outfits.
 */
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Actors
{
	public interface IOutfitChangeInteraction : IInteractionInstance
	{
		Sim.SwitchOutfitHelper SwitchOutfitHelper
		{
			get;
			set;
		}
	}
}
