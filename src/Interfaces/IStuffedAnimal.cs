/*
 * Declares the persistable contract for an object consulted when a Sim sleeps, answering with a
 * bool plus an out buff name and origin.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IStuffedAnimal : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool ShouldAddBuffWhenKidSleeps(Sim sleeper, out BuffNames buffToAdd, out Origin originToAdd);
	}
}
