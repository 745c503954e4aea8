using System;
using System.Collections.Generic;

namespace DalviRia
{
    /// <summary>
    /// The errors of a crawl: each entry is the address (or "System:…" for the database) and the
    /// exception that was caught for it.
    /// </summary>
    public class Error
    {
        public static List<KeyValuePair<string, Exception>> ErrorList = new List<KeyValuePair<string, Exception>>();

        public static void AddToList(string url, Exception ex)
        {
            lock (ErrorList)
            {
                ErrorList.Add(new KeyValuePair<string, Exception>(url, ex));
            }
        }
    }
}
