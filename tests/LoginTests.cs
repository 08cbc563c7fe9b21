/*
 * Tests the login scene against a local AppServer. TestServerAddress picks a free loopback port
 * once, when the module initializes, and publishes the URL through APP_SERVER_URL. Each LoginTests
 * instance gets its own temporary folder and a server started in the constructor; Dispose quits
 * the player and that server. Start clears what an earlier run left in static state before
 * Runner.Start. WriteTrial seeds the encrypted trial start in both the trial database and the
 * settings, which sets up the expired, mismatched and days-left cases. The tests then follow the
 * login box through until waits on its text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Login.Scripts.MVC.Shared;
using MVC.Login.Pipelines;
using MVC.Login.Svc;
using Nenuacho.SimpleMessenger.Scripts;
using Player;
using Server;
using Shared;
using SQLite;
using Statistics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The tests' server address: a free loopback port, set before anything makes the program's HttpClient.
internal static class TestServerAddress
{
    /// <summary>
    /// Set once and shared by every test, so a server restarted within a test binds to the same
    /// port.
    /// </summary>
    internal static string Url;

    [ModuleInitializer]
    internal static void Init()
    {
        // Binding port 0 makes the system choose a free port, which is read from the endpoint
        // before the listener is stopped.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        Environment.SetEnvironmentVariable("APP_SERVER_URL", Url);
    }
}

// The login scene as LaunchBootstrap builds and runs the login pipeline, against the stand-in server.
[Collection("Host")]
public class LoginTests : IDisposable
{
    /// <summary>
    /// The trailing slash lets child names be appended directly.
    /// </summary>
    private const string Box = "//LoginBoxView/root/";
    /// <summary>
    /// Despite the name, this is a path string: the map camera appearing marks that the main window
    /// has started.
    /// </summary>
    private const string MainWindow = "//ArcGISMap/ArcGISCamera";

    /// <summary>
    /// A new GUID folder per instance means each test starts with no trial record; the expired test
    /// swaps in a fixed folder.
    /// </summary>
    private string _dir = Path.Combine(Path.GetTempPath(), "login-tests", Guid.NewGuid().ToString());
    private AppServer _server;

    public LoginTests()
    {
        StartServer();
    }

    public void Dispose()
    {
        Runner.Quit();
        // Disposes whichever server is current at that point, including one started again within
        // the test.
        _server?.Dispose();
    }

    private void StartServer()
    {
        _server = new AppServer(TestServerAddress.Url);
        _server.Start();
    }

    // A program run before in this process leaves its subscribers, and its statistics on its closed database.
    private void Start()
    {
        Dispatcher.Default.UnsubAll();
        // GetField returns null if the private field is renamed, and this line then throws.
        typeof(StatisticsCollector).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(StatisticsCollector.Instance, null);
        Runner.Start(_dir);
    }

    private static void Do(params string[] commands)
    {
        foreach (string command in commands)
            Runner.Execute(command);
    }

    private static bool Shown(string path) => Tree.Find(path) != null;

    private string TrialDb => Path.Combine(_dir, "help_users_trial.db");

    // Writes the trial records as GetLocalHashStage does: the start time encrypted, in the database and the settings.
    private void WriteTrial(DateTime startUtc, DateTime? settingsStartUtc = null)
    {
        // The same encrypted string goes into both records by default, so they agree.
        string record = Encrypt(startUtc);
        // The data path is set before the settings are loaded and saved.
        Host.SetDataPath(_dir);
        using (var connection = new SQLiteConnection(TrialDb))
        {
            connection.CreateTable<TrialRecord>();
            connection.Insert(new TrialRecord { EncryptedData = record });
        }
        UserHolder.Load();
        // Giving settingsStartUtc makes the two records differ, which is the case that shows 404.
        UserHolder.UserSettings.Trial = settingsStartUtc == null ? record : Encrypt(settingsStartUtc.Value);
        UserHolder.Save();
    }

    /// <summary>
    /// Writes a UTC round-trip format with milliseconds and Z, which DateTime.Parse with
    /// RoundtripKind reads back below.
    /// </summary>
    private static string Encrypt(DateTime utc) => Encrypter.Encrypt(utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));

    [Fact]
    public void FirstStartActivatesTheTrialAndASecondStartShowsTheDaysLeft()
    {
        Start();
        Do($"until {Box}trialInfoSection/text activated");
        string stored;
        using (var connection = new SQLiteConnection(TrialDb))
            stored = connection.Table<TrialRecord>().Single().EncryptedData;
        Assert.Equal(stored, UserHolder.UserSettings.Trial);
        var start = DateTime.Parse(Encrypter.Decrypt(stored), null, System.Globalization.DateTimeStyles.RoundtripKind);
        // The stored start must fall within the last minute, so it was written by this run.
        Assert.InRange(DateTime.UtcNow - start, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Do($"click {Box}continueButton", $"until {MainWindow}", "quit");

        Start();
        // Just after activation, 13 whole days and a fraction remain; plus one, that shows 14 days
        // left.
        Do($"until {Box}trialInfoSection/text \"14 days left\"", $"click {Box}continueButton", $"until {MainWindow}");
        // Reaching DevelopScene means continue left the login scene.
        Assert.Equal("DevelopScene", SceneManager.GetActiveScene().name);
        Assert.Equal(stored, UserHolder.UserSettings.Trial);
    }

    [Fact]
    public void LogInIsRefusedByTheServerAndTheTrialStaysUsable()
    {
        Start();
        Do($"until {Box}trialInfoSection/text activated",
            $"type {Box}loginSection/emailInput ann@example.com",
            $"type {Box}loginSection/passwordInput secret",
            $"click {Box}loginButton",
            "until //LoginFailedView ann@example.com");
        // A refused login stores no password hash.
        Assert.Null(UserHolder.UserSettings.PassHash);

        // Going back shows the trial page still counting, so continue still works.
        Do("click //LoginFailedView/backButton", $"until {Box}trialInfoSection/text \"days left\"",
            $"click {Box}continueButton", $"until {MainWindow}");
    }

    [Fact]
    public void ExpiredTrialShowsThePaywallAndNoButtonReachesTheMainWindow()
    {
        // A fixed folder: the README starts the player on it to show the paywall.
        _dir = Path.Combine(Path.GetTempPath(), "login-tests", "expired");
        // Cleared so that a leftover folder from an earlier run doesn't change the records.
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
        // 15 days is past the 14-day end.
        WriteTrial(DateTime.UtcNow.AddDays(-15));
        Start();
        Do($"until {Box}trialInfoSection/text \"has ended\"");
        Assert.False(Shown(Box + "continueButton"));

        // The website button leaves the page unchanged; payment done without any payment on the
        // server shows "not found".
        Do($"click {Box}websiteButton", $"until {Box}trialInfoSection/text \"has ended\"",
            $"click {Box}paymentDoneButton", $"until {Box}trialInfoSection/text \"not found\"");
        Assert.False(Shown(Box + "continueButton"));

        // Even a refused login returns to the ended page, and the scene is still LaunchScene.
        Do($"click {Box}closeButton", $"until {Box}loginButton",
            $"type {Box}loginSection/emailInput ann@example.com", $"click {Box}loginButton",
            "until //LoginFailedView ann@example.com", "click //LoginFailedView/backButton",
            $"until {Box}trialInfoSection/text \"has ended\"");
        Assert.Equal("LaunchScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TrialRecordsOfSettingsAndDatabaseThatDifferShow404()
    {
        // The database says 15 days ago and the settings say now; the mismatch shows 404 even
        // though the settings alone would be fresh.
        WriteTrial(DateTime.UtcNow.AddDays(-15), settingsStartUtc: DateTime.UtcNow);
        Start();
        Do($"until {Box}trialInfoSection/text 404");
        Assert.False(Shown(Box + "continueButton"));
    }

    [Fact]
    public void NoServerShowsTheNoConnectionPageAndRetryGoesOnOnceTheServerIsUp()
    {
        // The server is down before the first start, so no trial record gets written.
        _server.Dispose();
        Start();
        Do($"until {Box}trialInfoSection/text \"No connection\"");
        using (var connection = new SQLiteConnection(TrialDb))
            Assert.Empty(connection.Table<TrialRecord>());

        // The server comes back on the same URL, and close then retries and activates the trial.
        StartServer();
        Do($"click {Box}closeButton", $"until {Box}trialInfoSection/text activated",
            $"click {Box}continueButton", $"until {MainWindow}");
    }

    // Days left are the whole days left plus one; at 14 days the trial has ended.
    [Theory]
    [InlineData(13 * 24 + 23, "1 day left")]
    [InlineData(14 * 24, "has ended")]
    public void TrialDaysLeftCountFromTheStoredStart(int hoursAgo, string shown)
    {
        // 13×24+23 hours ago leaves 1 hour, so 0 whole days plus one shows "1 day left"; 14×24
        // hours leaves nothing.
        WriteTrial(DateTime.UtcNow.AddHours(-hoursAgo));
        Start();
        Do($"until {Box}trialInfoSection/text \"{shown}\"");
    }

    [Fact]
    public void NewerVersionOnTheServerIsToldAndContinueGoesOn()
    {
        // The server reports a newer version, and its page appears after continue, before the main
        // window.
        _server.AppVersion = "1.1.0";
        Start();
        Do($"until {Box}trialInfoSection/text activated", $"click {Box}continueButton",
            "until //NewAppVersionView 1.1.0", "click //NewAppVersionView/continueButton", $"until {MainWindow}");
    }

    // A logged-in user's trial: the start kept in the settings against the server's clock; anything unknown is no trial.
    [Fact]
    public async Task TrialCheckOfALoggedInUser()
    {
        // No player runs here; the service is called directly against the settings.
        Host.SetDataPath(_dir);
        UserHolder.Load();
        var check = new TrialCheckSvc(new LoginSvc());

        // Ten days ago leaves about four days; the one-minute margin allows for the time the test
        // takes.
        UserHolder.UserSettings.Trial = Encrypt(DateTime.UtcNow.AddDays(-10));
        var (hasTrial, left) = await check.HasTrial();
        Assert.True(hasTrial);
        Assert.InRange(left.Value, TimeSpan.FromDays(4) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(4));

        UserHolder.UserSettings.Trial = Encrypt(DateTime.UtcNow.AddDays(-15));
        Assert.False((await check.HasTrial()).Item1);

        // A string that isn't an encrypted record gives no trial and no time left.
        UserHolder.UserSettings.Trial = "not a record";
        Assert.Equal((false, null), await check.HasTrial());

        UserHolder.UserSettings.Trial = null;
        Assert.Equal((false, null), await check.HasTrial());

        UserHolder.UserSettings.Trial = Encrypt(DateTime.UtcNow);
        // With the server gone, even a trial started just now reports no trial.
        _server.Dispose();
        Assert.Equal((false, null), await check.HasTrial());
    }
}
