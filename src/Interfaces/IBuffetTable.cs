/*
 * A buffet table contract that turns a given name into a localized grab-a-serving string.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	public interface IBuffetTable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		string GetGrabAServingLocalizedString(string name);
	}
}
