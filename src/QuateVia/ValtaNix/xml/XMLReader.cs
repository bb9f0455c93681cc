using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// XMLReader class.
/// </summary>
namespace QuateVia.ValtaNix.xml
{
    public class XMLReader {

        /// <summary>
        /// Document object holding a hierarchy
        /// of the XMLNodes.
        /// </summary>
        private XmlDocument document;

        /// <summary>
        /// Construct the document from the given file.
        /// </summary>
        public XMLReader(FileInfo file)
        {

            document = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            document.XmlResolver = null;
            // Throws on a missing file or malformed XML, so no reader is created then.
            document.Load(file.FullName);
        }

        /// <summary>
        /// Construct the document from the given resource file
        /// which is presumed to be valid XML.
        /// </summary>
        public XMLReader(UnityEngine.Object resource)
        {
            document = new XmlDocument();
            document.XmlResolver = null;
            // Throws InvalidCastException if the resource is not a TextAsset; a null resource
            // passes the cast and fails when text is read.
            TextAsset text = (TextAsset)resource;
            using (TextReader reader = new StringReader(text.text))
            {
                document.Load(reader);
            }
        }

        /// <summary>
        /// Returns the document built from file/resource.
        /// </summary>
        public virtual XmlDocument GetDocument()
        {
            return document;
        }

        /// <summary>
        /// Returns document root.
        /// </summary>
        public virtual XmlElement GetRootElement()
        {
            if (document != null)
                return document.DocumentElement;
            return null;
        }
    }
}
