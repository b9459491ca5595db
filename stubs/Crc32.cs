// Stand-in for DamienG.Security.Cryptography.Crc32 (Damien Guard's single-file CRC-32 class), which no
// package serves; the work is handed to the NuGet package Crc32.NET. Compute(seed, buffer) keeps DamienG's
// seeded result: the running value starts at the seed and the result is its complement.
using Force.Crc32;

namespace DamienG.Security.Cryptography
{
    public class Crc32
    {
        public static uint Compute(uint seed, byte[] buffer)
        {
            // Crc32.NET starts from the complement of its argument; DamienG starts from the seed itself.
            return Crc32Algorithm.Append(~seed, buffer);
        }
    }
}
