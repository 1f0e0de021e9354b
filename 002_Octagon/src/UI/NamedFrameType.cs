namespace OctagonLibrary.UI
{
    /// <summary>
    /// 名前付きフレームのタイプ指定
    /// </summary>
    public enum NamedFrameType
    {
        /// <summary>
        /// Play is 0, so an unset NamedFrameType field reads as Play.
        /// </summary>
        Play,           //再生したままジャンプ
        Stop,           //停止してジャンプ
        Jump,           //再生したままジャンプ
        JumpandPlay,    //ジャンプして再生
        JumpandStop,    //ジャンプして停止
    }
}
