/*
 * Persisted contract with a single hook for when walls change.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGlassWall
	{
		void OnWallsChanged();
	}
}
