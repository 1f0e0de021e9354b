// Stand-in for XNA 3.1: HalfSingle, one 16-bit float.
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>
    /// Unlike XNA's HalfSingle, this stub has no ToVector4, equality operators or IPackedVector.
    /// </summary>
    public struct HalfSingle
    {
        private ushort packedValue;

        public HalfSingle(float value)
        {
            packedValue = BitConverter.HalfToUInt16Bits((Half)value);
        }

        public ushort PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public float ToSingle()
        {
            return (float)BitConverter.UInt16BitsToHalf(packedValue);
        }
    }
}
