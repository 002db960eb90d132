/*
 * Declares a whiteboard that picks a random lecture interaction and is marked in or out of lecture
 * use.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IWhiteboard : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		InteractionDefinition GetRandomLectureInteraction();

		void SetInUseInLecture(bool setTo);
	}
}
