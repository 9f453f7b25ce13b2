using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WashAndGo
{
    public class SerializationHelper
    {
        /// <summary>
        /// Serializes a object to a xml string
        /// </summary>
        /// <param name="o">object to serialize</param>
        /// <returns>serialized object</returns>
        public static string Serialize(Object o)
        {
            // o must not be null. Its runtime type decides the root element.
            var serializer = new XmlSerializer(o.GetType());
            var ms = new MemoryStream();
            serializer.Serialize(ms, o);
            ms.Position = 0;
            var retbuf = new byte[ms.Length];
            ms.Read(retbuf, 0, retbuf.Length);
            ms.Close();
            // The serializer writes UTF-8, whatever the machine's code page.
            return System.Text.Encoding.UTF8.GetString(retbuf);
        }

        public static Object Deserialize(Type type, string xml)
        {
            // Read as text, so an encoding the XML declares does not apply to it.
            var sr = new StringReader(xml);

            Object retval;
            var xmlSer = new XmlSerializer(type);
            // DTDs are refused and no resolver is set, so the XML cannot pull in external entities
            // or documents.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(sr, readerSettings))
            {
                retval = xmlSer.Deserialize(reader);
            }
            sr.Close();
            return retval;
        }

    }
}
