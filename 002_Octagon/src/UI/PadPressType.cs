/*
 * Lists pad button labels recorded with each event; None is 0, the value an unset field holds.
 */
namespace OctagonLibrary.UI
{
    /// <summary>
    /// 各イベントでバックアップするパッドのボタンラベル
    /// </summary>
    public enum PadPressType
    {
        None,
        A,
        B,
        X,
        Y,
        RShoulder,
        LShoulder,
        RTrigger,
        LTrigger,
        UP,
        DOWN,
        RIGHT,
        LEFT,
        AorStart,
        BorBack,
    }
}
