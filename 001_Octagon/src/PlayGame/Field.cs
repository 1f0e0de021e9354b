/*
 * Builds an octagonal arena floor from three loaded models and keeps its rotation, color fade and
 * break-drop state between frames. The constructor loads everything through a private
 * ContentManager and copies each mesh part's BasicEffect settings into part.Tag. It also builds
 * eight inward-facing wall planes and a ring of edge points. Update must run before the draw calls
 * each frame, because it advances the 45-degree turn, the color fade, the upper floor's drop and
 * the bone matrices the draw methods read. Bounce_Move uses the wall planes to move a sphere along
 * its path, reflect it off the walls and report how many reflections happened.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using OctagonLibrary;
using OctagonLibrary.Graphics;

namespace Octagon.PlayGame
{
	/// <summary>
	/// ステージ上に配置する破壊可能な床のようなものを定義するクラスです
	/// </summary>
	public class Field : IDisposable
	{
		#region｜定数
		#region｜スケールを変えたら大抵なにか不具合が起こるのでやめよう

		/// <summary> フィールドのスケール</summary>
		private const float fieldscale = 0.5f;

		#endregion

		/// <summary>ブレイク時の地面の初期高さ</summary>
		private const float Breakheight = 1000f;
		/// <summary>ブレイク時の地面の上昇スピード</summary>
		private const float BreakSpeed = 20f;
		/// <summary>ブレイク時の地面の目的地</summary>
		private const float Breakend = 500f;
		/// <summary>ブレイク時の地面の目的地につくまでのストップフレーム</summary>
		private const int BreakStopFrame = 10;

		/// <summary>8角形の辺の数</summary>
		private const int edge = 8;							// 辺の数

		/// <summary>円形を分割する数</summary>
		private const int division = 8;						// 円形を分割する数
		
		/// <summary>半径</summary>
		private const float radius = 100;					// 半径
		#endregion

		#region｜フィールド

		// The Geometries
		private Model model;
		/// <summary>
		/// The lower floor model, which DrawUnder draws with the faded NowColor rather than its
		/// stored diffuse color.
		/// </summary>
		private Model modelUnder;
		/// <summary>
		/// Bound in place of any mesh part that has no texture of its own, in all three draw
		/// methods.
		/// </summary>
		private Texture blankTex;

		/// <summary>
		/// このフィールドのモデルのワールド変換行列
		/// </summary>
		private Matrix WorldTransform = Matrix.Identity;

		/// <summary>
		/// モデルに転送するワールド行列配列
		/// </summary>
		private Matrix[] worldmat = new Matrix[30];


		/// <summary> フィールドのモデルのワールド化行列の配列</summary>
		private Matrix[] transforms;
		/// <summary>
		/// Bone matrices for modelUnder, refreshed each Update together with transforms for the
		/// main model.
		/// </summary>
		private Matrix[] transformsUnder;

		/// <summary>回転タイマー</summary>
		private float RotTimer;

		/// <summary> フィールド全体の回転方向のアングル</summary>
		private float angle;
		/// <summary>下フィールド全体の回転を合わせたアングル</summary>
		private float angle2;

		/// <summary>衝突判定用の8角形の頂点の保管配列</summary>
		private Vector3[] collisionVertices = new Vector3[edge * division];
		/// <summary>8角形の底面の4平面格納用</summary>
		private Plane[] planes = new Plane[edge];
		
		/// <summary>
		/// fieldColor is the fade's starting color, TargetColor its end and NowColor the color
		/// actually drawn; a finished fade copies the target into both fieldColor and NowColor.
		/// </summary>
		private Vector3 fieldColor;
		private Vector3 TargetColor;
		private Vector3 NowColor;
		/// <summary>
		/// ColorTimer keeps the fade length in milliseconds to size each step, while
		/// ColorTimerTotal counts down by elapsed milliseconds to end the fade.
		/// </summary>
		private int ColorTimer;
		private int ColorTimerTotal;
		private bool ChangeColor;

		/// <summary>
		/// フィールドブレイク時のフィールドモデルの高さ
		/// </summary>
		private float upfieldheight = Breakheight;

		/// <summary>
		/// フィールブレイク時の地面の
		/// </summary>
		private int BreakStopCount;

		/// <summary>
		/// Animationplayer poses the break model from ClipFieldbreak at TimeFieldbreak, and the
		/// resulting bone matrices go into transformsFieldbreak for DrawFieldbreak.
		/// </summary>
		private Model modelFieldbreak;
		private AnimationPlayer Animationplayer;
		private AnimationClip ClipFieldbreak;
		private Matrix[] transformsFieldbreak;
		private TimeSpan TimeFieldbreak;

		/// <summary>
		/// Owned by this instance; Dispose unloads every asset loaded through it.
		/// </summary>
		private ContentManager content;

		private bool isRotation;
		private FieldSurface surface;
		private bool isFieldbreak;
		/// <summary>
		/// Starts true, so a new floor draws before IsDraw is ever set.
		/// </summary>
		private bool isdraw = true;

		//===================================================================
		
		#endregion

		#region｜プロパティ
		/// <summary>
		/// このクラスのコンテンツマネージャ
		/// </summary>
		public ContentManager ContentManager
		{
			get { return content; }
		}
		/// <summary>
		/// フィールド表面の大きさ
		/// </summary>
		public float Scele
		{
			// Always 0.5, the same scale the constructor passes to FieldSurface.
			get { return fieldscale; }
		}
		
		/// <summary>
		/// アングルを渡す
		/// </summary>
		public float Angle
		{
			// During a turn this reports the combined angle including the in-progress swing;
			// otherwise it reports the settled angle.
			get { return angle2; }
		}
		/// <summary>
		///床の回転がtrueならやる
		/// </summary>
		public bool IsRotation
		{
			get { return isRotation; }
			set
			{
				isRotation = value;
				// Setting either value restarts the turn sequence from its first phase.
				RotTimer = 0;
			}
		}

		/// <summary>
		/// 破壊可能なタイル群
		/// </summary>
		public FieldSurface Surface
		{
			get { return surface; }
		}

		/// <summary>
		/// 床の破壊に係るメソッドを実行するかどうか
		/// </summary>
		public bool IsFieldbreak
		{
			get { return isFieldbreak; }
			set
			{
				isFieldbreak = value;
				// Only switching on resets the sequence: animation time goes back to zero, the
				// upper floor to height 1000 and the pause to 10 frames. Switching off leaves all
				// three as they are.
				if (isFieldbreak)
				{
					TimeFieldbreak = new TimeSpan();
					upfieldheight = Breakheight;
					BreakStopCount = BreakStopFrame;
				}
			}

		}

		/// <summary>
		/// フィールド描画をしていいかどうか
		/// </summary>
		public bool IsDraw
		{
			get { return isdraw; }
			set
			{
				// Forwarded so the surface tiles hide and show together with the floor models.
				surface.IsDraw = value;
				isdraw = value;
			}
		}

		/// <summary>
		/// フィールドブレイクのスタートを切る時のタメが終わる残りのフレーム
		/// </summary>
		public int StopCount
		{
			// Counts down from 10, once per Update, after IsFieldbreak is turned on; the upper
			// floor starts descending only when it reaches zero.
			get { return BreakStopCount; }
		}

		#endregion

		#region｜メソッド
		/// <summary>
		/// 床のコンストラクタ
		/// </summary>
		public Field(string FieldName,string UnderName,string SurfaceName)
		{
			//XNAのコンテンツマネージャの初期化
			content = new ContentManager(GameMain.Instance.Services);
			// Sharing the game's root directory lets asset names resolve as they do in the main
			// content manager, while this instance controls their lifetime.
			content.RootDirectory = GameMain.Instance.Content.RootDirectory;

			// サーフェイスを作る
			surface = new FieldSurface(SurfaceName, ContentManager, fieldscale);

			//モデルのロード
			model = content.Load<Model>(FieldName);
			modelUnder = content.Load<Model>(UnderName);
			blankTex = content.Load<Texture>("model/blank");
			//ステージブレイク用のモデルのロード

			modelFieldbreak = content.Load<Model>("model/Field_fl");
			// The break clip comes from the Tag of a separate model, so the player is built on the
			// mesh model and the clip is fetched by name from the other one.
			Animationplayer = new AnimationPlayer(modelFieldbreak);
			Model animModel = content.Load<Model>("model/Field_fl_anim");
			AnimationData AD = animModel.Tag as AnimationData;
			ClipFieldbreak = AD.AnimationClips["Field_fl_anim"];
			ClipFieldbreak.Decompose();
			ClipFieldbreak.OptimizeModel(modelFieldbreak);
			// Sized to the break model's bone count, matching the bone indices DrawFieldbreak
			// looks up.
			transformsFieldbreak = new Matrix[modelFieldbreak.Bones.Count];
			TimeFieldbreak = new TimeSpan();

			//この壁に始点と終点を投げ行き止まりがないかを調べる
			_CreateFieldPlanes();

			// この壁のコリジョンメッシュを作成する
			_CreateFieldVertices();


			//絶対位置の取得用の行列のを格納するのを作る
			transforms = new Matrix[model.Bones.Count];
			transformsUnder = new Matrix[modelUnder.Bones.Count];

			// The draw methods cast part.Tag back to PartEffectParam to feed these values into the
			// custom effect. Every part must carry a BasicEffect, or the cast here throws.
			foreach (ModelMesh mesh in model.Meshes)
			{
				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					ModelMeshPart part = mesh.MeshParts[i];
					PartEffectParam partEffect = new PartEffectParam();
					part.Tag = partEffect;
					BasicEffect basicEffect = (BasicEffect)part.Effect;
					partEffect.Texture = basicEffect.Texture;
					partEffect.DiffuseColor = basicEffect.DiffuseColor;
					partEffect.EmissiveColor = basicEffect.EmissiveColor;
					partEffect.SpecularColor = basicEffect.SpecularColor;
					partEffect.SpecularPower = basicEffect.SpecularPower;

				}
			}
			foreach (ModelMesh mesh in modelUnder.Meshes)
			{
				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					ModelMeshPart part = mesh.MeshParts[i];
					PartEffectParam partEffect = new PartEffectParam();
					part.Tag = partEffect;
					BasicEffect basicEffect = (BasicEffect)part.Effect;
					partEffect.Texture = basicEffect.Texture;
					partEffect.DiffuseColor = basicEffect.DiffuseColor;
					partEffect.EmissiveColor = basicEffect.EmissiveColor;
					partEffect.SpecularColor = basicEffect.SpecularColor;
					partEffect.SpecularPower = basicEffect.SpecularPower;

					// Each part overwrites fieldColor, so the last part wins; the break model's
					// loop below runs afterwards and overwrites it again if it has any parts.
					fieldColor = partEffect.DiffuseColor;
					NowColor = fieldColor;

				}
			}

			//影替わりの床
			foreach (ModelMesh mesh in modelFieldbreak.Meshes)
			{
				// Same caching for the break model, whose parts DrawFieldbreak reads back through
				// part.Tag.
				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					ModelMeshPart part = mesh.MeshParts[i];
					PartEffectParam partEffect = new PartEffectParam();
					part.Tag = partEffect;
					BasicEffect basicEffect = (BasicEffect)part.Effect;
					partEffect.Texture = basicEffect.Texture;
					partEffect.DiffuseColor = basicEffect.DiffuseColor;
					partEffect.EmissiveColor = basicEffect.EmissiveColor;
					partEffect.SpecularColor = basicEffect.SpecularColor;
					partEffect.SpecularPower = basicEffect.SpecularPower;

					fieldColor = partEffect.DiffuseColor;
					NowColor = fieldColor;

				}
			}
		}
		/// <summary>
		/// 床の廃棄
		/// </summary>
		public void Dispose()
		{
			// Unload releases every model and texture loaded through this manager, so the floor
			// must not be updated or drawn after disposal.
			content.Unload();
			content.Dispose();
		}

		//================================================
		#region　Staticのメソッド群
		/// <summary>
		/// N角形の一辺の長さがrになるように、外接円の半径を求める
		/// </summary>
		static private float GetFieldRadius(float r, int n)
		{
			// Divides by sin(90°·(n−2)/n), which equals cos(180°/n). So r is the
			// center-to-side-midpoint distance and the result is the center-to-corner distance:
			// for r = 100 and n = 8, 100 / 0.9239 ≈ 108.24.
			return r / (float)Math.Sin(MathHelper.ToRadians(90.0f) * (n - 2) / n);//n角形の定理
		}
		#endregion

		/// <summary>
		/// この壁のコリジョンメッシュを生成する
		/// 衝突判定用
		/// </summary>
		private void _CreateFieldVertices()
		{
			// デカさ調整
			Vector3 fieldV = new Vector3(0.0f, 0.0f, GetFieldRadius(radius, edge));

			// Starting half a step in puts corners at 22.5°, 67.5° and so on, so side midpoints
			// fall on multiples of 45°, where _CreateFieldPlanes puts its planes.
			const float step = MathHelper.TwoPi / edge;// 円周を８角形で割る
			const float startAngle = step / 2f;

			// 円形を８角形で分割する
			for (int n = 0; n != edge; n++)
			{
				float angle = startAngle + step * n;// 一番うまい具合に8角形で割れるとこからスタート

				// 一番うまい具合に回るとこから始まる
				Matrix mat = Matrix.CreateRotationY(angle);
				Vector3 src = Vector3.Transform(fieldV, mat);
				mat = Matrix.CreateRotationY(angle+step);
				Vector3 dst = Vector3.Transform(fieldV, mat);	//進んでQ0からQ1ベクトルの始点

				// スタート地点から終点までの座標を一個ずつ求める
				for (int i = 0; i != division; i++)
				{
					// Eight points per side use t = 0, 1/8 … 7/8. The side's end corner is left
					// out because it starts the next side, giving 64 points with no duplicates.
					int no = division * n + i;
					float t = (float)i / division;

					collisionVertices[no] = src * (1f - t) + dst * t;
				}
			}
		}
		
		/// <summary>
		///この壁のコリジョンメッシュを生成する
		/// 衝突判定のPlane構造体の生成と配列格納
		/// </summary>
		private void _CreateFieldPlanes()
		{
			// デカさ調整
			Vector3 fieldV = new Vector3(0.0f, 0.0f, radius);
			const float step = MathHelper.TwoPi / edge;// 円周を８角形で割る
			// Starting at 0° sends each plane normal through a side midpoint, matching the corners
			// set 22.5° off in _CreateFieldVertices.
			const float startAngle = 0f;

			// 円形を８角形で分割する
			for (int n = 0; n != edge; n++)
			{
				float angle = startAngle + step * n;// 一番うまい具合に8角形で割れるとこからスタート

				Matrix mat = Matrix.CreateRotationY(angle);// 一番うまい具合に回るとこから始まる
				Vector3 src = Vector3.Transform(fieldV, mat);
				// Negating the outward vector makes each normal point toward the center.
				Vector3 normal = -src;

				// With normal = −src, d = |src|² = 10000. After Normalize the normal has unit
				// length and D becomes 100, so DotCoordinate gives 100 at the center, 0 on a wall
				// and negative values outside.
				float d = -(normal.X * src.X + normal.Y * src.Y + normal.Z * src.Z);
				Plane plane = new Plane(normal, d);
				plane.Normalize();
				planes[n] = plane;
			}
		}

#endregion


		/// <summary>
		/// 床情報の更新
		/// </summary>
		public void Update(GameTime gameTime)
		{
			//回る時回転させる
			if (isRotation)
			{
				// RotTimer counts milliseconds, and the constant radius (100) serves here as the
				// length of the first phase.
				RotTimer += gameTime.ElapsedGameTime.Milliseconds;
				float vt = 0;

				// The first phase eases in from 0° to 1° over 100 ms; for example, RotTimer 50
				// gives 0.5°. The offset then holds at 1° until 200 ms.
				if (RotTimer < radius)
				{
					float rot = RotTimer/radius; 
					vt =MathHelper.ToRadians (rot);
				}
				else if (RotTimer < 200)//床を実際に回し始めるタイマー
				{
					vt = MathHelper.ToRadians(1);
				}
				else if (RotTimer < 1240)//床を揺らして止める時間を作るタイマー
				{					
					// From 200 ms the offset starts at 8° and falls 5° per 100 ms. For example,
					// RotTimer 700 gives −25 + 8 = −17°, and just before 1240 ms it reaches about
					// −44°.
					float swing = (RotTimer-200) / radius;
					
					swing *= -5;float max = -55;
					if(swing < max)swing = max;
					vt = MathHelper.ToRadians(swing+8 );
				}
				else
				{
					// At 1240 ms the turn is committed as exactly −45° added to angle, and the
					// offset drops to zero for this frame's transform.
					angle += MathHelper.ToRadians(-45);
					isRotation = false;
					RotTimer = 0;
					
				}
				// The surface tiles get the same rotation so they stay aligned with the models;
				// WorldTransform is rewritten only while a turn runs.
				WorldTransform = Matrix.CreateRotationY(angle + vt);
				Surface.Transform = WorldTransform;
				if (IsRotation)
				{
					angle2 = angle + vt;
				}
				else
				{
					angle2 = angle;
				}
			}

			// Each channel moves by its total change divided by the number of 60 fps frames in
			// ColorTimer, one step per Update. For example, ColorTimer 500 gives 30 frames, so a
			// channel going from 0.2 to 0.8 rises 0.02 per frame.
			if (ChangeColor)
			{
				if (fieldColor.X < TargetColor.X)
				{
					NowColor.X += (TargetColor.X - fieldColor.X) / ((float)ColorTimer * 60 / 1000);
				}
				else
				{
					NowColor.X -= (fieldColor.X - TargetColor.X) / ((float)ColorTimer * 60 / 1000);
				}
				
				if (fieldColor.Y < TargetColor.Y)
				{
					NowColor.Y += (TargetColor.Y - fieldColor.Y) / ((float)ColorTimer * 60 / 1000);
				}
				else
				{
					NowColor.Y -= (fieldColor.Y - TargetColor.Y) / ((float)ColorTimer * 60 / 1000);
				}

				if (fieldColor.Z < TargetColor.Z)
				{
					NowColor.Z += (TargetColor.Z - fieldColor.Z) / ((float)ColorTimer * 60 / 1000);
				}
				else
				{
					NowColor.Z -= (fieldColor.Z - TargetColor.Z) / ((float)ColorTimer * 60 / 1000);
				}
				// The end is decided by elapsed milliseconds, not by the step count, so the final
				// snap to the target removes any shortfall or overshoot from uneven frame times.
				ColorTimerTotal-=gameTime.ElapsedGameTime.Milliseconds;
				if (ColorTimerTotal <= 0)
				{
					fieldColor = TargetColor;
					NowColor = TargetColor;
					ChangeColor = false;
				}
			}
			//3Dモデルの絶対位置取得
			model.CopyAbsoluteBoneTransformsTo(transforms);
			// Copied before drawing so the draw methods read current bone matrices.
			modelUnder.CopyAbsoluteBoneTransformsTo(transformsUnder);

			if (isFieldbreak)
			{
				TimeFieldbreak+= gameTime.ElapsedGameTime;
				// After the 10-frame pause, the upper floor drops 20 units per frame from 1000 and
				// is clamped at 500, which takes 25 frames.
				if(BreakStopCount > 0)
				{
					BreakStopCount--;
				}
				else if (upfieldheight > Breakend)
				{
					upfieldheight-=BreakSpeed;
					if (upfieldheight <= Breakend)
					{
						upfieldheight = Breakend;
					}
				}
			}

			// Runs every frame even with no break active; TimeFieldbreak only advances inside the
			// block above.
			Animationplayer.Update(ClipFieldbreak, ref TimeFieldbreak, transformsFieldbreak);

			surface.Update(gameTime);

		}
		
		/// <summary>
		/// 床の描画
		/// </summary>
		public void Draw(GameTime gameTime, EffectBase effect)
		{
			if (isdraw)
			{
			   // The normal floor is the same model as the break's upper floor, drawn at height 0.
			   DrawUp(gameTime, effect, 0);
			}
		}


		/// <summary>
		/// FieldBreak時の上の床描画
		/// </summary>
		public void DrawUp(GameTime gameTime, EffectBase effect)
		{
			// During a break, a second copy of the floor model is drawn at upfieldheight. Unlike
			// Draw, this does not check IsDraw.
			if (isFieldbreak)
			{
				DrawUp(gameTime, effect, upfieldheight);
			}
		}

		private void DrawUp(GameTime gameTime, EffectBase effect,float pos)
		{
			// グラフィックデバイスを取ってくる
			GraphicsDevice gDevice = GameMain.Instance.GraphicsDevice;

			// The lift is multiplied after the rotation, so it moves straight up in world space
			// whatever the floor's angle.
			Matrix upmat = Matrix.CreateTranslation(0, pos, 0); 

			foreach (ModelMesh mesh in model.Meshes)
			{
				// Only slot 0 is rewritten for these rigid meshes, though the whole array is
				// uploaded.
				worldmat[0] = transforms[mesh.ParentBone.Index] * WorldTransform * upmat;
				effect.CommonParam.World.SetValue(worldmat);

				gDevice.Indices = mesh.IndexBuffer;
				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					ModelMeshPart part = mesh.MeshParts[i];
					PartEffectParam partEffect = (PartEffectParam)part.Tag;

					if (partEffect.Texture != null)
					{
						effect.CommonParam.Texture.SetValue(partEffect.Texture);
					}
					else
					{
						effect.CommonParam.Texture.SetValue(blankTex);
					}
					effect.CommonParam.UseHSV.SetValue(false);				
					// Ambient reuses the diffuse color. This model ignores NowColor, so color
					// fades show only on the lower floor and the break model.
					effect.CommonParam.Ambient.SetValue(partEffect.DiffuseColor);
					effect.CommonParam.Diffuse.SetValue(partEffect.DiffuseColor);
					effect.CommonParam.Emissive.SetValue(partEffect.EmissiveColor);
					effect.CommonParam.Specular.SetValue(partEffect.SpecularColor);
					effect.CommonParam.SpecularPower.SetValue(partEffect.SpecularPower);
					effect.CommitChanges();

					if (part.NumVertices > 0)
					{
						gDevice.VertexDeclaration = part.VertexDeclaration;
						gDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
						gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

					}
				}
			}
		}

		/// <summary>
		/// 床の描画
		/// </summary>
		public void DrawUnder(GameTime gameTime, EffectBase effect)
		{
			if (!isdraw)
			{
				return;
			}

			// グラフィックデバイスを取ってくる
			GraphicsDevice gDevice = GameMain.Instance.GraphicsDevice;

			foreach (ModelMesh mesh in modelUnder.Meshes)
			{
				// No lift matrix here: the lower floor stays at its model height and only follows
				// the rotation.
				worldmat[0] = transformsUnder[mesh.ParentBone.Index] * WorldTransform;
				effect.CommonParam.World.SetValue(worldmat);

				gDevice.Indices = mesh.IndexBuffer;
				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					ModelMeshPart part = mesh.MeshParts[i];
					PartEffectParam partEffect = (PartEffectParam)part.Tag;

					if (partEffect.Texture != null)
					{
						effect.CommonParam.Texture.SetValue(partEffect.Texture);
					}
					else
					{
						effect.CommonParam.Texture.SetValue(blankTex);
					}
					effect.CommonParam.UseHSV.SetValue(false);
					effect.CommonParam.Ambient.SetValue(partEffect.DiffuseColor);
					effect.CommonParam.Diffuse.SetValue(NowColor);
					effect.CommonParam.Emissive.SetValue(NowColor);
					effect.CommonParam.Specular.SetValue(partEffect.SpecularColor);
					effect.CommonParam.SpecularPower.SetValue(partEffect.SpecularPower);
					effect.CommitChanges();

					if (part.NumVertices > 0)
					{
						gDevice.VertexDeclaration = part.VertexDeclaration;
						gDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
						gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

					}
				}
			}
		}

		/// <summary>
		/// 床の描画
		/// </summary>
		public void DrawFieldbreak(GameTime gameTime, EffectBase effect)
		{
			if (!isFieldbreak)
			{
				return;
			}

			// グラフィックデバイスを取ってくる
			GraphicsDevice gDevice = GameMain.Instance.GraphicsDevice;
			CommonEffectParam commonParam = effect.CommonParam;
			Matrix upmat = Matrix.CreateTranslation(0,upfieldheight,0);

			foreach (ModelMesh mesh in modelFieldbreak.Meshes)
			{
				gDevice.Indices = mesh.IndexBuffer;
				PartEffectParam[] partsEPs = (PartEffectParam[])mesh.Tag;
				// A non-null model Tag is read as skinning data and sets NumBlend to 1; each entry
				// fills one worldmat slot, so at most 30 entries fit. Otherwise the mesh is drawn
				// rigidly from its animated parent bone with NumBlend 0.
				if (modelFieldbreak.Tag != null)
				{
					// inverseBindPose moves vertices into bone space, then the animated bone, the
					// floor rotation and the lift place them.
					List<SkinAttachData> skinAttach = (List<SkinAttachData>)modelFieldbreak.Tag;
					// 行列を渡す
					for (int i = 0; i < skinAttach.Count; i++)
					{
						// 骨をつけないときは絶対位置
						worldmat[i] = skinAttach[i].inverseBindPose * transformsFieldbreak[skinAttach[i].index] * WorldTransform * upmat;
					}
					effect.CommonParam.NumBlend.SetValue(1);
				}
				else
				{
					worldmat[0] = transformsFieldbreak[mesh.ParentBone.Index] * WorldTransform * upmat;
					effect.CommonParam.NumBlend.SetValue(0);
				}
				effect.CommonParam.World.SetValue(worldmat);

				for (int i = 0; i < mesh.MeshParts.Count; i++)
				{
					ModelMeshPart part = mesh.MeshParts[i];
					PartEffectParam partEffect = (PartEffectParam)part.Tag;

					if (partEffect.Texture != null)
					{
						commonParam.Texture.SetValue(partEffect.Texture);
					}
					else
					{
						commonParam.Texture.SetValue(blankTex);
					}

					effect.CommonParam.UseHSV.SetValue(false);
					effect.CommonParam.Ambient.SetValue(partEffect.DiffuseColor);
					effect.CommonParam.Diffuse.SetValue(NowColor);
					effect.CommonParam.Emissive.SetValue(NowColor);
					effect.CommonParam.Specular.SetValue(partEffect.SpecularColor);
					effect.CommonParam.SpecularPower.SetValue(partEffect.SpecularPower);
					effect.CommitChanges();

					if (part.NumVertices > 0)
					{
						gDevice.VertexDeclaration = part.VertexDeclaration;
						gDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
						gDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

					}
				}
			}
		}
		/// <summary>
		/// 色を変える
		/// </summary>
		public void SetChangeColor(Vector3 color,int Timer)
		{
			// The fade starts from fieldColor, not NowColor, so a fade started mid-way first jumps
			// back to the last finished color.
			ChangeColor = true;
			TargetColor = color;
			ColorTimer = Timer;
			NowColor = fieldColor;
			ColorTimerTotal = ColorTimer; 
		}

		/// <summary>
		/// 球体の移動を箱のような囲いに当たったら跳ね返して移動させるメソッド
		/// </summary>
		/// <param name="pos">球体の現在位置</param>
		/// <param name="vel">ベロシティ</param>
		/// <param name="radius">半径</param>
		public int Bounce_Move(float elapsedtime, ref Vector3 pos, ref Vector3 vel, float radius)
		{
			// Returns the number of wall reflections; pos ends at the final end point and vel
			// comes back reflected once per bounce. Moves of 0.000001 or less leave pos, vel and
			// the count unchanged, which also avoids dividing by zero when normalizing.
			int BounceCount = 0;

			//PlayerShotの移動距離を算出　ベロシティ＊経過時間
			Vector3 mov = vel * elapsedtime;

			// 移動距離を求める
			float distance = mov.Length();

			// 問題なく計算できる距離なら計算する。ただし0割りはやめてくだされ。浮動小数点数の不具合相手にとでしか記事を書かないお偉いさんの祟りりよ
			if (0.000001f < distance)
			{
				// 正規化
				Vector3 dir = mov / distance;

				Vector3 end = pos + mov;

				// 無かったら方向を回す
				CRESULT_SP result;
				// result must be fully assigned before being passed by ref. Its plane is set
				// whenever the test returns true, so the cast below always has a value.
				result.distance = 0;
				result.intersection = new Vector3();
				result.plane = null;
				// Each pass finds the nearest wall on the remaining path, reflects dir and vel
				// across it, restarts from the contact point and re-tests the shortened path. For
				// example, dir (0,0,1) against a wall with normal (0,0,−1) comes back as (0,0,−1).
				while (Collision_SphereLocus_vs_ConvexPolygonTube(pos, end, dir, distance, radius, planes, edge, ref result))
				{
					// 全体の距離を少し短くする
					if (result.distance >= 0)
					{
						// A negative hit distance, which comes from a start already inside a
						// wall's radius margin, is not subtracted.
						distance -= result.distance;
					}
					// 反射
					Matrix reflection = Matrix.CreateReflection((Plane)result.plane);
					// TransformNormal drops the plane's offset, so only the direction is mirrored.
					dir = Vector3.TransformNormal(dir, reflection);
					vel = Vector3.TransformNormal(vel, reflection);

					// 位置とEIPを直す
					pos = result.intersection;
					end = result.intersection + dir * distance;

					BounceCount++;
				}
				pos = end;

			}
			return BounceCount;
		}
		#region　衝突判定メソッドと、それが終わったあとの情報を入れる構造体

		/// <summary>
		/// 壁との当たり判定を取る用の構造体
		/// </summary>
		public struct CRESULT_SP
		{
			public Plane? plane;									// 法線
			public float distance;								// 距離
			public Vector3 intersection;							// 当たっている点
		}


		/// <summary>
		/// 壁との当たり判定を取るメソッド
		/// </summary>
		/// <param name="sphere_begin">現在座標</param>
		/// <param name="sphere_end">最終座標</param>
		/// <param name="sphere_vec">移動方向</param>
		/// <param name="sphere_dist">移動可能距離</param>
		/// <param name="sphere_radius">当たり判定用球体の半径</param>
		/// <param name="poly_planes">ポリゴン情報配列</param>
		/// <param name="poly_planes_count">多角形の数</param>
		/// <param name="result">壁との当たり判定を取る用の構造体</param>
		private bool Collision_SphereLocus_vs_ConvexPolygonTube(Vector3 sphere_begin, Vector3 sphere_end, Vector3 sphere_vec, float sphere_dist, float sphere_radius, Plane[] poly_planes, int poly_planes_count, ref CRESULT_SP result)
		{
			// 当たったポリゴンを入れておく
			Plane? hitplane = null;

			// Only hits closer than the full move count, since nearest_dist starts at sphere_dist.
			float nearest_dist = sphere_dist;
			for (int i = 0; i < poly_planes_count; ++i)
			{
				// a < 0 means the sphere at the end point overlaps or passes this plane.
				float a = poly_planes[i].DotCoordinate(sphere_end) - sphere_radius;//球体最終座標からポリゴンへの距離 - 球体半径値

				if (a < 0)
				{
					// ポリゴン平面で接触の可能性（キモ）
					float b = poly_planes[i].DotCoordinate(sphere_begin) - sphere_radius;// 球体現在座標からポリゴンへの距離 - 球体半径値
					// Linear interpolation finds where the clearance, b at the start and a at the
					// end, reaches zero. For example, radius 10, a start at the center (b = 100 −
					// 10 = 90) and an end 120 units toward a wall (a = −20 − 10 = −30) give t =
					// 120·90/120 = 90.
					float t = sphere_dist * b / (b - a);//a,bのｔにおける比を求める

					// 今ある値より小さな値の場合登録する
					if (t < nearest_dist)
					{
						hitplane = poly_planes[i];// 今回のポリゴン情報を格納
						nearest_dist = t;
					}
				}
			}

			// Hitしていたらさっき計算で出した値を代入して、移動方向の距離分座標を加算。
			if (hitplane.HasValue)
			{
				result.plane = hitplane;
				result.distance = nearest_dist;
				// The contact point is the sphere's center at first touch, not the point on the
				// wall.
				result.intersection = sphere_begin + sphere_vec * nearest_dist;

				return true;
			}


			return false;
		}
		#endregion		
	}
}
