namespace Bratavan.AutoAuthCode
{
    /// <summary>
    ///  随机码图片类型
    /// </summary>
    public enum ImageTypes
    {
        /// <summary>
        /// 简单的随机噪点
        /// </summary>
        SimpleNoisePoint=0,

        /// <summary>
        /// 简单的随机噪线
        /// </summary>
        SimpleNoiseLine=1,

        /// <summary>
        /// 带网格的噪粒子背景
        /// </summary>
        GridBackground=2,
    }
}
