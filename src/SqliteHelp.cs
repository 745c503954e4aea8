/*
 * Keeps a table of URLs with a status column, plus a second table of URL label data, in one SQLite
 * database that lives only in memory inside a single static connection. InitMemory must run first:
 * it creates that connection, resets it to an empty database and builds the Links and UrlReplace
 * tables. The query and update methods then lock the connection object, reopen it if needed, and
 * run one command. Url and location values are URL-encoded before storage and decoded when read
 * back, so stored text differs from what callers pass. Those methods log failures through
 * Error.AddToList and return a fallback value instead of throwing, while SaveDatabase and
 * LoadDatabase copy the whole database to or from a file through the nested SQLiteMemoryManager.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.IO;

namespace DalviRia
{
    /// <summary>
    /// Static helper whose only state is the shared connection con and the tables held inside it.
    /// </summary>
    public class SqliteHelp
    {
        /// <summary>
        /// The ":memory:" data source makes SQLite keep the database inside the connection itself,
        /// so its contents exist only while con stays open and are lost when it closes.
        /// </summary>
        public const string strDBFile = ":memory:";

        public static void InitMemory()
        {
            try
            {
                // Closing and then reopening drops any earlier in-memory database, so each call
                // starts from nothing; the CREATE TABLE statements below would fail if old tables
                // survived.
                CloseCon(); OpenCon();
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    command.Connection = con;
                    // The trailing numbers give each column's position in "select *" results;
                    // isover holds the status that GetUrl, SetOver, GetCount_IsOver and
                    // LoadDatabase read or write.
                    command.CommandText = "CREATE TABLE Links (url text,"//0
                        + "level integer,"//1
                        + "isover integer,"//2
                        + "istext bool,"//3
                        + "ex text,"//4
                        + "locationurl text)";//5
                    command.ExecuteNonQuery();
                    // The index serves the url lookups in GetObjFromUrl, Update and SetOver; it is
                    // not unique, so inserting the same url twice stores two rows.
                    command.CommandText = "CREATE INDEX url_index ON Links(url)";
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE TABLE UrlReplace (url text,"//0
                        + "htmllabel text,"//1
                        + "attname text,"//2
                        + "urllabel text)";//3
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System", ex);
            }
        }

        /// <summary>
        /// The one connection shared by every method, and also the object they lock on, so it must
        /// be non-null before they run; before InitMemory, lock(con) throws and the method logs the
        /// error and returns its fallback.
        /// </summary>
        static SQLiteConnection con;

        /// <summary>
        /// Creates con if it is missing, then opens it when it is not open; reopening an in-memory
        /// connection after a close gives a new, empty database.
        /// </summary>
        static void OpenCon()
        {
            if (con == null)
            {
                con = new SQLiteConnection(new SQLiteConnectionStringBuilder()
                {
                    DataSource = strDBFile
                }.ConnectionString);
                // 100 * 1000 = 100000 becomes the default timeout for commands created on this
                // connection.
                con.DefaultTimeout = 100 * 1000;
            }
            if (con.State != System.Data.ConnectionState.Open)
            {
                con.Open();
            }

        }

        /// <summary>
        /// Creates con when it is null so the lock below has an object to lock on, then closes it
        /// if it is open.
        /// </summary>
        static void CloseCon()
        {
            if (con == null)
            {
                con = new SQLiteConnection(new SQLiteConnectionStringBuilder()
                {
                    DataSource = strDBFile
                }.ConnectionString);
                con.DefaultTimeout = 100 * 1000;
            }
            lock (con)
            {
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }

        public static void Insert(string url, int level,
            int over, bool istext, string exT, string locationurl)
        {
            try
            {
                url = System.Web.HttpUtility.UrlEncode(url);
                locationurl = System.Web.HttpUtility.UrlEncode(locationurl);
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        // The ? placeholders are positional, so the parameters must be added in
                        // the same order as the column list; SQLite reads the quoted names in that
                        // list as column names.
                        command.CommandText = "insert into Links('url','level','isover','istext','ex','locationurl') values(?,?,?,?,?,?)";

                        SQLiteParameter SQLite_Param_url = new SQLiteParameter();
                        SQLite_Param_url.DbType = DbType.String;
                        SQLite_Param_url.Value = url;

                        SQLiteParameter SQLite_Param_level = new SQLiteParameter();
                        SQLite_Param_level.DbType = DbType.Int32;
                        SQLite_Param_level.Value = level;

                        SQLiteParameter SQLite_Param_isover = new SQLiteParameter();
                        SQLite_Param_isover.DbType = DbType.Int32;
                        SQLite_Param_isover.Value = over;

                        SQLiteParameter SQLite_Param_istext = new SQLiteParameter();
                        SQLite_Param_istext.DbType = DbType.Boolean;
                        SQLite_Param_istext.Value = istext;

                        SQLiteParameter SQLite_Param_ex = new SQLiteParameter();
                        SQLite_Param_ex.DbType = DbType.String;
                        SQLite_Param_ex.Value = exT;

                        SQLiteParameter SQLite_Param_location = new SQLiteParameter();
                        SQLite_Param_location.DbType = DbType.String;
                        SQLite_Param_location.Value = locationurl;


                        command.Parameters.Add(SQLite_Param_url);
                        command.Parameters.Add(SQLite_Param_level);
                        command.Parameters.Add(SQLite_Param_isover);
                        command.Parameters.Add(SQLite_Param_istext);
                        command.Parameters.Add(SQLite_Param_ex);
                        command.Parameters.Add(SQLite_Param_location);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList(url, ex);
            }
        }

        /// <summary>
        /// Adds one UrlReplace row; only url and urllabel are URL-encoded, while htmllabel and
        /// attname are stored as given.
        /// </summary>
        public static void Insert(string url, string htmllabel, string attname, string urllabel)
        {
            try
            {

                url = System.Web.HttpUtility.UrlEncode(url);
                urllabel = System.Web.HttpUtility.UrlEncode(urllabel);

                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = "insert into UrlReplace('url','htmllabel','attname','urllabel') values(?,?,?,?)";

                        SQLiteParameter SQLite_Param_url = new SQLiteParameter();
                        SQLite_Param_url.DbType = DbType.String;
                        SQLite_Param_url.Value = url;

                        SQLiteParameter SQLite_Param_htmllabel = new SQLiteParameter();
                        SQLite_Param_htmllabel.DbType = DbType.String;
                        SQLite_Param_htmllabel.Value = htmllabel;

                        SQLiteParameter SQLite_Param_attname = new SQLiteParameter();
                        SQLite_Param_attname.DbType = DbType.String;
                        SQLite_Param_attname.Value = attname;

                        SQLiteParameter SQLite_Param_urllabel = new SQLiteParameter();
                        SQLite_Param_urllabel.DbType = DbType.String;
                        SQLite_Param_urllabel.Value = urllabel;


                        command.Parameters.Add(SQLite_Param_url);
                        command.Parameters.Add(SQLite_Param_htmllabel);
                        command.Parameters.Add(SQLite_Param_attname);
                        command.Parameters.Add(SQLite_Param_urllabel);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList(url, ex);
            }
        }

        /// <summary>
        /// Runs all commands in one transaction. If they all succeed, it commits and returns true.
        /// On the first failure it rolls back every earlier command, logs the error and returns
        /// false. An empty list commits nothing and returns true. Each command is disposed after it
        /// runs, so callers must not reuse it.
        /// </summary>
        public static bool Batch(List<SQLiteCommand> coms)
        {
            bool b = false;
            try
            {
                SQLiteTransaction tran;
                lock (con)
                {
                    OpenCon();
                    tran = con.BeginTransaction();
                    try
                    {
                        for (int i = 0; i < coms.Count; i++)
                        {
                            using (SQLiteCommand command = coms[i])
                            {
                                // Each command is attached to con here, so callers can build
                                // commands without a connection, as LoadDatabase does.
                                command.Connection = con;
                                command.ExecuteNonQuery();
                            }
                        }

                        tran.Commit();
                        b = true;
                    }
                    catch { tran.Rollback(); throw; }
                    finally { tran.Dispose(); }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System:Batch", ex);
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Returns the decoded url of one row with isover=0. It returns "" when no such row is
        /// left, when the stored url is blank, or on error. Without ORDER BY, the query does not
        /// fix which pending row comes back.
        /// </summary>
        public static string GetUrl()
        {
            try
            {
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        try
                        {
                            command.CommandText = "select url from Links where isover=0  LIMIT 1";
                            string s = command.ExecuteScalar() as string;
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                s = System.Web.HttpUtility.UrlDecode(s);
                                return s;
                            }
                        }
                        catch (Exception ex0)
                        {
                            Error.AddToList("System:GetUrl:0", ex0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System:GetUrl", ex);
            }
            return "";
        }

        /// <summary>
        /// Counts rows with a non-null url, or returns -1 when the query fails, such as before
        /// InitMemory.
        /// </summary>
        public static int GetCount()
        {
            int i = -1;
            try
            {
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = "select count(url) from Links";
                        i = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System.GetCount", ex);
            }
            return i;
        }

        /// <summary>
        /// Counts Links rows whose column strCol equals strValue, ignoring case. Because strCol is
        /// pasted into the SQL text, the regex admits only a plain identifier: "level" passes,
        /// while "url; drop" returns -1 without querying. strValue is compared as given, so for url
        /// or locationurl it must already be URL-encoded to match stored text.
        /// </summary>
        public static int GetCount(string strCol, string strValue)
        {
            int i = -1;
            try
            {
                if (string.IsNullOrEmpty(strCol) || !System.Text.RegularExpressions.Regex.IsMatch(strCol, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    return i;
                }
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        // NOCASE folds only ASCII letters, so an encoded value such as "%3A" also
                        // matches the stored "%3a".
                        command.CommandText = "select count(url) from Links where " + strCol + "=:bbb COLLATE NOCASE";
                        command.Parameters.Add(":bbb", DbType.String);
                        command.Parameters[0].Value = strValue;
                        i = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System:GetCount2", ex);
            }
            return i;
        }

        /// <summary>
        /// Counts rows with the given isover status; since isover is an int, only digits and a
        /// minus sign can enter the SQL text.
        /// </summary>
        public static int GetCount_IsOver(int isover)
        {
            int i = -1;
            try
            {
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = "select count(url) from Links where isover=" + isover.ToString();
                        i = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System:GetCount_IsOver", ex);
            }
            return i;
        }

        public static int GetCount_Error()
        {
            int i = -1;
            try
            {
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        // Rows whose ex is NULL are not counted, because NULL<>'' is not true in
                        // SQL.
                        command.CommandText = "select count(url) from Links where ex<>''";
                        i = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System:GetCount_Error", ex);
            }
            return i;
        }

        /// <summary>
        /// Runs whatever SQL text it is given and returns the rows in a DataTable; url and
        /// locationurl columns come back still encoded. On failure it logs the error and returns
        /// the table without throwing.
        /// </summary>
        public static DataTable Select(string sql)
        {
            DataTable table = new DataTable();
            try
            {
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = sql;
                        SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                        adapter.Fill(table);
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System:Select", ex);
            }
            return table;
        }

        /// <summary>
        /// Looks up a row by its encoded url. On a match it writes the row's fields into the ref
        /// arguments as strings, decoding only locationurl, and returns true. With no match the
        /// refs keep their incoming values and false is returned. With duplicate urls only the
        /// first row returned is used.
        /// </summary>
        public static bool GetObjFromUrl(string url, ref object level, ref object isover, ref object istext, ref object exT, ref object locationurl)
        {
            bool b = false;
            DataTable table = new DataTable();
            try
            {
                url = System.Web.HttpUtility.UrlEncode(url);
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = "select * from Links where url=?";

                        SQLiteParameter SQLite_Param_url = new SQLiteParameter();
                        SQLite_Param_url.DbType = DbType.String;
                        SQLite_Param_url.Value = url;
                        command.Parameters.Add(SQLite_Param_url);

                        SQLiteDataAdapter adapter = new SQLiteDataAdapter(command);
                        adapter.Fill(table);
                    }
                    if (table != null && table.Rows.Count > 0)
                    {
                        level = table.Rows[0]["level"].ToString();
                        isover = table.Rows[0]["isover"].ToString();
                        istext = table.Rows[0]["istext"].ToString();
                        exT = table.Rows[0]["ex"].ToString();
                        locationurl = System.Web.HttpUtility.UrlDecode(table.Rows[0]["locationurl"].ToString());
                        b = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList("System:GetObjFromUrl", ex);
            }
            return b;
        }

        /// <summary>
        /// Overwrites every column except level on each row with this url; when no row matches,
        /// nothing changes and no error is logged.
        /// </summary>
        public static void Update(string url,
            int over, bool istext, string exT, string locationurl)
        {
            try
            {
                url = System.Web.HttpUtility.UrlEncode(url);
                locationurl = System.Web.HttpUtility.UrlEncode(locationurl);
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = "update Links set isover=?,istext=?,ex=?,locationurl=? where url=?";

                        SQLiteParameter SQLite_Param_url = new SQLiteParameter();
                        SQLite_Param_url.DbType = DbType.String;
                        SQLite_Param_url.Value = url;

                        SQLiteParameter SQLite_Param_isover = new SQLiteParameter();
                        SQLite_Param_isover.DbType = DbType.Int32;
                        SQLite_Param_isover.Value = over;


                        SQLiteParameter SQLite_Param_istext = new SQLiteParameter();
                        SQLite_Param_istext.DbType = DbType.Boolean;
                        SQLite_Param_istext.Value = istext;

                        SQLiteParameter SQLite_Param_ex = new SQLiteParameter();
                        SQLite_Param_ex.DbType = DbType.String;
                        SQLite_Param_ex.Value = exT;

                        SQLiteParameter SQLite_Param_location = new SQLiteParameter();
                        SQLite_Param_location.DbType = DbType.String;
                        SQLite_Param_location.Value = locationurl;


                        // url is added last because its ? comes last in the statement, after the
                        // four SET placeholders.
                        command.Parameters.Add(SQLite_Param_isover);
                        command.Parameters.Add(SQLite_Param_istext);
                        command.Parameters.Add(SQLite_Param_ex);
                        command.Parameters.Add(SQLite_Param_location);
                        command.Parameters.Add(SQLite_Param_url);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList(url, ex);
            }
        }

        /// <summary>
        /// Sets isover to 2 on every row with this url.
        /// </summary>
        public static void SetOver(string url)
        {
            try
            {
                url = System.Web.HttpUtility.UrlEncode(url);
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = "update Links set isover=2 where url=?";


                        SQLiteParameter SQLite_Param_url = new SQLiteParameter();
                        SQLite_Param_url.DbType = DbType.String;
                        SQLite_Param_url.Value = url;

                        command.Parameters.Add(SQLite_Param_url);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList(url, ex);
            }
        }

        /// <summary>
        /// Sets isover to 3 and stores the encoded locationurl on every row with this url.
        /// </summary>
        public static void SetOver(string url, string locationurl)
        {
            try
            {
                url = System.Web.HttpUtility.UrlEncode(url);
                locationurl = System.Web.HttpUtility.UrlEncode(locationurl);
                lock (con)
                {
                    OpenCon();
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        command.Connection = con;
                        command.CommandText = "update Links set isover=3,locationurl=? where url=?";

                        SQLiteParameter SQLite_Param_url = new SQLiteParameter();
                        SQLite_Param_url.DbType = DbType.String;
                        SQLite_Param_url.Value = url;

                        SQLiteParameter SQLite_Param_location = new SQLiteParameter();
                        SQLite_Param_location.DbType = DbType.String;
                        SQLite_Param_location.Value = locationurl;

                        command.Parameters.Add(SQLite_Param_location);
                        command.Parameters.Add(SQLite_Param_url);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Error.AddToList(url, ex);
            }
        }

        /// <summary>
        /// Copies the whole in-memory database into filedb, replacing any existing file; it has no
        /// try block, so errors reach the caller.
        /// </summary>
        public static void SaveDatabase(string filedb)
        {
            SQLiteMemoryManager manager = new SQLiteMemoryManager();
            manager._globalConnection = con;
            manager.BackupDatabase(filedb, false);
        }

        /// <summary>
        /// Replaces the in-memory contents with the database in filedb. It then turns every
        /// isover=1 row back to 0, so GetUrl will return those rows again.
        /// </summary>
        public static void LoadDatabase(string filedb)
        {
            SQLiteMemoryManager manager = new SQLiteMemoryManager();
            manager._globalConnection = con;
            manager.BackupDatabase(filedb, true);
            Batch(new List<SQLiteCommand>() { new SQLiteCommand("update Links set isover=0 where isover=1") });
        }

        /// <summary>
        /// Copies between _globalConnection and a database reached by a connection string or an
        /// existing connection; _globalConnection must be set before any BackupDatabase call.
        /// </summary>
        public class SQLiteMemoryManager
        {
            public SQLiteConnection _globalConnection; // 全局连接

            /**
            * Backup database
            * @param isFileToMemory
            * true:表示数据加载到内存
            * false:表示数据加载到文件
            */
            public void BackupDatabase(string dbFile, bool isFileToMemory)
            {
                // When saving to a file, an existing file is deleted first, so the backup is
                // written into a new file.
                if (!isFileToMemory)
                {
                    if (File.Exists(dbFile))
                    {
                        File.Delete(dbFile);
                    }
                }
                // The using block disposes the file connection once the copy ends, which releases
                // the file.
                string connStr = string.Format("Data Source={0};Version=3", dbFile);
                using (SQLiteConnection conn = new SQLiteConnection(connStr))
                {
                    BackupDatabase(conn, isFileToMemory);
                }
            }
            /// <summary>
            /// Same copy for a database opened with a password; FailIfMissing=false lets opening
            /// create the file when it does not exist.
            /// </summary>
            public void BackupDatabase(string dbPath, string password, bool isFileToMemory)
            {
                string connStr = "Data Source=" + dbPath + ";Pooling=true;FailIfMissing=false;Password=" + password;
                using (SQLiteConnection conn = new SQLiteConnection(connStr))
                {
                    BackupDatabase(conn, isFileToMemory);
                }
            }
            /// <summary>
            /// Opens the file connection if it is closed; the direction of the copy follows
            /// isFileToMemory.
            /// </summary>
            public void BackupDatabase(SQLiteConnection dbfileConnection, bool isFileToMemory)
            {
                if (dbfileConnection.State == ConnectionState.Closed)
                {
                    dbfileConnection.Open();
                }
                if (isFileToMemory)
                {
                    // "main" names the database on both sides, -1 copies all pages in one step,
                    // null gives no progress callback, and 0 is the retry delay; here the file is
                    // the source, and its data overwrites the in-memory database.
                    dbfileConnection.BackupDatabase(_globalConnection, "main", "main", -1, null, 0);
                }
                else
                {
                    _globalConnection.BackupDatabase(dbfileConnection, "main", "main", -1, null, 0);
                }
            }
        }
    }
}
