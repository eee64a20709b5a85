using System.IO;
using System.IO.Compression;

namespace p
{
    /// <summary>
    /// Deflates the input and masks the packed bytes with the key, repeated; n.StreamDecryptor
    /// with the same key gives the input back.
    /// </summary>
    internal class StreamEncryptor
    {
        private readonly byte[] key;

        internal StreamEncryptor(byte[] key)
        {
            x.Bootstrapper.RegisterInstance(this);
            this.key = key;
        }

        internal void Encrypt(Stream input, Stream output)
        {
            MemoryStream packed = new MemoryStream();
            using (DeflateStream deflater = new DeflateStream(packed, CompressionMode.Compress, true))
            {
                input.CopyTo(deflater);
            }
            byte[] bytes = packed.ToArray();
            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] ^= this.key[index % this.key.Length];
            }
            output.Write(bytes, 0, bytes.Length);
        }
    }
}
