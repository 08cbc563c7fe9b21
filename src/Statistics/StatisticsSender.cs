/*
 * Start launches SendLoop once, without awaiting it, and returns at once. The loop posts all
 * counter rows as JSON, first straight away and then every five minutes.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MVC.Login;
using Newtonsoft.Json;
using UnityEngine;

namespace Statistics
{
    /// <summary>
    /// Sends the collected counts to the server in the background. A server that cannot be
    /// reached is logged and tried again at the next send.
    /// </summary>
    public class StatisticsSender
    {
        private static readonly TimeSpan SendInterval = TimeSpan.FromMinutes(5);

        public static StatisticsSender Instance { get; } = new StatisticsSender();

        private bool _started;

        public Task Start()
        {
            if (!_started)
            {
                _started = true;
                _ = SendLoop();
            }
            return Task.CompletedTask;
        }

        private async Task SendLoop()
        {
            while (_started)
            {
                await Send();
                await Task.Delay(SendInterval);
            }
        }

        private async Task Send()
        {
            try
            {
                // These are running totals, so each post carries the full counts; before the
                // database is open the list is empty.
                var counts = await StatisticsCollector.Instance.GetAll();
                var content = new StringContent(JsonConvert.SerializeObject(counts), Encoding.UTF8, "application/json");
                var response = await HttpClientsHolder.Instance.ServerClient.PostAsync("api/statistics", content);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                // Any failure, including a non-success status from EnsureSuccessStatusCode, is
                // only logged, so the loop goes on.
                Debug.LogWarning($"[Statistics] Not sent: {e.Message}");
            }
        }
    }
}
