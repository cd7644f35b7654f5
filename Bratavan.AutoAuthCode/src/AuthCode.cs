/*
 * Renders a captcha as a text box, three status icons, a code image and an optional "next image"
 * link. The code is kept in session under the key textID, which is also the text box name and the
 * query-string key the image is fetched with. On an ordinary request, OnPreRender first records
 * whether the posted text matched the stored code, then stores a fresh random code. An image
 * request (query string holding textID) runs the same steps, so it gets a new code, which
 * WriteImage draws through BitmapProvide before ending the response. A request carrying ___command
 * skips code generation, and ParseAjaxCommand answers it against the stored code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
[assembly: WebResource("Bratavan.AutoAuthCode.script.js", "text/javascript")]
[assembly: WebResource("Bratavan.AutoAuthCode.loading.gif", "image/gif")]
[assembly: WebResource("Bratavan.AutoAuthCode.ok.jpg", "image/jpeg")]
[assembly: WebResource("Bratavan.AutoAuthCode.err.jpg", "image/jpeg")]
namespace Bratavan.AutoAuthCode
{

    /// <summary>
    /// 验证码控件
    /// </summary>
    [ToolboxData("<{0}:AuthCode runat=server></{0}:AuthCode>")]
    public class AuthCode : WebControl
    {
        /// <summary>
        /// session 保存键
        /// </summary>
        private string textID = "";

        /// <summary>
        /// 取验证码的字符串表的session保存键,若一设置,则SetID()方法无效
        /// 不输入则为 控件ID+分隔符（IDSeparator）+"codeText"
        /// </summary>
        private string Text
        {
            // Reads the stored code. It falls back to "1234" when the session has no entry or
            // reading the session throws, so callers always get a non-empty string.
            get
            {
                if (textID == "")
                    GetID();

                string text = "";
                try { text = (string)HttpContext.Current.Session[textID]; }
                catch { }
                return string.IsNullOrEmpty(text) ? "1234" : text;
            }
            // A failed session write is swallowed, so the code is simply not stored.
            set
            {
                if (textID == "")
                    GetID();
                try { HttpContext.Current.Session[textID] = value; }
                catch { }
            }
        }
        /// <summary>
        /// 获取验证文本和验证码是否匹配,该属性在已提交后调用才有效
        /// </summary>
        /// <value></value>
        /// <returns>验证文本和验证码是否匹配</returns>
        [Browsable(false)]
        public bool IsMatch
        {
            // Compares the form field named textID, which is the rendered text box, with the
            // stored code. Read before OnPreRender, the session still holds the code from the last
            // image or page request.
            get
            {
                if (textID == "") GetID();
                // GetID always sets a non-empty key, so this check only guards the string
                // comparisons below.
                if (textID == "") return false;
                if (HttpContext.Current.Session[textID] == null) return false;
                if (string.IsNullOrEmpty(HttpContext.Current.Session[textID].ToString())) return false;

                if (string.IsNullOrEmpty(HttpContext.Current.Request.Form[textID])) return false;
                // For example, "aB3x" matches "AB3X" only while IsMatchCase is false.
                if (IsMatchCase)
                    return HttpContext.Current.Request.Form[textID].ToString() == HttpContext.Current.Session[textID].ToString();
                else
                    return HttpContext.Current.Request.Form[textID].ToString().ToLower() == HttpContext.Current.Session[textID].ToString().ToLower();
            }
        }

        /// <summary>
        /// The IsMatch result captured in OnPreRender before the stored code is replaced. Both the
        /// alert script and the error icon read it.
        /// </summary>
        private bool isPostedMatch;

        /// <summary>
        /// Created once per control. The property below has no setter, and Content serialization
        /// makes the designer persist its sub-properties instead.
        /// </summary>
        private ImageStyle imageStyle = new ImageStyle();
        /// <summary>
        /// 验证码图像样式
        /// </summary>
        [Category("外观扩展")]
        [Description("验证码图像样式")]
        [TypeConverter(typeof(Bratavan.AutoAuthCode.ImageStyleTypeConver))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ImageStyle ImageStyle
        {
            get
            {
                return imageStyle;
            }
        }

        /// <summary>
        /// 文本输入框控件宽度
        /// </summary>
        [Category("外观扩展")]
        [Description("文本框控件宽度")]
        [DefaultValue("50px")]
        [Bindable(false)]
        [Localizable(false)]
        public Unit TextControlWidth
        {
            get
            {
                // Values live in ViewState, so a value set in markup or code survives postbacks.
                // Absent entries fall back to 50 pixels.
                return ViewState["TextControlWidth"] == null ? Unit.Pixel(50) : (Unit)ViewState["TextControlWidth"];
            }
            set
            {
                ViewState["TextControlWidth"] = value;
            }
        }

        /// <summary>
        /// 提示更换图片信息，该提示信息同时显示于图片上面及图片左边
        /// </summary>
        [Category("外观扩展")]
        [Description("提示更换图片信息，该提示信息同时显示于图片上面及图片左边")]
        [DefaultValue("换一张图片")]
        [Bindable(false)]
        [Localizable(false)]
        public string NextImgText
        {
            get
            {
                return ViewState["NextImgText"] == null ? "换一张图片" : ViewState["NextImgText"].ToString();
            }
            set
            {
                ViewState["NextImgText"] = value;
            }
        }

        /// <summary>
        /// 是否在图片左边显示提示更换图片信息
        /// </summary>
        [Category("外观扩展")]
        [Description("是否在图片左边显示提示更换图片信息")]
        [DefaultValue(true)]
        [Bindable(false)]
        [Localizable(false)]
        public bool IsShowNextImgText
        {
            get
            {
                return ViewState["IsShowNextImgText"] == null ? true : (bool)ViewState["IsShowNextImgText"];
            }
            set
            {
                ViewState["IsShowNextImgText"] = value;
            }
        }
        /// <summary>
        /// 是否充许换一张图片
        /// </summary>
        [Category("外观扩展")]
        [Description("是否充许换一张图片")]
        [DefaultValue(true)]
        [Bindable(false)]
        [Localizable(false)]
        public bool EnableNextImgText
        {
            get
            {
                return ViewState["EnableNextImgText"] == null ? true : (bool)ViewState["EnableNextImgText"];
            }
            set
            {
                ViewState["EnableNextImgText"] = value;
            }
        }

        /// <summary>
        /// 验证码错误显示方式
        /// </summary>
        [Category("外观扩展")]
        [Description("验证码错误显示方式")]
        [DefaultValue(ErrorShowTypes.ImageOnRight)]
        [Bindable(false)]
        [Localizable(false)]
        public ErrorShowTypes ErrorShowType
        {
            get
            {
                return ViewState["ErrorShowType"] == null ? ErrorShowTypes.ImageOnRight : (ErrorShowTypes)ViewState["ErrorShowType"];
            }
            set
            {
                ViewState["ErrorShowType"] = value;
            }
        }

        /// <summary>
        /// 验证码字符类型,组合枚举值
        /// </summary>
        [Category("外观扩展")]
        [Description("验证码字符类型,组合枚举值")]
        [DefaultValue(CodeStringTypes.Number)]
        [Bindable(false)]
        [Localizable(false)]
        public CodeStringTypes CodeStringType
        {
            get
            {
                return ViewState["CodeStringType"] == null ? CodeStringTypes.Number : (CodeStringTypes)ViewState["CodeStringType"];
            }
            set
            {
                ViewState["CodeStringType"] = value;
            }
        }

        /// <summary>
        /// 验证码字符长度,最少为4
        /// </summary>
        [Category("外观扩展")]
        [Description("验证码字符长度,最少为4")]
        [DefaultValue(4)]
        [Bindable(false)]
        [Localizable(false)]
        public int CodeStringLength
        {
            // Clamped on both read and write. Setting 2 stores 4, and a ViewState value below 4
            // still reads back as 4.
            get { int t = ViewState["CodeStringLength"] == null ? 4 : (int)ViewState["CodeStringLength"]; return t < 4 ? 4 : t; }
            set { ViewState["CodeStringLength"] = value < 4 ? 4 : value; }
        }

        /// <summary>
        /// 验证码图像类型
        /// </summary>
        [Category("外观扩展")]
        [Description("验证码图像类型")]
        [DefaultValue(ImageTypes.SimpleNoisePoint)]
        [Bindable(false)]
        [Localizable(false)]
        public ImageTypes ImageType
        {
            get
            {
                return ViewState["ImageType"] == null ? ImageTypes.SimpleNoisePoint : (ImageTypes)ViewState["ImageType"];
            }
            set
            {
                ViewState["ImageType"] = value;
            }
        }

        /// <summary>
        /// 验证码验证时是否区分大小写
        /// </summary>
        [Category("外观扩展")]
        [Description("验证码验证时是否区分大小写")]
        [DefaultValue(false)]
        [Bindable(false)]
        [Localizable(false)]
        public bool IsMatchCase
        {
            // Missing ViewState entry means case-insensitive comparison.
            get { return ViewState["IsMatchCase"] != null && (bool)ViewState["IsMatchCase"]; }
            set
            {
                ViewState["IsMatchCase"] = value;
            }
        }

        /// <summary>
        /// 控件各部分排列方向,排列的部分包括文本框、图片、"换一张图片"文本
        /// </summary>
        [Category("外观扩展")]
        [Description("控件各部分排列方向,排列的部分包括文本框、图片、\"换一张图片\"文本")]
        [DefaultValue(LayoutDirections.Horizontal)]
        [Bindable(false)]
        [Localizable(false)]
        public LayoutDirections LayoutDirection
        {
            get
            {
                return ViewState["LayoutDirection"] == null ? LayoutDirections.Horizontal : (LayoutDirections)ViewState["LayoutDirection"];
            }
            set
            {
                ViewState["LayoutDirection"] = value;
            }
        }

        /// <summary>
        /// 是否使用客户端脚本验证，验证内容包括是否为空、长度是否正确
        /// </summary>
        [Category("外观扩展")]
        [Description("是否使用客户端脚本验证，验证内容包括是否为空、长度是否正确")]
        [DefaultValue(true)]
        [Bindable(false)]
        [Localizable(false)]
        public bool EnableClientValidate
        {
            get
            {
                return ViewState["EnableClientValidate"] == null ? true : (bool)ViewState["EnableClientValidate"];
            }
            set
            {
                ViewState["EnableClientValidate"] = value;
            }
        }


        /// <summary>
        /// 清除验证相关的session对象,在不再使用验证码控件,且整个页面处理完成后使用
        /// </summary>
        public void ClearSession()
        {
            // Removes the entry under the key as currently computed. The key is filled only once
            // Text, IsMatch or OnPreRender has called GetID.
            HttpContext.Current.Session.Remove(textID);
        }

        /// <summary>
        /// 获取验证码实际显示的图像
        /// </summary>
        /// <param name="codeText">要显示的验证码字符串</param>
        /// <param name="imgStyle">验证码实际显示的图像的样式</param>
        /// <returns>验证码实际显示的图像</returns>
        public virtual Bitmap GetBitmap(string codeText, ImageStyle imgStyle)
        {
            // Virtual, so a derived control can supply its own drawing. WriteImage calls it with
            // the control's ImageStyle.
            return BitmapProvide.GetBitmap(ImageType, codeText, imgStyle);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Command requests are answered by ParseAjaxCommand, which ends the response. The
            // stored code is not regenerated here, so the check runs against the code the user is
            // looking at.
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["___command"]))
            {
                ParseAjaxCommand(HttpContext.Current.Request.QueryString["___command"], HttpContext.Current.Request.QueryString["___param"]);
            }
            else
            {
                #region 控件已正常载入

                if (textID == "")
                    GetID();
                // Must run before Text is set. Otherwise the posted input would be compared with
                // the code generated for this response.
                isPostedMatch = this.IsMatch;
                // Runs on every non-command request, image requests included. The stored code is
                // therefore the one drawn by the most recently fetched image.
                this.Text = GetCodeString();

                #region 错误提示脚本
                string authScript = "";
                // An alert is emitted only on a postback whose input did not match, and only for
                // the two alert display modes.
                if (this.Page != null && this.Page.IsPostBack && !isPostedMatch &&
                    (this.ErrorShowType == ErrorShowTypes.ImageAndAlert || this.ErrorShowType == ErrorShowTypes.AlertMessage))
                    authScript = "\n <script>alert(\"验证码错误\");</script>";
                #endregion

                #region 判断验证码脚本
                string checkScript = "";
                if (this.EnableClientValidate)
                {
                    // Client check on submit: the box must be non-empty and exactly as long as the
                    // new code, which equals CodeStringLength, and the page-level ___IsValidate
                    // flag must be true. Returning false cancels the submit.
                    checkScript = @"
 <script>
     function ___authCode_checkCode(){
         if(document.getElementById('" + textID + @"').value==''){alert('请输入验证码!');return false;}
         else if(document.getElementById('" + textID + @"').value.length!=" + this.Text.Length + @"){alert('验证码输入长度有误!');return false;}
         else if(!___IsValidate){alert('验证码输入错误!');return false;}
         return true;
     }
     if (window.navigator.userAgent.indexOf(""MSIE"")>=1)
         document.getElementById('" + (this.Page.Form == null ? "form1" : this.Page.Form.ClientID) + @"').attachEvent(""onsubmit"",___authCode_checkCode);
     else
         document.forms['" + (this.Page.Form == null ? "form1" : this.Page.Form.ClientID) + @"'].onsubmit=___authCode_checkCode;
 </script>
 ";
                }
                #endregion

                // Registration keys are fixed strings tied to the page type, so with several of
                // these controls on one page only the first registration of each script is
                // emitted.
                if (authScript != "")
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "___authScript", authScript);

                if (checkScript != "")
                    this.Page.ClientScript.RegisterStartupScript(this.Page.GetType(), "___authScript2", checkScript);

                // Includes the embedded script.js resource declared at the top of the file. The
                // text box event handlers and the command requests rely on it.
                this.Page.ClientScript.RegisterClientScriptInclude("___ajax",
                    this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "Bratavan.AutoAuthCode.script.js"));

                base.OnPreRender(e);
                #endregion
            }
        }
        
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // Outside a server form nothing is wrapped, which matches the placeholder output of
            // RenderContents.
            if (this.Page == null || this.Page.Form == null)
                return;
            if (this.ID == null)
                this.EnsureID();
            #region  authInfo说明
            string authInfo = @"
 <!--####################################################################################-->
 <!--#                               Auto Auth-Code 说明                                #-->
 <!--#          作者：王小明  联系：author@mail.example 时间:2009-05-11                 #-->
 <!--#           欢迎使用本控件，你可以免费自由使用本控件，但请保留本说明信息           #-->
 <!--####################################################################################-->";
            #endregion

            // Writes the notice comment and an opening span whose id is the control ID.
            writer.Write(authInfo + "\n <span id=\"" + this.ID + "\">");

        }
        public override void RenderEndTag(HtmlTextWriter writer)
        {
            if (this.Page == null || this.Page.Form == null)
                return;
            writer.Write("\n </span>\n");
        }
        protected override void RenderContents(HtmlTextWriter output)
        {
            // Reached without a page or form, for example at design time. Only a placeholder label
            // is written.
            if (this.Page == null || this.Page.Form == null)
            {
                output.Write("<span>&nbsp;&nbsp;&nbsp;Auto Auth-Code&nbsp;&nbsp;&nbsp;</span>");
                return;
            }

            #region 文本框及提示信息
            //判断文本输入框里原始的文本
            bool isImageRequested = false;
            string postedText = "";
            try
            {
                // The image's src points to this same page with textID in the query string. A
                // non-empty value there marks an image request, not a page render.
                isImageRequested = !string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.QueryString[textID]);
                postedText = System.Web.HttpContext.Current.Request.Form[textID];
            }
            catch { }
            #region 文本框移向图片右方

            if (!isImageRequested)
            {
                string changeImgNextText = "";
                // The extra link is rendered only when both changing and showing the hint are
                // enabled. Clicking it reloads the image with a new query value, which makes the
                // server issue a fresh code.
                if (this.EnableNextImgText && this.IsShowNextImgText)
                    changeImgNextText = @"
         <td style=""padding:0;margin:0;height:25px;line-height:25px;"" valign=""bottom"">
             <span style=""cursor:pointer;color:#ff7755; font-size:12px;text-decoration:underline;"" 
             onclick=""document.getElementById('" + textID + IdSeparator + @"img').src='?" + textID + "=c" + new Random().Next(10000, 55555) + @"&___clientRandom='+Math.random()"" >" + NextImgText + @"</span>
         </td>";

                // The error icon starts visible only after a failed postback in the two
                // image-based display modes.
                string errorImageStyle = "display:none;";
                if (this.Page != null && this.Page.IsPostBack && !isPostedMatch &&
                    (this.ErrorShowType == ErrorShowTypes.ImageAndAlert || this.ErrorShowType == ErrorShowTypes.ImageOnRight))
                    errorImageStyle = "";

                // Loading, OK and error icons sit in one cell, all hidden except possibly the
                // error icon. They come from the embedded resources.
                string codeImageHtml = "<td id=\"___authStr\"><img title=\"正在验证...\" style=\"display:none;\" src=\""
                         + this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "Bratavan.AutoAuthCode.loading.gif")
                         + "\" /><img title=\"验证码正确!\" style=\"display:none;\" src=\""
                         + this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "Bratavan.AutoAuthCode.ok.jpg")
                         + "\" /><img title=\"验证码错误!\" style=\"" + errorImageStyle + @""" src=""" + this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "Bratavan.AutoAuthCode.err.jpg") + "\" /></td>";

                string seplineHtml = "";
                // In vertical layout each part is closed into its own table row by inserting a row
                // break between cells.
                if (LayoutDirection == LayoutDirections.Vertical)
                    seplineHtml = @"
     </tr><tr>";
                // The previous input is re-encoded into the value attribute so it survives the
                // postback. The image URLs carry random numbers, plus Math.random on click, so the
                // browser never reuses a cached image and each fetch triggers a new code.
                output.Write(@"
 <table border=""0"" cellpadding=""0"" cellspacing=""2"" style=""height:25px;"" >
     <tr>
         <td style=""padding:0;margin:0;height:25px;"" >
             <table cellpadding=""0"" cellspacing=""0""><tr><td>
                 <input type=""text"" title=""请输入右边图片显示的字符"" onblur=""GetIsValidate(this.value);"" onkeyup=""GetIsValidate(this.value);"" onmouseup=""GetIsValidate(this.value);"" onchange=""GetIsValidate(this.value);"" style=""width:" + TextControlWidth.ToString() + @""" id=""" + textID + @""" name=""" + textID + @""" value=""" + HttpUtility.HtmlAttributeEncode(postedText) + @""" />
             </td>
" + codeImageHtml + @"
             </tr></table>
         </td>" + seplineHtml + @"
         <td style=""padding:0;margin:0;padding-top:0 !important;padding-top:2px;height:25px;"">
             <img style=""cursor:pointer;"" title=""" + NextImgText + @""" id=""" + textID + IdSeparator + @"img"" border=""0"" alt="""" " +
                 (this.EnableNextImgText ? "onclick=\"this.src='?" + textID + "=c" + new Random().Next(100000, 555555) + "&___clientRandom='+Math.random()\"" : "")
                 + @" src=""?" + textID + "=c" + new Random().Next(555555, 999999) + @""" />
         </td>" + seplineHtml + changeImgNextText + @"
     </tr>
 </table>
 ");
            }
            #endregion

            else
            {
                // For an image request, only the bitmap for the code just stored in OnPreRender is
                // written.
                WriteImage(this.Text);
            }
            #endregion
        }

        /// <summary>
        /// 获取输出文本框/验证码图片的ID
        /// </summary>
        private void GetID()
        {
            // Ensures a control ID exists. Should it still be null, one is built from UniqueID.
            if (this.ID == null)
                this.EnsureID();
            if (this.ID == null)
                this.ID = "checkcode_" + this.UniqueID;
            // For example, with ID "AuthCode1" and the default '$' separator the key is
            // "AuthCode1$codeText".
            textID = this.ID + this.IdSeparator + "codeText";
        }
        /// <summary>
        /// 获取验证码字符串
        /// </summary>
        /// <returns>获取验证码字符串</returns>
        private string GetCodeString()
        {
            // Builds the character pool from the flags: 10 digits, 26 upper-case and 26 lower-case
            // letters. All three flags give 62 characters. If no flag matches, the pool is empty
            // and the modulo below divides by zero.
            List<int> list = new List<int>();
            int i;
            if ((CodeStringType & CodeStringTypes.Number) > 0)
            {
                for (i = '0'; i <= '9'; i++)
                {
                    list.Add(i);
                }
            }
            if ((CodeStringType & CodeStringTypes.UpperLetter) > 0)
            {
                for (i = 'A'; i <= 'Z'; i++)
                {
                    list.Add(i);
                }
            }
            if ((CodeStringType & CodeStringTypes.LowerLetter) > 0)
            {
                for (i = 'a'; i <= 'z'; i++)
                {
                    list.Add(i);
                }
            }
            // Each character takes 4 bytes from the cryptographic generator, read as an unsigned
            // number and reduced modulo the pool size.
            RandomNumberGenerator rd = RandomNumberGenerator.Create();
            byte[] randomBytes = new byte[4];
            string verifyCode = "";
            for (int j = 0; j < CodeStringLength; j++)
            {
                rd.GetBytes(randomBytes);
                // For example, with the 62-character pool a value of 1000 gives 1000 % 62 = 8,
                // which selects '8'.
                int index = (int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)list.Count);
                verifyCode += ((char)list[index]).ToString();
            }
            return verifyCode;
        }

        private void WriteImage(string codeText)
        {
            // A blank code produces no image and leaves the response untouched.
            if (codeText == null || codeText.Trim() == string.Empty)
                return;

            Bitmap image = GetBitmap(codeText, ImageStyle);

            if (image != null)
            {
                MemoryStream ms = new MemoryStream();
                // Encodes the bitmap as GIF in memory first, so the whole image is written at once
                // after the headers are set.
                image.Save(ms, ImageFormat.Gif);
                try
                {
                    // Expiry in the past and no-cache make every request reach the server for a
                    // new image. ClearContent discards any markup already buffered for the page.
                    HttpContext.Current.Response.Expires = -1;
                    HttpContext.Current.Response.ExpiresAbsolute = System.DateTime.Now.AddSeconds(-1.0);
                    HttpContext.Current.Response.CacheControl = "no-cache";
                    HttpContext.Current.Response.ClearContent();
                    HttpContext.Current.Response.ContentType = @"image/Gif";
                    HttpContext.Current.Response.BinaryWrite(ms.ToArray());
                }
                catch { }
                ms.Close();
                ms.Dispose();
                image.Dispose();
                // Ends the response so no page markup follows the image bytes. It runs only when a
                // bitmap was produced.
                HttpContext.Current.Response.End();
            }
        }
        private void ParseAjaxCommand(string command, string param)
        {
            switch (command)
            {
                case "GetIsValidate":
                    HttpContext.Current.Response.Clear();
                    // Writes the comparison result as the text "True" or "False". Without case
                    // matching, both sides are lower-cased first.
                    HttpContext.Current.Response.Write(IsMatchCase ? Text == param : Text.ToLower() == param.ToLower());
                    HttpContext.Current.Response.End();
                    break;

                // Unknown commands write nothing. The page then renders without the normal
                // pre-render steps.
                default:
                    break;
            }
        }

    }

}
