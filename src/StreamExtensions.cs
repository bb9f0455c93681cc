using System.IO;

/// <summary>
/// Extensions for Input-Output Streams.
/// </summary>
public static class StreamExtensions
{
    /// <summary>
    /// Converts an input stream entirely
    /// into byte[] array, instead of
    /// chunks.
    /// </summary>
    public static byte[] ReadFully(this Stream input)
    {
        // Reads from the current position until Read returns 0; the input is neither rewound nor
        // disposed.
        byte[] buffer = new byte[16 * 1024];
        using (MemoryStream ms = new MemoryStream())
        {
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }

            return ms.ToArray();
        }
    }
}
