/*
 * A gnome object that provides one value through a method: a float multiplier for underwater
 * collecting.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	public interface IDiverGnome : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		float GetUnderwaterCollectingMultiplier();
	}
}
