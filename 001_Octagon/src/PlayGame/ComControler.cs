/*
 * Drives computer-controlled characters each frame by picking one movement mode per Update call
 * from the character's Behavior data and the CharacterState passed by reference. The modes are
 * tried in a fixed priority: revival wait, timed wait, following an acting parent, colour-matched
 * player chasing through SerchPlayer, scripted path motion, periodic vision-cone steering toward
 * the nearest player, and finally free movement with field-object and wall bounces.
 * CheckHitFieldObject, the enemy contact loops and SerchPlayer all bend velocity through
 * GetShotVelHitEnemyParts. After moving, Update optionally turns the facing toward the motion,
 * destroys wall breakers on wall contact, repairs NaN or infinite values and rebuilds Transform.
 */
#region 共通名前空間
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using OctagonLibrary;
using OctagonLibrary.Character;
#endregion

namespace Octagon.PlayGame
{
    public class ComControler : CharacterControler
    {
        /// <summary>
        /// Number of Update calls between re-steering decisions; AICounter and SerchCounter are
        /// each reset to this value when their branch fires.
        /// </summary>
        const int AIInterval = 30;
        //AIカウンタ
        int AICounter;
        /// <summary>
        /// Counts down once per Update; SerchPlayer overwrites velocity and reacts to contacts only
        /// when it has reached zero or below.
        /// </summary>
        int SerchCounter;
        Random rand;
        /// <summary>
        /// Shared by all instances so each controller gets its own Random sequence: the first one
        /// seeds from Environment.TickCount and every later one adds 1000 to the seed.
        /// </summary>
        static int seed;
        /// <summary>
        /// Set when a Bore-preset character spots a player; while set, the thinking branch is
        /// skipped, so the character keeps its velocity until a wall hit in the free-movement
        /// branch clears it.
        /// </summary>
        bool isBore;

        /// <summary>
        /// Armed during revival wait when the behavior has a Wait entry; while it stays set, the
        /// character stands still until AITime exceeds Wait.Time.
        /// </summary>
        bool isWait;

        public ComControler(CharacterManager charaManager)
            : base(charaManager)
        {
            // The static field starts at zero, so only the first controller takes its seed from
            // the tick counter.
            if (seed == 0)
            {
                seed = Environment.TickCount;
            }
            rand = new Random(seed);
            seed += 1000;
        }

        /// <summary>
        /// Flips the active flag instead of setting it, so two Reset calls return the controller to
        /// its earlier state.
        /// </summary>
        public override void Reset()
        {
            isActive = !isActive;
        }

