/*
 * Tests the data layer directly, without the window. Each test starts the program on a new data
 * directory and then calls the bootstrap's saver and loader, building events, entities, clips and
 * versions with their builders. A round trip saves, loads the workspace and event back, and loads
 * each clip's content against the event's loaded entities. Table objects are compared as JSON with
 * some columns left out. Other tests start the program on a damaged database and on a seed file,
 * and run the migration on a bare schema table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MVC.Models.Builders;
using Newtonsoft.Json.Linq;
using Player;
using SQLite;
using Xunit;

[Collection("Host")]
public class DataTests
{
    /// <summary>
    /// Each call names a new GUID directory under the temp folder. Nothing is created here: the
    /// damaged-database test creates its directory itself, and the other tests hand the path to the
    /// program as it is.
    /// </summary>
    private static string NewDataDir() => Path.Combine(Path.GetTempPath(), "data-tests", Guid.NewGuid().ToString());

    /// <summary>
    /// Starts from BootScene on the given directory and returns only after the step that waits for
    /// the map's camera object, before any test uses SqlDataBootstrap.Instance.
    /// </summary>
    private static void StartProgram(string dir)
    {
        Runner.Start(dir, "BootScene");
        Runner.Execute("until //ArcGISMap/ArcGISCamera");
    }

    // The program's saves run on the main thread, so frames run while a save is awaited.
    private static T Await<T>(Task<T> task)
    {
        Runner.Until(() => task.IsCompleted);
        // GetResult rethrows a faulted task's own exception, not an AggregateException, so a
        // failing save shows its real error.
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// The plain Task is wrapped in a Task&lt;int&gt; whose continuation rethrows any fault, so the
    /// generic Await serves both kinds. The 0 is never read.
    /// </summary>
    private static void Await(Task task) => Await(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return 0; }));

    /// <summary>
    /// Serializes a table object to a JObject and removes the named properties, such as Id,
    /// TrackTableId or the owner columns, so two rows compare only by their other values.
    /// JObject.Remove ignores names that aren't there.
    /// </summary>
    private static JObject Row(object table, params string[] except)
    {
        var row = JObject.FromObject(table);
        foreach (var name in except)
            row.Remove(name);
        return row;
    }

    /// <summary>
    /// The event holds a three-point track, a placemark and a 3D object, plus one clip of each type
    /// with two versions. The test checks that the loader returns entities, points, properties,
    /// version parameters, last versions and key segments equal to what was saved, and in the same
    /// order.
    /// </summary>
    [Fact]
    public void WhatTheSaverSavesTheLoaderGivesBackEqualAndInOrder()
    {
        StartProgram(NewDataDir());
        var saver = SqlDataBootstrap.Instance.ContextDataSaver;
        var loader = SqlDataBootstrap.Instance.ContextDataLoader;

        // UserTableId 1 matches the workspace loaded below with LoadWorkspaceContextAsync(1).
        var ev = new EventContext(new EventTable { UserTableId = 1, Name = "Alps", Order = 0 });
        Await(saver.SaveEventCreatedAsync(ev));
        var track = new TrackContextBuilder().Build(new TrackTable { Name = "Ridge", Type = RouteType.Air, Distance = 1200, IsActive = true },
            new List<PointTable>
            {
                new PointTable { Order = 0, Longitude = 7.0, Latitude = 46.0, Altitude = 1000 },
                new PointTable { Order = 1, Longitude = 7.01, Latitude = 46.0, Altitude = 1010 },
                new PointTable { Order = 2, Longitude = 7.01, Latitude = 46.01, Altitude = 990 },
            });
        var hut = new PlacemarkContextBuilder().Build(new ObjectTable { Name = "Hut", ObjectType = ObjectType.Placemark, Longitude = 7.1, Latitude = 46.1, Altitude = 900 },
            new PropertyObjectTable { ImageSize = 1.5f, NameSize = 0.8f, Opacity = 0.7f, IsIconOn = true });
        var tower = new Object3DContextBuilder().Build(new ObjectTable { Name = "Tower", PrefabId = "tower", Longitude = 7.2, Latitude = 46.2 },
            new PropertyObjectTable { ObjectSize = 2.5f, LevitationEnabled = true, LevitationAmplitude = 3, RotationSpeed = 10 });
        ev.AddEntity(track, false);
        ev.AddEntity(hut, false);
        ev.AddEntity(tower, false);
        Await(saver.SaveAllEntitiesAsync(ev));

        var clips = new List<ClipContext>();
        foreach (var type in new[] { ClipType.CirclingAround, ClipType.TrackFollowing, ClipType.PointToPoint })
        {
            // The clip is added through the saver before it joins the event, and the entities are
            // saved again afterwards with the clips among them.
            var clip = Await(saver.AddClipAsync(ev, new ClipContextBuilder().Build(ev, type, $"Clip {type}", 0)));
            ev.AddEntity(clip, true);
            // One builder makes both default versions of the clip's type, and only the second
            // one's Order is changed, to 7.
            var builder = new VersionContextBuilder(null);
            var first = builder.Build(type);
            var second = builder.Build(type);
            second.Table.Order = 7;
            clip.AddVersions(new List<IVersionContext> { first, second });
            clips.Add(clip);
        }
        Await(saver.SaveAllEntitiesAsync(ev));
        var following = clips[1];
        // Hut and Tower become the track-following clip's keys at places 0 and 1 and get their
        // segments. The track is made inactive and hidden, all before that clip's content is
        // saved.
        following.MoveEntityToKeys(hut, 0);
        following.MoveEntityToKeys(tower, 1);
        hut.SegmentType = SegmentType.StartPoint;
        tower.SegmentType = SegmentType.FinishPoint;
        track.IsActiveInClip = false;
        track.IsVisible = false;
        ((CirclingAroundTable)clips[0].Versions[1].Table).Radius = 12345;
        foreach (var clip in clips)
        {
            // Versions are saved before the second one is made current and the content saved. The
            // check below expects LastVersionId to equal that version's Id.
            Await(saver.SaveClipVersions(clip));
            clip.SetCurrentVersion(clip.Versions[1]);
            Await(saver.SaveClipContentAsync(clip));
        }

        var workspace = Await(loader.LoadWorkspaceContextAsync(1));
        var loaded = Await(loader.LoadEventContentAsync(workspace.EventsContext.Single().EventTable));

        // Entity tables are compared whole, Ids included, so the loaded rows must match in their
        // values and in the order of the event's entity list.
        Assert.Equal(ev.Entities.Select(e => Row(e.Table).ToString()), loaded.Entities.Select(e => Row(e.Table).ToString()));
        var loadedTrack = loaded.Entities.OfType<TrackContext>().Single();
        // Points leave out Id and TrackTableId but keep their values and order: three points with
        // orders 0, 1 and 2.
        Assert.Equal(track.Points.Select(p => Row(p, "Id", "TrackTableId").ToString()), loadedTrack.Points.Select(p => Row(p, "Id", "TrackTableId").ToString()));
        Assert.Equal(Row(hut.PropertyObjectTable, "Id", "OwnerId", "OwnerType"), Row(loaded.Entities.OfType<PlacemarkContext>().Single().PropertyObjectTable, "Id", "OwnerId", "OwnerType"));
        Assert.Equal(Row(tower.PropertyObjectTable, "Id", "OwnerId", "OwnerType"), Row(loaded.Entities.OfType<ObjectContext>().Single().PropertyObjectTable, "Id", "OwnerId", "OwnerType"));

        var pool = loaded.Entities.OfType<IEntityClipContext>().ToList();
        // The event's loaded entities are the pool each clip's content is drawn from. Index i
        // pairs each saved clip with the loaded one, so the loaded clips must come back in saving
        // order.
        var loadedClips = loaded.Entities.OfType<ClipContext>().Select(c => Await(loader.LoadClipContentAsync(c, pool))).ToList();
        for (int i = 0; i < clips.Count; i++)
        {
            Assert.Equal(clips[i].Type, loadedClips[i].Type);
            Assert.Equal(clips[i].Versions.Select(v => v.Params), loadedClips[i].Versions.Select(v => v.Params));
            Assert.Equal(clips[i].Versions[1].Table.Id, loadedClips[i].Table.LastVersionId);
        }
        Assert.Contains("Radius 12345", loadedClips[0].Versions[1].Params);
        var loadedFollowing = loadedClips[1];
        Assert.Equal(new[] { "Hut", "Tower" }, loadedFollowing.Keys.Select(k => k.Table.Name));
        Assert.Equal(new[] { SegmentType.StartPoint, SegmentType.FinishPoint }, loadedFollowing.Keys.Select(k => k.SegmentType));
        var trackInClip = loadedFollowing.Entities.OfType<TrackContext>().Single();
        Assert.False(trackInClip.IsActiveInClip);
        Assert.False(trackInClip.IsVisible);
        Assert.Equal(Row(hut.PropertyObjectTable, "Id", "OwnerId", "OwnerType"), Row(((PlacemarkContext)loadedFollowing.Keys[0]).PropertyObjectTable, "Id", "OwnerId", "OwnerType"));
        Runner.Execute("quit");
    }

    /// <summary>
    /// A new 3D object of size 2.5 and a placemark of size 0.5 are saved. Clip A then hides both
    /// and gives the hut a property table of size 3, and clip B is saved with no entities. The
    /// event keeps 2.5 and 0.5, A's hut comes back at 3 and hidden, and B shows everything visible
    /// with the hut at 0.5.
    /// </summary>
    [Fact]
    public void NewObjectsKeepTheirOwnPropertiesAndWhatAClipSetsStaysInThatClip()
    {
        StartProgram(NewDataDir());
        var saver = SqlDataBootstrap.Instance.ContextDataSaver;
        var loader = SqlDataBootstrap.Instance.ContextDataLoader;
        var ev = new EventContext(new EventTable { UserTableId = 1, Name = "Lake", Order = 0 });
        Await(saver.SaveEventCreatedAsync(ev));
        // Both new, the 3D object first; saving a clip with the 3D object keeps its properties the object's.
        var tower = new Object3DContextBuilder().Build(new ObjectTable { Name = "Tower", PrefabId = "tower" }, new PropertyObjectTable { ObjectSize = 2.5f });
        var hut = new PlacemarkContextBuilder().Build(new ObjectTable { Name = "Hut", ObjectType = ObjectType.Placemark }, new PropertyObjectTable { ObjectSize = 0.5f });
        ev.AddEntity(tower, false);
        ev.AddEntity(hut, false);
        Await(saver.SaveAllEntitiesAsync(ev));
        var saved = Await(loader.LoadEventContentAsync(ev.EventTable)).Entities;
        Assert.Equal((2.5f, 0.5f), (saved.OfType<ObjectContext>().Single().PropertyObjectTable.ObjectSize, saved.OfType<PlacemarkContext>().Single().PropertyObjectTable.ObjectSize));
        // Clip A hides both and gives the hut a size of its own; clip B is saved without them.
        tower.IsVisible = false;
        // IsVisible is set on the event's own tower object, while A's hut is a separate
        // PlacemarkContext sharing the hut's ObjectTable, so only A's copy carries size 3.
        var hutInA = new PlacemarkContext((ObjectTable)hut.Table, new PropertyObjectTable { ObjectSize = 3 }) { IsVisible = false };
        foreach (var (name, entities) in new[] { ("A", new List<IEntityClipContext> { tower, hutInA }), ("B", new List<IEntityClipContext>()) })
        {
            var clip = Await(saver.AddClipAsync(ev, new ClipContext(ev.EventTable, new ClipTable { Name = name, ClipType = (int)ClipType.CirclingAround }, entities)));
            Await(saver.SaveClipContentAsync(clip));
        }

        var loaded = Await(loader.LoadEventContentAsync(ev.EventTable));
        var loadedHut = loaded.Entities.OfType<PlacemarkContext>().Single();
        Assert.Equal((2.5f, 0.5f), (loaded.Entities.OfType<ObjectContext>().Single().PropertyObjectTable.ObjectSize, loadedHut.PropertyObjectTable.ObjectSize));
        var pool = loaded.Entities.OfType<IEntityClipContext>().ToList();
        var clips = loaded.Entities.OfType<ClipContext>().ToList();
        var a = Await(loader.LoadClipContentAsync(clips.Single(c => c.Table.Name == "A"), pool));
        Assert.Equal((3f, false), (a.Entities.OfType<PlacemarkContext>().Single().PropertyObjectTable.ObjectSize, a.Entities.OfType<PlacemarkContext>().Single().IsVisible));
        // After A is loaded, the event's hut still reads 0.5, so A's property table did not
        // replace it.
        Assert.Equal(0.5f, loadedHut.PropertyObjectTable.ObjectSize);
        var b = Await(loader.LoadClipContentAsync(clips.Single(c => c.Table.Name == "B"), pool));
        Assert.All(b.Entities, e => Assert.True(e.IsVisible));
        Assert.Equal(0.5f, b.Entities.OfType<PlacemarkContext>().Single().PropertyObjectTable.ObjectSize);
        Runner.Execute("quit");
    }

    [Fact]
    public void DamagedDatabaseIsRebuiltAndAnEventlessOneIsReplacedByTheSeed()
    {
        string dir = NewDataDir();
        // The program's database in the data directory has this file name, so writing plain text
        // here gives it a file that is not a database.
        string db = Path.Combine(dir, "help_users_desk.db");
        Directory.CreateDirectory(dir);
        File.WriteAllText(db, "not a database");

        StartProgram(dir);
        Runner.Execute("quit");
        // After the first start, the file opens as a database with one user and no key-segment
        // rows.
        using (var connection = new SQLiteConnection(db, true))
        {
            Assert.Equal(1, connection.Table<UserTable>().Count());
            Assert.Empty(connection.Table<ClipEntityKeyTable>().ToList());
        }

        string seeds = Path.Combine(dir, "StreamingAssets");
        Directory.CreateDirectory(seeds);
        // The seed holds only an EventTable with one row. The next start on the same directory
        // replaces the eventless database, and the event's name is read back from the program's
        // own file, not from the seed.
        using (var seed = new SQLiteConnection(Path.Combine(seeds, "Sample events.db"), true))
        {
            seed.CreateTable<EventTable>();
            seed.Insert(new EventTable { UserTableId = 1, Name = "Sample" });
        }
        StartProgram(dir);
        Runner.Execute("quit");
        using (var connection = new SQLiteConnection(db, true))
            Assert.Equal("Sample", connection.Table<EventTable>().Single().Name);
    }

    [Fact]
    public async Task SchemaOfTheProgramsOwnVersionPasses()
    {
        // A new GUID-named temp database holds only a SchemaVersion table set to 5, and
        // TryToMigrate must report success on it.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        var connection = new SQLiteAsyncConnection(path, true);
        await connection.ExecuteAsync("CREATE TABLE SchemaVersion (Version INTEGER)");
        await connection.ExecuteAsync("INSERT INTO SchemaVersion VALUES (?)", 5);

        Assert.True(await MigrationService.TryToMigrate(connection));
        await connection.CloseAsync();
    }
}
