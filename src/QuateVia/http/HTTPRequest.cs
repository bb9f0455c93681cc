/*
 * Builds an HttpRequestMessage from the stored method, URL and optional body, and sends it either
 * synchronously or on a thread-pool task. The whole exchange, from sending to reading the last
 * body byte, shares one timeout. State moves from Waiting to Reading once the headers arrive, then
 * to Done. Done is always written last, whether the request succeeded or threw, so a caller that
 * sees isDone can read response or exception.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace QuateVia.http
{
    /// <summary>
    /// One HTTP request, sent with HttpClient. The caller polls State (or isDone); when done,
    /// either response (any status) or exception is set.
    /// </summary>
    public class HTTPRequest
    {
        private const float DEFAULT_TIMEOUT_SECONDS = 60;

        /// <summary>
        /// The client's own timeout is disabled, so only the per-request CancellationTokenSource in
        /// Run limits how long a request takes.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly string method;
        private readonly string url;
        private readonly byte[] body;
        /// <summary>
        /// Volatile because it is written on the worker thread and polled from another thread.
        /// </summary>
        private volatile HTTPRequestState state = HTTPRequestState.Waiting;

        public HTTPRequest(string method, string url) : this(method, url, null)
        {
        }

        public HTTPRequest(string method, string url, byte[] body)
        {
            this.method = method;
            this.url = url;
            this.body = body;
        }

        public HTTPRequestState State
        {
            get { return state; }
        }

        public bool isDone
        {
            get { return state == HTTPRequestState.Done; }
        }

        public Exception exception { get; private set; }

        public HTTPResponse response { get; private set; }

        public void Send()
        {
            // Uses the 60 second timeout and runs on a worker thread, so this overload returns at
            // once.
            Send(DEFAULT_TIMEOUT_SECONDS, true);
        }

        /// <summary>
        /// Sends the request. With inThread it returns at once and the request runs on a worker thread,
        /// otherwise it returns when the request is done.
        /// </summary>
        public void Send(float timeOutSeconds, bool inThread)
        {
            if (inThread)
                Task.Run(() => Run(timeOutSeconds));
            else
                Run(timeOutSeconds);
        }

        private void Run(float timeOutSeconds)
        {
            try
            {
                // The same token covers both SendAsync and reading the body. A timeout at either
                // step throws and ends up in exception.
                using (var timeOut = new CancellationTokenSource(TimeSpan.FromSeconds(timeOutSeconds)))
                using (var request = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), url))
                {
                    if (body != null)
                        request.Content = new ByteArrayContent(body);
                    using (var result = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeOut.Token).GetAwaiter().GetResult())
                    {
                        state = HTTPRequestState.Reading;
                        byte[] bytes = result.Content.ReadAsByteArrayAsync(timeOut.Token).GetAwaiter().GetResult();
                        // Any status code, including 404 or 500, yields a response rather than an
                        // exception. Only failures to connect, read or finish in time set
                        // exception.
                        response = new HTTPResponse((int)result.StatusCode, bytes);
                    }
                }
            }
            catch (Exception e)
            {
                exception = e;
            }
            // Runs after the try/catch, so the request always ends in Done, even on failure.
            state = HTTPRequestState.Done;
        }
    }
}
