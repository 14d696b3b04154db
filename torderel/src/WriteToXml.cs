using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace torderel
{
    /// <summary>
    /// XmlSerializer to and from files and strings. Strings declare UTF-8, as the engine receives them
    /// as UTF-8 bytes.
    /// </summary>
    public static class WriteToXml
    {
        public static void SerializeElement<T>(T obj, string path)
        {
            File.WriteAllText(path, SerializeToString(obj), Encoding.UTF8);
        }

        public static T DeserializeElement<T>(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static string SerializeToString<T>(T obj)
        {
            using (StringWriter writer = new Utf8StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T DeserializeFromString<T>(string data)
        {
            using (StringReader reader = new StringReader(data))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
