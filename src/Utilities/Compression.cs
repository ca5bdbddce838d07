/*
 * Compresses and decompresses byte arrays as raw Deflate, without a zlib or gzip header, through
 * ICompressionUtility, with one shared instance behind byte[] extension methods.
 */
using System.IO;
using System.IO.Compression;

namespace Fennelia.Utilities
{
    public interface ICompressionUtility
    {
        byte[] Compress(byte[] data);
        byte[] Decompress(byte[] data);
    }

    public class DeflateCompressionUtility : ICompressionUtility
    {
        public byte[] Compress(byte[] data)
        {
            using var output = new MemoryStream();
            // The deflate stream must be disposed before ToArray, because disposing writes the
            // final compressed block; reading output inside this block would give truncated data.
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal))
            {
                deflate.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        public byte[] Decompress(byte[] data)
        {
            using var output = new MemoryStream();
            // Input that is not valid deflate data makes CopyTo throw InvalidDataException.
            using (var deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                deflate.CopyTo(output);
            }
            return output.ToArray();
        }
    }

    /// <summary>
    /// The byte[] form of the deflate compression, used by NetworkMessage.
    /// </summary>
    public static class CompressionExtensions
    {
        private static readonly ICompressionUtility Deflate = new DeflateCompressionUtility();

        public static byte[] Compress(this byte[] data) => Deflate.Compress(data);

        public static byte[] Decompress(this byte[] data) => Deflate.Decompress(data);
    }
}
