/*
 * Controls a bomb projectile. Each Update tests it against enemies in both the active and remote
 * character lists, and destroys it with a particle burst and sound after a hit or a field bounce.
 * Otherwise it re-aims its velocity at TargetEnemy without changing speed, moves it through the
 * field and eases its yaw. A same-coloured enemy hit destroys that enemy and adds score to
 * PlayerInfo. While the bomb has a Parent it does not move; Launch detaches it, gives it a forward
 * velocity from its yaw and, in a network session, queues a ShotLaunch packet.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Octagon.PlayGame {
    /// <summary>
    /// ボム無双
    /// </summary>
    class BomControler : CharacterControler {
        /// <summary>
        /// Enemy the bomb homes on; Update only reads it while that enemy is in the Action state,
        /// and nothing here clears it.
        /// </summary>
        CharacterObject targetenemy = null;
        /// <summary>
        /// ボムの目標地点の状態
        /// </summary>
        public CharacterObject TargetEnemy{
            set {
                targetenemy = value;
            }
            get {
                return targetenemy;
            }
        }
        /// <summary>
        /// Receives 10 points for each part that takes a same-coloured hit; when null, hits still
        /// destroy enemies but add no score.
        /// </summary>
        PlayerInfo pinfo = null;
        public PlayerInfo PlayerInfo {
            set {
                pinfo = value;
            }
            get {
                return pinfo;
            }
        }
        
        
        /// <summary>
        /// ボムをセットするクラスのコンストラクタ
        /// </summary>
        /// <param name="charaManager">キャラクター管理クラス</param>
        public BomControler(CharacterManager charaManager)
            : base(charaManager) {
        }


        /// <summary>
        /// コントローラを初期化する
        /// </summary>
        public override void Reset() {
            // Clears the carried character; isActive is inverted rather than set, so two Reset
            // calls leave it as it was.
            Target = null;
            isActive = !isActive;;
        }

        /// <summary>
        /// ボムの制御を行う
        /// </summary>
        /// <param name="gameTime">経過時間</param>
        /// <param name="state">キャラクター状態クラス</param>
        public override void Update(GameTime gameTime, ref CharacterState state) {

            // Only ever set to true by CheckHitEnemy, so a hit found in the active list still
            // counts after the remote list is scanned.
            bool destroy = false; //球が破壊されるときにtrueになる

            //敵が入っているリスト
            CheckHitEnemy(gameTime, ref state, CharacterManager.ActiveObjectTop, ref destroy);
            CheckHitEnemy(gameTime, ref state, CharacterManager.RemotoObjectTop, ref destroy);                      

            // Copied before any branch so the final write-back always stores them, even on a frame
            // where the bomb was destroyed.
            Vector3 pos=state.Position,vel=state.Velocity;

            if (destroy) {
                DestroyBom(ref state);                
            }



            // A held bomb that hits stops here without moving; a detached bomb still runs the
            // steering and movement below after DestroyBom has marked it.
            if (destroy && state.Parent!=null) {
                state.State = OctagonLibrary.Character.CharacterStateType.Destroy;
            } else {           

           
           //ターゲットの移動方向に球を進ませる
            if (TargetEnemy != null &&( TargetEnemy.State.State == OctagonLibrary.Character.CharacterStateType.Action)) {
                // ターゲットの状態を取得
                CharacterState target = TargetEnemy.State;

                // ターゲットの情報を取得
                CharacterInfo info = CharacterManager.InfoList[target.detailes];

                // ターゲットの状態にローカル変換行列を掛けて，レンダリング時の行列と等化
                CharacterPartInfo p = info.Parts[0];
                // Aims at the first hit shape of the target's first part, transformed as for
                // drawing; only direction changes, e.g. velocity (0.15,0,0) toward a target
                // straight along -Z becomes (0,0,-0.15).
                Matrix m = TargetEnemy.BoneTransforms[0][p.HitList[0].BoneIndex] * p.Offset * target.Transform;
                Vector3 v = Vector3.Transform(Vector3.Zero, m);
                Vector3 toTarget=v-state.Position;
                // A zero offset would normalize to NaN, so when the bomb already sits on the
                // target point the old velocity is kept.
                if (toTarget!=Vector3.Zero) {
                    toTarget.Normalize();
                    vel=toTarget*(vel.Length());                    
                }
            }
                

            // Only a detached bomb moves; a nonzero return from Bounce_Move means the field
            // bounced it, which destroys it.
            if (state.Parent == null) {
                if (GameTask.Instance.Field.Bounce_Move(gameTime.ElapsedGameTime.Milliseconds, ref pos, ref vel, state.Radius) != 0) {
                    DestroyBom(ref state);
                }
            }
            

            // 経過時間を秒に変換
            float fElapsed = gameTime.ElapsedGameTime.Milliseconds * 0.001f;
            
            //回転処理ここから
            Vector3 posDif = pos - state.Position;
            posDif.Normalize();
            float desAngle = (float)Math.Atan2(posDif.X, posDif.Z);
            float posDifLen = posDif.Length();
            if (0f < posDifLen) {
                // Turning rate of 720 degrees per second; at a 16 ms frame one step is 11.52
                // degrees.
                float RotPerSec = MathHelper.ToRadians(360.0f*2f);
                float restAngleDif = desAngle - state.Angle;

                // Wraps the difference into -180..180 degrees, e.g. a target of 170 and an angle
                // of -170 gives 340, reduced to -20.
                while (restAngleDif < MathHelper.ToRadians(-180.0f)) {
                    restAngleDif += MathHelper.ToRadians(360.0f);
                }
                while (MathHelper.ToRadians(180.0f) < restAngleDif) {
                    restAngleDif -= MathHelper.ToRadians(360.0f);
                }

                float deltaAngle = RotPerSec * fElapsed;
                // Changes Angle by one whole step while the wrapped difference exceeds a step, and
                // snaps to desAngle once it is within one step.
                if (restAngleDif < -deltaAngle) {
                    state.Angle += deltaAngle;
                }
                else if (deltaAngle < restAngleDif) {
                    state.Angle -= deltaAngle;
                }
                else {
                    state.Angle = desAngle;

                }
            }
            }
          

            // 更新された座標を状態に反映

            state.Position = pos;
            state.Velocity = vel;
            // Rebuilt every frame from Angle, Scale and the new position so the drawn model
            // matches this frame's movement.
            state.Transform = Matrix.CreateRotationY(state.Angle) * Matrix.CreateScale(state.Scale) * Matrix.CreateTranslation(state.Position);

        }

        /// <summary>
        /// 敵にあたったらtrueを返すメソッド
        /// </summary>
        /// <param name="isHit">敵にあたったか？</param>
        private void CheckHitEnemy(GameTime gametime,ref CharacterState state,CharacterObject CharacterList,ref bool isHit) {            
            // Walks one singly linked list through Next; an empty list leaves isHit untouched.
            if (CharacterList == null) {
                return;
            }


            //敵とのあたり判定
            for (CharacterObject obj = CharacterList; obj != null; obj = obj.Next) {
                // Only enemies still in the Action state are tested, so an enemy switched to
                // Destroy earlier is skipped.
                if (obj.State.type == OctagonLibrary.Character.CharacterType.Enemy && obj.State.State == OctagonLibrary.Character.CharacterStateType.Action) {
                    CharacterState objstate = obj.State;
                    CharacterInfo objinfo = CharacterManager.InfoList[objstate.detailes];
                    for (int i = 0; i < objinfo.Parts.Count; i++) {
                        CharacterPartInfo p = objinfo.Parts[i];
                        // The bomb is a sphere of its own radius, tested against each hit shape of
                        // each part after bone, part offset and world transforms.
                        BoundingSphere b = new BoundingSphere(state.Position, state.Radius);
                        bool isDestoroy = false;

                        foreach (CharacterHItInfo h in p.HitList) {
                            Matrix m = obj.BoneTransforms[i][h.BoneIndex] * p.Offset * objstate.Transform;
                            if (h.HitType == OctagonLibrary.Character.HitType.Sphere) {
                               
                                Vector3 v = Vector3.Transform(Vector3.Zero, m);
                                BoundingSphere hitbb = new BoundingSphere(v, h.Radius);

                                if (b.Intersects(hitbb)) { // 敵と衝突
                                    // 破壊できるかどうかの判定
                                    if (objstate.color == state.color) {
                                        isHit = true;
                                        isDestoroy = true;
                                    }
                                    else if (objstate.color == OctagonLibrary.Character.CharcterColor.White) {
                                        isHit = true;
                                    }


                                }
                            }
                            else {
                                // Box shapes count as a hit on any intersection but never destroy
                                // the enemy, whatever the colours.
                                OctagonLibrary.OBB obb = new OctagonLibrary.OBB();
                                OctagonLibrary.OBB hitOBB = h.BoundingBox;
                                OctagonLibrary.OBB.Transform(ref hitOBB, out obb, ref m);
                                Vector3 v = new  Vector3();
                                if (obb.Intersects(ref b, out v)) {                                  
                                    isHit = true;
                                }
                            }
                        }
                        // Runs once per part with a same-coloured hit, so an enemy with two such
                        // parts is sent to Destroy twice and yields 20 points.
                        if (isDestoroy) {
                            obj.ChangeState(OctagonLibrary.Character.CharacterStateType.Destroy);
                            if (pinfo != null) {
                                pinfo.Score += 10;
                            }
                        }                       
                    }
                }
            }
        }     

       

        /// <summary>
        /// ボムが当たった時の場所にパーティクルを出して，消失すること
        /// </summary>
        private void DestroyBom(ref CharacterState state) {
            // Emits 128 particles at the bomb's position with life 5, speed 0.5 to 1 and the angle
            // ranges below, then plays a sound and marks the bomb Destroy.
            OctagonLibrary.Graphics.Particle_Parameters pp = new OctagonLibrary.Graphics.Particle_Parameters();

            // サンプルの都合上ランダムにしておくが，ゲームでは特定の角度で噴出させる
            pp.count = 128;
            pp.position = state.Position;
            pp.life = 5.0f;
            pp.speedmin = 0.5f;
            pp.speedmax = 1.0f;
            pp.anglemin = new Vector2(MathHelper.ToRadians(0.0f), 0f);
            pp.anglemax = new Vector2(MathHelper.ToRadians(90.0f), MathHelper.ToRadians(360.0f));
            pp.cut = new Vector2(64f, 0);
            pp.scale = 1.5f;
            pp.cutsize = 64;
            // Colours not listed, White included, keep the cut of (64, 0) set above.
            switch (state.color) {
                case OctagonLibrary.Character.CharcterColor.Black:
                    pp.cut = new Vector2(128, 128);
                    break;
                case OctagonLibrary.Character.CharcterColor.Blue:
                    pp.cut = new Vector2(320, 128);
                    break;
                case OctagonLibrary.Character.CharcterColor.Red:
                    pp.cut = new Vector2(256, 128);
                    break;
                case OctagonLibrary.Character.CharcterColor.Yellow:
                    pp.cut = new Vector2(192, 128);
                    break;
            }
            pp.randomrot = true;

            GameTask.Instance.Particle.Emit(ref pp);
            SoundManager.SimplePlay(OctSE.Refrect);

            // This is what ends the bomb; Update's own Destroy assignment for a held bomb repeats
            // it.
            state.State = OctagonLibrary.Character.CharacterStateType.Destroy;
        }

    
        
        /// <summary>
        /// ボムを射出する．
        /// </summary>
        public void Launch() {

            // 弾銃の方向ベクトルにパワーを適用する
            Vector3 bulletVel;
            // Forward is -Z turned by the bomb's yaw and scaled to 0.15, e.g. Angle 90 degrees
            // gives (-0.15, 0, 0).
            Vector3 v = new Vector3(0.0f, 0.0f, -1.0f);
            Matrix m = Matrix.CreateRotationY(Target.State.Angle);
            bulletVel = Vector3.Transform(v, m);
            bulletVel.Normalize();
            bulletVel *= 0.15f;

            
      
            
            // Clearing Parent is what makes Update start homing and moving the bomb; Target must
            // already hold the bomb or this throws NullReferenceException.
            Target.State.Velocity = bulletVel;
            Target.State.Parent = null;
            SoundManager.SimplePlay(OctSE.gun10);

            // ネットワークセッションオブジェクトを取得
            NetworkSession netSession = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter pw = GameTask.Instance.PacketWriter;
            // With a session, a ShotLaunch type byte and the bomb's id are appended to the shared
            // PacketWriter; nothing is sent from this method.
            if (netSession!=null) {
                //コントローラのリアクションをストック
                pw.Write((byte)GamePacketType.ShotLaunch);

                //キャラクターのID
                pw.Write(Target.State.id);
            }


            
        }
    }
}