        //更新
        public override void Update(GameTime gameTime, ref CharacterState state)
        {

            //キャラクタ情報取得
            CharacterInfo info = CharacterManager.InfoList[state.detailes];
            
            //現在値取得
            Vector3 position = state.Position;

            // Set by any Bounce_Move call that reports a collision; read after movement to destroy
            // characters whose behavior has Wallbreak.
            bool hitWall = false;

            //PathTime加算
            state.AITime += gameTime.ElapsedGameTime.Milliseconds;

            //リプレイ中だったら、通常AI処理はスキップ
            if (state.State == CharacterStateType.RevivalWait)
            {
                if (state.State == CharacterStateType.RevivalWait)
                {
                    if (info.Behavior != null)
                    {
                        if (info.Behavior.Pathmotion != null)
                        {
                            //ロード場所だったら初期位置更新
                            Vector3 initpos = state.Position;
                            // While reviving, the character is placed at the start of its path
                            // (time zero), rotated by its Angle and scaled by PathScale.
                            Matrix path = info.Behavior.Pathmotion.GetTransform(new TimeSpan());
                            path *= Matrix.CreateRotationY(state.Angle);
                            path *= Matrix.CreateScale(state.PathScale);

                            // Transforming the origin by the path matrix yields the path's
                            // starting point in world space; the height is then restored from the
                            // current position.
                            state.Position = Vector3.Transform(Vector3.Zero, path);
                            state.Position.Y = initpos.Y;
                        }

                        if (info.Behavior.Wait != null)
                        {
                            // Arming the wait here makes the first calls after revival hold the
                            // character in place until Wait.Time has passed.
                            isWait = true;
                        }
                    }

                    // Transform is rebuilt here because the early return skips the shared matrix
                    // step at the end of Update; the counters are not decremented on these calls
                    // either.
                    state.Transform =
                        Matrix.CreateRotationY(state.Angle) *
                        Matrix.CreateScale(state.Scale) *
                        Matrix.CreateTranslation(state.Position);
                    return;
                }
            }


            // Fallback chase speed handed to SerchPlayer when the behavior has no Serch entry.
            float serchSpeed = 0.04f;
            if (info.Behavior != null)
            {
                if (info.Behavior.Serch != null)
                {
                    serchSpeed = info.Behavior.Serch.Speed;
                }
            }

            //待機状態
            if (info.Behavior != null
                && info.Behavior.Wait != null
                && isWait)
            {
                //経過時間が達していたら移動
                if (state.AITime > info.Behavior.Wait.Time)
                {
                    // Leaving wait mode lets later calls fall through to the movement branches;
                    // this call still only rebuilds the transform.
                    isWait = false;
                }

                state.Transform =
                    Matrix.CreateRotationY(state.Angle) *
                    Matrix.CreateScale(state.Scale) *
                    Matrix.CreateTranslation(state.Position);
            }
            //リンクしている
            else if (state.Parent != null
                && state.Parent.State.State == CharacterStateType.Action)
            {
                // A child of an acting parent heads straight at it with the parent's speed until
                // it is within its own Radius, then stops; e.g. parent 20 units away, radius 5,
                // parent speed 0.1 gives a velocity of length 0.1 pointing at the parent.
                CharacterObject parent = state.Parent;

                //追従
                Vector3 target = parent.State.Position - state.Position;
                if (target.Length() > state.Radius)
                {
                    //正規化
                    target.Normalize();

                    target *= parent.State.Velocity.Length();
                    //速度加算
                    state.Velocity = target;
                }
                //停止
                else
                {
                    // Multiplying by zero clears the velocity so the child settles next to the
                    // parent instead of pushing past it.
                    state.Velocity *= 0;
                }
                               
                // LinkCheck may detach the child and give it a new random heading before the
                // bounce step moves it.
                LinkCheck(ref info, ref state);
               

                // Bounce_Move takes its arguments by ref, so position and velocity pass through
                // locals and are written back afterwards; a nonzero result means a wall was
                // touched.
                Vector3 pos = state.Position;
                Vector3 vel = state.Velocity;
                //壁より反射
                if (GameTask.Instance.Field.Bounce_Move(gameTime.ElapsedGameTime.Milliseconds, ref pos, ref vel, state.Radius) != 0)
                {
                    hitWall = true;
                }
                state.Position = pos;
                state.Velocity = vel;


                

              
            }
            //プレイヤー探知
            else if (info.Behavior != null
                && info.Behavior.Preset == CharacterAIType.Enemy_Serch
                && SerchPlayer(ref state, serchSpeed))
            {

                //接敵判定で進行方向決定してるので、壁判定のみ
                CheckHitFieldObject(ref state);


                // Velocity was already chosen by SerchPlayer and bent by CheckHitFieldObject, so
                // only the wall bounce and the move itself remain.
                Vector3 pos = state.Position;
                Vector3 vel = state.Velocity;
                //壁より反射
                if (GameTask.Instance.Field.Bounce_Move(gameTime.ElapsedGameTime.Milliseconds, ref pos, ref vel, state.Radius) != 0)
                {
                    hitWall = true;
                }
                state.Position = pos;
                state.Velocity = vel;

                
            }
            //パス思考型
            else if (info.Behavior != null
                && info.Behavior.Pathmotion != null)
            {
                // Path characters sample Pathmotion at PathTime for as long as IsEnd (given
                // state.Time and the path's Loop flag) says the path has not finished; after that
                // this branch leaves the character where it is.
                if (!info.Behavior.Pathmotion.IsEnd(state.Time, info.Behavior.Path.Loop))
                {

                    Vector3 beforePos = state.Position;


                    Matrix path = info.Behavior.Pathmotion.GetTransform(state.PathTime);
                    path *= Matrix.CreateRotationY(state.Angle);
                    path *= Matrix.CreateScale(state.PathScale);

                    // Transforming the origin by the sampled, rotated and scaled path matrix
                    // yields the new world position.
                    state.Position = Vector3.Transform(Vector3.Zero, path);

                    // A jump longer than 10 units in one step is shortened to a 0.5-unit move in
                    // the same direction; e.g. a 40-unit jump becomes 0.5 units toward the new
                    // point.
                    if ((state.Position - beforePos).Length() > 10f)
                    {
                        Vector3 sa = state.Position - beforePos;
                        sa.Normalize();
                        state.Position = beforePos + sa * 0.5f;
                    }

                    // Height is kept from before the step, so the path only drives X and Z.
                    state.Position.Y = beforePos.Y;


                    // Velocity is derived as displacement per millisecond so the facing and
                    // validity checks below see the real motion; a zero elapsed time produces NaN
                    // or infinite values, which the velocity check at the end replaces.
                    state.Velocity = (state.Position - beforePos) / (float)gameTime.ElapsedGameTime.Milliseconds;

                }
            }
            //思考型
            else if (info.Behavior != null
                && AICounter <= 0
                && !isBore)
            {
                // Resets the throttle so this steering runs once per AIInterval calls; this call
                // does not move the character, and on the calls in between the final branch moves
                // it.
                AICounter = AIInterval;


                if (info.Behavior.Serch != null)
                {

                    CharacterObject player1Object = GameTask.Instance.Player1.PlayerObject;
                    CharacterObject player2Object = GameTask.Instance.Player2.PlayerObject;
                    Vector3 targetVel = Vector3.Zero;
                    Vector3 p1disVel = Vector3.Zero;
                    Vector3 p2disVel = Vector3.Zero;

                    //プレイヤーとの距離を算出
                    if (player1Object != null
                        && player1Object.IsActive)
                    {
                        //プレイヤー    
                        p1disVel = player1Object.State.Position - state.Position;

                        // Player 2 overrides player 1 when only one distance is set; when both are
                        // nonzero the shorter one wins, with ties going to player 1.
                        targetVel = p1disVel;
                    }
                    if (player2Object != null
                        && player2Object.IsActive)
                    {
                        //プレイヤー    
                        p2disVel = player2Object.State.Position - state.Position;

                        targetVel = p2disVel;
                    }
                    if (p1disVel != Vector3.Zero
                        && p2disVel != Vector3.Zero)
                    {
                        if (p1disVel.Length() > p2disVel.Length())
                        {
                            targetVel = p2disVel;
                        }
                        else
                        {
                            targetVel = p1disVel;
                        }
                    }

                    //プレイヤーが探知範囲にいるか
                    if (targetVel != Vector3.Zero && targetVel.Length() < info.Behavior.Serch.Radius)
                    {
                        //正規化
                        targetVel.Normalize();

                        //現在の速度取得
                        Vector3 currentVel = state.Velocity;
                        if (currentVel == Vector3.Zero) { currentVel.Z = -1; }           //Zが0（キャラが止まっている状態）だとおかしくなる                        
                        // Both vectors are now unit length, so their dot product is the cosine of
                        // the angle between the heading and the direction to the player.
                        currentVel.Normalize();

                        //２ベクトル間を測る
                        float dot = Vector3.Dot(targetVel, currentVel);
                        // Angle in radians, from 0 to π, compared against Serch.Angele as a
                        // half-width of the vision cone.
                        float r = (float)Math.Acos(dot);

                        //探知角度
                        float angle = info.Behavior.Serch.Angele;


                        //探知範囲内
                        if (r < angle)
                        {
                            Vector3 now = currentVel;
                            now.Normalize();

                            // SmoothStep applies the Hermite curve to its amount, so 0.8 gives an
                            // effective weight of 0.8²×(3−2×0.8) = 0.896 toward the target; after
                            // renormalising and scaling to Serch.Speed the turn is strong but not
                            // instant.
                            targetVel = Vector3.SmoothStep(now, targetVel, 0.8f);

                            targetVel.Normalize();

                            //スピード変更
                            targetVel *= info.Behavior.Serch.Speed;

                            state.Velocity = targetVel;
                        }

                        //丸い時
                        if (info.Behavior.Preset == CharacterAIType.Bore)
                        {
                            // A Bore character locks its current velocity as soon as a player is
                            // within range, whether or not it was inside the cone, and stops
                            // re-steering until a wall hit clears the lock.
                            isBore = true;
                        }
                        else
                        {
                            // Other acting, unlinked enemies that overlap this one reflect its
                            // velocity; if several overlap, each reflection is applied in list
                            // order.
                            CharacterObject enemyobj = CharacterManager.ActiveObjectTop;
                            CharacterObject nowobj = state.Object;
                            //敵一覧を更新
                            while (enemyobj != null)
                            {
                                if (enemyobj.State.type == CharacterType.Enemy
                                    && enemyobj.State.Parent == null
                                    && enemyobj.State.State == CharacterStateType.Action
                                    && enemyobj != nowobj)
                                {
                                    CharacterState checkState = enemyobj.State;

                                    //接触判定
                                    BoundingSphere bs = new BoundingSphere(state.Position, state.Radius);
                                    BoundingSphere enemyBs = new BoundingSphere(checkState.Position, checkState.Radius);
                                    if (bs.Intersects(enemyBs))
                                    {
                                        //ぶつかった相手の位置から角度を求める

                                        state.Velocity = GetShotVelHitEnemyParts(ref state, ref checkState.Position);

                                       
                                    }
                                }
                                enemyobj = enemyobj.Next;
                            }
                        }


                    }


                }
            }
            else
            {
                // Free movement: LinkCheck may re-aim a detached child, field objects push and
                // deflect it, then Bounce_Move advances it and reflects it off walls.
                LinkCheck(ref info, ref state);

                //フィールドとの判定
                CheckHitFieldObject(ref state);

                Vector3 pos = state.Position;
                Vector3 vel = state.Velocity;
                //壁より反射
                if (GameTask.Instance.Field.Bounce_Move(gameTime.ElapsedGameTime.Milliseconds, ref pos, ref vel, state.Radius) != 0)
                {
                    hitWall = true;

                    //丸い時だったら、あたったら止める
                    if (info.Behavior != null
                        && info.Behavior.Preset == CharacterAIType.Bore)
                    {
                        isBore = false;
                        // A Bore character that hits a wall unlocks and waits 60 calls before its
                        // next steering decision, keeping its bounced direction at its initial
                        // speed.
                        AICounter = 60;

                        vel.Normalize();
                        vel *= state.initspeed;
                    }
                }
                state.Position = pos;
                state.Velocity = vel;
            }



            //回転
            if (info.Behavior != null
                && info.Behavior.Anglesync)
            {
                // The turn rate is 720 degrees per second of elapsed time; e.g. 16 ms allows about
                // 11.5 degrees per call.
                float seconds = (float)gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

                // dir points from the new position back to the position at the start of this call,
                // and Atan2(X, Z) turns it into the target facing angle.
                Vector3 dir = position - state.Position;
                dir.Normalize();

                float angle = (float)Math.Atan2(dir.X, dir.Z);

                float len = dir.Length();
                // When the character did not move, normalising the zero vector gives NaN, this
                // comparison fails and the facing is left unchanged.
                if (0 < len)
                {
                    float speed = MathHelper.ToRadians(720.0f);
                    float t = angle - state.Angle;
                    // Wraps the difference into −180..180 degrees so the turn takes the short way;
                    // e.g. target 170° with current −170° gives 340°, which wraps to −20°.
                    while (t < MathHelper.ToRadians(-180.0f))
                    {
                        t += MathHelper.ToRadians(360.0f);
                    }

                    while (MathHelper.ToRadians(180.0f) < t)
                    {
                        t -= MathHelper.ToRadians(360.0f);
                    }

                    float a = speed * seconds;
                    // Steps by at most a per call and snaps to the exact angle once the remaining
                    // difference is within that step.
                    if (t < -a)
                    {
                        state.Angle -= a;
                    }
                    else if (a < t)
                    {
                        state.Angle += a;
                    }
                    else
                    {
                        state.Angle = angle;
                    }
                }
            }

            //壁破壊
            if (hitWall
                && info.Behavior != null
                && info.Behavior.Wallbreak)
            {
                state.Velocity = Vector3.Zero;

                // Wall breakers stop and switch to the Destroy state on any wall contact this
                // call.
                state.Object.ChangeState(CharacterStateType.Destroy);
            }

            // 速度が不正だったら初期化
            if (float.IsNaN(state.Velocity.X)
                || float.IsNaN(state.Velocity.Y)
                || float.IsNaN(state.Velocity.Z)
                || float.IsInfinity(state.Velocity.X)
                || float.IsInfinity(state.Velocity.Y)
                || float.IsInfinity(state.Velocity.Z)
                )
            {
                // An invalid velocity is replaced by 0.05 along +Z; the Normalize leaves the
                // already unit-length vector unchanged.
                state.Velocity.X = 0;
                state.Velocity.Y = 0;
                state.Velocity.Z = 1;
                state.Velocity.Normalize();

                state.Velocity *= 0.05f;
            }
            // ポジションが変じゃない__
            if (float.IsNaN(state.Position.X)
                || float.IsNaN(state.Position.Y)
                || float.IsNaN(state.Position.Z)
                || float.IsInfinity(state.Position.X)
                || float.IsInfinity(state.Position.Y)
                || float.IsInfinity(state.Position.Z))
            {
                // An invalid position is reset to (0, 10, 0), the same height CheckHitFieldObject
                // pins characters to after an OBB push-out.
                state.Position = new Vector3(0, 10, 0);
            }


            // マトリクス生成
            state.Transform =
                Matrix.CreateRotationY(state.Angle) *
                Matrix.CreateScale(state.Scale) *
                Matrix.CreateTranslation(state.Position);

         
            // Both counters go down on every call that reaches here, including wait, linked and
            // path calls, so they are often already at zero or below when their branch is next
            // tried.
            AICounter--;
            SerchCounter--;
        }


