/*
 * Receives paired notifications when build/buy mode is entered and exited.
 */
namespace Sims3.Gameplay.Interfaces
{
	using System.Runtime.CompilerServices;

	public interface IBuildBuyListener
	{
		void OnEnterBuildBuyMode();

		void OnExitBuildBuyMode();
	}
}
