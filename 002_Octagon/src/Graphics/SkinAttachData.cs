/*
 * Pairs an index with an inverse bind pose matrix for skin attachment.
 */
using Microsoft.Xna.Framework;

namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// スキンアタッチ用クラス
    /// </summary>
    public class SkinAttachData
    {
        public int index;
        public Matrix inverseBindPose;
    }
}
