/*
 * Runs a script-driven scene over the playfield. Initialize builds its own ContentManager, field,
 * camera, particles, sprite effects and UI scenes, and loads a command list. Each Update moves the
 * camera, field, particles and UI, then either counts down a wait or runs exactly one script
 * command through ProcessCommand. When the list runs out, it picks the next scene and sets
 * isExiting. Text lines are staged in NextTextList and become ActiveTextList only when a field
 * break's camera descent finishes, so the two buffers and Lookat.Y together drive what DrawText
 * shows. Draw renders the 3D scene, then text, UI and finally a full-screen black fade.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using OctagonLibrary;
using OctagonLibrary.Graphics;
using OctagonLibrary.SpriteAnimation;
using OctagonLibrary.Stage;
using OctagonLibrary.UI;
#endregion

namespace Octagon.Cledit
{
    public class CleditScene : Scene
    {
        /// <summary>
        /// Resting height of the camera look-at point. DrawText also subtracts it from alpha on
        /// each draw during a break, so outgoing lines go from 255 to 0 in six draws.
        /// </summary>
        private const int lookatheight = 50;
        /// <summary>
        /// Height the look-at point jumps to when a field break starts. At 23 units per update, the
        /// descent to lookatheight takes 44 updates (1000 / 23, rounded up).
        /// </summary>
        private const int FieldBreakHeight = 1050;
        /// <summary>
        /// Only element 0 is advanced, in seconds; the whole array is passed to the shader's Time
        /// parameter.
        /// </summary>
        float[] effectTimer = new float[3];
        /// <summary>
        /// Alpha of the black overlay drawn by DrawFade. 255 is fully black, so the scene starts
        /// hidden until a Fade command lowers it.
        /// </summary>
        int fadelevel = 255;
        public ContentManager ContentManager { get; private set; }
        public SceneID NextScene { get; private set; }

        PlayGame.MainEffect mainEffect;
        PlayGame.WaveEffect waveEffect;
        MGF mgf;
        SpriteFont font;

        public PlayGame.Field Field { get; private set; }
        public PlayGame.GameCamera Camera { get; private set; }
        public GpuParticle Particle { get; private set; }
        public SpriteEffectRender EffectRender { get; private set; }
        /// <summary>
        /// Looked up once from the animation data and reused for every break.
        /// </summary>
        Sequence seqFieldBreak;
        SpriteEffect FieldBreakEffect;
        /// <summary>
        /// Set by the FieldBreak command and cleared again by the next UpdateFieldBreak once the
        /// break has been started.
        /// </summary>
        bool IsFieldBreak;
        /// <summary>
        /// isfade and fadecount are set by SetFade and advanced once per Draw in DrawFade.
        /// </summary>
        bool isfade;
        int fadecount;

        /// <summary>
        /// Camera target; only Y changes. It is lookatheight at rest, FieldBreakHeight when a break
        /// starts, and descends in between.
        /// </summary>
        Vector3 Lookat = new Vector3();
        /// <summary>
        /// Alpha of the outgoing ActiveTextList lines during a break. CheckText resets it to 255
        /// when a break starts.
        /// </summary>
        int alpha = 255;

        float fadetime;
        float fadeendtime;
        int fadeend;
        SpriteBatch sprite;
        Texture2D blackMatImage;

        StageCommand[] ScriptCommandList;
        /// <summary>
        /// CommandCursor only moves forward, by one command per Update that is not waiting.
        /// </summary>
        int CommandCursor;
        /// <summary>
        /// WaitTimer is in milliseconds; while IsWait is true no commands run.
        /// </summary>
        int WaitTimer;
        /// <summary>
        /// Rotations still to start. A RotField command sets it, and Update starts one each time
        /// the field is idle.
        /// </summary>
        int fieldrotcount;
        bool IsWait;
        UIData uidata;
        UIManager uimanager;
        UISceneAdapter ClediteffectScene;
        UISceneAdapter GameOverScene;
        /// <summary>
        /// One centred text line; Scale multiplies the layout scale that DrawText computes.
        /// </summary>
        private struct PutText
        {
            public string Text;
            public float Scale;
        }

        /// <summary>
        /// Nine lines each, index 0 at the top to 8 at the bottom, with 4 at the centre.
        /// NextTextList collects SetText output for the coming break; ActiveTextList holds what is
        /// shown while the camera rests.
        /// </summary>
        PutText[] NextTextList = new PutText[9];
        PutText[] ActiveTextList = new PutText[9];

        public CleditScene()
        {
            sceneID = (int)Octagon.SceneID.Cledit;
        }

        public override void Initialize()
        {
            // A separate ContentManager sharing the game's root directory lets Destroy unload
            // everything this scene loaded with one Unload call.
            ContentManager = new ContentManager(GameMain.Instance.Services);
            ContentManager.RootDirectory = GameMain.Instance.Content.RootDirectory;

            mainEffect = new PlayGame.MainEffect(ContentManager);
            waveEffect = new PlayGame.WaveEffect(ContentManager);
            mgf = new MGF(GameMain.Instance);
            font = ContentManager.Load<SpriteFont>("Octagonfont");

            //フィールドモデル
            Field = new PlayGame.Field("model/fields01","model/fields02", "model/surface1");
            Camera = new PlayGame.GameCamera();

            // Both effects draw from the same camera and field, so the camera set up in Update
            // governs every pass.
            mainEffect.Camera = Camera;
            mainEffect.Field = Field;
            waveEffect.Camera = Camera;
            waveEffect.Field = Field;

            Particle = new GpuParticle(GameMain.Instance, 2048);

            SpriteAnimationData effectdata = ContentManager.Load<SpriteAnimationData>("effect/Animation");
            EffectRender = new SpriteEffectRender(effectdata, Particle, 128);
            seqFieldBreak = EffectRender.Animation.Sequence["fieldBreak"];
            FieldBreakEffect = new SpriteEffect();
            sprite = new SpriteBatch(GameMain.Instance.GraphicsDevice);
            blackMatImage = ContentManager.Load<Texture2D>("image/black01");

            // Start at rest height so no descent runs until a break raises it.
            Lookat.Y = lookatheight;

            // The commands run later, one per Update, through ProcessCommand.
            StageScriptData script = ContentManager.Load<StageScriptData>("Cledit/Cledit");
            ScriptCommandList = script.Commands;

            //UIシステム初期化
            uidata = ContentManager.Load<UIData>("UI/Cledit");
            uidata.Font = font;

            uidata.TextList = GameMain.Instance.LocalizedText;

            uimanager = new UIManager(GameMain.Instance.GraphicsDevice);
            // The "Credit" and "GameOver" scenes are the targets of UI effect ids 0 and 1 in
            // SetUIEffect.
            ClediteffectScene = new UISceneAdapter(uidata.Scenes["Credit"]);
            GameOverScene = new UISceneAdapter(uidata.Scenes["GameOver"]);
        }

        /// <summary>
        /// Assumes Initialize ran: blackMatImage, sprite and Field are disposed without null
        /// checks. The content manager is unloaded last, after the objects built from its assets.
        /// </summary>
        public override void Destroy()
        {
            blackMatImage.Dispose();

            sprite.Dispose();
            if (ClediteffectScene != null)
            {
                ClediteffectScene.Dispose();
            }
            if (GameOverScene != null)
            {
                GameOverScene.Dispose();
            }
            if (mainEffect != null)
            {
                mainEffect.Dispose();
                mainEffect = null;
            }
            if (waveEffect != null)
            {
                waveEffect.Dispose();
                waveEffect = null;
            }
            Field.Dispose();
            ContentManager.Unload();
            ContentManager.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            // Seconds accumulator for the shader time, built from the millisecond component of the
            // frame's elapsed time.
            effectTimer[0] += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            // UpdateFieldBreak runs after the camera update, so the camera sees the look-at height
            // from the previous update.
            Camera.LookAt = Lookat;
            Camera.Update(gameTime);

            Particle.Update(gameTime);
            Field.Update(gameTime);
            UpdateFieldBreak(gameTime);

            //UI用ゲームパッド情報を更新
            if (GameMain.Instance.GameOption.Player[0] != null)
            {
                uimanager.GamePad1.Index = GameMain.Instance.GameOption.Player[0].Index;
            }
            if (GameMain.Instance.GameOption.Player[1] != null)
            {
                uimanager.GamePad2.Index = GameMain.Instance.GameOption.Player[1].Index;
            }

            //UI
            uimanager.Update(gameTime);

            //フィールド回転
            if (fieldrotcount > 0 && !Field.IsRotation)
            {
                Field.IsRotation = true;
                fieldrotcount--;
            }

            // While waiting, the script is paused; the wait ends on the update that takes
            // WaitTimer to zero or below.
            if (IsWait)
            {
                if (WaitTimer > 0)
                {
                    WaitTimer -= gameTime.ElapsedGameTime.Milliseconds;
                    if (WaitTimer <= 0)
                    {
                        IsWait = false;
                    }
                }
            }
            else
            {
                // Exactly one command runs per update outside a wait, so consecutive non-wait
                // commands take effect on successive frames. When the script is done, single play
                // goes to Score only if a gamer is signed in and player 0's pad check does not
                // return -1, otherwise to Title; other play modes go to GameOver.
                if (!ProcessCommand())
                {
                    if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single)
                    {
                        //スコア表示に遷移させるか
                        int index = GameMain.Instance.CheckGamePad(GameMain.Instance.GameOption.Player[0]);
                        if (SignedInGamer.SignedInGamers.Count == 0 || index == -1)
                        {
                            NextScene = Octagon.SceneID.Title;
                        }
                        else
                        {
                            GameMain.Instance.GameOption.movegametoscore = true;
                            NextScene = Octagon.SceneID.Score;
                        }
                    }
                    else
                    {
                        NextScene = Octagon.SceneID.GameOver;
                    }
                    isExiting = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;

            waveEffect.WaveOp_TimeAdvance(mainEffect, gameTime);
            mainEffect.Refract_PrepareRender(gameTime);

            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 1);
            device.RenderState.MultiSampleAntiAlias = true;

            // The 3D passes are bracketed by mgf.Begin/End at boost level 0.5. Text, UI and fade
            // are drawn afterwards, so the fade overlay covers everything, including the UI.
            mgf.BoostLvel = 0.5f;
            mgf.Begin();

            mainEffect.CommonParam.View.SetValue(Camera.View);
            mainEffect.CommonParam.Projection.SetValue(Camera.Projection);
            mainEffect.CommonParam.NumBlend.SetValue(0);
            mainEffect.CommonParam.Time.SetValue(effectTimer);

            mainEffect.NormalDraw(gameTime);
            waveEffect.Draw(gameTime);

            EffectRender.View = Camera.View;
            EffectRender.Projection = Camera.Projection;
            EffectRender.Draw(gameTime);

            Particle.View = Camera.View;
            Particle.Projection = Camera.Projection;
            Particle.Draw(gameTime);

            mgf.End();
            DrawText(gameTime);
            uimanager.Draw(gameTime);
            DrawFade();
        }

        /// <summary>
        /// time is in milliseconds and is converted to a frame count at 60 frames per second;
        /// fadecount is the per-frame step. Example: start 255, end 0, time 1000 gives 60 frames
        /// and a step of -255 / 60 = -4 (integer division truncates), so the 64th draw passes 0 and
        /// is clamped. A time below 17 makes the frame count 0 and the division throws. A range
        /// smaller than the frame count gives a step of 0, and the level stays at start.
        /// </summary>
        public void SetFade(int start, int end, int time)
        {
            isfade = true;
            fadelevel = start;
            fadeend = end;
            fadetime = time;
            fadeendtime = time;
            fadecount = (end - start) / (time * 60 / 1000);
        }

        /// <summary>
        /// The level moves one step per Draw call, not per Update. It stops by clamping to fadeend
        /// on the first step that passes it; a step landing exactly on fadeend is clamped on the
        /// following draw.
        /// </summary>
        void DrawFade()
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;
            if (isfade)
            {
                fadelevel += fadecount;
                if (fadecount < 0 && fadeend > fadelevel)
                {
                    fadelevel = fadeend;
                    isfade = false;
                }
                else if (fadecount > 0 && fadeend < fadelevel)
                {
                    fadelevel = fadeend;
                    isfade = false;
                }
            }
            sprite.Begin(SpriteBlendMode.AlphaBlend,SpriteSortMode.Texture,SaveStateMode.SaveState);
            // The overlay covers the whole viewport and is tinted only in alpha.
            sprite.Draw(blackMatImage, new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height), new Color(255, 255, 255, (byte)fadelevel));
            sprite.End();
        }

        void FieldBreak()
        {
            IsFieldBreak = true;
        }

        void UpdateFieldBreak(GameTime gametime)
        {
            // Starts a break: raises the look-at to FieldBreakHeight and restarts the shared
            // FieldBreakEffect at that height by resetting it and adding it to EffectRender again.
            // It hides the field if no text is staged; CheckText also resets alpha to 255.
            if (IsFieldBreak)
            {
                Lookat.Y = FieldBreakHeight;
                Field.IsFieldbreak = true;
                FieldBreakEffect.Reset();
                FieldBreakEffect.Position = new Vector3(0, FieldBreakHeight, 0);
                FieldBreakEffect.Timer = gametime.TotalGameTime.Milliseconds;
                FieldBreakEffect.Sequence = seqFieldBreak;
                EffectRender.Add(FieldBreakEffect);
                IsFieldBreak = false;
                if (!CheckText())
                {
                    Field.IsDraw = false;
                }
            }

            // The descent runs only while Field.StopCount is 0 or less. When it reaches
            // lookatheight, it is clamped, the break flag clears, and ClearText promotes the
            // staged lines.
            if (Lookat.Y > lookatheight && Field.StopCount <= 0)
            {
                Lookat.Y -= 23;
                if (Lookat.Y <= lookatheight)
                {
                    Lookat.Y = lookatheight;
                    Field.IsFieldbreak = false;
                    ClearText();
                }
            }
        }

        void SetUIEffect(int id)
        {
            // Id 0 queues the "Credit" UI scene and id 1 the "GameOver" scene; other ids do
            // nothing.
            switch (id)
            {
                case 0:
                    uimanager.AddTask(ClediteffectScene);
                    break;
                case 1:
                    uimanager.AddTask(GameOverScene);
                    break;
            }
        }

        /// <summary>
        /// line must be 0 to 8 or the array access throws. The text appears with the next field
        /// break and stays shown after the descent.
        /// </summary>
        void SetText(int line, string text, float scale)
        {
            NextTextList[line].Text = text;
            NextTextList[line].Scale = scale;
        }

        /// <summary>
        /// Called when a descent ends. Staged lines become the shown lines, and the staging slots
        /// reset to no text with scale 1, so the next break starts empty unless SetText fills it
        /// again.
        /// </summary>
        void ClearText()
        {
            for (int i = 0; i < NextTextList.Length; i++)
            {
                ActiveTextList[i].Text = NextTextList[i].Text;
                ActiveTextList[i].Scale = NextTextList[i].Scale;
                NextTextList[i].Text = null;
                NextTextList[i].Scale = 1;
            }
        }

        /// <summary>
        /// Returns whether any staged line has text. Also resets alpha to 255, so the outgoing
        /// lines start opaque on each break.
        /// </summary>
        bool CheckText()
        {
            bool ret = false;
            foreach (PutText text in NextTextList)
            {
                if (text.Text != null)
                {
                    ret = true;
                }
            }
            alpha = 255;
            return ret;
        }

        void DrawText(GameTime gametime)
        {
            GraphicsDevice device = GameMain.Instance.GraphicsDevice;
            Vector2 pos;
            pos = new Vector2();
            pos.X = device.Viewport.Width / 2;
            pos.Y = device.Viewport.Height / 2;
            Vector2 pos1 = pos;
            // Shrinks with height: 1.5 at Y 50 and about 0.07 at Y 1050, so staged lines grow into
            // place as the camera descends.
            float scale = 1.5f * (lookatheight / Lookat.Y);

            // Scale for the outgoing lines: 1.5 + (50 × 0.005 + 1) = 2.75 at Y 1050, rising to 1.5
            // + (1050 × 0.005 + 1) = 7.75 at Y 50, so they swell while fading.
            float scale2 = 1.5f + ((FieldBreakHeight - (Lookat.Y - lookatheight)) * 0.005f + 1);

            // Puts staged lines about 60 px below centre at the top of a break and at 0 at rest,
            // where 60 - 60 / 1 = 0.
            pos.Y += (60.0f - 60.0f / ((Lookat.Y - lookatheight) + 1));

            // Line pitch is 26.666666 times the scale, so 40 px at scale 1.5; the outer lines sit
            // four pitches from the middle.
            float up4 = pos.Y - 106.666664f * scale;
            float up3 = pos.Y -  80.0f * scale;
            float up2 = pos.Y - 53.333332f * scale;
            float up1 = pos.Y - 26.666666f * scale;
            float pos1Y = pos.Y;
            float down1 = pos.Y + 26.666666f * scale;
            float down2 = pos.Y + 53.333332f * scale;
            float down3 = pos.Y + 80.0f * scale;
            float down4 = pos.Y + 106.666664f * scale;

            // Outgoing lines are laid out around the plain screen centre, without the vertical
            // offset.
            float upup4 = pos1.Y - 106.666664f * scale2;
            float upup3 = pos1.Y - 80.0f * scale2;
            float upup2 = pos1.Y - 53.333332f * scale2;
            float upup1 = pos1.Y - 26.666666f * scale2;
            float downdown1 = pos1.Y + 26.666666f * scale2;
            float downdown2 = pos1.Y + 53.333332f * scale2;
            float downdown3 = pos1.Y + 80.0f * scale2;
            float downdwon4 = pos1.Y + 106.666664f * scale2;
            sprite.Begin(SpriteBlendMode.AlphaBlend,SpriteSortMode.Texture,SaveStateMode.SaveState);
            // During a break both buffers are drawn: staged lines in full white, and outgoing
            // lines with alpha dropping by lookatheight on each draw.
            if (Field.IsFieldbreak)
            {
                alpha -= lookatheight;
                if (alpha < 0)
                {
                    alpha = 0;
                }
                DrawText(ref NextTextList[0], new Vector2(pos.X, up4), scale, Color.White);
                DrawText(ref NextTextList[1], new Vector2(pos.X, up3), scale, Color.White);
                DrawText(ref NextTextList[2], new Vector2(pos.X, up2), scale, Color.White);
                DrawText(ref NextTextList[3], new Vector2(pos.X, up1), scale, Color.White);
                DrawText(ref NextTextList[4], new Vector2(pos.X, pos1Y), scale, Color.White);
                DrawText(ref NextTextList[5], new Vector2(pos.X, down1), scale, Color.White);
                DrawText(ref NextTextList[6], new Vector2(pos.X, down2), scale, Color.White);
                DrawText(ref NextTextList[7], new Vector2(pos.X, down3), scale, Color.White);
                DrawText(ref NextTextList[8], new Vector2(pos.X, down4), scale, Color.White);

                DrawText(ref ActiveTextList[0], new Vector2(pos1.X, upup4), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[1], new Vector2(pos1.X, upup3), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[2], new Vector2(pos1.X, upup2), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[3], new Vector2(pos1.X, upup1), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[4], new Vector2(pos1.X, pos1Y), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[5], new Vector2(pos1.X, downdown1), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[6], new Vector2(pos1.X, downdown2), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[7], new Vector2(pos1.X, downdown3), scale2, new Color(255, 255, 255, (byte)alpha));
                DrawText(ref ActiveTextList[8], new Vector2(pos1.X, downdwon4), scale2, new Color(255, 255, 255, (byte)alpha));
            }
            else
            {
                // At rest only the active lines are drawn, at the layout scale of 1.5.
                DrawText(ref ActiveTextList[0], new Vector2(pos.X, up4), scale, Color.White);
                DrawText(ref ActiveTextList[1], new Vector2(pos.X, up3), scale, Color.White);
                DrawText(ref ActiveTextList[2], new Vector2(pos.X, up2), scale, Color.White);
                DrawText(ref ActiveTextList[3], new Vector2(pos.X, up1), scale, Color.White);
                DrawText(ref ActiveTextList[4], new Vector2(pos.X, pos1Y), scale, Color.White);
                DrawText(ref ActiveTextList[5], new Vector2(pos.X, down1), scale, Color.White);
                DrawText(ref ActiveTextList[6], new Vector2(pos.X, down2), scale, Color.White);
                DrawText(ref ActiveTextList[7], new Vector2(pos.X, down3), scale, Color.White);
                DrawText(ref ActiveTextList[8], new Vector2(pos.X, down4), scale, Color.White);
            }
            sprite.End();
        }

        void DrawText(ref PutText text, Vector2 pos, float scale, Color color)
        {
            // Null lines are skipped. Half the measured size is used as the origin, so the string
            // is centred on pos.
            if (text.Text != null)
            {
                Vector2 size;
                Vector2 pivot;

                size = font.MeasureString(text.Text);
                pivot = new Vector2(size.X / 2, size.Y / 2);
                sprite.DrawString(font, text.Text, pos, color, 0, pivot, scale * (text.Scale), SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// スクリプトのコマンドを処理する。スクリプト終了時はfalseをかえす
        /// </summary>
        bool ProcessCommand()
        {
            // The cursor advances before dispatch, so each command runs once. Unknown types are
            // skipped but still return true; false comes only after the last command.
            if (ScriptCommandList.Length > CommandCursor)
            {
                StageCommand command = ScriptCommandList[CommandCursor];
                CommandCursor++;

                switch (command.Type)
                {
                    case StageCommandType.RotField:
                        fieldrotcount = ((StageCommand_RotField)command).count;
                        break;
                    case StageCommandType.Effect:
                        SetUIEffect(((StageCommand_UIEffect)command).ID);
                        // UI effect 1 also stops every tracked sound with its authored release.
                        if (((StageCommand_UIEffect)command).ID == 1)
                        {
                            SoundManager.AllStopAuthored();
                        }
                        break;
                    case StageCommandType.BGM:
                        // The id is cast to OctSE and goes through SoundManager.Play, which
                        // restarts that cue if it is already tracked.
                        SoundManager.Play((OctSE)((StageCommand_BGM)command).ID);
                        break;
                    case StageCommandType.ColorChange:
                        Field.SetChangeColor(((StageCommand_Color)command).color, ((StageCommand_Color)command).Time);
                        break;
                    case StageCommandType.Wait:
                        IsWait = true;
                        // Milliseconds, counted down in Update.
                        WaitTimer = ((StageCommand_Wait)command).Time;
                        break;
                    case StageCommandType.FieldBreak:
                        // Picked up by UpdateFieldBreak on the following Update, because that runs
                        // before ProcessCommand within an update.
                        IsFieldBreak = true;
                        break;
                    case StageCommandType.SetText:
                        {
                            StageCommand_SetText mCommand = (StageCommand_SetText)command;
                            SetText(mCommand.Line, mCommand.Text, mCommand.Scale);
                        }
                        break;
                    case StageCommandType.Fade:
                        {
                            StageCommand_Fade mCommand = (StageCommand_Fade)command;
                            SetFade(mCommand.start, mCommand.end, mCommand.time);
                        }
                        break;
                }
                return true;
            }
            return false;
        }
    }
}
