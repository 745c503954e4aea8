/*
 * Crawls level by level through the SqliteHelp queue, starting at level 0. Each address GetUrl
 * hands out is marked taken, downloaded and scanned. Every link found is recorded for its page and
 * queued one level deeper while within DEPTH. The project file and database end up in FOLDER.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using DalviRia;

// Crawls START_URL into FOLDER, following links down to DEPTH levels.
if (args.Length != 3)
{
    Console.WriteLine("usage: dotnet run --project example -- START_URL FOLDER DEPTH");
    return;
}
string folder = args[1];
int depth = int.Parse(args[2]);
Directory.CreateDirectory(folder);
SqliteHelp.InitMemory();
SqliteHelp.Insert(args[0], 0, 0, true, "", "");

string url;
while ((url = SqliteHelp.GetUrl()) != "")
{
    object level = null, isover = null, istext = null, ex = null, location = null;
    SqliteHelp.GetObjFromUrl(url, ref level, ref isover, ref istext, ref ex, ref location);
    // Level comes back as a string, so a page at "0" queues its links at 1.
    int next = int.Parse((string)level) + 1;
    // Marking before the download keeps GetUrl from handing this address out again.
    SqliteHelp.SetOver(url);
    string html = Scrapping.GetHtml2(url, 10000, 0, folder, out string urlPath);
    List<Scrapping.LinkEle> links = Scrapping.GetURLFromHtml_URI(html, urlPath, out List<string> cssurl);
    foreach (Scrapping.LinkEle ele in links.Concat(cssurl.Select(u => new Scrapping.LinkEle() { Ele = "css", Att = "url", Url = u })))
    {
        string link = Scrapping.GetUrl(urlPath, ele.Url);
        SqliteHelp.Insert(url, ele.Ele, ele.Att, link);
        // Links are stored encoded, so the lookup encodes too; a link past DEPTH is only recorded.
        if (next <= depth && SqliteHelp.GetCount("url", HttpUtility.UrlEncode(link)) == 0)
        {
            SqliteHelp.Insert(link, next, 0, true, "", "");
        }
    }
}

XMLOp.SaveSolution(Path.Combine(folder, "project.xml"), args[0], depth, 0, folder);
SqliteHelp.SaveDatabase(Path.Combine(folder, "links.db"));
Console.WriteLine("links: " + SqliteHelp.GetCount() + ", saved: " + SqliteHelp.GetCount_IsOver(3));
foreach (KeyValuePair<string, Exception> error in Error.ErrorList)
{
    Console.WriteLine("error: " + error.Key + ": " + error.Value.Message);
}
