using System.Collections.Generic;

namespace OctagonLibrary.UI
{
    /// <summary>
    /// ノードのタイプ定義
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// そのままのノード(フレーム、デバッグ用)
        /// </summary>
        Custom,

        /// <summary>
        /// カウンター
        /// </summary>
        Counter,
        /// <summary>
        /// 画像
        /// </summary>
        Image,
        /// <summary>
        /// スキン
        /// </summary>
        Skin,
        /// <summary>
        /// テキスト
        /// </summary>
        Text,
        /// <summary>
        /// 9G
        /// </summary>
        NineGrid,
        /// <summary>
        /// ボタン
        /// </summary>
        Button,
        /// <summary>
        /// リスト
        /// </summary>
        List,
        /// <summary>
        /// セレクトボックス
        /// </summary>
        SelectBox,
        /// <summary>
        /// プログレスバー
        /// </summary>
        ProgressBar,
        /// <summary>
        /// スクロールバー
        /// </summary>
        ScrollBar,
        /// <summary>
        /// スクロールエンド
        /// </summary>
        ScrollEnd,
        /// <summary>
        /// カーソル
        /// </summary>
        Cursor,
        /// <summary>
        /// 画像ハンドラプレゼンター
        /// </summary>
        ImagePresenter,
        /// <summary>
        /// リソースからのテキスト
        /// </summary>
        LocalizedText,
    }
}
