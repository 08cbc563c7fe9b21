using System.Threading.Tasks;
using Login;
using MVC.EntityProperty;
using MVC.Login.Messages;
using MVC.Login.Svc;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;

namespace MVC.Login.Pipelines
{
    public class GetUserInfoStage : IPipelineStage
    {
        ConnectView _connectView;
        LaunchBootstrap _view;
        LoginSvc _loginSvc;
        LoginFailedView _loginFailedView;
        IPipelineStage _next;

        public GetUserInfoStage(LaunchBootstrap view, ConnectView connectView, LoginSvc loginSvc, LoginFailedView loginFailedView, IPipelineStage next)
        {
            _view = view;
            _loginFailedView = loginFailedView;
            _connectView = connectView;
            _loginSvc = loginSvc;
            _next = next;
        }

        public async Task Run()
        {
            UnityEngine.Debug.Log($"стадия {GetType()}");

            var sw = System.Diagnostics.Stopwatch.StartNew();
            
            //объект будет пустой и cброшенный в ноль если юзер был не найден на сервере
            //внутреннее поведение метода-- сбрасывать в ноль объект при ошибках внутри. 
            var(userInfo, result, isServiceResponded)   = await _loginSvc.GetUserInfo(UserHolder.UserSettings.Id, UserHolder.UserSettings.PassHash);

            //(userInfo объект будет пустой и cброшенный в ноль если юзер был не найден на сервере

            UnityEngine.Debug.Log($"{GetType()} {sw.ElapsedMilliseconds} ms");
            
            // должны быть данные юзера иначе -- отказ
            if (!result)
            {
                UnityEngine.Debug.Log($"{GetType()} {sw.ElapsedMilliseconds} ms");
                if (isServiceResponded)
                {
                    _view.ShowUserNotFound(); //вывести - юзер не найден
                    Dispatcher.Default.Sub<RetryMsg>(OnRetry);
                }
                else
                {
                    Dispatcher.Default.Pub(new NoServerConnectionMsg());
                }
                return;
            }
            
            UserHolder.UserInfo = userInfo;
            
            if (UserHolder.UserInfo.AccountSuspended == 1)
            {
                UnityEngine.Debug.LogError($"{GetType()} {sw.ElapsedMilliseconds} ms");
                return;
            }

            //платящий и мультипасс идут дальше
            if (UserHolder.UserInfo.Paid || UserHolder.UserInfo.Multipass)
            {   
                await _next.Run();
                return;
            }
            
            //или триал
            var trialCheck = new TrialCheckSvc(_loginSvc);
            var(hasTrial, trialLeft) = await trialCheck.HasTrial();
            if (hasTrial)
            {
                //показать триал
                _view.ShowTrialLeftNoLogin(trialLeft.Value.Days + 1);
                Dispatcher.Default.Sub<ContinueAnywayMsg>(OnContinueAnyway);
                return;
            }

            // иначе показать триал кончился т.е. --пейволл
            _view.ShowTrialExpiredLogined(UserHolder.UserInfo.Email);
        }

        private async void OnContinueAnyway(ContinueAnywayMsg obj)
        {
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
            await _next.Run();
        }

        private void OnRetry(RetryMsg obj)
        {
            _view.ShowLoginOnly();
        }
    }
}
