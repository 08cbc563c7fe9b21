/*
 * Final login stage: records the login through StatisticsCollector, clears every dispatcher
 * subscription and starts loading BootScene without awaiting it.
 */
using Nenuacho.SimpleMessenger.Scripts;
using Statistics;
using Task = System.Threading.Tasks.Task;
using UnityEngine.SceneManagement;


namespace MVC.Login.Pipelines
{
    public class LoadMainSceneStage : IPipelineStage
    {
        public async Task Run()
        {
            UnityEngine.Debug.Log($"стадия {GetType()}");

            var sw = System.Diagnostics.Stopwatch.StartNew();
            
            await StatisticsCollector.Instance.CollectLogin();
            UnityEngine.Debug.Log("Collecting login");
            
            
            UnityEngine.Debug.Log($"{GetType()} {sw.ElapsedMilliseconds} ms");
            
            Dispatcher.Default.UnsubAll();
            // UnsubAll runs before the load, so no login-stage handler stays subscribed while
            // BootScene loads.
            SceneManager.LoadSceneAsync("BootScene");
        }
    }
}
