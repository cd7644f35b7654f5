using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class AuthCodeTests : IClassFixture<ExampleSite>
{
    readonly ExampleSite site;

    public AuthCodeTests(ExampleSite site)
    {
        this.site = site;
    }

    static string Hidden(string page, string name)
    {
        return Regex.Match(page, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
    }

    string Submit(bool storedCode)
    {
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
        Assert.Equal("GIF8", System.Text.Encoding.ASCII.GetString(response.Content.ReadAsByteArrayAsync().Result, 0, 4));
    }

    [Fact]
    public void LiveCheckAnswersWhetherTheTextMatchesTheStoredCode()
    {
        site.GetText("");
        string code = site.GetText("Session.aspx");
        Assert.Equal("True", site.GetText("?___command=GetIsValidate&___param=" + Uri.EscapeDataString(code)));
        Assert.Equal("False", site.GetText("?___command=GetIsValidate&___param=" + Uri.EscapeDataString(code + "x")));
    }

    [Fact]
    public void SubmitOfTheStoredCodeMatches()
    {
        Assert.Contains("IsMatch: True", Submit(true));
        Assert.Contains("IsMatch: False", Submit(false));
    }
}
