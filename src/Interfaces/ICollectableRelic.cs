/*
 * A relic that belongs to a collection, identified by its CollectableRelicType and its
 * CollectableRelicGuid.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.ObjectComponents;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICollectableRelic : IRelic, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		CollectableRelicType RelicCollectionType
		{
			get;
		}

		CollectableRelicGuid RelicGuid
		{
			get;
		}
	}
}
