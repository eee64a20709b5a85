/*
 * Reverses a repeating-key XOR mask over the whole input, then inflates the unmasked bytes with
 * Deflate into the output stream.
 */
using System.IO;
using System.IO.Compression;

namespace n
{
    /// <summary>
    /// Undoes p.StreamEncryptor: removes the key mask from the input, then inflates it.
    /// </summary>
    internal class StreamDecryptor
    {
        private readonly byte[] key;

        internal StreamDecryptor(byte[] key)
        {
            x.Bootstrapper.RegisterInstance(this);
            this.key = key;
        }

        internal void Decrypt(Stream input, Stream output)
        {
            MemoryStream packed = new MemoryStream();
            byte[] buffer = new byte[4096];
            // The position runs across all reads, so the key index continues between 4096-byte
            // chunks, just as the encryptor indexes the whole packed array.
            long position = 0L;
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int index = 0; index < read; index++, position++)
                {
                    buffer[index] ^= this.key[position % this.key.Length];
                }
                packed.Write(buffer, 0, read);
            }
            // The buffer is rewound so the inflater reads the collected bytes from the start.
            packed.Position = 0L;
            using (DeflateStream inflater = new DeflateStream(packed, CompressionMode.Decompress))
            {
                inflater.CopyTo(output);
            }
        }
    }
}
