/*
 * A counter that maps slots, names a jazz state for a pet on its surface, exposes its contained
 * appliance and reports whether it is an island.
 */
namespace Sims3.Gameplay.Interfaces
{
	using Sims3.SimIFace;
	using System.Runtime.CompilerServices;

	[Persistable]
	public interface ICounter : ISmashableObjectWhileBurning
	{
		string GetPetOnSurfaceJazzState(bool accepted);

		Slot MapSlot(Slot slot);

		IGameObject ContainedApplianceAsGameObject
		{
			get;
		}

		bool Island
		{
			get;
		}
	}
}
