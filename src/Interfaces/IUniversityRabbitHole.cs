/*
 * Declares one factory method that returns an ObjectSound for a class.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
	public interface IUniversityRabbitHole
	{
		ObjectSound CreateClassSound();
	}
}
