/*
 * A city hall contract. It creates a celebration for a guest of honor by guid, adds and checks
 * reward pickups, and fills a caller's list with reward and firework interactions. It also starts
 * and ends graduation sound effects and reports its lot and whether a show is running.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.Core;
	using Sims3.SimIFace;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICityHall
	{
		bool CreateCelebration(Sim guestOfHonor, uint guid);

		void AddRewardPickup(Sim sim, uint guid);

		bool RewardAvailable(Sim sim);

		void AddInteractionsForOccupationRewards(List<InteractionObjectPair> interactions);

		void AddInteractionsForFutureFireworks(List<InteractionObjectPair> interactions);

		void StartGraduationSFX();

		void EndGraduationSFX();

		Lot LotCurrent
		{
			get;
		}

		bool ShowInProgress
		{
			get;
		}
	}
}
