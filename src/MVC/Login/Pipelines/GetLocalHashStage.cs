/*
 * Login stage that uses a stored password hash or a locally kept trial start time to choose the
 * next step. With a saved hash, Run goes straight to the user-info stage. Otherwise it reads the
 * encrypted trial start from a SQLite file: on first run it starts a fourteen-day trial, and on
 * later runs it compares the two stored copies and shows the time left or expiry. Button messages
 * then continue the chain: ContinueAnywayMsg leads to the check stage, SubmitLoginMsg to user info
 * or site authorisation, and PaymentDoneMsg to user info.
 */
using System;
using System.Threading.Tasks;
using Login;
using Login.Scripts.MVC.Shared;
using MVC.Login.Messages;
using MVC.Login.Svc;
using Nenuacho.SimpleMessenger.Scripts;
using Shared;
using SQLite;

namespace MVC.Login.Pipelines
{
    public class GetLocalHashStage : IPipelineStage
    {
        LaunchBootstrap _view;
        ConnectView _connectView;
        /// <summary>
        /// The user-info stage, reached with a known hash, after a login without email, and after
        /// payment.
        /// </summary>
        IPipelineStage _next;
        CheckArcgisStage _checkArcgisStage;
        IPipelineStage _authStage;
        LoginSvc _loginSvc;
        private readonly string _dbPath;
        /// <summary>
        /// When true, Run ignores any saved PassHash and always goes through the trial checks.
        /// </summary>
        public bool DoNotCheckLocalHash;
        
        public GetLocalHashStage(LoginSvc loginSvc, LaunchBootstrap view,  ConnectView connectView, GetUserInfoStage getUserInfoStage, CheckArcgisStage checkArcgisStage, AuthorizeOnSiteAndSavePassStage authorizeOnSiteStage)
        {
            _view = view;
            _connectView = connectView;
            
            _next = getUserInfoStage;
            _checkArcgisStage = checkArcgisStage;
            _authStage = authorizeOnSiteStage;
            _loginSvc = loginSvc;
            // The trial record lives in its own SQLite file under persistentDataPath, separate
            // from UserSettings.
            _dbPath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "help_users_trial.db");
            EnsureDatabaseAndTable();
        }
        
        private void EnsureDatabaseAndTable()
        {
            using var connection = new SQLiteConnection(_dbPath);
            // CreateTable adds the Trial table if it is missing and keeps an existing table and
            // its rows.
            connection.CreateTable<TrialRecord>();
        }
        
