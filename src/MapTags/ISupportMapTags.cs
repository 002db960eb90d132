/*
 * Declares the base for map-tagged objects, which create their MapTag for an owning Sim;
 * ITimePortal and IWeatherStone extend it.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.MapTags
{
	public interface ISupportMapTags : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		MapTag CreateMapTag(Sim simOwner);
	}
}
