/*
 * None has value 0, so an unset trigger field reads as None.
 */
namespace OctagonLibrary.Stage
{
    /// <summary>
    /// ステージ動作のトリガータイプを宣言
    /// </summary>
    public enum StageTriggerType
    {
        None,
        StageEnd,
        Counter,
        TimeOver,
        Destroy,
        Trigger,
    }
}
