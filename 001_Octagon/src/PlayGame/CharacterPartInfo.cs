/*
 * Loads one character part's model, hit shapes, animation clips and effect sequences from a
 * CharacterPart description. Each frame it advances that part's pose and sprite effect from the
 * shared CharacterState, then draws it. The constructor turns bone names into indices, copies each
 * mesh part's BasicEffect material into a PartEffectParam kept in the part's Tag, and builds an
 * offset matrix from the part transform. Update writes the pose into obj.BoneTransforms[index] and
 * moves state.State between the entrance, action, leave, destroy and revival states by comparing
 * state.EffectTime against per-state millisecond timers. Draw takes a bone matrix array, combines
 * it with the offset and state.Transform, and pushes the stored material values into the shared
 * effect parameters before each indexed draw.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using OctagonLibrary;
using OctagonLibrary.Graphics;
using OctagonLibrary.Character;
using OctagonLibrary.SpriteAnimation;

namespace Octagon.PlayGame
{
	/// <summary>
	/// パーツのアニメーション情報
	/// </summary>
	public class CharacterPartInfo
	{
		/// <summary>
		/// Model
		/// </summary>
		public Model Model
		{
			get { return model; }
		}

		/// <summary>
		/// Offset
		/// </summary>
		public Matrix Offset
		{
			get { return MatOffset; }
		}

		/// <summary>
		/// Index of the bone named by part.Animation.Bone, or -1 when no name was given or no bone
		/// matched; Update uses it to place the sprite effect on that bone.
		/// </summary>
		public int EffectBone
		{
			get { return effectbone; }
		}

        /// <summary>
        /// Holds one entry per PartHit, or a single entry with the default HitType and
        /// info.CollisionRadius when the part defines no hits.
        /// </summary>
        public List<CharacterHItInfo> HitList
        {
            get { return hitlist; }
        }

		private GraphicsDevice device;			/// <summary>デバイス</summary>
		private Model model;					/// <summary>モデル</summary>
		private AnimationPlayer Animationplayer;///	<summary>プレイヤー</summary>
		private AnimationClip ClipEntrance;		/// <summary>アニメーションクリップ(登場)</summary>
		private AnimationClip ClipAction;		/// <summary>アニメーションクリップ(通常状態)</summary>
		private AnimationClip ClipLeave;		/// <summary>アニメーションクリップ(退出)</summary>
		private AnimationClip ClipDestroy;		/// <summary>アニメーションクリップ(破壊)</summary>

		private Sequence SeqEntrance;			/// <summary>エントランスシーケンス</summary>
		private Sequence SeqAction;				/// <summary>アクションシーケンス</summary>
		private Sequence SeqLeave;				/// <summary>退出シーケンス</summary>
		private Sequence SeqDestroy;			/// <summary>破壊シーケンス</summary>

		/// <summary>
		/// Timers are in milliseconds and are compared against state.EffectTime.TotalMilliseconds;
		/// a state with no entry in part.Animation keeps a timer of zero.
		/// </summary>
		private int EntranceTimer;				/// <summary>登場アニメ再生時間</summary>
		private int ActionTimer;				/// <summary>アクションアニメ再生時間</summary>
		private int LeaveTimer;					/// <summary>退出アニメ再生時間(ユーザー設定値)</summary>
		private int DestroyTimer;				/// <summary>破壊アニメ再生時間</summary>

		protected Texture blankTex;							/// <summary>テクスチャ空</summary>
		private Matrix[] transforms;						///	<summary>トランスフォーム</summary>
		/// <summary>
		/// Holds up to 20 world matrices; the skinned path in Draw writes one matrix per
		/// SkinAttachData entry.
		/// </summary>
		private Matrix[] worldmat = new Matrix[20];			/// <summary>ボーン行列</summary>
		/// <summary>
		/// Stays identity when part.Transform is null, so the part is drawn at the character's own
		/// transform.
		/// </summary>
		private Matrix MatOffset = Matrix.Identity;			/// <summary>オフセット</summary>
		private int effectbone = -1;						/// <summary>エフェクト登録ボーン</summary>
        private List<CharacterHItInfo> hitlist = new List<CharacterHItInfo>();	/// <summary>ヒットリスト</summary>


		/// <summary>
		/// CharacterPartInfoコンストラクタ
		/// </summary>
		/// <param name="info">キャラクター情報</param>
		/// <param name="part">パーツ情報</param>
		public CharacterPartInfo( GameTask task, CharacterInfo info, CharacterPart part )
		{
			device = GameMain.Instance.GraphicsDevice;
			model = task.GameScene.ContentManager.Load<Model>( part.AssetName );
			blankTex = task.GameScene.ContentManager.Load<Texture>("model/blank");
			Animationplayer = new AnimationPlayer( model );

			// ヒット情報
            if ( part.Hit != null )
            {
                foreach ( PartHit hit in part.Hit )
                {
                    CharacterHItInfo h = new CharacterHItInfo();
                    h.HitType = hit.Type;
                    if ( h.HitType == HitType.Sphere )
                    {
                        h.Radius = hit.Radius;
                    }
                    else
                    {
                        Vector3 min = new Vector3( hit.Min.X, hit.Min.Y, hit.Min.Z );
                        Vector3 max = new Vector3( hit.Max.X, hit.Max.Y, hit.Max.Z );
                        BoundingBox abb = new BoundingBox( min, max );
                        // The axis-aligned Min/Max box is converted to an oriented box so it can
                        // be turned with the bone later.
                        h.BoundingBox = OBB.CreateFromABB( ref abb );
                    }

                    // If several bones share the name, the last match wins; if none matches,
                    // BoneIndex keeps its initial value.
                    foreach ( ModelBone bone in model.Bones )
                    {
                        if ( bone.Name == hit.Bone )
                        {
                            h.BoneIndex = bone.Index;
                        }
                    }

                    HitList.Add( h );
                }
            }
            // ヒット情報がなければデフォルト
            else
            {
                CharacterHItInfo h = new CharacterHItInfo();
                h.HitType = default( HitType );
                h.Radius = info.CollisionRadius;
                HitList.Add( h );
            }

            // インデックスを使用した被値を読んで、
			// 値をタグに保存
			foreach ( ModelMesh mesh in model.Meshes )
			{
				// Material values are copied once at load so Draw can feed them to the custom
				// effect; the cast below requires every mesh part to carry a BasicEffect.
				for ( int i = 0; i < mesh.MeshParts.Count; i++ )
				{
					ModelMeshPart p = mesh.MeshParts[i];
					PartEffectParam param = new PartEffectParam();
					p.Tag = param;

					BasicEffect be = (BasicEffect)p.Effect;

					param.Texture = be.Texture;
					param.DiffuseColor = be.DiffuseColor;
					param.EmissiveColor = be.EmissiveColor;
					param.SpecularColor = be.SpecularColor;
					param.SpecularPower = be.SpecularPower;
				}
			}


			// アニメーション
			if ( part.Animation != null )
			{
				AnimationData anim = null;
				// anim stays null without an AssetName, so any state entry that names an Animation
				// needs AssetName to be set, because anim is dereferenced there.
				if ( part.Animation.AssetName != null )
				{
					Model animmodel = task.GameScene.ContentManager.Load<Model>
													( part.Animation.AssetName );
					// The animation model's Tag carries the AnimationData with the named clips.
					anim = ( AnimationData )animmodel.Tag;

					if ( part.Animation.Bone != null )
					{
						foreach ( ModelBone bone in model.Bones )
						{
							if ( bone.Name == part.Animation.Bone )
							{
								effectbone = bone.Index;
							}
						}
					}
				}


				// 登場
				if ( part.Animation.Entrance != null )
				{
					if ( part.Animation.Entrance.Animation != null )
					{
						ClipEntrance = anim.AnimationClips[part.Animation.Entrance.Animation];
						ClipEntrance.Decompose();
						ClipEntrance.OptimizeModel( model );
					}

					if ( part.Animation.Entrance.Effect != null )
					{
						// Effect sequences are looked up by name in the effect renderer's sequence
						// table and shared, not copied per part.
						SeqEntrance = task.EffectRender.Animation.Sequence[part.Animation.Entrance.Effect];
					}

					EntranceTimer = part.Animation.Entrance.Time;
				}

				// 通常
				if ( part.Animation.Action != null )
				{
					if ( part.Animation.Action.Animation != null )
					{
						ClipAction = anim.AnimationClips[part.Animation.Action.Animation];
						ClipAction.Decompose();
						ClipAction.OptimizeModel( model );
					}

					if ( part.Animation.Action.Effect != null )
					{
						SeqAction = task.EffectRender.Animation.Sequence[part.Animation.Action.Effect];
					}


					ActionTimer = part.Animation.Action.Time;
				}

				// 退出
				if ( part.Animation.Leave != null )
				{
					if ( part.Animation.Leave.Animation != null )
					{
						ClipLeave = anim.AnimationClips[part.Animation.Leave.Animation];
						ClipLeave.Decompose();
						ClipLeave.OptimizeModel( model );
					}

					if ( part.Animation.Leave.Effect != null )
					{
						SeqLeave = task.EffectRender.Animation.Sequence[part.Animation.Leave.Effect];
					}

					LeaveTimer = part.Animation.Leave.Time;
                    // 設定されてない
                    if ( LeaveTimer == 0 )
                    {
                        // A Leave time of zero means it was not set, so it falls back to 3.0 ×
                        // 1000 = 3000 ms.
                        LeaveTimer = ( int )( 3.0f * 1000 );
                    }
				}

				// 消滅
				if ( part.Animation.Destroy != null )
				{
					if ( part.Animation.Destroy.Animation != null )
					{
						ClipDestroy = anim.AnimationClips[part.Animation.Destroy.Animation];
						ClipDestroy.Decompose();
						ClipDestroy.OptimizeModel( model );
					}

					if ( part.Animation.Destroy.Effect != null )
					{
						SeqDestroy = task.EffectRender.Animation.Sequence[part.Animation.Destroy.Effect];
					}

					DestroyTimer = part.Animation.Destroy.Time;
				}
			}

			// オフセット
			if ( part.Transform != null )
			{
				Vector3 v = new Vector3();
				v.X = part.Transform.X;
				v.Y = part.Transform.Y;
				v.Z = part.Transform.Z;

				float s = part.Transform.Scale;
				float a = MathHelper.ToRadians( part.Transform.Angle );

				// XNA uses row vectors, so the part is first turned about Y (Angle is given in
				// degrees), then scaled evenly, then moved by X, Y, Z.
				MatOffset =
					Matrix.CreateRotationY( a ) *
					Matrix.CreateScale( s ) *
					Matrix.CreateTranslation( v );
			}
		}


		/// <summary>
		/// アップデート
		/// </summary>
		/// <param name="gameTime">GameTimeクラスのオブジェクト</param>
		/// <param name="index">インデックス</param>
		/// <param name="obj">CharacterObjectクラスのオブジェクト</param>
		/// <param name="state">CharacterState構造体</param>
		public void Update( GameTime gameTime, int index, CharacterObject obj, ref CharacterState state )
		{
			// Reset runs first so the position, timer and sequence set below apply to a fresh
			// effect each frame.
			obj.SpriteEffects[index].Reset();

			// エフェクト位置
			if ( effectbone != -1 )
			{
				// Transforming the origin by bone × offset × character transform gives the bone's
				// world position, which becomes the effect position.
				Matrix m = obj.BoneTransforms[index][effectbone] * Offset * state.Transform;
				Vector3 v = Vector3.Transform( Vector3.Zero, m );

				obj.SpriteEffects[index].Position = v;
			}
			else
			{
				obj.SpriteEffects[index].Position = state.Position;
			}
			obj.SpriteEffects[index].Timer = ( int )state.EffectTime.TotalMilliseconds;

			// 状態設定
			switch ( state.State )
			{
				case CharacterStateType.Entrance:		// 登場
				{
					Animationplayer.Update( ClipEntrance, ref state.Time, obj.BoneTransforms[index]);
					obj.SpriteEffects[index].Sequence = SeqEntrance;

					// A negative EntranceTimer keeps the part in Entrance until something else
					// changes the state. Example: EntranceTimer 1500 and EffectTime 1501 ms switch
					// to Action and zero both EffectTime and PathTime.
					if ( EntranceTimer >= 0.0f )
					{
						if ( state.EffectTime.TotalMilliseconds > EntranceTimer )
						{
							state.State = CharacterStateType.Action;
							state.EffectTime = new TimeSpan();
							state.PathTime = new TimeSpan();
						}
					}
					break;
				}

				case CharacterStateType.Action:			// アクション
				{
					Animationplayer.Update( ClipAction, ref state.Time, obj.BoneTransforms[index] );
					obj.SpriteEffects[index].Sequence = SeqAction;
					break;
				}

				case CharacterStateType.Leave:			// 退出
				{
					// Without a leave clip the action clip keeps playing, but the leave timer
					// still runs.
					if ( ClipLeave == null )
					{
						Animationplayer.Update( ClipAction, ref state.Time, obj.BoneTransforms[index] );
					}
					else
					{
						Animationplayer.Update( ClipLeave, ref state.Time, obj.BoneTransforms[index] );
					}

					obj.SpriteEffects[index].Sequence = SeqLeave;
					if ( state.EffectTime.TotalMilliseconds > LeaveTimer )
					{
						// Leaving ends in deactivation rather than a new state; state.State stays
						// Leave.
						obj.IsActive = false;
						state.EffectTime = new TimeSpan();
					}
					break;
				}

				case CharacterStateType.Destroy:		// 消滅
				{
					if ( ClipDestroy == null )
					{
						Animationplayer.Update( ClipAction, ref state.Time, obj.BoneTransforms[index] );
					}
					else
					{
						Animationplayer.Update( ClipDestroy, ref state.Time, obj.BoneTransforms[index] );
					}
					obj.SpriteEffects[index].Sequence = SeqDestroy;
					
					// After DestroyTimer the part waits to revive when RevivalTime is above zero,
					// otherwise the object is deactivated.
					if ( state.EffectTime.TotalMilliseconds > DestroyTimer )
					{
						// 復活
						if ( state.RevivalTime > 0 )
						{
							state.State = CharacterStateType.RevivalWait;
						}
						else
						{
							obj.IsActive = false;
						}
						state.EffectTime = new TimeSpan();
					}
					break;
				}

				case CharacterStateType.RevivalWait:		// 復活
				{
					// The wait keeps the action pose, and Draw skips this state, so the part is
					// invisible meanwhile. After RevivalTime ms it goes straight to Action.
					Animationplayer.Update( ClipAction, ref state.Time, obj.BoneTransforms[index] );
					if ( state.EffectTime.TotalMilliseconds > state.RevivalTime )
					{
						state.State = CharacterStateType.Action;
						state.EffectTime = new TimeSpan();
					}
					break;
				}

				case CharacterStateType.Revival:		// 再出現
				{
					// Same as Entrance, except that PathTime is not reset when it ends.
					Animationplayer.Update( ClipEntrance, ref state.Time, obj.BoneTransforms[index] );
					obj.SpriteEffects[index].Sequence = SeqEntrance;

					if ( EntranceTimer >= 0.0f )
					{
						if ( state.EffectTime.TotalMilliseconds > EntranceTimer )
						{
							state.State = CharacterStateType.Action;
							state.EffectTime = new TimeSpan();
						}
					}
					break;
				}
			}

			// エフェクトの実行
			GameTask.Instance.EffectRender.Add( obj.SpriteEffects[index] );
		}


		/// <summary>
		/// 描画
		/// </summary>
		/// <param name="gameTime">GameTimeクラスのオブジェクト</param>
		/// <param name="effect">エフェクトオブジェクト</param>
		/// <param name="boneTransforms">ボーン行列</param>
		/// <param name="state">CharacterState構造体</param>
		public void Draw( GameTime gameTime, EffectBase effect, Matrix[] boneTransforms, ref CharacterState state )
		{
			// 消滅状態で消滅モデル未登録
			// 登場状態モデル未登録
			// 復活状態
			// モデルが登録されてなかったら描画しない。
			if ( ( state.State == CharacterStateType.Destroy && ClipDestroy == null ) ||
				 ( state.State == CharacterStateType.Entrance && ClipEntrance == null ) ||
				 ( state.State == CharacterStateType.RevivalWait )
				)
			{
				// The part is hidden in RevivalWait, and in Destroy or Entrance when that state
				// has no clip.
				return;
			}
			if ( model == null )
			{
				return;
			}


			// Only the reference is kept; the caller's array is read as it is.
			transforms = boneTransforms;

			// 描画
			CommonEffectParam p = effect.CommonParam;
			// Combines the part's own offset with the character's world transform; each bone
			// matrix is multiplied by this.
			Matrix m = MatOffset * state.Transform;

			foreach ( ModelMesh mesh in model.Meshes )
			{
				// インデックスバッファの設定
				device.Indices = mesh.IndexBuffer;

				PartEffectParam[] parts = ( PartEffectParam[] )mesh.Tag;


				// 骨
				if ( model.Tag != null )
				{
					// マルチアタッチの場合
					List<SkinAttachData> sdata = ( List<SkinAttachData> )model.Tag;

					for ( int n = 0; n < sdata.Count; n++ )
					{
						// When model.Tag is non-null it is read as a list of SkinAttachData; each
						// entry gives inverse bind pose × its bone's matrix × m, and NumBlend 1
						// selects blending in the shader.
						worldmat[n] = sdata[n].inverseBindPose * transforms[sdata[n].index] * m;
					}
					effect.CommonParam.NumBlend.SetValue( 1 );
				}
				else
				{
					// シングルアタッチの場合
					worldmat[0] = transforms[mesh.ParentBone.Index] * m;
					// Single attachment: one matrix, from the mesh's parent bone, with NumBlend 0.
					effect.CommonParam.NumBlend.SetValue( 0 );
				}

				// The whole 20-element array is uploaded; with a single attachment only the first
				// entry was written for this mesh.
				effect.CommonParam.World.SetValue( worldmat );

				for ( int i = 0; i < mesh.MeshParts.Count; i++ )
				{
					ModelMeshPart part = mesh.MeshParts[i];
					PartEffectParam param = ( PartEffectParam )part.Tag;

					// blankTex stands in so the shader always has a texture to sample.
					if ( param.Texture == null )
					{
						p.Texture.SetValue( blankTex );
					}
					else
					{
						p.Texture.SetValue( param.Texture );
					}

					// HSV
					if ( state.color != default( CharcterColor ) )
					{
						// A non-default color tints the part: the diffuse color is shifted by
						// state.hsv, clamped to -1..1, and used for both ambient and diffuse.
						Vector3 newcolor = ColorAdjust.ConvertDiffuseRGBtoHSV( ref param.DiffuseColor, state.hsv, -1.0f, 1.0f );
						p.Ambient.SetValue( newcolor );
						p.Diffuse.SetValue( newcolor );
						p.Emissive.SetValue( param.EmissiveColor );
						p.UseHSV.SetValue( true );
						p.HSV.SetValue( state.hsv );
					}
					else
					{
						p.Ambient.SetValue( param.DiffuseColor );
						p.Diffuse.SetValue( param.DiffuseColor );
						p.Emissive.SetValue( param.EmissiveColor );
						p.UseHSV.SetValue( false );
					}

					// スペキュラ
					p.Specular.SetValue( param.SpecularColor );
					p.SpecularPower.SetValue( param.SpecularPower );


					// Parameter changes made inside an active pass take effect on the device only
					// after CommitChanges.
					effect.CommitChanges();


					// Mesh parts with no vertices are skipped; the others are drawn from the
					// mesh's shared vertex and index buffers.
					if ( part.NumVertices > 0 )
					{
						device.VertexDeclaration = part.VertexDeclaration;
						device.Vertices[0].SetSource( mesh.VertexBuffer, part.StreamOffset, part.VertexStride );
						device.DrawIndexedPrimitives( PrimitiveType.TriangleList, part.BaseVertex, 0, 
								part.NumVertices, part.StartIndex, part.PrimitiveCount );
					}
				}
			}

		}
	}
}
