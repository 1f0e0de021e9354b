#region using 
//-----------------------------------------------------------------------------
// PadControler.cs
//
//-----------------------------------------------------------------------------

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


using OctagonLibrary;
using OctagonLibrary.Character;
using OctagonLibrary.Input;
#endregion

namespace Octagon.PlayGame
{
	/// <summary>
	/// Drives one player's ship from one gamepad, frame by frame. Update is the entry point and
	/// runs in this order: input, rumble, the bomb or shot handling, movement from OperatePlayer,
	/// contact checks against the local and remote character lists, then the field bounce and the
	/// world transform. preShot holds a shot being charged across frames, and BomSet marks the
	/// eight-bomb ring as deployed; while the ring is out, new shots and contact damage are
	/// skipped.
	/// </summary>
	public class PadControler : CharacterControler
	{

		#region Variable

		/// <summary>
		/// Scratch state reused for every shot and bomb passed by ref to CharacterManager.Generate;
		/// fields one spawn sets (Angle, Velocity, Scale from SetBom) stay for later spawns unless
		/// overwritten.
		/// </summary>
		private CharacterState ShotState = new CharacterState();

		/// <summary>
		/// Pool size: at most 20 shot controllers can be in use, after which GetShotControler
		/// returns null and no shot spawns.
		/// </summary>
		const int	shotmax = 20;
		/// <summary>
		/// Frames between right-stick shots in Type_B; shotcount is lowered once per Update call.
		/// </summary>
		const int	shotinterval = 10;

		/// <summary>
		/// Turn rate in radians per second (720 degrees), multiplied by elapsed seconds to cap each
		/// frame's rotation.
		/// </summary>
		static float	m_HdgVel = MathHelper.ToRadians(720f);
		/// <summary>
		/// Scales stick magnitude into acceleration in OperatePlayer.
		/// </summary>
		const float	m_PosAcc = 500f;

		private ShotControler[]	shotcontroler = new ShotControler[shotmax];
		/// <summary>
		/// One controller per 45 degree slot of the ring built in SetBom and driven by OperateBom.
		/// </summary>
		private BomControler[] bomcontroler = new BomControler[8];
		/// <summary>
		/// Colour picked with face buttons in Type_B and given to shots from GenerateShotB.
		/// </summary>
		private CharcterColor ActiveColor = CharcterColor.Blue;

		private bool BomSet = false;
		/// <summary>
		/// Accumulated ring rotation subtracted from each bomb's slot angle.
		/// </summary>
		private float BomAngle = 0f;
		private float Speedmax = 0.15f;
		private float Speedlevel = 0.002f;
		/// <summary>
		/// Grows by Speedlevel each frame up to Speedmax.
		/// </summary>
		private float BomSpeed = 0f;
		/// <summary>
		/// Magnitude of the velocity set when a large character pushes the ship away.
		/// </summary>
		private float BosBaund = 0.05f;
		/// <summary>
		/// Scratch filled by GetColor with four colour indices in rotation order.
		/// </summary>
		private int[] hopecolor = new int[4];

		private PadTrigger	PadState = null;
		/// <summary>
		/// Shot held before launch; null when nothing is being charged.
		/// </summary>
		private CharacterObject preShot = null;
		private int	shotcount = 0;
		
		#endregion

		#region Field

		/// <summary>
		/// The setter also retargets PadState, which the constructor creates.
		/// </summary>
		public PlayerIndex PadIndex
		{
			set
			{
				PIndex = value;
				PadState.Index = PIndex;
			}
			get
			{
				return PIndex;
			}
		}
		private PlayerIndex PIndex;

		public PlayerInfo PlayerInfo
		{
			get
			{
				return pinfo;
			}
			set
			{
				pinfo = value;
			}
		}
		private PlayerInfo pinfo;

		/// <summary>
		/// Milliseconds of rumble left; the two levels are resent to the pad every Update and
		/// zeroed when this runs out.
		/// </summary>
		private int VibrationTimer = 0;
		private float VibrationLevel_L = 0f;
		private float VibrationLevel_R = 0f;
		
		#endregion
		
		#region Method

		/// <summary>
		/// Every pool slot gets its own controller sharing the same character manager; PadState is
		/// created last.
		/// </summary>
		public PadControler(PlayerIndex player, CharacterManager charaManager) :
			base(charaManager)
		{
			this.PIndex = player;

			for (int i = 0; i < shotcontroler.Length; i++)
			{
				this.shotcontroler[i] = new ShotControler(charaManager);
			}
			for (int i = 0; i < bomcontroler.Length; i++)
			{
				this.bomcontroler[i] = new BomControler(charaManager);
			}

			PadState = new PadTrigger(player);
		}

