using Microsoft.Xna.Framework;

namespace Octagon
{
    /// <summary>
    /// 当たり判定の基準の大きさ
    /// </summary>
    public class CollisionManager
    {
        /// <summary>復活する物の当たり判定</summary>
        public BoundingSphere revival;
        /// <summary>破片の当たり判定</summary>
        public BoundingSphere fragment;
    }
}
