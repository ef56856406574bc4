// Stand-in for the SimpleXML reader (SimpleXML.XMLDoc): an XML element with its name, attributes and child
// elements, read with System.Xml.Linq (a text that is not well-formed reads as empty); typed attribute reads fall
// back to a default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace SimpleXML
{
    public class XMLDoc
    {
        public string nodeName = string.Empty;
        public Dictionary<string, string> attributes = new Dictionary<string, string>();
        public List<XMLDoc> childs = new List<XMLDoc>();

        // the document's root element; with fromFile the text is read from the file at that path
        public XMLDoc(string data, bool fromFile)
        {
            string text = fromFile ? File.ReadAllText(data) : data;
            if (string.IsNullOrWhiteSpace(text))
                return;
            XDocument document;
            try
            {
                document = XDocument.Parse(text);
            }
            catch (System.Xml.XmlException)
            {
                // a text that is not well-formed reads as an empty document, not an error
                return;
            }
            if (document.Root != null)
                Read(document.Root);
        }

        XMLDoc(XElement element)
        {
            Read(element);
        }

        void Read(XElement element)
        {
            nodeName = element.Name.LocalName;
            foreach (XAttribute attribute in element.Attributes())
            {
                if (!attribute.IsNamespaceDeclaration)
                    attributes[attribute.Name.LocalName] = attribute.Value;
            }
            foreach (XElement child in element.Elements())
                childs.Add(new XMLDoc(child));
        }

        public string GetAttribDef(string name, string defaultValue)
        {
            return attributes.TryGetValue(name, out string text) ? text : defaultValue;
        }

        public int GetAttribDef(string name, int defaultValue)
        {
            if (!attributes.TryGetValue(name, out string text))
                return defaultValue;
            if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
                return result;
            if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double real)
                && real >= int.MinValue && real <= int.MaxValue)
                return (int)real;
            return defaultValue;
        }

        public ulong GetAttribDef(string name, ulong defaultValue)
        {
            if (!attributes.TryGetValue(name, out string text))
                return defaultValue;
            return ulong.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong result) ? result : defaultValue;
        }

        public float GetAttribDef(string name, float defaultValue)
        {
            if (!attributes.TryGetValue(name, out string text))
                return defaultValue;
            return float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : defaultValue;
        }

        public bool GetAttribDef(string name, bool defaultValue)
        {
            if (!attributes.TryGetValue(name, out string text))
                return defaultValue;
            text = text.Trim();
            if (bool.TryParse(text, out bool result))
                return result;
            if (text == "1" || text.Equals("yes", StringComparison.OrdinalIgnoreCase))
                return true;
            if (text == "0" || text.Equals("no", StringComparison.OrdinalIgnoreCase))
                return false;
            return defaultValue;
        }
    }
}
