/*
 * Saves the contents of the SQLite tables Links and UrlReplace, together with project settings, to
 * an XML file and loads them back. SaveSolution writes an <ob> root carrying the settings as
 * attributes, a <links> element with one item per Links row, and a <linkr> element with one item
 * per UrlReplace row. LoadSolution reads the same layout, turns every item back into a
 * parameterised insert and runs them all as one batch through SqliteHelp.Batch. The two methods
 * must agree on section order and attribute names, since loading reads the sections by position
 * and the attributes by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace DalviRia
{
    public class XMLOp
    {
        /// <summary>
        /// proname and direction pass through Encrypt.Base64.encodeBase64String, while depth and
        /// region are written as decimal text. The root's start and end tags are joined by string
        /// concatenation around the two generated documents, so the file holds one line with no XML
        /// declaration and is overwritten each time.
        /// </summary>
        public static void SaveSolution(string filename, string proname, int depth
            , int region, string direction)
        {
            string xmlstart = "<ob proname='" + Encrypt.Base64.encodeBase64String(proname)
                + "' depth='" + depth.ToString()
                + "' region='" + region.ToString() + "' direction='"
                + Encrypt.Base64.encodeBase64String(direction)
                + "'>";
            string xmlend = "</ob>";

            XmlDocument xmldoc1 = new XmlDocument();
            xmldoc1.LoadXml("<links></links>");
            XmlElement rootElement1 = xmldoc1.DocumentElement;
            // A null table leaves <links> empty. Each column value goes through ToString, so a
            // database NULL is written as an empty string.
            DataTable dt = SqliteHelp.Select("select * from Links");
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Attributes are created and appended first, which fixes their order in the
                    // output; SetAttribute then fills these existing attributes instead of adding
                    // new ones.
                    XmlAttribute urlatt = xmldoc1.CreateAttribute("url");
                    XmlAttribute levelatt = xmldoc1.CreateAttribute("level");
                    XmlAttribute isoveratt = xmldoc1.CreateAttribute("isover");
                    XmlAttribute istextatt = xmldoc1.CreateAttribute("istext");
                    XmlAttribute exatt = xmldoc1.CreateAttribute("ex");
                    XmlAttribute locationurlatt = xmldoc1.CreateAttribute("locationurl");
                    XmlElement element1 = xmldoc1.CreateElement("item");
                    element1.Attributes.Append(urlatt);
                    element1.Attributes.Append(levelatt);
                    element1.Attributes.Append(isoveratt);
                    element1.Attributes.Append(istextatt);
                    element1.Attributes.Append(exatt);
                    element1.Attributes.Append(locationurlatt);
                    element1.SetAttribute("url", dt.Rows[i]["url"].ToString());
                    element1.SetAttribute("level", dt.Rows[i]["level"].ToString());
                    element1.SetAttribute("isover", dt.Rows[i]["isover"].ToString());
                    element1.SetAttribute("istext", dt.Rows[i]["istext"].ToString());
                    element1.SetAttribute("ex", dt.Rows[i]["ex"].ToString());
                    element1.SetAttribute("locationurl", dt.Rows[i]["locationurl"].ToString());
                    rootElement1.AppendChild(element1);
                }
            }

            // Same pattern for UrlReplace: a null table leaves <linkr> empty.
            XmlDocument xmldoc2 = new XmlDocument();
            xmldoc2.LoadXml("<linkr></linkr>");
            XmlElement rootElement2 = xmldoc2.DocumentElement;
            DataTable dt2 = SqliteHelp.Select("select * from UrlReplace");
            if (dt2 != null)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    XmlAttribute urlatt = xmldoc2.CreateAttribute("url");
                    XmlAttribute hlabelatt = xmldoc2.CreateAttribute("htmllabel");
                    XmlAttribute attnameatt = xmldoc2.CreateAttribute("attname");
                    XmlAttribute ulabelatt = xmldoc2.CreateAttribute("urllabel");
                    XmlElement element1 = xmldoc2.CreateElement("item");
                    element1.Attributes.Append(urlatt);
                    element1.Attributes.Append(hlabelatt);
                    element1.Attributes.Append(attnameatt);
                    element1.Attributes.Append(ulabelatt);

                    element1.SetAttribute("url", dt2.Rows[i]["url"].ToString());
                    element1.SetAttribute("htmllabel", dt2.Rows[i]["htmllabel"].ToString());
                    element1.SetAttribute("attname", dt2.Rows[i]["attname"].ToString());
                    element1.SetAttribute("urllabel", dt2.Rows[i]["urllabel"].ToString());
                    rootElement2.AppendChild(element1);
                }
            }

            File.WriteAllText(filename, xmlstart + xmldoc1.OuterXml + xmldoc2.OuterXml + xmlend, Encoding.UTF8);
        }


        /// <summary>
        /// Reads a file in the SaveSolution layout and returns its settings as strings, with
        /// proname and direction decoded; depth and region are not parsed. The root must have
        /// exactly two children, taken by position as links then linkr, and any other count throws
        /// before the database is touched. A missing attribute, or a level, isover or istext value
        /// that does not convert, also throws, and because commands are only collected until the
        /// end, nothing is inserted in that case.
        /// </summary>
        public static void LoadSolution(string filename, out string proname, out string depth
            , out string region, out string direction)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(File.ReadAllText(filename, Encoding.UTF8));
            List<SQLiteCommand> sqlist = new List<SQLiteCommand>();
            XmlElement rootElement = xmldoc.DocumentElement;
            proname = Encrypt.Base64.decodeBase64String(rootElement.Attributes["proname"].Value);
            depth = rootElement.Attributes["depth"].Value;
            region = rootElement.Attributes["region"].Value;
            direction = Encrypt.Base64.decodeBase64String(rootElement.Attributes["direction"].Value);
            XmlNodeList nodelist = rootElement.ChildNodes;
            // The check counts child nodes of every kind, so a comment node between the two
            // sections also fails it.
            if (nodelist.Count != 2)
            {
                throw new Exception("read xml link count error");
            }

            XmlNodeList linkNodes = nodelist[0].ChildNodes;
            for (int i = 0; i < linkNodes.Count; i++)
            {
                SQLiteCommand cmd1 = new SQLiteCommand();
                // Parameters are positional and are added p1 to p6 in column order.
                cmd1.CommandText = "insert into Links('url','level','isover','istext','ex','locationurl') values(?,?,?,?,?,?)";
                SQLiteParameter p1 = new SQLiteParameter();
                p1.DbType = DbType.String;
                p1.Value = linkNodes[i].Attributes["url"].Value;
                SQLiteParameter p2 = new SQLiteParameter();
                p2.DbType = DbType.Int32;
                p2.Value = Convert.ToInt32(linkNodes[i].Attributes["level"].Value);
                SQLiteParameter p3 = new SQLiteParameter();
                p3.DbType = DbType.Int32;
                p3.Value = Convert.ToInt32(linkNodes[i].Attributes["isover"].Value);
                SQLiteParameter p4 = new SQLiteParameter();
                p4.DbType = DbType.Boolean;
                // Convert.ToBoolean accepts "True" or "False" in any case and throws on any other
                // text, including "".
                p4.Value = Convert.ToBoolean(linkNodes[i].Attributes["istext"].Value);
                SQLiteParameter p5 = new SQLiteParameter();
                p5.DbType = DbType.String;
                p5.Value = linkNodes[i].Attributes["ex"].Value;
                SQLiteParameter p6 = new SQLiteParameter();
                p6.DbType = DbType.String;
                p6.Value = linkNodes[i].Attributes["locationurl"].Value;

                cmd1.Parameters.Add(p1);
                cmd1.Parameters.Add(p2);
                cmd1.Parameters.Add(p3);
                cmd1.Parameters.Add(p4);
                cmd1.Parameters.Add(p5);
                cmd1.Parameters.Add(p6);
                sqlist.Add(cmd1);
            }


            XmlNodeList replaceNodes = nodelist[1].ChildNodes;
            for (int i = 0; i < replaceNodes.Count; i++)
            {
                SQLiteCommand cmd1 = new SQLiteCommand();
                // Same positional binding, with p1 to p4 matching url, htmllabel, attname and
                // urllabel.
                cmd1.CommandText = "insert into UrlReplace('url','htmllabel','attname','urllabel') values(?,?,?,?)";
                SQLiteParameter p1 = new SQLiteParameter();
                p1.DbType = DbType.String;
                p1.Value = replaceNodes[i].Attributes["url"].Value;
                SQLiteParameter p2 = new SQLiteParameter();
                p2.DbType = DbType.String;
                p2.Value = replaceNodes[i].Attributes["htmllabel"].Value;
                SQLiteParameter p3 = new SQLiteParameter();
                p3.DbType = DbType.String;
                p3.Value = replaceNodes[i].Attributes["attname"].Value;
                SQLiteParameter p4 = new SQLiteParameter();
                p4.DbType = DbType.String;
                p4.Value = replaceNodes[i].Attributes["urllabel"].Value;

                cmd1.Parameters.Add(p1);
                cmd1.Parameters.Add(p2);
                cmd1.Parameters.Add(p3);
                cmd1.Parameters.Add(p4);
                sqlist.Add(cmd1);
            }
            // Added last, so it runs after all inserts in the batch. Every Links row with isover
            // 1, whether just loaded or already present, is set to 0.
            sqlist.Add(new SQLiteCommand("update Links set isover=0 where isover=1"));
            SqliteHelp.Batch(sqlist);
        }
    }
}
