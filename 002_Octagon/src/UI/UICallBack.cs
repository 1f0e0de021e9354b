namespace OctagonLibrary.UI
{
    //コールバックの型宣言
    public delegate void UICallBack();
}
