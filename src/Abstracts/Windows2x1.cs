/*
 * Supplies the fire and smolder effect names for a two-cell-wide window, and lists the floor
 * positions where fire can appear along it.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class Windows2x1 : Windows
    {
		protected override string EffectFireName
		{
			get
			{
				return "ep2windowfire2x1fx";
			}
		}

		protected override string EffectSmolderName
		{
			get
			{
				return "ep2windowfire2x1smolderfx";
			}
		}

        public override Vector3[] GetFirePositions()
        {
			// Two cells along the side vector, each with a second point one unit back along the
			// forward vector.
			Vector3[] result = new Vector3[4];
			result[0] = PositionOnFloor;
			result[1] = PositionOnFloor - ForwardVector;
			result[2] = PositionOnFloor + SideVector;
			result[3] = result[2] - ForwardVector;
			return result;
        }
    }
}
