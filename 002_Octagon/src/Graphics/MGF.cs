/*
 * Applies a multi-level glow to whatever is drawn between Begin and End. Begin sends drawing into
 * the full-size target. End copies it down a chain of targets, each half the size of the one
 * before, blurs every smaller level with a separable Gaussian, and then draws a combine pass to
 * the back buffer that reads level 0 and the blurred levels. All passes draw one screen quad
 * through RenderFilter, and SetPosAddMul sets its placement from the current viewport. The effect,
 * targets and quad are created once in the constructor and released in Dispose.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace OctagonLibrary.Graphics
{
    /// <summary>
    /// ブルーム％エフェクト
    /// </summary>
    public class MGF : IDisposable
    {
        #region プライベートメンバ
        /// <summary>
        /// Number of render target levels; level i is the viewport size shifted right by i.
        /// </summary>
        private const int mgflv = 6;

        /// <summary>
        /// Set after the first Begin has cleared every level to transparent black.
        /// </summary>
        private bool initflag;

        private GraphicsDevice		device;	// デバイス
        /// <summary>
        /// A ContentManager owned by this object, so Dispose can unload it without touching the
        /// game's own content.
        /// </summary>
        private ContentManager content;
        private Effect				m_pFX;	// エフェクト

        private VertexDeclaration	m_pVBDecl;	// 頂点宣言
        private int					m_VBStride;	// 頂点ストライド
        private VertexBuffer			m_pVB;		// 頂点バッファ
        /// <summary>
        /// For a 1280×720 viewport the levels are 1280×720, 640×360, 320×180, 160×90, 80×45 and
        /// 40×22.
        /// </summary>
        private RenderTarget2D[]		m_pEDR = new RenderTarget2D[mgflv];		// レンダーターゲット

        /// <summary>
        /// Tap offsets (X, Y) and weights (Z) for the Gaussian pass; 23 slots equal 2 × 12 − 1
        /// taps, so ApplyPath's Count can be at most 12.
        /// </summary>
        private Vector3[]				Param = new Vector3[23];

        private EffectTechnique		Techenique_TECH_Copy;
        private EffectTechnique		Techenique_TECH_Combine;
        private EffectTechnique		Techenique_TECH_Gauss;

        private EffectParameter		Parameter_PosAddMul;
        private EffectParameter		Parameter_Tex;
        private EffectParameter		Parameter_Tex1;
        private EffectParameter		Parameter_Tex2;
        private EffectParameter		Parameter_Tex3;
        private EffectParameter		Parameter_Tex4;
        private EffectParameter		Parameter_Tex5;
        private EffectParameter		Parameter_Gauss_Count;
        private EffectParameter		Parameter_Gauss_Param;

        #endregion

        #region プロパティ
        /// <summary>
        /// Brightness passed as the Boost of each blur pass; the normalized weights of one pass add
        /// up to this value.
        /// </summary>
        public float BoostLvel
        {
            get { return boostLvel; }
            set { boostLvel = value; }
        }
        private float boostLvel = 0.5f;
        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MGF(Game game)
        {
            device = game.GraphicsDevice;
            content = new ContentManager(
                game.Services);
            // The effect is loaded from fx/MGF_xdk under this root directory.
            content.RootDirectory = "Content";

            //----------------------------------------
            // エフェクトの取得
            m_pFX = content.Load<Effect>("fx/MGF_xdk");

            //----------------------------------------
            // レンダーターゲットの作成
            int W, H;
            // Target sizes are taken from the viewport at construction, so a later change to the
            // viewport size is not followed.
            W = this.device.Viewport.Width;
            H = this.device.Viewport.Height;

            for (int i = 0; i != mgflv; i++)
            {
                this.m_pEDR[i] = new RenderTarget2D(this.device,
                    W >> i, H >> i,
                    1, SurfaceFormat.Color);
            }

            // Puts the back buffer back as the render target after the targets are created.
            this.device.SetRenderTarget(0, null);

            //----------------------------------------
            // 頂点の定義
            VertexElement[] elems = new VertexElement[] { 
            new VertexElement(0, 0, VertexElementFormat.Vector2,
            VertexElementMethod.Default, VertexElementUsage.Position, 0) };

            // Each vertex carries only a 2D position, which SetPosAddMul's parameter maps onto the
            // target.
            m_pVBDecl = new VertexDeclaration(device, elems);
            m_VBStride = m_pVBDecl.GetVertexStrideSize(0);

            this.m_pVB = new VertexBuffer(device, 
                this.m_VBStride * 4,
                BufferUsage.None);

            // 頂点
            Vector2[] pVtx = new Vector2[] {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1)
        };

            // Unit square corners in triangle-strip order, drawn as two triangles by RenderFilter.
            this.m_pVB.SetData<Vector2>(pVtx);

            // その他
            for (int i = 0; i < this.Param.Length; i++)
            {
                this.Param[i] = new Vector3(0, 0, 0);
            }

            // Techniques and parameters are looked up once by name, so the effect must define
            // every one of them.
            this.Techenique_TECH_Copy = this.m_pFX.Techniques["TECH_Copy"];
            this.Techenique_TECH_Combine = this.m_pFX.Techniques["TECH_Combine"];
            this.Techenique_TECH_Gauss = this.m_pFX.Techniques["TECH_Gauss"];

            this.Parameter_PosAddMul = m_pFX.Parameters["PosAddMul"];
            this.Parameter_Tex = m_pFX.Parameters["Tex"];
            this.Parameter_Tex1 = m_pFX.Parameters["Tex1"];
            this.Parameter_Tex2 = m_pFX.Parameters["Tex2"];
            this.Parameter_Tex3 = m_pFX.Parameters["Tex3"];
            this.Parameter_Tex4 = m_pFX.Parameters["Tex4"];
            this.Parameter_Tex5 = m_pFX.Parameters["Tex5"];
            this.Parameter_Gauss_Count = m_pFX.Parameters["Gauss_Count"];
            this.Parameter_Gauss_Param = m_pFX.Parameters["Gauss_Param"];

        }

        #endregion

        #region 破棄処理
        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            // Each resource is disposed and set to null, so a second Dispose call skips it.
            if (this.m_pVBDecl != null)
            {
                this.m_pVBDecl.Dispose();
                this.m_pVBDecl = null;
            }

            if (this.m_pVB != null)
            {
                this.m_pVB.Dispose();
                this.m_pVB = null;
            }

            for (int i = 0; i != mgflv; i++)
            {
                if (this.m_pEDR[i] != null)
                {
                    this.m_pEDR[i].Dispose();
                    this.m_pEDR[i] = null;
                }
            }

            if (this.m_pFX != null)
            {
                this.m_pFX.Dispose();
                this.m_pFX = null;
            }

            if (content != null)
            {
                this.content.Unload();
                this.content.Dispose();
                this.content = null;
            }

        }
        #endregion

        #region レンダリング開始
        /// <summary>
        /// レンダリング開始
        /// </summary>
        public void Begin()
        {
            // 初回はここを実行
            if (!initflag)
            {
                // Only on the first call, every level is cleared so that unused areas of the
                // smaller levels start out black.
                for (int i = 0; i != mgflv; i++)
                {
                    this.device.SetRenderTarget(0, this.m_pEDR[i]);
                    this.device.Clear(new Color(0, 0, 0, 0));
                }

                this.device.SetRenderTarget(0, null);
                initflag = true;
            }
            this.device.SetRenderTarget(0, this.m_pEDR[0]);
            // Clears level 0 and its depth buffer, with stencil set to 1, before the scene is
            // drawn into it.
            this.device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 1);
        }

        #endregion

        #region レンダリング終了
        /// <summary>
        /// レンダリング終了
        /// </summary>
        public void End()
        {
            // Lowest level that is blurred; with 1, levels 1 to 5 are blurred and all of them feed
            // the combine pass.
            int nLV = 1;							// 何重にブラーを掛けるか
            float fSi = boostLvel;	// 明るさ
            // With a center of 0, Pow equals the brightness on every level.
            float fCenter = 0.0f;					// フィルタの中心

            // 縮小していく
            Viewport VP = this.device.Viewport;
            this.m_pFX.CurrentTechnique = this.Techenique_TECH_Copy;
            // Each level is a copy of the one above it at half size, so the chain must be filled
            // in order.
            for (int i = 1; i < mgflv; i++)
            {
                this.SetRTVP(this.m_pEDR[i]);
                this.Parameter_Tex.SetValue(this.m_pEDR[i - 1].GetTexture());
                this.SetPosAddMul();
                this.RenderFilter();
            }

            // ブラー
            for (int i = nLV; i < mgflv; i++)
            {
                // 12 gives 23 taps, one pixel apart, with a sigma of 5.
                int GaussNum = 12;
                float Dist = 1.0f;
                float Sigma = 5.0f;

                float Pow = fSi + fCenter * i;
                Texture2D pTemp;

                // 横方向だけにガウスぼかしをかける
                this.device.SetRenderTarget(0, null);
                pTemp = this.m_pEDR[i].GetTexture();
                this.SetRTVP(this.m_pEDR[i]);
                this.ApplyPath(pTemp, new Vector2(Dist, 0), GaussNum, Sigma, Pow);

                // 縦方向だけにガウスぼかしをかける
                this.device.SetRenderTarget(0, null);
                pTemp = this.m_pEDR[i].GetTexture();
                this.SetRTVP(this.m_pEDR[i]);
                this.ApplyPath(pTemp, new Vector2(0, Dist), GaussNum, Sigma, Pow);
            }

            // もとに戻しておく
            this.device.Viewport = VP;
            this.device.SetRenderTarget(0, null);

            // フィルター適用
            this.m_pFX.CurrentTechnique = this.Techenique_TECH_Combine;
            this.Parameter_Tex.SetValue(this.m_pEDR[0].GetTexture());
            // Each level at or above nLV is bound; with nLV at 1, every condition is true and all
            // five levels are bound.
            this.Parameter_Tex1.SetValue((nLV < 2) ? this.m_pEDR[1].GetTexture() : null);
            this.Parameter_Tex2.SetValue((nLV < 3) ? this.m_pEDR[2].GetTexture() : null);
            this.Parameter_Tex3.SetValue((nLV < 4) ? this.m_pEDR[3].GetTexture() : null);
            this.Parameter_Tex4.SetValue((nLV < 5) ? this.m_pEDR[4].GetTexture() : null);
            this.Parameter_Tex5.SetValue((nLV < 6) ? this.m_pEDR[5].GetTexture() : null);
            this.SetPosAddMul();
            this.RenderFilter();
        }

        #endregion

        #region フィルタ描画
        /// <summary>
        /// フィルタ描画
        /// </summary>
        private void RenderFilter()
        {
            // Binds the unit quad and runs every pass of whatever technique is current, two
            // triangles per pass.
            this.device.VertexDeclaration = this.m_pVBDecl;
            this.device.Vertices[0].SetSource(this.m_pVB, 0, this.m_VBStride);
            this.m_pFX.Begin();
            for (int i = 0; i < this.m_pFX.CurrentTechnique.Passes.Count; ++i)
            {
                EffectPass pass = this.m_pFX.CurrentTechnique.Passes[i];
                pass.Begin();
                this.device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                pass.End();
            }
            this.m_pFX.End();
        }

        #endregion

        #region PosAddMul
        /// <summary>
        /// PosAddMul
        /// </summary>
        private void SetPosAddMul()
        {
            // Uses the current viewport, so it must run after SetRTVP; for a width of 640, px is
            // −0.5 − 0.00078125.
            float px = -0.5f - (0.5f / this.device.Viewport.Width);
            float py = -0.5f - (0.5f / this.device.Viewport.Height);
            Vector4 temp = new Vector4(px, py, 2, -2);

            this.Parameter_PosAddMul.SetValue(temp);
        }

        #endregion

        #region ガウスフィルタかける
        /// <summary>
        /// ガウスフィルタかける
        /// </summary>
        /// <param name="pSource"></param>
        /// <param name="Step"></param>
        /// <param name="Count"></param>
        /// <param name="Sigma"></param>
        /// <param name="Boost"></param>
        private void ApplyPath(Texture2D pSource, Vector2 Step, int Count, float Sigma, float Boost)
        {
            this.m_pFX.CurrentTechnique = this.Techenique_TECH_Gauss;
            this.Parameter_Tex.SetValue(pSource);

            // Size of one texel, used to turn pixel offsets into texture-coordinate offsets.
            Vector2 Tex = new Vector2(1.0f / pSource.Width, 1.0f / pSource.Height);
            float SumWeight = 0.0f;
            // Taps run from −nStart to +nStart; Count 12 gives offsets −11 to 11 and nEnd of 23.
            int nStart = Count - 1;
            int nEnd = Count + nStart;
            for (int i = 0; i < nEnd; i++)
            {
                Vector2 Pc = Step * (i - nStart);
                // Gaussian weight exp(−d² / 2σ²); with σ of 5, an offset of 5 pixels gets
                // exp(−0.5) ≈ 0.607.
                float W = (float)Math.Exp(-(Pc.LengthSquared() / (Sigma * Sigma * 2.0f)));
                SumWeight += W;

                // さっさとGPUでやっちゃう
                this.Param[i].X = Pc.X * Tex.X;
                this.Param[i].Y = Pc.Y * Tex.Y;
                this.Param[i].Z = W * Boost;
            }

            // Divides by the raw sum so the weights add up to Boost, keeping overall brightness
            // set by Boost alone.
            for (int i = 0; i < nEnd; i++)
            {
                this.Param[i].Z /= SumWeight;
                
            }

            // 重み値の設定
            this.Parameter_Gauss_Count.SetValue(nEnd);
            this.Parameter_Gauss_Param.SetValue(this.Param);

            this.SetPosAddMul();
            this.RenderFilter();
        }

        #endregion

        #region SetRTVP
        /// <summary>
        /// SetRTVP
        /// </summary>
        /// <param name="pSource"></param>
        private void SetRTVP(RenderTarget2D pSource)
        {
            // Viewport that covers the whole target, so a pass fills the full level.
            Viewport VP;
            VP = new Viewport();
            VP.X = 0;
            VP.Y = 0;
            VP.Width = pSource.Width;
            VP.Height = pSource.Height;
            VP.MinDepth = 0;
            VP.MaxDepth = 1;

            this.device.Viewport = VP;
            this.device.SetRenderTarget(0, pSource);
        }

        #endregion

    }
}
