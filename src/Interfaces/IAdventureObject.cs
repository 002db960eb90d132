/*
 * Persistable game-object contract whose only member is the parameterless OnAdventureReset.
 */
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
	 public interface IAdventureObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void OnAdventureReset();
	}
}
