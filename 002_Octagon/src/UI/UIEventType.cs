namespace OctagonLibrary.UI
{
    public enum UIEventType
    {
        /// <summary>
        /// OnInput is 0, so an unset Type reads as OnInput. There is no separate "no event" value.
        /// </summary>
        OnInput,//キーイベント

        //名前付きフレームで対応のEvet
        OnInFocus,      //フォーカス
        OnOutFocus,     //フォーカス終了
        OnPush,         //押された瞬間
        OnPress,        //押されている
        OnRelease,      //はなされた
        OnTransFrom,    //遷移開始
        OnTransTo,      //遷移終了
        OnTransBackFrom,//バック遷移開始
        OnTransBackTo,  //バック遷移終了

        //ルート描画関連
        OnAnimetionStop,//アニメーションストップ
        OnAnimetionPlay,//アニメーション再生
        OnAnimetionLoop,//アニメーションルートに戻った、再生モードのジャンプ
        OnDisable,      //無効にした
        OnEnable,       //有効にした
    }
}
