using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Shared;

namespace MVC.Login.Svc
{
    // The calls of the login scene to the program's server (HttpClientsHolder.ServerClient).
    public class LoginSvc
    {
        private HttpClient Client => HttpClientsHolder.Instance.ServerClient;

        // The network reaches the server's host: it answered, or it refused the connection (host up, server not).
        public async Task<bool> HasInternetConnection()
        {
            try
            {
                using var response = await Client.GetAsync("api/time");
                return true;
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.ConnectionRefused })
            {
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[LoginSvc] No internet connection: {e.Message}");
                return false;
            }
        }

        // The server's clock in UTC; null when the server does not answer.
        public async Task<DateTime?> GetUtcTime()
        {
            try
            {
                var time = JsonConvert.DeserializeObject<DateTime>(await Client.GetStringAsync("api/time"));
                return time.ToUniversalTime();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[LoginSvc] No server time: {e.Message}");
                return null;
            }
        }

        // The key as the server sends it (a JSON string); throws when the server does not answer.
        public async Task<string> GetArcGisKey()
        {
            return await Client.GetStringAsync("api/arcgiskey");
        }

        // The current version of the program; null when the server does not answer.
        public async Task<string> GetAppVersion()
        {
            try
            {
                return JsonConvert.DeserializeObject<string>(await Client.GetStringAsync("api/version"));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[LoginSvc] No app version: {e.Message}");
                return null;
            }
        }

        // Logs in with the e-mail and the hash of the password; on success the server sends the user's id.
        public async Task<(int id, string passHash, bool result, bool isServiceResponded)> Login(string email, string password)
        {
            var passHash = Hash(password);
            try
            {
                using var response = await Client.PostAsync("api/login", Json(new { email, passHash }));
                if (!response.IsSuccessStatusCode)
                    return (0, null, false, true);
                return (JsonConvert.DeserializeObject<int>(await response.Content.ReadAsStringAsync()), passHash, true, true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[LoginSvc] Log in not sent: {e.Message}");
                return (0, null, false, false);
            }
        }

        // The account of a stored log-in; an empty UserInfo when the server refuses or does not answer.
        public async Task<(UserInfo, bool result, bool isServiceResponded)> GetUserInfo(int id, string passHash)
        {
            try
            {
                using var response = await Client.PostAsync("api/userinfo", Json(new { id, passHash }));
                if (!response.IsSuccessStatusCode)
                    return (new UserInfo(), false, true);
                var userInfo = JsonConvert.DeserializeObject<UserInfo>(await response.Content.ReadAsStringAsync());
                return (userInfo ?? new UserInfo(), userInfo != null, true);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"[LoginSvc] No user info: {e.Message}");
                return (new UserInfo(), false, false);
            }
        }

        private static StringContent Json(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""))).ToLowerInvariant();
        }
    }
}
