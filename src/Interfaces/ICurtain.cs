/*
 * A curtain contract that answers whether it is placed on a given Windows object.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Abstracts;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICurtain : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool PlacedOn(Windows window);
	}
}
