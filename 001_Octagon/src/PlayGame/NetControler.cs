/*
 * Per-frame character controller: it moves the state with the field's bounce routine, emits a
 * colored particle burst and sound when a Bom-type object bounces, turns the heading toward the
 * direction between the new and previous position at a capped rate, makes a parented Bom circle
 * its parent, and rebuilds the world transform from angle, scale and position.
 */
using System;

using Microsoft.Xna.Framework;
using OctagonLibrary.Character;
using OctagonLibrary.Graphics;

namespace Octagon.PlayGame
{
    public class NetControler : CharacterControler
    {
        public NetControler(CharacterManager charaManager)
            : base(charaManager)
        {
            
        }

        public override void Update(GameTime gameTime, ref CharacterState state)
        {
            CharacterInfo info = CharacterManager.InfoList[state.detailes];

            //以下誤差修正用

            Vector3 before = state.Position;

            // Revival-preset characters whose radius has reached the revival radius drop back to
            // the fragment radius.
            if ((info.Behavior != null) && (info.Behavior.Preset == CharacterAIType.Revival))
            {
                if (state.Radius >= GameMain.Instance.CollisionManager.revival.Radius)
                {
                    state.Radius = GameMain.Instance.CollisionManager.fragment.Radius;
                }
            }

            // Destroyed characters are not moved. Bounce_Move works on copies of position and
            // velocity, which are written back afterwards; a nonzero result is treated as a
            // bounce.
            if (state.State != CharacterStateType.Destroy)
            {
                Vector3 temppos = state.Position;
                Vector3 tempvec = state.Velocity;

                if (GameTask.Instance.Field.Bounce_Move(gameTime.ElapsedGameTime.Milliseconds, ref temppos, ref tempvec,
                    state.Radius) != 0)
                {
                    if (state.type == CharacterType.Bom)
                    {
                        // Burst of 128 particles at the pre-move position; cut (64, 0) is used
                        // unless the color is one of the four cases below.
                        Particle_Parameters data = new Particle_Parameters();

                        data.count = 128;
                        data.position = state.Position;
                        data.life = 5.0f;
                        data.speedmin = 0.5f;
                        data.speedmax = 1.0f;
                        data.anglemin = new Vector2(MathHelper.ToRadians(0.0f), 0.0f);
                        data.anglemax = new Vector2(MathHelper.ToRadians(90.0f), MathHelper.ToRadians(360.0f));
                        data.cut = new Vector2(64, 0);
                        data.scale = 1.5f;
                        data.cutsize = 64;

                        switch (state.color)
                        {
                            case CharcterColor.Green:
                                data.cut = new Vector2(128, 128);
                                break;
                            case CharcterColor.Yellow:
                                data.cut = new Vector2(320, 128);
                                break;
                            case CharcterColor.Red:
                                data.cut = new Vector2(256, 128);
                                break;
                            case CharcterColor.Blue:
                                data.cut = new Vector2(192, 128);
                                break;
                        }

                        data.randomrot = true;
                        GameTask.Instance.Particle.Emit(ref data);

                        SoundManager.SimplePlay(OctSE.Refrect);
                    }

                    if (state.type == CharacterType.Bom)
                    {
                        SoundManager.SimplePlay(OctSE.Refrect);
                    }
                }

                state.Position = temppos;
                state.Velocity = tempvec;
            }

            // Bom objects and Anglesync types turn toward the direction from the new position back
            // to the previous one.
            if (state.type == CharacterType.Bom || (info.Behavior != null && info.Behavior.Anglesync))
            {
                float time = gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

                Vector3 dir = before - state.Position;
                dir.Normalize();

                float targetAngle = (float)Math.Atan2(dir.X, dir.Z);
                float len = dir.Length();

                if (0 < len)
                {
                    float ROT = MathHelper.ToRadians(720.0f);

                    // The difference is wrapped into [-180°, 180°] so the turn takes the short
                    // way; target 170° and angle -170° give 340°, wrapped to -20°.
                    float t = targetAngle - state.Angle;

                    while (t < MathHelper.ToRadians(-180.0f))
                    {
                        t += MathHelper.ToRadians(360.0f);
                    }

                    while (MathHelper.ToRadians(180.0f) < t)
                    {
                        t -= MathHelper.ToRadians(360.0f);
                    }

                    // Turn rate is capped at 720° per second; at 16 ms that is about 11.5° per
                    // frame, and a smaller remaining difference snaps straight to the target.
                    float limit = ROT * time;

                    if (t < -limit)
                    {
                        state.Angle -= limit;
                    }
                    else if (limit < t)
                    {
                        state.Angle += limit;

                    }
                    else
                    {
                        state.Angle = targetAngle;
                    }
                }
            }

            if (state.type == CharacterType.Bom)
            {
                // A parented Bom circles its parent: the angle drops 0.15 radians per frame and
                // the position is set 15 units from the parent along the rotated -Z axis,
                // overriding the bounce move.
                if (state.Parent != null)
                {
                    state.Angle -= 0.15f;

                    Vector3 relative = new Vector3(0, 0, -15.0f);
                    Matrix rotation = Matrix.CreateRotationY(state.Angle);

                    state.Position = state.Parent.State.Position + Vector3.Transform(relative, rotation);
                }
            }

            // XNA multiplies row vectors, so the model is rotated first, then scaled, then moved
            // to Position.
            state.Transform = Matrix.CreateRotationY(state.Angle) * Matrix.CreateScale(state.Scale) *
                Matrix.CreateTranslation(state.Position);
        }
    }
}
