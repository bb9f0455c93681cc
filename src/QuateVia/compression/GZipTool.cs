/*
 * Compresses and decompresses GZip data in memory with SharpZipLib, and treats text as UTF-8. Each
 * byte-array or string overload passes its data on to one of two core methods. Decompression reads
 * the GZip stream in 4096-byte chunks and collects them in a memory stream. Compression writes all
 * input through a GZip output stream, and if anything throws it returns the input unchanged.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

using ICSharpCode.SharpZipLib.GZip;

/// <summary>
/// Utility class for GZip Compression methods.
/// </summary>
namespace QuateVia.compression {
    public class GZipTool {

        // Converts GZip compressed bytes to uncompressed byte[] data.
        public static byte[] UncompressBytesGZip(MemoryStream dataIn)
        {
            using (GZipInputStream gzipStream = new GZipInputStream(dataIn))
            using (var outFile = new MemoryStream())
            {
                const int size = 4096;
                byte[] bytes = new byte[size];
                int byteChunk;
                // Read returns 0 only at the end of the data, which ends the loop; a short chunk
                // copies only the byteChunk bytes that were filled.
                while ((byteChunk = gzipStream.Read(bytes, 0, bytes.Length)) > 0)
                {
                    outFile.Write(bytes, 0, byteChunk);
                }
                byte[] uncompressedData = outFile.ToArray();
                return uncompressedData;
            }
        }

        // Decompresses GZip compressed bytes.
        public static byte[] UncompressBytesGZip(byte[] data)
        {
            using (MemoryStream dataIn = new MemoryStream(data, 0, data.Length))
            {
                return UncompressBytesGZip(dataIn);
            }
        }

        // Converts GZip compressed bytes to a String.
        public static String UncompressStringGZip(byte[] bs)
        {
            byte[] bytes = UncompressBytesGZip(bs);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        // Compresses a String with GZip.
        public static byte[] CompressGZip(String value)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
            return CompressGZip(bytes);
        }

        // Compresses bytes with GZip.
        public static byte[] CompressGZip(byte[] stringBytes)
        {
            try
            {
                MemoryStream outFile = new MemoryStream();
                using (var gzipStream =
                               new GZipOutputStream(outFile))
                {
                    gzipStream.Write(stringBytes, 0, stringBytes.Length);
                }

                // The copy is taken only after the GZip stream has been disposed, which finishes
                // the compressed output; reading it earlier would miss the final bytes.
                byte[] compressedData = outFile.ToArray();
                outFile.Close();
                return compressedData;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                // On any exception the caller gets the original bytes back, not GZip data.
                return stringBytes;
            }
        }
    }
}
