// Stand-in for XNA 3.1: Plane, the real math the game calls.
// Points p on the plane satisfy Dot(Normal, p) + D = 0.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(float a, float b, float c, float d)
        {
            Normal = new Vector3(a, b, c);
            D = d;
        }

        public Plane(Vector3 normal, float d)
        {
            Normal = normal;
            D = d;
        }

        public void Normalize()
        {
            float inv = 1f / Normal.Length();
            Normal *= inv;
            D *= inv;
        }

        // Signed distance-like value of a point: Dot(Normal, point) + D.
        public float DotCoordinate(Vector3 value)
        {
            return Normal.X * value.X + Normal.Y * value.Y + Normal.Z * value.Z + D;
        }

        // Plane carried along with points that are transformed by matrix:
        // as a row vector (a,b,c,d) it is multiplied by the inverse transpose of matrix.
        public static Plane Transform(Plane plane, Matrix matrix)
        {
            Matrix inv = Matrix.Invert(matrix);
            float a = plane.Normal.X, b = plane.Normal.Y, c = plane.Normal.Z, d = plane.D;
            return new Plane(a * inv.M11 + b * inv.M12 + c * inv.M13 + d * inv.M14,
                             a * inv.M21 + b * inv.M22 + c * inv.M23 + d * inv.M24,
                             a * inv.M31 + b * inv.M32 + c * inv.M33 + d * inv.M34,
                             a * inv.M41 + b * inv.M42 + c * inv.M43 + d * inv.M44);
        }
    }
}
