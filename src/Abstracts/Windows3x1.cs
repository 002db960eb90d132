/*
 * Supplies the fire and smolder effect names for a three-cell-wide window, and lists the floor
 * positions where fire can appear along it.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
	public abstract class Windows3x1 : Windows
	{
		protected override string EffectFireName
		{
			get
			{
				return "ep2windowfire3x1fx";
			}
		}

		protected override string EffectSmolderName
		{
			get
			{
				return "ep2windowfire3x1smolderfx";
			}
		}

		public override Vector3[] GetFirePositions()
		{
			// Three cells at side offsets 0, 1 and 2, each with a second point one unit back along
			// the forward vector.
			Vector3[] array = new Vector3[6];
			array[0] = PositionOnFloor;
			array[1] = PositionOnFloor - ForwardVector;
			array[2] = PositionOnFloor + SideVector;
			array[3] = array[2] - ForwardVector;
			array[4] = PositionOnFloor + SideVector * 2f;
			array[5] = array[4] - ForwardVector;
			return array;
		}
	}
}
