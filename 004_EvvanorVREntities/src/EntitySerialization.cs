using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Evvanor.VR.Entities
{
    /// <summary>
    /// Data-contract XML of the entities, for their own methods that write or read strings.
    /// </summary>
    internal static class EntitySerialization
    {
        public static string SerializeToString<T>(T entity)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    serializer.WriteObject(xmlWriter, entity);
                }
                return stringWriter.ToString();
            }
        }

        public static T Deserialize<T>(XmlReader xmlReader)
        {
            var serializer = new DataContractSerializer(typeof(T));
            return (T)serializer.ReadObject(xmlReader);
        }

        public static T DeserializeFromString<T>(string xml)
        {
            using (var xmlReader = XmlReader.Create(new StringReader(xml)))
            {
                return Deserialize<T>(xmlReader);
            }
        }
    }
}
