/*
 * Declares a persisted game object holding fish: it reports whether fish are present or hungry,
 * returns its real fish, and supplies feed and put-fish-in-inventory interaction definitions.
 */
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IFishContainer : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		float[] CatWatchDistance
		{
			get;
		}

		float[] KittenWatchDistance
		{
			get;
		}

		bool HasFish();

		bool HasHungryFish();

		InteractionDefinition GetFeedDefinition();

		InteractionDefinition GetPutFishInInventoryDefinition(Fish fish);

		Fish[] GetContainedRealFish();
	}
}
