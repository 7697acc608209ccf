// Stand-in for the engine's UnityWebRequest texture download (file URLs and 127.0.0.1/localhost, with the URL map).
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string url;
        internal Task<byte[]> task;

        public UnityWebRequest(string url) { this.url = url; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            task = Task.Run(async () =>
            {
                var uri = new Uri(UrlMap.Resolve(url));
                // Unlike Unity, hosts other than files and loopback are never contacted and fail
                // as a network error.
                if (!UrlMap.IsLocal(uri)) throw new HttpRequestException("Cannot resolve destination host");
                if (uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
                using (var response = await client.GetAsync(uri))
                {
                    // The message stops at the status code; Unity's error also carries the reason
                    // phrase.
                    if (!response.IsSuccessStatusCode) { isHttpError = true; throw new HttpRequestException("HTTP/1.1 " + (int)response.StatusCode); }
                    return await response.Content.ReadAsByteArrayAsync();
                }
            });
            return new UnityWebRequestAsyncOperation(this);
        }

        public bool isDone { get { return task != null && task.IsCompleted; } }
        public bool isHttpError { get; private set; }
        public bool isNetworkError { get { return isDone && task.IsFaulted && !isHttpError; } }
        public string error { get { return isDone && task.IsFaulted ? task.Exception.GetBaseException().Message : null; } }
        /// <summary>
        /// Empty here; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        public override bool isDone { get { return request.isDone; } }
    }

    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri); }
    }

    public static partial class DownloadHandlerTexture
    {
        /// <summary>The downloaded image as a texture; one that does not decode gives null, as in the engine.</summary>
        public static Texture2D GetContent(UnityWebRequest request)
        {
            var texture = new Texture2D(2, 2);
            return request.task.IsCompletedSuccessfully && texture.LoadImage(request.task.Result) ? texture : null;
        }
    }
}
