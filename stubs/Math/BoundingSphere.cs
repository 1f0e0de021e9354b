// Stand-in for XNA 3.1: BoundingSphere, the real math the game calls.
using System;

namespace Microsoft.Xna.Framework
{
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        // Overlap test: centres closer than the sum of the radii.
        public bool Intersects(BoundingSphere sphere)
        {
            Vector3 d = Center - sphere.Center;
            float r = Radius + sphere.Radius;
            return Vector3.Dot(d, d) < r * r;
        }
    }
}
