namespace OctagonLibrary.UI
{
    /// <summary>
    /// よく使う名前付きフレームを識別する名前のEnum
    /// </summary>
    public enum NamedFramePresetType
    {
        /// <summary>
        /// Numbered by order, so inserting a member shifts the value of every later one.
        /// </summary>
        Normal, //通常表示
        Push,   //押した瞬間
        Press,  //押している間
        InFocus,//フォーカス開始
        Focus,  //フォーカス時の挙動
        OutFocus,   //フォーカス終了時
        Disable,    //ディセーブル時
        TransFrom,  //遷移開始
        TransTo,    //遷移効果
        TransBackFrom,  //戻り遷移開始
        TransBackTo,    //戻り遷移
    }
}
