using System.Text;
using DamienG.Security.Cryptography;

namespace Evvanor.Common.Utility
{
    /// <summary>
    /// Hashes of therapeutic-task settings (level ids, configuration ids): the CRC-32 of the UTF-8 text
    /// as eight lower-case hexadecimal digits (e.g. "bc91aafb").
    /// </summary>
    public static class Crc32Extensions
    {
        public static string ComputeHash(this Crc32 crc32, string text)
        {
            return Crc32.Compute(0xffffffffu, Encoding.UTF8.GetBytes(text ?? string.Empty)).ToString("x8");
        }

        public static string ComputeParamsHash(this Crc32 crc32, string parametersText)
        {
            return crc32.ComputeHash(parametersText);
        }
    }
}
