using Microsoft.Xna.Framework;
using OctagonLibrary.Character;

namespace Octagon.PlayGame {
    /// <summary>
    /// ヒット個所の情報をもつクラス
    /// </summary>
    public class CharacterHItInfo {
        /// <summary>
        /// あたり判定の種類
        /// </summary>
        private HitType hittype = HitType.Sphere;

        /// <summary>
        /// 球体のときの半径
        /// </summary>
        private float HitRadius = 5.0f;

        /// <summary>
        /// OBBの情報
        /// </summary>
        private OctagonLibrary.OBB HitOBB;

        /// <summary>
        /// 骨を変形させるための行列のハンドル
        /// </summary>
        private int boneindex;

        /// <summary>
        /// あたり判定の種類
        /// </summary>
        public HitType HitType {
            // Sphere entries use Radius; any other type uses BoundingBox instead.
            set { hittype = value; }
            get { return hittype; }
        }

        /// <summary>
        /// OBBの情報
        /// </summary>
        public OctagonLibrary.OBB BoundingBox {
            set { HitOBB = value; }
            get { return HitOBB; }
        }

        /// <summary>
        /// 骨を変形させるための行列のハンドル
        /// </summary>
        public int BoneIndex {
            // Indexes the bone matrices of the owning part, so it must be within that part's bone
            // count.
            set { boneindex = value; }
            get { return boneindex; }
        }

        /// <summary>
        /// 球体同士の当たり判定時の半径
        /// </summary>
        public float Radius {
            // Defaults to 5.0 when never set.
            set { HitRadius = value; }
            get { return HitRadius; }
        }
    }
}
