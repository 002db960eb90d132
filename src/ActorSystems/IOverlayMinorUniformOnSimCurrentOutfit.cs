/*
 * Reports whether a minor uniform is overlaid on the current outfit, and which outfit category was
 * worn originally.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public interface IOverlayMinorUniformOnSimCurrentOutfit
	{
		bool OutfitOverlayed();

		OutfitCategories OriginalOutfitCategory
		{
			get;
		}
	}
}
