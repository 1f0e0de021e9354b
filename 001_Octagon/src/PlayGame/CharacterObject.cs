/*
 * Holds one character's state, its bone matrix buffers and its sprite effects, and steps and draws
 * it each frame. Reset fills the state from a template and looks up the character's info by its
 * detail type; Update then moves it, emits wave, shot or move effects, hands movement to an
 * attached controller when there is one, and finally runs the info's own update and advances the
 * timers. ChangeState records a new state and, during a network session, writes that change into
 * the shared packet writer. The shot and move sequences are a static table filled by the first
 * constructor, so the effect renderer's animations must already be loaded by then.
 */
namespace Octagon.PlayGame
{
    using System;
    using Xna = Microsoft.Xna.Framework;
    using OctagonLibrary.Character;
    using OctagonLibrary.SpriteAnimation;

    public class CharacterObject
    {
        // 欠損部分、軸、最大 20
        const int partmax = 20;
        // ボーントランスフォーム数 100
        const int bonemax = 100;

        /// <summary>
        /// Looked up again from manager.InfoList by state.detailes in Reset, Update and Draw, so a
        /// changed detail type takes effect on the next call.
        /// </summary>
        private CharacterInfo info = null;

        private CharacterManager manager = null;

        private CharacterState state = new CharacterState();

        /// <summary>
        /// Links to neighbouring objects in a chain; this class only declares them and never reads
        /// or sets them.
        /// </summary>
        protected internal CharacterObject Prev = null;

        protected internal CharacterObject Next = null;

        /// <summary>
        /// The state seen at the end of the last Update. It starts at Entrance, the state Reset
        /// always sets, so a fresh object does not register a state change on its first frame.
        /// </summary>
        private CharacterStateType oldstate = CharacterStateType.Entrance;

        /// <summary>
        /// Chooses which packet type ChangeState writes.
        /// </summary>
        private bool isremoto = false;

        private CharacterControler controler = null;

        /// <summary>
        /// Allocated once in the constructor as partmax by bonemax matrices; the property exposes
        /// it for other code to fill.
        /// </summary>
        private Xna.Matrix[][] boneTransforms = null;

        /// <summary>
        /// Set true by Reset and false by Destroy.
        /// </summary>
        protected bool isActive = false;

        public CharacterState State
        {
            get { return this.state; }
        }
        // OnlineかどうかのBOOL値 取得設定
        public bool IsRemoto
        {
            get { return this.isremoto; }
            set { this.isremoto = value; }
        }

        public CharacterControler Controler
        {
            get { return this.controler; }
            // Assigning a controller also points the controller's Target back at this object.
            // Assigning null leaves the previous controller's Target unchanged.
            set 
            {
                this.controler = value;
                if (this.controler != null)
                {
                    this.controler.Target = this;
                }
            }
        }

        public Xna.Matrix[][] BoneTransforms
        {
            get { return this.boneTransforms; }
        }

        public bool IsActive
        {
            get { return this.isActive; }
            set { this.isActive = value; }
        }

        private SpriteEffect[] effects =
 null;

        private SpriteEffect shoteffect = null;

        /// <summary>
        /// Shared by every instance and indexed by CharacterEffect values.
        /// </summary>
        private static Sequence[] seqshot = null;

        /// <summary>
        /// One instance is reused, reset and added to the renderer again on each frame that needs
        /// it.
        /// </summary>
        private SpriteEffect waveeffect = null;

        private Sequence seqwave = null;

        public SpriteEffect[] SpriteEffects
        {
            get { return this.effects; }
        }

        public SpriteEffect ShotEffect
        {
            get { return this.shoteffect; }
        }

        public static Sequence[] SeqShots
        {
            get { return seqshot; }
        }

        public SpriteEffect WaveEffect
        {
            get { return this.waveeffect; }
        }

