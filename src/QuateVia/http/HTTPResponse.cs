/*
 * Holds the status code and raw body of an answer; Text decodes the body as UTF-8 on every read.
 */
using System.Text;

namespace QuateVia.http
{
    public class HTTPResponse
    {
        public readonly int status;
        public readonly byte[] bytes;

        public HTTPResponse(int status, byte[] bytes)
        {
            this.status = status;
            this.bytes = bytes;
        }

        public string Text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }
}
