/*
 * Writes a settings object to an XML file and reads it back with XmlSerializer, using the text
 * encoding the caller passes.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ConfigUtility
{
    /// <summary>
    /// Reads and writes a settings object as an XML file through XmlSerializer.
    /// </summary>
    public static class XmlCfgHelper
    {
        public static void XmlSerializeToFile(object o, string path, Encoding encoding)
        {
            // The false argument replaces any existing file instead of appending to it.
            using (StreamWriter writer = new StreamWriter(path, false, encoding))
            {
                // Serialization uses the runtime type of o, so a derived object writes its own
                // members too.
                new XmlSerializer(o.GetType()).Serialize(writer, o);
            }
        }

        public static T XmlDeserializeFromFile<T>(string path, Encoding encoding)
        {
            using (StreamReader reader = new StreamReader(path, encoding))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
