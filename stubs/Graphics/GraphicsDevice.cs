// Stand-in for XNA 3.1: GraphicsDevice. Nothing is drawn; it accepts the calls and keeps what callers read back (the viewport).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice : IDisposable
    {
        public GraphicsDevice(int backBufferWidth, int backBufferHeight)
        {
            Viewport viewport = new Viewport();
            viewport.Width = backBufferWidth;
            viewport.Height = backBufferHeight;
            viewport.MaxDepth = 1.0f;
            Viewport = viewport;
            Vertices = new VertexStreamCollection();
            ClipPlanes = new ClipPlaneCollection();
            RenderState = new RenderState();
        }

        public Viewport Viewport { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public ClipPlaneCollection ClipPlanes { get; private set; }
        public RenderState RenderState { get; private set; }

        /// <summary>
        /// Viewport keeps its size here; in XNA, setting a render target resets the viewport to the
        /// target's size.
        /// </summary>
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

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>
        /// Does nothing and raises no Disposing event, unlike XNA, which releases the device.
        /// </summary>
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

    public class RenderState
    {
        public bool MultiSampleAntiAlias { get; set; }
    }

    public class ClipPlane
    {
        public Plane Plane { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class ClipPlaneCollection
    {
        ClipPlane[] planes = { new ClipPlane(), new ClipPlane(), new ClipPlane(), new ClipPlane(), new ClipPlane(), new ClipPlane() };

        public ClipPlane this[int index]
        {
            get { return planes[index]; }
        }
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
        HalfVector2,
        HalfVector4,
    }

    public enum BufferUsage
    {
        None,
        WriteOnly,
    }
}
