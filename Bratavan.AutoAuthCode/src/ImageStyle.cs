/*
 * Holds the colours, font size and pixel size used to draw the code image, and converts them to
 * and from one text line so a property grid can show and edit them. ImageStyleTypeConver writes an
 * ImageStyle as comma-separated Key=Value pairs and parses such a line into a fresh ImageStyle.
 * Keys missing from the line keep the defaults set in the field initialisers. Width and Height
 * have no fields of their own; both read and replace imgSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;

namespace Bratavan.AutoAuthCode
{
    /// <summary>
    /// 图片样式类
    /// </summary>
    [Serializable]
    public class ImageStyle
    {

        [DefaultValue("GreenYellow"), Category("外观扩展"),
            Bindable(false), Description("图片噪声颜色"), Localizable(false), NotifyParentProperty(true)]
        public Color ImgNoiseColor
        {
            get { return imgNoiseColor; }
            set { imgNoiseColor = value; }
        }

        [DefaultValue("White"), Category("外观扩展"),
           Bindable(false), Description("图片背景色"), Localizable(false), NotifyParentProperty(true)]
        public Color ImgBgColor
        {
            get { return imgBgColor; }
            set { imgBgColor = value; }
        }

        [DefaultValue("DeepSkyBlue"), Category("外观扩展"),
            Bindable(false), Description("图片边框颜色"), Localizable(false), NotifyParentProperty(true)]
        public Color ImgBorderColor
        {
            get { return imgBorderColor; }
            set { imgBorderColor = value; }
        }

        [DefaultValue("DeepSkyBlue"), Category("外观扩展"),
            Bindable(false), Description("文本颜色1"), Localizable(false), NotifyParentProperty(true)]
        public Color TextColor1
        {
            get { return textColor1; }
            set { textColor1 = value; }
        }

        [DefaultValue("BlueViolet"), Category("外观扩展"),
            Bindable(false), Description("文本颜色2(如果文本为单色则无效)"), Localizable(false), NotifyParentProperty(true)]
        public Color TextColor2
        {
            get { return textColor2; }
            set { textColor2 = value; }
        }

        [DefaultValue(17), Category("外观扩展"),
          Bindable(false), Description("文本大小,以磅值为单位,验证码图像大小根据此而变化)"),
          Localizable(false), NotifyParentProperty(true)]
        public int TextFontSize
        {
            get { return textFontSize; }
            set { textFontSize = value; }
        }

        /// <summary>
        /// These initial values match the DefaultValue attributes above, so a new ImageStyle and a
        /// parsed line without these keys give the same colours.
        /// </summary>
        private Color imgBgColor = Color.White, imgNoiseColor = Color.GreenYellow, imgBorderColor = Color.DeepSkyBlue;
        private Color textColor1 = Color.DeepSkyBlue, textColor2 = Color.BlueViolet;
        /// <summary>
        /// Matches the DefaultValue(17) on TextFontSize.
        /// </summary>
        private int textFontSize = 17;
        /// <summary>
        /// Size.Empty is 0 by 0, matching the DefaultValue(0) on Width and Height.
        /// </summary>
        private Size imgSize = Size.Empty;

        /// <summary>
        /// Hidden from the property grid, where the size is edited through Width and Height
        /// instead.
        /// </summary>
        [Bindable(false), Category("外观扩展"), Description("验证码图像大小,以像素(pix)为单位，如果TextFontSize指定的大小大于该值，则图像大小为TextFontSize指定的大小"),
           Browsable(false), Localizable(false), NotifyParentProperty(true)]
        public Size ImgSize
        {
            get { return imgSize; }
            set { imgSize = value; }
        }

        [DefaultValue(0), Bindable(false), Category("外观扩展"),
           NotifyParentProperty(true), Description("验证码图像大小的宽度,以像素(pix)为单位，如果TextFontSize指定的大小大于该值，则图像大小为TextFontSize指定的大小")]
        public int Width
        {
            get { return imgSize.Width; }
            // Builds a new Size that keeps the current height, so setting Width to 80 on 0x30
            // gives 80x30.
            set { imgSize = new Size (value, imgSize.Height); }
        }

        [DefaultValue(0), Bindable(false), Category("外观扩展"),
          NotifyParentProperty(true), Description("验证码图像大小的高度,以像素(pix)为单位，如果TextFontSize指定的大小大于该值，则图像大小为TextFontSize指定的大小")]
        public int Height
        {
            get { return imgSize.Height; }
            // Keeps the current width, so Width and Height can be set in either order.
            set { imgSize = new Size(imgSize.Width,value); }
        }        
    }

    /// <summary>
    /// ImageStyle的类型转换器，增强属性框的显示
    /// </summary>
    public class ImageStyleTypeConver : ExpandableObjectConverter
    {
        /// <summary>
        /// 是否允许由指定类型转换（为让属性框能编辑，必须要实现）
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepting string is what lets the grid take typed text and pass it to ConvertFrom.
            if (sourceType == typeof(string)) return true;

            return base.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// 是否允许转换为指定类型
        /// </summary>
        /// <param name="context"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string)) return true;

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// 转换值为特定类型
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            
            // Starts from defaults, so a null or non-string value returns an all-default
            // ImageStyle.
            ImageStyle imgStyle = new ImageStyle ();
            Dictionary<string, string> dic = new Dictionary<string,string> ();

            if (value != null && value is string)
            {
                string val = value as string;
                // Empty entries are dropped, so "Width=80,,Height=30" yields two pairs.
                string[] arrKeyValue =val.Split (new string[]{","}, StringSplitOptions.RemoveEmptyEntries );

                for (int i = 0; i < arrKeyValue.Length; i++)
                {
                    // Entries without '=' are skipped; the split is at the first '=', so the value
                    // keeps any later '='. A key given twice makes Add throw ArgumentException.
                    // Keys are matched case-sensitively and untrimmed, so " Width" with a leading
                    // space is stored but never read.
                    if (arrKeyValue[i].Contains("="))
                        dic.Add(arrKeyValue[i].Substring(0, arrKeyValue[i].IndexOf("=")),
                            arrKeyValue[i].Substring(arrKeyValue[i].IndexOf("=") + 1));
                }

                // Each key is applied only if present; unknown keys are ignored.
                if (dic.ContainsKey("ImgBgColor")) imgStyle.ImgBgColor = ToColor(dic["ImgBgColor"]);
                if (dic.ContainsKey("ImgBorderColor")) imgStyle.ImgBorderColor = ToColor(dic["ImgBorderColor"]);
                if (dic.ContainsKey("ImgNoiseColor")) imgStyle.ImgNoiseColor = ToColor(dic["ImgNoiseColor"]);

                if (dic.ContainsKey("TextColor1")) imgStyle.TextColor1 = ToColor(dic["TextColor1"]);
                if (dic.ContainsKey("TextColor2")) imgStyle.TextColor2 = ToColor(dic["TextColor2"]);
                // int.Parse throws FormatException when the text is not an integer, such as an
                // empty value after '='.
                if (dic.ContainsKey("TextFontSize")) imgStyle.TextFontSize = int.Parse(dic["TextFontSize"]);

                // Width is applied before Height; each keeps the other dimension, so both end up
                // set.
                if (dic.ContainsKey("Width")) imgStyle.Width = int.Parse(dic["Width"]);
                if (dic.ContainsKey("Height")) imgStyle.Height = int.Parse(dic["Height"]);

            }
            return imgStyle;
        }

        /// <summary>
        /// 转换值为指定类型
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Any non-null value that is not an ImageStyle throws here, whatever the destination
            // type.
            if (value != null && !(value is ImageStyle)) throw new Exception("错误的类型！");

            if (destinationType == typeof(string))
            {
                // An empty string parses back in ConvertFrom to a default ImageStyle.
                if (value == null) return string.Empty;

                ImageStyle imgStyle = value as ImageStyle;
                // Produces the same Key=Value list that ConvertFrom parses. A named colour writes
                // its known name and any other its ARGB value in hex, which ToColor maps back.
                // Width and Height are written separately rather than as ImgSize.
                return "ImgBgColor=" + imgStyle.ImgBgColor.Name
                    + ",ImgBorderColor=" + imgStyle.ImgBorderColor.Name
                    + ",ImgNoiseColor=" + imgStyle.ImgNoiseColor.Name
                    + ",TextColor1=" + imgStyle.TextColor1.Name
                    + ",TextColor2=" + imgStyle.TextColor2.Name
                    + ",TextFontSize=" + imgStyle.TextFontSize
                    + ",Width=" + imgStyle.Width
                    + ",Height=" + imgStyle.Height;
            }
            // Destinations other than string are left to ExpandableObjectConverter.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Maps text written by ConvertTo back to a Color. FromName is tried first; if the name is
        /// not a known colour and parses as hex, it is read as ARGB. For example "ff0000ff" parses
        /// to the int -16776961 and FromArgb gives opaque blue. Text that is neither keeps the
        /// FromName result.
        /// </summary>
        private static Color ToColor(string name)
        {
            int argb;
            Color color = Color.FromName(name);
            if (!color.IsKnownColor && int.TryParse(name, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
                color = Color.FromArgb(argb);
            return color;
        }
    }
}
