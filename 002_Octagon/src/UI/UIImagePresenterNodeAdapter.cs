/*
 * Image node whose displayed part can be swapped at runtime by name. The other overrides only pass
 * through to the base image adapter, so SetParts is the one behaviour this class adds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.UI
{
    public class UIImagePresenterNodeAdapter : UIImageNodeAdapter
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="node">ノード</param>
        public UIImagePresenterNodeAdapter(NodeData node) : base(node)
        {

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

            base.Update(gametime);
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

        /// <summary>
        /// プレゼンターでアイコンを変更するための処理
        /// </summary>
        /// <param name="partsname"></param>
        public void SetParts(String partsname)
        {
            // A name that is not in the UI data's Parts leaves the current part and rectangle
            // unchanged.
            if (NodeData.UIData.Parts.ContainsKey(partsname))
            {

                //パーツのセット
                partsdata = NodeData.UIData.Parts[partsname];

                // ベースになるサイズ情報の設定
                destbaserect = partsdata.CutRectangle;

                // ベースの表示位置を 0,0 の設定にする
                destbaserect.X = 0;
                // The cut rectangle's size is kept but its origin moves to 0,0, e.g. a part cut at
                // (64,32,16,16) becomes (0,0,16,16).
                destbaserect.Y = 0;
            
            }
        }
    }
}
