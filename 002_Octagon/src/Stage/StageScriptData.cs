/*
 * Builds a stage description from a compiled content stream. The constructor reads three name
 * strings, then the enemy groups, then a command list. Each group holds a success trigger, a fail
 * trigger and its enemies. ContentReader carries no field names, so every value is taken purely by
 * position. The reads here must follow the writer's order and types exactly, and one extra or
 * missing read shifts every later value.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;


namespace OctagonLibrary.Stage
{
    public class StageScriptData
    {
        /// <summary>
        /// The three names are read in the order field, under field, surface, and have no setters
        /// after construction.
        /// </summary>
        private String fieldname;

        private String underfieldname;

        private String surfacename;

        /// <summary>
        /// Sized by the count prefix in the stream, so it is empty when that count is zero.
        /// </summary>
        private EnemyGroup[] enemygroup;

        /// <summary>
        /// Commands in stream order; an entry whose type has no case in ReadCommandList stays null.
        /// </summary>
        private StageCommand[] stagecommand;

        public String FieldName { get { return fieldname; } }

        public String UnderFieldName { get { return underfieldname; } }

        public String SurfaceName { get { return surfacename; } }

        public EnemyGroup[] EnemyGroups { get { return enemygroup; } }

        public StageCommand[] Commands { get { return stagecommand; } }

        /// <summary>
        /// The reading order is fixed as names, then groups, then commands; moving either Read call
        /// would misread the stream.
        /// </summary>
        public StageScriptData(ContentReader input)
        {
            /// フィールド情報の読み込み
            fieldname = input.ReadObject<String>();

            underfieldname = input.ReadObject<String>();

            /// 画像情報の取得
            surfacename = input.ReadObject<String>();


            /// 敵グループの情報を取得
            ReadEnemyGroup(input);

            /// コマンドリスト全体を回して、処理を作る。
            ReadCommandList(input);

        }

        #region 読み込み処理

        /// <summary>
        /// 敵グループ情報の読み込み
        /// </summary>
        /// <param name="input">入力元</param>
        private void ReadEnemyGroup(ContentReader input)
        {
        	// Lists in this format are prefixed by an int count, and a count of zero yields an
        	// empty array with nothing more read for groups.
        	int size = input.ReadObject<int>();

        	enemygroup = new EnemyGroup[size];

        	for(int i = 0; i < size; i++)
        	{
                // The group header fields come first, in this exact order: Id, StartTime, MaxView,
                // Block, Link.
                EnemyGroup group = new EnemyGroup();

                group.Id = input.ReadObject<String>();
                group.StartTime = input.ReadObject<int>();
                group.MaxView = input.ReadObject<int>();
                group.Block = input.ReadObject<bool>();
                group.Link = input.ReadObject<String>();

                ///成功条件の読み込み
                group.Success = ReadStageTrigger(input);
                // Two triggers follow, success first and then fail, and both use the same
                // four-value layout.
                group.Fail = ReadStageTrigger(input);

                /// 敵の情報を読み込む
                ReadEnemy(group, input);

                // Stored only after its enemies are read, because the enemy records sit in the
                // stream right after the triggers.
                enemygroup[i] = group;
        	}

        }

        /// <summary>
        /// エネミー情報の読み込み
        /// </summary>
        /// <param name="group">対象のグループ</param>
        /// <param name="input">入力</param>
        private void ReadEnemy(EnemyGroup group,ContentReader input)
        {
            // Enemy count for this group; the enemies are appended to the group's EnemyList rather
            // than stored in an array.
            int size = input.ReadObject<int>();

            for (int i = 0; i < size; i++)
            {
                Enemy enemy = new Enemy();

                // Sixteen fixed fields per enemy in this order; block is an int while the
                // neighbouring Link is a bool, and each type must match what the writer emitted.
                enemy.ObjectType = input.ReadObject<CharacterType>();
                enemy.Type = input.ReadObject<CharacterDetailesType>();
                enemy.Id = input.ReadObject<String>();
                enemy.X = input.ReadObject<float>();
                enemy.Y = input.ReadObject<float>();
                enemy.Z = input.ReadObject<float>();
                enemy.Angle = input.ReadObject<float>();
                enemy.Scale = input.ReadObject<float>();
                enemy.Speed = input.ReadObject<float>();
                enemy.Start = input.ReadObject<int>();
                enemy.Revival = input.ReadObject<int>();
                enemy.Core = input.ReadObject<bool>();
                enemy.Frame = input.ReadObject<bool>();
                enemy.block = input.ReadObject<int>();
                enemy.Link = input.ReadObject<bool>();
                enemy.NameLink = input.ReadObject<String>();


                //カラーリストのサイズを取得する
                int color_size = input.ReadObject<int>();

                for(int j =0 ; j < color_size; j++)
                {

                    enemy.CoreColorList.Add(input.ReadObject<CharcterColor>());
                }
                // Added after its colours, so the record is complete before it joins the group.
                group.EnemyList.Add(enemy);

        	}

        }

        /// <summary>
        /// ステージトリガーの取得
        /// </summary>
        /// <param name="input">入力</param>
        /// <returns>取得したトリガー</returns>
        private StageTrigger ReadStageTrigger(ContentReader input)
        {
            // A trigger is four values: the type, the time as an int, then the stage-end flag and
            // the reset flag.
            StageTrigger trigger = new StageTrigger();

            trigger.Type = input.ReadObject<StageTriggerType>();
            trigger.Time = input.ReadObject<int>();
            trigger.isStageEnd = input.ReadObject<bool>();
            trigger.isReset = input.ReadObject<bool>();

            return trigger;
        }


        /// <summary>
        /// コマンドリストの読み込み
        /// </summary>
        /// <param name="input">入力先</param>
        private void ReadCommandList(ContentReader input)
        {
            // The command count sizes the array up front, so each command lands at its stream
            // position i.
            int size = input.ReadObject<int>();

            stagecommand = new StageCommand[size];


            for (int i = 0; i < size; i++)
            {
                // Each command starts with its type tag, which decides how many payload values
                // follow; the tag is also copied into the command's Type.
                StageCommandType commandtype = input.ReadObject<StageCommandType>();

                // A type with no case here reads no payload and leaves its slot null, so every
                // type the writer emits needs a case for the later commands to stay aligned.
                switch (commandtype)
                {
                    // Payload: one int Id.
                    case StageCommandType.CreateGroup:
                        {
                            StageCommand_CreateGroup group = new StageCommand_CreateGroup();

                            group.Type = commandtype;

                            group.Id = input.ReadObject<int>();

                            stagecommand[i] = group;
                        }
                        break;
                    // Payload: a trigger type, a count, then a jump index, read in that order.
                    case StageCommandType.CheckLoop:
                        {
                            StageCommand_CheckLoop loop = new StageCommand_CheckLoop();

                            loop.Type = commandtype;

                            loop.Trigger = input.ReadObject<StageTriggerType>();
                            loop.Count = input.ReadObject<int>();
                            loop.JumpIndex = input.ReadObject<int>();

                            stagecommand[i] = loop;
                        }
                        break;
                    // Payload: one int Index.
                    case StageCommandType.EndLoop:
                        {
                            StageCommand_EndLoop loop = new StageCommand_EndLoop();

                            loop.Type = commandtype;

                            loop.Index = input.ReadObject<int>();

                            stagecommand[i] = loop;
                        }
                        break;
                    // Payload: one int count.
                    case StageCommandType.RotField:
                        {
                            StageCommand_RotField rotfield = new StageCommand_RotField();

                            rotfield.Type = commandtype;

                            rotfield.count = input.ReadObject<int>();

                            stagecommand[i] = rotfield;
                        }

                        break;

                    // Payload: one bool flag.
                    case StageCommandType.BossCamMode:
                        {
                            StageCommand_BossCamMode bcm = new StageCommand_BossCamMode();
                            
                            bcm.Type = commandtype;
                            bcm.flag = input.ReadObject<bool>();

                            stagecommand[i] = bcm;


                        }break;
                    // Payload: one int ID, stored as a StageCommand_UIEffect.
                    case StageCommandType.Effect:
                        {
                            StageCommand_UIEffect uieffect = new StageCommand_UIEffect();

                            uieffect.Type = commandtype;
                            uieffect.ID = input.ReadObject<int>();

                            stagecommand[i] = uieffect;
                        }
                        break;

                    // Payload: one int ID.
                    case StageCommandType.BGM:
                        {
                            StageCommand_BGM bgm=  new StageCommand_BGM();

                            bgm.Type = commandtype;
                            bgm.ID = input.ReadObject<int>();

                            stagecommand[i] = bgm;

                        }break;

                    // Payload: a Vector3 colour, then an int time.
                    case StageCommandType.ColorChange:
                        {
                            StageCommand_Color scolor = new StageCommand_Color();

                            scolor.Type = commandtype;
                            scolor.color = input.ReadObject<Vector3>();
                            scolor.Time = input.ReadObject<int>();

                            stagecommand[i] = scolor;

                        
                        }
                        break;

                    // Payload: one int time.
                    case StageCommandType.Wait:
                        {
                            StageCommand_Wait wait = new StageCommand_Wait();

                            wait.Type = commandtype;
                            wait.Time = input.ReadObject<int>();
                            stagecommand[i] = wait;
                        }
                        break;

                    // Clear and FieldBreak carry no payload; only the type tag is stored.
                    case StageCommandType.Clear:
                        {
                            StageCommand_Clear clear = new StageCommand_Clear();

                            clear.Type = commandtype;
                            stagecommand[i] = clear;
                        }
                        break;

                    case StageCommandType.FieldBreak:
                        {
                            StageCommand_FieldBreak Break = new StageCommand_FieldBreak();

                            Break.Type = commandtype;
                            stagecommand[i] = Break;
                        }
                        break;
                    // Payload: a line number, the text, then a float scale.
                    case StageCommandType.SetText:
                        {
                            StageCommand_SetText settext = new StageCommand_SetText();

                            settext.Type =commandtype;
                            settext.Line = input.ReadObject<int>();
                            settext.Text = input.ReadObject<String>();
                            settext.Scale = input.ReadObject<float>();
                            stagecommand[i] = settext;
                        
                        }
                        break;
                    // Payload: start, end and time, all ints.
                    case StageCommandType.Fade:
                        {
                            StageCommand_Fade fade = new StageCommand_Fade();

                            fade.Type = commandtype;
                            fade.start= input.ReadObject<int>();
                            fade.end = input.ReadObject<int>();
                            fade.time = input.ReadObject<int>();
                            stagecommand[i] = fade;

                        }
                        break;
                    // Payload: one bool flag.
                    case StageCommandType.PadLock:{

                            StageCommand_PadLock pad = new StageCommand_PadLock();

                            pad.Type = commandtype;
                            pad.flag = input.ReadObject<bool>();
                            stagecommand[i] =pad;
                        }
                        break;
                    
                    // Payload: an int index, then a Vector3 position.
                    case StageCommandType.Player:{

                            StageCommand_Player player = new StageCommand_Player();

                            player.Type = commandtype;
                            player.index = input.ReadObject<int>();
                         player.Position = input.ReadObject<Vector3>();
                         stagecommand[i] = player;
                        }
                        break;
                }

            }

        }

        #endregion

    }
}
