/*
 * Runs GetHtml, GetHtml2, GetURLFromHtml_URI and GetUrl against a small HttpListener site on a
 * free loopback port. Each test fills pages with the bodies it needs, and the server answers from
 * that map. Each test also starts from an empty in-memory database and an empty temp folder, which
 * Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DalviRia;
using Xunit;

public class ScrappingTests : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string site;
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    // path -> content type and body; a path not in it answers 404
    readonly Dictionary<string, (string, byte[])> pages = new Dictionary<string, (string, byte[])>();

    public ScrappingTests()
    {
        // Port 0 lets the system pick a free port, and the socket is stopped at once so
        // HttpListener can bind it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        site = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        listener.Prefixes.Add(site);
        listener.Start();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                // The lookup uses AbsolutePath, so any query string is ignored.
                if (pages.TryGetValue(context.Request.Url.AbsolutePath, out var page))
                {
                    context.Response.ContentType = page.Item1;
                    context.Response.OutputStream.Write(page.Item2);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        });
        SqliteHelp.InitMemory();
    }

    public void Dispose()
    {
        listener.Close();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void GetHtmlSavesTheBodyAndMarksTheLink()
    {
        string html = "<html><body><a href='x.html'>x</a></body></html>";
        pages["/page.html"] = ("text/html", Encoding.UTF8.GetBytes(html));
        // The row exists first so GetHtml has a link to mark once the body is saved.
        SqliteHelp.Insert(site + "page.html", 0, 1, true, "", "");
        Assert.Equal(html, Scrapping.GetHtml(site + "page.html", 5000, 0, folder, out string urlPath));
        Assert.Equal(site + "page.html", urlPath);
        string file = Assert.Single(Directory.GetFiles(folder));
        Assert.Equal(html, File.ReadAllText(file));
        object level = null, isover = null, istext = null, ex = null, location = null;
        SqliteHelp.GetObjFromUrl(site + "page.html", ref level, ref isover, ref istext, ref ex, ref location);
        // After saving, the row reads back isover "3" with the saved file's path as its location.
        Assert.Equal(new object[] { "3", file }, new[] { isover, location });

        byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x00, 0xFF, 0x0D, 0x0A };
        pages["/dir/"] = ("image/png", png);
        Assert.Equal("", Scrapping.GetHtml(site + "dir/", 5000, 0, folder, out urlPath));
        Assert.Equal(png, File.ReadAllBytes(Path.Combine(folder, new Uri(site).Host + "_" + new Uri(site).Port + "_dir_index.html")));

        pages["/latin"] = ("text/plain; charset=windows-1252", Encoding.Latin1.GetBytes("café"));
        // The header's charset decodes the single-byte é in both readers.
        Assert.Equal("café", Scrapping.GetHtml(site + "latin", 5000, 0, folder, out urlPath));
        Assert.Equal("café", Scrapping.GetHtml2(site + "latin", 5000, 0, folder, out urlPath));
    }

    [Fact]
    public void GetHtmlGivesEmptyForOtherSchemesAndFailures()
    {
        Assert.Equal("", Scrapping.GetHtml("https://127.0.0.1:1/", 5000, 0, folder, out string urlPath));
        Assert.Equal("", Scrapping.GetHtml(site + "missing", 5000, 0, folder, out urlPath));
        Assert.Contains(Error.ErrorList, e => e.Key == site + "missing" && e.Value is WebException);
        // Neither the other scheme nor the 404 leaves a file behind.
        Assert.Empty(Directory.GetFiles(folder));
    }

    [Fact]
    public void GetHtml2ReadsTheMetaCharset()
    {
        // Here the header has no charset, so GetHtml2 must take it from the meta tag, in either
        // form.
        pages["/quoted"] = ("text/html", Encoding.Latin1.GetBytes("<html><head><meta charset=\"iso-8859-1\"></head><body>café</body></html>"));
        pages["/equiv"] = ("text/html", Encoding.Latin1.GetBytes("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1252\"></head><body>café</body></html>"));
        Assert.Contains("café", Scrapping.GetHtml2(site + "quoted", 5000, 0, folder, out string urlPath));
        Assert.Contains("café", Scrapping.GetHtml2(site + "equiv", 5000, 0, folder, out urlPath));
    }

    [Fact]
    public void LinksComeOutOfPagesAndStyleSheets()
    {
        string html = "<html><body background=bg.gif><a href=\"a?x=1&amp;y=2\">a</a>"
            + "<div style=\"color:red; background-image: url('d.png')\">d</div>"
            + "<IMG SRC=i.png lowsrc=l.png alt=x><p title=t>p</body></html>";
        List<Scrapping.LinkEle> links = Scrapping.GetURLFromHtml_URI(html, "http://a.com/", out List<string> cssurl);
        // Links come out in document order: unquoted values and &amp; are decoded, and alt and
        // title are skipped.
        Assert.Equal(new[] { "bg.gif", "a?x=1&y=2", "d.png", "i.png", "l.png" }, links.Select(l => l.Url));
        // Tag and attribute names come back lower-case, and an inline style link is named after
        // its upper-cased property and its element.
        Assert.Equal(new[] { "body background", "a href", "style_BACKGROUND-IMAGE div", "img src", "img lowsrc" },
            links.Select(l => l.Ele + " " + l.Att));
        Assert.Empty(cssurl);

        // For style sheet text, the url() values go to cssurl without quotes or inner spaces.
        Scrapping.GetURLFromHtml_URI("body { background: url('b.png') } p { background: url( c.gif ) }", "http://a.com/s.css", out cssurl);
        Assert.Equal(new[] { "b.png", "c.gif" }, cssurl);
    }

    [Fact]
    public void GetUrlResolvesAgainstThePage()
    {
        Assert.Equal("http://a.com/b/c.png", Scrapping.GetUrl("http://a.com/b/page.html", "c.png"));
        Assert.Equal("http://a.com/x", Scrapping.GetUrl("http://a.com/b/page.html", "../x"));
        // A base that isn't an address comes back unchanged.
        Assert.Equal("not a uri", Scrapping.GetUrl("not a uri", "c.png"));
    }
}
