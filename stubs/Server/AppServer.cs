// Stand-in for the program's own web server: server time, the ArcGIS key field, the app version, the tutorial link,
// statistics, the 3D-object catalogue with its bundles and the operator's updates, from its own small state. Log in
// and user info always refuse: no user is found, nobody is paid.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// Serves one HttpListener prefix: Start begins an accept loop that hands each request to a
    /// thread-pool task, and Dispose closes the listener, which ends the loop either through
    /// IsListening or through the caught exception from the pending wait. Handle reads the body,
    /// strips the base path to form a route such as "GET api/version", and picks a handler under a
    /// lock on the catalogue, so catalogue edits, default properties, images and statistics change
    /// one request at a time. Each handler gives a status and either bytes or a string. Bytes go
    /// out as octet-stream, strings starting with a quote, brace or bracket as JSON, and all other
    /// strings as plain text.
    /// </summary>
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

        // The preview frames last posted for each catalogue item.
        public Dictionary<string, byte[][]> ItemImages { get; } = new Dictionary<string, byte[][]>();

        // The catalogue: categories with their items, read from catalogue.json beside the program; the bundles are the
        // files of bundles/ there, named {id}_mac. Default properties are kept by item id as they were posted.
        private static readonly string DataDir = AppContext.BaseDirectory;
        private readonly JsonArray catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "catalogue.json"))).AsArray();
        private readonly Dictionary<string, string> defaultProperties = new Dictionary<string, string>();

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
            string last = Uri.UnescapeDataString(route.Substring(route.LastIndexOf('/') + 1));
            (int status, object answer) result;
            lock (catalogue)
            {
                result = route switch
                {
                    "GET api/time" => (200, Json(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"))),
                    "GET api/arcgiskey" => (200, Json(ArcGisKey)),
                    "GET api/version" => (200, Json(AppVersion)),
                    "GET api/tutoriallink" => (200, TutorialLink),
                    "POST api/statistics" => Keep(body),
                    "POST api/login" => (401, Json("The e-mail or the password is wrong.")),
                    "POST api/userinfo" => (404, Json("User not found.")),
                    "GET api/categories" => (200, catalogue.ToJsonString()),
                    _ when route.StartsWith("GET api/bundle/") => Bundle(last),
                    _ when route.StartsWith("GET api/getDefaultProperties/") => (200, defaultProperties.GetValueOrDefault(last, "{}")),
                    "POST api/updateDefaultProperties" => KeepDefaultProperties(body),
                    "POST api/updateCategoryAndPattern" => UpdateItem(request.QueryString),
                    "POST api/updateItemIcon" => UpdateIcon(request.QueryString),
                    "POST api/updateItemImages" => KeepImages(body),
                    _ => (404, Json("Not found.")),
                };
            }
            (int status, object answer) = result;
            log?.WriteLine($"[server] {route} {status}" + (route == "POST api/statistics" ? " " + body : ""));
            byte[] bytes = answer as byte[] ?? Encoding.UTF8.GetBytes((string)answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = answer is byte[] ? "application/octet-stream"
                : "\"{[".Contains(((string)answer).FirstOrDefault()) ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        private (int, string) Keep(string statistics)
        {
            Statistics = statistics;
            return (200, Json("ok"));
        }

        private static (int, object) Bundle(string name)
        {
            string path = Path.Combine(DataDir, "bundles", Path.GetFileName(name));
            return File.Exists(path) ? (200, File.ReadAllBytes(path)) : (404, Json("No such bundle."));
        }

        private (int, object) KeepDefaultProperties(string body)
        {
            string id = (string)JsonNode.Parse(body)?["PrefabId"];
            if (string.IsNullOrEmpty(id))
            {
                return (400, Json("No PrefabId."));
            }
            defaultProperties[id] = body;
            return (200, Json("ok"));
        }

        // The item moves to the category named, with the search pattern, sort order, operator size and name (alias) given.
        private (int, object) UpdateItem(NameValueCollection query)
        {
            JsonObject item = Item(query["id"]);
            JsonNode category = catalogue.FirstOrDefault(c => (string)c["Id"] == query["categoryId"]);
            if (item == null || category == null
                || !int.TryParse(query["sort"], out int sort)
                || !double.TryParse(query["operatorSize"], NumberStyles.Float, CultureInfo.InvariantCulture, out double size))
            {
                return (400, Json("No such item or category, or a bad number."));
            }
            item.Parent.AsArray().Remove(item);
            category["Items"].AsArray().Add(item);
            item["SearchPattern"] = query["searchPattern"];
            item["Sort"] = sort;
            item["OperatorSize"] = size;
            item["Name"] = query["alias"];
            return (200, Json("ok"));
        }

        private (int, object) UpdateIcon(NameValueCollection query)
        {
            JsonObject item = Item(query["id"]);
            if (item == null)
            {
                return (404, Json("No such item."));
            }
            item["Icon"] = query["icon"];
            return (200, Json("ok"));
        }

        // The frames come as {"Images": [base64…], "ItemId": id}.
        private (int, object) KeepImages(string body)
        {
            JsonNode images = JsonNode.Parse(body);
            string id = (string)images?["ItemId"];
            if (Item(id) == null)
            {
                return (404, Json("No such item."));
            }
            ItemImages[id] = images["Images"].AsArray().Select(i => Convert.FromBase64String((string)i)).ToArray();
            return (200, Json("ok"));
        }

        private JsonObject Item(string id) =>
            catalogue.SelectMany(c => c["Items"].AsArray()).OfType<JsonObject>().FirstOrDefault(i => (string)i["Id"] == id);

        private static string Json(string value) => JsonSerializer.Serialize(value);
    }
}
