using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Content;



namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// 動かすフレーム情報
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// デコンポーズしたかどうかのフラグ
        /// </summary>
        private bool decompose = false;

        /// <summary>
        /// ボーンのフレーム情報
        /// </summary>
        private int boneValue;

        /// <summary>
        /// 時間情報
        /// </summary>
        private TimeSpan timeValue;

        /// <summary>
        /// 変換情報
        /// </summary>
        private Matrix transformValue;

        /// <summary>
        /// ポジション
        /// </summary>
        private Vector3 position;

        /// <summary>
        /// スケール
        /// </summary>
        private Vector3 scale;

        /// <summary>
        /// 回転
        /// </summary>
        private Quaternion rotation;

        /// <summary>
        /// ボーン情報取得・設定
        /// </summary>
        public int Bone
        {
            get { return boneValue; }
            set { boneValue = value; }
        }

        /// <summary>
        /// 時間情報
        /// </summary>
        public TimeSpan Time
        {
            get { return timeValue; }
            set { timeValue = value; }
        }

        /// <summary>
        /// 変換情報
        /// </summary>
        public Matrix Transform
        {
            get { return transformValue; }
            set { transformValue = value; }
        }

        /// <summary>
        /// ポジション情報
        /// </summary>
        public Vector3 Position { get { return position; } }

        /// <summary>
        /// スケール情報
        /// </summary>
        public Vector3 Scale { get { return scale; } }

        /// <summary>
        /// 回転情報
        /// </summary>
        public Quaternion Rotation { get { return rotation; } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Keyframe() { }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bone">ボーン番号情報</param>
        /// <param name="time">時間情報</param>
        /// <param name="transform">変換情報</param>
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            this.boneValue = bone;
            this.timeValue = time;
            this.transformValue = transform;
        }

        /// <summary>
        /// Splits Transform into scale, rotation and position, once only. Until this is called,
        /// Position, Scale and Rotation hold their default values.
        /// </summary>
        public void Decompose()
        {
            if (decompose == false)
            {
                // The flag is set before decomposing and is never cleared, so assigning Transform
                // afterwards does not refresh Position, Scale or Rotation.
                decompose = true;

                // The out arguments write straight into the backing fields that the read-only
                // properties return.
                Transform.Decompose(out scale, out rotation, out position);
            }
        }
    }
}
