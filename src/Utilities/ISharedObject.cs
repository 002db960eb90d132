/*
 * Provides a SharedObjectId through a read-only property.
 */
namespace Sims3.Gameplay.Utilities
{
	public interface ISharedObject
	{
		SharedObjectId SharedObjectId
		{
			get;
		}
	}
}
