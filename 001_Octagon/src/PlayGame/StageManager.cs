/*
 * Runs one stage from a compiled script. The constructor indexes the stage definitions and loads
 * the start stage. After that, Update is called every frame and moves a state machine from Start
 * to Active to End. In Active, it executes the command at CommandCursor and advances only when
 * that command reports it is finished, so spawns and waits can hold the script in place. A pool of
 * five EnemyGenerator objects, each given this manager, runs the spawned groups alongside the
 * named-enemy and named-group registries. On a host, most presentation commands are also written
 * to the shared packet writer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Net;
using OctagonLibrary;
using OctagonLibrary.Character;
using OctagonLibrary.Stage;

namespace Octagon.PlayGame
{
	public class StageManager : IDisposable
	{
		/// <summary>
		/// コンテンツマネージャー
		/// </summary>
		private ContentManager content;
		public ContentManager ContentManager { get { return content; } }

		/// <summary>
		/// ステージリスト
		/// </summary>
		private Dictionary<string, StageDef> stagelist = new Dictionary<string, StageDef>();
		/// <summary>
		/// アクティブなステージ
		/// </summary>
		private StageDef ActiveStage = null;
		/// <summary>
		/// 現在のコマンドの場所
		/// </summary>
		private int CommandCursor;
		/// <summary>
		/// 敵リスト
		/// </summary>
		private EnemyGroup[] EnemyGroupList;
		/// <summary>
		/// コマンドリスト
		/// </summary>
		private StageCommand[] ScriptCommandList;

		/// <summary>
		/// 名前付き敵リスト
		/// </summary>
		private Dictionary<string, CharacterObject> NameEnemylist = new Dictionary<string, CharacterObject>();

		/// <summary>
		/// 名前付きグループリスト
		/// </summary>
		private Dictionary<string, EnemyGenerator> NameGrouplist = new Dictionary<string, EnemyGenerator>();

		/// <summary>
		/// EnemyManagerの更新を止めるフラグ
		/// </summary>
		private bool islock;
		/// <summary>
		/// Setting the lock in either direction resets EnemyTimer, so the next group's StartTime is
		/// counted from that moment.
		/// </summary>
		public bool IsLock { get { return islock; }
			set
			{
				islock = value;
				EnemyTimer = 0;
			}
		}

		/// <summary>
		/// Caps how many enemy groups can run at once; with all five generators busy,
		/// CreateEnemyGroup returns false and the script stays on that command.
		/// </summary>
		private const int groupmax = 5;
		/// <summary>
		/// 敵ジェネレーター
		/// </summary>
		private EnemyGenerator[] GeneratorList = new EnemyGenerator[groupmax];

		/// <summary>
		/// BossScoreList feeds GetBossScore; BossList is only checked for membership by CheckBoss,
		/// so its values are never read here.
		/// </summary>
		private Dictionary<string, int> BossScoreList = new Dictionary<string, int>();
		private Dictionary<string, int> BossList = new Dictionary<string, int>();

		/// <summary>
		/// Shared countdown for Counter loop checks; zero means no counter is running.
		/// </summary>
		private int loopcount;

		private Field field;
		public Field Field { get { return field; } }

		/// <summary>
		/// Rotations still queued; Update starts one whenever the field is not already rotating.
		/// </summary>
		private int fieldrotcount;

		private StageState state = StageState.Start;
		public StageState State { get { return state; } }

		private bool isStageClear;
		public bool IsStageClear { get { return isStageClear; } set { isStageClear = value; } }

		private bool isEnd;
		public bool IsEnd { get { return isEnd; } set { isEnd = value; } }

		private bool isSuccess;
		public bool IsSuccess { get { return isSuccess; } set { isSuccess = value; } }

		private bool isloop = true;
		public bool IsLoop { get { return isloop; } set { isloop = value; } }

		private bool iswait;
		public bool IsWait { get { return iswait; } set { iswait = value; } }

		/// <summary>
		/// Later stage definitions with a duplicate id overwrite earlier ones, and a Start id
		/// missing from the list throws KeyNotFoundException. The generators must exist before
		/// LoadStage runs.
		/// </summary>
		public StageManager(StageList stagelist)
		{
			content = new ContentManager(GameMain.Instance.Services);
			content.RootDirectory = GameMain.Instance.Content.RootDirectory;

			foreach (StageDef stage in stagelist.StageDefList)
			{
				this.stagelist[stage.id] = stage;
			}

			for (int i = 0; i < GeneratorList.Length; i++)
			{
				GeneratorList[i] = new EnemyGenerator(this);
			}

			LoadStage(this.stagelist[stagelist.Start]);

			BossScoreList.Add("Boss5", 2000);
			BossScoreList.Add("Boss4", 4000);
			BossScoreList.Add("Boss1", 6000);
			BossScoreList.Add("Boss2", 8000);
			BossScoreList.Add("Boss6", 10000);
			BossScoreList.Add("Boss5b", 3000);
			BossScoreList.Add("Boss4b", 6000);
			BossScoreList.Add("Boss1b", 7000);
			BossScoreList.Add("Boss2b", 9000);
			BossScoreList.Add("Boss6b", 12000);
			BossScoreList.Add("Boss5c", 3000);
			BossScoreList.Add("Boss4c", 6000);
			BossScoreList.Add("Boss1c", 7000);
			BossScoreList.Add("Boss2c", 9000);
			BossList.Add("Boss5", 1);
			BossList.Add("Boss4", 1);
			BossList.Add("Boss1", 1);
			BossList.Add("Boss2", 1);
			BossList.Add("Boss6", 1);
			BossList.Add("Boss5b", 1);
			BossList.Add("Boss4b", 1);
			BossList.Add("Boss1b", 1);
			BossList.Add("Boss2b", 1);
			BossList.Add("Boss6b", 1);
		}

		/// <summary>
		/// Release runs first to clear characters and the previous field. The script asset is
		/// picked only by play mode and trial mode; the stage argument is only stored as
		/// ActiveStage.
		/// </summary>
		private void LoadStage(StageDef stage)
		{
			Release();

			StageScriptData data = null;
			if (GameMain.Instance.GameOption.playMode == GamePlayMode.Single)
			{
				 //trial version
				if (Guide.IsTrialMode)
				{
					data = content.Load<StageScriptData>("Stage/Stage3");
				}
				else
				{
					data = content.Load<StageScriptData>("Stage/Stage1");
				}
			}
			else
			{
				data = content.Load<StageScriptData>("Stage/Stage2");
			}
			
			EnemyGroupList = data.EnemyGroups;
			ScriptCommandList = data.Commands;

			this.field = new Field(data.FieldName, data.UnderFieldName, data.SurfaceName);

			GameTask.Instance.Player1.CreatePlayer(null);
			if (GameMain.Instance.GameOption.playMode == GamePlayMode.Multi)
			{
				GameTask.Instance.Player2.CreatePlayer(null);
			}

			state = StageState.Start;
			ActiveStage = stage;
			CommandCursor = 0;
			isloop = true;
		}

		/// <summary>
		/// Release disposes the field before the content manager unloads the assets it may still
		/// reference.
		/// </summary>
		public void Dispose()
		{
			Release();
			content.Unload();
			content.Dispose();
		}

		/// <summary>
		/// Leaves the manager Idel with the cursor at zero; LoadStage must follow before Update can
		/// run the script again.
		/// </summary>
		public void Release()
		{
			GameTask.Instance.CharaManager.Reset();
			if (field != null)
			{
				field.Dispose();
			}
			state = StageState.Idel;
			ActiveStage = null;
			CommandCursor = 0;
		}

		public void Update(GameTime gameTime)
		{
			if (fieldrotcount > 0)
			{
				if (!this.Field.IsRotation)
				{
					SoundManager.SimplePlay(OctSE.loop001);
					this.Field.IsRotation = true;
					fieldrotcount--;
				}
			}

			// Milliseconds is only the millisecond component of the elapsed TimeSpan, which equals
			// the whole frame time only for frames under one second.
			EnemyTimer += gameTime.ElapsedGameTime.Milliseconds;
			field.Update(gameTime);
			// The state check makes this fire once. Resetting the timer makes the End branch below
			// wait a full 5000 ms from the clear.
			if (isStageClear && state != StageState.End)
			{
				state = StageState.End;
				EnemyTimer = 0;
				for (int i = 0; i < GeneratorList.Length; i++)
				{
					if (GeneratorList[i].IsActive)
						GeneratorList[i].AllDestroy();
				}
			}
			for (int i = 0; i < GeneratorList.Length; i++)
			{
				GeneratorList[i].Update(gameTime);
			}

			// While waiting, generators keep updating but no command runs. A positive WaitTimer
			// counts down: 3000 at 16 ms per frame ends after 188 frames. A value of -1 waits
			// until no active generator has enemies left. Zero or any other negative value keeps
			// waiting until SetWait changes it.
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
				else if (WaitTimer == -1)
				{
					bool isAllClear = true;
					for (int i = 0; i < GeneratorList.Length; i++)
					{
						if (GeneratorList[i].IsActive && GeneratorList[i].IsEnemy) isAllClear = false;
					}
					if (isAllClear)
					{
						IsWait = false;
					}
				}
				return;
			}

			switch (state)
			{
				// ゲーム開始直後
				case StageState.Start:
					// Needs at least 2000 ms and GameTask.isStart. The timer keeps growing, so the
					// switch happens on the first frame isStart is true after that.
					if (EnemyTimer > 2000)
					{
						if (GameTask.Instance.isStart)
						{
							state = StageState.Active;
							EnemyTimer = 0;
						}
					}
					break;
				// ゲーム中
				case StageState.Active:
					// At most one command runs per frame, and nothing runs once the cursor passes
					// the end of the list.
					if (ScriptCommandList.Length > CommandCursor && !islock)
					{
						StageCommand command = ScriptCommandList[CommandCursor];
						bool isnext = false;
						switch (command.Type)
						{
							case StageCommandType.CreateGroup:
								isnext = CreateEnemyGroup((StageCommand_CreateGroup)command);
								break;
							case StageCommandType.CheckLoop:
								isloop = true;
								// Zero means no jump. A nonzero JumpIndex is assigned and then
								// incremented below, so the script resumes at the command after
								// JumpIndex.
								int loop = ChackLoop((StageCommand_CheckLoop)command);
								if(loop != 0) CommandCursor = loop;
								isnext = true;
								break;
							case StageCommandType.EndLoop:
								// Worked loop: CheckLoop at 5 with Count 3, EndLoop at 10 with
								// Index 5. The first CheckLoop sets loopcount to 3. Each EndLoop
								// lowers it and returns 5, so the body runs from 6 again. On the
								// third EndLoop it reaches 0, the cursor stays at 10 and the
								// script moves on to 11.
								CommandCursor = EndLoop((StageCommand_EndLoop)command);
								isnext = true;
								break;
							case StageCommandType.RotField:
								fieldrotcount = ((StageCommand_RotField)command).count;
								GameTask.Instance.AddLevel();
								isnext = true;
								SendCommandtoNetwork(command);
								break;
							case StageCommandType.BossCamMode:
								GameTask.Instance.Camera.IsCameraMove = ((StageCommand_BossCamMode)command).flag;
								isnext = true;
								SendCommandtoNetwork(command);
								break;
							case StageCommandType.Effect:
								GameTask.Instance.SetUIEffect(((StageCommand_UIEffect)command).ID);
								isnext = true;
								SendCommandtoNetwork(command);
								break;
							case StageCommandType.BGM:
								SoundManager.Play((OctSE)((StageCommand_BGM)command).ID);
								isnext = true;
								SendCommandtoNetwork(command);
								break;
							case StageCommandType.ColorChange:
								this.Field.SetChangeColor(((StageCommand_Color)command).color, ((StageCommand_Color)command).Time);
								isnext = true;
								SendCommandtoNetwork(command);
								break;
							case StageCommandType.Wait:
								IsWait = true;
								// The cursor still advances now; the pause takes effect from the
								// next frame through the IsWait branch above.
								WaitTimer = ((StageCommand_Wait)command).Time;
								isnext = true;
								break;
							case StageCommandType.Clear:
								AllDestroy();
								isnext = true;
								break;
							case StageCommandType.FieldBreak:
								GameTask.Instance.IsFieldBreak = true;
								GameTask.Instance.AddLevel();
								isnext = true;
								SendCommandtoNetwork(command);
								break;
							case StageCommandType.Fade:
								StageCommand_Fade fade = (StageCommand_Fade)command;
								GameTask.Instance.SetFade(fade.start, fade.end, fade.time);
								SendCommandtoNetwork(command);
								isnext = true;
								break;
							case StageCommandType.PadLock:
								// A true flag disables input for both players.
								GameTask.Instance.Player1.IsInput = !((StageCommand_PadLock)command).flag;
								GameTask.Instance.Player2.IsInput = !((StageCommand_PadLock)command).flag;
								SendCommandtoNetwork(command);
								isnext = true;
								break;
							case StageCommandType.Player:
								StageCommand_Player playerCmd = (StageCommand_Player)command;
								// Moves a player and resets its angle only when that player is
								// active.
								if (playerCmd.index == 0 && GameTask.Instance.Player1.IsActive)
								{
									GameTask.Instance.Player1.PlayerObject.State.Position = playerCmd.Position;
									GameTask.Instance.Player1.PlayerObject.State.Angle = 0;
								}
								else if(playerCmd.index == 1 && GameTask.Instance.Player2.IsActive)
								{
									GameTask.Instance.Player2.PlayerObject.State.Position = playerCmd.Position;
									GameTask.Instance.Player2.PlayerObject.State.Angle = 0;
									SendCommandtoNetwork(command);
								}
								isnext = true;
								break;
							default:
								break;
						}

						if (isnext)
						{
							CommandCursor++;
						}
					}
					break;
				// クリア演出
				case StageState.End:
					// After 5000 ms in End, marks the stage finished. A host also writes a
					// StageEnd packet carrying isSuccess.
					if (EnemyTimer > 5000)
					{
						// ホストのみ
						isEnd = true;
						NetworkSession ns = GameMain.Instance.NetworkManager.NetworkSession;
						PacketWriter packetWriter = GameTask.Instance.PacketWriter;
						if (ns != null && ns.IsHost)
						{
							packetWriter.Write((byte)GamePacketType.StageEnd);
							packetWriter.Write(isSuccess);
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// command.Id indexes EnemyGroupList directly. StartTime is measured from the last spawn,
		/// lock change or state change, so StartTime 1500 spawns on the first frame EnemyTimer
		/// exceeds 1500 with a free generator. Returning false keeps the cursor on this command.
		/// </summary>
		public bool CreateEnemyGroup(StageCommand_CreateGroup command)
		{
			EnemyGroup group = EnemyGroupList[command.Id];
			if (EnemyTimer > group.StartTime)
			{
				EnemyGenerator generator = GetEnemyGenerator();
				if (generator != null && !islock)
				{
					generator.Start(group);
					EnemyTimer = 0;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 新規追加
		/// ループ開始チェック
		/// </summary>
		private int ChackLoop(StageCommand_CheckLoop loop)
		{
			// Counter arms loopcount on first entry and jumps when later calls bring it back to
			// zero. StageEnd jumps only once the state is End. Trigger jumps when isloop has been
			// cleared, then sets it again.
			int r = 0;
			switch (loop.Trigger)
			{
				case StageTriggerType.Counter:
					if (loopcount == 0)
					{
						loopcount = loop.Count;
					}
					else
					{
						loopcount--;
						if (loopcount == 0)
						{
							r = loop.JumpIndex;
						}
					}
					break;
				case StageTriggerType.StageEnd:
					if (state == StageState.End)
					{
						r = loop.JumpIndex;
					}
					break;
				case StageTriggerType.Trigger:
					if (!isloop)
					{
						r = loop.JumpIndex;
						isloop = true;	//ループをしない
					}
					break;
				default:
					break;
			}
			return r;
		}

		/// <summary>
		/// 新規追加
		/// ループ終了チェック
		/// </summary>
		private int EndLoop(StageCommand_EndLoop loop)
		{
			// loop.Index must point at a CheckLoop command, or this cast throws
			// InvalidCastException.
			StageCommand_CheckLoop ccloop = (StageCommand_CheckLoop)ScriptCommandList[loop.Index];
			int jump = ChackLoop(ccloop);

			// 一周目
			if (jump == 0)
			{
				return loop.Index;
			}
			return CommandCursor;
		}

		/// <summary>
		/// Returns the lowest-indexed inactive generator, or null when all five are busy.
		/// </summary>
		private EnemyGenerator GetEnemyGenerator()
		{
			for (int i = 0; i < GeneratorList.Length; i++)
			{
				if (GeneratorList[i].IsActive == false)
				{
					return GeneratorList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Clearing both registries lets the same names be registered again afterward.
		/// </summary>
		public void AllDestroy()
		{
			for (int i = 0; i < GeneratorList.Length; i++)
			{
				if (GeneratorList[i].IsActive)
				{
					GeneratorList[i].AllDestroy();
				}
			}
			NameEnemylist.Clear();
			NameGrouplist.Clear();
		}

		public CharacterObject GetNamedEnemy(string name)
		{
			if (NameEnemylist.ContainsKey(name))
			{
				CharacterObject r = NameEnemylist[name];
				// Null is returned for unknown names and for enemies that are inactive or not in
				// the Action state.
				if (r.IsActive && r.State.State == CharacterStateType.Action)
					return r;

			}
			return null;
		}

		public void SetNamedEnemy(string name, CharacterObject charobject)
		{
			// Dictionary.Add throws ArgumentException on a duplicate name until AllDestroy clears
			// the registry.
			NameEnemylist.Add(name, charobject);
		}

		public EnemyGenerator GetNamedGroup(string name)
		{
			if (NameGrouplist.ContainsKey(name))
			{
				EnemyGenerator r = NameGrouplist[name];
				// A registered generator is returned only while it is active.
				if (r.IsActive) return r;
			}
			return null;
		}

		public void SetNamedGroup(string name, EnemyGenerator group)
		{
			NameGrouplist.Add(name, group);
		}

		/// <summary>
		/// Milliseconds left to wait, or -1 to wait until the generators run out of enemies.
		/// </summary>
		private int WaitTimer;
		/// <summary>
		/// Milliseconds since the last reset; used for the start delay, group StartTime and the end
		/// delay.
		/// </summary>
		private int EnemyTimer;

		/// <summary>
		/// Lets other code start the same kind of wait that the Wait command starts.
		/// </summary>
		public void SetWait(bool iswait, int waittime)
		{
			IsWait = iswait;
			WaitTimer = waittime;
		}

		public int GetBossScore(string name)
		{
			// Null or unknown names score 0.
			if (name != null && BossScoreList.ContainsKey(name))
			{
				return BossScoreList[name];
			}
			return 0;
		}

		public bool CheckBoss(string name)
		{
			if (name != null && BossList.ContainsKey(name))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// ネットワーク非同期処理
		/// </summary>
		public void SendCommandtoNetwork(StageCommand command)
		{
			// Does nothing without a session or on a non-host. Each packet is a StageCommand byte
			// and the command type byte, followed by that type's payload.
			NetworkSession ns = GameMain.Instance.NetworkManager.NetworkSession;
			PacketWriter packetWriter = GameTask.Instance.PacketWriter;

			if (ns != null && ns.IsHost)
			{
				packetWriter.Write((byte)GamePacketType.StageCommand);
				packetWriter.Write((byte)command.Type);

				switch (command.Type)
				{
					case StageCommandType.RotField:
						packetWriter.Write(((StageCommand_RotField)command).count);
						break;
					case StageCommandType.BossCamMode:
						packetWriter.Write(((StageCommand_BossCamMode)command).flag);
						break;
					case StageCommandType.Effect:
						packetWriter.Write((byte)((StageCommand_UIEffect)command).ID);
						break;
					case StageCommandType.BGM:
						packetWriter.Write((byte)((StageCommand_BGM)command).ID);
						break;
					case StageCommandType.ColorChange:
						packetWriter.Write(((StageCommand_Color)command).color);
						packetWriter.Write(((StageCommand_Color)command).Time);
						break;
					case StageCommandType.Wait:
						break;
					case StageCommandType.Fade:
						StageCommand_Fade fade = (StageCommand_Fade)command;
						GameTask.Instance.SetFade(fade.start, fade.end, fade.time);
						// Start and end are truncated to a byte and the time to a ushort, so a
						// time of 70000 is sent as 4464.
						packetWriter.Write((byte)fade.start);
						packetWriter.Write((byte)fade.end);
						packetWriter.Write((ushort)fade.time);
						break;
					case StageCommandType.PadLock:
						// Sends the input-enabled value, the inverse of the lock flag.
						packetWriter.Write(!((StageCommand_PadLock)command).flag);
						break;
					case StageCommandType.Player:
						StageCommand_Player playerCmd = (StageCommand_Player)command;
						// Only X and Z are sent, packed into two 16-bit halves written as one
						// uint; Y is dropped and precision is reduced.
						HalfVector2 playerpos = new HalfVector2(playerCmd.Position.X, playerCmd.Position.Z);
						packetWriter.Write(playerpos.PackedValue);
						break;
					default:
						break;
				}
			}
		}
	}
}
