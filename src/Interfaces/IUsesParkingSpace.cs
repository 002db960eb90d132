/*
 * Declares an object that counts the parking spots it occupies as an unsigned value, with paired
 * enter and exit calls.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IUsesParkingSpace : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		uint NumParkingSpotsOccupied
		{
			get;
		}

		void EnterParkingSpace();

		void ExitParkingSpace();
	}
}
