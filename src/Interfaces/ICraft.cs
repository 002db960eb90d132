/*
 * A crafted object contract that exposes its CraftType and a Quality read through GetQuality.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Objects;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICraft : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		CraftType CraftType
		{
			get;
		}

		Quality GetQuality();
	}
}
