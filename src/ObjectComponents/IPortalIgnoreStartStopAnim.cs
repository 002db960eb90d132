/*
 * Declares one check of whether a Sim may animate through a portal lane before routing.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
	public interface IPortalIgnoreStartStopAnim : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool AllowAnimateThroughActionPreRoute(Sim s, PortalComponent.LaneInfo lane);
	}
}
