// Stand-in for XNA 3.1: textures and render targets as blank placeholders that keep their sizes; nothing is drawn into them.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; protected set; }

        public void Dispose()
        {
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class TextureCube : Texture
    {
        public TextureCube(GraphicsDevice graphicsDevice, int size)
        {
            GraphicsDevice = graphicsDevice;
            Size = size;
        }

        public int Size { get; private set; }
    }

    public class RenderTarget2D : IDisposable
    {
        Texture2D texture;

        /// <summary>
        /// numberLevels and format are ignored; only the width and height are kept.
        /// </summary>
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(graphicsDevice, width, height);
        }

        public int Width { get { return texture.Width; } }
        public int Height { get { return texture.Height; } }

        public Texture2D GetTexture()
        {
            return texture;
        }

        public void Dispose()
        {
        }
    }
}
