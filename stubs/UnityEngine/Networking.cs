// Stand-in for UnityEngine.Networking (Unity engine): UnityWebRequest doing real HTTP through HttpClient; legacy WWW.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);

        public void Dispose()
        {
        }
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(1, 1);
                t.LoadImage(data);
                return t;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => result != Result.InProgress;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            SynchronizationContext ctx = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                await Perform();
                if (ctx != null)
                {
                    ctx.Post(_ => op.Finish(), null);
                }
                else
                {
                    op.Finish();
                }
            });
            return op;
        }

        private async Task Perform()
        {
            try
            {
                // A timeout of 0 falls back to a five-minute limit in this stub, whereas Unity
                // treats 0 as no timeout.
                using var cts = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromMinutes(5));
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                using HttpResponseMessage response = await client.SendAsync(request, cts.Token);
                responseCode = (long)response.StatusCode;
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync(cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    result = Result.ProtocolError;
                }
            }
            catch (Exception e)
            {
                error = e is OperationCanceledException ? "Request timeout" : e.Message;
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// Dispose does nothing here, whereas Unity's Dispose releases the request's native
        /// resources and its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, System.IDisposable
    {
        private readonly Networking.UnityWebRequest request;
        private readonly AsyncOperation op;

        public WWW(string url)
        {
            request = new Networking.UnityWebRequest(url, "GET");
            if (url.StartsWith("file://"))
            {
                try
                {
                    request.downloadHandler.data = System.IO.File.ReadAllBytes(new System.Uri(url).LocalPath);
                }
                catch (System.Exception e)
                {
                    error = e.Message;
                }
                return;
            }
            op = request.SendWebRequest();
        }

        public override bool keepWaiting => op != null && !op.isDone;
        public string error { get; private set; }
        public string text => request.downloadHandler.text;

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(1, 1);
                t.LoadImage(request.downloadHandler.data);
                return t;
            }
        }

        public void Dispose()
        {
        }
    }
}
