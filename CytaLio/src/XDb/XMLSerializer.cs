using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CytaLio.XDb
{
    /// <summary>
    /// XML text of objects, and the files that hold it.
    /// </summary>
    public static class XMLSerializer
    {
        public static string SerializeObject(object o)
        {
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            using (StringWriter writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, o);
                return writer.ToString();
            }
        }

        public static void SaveXMLDocumentToFile(string xml, string path)
        {
            File.WriteAllText(path, xml, Encoding.UTF8);
        }

        /// <summary>
        /// The object the file holds, or null when the file is missing or cannot be read as type.
        /// </summary>
        public static object LoadXMLDocumentfromFile(Type type, string path)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(path))
                {
                    return new XmlSerializer(type).Deserialize(reader);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// A copy made through XML, of the object's own runtime type.
        /// </summary>
        public static T CreateObjectDeepCopy<T>(T source)
        {
            if (source == null)
                return default(T);
            XmlSerializer serializer = new XmlSerializer(source.GetType());
            using (StringReader reader = new StringReader(SerializeObject(source)))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }
}
