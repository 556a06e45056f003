/*
 * A Packet that can be emptied, or filled from a MarkupOut(true) file: each element under the Data
 * root sets its name to its Data attribute, overwriting any existing value.
 */
using System.Xml;

namespace Library
{
    public class Graph : Packet
    {
        public void Reset()
        {
            Values.Clear();
        }

        public void FileIn(string a_file)
        {
            XmlDocument TheDocument;

            TheDocument = new XmlDocument();
            TheDocument.Load(a_file);
            foreach (XmlNode TheNode in TheDocument["Data"].ChildNodes)
            {
                if (TheNode.NodeType == XmlNodeType.Element)
                {
                    this[TheNode.Name] = ((XmlElement)TheNode).GetAttribute("Data");
                }
            }
        }
    }
}
