// Stand-in for UnityEngine's WWW and WWWForm: requests handed on to HttpClient (file:// URLs read from disk); WWW is a yield instruction that waits until done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> m_Fields = new List<(string, byte[], string, string)>();
        bool m_Multipart;

        public void AddField(string fieldName, string value) => m_Fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        internal HttpContent ToContent()
        {
            if (!m_Multipart)
            {
                var pairs = new List<KeyValuePair<string, string>>();
                foreach (var f in m_Fields) pairs.Add(new KeyValuePair<string, string>(f.name, Encoding.UTF8.GetString(f.data)));
                return new FormUrlEncodedContent(pairs);
            }
            var multi = new MultipartFormDataContent();
            foreach (var f in m_Fields)
            {
                var part = new ByteArrayContent(f.data);
                if (f.fileName != null)
                {
                    part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.mime);
                    multi.Add(part, f.name, f.fileName);
                }
                else multi.Add(part, f.name);
            }
            return multi;
        }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly Task m_Task;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            m_Task = Task.Run(async () =>
            {
                try
                {
                    if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) { m_Bytes = File.ReadAllBytes(new Uri(url).LocalPath); return; }
                    using var response = form == null ? await s_Http.GetAsync(url) : await s_Http.PostAsync(url, form.ToContent());
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { m_Error = e.InnerException?.Message ?? e.Message; }
            });
        }
        public string url { get; }
        public bool isDone => m_Task.IsCompleted;
        /// <summary>
        /// Progress jumps straight from 0 to 1 here, while Unity reports partial progress as a
        /// download proceeds.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error => isDone ? m_Error : null;
        public byte[] bytes => isDone ? m_Bytes : new byte[0];
        public string text => isDone ? Encoding.UTF8.GetString(m_Bytes) : "";
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public override bool keepWaiting => !isDone;
        /// <summary>
        /// Dispose does nothing, and the request keeps running; Unity's Dispose aborts a download
        /// that is still in progress.
        /// </summary>
        public void Dispose() { }
    }
}
