/*
 * Enumerations used by the character data and its behavior settings. Their integer values follow
 * declaration order from zero, so inserting a member shifts every later value, while XML
 * attributes refer to members by name, so renaming a member breaks data that uses the old name.
 * The members named MaxSize sit last, and so their value equals the count of members before them.
 */
using System;

namespace OctagonLibrary.Character
{
    /// <summary>
    /// キャラクタタイプ
    /// </summary>
    public enum CharacterType
    {
        Player,
        Shot,
        Enemy,
        Bom,
        Object,
        Powerup,
        ShotExplosion,
        ShotLaser,
        /// <summary>
        /// Value 8, the number of character types declared above it.
        /// </summary>
        MaxSize,
    }

    /// <summary>
    /// ヒットの範囲タイプ
    /// </summary>
    public enum HitType
    {
        /// <summary>
        /// Value 0, so a hit whose Type attribute is missing is a sphere.
        /// </summary>
        Sphere,
        Box,
    }

    /// <summary>
    /// ショットの挙動のタイプ
    /// </summary>
    public enum ShotBehavior
    {
        /// <summary>
        /// Value 0, the shot behavior a character gets when ShotType is not given.
        /// </summary>
        Pass,
        Reflect,
        Flow
    }

    /// <summary>
    /// キャラクターの詳細タイプ
    /// </summary>
    public enum CharacterDetailesType
    {
        Player1,
        Player2,
        Shot,
        Enemy_s1,
        Enemy_s2,
        Enemy_s3,
        Enemy_s4,
        Enemy_s4_2,
        Enemy_s5,
        Enemy_t1,
        Enemy_t2,
        Enemy_t3,
        Enemy_t4,
        Enemy_t5,
        Enemy_c1s,
        Enemy_c1,
        Enemy_c2,
        Enemy_c3,
        Enemy_c4,
        Enemy_c5,
        Enemy_i1,
        Enemy_i2,
        Boss1,
        Boss1_Core1,
        Boss1_Core2,
        Boss1_Core3,
        Boss2,
        Boss2_Core1,
        Boss2_Core2,
        Boss2_Core3,
        Boss3,
        Boss3_Core1,
        Boss3_Core2,
        Boss3_Core3,
        Boss3_Core4,
        Boss4,
        Boss4_Core1,
        Boss4_Core2,
        Boss4_Core3,
        Boss4_Core4,
        Boss5,
        Boss5_Core1,
        Boss5_Core2,
        Boss5_Core3,
        Boss5_Core4,
        Boss6,
        Boss6_Core1,
        Boss6_Core2,
        Boss6_Core3,
        Boss6_Core4,
        Boss6_Core5,
        Boss6_Core6,
        Boss6_Core7,
        Boss6_Core8,
        Boss6_Core9,
        Boss6_Core10,
        Boss6_Core11,
        Boss6_Core12,
        Boss6_Core13,
        Bom,
        Object1,
        Object2,
        Object3,
        Object4,
        Object5,
        Object6,
        Object7,
        Object8,
        Object9,
        Object10,
        BOS_ELLUSION,
        EnemyCore7,
        /// <summary>
        /// Value 72, one past EnemyCore7, counting every detail type above it.
        /// </summary>
        MaxSize
    }

    /// <summary>
    /// キャラクターのパーツの種類
    /// </summary>
    public enum CharacterPartsType
    {
        Core,
        Shield,
        Wall,
        /// <summary>
        /// Value 3, after Core, Shield and Wall.
        /// </summary>
        MaxSize,
    }

    /// <summary>
    /// キャラクターの状態の種類
    /// </summary>
    public enum CharacterStateType
    {
        Entrance,
        Action,
        Leave,
        Destroy,
        RevivalWait,
        Revival,
    }

    /// <summary>
    /// カラータイプ
    /// </summary>
    public enum CharcterColor
    {
        Default,
        Green,
        Red,
        Blue,
        Yellow,
        White,
        Black,
        Random,
        Link
    }

    /// <summary>
    /// キャラクタのAI挙動のプリセットのタイプ
    /// </summary>
    public enum CharacterAIType
    {
        /// <summary>
        /// Value 0, the preset a behavior gets when Preset is missing.
        /// </summary>
        Default,
        Boss1,
        Enemy_Serch,
        Enemy_Path,
        Bore,
        Revival,
        /// <summary>
        /// Value 6, the count of presets declared above it.
        /// </summary>
        MaxSize,
    }
}
