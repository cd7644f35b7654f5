namespace Bratavan.AutoAuthCode
{
    /// <summary>
    /// 布局方式
    /// </summary>
    public enum LayoutDirections
    {
        /// <summary>
        /// The text box, the image and the change-image text side by side; Vertical stacks them.
        /// </summary>
        Horizontal = 0,
        Vertical = 1
    }
}
