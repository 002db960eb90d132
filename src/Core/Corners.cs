/*
 * Holds the four corners of a lot or rectangle as world-space Vector3 points, indexed by the
 * Corner enum, and lets callers read them back either as 3D points or as flat x/z pairs. Each
 * constructor fills the same fixed-size array from a different source.
 */
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    [Persistable(false)]
    public class Corners
    {
        public Corners(LotCorners corners)
        {
            mPoints[(int)Corner.TOP_LEFT] = corners.mCorner0;
            mPoints[(int)Corner.BOTTOM_LEFT] = corners.mCorner1;
            mPoints[(int)Corner.BOTTOM_RIGHT] = corners.mCorner2;
            mPoints[(int)Corner.TOP_RIGHT] = corners.mCorner3;
        }

        public Corners(Rect rect)
        {
            // The rectangle's TopLeft and BottomRight give two opposite corners; the other two
            // copy TopLeft and swap in one coordinate from BottomRight, with the Vector2 y
            // becoming world z.
            mPoints[(int)Corner.TOP_LEFT] = Vector3.CreateWorldVector3FromVector2(rect.TopLeft);
            mPoints[(int)Corner.BOTTOM_LEFT] = Vector3.CreateWorldVector3FromVector2(rect.TopLeft);
            mPoints[(int)Corner.BOTTOM_LEFT].z = rect.BottomRight.y;
            mPoints[(int)Corner.BOTTOM_RIGHT] = Vector3.CreateWorldVector3FromVector2(rect.BottomRight);
            mPoints[(int)Corner.TOP_RIGHT] = Vector3.CreateWorldVector3FromVector2(rect.TopLeft);
            mPoints[(int)Corner.TOP_RIGHT].x = rect.BottomRight.x;
        }

        public Corners(Vector3[] corners)
        {
            // The caller's array is kept as is, so later changes to it show through this object.
            mPoints = corners;
        }

        public Corners(Vector2[] corners)
        {
            for (int i = 0; i < (int)Corner.NUM_CORNERS; i++)
            {
                // Vector2 x and y become world x and z, and the height is sampled from the terrain
                // at that spot.
                mPoints[i].x = corners[i].x;
                mPoints[i].z = corners[i].y;
                mPoints[i].y = World.GetTerrainHeight(mPoints[i].x, mPoints[i].z);
            }
        }

        public Vector3 this[Corner corner]
        {
            get { return mPoints[(int)corner]; }
        }

        public Vector3 this[int corner]
        {
            get { return mPoints[corner]; }
        }

        public Vector2 GetVector2Corner(Corner corner)
        {
            int index = (int)corner;
            return new Vector2(mPoints[index].x, mPoints[index].z);
        }

        Vector3[] mPoints = new Vector3[(int)Corner.NUM_CORNERS];
    }
}
