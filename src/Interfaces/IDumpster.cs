/*
 * A dumpster contract with one read-only member of its own: the InteractionDefinition for a
 * dumpster dive. It is marked Persistable and inherits the same set of game object interfaces as
 * the other object contracts here.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Autonomy;
	using Sims3.Gameplay.Careers;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Objects;
	using Sims3.Gameplay.Services;
	using Sims3.SimIFace;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace.CustomContent;
	using Sims3.SimIFace.Enums;
	using System.Resources;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface IDumpster : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		InteractionDefinition DumpsterDiveInteraction
		{
			get;
		}
	}
}
