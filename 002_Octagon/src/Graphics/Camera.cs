/*
 * Holds position, target, up vector and lens settings, and Update rebuilds View and Projection
 * from them. Changing a property has no effect on the matrices until the next Update. Derived
 * cameras override Update to set Position or Up first and then call this one. Defaults are a 45°
 * field of view, 4:3 aspect, near plane 1 and far plane 1,000,000.
 */
using Microsoft.Xna.Framework;

namespace OctagonLibrary.Graphics
{
    public class Camera
    {
        private Matrix view;
        private Matrix projection;
        private Vector3 position;

        public Matrix View
        {
            get { return view; }
        }
        public Matrix Projection
        {
            get { return projection; }
        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        private Vector3 lookAt = Vector3.Zero;
        public Vector3 LookAt
        {
            get { return lookAt; }
            set { lookAt = value; }
        }

        private Vector3 up = Vector3.Up;
        public Vector3 Up
        {
            get { return up; }
            set { up = value; }
        }

        private float aspectRatio = 4.0f / 3.0f;
        public float AspectRatio
        {
            get { return aspectRatio; }
            set { 
                aspectRatio = value;
            }
        }

        private float fieldOfView = MathHelper.ToRadians(45.0f);
        public float FieldOfView
        {
            get { return fieldOfView; }
            set { 
                fieldOfView = value;
            }
        }
        
        private float nearPlaneDistance = 1.0f;
        public float NearPlaneDistance
        {
            get { return nearPlaneDistance; }
            set {
                nearPlaneDistance = value;
            }
        }

        private float farPlaneDistance = 1000000.0f;
        public float FarPlaneDistance
        {
            get { return farPlaneDistance; }
            set
            {
                farPlaneDistance = value;
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            view = Matrix.CreateLookAt(Position, LookAt, Up);
            // XNA's perspective helper throws ArgumentOutOfRangeException unless the field of view
            // is between 0 and π, the near distance is positive and the near distance is less than
            // the far one.
            projection = Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearPlaneDistance, FarPlaneDistance);
        }
    }
}
