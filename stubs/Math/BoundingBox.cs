// Stand-in for XNA 3.1: BoundingBox, the real math the game calls.
using System;

namespace Microsoft.Xna.Framework
{
    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }
    }
}
