namespace CnssChipConversation.Misc
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides utilities for calculating checksums, specifically focusing on the Fletcher16 algorithm.
    /// The Fletcher16 algorithm generates a 16-bit checksum from data, offering a faster alternative to cryptographic hash functions while maintaining a reasonable ability to detect errors.
    /// <br /> <br />
    /// This class is particularly useful for scenarios requiring rapid data integrity checks where speed is paramount and cryptographic security is not a requirement.
    /// </summary>
    internal static class ChecksumCalculator
    {
        /// <summary>
        /// Calculates the Fletcher16 checksum of a given sequence of bytes.
        /// <br /> <br />
        /// This method iterates through each byte in the provided data sequence, cumulatively calculating two indices (`sum1` and `sum2`) to generate the final checksum. The checksum is a 16-bit value, making it a compact representation of the original data for integrity checks.
        /// </summary>
        /// <param name="data">The sequence of bytes to calculate the checksum for. This must not be null. If it is empty, the method will return 0.</param>
        /// <returns>Returns a 16-bit unsigned integer representing the Fletcher16 checksum of the provided data. The checksum is calculated by combining two separately processed indices into a single 16-bit value.</returns>
        public static ushort Fletcher16(IEnumerable<byte> data)
        {
            ushort sum1 = 0;
            ushort sum2 = 0;

            foreach (var number in data)
            {
                // sum1 never exceeds 254 before adding, so the total is at most 509 and cannot
                // overflow the ushort before the modulo.
                sum1 = (ushort)((sum1 + number) % 255);
                sum2 = (ushort)((sum2 + sum1) % 255);
            }

            // Both sums stay below 255, so sum2 fills the high byte and sum1 the low byte without
            // overlap. For the bytes 1, 2: sum1 goes 1 then 3, sum2 goes 1 then 4, giving 0x0403.
            // Empty input returns 0.
            return (ushort)(sum2 << 8 | sum1);
        }

        /// <summary>
        /// Appends two Fletcher-style checksum bytes to the provided data.
        /// </summary>
        /// <remarks>
        /// This method iterates over the provided bytes to first calculate the sum, accumulating this value as it progresses. This sum is incrementally masked to keep its value within a byte range (0-255), and simultaneously, each running sum is added to a second checksum byte. After determining both bytes, these values are appended to the original data.
        ///   <para />
        /// The method enriches the data with a basic error-checking code, which could be used to verify the integrity of transmitted or stored data. It offers a straightforward approach to enhancing data with minimal processing overhead.
        /// </remarks>
        /// <param name="data">The sequence of bytes to which the checksum bytes will be appended. It's a non-null sequence.</param>
        /// <returns>An enumerable sequence of bytes containing the original data followed by its calculated checksum bytes.</returns>
        public static IEnumerable<byte> AppendFletcher16(this IEnumerable<byte> data)
        {
            // This method reduces modulo 256 (by masking and byte wraparound), not 255 as
            // Fletcher16 does. The two methods give different check bytes whenever a sum reaches
            // 255 or more.
            ushort sum1 = 0x0;
            byte lrc = 0x0;

            foreach (var number in data)
            {
                // The running sum is masked here, before "sum1 &= 0xFF" stores it, so lrc gets the same
                // 8-bit value that sum1 keeps. For sum1 = 200 and the byte 100: 300 & 0xFF = 44 is
                // added to lrc, which wraps mod 256, and sum1 becomes 44.
                lrc += (byte)((sum1 += number) & 0xFF); // Add the running sum to the second checksum byte.

                sum1 &= 0xFF; // Mask the sum to 8 bits, ensuring it stays within a byte range.
            }

            // The first appended byte is sum1 and the second is lrc.
            return data.Append((byte)sum1).Append(lrc);
        }
    }
}
