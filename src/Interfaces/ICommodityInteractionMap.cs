/*
 * A disposable map of game objects with add, remove and update-all-tuning calls.
 */
namespace Sims3.Gameplay.Interfaces
{
	using System;
	using System.Runtime.CompilerServices;

	public interface ICommodityInteractionMap : IDisposable
	{
		void AddObject(IGameObject x);

		void RemoveObject(IGameObject x);

		void UpdateAllTuning();
	}
}
