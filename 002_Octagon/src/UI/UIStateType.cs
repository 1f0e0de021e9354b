/*
 * Lists UI states in declaration order from Normal = 0, so an unset state reads as Normal.
 */
namespace OctagonLibrary.UI
{
    /// <summary>
    /// UIの状態定義
    /// </summary>
    public enum UIStateType
    {
        Normal,
        InFocus,
        Focus,
        OutFocus,
        Push,
        Press,
        Release,
        Disable,
        TransFrom,
        TransTo,
        TransBackFrom,
        TransBackTo,
    }
}
