/*
 * A coffin contract that deals with a burglar, forces a spawn, and reports isActiveAndNoBonehilda
 * and whether it counts as a caregiver.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using System.Runtime.CompilerServices;

	public interface IBonehildaCoffin
	{
		bool DealWithBurglar(Sim burglar);

		bool ForceSpawn();

		bool isActiveAndNoBonehilda();

		bool CanCountAsCaregiver();
	}
}
