/*
 * Declares a read-only float weight for any object that carries one.
 */
namespace Sims3.Gameplay.Interfaces
{
	public interface IWeightable
	{
		float Weight
		{
			get;
		}
	}
}
