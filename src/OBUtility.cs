using System;
using System.IO;

namespace DalviRia
{
    public class OBUtility
    {
        /// <summary>
        /// The first word of a response's content type, as Scrapping.GetHtml sorts it.
        /// </summary>
        public enum EContentType
        {
            Text,
            Application,
            Audio,
            Drawing,
            Image,
            Message,
            Model,
            Video
        }

        /// <summary>
        /// The file in Root that holds the body of url: one file per address, named from its host,
        /// port, path and query, with every character that can't stand in a file name replaced by
        /// "_", so the extension stays. A path ending in "/" gives a name ending in "index.html".
        /// </summary>
        public static string ConvertUrlToFile(string Root, string url)
        {
            Uri uri = new Uri(url);
            string name = uri.Host + "_" + uri.Port + uri.PathAndQuery;
            if (name.EndsWith("/"))
            {
                name += "index.html";
            }
            foreach (char c in "\\/:*?\"<>|" + new string(Path.GetInvalidFileNameChars()))
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(Root, name);
        }
    }
}