        /// <summary>
        /// Detaches a linked character when its parent is inactive or has broken its own link, then
        /// gives it a random heading at initspeed. When the parent is inactive, a new heading is
        /// chosen only if the velocity is zero or NaN, and Linkbreak is set only if the behavior
        /// asks for it.
        /// </summary>
        private void LinkCheck(ref CharacterInfo info, ref CharacterState state)
        {
            if (state.Parent != null)
            {
                if (!state.Parent.IsActive)
                {
                    //リンク解除
                    state.Parent = null;
                    if (info.Behavior != null
                        && info.Behavior.Linkbreak)
                    {
                        state.Linkbreak = true;
                    }

                    //速度０だったら
                    if ((state.Velocity == Vector3.Zero
                        || float.IsNaN(state.Velocity.X)
                        || float.IsNaN(state.Velocity.Z)))
                    {
                        // ZがForward
                        state.Angle = MathHelper.ToRadians(360) * (rand.Next(0x00007FFF) / (float)0x00007FFF);
                        state.Velocity = new Vector3(0.0f, 0.0f, 1.0f);
                        Matrix mat = Matrix.CreateRotationY(state.Angle);
                        // Rotating the +Z forward vector by the random angle and scaling it to
                        // initspeed gives the new velocity.
                        Vector3 vec = Vector3.Transform(state.Velocity, mat);
                        vec.Normalize();
                        vec *= state.initspeed;
                        state.Velocity = vec;
                        return;
                    }
                }
                //リンク解除要
                else if (state.Parent.State.Linkbreak)
                {
                    //リンク解除
                    state.Parent = null;
                    // Setting Linkbreak on this character lets its own children detach through
                    // this same branch, so a break spreads down a chain.
                    state.Linkbreak = true;

                    //リンク解除
                    state.Angle = MathHelper.ToRadians(360) * (rand.Next(0x00007FFF) / (float)0x00007FFF);
                    state.Velocity = new Vector3(0.0f, 0.0f, 1.0f);
                    Matrix mat = Matrix.CreateRotationY(state.Angle);
                    Vector3 vec = Vector3.Transform(state.Velocity, mat);
                    vec.Normalize();
                    vec *= state.initspeed;
                    state.Velocity = vec;
                }
            }
        }




