/*
 * None is 0, so an unset fill type keeps the original size.
 */
namespace OctagonLibrary.UI
{
    public enum ImgeFillType
    {
        None,//そのままの大きさで表示
        Fit,//画像………正しく表示
    }
}
