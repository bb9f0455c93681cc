/*
 * Parses a server response laid out like a request, except that a status byte replaces the session
 * ID and command. The parser reads the version and mode bytes, the status, and an IV when the
 * encrypted bit is set. It then decrypts and decompresses the rest and reads tagged parameters
 * until the data ends. Callers then pull the parameters in order through GetNextParameter.
 */
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net;
using System;
using QuateVia.compression;
using QuateVia.encryption;
using QuateVia;
using Assets.unityscripts.Script.GBClient.Connection;
using Debug = UnityEngine.Debug;
using Assets.shared.Script.GBClient.Connection;

public class GraphoResponsePacket
{
	public GraphoStatusCode serverResult;

	public List<object> parameters = new List<object>();
	private int parameterReadIndex = 0;

	private GraphoServerCommands command;

	public GraphoResponsePacket(byte[] bytes, GraphoServerCommands command, AesManaged AES)
	{		

		this.command = command;

		using (MemoryStream inMem = new MemoryStream(bytes))
		{
			using (BinaryReader inReader = new BinaryReader(inMem))
			{
				byte serverProtocolVersion = inReader.ReadByte();

				// A version mismatch only logs a warning, and parsing continues with this
				// version's layout.
				if (serverProtocolVersion != GraphoRequestPacket.protocolVersion)
				{
                    Debug.LogWarning(
						String.Format(
                            "Local protocol version {0} greater than server {1}. This may indicate that the server is really messed up, or that the user has hit a firewall.",
                            GraphoRequestPacket.protocolVersion,
							serverProtocolVersion
						)
					);
				}


				byte mode = inReader.ReadByte();

				// These are the same mode bits GraphoRequestPacket writes: 0x01 for encrypted,
				// 0x02 for compressed.
				bool encrypt = (mode & 0x01) == 0x01;
				bool compressed = (mode & 0x02) == 0x02;


				serverResult = (GraphoStatusCode)inReader.ReadByte();

                if (encrypt)
                {
                    // The IV is always 16 bytes. Assigning it changes the AES instance passed in
                    // by the caller.
                    byte[] aesIV = new byte[16];
                    aesIV = inReader.ReadBytes(aesIV.Length);

                    if (AES == null)
                        throw new ArgumentException("Could not decrypt response packet - aes is null");

                    AES.IV = aesIV;


                }

				// Everything after the header is the payload.
				int encryptedDataLength = (int)(bytes.Length - inReader.BaseStream.Position);


                byte[] remainingBytes = inReader.ReadBytes(encryptedDataLength);

                if (encrypt)
                {
                    // Decryption runs before decompression, the reverse of the request's order.
                    remainingBytes = EncryptionTool.Decrypt(remainingBytes, AES);
                }
                if (compressed)
                {
                    remainingBytes = GZipTool.UncompressBytesGZip(remainingBytes);

                }

				using (MemoryStream parameterDataStream = new MemoryStream(remainingBytes))
				{
					using (BinaryReader parameterData = new BinaryReader(parameterDataStream))
					{
						// Reads until the stream ends. A truncated value makes BinaryReader throw
						// EndOfStreamException, which leaves the constructor.
						while (parameterData.BaseStream.Position < parameterData.BaseStream.Length)
						{
							readParameter(parameterData);
						}
					}
				}
			}
		}
	}

	private void readParameter(BinaryReader parameterData)
	{
	       
		byte dataType = parameterData.ReadByte();

		switch (dataType)
		{
			case 1:            
				// Swapping the bytes is symmetric, so HostToNetworkOrder also turns big-endian
				// input back into a host-order value.
				parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt32()));
                break;
			case 2:
				byte[] byteBuffer = parameterData.ReadBytes(4);
				// The four big-endian bytes are reversed before BitConverter reads them, mirroring
				// the request's float encoding.
				Array.Reverse(byteBuffer);
				float floatBuffer = BitConverter.ToSingle(byteBuffer, 0);
				parameters.Add(floatBuffer);

				break;
			case 3:                
				// The big-endian length counts UTF-8 bytes, not characters.
				int size = IPAddress.HostToNetworkOrder(parameterData.ReadInt32());
				byte[] buffer = parameterData.ReadBytes(size);
				String value = System.Text.UTF8Encoding.UTF8.GetString(buffer);
				parameters.Add(value);
				break;
			case 5:                
				int size2 = IPAddress.HostToNetworkOrder(parameterData.ReadInt32());
				byte[] buffer2 = parameterData.ReadBytes(size2);
				parameters.Add(buffer2);                
				break;
			case 6:
				byte data = parameterData.ReadByte();
				if (data == 0)
				{
					parameters.Add(false);
				}
				else
				{
					parameters.Add(true);
				}
				break;
			case 7:
				parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt64()));
				break;
         	case 8:
                long javaMS = IPAddress.HostToNetworkOrder(parameterData.ReadInt64());
                DateTime value2 = ConvertJavaMilliSecondToDateTime(javaMS);
                parameters.Add(value2);
                break;
            case 9:
                byte bytenumber = (byte)parameterData.ReadByte();
                parameters.Add(bytenumber);
				break;
			// Only the tag byte has been consumed here, so the next read starts inside that
			// parameter's data.
			default:
				Debug.LogError(
					"Unknown parameter type in server response: " + dataType
					+ " - parameters: " + parameters.Count
					+ " serverResult: " + serverResult
					+ " command: " + command

					);
				break;
		}

	}

	/// <summary>
	/// One millisecond is 10000 ticks, so 1000 gives 1970-01-01 00:00:01 with Kind Utc.
	/// </summary>
	public static DateTime ConvertJavaMilliSecondToDateTime(long javaMS)
	{
		DateTime javaEpoc = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

		DateTime clrTime = javaEpoc.Add(new TimeSpan(javaMS * 10000));

		return clrTime;
	}

	public static long ConvertDateTimeToJavaMilliSecond(DateTime time)
	{
		DateTime javaEpoc = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

		// Local times are converted to UTC first, and Unspecified times are treated as UTC.
		// Dividing the ticks by 10000 truncates sub-millisecond parts toward zero.
		long ms = (time.Kind == System.DateTimeKind.Local ? time.ToUniversalTime() : time).Subtract(javaEpoc).Ticks / 10000;

		return ms;
	}

	internal bool HasMoreParameters()
	{
		return parameterReadIndex < parameters.Count;
	}

	/// <summary>
	/// Parameters are returned in read order. Once they run out, the method returns null.
	/// </summary>
	internal object GetNextParameter()
	{
		if (HasMoreParameters())
		{
			object returnValue = this.parameters[parameterReadIndex];
			parameterReadIndex++;
			return returnValue;
		}
		return null;
	}
}
