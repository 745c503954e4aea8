/*
 * Saves a project file from the database and loads it into an empty one, then compares both tables
 * and the four project fields.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using DalviRia;
using Xunit;

public class XMLOpTests
{
    [Fact]
    public void ProjectFileRoundTrips()
    {
        string file = Path.GetTempFileName();
        SqliteHelp.InitMemory();
        SqliteHelp.Insert("http://a.com/", 0, 3, false, "", "/tmp/a.com_80_index.html");
        SqliteHelp.Insert("http://a.com/b c", 1, 1, true, "timeout", "");
        SqliteHelp.Insert("http://a.com/", "a", "href", "b c");
        string links = "select url, level, isover, istext, ex, locationurl from Links order by level";
        object[][] saved = SqliteHelp.Select(links).Rows.Cast<DataRow>().Select(r => r.ItemArray).ToArray();
        object[] replace = SqliteHelp.Select("select * from UrlReplace").Rows[0].ItemArray;
        // A non-ASCII project name checks that the file's text survives the round trip.
        XMLOp.SaveSolution(file, "Größe 下载", 3, 1, "http://a.com/dir/");

        SqliteHelp.InitMemory();
        XMLOp.LoadSolution(file, out string proname, out string depth, out string region, out string direction);
        Assert.Equal(new[] { "Größe 下载", "3", "1", "http://a.com/dir/" }, new[] { proname, depth, region, direction });
        // Loading puts the taken row (isover 1) back to 0, so only that value differs.
        saved[1][2] = 0L;
        Assert.Equal(saved, SqliteHelp.Select(links).Rows.Cast<DataRow>().Select(r => r.ItemArray).ToArray());
        Assert.Equal(replace, SqliteHelp.Select("select * from UrlReplace").Rows[0].ItemArray);

        File.WriteAllText(file, File.ReadAllText(file).Replace("</ob>", "<extra/></ob>"));
        // Throws demands exactly Exception, so an unknown element under the root must fail the
        // load with that type.
        Assert.Throws<Exception>(() => XMLOp.LoadSolution(file, out proname, out depth, out region, out direction));
        File.Delete(file);
    }
}
