/*
 * Downloads a page or file over plain HTTP, stores it on disk and queues a database update, then
 * pulls link URLs out of fetched HTML and CSS. GetHtml and GetHtml2 each request a URL, sort the
 * response by its Content-Type, and then either decode text to a string or copy other bodies as
 * raw bytes. Both hand the result to SaveFile, which writes it to a path built from the requested
 * URL and queues an "update Links" command through ManageOp. GetURLFromHtml_URI walks returned
 * HTML with SgmlReader, using the LinkElement table through IsLinkElement to decide which
 * attributes hold URLs and CheckEleStyleAtt to catch inline background images, and it also scans
 * CSS text for url(...) values. Failures are logged through Error.AddToList or swallowed, so
 * callers get an empty string or a partial list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Data.SQLite;
using System.Data;
using System.Web;
using Sgml;
using System.Xml;

namespace DalviRia
{
    /// <summary>
    /// 抓取连接
    /// </summary>
    public class Scrapping
    {
        /// <summary>
        /// Characters stripped from both ends of a url(...) match in CheckEleStyleAtt, so quotes,
        /// parentheses, whitespace and nulls around the address are removed.
        /// </summary>
        private static char[] UrlTrimChars = new char[] { ':', '\r', '\n', ' ', '\0', '\'', '\"', '(', ')' };
        
        public static List<string> fileTypes = new List<string>();

        static Scrapping()
        {
            // Pages name code-page charsets such as gb2312 or windows-1252, which .NET knows
            // only once this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
        
        /// <summary>
        /// Fetches strUrl and returns the decoded body when the response is text; any other type is
        /// saved to disk and gives "". Any failure also returns "". urlPath starts as strUrl and
        /// becomes the response URI after redirects, while the saved file is still named from
        /// strUrl.
        /// </summary>
        public static string GetHtml(string strUrl, int timeout, int threadid
            , string saveDir, out string urlPath)
        {
            urlPath = strUrl;
            HttpWebResponse myResp = null;
            try
            {
                Uri myUri = new Uri(strUrl);
                if (myUri.Scheme == Uri.UriSchemeHttp)
                {
                    string strHtml = "";
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(strUrl);
                    // Timeout is in milliseconds and bounds the wait for GetResponse.
                    req.Timeout = timeout;
                    myResp = (HttpWebResponse)req.GetResponse();
                    // Classification is by substring, checked in this order, so the first match
                    // wins. "text/html; charset=utf-8" becomes Text, "application/pdf" becomes
                    // Application, and a type containing none of the eight words throws below.
                    string cType = myResp.ContentType.ToLower();
                    urlPath = myResp.ResponseUri.AbsoluteUri;
                    OBUtility.EContentType? contenttype = null;
                    if (cType.IndexOf("text") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Text;
                    }
                    else if (cType.IndexOf("application") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Application;
                    }
                    else if (cType.IndexOf("audio") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Audio;
                    }
                    else if (cType.IndexOf("drawing") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Drawing;
                    }
                    else if (cType.IndexOf("image") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Image;
                    }
                    else if (cType.IndexOf("message") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Message;
                    }
                    else if (cType.IndexOf("model") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Model;
                    }
                    else if (cType.IndexOf("video") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Video;
                    }

                    // An unrecognised type becomes an exception so that the catch block records it
                    // with the URL and no file is written.
                    if (contenttype == null)
                        throw new Exception("ContentType:" + cType);
                    using (Stream resStream = myResp.GetResponseStream())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            if (contenttype == OBUtility.EContentType.Text)
                            {
                                Encoding encoding = null;
                                try
                                {
                                    // The charset comes from the Content-Type header. A value
                                    // GetEncoding does not know falls back to Encoding.Default; no
                                    // charset leaves encoding null so the reader detects a byte
                                    // order mark instead.
                                    string charset = new System.Net.Mime.ContentType(myResp.ContentType).CharSet;
                                    if (!string.IsNullOrWhiteSpace(charset))
                                    {
                                        encoding = Encoding.GetEncoding(charset);
                                    }
                                }
                                catch
                                {
                                    encoding = Encoding.Default;
                                }
                                StreamReader sr = null;
                                if (encoding == null)
                                {
                                    // With no declared charset the reader looks for a byte order
                                    // mark and otherwise reads UTF-8.
                                    sr = new StreamReader(resStream, true);
                                }
                                else
                                {
                                    sr = new StreamReader(resStream, encoding);
                                }
                                strHtml = sr.ReadToEnd();
                                sr.Close();
                                myResp.Close();

                                // The decoded text is stored as UTF-16 bytes because SaveFile
                                // decodes Text content with Encoding.Unicode before writing it;
                                // bytes in any other encoding would be misread there.
                                byte[] bytes = Encoding.Unicode.GetBytes(strHtml);
                                ms.Write(bytes, 0, bytes.Length);
                                ms.Flush();

                                SaveFile(saveDir, strUrl, contenttype.Value, ms);
                            }
                            else
                            {
                                // Non-text bodies are copied unchanged in 1 KB chunks until Read
                                // returns 0, and strHtml stays "" so callers get no text for them.
                                byte[] buffer = new byte[1024];
                                int read = resStream.Read(buffer, 0, buffer.Length);

                                while (read > 0)
                                {
                                    ms.Write(buffer, 0, read);
                                    read = resStream.Read(buffer, 0, buffer.Length);
                                }
                                ms.Flush();

                                SaveFile(saveDir, strUrl, contenttype.Value, ms);
                            }
                        }
                    }
                    // Any exception from this second close is ignored, so a download that was
                    // already saved still returns its text.
                    try
                    {
                        myResp.Close();
                        myResp = null;
                    }
                    catch
                    { }
                    return strHtml;
                }
            }
            catch(Exception ex)
            {
                // The method then returns "", with urlPath left at whatever it held when the error
                // occurred.
                Error.AddToList(strUrl, ex);
                if (myResp != null)
                    myResp.Close();
            }
            return "";
        }

        /// <summary>
        /// Same fetch, save and return contract as GetHtml, differing when a text response declares
        /// no charset in its header. In that case the whole body is buffered, the HTML is searched
        /// for a meta charset declaration, and the bytes are decoded again with that encoding. With
        /// a header charset it follows the same steps as GetHtml.
        /// </summary>
        public static string GetHtml2(string strUrl, int timeout, int threadid
            , string saveDir, out string urlPath)
        {
            urlPath = strUrl;
            HttpWebResponse myResp = null;
            try
            {
                Uri myUri = new Uri(strUrl);
                if (myUri.Scheme == Uri.UriSchemeHttp)
                {
                    string strHtml = "";
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(strUrl);
                    req.Timeout = timeout;
                    myResp = (HttpWebResponse)req.GetResponse();
                    string cType = myResp.ContentType.ToLower();
                    urlPath = myResp.ResponseUri.AbsoluteUri;
                    OBUtility.EContentType? contenttype = null;
                    if (cType.IndexOf("text") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Text;
                    }
                    else if (cType.IndexOf("application") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Application;
                    }
                    else if (cType.IndexOf("audio") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Audio;
                    }
                    else if (cType.IndexOf("drawing") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Drawing;
                    }
                    else if (cType.IndexOf("image") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Image;
                    }
                    else if (cType.IndexOf("message") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Message;
                    }
                    else if (cType.IndexOf("model") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Model;
                    }
                    else if (cType.IndexOf("video") >= 0)
                    {
                        contenttype = OBUtility.EContentType.Video;
                    }

                    if (contenttype == null)
                        throw new Exception("ContentType:" + cType);
                    using (Stream resStream = myResp.GetResponseStream())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            if (contenttype == OBUtility.EContentType.Text)
                            {
                                Encoding encoding = null;
                                try
                                {
                                    string charset = new System.Net.Mime.ContentType(myResp.ContentType).CharSet;
                                    if (!string.IsNullOrWhiteSpace(charset))
                                    {
                                        encoding = Encoding.GetEncoding(charset);
                                    }
                                }
                                catch
                                {
                                    encoding = Encoding.Default;
                                }
                                StreamReader sr = null;
                                if (encoding == null)
                                {

                                    // Raw bytes are kept in ms so the body can be decoded twice:
                                    // once to find a meta charset and once with the charset found.
                                    byte[] buffer = new byte[1024];
                                    int read = resStream.Read(buffer, 0, buffer.Length);

                                    while (read > 0)
                                    {
                                        ms.Write(buffer, 0, read);
                                        read = resStream.Read(buffer, 0, buffer.Length);
                                    }
                                    ms.Flush();
                                    try
                                    {
                                        // The copy loop left the position at the end, so without
                                        // this rewind the sniffing reader would see nothing.
                                        ms.Position = 0;
                                        // This first pass only needs to locate the meta tag; it
                                        // decodes with byte order mark detection, falling back to
                                        // UTF-8.
                                        string cc = new StreamReader(ms, true).ReadToEnd();
                                        // For example, '<meta charset="gb2312">' matches. The
                                        // second regex isolates 'charset="gb2312', Substring(8)
                                        // drops "charset=", and the third regex keeps the first
                                        // run of letters, digits and hyphens.
                                        Regex reg = new Regex("<meta[^>]*?charset[\\s]*=[\\s]*[\"']?(\\w+)[a-zA-Z0-9\\-]*", RegexOptions.IgnoreCase);
                                        Match mat = reg.Match(cc);
                                        if (mat.Success)
                                        {
                                            cc = mat.Groups[0].Value;
                                            reg = new Regex("charset[\\s]*=[\\s]*[\"']?(\\w+)[a-zA-Z0-9\\-]*", RegexOptions.IgnoreCase);
                                            cc = reg.Match(cc).Groups[0].Value.Substring(8).Trim();
                                            // Spaces around the equals sign survive Substring(8):
                                            // 'charset = utf-8' becomes '= utf-8' after Substring
                                            // and Trim, and this regex then picks out 'utf-8'.
                                            reg = new Regex("[a-zA-Z0-9\\-]+", RegexOptions.IgnoreCase);
                                            mat = reg.Match(cc);
                                            if (mat.Success)
                                            {
                                                // An unknown name makes GetEncoding throw; the empty
                                                // catch leaves encoding null, so the text is decoded
                                                // with byte order mark detection below.
                                                encoding = Encoding.GetEncoding(mat.Groups[0].Value);
                                                
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // Rewound again because the sniffing reader consumed the
                                    // buffer.
                                    ms.Position = 0;
                                    if (encoding != null)
                                    {
                                        strHtml = new StreamReader(ms, encoding).ReadToEnd();
                                    }
                                    else
                                    {
                                        strHtml = new StreamReader(ms, true).ReadToEnd();
                                    }

                                    // A separate stream is used because ms still holds the raw
                                    // response bytes, while SaveFile expects UTF-16 text for the
                                    // Text type.
                                    using (MemoryStream msText = new MemoryStream())
                                    {
                                        byte[] bytes = Encoding.Unicode.GetBytes(strHtml);
                                        msText.Write(bytes, 0, bytes.Length);
                                        msText.Flush();

                                        SaveFile(saveDir, strUrl, contenttype.Value, msText);
                                    }
                                }
                                else
                                {
                                    // A charset from the header is used directly and no meta tag
                                    // is checked.
                                    sr = new StreamReader(resStream, encoding);
                                    strHtml = sr.ReadToEnd();

                                    byte[] bytes = Encoding.Unicode.GetBytes(strHtml);
                                    ms.Write(bytes, 0, bytes.Length);
                                    ms.Flush();

                                    SaveFile(saveDir, strUrl, contenttype.Value, ms);
                                }
                               
                            }
                            else
                            {
                                byte[] buffer = new byte[1024];
                                int read = resStream.Read(buffer, 0, buffer.Length);

                                while (read > 0)
                                {
                                    ms.Write(buffer, 0, read);
                                    read = resStream.Read(buffer, 0, buffer.Length);
                                }
                                ms.Flush();

                                SaveFile(saveDir, strUrl, contenttype.Value, ms);
                            }
                        }
                    }
                    try
                    {
                        myResp.Close();
                        myResp = null;
                    }
                    catch
                    { }
                    
                    return strHtml;
                }
            }
            catch (Exception ex)
            {
                Error.AddToList(strUrl, ex);
                if (myResp != null)
                    myResp.Close();
            }
            return "";
        }
        
        /// <summary>
        /// Classifies the entries of LinkElement.LinkElements: Content for a, area, frame, iframe
        /// and link, and Resource for every other entry.
        /// </summary>
        public enum UriType
        {
            Content,
            Resource

        }
        internal sealed class LinkElement
        {
            /// <summary>
            /// Table of HTML tag names and the attributes that can carry a URL on each.
            /// IsLinkElement returns the first entry whose name matches, and a tag absent here
            /// contributes links only through its style attribute.
            /// </summary>
            public static readonly LinkElement[] LinkElements = new LinkElement[]
            {
                new LinkElement(UriType.Content, "a", "href"),
                new LinkElement(UriType.Resource, "applet", "archive", "codebase", "code"),
                new LinkElement(UriType.Content, "area", "href"),
                new LinkElement(UriType.Resource, "base", "href"),
                new LinkElement(UriType.Resource, "bgsound", "src"),
                new LinkElement(UriType.Resource, "blockquote", "cite"),
                new LinkElement(UriType.Resource, "body", "background"),
                new LinkElement(UriType.Resource, "del", "cite"),
                new LinkElement(UriType.Resource, "embed", "pluginspage", "src"),
                new LinkElement(UriType.Resource, "form", "action"),
                new LinkElement(UriType.Content, "frame", "src", "longdesc"),
                new LinkElement(UriType.Content, "iframe", "src", "longdesc"),
                new LinkElement(UriType.Resource, "ilayer", "background"),
                new LinkElement(UriType.Resource, "img", "src", "lowsrc", "longdesc", "usemap"),
                new LinkElement(UriType.Resource, "input", "src", "usemap"),
                new LinkElement(UriType.Resource, "ins", "cite"),
                new LinkElement(UriType.Resource, "isindex", "action"),
                new LinkElement(UriType.Resource, "head", "profile"),
                new LinkElement(UriType.Resource, "layer", "background", "src"),
                new LinkElement(UriType.Content, "link", "href"),
                new LinkElement(UriType.Resource, "object", "classid", "codebase", "data", "archive", "usemap"),
                new LinkElement(UriType.Resource, "q", "cite"),
                new LinkElement(UriType.Resource, "script", "src", "for"),
                new LinkElement(UriType.Resource, "table", "background"),
                new LinkElement(UriType.Resource, "td", "background"),
                new LinkElement(UriType.Resource, "th", "background"),
                new LinkElement(UriType.Resource, "tr", "background"),
                new LinkElement(UriType.Resource, "xmp", "href"),
            };

            public readonly UriType LinkType;
            public readonly string Name;
            public readonly string[] Attributes;
            /// <summary>
            /// Private, so entries exist only in the static table above.
            /// </summary>
            private LinkElement(UriType linkType, string name, params string[] attributes)
            {
                LinkType = linkType;
                Name = name;
                Attributes = attributes;
            }
        }

        /// <summary>
        /// Returns one LinkEle per URL-bearing attribute found in strHtml, in document order, with
        /// the attribute value unresolved and not de-duplicated; GetUrl can make such values
        /// absolute. cssurl receives url(...) values only when the extension of strCurrentUrl is
        /// css. Any exception stops parsing and returns what was collected so far.
        /// </summary>
        public static List<LinkEle> GetURLFromHtml_URI(string strHtml, string strCurrentUrl, out List<string> cssurl)
        {
            List<LinkEle> list = new List<LinkEle>();
            cssurl = new List<string>();
            try
            {
                SgmlReader sgml = new SgmlReader();
                if (sgml == null)
                    return list;
                sgml.SetBaseUri(strCurrentUrl);
                // Setting DocType to HTML lets SgmlReader parse the text as HTML instead of strict
                // XML.
                sgml.DocType = "HTML";
                sgml.InputStream = new StringReader(strHtml);

                string[] linkAttributeNames;
                UriType linkType;
                string eleName;
                while (sgml.Read())
                {
                    XmlNodeType nType = sgml.NodeType;
                    if (nType == XmlNodeType.Element)
                    {
                        // The element name is saved before the attribute loop because
                        // MoveToNextAttribute changes sgml.Name to each attribute's name.
                        eleName = sgml.Name;
                        if (IsLinkElement(sgml.Name, out linkAttributeNames, out linkType))
                        {
                            while (sgml.MoveToNextAttribute())
                            {

                                foreach (string linkAttributeName in linkAttributeNames)
                                {
                                    // Matching ignores case, so HREF and href both count. Every
                                    // attribute, matched or not, then goes to CheckEleStyleAtt,
                                    // which acts only on style.
                                    if (string.Compare(linkAttributeName, sgml.Name, true) == 0)
                                    {
                                        list.Add(new LinkEle()
                                        {
                                            Ele = eleName,
                                            Att = sgml.Name,
                                            Url = sgml.Value
                                        });
                                    }
                                }
                                CheckEleStyleAtt(sgml.Name, sgml.Value, list, eleName);
                            }
                        }
                        else
                        {
                            while (sgml.MoveToNextAttribute())
                            {
                                CheckEleStyleAtt(sgml.Name, sgml.Value, list, eleName);
                            }
                        }
                    }
                }


                // The CSS scan keys on the page URL's extension, compared without case, and runs
                // in addition to the element pass.
                string ext = Path.GetExtension(strCurrentUrl);

                if (!string.IsNullOrEmpty(ext) && ext.Length > 1 && ext.Substring(1).ToLower() == "css" && !string.IsNullOrEmpty(strHtml))
                {
                    // The capture stops at whitespace or ')'. So in url( 'img/a.png' ) it captures
                    // 'img/a.png' with its quotes, and the next lines strip one quote from each
                    // end to leave img/a.png.
                    MatchCollection mcssurl = Regex.Matches(strHtml, "url\\s*\\(\\s*([^\\)\\s]+)\\s*\\)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (mcssurl.Count > 0)
                    {
                        foreach (Match m in mcssurl)
                        {
                            if (m != null && m.Success)
                            {
                                string u = m.Groups[1].Value;
                                // Each end is checked separately and loses at most one quote
                                // character.
                                if (u.StartsWith("'") || u.StartsWith("\""))
                                    u = u.Substring(1);
                                if (u.EndsWith("'") || u.EndsWith("\""))
                                    u = u.Substring(0, u.Length - 1);
                                cssurl.Add(u);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// Linear, case-insensitive lookup in LinkElement.LinkElements. On a miss it returns false
        /// with null attribute names and Resource as a placeholder type.
        /// </summary>
        private static bool IsLinkElement(string name, out string[] linkAttributeNames, out UriType linkType)
        {
            foreach (var linkElement in LinkElement.LinkElements)
            {

                if (string.Compare(name, linkElement.Name, true) == 0)
                {
                    linkAttributeNames = linkElement.Attributes;
                    linkType = linkElement.LinkType;
                    return true;
                }
            }
            linkAttributeNames = null;
            linkType = UriType.Resource;
            return false;
        }

        /// <summary>
        /// One link found in HTML. For attribute links Ele is the tag and Att the attribute name;
        /// for inline background images CheckEleStyleAtt sets Ele to "style_BACKGROUND-IMAGE" and
        /// puts the tag name in Att.
        /// </summary>
        public class LinkEle
        {
            public string Ele
            {
                get;
                set;
            }
            public string Att
            {
                get;
                set;
            }
            public string Url
            {
                get;
                set;
            }
        }

        public static string GetUrl(string baseuri,string url)
        {
            try
            { 
                Uri uri = new Uri(new Uri(baseuri),url);
                return uri.ToString();
            }
            catch
            {
                return baseuri;
            }
        }

        

        /// <summary>
        /// Adds at most one entry per style attribute: the first url(...) after the first
        /// BACKGROUND-IMAGE word, compared without case. The "background" shorthand alone does not
        /// match, since the \b pattern needs the full property name.
        /// </summary>
        private static void CheckEleStyleAtt(string srName, string srValue, List<LinkEle> listURL,string ele)
        {
            try
            {
                if (string.Compare("style", srName, true) == 0)
                {
                    Regex reg1 = new Regex(@"\bBACKGROUND-IMAGE\b", RegexOptions.IgnoreCase);
                    Match m2 = reg1.Match(srValue);
                    if (m2.Success)
                    {
                        // 16 is the length of "BACKGROUND-IMAGE", so the url search starts just
                        // after the property name.
                        int start = m2.Index + 16;
                        // The optional opening quote is captured and must also close the value.
                        // For "background-image:url('img/bg.png')" the match is url('img/bg.png');
                        // Substring(3) removes "url", and trimming UrlTrimChars removes the
                        // parentheses and quotes, leaving img/bg.png.
                        Regex reg2 = new Regex(@"url\((['""]?)(.+?[^'""])\1\)", RegexOptions.IgnoreCase);
                        Match m3 = reg2.Match(srValue, start);
                        if (m3.Success)
                        {
                            listURL.Add(new LinkEle()
                            {
                                Att = ele,
                                Ele = "style_BACKGROUND-IMAGE",
                                Url = m3.Value.Substring(3).Trim(UrlTrimChars)
                            });
                        }
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Writes the buffered content to the path that OBUtility.ConvertUrlToFile builds from Root
        /// and url, then queues an update that sets isover=3 on the url's Links row and records the
        /// file path. Text content is expected as UTF-16 bytes and saved as UTF-16 text; other
        /// types are written byte for byte. Errors are logged with the url and not rethrown.
        /// </summary>
        private static void SaveFile(string Root, string url, OBUtility.EContentType type, MemoryStream ms)
        {
            try
            {
                ms.Position = 0;
                // Doubled backslashes in the built path collapse to one.
                string filePath =
                    OBUtility.ConvertUrlToFile(
                    Root, url).Replace(@"\\", @"\");
                // An existing file at the path is deleted first, so a refetch replaces the earlier
                // copy.
                if (File.Exists(filePath))
                {
                File.Delete(filePath);
                }
                switch (type)
                {
                    case OBUtility.EContentType.Text:
                        string str = Encoding.Unicode.GetString(ms.ToArray());
                        File.WriteAllText(filePath, str, Encoding.Unicode);
                        break;
                    default:
                        File.WriteAllBytes(filePath, ms.ToArray());
                        break;
                }

                // The placeholders are positional, so the parameters must be added in statement
                // order: the file path for locationurl first, then the url for the where clause.
                // Both values are URL-encoded, so a row matches only if Links stores its url in
                // that same encoded form.
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.CommandText = "update Links set isover=3,locationurl=? where url=?";
                SQLiteParameter param = new SQLiteParameter();
                param.DbType = DbType.String;
                param.Value = HttpUtility.UrlEncode(url);

                SQLiteParameter param1 = new SQLiteParameter();
                param1.DbType = DbType.String;
                param1.Value = HttpUtility.UrlEncode(filePath);

                cmd.Parameters.Add(param1);
                cmd.Parameters.Add(param);
                // The command is handed to ManageOp.GetMan() and is not executed in this method.
                ManageOp.GetMan().AddSqlCommand(cmd);

                try
                {
                    ms.Close();
                    ms = null;
                }
                catch
                { }
            }
            catch (Exception ex)
            {
                Error.AddToList(url, ex);
            }
        }






    }
}
