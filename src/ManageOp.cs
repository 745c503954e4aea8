using System.Collections.Generic;
using System.Data.SQLite;

namespace DalviRia
{
    /// <summary>
    /// The one shared hand-over of database updates that Scrapping queues while it downloads.
    /// </summary>
    public class ManageOp
    {
        static ManageOp man = new ManageOp();

        public static ManageOp GetMan()
        {
            return man;
        }

        /// <summary>
        /// Runs the command at once through SqliteHelp.Batch.
        /// </summary>
        public void AddSqlCommand(SQLiteCommand cmd)
        {
            SqliteHelp.Batch(new List<SQLiteCommand>() { cmd });
        }
    }
}