        /// <summary>
        /// AI用のフィールド当たり判定
        /// </summary>
        /// <param name="state"></param>
        private void CheckHitFieldObject(ref CharacterState state)
        {
            // Pushes this character out of every hit shape of each Object-type character and
            // reflects its velocity off the contact point.
            CharacterObject enemyobj = CharacterManager.ActiveObjectTop;

            //敵一覧を更新
            while (enemyobj != null)
            {
                if (enemyobj.State.type == CharacterType.Object)
                {
                    CharacterState enemy = enemyobj.State;
                    CharacterInfo enemyinfo = CharacterManager.InfoList[enemy.detailes];

                    for (int i = 0; i < enemyinfo.Parts.Count; i++)
                    {
                        CharacterPartInfo enemyp = enemyinfo.Parts[i];
                        // The sphere is built once per part, from the position before this part's
                        // hit shapes push it, so OBB tests within the part use that earlier
                        // position.
                        BoundingSphere bs = new BoundingSphere(state.Position, state.Radius);
                        foreach (CharacterHItInfo hit in enemyp.HitList)
                        {
                            //敵のワールド行列
                            Matrix mat = enemyobj.BoneTransforms[i][hit.BoneIndex] * enemyp.Offset * enemy.Transform;

                            //球
                            if (hit.HitType == HitType.Sphere)
                            {
                                //キャラパーツの位置
                                Vector3 partsPos = Vector3.Transform(Vector3.Zero, mat);

                                Vector3 dir = state.Position - partsPos;
                                float dis = hit.Radius + state.Radius;
                                if (dir.Length() < dis)
                                {
                                    //正規化
                                    dir.Normalize();

                                    // Places the character exactly touching the part; e.g. hit
                                    // radius 3, own radius 2, centres 4 apart: moved to 5 units
                                    // from the part centre along the same line.
                                    state.Position = partsPos + (dir * dis);

                                    state.Velocity = GetShotVelHitEnemyParts(ref state, ref partsPos);
                                }
                            }
                            //OBB
                            else
                            {
                                //キャラパーツの位置
                                OBB partsOBB = new OBB();
                                OBB localOBB = hit.BoundingBox;
                                // The local box is carried into world space with the same matrix
                                // used for sphere hits.
                                OBB.Transform(ref localOBB, out partsOBB, ref mat);


                                Vector3 hitpoint;
                                if (partsOBB.Intersects(ref bs, out hitpoint))
                                {
                                    Vector3 offset = state.Position - hitpoint;


                                    // Only when the contact point lies inside the radius is the
                                    // character moved out to Radius + 1 from it, with its height
                                    // pinned to 10.
                                    if (offset.Length() < state.Radius)
                                    {
                                        Vector3 dir = state.Position - hitpoint;
                                        if (dir != Vector3.Zero)
                                        {
                                            //正規化
                                            dir.Normalize();
                                        }
                                        else
                                        {
                                            // With the centre exactly on the contact point there
                                            // is no push direction, so dir stays zero and the
                                            // character is placed 10 units off on X and Z at
                                            // height 10.
                                            hitpoint.X = hitpoint.X + 10;
                                            hitpoint.Y = 10;
                                            hitpoint.Z = hitpoint.Z + 10;
                                        }

                                        state.Position = hitpoint + (dir * (state.Radius + 1));
                                        state.Position.Y = 10;
                                    }

                                    // Velocity reflects off the contact point on every
                                    // intersection, even when no push was needed.
                                    state.Velocity = GetShotVelHitEnemyParts(ref state, ref hitpoint);
                                }
                            }

                        }
                    }
                }
                enemyobj = enemyobj.Next;
            }
        }


