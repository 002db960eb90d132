/*
 * Declares a grave object that holds a dead Sim's description and can spawn a ghost at a position
 * on a lot, either angry or not.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Interfaces
{
	[Persistable]
	public interface IUrnstone : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// This property is read-only; SetDeadSimDescription is the only member declared here that
		/// changes it.
		/// </summary>
		SimDescription DeadSimsDescription
		{
			get;
		}

		void SetDeadSimDescription(SimDescription deadSimDescription);

		bool GhostSpawn(bool creatingForBurialGround, Vector3 position, Lot lot, bool isAngry);
	}
}
