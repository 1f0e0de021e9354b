/*
 * Loads the in-game shader effect with four techniques, a cube map and two noise textures, plus
 * three 512×512 render targets. It maps the shared parameter slots onto this effect and sets a
 * fixed light and refraction strength. NormalDraw draws the field layers and the characters.
 * Refract_PrepareRender fills RefractRT with the clipped scene below the field and ReflectRT with
 * the mirrored scene, and these are exposed as RefractTexture and ReflectTexture. On its second
 * call it also captures refractField once from a reset camera. WaveOPDraw draws only the
 * characters with the wave-emit technique.
 */
using System.Xml.Schema;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;
using OctagonLibrary.Graphics;
using OctagonLibrary.Character;

namespace Octagon.PlayGame
{
    /// <summary>
    /// インゲームエフェクトクラス
    /// </summary>
    public class MainEffect : EffectBase
    {
        /// <summary>
        /// Refraction strength, written once to g_Refract at the end of the constructor.
        /// </summary>
        const float refrect = 0.75f;
        /// <summary>
        /// 屈折エフェクト用のパラメータ
        /// </summary>
        EffectParameter RefrectParam;
        EffectParameter CubeTexture;
        /// <summary>
        /// ノイズのパラメータ
        /// </summary>
        EffectParameter NoiseTexture1;
        EffectParameter NoiseTexture2;
        EffectTechnique Normaltechnique;
        EffectTechnique FieldWaveEmitTecnique;
        EffectTechnique ReflectTecnique;
        EffectTechnique RefractTecnique;
        /// <summary>
        /// Environment cube map bound to CubeTex in NormalDraw.
        /// </summary>
        TextureCube envmap;
        //フィールド屈折屈折用
        Texture NoiseTex;
        Texture NoiseTex2;

        /// <summary>
        /// 屈折データ格納用テクスチャレンダー
        /// </summary>
        RenderTarget2D refractField;
        /// <summary>
        /// 光源ベクトル
        /// </summary>
        private Vector3 light;
        private SpriteBatch sprite;
        /// <summary>
        /// フィールドのの屈折表現実現用のテクスチャレンダー
        /// </summary>
        RenderTarget2D RefractRT;
        public Texture2D RefractTexture { get { return RefractRT.GetTexture(); } }
        Texture2D RefractTex;
        /// <summary>
        /// フィールドのの反射表現実現用のテクスチャレンダー
        /// </summary>
        RenderTarget2D ReflectRT;
        public Texture2D ReflectTexture { get { return ReflectRT.GetTexture(); } }

        /// <summary>
        /// Counts calls to Refract_PrepareRender up to 2. At 0 it only binds and unbinds the
        /// targets, at 1 it captures refractField, and from 2 on it skips both.
        /// </summary>
        int refractFieldCnt;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="content"></param>
        public MainEffect(ContentManager content)
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;
            effect = content.Load<Effect>("fx/fields_noiseglass3");

            //環境テクスチャ読み込み
            envmap = content.Load<TextureCube>("model/envmap");
            //フィールド屈折表現用屈折テクスチャ初期化
            NoiseTex = content.Load<Texture>("model/noise");
            NoiseTex2 = content.Load<Texture>("model/noise2");
            //フィールド反射用レンダーターゲットの生成
            RefractRT = new RenderTarget2D(device, 512, 512, 1, SurfaceFormat.Color );
            ReflectRT = new RenderTarget2D(device, 512, 512, 1, SurfaceFormat.Color );
            refractField = new RenderTarget2D(device, 512, 512, 1, SurfaceFormat.Color );
            sprite = new SpriteBatch(device);

            //各テクニックの読み込み
            Normaltechnique = effect.Techniques["PASS_NORMAL"];
            FieldWaveEmitTecnique = effect.Techniques["PASS_FIELDWAVEEMIT"];
            RefractTecnique = effect.Techniques["PASS_FIELDREFRACT"];
            ReflectTecnique = effect.Techniques["PASS_FIELDREFLECT"];

            //各シェーダーテクニックのパラメータを読む
            RefrectParam = effect.Parameters["g_Refract"];
            CubeTexture = effect.Parameters["CubeTex"];
            NoiseTexture1 = effect.Parameters["NoiseTex"];
            NoiseTexture2 = effect.Parameters["NoiseTex2"];

