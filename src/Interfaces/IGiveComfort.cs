/*
 * Persisted contract exposing a read-only integer comfort score.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IGiveComfort
	{
		int ComfyScore
		{
			get;
		}
	}
}