		public override void Update(GameTime gameTime, ref CharacterState state)
		{
			// Input is refreshed before anything reads PadState this frame.
			PadState.Update();

			// Levels are sent before the timer runs down, so zeroed levels reach the pad on the
			// following Update; 2000 ms at 16 ms frames lasts about 125 frames.
			GamePad.SetVibration(this.PIndex, VibrationLevel_L, VibrationLevel_R);
			if (VibrationTimer > 0)
			{
				VibrationTimer -= gameTime.ElapsedGameTime.Milliseconds;
				if (VibrationTimer <= 0)
				{
					VibrationLevel_L = 0f;
					VibrationLevel_R = 0f;
				}
			}


			// A destroyed ship stops, yet still goes through the NaN check, field bounce and
			// transform below.
			if (state.State == CharacterStateType.Destroy)
			{
				state.Velocity = Vector3.Zero;
			}

			if (PadState.State.IsConnected && state.State != CharacterStateType.Destroy)
			{
				// BomSet is tested twice on purpose: when OperateBom releases the ring it clears
				// BomSet, and OperateShot then runs in the same frame.
				if (BomSet)
				{
					OperateBom(gameTime, ref state);
				}
				if (!BomSet)
				{
					OperateShot(gameTime, ref state);
				}

				if (this.PlayerInfo != null && this.PlayerInfo.IsInput)
				{
					OperatePlayer(gameTime, ref state);
				}
				else
				{
					// With input disabled the ship does not steer; only collision pushes below can
					// move it.
					state.Velocity = Vector3.Zero;
				}

				// Both lists write into these; a later hit overwrites an earlier one rather than
				// adding to it.
				byte HitLv = 0;
				byte RimitLv = 0;

				
				this.CheckHitEnemy(gameTime, ref state, CharacterManager.ActiveObjectTop, ref HitLv, ref RimitLv);
				this.CheckHitEnemy(gameTime, ref state, CharacterManager.RemotoObjectTop, ref HitLv, ref RimitLv);


				// While the ring is deployed, contact still pushes the ship but deals no damage.
				if (!BomSet)
				{
					if (HitLv > 0 || RimitLv > 0)
					{
						// Damage is taken only while InvincibleCount is not positive; setting it
						// to 60 keeps this branch from firing again until it is lowered.
						if (state.InvincibleCount <= 0)
						{
							state.InvincibleCount = 60; // 無敵時間リセット

							// An empty shield turns a hit into destruction with two seconds of
							// full rumble; otherwise shield-max damage rumbles only the right
							// motor and plain damage rumbles both at half.
							if (GameTask.Instance.Shield <= 0)
							{
								VibrationTimer = 2000;
								VibrationLevel_L = 1f;
								VibrationLevel_R = 1f;
								SoundManager.SimplePlay(OctSE.crash_05);

								state.Velocity = Vector3.Zero;
								state.Object.ChangeState(CharacterStateType.Destroy);
							}
							else
							{
								VibrationTimer = 1000;
								if (RimitLv > 0)
								{
									VibrationLevel_R = 0.7f;
								}
								else
								{
									VibrationLevel_L = 0.5f;
									VibrationLevel_R = 0.5f;
								}
								SoundManager.SimplePlay(OctSE.Damage);

								// In a network session the hit is written to the shared packet
								// writer as a type byte, the ship id and the invincibility count
								// as one byte (60 fits).
								NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
								PacketWriter	packetWiter = GameTask.Instance.PacketWriter;
								if (session != null)
								{
									packetWiter.Write((byte)GamePacketType.SetInvin); // 被弾
									packetWiter.Write(state.id);
									packetWiter.Write((byte)state.InvincibleCount);
								}
							}

							// Shield damage applies in both outcomes; RimitLv also lowers the
							// shield maximum by passing it negated.
							GameTask.Instance.SetShield(HitLv);
							if (RimitLv > 0)
							{
								GameTask.Instance.SetShieldMax(-RimitLv);
							}
						}
					}
				}
			}


			// Counts down every Update, whether or not the pad is connected.
			if (shotcount > 0)
				shotcount--;


			// A NaN or infinite position is reset to (0, 10, 0) with invincibility, so the bounce
			// and transform below get finite values.
			if (float.IsNaN(state.Position.X) ||
				float.IsNaN(state.Position.Y) ||
				float.IsNaN(state.Position.Z) ||
				float.IsInfinity(state.Position.X) ||
				float.IsInfinity(state.Position.Y) ||
				float.IsInfinity(state.Position.Z)
				)
			{
				state.Position = new Vector3(0, 10, 0);
				state.InvincibleCount = 60;
			}

			// Position and velocity go into locals for the ref call and are written back after the
			// field moves and bounces them.
			Vector3	pos = state.Position;
			Vector3	vel = state.Velocity;

			GameTask.Instance.Field.Bounce_Move(gameTime.ElapsedGameTime.Milliseconds,
				ref	pos,
				ref	vel,
				state.Radius);

			state.Position = pos;
			state.Velocity = vel;

			// XNA uses row vectors, so rotation and scale act before translation.
			state.Transform = Matrix.CreateRotationY(state.Angle) *
					Matrix.CreateScale(state.Scale) *
					Matrix.CreateTranslation(state.Position);

			// Character更新
			base.Update(gameTime, ref state);
		}
		
