/*
 * Lets the content pipeline load SpriteAnimationData by handing the whole stream to that type's
 * own constructor.
 */
using Microsoft.Xna.Framework.Content;


namespace OctagonLibrary.SpriteAnimation
{
    public class SpriteAnimationTypeReader : ContentTypeReader<SpriteAnimationData>
    {
        /// <summary>
        /// 生成
        /// </summary>
        /// <param name="input">読み込み</param>
        /// <param name="existingInstance">読み込み先</param>
        /// <returns>読み込んだインスタンス</returns>
        protected override SpriteAnimationData Read(ContentReader input, SpriteAnimationData existingInstance)
        {
            // existingInstance is ignored and a fresh object is built every time.
            SpriteAnimationData instance = new SpriteAnimationData(input);

            return instance;
        }
    }
}
