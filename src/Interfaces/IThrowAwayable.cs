/*
 * Declares an object that reports whether it is recyclable and whether it should be discarded, and
 * can throw itself away at once.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IThrowAwayable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool IsRecycleable
		{
			get;
		}

		bool ShouldBeThrownAway();

		void ThrowAwayImmediately();
	}
}
