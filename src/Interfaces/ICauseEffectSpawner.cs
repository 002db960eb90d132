/*
 * A spawner contract that creates spawners, fills them with objects, clears what it spawned,
 * updates its spawn alarm and reports whether it spawns in water.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	public interface ICauseEffectSpawner : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		IGameObject CreateSpawners();

		void PopulateSpawnerWithObjects();

		void ClearSpawnedObjects();

		void DoUpdateSpawnAlarm();

		bool GetIsWaterSpawner();
	}
}
