/*
 * These tests load assets from the TestContent folder through a fresh ContentManager from
 * LibraryTest. They check that each reader fills its objects: localized text under different
 * cultures, the stage script and stage list, character data, a sprite animation and an animated
 * model. Indexes and casts follow the layout of those test assets, so changing an asset means
 * changing the matching test.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OctagonLibrary.Character;
using OctagonLibrary.Graphics;
using OctagonLibrary.SpriteAnimation;
using OctagonLibrary.Stage;
using OctagonLibrary.Text;
using Xunit;

namespace Octagon.Tests.Library
{
    public class ContentTests
    {
        LocalizedTextDictionary LoadText(string culture)
        {
            // Saves the current culture so it can be restored afterwards.
            CultureInfo before = CultureInfo.CurrentCulture;
            // The text list picks its language from CurrentCulture when it loads, so the culture
            // is switched just for the Load call.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                return LibraryTest.Content().Load<LocalizedTextDictionary>("Text/Textlist");
            }
            finally
            {
                // Restored in finally, so a failing Load does not leave later tests under the
                // wrong culture.
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void TheTextListPicksTheCulturesLanguageElseTheDefaultAndLoadsItsFont()
        {
            // ja-JP has its own text.
            Assert.Equal("スタート", LoadText("ja-JP")["start"]);
            // fr-FR has no text of its own, so the default English text is used.
            LocalizedTextDictionary text = LoadText("fr-FR");
            Assert.Equal("Start game", text["start"]);
            Assert.Equal(24, text.Font.LineSpacing);
            // With the test font, "Exit" measures 12 * 4 + 3 = 51 wide and 20 high.
            Assert.Equal(new Vector2(12 * 4 + 3, 20), text.Font.MeasureString("Exit"));
        }

        [Fact]
        public void SettingATextThroughTheIndexerReplacesIt()
        {
            LocalizedTextDictionary text = LoadText("fr-FR");
            // The indexer's setter replaces the loaded text in this dictionary.
            text["start"] = "Play";
            Assert.Equal("Play", text["start"]);
        }

        [Fact]
        public void TheStageScriptHoldsItsGroupsAndEveryCommandType()
        {
            StageScriptData stage = LibraryTest.Content().Load<StageScriptData>("Stage/Script");

            Assert.Equal("model/field", stage.FieldName);
            Assert.Null(stage.SurfaceName);
            // Group 1 links to Group1. It fails when its time of 60000 runs out and ends the stage
            // when it succeeds.
            EnemyGroup boss = stage.EnemyGroups[1];
            Assert.Equal("Group1", boss.Link);
            Assert.Equal(StageTriggerType.TimeOver, boss.Fail.Type);
            Assert.Equal(60000, boss.Fail.Time);
            Assert.True(boss.Success.isStageEnd);
            // The second enemy of group 0 links to "e1" and keeps its core colours in order: Blue,
            // then Random.
            Enemy linked = stage.EnemyGroups[0].EnemyList[1];
            Assert.Equal(CharacterDetailesType.Enemy_s2, linked.Type);
            Assert.Equal("e1", linked.NameLink);
            Assert.Equal(new[] { CharcterColor.Blue, CharcterColor.Random }, linked.CoreColorList);

            // All 15 commands load, none of them null. The casts below throw InvalidCastException
            // if the script's command order changes.
            Assert.Equal(15, stage.Commands.Length);
            Assert.All(stage.Commands, command => Assert.NotNull(command));
            var loop = (StageCommand_CheckLoop)stage.Commands[1];
            Assert.Equal(3, loop.Count);
            Assert.Equal(new Vector3(0.5f, 0.25f, 1), ((StageCommand_Color)stage.Commands[7]).color);
            Assert.Equal("Stage 1", ((StageCommand_SetText)stage.Commands[11]).Text);
            Assert.Equal(new Vector3(5, 0, -5), ((StageCommand_Player)stage.Commands[14]).Position);
        }

        [Fact]
        public void TheStageListHoldsTheStartAndTheStages()
        {
            StageList list = LibraryTest.Content().Load<StageList>("Stage/StageList");
            // The list names its start stage.
            Assert.Equal("Stage1", list.Start);
            Assert.Equal("Stage/Stage2", list.StageDefList[1].AssetName);
            // The first stage has no Fail entry, so Fail is null.
            Assert.Null(list.StageDefList[0].Fail);
        }

        [Fact]
        public void CharacterDataIsReadPartByPart()
        {
            CharacterData[] data = LibraryTest.Content().Load<CharacterData[]>("charadef");

            // The first entry is the player, and it has no Behavior.
            Assert.Equal(CharacterDetailesType.Player1, data[0].Detailes);
            Assert.Null(data[0].Behavior);
            Assert.Equal(HitType.Sphere, data[0].Parts[0].Hit[0].Type);
            CharacterData enemy = data[1];
            // The second entry is an enemy. Each part of its behaviour, effect and parts is
            // checked to be read.
            Assert.Equal(ShotBehavior.Reflect, enemy.ShotType);
            Assert.Equal(CharacterAIType.Enemy_Serch, enemy.Behavior.Preset);
            Assert.Equal(30, enemy.Behavior.Serch.Radius);
            Assert.Equal(3, enemy.Behavior.Segment.Count);
            Assert.Equal("path1", enemy.Behavior.Path.Animation);
            Assert.Equal(500, enemy.Behavior.Wait.Time);
            Assert.Equal("fieldBreak", enemy.Effect.Destroy.Animation);
            Assert.Equal(45, enemy.Parts[0].Transform.Angle);
            Assert.Equal(1, enemy.Parts[0].Hit[0].Max.Z);
            Assert.Equal("root", enemy.Parts[0].Animation.Bone);
        }

        [Fact]
        public void ASpriteAnimationPlaysItsFramesInTimeAndEnds()
        {
            SpriteAnimationData data = LibraryTest.Content().Load<SpriteAnimationData>("effect/Animation");
            var effect = new SpriteEffect();
            // Setting a Sequence makes the effect read its frames from that sequence.
            effect.Sequence = data.Sequence["fieldBreak"];

            var parts = (PartsFrame)effect.CurrentFrame[0];
            Assert.Equal(new Vector2(0.5f, 0.5f), parts.Parts.Origin);
            Assert.Equal(0.25f, parts.Parts.X);
            // At 150 the current frame is a particle frame.
            effect.Timer = 150;
            var particle = (ParticleFrame)effect.CurrentFrame[0];
            Assert.Equal(8, particle.Particle.count);
            effect.Timer = 250;
            // At 250 the sequence has ended, so CurrentFrame is null.
            Assert.Null(effect.CurrentFrame);
        }

        [Fact]
        public void AModelsAnimationInterpolatesBetweenKeys()
        {
            Model model = LibraryTest.Content().Load<Model>("model/Anim");
            // The animation clips come from the model's Tag, which must hold AnimationData.
            AnimationClip clip = ((AnimationData)model.Tag).AnimationClips["move"];
            // Decompose is called before GetTransform is used below.
            clip.Decompose();

            Matrix[] bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bones);
            // M42 is the Y translation, so bone 1 sits 2 up in absolute terms.
            Assert.Equal(2, bones[1].M42);
            Assert.Same(model.Bones[1], model.Meshes[0].ParentBone);
            Assert.Equal(new Vector3(1, 1, 1), ((BasicEffect)model.Meshes[0].MeshParts[0].Effect).DiffuseColor);
            Matrix half = clip.Keyframeset["arm"].GetTransform(TimeSpan.FromMilliseconds(250));
            // At 250 ms the arm's X translation is interpolated between its keys, and it must come
            // to 2.5 to three decimals.
            Assert.Equal(2.5f, half.M41, 3);
        }

    }
}
