using System;
using OctagonLibrary.Input;

namespace OctagonLibrary.UI
{
    /// <summary>
    /// 各イベント共通の引数
    /// </summary>
    public struct UIEventArg
    {
        /// <summary>
        /// イベントのタイプ
        /// </summary>
        public UIEventType Type;
        
        /// <summary>
        /// パッドの状態
        /// </summary>
        public PadTrigger padstate;

        /// <summary>
        /// 呼び出し元の実行を止める
        /// </summary>
        public bool IsProcessed;
    };
}
