/*
 * Binary serialization helpers that pair each writer with a reader: a Vector3 as three floats, and
 * char, short or int arrays as a 16-bit length followed by the elements. Data must be read back in
 * the same order, with the reader that matches each writer.
 */
using System.IO;
using UnityEngine;

public static class BinaryWriterExtensions
{
    /// <summary>
    /// Writes 12 bytes, x then y then z, each a 4-byte float; ReadVector3 reads them back in that
    /// order.
    /// </summary>
    public static void Write(this BinaryWriter writer, Vector3 v)
    {
        writer.Write(v.x);
        writer.Write(v.y);
        writer.Write(v.z);
    }

    public static Vector3 ReadVector3(this BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public static void WriteArr(this BinaryWriter writer, char[] arr)
    {
        // Null and empty arrays both produce a length of 0, which the Read*Arr methods turn into
        // null rather than an empty array.
        if (arr == null)
        {
            writer.Write((short)0);
            return;
        }

        writer.Write((short) arr.Length);
        writer.Write(arr);
    }

    public static void WriteArr(this BinaryWriter writer, short[] arr)
    {
        if (arr == null)
        {
            writer.Write((short)0);
            return;
        }

        writer.Write((short)arr.Length);
        // An array of n shorts takes 2 + 2n bytes, e.g. {1, 2, 3} writes 8 bytes.
        foreach (short c in arr)
        {
            writer.Write(c);
        }
    }

    public static void WriteArr(this BinaryWriter writer, int[] arr)
    {
        if (arr == null)
        {
            writer.Write((short)0);
            return;
        }

        writer.Write((short)arr.Length);
        foreach (int c in arr)
        {
            writer.Write(c);
        }
    }

    public static char[] ReadCharArr(this BinaryReader reader)
    {
        short length = reader.ReadInt16();
        if (length > 0)
        {
            return reader.ReadChars(length);
        }

        return null;
    }

    public static short[] ReadShortArr(this BinaryReader reader)
    {
        short length = reader.ReadInt16();
        if (length > 0)
        {
            short[] arr = new short[length];
            for (int i = 0; i < length; i++)
            {
                arr[i] = reader.ReadInt16();
            }
            return arr;
        }

        return null;
    }

    public static int[] ReadIntArr(this BinaryReader reader)
    {
        short length = reader.ReadInt16();
        if (length > 0)
        {
            int[] arr = new int[length];
            for (int i = 0; i < length; i++)
            {
                arr[i] = reader.ReadInt32();
            }
            return arr;
        }

        return null;
    }
}
