/*
 * A Persistable IStereo that adds TurnOffFromTowel as a separate entry point for turning it off.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IBeachtowelStereo : IStereo, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		void TurnOffFromTowel();
	}
}
