/*
 * Declares a persisted game object that answers whether come-and-see should be allowed.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IHasComeAndSeeTest : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool ShouldComeAndSeeBeAllowed();
	}
}
