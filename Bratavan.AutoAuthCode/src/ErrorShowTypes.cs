namespace Bratavan.AutoAuthCode
{
    /// <summary>
    /// 发生错误时的提示方式
    /// </summary>
    public enum ErrorShowTypes
    {
        /// <summary>
        /// 图像右边进行提示
        /// </summary>
        ImageOnRight = 0,

        /// <summary>
        /// 以弹出框进行提示
        /// </summary>
        AlertMessage = 1,

        /// <summary>
        /// 图像右边提示加弹出框提示
        /// </summary>
        ImageAndAlert = 2,

        /// <summary>
        /// 不进行提示
        /// </summary>
        None = 3
    }
}
