// Stand-in for the engine's BoundingBox: an axis-aligned box given by its min and max corners.
using System;

namespace Sims3.SimIFace
{
    [Serializable]
    public struct BoundingBox
    {
        public Vector3 min;
        public Vector3 max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
