/*
 * Marks a game object that reports, through IsBarkable, whether it is barkable.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBarkable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsBarkable();
	}
}
