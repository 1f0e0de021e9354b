/*
 * Orbits the camera around LookAt: an offset of depth along +Z is rotated by XAngle and then
 * YAngle, and the result is added to LookAt to give Position. The up vector gets the same two
 * rotations plus a final rotation by ZAngle, so ZAngle rolls the view without moving the camera.
 * Angles are radians, as the XNA rotation helpers take them; with all three at 0 and depth 300,
 * Position is LookAt + (0, 0, 300).
 */
using System;
using Microsoft.Xna.Framework;

namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// 注視モードと俯瞰モードのみの素直なカメラです
    /// 回転がメインになりカメラ移動には専用の別クラスを使用します
    /// </summary>
    public class AngleCamera : Camera
    {
        #region Parameter

        // X軸の回転角度
        private float xangle;
        public float XAngle
        {
            get { return xangle; }
            set { xangle = value; }
        }

        //Y軸の回転角度
        private float yangle;
        public float YAngle
        {
            get { return yangle; }
            set { yangle = value; }
        }

        //Z軸の回転角度
        private float zangle;
        public float ZAngle
        {
            get { return zangle; }
            set { zangle = value; }
        }
        
        private float depth = 300.0f;
        public float Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        #endregion

        public override void Update(GameTime gameTime)
        {
            // 高さ深度を初期値
            Vector3 p = new Vector3(0, 0, depth);

            //回転テンソルを作る
            Matrix xrot = Matrix.CreateRotationX(xangle);

            //回転テンソルで座標を回転
            p = Vector3.Transform(p, xrot);

            //回転テンソルを作る
            Matrix yrot = Matrix.CreateRotationY(yangle);

            //回転テンソルで座標を回転
            p = Vector3.Transform(p, yrot);

            //上方
            Vector3 up = Vector3.Up;

            //回転テンソルを作る
            Matrix zrot = Matrix.CreateRotationZ(zangle);

            //回転テンソルで座標を回転
            up = Vector3.Transform(up, xrot);
            // Up follows the same X-then-Y order as the position so it stays consistent with the
            // view direction before the Z roll is added.
            up = Vector3.Transform(up, yrot);
            up = Vector3.Transform(up, zrot);

            // 正規化
            up.Normalize();

            // Up and Position must be set before base.Update, which reads both to build the view
            // matrix.
            Up = up;

            //視点位置にたす
            Position = LookAt + p;

            base.Update(gameTime);
        }
    }
}
