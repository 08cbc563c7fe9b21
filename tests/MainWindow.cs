using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Nenuacho.SimpleMessenger.Scripts;
using Player;
using SQLite;
using Xunit;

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

    // Quits the run before, if any. Its database closes on a worker thread (a real quit ends the process), and sqlite-net
    // pools connections by path, so that close would end the next run's, whose start then replaces the file it cannot
    // read: until no handle of this process holds the file.
    public static void Quit(string dir)
    {
        Runner.Quit();
        string db = Database(dir);
        Assert.True(SpinWait.SpinUntil(() => !Directory.EnumerateFiles("/proc/self/fd").Any(fd =>
            new FileInfo(fd).LinkTarget?.StartsWith(db) == true), 10000));
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands)
            Runner.Execute(command);
    }

    // Starts the main window on the folder (past the login) and waits until it has started: the workspace's top bar
    // then offers no import. The subscribers of a run before go, as the login drops them.
    public static void Start(string dir)
    {
        Quit(dir);
        Dispatcher.Default.UnsubAll();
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

    // A new folder (or the one given) with one event holding the track "Flight" and the placemarks "Harbour" and "Castle".
    public static string StartWithImportedEvent(string dir = null)
    {
        dir ??= NewDataDir();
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
