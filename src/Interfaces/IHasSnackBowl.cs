/*
 * Declares a game object, not marked Persistable, that exposes routing, bowl and chair slots for a
 * snack bowl, its current bowl and a delete call.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	public interface IHasSnackBowl : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		Slot SlotSnackBowlRouting
		{
			get;
		}

		Slot SlotSnackBowl
		{
			get;
		}

		Slot SlotSnackBowlChair
		{
			get;
		}

		ISnackBowl CurrentSnackBowl
		{
			get;
		}

		void DeleteSnackBowl();
	}
}
