/*
 * Plain container for in-game option choices: three mode values, several flags, a record value
 * that starts at -1, a save flag that starts true, and two-slot arrays for per-player info and
 * gamer tags.
 */
using System;
using Microsoft.Xna.Framework;

namespace Octagon
{
    /// <summary>
    /// インゲームオプション定義
    /// </summary>
    public class GameOption
    {
        public GamePlayMode playMode;
        public SessionMode sessionMode;
        public ControlMode controlMode;

        public bool isInvite;
        public bool movegametoscore;
        public bool viewTipes;

        public int newrecord = -1;
        public int needGamePad = 0;

        public bool isSave = true;

        /// <summary>
        /// Both slots start null, so a GamerInfo must be assigned before its Index or TagName is
        /// read.
        /// </summary>
        public GamerInfo[] Player = new GamerInfo[2];

        public string[] GamerTag = new string[2];
    }

    /// <summary>
    /// プレイヤーインデックスとゲーマー名
    /// </summary>
    public class GamerInfo
    {
        public PlayerIndex Index;
        public string TagName;

        /// <summary>
        /// インデックスを入力
        /// </summary>
        /// <param name="index">インデックス</param>
        public GamerInfo(PlayerIndex index)
        {
            this.Index = index;
        }
    }
}
