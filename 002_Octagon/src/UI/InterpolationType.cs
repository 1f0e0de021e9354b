namespace OctagonLibrary.UI
{
    public enum InterpolationType
    {
        /// <summary>
        /// None is 0 and is what an unset field holds.
        /// </summary>
        None,//ない
        Liner,//直線補間
        Spline,//スプライン補間
    }
}
