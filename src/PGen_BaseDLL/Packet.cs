/*
 * Named string values passed between plug-ins, Graph and markup. Reading a missing name gives an
 * empty string, and setting a value or calling Import overwrites a same-named entry. MarkupOut
 * writes each pair as a self-closing element named by its key, with the value escaped in its Data
 * attribute. When asked, it wraps them in a Data root, the form Graph.FileIn reads back.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Library
{
    public class Packet
    {
        /// <summary>
        /// Protected so Graph.Reset can clear it.
        /// </summary>
        protected Dictionary<string, string> Values;

        public Packet()
        {
            Values = new Dictionary<string, string>();
        }

        public string this[string a_name]
        {
            get
            {
                string TheValue;
                if (!Values.TryGetValue(a_name, out TheValue))
                {
                    TheValue = string.Empty;
                }
                return TheValue;
            }
            set
            {
                Values[a_name] = value;
            }
        }

        public void Import(Packet a_packet)
        {
            foreach (KeyValuePair<string, string> TheValue in a_packet.Values)
            {
                Values[TheValue.Key] = TheValue.Value;
            }
        }

        public string MarkupOut(bool a_root)
        {
            StringBuilder TheMarkup;

            TheMarkup = new StringBuilder();
            if (a_root)
            {
                TheMarkup.Append("<Data>\r\n");
            }
            foreach (KeyValuePair<string, string> TheValue in Values)
            {
                // Keys are written unescaped, so they must be valid XML names.
                TheMarkup.Append("<" + TheValue.Key + " Data=\"" + SecurityElement.Escape(TheValue.Value) + "\" />\r\n");
            }
            if (a_root)
            {
                TheMarkup.Append("</Data>\r\n");
            }
            return TheMarkup.ToString();
        }
    }
}
