/*
 * Starts the example auth-code site as a separate server process for the tests and gives them HTTP
 * access to it. It copies the example's pages and the test pages into a fresh temp folder and runs
 * serve.sh on two free local ports. It then waits until Session.aspx answers before returning. One
 * cookie-keeping HttpClient carries the session across requests, and Dispose stops the server and
 * deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// A copy of the example site with the pages in tests/site, served by the example's serve.sh.
public class ExampleSite : IDisposable
{
    readonly string site = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly Process server;
    readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public ExampleSite()
    {
        // The test project folder is three levels above the build output directory, and the
        // example folder is its sibling.
        string tests = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../..");
        string example = Path.GetFullPath(Path.Combine(tests, "../Bratavan.AutoAuthCode/example"));
        Directory.CreateDirectory(site);
        // Files are copied without overwriting, so a test page with the same name as an example
        // page makes the copy throw.
        foreach (string page in Directory.GetFiles(Path.Combine(example, "site"), "*.aspx").Concat(Directory.GetFiles(Path.Combine(tests, "site"), "*.aspx")))
            File.Copy(page, Path.Combine(site, Path.GetFileName(page)));

        // Both ports are passed to serve.sh through environment variables.
        ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(example, "serve.sh") + "\" \"" + site + "\"") { UseShellExecute = false };
        int port = FreePort();
        start.EnvironmentVariables["PORT"] = port.ToString();
        start.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
        server = Process.Start(start);
        client.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
        client.Timeout = TimeSpan.FromSeconds(60);

        DateTime deadline = DateTime.Now.AddMinutes(3);
        while (true)
        {
            try
            {
                // While the server is still starting, the connection fails and .Result throws
                // AggregateException; that is ignored and the request is retried every half
                // second.
                if (client.GetAsync("Session.aspx").Result.IsSuccessStatusCode)
                    break;
            }
            catch (AggregateException) { }
            // The loop gives up if the script exits or three minutes pass.
            if (server.HasExited || DateTime.Now > deadline)
                throw new Exception("the example site did not start");
            Thread.Sleep(500);
        }
    }

    static int FreePort()
    {
        // Binding to port 0 lets the system choose an unused port, which is read back and released
        // for the server.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Returns the response without checking its status; GetText asserts 200 and reads the body.
    /// </summary>
    public HttpResponseMessage Get(string address)
    {
        return client.GetAsync(address).Result;
    }

    public string GetText(string address)
    {
        HttpResponseMessage response = Get(address);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return response.Content.ReadAsStringAsync().Result;
    }

    public string Post(string address, params string[] fields)
    {
        var form = new System.Collections.Generic.Dictionary<string, string>();
        // Fields alternate between name and value, and a repeated name keeps its last value.
        for (int i = 0; i < fields.Length; i += 2)
            form[fields[i]] = fields[i + 1];
        return client.PostAsync(address, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    public void Dispose()
    {
        // kill signals only the bash process started here; the wait allows it up to 30 seconds to
        // exit before the client and the folder are removed.
        Process.Start("kill", server.Id.ToString()).WaitForExit();
        server.WaitForExit(30000);
        client.Dispose();
        Directory.Delete(site, true);
    }
}
