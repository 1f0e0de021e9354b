// Stand-in for XNA 3.1: Matrix, the real math the game calls.
// Row-major fields M11..M44, row vectors (v * M), right-handed, translation in M41..M43.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's Matrix, this stub has no public constructor, no Translation, Forward, Up or
    /// similar properties, no equality, addition or negation operators, and only some of the
    /// Create, Invert and Multiply overloads, so code that uses the missing members will not
    /// compile against it.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        // Used by the other stand-in types (content reading); the game does not call it.
        internal Matrix(float m11, float m12, float m13, float m14,
                        float m21, float m22, float m23, float m24,
                        float m31, float m32, float m33, float m34,
                        float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity
        {
            get
            {
                return new Matrix(1f, 0f, 0f, 0f,
                                  0f, 1f, 0f, 0f,
                                  0f, 0f, 1f, 0f,
                                  0f, 0f, 0f, 1f);
            }
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return CreateTranslation(position.X, position.Y, position.Z);
        }

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        public static Matrix CreateScale(float scale)
        {
            return Scaling(scale, scale, scale);
        }

        public static Matrix CreateScale(Vector3 scales)
        {
            return Scaling(scales.X, scales.Y, scales.Z);
        }

        private static Matrix Scaling(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            return m;
        }

        // Rotations are counter-clockwise looking down the axis toward the origin
        // (right-handed): RotationY(pi/2) takes +X to -Z.
        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M22 = c; m.M23 = s;
            m.M32 = -s; m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c; m.M13 = -s;
            m.M31 = s; m.M33 = c;
            return m;
        }

        public static Matrix CreateRotationZ(float radians)
        {
            float c = (float)Math.Cos(radians);
            float s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c; m.M12 = s;
            m.M21 = -s; m.M22 = c;
            return m;
        }

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
            Matrix m = Identity;
            m.M11 = 1f - 2f * (yy + zz);
            m.M12 = 2f * (xy + zw);
            m.M13 = 2f * (xz - yw);
            m.M21 = 2f * (xy - zw);
            m.M22 = 1f - 2f * (xx + zz);
            m.M23 = 2f * (yz + xw);
            m.M31 = 2f * (xz + yw);
            m.M32 = 2f * (yz - xw);
            m.M33 = 1f - 2f * (xx + yy);
            return m;
        }

        // Right-handed view matrix: the camera looks down its local -Z.
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = cameraPosition - cameraTarget;
            z.Normalize();
            Vector3 x = Vector3.Cross(cameraUpVector, z);
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, y.X, z.X, 0f,
                              x.Y, y.Y, z.Y, 0f,
                              x.Z, y.Z, z.Z, 0f,
                              -Vector3.Dot(x, cameraPosition), -Vector3.Dot(y, cameraPosition), -Vector3.Dot(z, cameraPosition), 1f);
        }

        // Right-handed projection, depth mapped to [0,1] (near to far).
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            if (fieldOfView <= 0f || fieldOfView >= Math.PI)
                throw new ArgumentOutOfRangeException("fieldOfView");
            if (nearPlaneDistance <= 0f)
                throw new ArgumentOutOfRangeException("nearPlaneDistance");
            if (farPlaneDistance <= 0f)
                throw new ArgumentOutOfRangeException("farPlaneDistance");
            if (nearPlaneDistance >= farPlaneDistance)
                throw new ArgumentOutOfRangeException("nearPlaneDistance");
            float yScale = 1f / (float)Math.Tan(fieldOfView * 0.5f);
            float xScale = yScale / aspectRatio;
            float range = nearPlaneDistance - farPlaneDistance;
            Matrix m = new Matrix();
            m.M11 = xScale;
            m.M22 = yScale;
            m.M33 = farPlaneDistance / range;
            m.M34 = -1f;
            m.M43 = nearPlaneDistance * farPlaneDistance / range;
            return m;
        }

        // Right-handed orthographic projection centred on the view axis, depth mapped to [0,1].
        public static Matrix CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane)
        {
            float range = zNearPlane - zFarPlane;
            Matrix m = Identity;
            m.M11 = 2f / width;
            m.M22 = 2f / height;
            m.M33 = 1f / range;
            m.M43 = zNearPlane / range;
            return m;
        }

        // Mirror through the plane: p' = p - 2 (n.p + d) n, with the plane normalized first.
        public static Matrix CreateReflection(Plane value)
        {
            value.Normalize();
            float a = value.Normal.X, b = value.Normal.Y, c = value.Normal.Z, d = value.D;
            return new Matrix(1f - 2f * a * a, -2f * a * b, -2f * a * c, 0f,
                              -2f * b * a, 1f - 2f * b * b, -2f * b * c, 0f,
                              -2f * c * a, -2f * c * b, 1f - 2f * c * c, 0f,
                              -2f * d * a, -2f * d * b, -2f * d * c, 1f);
        }

        public static Matrix Transpose(Matrix m)
        {
            return new Matrix(m.M11, m.M21, m.M31, m.M41,
                              m.M12, m.M22, m.M32, m.M42,
                              m.M13, m.M23, m.M33, m.M43,
                              m.M14, m.M24, m.M34, m.M44);
        }

        // General inverse by cofactors, built from the 2x2 minors of the top and bottom row pairs.
        public static Matrix Invert(Matrix m)
        {
            float s0 = m.M11 * m.M22 - m.M21 * m.M12;
            float s1 = m.M11 * m.M23 - m.M21 * m.M13;
            float s2 = m.M11 * m.M24 - m.M21 * m.M14;
            float s3 = m.M12 * m.M23 - m.M22 * m.M13;
            float s4 = m.M12 * m.M24 - m.M22 * m.M14;
            float s5 = m.M13 * m.M24 - m.M23 * m.M14;
            float c5 = m.M33 * m.M44 - m.M43 * m.M34;
            float c4 = m.M32 * m.M44 - m.M42 * m.M34;
            float c3 = m.M32 * m.M43 - m.M42 * m.M33;
            float c2 = m.M31 * m.M44 - m.M41 * m.M34;
            float c1 = m.M31 * m.M43 - m.M41 * m.M33;
            float c0 = m.M31 * m.M42 - m.M41 * m.M32;
            float inv = 1f / (s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0);
            Matrix r;
            r.M11 = (m.M22 * c5 - m.M23 * c4 + m.M24 * c3) * inv;
            r.M12 = (-m.M12 * c5 + m.M13 * c4 - m.M14 * c3) * inv;
            r.M13 = (m.M42 * s5 - m.M43 * s4 + m.M44 * s3) * inv;
            r.M14 = (-m.M32 * s5 + m.M33 * s4 - m.M34 * s3) * inv;
            r.M21 = (-m.M21 * c5 + m.M23 * c2 - m.M24 * c1) * inv;
            r.M22 = (m.M11 * c5 - m.M13 * c2 + m.M14 * c1) * inv;
            r.M23 = (-m.M41 * s5 + m.M43 * s2 - m.M44 * s1) * inv;
            r.M24 = (m.M31 * s5 - m.M33 * s2 + m.M34 * s1) * inv;
            r.M31 = (m.M21 * c4 - m.M22 * c2 + m.M24 * c0) * inv;
            r.M32 = (-m.M11 * c4 + m.M12 * c2 - m.M14 * c0) * inv;
            r.M33 = (m.M41 * s4 - m.M42 * s2 + m.M44 * s0) * inv;
            r.M34 = (-m.M31 * s4 + m.M32 * s2 - m.M34 * s0) * inv;
            r.M41 = (-m.M21 * c3 + m.M22 * c1 - m.M23 * c0) * inv;
            r.M42 = (m.M11 * c3 - m.M12 * c1 + m.M13 * c0) * inv;
            r.M43 = (-m.M41 * s3 + m.M42 * s1 - m.M43 * s0) * inv;
            r.M44 = (m.M31 * s3 - m.M32 * s1 + m.M33 * s0) * inv;
            return r;
        }

        public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result)
        {
            result = a * b;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix r;
            r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
            r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
            r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
            r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
            r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
            r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
            r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
            r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
            r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
            r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
            r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
            r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
            r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
            r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
            r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
            r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
            return r;
        }

        // Splits a scale * rotation * translation matrix; false when a scale is zero.
        public bool Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation)
        {
            translation = new Vector3(M41, M42, M43);
            Vector3 r1 = new Vector3(M11, M12, M13);
            Vector3 r2 = new Vector3(M21, M22, M23);
            Vector3 r3 = new Vector3(M31, M32, M33);
            float sx = r1.Length(), sy = r2.Length(), sz = r3.Length();
            if (Vector3.Dot(Vector3.Cross(r1, r2), r3) < 0f)
                sx = -sx;
            scale = new Vector3(sx, sy, sz);
            const float epsilon = 1e-6f;
            if (Math.Abs(sx) < epsilon || Math.Abs(sy) < epsilon || Math.Abs(sz) < epsilon)
            {
                rotation = new Quaternion(0f, 0f, 0f, 1f);
                return false;
            }
            r1 /= sx;
            r2 /= sy;
            r3 /= sz;
            rotation = RotationToQuaternion(r1, r2, r3);
            return true;
        }

        // Unit quaternion of a pure rotation given by its three rows (inverse of CreateFromQuaternion).
        private static Quaternion RotationToQuaternion(Vector3 r1, Vector3 r2, Vector3 r3)
        {
            float m11 = r1.X, m12 = r1.Y, m13 = r1.Z;
            float m21 = r2.X, m22 = r2.Y, m23 = r2.Z;
            float m31 = r3.X, m32 = r3.Y, m33 = r3.Z;
            float trace = m11 + m22 + m33;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m23 - m32) / s, (m31 - m13) / s, (m12 - m21) / s, 0.25f * s);
            }
            else if (m11 >= m22 && m11 >= m33)
            {
                float s = (float)Math.Sqrt(1f + m11 - m22 - m33) * 2f;
                q = new Quaternion(0.25f * s, (m12 + m21) / s, (m13 + m31) / s, (m23 - m32) / s);
            }
            else if (m22 > m33)
            {
                float s = (float)Math.Sqrt(1f + m22 - m11 - m33) * 2f;
                q = new Quaternion((m12 + m21) / s, 0.25f * s, (m23 + m32) / s, (m31 - m13) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m33 - m11 - m22) * 2f;
                q = new Quaternion((m13 + m31) / s, (m23 + m32) / s, 0.25f * s, (m12 - m21) / s);
            }
            return q;
        }
    }
}
