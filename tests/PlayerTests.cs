/*
 * Starts the player from its boot scene on fresh data folders and checks what boot does. It
 * creates the database and moves to the main scene, and it keeps the data over a second run. When
 * the database's schema version is higher than the program accepts, it stops at a fatal box. One
 * test checks that neither the build nor the processor architecture is reported as a Mac's.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using SQLite;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Host")]
public class PlayerTests
{
    private static string NewDataDir() => Path.Combine(Path.GetTempPath(), "player-tests", Guid.NewGuid().ToString());

    [Fact]
    public void BootSceneCreatesTheDatabaseLoadsTheMainWindowAndASecondRunKeepsTheData()
    {
        string dir = NewDataDir();
        // Boot is expected to create this database file in the folder given to the runner.
        string db = Path.Combine(dir, "help_users_desk.db");
        Runner.Start(dir, "BootScene");
        // The map camera's presence marks the main window as loaded.
        Runner.Execute("until //ArcGISMap/ArcGISCamera");

        Assert.Equal("DevelopScene", SceneManager.GetActiveScene().name);
        Assert.NotNull(Tree.Find("SqlDataBootstrap"));
        Assert.Contains("UiBootstrap", Tree.Print());
        Assert.True(File.Exists(db));
        Runner.Execute("quit");
        // Quitting clears the database bootstrap's static instance.
        Assert.Null(SqlDataBootstrap.Instance);

        // An event added between the two runs must survive the second boot.
        using (var connection = new SQLiteConnection(db, true))
            connection.Insert(new EventTable { UserTableId = 1, Name = "Trip" });
        Runner.Start(dir, "BootScene");
        Runner.Execute("until //ArcGISMap/ArcGISCamera");
        Runner.Execute("quit");

        using (var connection = new SQLiteConnection(db, true))
        {
            Assert.Equal("Trip", connection.Table<EventTable>().Single().Name);
            // The second boot adds no second user row.
            Assert.Equal(1, connection.Table<UserTable>().Count());
        }
    }

    // Off a Mac (here, on Linux) neither the build nor the processor is taken for a Mac's.
    [Fact]
    public void OffAMacTheBuildInfoNamesNoMacArchitecture()
    {
        Assert.Equal((BuildInfo.Architecture.Unknown, BuildInfo.Architecture.Unknown), (BuildInfo.GetBuildArchitecture, BuildInfo.GetProcessorArchitecture));
    }

    [Fact]
    public void DatabaseNewerThanTheProgramShowsAFatalBoxWhoseExitQuits()
    {
        string dir = NewDataDir();
        Directory.CreateDirectory(dir);
        using (var connection = new SQLiteConnection(Path.Combine(dir, "help_users_desk.db"), true))
        {
            connection.CreateTable<EventTable>();
            connection.Insert(new EventTable { UserTableId = 1, Name = "Trip" });
            // A schema version table holding 6 makes the database newer than the program.
            connection.Execute("CREATE TABLE SchemaVersion (Version INTEGER)");
            connection.Execute("INSERT INTO SchemaVersion VALUES (6)");
        }
        Runner.Start(dir, "BootScene");
        // The wait ends once the system box shows text containing "newer than the application".
        Runner.Execute("until //SystemBoxView newer than the application");
        Runner.Execute("wait 0.2");

        // Boot stops at the box instead of loading the main scene.
        Assert.Equal("BootScene", SceneManager.GetActiveScene().name);
        Runner.Execute("click //SystemBoxView/root/exitButton");
        Assert.True(Runner.Quitted);
    }
}
