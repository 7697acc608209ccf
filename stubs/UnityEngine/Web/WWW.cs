// Stand-in for the engine's WWW web request (http and file URLs), with the URL map that points fixed
// outside URLs of the code at this machine.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// The environment variable UNITY_URL_MAP holds FROM=TO pairs separated by ';'; a URL starting with
    /// FROM is requested at TO plus the rest of it. Only file URLs and 127.0.0.1/localhost are reached.
    /// </summary>
    internal static class UrlMap
    {
        public static string Resolve(string url)
        {
            foreach (var pair in (Environment.GetEnvironmentVariable("UNITY_URL_MAP") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal))
                    return pair.Substring(eq + 1) + url.Substring(eq);
            }
            return url;
        }

        public static bool IsLocal(Uri uri)
        {
            return uri.IsFile || uri.IsLoopback;
        }
    }

    public partial class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<byte[]> request;

        public WWW(string url)
        {
            request = Task.Run(() => Fetch(UrlMap.Resolve(url)));
        }

        static async Task<byte[]> Fetch(string url)
        {
            var uri = new Uri(url);
            if (!UrlMap.IsLocal(uri)) throw new HttpRequestException("Cannot resolve destination host");
            if (uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
            using (var response = await client.GetAsync(uri))
            {
                if (!response.IsSuccessStatusCode) throw new HttpRequestException("HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase);
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        public bool isDone { get { return request.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        public string error { get { return request.IsFaulted ? request.Exception.GetBaseException().Message : null; } }
        public string text { get { return request.IsCompletedSuccessfully ? System.Text.Encoding.UTF8.GetString(request.Result) : ""; } }
    }
}
