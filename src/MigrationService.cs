/*
 * Creates a SchemaVersion table if it is missing and reads the highest stored version, which is 0
 * for an empty table.
 */
using System;
using SQLite;
using System.Threading.Tasks;

public static class MigrationService
{
    private const int MAX_VERSION = 5; // Latest DB Version

    public static async Task<bool> TryToMigrate(SQLiteAsyncConnection db)
    {
        await db.ExecuteAsync(@"CREATE TABLE IF NOT EXISTS SchemaVersion (Version INTEGER)");

        var maxDBVersion = await db.ExecuteScalarAsync<int>(@"SELECT IFNULL(MAX(Version), 0) FROM SchemaVersion");

        // A stored version above 5, such as 6, shows a fatal message whose exit action quits the
        // application, and the method returns false. Versions from 0 to 5 return true.
        if (maxDBVersion > MAX_VERSION)
        {
            MessageBoxService.Instance.Show(new SystemMsgRequest("The Database version is newer " +
                "than the application version. Startup is not possible. Update the application.", MessageType.FatalError).Exit(
                  new Action(() => {
                      UnityEngine.Debug.Log("Application closed by user");
                      UnityEngine.Application.Quit();
                  })));
            return false;
        }

        return true;
    }
}
