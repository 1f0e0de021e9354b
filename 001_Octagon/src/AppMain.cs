using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using OctagonLibrary.UI;

namespace Octagon
{
    /// <summary>
    /// SE定義クラス
    /// </summary>
    public enum OctSE
    {
        /// <summary>
        /// Script BGM command IDs are cast straight to OctSE, so the ordinal order matters;
        /// reordering or inserting members changes which sound a script plays. New members go at
        /// the end.
        /// </summary>
        bgm_00,
        bgm_01,
        bgm_02,
        bgm_13,
        bgm_04,
        bgm_05,
        bgm_06,
        bgm_07,
        bgm_08,
        bgm_09,
        bgm_10,
        bgm_11,
        bgm_12,
        Refrect,
        crash_01,
        crash_02,
        crash_03,
        crash_04,
        crash_05,
        Damage,
        Generate,
        bom05,
        buble01,
        gun10,
        hit14,
        loop000,
        loop001,
        noise08,
        power04,
        push03,
        push10,
        push13,
        push40,
        push41,
        puu13,
        puu14,
        puu15,
        puu29,
        puu81,
        pyoro08,
        pyoro17,
        warp00,

        Game_Clear,
        Game_Over,
        start_push,

        voice_gamestart,

        glass_clash,
        splash02,
    }
    public enum OctSEVar
    {
        ComboBonus,
    }
    /// <summary>
    /// 遊び方
    /// </summary>
    public enum GamePlayMode
    {
        /// <summary>
        /// なし
        /// </summary>
        Unknown,
        /// <summary>
        /// １人プレイ
        /// </summary>
        Single,
        /// <summary>
        /// ２人プレイ
        /// </summary>
        Multi,
        /// <summary>
        /// ２人プレイＬＡＮ対戦
        /// </summary>
        MultiLAN,
        /// <summary>
        /// ２人プレイＬｉｖｅ対戦
        /// </summary>
        MultiLive,
    }
    /// <summary>
    /// An accepted invite sets Client together with GamePlayMode.MultiLive.
    /// </summary>
    public enum SessionMode
    {
        /// <summary>
        /// セッション無し
        /// </summary>
        Unknown,

        /// <summary>
        /// 一人だよー
        /// </summary>
        Local_1P,
        /// <summary>
        /// 二人だよー
        /// </summary>
        Local_2P,
        /// <summary>
        /// サーバーを建てます
        /// </summary>
        Server,
        /// <summary>
        /// 接続します
        /// </summary>
        Client,
    }
    /// <summary>
    /// セッションオプション
    /// </summary>
    public struct SessionOption
    {
        /// <summary>
        /// 招待による接続か
        /// </summary>
        public bool isInvite;
    }
    /// <summary>
    /// 操作モード
    /// </summary>
    public enum ControlMode
    {
        /// <summary>
        /// ＡＢＸＹボタンタイプ
        /// </summary>
        Type_A,
        /// <summary>
        /// 弾丸制御方式
        /// </summary>
        Type_B,
    }
    /// <summary>
    /// 画面ID
    /// </summary>
    public enum SceneID
    {
        /// <summary>
        /// Scenes store (int)SceneID and GameMain casts it back, so these ordinals identify scenes.
        /// Every member needs a case in GameMain.ChangeNextScene or no scene is created.
        /// </summary>
        RootMenu,       // ルートメニュー
        Title,          // タイトル
        PlayGame,       // ゲーム中
        GameOver,       // ゲームオーバー
        Score,          // ハイスコア
        Cledit,         // おまけのメニュー
    }
    /// <summary>
    /// スコアデータ
    /// </summary>
    public struct ScoreData
    {
        /// <summary>
        /// スコア
        /// </summary>
        public int Score;
        /// <summary>
        /// 連鎖回数
        /// </summary>
        public int MaxChain;
        /// <summary>
        /// 何面でゲームオーバー
        /// </summary>
        public int Stage;
        /// <summary>
        /// 名前
        /// </summary>
        public string GamerTag;
    }
    /// <summary>
    /// セーブデータ
    /// </summary>
    [Serializable]
    public struct OctagonSaveData
    {
        /// <summary>
        /// スコア
        /// </summary>
        public ScoreData[] ScoreList;
    }
    /// <summary>
    /// ルートメニューのエントリー
    /// </summary>
    public enum RootMenuEntry
    {
        Title,      // タイトル
        PlayGame,   // 一人プレイ
        GameOver,   // ゲームオーバー
        PlayGame2p, // 二人プレイ
        Network,    // ネットワーク対戦
        Score,      // ハイスコア
        Cledit,     // スタッフロール
    }
    /// <summary>
    /// パケット識別子
    /// </summary>
    public enum GamePacketType
    {
        //!< ステージ状態
        StageCommand,
        //!< シールドゲージ
        ShieldGauge,
        //!< 画面要素表示
        SyncUI,

        //!< シールドの値
        UpdateShield,
        //!< シールドリミット値
        UpdateShieldRemit,

        //!< オブジェクト生成
        GenerateObj,
        //!< オブジェクト更新
        UpdateObj,
        //!< オブジェクト拡張更新
        UpdateObjEx,

        //!< 射撃
        ShotLaunch,

        //!< リモートプレイヤーオブジェクト
        UpdateRemoto,
        //!< 制御状態
        UpdateState,

        //!< 無敵
        SetInvin,
        //!< ポーズ
        SetPause,

        //!< オブジェクト強制破棄
        DeleteObj,
        //!< ステージ終了
        StageEnd,


        SetTimer,

        StopTimer,

        // COLOR COMBOゲージ同期
        SyncCombo,

        // コンティニュー画面同期
        Continue,

        /// <summary>
        /// Add new packet types after this member so existing members keep their numeric values.
        /// </summary>
        MaxChain,
    }
}
