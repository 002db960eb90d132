/*
 * An object that supplies its own minimum and maximum come-and-see radius as float values.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICustomComeAndSeeRadius : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		float MinComeAndSeeRadius
		{
			get;
		}

		float MaxComeAndSeeRadius
		{
			get;
		}
	}
}
