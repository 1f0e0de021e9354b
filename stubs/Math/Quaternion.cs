// Stand-in for XNA 3.1: Quaternion, the real math the game calls.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        // Used by Matrix.Decompose and the other stand-in types; the game does not call it.
        internal Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        // Spherical interpolation along the shorter arc; falls back to a straight blend
        // when the two are almost the same rotation.
        public static Quaternion Slerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
        {
            float dot = quaternion1.X * quaternion2.X + quaternion1.Y * quaternion2.Y
                      + quaternion1.Z * quaternion2.Z + quaternion1.W * quaternion2.W;
            float sign = 1f;
            if (dot < 0f)
            {
                dot = -dot;
                sign = -1f;
            }
            float w1, w2;
            if (dot > 0.999999f)
            {
                w1 = 1f - amount;
                w2 = amount;
            }
            else
            {
                float theta = (float)Math.Acos(dot);
                float invSin = 1f / (float)Math.Sin(theta);
                w1 = (float)Math.Sin((1f - amount) * theta) * invSin;
                w2 = (float)Math.Sin(amount * theta) * invSin;
            }
            w2 *= sign;
            return new Quaternion(w1 * quaternion1.X + w2 * quaternion2.X,
                                  w1 * quaternion1.Y + w2 * quaternion2.Y,
                                  w1 * quaternion1.Z + w2 * quaternion2.Z,
                                  w1 * quaternion1.W + w2 * quaternion2.W);
        }
    }
}
