/*
 * Writes and reads catalogue objects as XML with XmlSerializer. When reading, the source path is
 * stored on XmlObject results. The same file is then parsed again with XMLParser to fill in user
 * data, for a Sandwich also for each layer's material. Every failure is rethrown as a plain
 * Exception that carries only the original message.
 */
using TalriTor.Catalogues.Objects;
using TalriTor.Common.Objects;
using MelroBex;
using System;
using System.IO;
using System.Xml.Serialization;

namespace TalriTor.Common
{
    public class XmlParser
    {
        public static void SerializeElement<T>(T obj, string file)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));

                // StreamWriter overwrites a file that already exists at this path.
                using (var writer = new StreamWriter(file))
                {
                    serializer.Serialize(writer, obj);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        public static T DeserializeElement<T>(string file)
        {
            try
            {
                if (System.IO.File.Exists(file))
                {
                    var serializer = new XmlSerializer(typeof(T));

                    using (StreamReader reader = new StreamReader(file))
                    {
                        T obj = (T)serializer.Deserialize(reader);
                        if (obj is XmlObject) (obj as XmlObject).XmlFile = file;
                        // Sandwich is tested first because it is also a BaseProduct. The
                        // BaseProduct overload would fill only the product's own user data and
                        // skip the layer materials.
                        if (obj is Sandwich)
                        {
                            XmlParser.DeserializeUserData(obj as Sandwich, file);
                        }
                        else if (obj is BaseProduct)
                        {
                            XmlParser.DeserializeUserData(obj as BaseProduct, file);
                        }
                        return obj;
                    }
                }
                // A missing file throws here, and the catch below rethrows it as a plain
                // Exception.
                throw new FileNotFoundException(LocalizedStrings.Get("ErrFileNotFound", file ?? ""));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public static void DeserializeUserData(BaseProduct product, string file)
        {
            var parser = new XMLParser();
            // Any nonzero result from Parse is treated as failure.
            if (parser.Parse(file) != 0)
            {
                throw new Exception("Failed to parse user data from file");
            }
            product.UserData = parser.GetUserData("");
        }

        public static void DeserializeUserData(Sandwich sandwich, string file)
        {
            var parser = new XMLParser();
            if (parser.Parse(file) != 0)
            {
                throw new Exception("Failed to parse user data from file");
            }
            sandwich.UserData = parser.GetUserData("");
            // User data is matched to layers by position, so the first layer reads
            // Layers/Layer[0]/Material. The order of Layers must therefore follow the XML.
            for (int i = 0; i < sandwich.Layers.Count; i++)
            {
                sandwich.Layers[i].Material.UserData =
                    parser.GetUserData($"Layers/Layer[{i}]/Material");
            }
        }
    }

}
