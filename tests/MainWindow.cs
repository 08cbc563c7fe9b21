using System;
using System.IO;
using System.Runtime.CompilerServices;
using Player;
using SQLite;

// Drives the main window as a user does, through the player: a new data folder, events made with the workspace's
// create button, an event opened by a click on its row, files imported with the event panel's load button.
internal static class MainWindow
{
    public const string Workspace = "//WorkspacePanel/events/";
    public const string Entities = "//EventPanel/entities/";

    public static string Data(string name, [CallerFilePath] string here = null) => Path.Combine(Path.GetDirectoryName(here), "Data", name);

    public static string NewDataDir() => Path.Combine(Path.GetTempPath(), "main-window-tests", Guid.NewGuid().ToString());

    public static string Database(string dir) => Path.Combine(dir, "help_users_desk.db");

    public static string Row(string list, int index) => list + (list == Workspace ? "EventRow(Clone)" : "EntityRow(Clone)") + $"[{index}]";

    // Starts the main window on the folder (past the login) and waits until it has started: the workspace's top bar
    // then offers no import.
    public static void Start(string dir)
    {
        // A quit closes the database in the background (a real quit ends the process): let that close end before the
        // next start opens the same file.
        System.Threading.Thread.Sleep(300);
        Runner.Start(dir, "BootScene");
        Runner.Execute("until Canvas/TopBar/ExplorerButtonsSection/ImportButton \"not interactable\"");
    }

    // The index-th new event of the workspace, named.
    public static void CreateEvent(int index, string name)
    {
        Runner.Execute("click //WorkspacePanel/createEventButton");
        Runner.Execute("until " + Row(Workspace, index) + "/nameText/inputField");
        Runner.Execute($"type {Row(Workspace, index)}/nameText/inputField \"{name}\"");
    }

    public static void OpenEvent(int index)
    {
        Runner.Execute("click " + Row(Workspace, index));
        Runner.Execute("until //EventPanel/quitButton");
    }

    // Imports the files into the open event and waits until it lists the given number of entities.
    public static void Import(int listed, params string[] paths)
    {
        Runner.Execute("files " + string.Join(" ", Array.ConvertAll(paths, p => "\"" + p + "\"")));
        Runner.Execute("click //EventPanel/loadEntityButton");
        if (listed > 0)
        {
            Runner.Execute("until " + Row(Entities, listed - 1));
        }
    }

    // A new folder with one event holding the track "Flight" and the placemarks "Harbour" and "Castle".
    public static string StartWithImportedEvent()
    {
        string dir = NewDataDir();
        Start(dir);
        CreateEvent(0, "Lake");
        OpenEvent(0);
        Import(3, Data("flight.kml"));
        return dir;
    }

    public static SQLiteConnection OpenDatabase(string dir) => new SQLiteConnection(Database(dir), true);

    // Runs frames until the saved data in the folder's database is as the check says (saves run in the background).
    public static bool Saved(string dir, Func<SQLiteConnection, bool> check) => Runner.Until(() =>
    {
        using var db = OpenDatabase(dir);
        return check(db);
    }, 10);
}
