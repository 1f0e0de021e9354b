// Stand-in for XNA 3.1: Vector3, the real math the game calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Has no ToString override, so printing a Vector3 gives the type name, where XNA prints its X,
    /// Y and Z.
    /// </summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(Vector2 value, float z)
        {
            X = value.X;
            Y = value.Y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static void Dot(ref Vector3 a, ref Vector3 b, out float result)
        {
            result = a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        // Helper for the other stand-in types (not called by the game).
        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y,
                               a.Z * b.X - a.X * b.Z,
                               a.X * b.Y - a.Y * b.X);
        }

        public static void Subtract(ref Vector3 a, ref Vector3 b, out Vector3 result)
        {
            result = new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
        {
            return new Vector3(value1.X + (value2.X - value1.X) * amount,
                               value1.Y + (value2.Y - value1.Y) * amount,
                               value1.Z + (value2.Z - value1.Z) * amount);
        }

        // Hermite ease: amount clamped to [0,1], then t*t*(3-2t) used as the blend.
        public static Vector3 SmoothStep(Vector3 value1, Vector3 value2, float amount)
        {
            float t = amount < 0f ? 0f : (amount > 1f ? 1f : amount);
            return Lerp(value1, value2, t * t * (3f - 2f * t));
        }

        // Row vector times matrix, w taken as 1 (translation applies).
        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            return new Vector3(position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31 + matrix.M41,
                               position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32 + matrix.M42,
                               position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33 + matrix.M43);
        }

        public static void Transform(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            result = Transform(position, matrix);
        }

        // Row vector times the upper 3x3, w taken as 0 (no translation).
        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix)
        {
            return new Vector3(normal.X * matrix.M11 + normal.Y * matrix.M21 + normal.Z * matrix.M31,
                               normal.X * matrix.M12 + normal.Y * matrix.M22 + normal.Z * matrix.M32,
                               normal.X * matrix.M13 + normal.Y * matrix.M23 + normal.Z * matrix.M33);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.X, -v.Y, -v.Z);
        }

        public static Vector3 operator *(Vector3 v, float s)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vector3 operator *(float s, Vector3 v)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vector3 operator /(Vector3 v, float s)
        {
            float inv = 1f / s;
            return new Vector3(v.X * inv, v.Y * inv, v.Z * inv);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public bool Equals(Vector3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }
    }
}
