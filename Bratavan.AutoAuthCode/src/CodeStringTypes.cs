/*
 * Character kinds as bit flags whose values add, e.g. Number+UpperLetter=5.
 */
namespace Bratavan.AutoAuthCode
{
    /// <summary>
    ///  验证码类型 (对应数值相加)
    /// </summary>
    [System.Flags]
    public enum CodeStringTypes
    {
        UpperLetter=4,

        LowerLetter=2,

        Number=1
    }
}
