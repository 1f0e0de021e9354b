// Stand-in for XNA 3.1: Color, which 3.1 keeps in Microsoft.Xna.Framework.Graphics; four bytes and the named colours the game uses.
namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        /// <summary>
        /// Public fields here; in XNA, R, G, B and A are properties over one packed uint.
        /// </summary>
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }

        public static bool operator ==(Color a, Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return (R << 24) | (G << 16) | (B << 8) | A;
        }
    }
}
