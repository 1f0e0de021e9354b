// Stand-in for XNA 3.1: HalfVector2, two 16-bit floats packed in 32 bits (X low, Y high).
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>
    /// Unlike XNA's HalfVector2, this stub has no ToVector4, equality operators or IPackedVector
    /// interface.
    /// </summary>
    public struct HalfVector2
    {
        private uint packedValue;

        public HalfVector2(float x, float y)
        {
            packedValue = (uint)BitConverter.HalfToUInt16Bits((Half)x)
                        | ((uint)BitConverter.HalfToUInt16Bits((Half)y) << 16);
        }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public Vector2 ToVector2()
        {
            return new Vector2((float)BitConverter.UInt16BitsToHalf((ushort)(packedValue & 0xFFFF)),
                               (float)BitConverter.UInt16BitsToHalf((ushort)(packedValue >> 16)));
        }
    }
}
