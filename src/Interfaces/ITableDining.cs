/*
 * Declares a dining surface that counts the other Sims at it relative to one Sim and finds the
 * food slot facing a chair.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITableDining : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		int NumOtherSimsAtSurface(Sim sim);

		Slot GetFoodSlotInFrontOfChair(IGameObject chair);
	}
}
