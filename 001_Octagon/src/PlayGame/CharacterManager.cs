/*
 * Owns a fixed pool of character objects and a network mirror of the other side's objects. Local
 * objects sit on a free stack chained through Next. Generate pops one, pushes it onto the front of
 * the doubly linked active list and resets it; Delete unlinks it and pushes it back. Update and
 * Draw walk the active list, and Draw passes objects that went inactive to Destroy. When a session
 * exists at construction, a remote array indexed by network id is driven by RecvNetwork, while
 * Generate, Delete and SendNetwork write matching records to GameTask's shared PacketWriter.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Net;

using OctagonLibrary;
using OctagonLibrary.Character;

namespace Octagon.PlayGame
{
    /// <summary>
    /// キャラクターすべてを管理する
    /// </summary>
    public class CharacterManager : ICharacterManager
    {
        private GameTask task;

        /// <summary>
        /// Local pool. Each id equals its array index, written as one byte, so ids stay distinct
        /// only while ListSize is at most 256.
        /// </summary>
        CharacterObject[] CharaList;
        /// <summary>
        /// Mirror objects for the other side, indexed by the id received in packets. It is null
        /// when there was no session at construction.
        /// </summary>
        CharacterObject[] RemotoCharaList;
        /// <summary>
        /// One controller per remote slot, attached to the remote object in that slot when a
        /// GenerateObj record arrives.
        /// </summary>
        NetControler[] ControlerList;

        /// <summary>
        /// Head of the free stack, linked through Next.
        /// </summary>
        CharacterObject StackTop;
        /// <summary>
        /// Head of the active list. New objects are inserted here, so the list runs newest first.
        /// </summary>
        CharacterObject ActiveCharaTop;
        CharacterInfoCollection infoCollection;

        public CharacterInfoCollection InfoList { get { return infoCollection; } }
        public CharacterObject ActiveObjectTop { get { return ActiveCharaTop; } }
        public CharacterObject RemotoObjectTop
        {
            get
            {
                // The remote objects are chained in index order, so every one can be reached from
                // this first one through Next.
                if (RemotoCharaList != null)
                {
                    return RemotoCharaList[0];
                }
                return null;
            }
        }

        public CharacterManager(GameTask task, int ListSize)
        {
            this.task = task;
            CharacterData[] datalist = task.GameScene.ContentManager.Load<CharacterData[]>("charadef");
            infoCollection = new CharacterInfoCollection(task, datalist);

            CharaList = new CharacterObject[ListSize];
            for (int i = 0; i < ListSize; i++)
            {
                CharaList[i] = new CharacterObject(this);
                CharaList[i].State.id = (byte)i;
            }

            if (GameMain.Instance.NetworkManager.NetworkSession != null)
            {
                RemotoCharaList = new CharacterObject[ListSize];
                ControlerList = new NetControler[ListSize];

                // Links the remote objects in index order through Prev and Next, giving
                // RemotoObjectTop a chain over all of them.
                CharacterObject tmpParent = null;
                for (int i = 0; i < ListSize; i++)
                {
                    RemotoCharaList[i] = new CharacterObject(this);
                    RemotoCharaList[i].State.id = (byte)i;
                    RemotoCharaList[i].IsRemoto = true;

                    RemotoCharaList[i].Next = null;
                    RemotoCharaList[i].Prev = null;

                    ControlerList[i] = new NetControler(this);

                    if (tmpParent != null)
                    {
                        RemotoCharaList[i].Prev = tmpParent;
                        tmpParent.Next = RemotoCharaList[i];
                    }

                    tmpParent = RemotoCharaList[i];
                }
            }

            // Only local objects go on the free stack, so Generate never hands out a remote
            // mirror.
            Reset();
        }

        /// <summary>
        /// Pushes each pool object onto the free stack in index order, so the last index ends on
        /// top. With ListSize 3 the stack is 2, 1, 0, and the first Generate returns id 2.
        /// </summary>
        public void Reset()
        {//スタックにすべてをつなげる
            StackTop = null;
            for (int i = 0; i < CharaList.Length; i++)
            {
                CharaList[i].Next = StackTop;
                if (StackTop != null)
                {
                    StackTop.Prev = CharaList[i];
                }
                StackTop = CharaList[i];
            }
        }

        /// <summary>
        /// 使われていないキャラクターから生成を行う
        /// </summary>
        /// <param name="initstate">生成するキャラクターの初期状態</param>
        /// <returns>生成したキャラクター</returns>
        public CharacterObject Generate(ref CharacterState initstate)
        {
            // Pops the free stack. When the stack is empty, the pool is used up and null is
            // returned with nothing changed.
            CharacterObject add = StackTop;
            if (add != null)
            {
                StackTop = add.Next;
            }
            else
            {
                return null;
            }

            // Inserts at the front of the active list. Prev is cleared because an object taken
            // from the stack can still hold a Prev set while it was stacked.
            add.Next = ActiveCharaTop;
            add.Prev = null;

            if (ActiveCharaTop != null)
            {
                ActiveCharaTop.Prev = add;
            }
            ActiveCharaTop = add;

            // Reset runs first, so the fields written below come from the object's State after
            // Reset, not directly from initstate.
            add.Reset(ref initstate);

            //ネットワークへ登録
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter writer = GameTask.Instance.PacketWriter;
            if (session != null)
            {
                // GenerateObj layout: tag, then id, type, detailes and color as bytes, RevivalTime
                // as a ushort, X and Z as two half floats packed in a uint, Y as a half float, and
                // the angle as a byte. RecvNetwork reads the same fields in the same order after
                // the tag.
                writer.Write((byte)GamePacketType.GenerateObj);
                writer.Write((byte)(add.State.id));
                writer.Write((byte)(add.State.type));
                writer.Write((byte)(add.State.detailes));
                writer.Write((byte)(add.State.color));
                // The ushort cast keeps only the low 16 bits, so revival times above 65535 wrap.
                writer.Write((ushort)(add.State.RevivalTime));

                // Half floats keep roughly three significant decimal digits, so positions arrive
                // on the other side rounded.
                HalfVector2 tmppos = new HalfVector2(add.State.Position.X, add.State.Position.Z);
                writer.Write((uint)tmppos.PackedValue);
                HalfSingle tmpposy = new HalfSingle(add.State.Position.Y);
                writer.Write((ushort)tmpposy.PackedValue);
                // Scales the angle into a byte: an angle of 1.0 becomes 40.58, is sent as 40, and
                // RecvNetwork turns it back into about 0.986.
                float angleToByte = 40.58451f;
                writer.Write((byte)(add.State.Angle * angleToByte));
            }

            return add;
        }

        /// <summary>
        /// キャラクターを消去する
        /// </summary>
        /// <param name="obj">消去するキャラクター</param>
        public void Delete(CharacterObject obj)
        {
            //ネットワークへ登録
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter writer = GameTask.Instance.PacketWriter;
            if (session != null)
            {
                // The DeleteObj record carries only the tag and id. The receiver then deactivates
                // its mirror with that id.
                writer.Write((byte)GamePacketType.DeleteObj);
                writer.Write((byte)(obj.State.id));
            }

            // Unlinks the object from the active list, moving the head when the object is first,
            // then pushes it onto the free stack. The object must currently be active, because its
            // Prev and Next are treated as active-list links.
            if (obj == ActiveCharaTop)
            {
                ActiveCharaTop = obj.Next;
            }
            if (obj.Prev != null)
            {
                obj.Prev.Next = obj.Next;
            }
            if (obj.Next != null)
            {
                obj.Next.Prev = obj.Prev;
            }

            obj.Next = StackTop;
            obj.Prev = null;
            StackTop = obj;
        }

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(GameTime gameTime)
        {
            //Aliveな物を更新する
            for (CharacterObject work = ActiveCharaTop; work != null; work = work.Next)
            {
                work.Update(gameTime);
            }

            // Remote objects are not on the active list, so they are updated separately, and only
            // while IsActive.
            if (RemotoCharaList != null)
            {
                for (int i = 0; i < RemotoCharaList.Length; i++)
                {
                    if (RemotoCharaList[i].IsActive)
                    {
                        RemotoCharaList[i].Update(gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// 描画
        /// </summary>
        public void Draw(GameTime gameTime, EffectBase effect, bool cutunder)
        {
            //アクティブなキャラクターを描画

            CharacterObject work = ActiveCharaTop;
            while (work != null)
            {
                work.Draw(gameTime, effect, cutunder);
                // Objects that became inactive are drawn one last time and then destroyed. Next is
                // read before Destroy, so the walk continues from the right object whatever
                // Destroy does to the removed one's links.
                if (work.IsActive == false)
                {
                    CharacterObject delete = work;
                    work = work.Next;
                    delete.Destroy();
                }
                else
                {
                    work = work.Next;
                }
            }

            // Remote mirrors are drawn only while active. Their deactivation comes from a
            // DeleteObj record, not from this loop.
            if (RemotoCharaList != null)
            {
                for (int i = 0; i < RemotoCharaList.Length; i++)
                {
                    if (RemotoCharaList[i].IsActive)
                    {
                        RemotoCharaList[i].Draw(gameTime, effect, cutunder);
                    }
                }
            }
        }

        /// <summary>
        /// キャラクターの状態を全部送る
        /// </summary>
        public void SendNetwork(GameTime gameTime)
        {
            NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
            PacketWriter writer = GameTask.Instance.PacketWriter;
            // Writes one UpdateObj record per active object on each call. Powerup objects are
            // skipped, so their mirrors get no UpdateObj records.
            if (session != null)
            {
                for (CharacterObject work = ActiveCharaTop; work != null; work = work.Next)
                {
                    if (work.State.type == CharacterType.Powerup) continue;
                    writer.Write((byte)GamePacketType.UpdateObj);
                    writer.Write((byte)(work.State.id));
                    writer.Write((byte)(work.State.State));
                    writer.Write((byte)(work.State.color));

                    // An explosion that has a parent sends the parent's horizontal velocity
                    // instead of its own.
                    if (work.State.type == CharacterType.ShotExplosion && work.State.Parent != null)
                    {
                        HalfVector2 tmpvel = new HalfVector2(work.State.Parent.State.Velocity.X, work.State.Parent.State.Velocity.Z);
                        writer.Write((uint)tmpvel.PackedValue);
                    }
                    else
                    {
                        HalfVector2 tmpvel = new HalfVector2(work.State.Velocity.X, work.State.Velocity.Z);
                        writer.Write((uint)tmpvel.PackedValue);
                    }

                    // The position is split as in Generate: X and Z packed together, then Y on its
                    // own.
                    HalfVector2 tmppos = new HalfVector2(work.State.Position.X, work.State.Position.Z);
                    writer.Write((uint)tmppos.PackedValue);
                    HalfSingle tmpposy = new HalfSingle(work.State.Position.Y);
                    writer.Write((ushort)tmpposy.PackedValue);

                    float angleToByte = 40.58451f;
                    writer.Write((byte)(work.State.Angle * angleToByte));

                    // The radius is sent as a half float and is applied to the mirror on receipt.
                    HalfSingle tmpradius = new HalfSingle(work.State.Radius);
                    writer.Write((ushort)tmpradius.PackedValue);

                    // Only lasers append a parent id, as an Int16, or -1 when there is none. The
                    // receiver reads it only when its mirror's type is ShotLaser, so both sides
                    // must agree on the type for later records to line up.
                    if (work.State.type == CharacterType.ShotLaser)
                    {
                        Int16 index = -1;
                        if (work.State.Parent != null)
                        {
                            index = work.State.Parent.State.id;
                        }
                        writer.Write((Int16)index);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an id and a state byte, then applies the state to every active local object with
        /// that id. The loop does not stop at the first match.
        /// </summary>
        public void UpdateRemoto(PacketReader reader)
        {
            ushort id = reader.ReadByte();
            CharacterStateType state = (CharacterStateType)reader.ReadByte();

            for (CharacterObject work = ActiveCharaTop; work != null; work = work.Next)
            {
                if (work.State.id == id)
                {
                    work.ChangeState(state);
               }
            }
        }

        /// <summary>
        /// Applies one record to the remote object whose id comes first in it. The packet type is
        /// passed in as a parameter, so the reader is positioned at the id.
        /// </summary>
        public void RecvNetwork(GameTime gameTime, GamePacketType packettype, PacketReader reader)
        {

            // An exhausted reader ends handling without reading anything.
            if (reader.Length <= reader.Position)
            {
                return;
            }
            ushort Nid = reader.ReadByte();

            // Without a remote list, or with an out-of-range id, the method returns and the rest
            // of the record is left unread.
            if (RemotoCharaList == null || Nid >= RemotoCharaList.Length)
            {
                return;
            }

            //キャラクターを指定する
            CharacterObject work = RemotoCharaList[Nid];

            switch (packettype)
            {
                case GamePacketType.GenerateObj:
                    {//生成
                        // The fields are read in the order Generate writes them.
                        CharacterType type = (CharacterType)reader.ReadByte();
                        CharacterDetailesType detailes = (CharacterDetailesType)reader.ReadByte();
                        CharcterColor color = (CharcterColor)reader.ReadByte();

                        int revivalTime = reader.ReadUInt16();

                        HalfVector2 tmppos = new HalfVector2();
                        tmppos.PackedValue = reader.ReadUInt32();
                        // The packed pair holds X and Z, so its second component moves into Z
                        // before Y is filled from the separate half float.
                        Vector3 pos = new Vector3(tmppos.ToVector2(), 0.0f);
                        pos.Z = pos.Y;

                        HalfSingle tmpposy = new HalfSingle();
                        tmpposy.PackedValue = reader.ReadUInt16();
                        pos.Y = tmpposy.ToSingle();

                        // Inverse of the sender's scaling: byte 40 gives about 0.986.
                        float byteToAngle = 1.0f / 40.58451f;
                        float angle = reader.ReadByte() * byteToAngle;

                        CharacterState state = new CharacterState();
                        state.type = type;
                        state.color = color;
                        state.detailes = detailes;
                        state.Position = pos;
                        state.InitPosition = pos;
                        // Scale, Power and the initial values are not sent. The mirror gets scale
                        // 1, power 3, and an initial position and angle equal to the received
                        // ones.
                        state.Scale = 1.0f;
                        state.Power = 3;
                        state.Angle = angle;
                        state.InitAngle = angle;
                        state.RevivalTime = revivalTime;

                        work.Reset(ref state);

                        // Powerups get no controller. Every other mirror is driven by the
                        // controller of its slot.
                        if (state.type != CharacterType.Powerup)
                        {
                            work.Controler = ControlerList[Nid];
                        }

                        // Player mirrors are also passed to CreatePlayer on the player object that
                        // matches their detail type.
                        if (detailes == CharacterDetailesType.Player1)
                        {
                            GameTask.Instance.Player1.CreatePlayer(work);
                        }
                        else if (detailes == CharacterDetailesType.Player2)
                        {
                            GameTask.Instance.Player2.CreatePlayer(work);
                        }
                    }
                    break;

                case GamePacketType.UpdateObj:
                    {
                        // This state byte is read but not applied. Within this method, only
                        // UpdateState assigns the mirror's State.
                        var stateType = reader.ReadByte();
                        CharcterColor color = (CharcterColor)reader.ReadByte();

                        HalfVector2 tmpvel = new HalfVector2();
                        tmpvel.PackedValue = reader.ReadUInt32();
                        Vector3 vel = new Vector3(tmpvel.ToVector2(), 0.0f);
                        // The velocity is horizontal only: the pair holds X and Z, and Y is forced
                        // to 0.
                        vel.Z = vel.Y;
                        vel.Y = 0.0f;

                        HalfVector2 tmppos = new HalfVector2();
                        tmppos.PackedValue = reader.ReadUInt32();
                        Vector3 pos = new Vector3(tmppos.ToVector2(), 0.0f);
                        pos.Z = pos.Y;

                        HalfSingle tmpposy = new HalfSingle();
                        tmpposy.PackedValue = reader.ReadUInt16();
                        pos.Y = tmpposy.ToSingle();

                        float byteToAngle = 1.0f / 40.58451f;
                        float angle = reader.ReadByte() * byteToAngle;

                        HalfSingle tmpradius = new HalfSingle();
                        tmpradius.PackedValue = reader.ReadUInt16();

                        // While the mirror is in the Destroy state, it keeps its own height and
                        // ignores the received Y.
                        if (work.State.State == CharacterStateType.Destroy)
                        {
                            pos.Y = work.State.Position.Y;
                        }

                        if (work.State.type == CharacterType.ShotLaser)
                        {
                            // A parent id of -1, or any other value outside the remote list,
                            // clears the parent.
                            int id = reader.ReadInt16();
                            if (id >= 0 && id < RemotoCharaList.Length)
                            {
                                work.State.Parent = RemotoCharaList[id];
                            }
                            else
                            {
                                work.State.Parent = null;
                            }
                        }

                        // An unchanged position gives the mirror zero velocity instead of the
                        // received one.
                        if (work.State.Position == pos)
                        {
                            vel = Vector3.Zero;
                        }

                        work.State.color = color;
                        work.State.Position = pos;
                        work.State.Velocity = vel;

                        // Player mirrors keep their own angle. Every other type takes the received
                        // one.
                        if (work.State.type != CharacterType.Player)
                        {
                            work.State.Angle = angle;
                        }
                        work.State.Radius = tmpradius.ToSingle();
                    }
                    break;
                case GamePacketType.UpdateState:
                    {
                        CharacterStateType state = (CharacterStateType)reader.ReadByte();
                        work.State.State = state;
                    }
                    break;
                case GamePacketType.SetInvin:
                    {
                        // Sets the invincibility counter from one byte and plays the damage sound
                        // on this machine.
                        work.State.InvincibleCount = reader.ReadByte();
                        SoundManager.SimplePlay(OctSE.Damage);
                    }
                    break;
                case GamePacketType.DeleteObj:
                    {
                        // Resets and detaches the controller, then marks the mirror destroyed and
                        // inactive. Update and Draw then skip it until a later GenerateObj resets
                        // that slot.
                        if (work.Controler != null)
                        {
                            work.Controler.Reset();
                            work.Controler = null;
                        }
                        work.State.State = CharacterStateType.Destroy;
                        work.IsActive = false;
                    }
                    break;
            }
        }
    }
}
