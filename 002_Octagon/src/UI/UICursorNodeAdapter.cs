/*
 * Moves a cursor toward the scene's focused node plus an offset, easing halfway each update. It
 * then advances its own timer and updates its children. Update replaces the base update with its
 * own sequence after InternalUpdate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.UI
{
    public class UICursorNodeAdapter : UISkinNodeAdapter
    {
        /// <summary>
        /// 移動先の場所
        /// </summary>
        Vector2 Destination;

        /// <summary>
        /// The smoothed position; Position is overwritten from it on every update.
        /// </summary>
        Vector2 Internalpos;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="node">ノード</param>
        public UICursorNodeAdapter(NodeData node) : base(node)
        {
            Destination = Position;

            Internalpos = Position;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="gametime">ゲーム時間</param>
        public override void Update(GameTime gametime)
        {
            CursorNode cursor = (CursorNode)NodeData;

            // InternalUpdate is called instead of base.Update, so the movement, timer and child
            // updates below run in this class's own order.
            InternalUpdate(gametime);


            /// フォーカスの情報に基づいてカーソル移動
            if (Root.GetType() == typeof(UISceneAdapter))
            {
                UISceneAdapter scene = (UISceneAdapter)Root;

                // With no focused node, the destination stays where it was.
                if (scene.Focus != null)
                {
                    Destination = scene.Focus.Position + cursor.Offset;


                }
            }



            if ((Destination - Internalpos).Length() > 0)
            {
                Vector2 direction = Destination - Internalpos;

                float length = direction.Length();

                direction.Normalize();

                // Covers half the remaining distance each update: going from 0 toward 100, the
                // cursor moves to 50, then 75, then 87.5, approaching without a fixed arrival
                // time.
                Internalpos += direction * (length / 2.0f);
            }
            Position = Internalpos;


            
            // Timer advances only while playing, and the previous value is kept in OldTimer before
            // the elapsed milliseconds are added.
            if (IsPlay)
            {
              OldTimer = Timer;
            Timer += gametime.ElapsedGameTime.Milliseconds;
            }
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
