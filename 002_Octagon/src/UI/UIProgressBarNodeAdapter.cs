/*
 * Drives a progress bar's named-frame animation from its Value. Below the maximum, the frame timer
 * is set straight from Value. When the node enables MaxBlink and Value reaches 100, it switches to
 * a blinking frame whose timer runs on game time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.UI
{
    /// <summary>
    /// プログレスバーのアダプター
    /// </summary>
    public class UIProgressBarNodeAdapter : UISkinNodeAdapter
    {
        /// <summary>
        /// Elapsed milliseconds since Reset, which clears it.
        /// </summary>
        private int InternalTimer;

        
        //点滅するネームフレーム
        private NamedFrameData MaxBlink;

        //バーの画像があるネームフレーム
        private NamedFrameData Normal;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="node">ノード</param>
        public UIProgressBarNodeAdapter(NodeData node) : base(node)
        {
            ProgressBarNode progbar = (ProgressBarNode)NodeData;


            // Both frames are fetched only when MaxBlink is set, so they are used only in the
            // MaxBlink branch of Update.
            if (progbar.MaxBlink)
            {
                MaxBlink = GetNamedFrame("MaxBlink");
                Normal = GetNamedFrame("Normal");
            }
            
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Reset()
        {
            InternalTimer = 0;
            base.Reset();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="gametime">ゲーム時間</param>
        public override void Update(GameTime gametime)
        {
            ProgressBarNode progbar = (ProgressBarNode)NodeData;
            
           InternalUpdate(gametime);

            InternalTimer += gametime.ElapsedGameTime.Milliseconds;

            if (progbar.MaxBlink)
            {
                // MAX値なら点滅用のやつを使う
                if (Value >= 100)
                {
                    // At 100 or above, the timer runs on elapsed time, so the MaxBlink frame
                    // animates.
                    OldTimer = Timer;
                    Timer += gametime.ElapsedGameTime.Milliseconds;
                    SetNamedFrame(MaxBlink);
                }
                else
                {
                    // Below the maximum, the timer mirrors Value, truncated: a Value of 42.7 sets
                    // both Timer and OldTimer to 42.
                    Timer = (int)Value;
                    OldTimer = (int)Value;
                    SetNamedFrame(Normal);
                }
            }
            else
            {
                Timer = (int)Value;
                OldTimer = (int)Value;
            }

            // Applies the frame chosen above at the timer value just set.
            UpdateNamedFrame();

            if (NodeAdapters.Length > 0)
            {
                foreach (UINodeAdapter node in NodeAdapters)
                {
                    node.Update(gametime);
                }
            }
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="gametime">ゲーム時間</param>
        /// <param name="sprite">スプライト描画</param>
        public override void Draw(GameTime gametime, SpriteBatch sprite)
        {
            base.Draw(gametime, sprite);
        }
    }
}
