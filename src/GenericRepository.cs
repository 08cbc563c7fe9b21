/*
 * Thin wrapper over one SQLiteAsyncConnection that exposes sqlite-net CRUD, batch and query calls
 * for a single row type T. T needs a parameterless constructor so sqlite-net can build rows. Every
 * method forwards straight to the shared connection.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

public class GenericRepository<T> where T : new()
{
    public readonly SQLiteAsyncConnection _db;
    public GenericRepository(SQLiteAsyncConnection db) { _db = db; }

    /* --- CRUD --- */
    public Task<List<T>> GetAllAsync()            => _db.Table<T>().ToListAsync();
    public Task<T>       GetAsync(int id)         => _db.GetAsync<T>(id);

    public Task<int> InsertAsync(T item)          => _db.InsertAsync(item);
    public Task<int> UpdateAsync(T item)          => _db.UpdateAsync(item);
    public Task<int> InsertOrReplaceAsync(T item) => _db.InsertOrReplaceAsync(item);

    /// <summary>
    /// GetAsync and DeleteAsync look rows up by primary key, so T needs a [PrimaryKey] property.
    /// </summary>
    public Task<int> DeleteAsync(int id)          => _db.DeleteAsync<T>(id);

    /* --- Batch / Bulk Operations --- */
    public Task<int> InsertAllAsync(IEnumerable<T> items)           => _db.InsertAllAsync(items);
    public Task<int> UpdateAllAsync(IEnumerable<T> items)            => _db.UpdateAllAsync(items);

    /// <summary>
    /// All deletes run in one transaction, so an exception rolls back every delete made so far. Ids
    /// with no matching row add 0 to the count.
    /// </summary>
    public async Task<int> DeleteAllAsync(IEnumerable<int> ids)
    {
        int totalDeleted = 0;
        await _db.RunInTransactionAsync(conn =>
        {
            foreach (var id in ids)
                totalDeleted += conn.Delete<T>(id);
        });
        return totalDeleted;
    }

    /* --- Query / Filtering --- */
    public Task<List<T>> GetWhereAsync(Expression<System.Func<T, bool>> predicate)
        => _db.Table<T>().Where(predicate).ToListAsync();

    /// <summary>
    /// Exposes the query builder for filtering, ordering or paging that the other methods don't
    /// cover.
    /// </summary>
    public AsyncTableQuery<T> Table => _db.Table<T>();

    /// <summary>
    /// Reads at most one matching row and tests it against null, instead of counting all matches.
    /// </summary>
    public async Task<bool> AnyAsync(Expression<System.Func<T, bool>> predicate)
        => (await _db.Table<T>().Where(predicate).FirstOrDefaultAsync()) != null;

    /* --- Database Maintenance --- */
    public async Task ShrinkDatabaseAsync()
        => await _db.ExecuteAsync("PRAGMA wal_checkpoint(TRUNCATE);");
}
