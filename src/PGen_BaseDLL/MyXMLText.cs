/*
 * Drops whitespace between tags ("<a>\r\n <b>" becomes "<a><b>") and trims the ends.
 */
using System.Text.RegularExpressions;

namespace Library
{
    public class MyXMLText
    {
        public static string Collapse(string a_text)
        {
            return Regex.Replace(a_text, ">\\s+<", "><").Trim();
        }
    }
}
