/*
 * Keeps one StatisticsTable row per named counter. Before Init, counts are summed in _pending.
 * Init starts CreateTableAndFlush and stores its task in _ready, which Collect and GetAll then
 * await, so no row is written or read before the table exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;

namespace Statistics
{
    /// <summary>
    /// Counts usage in the local database. Counts collected before Init (the login scene) are kept
    /// in memory and written once the database is open.
    /// </summary>
    public class StatisticsCollector
    {
        public static StatisticsCollector Instance { get; } = new StatisticsCollector();

        private SQLiteAsyncConnection _connection;
        private Task _ready = Task.CompletedTask;
        private readonly Dictionary<string, int> _pending = new Dictionary<string, int>();

        public static void Init(SQLiteAsyncConnection connection)
        {
            Instance._connection = connection;
            Instance._ready = Instance.CreateTableAndFlush();
        }

        public Task CollectLogin() => Collect("Logins", 1);
        public Task CollectEventsCreated(int count) => Collect("EventsCreated", count);
        public Task CollectClipsCreated(int count) => Collect("ClipsCreated", count);
        public Task CollectVideosGenerated(int count) => Collect("VideosGenerated", count);

        public async Task<List<StatisticsTable>> GetAll()
        {
            // Without a connection the result is empty; pending counts are not included.
            if (_connection == null)
                return new List<StatisticsTable>();
            await _ready;
            return await _connection.Table<StatisticsTable>().ToListAsync();
        }

        private async Task CreateTableAndFlush()
        {
            await _connection.CreateTableAsync<StatisticsTable>();
            // Copied, then cleared, so the flush writes from a snapshot; each pending name becomes
            // one Add.
            var pending = new Dictionary<string, int>(_pending);
            _pending.Clear();
            foreach (var pair in pending)
                await Add(pair.Key, pair.Value);
        }

        private async Task Collect(string name, int count)
        {
            if (_connection == null)
            {
                // Two CollectLogin calls before Init leave Logins at 2, which is later written as
                // a single Add of 2.
                _pending[name] = _pending.GetValueOrDefault(name) + count;
                return;
            }
            await _ready;
            await Add(name, count);
        }

        private Task Add(string name, int count)
        {
            return _connection.RunInTransactionAsync(db =>
            {
                // A missing name starts at zero; the count is added to the stored one and written
                // back within one transaction.
                var row = db.Find<StatisticsTable>(name) ?? new StatisticsTable { Name = name };
                row.Count += count;
                db.InsertOrReplace(row);
            });
        }
    }
}