            // Maps the shared parameter slots to this effect's names, so code using commonparam
            // can set them without knowing the shader's names.
            commonparam.World = effect.Parameters["g_World"];
            commonparam.Texture = effect.Parameters["Tex"];
            commonparam.Ambient = effect.Parameters["g_Ambient"];
            commonparam.Diffuse = effect.Parameters["g_Diffuse"];
            commonparam.Emissive = effect.Parameters["g_Emissive"];
            commonparam.Specular = effect.Parameters["g_Specular"];
            commonparam.SpecularPower = effect.Parameters["g_SpecularPower"];
            commonparam.HSV = effect.Parameters["g_HSV"];
            commonparam.UseHSV = effect.Parameters["g_UseHSV"];
            commonparam.View = effect.Parameters["View"];
            commonparam.Projection = effect.Parameters["Projection"];
            commonparam.NumBlend = effect.Parameters["g_NumBlend"];
            commonparam.Time = effect.Parameters["g_Time"];
            commonparam.LightTM = effect.Parameters["g_LightTM"];
            commonparam.LightVector = effect.Parameters["g_LightVector"];

            //光源ベクトル初期化
            float lightup = MathHelper.ToRadians(9);
            Matrix rotation = Matrix.CreateRotationX(lightup);
            Matrix yrotation = Matrix.CreateRotationY(MathHelper.ToRadians(45.0f));
            // In XNA's row-vector order, this applies the 45° yaw before the 9° tilt.
            rotation = yrotation * rotation;
            Matrix invrotation = Matrix.Invert(rotation);
            light = new Vector3(0.0f, 0.0f, 1.0f);
            // Transforming +Z by the inverse rotation applies a -9° tilt and then a -45° yaw,
            // giving roughly (-0.70, 0.16, 0.70). That result goes to g_LightVector, while
            // g_LightTM receives the forward rotation.
            light = Vector3.Transform(light, invrotation);

            commonparam.LightTM.SetValue(rotation);
            commonparam.LightVector.SetValue(light);

            //屈折パラメーターセット
            RefrectParam.SetValue(refrect);
        }

        /// <summary>
        /// 通常描画
        /// </summary>
        /// <param name="gameTime"></param>
        public void NormalDraw(GameTime gameTime)
        {
            effect.CurrentTechnique = Normaltechnique;

            //全テクニック描画
            effect.Begin();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();

                //テクスチャパラメータセット
                CubeTexture.SetValue(envmap);
                NoiseTexture1.SetValue(NoiseTex);
                NoiseTexture2.SetValue(NoiseTex2);

                Field.Draw(gameTime, this);
                Field.DrawUp(gameTime, this);
                Field.DrawFieldbreak(gameTime, this);
                // false is the value used everywhere except the mirrored pass in
                // Refract_PrepareRender.
                DrawCharacter(gameTime ,false);


                pass.End();
            }

