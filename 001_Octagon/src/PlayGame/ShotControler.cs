/*
 * Drives the player's shot through two phases. While it has a Parent it charges: the spring's
 * value grows 2.7 per second up to 4, setting shotPower, radius and a position in front of the
 * parent. Launch detaches it, fires it along its yaw, turns shotPower into a reflection count and
 * sets the shield. After that each Update tests it against objects and enemies in both character
 * lists, bounces it off them and the field, and each reflection lowers reflectNum and copies it
 * into shotPower. When shotPower reaches 0 the shot is destroyed, granting bombs for combos of 3
 * or more, while SPRING eases its drawn scale toward shotPower.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Octagon.PlayGame {
    /// <summary>
    /// プレイヤーの弾の移動制御のためのクラスです。
    /// </summary>
    public class ShotControler : CharacterControler {
        /// <summary>
        /// キャラクター制御を行うクラスを初期化します。
        /// </summary>
        /// <param name="charaManager">管理しているキャラクター管理クラス</param>
        public ShotControler(CharacterManager charaManager)
            : base(charaManager) {
        }
        /// <summary>
        /// BonusMax caps the per-kill score bonus at 100 and is also the positive X/Z position
        /// limit in ActShot.
        /// </summary>
        private const float ChargeSpeed = 2.7f;
        private const float ChargeMax = 4.0f;
        private const float BonusMax = 100.0f;

        /// <summary>
        /// Reflections left; after launch every ReflectShot copies it into shotPower, and the shot
        /// ends once that reaches 0.
        /// </summary>
        private int reflectNum = 0;
        private int shotPower = 0;
        /// <summary>
        /// Cooldown for the sound and reflection on non-destroying hits; set to 10 and counted down
        /// once per list entry visited in CheckHitEnemy, not per frame.
        /// </summary>
        int refreccount = 0;
        ComboGauge comboui = null;
        /// <summary>
        /// Objects destroyed by this shot; from 3 upward it feeds the chain combo gauge and the
        /// bomb reward.
        /// </summary>
        int comboLevel = 0;
        PlayerInfo pinfo = null;

        // 射出準備中の弾のSpring．
        SPRING Spring = new SPRING();
       
        // コンボボーナスの計算に使うスコア加算値 
        float ScoreBonus = 10.0f;

        /// <summary>
        /// 状態を初期化します。
        /// </summary>
        public override void Reset() {
            // refreccount and PlayerInfo survive Reset; isActive is inverted rather than set.
            Spring.Initialize();
            reflectNum = 0;
            shotPower = 1;
            Target = null;
            comboui = null;
            comboLevel = 0;
            ScoreBonus = 10.0f;

            isActive = !isActive;
        }

        /// <summary>
        /// ショットパワーの値
        /// </summary>
        public int ShotPower {
            get {
                return shotPower;
            }
        }
        public PlayerInfo PlayerInfo {
            get {
                return pinfo;
            }
            set {
                pinfo = value;
            }
        }
        /// <summary>
        /// キャラクターの新状態を設定し，移動を行います。
        /// </summary>
        /// <param name="gameTime">現在の経過時間</param>
        /// <param name="state">現在の状態</param>
        public override void Update(GameTime gameTime, ref CharacterState state) {
            // A shot already marked Destroy is left untouched, so the bomb reward below is not
            // granted again on later frames.
            if (state.State == OctagonLibrary.Character.CharacterStateType.Destroy) {
                return;
            }

            Matrix m;
            // With a Parent the shot is still being charged; after Launch it moves on its own.
            if (state.Parent != null) {
                m = ActHoldShot(gameTime, ref state);
            } else {
                m = ActShot(gameTime, ref state);
            }
            // Only a launched shot gets here, since charging keeps shotPower at 1 or more; e.g.
            // comboLevel 4 adds 4*2+4 = 12 bombs.
            if (shotPower <= 0) {
                if (comboui != null) {
                    comboui.controler = null;

                    comboui = null;
                }
                state.State = OctagonLibrary.Character.CharacterStateType.Destroy;
                Target = null;
                if (pinfo != null && comboLevel >= 3) {
                    pinfo.Bomb += comboLevel * 2 + comboLevel;
                }
                return;
            }

            // Scale follows the spring, so the model grows while charging and eases down as
            // reflections lower shotPower.
            state.Scale = Spring.GetCurrent();
            state.Transform = Matrix.CreateRotationY(state.Angle) * Matrix.CreateScale(state.Scale) * m;
        }

        /// <summary>
        /// 射出前の制御を行います。
        /// </summary>
        /// <param name="gameTime">現在の経過時間</param>
        /// <param name="state">現在の状態</param>
        /// <returns></returns>
        private Matrix ActHoldShot(GameTime gameTime, ref CharacterState state) {
            // 経過時間を秒に変換
            float fElapsed = gameTime.ElapsedGameTime.Milliseconds * 0.001f;

            // Never set, so the charge block below runs on every held frame.
            bool isShotTrigger = false;

            // ショットパワー増減
            if (!isShotTrigger) {
                float _shotPower = Spring.GetCurrent();
                // e.g. after 0.5 s held the charge is 1.35, giving shotPower 2 and radius 3.375;
                // at the 4.0 cap shotPower is 5 and radius 10.
                _shotPower += ChargeSpeed * fElapsed;
                if (ChargeMax < _shotPower) {
                    _shotPower = ChargeMax;
                }
                // While held, the spring's current value is the charge itself; OnAction is not run
                // in this phase.
                Spring.SetCurrent(_shotPower);                // ショットパワーをバネに反映
                shotPower = (int)(_shotPower + 1.0f);      // ショットパワーを整数にして記憶

                // ショットパワーを設定
                state.Radius = _shotPower * 2.5f;
                if (state.Radius < 2.5f) {
                    state.Radius = 2.5f;
                }
            }

            // 親キャラクターの角度をコピー
            state.Angle = state.Parent.State.Angle;

            // オフセット座標を求める
            Vector3 v = new Vector3(0.0f, 4.0f, -(3.2f + Spring.GetCurrent() * 2.2f));
            // The shot sits 4 above the parent and 3.2 plus 2.2 per charge unit along its local
            // -Z, e.g. 12 units at full charge.
            state.Position = Vector3.Transform(v, state.Parent.State.Transform);
            return Matrix.CreateTranslation(v) * state.Parent.State.Transform;
        }

        /// <summary>
        /// 射出した弾の制御を行います。
        /// </summary>
        /// <param name="gameTime">現在の経過時間</param>
        /// <param name="state">現在の状態</param>
        /// <returns></returns>
        private Matrix ActShot(GameTime gameTime, ref CharacterState state) {
            // 経過時間を秒に変換
            float fElapsed = gameTime.ElapsedGameTime.Milliseconds * 0.001f;

            // Both flags accumulate over the active and remote list scans.
            bool isHit = false, isDestroy = false;

            //敵が入っているリスト
            CheckHitEnemy(gameTime, ref state, this.CharacterManager.ActiveObjectTop, ref isHit, ref isDestroy);
            CheckHitEnemy(gameTime, ref state, this.CharacterManager.RemotoObjectTop, ref isHit, ref isDestroy);


            // A destroying hit always reflects; a bounce off an unbroken target reflects only when
            // the cooldown has run out, then rearms it to 10.
            if (isHit) {
                if (isDestroy) {
                    if (comboLevel >= 3 && pinfo != null) {
                        if (comboui == null) {
                            // The combo gauge is requested once per shot and then reused; a null
                            // result leaves the gauge and MaxChain untouched.
                            comboui = pinfo.SetChainCombo(this);
                        }
                        if (comboui != null) {
                            comboui.Value.Value = comboLevel;
                            GameTask.Instance.MaxChain = comboLevel;
                        }
                    }
                    ReflectShot();                    
                } else {
                    if (refreccount <= 0) {
                        SoundManager.SimplePlay(OctSE.Refrect);
                        ReflectShot();
                        refreccount = 10;
                    }
                }
            }

            Vector3 pos = state.Position, vel = state.Velocity;
            // A nonzero result means the field bounced the shot, which costs one reflection.
            if (GameTask.Instance.Field.Bounce_Move(gameTime.ElapsedGameTime.Milliseconds, ref pos, ref vel, state.Radius) != 0) {
                SoundManager.SimplePlay(OctSE.Refrect);
                ReflectShot();
            }

            state.Position = pos;
            state.Velocity = vel;

            //バネ
            Spring.SetTarget(shotPower);
            // The spring eases toward the current shotPower; the collision radius follows it with
            // a floor of 3.5.
            Spring.OnAction(fElapsed);

           //ショットパワーを設定
            state.Radius = Spring.GetCurrent() * 2.5f;
            if (state.Radius < 3.5f) {
                state.Radius = 3.5f;
            }
            // Position is clamped to -100..100 on X and Z after movement.
            if (state.Position.X < -100f) {
                state.Position.X = -100f;
            }
            else if (state.Position.X >BonusMax) {
                state.Position.X = BonusMax;
            }
            if (state.Position.Z < -100f) {
                state.Position.Z = -100f;
            } else if (state.Position.Z > BonusMax) {
                state.Position.Z = BonusMax;
            }
            return Matrix.CreateTranslation(state.Position);
        }
        private void CheckHitEnemy(GameTime gametime,ref CharacterState state,CharacterObject CharacterList,ref bool isHit,ref bool isDestroy) {            
            if (CharacterList == null) {
                return;
            }
            
            //敵とのあたり判定            
            for (CharacterObject obj = CharacterList; obj != null; obj = obj.Next) {
                
                if (refreccount > 0) {
                    refreccount--;
                }
                // Objects and enemies in the Action state are tested, each part's hit shapes
                // against the shot's current position and radius.
                if ((obj.State.type == OctagonLibrary.Character.CharacterType.Object || obj.State.type == OctagonLibrary.Character.CharacterType.Enemy)  && obj.State.State==OctagonLibrary.Character.CharacterStateType.Action) {
                    CharacterState objstate = obj.State;
                    CharacterInfo objinfo = CharacterManager.InfoList[objstate.detailes];
                    for (int i = 0; i < objinfo.Parts.Count; i++) {
                        CharacterPartInfo p = objinfo.Parts[i];
                        BoundingSphere b = new BoundingSphere(state.Position, state.Radius);
                        bool isDestoroy = false;

                        foreach (CharacterHItInfo h in p.HitList) {
                            Matrix m = obj.BoneTransforms[i][h.BoneIndex] * p.Offset * objstate.Transform;
                            if (h.HitType == OctagonLibrary.Character.HitType.Sphere) {
                                Vector3 v = Vector3.Transform(Vector3.Zero, m);
                                Vector3 dir = state.Position - v;
                                float sumRadius = h.Radius + state.Radius;
                                // Overlap when the centre distance is below the summed radii; a
                                // same-coloured target whose hit centre is at height 9 or more is
                                // destroyed, otherwise the shot is pushed out to touch the shape
                                // at height 10, the bonus drops back to 10 and the velocity is
                                // mirrored.
                                if (dir.Length() < sumRadius) {
                                    if (objstate.color == state.color && v.Y >= 9.0f) {
                                        isDestroy = true;
                                        isDestoroy = true;
                                    }
                                    else {
                                        dir.Normalize();
                                        state.Position = v + dir * sumRadius;
                                        state.Position.Y = 10f;
                                        ScoreBonus = 10.0f;

                                        // 跳ね返りベクトルを求める
                                        state.Velocity = GetShotVelHitEnemyParts(ref state, ref v);
                                    }
                                    // The sound variable gets the current bonus, which is 10 again
                                    // after any non-destroying sphere hit.
                                    SoundManager.SetValue(OctSEVar.ComboBonus, ScoreBonus);
                                    isHit = true;
                                }
                            }
                            else {
                                OctagonLibrary.OBB obb = new OctagonLibrary.OBB();
                                OctagonLibrary.OBB hitOBB = h.BoundingBox;
                                OctagonLibrary.OBB.Transform(ref hitOBB, out obb, ref m);

                                Vector3 v = new Vector3();
                                // Box hits never destroy; if the contact point lies inside the
                                // shot's radius the shot is moved radius+1 from it at height 10,
                                // and its velocity is mirrored either way.
                                if (obb.Intersects(ref b, out v)) {
                                        Vector3 offset = state.Position - v;
                                        if (offset.Length() < state.Radius) {
                                            Vector3 dir = state.Position - v;
                                            // Avoids normalizing a zero vector when the shot
                                            // centre sits exactly on the contact point.
                                            if (dir != Vector3.Zero) {
                                                dir.Normalize();
                                            }
                                            state.Position = v + dir * (state.Radius+1f);
                                            state.Position.Y = 10f;
                                        }                                 
                                         // 跳ね返りベクトルを求める
                                        state.Velocity = GetShotVelHitEnemyParts(ref state, ref v);
                                    isHit = true;
                                }
                            }
                        }
                        // Each destroyed part adds the current bonus and then raises it by 10
                        // until it reaches 100, so successive kills score 10, 20, ... 100, 100.
                        if (isDestoroy) {
                            obj.ChangeState(OctagonLibrary.Character.CharacterStateType.Destroy);
                            comboLevel++;
                            if (pinfo != null) {
                                pinfo.Score += (int)ScoreBonus;
                                if (BonusMax > ScoreBonus) {
                                    ScoreBonus += 10.0f;
                                }
                            }
                        }
                        if (isHit) {
                            // With no reflections left the scan stops at the first hit; since
                            // isHit is shared, the remote-list pass then stops after its first
                            // tested part.
                            if (reflectNum <= 0) {
                                return;
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// 親と切り離し，射出を開始します。
        /// </summary>
        public void Launch() {
            // Detaching makes Update switch to ActShot; SetFree(false) also zeroes the spring
            // velocity so the scale starts from rest.
            Target.State.Parent = null;
            Spring.SetFree(false);

            Vector3 bulletVel;
            // 0.15 along -Z turned by the shot's yaw, e.g. Angle 90 degrees gives (-0.15, 0, 0).
            Vector3 v = new Vector3(0.0f, 0.0f, -0.15f);
            Matrix m = Matrix.CreateRotationY(Target.State.Angle);
            bulletVel = Vector3.Transform(v, m);
            Target.State.Velocity = bulletVel;

            // shotPower 2 to 5 maps to 2, 4, 6 or 8 reflections; shotPower 1 leaves reflectNum as
            // it is, 0 after Reset, so the first reflection ends the shot.
            switch (shotPower) {
                case 2: reflectNum = 2; break;
                case 3: reflectNum = 4; break;
                case 4: reflectNum = 6; break;
                case 5: reflectNum = 8; break;
            }

            // The shield is 5 per shotPower in single play and 3 otherwise, e.g. 25 or 15 at full
            // charge.
            if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single) {
                GameTask.Instance.SetShield(shotPower * 5);
            } else {
                GameTask.Instance.SetShield(shotPower * 3);
            }
        }

        private Vector3 GetShotVelHitEnemyParts(ref CharacterState state,ref Vector3 partsPos){
            // The horizontal direction from the shot to the contact point is the mirror normal; a
            // zero direction normalizes to NaN, so the shot's velocity direction is used instead.
            Vector3 hitVec = partsPos - state.Position;
            hitVec.Y = 0;
            hitVec.Normalize();

            //何かの拍子にhitVecがnanになってしまう事があり、NANになっていたら、Velocityから生成する
            if (float.IsNaN(hitVec.X) || float.IsNaN(hitVec.Z)) {
                    hitVec = state.Velocity;
                    hitVec.Normalize();
            }
            Plane hitPlane = new Plane(hitVec.X, 0.0f, hitVec.Z, 0.0f);
            // A plane through the origin with normal n maps v to v - 2(v·n)n, e.g. velocity
            // (0,0,-0.15) against normal (0,0,-1) becomes (0,0,0.15).
            Matrix reflection = Matrix.CreateReflection(hitPlane);

            // 実際の反射
            Vector3.TransformNormal(state.Velocity, reflection);

            return Vector3.TransformNormal(state.Velocity, reflection);
        }

        private void ReflectShot(){
            // reflectNum never drops below 0 and shotPower becomes the remaining count, e.g. 2
            // left gives shotPower 1, then 0, which destroys the shot on that Update.
            if (reflectNum > 0) {
                reflectNum--;
            }
            shotPower = reflectNum;
        }

    }   

    /// <summary>
    /// A damped spring: each OnAction adds Velocity to Current, pushes Velocity toward Target and
    /// decays it with elapsed time.
    /// </summary>
    public class SPRING{
        private const float Accel = 8.0f;
        private const float AccelMax = 8.0f;
        private const float Decay = 0.000002f;
        /// <summary>
        /// スプリングの目的値
        /// </summary>
        public float Target;

        /// <summary>
        /// スプリングの現在値
        /// </summary>
        public float Current;

        /// <summary>
        /// スプリングの戻る速さ
        /// </summary>
        public float Velocity;

        /// <summary>
        /// 釈放の有無
        /// </summary>
        public bool Free;

        /// <summary>
        /// SPRINGクラスのコンストラクタ
        /// </summary>
        public SPRING() {
            Initialize();
        }

        /// <summary>
        /// スプリングを初期化する
        /// </summary>
        public void Initialize() {
            Target = Current = Velocity = 0;
            Free = false;
        }

        /// <summary>
        /// 目的値をセットする
        /// </summary>
        /// <param name="n">セットする値</param>
        public void SetTarget(float n) {
            Target = n;
        }

        /// <summary>
        /// 現在値をセットする
        /// </summary>
        /// <param name="n">セットする値</param>
        public void SetCurrent(float n) {
            Current = n;
        }

        /// <summary>
        /// 速さをセットする
        /// </summary>
        /// <param name="n">セットする値</param>
        public void SetVelocity(float n) {
            Velocity = n;
        }

        /// <summary>
        /// 釈放フラグをセットする
        /// </summary>
        /// <param name="n">セットする値</param>
        public void SetFree(bool n) {
            // Velocity is zeroed in either case, so releasing or rearming starts from rest.
            Free = n;
            Velocity = 0;
        }

        /// <summary>
        /// 現在値を取得する
        /// </summary>
        /// <returns>浮動小数点数の現在値</returns>
        public float GetCurrent() {
            return Current;
        }

        /// <summary>
        /// スプリングの挙動
        /// </summary>
        /// <param name="fElapsed">経過時間</param>
        public void OnAction(float fElapsed) {
            // 解放されていたらすぐ抜ける
            if (Free) {
                // A freed spring keeps Current and Velocity unchanged.
                return;
            }

            // スプリング現在位置を算出
            Current += Velocity;

            // 目的値との誤差を算出
            float fDiff = Target - Current;

            // 振動加速度を算出
            float fAccel = Math.Abs(fDiff) * Accel;
            // Acceleration is 8 per unit of error, capped at 8, so any error of 1 or more pulls at
            // the same rate; Current advances by Velocity per call, not per second.
            if (fAccel > AccelMax)
                fAccel = AccelMax;

            // 振動速度を加速度から算出
            if (fDiff < 0) {
                // Velocity gains the capped acceleration toward Target, then is scaled by 0.000002
                // raised to the elapsed seconds, about 0.81 for a 16 ms frame.
                Velocity -= fAccel * fElapsed;
            } else if (fDiff > 0) {
                Velocity += fAccel * fElapsed;
            }

            // スプリングの振幅の減衰を算出
            Velocity *= (float)Math.Pow(Decay, fElapsed);
        }
    }
}