        public async Task Run()
        {
            // Приводим к состоянию -- до авторизации
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
            Dispatcher.Default.Unsub<SubmitLoginMsg>(OnSubmitLogin);
            Dispatcher.Default.Unsub<PaymentDoneMsg>(OnPaymentDone);


            // Handlers are subscribed after the matching Unsub calls and before any trial screen
            // is shown, so a button message from that screen can reach them.
            Dispatcher.Default.Sub<ContinueAnywayMsg>(OnContinueAnyway);
            Dispatcher.Default.Sub<SubmitLoginMsg>(OnSubmitLogin);
            Dispatcher.Default.Sub<PaymentDoneMsg>(OnPaymentDone);
            
            UnityEngine.Debug.Log($"стадия {GetType()}");

            var sw = System.Diagnostics.Stopwatch.StartNew();

            // The result is only logged; the call is made before any branching.
            UnityEngine.Debug.Log(await _loginSvc.GetUtcTime()); //просто прогреть сервак

            // A saved hash skips the trial logic entirely. Unsub drops only ContinueAnywayMsg, so
            // SubmitLoginMsg and PaymentDoneMsg stay subscribed while the user-info stage runs.
            if (!DoNotCheckLocalHash && !string.IsNullOrWhiteSpace(Shared.UserHolder.UserSettings.PassHash))
            {
                UnityEngine.Debug.Log($"{GetType()} {sw.ElapsedMilliseconds} ms");
                Unsub();
                await _next.Run();
                return;
            }
            
            //нужен хеш пароля. Переходим к триалу
            DateTime? trialStartTime = await GetStoredUtcTimeAsync();
            // Server time is fetched for both branches: on first run it becomes the trial start,
            // and later it is compared with the stored start.
            DateTime? utcTime = await _loginSvc.GetUtcTime();
            if (trialStartTime == null)
            {
                try
                {
                    // No stored trial start means first run. The key is fetched first; if that
                    // fails, the no-connection screen is shown and RetryMsg is awaited, and no
                    // trial is activated.
                    UserHolder.UserInfo.ArcGisKey = await _loginSvc.GetArcGisKey();
                }
                catch(Exception e)
                {
                    Unsub();
                    _view.ShowUserNoServerConnection();
                    Dispatcher.Default.Sub<RetryMsg>(OnRetry);
                    return;
                }
                
                // Strips double quotes from the returned key text, as OnContinueAnyway does too.
                UserHolder.UserInfo.ArcGisKey = UserHolder.UserInfo.ArcGisKey.Replace("\"", "");
                
                //первый запуск. Активируем триал.
                if (utcTime != null)
                {
                    // Written as UTC with milliseconds and a Z suffix, which GetStoredUtcTimeAsync
                    // parses back with RoundtripKind.
                    var dt = utcTime.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    var encrypted = Encrypter.Encrypt(dt);

                    // Сохраняем в БД
                    await SaveTrialAsync(encrypted);
                    
                    // The same encrypted string goes into UserSettings, so later runs can compare
                    // it with the database copy.
                    UserHolder.UserSettings.Trial = encrypted;
                    UserHolder.Save();

                    _view.ShowTrialActivated();
                    //Здесь нажатие кнопки triai будет запускать проверку арксгиса
                }
                else
                {
                    // Without server time no trial is started, and the exception propagates out of
                    // Run to the caller.
                    throw new Exception("Не удалось получить время сервера");
                }
            }
            else
            {
                // Проверяем локальный триал
                var encrypted = UserHolder.UserSettings.Trial;
                var encrypted2 = await GetEncryptedTrialAsync();

                // If the UserSettings copy and the database copy differ, the stage stops on the
                // 404 screen.
                if(encrypted != encrypted2)
                {
                    _view.Show404();
                    return;
                }
                //Проверяем, истёк ли триал
                var diff = utcTime - trialStartTime;
                var trialTime = TimeSpan.FromDays(14);

                var timeLeft = trialTime - diff;
                
                UnityEngine.Debug.LogError(timeLeft);

                // Example: a trial started 3 days 5 hours ago leaves 10 days 19 hours, so Days is
                // 10 and the view shows 11; any positive remainder under one day shows 1.
                if (timeLeft > TimeSpan.FromDays(0))
                {
                    //триал ещё продолжается
                    _view.ShowTrialLeft(timeLeft.Value.Days + 1);
                }
                else
                {
                    // триал закончился
                    if (string.IsNullOrWhiteSpace(Shared.UserHolder.UserInfo.Email))
                    {
                        // The expiry screen differs depending on whether an email is known for the
                        // user.
                        _view.ShowTrialExpired();
                    }
                    else
                    {
                        _view.ShowTrialExpiredLogined(Shared.UserHolder.UserInfo.Email);
                    }
                }
                
                UnityEngine.Debug.Log($"{GetType()} {sw.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>
        /// Unsubscribes itself first, so one retry click publishes NoServerConnectionMsg only once.
        /// </summary>
        private void OnRetry(RetryMsg obj)
        {
            Dispatcher.Default.Unsub<RetryMsg>(OnRetry);
            Dispatcher.Default.Pub(new NoServerConnectionMsg());
        }

        /// <summary>
        /// Only ContinueAnywayMsg is dropped here; SubmitLoginMsg and PaymentDoneMsg stay
        /// subscribed.
        /// </summary>
        private async void OnPaymentDone(PaymentDoneMsg obj)
        {
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
            await _next.Run();
        }
        
        /// <summary>
        /// Removes only the ContinueAnywayMsg handler.
        /// </summary>
        public void Unsub()
        {
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
        }

        /// <summary>
        /// Credentials are stashed for later stages. An empty email goes to user info with the
        /// saved settings; otherwise the site authorisation stage runs.
        /// </summary>
        async void OnSubmitLogin(SubmitLoginMsg obj)
        {
            CredentialsStash.Credentials = obj;
            Dispatcher.Default.Unsub<ContinueAnywayMsg>(OnContinueAnyway);
            
            if (string.IsNullOrEmpty(CredentialsStash.Credentials.Email))
            {
                await _next.Run();
            }
            else
            {
                await _authStage.Run();
            }
        }

        private async void OnContinueAnyway(ContinueAnywayMsg obj)
        {
            Unsub();

            // The key is fetched again here, and the check stage runs without passing through user
            // info.
            UserHolder.UserInfo.ArcGisKey = await _loginSvc.GetArcGisKey();
            UserHolder.UserInfo.ArcGisKey = UserHolder.UserInfo.ArcGisKey.Replace("\"", "");
            
            //триал уже пройден. Проверка версии
            await _checkArcgisStage.Run();
        }
        
        /// <summary>
        /// Has no await, so the query runs synchronously; it returns the first Trial row's data, or
        /// null when the table is empty.
        /// </summary>
        public async Task<string> GetEncryptedTrialAsync()
        {
            using var connection = new SQLiteConnection(_dbPath);
            var trialRecord = connection.Table<TrialRecord>().FirstOrDefault();
            return trialRecord?.EncryptedData;
        }
        
        public async Task<DateTime?> GetStoredUtcTimeAsync()
        {
            var encrypted = await GetEncryptedTrialAsync();
            // Returns null for no record, an empty value, a failed decrypt or text that does not
            // parse as a date; Run treats any null as a first run.
            if (string.IsNullOrEmpty(encrypted))
                return null;
            try
            {
                var dt = Encrypter.Decrypt(encrypted);
                if (DateTime.TryParse(dt, null, System.Globalization.DateTimeStyles.RoundtripKind, out var result))
                    return result;
                return null;
            }
            catch
            {
                return null;
            }
        }

        public async Task SaveTrialAsync(string encrypted)
        {
            using var connection = new SQLiteConnection(_dbPath);
            // Keeps at most one Trial row, so FirstOrDefault in GetEncryptedTrialAsync always
            // reads the latest save.
            connection.DeleteAll<TrialRecord>(); // Удаляет все записи из таблицы
            
            var data = new TrialRecord { EncryptedData = encrypted };
            connection.Insert(data);
        }
    }
    
    /// <summary>
    /// Only EncryptedData carries meaning; Id is assigned by SQLite on insert.
    /// </summary>
    [Table("Trial")]
    public class TrialRecord
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Column("EncryptedData")]
        public string EncryptedData { get; set; }
    }
}
