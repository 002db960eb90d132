/*
 * Declares a theatre that reports whether a show is happening and can force one.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ITheatre : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsShowHappening();

		void ForceShow();
	}
}
