/*
 * Implementers save and load their world-builder data through these two calls.
 */
namespace Sims3.Gameplay.WorldBuilderUtil
{
	public interface IHasWorldBuilderData
	{
		void SaveWorldBuilderData();

		void LoadWorldBuilderData();
	}
}
