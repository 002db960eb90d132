/*
 * A costume chest contract that builds a change-to-costume-and-join interaction for a joiner from
 * the asking Sim's id, and checks whether a Sim is joining play pretend.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Interactions;
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICostumeChest : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, Sims3.SimIFace.CustomContent.IExportableContent
	{
		InteractionInstance CreateChangeToCostumeAndJoinInstance(Sim joiner, ulong askingSimID, InteractionPriority ip, bool isAutonomous);

		bool IsCurrentlyJoiningPlayPretend(Sim sim);
	}
}
