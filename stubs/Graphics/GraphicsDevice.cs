// Stand-in for XNA 3.1: GraphicsDevice. Nothing is drawn; it accepts the calls and keeps what callers read back (the viewport).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice : IDisposable
    {
        public GraphicsDevice()
        {
            Viewport viewport = new Viewport();
            viewport.Width = 1280;
            viewport.Height = 720;
            viewport.MaxDepth = 1.0f;
            Viewport = viewport;
            Vertices = new VertexStreamCollection();
        }

        public Viewport Viewport { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get; private set; }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
        }

        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void Dispose()
        {
        }
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinDepth;
        public float MaxDepth;
    }

    public class VertexStream
    {
        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
        }
    }

    public class VertexStreamCollection
    {
        VertexStream[] streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
    }

    public enum PrimitiveType
    {
        PointList,
        TriangleList,
        TriangleStrip,
    }

    public enum SurfaceFormat
    {
        Color,
        HalfVector4,
    }

    public enum BufferUsage
    {
        None,
        WriteOnly,
    }
}
