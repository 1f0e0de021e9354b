namespace OctagonLibrary.UI
{
    public enum UIRowArrangementType
    {
        /// <summary>
        /// None is 0 and is what an unset field holds.
        /// </summary>
        None,   //なし
        Left,   //左
        Center, //中央
        Right,  //右
    }
}
