namespace Client.Controls
{
    /// <summary>
    /// 图片处理的方式
    /// </summary>
    public enum ThumbnailMode
    {
        /// <summary>
        /// HW, H, W and Cut are the ways an image is scaled or cropped into a thumbnail.
        /// </summary>
        HW, H, W, Cut
    }
}
