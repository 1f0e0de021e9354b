// Stand-in for XNA 3.1: vertex buffers and declarations with 3.1's constructors; a declaration computes its stride, nothing reaches a GPU.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexBuffer : IDisposable
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
        {
        }

        /// <summary>
        /// The data are dropped rather than copied into a buffer as in XNA, and their size is not
        /// checked against sizeInBytes, which the constructor does not keep.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
        }

        public void Dispose()
        {
        }
    }

    public class IndexBuffer
    {
    }

    public class VertexDeclaration : IDisposable
    {
        VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            this.elements = elements;
        }

        public int GetVertexStrideSize(int stream)
        {
            int size = 0;
            foreach (VertexElement e in elements)
            {
                if (e.Stream == stream)
                {
                    size = Math.Max(size, e.Offset + FormatSize(e.VertexElementFormat));
                }
            }
            return size;
        }

        static int FormatSize(VertexElementFormat format)
        {
            switch (format)
            {
                case VertexElementFormat.Vector2: return 8;
                case VertexElementFormat.Vector3: return 12;
                case VertexElementFormat.Vector4: return 16;
                default: return 4;
            }
        }

        public void Dispose()
        {
        }
    }

    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    public struct VertexPositionColor
    {
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };

        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    public enum VertexElementFormat
    {
        Vector2,
        Vector3,
        Vector4,
        Color,
        HalfVector2,
    }

    public enum VertexElementMethod
    {
        Default,
    }

    public enum VertexElementUsage
    {
        Position,
        TextureCoordinate,
        Color,
    }
}
