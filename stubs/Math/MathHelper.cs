// Stand-in for XNA 3.1: MathHelper, the real math the game calls.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Only TwoPi and four methods; XNA's MathHelper also has Pi, Clamp and others.
    /// </summary>
    public static class MathHelper
    {
        public const float TwoPi = (float)(Math.PI * 2.0);

        public static float ToRadians(float degrees)
        {
            return (float)(degrees * (Math.PI / 180.0));
        }

        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static float Max(float value1, float value2)
        {
            return Math.Max(value1, value2);
        }

        public static float Min(float value1, float value2)
        {
            return Math.Min(value1, value2);
        }
    }
}
