// Stand-in for the SgmlReader package, which the package registry here does not serve. It holds
// only the members that Scrapping.GetURLFromHtml_URI calls and parses the page with
// HtmlAgilityPack: elements in document order, attribute values with entities decoded.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using HtmlAgilityPack;

namespace Sgml
{
    public class SgmlReader
    {
        List<HtmlNode> elements;
        int element = -1;
        int attribute = -1;

        public string DocType { get; set; }

        public TextReader InputStream { get; set; }

        /// <summary>
        /// Attribute values are handed back as written, so the base address resolves nothing.
        /// </summary>
        public void SetBaseUri(string uri)
        {
        }

        public bool Read()
        {
            if (elements == null)
            {
                HtmlDocument doc = new HtmlDocument();
                doc.Load(InputStream);
                elements = doc.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element).ToList();
            }
            attribute = -1;
            element++;
            return element < elements.Count;
        }

        public XmlNodeType NodeType
        {
            get { return attribute < 0 ? XmlNodeType.Element : XmlNodeType.Attribute; }
        }

        public string Name
        {
            get { return attribute < 0 ? elements[element].Name : elements[element].Attributes[attribute].Name; }
        }

        public string Value
        {
            get { return attribute < 0 ? "" : elements[element].Attributes[attribute].DeEntitizeValue; }
        }

        public bool MoveToNextAttribute()
        {
            if (attribute + 1 >= elements[element].Attributes.Count)
            {
                return false;
            }
            attribute++;
            return true;
        }
    }
}
