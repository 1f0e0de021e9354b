/*
 * Defines an oriented bounding box with a center, three axes and per-axis half extents, plus a
 * sphere overlap test. Boxes are built from axis-aligned BoundingBox values and then carried into
 * world space by Transform, which re-normalizes the axes. The sphere test relies on the axes being
 * unit length, since it projects onto them directly.
 */
using System;
using Microsoft.Xna.Framework;
using OctagonLibrary.Character;

namespace OctagonLibrary
{
    public struct OBB
    {
        /// <summary>
        /// Box midpoint. Size holds half extents, so the box spans Center ± Size along each axis.
        /// </summary>
        public Vector3 Center;
       
        public Vector3 XAxis;
        public Vector3 YAxis;
        public Vector3 ZAxis;
       
        public Vector3 Size;


        /// <summary>
        /// Finds the point of the box nearest the sphere center and compares squared distances,
        /// which avoids a square root. Example: an identity-axis box at the origin with Size
        /// (1,1,1), and a sphere at (3,0,0) with radius 2. The nearest point is (1,0,0), d = 4, and
        /// 4 &lt;= 4, so the result is true. result returns that nearest point.
        /// </summary>
        public bool Intersects(ref BoundingSphere s, out Vector3 result)
        {

            ClosestPTPoint(ref s.Center, out result);
            Vector3 v;
            Vector3.Subtract(ref result, ref s.Center, out v);
            float d;
            Vector3.Dot(ref v, ref v, out d);
            return (d <= s.Radius * s.Radius);

        }

        /// <summary>
        /// Projects the offset from Center onto each axis and clamps it to ±half extent on that
        /// axis. A point inside the box comes back unchanged.
        /// </summary>
        private void ClosestPTPoint(ref Vector3 p, out Vector3 result)
        {
            Vector3 d;
            Vector3.Subtract(ref p, ref Center, out d);

            result = Center;
            float dist;
            Vector3.Dot(ref d, ref XAxis,out dist);
            if(dist > Size.X){
                dist = Size.X;
            }
            if(dist < -Size.X){
                dist = -Size.X;
            }
            result += dist * XAxis;
            Vector3.Dot(ref d, ref YAxis, out dist);
            if (dist > Size.Y)
            {
                dist = Size.Y;
            }
            if (dist < -Size.Y)
            {
                dist = -Size.Y;
            }
            result += dist * YAxis;

            Vector3.Dot(ref d, ref ZAxis, out dist);
            if (dist > Size.Z)
            {
                dist = Size.Z;
            }
            if (dist < -Size.Z)
            {
                dist = -Size.Z;
            }
            result += dist * ZAxis;

        }


        public static OBB CreateFromABB(ref BoundingBox abb)
        {
            OBB obb = new OBB();
            CreateFromABB(ref abb, out obb);
            return obb;

        }

        /// <summary>
        /// Min (0,0,0) and Max (4,2,2) give half lengths (2,1,1) and a center of (2,1,1), with
        /// world-aligned unit axes.
        /// </summary>
        public static void CreateFromABB(ref BoundingBox abb, out OBB obb)
        {
            //centerの取得

            float xlen = (abb.Max.X - abb.Min.X) / 2;
            float ylen = (abb.Max.Y - abb.Min.Y) / 2;
            float zlen = (abb.Max.Z - abb.Min.Z) / 2;

            obb.Center = new Vector3(abb.Min.X + xlen, abb.Min.Y + ylen, abb.Min.Z + zlen);

            //軸設定
            obb.XAxis = new Vector3(1, 0, 0);
            obb.YAxis = new Vector3(0, 1, 0);
            obb.ZAxis = new Vector3(0, 0, 1);

            //サイズ設定
            obb.Size = new Vector3(xlen, ylen, zlen);
        }



        /// <summary>
        /// Center receives the full matrix. The axes use a copy with the translation row (M41 to
        /// M43) zeroed, so they are only rotated or scaled, not moved. They are then normalized,
        /// and Size is copied unchanged, so any scale in the matrix moves the center but does not
        /// resize the box.
        /// </summary>
        public static void Transform(ref OBB inbox, out OBB outbox, ref Matrix matrix)
        {
            //座標変換
            Vector3.Transform(ref inbox.Center, ref matrix, out outbox.Center);

            //軸変換
            Matrix m = matrix;
            m.M41 = 0;
            m.M42 = 0;
            m.M43 = 0;

            Vector3.Transform(ref inbox.XAxis, ref m, out outbox.XAxis);
            Vector3.Transform(ref inbox.YAxis, ref m, out outbox.YAxis);
            Vector3.Transform(ref inbox.ZAxis, ref m, out outbox.ZAxis);

            //サイズ
            outbox.Size = inbox.Size;

            //正規化
            outbox.XAxis.Normalize();
            outbox.YAxis.Normalize();
            outbox.ZAxis.Normalize();
        }

    }

}
