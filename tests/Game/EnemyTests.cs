/*
 * Enemy spawning tests, run with the stage script held. CreateGroup uses reflection to replace
 * StageManager's private EnemyGroupList with a single test group, then asks StageManager to create
 * group 0. The enemies it makes are found again by their start position, and each one's velocity
 * is checked against its angle. The second test fills every free character slot through
 * CharaManager.Generate, to show that shots and group enemies wait until a slot is freed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using OctagonLibrary.Character;
using OctagonLibrary.Stage;
using Octagon.PlayGame;
using Xunit;

namespace Octagon.Tests.Game
{
    public class EnemyTests : PlayTest
    {
        /// <summary>
        /// Speed 0.05 is also the divisor in AssertSetsOffTheWayItFaces, so the two must change
        /// together. Y is 10 because At looks enemies up at height 10.
        /// </summary>
        static Enemy Moving(CharacterDetailesType type, float x, float z, float angle)
        {
            var enemy = new Enemy { ObjectType = CharacterType.Enemy, Type = type, X = x, Y = 10, Z = z, Angle = angle, Speed = 0.05f, Scale = 1 };
            enemy.CoreColorList.Add(CharcterColor.Red);
            return enemy;
        }

        /// <summary>スクリプトのグループの代わりに、テストのグループを出す</summary>
        void CreateGroup(params Enemy[] enemies)
        {
            var group = new EnemyGroup { MaxView = enemies.Length };
            group.EnemyList.AddRange(enemies);
            // The field becomes an array of one group, so Id 0 in the command below refers to the
            // test group; CreateEnemyGroup must report success.
            typeof(StageManager).GetField("EnemyGroupList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Task.StageManager, new[] { group });
            Assert.True(Task.StageManager.CreateEnemyGroup(new StageCommand_CreateGroup { Id = 0 }));
        }

        CharacterObject At(float x, float z)
        {
            // Matches on the start position, so it still finds an enemy after it has moved.
            // SingleOrDefault gives null when no enemy started there and throws if two did.
            return Objects(CharacterType.Enemy).SingleOrDefault(e => e.State.InitPosition == new Vector3(x, 10, z));
        }

        static void AssertSetsOffTheWayItFaces(CharacterObject enemy)
        {
            // Dividing out the speed leaves a unit direction, expected to be (sin angle, cos
            // angle) in X and Z to 3 decimals. For example, angle 0 gives velocity Z 0.05, which
            // becomes 1, and X 0.
            Vector3 velocity = enemy.State.Velocity / 0.05f;
            Assert.Equal(Math.Sin(enemy.State.Angle), velocity.X, 3);
            Assert.Equal(Math.Cos(enemy.State.Angle), velocity.Z, 3);
        }

        [Fact]
        public void EachEnemyOfAGroupAndEachSegmentOfADestroyedOneSetsOffTheWayItFaces()
        {
            StartSinglePlay(true);
            HoldScript();
            // Gives Enemy_s2 a segment of three Enemy_s1 at the same 0.05 speed, so destroying the
            // s2 enemy releases three pieces that pass the same velocity check.
            Task.CharaManager.InfoList[CharacterDetailesType.Enemy_s2].Behavior.Segment =
                new BehaviorSegment { Type = CharacterDetailesType.Enemy_s1, Count = 3, Speed = 0.05f };

            CreateGroup(Moving(CharacterDetailesType.Enemy_s1, 20, -20, 90), Moving(CharacterDetailesType.Enemy_s2, -20, 20, 0));
            AssertSetsOffTheWayItFaces(At(20, -20));
            CharacterObject parent = At(-20, 20);
            AssertSetsOffTheWayItFaces(parent);

            // Snapshots the other enemies, so the ones that appear after the destruction are
            // exactly those not in this list; the wait is up to 300 frames for three.
            List<CharacterObject> before = Objects(CharacterType.Enemy).Where(e => e != parent).ToList();
            parent.ChangeState(CharacterStateType.Destroy);
            Assert.True(Until(() => Objects(CharacterType.Enemy).Count(e => !before.Contains(e)) == 3, 300));
            Assert.All(Objects(CharacterType.Enemy).Where(e => !before.Contains(e)), AssertSetsOffTheWayItFaces);
        }

        [Fact]
        public void WithEveryCharacterInUseThereIsNoShotAndTheGroupWaitsForRoom()
        {
            StartSinglePlay(true);
            HoldScript();
            var state = new CharacterState();
            state.type = CharacterType.Enemy;
            state.detailes = CharacterDetailesType.Enemy_s1;
            state.Position = new Vector3(0, 10, 60);
            state.Scale = 1;
            state.color = CharcterColor.White;
            var filler = new List<CharacterObject>();
            // Generate returns null once no character is free, so the loop stops with every slot
            // in use. The fillers are kept so they can be destroyed later.
            for (CharacterObject o = Task.CharaManager.Generate(ref state); o != null; o = Task.CharaManager.Generate(ref state))
            {
                filler.Add(o);
            }

            Hold(Buttons.A, 3);
            Frames(2);
            // Holding A for three frames makes no shot while the pool is full.
            Assert.Empty(Objects(CharacterType.Shot));
            CreateGroup(Moving(CharacterDetailesType.Enemy_s1, 20, -20, 0));
            Frames(2);
            // CreateGroup still reports success, but its enemy is not placed.
            Assert.Null(At(20, -20));

            filler.ForEach(o => o.ChangeState(CharacterStateType.Destroy));
            // Destroying the fillers frees slots: the waiting enemy appears within 300 frames, and
            // a shot can now be made as well.
            Assert.True(Until(() => At(20, -20) != null, 300));
            Hold(Buttons.A, 3);
            Assert.Single(Objects(CharacterType.Shot));
        }
    }
}
