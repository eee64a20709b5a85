using System;
using System.Text;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Computes the CRC-32 (IEEE 802.3 polynomial) of data; texts are hashed as UTF-16 little-endian bytes, as <see cref="Crc16"/> does.
    /// </summary>
    public static class Crc32
    {
        private static readonly uint[] _table = BuildTable();

        private static uint[] BuildTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        /// <summary>Computes the CRC of bytes.</summary>
        [CLSCompliant(false)]
        public static uint Compute(byte[] bytes)
        {
            return UpdateCrc32(bytes, 0);
        }

        /// <summary>Computes the CRC of a text.</summary>
        [CLSCompliant(false)]
        public static uint Compute(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            return Compute(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>Continues a CRC with bytes.</summary>
        [CLSCompliant(false)]
        public static uint UpdateCrc32(byte[] bytes, uint crc)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            uint c = crc ^ 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                c = _table[(c ^ b) & 0xFF] ^ (c >> 8);
            }
            return c ^ 0xFFFFFFFF;
        }

        /// <summary>Continues a CRC with a text.</summary>
        [CLSCompliant(false)]
        public static uint UpdateCrc32(string text, uint crc)
        {
            if (text == null)
                return crc;

            return UpdateCrc32(Encoding.Unicode.GetBytes(text), crc);
        }

        /// <summary>Continues a CRC with a number (its four little-endian bytes).</summary>
        [CLSCompliant(false)]
        public static uint UpdateCrc32(uint value, uint crc)
        {
            return UpdateCrc32(BitConverter.GetBytes(value), crc);
        }
    }
}
