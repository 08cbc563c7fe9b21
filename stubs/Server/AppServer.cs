// Stand-in for the program's own web server: server time, the ArcGIS key field, the app version, the tutorial link and
// statistics, from its own small state. Log in and user info always refuse: no user is found, nobody is paid.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Server
{
    public sealed class AppServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly TextWriter log;

        public Uri Address { get; }

        public string ArcGisKey { get; set; } = "stand-in-arcgis-key";

        public string AppVersion { get; set; } = "1.0.0";

        public string TutorialLink { get; set; } = "https://example.com/tutorial";

        // The body of the last statistics POST.
        public string Statistics { get; private set; }

        public AppServer(string url, TextWriter log = null)
        {
            Address = new Uri(url.EndsWith("/") ? url : url + "/");
            this.log = log;
            listener.Prefixes.Add(Address.ToString());
        }

        public void Start()
        {
            listener.Start();
            _ = Serve();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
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
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string route = request.HttpMethod + " " + request.Url.AbsolutePath.Substring(Address.AbsolutePath.Length);
            (int status, string text) = route switch
            {
                "GET api/time" => (200, Json(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"))),
                "GET api/arcgiskey" => (200, Json(ArcGisKey)),
                "GET api/version" => (200, Json(AppVersion)),
                "GET api/tutoriallink" => (200, TutorialLink),
                "POST api/statistics" => Keep(body),
                "POST api/login" => (401, Json("The e-mail or the password is wrong.")),
                "POST api/userinfo" => (404, Json("User not found.")),
                _ => (404, Json("Not found.")),
            };
            log?.WriteLine($"[server] {route} {status}" + (route == "POST api/statistics" ? " " + body : ""));
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = text.StartsWith("\"") ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        private (int, string) Keep(string statistics)
        {
            Statistics = statistics;
            return (200, Json("ok"));
        }

        private static string Json(string value) => JsonSerializer.Serialize(value);
    }
}
