using System;
using System.Net.Http;

namespace MVC.Login
{
    /// <summary>
    /// The one HttpClient for the program's server. Its address comes from APP_SERVER_URL.
    /// </summary>
    public class HttpClientsHolder
    {
        public static HttpClientsHolder Instance { get; } = new HttpClientsHolder();

        public HttpClient ServerClient { get; }

        private HttpClientsHolder()
        {
            var url = Environment.GetEnvironmentVariable("APP_SERVER_URL");
            if (string.IsNullOrEmpty(url))
                url = "http://127.0.0.1:5080/";
            if (!url.EndsWith("/"))
                url += "/";
            ServerClient = new HttpClient { BaseAddress = new Uri(url), Timeout = TimeSpan.FromSeconds(10) };
        }
    }
}
