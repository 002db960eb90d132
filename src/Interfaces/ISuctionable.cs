/*
 * Declares the callback an object implements when a Sim suctions it, including whether the suction
 * is out of control.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface ISuctionable : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		bool OnSuctioned(Sim actor, bool isOutOfControl);
	}
}
