/*
 * Drives SqliteHelp directly: the queue of addresses, counts, all-or-nothing batches, the
 * UrlReplace table, and saving and loading the database file. The constructor resets the shared
 * in-memory database before every test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.IO;
using DalviRia;
using Xunit;

public class SqliteHelpTests
{
    public SqliteHelpTests()
    {
        SqliteHelp.InitMemory();
    }

    [Fact]
    public void QueueHandsOutAnAddressUntilItIsDone()
    {
        // A space and a query show that addresses survive encoding on the way in and out.
        string url = "http://a.com/x y?q=1";
        SqliteHelp.Insert(url, 2, 0, true, "", "");
        Assert.Equal(url, SqliteHelp.GetUrl());

        SqliteHelp.Update(url, 1, false, "timeout", "http://b.com/z");
        object level = null, isover = null, istext = null, ex = null, location = null;
        Assert.True(SqliteHelp.GetObjFromUrl(url, ref level, ref isover, ref istext, ref ex, ref location));
        // Every column reads back as a string, with the flag as "False".
        Assert.Equal(new object[] { "2", "1", "False", "timeout", "http://b.com/z" }, new[] { level, isover, istext, ex, location });
        Assert.Equal(1, SqliteHelp.GetCount());
        // With isover 1, the row is no longer handed out.
        Assert.Equal("", SqliteHelp.GetUrl());
        Assert.False(SqliteHelp.GetObjFromUrl("http://other/", ref level, ref isover, ref istext, ref ex, ref location));

        SqliteHelp.Insert("http://a.com/2", 0, 0, true, "", "");
        SqliteHelp.SetOver("http://a.com/2");
        Assert.Equal(1, SqliteHelp.GetCount_IsOver(2));
        SqliteHelp.SetOver(url, "http://c.com/");
        DataTable rows = SqliteHelp.Select("select isover, locationurl from Links where isover=3");
        Assert.Equal("http%3a%2f%2fc.com%2f", Assert.Single(rows.Rows.Cast<DataRow>())["locationurl"]);
    }

    [Fact]
    public void CountsFollowTheRows()
    {
        SqliteHelp.Insert("http://a/1", 0, 0, true, "", "");
        SqliteHelp.Insert("http://a/2", 1, 2, true, "", "");
        SqliteHelp.Insert("http://a/3", 1, 3, false, "404", "");
        Assert.Equal(3, SqliteHelp.GetCount());
        Assert.Equal(2, SqliteHelp.GetCount("level", "1"));
        Assert.Equal(1, SqliteHelp.GetCount("url", System.Web.HttpUtility.UrlEncode("http://A/1")));
        Assert.Equal(1, SqliteHelp.GetCount_IsOver(3));
        Assert.Equal(1, SqliteHelp.GetCount_Error());
        // A column name that isn't plain gives -1 instead of a query.
        Assert.Equal(-1, SqliteHelp.GetCount("x;drop", "1"));
    }

    [Fact]
    public void BatchAppliesAllOrNothing()
    {
        SqliteHelp.Insert("http://a/1", 0, 0, true, "", "");
        Assert.True(SqliteHelp.Batch(new List<SQLiteCommand>() { new SQLiteCommand("update Links set level=4"), new SQLiteCommand("update Links set isover=2") }));
        Assert.Equal(1, SqliteHelp.GetCount_IsOver(2));

        // The second command fails, so the first is undone and level 5 never appears; the failure
        // is logged under "System:Batch".
        Assert.False(SqliteHelp.Batch(new List<SQLiteCommand>() { new SQLiteCommand("update Links set level=5"), new SQLiteCommand("update Nothing set a=1") }));
        Assert.Equal(0, SqliteHelp.GetCount("level", "5"));
        Assert.Contains(Error.ErrorList, e => e.Key == "System:Batch" && e.Value is SQLiteException);

        // The connection still works after a failed batch.
        Assert.True(SqliteHelp.Batch(new List<SQLiteCommand>() { new SQLiteCommand("update Links set level=6") }));
        Assert.Equal(1, SqliteHelp.GetCount("level", "6"));
    }

    [Fact]
    public void ReplacementGoesToUrlReplace()
    {
        SqliteHelp.Insert("http://a/p q", "img", "src", "b.png");
        DataRow row = Assert.Single(SqliteHelp.Select("select * from UrlReplace").Rows.Cast<DataRow>());
        // Only the page address is encoded, with the space as "+"; the element, attribute and link
        // are kept as given.
        Assert.Equal(new object[] { "http%3a%2f%2fa%2fp+q", "img", "src", "b.png" }, row.ItemArray);
    }

    [Fact]
    public void DatabaseFileRestoresBothTablesAndRequeuesTakenRows()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
        SqliteHelp.Insert("http://a/1", 0, 1, true, "", "");
        SqliteHelp.Insert("http://a/2", 1, 3, true, "", "/tmp/a_2");
        SqliteHelp.Insert("http://a/1", "a", "href", "http://a/2");
        SqliteHelp.SaveDatabase(file);

        SqliteHelp.InitMemory();
        // InitMemory empties both tables, so the counts afterwards come only from the file.
        Assert.Equal(0, SqliteHelp.GetCount());
        SqliteHelp.LoadDatabase(file);
        Assert.Equal(2, SqliteHelp.GetCount());
        // The row saved with isover 1 is handed out again after loading, while the finished row
        // stays at 3.
        Assert.Equal("http://a/1", SqliteHelp.GetUrl());
        Assert.Equal(1, SqliteHelp.GetCount_IsOver(3));
        Assert.Single(SqliteHelp.Select("select * from UrlReplace").Rows);
        File.Delete(file);
    }
}
