/*
 * Up is 0, so an unset navigation direction reads as Up.
 */
namespace OctagonLibrary.UI
{
    public enum UINaviType
    {
        Up,
        Down,
        Left,
        Right,
        TabForward,
        TabBackForward,
    }
}
