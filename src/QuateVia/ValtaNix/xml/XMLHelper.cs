using System;
using System.Xml;

/// <summary>
/// XML utility classes holder class.
/// </summary>
namespace QuateVia.ValtaNix.xml
{
    public class XMLHelper
    {
        /// <summary>
        /// Find child element by its name. <br></br>
        ///
        /// NOTICE: THIS IS CASE INSENSITIVE.
        /// </summary>
        public static XmlElement GetChildElementIC(XmlElement element, String childName)
        {
            // A null element or an empty name returns null instead of throwing.
            if (element == null || childName == null || childName.Length <= 0)
            {
                return null;
            }
            // Only direct children are searched, and the first match in document order is
            // returned.
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement n = node as XmlElement;
                // Name includes any namespace prefix, so "x:Item" does not match "Item".
                if (n != null && n.Name.Equals(childName, StringComparison.OrdinalIgnoreCase))
                {
                    return n;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets attribute value by its name. <br></br>
        /// NOTIFY: THIS IS CASE INSENSITIVE.
        /// </summary>
        public static String GetAttrValIC (XmlElement element, String attributeName)
        {
            if (element == null || attributeName == null || attributeName.Length <= 0)
            {
                return null;
            }

            foreach (XmlAttribute a in element.Attributes)
            {
                if (a.Name.Equals(attributeName, StringComparison.OrdinalIgnoreCase))
                {
                    String val = a.Value;
                    // An attribute that is present but empty is reported as null, the same as a
                    // missing one.
                    if (val == null || val.Length <= 0)
                        return null;
                    return val;
                }
            }
            return null;
        }
    }
}
