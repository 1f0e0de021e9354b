/*
 * Runs a particle system whose per-particle state lives in GPU render targets of 256×256
 * half-float texels, not in CPU arrays. Emit queues new particles on the CPU as point vertices and
 * gives each one the next texel of the parameter grid. Update advances every particle by drawing
 * one quad that reads the previous frame's three parameter textures and writes a new set. It then
 * draws the queued points into their texels. Draw reads the newest set and expands it into quads,
 * and Dispose releases the GPU resources together with the private content manager.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace OctagonLibrary.Graphics
{
    public class GpuParticle : IDisposable
    {
        /// <summary>
        /// Layout of one queued particle as uploaded to an emitter vertex buffer. It matches the
        /// declaration built in the constructor at byte offsets 0, 8, 24 and 40, which gives a
        /// 56-byte stride.
        /// </summary>
        private struct EmVertex
        {
            /// <summary>
            /// Texel-centre coordinate in the parameter textures where this particle's state is
            /// written.
            /// </summary>
            public Vector2 Position;
            /// <summary>
            /// Both Emit overloads fill PTV0 with position and life, PTV1 with velocity and a
            /// rotation angle, and PTV2 with texture cut u, v, cut size and scale.
            /// </summary>
            public Vector4 PTV0;
            public Vector4 PTV1;
            public Vector4 PTV2;
        }

        const int Emitmax = 2048;

        /// <summary>
        /// Size of the parameter grid. Each particle occupies one texel, so the grid has 65536
        /// slots.
        /// </summary>
        const int m_ParamWidth = 256;
        const int m_ParamHeight = 256;
        /// <summary>
        /// Number of parameter textures per set, which matches render target slots 0 to 2. PTVFCnt
        /// is how many copies of each set rotate between frames, and EmVBFCnt how many emitter
        /// buffers rotate.
        /// </summary>
        const uint m_PTVNCnt = 3;
        const uint m_PTVFCnt = 3;
        const uint m_EmVBFCnt = 3;

        /// <summary>
        /// Becomes true after the first Update has cleared all nine parameter targets.
        /// </summary>
        bool initflag = false;

        GraphicsDevice device;
        ContentManager content;

        Effect m_pFX;
        Texture2D m_pTex;
        Texture2D m_pPTC;
        /// <summary>
        /// Indexed as [parameter kind, frame copy]. Update reads the column at the old m_PTVFlip
        /// and writes the column at the new one.
        /// </summary>
        RenderTarget2D[,] m_pPTV = new RenderTarget2D[m_PTVNCnt, m_PTVFCnt];

        /// <summary>
        /// The column of m_pPTV written most recently, which Draw and RenderParamTex sample.
        /// </summary>
        uint m_PTVFlip;

        VertexDeclaration m_pEmVBDecl;
        int m_EmVBStride;
        int m_EmVBCountMax;
        /// <summary>
        /// Largest texel-centre coordinate. Stepping past it wraps the next emit position.
        /// </summary>
        Vector2 m_EmVBPosMax;

        /// <summary>
        /// Which of the three emitter buffers receives the next upload.
        /// </summary>
        uint m_EmVBFlip;
        /// <summary>
        /// Particles queued since the last Update. It is capped at m_EmVBCountMax and reset to zero
        /// once the batch is drawn.
        /// </summary>
        int m_EmVBCount;
        /// <summary>
        /// Next texel centre to assign. It is not reset by Update, so new particles cycle through
        /// the whole grid and eventually reuse the oldest slots.
        /// </summary>
        Vector2 m_EmVBPos;
        /// <summary>
        /// CPU staging array for queued vertices. m_pEmVBIndex advances in step with m_EmVBCount,
        /// and both are reset together.
        /// </summary>
        EmVertex[] m_pEmVBLocked;
        int m_pEmVBIndex;

        VertexBuffer[] m_pEmVB = new VertexBuffer[m_EmVBFCnt];

        VertexDeclaration m_pOpVBDecl;
        int m_OpVBStride;
        VertexBuffer m_pOpVB;

        VertexDeclaration m_pVBDecl;
        int m_VB0Stride;
        int m_VB0Count;

        VertexBuffer m_pVB0;
        int m_VB1Stride;
        VertexBuffer m_pVB1;

        EffectTechnique Techenique_VIEWPARAMTEX;
        EffectTechnique Techenique_DRAWPARTICLES;
        EffectTechnique Techenique_OP;
        EffectTechnique Techenique_EMIT;

        EffectParameter Parameter_TEX;
        EffectParameter Parameter_PTV0;
        EffectParameter Parameter_PTV1;
        EffectParameter Parameter_PTV2;
        EffectParameter Parameter_PTC;
        EffectParameter Parameter_ProjTM;
        EffectParameter Parameter_ViewTM;

        Random rand = new Random();

        /// <summary>ビュー行列です。</summary>
        public Matrix View
        {
            set {
                Parameter_ViewTM.SetValue(value);
            }
        }
        public Matrix Projection
        {
            set {
                Parameter_ProjTM.SetValue(value);
            }
        }
        /// <summary>
        /// Loads the effect and texture through its own content manager and allocates nine
        /// parameter targets plus three emitter buffers of emitmax vertices each. It also builds
        /// the update quad and the two drawing streams, then caches technique and parameter
        /// handles.
        /// </summary>
        public GpuParticle(Game game, int emitmax)
        {
            //-- GraphicsDevice取得.
            device = game.GraphicsDevice;

            //-- コンテンツマネージャ作成..
            content = new ContentManager(game.Services);
            content.RootDirectory = "Content";

            //-- シェーダー読み込み.
            m_pFX = content.Load<Effect>("fx/gpuparticle_xdk");

            //-- テクスチャ読み込み.
            m_pTex = content.Load<Texture2D>("Texture/effect_set01");
            m_pPTC = null;

            //-- パーティクルパラメータベクターテクスチャ作成..
            for (int i = 0; i != m_PTVNCnt; ++i) {
                for (int j = 0; j != m_PTVFCnt; ++j) {
                    m_pPTV[i, j] = new RenderTarget2D(device, m_ParamWidth,
                                            m_ParamHeight, 1, SurfaceFormat.HalfVector4);
                }
            }
            m_PTVFlip = 0;

            //  出力VB.
            VertexElement[] decl_tmp0 = new VertexElement[4];
            decl_tmp0[0] = new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0);
            decl_tmp0[1] = new VertexElement(0, 8, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0);
            decl_tmp0[2] = new VertexElement(0, 24, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1);
            decl_tmp0[3] = new VertexElement(0, 40, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2);
            m_pEmVBDecl = new VertexDeclaration(device, decl_tmp0);
            m_EmVBStride = m_pEmVBDecl.GetVertexStrideSize(0);

            m_EmVBCountMax = emitmax;
            // 0.5/256 ≈ 0.00195, so the start position is the centre of texel 0 and the maximum is
            // 1 − 0.00195 ≈ 0.99805, the centre of texel 255.
            m_EmVBPosMax = new Vector2(1.0F - 0.5F / m_ParamWidth, 1.0F - 0.5F / m_ParamHeight);
            for (int i = 0; i != m_EmVBFCnt; ++i) {
                m_pEmVB[i] = new VertexBuffer(device, m_EmVBStride * m_EmVBCountMax, BufferUsage.None);
            }
            m_EmVBFlip = 0;
            m_EmVBCount = 0;
            m_EmVBPos = new Vector2(0.5F / m_ParamWidth, 0.5F / m_ParamHeight);

            //-- EmVertexロック配列.
            m_pEmVBLocked = new EmVertex[m_EmVBCountMax];
            m_pEmVBIndex = 0;

            //  入力VB.
            VertexElement[] decl_tmp1 = new VertexElement[1];
            decl_tmp1[0] = new VertexElement(0, 0, VertexElementFormat.HalfVector2, VertexElementMethod.Default, VertexElementUsage.Position, 0);
            m_pOpVBDecl = new VertexDeclaration(device, decl_tmp1);
            m_OpVBStride = m_pOpVBDecl.GetVertexStrideSize(0);
            m_pOpVB = new VertexBuffer(device, m_OpVBStride * 4, BufferUsage.None);

            // Corners are in triangle-strip order, so two triangles cover the whole 256×256 update
            // viewport.
            HalfVector2[] op_vert = new HalfVector2[4];
            op_vert[0] = new HalfVector2(0, 0);
            op_vert[1] = new HalfVector2(0, 1);
            op_vert[2] = new HalfVector2(1, 0);
            op_vert[3] = new HalfVector2(1, 1);
            m_pOpVB.SetData<HalfVector2>(op_vert);

            //  表示用VB.
            VertexElement[] decl_tmp2 = new VertexElement[2];
            decl_tmp2[0] = new VertexElement(0, 0, VertexElementFormat.HalfVector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0);
            // Stream 0 supplies a per-particle texel coordinate and stream 1 a quad corner, each
            // from its own buffer.
            decl_tmp2[1] = new VertexElement(1, 0, VertexElementFormat.HalfVector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1);

            m_pVBDecl = new VertexDeclaration(device, decl_tmp2);
            m_VB0Stride = m_pVBDecl.GetVertexStrideSize(0);
            m_VB0Count = (m_ParamWidth * m_ParamHeight);
            m_pVB0 = new VertexBuffer(device, m_VB0Stride * m_VB0Count, BufferUsage.None);

            HalfVector2[] data = new HalfVector2[m_VB0Count];
            for (int i = 0; i != m_ParamHeight; ++i) {
                for (int j = 0; j != m_ParamWidth; ++j) {
                    // Entry i*256 + j holds the centre of texel (j, i). The first entry, for
                    // example, is (0.5/256, 0.5/256).
                    data[(i * m_ParamWidth) + j] = new HalfVector2((j + 0.5F) / m_ParamWidth, (i + 0.5F) / m_ParamHeight);
                }
            }
            m_pVB0.SetData<HalfVector2>(data);

            // Both streams carry a single HalfVector2, so the stride read for stream 0 also fits
            // stream 1.
            m_VB1Stride = m_pVBDecl.GetVertexStrideSize(0);
            m_pVB1 = new VertexBuffer(device, m_VB1Stride * 4, BufferUsage.None);

            HalfVector2[] dataV1 = new HalfVector2[4];
            // Corners go round the square (0,0), (0,1), (1,1), (1,0) instead of in strip order.
            dataV1[0] = new HalfVector2(0, 0);
            dataV1[1] = new HalfVector2(0, 1);
            dataV1[2] = new HalfVector2(1, 1);
            dataV1[3] = new HalfVector2(1, 0);
            m_pVB1.SetData<HalfVector2>(dataV1);

            //  テクニック、パラメータの取得.
            Techenique_VIEWPARAMTEX = m_pFX.Techniques["VIEWPARAMTEX"];
            Techenique_EMIT = m_pFX.Techniques["EMIT"];
            Techenique_OP = m_pFX.Techniques["OP"];
            Techenique_DRAWPARTICLES = m_pFX.Techniques["DRAWPARTICLES"];

            Parameter_TEX = m_pFX.Parameters["Tex"];
            Parameter_PTV0 = m_pFX.Parameters["PTV0"];
            Parameter_PTV1 = m_pFX.Parameters["PTV1"];
            Parameter_PTV2 = m_pFX.Parameters["PTV2"];
            Parameter_PTC = m_pFX.Parameters["PTC"];
            Parameter_ProjTM = m_pFX.Parameters["ProjTM"];
            Parameter_ViewTM = m_pFX.Parameters["ViewTM"];
        }

        /// <summary>
        /// Releases the buffers and declarations first, then the parameter targets, then the loaded
        /// assets. It finishes by unloading and disposing the content manager.
        /// </summary>
        public void Dispose()
        {
            //-- 表示用VBおよびVDを破棄します..
            m_pVB1.Dispose();
            m_pVB0.Dispose();
            m_pVBDecl.Dispose();

            //-- パーティクル更新用VBおよびVDを破棄します..
            m_pOpVB.Dispose();
            m_pOpVBDecl.Dispose();

            //-- 放出パーティクルバッファを破棄します..
            for (int i = 0; i != m_EmVBFCnt ; ++i) {
                m_pEmVB[i].Dispose();
                m_pEmVB[i] = null;
            }
            m_pEmVBDecl.Dispose();

            //-- パラメータテクスチャを破棄します..
            for (int i = 0; i != m_PTVNCnt; ++i) {
                for (int j = 0; j != m_PTVFCnt; ++j) {
                    m_pPTV[i,j].Dispose();
                }
            }

            if (m_pPTC != null) {
                m_pPTC.Dispose();
                m_pPTC = null;
            }
            if (m_pTex != null) {
                m_pTex.Dispose();
                m_pTex = null;
            }
            if (m_pFX != null) {
                m_pFX.Dispose();
                m_pFX = null;
            }
            if (content != null) {
                content.Unload();
                content.Dispose();
                content = null;
            }
        }

        public void Update(GameTime gametime)
        {
            //-- パーティクルパラメータテクスチャを作成します..
            if (!initflag) {
                // Render targets start with undefined contents, so all nine are cleared to zero
                // once, before any pass samples them.
                for (uint i = 0; i != m_PTVNCnt; ++i) {
                    for (uint j = 0; j != m_PTVFCnt; ++j) {
                        device.SetRenderTarget(0, m_pPTV[i, j]);
                        device.Clear(new Color(0, 0, 0, 0));
                    }
                }
                device.SetRenderTarget(0, null);
                initflag = true;
            }
            //-- ビューポートセーブ.
            Viewport defaultViewport = device.Viewport;

            //-- 更新ターゲット設定..
            Viewport newViewport = new Viewport();
            newViewport.X = 0;
            newViewport.Y = 0;
            newViewport.Width = m_ParamWidth;
            newViewport.Height = m_ParamHeight;
            newViewport.MinDepth = 0.0F;
            newViewport.MaxDepth=1.0F;
            device.Viewport = newViewport;

            // With three copies, successive Updates write columns 1, 2, 0, 1 and so on, each time
            // reading the column written just before.
            uint prepass = m_PTVFlip;
            if ((++m_PTVFlip) >= m_PTVFCnt) //-- PTVFの変更.
            {
                m_PTVFlip = 0;
            }
            uint curpass = m_PTVFlip;

            // With multiple render targets bound, one pass writes all three parameter kinds at
            // once.
            device.SetRenderTarget(0, m_pPTV[0, curpass]);
            device.SetRenderTarget(1, m_pPTV[1, curpass]);
            device.SetRenderTarget(2, m_pPTV[2, curpass]);

            m_pFX.CurrentTechnique = Techenique_OP;
            Parameter_PTV0.SetValue(m_pPTV[0, prepass].GetTexture());
            Parameter_PTV1.SetValue(m_pPTV[1, prepass].GetTexture());
            Parameter_PTV2.SetValue(m_pPTV[2, prepass].GetTexture());
            Parameter_PTC.SetValue(m_pPTC);

            //-- パーティクルの更新.
            RenderOp();

            //-- エミッタバッファの受け取り.
            if (m_EmVBCount != 0) {
                // The whole staging array is uploaded, but only the first m_EmVBCount vertices are
                // drawn.
                m_pEmVB[m_EmVBFlip].SetData<EmVertex>(m_pEmVBLocked);

                m_pFX.CurrentTechnique = Techenique_EMIT;

                //-- パーティクルの追加.
                device.VertexDeclaration = m_pEmVBDecl;
                device.Vertices[0].SetSource(m_pEmVB[m_EmVBFlip], 0, m_EmVBStride);
                m_pFX.Begin();
                for (var i = 0; i < m_pFX.CurrentTechnique.Passes.Count; i++) {
                    EffectPass pass = m_pFX.CurrentTechnique.Passes[i];
                    pass.Begin();
                    // Each point lands on the texel named by its Position.
                    device.DrawPrimitives(PrimitiveType.PointList, 0, m_EmVBCount);
                    pass.End();
                }
                m_pFX.End();

                // Moves to the next emitter buffer only when a batch was actually drawn.
                if ((++m_EmVBFlip) >= m_EmVBFCnt) {
                    m_EmVBFlip = 0;
                }
                m_EmVBCount = 0;

                m_pEmVBIndex = 0;
            }
            // Unbinds all three slots so that Draw can sample the targets as textures.
            device.SetRenderTarget(0, null);
            device.SetRenderTarget(1, null);
            device.SetRenderTarget(2, null);

            //-- ビューポートをリストア.
            device.Viewport = defaultViewport;
        }

        public void Draw(GameTime gametime)
        {
            //-- パーティクルの描画.
            m_pFX.CurrentTechnique = Techenique_DRAWPARTICLES;
            Parameter_TEX.SetValue(m_pTex);
            // Samples the column written by the latest Update.
            Parameter_PTV0.SetValue(m_pPTV[0, m_PTVFlip].GetTexture());
            Parameter_PTV1.SetValue(m_pPTV[1, m_PTVFlip].GetTexture());
            Parameter_PTV2.SetValue(m_pPTV[2, m_PTVFlip].GetTexture());
            Parameter_PTC.SetValue(m_pPTC);

            device.VertexDeclaration = m_pVBDecl;
            device.Vertices[0].SetSource(m_pVB0, 0, m_VB0Stride);
            device.Vertices[1].SetSource(m_pVB1, 0, m_VB1Stride);

            m_pFX.Begin();
            for (var i = 0; i < m_pFX.CurrentTechnique.Passes.Count; i++) {
                EffectPass pass = m_pFX.CurrentTechnique.Passes[i];
                pass.Begin();
                // 131072 is twice m_VB0Count, where m_VB0Count is 256 × 256 = 65536.
                device.DrawPrimitives(PrimitiveType.TriangleList, 0, 131072);
                pass.End();
            }
            m_pFX.End();
        }

        /// <summary>エフェクト更新を行います。</summary>
        private void RenderOp()
        {
            // Draws the two-triangle quad with whatever technique and parameters the caller has
            // already set. Update uses it with OP and RenderParamTex with VIEWPARAMTEX.
            device.VertexDeclaration = m_pOpVBDecl;
            device.Vertices[0].SetSource(m_pOpVB, 0, m_OpVBStride);

            m_pFX.Begin();
            for (int i = 0; i < m_pFX.CurrentTechnique.Passes.Count; i++) {
                EffectPass pass = m_pFX.CurrentTechnique.Passes[i];
                pass.Begin();
                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            m_pFX.End();
        }

        /// <summary>パーティクルの放出 指定方向に放出.</summary>
        public void Emit(ref Particle_Parameters param)
        {
            // Converts the pixel cut rectangle to normalized coordinates, with the size divided by
            // the width only. For example, cut (64, 32) on a 256×128 texture gives u = 0.25 and v
            // = 0.25.
            float u = param.cut.X / m_pTex.Width;
            float v = param.cut.Y / m_pTex.Height;
            float cutsize = param.cutsize / m_pTex.Width;
            //-- 放出量だけ放出.
            for (int i = 0; i != param.count; ++i) {
                // Once the queue is full, the rest of the count is dropped without error until the
                // next Update empties it.
                if (m_EmVBCountMax <= m_EmVBCount) {
                    return;
                }
                m_EmVBCount++;

                m_pEmVBLocked[m_pEmVBIndex].Position = m_EmVBPos;
                m_pEmVBLocked[m_pEmVBIndex].PTV0 = new Vector4(param.position, param.life);

                // Each angle is drawn uniformly between its min and max.
                float anglex = param.anglemin.X + (param.anglemax.X - param.anglemin.X) * (float)rand.NextDouble();
                Matrix mx = Matrix.CreateRotationX(anglex);
                float angley = param.anglemin.Y + (param.anglemax.Y - param.anglemin.Y) * (float)rand.NextDouble();
                Matrix my = Matrix.CreateRotationY(angley);
                Matrix m;
                // The rotation about X, then about Y, turns the upward speed vector into a
                // direction.
                Matrix.Multiply(ref mx, ref my, out m);

                // The speed is drawn uniformly from speedmin up to speedmax and points along +Y
                // before rotation.
                Vector3 dir = new Vector3(0, param.speedmin + (param.speedmax - param.speedmin) * (float)rand.NextDouble(), 0);

                float angle = 0.0F;
                if (param.randomrot) {
                    // With randomrot the particle gets a uniform start angle from 0 to 2π,
                    // otherwise 0.
                    angle = MathHelper.ToRadians(360.0F) * (float)rand.NextDouble();
                }

                Vector4 vel = new Vector4(Vector3.TransformNormal(dir, m), angle);

                m_pEmVBLocked[m_pEmVBIndex].PTV1 = vel;
                m_pEmVBLocked[m_pEmVBIndex].PTV2 = new Vector4(u, v, cutsize, param.scale);

                m_pEmVBIndex++;

                // Wrap trace: after the texel at 255.5/256, the next step gives 256.5/256, which
                // exceeds the maximum. X then returns to 0.5/256 and Y moves down one row, and
                // past the last row Y also returns to the first.
                m_EmVBPos.X += 1.0F / m_ParamWidth;
                if (m_EmVBPosMax.X < m_EmVBPos.X)	// X軸が右端に達した
                {
                    m_EmVBPos.X = 0.5F / m_ParamWidth;	// X軸左端に戻り
                    m_EmVBPos.Y += 1.0F / m_ParamHeight;
                    if (m_EmVBPosMax.Y < m_EmVBPos.Y) {	// Y軸も端に達したら先頭に戻る
                        m_EmVBPos.Y = 0.5F / m_ParamHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Queues Count particles at pos with fixed settings: life 5, fixed cut and scale, and no
        /// spin. Unlike the other overload, it throws once the queue is full.
        /// </summary>
        public void Emit(ref Vector3 pos, uint Count)
        {
            for (uint i = 0; i != Count; ++i) {
                if (m_EmVBCountMax <= m_EmVBCount) {
                    throw new Exception("EmitterOverflow\n");
                }
                m_EmVBCount++;

                m_pEmVBLocked[m_pEmVBIndex].Position = m_EmVBPos;
                m_pEmVBLocked[m_pEmVBIndex].PTV0 = new Vector4(pos.X, pos.Y, pos.Z, 5.0F);

                // Both angles are uniform between 0 and 90 degrees.
                float anglex = MathHelper.ToRadians(0) + MathHelper.ToRadians(90) * (float)rand.NextDouble();
                Matrix mx = Matrix.CreateRotationX(anglex);
                float angley = MathHelper.ToRadians(0) + MathHelper.ToRadians(90) * (float)rand.NextDouble();
                Matrix my = Matrix.CreateRotationY(angley);
                Matrix m;
                Matrix.Multiply(ref mx, ref my, out m);

                // Multiplying the random value by 0.0F leaves the speed at exactly 1.
                Vector3 dir = new Vector3(0.0F, (1.0F + 0.0F * (float)rand.NextDouble()), 0.0F);
                Vector4 vel = new Vector4(Vector3.TransformNormal(dir, m), 0.0F);
                m_pEmVBLocked[m_pEmVBIndex].PTV1 = vel;
                m_pEmVBLocked[m_pEmVBIndex].PTV2 = new Vector4(0.0F, 0.125F, 0.125F, 3.0F);

                m_pEmVBIndex++;
                m_EmVBPos.X += 1.0F / m_ParamWidth;
                if (m_EmVBPosMax.X < m_EmVBPos.X)	// X軸が右端に達した
                {
                    m_EmVBPos.X = 0.5F / m_ParamWidth;	// X軸左端に戻り
                    m_EmVBPos.Y += 1.0F / m_ParamHeight;
                    if (m_EmVBPosMax.Y < m_EmVBPos.Y) {	// Y軸も端に達したら先頭に戻る
                        m_EmVBPos.Y = 0.5F / m_ParamHeight;
                    }
                }
            }
        }

        private void SetParamTex()
        {
        }

        /// <summary>
        /// Draws each of the current column's three textures in turn with VIEWPARAMTEX, binding
        /// each one through PTV0. ViewParamTexPos changes only in its second component, taking 0,
        /// 0.25 and 0.5.
        /// </summary>
        public void RenderParamTex()
        {
            m_pFX.CurrentTechnique = Techenique_VIEWPARAMTEX;
            Vector4 v1 = new Vector4(0.75F, 0.00F, 0.25F, 0.25F);
            m_pFX.Parameters["ViewParamTexPos"].SetValue(v1);
            Parameter_PTV0.SetValue(m_pPTV[0, m_PTVFlip].GetTexture());
            RenderOp();

            Vector4 v2 = new Vector4(0.75F, 0.25F, 0.25F, 0.25F);
            m_pFX.Parameters["ViewParamTexPos"].SetValue(v2);
            Parameter_PTV0.SetValue(m_pPTV[1, m_PTVFlip].GetTexture());
            RenderOp();

            Vector4 v3 = new Vector4(0.75F, 0.50F, 0.25F, 0.25F);
            m_pFX.Parameters["ViewParamTexPos"].SetValue(v3);
            Parameter_PTV0.SetValue(m_pPTV[2, m_PTVFlip].GetTexture());
            RenderOp();
        }
    }
}
