using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using OctagonLibrary;
using OctagonLibrary.UI;
using OctagonLibrary.Character;

namespace Octagon.PlayGame
{
    /// <summary>
    /// エフェクトの種類
    /// </summary>
    public enum CharacterEffect
    {
        /// <summary>
        /// Effect_MAX stays last, so its value (9) equals the number of kinds above it. New kinds
        /// belong before it.
        /// </summary>
        Red,
        Green,
        Blue,
        Yellow,
        Move,
        Move_R,
        Move_G,
        Move_B,
        Move_Y,
        Effect_MAX,
    }
    /// <summary>
    /// ステージの状態
    /// </summary>
    public enum StageState
    {
        /// <summary>
        /// Idel is the zero value, so a StageState that is never assigned reads as Idel.
        /// </summary>
        Idel,
        Start,
        Active,
        End,
    }

    /// <summary>
    /// キャラクターマネージャービューへのインターフェイス
    /// </summary>
    public interface ICharacterManager
    {
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        void Update(GameTime gameTime);
        /// <summary>
        /// エフェクトによる描写
        /// </summary>
        /// <param name="gameTime">ゲーム時間</param>
        /// <param name="effect">エフェクト</param>
        /// <param name="cutunder">地面無しで描写</param>
        void Draw(GameTime gameTime, EffectBase effect, bool cutunder);
    }
}
