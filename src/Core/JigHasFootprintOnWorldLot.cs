/*
 * Jig that only adds the IHasFootprintOnWorldLot interface and declares no members.
 */
namespace Sims3.Gameplay.Core
{
	public class JigHasFootprintOnWorldLot : Jig, Sims3.Gameplay.Interfaces.IHasFootprintOnWorldLot
	{
		public JigHasFootprintOnWorldLot()
		{
		}
	}
}
