/*
 * Exposes two read-only bools, isSlotRoute and EnableCatchFlies.
 */
namespace Sims3.Gameplay.Interfaces
{
	public interface IAllowCatchFlies
	{
		bool isSlotRoute
		{
			get;
		}

		bool EnableCatchFlies
		{
			get;
		}
	}
}
