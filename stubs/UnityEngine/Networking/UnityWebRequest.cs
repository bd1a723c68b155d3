// Stand-in for Unity's UnityWebRequest: SendWebRequest makes the HTTP GET at once, so the request
// is done when it returns and a coroutine waiting on it resumes on the next frame.
using System;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request times out after 10 seconds here; Unity's UnityWebRequest has no timeout
        /// unless its timeout property is set.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return responseCode >= 400; } }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                using (var response = s_client.Send(new HttpRequestMessage(HttpMethod.Get, url)))
                {
                    responseCode = (int)response.StatusCode;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                    downloadHandler?.Receive(response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException)
            {
                isNetworkError = true;
                error = "Cannot connect to destination host";
            }
            isDone = true;
            var operation = new UnityWebRequestAsyncOperation(this);
            operation.Complete();
            return operation;
        }

        public void Dispose()
        {
            // Dispose only drops the handler reference here; Unity also disposes the download
            // handler by default.
            downloadHandler = null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; private set; }
    }
}
