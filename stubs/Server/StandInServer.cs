// Stand-in for the game's auth, game, log, update and licence servers and the robot report receiver, which are not
// rebuilt: one plain HTTP listener on 127.0.0.1 that keeps what it is sent.
//   POST /auth, /game, /log     the binary packets of the server clients (Commands)
//   GET  /logs/<n>              the log bundles those replies link
//   GET  /files/<path>          update files, from the folder it is given
//   POST /license/activate      licence activation: every key is refused (result 0)
//   POST /robotreport           a test robot's report (form field "log"), stored
// Tests start it in-process on a port they choose; by hand it starts with dotnet run --project stubs/Server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ServerStandIn
{
    public class StandInServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Commands commands = new Commands();
        readonly List<string> robotReports = new List<string>();
        readonly List<string> licenceKeys = new List<string>();

        public int Port { get; private set; }

        /// <summary>The folder whose files are served under /files/.</summary>
        public string UpdateFolder { get; set; }

        public string[] ResetMails { get { return commands.ResetMails; } }
        public string[] RobotReports { get { lock (robotReports) return robotReports.ToArray(); } }
        public string[] LicenceKeys { get { lock (licenceKeys) return licenceKeys.ToArray(); } }

        public StandInServer(int port, string updateFolder)
        {
            Port = port;
            UpdateFolder = updateFolder;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Listen);
        }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                string path = request.Url.AbsolutePath;
                byte[] reply = Route(request.HttpMethod, path, body.ToArray(), request.ContentType, "http://" + request.Url.Authority);
                response.StatusCode = reply != null ? 200 : 404;
                if (reply != null)
                    response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[server] " + e);
                response.StatusCode = 500;
            }
            try
            {
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        // The reply body, or null for 404.
        byte[] Route(string method, string path, byte[] body, string contentType, string baseURL)
        {
            if (method == "POST" && (path == "/auth" || path == "/game" || path == "/log"))
                return commands.Handle(body, baseURL);
            if (method == "POST" && path == "/license/activate")
            {
                lock (licenceKeys)
                    licenceKeys.Add(FormField(Encoding.UTF8.GetString(body), "key"));
                return Encoding.UTF8.GetBytes("<response><result>0</result></response>");
            }
            if (method == "POST" && path == "/robotreport")
            {
                lock (robotReports)
                    robotReports.Add(MultipartField(Encoding.UTF8.GetString(body), contentType, "log"));
                return new byte[0];
            }
            if (method == "GET" && path.StartsWith("/logs/"))
            {
                int id;
                return int.TryParse(path.Substring("/logs/".Length), out id) ? commands.Bundle(id) : null;
            }
            if (method == "GET" && path.StartsWith("/files/") && UpdateFolder != null)
            {
                string root = Path.GetFullPath(UpdateFolder) + Path.DirectorySeparatorChar;
                string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path.Substring("/files/".Length))));
                return file.StartsWith(root) && File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            return null;
        }

        static string FormField(string form, string name)
        {
            foreach (string pair in form.Split('&'))
                if (pair.StartsWith(name + "="))
                    return WebUtility.UrlDecode(pair.Substring(name.Length + 1));
            return null;
        }

        // The value of a multipart/form-data field (the whole body when the form is no multipart one).
        static string MultipartField(string body, string contentType, string name)
        {
            int boundaryAt = contentType != null ? contentType.IndexOf("boundary=") : -1;
            if (boundaryAt < 0)
                return body;
            string boundary = "--" + contentType.Substring(boundaryAt + "boundary=".Length).Trim('"');
            foreach (string part in body.Split(boundary))
            {
                int start = part.IndexOf("\r\n\r\n");
                if (start > 0 && Regex.IsMatch(part.Substring(0, start), "name=\"?" + name + "\"?(;|\r|$)"))
                    return part.Substring(start + 4, part.Length - start - 6); // without the line end before the boundary
            }
            return body;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
