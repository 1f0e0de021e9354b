/*
 * Groups one particle emission's count, life, origin, speed and angle ranges, cut settings, scale
 * and rotation flag in a mutable struct, so assigning or passing it copies every field.
 */
using Microsoft.Xna.Framework;
using System.Xml.Serialization;

namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// パーティクルの放出情報を記録するクラス
    /// </summary>
    public struct Particle_Parameters
    {
        public int count;
        public float life;
        public Vector3 position;

        public float speedmin;
        public float speedmax;
        public Vector2 anglemin;
        public Vector2 anglemax;

        public Vector2 cut;
        public float cutsize;

        public float scale;
        public bool randomrot;
    }
}
