/*
 * Places the camera on a circle of radius depth around LookAt, raised by height along whichever
 * axis Up points at, with angle giving the position on that circle in radians. Position is set
 * before base.Update builds the matrices. With the default Up (0, 1, 0) and angle 0, Position is
 * LookAt + (0, 70, 300).
 */
using System;
using Microsoft.Xna.Framework;

namespace OctagonLibrary.Graphics
{
    public class DepthCamera : Camera
    {
        private float angle;
        public float Angle
        {
            get { return angle; }
            set { angle = value; }
        }

        private float depth = 300.0f;
        public float Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        private float height = 70.0f;
        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        public override void Update(GameTime gameTime)
        {
            Vector3 p = new Vector3();

            // The test is exact equality, so any Up that is not exactly the unit X or Y axis,
            // including tilted vectors, takes the third branch.
            if (Up.X == 1)
            {
                p.X = LookAt.X + height;
                p.Y = LookAt.Y + (float)Math.Sin(angle) * depth;
                p.Z = LookAt.Z + (float)Math.Cos(angle) * depth;
            }
            else if (Up.Y == 1)
            {
                p.Y = LookAt.Y + height;
                p.X = LookAt.X + (float)Math.Sin(angle) * depth;
                p.Z = LookAt.Z + (float)Math.Cos(angle) * depth;
            }
            else
            {
                // In the Z-up case the sine and cosine swap axes, so angle 0 puts the camera along
                // +X instead of +Z.
                p.Z = LookAt.Z + height;
                p.Y = LookAt.Y + (float)Math.Sin(angle) * depth;
                p.X = LookAt.X + (float)Math.Cos(angle) * depth;
            }

            Position = p;
            base.Update(gameTime);
        }
    }
}
