/*
 * Holds the name-keyed clip dictionary handed to the animation player; the constructor stores the
 * given reference, so later changes to that dictionary show through AnimationClips.
 */
using System.Collections.Generic;

namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// 外部からくるアニメーション情報を格納するクラス。
    /// AnimationPlayerクラスへの入力情報として利用する
    /// </summary>
    public class AnimationData
    {
        /// <summary>
        /// アニメーションクリップを操作用辞書
        /// </summary>
        private IDictionary<string, AnimationClip> animationClipsValue;
        public IDictionary<string, AnimationClip> AnimationClips
        {
            get { return animationClipsValue; }
        }

        /// <summary>
        /// アニメーションデータの初期化
        /// </summary>
        public AnimationData(IDictionary<string, AnimationClip> clips)
        {
            // No null check is made; a null dictionary is stored as given.
            this.animationClipsValue = clips;
        }
    }
}