        /// <summary>
        /// 敵のパーツをヒットした時に撃った時の角度
        /// </summary>
        /// <param name="state"></param>
        /// <param name="partsPos"></param>
        /// <returns></returns>
        private Vector3 GetShotVelHitEnemyParts(ref CharacterState state, ref Vector3 partsPos)
        {
            // Mirrors the velocity in the vertical plane through the origin whose normal points
            // horizontally toward the contact, so only the component toward the contact flips and
            // the length is kept; e.g. velocity (1,0,0) with the contact on +X gives (−1,0,0),
            // while a contact on +Z leaves it unchanged.
            Vector3 target = partsPos - state.Position;
            Vector3 currentVel = state.Velocity;

            // With no direction to reflect from, or no motion to reflect, the velocity is returned
            // as it is.
            if (target == Vector3.Zero || currentVel == Vector3.Zero)
            {
                return state.Velocity;
            }

            //正規化
            target.Y = 0;
            target.Normalize();


            Plane plane = new Plane(target.X, 0, target.Z, 0);
            Matrix LinkReflectionMatrix = Matrix.CreateReflection(plane);
            // TransformNormal ignores translation, so only the reflection applies to the
            // direction.
            Vector3 newVel = Vector3.TransformNormal(currentVel, LinkReflectionMatrix);

            return newVel;
        }



