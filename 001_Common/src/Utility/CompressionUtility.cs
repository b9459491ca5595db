using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// GZip compression of XML texts (workout results, summaries, resources) into the bytes kept in the
    /// database, which hands them on as base64 strings.
    /// </summary>
    public static class CompressionUtility
    {
        public static byte[] Zip(string text)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new GZipStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    zip.Write(bytes, 0, bytes.Length);
                }

                return output.ToArray();
            }
        }

        public static string UnzipToString(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static XElement Unzip(this byte[] data)
        {
            return XElement.Parse(UnzipToString(data));
        }

        /// <summary>
        /// Unzips the XML of compressed bytes given as a base64 string.
        /// </summary>
        public static XElement Unzip(string base64Data)
        {
            return Unzip(Convert.FromBase64String(base64Data));
        }

        public static byte[] Zip(XElement xml)
        {
            return Zip(xml.ToString());
        }
    }
}
