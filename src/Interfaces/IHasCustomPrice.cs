/*
 * Persisted contract exposing a read-only integer custom price.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHasCustomPrice
	{
		int CustomPrice
		{
			get;
		}
	}
}
