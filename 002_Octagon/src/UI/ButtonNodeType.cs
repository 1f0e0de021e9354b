/*
 * None is 0, the value an unset button type holds.
 */
namespace OctagonLibrary.UI
{
    /// <summary>
    /// ボタンタイプ
    /// </summary>
    public enum ButtonNodeType
    {
        None,
        Navigation,
        Back,
        Check,
    }
}
