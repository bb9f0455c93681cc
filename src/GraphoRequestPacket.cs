/*
 * Builds the byte form of one request to the Grapho server. Each AddParameter call appends a type
 * tag and a big-endian value to an in-memory buffer. GetPacket then closes that buffer and wraps
 * it in a header: protocol version, a mode byte, a 16-byte session ID (zeros when there is none),
 * the command byte, an IV when encrypting, and finally the parameters, compressed and/or
 * encrypted. All parameters must be added before GetPacket, because GetPacket closes the writer.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using QuateVia.compression;
using QuateVia.encryption;
using Assets.unityscripts.Script.GBClient.Connection;
using Debug=UnityEngine.Debug;
using Assets.shared.Script.GBClient.Connection;

public class GraphoRequestPacket
{
    /// <summary>
    /// Tag values must match the cases in GraphoResponsePacket.readParameter. Tag 4 is not used.
    /// </summary>
    private const byte dataTypeInteger = 1;
    private const byte dataTypeFloat = 2;
    private const byte dataTypeString = 3;
    private const byte dataTypeBinary = 5;
    private const byte dataTypeBoolean = 6;
    private const byte dataTypeLong = 7;
    private const byte dataTypeDate = 8;
    private const byte dataTypeByte = 9;

    public const byte protocolVersion = 1;

    private int paramCount = 0;

    private MemoryStream dataInMemory;
    private BinaryWriter parameterStream;

    private readonly GraphoServerCommands commandType;        
    private bool encrypt;

    public GraphoRequestPacket(GraphoServerCommands commandType, bool encrypt)
    {

        this.commandType = commandType;
        this.encrypt = encrypt;

        dataInMemory = new MemoryStream();

        parameterStream = new BinaryWriter(dataInMemory);
    }

    public GraphoServerCommands GetCommand()
    {
        return commandType;
    }

    /// <summary>
    /// Compression is decided by size, and the mode byte records what was applied so the receiver
    /// can undo it in reverse order.
    /// </summary>
    public byte[] GetPacket(AesManaged aesInstance)
    {
        
        encrypt = false;

        // Closing flushes the BinaryWriter. Any AddParameter call after this point fails on the
        // disposed writer.
        parameterStream.Close();

        using (MemoryStream outMem = new MemoryStream())
        {
            using (BinaryWriter packageWriter = new BinaryWriter(outMem))
            {

                packageWriter.Write(protocolVersion);


                byte[] paramBytes = dataInMemory.ToArray();



                // Payloads longer than 50 bytes are gzipped: 50 bytes stay raw, 51 bytes are
                // compressed.
                bool compress = paramBytes.Length > 50;

                // Bit 0x01 means encrypted and bit 0x02 means compressed, so both together give
                // 0x03.
                byte mode = 0x00;
                if (encrypt)
                    mode += 0x01;
                if (compress)
                    mode += 0x02;

                packageWriter.Write(mode);


                if (encrypt)
                {
                    if (aesInstance == null)
                    {
                        throw new Exception("Could not encrypt request packet - aes is null");
                    }
                }

                if (ServerConnection.sessionID == null)
                {
                    // The zero block keeps the 16-byte session field present, so the command byte
                    // always lands at the same offset.
                    packageWriter.Write(new byte[16]);
                }
                else
                {
                    packageWriter.Write(ServerConnection.sessionID);
                }

                // Only the low 8 bits of the command enum value are written.
                packageWriter.Write((byte)commandType);

                if (encrypt)
                {
                    aesInstance.GenerateIV();
                    packageWriter.Write(aesInstance.IV);

                }

                // Compression runs before encryption, and GraphoResponsePacket reverses this by
                // decrypting and then decompressing.
                if (compress)
                {
                    paramBytes = GZipTool.CompressGZip(paramBytes);
                }

                if (encrypt)
                {

                    try
                    {
                        paramBytes = EncryptionTool.Encrypt(paramBytes, aesInstance);
                    }
                    catch (EncryptionTool.EncryptionException e)
                    {
                        Debug.LogException(e);
                        throw new Exception("Could not encrypt request packet");

                    }

                }

                packageWriter.Write(paramBytes);

                packageWriter.Flush();

                return outMem.ToArray();
            }
        }






    }

    private void AddDataBytes(params byte[] bytes)
    {
        parameterStream.Write(bytes);
    }

    /// <summary>
    /// Writes tag 3, a 4-byte big-endian count of UTF-8 bytes (not characters), then those bytes.
    /// Null is sent as empty with length 0, and "é" has length 2. Exceptions are logged and
    /// swallowed, so a failure partway through can leave a partial parameter in the buffer.
    /// </summary>
    public void AddParameter(string value)
    {
        if (value == null)
            value = string.Empty;

        try
        {
            
            byte[] buffer = null;
            AddDataBytes(
                dataTypeString
                );

            buffer = System.Text.UTF8Encoding.UTF8.GetBytes(value);

            parameterStream.Write(
                IPAddress.HostToNetworkOrder(buffer.Length)
                    
                );

            AddDataBytes(buffer);

            paramCount++;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Writes tag 7 followed by 8 big-endian bytes.
    /// </summary>
    public void AddParameter(long value)
    {
        AddDataBytes(
                dataTypeLong
            );

        parameterStream.Write(
            IPAddress.HostToNetworkOrder(value)
            );
    }

    public void AddParameter(DateTime value)
    {
        AddDataBytes(
                dataTypeDate
            );

		// Sent as milliseconds since 1970-01-01 UTC; see ConvertDateTimeToJavaMilliSecond.
		long javaTime = GraphoResponsePacket.ConvertDateTimeToJavaMilliSecond(value);        

        parameterStream.Write(
            IPAddress.HostToNetworkOrder(javaTime)
            );
    }

 
    public void AddParameter(int value)
    {
        AddDataBytes(
                dataTypeInteger
            );

        // HostToNetworkOrder swaps the bytes on a little-endian host, so BinaryWriter's
        // little-endian write puts them on the wire big-endian: 1 becomes 00 00 00 01.
        parameterStream.Write(
            IPAddress.HostToNetworkOrder(value)
            );


    }

    public void AddParameter(float value)
    {


        AddDataBytes(
                    dataTypeFloat
                );

        byte[] buffer = BitConverter.GetBytes(value);
        // BitConverter returns bytes in host order. Reversing them gives big-endian bytes on a
        // little-endian host, so 1.0f becomes 3F 80 00 00.
        Array.Reverse(buffer);

        AddDataBytes(
            buffer
            );

    }


    public void AddParameter(byte[] value)
    {
        // A null array is logged and then throws on value.Length. An empty array is logged and
        // still written with length 0.
        if ((value == null) || (value.Length <= 0))
            Debug.LogError("Adding null/empty byte array to package");

        AddDataBytes(
                    dataTypeBinary
                );

        parameterStream.Write(IPAddress.HostToNetworkOrder(value.Length));
        parameterStream.Write(value);

    }


    public void AddParameter(bool value)
    {

        AddDataBytes(
                dataTypeBoolean
            );

        // A boolean is one byte after tag 6: 0x01 for true, 0x00 for false.
        if (value == true)
        {
            AddDataBytes(0x01);
        }
        else
        {
            AddDataBytes(0x00);
        }

    }

    /// <summary>
    /// Writes tag 9 followed by the raw byte, with no length prefix.
    /// </summary>
    public void AddParameter(byte value) {
		AddDataBytes(
			dataTypeByte
		);
		AddDataBytes(
			value
		);
	}
}