        public Sequence SeqWave
        {
            get { return this.seqwave; }
        }
            // 生成
        public CharacterObject(CharacterManager manager)
        {
            // The constructor reads sequences by name from GameTask.Instance.EffectRender, so it
            // must not run before that renderer and its animation exist.
            this.manager = manager;
            this.boneTransforms 
                = new Xna.Matrix[partmax][];
            for (int i = 0; i < this.boneTransforms.Length; i++)
            {
                this.boneTransforms[i] = new Xna.Matrix[bonemax];
            }
            this.effects = new SpriteEffect[partmax];
            for (int i = 0; i < this.effects.Length; i++)
            {
                this.effects[i] = new SpriteEffect();
            }
            this.shoteffect = new SpriteEffect();
            // Only the first constructed object fills the shared table; later objects reuse it.
            if (CharacterObject.seqshot == null)
            {
                CharacterObject.seqshot = new Sequence[(int)CharacterEffect.Effect_MAX];
                CharacterObject.seqshot[(int)CharacterEffect.Red] = GameTask.Instance.EffectRender.Animation.Sequence["Shot_R"];
                CharacterObject.seqshot[(int)CharacterEffect.Green] = GameTask.Instance.EffectRender.Animation.Sequence["Shot_G"];
                CharacterObject.seqshot[(int)CharacterEffect.Blue] = GameTask.Instance.EffectRender.Animation.Sequence["Shot_B"];
                CharacterObject.seqshot[(int)CharacterEffect.Yellow] = GameTask.Instance.EffectRender.Animation.Sequence["Shot_Y"];
                CharacterObject.seqshot[(int)CharacterEffect.Move] = GameTask.Instance.EffectRender.Animation.Sequence["PlayerMove"];
                             
                CharacterObject.seqshot[(int)CharacterEffect.Move_R] = GameTask.Instance.EffectRender.Animation.Sequence["Move_R"];
                CharacterObject.seqshot[(int)CharacterEffect.Move_G] = GameTask.Instance.EffectRender.Animation.Sequence["Move_G"];
                CharacterObject.seqshot[(int)CharacterEffect.Move_B] = GameTask.Instance.EffectRender.Animation.Sequence["Move_B"];
                CharacterObject.seqshot[(int)CharacterEffect.Move_Y] = GameTask.Instance.EffectRender.Animation.Sequence["Move_Y"];
            }
            this.waveeffect = new SpriteEffect();
            
            // Unlike the shot table, the wave sequence is looked up again for each instance.
            this.seqwave = GameTask.Instance.EffectRender.Animation.Sequence["fieldwave"];

            this.state.Position = Xna.Vector3.Zero;
            this.state.Scale = 1.0f;
            this.state.Angle = 0.0f;
            // Gives the state a reference back to its owning object.
            this.state.Object = this;
        }

        // delete処理
        public void Destroy()
        {
            // The controller is reset before it is detached. Then the manager is asked to remove
            // this object, and the object is marked inactive.
            if (this.controler != null)
            {
                this.controler.Reset();
            }
            this.controler = null;

            this.manager.Delete(this);
            this.isActive = false;
        }

        // リセット
        public virtual void Reset(ref CharacterState initstate)
        {
            // state
            this.state.type = initstate.type;
            // Reset copies the template field by field. State is forced to Entrance whatever the
            // template holds, and the invincibility and AI counters start at zero.
            this.state.detailes = initstate.detailes;
            this.state.Parent = initstate.Parent;
            this.state.Position = initstate.Position;
            this.state.InitPosition = initstate.InitPosition;
            this.state.Scale = initstate.Scale;
            this.state.Velocity = initstate.Velocity;
            this.state.color = initstate.color;

            this.state.Angle = initstate.Angle;
            this.state.InitAngle = initstate.InitAngle;

            this.state.State = CharacterStateType.Entrance;
            this.state.Time = initstate.Time;
            this.state.PathScale = initstate.PathScale;
            this.state.Power = initstate.Power;
            this.state.RevivalTime = initstate.RevivalTime;

            this.state.IsCore = initstate.IsCore;
            this.state.IsFrame = initstate.IsFrame;
            this.state.InvincibleCount = 0;

            // initspeed
            this.state.initspeed = initstate.initspeed;
            this.state.AITime = 0;

            // state.detailes must be a valid key into InfoList, because Radius comes straight from
            // the info's collision radius and overrides any template value.
            this.info = this.manager.InfoList[this.state.detailes];

            this.state.Radius = this.info.CollisionRadius;
            this.state.PathTime = TimeSpan.Zero;
            this.state.Linkbreak = false;

            // Hue is a fraction of the colour wheel: Red 0, Yellow 1/6 (60°), Green 1/3 (120°),
            // Blue 2/3 (240°). Any other colour stays at 0.
            this.state.hsv = 0.0f;
            switch (this.state.color)
            {
            case CharcterColor.Green:
                this.state.hsv = 1.0f / 3.0f;
                break;
            case CharcterColor.Red:
                this.state.hsv = 0.0f;
                break;
            case CharcterColor.Blue:
                this.state.hsv = 2.0f / 3.0f;
                break;
            case CharcterColor.Yellow:
                this.state.hsv = 1.0f / 6.0f;
                break;
            }

            this.isActive = true;

            // Only enemies play the spawn sound.
            if (this.state.type == CharacterType.Enemy)
            {
                SoundManager.SimplePlay(OctSE.Generate);
            }
        }

