/*
 * Tests the auth-code widget both through a running example site and directly through the AuthCode
 * and ImageStyleTypeConver classes. xUnit builds one ExampleSite for the whole class, and its HTTP
 * client keeps cookies. Because of that, the code stored in the session when a page is rendered
 * can be read back later from Session.aspx. The form tests load the page first, then post the
 * ASP.NET hidden state fields back with a typed code.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Bratavan.AutoAuthCode;
using Xunit;

/// <summary>
/// Every test here shares one site and one cookie session, so each test renders a page first to put
/// a fresh code into that session.
/// </summary>
public class AuthCodeTests : IClassFixture<ExampleSite>
{
    readonly ExampleSite site;

    public AuthCodeTests(ExampleSite site)
    {
        this.site = site;
    }

    /// <summary>
    /// Pulls a hidden field's value out of the page by matching its exact attribute order; if
    /// nothing matches, the result is an empty string.
    /// </summary>
    static string Hidden(string page, string name)
    {
        return Regex.Match(page, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
    }

    /// <summary>
    /// Posts the form back as a postback, with either the code the server stored or a fixed text
    /// that is not expected to match it.
    /// </summary>
    string Submit(bool storedCode)
    {
        // Loading the page creates the code in the session and supplies the view state the
        // postback must echo.
        string page = site.GetText("");
        string code = storedCode ? site.GetText("Session.aspx") : "0000x";
        return site.Post("", "__VIEWSTATE", Hidden(page, "__VIEWSTATE"), "__EVENTVALIDATION", Hidden(page, "__EVENTVALIDATION"),
            "Code$codeText", code, "Submit", "Submit");
    }

    [Fact]
    public void PageShowsTheWidgetAndItsScript()
    {
        string page = site.GetText("");
        Assert.Contains("name=\"Code$codeText\"", page);
        Assert.Contains("<td id=\"___authStr\">", page);
        Assert.Matches("src=\"\\?Code\\$codeText=c\\d+\"", page);
        // The addresses are HTML-decoded because ampersands in attributes arrive as entities; the
        // first one is expected to be the script and the other three images.
        string[] resources = Regex.Matches(page, "/WebResource\\.axd[^\"]*").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Value)).ToArray();
        Assert.Equal(4, resources.Length);
        Assert.Contains("function GetIsValidate(text)", site.GetText(resources[0]));
        foreach (string image in resources.Skip(1))
            Assert.StartsWith("image/", site.Get(image).Content.Headers.ContentType.MediaType);
    }

    [Fact]
    public void ImageAddressAnswersAGif()
    {
        site.GetText("");
        var response = site.Get("?Code$codeText=c123456");
        Assert.Equal("image/gif", response.Content.Headers.ContentType.MediaType.ToLower());
        byte[] gif = response.Content.ReadAsByteArrayAsync().Result;
        // A GIF file begins with the ASCII signature "GIF8" and ends with the trailer byte ';'.
        Assert.Equal("GIF8", System.Text.Encoding.ASCII.GetString(gif, 0, 4));
        Assert.Equal((byte)';', gif[gif.Length - 1]);
    }

    [Fact]
    public void LiveCheckAnswersWhetherTheTextMatchesTheStoredCode()
    {
        site.GetText("");
        string code = site.GetText("Session.aspx");
        // The live-check command answers the literal text True or False, and the extra character
        // makes the second check fail.
        Assert.Equal("True", site.GetText("?___command=GetIsValidate&___param=" + Uri.EscapeDataString(code)));
        Assert.Equal("False", site.GetText("?___command=GetIsValidate&___param=" + Uri.EscapeDataString(code + "x")));
    }

    [Fact]
    public void SubmitOfTheStoredCodeMatchesAndShowsNoError()
    {
        // The error image is rendered hidden when the code matches; with a wrong code this hidden
        // markup is absent.
        const string error = "<img title=\"验证码错误!\" style=\"display:none;\"";
        string right = Submit(true);
        Assert.Contains("IsMatch: True", right);
        Assert.Contains(error, right);
        string wrong = Submit(false);
        Assert.Contains("IsMatch: False", wrong);
        Assert.DoesNotContain(error, wrong);
    }

    [Fact]
    public void CombinedTypesGiveCodesOfThoseCharacters()
    {
        // Options.aspx renders the widget with combined character types and a length of 40, which
        // replaces the code in the session.
        site.GetText("Options.aspx");
        string code = site.GetText("Session.aspx");
        Assert.Matches("^[A-Z0-9]{40}$", code);
        // These two checks require at least one letter and at least one digit, not just characters
        // from the allowed set.
        Assert.Matches("[A-Z]", code);
        Assert.Matches("[0-9]", code);
    }

    [Fact]
    public void NextImgTextShowsOnTheLinkAndTheImage()
    {
        string page = site.GetText("Options.aspx");
        Assert.Contains("title=\"Another image\"", page);
        Assert.Contains(">Another image</span>", page);
        // The configured text replaces the default text instead of appearing next to it.
        Assert.DoesNotContain("换一张图片", page);
    }

    [Fact]
    public void ClearSessionAfterRenderingLeavesNoCode()
    {
        site.GetText("");
        Assert.NotEmpty(site.GetText("Session.aspx"));
        // Clear.aspx empties the session after rendering, so Session.aspx then answers an empty
        // body.
        site.GetText("Clear.aspx");
        Assert.Empty(site.GetText("Session.aspx"));
    }

    [Fact]
    public void GetBitmapDrawsInTheGivenStyle()
    {
        using (Bitmap image = new AuthCode().GetBitmap("1234", new ImageStyle { Width = 120, Height = 40 }))
            Assert.Equal(new Size(120, 40), image.Size);
    }

    [Fact]
    public void ImageStyleTurnsIntoTextAndBack()
    {
        ImageStyle style = new ImageStyle { ImgBgColor = Color.Gold, TextColor1 = Color.FromArgb(10, 20, 30), TextFontSize = 20, Width = 90, Height = 30 };
        ImageStyleTypeConver converter = new ImageStyleTypeConver();
        string text = (string)converter.ConvertTo(style, typeof(string));
        ImageStyle back = (ImageStyle)converter.ConvertFrom(text);
        Assert.Equal(text, converter.ConvertTo(back, typeof(string)));
        Assert.Equal(Color.Gold.ToArgb(), back.ImgBgColor.ToArgb());
        Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), back.TextColor1.ToArgb());
        Assert.Equal(new Size(90, 30), back.ImgSize);
        // Assert.Throws needs exactly System.Exception, so a subclass thrown for a non-ImageStyle
        // value would fail this test.
        Assert.Throws<Exception>(() => converter.ConvertTo(42, typeof(string)));
    }
}
