using Microsoft.Xna.Framework;

namespace OctagonLibrary
{
    /// <summary>
    /// シーンの基本クラス
    /// </summary>
    public abstract class Scene
    {
        /// <summary>
        /// シーンのID
        /// </summary>
        protected int sceneID = -1;

        /// <summary>
        /// シーンのID
        /// </summary>
        public int SceneID
        {
            // -1 until a derived class assigns sceneID, because only subclasses can set it.
            get { return sceneID; }
        }

        /// <summary>
        /// 退出フラグ
        /// </summary>
        protected bool isExiting = false;

        /// <summary>
        /// 退出フラグ
        /// </summary>
        public bool IsExit
        {
            // Only derived classes raise isExiting. Callers poll IsExit to learn the scene wants
            // to leave.
            get { return isExiting; }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public virtual void Initialize() {}

        /// <summary>
        /// 削除処理
        /// </summary>
        public virtual void Destroy() {}

        /// <summary>
        /// 更新処理
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        public abstract void Update(GameTime gameTime);

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        public abstract void Draw(GameTime gameTime);
    }
}
