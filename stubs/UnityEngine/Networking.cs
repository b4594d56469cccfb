// Stand-in for the Unity engine's networking (it is not rebuilt): real HTTP in the background.
// When WEB_REQUEST_BASE is set (e.g. http://127.0.0.1:5080), every request goes to that address
// instead, with the URL's path and query unchanged.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        public string url;
        public DownloadHandler downloadHandler;
        public long responseCode;
        public string error;
        public bool isNetworkError { get; private set; }
        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandler());
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            string requestBase = Environment.GetEnvironmentVariable("WEB_REQUEST_BASE");
            string target = string.IsNullOrEmpty(requestBase) ? url : requestBase.TrimEnd('/') + new Uri(url).PathAndQuery;
            Task.Run(async () =>
            {
                try
                {
                    // HttpClient's default timeout of 100 seconds applies here, and a timeout
                    // lands in the catch as a network error. A UnityWebRequest, whose timeout
                    // defaults to 0, waits without limit.
                    using (var response = await client.GetAsync(target))
                    {
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                        responseCode = (long)response.StatusCode;
                        if (isHttpError)
                        {
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.Message;
                }
                operation.isDone = true;
            });
            return operation;
        }

        /// <summary>Frees the downloaded data.</summary>
        public void Dispose()
        {
            downloadHandler.data = null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D decoded;
        public Texture2D texture
        {
            get { return decoded ??= Texture2D.FromPNG(data); }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, new DownloadHandlerTexture());
        }
    }
}
