/*
 * A sound source that decides whether to disturb a given Sim, names the buff Origin for the
 * disturbance, and gives a route radius.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IDisturbingSoundObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool ShouldDisturbSim(Sim sim);

		Origin BuffOrigin();

		float RouteRadius
		{
			get;
		}
	}
}
