/*
 * Poses a model's bones for one moment of an animation clip. The constructor sizes per-bone arrays
 * from the model's bone count. Update walks the bones in index order and takes each bone's local
 * matrix from one of three places: the clip's keyframe set by bone index when the clip has an
 * indexed table, otherwise the set by bone name, otherwise the bone's own Transform. It then
 * chains that matrix onto the parent's result. The overload without an array writes into an
 * internal array exposed as Transform.
 */
using System;
using Microsoft.Xna.Framework;


using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// アニメーションを進めていくためのクラス
    /// </summary>
    public class AnimationPlayer
    {
        /// <summary>
        /// ターゲットにしているモデル
        /// </summary>
        private Model currenttarget;

        /// <summary>
        /// フレームのインデックス
        /// </summary>
        private int[] frameindex;

        /// <summary>
        /// タイムのインデックス
        /// </summary>
        private TimeSpan[] timeindex;



        private Matrix[] worldTransforms;


        /// <summary>
        /// トランスフォーム情報を返す
        /// </summary>
        public Matrix[] Transform { get { return worldTransforms; } }

        public Model Target{get{return currenttarget;}}

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="target">ターゲット</param>
        public AnimationPlayer(Model target)
        {

            currenttarget = target;

            // Sized by the target's bone count, so an array passed to Update needs at least this
            // many entries.
            worldTransforms = new Matrix[target.Bones.Count];
            frameindex = new int[target.Bones.Count];
            timeindex = new TimeSpan[target.Bones.Count];

        }

        /// <summary>
        /// Samples only the clip's first indexed keyframe set at the given time, and returns
        /// Identity when the clip has no indexed table or no set at index 0.
        /// </summary>
        public Matrix GetTopKeyFrame(AnimationClip clip, TimeSpan time)
        {
            Matrix result = Matrix.Identity;


            if (clip.KeyframesetbyIndex!=null && clip.KeyframesetbyIndex[0] != null)
            {
                KeyframeSet set = clip.KeyframesetbyIndex[0];

                result=set.GetTransform(time);

            }

            return result;
        }

        /// <summary>
        /// アニメーションを反映させるためのアップデート処理
        /// </summary>
        /// <param name="clip">処理対象のクリップ</param>
        /// <param name="time">時間</param>
        /// <param name="boneTransforms">ボーン情報</param>
        public void Update(AnimationClip clip,ref TimeSpan time,Matrix[] boneTransforms)
        {

            if (clip == null)
            {
                // Without a clip, the model's stored absolute bone transforms are copied out
                // unchanged.
                currenttarget.CopyAbsoluteBoneTransformsTo(boneTransforms);

                return;
            }
            int size = currenttarget.Bones.Count;

            for (int i = 0; i < size; i++)
            {

                ModelBone bone = currenttarget.Bones[i];
                Matrix transform;


                // An indexed table takes priority, and the name-keyed table is consulted only when
                // none exists; a bone with no entry in either keeps its own Transform.
                if (clip.KeyframesetbyIndex != null)
                {
                    if (clip.KeyframesetbyIndex[i] != null)
                    {
                        KeyframeSet set = clip.KeyframesetbyIndex[i];

                        transform = set.GetTransform(time);
                    }
                    else
                    {
                        transform = bone.Transform;

                    }
                }
                else
                {
                    //ボーンの名前で指定しているアニメーション情報があるならば
                    if (clip.Keyframeset.ContainsKey(bone.Name))
                    {
                        KeyframeSet set = clip.Keyframeset[bone.Name];

                        transform = set.GetTransform(time);
                    }
                    else
                    {
                        transform = bone.Transform;
                    }
                }

                // Multiplying local by parent (XNA row-vector order) places the bone in model
                // space, e.g. a local offset (0,1,0) under a parent at (2,0,0) gives (2,1,0); the
                // parent's entry must already be filled in this pass, so each parent's Index must
                // be lower than its children's.
                if (bone.Parent != null)
                {
                    boneTransforms[i] = transform * boneTransforms[bone.Parent.Index];

                }
                else
                {
                    boneTransforms[i] = transform;
                }






            }

        }

        /// <summary>
        /// アニメーションを反映させるためのアップデート処理
        /// </summary>
        /// <param name="clip">処理対象のクリップ</param>
        /// <param name="time">時間</param>
        public void Update(AnimationClip clip, ref TimeSpan time)
        {
            //アニメーション情報を生成する
            Update(clip, ref time, worldTransforms);
        }
    }
}
