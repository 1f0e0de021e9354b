/*
 * Steps a ping-pong process on 256×256 offscreen targets and draws the field surface with the
 * effect that reads them. The constructor loads the "fx/surface" effect, binds the common
 * parameters, builds a unit quad, and creates two colour targets (silhouette in, surface out) and
 * two HalfVector2 state targets. It binds the silhouette and surface textures once. Each
 * WaveOp_TimeAdvance call draws the main scene's silhouette from a top-down orthographic camera
 * into the input target. It then runs the wave technique over the quad, reading the state target
 * chosen by WaveOpFlip and writing the other one plus the output, and flips. Draw renders
 * Field.Surface through the normal technique with these bindings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using OctagonLibrary.Graphics;

namespace Octagon.PlayGame
{
	public class WaveEffect : EffectBase
	{
		//********************************************************************************
		// ウェーブ用効果
		//********************************************************************************

		Texture								TimeTex;
		/// <summary>
		/// WaveOpFlip picks which of the two is read as the previous state; the other is written.
		/// </summary>
		RenderTarget2D[]					WaveOpRT = new RenderTarget2D[2];
		RenderTarget2D						WaveOpInRT;
		RenderTarget2D						WaveOpOutRT;
		int									WaveOpFlip;

		EffectTechnique						Normaltechnique;
		EffectTechnique						WaveOPtechnique;
		EffectTechnique						WaveOP2technique;

		EffectParameter						ParamTexture;
		EffectParameter						SilhouetteTex;
		EffectParameter						SurfaceTex;
		EffectParameter						TimeCircleTex;
		EffectParameter						FieldRefractTex;
		EffectParameter						FieldReflectTex;
		EffectParameter						g_Resolution;
		EffectParameter						g_ResolutionInverse;
		VertexPositionColor[]				fv = new VertexPositionColor[4];
		VertexDeclaration					vd;

		/// <summary>
		/// Counts WaveOp_TimeAdvance calls; it is zero only on the first call, which clears the
		/// state targets.
		/// </summary>
		int									refractFieldCnt;

		public WaveEffect( ContentManager content )
		{
			effect = content.Load<Effect>( "fx/surface" );
			TimeTex = content.Load<Texture>( "model/timecircletex" );

			Normaltechnique = effect.Techniques["PASS_NORMAL"];
			WaveOPtechnique = effect.Techniques["PASS_WAVEOP"];
			WaveOP2technique = effect.Techniques["PASS_WAVEOP2"];

			commonparam.NumBlend = effect.Parameters["g_NumBlend"];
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

			ParamTexture = effect.Parameters["ParamTex"];
			SilhouetteTex = effect.Parameters["SilhouetteTex"];
			SurfaceTex = effect.Parameters["SurfaceTex"];
			TimeCircleTex = effect.Parameters["TimeCircleTex"];
			FieldRefractTex = effect.Parameters["FieldRefractTex"];
			FieldReflectTex = effect.Parameters["FieldReflectTex"];
			g_Resolution = effect.Parameters["g_Resolution"];
			g_ResolutionInverse = effect.Parameters["g_ResolutionInverse"];


			// Corners of a unit square in XY, drawn as a two-triangle strip that covers the
			// target.
			fv[0] = new VertexPositionColor( new Vector3( 0, 0, 0 ), Color.White );
			fv[1] = new VertexPositionColor( new Vector3( 0, 1, 0 ), Color.White );
			fv[2] = new VertexPositionColor( new Vector3( 1, 0, 0 ), Color.White );
			fv[3] = new VertexPositionColor( new Vector3( 1, 1, 0 ), Color.White );

			vd = new VertexDeclaration( GameMain.Instance.GraphicsDevice, VertexPositionColor.VertexElements );


			// オフスクリーン
			GraphicsDevice device = GameMain.Instance.GraphicsDevice;

			WaveOpInRT = new RenderTarget2D( device
											, 256, 256, 1
											, SurfaceFormat.Color );

			WaveOpOutRT = new RenderTarget2D( device
											, 256, 256, 1
											, SurfaceFormat.Color );

			// Two 16-bit float channels and no alpha.
			WaveOpRT[0] = new RenderTarget2D( device
												, 256, 256, 1
												, SurfaceFormat.HalfVector2 );	/// アルファチャンネル未使用

			WaveOpRT[1] = new RenderTarget2D( device
												, 256, 256, 1
												, SurfaceFormat.HalfVector2 );	/// アルファチャンネル未使用

			WaveOpFlip = 0;

			// The textures are bound once here, so the targets must keep the same objects for the
			// life of the effect.
			SilhouetteTex.SetValue( WaveOpInRT.GetTexture() );
			SurfaceTex.SetValue( WaveOpOutRT.GetTexture() );

			TimeCircleTex.SetValue( TimeTex );

			// Taken from the viewport current at construction, not the 256 size of the targets; a
			// 1280×720 viewport gives 1280, 720 and 1/1280, 1/720.
			g_Resolution.SetValue( new float[2] { device.Viewport.Width , device.Viewport.Height } );
			g_ResolutionInverse.SetValue( new float[2] { 1.0f / device.Viewport.Width , 1.0f / device.Viewport.Height } );
		}

		public void WaveOp_TimeAdvance( MainEffect maineffect, GameTime gameTime )
		{
			GraphicsDevice device = GameMain.Instance.GraphicsDevice;

			if ( refractFieldCnt == 0 )
			{
				device.SetRenderTarget( 0, WaveOpInRT );
				device.SetRenderTarget( 0, WaveOpOutRT );
				device.SetRenderTarget( 0, WaveOpRT[0] );
				device.Clear( new Color( 0, 0, 0, 255 ) );
				device.SetRenderTarget( 0, WaveOpRT[1] );
				device.Clear( new Color( 0, 0, 0, 255 ) );
				device.SetRenderTarget( 0, null );
			}

			FieldRefractTex.SetValue( maineffect.RefractTexture );
			FieldReflectTex.SetValue( maineffect.ReflectTexture );


			// デプスの変更
			Viewport v = device.Viewport;
			// The caller's viewport is saved and replaced by one matching the 256×256 targets; it
			// is restored at the end.
			Viewport vp = new Viewport();
			vp.X = 0;
			vp.Y = 0;
			vp.Width = 256;
			vp.Height = 256;
			vp.MinDepth = 0;
			vp.MaxDepth = 1;
			device.Viewport = vp;

			// Covers 200×200 world units around the origin, with depth from -20 to 20.
			Matrix ProjMat = Matrix.CreateOrthographic( 200, 200, -20, 20 );

			Vector3 cameraDirect = Vector3.Transform( new Vector3( 0, 0, -1 )
																, Matrix.CreateRotationY( Field.Angle ) );
			// Looks straight down -Y from the origin; the up vector is -Z turned by Field.Angle,
			// so the image turns with the field.
			Matrix ViewMat = Matrix.CreateLookAt( new Vector3( 0, 0, 0 )
													, new Vector3( 0, -1, 0 )
													, cameraDirect );

			device.SetRenderTarget( 0, WaveOpInRT );
			// Mid grey with alpha 0 is the background of the silhouette pass.
			device.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, new Color( 128, 128, 128, 0 ), 1.0f, 0);
			// These matrices stay set on maineffect after this method returns.
			maineffect.CommonParam.View.SetValue( ViewMat );
			maineffect.CommonParam.Projection.SetValue( ProjMat );
			maineffect.WaveOPDraw( gameTime );

			// Two render targets at once: slot 0 receives the next state, slot 1 the surface
			// output.
			device.SetRenderTarget( 0, WaveOpRT[1-WaveOpFlip] );
			device.SetRenderTarget( 1, WaveOpOutRT );

			commonparam.View.SetValue( ViewMat );
			commonparam.Projection.SetValue( ProjMat );

			// The previous state is read through ParamTex.
			ParamTexture.SetValue( WaveOpRT[WaveOpFlip].GetTexture() );

			effect.CurrentTechnique = WaveOPtechnique;
			effect.Begin();
			for ( int i = 0; i < effect.CurrentTechnique.Passes.Count; i++ )
			{
				EffectPass pass = effect.CurrentTechnique.Passes[i];
				pass.Begin();

				device.VertexDeclaration = vd;
				device.DrawUserPrimitives<VertexPositionColor>( PrimitiveType.TriangleStrip, fv, 0, 2 );

				pass.End();
			}
			effect.End();
			device.SetRenderTarget( 1, null );

			// 点滅
			WaveOpFlip = 1 - WaveOpFlip;
			// Example: with WaveOpFlip 0 the pass read WaveOpRT[0] and wrote WaveOpRT[1]; after
			// the flip the next call reads WaveOpRT[1].
			refractFieldCnt++;

			device.SetRenderTarget( 0, null );

			// Restores the viewport saved before the offscreen passes.
			device.Viewport = v;
		}

		public void Draw( GameTime gameTime )
		{
			// No render target is set here, so this draws to whatever target is current, using the
			// textures filled by WaveOp_TimeAdvance.
			effect.CurrentTechnique = Normaltechnique;
			effect.Begin();
			for ( int i = 0; i < effect.CurrentTechnique.Passes.Count; i++ )
			{
				EffectPass pass = effect.CurrentTechnique.Passes[i];
				pass.Begin();
				Field.Surface.Draw( gameTime, this );
				pass.End();
			}
			effect.End();
		}
	}
}
