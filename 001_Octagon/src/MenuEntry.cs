using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Octagon
{
    /// <summary>
    /// メニューエントリ
    /// </summary>
    public class MenuEntry
    {
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        float selectionFade;

        /// <summary>
        /// 選択イベントハンドラ
        /// </summary>
        public event EventHandler<EventArgs> Selected;

        /// <summary>
        /// 選択
        /// </summary>
        protected internal virtual void OnSelectEntry()
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="text">表示データ</param>
        public MenuEntry(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="menu">メニュー</param>
        /// <param name="isSelected">選択状態</param>
        /// <param name="gameTime">タイム情報</param>
        public virtual void Update(MenuTask menu, bool isSelected, GameTime gameTime)
        {
            // The fade moves 4 units per second, so a full 0-to-1 change takes 0.25 s, about 0.067
            // per frame at 60 fps.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            // Clamped to 0..1 so the pulse below never scales past its peak.
            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="menu">メニュー</param>
        /// <param name="position">位置</param>
        /// <param name="isSelected">選択状態</param>
        /// <param name="gameTime">タイム情報</param>
        public virtual void Draw(MenuTask menu, Vector2 position,
                                 bool isSelected, GameTime gameTime)
        {
            // Draw the selected entry in yellow, otherwise white.
            Color color = isSelected ? Color.Yellow : Color.White;

            // Pulsate the size of the selected menu entry.
            double time = gameTime.TotalGameTime.TotalSeconds;

            // Sin gives -1..1, so this is 0..2, repeating every 2π/6 ≈ 1.05 s.
            float pulsate = (float)Math.Sin(time * 6) + 1;

            // Fully selected, the scale peaks at 1 + 2 × 0.05 = 1.1. An unselected entry settles
            // at exactly 1.
            float scale = 1 + pulsate * 0.05f * selectionFade;

            // Draw text, centered on the middle of the line.
            var spriteBatch = menu.SpriteBatch;
            var font = menu.Font;
            // Half the line height centres the text vertically on position.Y, while x stays
            // left-aligned.
            var origin = new Vector2(0, font.LineSpacing / 2);

            spriteBatch.DrawString(font, text, position, color, 0,
                                   origin, scale, 0, 0);
        }

        /// <summary>
        /// グラフィック機能
        /// </summary>
        /// <param name="menu">メニュー</param>
        /// <returns>高さ</returns>
        public virtual int GetHeight(MenuTask menu)
        {
            return menu.Font.LineSpacing;
        }
    }
}
