// Stand-in for Unity's WWW: the HTTP request is made when the object is created and is done at once,
// so a coroutine waiting on it resumes on the next frame. Failures read as Unity reports them: a
// status line such as "404 Not Found", or "Cannot connect to destination host".
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        /// <summary>
        /// A request that takes over 10 seconds is cancelled and reads as the connect error;
        /// Unity's WWW sets no timeout of its own.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
            }
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            try
            {
                using (var response = s_client.Send(request))
                {
                    bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    responseHeaders["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
                    foreach (var header in response.Headers)
                    {
                        responseHeaders[header.Key] = string.Join(", ", header.Value);
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException)
            {
                bytes = new byte[0];
                error = "Cannot connect to destination host";
            }
            isDone = true;
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        /// <summary>
        /// Always decoded as UTF-8, while Unity picks the encoding from the response's charset.
        /// </summary>
        public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        public Dictionary<string, string> responseHeaders { get; private set; }

        public void Dispose()
        {
        }
    }
}