		/// <summary>
		/// Walks the linked list through Next and tests the ship against every hit shape of every
		/// part of each acting Enemy or Object. For a sphere overlap, objects push and reflect
		/// without damage, Default-coloured enemies push, reflect and damage, coloured enemies
		/// touched while a shot is held consume that shot, and other coloured enemies damage
		/// without push. For a box overlap, objects reflect and enemies also damage.
		/// </summary>
		private void CheckHitEnemy(GameTime gametime, ref CharacterState state, CharacterObject CharacterList, ref byte HitLv, ref byte RimitLv)
		{
			for (CharacterObject character = CharacterList; character != null; character = character.Next)
			{
				{
					if (character.State.type == CharacterType.Enemy || character.State.type == CharacterType.Object)
					{
						if (character.State.State == CharacterStateType.Action)
						{
							CharacterState cstate = character.State;
							CharacterInfo	info = this.CharacterManager.InfoList[cstate.detailes];
							for (int partsIndex = 0; partsIndex < info.Parts.Count; partsIndex++)
							{
								CharacterPartInfo partInfo = info.Parts[partsIndex];
								// Built once per part, so pushes made by earlier shapes of the
								// same part do not move this sphere.
								BoundingSphere		playerBall = new BoundingSphere(state.Position, state.Radius);

								bool issame = false;

								foreach (CharacterHItInfo hitInfo in partInfo.HitList)
								{
									// World matrix of a hit shape: bone transform, then the part
									// offset, then the character's world transform.
									Matrix transform = character.BoneTransforms[partsIndex][hitInfo.BoneIndex] * partInfo.Offset * cstate.Transform;

									if (hitInfo.HitType == HitType.Sphere)
									{
										// The sphere centre is the bone origin carried into world
										// space.
										Vector3 BallCenter = Vector3.Transform(Vector3.Zero, transform);

										Vector3 dVector = state.Position - BallCenter;
										float sumRadius = hitInfo.Radius + state.Radius;

										// Example: hit radius 8, ship radius 5, centres 10 apart;
										// 10 < 13, so the ship is placed 13 units from the centre
										// along the same line, at height 10 like the NaN reset.
										if (dVector.Length() < sumRadius)
										{
											if (character.State.type == CharacterType.Object)
											{
												dVector.Normalize();
												state.Position = BallCenter + (dVector * sumRadius);
												state.Position.Y = 10f;
												state.Velocity = GetVelHitEnemyParts(ref state, ref BallCenter);
											}
											else if(cstate.color == CharcterColor.Default)
											{
												dVector.Normalize();
												state.Position = BallCenter + (dVector * sumRadius);
												state.Position.Y = 10f;
												state.Velocity = GetVelHitEnemyParts(ref state, ref BallCenter);
												HitLv = info.Power;
												RimitLv = info.ShieldDamage;
											}
											else if(this.preShot != null)
											{
												// Only flags the touch; the held shot is spent after
												// all shapes of this part are checked.
												issame = true;
											}
											else
											{
												HitLv = info.Power;
												RimitLv = info.ShieldDamage;
											}
										}
									}
									else
									{
										OBB obb = new OBB();
										OBB bound = hitInfo.BoundingBox;
										OBB.Transform(ref bound, out obb, ref transform);
										Vector3 result = Vector3.Zero;

										// result is the contact point on the box; if it lies
										// within the radius the ship is moved to radius + 1 from
										// it, or onto it when the two coincide and rdist stays
										// zero.
										if (obb.Intersects(ref playerBall, out result))
										{
											Vector3 distance = state.Position - result;
											if (distance.Length() < state.Radius)
											{
												Vector3 rdist = state.Position - result;
												if (rdist != Vector3.Zero)
												{
													rdist.Normalize();
												}
												state.Position = result + (rdist * (state.Radius + 1));
												state.Position.Y = 10f;
											}

											if (character.State.type == CharacterType.Object)
											{
												state.Velocity = GetVelHitEnemyParts(ref state, ref result);
											}
											else
											{
												HitLv = info.Power;
												RimitLv = info.ShieldDamage;
												state.Velocity = GetVelHitEnemyParts(ref state, ref result);
											}
										}
									}

									// Characters with CollisionRadius over 30, lying between -2 ×
									// radius and 0 in Y, push the ship off the shape centre taken
									// at the ship's height; velocity becomes that direction ×
									// 0.05, or (0, 0, -0.05) when centred. effectPos is set even
									// for BOS_ELLUSION, which does not push.
									float collisionRadius = info.CollisionRadius;
									if (collisionRadius > 30f)
									{
										if (cstate.Position.Y > -collisionRadius * 2 && cstate.Position.Y <= 0)
										{
											Vector3 bosCenter = Vector3.Transform(Vector3.Zero, transform);
											bosCenter.Y = state.Position.Y;
											cstate.effectPos = bosCenter;
											if (cstate.detailes != CharacterDetailesType.BOS_ELLUSION)	// 幻
											{
												Vector3 dVector = state.Position - bosCenter;
												if (dVector.Length() < collisionRadius)
												{
													if (dVector != Vector3.Zero)
													{
														dVector.Normalize();
													}
													else
													{
														dVector.Z = -1;
													}
													dVector = dVector * this.BosBaund;
													state.Velocity = dVector;
												}
											}
										}
									}
								}
								

								// Matching colours destroy the enemy; either way the held shot is
								// launched, destroyed and cleared, so later contacts take the
								// damage branch instead.
								if (issame)
								{
									if (cstate.color == this.preShot.State.color)
									{
										character.ChangeState(CharacterStateType.Destroy);
									}

									((ShotControler)this.preShot.Controler).Launch();
									this.preShot.ChangeState(CharacterStateType.Destroy);
									this.preShot = null;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Centres the camera on the ship, takes camera yaw from the view matrix and turns the left
		/// stick (and in Type_B the right stick) into world angles. The ship turns toward the
		/// chosen angle by at most m_HdgVel × elapsed seconds, accelerates along the move angle,
		/// and is then damped.
		/// </summary>
		private void OperatePlayer(GameTime gameTime, ref CharacterState state)
		{
			ControlMode controlMode = GameMain.Instance.GameOption.controlMode;
			GameCamera camera = GameTask.Instance.Camera;
			camera.SetLookAt(state.Position);

			float elapsedSec = gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
			Matrix view = camera.View;
			float camYaw = (float)Math.Atan2(view.M12, view.M32);
			
			float moveAngle = 0f;
			float moveSpeed = 0f;
			float targetAngle = 0f;
			float shotAngle = 0f;
			float shotSpeed = 0f;

			Vector3 inputVector;

			{ // 移動方向計算
				// Sticks read -1 to 1, so after /700 and × m_PosAcc full tilt adds about 0.71
				// velocity per second straight and about 1.01 on a diagonal.
				inputVector = new Vector3(PadState.State.ThumbSticks.Left.X / 700, 0, -PadState.State.ThumbSticks.Left.Y / 700);

				moveAngle = (float)Math.Atan2(inputVector.X, inputVector.Z) + camYaw;
				moveSpeed = inputVector.Length();
			}
			


			targetAngle = moveAngle;

			if (controlMode == ControlMode.Type_B)
			{
				inputVector = new Vector3(PadState.State.ThumbSticks.Right.X / 700, 0, -PadState.State.ThumbSticks.Right.Y / 700);

				shotAngle = (float)Math.Atan2(inputVector.X, inputVector.Z) + camYaw;
				shotSpeed = inputVector.Length();
			}

			// The ring is armed only when Bomb is exactly 100 and no ring is out.
			if (PadState.State.Triggers.Right > 0 && this.PlayerInfo != null)
			{
				if (!this.BomSet && this.PlayerInfo.Bomb == 100.0f)
				{
					this.SetBom(ref state);
				}
			}

			if (0f < moveSpeed || 0f < shotSpeed)
			{
				// 高速回転
				float max_maniver = m_HdgVel;	// 1秒間に回る角度 [rad]		 
				
				// Wrapped into -180..180 degrees so the ship turns the short way: angle 10, target
				// 350 gives 340, wrapped to -20.
				float diff;
				diff = moveAngle - state.Angle;
				while (diff < MathHelper.ToRadians(-180)) diff += MathHelper.ToRadians(360);
				while (MathHelper.ToRadians(180) < diff) diff -= MathHelper.ToRadians(360);
				float max_move_angle = max_maniver * elapsedSec; // 移動可能角度
				
				float fdiff;
				fdiff = shotAngle - state.Angle;
				while (fdiff < MathHelper.ToRadians(-180)) fdiff += MathHelper.ToRadians(360);
				while (MathHelper.ToRadians(180) < fdiff) fdiff -= MathHelper.ToRadians(360);
				float max_move_angle2 = max_maniver * elapsedSec; // 移動可能角度
				// Type_B faces the move direction only with right stick and both triggers idle,
				// and faces the aim only while the right stick is tilted with no shot held; in the
				// other cases the angle stays as it is.
				if (controlMode == ControlMode.Type_B)
				{
					if (PadState.State.ThumbSticks.Right.X == 0 && PadState.State.ThumbSticks.Right.Y == 0 &&
						PadState.State.Triggers.Right == 0 && PadState.State.Triggers.Left == 0)
					{
						if (diff < -max_move_angle)
						{
							state.Angle -= max_move_angle;
						}
						else if (max_move_angle < diff)
						{
							state.Angle += max_move_angle;
						}
						else
						{
							state.Angle = moveAngle;
						}
					}
					else if(this.preShot == null)
					{
						if (this.PadState.State.ThumbSticks.Right.X != 0 || this.PadState.State.ThumbSticks.Right.Y != 0)
						{
							if (fdiff < -max_move_angle2)
							{
								state.Angle -= max_move_angle2;
							}
							else if (max_move_angle2 < fdiff)
							{
								state.Angle += max_move_angle2;
							}
							else
							{
								state.Angle = shotAngle;
							}
						}
					}
				}
				else
				{
					if (diff < -max_move_angle)
					{
						state.Angle -= max_move_angle;
					}
					else if (max_move_angle < diff)
					{
						state.Angle += max_move_angle;
					}
					else
					{
						state.Angle = targetAngle;
					}
					
				}

				// Angle 0 faces -Z, so forward is (-sin a, 0, -cos a).
				Vector3	shotMoveVector = new Vector3(-(float)Math.Sin(moveAngle), 0, -(float)Math.Cos(moveAngle));

				state.Velocity += shotMoveVector * moveSpeed * m_PosAcc * elapsedSec;
			}

			// Frame-rate-independent damping: 0.001^seconds leaves 0.1% after one second; a 16 ms
			// frame multiplies by about 0.895.
			state.Velocity *= (float)Math.Pow(0.001f, elapsedSec);
		}

		/// <summary>
		/// Type_A spawns with face buttons and launches on release. Type_B picks a colour with face
		/// buttons, holds a shot with the triggers and fires at once with the right stick, gated by
		/// shotcount.
		/// </summary>
		private void OperateShot(GameTime gameTime, ref CharacterState state)
		{
			if (GameMain.Instance.GameOption.controlMode == ControlMode.Type_A)
			{
				if (preShot == null && shotcount <= 0)
				{
					GenerateShot(gameTime, ref state);
				}
				else if (preShot != null)
				{
					OperatePreShot(ref state);
				}
			}
			else
			{
				if (preShot == null)
				{
					ChangeShot();
					if (shotcount <= 0)
					{
						GenerateShotB(ref state);
					}
				}
				else
				{
					OperatePreShot(ref state);
				}
			}
		}
		/// <summary>
		/// The first pressed button in the order A, B, X, Y wins.
		/// </summary>
		private void ChangeShot()
		{
			if (PadState.IsPress(Buttons.A))
			{
				ActiveColor = CharcterColor.Red;
			}
			else if (PadState.IsPress(Buttons.B))
			{
				ActiveColor = CharcterColor.Blue;
			}
			else if (PadState.IsPress(Buttons.X))
			{
				ActiveColor = CharcterColor.Green;
			}
			else if (PadState.IsPress(Buttons.Y))
			{
				ActiveColor = CharcterColor.Yellow;
			}
		}
		/// <summary>
		/// The trigger path keeps the new shot as preShot without launching it; the stick path
		/// launches at once and starts the interval. On a failed Generate the claimed controller is
		/// Reset and returned to the pool.
		/// </summary>
		private void GenerateShotB(ref CharacterState state)
		{
			if (PadState.State.Triggers.Left != 0 || PadState.State.Triggers.Right != 0)
			{
				ShotControler	controler = GetShotControler();
				if (controler != null)
				{
					ShotState.type = CharacterType.Shot;
					ShotState.detailes = CharacterDetailesType.Shot;
					ShotState.Parent = this.Target;
					ShotState.Position = state.Position;
					ShotState.color = this.ActiveColor;

					CharacterObject preShot = null;
					preShot = CharacterManager.Generate(ref ShotState);
					if (preShot == null)
					{
						controler.Reset();
						return;
					}

					preShot.Controler = controler;
					this.preShot = preShot;
				}
			}
			else if (PadState.State.ThumbSticks.Right.X != 0 || PadState.State.ThumbSticks.Right.Y != 0)
			{
				ShotControler	controler = GetShotControler();
				if (controler != null)
				{
					ShotState.type = CharacterType.Shot;
					ShotState.detailes = CharacterDetailesType.Shot;
					ShotState.Parent = this.Target;
					ShotState.Position = state.Position;
					ShotState.Velocity = state.Velocity;
					ShotState.color = this.ActiveColor;
					ShotState.Angle = state.Angle;

					CharacterObject preShot = null;
					preShot = CharacterManager.Generate(ref ShotState);
					if (preShot == null)
					{
						controler.Reset();
						return;
					}

					preShot.Controler = controler;
					controler.Launch();

					this.shotcount = shotinterval;
				}
			}
		}
		/// <summary>
		/// Needs shield above zero to spawn; the shot is colour-coded by button, gets PlayerInfo
		/// and is updated once right away. At exactly zero shield the press only gives a short
		/// right-motor buzz and a sound.
		/// </summary>
		private void GenerateShot(GameTime gameTime, ref CharacterState state)
		{
			float shield = GameTask.Instance.Shield;
			bool isPress = false;
			if (PadState.IsPress(Buttons.A))
			{
				ShotState.color = CharcterColor.Red;
				isPress = true;
			}
			else if (PadState.IsPress(Buttons.B))
			{
				ShotState.color = CharcterColor.Blue;
				isPress = true;
			}
			else if (PadState.IsPress(Buttons.X))
			{
				ShotState.color = CharcterColor.Green;
				isPress = true;
			}
			else if (PadState.IsPress(Buttons.Y))
			{
				ShotState.color = CharcterColor.Yellow;
				isPress = true;
			}

			if (isPress && shield > 0)
			{
				ShotControler	controler = GetShotControler();
				if (controler != null)
				{
					controler.PlayerInfo = this.PlayerInfo;
					ShotState.type = CharacterType.Shot;
					ShotState.detailes = CharacterDetailesType.Shot;
					ShotState.Parent = this.Target;
					ShotState.Position = state.Position;

					CharacterObject preShot = null;
					preShot = CharacterManager.Generate(ref ShotState);
					if (preShot == null)
					{
						controler.Reset();
						return;
					}

					preShot.Controler = controler;

					this.preShot = preShot;
					this.preShot.Update(gameTime);
				}
			}

			if (isPress && shield == 0)
			{
				this.VibrationTimer = 100;
				this.VibrationLevel_L = 0;
				this.VibrationLevel_R = 1;
				SoundManager.SimplePlay(OctSE.push10);
			}
		}
		/// <summary>
		/// Type_A launches once all four face buttons are up, and first gives the ship the shot's
		/// colour when ShotPower is at least 2; Type_B launches once both triggers are up.
		/// </summary>
		private void OperatePreShot(ref CharacterState state)
		{
			if (GameMain.Instance.GameOption.controlMode == ControlMode.Type_A)
			{
				if (PadState.State.Buttons.A == ButtonState.Released &&
					PadState.State.Buttons.B == ButtonState.Released &&
					PadState.State.Buttons.X == ButtonState.Released &&
					PadState.State.Buttons.Y == ButtonState.Released)
				{
					if (preShot != null && preShot.Controler != null)
					{
						if (((ShotControler)preShot.Controler).ShotPower >= 2)
						{
							state.color = preShot.State.color;
						}

						((ShotControler)preShot.Controler).Launch();
						this.preShot = null;
					}
				}
			}
			else
			{
				if (PadState.State.Triggers.Left == 0 && PadState.State.Triggers.Right == 0)
				{
					if (preShot != null)
					{
						ShotControler controler = (ShotControler)preShot.Controler;
						controler.Launch();
						this.preShot = null;
					}
				}
			}
		}
		/// <summary>
		/// While the trigger is held and Bomb is above zero, the active bombs are kept 15 units
		/// from the ship, each at its slot angle minus BomAngle. On release or an empty gauge each
		/// active bomb gets a target and is launched, and the ring is cleared. Bomb drops by 0.5 on
		/// every call, so a full gauge lasts 200 frames and ends at -0.5 after release.
		/// </summary>
		private void OperateBom(GameTime gameTime, ref CharacterState state)
		{
			if (PadState.State.Triggers.Right == 0 || this.PlayerInfo.Bomb <= 0)
			{
				for (int i = 0; i < 8; i++)
				{
					if (bomcontroler[i].IsActive)
					{
						GetTarget(bomcontroler[i]);
						bomcontroler[i].Launch();
					}
				}

				this.BomSet = false;
				if (this.PlayerInfo != null)
				{
					this.PlayerInfo.Bomb = 0;
				}
			}
			else
			{

				for (int i = 0; i < 8; i++)
				{
					if (bomcontroler[i].IsActive)
					{
						bomcontroler[i].Target.State.Angle = MathHelper.ToRadians(45 * i) - BomAngle;

						Vector3 bomSetVec = new Vector3(0, 0, -15);
						Matrix	setMat;

						setMat = Matrix.CreateRotationY(bomcontroler[i].Target.State.Angle);
						bomcontroler[i].Target.State.Position = state.Position + Vector3.Transform(bomSetVec, setMat);

					}
				}

				// Adds the speed before raising it by 0.002 per frame; the cap of 0.15 is reached
				// after 75 frames.
				if (BomSpeed < Speedmax)
				{
					BomAngle += BomSpeed;

					BomSpeed += this.Speedlevel;
				}
				else
				{
					BomAngle += BomSpeed;
				}
			}

			if (this.PlayerInfo != null)
			{
				this.PlayerInfo.Bomb -= 0.5f;
			}
		}
		/// <summary>
		/// Refuses while any bomb is still active, then spawns eight bombs 45 degrees apart at
		/// scale 1.5 with the ship's velocity. It stops at the first failed Generate, yet still
		/// sets BomSet, resets angle and speed, and plays the sound.
		/// </summary>
		private void SetBom(ref CharacterState state)
		{
			for (int i = 0; i < 8; i++)
			{
				if (bomcontroler[i].IsActive)
				{
					return;
				}
			}
			int	color = 0;
			for (int i = 0; i < 8; i++)
			{
				ShotState.Angle = MathHelper.ToRadians(45 * i);

				Vector3 bomSetVec = new Vector3(0, 0, -15);
				Matrix	setMat;

				setMat = Matrix.CreateRotationY(ShotState.Angle);
				ShotState.Position = state.Position + Vector3.Transform(bomSetVec, setMat);

				// color is an index 0 to 3 and the enum value is 1 + index; with no acting enemies
				// GetColor returns its input, so the ring cycles 0, 1, 2, 3 twice.
				color = GetColor(color);

				ShotState.type = CharacterType.Bom;
				ShotState.detailes = CharacterDetailesType.Bom;
				ShotState.Parent = this.Target;
				ShotState.Velocity = state.Velocity;
				ShotState.Scale = 1.5f;
				ShotState.color = (CharcterColor)(1 + color);

				CharacterObject preShot = null;
				preShot = this.CharacterManager.Generate(ref ShotState);
				if (preShot == null)
				{
					break;
				}
				this.bomcontroler[i].Reset();
				this.bomcontroler[i].PlayerInfo = this.PlayerInfo;
				preShot.Controler = this.bomcontroler[i];
				color++;
				if (color > 3)
				{
					color = 0;
				}
			}

			this.BomSet = true;
			this.BomAngle = 0;
			this.BomSpeed = 0;
			SoundManager.SimplePlay(OctSE.puu81);
		}
		/// <summary>
		/// Clears this bomb's target first so it does not count itself, then picks the first acting
		/// enemy of the bomb's colour, searching local then remote, that no active bomb already
		/// targets; the target stays null if none is found.
		/// </summary>
		private void GetTarget(BomControler controler)
		{
			controler.TargetEnemy = null;
			CharacterObject character = this.CharacterManager.ActiveObjectTop;
			for (; character != null; character = character.Next)
			{
				if (character.State.type == CharacterType.Enemy && character.State.State == CharacterStateType.Action)
				{
					CharacterState cstate = character.State;
					if (controler.Target.State.color == cstate.color)
					{
						bool isTargeted = false;
						for (int j = 0; j < 8; j++)
						{
							if (bomcontroler[j].IsActive && bomcontroler[j].TargetEnemy == character)
							{
								isTargeted = true;
							}
						}
						if (!isTargeted)
						{
							controler.TargetEnemy = character;
							return;
						}
					}
				}
			}
			character = this.CharacterManager.RemotoObjectTop;
			for (; character != null; character = character.Next)
			{
				if (character.State.type == CharacterType.Enemy && character.State.State == CharacterStateType.Action)
				{
					CharacterState cstate = character.State;
					if (controler.Target.State.color == cstate.color)
					{
						bool isTargeted = false;
						for (int j = 0; j < 8; j++)
						{
							if (bomcontroler[j].IsActive && bomcontroler[j].TargetEnemy == character)
							{
								isTargeted = true;
							}
						}
						if (!isTargeted)
						{
							controler.TargetEnemy = character;
							return;
						}
					}
				}
			}
		}
		/// <summary>
		/// Counts acting enemies in both lists for each of the four colours in rotation from color
		/// and returns the first with any; with color 2 and only index-0 enemies, the order is 2,
		/// 3, 0, 1 and 0 is returned.
		/// </summary>
		private int GetColor(int color)
		{
			int	tmpcolor = color;
			for (int i = 0; i < 4; i++)
			{
				this.hopecolor[i] = tmpcolor;
				tmpcolor++;
				if (tmpcolor > 3)
				{
					tmpcolor = 0;
				}
			}

			int count0 = 0;
			int count1 = 0;
			int count2 = 0;
			int count3 = 0;

			CharacterObject character = this.CharacterManager.ActiveObjectTop;
			for (; character != null; character = character.Next)
			{
				if (character.State.type == CharacterType.Enemy && character.State.State == CharacterStateType.Action)
				{
					CharacterState cstate = character.State;

					if ((int)cstate.color == 1 + this.hopecolor[0])
					{
						count0++;
					}
					else if ((int)cstate.color == 1 + this.hopecolor[1])
					{
						count1++;
					}
					else if ((int)cstate.color == 1 + this.hopecolor[2])
					{
						count2++;
					}
					else if ((int)cstate.color == 1 + this.hopecolor[3])
					{
						count3++;
					}
				}
			}
			character = this.CharacterManager.RemotoObjectTop;
			for (; character != null; character = character.Next)
			{
				if (character.State.type == CharacterType.Enemy && character.State.State == CharacterStateType.Action)
				{
					CharacterState cstate = character.State;

					if ((int)cstate.color == 1 + this.hopecolor[0])
					{
						count0++;
					}
					else if ((int)cstate.color == 1 + this.hopecolor[1])
					{
						count1++;
					}
					else if ((int)cstate.color == 1 + this.hopecolor[2])
					{
						count2++;
					}
					else if ((int)cstate.color == 1 + this.hopecolor[3])
					{
						count3++;
					}
				}
			}
			if (count0 > 0)
			{
				return this.hopecolor[0];
			}
			else if (count1 > 0)
			{
				return this.hopecolor[1];
			}
			else if (count2 > 0)
			{
				return this.hopecolor[2];
			}
			else if (count3 > 0)
			{
				return this.hopecolor[3];
			}
			return color;
		}

		/// <summary>
		/// Reflects the velocity across a plane whose normal is the horizontal direction from ship
		/// to contact, so motion toward the part flips and sideways motion stays; velocity (1, 0,
		/// 0) against a part at +X gives (-1, 0, 0). A zero offset or velocity returns the velocity
		/// unchanged.
		/// </summary>
		private Vector3 GetVelHitEnemyParts(ref CharacterState state, ref Vector3 partsPos)
		{
			Vector3	difPosSP = partsPos - state.Position;
			Vector3	vel = state.Velocity;

			if (difPosSP == Vector3.Zero || vel == Vector3.Zero)
			{
				return state.Velocity;
			}
			else
			{
				difPosSP.Y = 0;
				difPosSP.Normalize();

				Plane	ePlane = new Plane(difPosSP.X, 0f, difPosSP.Z, 0f);
				Matrix	reflectionMatrix = Matrix.CreateReflection(ePlane);
				Vector3 result = Vector3.TransformNormal(vel, reflectionMatrix);

				return result;
			}
		}

		/// <summary>
		/// Hands out the first free controller already Reset, or null when all 20 are active.
		/// </summary>
		private ShotControler GetShotControler()
		{
			for (int i = 0; i < shotcontroler.Length; i++)
			{
				if (!shotcontroler[i].IsActive)
				{
					shotcontroler[i].Reset();
					return shotcontroler[i];
				}
			}
			return null;
		}


		#endregion
	}
}
