namespace Bratavan.AutoAuthCode
{
    /// <summary>
    /// 布局方式
    /// </summary>
    public enum LayoutDirections
    {
        /// <summary>
        /// Direction in which the code's characters are laid out.
        /// </summary>
        Horizontal = 0,
        Vertical = 1
    }
}
