/*
 * Declares a vending machine with a settable KilledASim flag and a getter for its reaper soda
 * interaction definition.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IVendingMachine : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool KilledASim
		{
			get;
			set;
		}

		InteractionDefinition GetReaperSodaDefinition();
	}
}
