/*
 * Unity component that opens the app's SQLite database once per run and hands out the services
 * built on it. Awake keeps a single instance alive across scenes, runs TryToInit, then starts
 * statistics sending and loads the develop scene. TryToInit picks or rebuilds the database file,
 * makes sure every table exists and runs migrations. It then builds the maintenance, saver and
 * loader services over one shared content service and seeds a default user.
 * WaitForInitializationAsync returns only after that whole sequence has succeeded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Statistics;
using UnityEngine;
using UnityEngine.SceneManagement;
using CreateFlags = SQLite.CreateFlags;

public class SqlDataBootstrap : MonoBehaviour
{
    bool _initialized;
    public static SqlDataBootstrap Instance { get; private set; }

    public DBMaintenance DataMaintenance { get; private set; }
    public ContextDataSaver ContextDataSaver { get; private set; }
    public ContextDataLoader ContextDataLoader { get; private set; }

    SQLiteAsyncConnection _connection { get; set; }
    SqlContentService     _contentService { get; set; }

    async void Awake()
    {
        // Any later copy destroys itself, so only the first instance opens a connection.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        // Instance is set before the first await, so a copy whose Awake runs while initialisation
        // is pending is still rejected.
        Instance = this;
        DontDestroyOnLoad(gameObject);

        // On failure Awake stops here: the scene is not loaded and _initialized stays false.
        if (!await TryToInit()) return;
        _initialized = true;
        await StatisticsSender.Instance.Start();
        SceneManager.LoadScene("DevelopScene");
    }

    /// <summary>
    /// While the component is enabled, quitting the application runs Dispose.
    /// </summary>
    void OnEnable() { Application.quitting += OnApplicationQuitHandler; }
    void OnDisable() { Application.quitting -= OnApplicationQuitHandler; }
    void OnApplicationQuitHandler() { Dispose(); }

    public void Dispose()
    {
        // The close is started without waiting for it to finish.
        _connection?.CloseAsync();
        _contentService   = null;
        ContextDataSaver  = null;
        _connection       = null;
        _initialized      = false;
        Instance          = null;
    }

    async Task<bool> TryToInit()
    {
        // The working database lives in persistentDataPath; Samples.db in StreamingAssets is the
        // seed copy.
        var dbPath            = Path.Combine(Application.persistentDataPath, "help_users_desk.db");
        var bundledSamplePath = Path.Combine(Application.streamingAssetsPath, "Samples.db");

        // Check if persistent data path exists, create if needed
        if (!Directory.Exists(Application.persistentDataPath))
        {
            Directory.CreateDirectory(Application.persistentDataPath);
        }

        // Check if sample exists
        var actualSamplePath = bundledSamplePath;
        // If Samples.db is missing, any .db file in StreamingAssets becomes the seed. When there
        // are several, the first one Directory.GetFiles returns is used.
        if (!File.Exists(actualSamplePath) && Directory.Exists(Application.streamingAssetsPath))
        {
            // Check for any .db files in StreamingAssets
            var dbFile = Directory.GetFiles(Application.streamingAssetsPath, "*.db").FirstOrDefault();
            if (dbFile != null)
            {
                actualSamplePath = dbFile;
            }
        }

        var needsCopy = false;
        var databaseCreatedFromScratch = false;

        // Check if database exists and is not empty
        if (!File.Exists(dbPath))
        {
            needsCopy = true;
        }
        else
        {
            // The second argument stores DateTime values as ticks. Every connection in this class
            // passes true, so they all read CreatedAt the same way.
            var tempConnection = new SQLiteAsyncConnection(dbPath, true);
            try
            {
                // Check if EventTable has any records
                var eventRepo = new GenericRepository<EventTable>(tempConnection);
                var events = await eventRepo.GetAllAsync();
                // An existing file with no EventTable rows counts as unused and is replaced. The
                // connection is closed before File.Delete so the file is released.
                if (events == null || events.Count() == 0)
                {
                    needsCopy = true;
                    await tempConnection.CloseAsync();
                    File.Delete(dbPath);
                }
            }
            catch
            {
                // Any error while reading, such as a missing EventTable or an unreadable file,
                // also leads to deletion and a fresh copy.
                needsCopy = true;
                await tempConnection.CloseAsync();
                File.Delete(dbPath);
            }
            finally
            {
                await tempConnection.CloseAsync();
            }
        }

        // Copy database if needed
        if (needsCopy && File.Exists(actualSamplePath))
        {
            File.Copy(actualSamplePath, dbPath, true);
            Debug.Log("[DB] Database initialized from " + Path.GetFileName(actualSamplePath));
        }
        else if (needsCopy && !File.Exists(actualSamplePath))
        {
            // With no seed file, the schema is built on an empty file. The flag stops the tables
            // from being created a second time below.
            var tempConnection = new SQLiteAsyncConnection(dbPath, true);
            await CreateAllTables(tempConnection);
            await tempConnection.CloseAsync();
            databaseCreatedFromScratch = true;
            Debug.Log("[DB] Created empty database from scratch");
        }

        // Verify the database file now exists
        if (!File.Exists(dbPath))
        {
            Debug.LogError("[DB] Failed to create database!");
            return false;
        }

        // This one connection serves every service and the statistics collector for the rest of
        // the run.
        _connection = new SQLiteAsyncConnection(dbPath, true);

        // Ensure all tables exist (only if database wasn't created from scratch)
        if (!databaseCreatedFromScratch)
        {
            // For copied or existing files, sqlite-net creates any missing tables and adds missing
            // columns before migrations run.
            await CreateAllTables(_connection);
        }

        // A failed migration aborts start-up before any service is created.
        if (!await MigrationService.TryToMigrate(_connection))
        {
            Debug.LogError("[DB] Migration failed!");
            return false;
        }

        Debug.Log("[DB] Initialization successful");

        // All three services wrap the same content service, so they work on one connection.
        _contentService    = new SqlContentService(_connection);
        DataMaintenance    = new DBMaintenance(_contentService);
        ContextDataSaver   = new ContextDataSaver(_contentService);
        ContextDataLoader  = new ContextDataLoader(_contentService);

        // Ensure default user exists
        var userRepo = new GenericRepository<UserTable>(_connection);
        // Inserts a default user only when no row has Id 1, so repeat launches add nothing.
        var users = await userRepo.GetWhereAsync(u => u.Id == 1);
        if (!users.Any())
        {
            var defaultUser = new UserTable
            {
                Id   = 1,
                Name = "Default User",
                LastEventId = null
            };
            await userRepo.InsertAsync(defaultUser);
            Debug.Log("[DB] Default user created");
        }

        StatisticsCollector.Init(_connection);
        return true;
    }

    /// <summary>
    /// Creates the table for every row type with default flags. Tables and columns that already
    /// exist are kept.
    /// </summary>
    private async Task CreateAllTables(SQLiteAsyncConnection connection)
    {
        await connection.CreateTableAsync<UserTable>(CreateFlags.None);
        await connection.CreateTableAsync<EventTable>(CreateFlags.None);
        await connection.CreateTableAsync<TrackTable>(CreateFlags.None);
        await connection.CreateTableAsync<ObjectTable>(CreateFlags.None);
        await connection.CreateTableAsync<ClipTable>(CreateFlags.None);
        await connection.CreateTableAsync<ClipEntityTable>(CreateFlags.None);
        await connection.CreateTableAsync<ClipEntityKeyTable>(CreateFlags.None);
        await connection.CreateTableAsync<ClipEntityTrackTable>(CreateFlags.None);
        await connection.CreateTableAsync<PropertyObjectTable>(CreateFlags.None);
        await connection.CreateTableAsync<PointTable>(CreateFlags.None);
        await connection.CreateTableAsync<TrackFollowingTable>(CreateFlags.None);
        await connection.CreateTableAsync<PtpTable>(CreateFlags.None);
        await connection.CreateTableAsync<CirclingAroundTable>(CreateFlags.None);
    }

    /// <summary>
    /// Yields repeatedly until start-up completes; if initialisation failed, it never returns.
    /// </summary>
    public async Task WaitForInitializationAsync()
    {
        while (!_initialized)
        {
            await Task.Yield();
        }
    }
}
