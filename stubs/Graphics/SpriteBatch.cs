// Stand-in for XNA 3.1: SpriteBatch (3.1's Begin with SpriteBlendMode and SaveStateMode) and SpriteFont.
// Nothing is drawn; DrawString hands its text to the Screen. A placeholder font measures text from its line spacing, spacing and one glyph size.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : IDisposable
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Begin and End pairing is never checked here; XNA throws InvalidOperationException on a
        /// Draw outside Begin and End.
        /// </summary>
        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Screen.DrawString(text, position);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Screen.DrawString(text, position);
        }

        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(spriteFont, text.ToString(), position, color, rotation, origin, scale, effects, layerDepth);
        }

        public void End()
        {
        }

        public void Dispose()
        {
        }
    }

    public class SpriteFont
    {
        int glyphWidth;
        int glyphHeight;

        public SpriteFont(int lineSpacing, float spacing, int glyphWidth, int glyphHeight)
        {
            LineSpacing = lineSpacing;
            Spacing = spacing;
            this.glyphWidth = glyphWidth;
            this.glyphHeight = glyphHeight;
        }

        public int LineSpacing { get; private set; }
        public float Spacing { get; private set; }

        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            }
            // All glyphs share one width, unlike XNA: with glyphs 10 by 18, Spacing 1 and
            // LineSpacing 20, the lines "ab" and "cde" give 3*10+2*1 = 32 wide by 1*20+18 = 38
            // high.
            float width = longest == 0 ? 0 : longest * glyphWidth + (longest - 1) * Spacing;
            return new Vector2(width, (lines.Length - 1) * LineSpacing + glyphHeight);
        }

        public Vector2 MeasureString(StringBuilder text)
        {
            return MeasureString(text.ToString());
        }
    }

    public enum SpriteBlendMode
    {
        AlphaBlend,
    }

    public enum SpriteSortMode
    {
        Texture = 2,
        BackToFront = 3,
    }

    public enum SaveStateMode
    {
        SaveState,
    }

    [Flags]
    public enum SpriteEffects
    {
        None = 0,
        FlipHorizontally = 1,
        FlipVertically = 2,
    }
}
