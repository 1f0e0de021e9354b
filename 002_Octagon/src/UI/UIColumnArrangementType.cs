namespace OctagonLibrary.UI
{
    public enum UIColumnArrangementType
    {
        /// <summary>
        /// None is 0 and is what an unset field holds.
        /// </summary>
        None,   //なし
        Up,     //上
        Center, //中央
        Buttom, //下
    }
}
