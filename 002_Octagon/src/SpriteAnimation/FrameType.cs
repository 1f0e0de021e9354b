/*
 * Parts has value 0 and is the default for an unset field.
 */
namespace OctagonLibrary.SpriteAnimation
{
    /// <summary>
    /// フレーム要素の形式
    /// </summary>
    public enum FrameType
    {
        Parts,
        Particle,
    }
}
