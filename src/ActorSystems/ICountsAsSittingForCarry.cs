/*
 * Exposes one read-only flag telling whether the container is a bar stool.
 */
namespace Sims3.Gameplay.ActorSystems
{
	public interface ICountsAsSittingForCarry
	{
		bool ContainerIsBarStool
		{
			get;
		}
	}
}
