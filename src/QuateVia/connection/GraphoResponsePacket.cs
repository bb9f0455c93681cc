/*
 * Parses one binary response: a version byte, a flags byte and a status byte, then a payload that
 * is gunzipped when the flag bit is set and decoded into a list of typed values. All parsing
 * happens in the constructor; callers then pull values in sent order through GetNextParameter,
 * which advances a cursor. The wire layout and type codes mirror GraphoRequestPacket, and the two
 * static helpers convert dates to and from milliseconds since the Unix epoch for both classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;

namespace QuateVia.connection
{
    public class GraphoResponsePacket
    {


        /// <summary>
        /// Left at its default value when the constructor returns early on empty input.
        /// </summary>
        public GraphoStatusCode serverResult;
        /// <summary>
        /// Boxed decoded values in payload order, read back by GetNextParameter.
        /// </summary>
        private List<object> parameters = new List<object>();
        private int parameterReadIndex = 0;

        private GraphoServerCommands command;

        public GraphoResponsePacket(byte[] bytes, GraphoServerCommands command, int expectedProtocolVersion)
        {
            this.command = command;

            // Null or empty input yields a packet with no parameters instead of an exception.
            if (bytes == null || bytes.Length <= 0)
            {
                Debug.LogError("No data in response! Command: " + command);
                return;
            }


            using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length))
            {
                using (BinaryReader binaryInData = new BinaryReader(stream))
                {
                    byte protocolVersion = binaryInData.ReadByte();
                    // A mismatch only logs a warning; parsing continues with the same layout.
                    if (expectedProtocolVersion != protocolVersion)
                    {
                        Debug.LogWarning(String.Format("Local protocol version {0} greater than server {1}. This may indicate that the server is really messed up, or that the user has hit a firewall.", expectedProtocolVersion, protocolVersion));
                    }
                    byte rawFlags = binaryInData.ReadByte();
                    bool gzip = (rawFlags & GraphoRequestPacket.GZIP_FLAG) == GraphoRequestPacket.GZIP_FLAG;
                    serverResult = (GraphoStatusCode)binaryInData.ReadByte();
                    // Everything after the three header bytes is parameter payload.
                    int length = (int)(bytes.Length - binaryInData.BaseStream.Position);
                    byte[] parameterbytes = binaryInData.ReadBytes(length);
                    if (gzip)
                        parameterbytes = QuateVia.compression.GZipTool.UncompressBytesGZip(parameterbytes);

                    using (MemoryStream parameterstream = new MemoryStream(parameterbytes, 0, parameterbytes.Length))
                    {
                        using (BinaryReader parameterData = new BinaryReader(parameterstream))
                        {
                            // Decodes until the payload is used up; a truncated value or a bad
                            // length from ReadLength throws out of the constructor.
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
            byte datatype = parameterData.ReadByte();
            switch (datatype)
            {

                case 1:
                    // HostToNetworkOrder swaps the same way in both directions, so it turns the
                    // big-endian wire int back into host order.
                    parameters.Add(IPAddress.HostToNetworkOrder(parameterData.ReadInt32()));

                    break;
                case 2:
                    // Undoes the reversal made by GraphoRequestPacket.AddParameter(float).
                    byte[] bytes = parameterData.ReadBytes(4);
                    Array.Reverse(bytes);
                    float value = BitConverter.ToSingle(bytes, 0);
                    parameters.Add(value);
                    break;
                case 3:

                    int length = ReadLength(parameterData);

                    byte[] buffer = parameterData.ReadBytes(length);
                    string text = Encoding.UTF8.GetString(buffer);

                    parameters.Add(text);

                    break;
                case 5:
                    int binaryLength = ReadLength(parameterData);

                    byte[] binary = parameterData.ReadBytes(binaryLength);

                    parameters.Add(binary);
                    break;

                case 6:
                    byte b = parameterData.ReadByte();
                    if (b == 0)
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
                    long javaMilliSeconds = IPAddress.HostToNetworkOrder(parameterData.ReadInt64());
                    DateTime date = ConvertJavaMilliSecondToDateTime(javaMilliSeconds);
                    parameters.Add(date);
                    break;
                case 9:
                    byte val = parameterData.ReadByte();
                    parameters.Add(val);
                    break;
                default:
                    Debug.LogError("Unknown parameter type in server response: " + datatype + " - parameters: " + parameters.Count + " serverResult: " + serverResult + " command: " + command);
                    break;
            }
        }

        private static int ReadLength(BinaryReader parameterData)
        {
            int length = IPAddress.HostToNetworkOrder(parameterData.ReadInt32());
            long remaining = parameterData.BaseStream.Length - parameterData.BaseStream.Position;
            // Rejects negative lengths and lengths past the end: with 10 bytes left, a length of
            // 12 throws instead of returning a short read.
            if (length < 0 || length > remaining)
            {
                throw new EndOfStreamException("Invalid parameter length in server response: " + length);
            }
            return length;
        }

        public static DateTime ConvertJavaMilliSecondToDateTime(long javaMS)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // One millisecond is 10,000 ticks; 86,400,000 ms gives 1970-01-02 00:00 UTC, and the
            // result's Kind is Utc.
            var realDateTime = epoch.Add(new TimeSpan(javaMS * TimeSpan.TicksPerMillisecond));
            return realDateTime;
        }

        public static long ConvertDateTimeToJavaMilliSecond(DateTime time)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Local times are converted to UTC first; Unspecified values are taken as UTC. Integer
            // division drops sub-millisecond ticks, rounding toward zero for dates before 1970.
            var ms = (time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time).Subtract(epoch).Ticks / TimeSpan.TicksPerMillisecond;
            return ms;
        }

        internal bool HasMoreParameters
        {
            get
            {
                return parameterReadIndex < parameters.Count;
            }
        }

        /// <summary>
        /// The cast unboxes, so T must be the exact decoded type (int, float, string, byte[], bool,
        /// long, DateTime or byte): reading an int as long throws InvalidCastException. When no
        /// values remain it returns default(T) without advancing.
        /// </summary>
        internal T GetNextParameter<T>()
        {
            if (HasMoreParameters)
            {
                var p = parameters[parameterReadIndex];

                parameterReadIndex++;
                return (T)p;
            }
            return default(T);
        }


    }
}
