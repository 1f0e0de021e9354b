/*
 * Declares plain data objects for a stage script: triggers, a family of commands, enemy groups and
 * enemy placements. Every command derives from StageCommand and carries its kind in Type. Each
 * subclass adds only the parameters that kind needs, so consumers must cast by Type to reach them.
 * None of these types contain logic.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using OctagonLibrary.Character;

namespace OctagonLibrary.Stage
{
    /// <summary>
    /// Condition record used by EnemyGroup.Success and Fail: a trigger kind and a time, plus flags
    /// named for ending or resetting the stage.
    /// </summary>
    public class StageTrigger
    {
        public StageTriggerType Type;
        public int Time;
        public bool isStageEnd;
        public bool isReset;
    }

    /// <summary>
    /// Base type for every command. Type is the only field shared by all of them.
    /// </summary>
    public class StageCommand
    {
        public StageCommandType Type;
    }

    public class StageCommand_RotField : StageCommand
    {
        public int count;
    }

    public class StageCommand_Fade : StageCommand
    {
        public int start;
        public int end;
        public int time;
    }

    public class StageCommand_PadLock : StageCommand
    {
        public bool flag;
    }
    public class StageCommand_Player : StageCommand
    {
        public int index;
        public Vector3 Position;
    }

    public class StageCommand_BossCamMode : StageCommand
    {
        public bool flag;
    }

    public class StageCommand_CreateGroup : StageCommand
    {
        public int Id;
    }

    /// <summary>
    /// Carries a trigger kind, a count and a jump index. StageCommand_EndLoop carries an index of
    /// its own.
    /// </summary>
    public class StageCommand_CheckLoop : StageCommand
    {
        public StageTriggerType Trigger;
        public int Count;
        public int JumpIndex;
    }

    public class StageCommand_EndLoop : StageCommand
    {
        public int Index;
    }

    public class StageCommand_UIEffect : StageCommand
    {
        public int ID;
    }

    public class StageCommand_BGM : StageCommand
    {
        public int ID;
    }

    public class StageCommand_Color : StageCommand
    {
        public Vector3 color;
        public int Time;
    }

    public class StageCommand_Wait : StageCommand
    {
         public int Time;
    }

    /// <summary>
    /// StageCommand_Clear and StageCommand_FieldBreak carry no data, so Type alone identifies them.
    /// </summary>
    public class StageCommand_Clear : StageCommand
    {

    }

    public class StageCommand_FieldBreak : StageCommand
    {
        
    }

    public class StageCommand_SetText : StageCommand
    {
        public int Line; //テキスト行
        public string Text;
        public float Scale;
    }



    /// <summary>
    /// Success, Fail and EnemyList are created with each instance, so a new group never has null
    /// triggers or a null list.
    /// </summary>
    public class EnemyGroup
    {
        public string Id;
        public int StartTime;
        public int MaxView;
        public bool Block;
        public string Link;
        public StageTrigger Success = new StageTrigger();
        public StageTrigger Fail = new StageTrigger();
        public List<Enemy> EnemyList = new List<Enemy>();
        
    }

    /// <summary>
    /// Placement and spawn settings for one enemy. CoreColorList is always created empty, even when
    /// Core is false.
    /// </summary>
    public class Enemy
    {
        public CharacterType ObjectType;
        public CharacterDetailesType Type;
        public string Id;
        public float X;
        public float Y;
        public float Z;
        public float Angle;
        public float Speed;
        public float Scale;
        public int Start;
        public int block;
        public int Revival;
        public bool Core;
        public List<CharcterColor> CoreColorList = new List<CharcterColor>();
        public bool Frame;
        public bool Link;
        public string NameLink;

    }

}
