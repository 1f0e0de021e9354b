/*
 * Stores a list of keyframes and turns a time into a transform. The list is expected to be ordered
 * by time, and the last keyframe's time is taken as the length of the clip. GetTransform wraps the
 * time into that length and blends the two keyframes on either side of it. IsEnd uses the same
 * length to report when a clip that does not loop has run past its end. Decompose passes the same
 * call on to every keyframe, and it should run before transforms are read during play.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// キーフレームの集合
    /// </summary>
    public class KeyframeSet
    {
        /// <summary>
        /// Backing list; every method indexes it directly, so IsEnd and GetTransform need at least
        /// one keyframe in it.
        /// </summary>
        private IList<Keyframe> keyframesValue;

        #region アクセサ
        /// <summary>
        /// Gets a collection of the keyframe.
        /// </summary>
        public IList<Keyframe> Keyframes
        {
            get { return keyframesValue; }
            set { keyframesValue = value; }
        }
        #endregion

        /// <summary>
        /// Starts with an empty List, which must be filled before IsEnd or GetTransform is called.
        /// </summary>
        public KeyframeSet()
        {
            this.keyframesValue = new List<Keyframe>();
        }
        //シリアライズ用
        public KeyframeSet(IList<Keyframe> keyframes)
        {
            // Keeps the given list reference itself, so later changes made by the caller show up
            // here.
            this.keyframesValue = keyframes;
        }
        #region Decompose
         /// <summary>
         /// ゲーム実行中に呼び出す必要のある処理をキーフレーム設定の中で、実行する
         /// </summary>
        public void Decompose()
        {
            // Runs each keyframe's own Decompose in list order.
            foreach (Keyframe keyframe in this.Keyframes)
            {
                keyframe.Decompose();
            }
        }
        #endregion

        #region IsEnd
        /// <summary>
        /// キーフレームtimeの最後まできたか
        /// 現在のキーフレームtimeを渡す
        /// </summary>
        /// <param name="time">The time within the animation clip.</param>
        /// <returns>Returns true if the time is end of keyframe.</returns>
        public bool IsEnd(TimeSpan time,bool loop)
        {
            // The last keyframe's time is the clip length; for example, keyframes at 0, 400 and
            // 1000 ms give 1000.
            float totaltime = (float)this.keyframesValue[this.keyframesValue.Count -1 ].Time.TotalMilliseconds;
            // A looping clip never ends; a clip that does not loop ends only when time is strictly
            // past the last keyframe, so exactly 1000 ms still returns false.
            if (time.TotalMilliseconds > totaltime && loop == false)
            {
                return true;
            }
            
            return false;
        }
        #endregion

        #region GetTransform
        /// <summary>
        /// Gets a transform for the specified animation.
        /// 現在のキーフレームのトランスフォームを取得
        /// ループ対象
        /// </summary>
        /// <param name="time">The time within the animation clip.</param>
        /// <returns>Returns the transform matrix.</returns>
        public Matrix GetTransform(TimeSpan time)
        {
            float totaltime = (float)this.keyframesValue[this.keyframesValue.Count -1 ].Time.TotalMilliseconds;
            // Wraps the time into one cycle; with a length of 1000 ms, a time of 2500 ms becomes
            // 500.
            float realtime = (float)time.TotalMilliseconds % totaltime;
            // A time on an exact cycle boundary returns the first keyframe's stored transform
            // without blending.
            if (realtime == 0)
            {
                return this.keyframesValue[0].Transform;
            }
            int toIndex = 0;
            int frameIndex = 0;
            // Stops at the first keyframe later than realtime (toIndex), while frameIndex keeps
            // the last keyframe at or before it; at 500 ms over 0, 400, 1000 this gives frameIndex
            // 1 and toIndex 2.
            for (int i = 0; i < this.keyframesValue.Count; i++)
            {
                float frame = (float)this.keyframesValue[i].Time.TotalMilliseconds;
                if (frame > realtime)
                {
                    toIndex = i;
                    break;
                }
                frameIndex = i;
            }

            Matrix matrix;
            // Both indices stay 0 when the very first keyframe is already later than realtime, so
            // that keyframe's transform is used unchanged.
            if (frameIndex == toIndex)
            {
                matrix = this.keyframesValue[frameIndex].Transform;
            }
            else
            {
                float fFrameTime = (float)this.keyframesValue[frameIndex].Time.TotalMilliseconds;
                float tFrameTime = (float)this.keyframesValue[toIndex].Time.TotalMilliseconds;
                // Fraction of the way from the earlier keyframe to the later one: (400 - 500) /
                // (400 - 1000) ≈ 0.167.
                float rate = (fFrameTime - realtime) / (fFrameTime - tFrameTime);
                Vector3 pos = Vector3.Lerp(this.keyframesValue[frameIndex].Position, this.keyframesValue[toIndex].Position, rate);
                Vector3 scale = Vector3.Lerp(this.keyframesValue[frameIndex].Scale, this.keyframesValue[toIndex].Scale, rate);
                Quaternion rot = Quaternion.Slerp(this.keyframesValue[frameIndex].Rotation, this.keyframesValue[toIndex].Rotation, rate);

                Matrix mrot = Matrix.CreateFromQuaternion(rot);
                Matrix mpos = Matrix.CreateTranslation(pos);
                Matrix msc = Matrix.CreateScale(scale);
                // Rebuilds the matrix from the blended parts in scale, rotate, translate order,
                // following XNA's row-vector convention; the blended path ignores the keyframes'
                // stored Transform.
                matrix = msc * mrot * mpos;
            }
            return matrix;
        }
        #endregion
    }
}
