/*
 * Persistable contract that returns the ThumbnailKey for an object's view interaction.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.InteractionsShared
{
	[Persistable]
	public interface IOverrideViewInteractionIcon
	{
		ThumbnailKey GetViewInteractionThumbnailKey();
	}
}