        /// <summary>
        /// AI専用のプレイヤー探知
        /// </summary>
        /// <param name="state"></param>
        /// <param name="speed"></param>
        /// <returns>探知できたか</returns>
        private bool SerchPlayer(ref CharacterState state, float speed)
        {
            // Chases the nearest active player whose colour matches this character's, excluding
            // Default, aiming for a point behind the player along its facing. It returns true
            // whenever such a player is within 150 units, which makes Update skip its
            // lower-priority branches even on calls where the velocity is not updated here.
            CharacterObject player1Object = GameTask.Instance.Player1.PlayerObject;
            CharacterObject player2Object = GameTask.Instance.Player2.PlayerObject;

            Vector3 playerpos = Vector3.Zero;
            float playerangle = 0;
            float disLength = 0;

            Vector3 targetVel = Vector3.Zero;
            Vector3 p1disVel = Vector3.Zero;
            Vector3 p2disVel = Vector3.Zero;


            //プレイヤーがいる、同じ色の場合、プレイヤーとの距離を算出
            if (player1Object != null
                && player1Object.IsActive
                && player1Object.State.color == state.color
                && player1Object.State.color != CharcterColor.Default
                )
            {
                //プレイヤー    
                p1disVel = player1Object.State.Position - state.Position;

                playerpos = player1Object.State.Position;
                playerangle = player1Object.State.Angle;

                targetVel = p1disVel;
            }
            if (player2Object != null
                && player2Object.IsActive
                && player2Object.State.color == state.color
                && player2Object.State.color != CharcterColor.Default)
            {
                //プレイヤー    
                p2disVel = player2Object.State.Position - state.Position;

                playerpos = player2Object.State.Position;
                playerangle = player2Object.State.Angle;

                targetVel = p2disVel;
            }
            if (p1disVel != Vector3.Zero
                && p2disVel != Vector3.Zero)
            {
                if (p1disVel.Length() > p2disVel.Length())
                {
                    targetVel = p2disVel;

                    // Both distances are nonzero here, so both player objects were found active
                    // above.
                    playerpos = player2Object.State.Position;
                    playerangle = player2Object.State.Angle;
                }
                else
                {
                    targetVel = p1disVel;


                    playerpos = player1Object.State.Position;
                    playerangle = player1Object.State.Angle;
                }
            }

            //ターゲットがいる時
            if (targetVel != Vector3.Zero
                //プレイヤーから一定距離離れた
                && targetVel.Length() < 150)
            {
                float length = targetVel.Length();
                //正規化
                Vector3 dir = Vector3.Transform(new Vector3(.0f, 0.0f, -1.0f), Matrix.CreateRotationY(playerangle));
                dir.Normalize();

                // dir is the player's facing rotated from −Z, so the aim point is behind the
                // player at 80 percent of the current distance; e.g. 100 units away gives a point
                // 80 units behind the player.
                Vector3 targetpos = playerpos - dir * length * 0.8f;
                targetVel = targetpos - state.Position;

                // Distance to the aim point, used below to allow object avoidance only while the
                // character is more than 10 units from it.
                float targetLength = targetVel.Length();
                //正規化
                targetVel.Normalize();

                //現在の速度取得
                Vector3 currentVel = state.Velocity;
                if (currentVel == Vector3.Zero) { currentVel.Z = -1; }           //Zが0（キャラが止まっている状態）だとおかしくなる
                currentVel.Normalize();


                //２ベクトル間を測る
                Vector3 now = currentVel;
                now.Normalize();
                // The same SmoothStep blend as the vision-cone steering: an effective weight of
                // 0.896 toward the aim direction.
                targetVel = Vector3.SmoothStep(now, targetVel, 0.8f);

                targetVel.Normalize();


                //スピード変更
                targetVel *= speed;


                // Velocity and contact reactions are applied only once per AIInterval calls; in
                // between, the character keeps its last velocity.
                if (SerchCounter <= 0)
                {
                    SerchCounter = AIInterval;
                    state.Velocity = targetVel;

                    CharacterObject enemyobj = CharacterManager.ActiveObjectTop;
                    CharacterObject nowobj = state.Object;
                    //敵一覧を更新
                    while (enemyobj != null)
                    {
                        if (enemyobj.State.type == CharacterType.Enemy
                            && enemyobj.State.Parent == null
                            && enemyobj.State.State == CharacterStateType.Action
                            && enemyobj != nowobj
                            && enemyobj.State.color == state.color)
                        {
                            CharacterState checkState = enemyobj.State;

                            //接触判定
                            BoundingSphere bs = new BoundingSphere(state.Position, state.Radius);
                            BoundingSphere enemyBs = new BoundingSphere(checkState.Position, checkState.Radius);
                            if (bs.Intersects(enemyBs))
                            {
                                //ぶつかった相手の位置から角度を求める
                                Vector3 reflectVel = GetShotVelHitEnemyParts(ref state, ref checkState.Position);

                                // SmoothStep at 0.5 is an exact midpoint, so the new heading lies
                                // halfway between the current one and the reflection off the
                                // same-coloured enemy, then returns to the chase speed.
                                state.Velocity = Vector3.SmoothStep(state.Velocity, reflectVel, 0.5f);
                                state.Velocity.Normalize();

                                state.Velocity *= speed;
                            }
                        }
                       

                        //待機物にあたる、敵に近づきすぎたらぶつかる
                        if (targetLength > 10 && enemyobj.State.type == CharacterType.Object)
                        {
                            CharacterState checkState = enemyobj.State;

                            //接触判定
                            BoundingSphere bs = new BoundingSphere(state.Position, state.Radius);
                            BoundingSphere enemyBs = new BoundingSphere(checkState.Position, checkState.Radius * 4);
                            if (bs.Intersects(enemyBs))
                            {
                                //ぶつかった相手の位置から角度を求める
                                Vector3 reflectVel = GetShotVelHitEnemyParts(ref state, ref checkState.Position);

                                state.Velocity = Vector3.SmoothStep(state.Velocity, reflectVel, 0.5f);
                                state.Velocity.Normalize();
                                // After deflecting off an object the speed drops to a fixed 0.07
                                // rather than the chase speed.
                                state.Velocity *= 0.07f;
                            }
                        }

                        enemyobj = enemyobj.Next;
                    }
                }

                // A target in range counts as detected even if the counter blocked the velocity
                // update on this call.
                return true;
            }
            return false;
        }

      
    }


}
