/*
 * Lists stage command kinds; values run in declaration order from CreateGroup = 0, so inserting a
 * member shifts every later value.
 */
namespace OctagonLibrary.Stage
{
    /// <summary>
    /// ステージのコマンドタイプを定義
    /// </summary>
    public enum StageCommandType
    {
        CreateGroup,
        CheckLoop,
        EndLoop,
        RotField,
        BossCamMode,
        Effect,
        BGM,
        ColorChange,
        Wait,
        Clear,
        Fade,
        Camera,
        PadLock,
        Player,
        FieldBreak,
        SetText,
    }
}
