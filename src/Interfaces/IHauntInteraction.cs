/*
 * Persisted contract exposing the GameObject being haunted, read-only.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHauntInteraction
	{
		GameObject ObjectBeingHaunted
		{
			get;
		}
	}
}
