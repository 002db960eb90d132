namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Abstracts;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// An object that checks whether its data is valid and names the GameObject to delete when that
	/// data is invalid.
	/// </summary>
	[Persistable]
	public interface IDataDrivenObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		bool IsDataValid();

		GameObject GetObjectToDeleteOnInvalidData();
	}
}
