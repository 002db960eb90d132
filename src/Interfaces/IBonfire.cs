/*
 * A bonfire contract that reports whether the fire is burning and gives its current state as a
 * plain int.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBonfire : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsBonfireBurning();

		int GetBonfireState();
	}
}
