using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// XML serialization of objects to and from strings and XElements.
    /// </summary>
    public static class Serialization
    {
        public static string SerializeToString<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T FromString<T>(this string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static XElement ToXElement<T>(T value)
        {
            return XElement.Parse(SerializeToString(value));
        }

        /// <summary>
        /// The object as its data contract says it (as it crosses the wire), for the type it is rather than the type it
        /// is seen as: the services log the parameters of a call that failed so.
        /// </summary>
        public static string SerializeToString(this object value)
        {
            var serializer = new DataContractSerializer(value.GetType());
            using (var writer = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(writer))
                {
                    serializer.WriteObject(xmlWriter, value);
                }
                return writer.ToString();
            }
        }
    }
}
