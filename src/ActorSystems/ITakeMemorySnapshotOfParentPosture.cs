/*
 * Persistable contract exposing a parent's ObjectGuid through a read-only ParentId.
 */
using Sims3.Gameplay.Core;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public interface ITakeMemorySnapshotOfParentPosture
	{
		ObjectGuid ParentId
		{
			get;
		}
	}
}
