/*
 * Persistable gnome contract: a Sim can kick it over, and unlike IAmFlamingo it exposes the
 * resulting KickedOver state.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
 public interface IAmGnome : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		void KickOverGnome(Sim actor);

		bool KickedOver
		{
			get;
		}
	}
}
