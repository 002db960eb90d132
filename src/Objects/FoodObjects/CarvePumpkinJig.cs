/*
 * A jig whose hand-tool intersection test passes only for the pumpkin being carved and the Sim
 * carving it, so any other overlapping object is rejected.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.FoodObjects
{
	public class CarvePumpkinJig : Jig
	{
		public Pumpkin PumpkinToCarve;

		public Sim SimCarving;

		public override bool HandToolAllowIntersection(IGameObject objectToIntersect, Matrix44 testMatrix, bool bThisObjectShifted)
		{
			if (objectToIntersect == PumpkinToCarve || objectToIntersect == SimCarving)
			{
				return true;
			}
			return false;
		}
	}
}