        public void ChangeState(CharacterStateType type)
        {
            // The local state changes even without a session. With a session, three values are
            // written in order: a packet type byte, the state id and the new state as a byte. This
            // method only writes them and does not send anything.
            this.state.State = type;
            Xna.Net.NetworkSession session =
                GameMain.Instance.NetworkManager.NetworkSession;
            Xna.Net.PacketWriter writer =
                GameTask.Instance.PacketWriter;
            if (session != null)
            {
                if (this.isremoto)
                {
                    writer.Write((byte)GamePacketType.UpdateRemoto);
                }
                else
                {
                    writer.Write((byte)GamePacketType.UpdateState);
                }
                writer.Write(this.State.id);
                writer.Write((byte)type);
            }
            
        }

        public void ChangeSpeed(float speed)
        {
            // Keeps the direction and sets the length to speed. For example, (3,0,4) at speed 2
            // becomes (1.2,0,1.6). A zero velocity is skipped because it has no direction to
            // normalize.
            if (this.state.Velocity != Xna.Vector3.Zero)
            {
                this.state.Velocity.Normalize();
                this.state.Velocity *= speed;
            }
        }

        public virtual void Update(Xna.GameTime gameTime)
        {
            this.info =
                this.manager.InfoList[this.state.detailes];

            // Each frame runs in this order: state-specific motion, invincibility countdown,
            // controller or fallback transform, change detection, hue, effects, then the info
            // update and timers.
            switch (this.state.State)
            {
            case CharacterStateType.Action:

                // Characters other than Object types glide toward height 10 at 2 units per frame
                // and are clamped so they never overshoot. For example, Y 5 goes to 7, then 9,
                // then 11, which is clamped to 10.
                if (this.state.type != CharacterType.Object)
                {
                    if (this.state.Position.Y < 10.0f)
                    {
                        this.state.Position.Y += 2.0f;
                        if (this.state.Position.Y > 10.0f)
                        {
                            this.state.Position.Y = 10.0f;
                        }
                    }
                    else if (this.state.Position.Y > 10.0f)
                    {
                        this.state.Position.Y -= 2.0f;
                        if (this.state.Position.Y < 10.0f)
                        {
                            this.state.Position.Y = 10.0f;
                        }
                    }

                    // While a character with collision radius over 30 is between heights -95 and
                    // 0, a wave effect is emitted every frame at its position.
                    if (this.state.Position.Y > -95.0f && this.state.Position.Y < 0.0f
                        && this.info.CollisionRadius > 30.0f)
                    {
                        this.waveeffect.Reset();
                        if (this.state.detailes == CharacterDetailesType.EnemyCore7)
                        {
                            // EnemyCore7 places the wave at state.effectPos instead of its own
                            // position.
                            this.waveeffect.Position = this.state.effectPos;
                        }
                        else
                        {
                            this.waveeffect.Position = this.state.Position;
                        }
                        // TimeSpan.Milliseconds is only the millisecond part of the total time,
                        // from 0 to 999.
                        this.waveeffect.Timer = gameTime.TotalGameTime.Milliseconds;
                        this.waveeffect.Sequence = this.seqwave;
                        GameTask.Instance.EffectRender.Add(this.waveeffect);
                    }
                    this.waveeffect.Update(gameTime);
                }
                break;
                
            case CharacterStateType.Leave:
                // A leaving character sinks 2 units per frame, with no lower limit here.
                this.state.Position.Y -= 2.0f;
                break;
                
            case CharacterStateType.Entrance:
                break;

            case CharacterStateType.Destroy:
                break;
            }

            if (this.state.InvincibleCount > 0)
            {
                // The countdown also drives the blinking in Draw.
                this.state.InvincibleCount--;
            }

            // An attached controller takes over movement and the transform. Without one, Object
            // types orbit the field by rotating InitPosition and adding the field angle to
            // InitAngle, and the transform is built from the state. In XNA's row-vector order that
            // means rotate, then scale, then translate.
            if (this.controler != null)
            {
                this.controler.Update(gameTime, ref this.state);
            }
            else
            {
                if (this.state.type == CharacterType.Object)
                {
                    this.state.Position 
                        = Xna.Vector3.Transform(this.state.InitPosition,
                        Xna.Matrix.CreateRotationY(GameTask.Instance.Field.Angle));
                    this.state.Angle = this.state.InitAngle
                        + GameTask.Instance.Field.Angle;
                }
                
                this.state.Transform
                    = Xna.Matrix.CreateRotationY(this.state.Angle)
                    * Xna.Matrix.CreateScale(this.state.Scale)
                    * Xna.Matrix.CreateTranslation(this.state.Position);
            }

            // This check runs after the controller, so a state change made by the controller or by
            // ChangeState is caught in the same frame. It restarts EffectTime and clears
            // invincibility.
            if (this.oldstate != this.state.State)
            {
                this.state.EffectTime = TimeSpan.Zero;
                this.oldstate = this.state.State;

                this.state.InvincibleCount = 0;

                if (this.state.State == CharacterStateType.Destroy)
                {
                    // 500 frames of invincibility make a destroyed character blink in Draw.
                    this.state.InvincibleCount = 500;
                }

                if (this.state.State == CharacterStateType.Destroy
                    && this.state.type == CharacterType.Enemy)
                {
                    SoundManager.SimplePlay(OctSE.crash_01);
                }
            }
                        
            if (this.state.type == CharacterType.Player)
            {
                // A player's colour can change while it plays, so its hue is recomputed every
                // frame rather than only in Reset.
                this.state.hsv = 0.0f;
                switch (this.state.color)
                {
                case CharcterColor.Green:
                    this.state.hsv = 1.0f / 3.0f;
                    break;
                case CharcterColor.Red:
                    this.state.hsv = 0.0f;
                    break;
                case CharcterColor.Blue:
                    this.state.hsv = 2.0f / 3.0f;
                    break;
                case CharcterColor.Yellow:
                    this.state.hsv = 1.0f / 6.0f;
                    break;
                }
            }
            if (this.state.type == CharacterType.Shot)
            {
                this.shoteffect.Reset();
                this.shoteffect.Position = this.state.Position;
                // The effect's timer follows the character's own age in whole milliseconds.
                this.shoteffect.Timer = (int)this.state.Time.TotalMilliseconds;
                // Red is the default, and the switch replaces it for known colours.
                this.shoteffect.Sequence = seqshot[(int)CharacterEffect.Red];
                switch (this.state.color)
                {
                case CharcterColor.Red:
                    this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Red];
                    break;
                case CharcterColor.Blue:
                    this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Blue];
                    break;
                case CharcterColor.Green:
                    this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Green];
                    break;
                case CharcterColor.Yellow:
                    this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Yellow];
                    break;
                }
                this.shoteffect.Scale = this.state.Radius;
                // The scale set just above is replaced here. A radius under 4 gives 1.5; otherwise
                // the scale is 0.8 times the radius, so radius 10 gives 8.
                if (this.state.Radius < 4)
                {
                    this.shoteffect.Scale = 1.5f;
                }
                else
                {
                    this.shoteffect.Scale = this.state.Radius * 0.8f;
                }
                
                GameTask.Instance.EffectRender.Add(this.shoteffect);
            }
            else if (this.state.type == CharacterType.Player
                        && this.state.Velocity.Length() > 0.03f)
            {
                this.shoteffect.Reset();
                this.shoteffect.Position = this.state.Position;
                this.shoteffect.Timer = (int)this.state.Time.TotalMilliseconds;
                this.shoteffect.Sequence = seqshot[(int)CharacterEffect.Move];
                switch (this.state.color)
                {
                    case CharcterColor.Red:
                        this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Move_R];
                        break;
                    case CharcterColor.Blue:
                        this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Move_B];
                        break;
                    case CharcterColor.Green:
                        this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Move_G];
                        break;
                    case CharcterColor.Yellow:
                        this.shoteffect.Sequence = CharacterObject.seqshot[(int)CharacterEffect.Move_Y];
                        break;
                }

                GameTask.Instance.EffectRender.Add(this.shoteffect);
            }

            // A non-Object character in Action that is still below height 9 skips the info update,
            // and its timers stay frozen. For example, one rising from Y 5 waits until it reaches
            // at least 9, so its path timing begins near its working height.
            if (this.state.type == CharacterType.Object
                || this.state.State != CharacterStateType.Action
                || this.state.Position.Y >= 9.0f)
            {
                this.info.Update(gameTime, this, ref this.state);

                this.state.Time += gameTime.ElapsedGameTime;
                this.state.EffectTime += gameTime.ElapsedGameTime;
                this.state.PathTime += gameTime.ElapsedGameTime;
            }
        }

        public virtual void Draw(Xna.GameTime gameTime, EffectBase effect, bool cutunder)
        {
            // Shots are never drawn as models; they appear only through their sprite effect.
            if (this.state.type == CharacterType.Shot)
            {
                return;
            }
            // A count divisible by 4 is drawn, so invincible characters show one frame in four,
            // and a zero count is always drawn.
            if ((this.state.InvincibleCount % 4) == 0)
            {
                this.info =
                    this.manager.InfoList[this.state.detailes];

                // When cutunder is set, characters at or below height 0 are hidden.
                if ((!cutunder || this.state.Position.Y > 0.0f))
                {
                    this.info.Draw(gameTime, effect, this, ref this.state);
                }
            }

        }


    }
}
