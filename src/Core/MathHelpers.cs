/*
 * Static helpers for a clamped linear remap between ranges, a ninety-degree turn of a vector in
 * the horizontal plane, and a matrix built from a forward direction.
 */
using Sims3.SimIFace;
namespace Sims3.Gameplay.Core
{
	public static class MathHelpers
	{
		public static float LinearInterpolate(float minRange, float maxRange, float minValue, float maxValue, float input)
		{
			if (input < minRange)
			{
				return minValue;
			}
			// Equal range ends would divide by zero, so they give maxValue. For example, range
			// 0..10 mapped to 100..200 with input 5 gives 150.
			if ((input > maxRange) || (minRange == maxRange))
			{
				return maxValue;
			}
			float num = (input - minRange) / (maxRange - minRange);
			return minValue + (num * (maxValue - minValue));
		}

		public static Vector3 RotateVectorNinetyDegrees(Vector3 inputVector, bool isClockwise)
		{
			Vector3 invalid = Vector3.Invalid;
			// Clockwise maps (x, z) to (-z, x), so (1, y, 0) becomes (0, y, 1), and y is kept.
			invalid.x = isClockwise ? -inputVector.z : inputVector.z;
			invalid.z = isClockwise ? inputVector.x : -inputVector.x;
			invalid.y = inputVector.y;
			return invalid;
		}

		public static Matrix44 MakeMatrix44FromForwardVector(Vector3 fwd)
		{
			Matrix44 matrix = new Matrix44 ();
			matrix.up = Vector4.UnitY;
			matrix.at = fwd.V4;
			matrix.pos = Vector4.Zero;
			matrix.right = Vector4.CrossProduct(matrix.up, matrix.at);
			return matrix;
		}
	}
}
