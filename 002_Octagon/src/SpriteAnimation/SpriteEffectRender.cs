/*
 * Batches sprite-animation frames and draws them in one instanced pass, while passing particle
 * frames to a GPU particle system. Callers queue effects with Add during the frame, then call Draw
 * once. Draw turns each queued effect's current frame into instance records or particle emissions,
 * issues the draw, and resets all counters. Add must therefore be called again every frame. All
 * arrays share one capacity fixed at construction, and input beyond it is dropped without error.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary.Graphics;

namespace OctagonLibrary.SpriteAnimation
{
    public class SpriteEffectRender : IDisposable
    {
        /// <summary>
        /// One instance record: three Vector4 values at offsets 0, 16 and 32, and a Color at 48,
        /// matching the element array below.
        /// </summary>
        private struct VERTEXBUFFER1
        {
            public Vector4 PTV0;
            public Vector4 PTV1;
            public Vector4 PTV2;
            public Color Color;
        }


        private GpuParticle Particle;
        Texture spritetexture;
        VERTEXBUFFER1[] InstanceBuffer;

        private VertexDeclaration SpriteVertexDeclaration;
        private int SpriteVertexStride;
        private GraphicsDevice device;
        private Effect effect;
        VertexBuffer vertexBuffer1;

     
        private Particle_Parameters[] ParticleList;
        /// <summary>
        /// Per-frame fill levels for DrawList, InstanceBuffer and ParticleList. Draw resets all
        /// three to 0.
        /// </summary>
        private int ParticleCount, PartsCount, DrawCount;

        VertexElement[] element = new VertexElement[]
            {	
				new VertexElement(0,  0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
                new VertexElement(0, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
                new VertexElement(0, 32, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
                new VertexElement(0, 48, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
			};

        private SpriteEffect[] DrawList;

        EffectTechnique Techenique_Draw;
        EffectParameter Parameter_TEX;
        EffectParameter Parameter_ProjTM;
        EffectParameter Parameter_ViewTM;
        SpriteAnimationData animationdata;

        /// <summary>
        /// View and Projection are write-only and go straight into the shared effect parameters, so
        /// they affect anything else drawing with the same Effect.
        /// </summary>
        public Matrix View
        {
            set
            {
                Parameter_ViewTM.SetValue(value);
            }
        }

        public Matrix Projection
        {
            set
            {
                Parameter_ProjTM.SetValue(value);
            }
        }

        public SpriteAnimationData Animation
        {
            get
            {
                return animationdata;
            }
        }

        /// <summary>
        /// maxsize bounds the queued effects, the part instances and the particles alike. The
        /// effect, device and texture all come from data, and the texture is bound to Tex once,
        /// here.
        /// </summary>
        public SpriteEffectRender(SpriteAnimationData data, GpuParticle particle, int maxsize)
        {
            device = data.SpriteEffect.GraphicsDevice;
            effect = data.SpriteEffect;
            Particle = particle;
            spritetexture = data.SpriteTexture;
            animationdata = data;
            SpriteVertexDeclaration = new VertexDeclaration(device, element);
            SpriteVertexStride = SpriteVertexDeclaration.GetVertexStrideSize(0);

            InstanceBuffer = new VERTEXBUFFER1[maxsize];
            DrawList = new SpriteEffect[maxsize];

            vertexBuffer1 = new VertexBuffer(device, SpriteVertexStride * maxsize, BufferUsage.WriteOnly);
            ParticleList = new Particle_Parameters[maxsize];

            Techenique_Draw = effect.Techniques["Technique1"];
            Parameter_TEX = effect.Parameters["Tex"];
            Parameter_ProjTM = effect.Parameters["ProjTM"];
            Parameter_ViewTM = effect.Parameters["ViewTM"];

            Parameter_TEX.SetValue(spritetexture);
        }
        /// <summary>
        /// Disposes the Effect taken from data.SpriteEffect as well, so that effect is unusable
        /// afterwards by anything else holding it. The texture is not disposed.
        /// </summary>
        public void Dispose()
        {

            if (effect != null)
            {
                effect.Dispose();
            }

            if (vertexBuffer1 != null)
            {
                vertexBuffer1.Dispose();
            }


            if (SpriteVertexDeclaration != null)
            {
                SpriteVertexDeclaration.Dispose();
            }
        }


        /// <summary>
        /// Effects without a Sequence are ignored, and once DrawList is full further calls are
        /// dropped. The stored reference is read later, in Draw.
        /// </summary>
        public void Add(SpriteEffect effectdata)
        {
            var sequence = effectdata.Sequence;
            if ((sequence != null) && (DrawList.Length > DrawCount))
            {
                DrawList[DrawCount] = effectdata;
                ++DrawCount;
            }
        }


        /// <summary>
        /// Returns immediately when nothing is queued, which also skips the counter reset. This is
        /// harmless, since every counter is already 0 in that case.
        /// </summary>
        public void Draw(GameTime gametime)
        {
            if (DrawCount == 0)
            {
                return;
            }

            for (var i = 0; i < DrawCount; ++i)
            {
                var frame = DrawList[i].CurrentFrame;

                if (frame == null)
                {
                    continue;
                }

                foreach (var f in frame)
                {
                    switch (f.Type)
                    {
                        case FrameType.Parts:
                            // This continue applies to the foreach, so once the instance buffer is
                            // full every further part frame is skipped, while particle frames can
                            // still be collected.
                            if (PartsCount >= InstanceBuffer.Length)
                            {
                                continue;
                            }

                            var parts = (PartsFrame)f;
                            // Packs the world position in xyz and the angle in w. Both are the
                            // part's local values plus the owning effect's offset.
                            var PTV0 = new Vector4(
                                parts.Position + DrawList[i].Position,
                                parts.Angle + DrawList[i].Angle);

                            InstanceBuffer[PartsCount].PTV0 = PTV0;
                            // Origin in xy and scale in zw. Example: a part scale of (2,1) with an
                            // effect Scale of 0.5 gives zw = (1, 0.5).
                            var PTV1 = new Vector4(
                                parts.Parts.Origin.X,
                                parts.Parts.Origin.Y,
                                parts.Scale.X * DrawList[i].Scale,
                                parts.Scale.Y * DrawList[i].Scale);
                            InstanceBuffer[PartsCount].PTV1 = PTV1;

                            // The source rectangle of the part within the sprite texture: x, y,
                            // width and height.
                            var PTV2 = new Vector4(
                                parts.Parts.X ,
                                parts.Parts.Y ,
                                parts.Parts.Width,
                                parts.Parts.Height);

                            InstanceBuffer[PartsCount].PTV2 = PTV2;
                            InstanceBuffer[PartsCount].Color = Color.Black;
                            ++PartsCount;

                            break;


                        case FrameType.Particle:
                            // Once ParticleList is full, further particle frames are skipped for
                            // this Draw.
                            if (ParticleCount >= ParticleList.Length)
                            {
                                continue;
                            }

                            var particleframe = (ParticleFrame)f;
                            ParticleList[ParticleCount] = particleframe.Particle;

                            // Moves the particle to the effect's position, turns both yaw limits
                            // by the effect's angle, and multiplies its scale by the effect's
                            // scale.
                            ParticleList[ParticleCount].position += DrawList[i].Position;
                            ParticleList[ParticleCount].anglemin.Y += DrawList[i].Angle;
                            ParticleList[ParticleCount].anglemax.Y += DrawList[i].Angle;
                            ParticleList[ParticleCount].scale *= DrawList[i].Scale;

                            ++ParticleCount;

                            break;
                    }

                }
            }

            if (PartsCount > 0)
            {
                // Uploads the whole InstanceBuffer, not just the first PartsCount entries.
                vertexBuffer1.SetData(InstanceBuffer);

                device.VertexDeclaration = SpriteVertexDeclaration;
                device.Vertices[0].SetSource(vertexBuffer1, 0, SpriteVertexStride);

                effect.CurrentTechnique = Techenique_Draw;
                effect.Begin();

                for (var j = 0; j < effect.CurrentTechnique.Passes.Count; ++j)
                {
                    var pass = effect.CurrentTechnique.Passes[j];

                    pass.Begin();
                    // Requests two triangles per collected part. For example, 3 parts means 6
                    // primitives.
                    device.DrawPrimitives(
                        PrimitiveType.TriangleStrip,
                        0,
                        2 * PartsCount);
                    pass.End();
                }

                effect.End();
            }

            for (var l = 0; l < ParticleCount; ++l)
            {
                // Particles are emitted after the sprite pass, from the adjusted copies in
                // ParticleList.
                Particle.Emit(ref ParticleList[l]);
            }

            DrawCount = 0;
            ParticleCount = 0;
            PartsCount = 0;
        }
    }


}
