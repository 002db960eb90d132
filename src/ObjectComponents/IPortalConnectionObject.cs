/*
 * Declares an object that connects rooms by integer id, rules on passage between two rooms for an
 * actor, maps a room to the adjoining one, and lists connections and openings.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.ObjectComponents
{
	[Persistable]
	public interface IPortalConnectionObject : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		PortalRestriction IsAllowedThrough(int srcRoomId, int destRoomId, Sim actor);

		int GetAdjoiningRoom(int roomId);

		int[] GetRoomConnections();

		Vector3[] GetPortalOpenings();
	}
}
