/*
 * Reads game packets from the network session each frame and applies them to shared game state
 * through the GameTask and GameMain singletons. Update passes every local gamer's incoming data to
 * ReadData, which splits each packet into typed records, hands stage commands to ReadStageCommand
 * and sends any other types to the character manager. In client mode the class also owns the
 * Field: rotation counts from ReadStageCommand are stored in fieldrotcount, and Update starts
 * those rotations one at a time. The end-of-stage flag and result arrive by packet and are read
 * through IsEnd and IsSuccess.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary;
using OctagonLibrary.Stage;
using OctagonLibrary.Character;
using Microsoft.Xna.Framework.Net;

namespace Octagon.PlayGame
{
	public class StageFinder
	{
        /// <summary>
        /// Reused for every received packet; ReadStageCommand reads from it too, so both methods
        /// move the same read position.
        /// </summary>
        PacketReader PReader;

        /// <summary>
        /// Rotations still to play; a RotField command sets it and Update counts it down.
        /// </summary>
        int fieldrotcount;
        public Field Field
        {
            get { return field; }
        }
        /// <summary>
        /// Created only in client mode; on the host it stays null.
        /// </summary>
        Field field;
        public StageFinder()
        {
            PReader = new PacketReader();

            if (GameMain.Instance.GameOption.sessionMode == SessionMode.Client)
            {
                field = new Field("model/fields01", "model/fields02", "model/surface1");
                GameTask.Instance.Player2.CreatePlayer(null);
            }
        }

        bool isEnd;
        public bool IsEnd
        {
            get { return isEnd; }
            set { isEnd = value; }
        }
        bool isSuccess;
        public bool IsSuccess
        {
            get { return isSuccess; }
        }

		public void Update(GameTime gameTime)
		{
            //ネットワーク
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            if (session != null)
            {
                foreach (LocalNetworkGamer gamer in session.LocalGamers)
                {
                    ReadData(gamer, gameTime);
                }
            }

            if (GameMain.Instance.GameOption.sessionMode == SessionMode.Client)
            {
                // A rotation starts only after the previous one has finished, so a count of 3
                // plays three rotations in a row, each with its sound.
                if (fieldrotcount > 0 && !Field.IsRotation)
                {
                    SoundManager.SimplePlay(OctSE.loop001);
                    Field.IsRotation = true;
                    fieldrotcount--;
                }
                // Only the client advances the field here; the host never touches field in Update.
                field.Update(gameTime);
            }
        }

        public void ReadData(LocalNetworkGamer gamer, GameTime gameTime)
        {
            NetworkGamer sender;
            while (gamer.IsDataAvailable)
            {
                gamer.ReceiveData(PReader, out sender);
                // The packet has already been received, so skipping it here throws it away; only
                // data from remote senders is applied.
                if (sender.IsLocal) continue;
                
                // One packet may hold several records, each a type byte followed by its payload.
                // Every case must read exactly its own payload, or the next type byte is taken
                // from the middle of a value and the rest of the packet is misread.
                while (PReader.Length > PReader.Position)
                {
                    GamePacketType packettype = (GamePacketType)PReader.ReadByte();
                    //型毎
                    switch (packettype)
                    {
                        case GamePacketType.SetPause:
                            bool pausepacket = PReader.ReadBoolean();
                            GameTask.Instance.GameScene.SetPause(pausepacket,false);
                            break;
                        case GamePacketType.StageCommand:
                            ReadStageCommand(PReader);
                            break;
                        case GamePacketType.ShotLaunch:
                            // The one-byte payload is read and thrown away, which keeps the stream
                            // aligned; this record only plays a sound.
                            PReader.ReadByte();
                            SoundManager.SimplePlay(OctSE.gun10);
                            break;
                        case GamePacketType.ShieldGauge:
                            GameTask.Instance.SyncShield(PReader.ReadByte(), PReader.ReadByte());
                            break;
                        case GamePacketType.SyncUI:
                            //クライントはホストのプレイヤー1、ホストはクライアントのプレイヤー2
                            PlayerInfo player = GameMain.Instance.GameOption.sessionMode == SessionMode.Client ? GameTask.Instance.Player1 : GameTask.Instance.Player2;
                            // Payload order: an Int32 score, then one byte for bombs.
                            player.Score = PReader.ReadInt32();
                            player.Bomb = PReader.ReadByte();
                            break;
                        case GamePacketType.UpdateShield:
                            GameTask.Instance.SetShield(PReader.ReadSByte());
                            break;
                        case GamePacketType.UpdateShieldRemit:
                            GameTask.Instance.SetShieldMax(PReader.ReadSByte());
                            break;
                        case GamePacketType.UpdateRemoto:
                            GameTask.Instance.CharaManager.UpdateRemoto(PReader);
                            break;
                        case GamePacketType.StageEnd:
                            isEnd = true;
                            isSuccess = PReader.ReadBoolean();
                            break;
                        case GamePacketType.SetTimer:
                            GameTask.Instance.BossTimer.Start(PReader.ReadInt32());
                            break;
                        case GamePacketType.StopTimer:
                            GameTask.Instance.BossTimer.Stop();
                            // Payload: three Int32 values for time bonus, boss score and boss
                            // destroy, then a bool.
                            GameTask.Instance.TimeBonus = PReader.ReadInt32();
                            GameTask.Instance.BossScore = PReader.ReadInt32();
                            GameTask.Instance.BossDestroy = PReader.ReadInt32();
                            bool AllClearPicEnable = PReader.ReadBoolean();
                            if (AllClearPicEnable)
                            {
                                GameTask.Instance.SetUIEffect(7);
                            }
                            break;
                        case GamePacketType.SyncCombo:
                            byte comboIndex = PReader.ReadByte();
                            byte chaincount = PReader.ReadByte();
                            bool inUse = PReader.ReadBoolean();
                            // As in SyncUI, the update goes to the player run by the other
                            // machine: Player1 on a client, Player2 on the host.
                            if (GameMain.Instance.GameOption.sessionMode == SessionMode.Client)
                            {
                                GameTask.Instance.Player1.SyncChainCombo(comboIndex, chaincount, inUse);
                            }
                            else
                            {
                                GameTask.Instance.Player2.SyncChainCombo(comboIndex, chaincount, inUse);
                            }
                            break;
                        case GamePacketType.MaxChain:
                            GameTask.Instance.MaxChain = PReader.ReadByte();
                            break;
                        default:
                            // Other types go to the character manager, which must read their whole
                            // payload for the loop above to stay aligned.
                            GameTask.Instance.CharaManager.RecvNetwork(gameTime, packettype, PReader);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one stage command, a type byte followed by its payload. The reader argument is the
        /// same PReader passed in from ReadData, so reading from either one moves through the same
        /// stream.
        /// </summary>
        public void ReadStageCommand(PacketReader reader)
        {
            //コマンド判定
            StageCommandType cmdtype = (StageCommandType)PReader.ReadByte();
            switch (cmdtype)
            {
                case StageCommandType.RotField:
                    // Replaces any count still waiting rather than adding to it; Update uses it up
                    // one rotation at a time.
                    fieldrotcount = PReader.ReadInt32();
                    GameTask.Instance.AddLevel();
                    break;
                case StageCommandType.FieldBreak:
                    GameTask.Instance.IsFieldBreak = true;
                    GameTask.Instance.AddLevel();
                    break;
                case StageCommandType.BossCamMode:
                    GameTask.Instance.Camera.IsCameraMove = PReader.ReadBoolean();
                    break;
                case StageCommandType.Effect:
                    GameTask.Instance.SetUIEffect(PReader.ReadByte());
                    break;
                case StageCommandType.BGM:
                    SoundManager.Play((OctSE)PReader.ReadByte());
                    break;
                case StageCommandType.ColorChange:
                    Field.SetChangeColor(PReader.ReadVector3(), PReader.ReadInt32());
                    break;
                case StageCommandType.CheckLoop:
                case StageCommandType.CreateGroup:
                case StageCommandType.Wait:
                    // These commands carry no payload here, so nothing more is read.
                    break;
                case StageCommandType.Fade:
                    byte startValue = PReader.ReadByte();
                    byte endValue = PReader.ReadByte();
                    // Payload: start and end bytes, then a UInt16 time widened to int.
                    int time = PReader.ReadUInt16();
                    GameTask.Instance.SetFade(startValue,endValue,time);
                    break;
                case StageCommandType.Player:
                    HalfVector2 ExactPos = new HalfVector2();
                    // The position arrives as two half-precision floats packed into 32 bits.
                    ExactPos.PackedValue = reader.ReadUInt32();
                    Vector3 Position = new Vector3(ExactPos.ToVector2(),0);
                    // The 2D X stays X, the 2D Y becomes Z and the height is fixed at 10, so
                    // packed (3, 5) becomes (3, 10, 5).
                    Position.Z = Position.Y;
                    Position.Y = 10;
                    // The position is read even when Player2 is inactive, so the stream stays
                    // aligned either way.
                    if (GameTask.Instance.Player2.IsActive)
                    {
                        GameTask.Instance.Player2.PlayerObject.State.Position = Position;
                        GameTask.Instance.Player2.PlayerObject.State.Angle = 0;
                    }
                    break;
                // SetText and Clear read no payload.
                case StageCommandType.SetText:
                    break;
                case StageCommandType.Clear:
                    break;
                case StageCommandType.PadLock:
                    bool on = reader.ReadBoolean();
                    // The same flag turns input on or off for both players at once.
                    GameTask.Instance.Player1.IsInput = on;
                    GameTask.Instance.Player2.IsInput = on;
                    break;
                default:
                    // An unknown command has only its type byte read.
                    return;
            }

        }
	}
}
