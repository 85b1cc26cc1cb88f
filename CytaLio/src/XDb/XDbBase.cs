/*
 * Keeps one loaded XmlDocument in a static field shared by all callers. Search and GetSingle query
 * it until CloseDb runs or the next OpenDb replaces it, and they return an empty list or default
 * before any file is open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CytaLio.XDb
{
    /// <summary>
    /// An XML file read as a small database: the nodes an XPath selects whose element name is a
    /// type's XML root name are deserialised into that type.
    /// </summary>
    public class XDbBase
    {
        private static XmlDocument document;

        public static void OpenDb(string path)
        {
            XmlDocument db = new XmlDocument();
            db.Load(path);
            // Assigned only after Load succeeds, so a load that throws keeps the previously opened
            // document.
            document = db;
        }

        public static T GetSingle<T>(string xpath)
        {
            List<T> items = Search<T>(xpath);
            // Null for class types when nothing matches.
            return items.Count > 0 ? items[0] : default(T);
        }

        public static List<T> Search<T>(string xpath)
        {
            List<T> items = new List<T>();
            if (document == null)
                return items;

            XmlRootAttribute root = (XmlRootAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(XmlRootAttribute));
            // Without an XmlRoot name the class name is matched, so type Device matches nodes
            // named Device.
            string elementName = root != null && !string.IsNullOrEmpty(root.ElementName) ? root.ElementName : typeof(T).Name;
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            foreach (XmlNode node in document.SelectNodes(xpath))
            {
                // Selected nodes with other names, and nodes that are not elements, are skipped
                // without notice.
                if (node.NodeType == XmlNodeType.Element && node.Name == elementName)
                {
                    using (XmlNodeReader reader = new XmlNodeReader(node))
                    {
                        items.Add((T)serializer.Deserialize(reader));
                    }
                }
            }
            return items;
        }

        public static void CloseDb()
        {
            document = null;
        }
    }
}
