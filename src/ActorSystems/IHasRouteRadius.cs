/*
 * Base persistable contract for game objects that report a float radius used when routing to them
 * for carrying; several carryable interfaces here extend it.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public interface IHasRouteRadius : Sims3.Gameplay.Interfaces.IGameObject, Sims3.Gameplay.Interfaces.IScriptObject, Sims3.SimIFace.IScriptLogic, Sims3.SimIFace.IHasScriptProxy, Sims3.Gameplay.Interfaces.IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		float CarryRouteToObjectRadius
		{
			get;
		}
	}
}
