/*
 * Spawns one stage group's enemies in list order and decides when the group ends. Start resets
 * state, checks any linked group is still registered, spawns the first batch and applies the
 * group's lock; Update counts down the spawn delay and, while active, runs CheckEnemyList, which
 * frees slots of inactive objects, spawns more while there is room, and ends the group on a core
 * kill, when nothing tracked is still moving through its states, or when the boss timer runs out.
 * Up to 40 objects are tracked in ActiveObj for both the on-screen cap and the end test.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using OctagonLibrary.Character;
using OctagonLibrary.Graphics;
using OctagonLibrary.Stage;

namespace Octagon.PlayGame
{
    public class EnemyGenerator
    {
        /// <summary>
        /// Capacity of both the tracked-object slots and the pool of computer controllers.
        /// </summary>
        const int enemymax = 40;

        StageManager manager;
        EnemyGroup ActiveGroup;

        /// <summary>
        /// Index of the next EnemyList entry to spawn; setting it to the list count stops spawning.
        /// </summary>
        int GenerateCursor;
        /// <summary>
        /// Remaining spawn delay in milliseconds; while it is positive, Generate does nothing.
        /// </summary>
        int GenerateCounter;
        /// <summary>
        /// Set when an entry with a positive Start delay was reached and held back; the next pass
        /// spawns that entry without waiting again.
        /// </summary>
        bool GenerateWait;

        int GroupTimer;


        /// <summary>
        /// Pool of controllers handed to spawned Enemy objects; an entry counts as free while its
        /// IsActive is false.
        /// </summary>
        ComControler[] comcontrolers = new ComControler[enemymax];
        CharacterObject[] ActiveObj = new CharacterObject[enemymax];
        /// <summary>
        /// One state buffer reused for every spawn and passed by ref; fields a spawn does not set
        /// keep what the previous spawn left.
        /// </summary>
        CharacterState tempState = new CharacterState();

        System.Random rand = new System.Random();

        /// <summary>
        /// Last object spawned from the list; linked entries use it as parent and color source if
        /// it is still active.
        /// </summary>
        CharacterObject Previous;

        protected bool isActive;
        public bool IsActive { get { return isActive; } }

        protected bool isBoss;
        public bool IsBoss { get { return isBoss; } }


        public EnemyGenerator(StageManager manager)
        {
            this.manager = manager;

            for (int i = 0; i < comcontrolers.Length; i++)
            {
                // Controllers are created up front so spawning only hands out existing ones.
                comcontrolers[i] = new ComControler(GameTask.Instance.CharaManager);
            }
        }

        public void Start(EnemyGroup group)
        {
            GroupTimer = 0;
            GenerateCursor = 0;
            isActive = true;
            ActiveGroup = group;
            Previous = null;
            isBoss = false;
            isEnemy = false;

            // A group linked to another named group starts only while that group is registered;
            // otherwise this generator stays inactive and spawns nothing.
            if (group.Link != null)
            {
                EnemyGenerator link = manager.GetNamedGroup(group.Link);
                if (link == null)
                {
                    isActive = false;
                    return;
                }
            }

            // Forget objects tracked for the previous group so counts start at zero.
            for (int i = 0; i < ActiveObj.Length; i++)
            {
                ActiveObj[i] = null;
            }

            Generate();

            // The manager is locked with the group's Block setting only after the first batch has
            // been spawned.
            manager.IsLock = group.Block;

            if (group.Id != null)
            {
                manager.SetNamedGroup(group.Id, this);
            }


            // A time-over fail trigger starts the shared boss timer with the group's limit; on the
            // host the packet writer gets a SetTimer code byte followed by that time.
            if (group.Fail.Type == StageTriggerType.TimeOver)
            {
                GameTask.Instance.BossTimer.Start(group.Fail.Time);
                //ホストに通知
                NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
                System.IO.BinaryWriter packet = GameTask.Instance.PacketWriter;
                if (session != null && session.IsHost)
                {
                    packet.Write((byte)GamePacketType.SetTimer);
                    packet.Write(group.Fail.Time);
                }
            }
        }

        void Generate()
        {
            // A pending delay blocks the whole pass, including entries after the delayed one.
            if (GenerateCounter > 0)
            {
                return;
            }

            int i;

            for (i = GenerateCursor; i < ActiveGroup.EnemyList.Count; i++)
            {
                // Stop when the visible cap is met; with MaxView 5 and 5 active objects nothing
                // more spawns.
                if (GetEnemyCount() >= ActiveGroup.MaxView)
                {
                    break;
                }

                // HasEmptySlot looks only for null slots; slots of inactive objects are nulled
                // later by CheckEnemyList.
                if (!HasEmptySlot())
                {
                    break;
                }

                Enemy enemy = ActiveGroup.EnemyList[i];

                // An entry needs room for its block value: MaxView 5 with 3 active leaves room 2,
                // so an entry with block 3 halts the pass until more objects are gone.
                if (enemy.block > ActiveGroup.MaxView - GetEnemyCount())
                {
                    break;
                }

                // Delay trace: an entry with Start 500 sets the counter to 500 and, GenerateWait
                // being false, breaks with the cursor on it; Update counts down to 0, the next
                // pass reloads 500 but GenerateWait is now true, so it spawns. That 500 then
                // blocks later passes unless a following entry in the same pass overwrites it with
                // its own Start.
                GenerateCounter = enemy.Start;

                if (GenerateCounter > 0 && !GenerateWait)
                {
                    GenerateWait = true;
                    break;
                }

                GenerateWait = false;

                // Copy the entry into the shared buffer; Angle is given in degrees and stored in
                // radians.
                tempState.type = enemy.ObjectType;
                tempState.detailes = enemy.Type;
                tempState.Position = new Vector3(enemy.X, enemy.Y, enemy.Z);
                tempState.Scale = 1.0f;
                tempState.Angle = MathHelper.ToRadians(enemy.Angle);
                tempState.color = CharcterColor.Default;
                tempState.Time = new System.TimeSpan(0);
                tempState.PathScale = enemy.Scale;
                tempState.RevivalTime = enemy.Revival;
                tempState.IsCore = enemy.Core;
                tempState.IsFrame = enemy.Frame;

                // A named link places the entry relative to that enemy: its local position goes
                // through the first part's bone transform, the part offset and the enemy's world
                // transform; an unknown name leaves the position as given.
                if (enemy.NameLink != null)
                {
                    CharacterObject linkobj = manager.GetNamedEnemy(enemy.NameLink);
                    if (linkobj != null)
                    {
                        CharacterInfo info = GameTask.Instance.CharaManager.InfoList[linkobj.State.detailes];
                        CharacterPartInfo part = info.Parts[0];

                        Matrix mat = linkobj.BoneTransforms[0][part.EffectBone] * part.Offset * linkobj.State.Transform;
                        tempState.Position = Vector3.Transform(tempState.Position, mat);
                    }
                }

                // Any spawned entry that is neither an object nor a frame marks the group as
                // containing enemies.
                if (tempState.type != CharacterType.Object && !tempState.IsFrame)
                {
                    isEnemy = true;
                }

                // Object entries are counter-rotated by the field's current angle, position and
                // heading alike.
                if (tempState.type == CharacterType.Object)
                {
                    tempState.Position = Vector3.Transform(tempState.Position, Matrix.CreateRotationY(-GameTask.Instance.Field.Angle));
                    tempState.Angle -= GameTask.Instance.Field.Angle;
                }

                // Initial values are taken only after all placement adjustments.
                tempState.InitPosition = tempState.Position;
                tempState.InitAngle = tempState.Angle;

                // With several colors one is picked at random: rand.Next() % max gives 0 to max-1.
                if (enemy.CoreColorList.Count > 1)
                {
                    int max = enemy.CoreColorList.Count;
                    int rnd = rand.Next() % max;
                    tempState.color = enemy.CoreColorList[rnd];
                }
                else if (enemy.CoreColorList.Count == 1)
                {
                    tempState.color = enemy.CoreColorList[0];
                }

                // Random resolves to enum value 1 to 4; Link copies the previous object's color
                // only when the entry is linked and that object is still active, otherwise it
                // stays Link here.
                if (tempState.color == CharcterColor.Random)
                {
                    int r = 1 + rand.Next() % 4;
                    tempState.color = (CharcterColor)r;
                }
                else if(tempState.color == CharcterColor.Link && enemy.Link && Previous != null && Previous.IsActive)
                {
                    tempState.color = Previous.State.color;
                }

                // Enemy-type, non-frame entries that list colors end up with one of the four core
                // colors; any other value becomes Green.
                if (tempState.type == CharacterType.Enemy && !enemy.Frame && enemy.CoreColorList.Count > 0)
                {
                    if (tempState.color != CharcterColor.Green
                        && tempState.color != CharcterColor.Blue
                        && tempState.color != CharcterColor.Red
                        && tempState.color != CharcterColor.Yellow)
                    {
                        tempState.color = CharcterColor.Green;
                    }
                }

                // Heading vector: +Z rotated by Angle, normalized and scaled by Speed; Angle 90°
                // and Speed 2 give about (2, 0, 0).
                tempState.Velocity = new Vector3(0.0f, 0.0f, 1.0f);

                Matrix mat2 = Matrix.CreateRotationY(tempState.Angle);
                Vector3 vec = Vector3.TransformNormal(tempState.Velocity, mat2);
                vec.Normalize();
                vec *= enemy.Speed;

                tempState.initspeed = enemy.Speed;

                // Parent is the previous object only for linked entries whose predecessor is still
                // active; in every other case it is cleared.
                if (enemy.Link)
                {
                    if (Previous != null)
                    {
                        if (Previous.IsActive)
                        {
                            tempState.Parent = Previous;
                        }
                        else
                        {
                            tempState.Parent = null;
                        }
                    }
                    else
                    {
                        tempState.Parent = null;
                    }
                }
                else
                {
                    tempState.Parent = null;
                }

                tempState.Velocity = vec;

                //生成
                CharacterObject obj = GameTask.Instance.CharaManager.Generate(ref tempState);
                // When the character manager returns no object the pass stops and the cursor stays
                // on this entry for a later retry.
                if (obj == null)
                {
                    break;
                }

                // Only Enemy types get a controller; when all 40 are busy GetControler returns
                // null.
                if (tempState.type == CharacterType.Enemy)
                {
                    //制御コマンド割り当て
                    obj.Controler = GetControler();
                }

                if (enemy.Id != null)
                {
                    manager.SetNamedEnemy(enemy.Id, obj);
                }

                SetEnemyList(obj);

                Previous = obj;

                // A Boss1 spawn marks this group as a boss group.
                if (tempState.detailes == CharacterDetailesType.Boss1)
                {
                    isBoss = true;
                }

            }

            // Save where the pass stopped; it equals the list count once every entry has spawned.
            GenerateCursor = i;
        }

        /// <summary>
        /// Called for each tracked object found inactive: if its type's behavior has a Segment,
        /// Segment.Count enemies of Segment.Type appear within 0 to 9 units on X and Z of its
        /// position, with its color, a random heading in [0, 2π) and Segment.Speed; with
        /// Segment.Link each piece takes the previous piece as parent, the first none. A failed
        /// spawn ends the loop.
        /// </summary>
        void GenerateSegment(CharacterObject parent)
        {
            CharacterState state = parent.State;
            CharacterInfo info = GameTask.Instance.CharaManager.InfoList[state.detailes];
            
            if (info.Behavior != null && info.Behavior.Segment != null)
            {
                Vector3 pos = state.Position;
                CharcterColor color = state.color;
                CharacterObject previous = null;

                for (int i = 0; i < info.Behavior.Segment.Count; i++)
                {
                    int rand1 = rand.Next() % 10;
                    int rand2 = rand.Next() % 10;

                    tempState.type = CharacterType.Enemy;
                    tempState.detailes = info.Behavior.Segment.Type;
                    tempState.Position = new Vector3(pos.X + rand1, pos.Y, pos.Z + rand2);
                    tempState.Scale = 1.0f;
                    tempState.Angle = MathHelper.ToRadians(360) * (rand.Next(32767) / 32767.0f);
                    tempState.color = color;
                    tempState.Time = new System.TimeSpan(0);
                    tempState.Parent = null;

                    if (info.Behavior.Segment.Link)
                    {
                        tempState.Parent = previous;
                    }

                    tempState.Velocity = new Vector3(0.0f, 0.0f, 1.0f);

                    Matrix mat2 = Matrix.CreateRotationY(tempState.Angle);
                    Vector3 vec = Vector3.TransformNormal(tempState.Velocity, mat2);
                    vec.Normalize();
                    vec *= info.Behavior.Segment.Speed;
                    tempState.Velocity = vec;

                    //生成
                    CharacterObject obj = GameTask.Instance.CharaManager.Generate(ref tempState);
                    if (obj == null)
                    {
                        break;
                    }
                    previous = obj;

                    obj.Controler = GetControler();
                    SetEnemyList(obj);
                }
            }
        }

        /// <summary>
        /// Meant to run each frame: it reduces the spawn delay by the frame's milliseconds, clamped
        /// at 0, and runs the group checks only while active.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (GenerateCounter > 0)
            {
                GenerateCounter -= gameTime.ElapsedGameTime.Milliseconds;

                if (GenerateCounter < 0)
                {
                    GenerateCounter = 0;
                }
            }

            if (isActive)
            {
                // If the group this one depends on has been unregistered, every tracked object is
                // destroyed and spawning stops.
                if (ActiveGroup != null && ActiveGroup.Link != null)
                {
                    EnemyGenerator link = manager.GetNamedGroup(ActiveGroup.Link);
                    if (link == null)
                    {
                        AllDestroy();
                    }
                }

                GroupTimer += gameTime.ElapsedGameTime.Milliseconds;

                CheckEnemyList();

                // When the shared boss timer reaches zero the group fails: the lock is lifted,
                // tracked objects leave, and the fail trigger either ends the stage unsuccessfully
                // or resets the manager.
                if (ActiveGroup.Fail.Type == StageTriggerType.TimeOver)
                {
                    if (GameTask.Instance.BossTimer.timespan.TotalMilliseconds <= 0)
                    {
                        isActive = false;
                        manager.IsLock = false;
                        AllLeave();

                        if (ActiveGroup.Fail.isStageEnd)
                        {
                            manager.IsStageClear = true;
                            manager.IsSuccess = false;
                        }
                        else if (ActiveGroup.Fail.isReset)
                        {
                            manager.AllDestroy();
                            manager.IsLoop = false;
                            manager.IsWait = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends spawning by moving the cursor past the list, then sends each active tracked object
        /// to Destroy with RevivalTime 0; inactive and empty slots are skipped.
        /// </summary>
        public void AllDestroy()
        {
            GenerateCursor = ActiveGroup.EnemyList.Count;

            for (int i = 0; i < ActiveObj.Length; i++)
            {
                if (ActiveObj[i] != null && ActiveObj[i].IsActive)
                {
                    ActiveObj[i].State.RevivalTime = 0;
                    ActiveObj[i].ChangeState(CharacterStateType.Destroy);
                }
            }
        }

        /// <summary>
        /// Same as AllDestroy except that objects switch to Leave instead of Destroy.
        /// </summary>
        public void AllLeave()
        {
            GenerateCursor = ActiveGroup.EnemyList.Count;

            for (int i = 0; i < ActiveObj.Length; i++)
            {
                if (ActiveObj[i] != null && ActiveObj[i].IsActive)
                {
                    ActiveObj[i].State.RevivalTime = 0;
                    ActiveObj[i].ChangeState(CharacterStateType.Leave);
                }
            }
        }

        /// <summary>
        /// Returns the first free pooled controller after resetting it, or null when all 40 are in
        /// use.
        /// </summary>
        ComControler GetControler()
        {
            for (int i = 0; i < comcontrolers.Length; i++)
            {
                if (comcontrolers[i].IsActive == false)
                {
                    comcontrolers[i].Reset();
                    return comcontrolers[i];
                }
            }
            return null;
        }


        /// <summary>
        /// Stores obj in the first empty or inactive slot; when all 40 hold active objects it is
        /// not tracked.
        /// </summary>
        void SetEnemyList(CharacterObject obj)
        {
            for (int i = 0; i < ActiveObj.Length; i++)
            {
                if (ActiveObj[i] == null || !ActiveObj[i].IsActive)
                {
                    ActiveObj[i] = obj;
                    break;
                }
            }
        }

        /// <summary>
        /// Counts only active tracked objects; this is the figure compared against MaxView.
        /// </summary>
        int GetEnemyCount()
        {
            int c = 0;
            for (int i = 0; i < ActiveObj.Length; i++)
            {
                if (ActiveObj[i] != null && ActiveObj[i].IsActive)
                {
                    c++;
                }
            }

            return c;
        }

        bool HasEmptySlot()
        {
            for (int i = 0; i < ActiveObj.Length; i++)
            {
                if (ActiveObj[i] == null)
                {
                    return true;
                }
            }
            return false;
        }

        protected bool isEnemy;
        public bool IsEnemy { get { return isEnemy; } }

        /// <summary>
        /// Inactive objects are released from their slot, their children detached and their
        /// segments spawned; a released core under a Destroy success trigger ends the group at
        /// once. isAllOneStay stays true only while no active non-frame object is entering, acting
        /// or leaving and none has Segment behavior, so a generator with no tracked objects counts
        /// as settled.
        /// </summary>
        void CheckEnemyList()
        {
            bool isAllOneStay = true;
            bool GetBlank = false;
            bool isSucessOne = false;

            for (int i = 0; i < ActiveObj.Length; i++)
            {
                if (ActiveObj[i] != null)
                {
                    //破壊した
                    if (ActiveObj[i].IsActive == false)
                    {
                        CharacterObject obj = ActiveObj[i];
                        ActiveObj[i] = null;

                        GetBlank = true;

                        EnemyLostNotification(obj);

                        //目標を破壊して一発成功
                        if (obj.State.IsCore && ActiveGroup.Success.Type == StageTriggerType.Destroy)
                        {
                            isSucessOne = true;
                        }

                        GenerateSegment(obj);
                    }
                    else //破壊してない
                    {
                        CharacterState state = ActiveObj[i].State;
                        CharacterInfo info = GameTask.Instance.CharaManager.InfoList[ state.detailes];

                        if( ( !ActiveObj[i].State.IsFrame &&
                            (ActiveObj[i].State.State == CharacterStateType.Entrance || ActiveObj[i].State.State == CharacterStateType.Action ||
                            ActiveObj[i].State.State == CharacterStateType.Leave)) || ( info.Behavior != null && info.Behavior.Segment != null ) )
                        {
                            isAllOneStay = false;
                        }
                    }
                }
                else
                {
                    GetBlank = true;
                }
            }

            // While entries remain and a slot is free, spawning takes priority and the end test
            // waits for a later frame; a core kill skips this.
            if ( !isSucessOne && GenerateCursor < ActiveGroup.EnemyList.Count)
            {
                if (GetBlank)
                {
                    Generate();
                    return;
                }
            }

            // Group end: remaining objects are destroyed, the lock lifted, and a Destroy success
            // trigger either clears the stage as a success or resets the manager and sets the
            // shield maximum to 100.
            if (isSucessOne || isAllOneStay)
            {
                AllDestroy();

                isActive = false;
                manager.IsLock = false;


                if (ActiveGroup.Success.Type == StageTriggerType.Destroy && ActiveGroup.Success.isStageEnd)
                {
                    manager.IsSuccess = true;
                    manager.IsStageClear = true;
                }
                else if (ActiveGroup.Success.Type == StageTriggerType.Destroy && ActiveGroup.Success.isReset)
                {
                    manager.IsLoop = false;
                    manager.AllDestroy();
                    manager.IsWait = false;
                    GameTask.Instance.SetShieldMax(100);
                }

                // For timed groups the remaining boss time in whole seconds becomes bonus, so 12.7
                // s left adds 12; the host then writes StopTimer, the bonus, boss score, destroy
                // count and the boss check result in that order.
                if (ActiveGroup.Fail.Type == StageTriggerType.TimeOver)
                {
                    //時間増加
                    GameTask.Instance.BossTimer.Stop();
                    GameTask.Instance.TimeBonus += (int)GameTask.Instance.BossTimer.timespan.TotalSeconds;

                    //得点獲得
                    GameTask.Instance.BossScore += manager.GetBossScore(ActiveGroup.Id);
                    GameTask.Instance.BossDestroy += 1;

                    //ホストに通知
                    NetworkSession session = GameMain.Instance.NetworkManager.NetworkSession;
                    System.IO.BinaryWriter packet = GameTask.Instance.PacketWriter;
                    if (session != null && session.IsHost)
                    {
                        packet.Write((byte)GamePacketType.StopTimer);
                        packet.Write(GameTask.Instance.TimeBonus);
                        packet.Write(GameTask.Instance.BossScore);
                        packet.Write(GameTask.Instance.BossDestroy);
                        packet.Write(manager.CheckBoss(ActiveGroup.Id));
                    }

                    if (manager.CheckBoss(ActiveGroup.Id))
                    {
                        GameTask.Instance.SetUIEffect(7);
                    }

                    
                }
            }
        }

        /// <summary>
        /// Detaches every tracked object whose parent was obj and restores its initial speed; types
        /// with Linkbreak behavior are flagged, and if standing still they get a random heading in
        /// [0, 2π) at initspeed.
        /// </summary>
        private void EnemyLostNotification(CharacterObject obj)
        {
            for (int i = 0; i < ActiveObj.Length; i++)
            {
                if (ActiveObj[i] != null && ActiveObj[i].State.Parent == obj)
                {
                    ActiveObj[i].State.Parent = null;
                    ActiveObj[i].ChangeSpeed(ActiveObj[i].State.initspeed);

                    CharacterInfo info = GameTask.Instance.CharaManager.InfoList[ActiveObj[i].State.detailes];

                    if (info.Behavior != null && info.Behavior.Linkbreak)
                    {
                        ActiveObj[i].State.Linkbreak = true;

                        if(ActiveObj[i].State.Velocity == Vector3.Zero)
                        {
                            ActiveObj[i].State.Angle = MathHelper.ToRadians(360) * (rand.Next(32767) / 32767.0f);
                            // Velocity is zero here, so setting Z to 1 makes it (0, 0, 1) before
                            // rotation.
                            ActiveObj[i].State.Velocity.Z = 1.0f;

                            Matrix mat2 = Matrix.CreateRotationY(ActiveObj[i].State.Angle);
                            Vector3 vec = Vector3.TransformNormal(ActiveObj[i].State.Velocity, mat2);
                            vec.Normalize();
                            vec *= ActiveObj[i].State.initspeed;
                            ActiveObj[i].State.Velocity = vec;
                        }
                    }
                }
            }

        }








    }
}
