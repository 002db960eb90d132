/*
 * Declares a persisted game object holding a ticket count that callers can both read and
 * overwrite.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFestivalTicket : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		int NumTickets
		{
			get;
			set;
		}
	}
}