            //エフェクト終了
            effect.End();

        }

        /// <summary>
        /// 屈折と反射の表現用レンダリング
        /// </summary>
        /// <param name="gameTime"></param>
        public void Refract_PrepareRender(GameTime gameTime)
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;
      
            // On the first call, nothing is drawn into any target.
            if (refractFieldCnt == 0)
            {
                //恐らく一度目はうまくいかないので最低二回は描画を行う
                device.SetRenderTarget(0, RefractRT);
                device.SetRenderTarget(0, ReflectRT);
                device.SetRenderTarget(0, null);
                refractFieldCnt++;


            }
            else if (refractFieldCnt < 2)
            {

                // Camera settings are saved because Reset replaces them; they are restored and the
                // camera is updated again after the capture.
                float height = Camera.Height;
                float depth = Camera.Depth;
                float angle = Camera.Angle;

                Camera.Reset();
                Camera.Update(gameTime);
                CommonParam.View.SetValue(Camera.View);
                CommonParam.Projection.SetValue(Camera.Projection);


                //見た目上もっともフィールドに近いカメラを座標を作りそれで屈折データを書き込む
                Matrix viewProjection = Camera.View * Camera.Projection;
                viewProjection = Matrix.Invert(viewProjection);
                // A plane is transformed by the inverse transpose of a matrix, which moves this
                // world-space plane into the clip space that device clip planes use.
                viewProjection = Matrix.Transpose(viewProjection);

                // Normal (0,-1,0) at distance 0 keeps points with y ≤ 0, so only what lies below
                // the field plane is drawn.
                Plane plane = new Plane(0, -1, 0, 0);
                Plane transformedPlane = Plane.Transform(plane, viewProjection);

                device.SetRenderTarget(0, refractField);
                // Cleared to transparent black, so pixels with nothing below the field keep zero
                // alpha.
                device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(0, 0, 0, 0), 1.0f, 0);

                device.ClipPlanes[0].Plane = transformedPlane;
                device.ClipPlanes[0].IsEnabled = true;

                effect.CurrentTechnique = RefractTecnique;

                //全テクニック描画
                effect.Begin();
                for (int n = 0; n < effect.CurrentTechnique.Passes.Count; n++)
                {
                    EffectPass pass = effect.CurrentTechnique.Passes[n];
                    pass.Begin();

                    Field.DrawUnder(gameTime, this);

                    pass.End();
                }

                //エフェクト終了
                effect.End();

                device.SetRenderTarget(0, null);
                // Read after the target is unbound so its rendered contents are available.
                RefractTex = refractField.GetTexture();

                refractFieldCnt++;
                Camera.Height = height;
                Camera.Depth = depth;
                Camera.Angle = angle;
                Camera.Update(gameTime);
           }
            //カメラ座標更新
            CommonParam.View.SetValue(Camera.View);
            CommonParam.Projection.SetValue(Camera.Projection);

            //見た目上もっともフィールドに近いカメラを座標を作りそれで屈折データを書き込む
            Matrix nowViewProjection = Camera.View * Camera.Projection;
            nowViewProjection = Matrix.Invert(nowViewProjection);
            nowViewProjection = Matrix.Transpose(nowViewProjection);

            Plane nowPlane = new Plane(0, -1, 0, 0);
            Plane nowTransformedPlane = Plane.Transform(nowPlane, nowViewProjection);

            // RefractRT receives the field underside and the characters under the same clip plane.
            device.SetRenderTarget(0, RefractRT);
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, new Color(0,0,0,0), 1.0f, 0);

            device.ClipPlanes[0].Plane = nowTransformedPlane;
            device.ClipPlanes[0].IsEnabled = true;

            effect.CurrentTechnique = RefractTecnique;

            //全テクニック描画
            effect.Begin();
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[i];
                pass.Begin();

                Field.DrawUnder(gameTime, this);
                 DrawCharacter(gameTime,false);

                pass.End();
            }
            //エフェクト終了
            effect.End();

            //反射カメラのビュー座標作成
            device.SetRenderTarget(0, ReflectRT);
            device.Clear(ClearOptions.Target| ClearOptions.DepthBuffer, new Color(0, 0, 0, 0), 1.0f, 0);

            Plane reflectPlane = new Plane(0, -1, 0, 0);
            Matrix reflectMatrix = Matrix.CreateReflection(reflectPlane);
            // The reflection across y = 0 is put before the view, so world positions are mirrored
            // and then viewed as usual. The clip plane set for the refract pass stays enabled
            // during this pass.
            Matrix reflectView = reflectMatrix * Camera.View;
            CommonParam.View.SetValue(reflectView);

            effect.CurrentTechnique = ReflectTecnique;

            //全テクニック描画
            effect.Begin();
            for (int z = 0; z < effect.CurrentTechnique.Passes.Count; z++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[z];
                pass.Begin();
                DrawaField(gameTime);
                // true is passed only here, for the mirrored view.
                DrawCharacter(gameTime, true);
                pass.End();
            }


            //エフェクト終了
            effect.End();

            // Restores the back buffer and turns the clip plane off, so later drawing is not
            // clipped.
            device.SetRenderTarget(0, null);
            device.ClipPlanes[0].IsEnabled = false;
        }

        /// <summary>
        /// オプションオブジェクト用の描画
        /// </summary>
        /// <param name="gameTime"></param>
        public void WaveOPDraw(GameTime gameTime)
        {
            // Binds neither the cube map nor the noise textures itself, unlike NormalDraw.
            effect.CurrentTechnique = FieldWaveEmitTecnique;

            //全テクニック描画
            effect.Begin();
            for (int n = 0; n < effect.CurrentTechnique.Passes.Count; n++)
            {
                EffectPass pass = effect.CurrentTechnique.Passes[n];
                pass.Begin();

                DrawCharacter(gameTime , false);

                pass.End();
            }

            //エフェクト終了
            effect.End();
        }
    }
}
