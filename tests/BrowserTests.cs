/*
 * Runs the 3D object browser, the model bundle cache, a new object's default properties and the
 * operator's publishing against an AppServer started for each test, with data kept under a fresh
 * temporary folder. The program's shared static state (host, dispatcher subscribers, cached
 * property data, current user) is reset in the constructor and again in Dispose, so each test
 * starts from the same point. Program tasks only advance while host frames run, so Frames and
 * Await pump frames until a task or condition is done, and UI steps wait through Runner.Until on
 * paths found with Tree.Find. The "Host" collection keeps these tests from running in parallel
 * with the other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Controls;
using Esri.ArcGISMapsSDK.Components;
using Esri.GameEngine.Geometry;
using MVC.EntityProperty;
using MVC.EntityProperty.Object3D.Properties;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using MVC.EntityProperty.Object3D.Properties.Operator;
using MVC.EntityProperty.Object3D.Shared;
using MVC.Login;
using MVC.Models.Builders;
using Nenuacho.SimpleMessenger.Scripts;
using ObjectsBrowser.Scripts.Controller;
using ObjectsBrowser.Scripts.Messages;
using ObjectsBrowser.Scripts.Model;
using ObjectsBrowser.Scripts.View;
using PeldarenGIS.Geointerface;
using Player;
using Preview;
using SceneObjects.SceneSpawners;
using Server;
using Shared;
using TMPro;
using UnityBuildingBlocks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static MainWindow;

// The 3D browser and the catalogue, against the server stand-in: the browser's tiles and search field, the model
// cache, a new object's defaults, and the operator's publishing from the 3D-object panel.
[Collection("Host")]
public class BrowserTests : IDisposable
{
    /// <summary>
    /// A new Guid per test instance keeps one test's saved objects and cached bundles from being
    /// seen by another.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "browser-tests", Guid.NewGuid().ToString());
    private readonly AppServer _server = new AppServer(TestServerAddress.Url);

    /// <summary>
    /// Reset runs before the data path is set and the server is started last, so the program under
    /// test finds an empty host, no dispatcher subscribers, no cached property data and a plain
    /// user.
    /// </summary>
    public BrowserTests()
    {
        Host.Reset();
        Host.SetDataPath(_dir);
        Dispatcher.Default.UnsubAll();
        PropertiesDataStorage.PropertiesData.Clear();
        UserHolder.UserInfo = new UserInfo();
        _server.Start();
    }

    /// <summary>
    /// The program is stopped before its server goes away, and the user is replaced so that the
    /// operator flag set by the publishing test does not carry into the next test.
    /// </summary>
    public void Dispose()
    {
        Runner.Quit();
        _server.Dispose();
        UserHolder.UserInfo = new UserInfo();
        Host.Reset();
    }

    // The program's awaits go on at the start of a frame: frames run until the condition holds.
    private static void Frames(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done())
        {
            // Failing here after 30 seconds of wall time turns a condition that never comes true
            // into a failed test instead of a hang.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out");
            Host.RunFrame();
            // The short sleep gives work on other threads time to move on between frames.
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Frames first, so the task can finish while frames run; GetResult then rethrows the task's
    /// own exception rather than an AggregateException.
    /// </summary>
    private static T Await<T>(Task<T> task)
    {
        Frames(() => task.IsCompleted);
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Wraps a plain task in a Task&lt;int&gt; so the generic Await can be reused; the
    /// continuation's GetResult rethrows a fault of the original task, so the fault surfaces from
    /// Await.
    /// </summary>
    private static void Await(Task task) => Await(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return 0; }));


    // The main window with the server's catalogue loaded into its 3D browser (closed).
    private ObjectBrowserView OpenedBrowser()
    {
        MainWindow.Start(_dir);
        // Index [3] is the fourth tile, so this waits until all four catalogue items (airplane,
        // ship, tower, house) have tiles.
        Assert.True(Runner.Until(() => Tree.Find("//ObjectBrowserView/Scroll/Content/ItemView(Clone)[3]") != null));
        return Tree.Find("//ObjectBrowserView").GetComponent<ObjectBrowserView>();
    }

    /// <summary>
    /// Keys of cached tiles whose own GameObject is active, in the cache's order, as compared in
    /// the filter steps below.
    /// </summary>
    private static string[] Shown() =>
        CategoryItemsCache.CategoryItems.Where(p => p.Value.gameObject.activeSelf).Select(p => p.Key).ToArray();

    [Fact]
    public void TheBrowserShowsTheServersCatalogueItsSearchFieldFiltersTheTilesAndAClickSelectsOne()
    {
        var view = OpenedBrowser();

        Assert.Equal(new[] { "Transport", "Buildings" }, CategoriesHolder.Categories.Select(c => c.Name));
        Assert.Equal("Buildings", CategoryItemsCache.CategoryIdToCategoryViews["buildings"].GetComponentInChildren<TextMeshProUGUI>().text);
        var ship = CategoryItemsCache.CategoryItems["ship"];
        Assert.Equal(new[] { "boat vessel sea", "Ship" }, ship.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        Assert.Equal(2, ship.transform.Find("_image").GetComponent<Image>().sprite.texture.width);
        Assert.Equal(Vector3.one, view.contentRect.localScale);
        // Two names and, under each, one row of two tiles.
        Assert.Equal(260, view.contentRect.sizeDelta.y);

        // "JET" in upper case and " hou " padded with spaces must still match, so the test pins a
        // case-insensitive match on trimmed text; a category whose tiles are all hidden is hidden
        // too.
        Do("type //filterInput JET");
        Assert.Equal(new[] { "airplane" }, Shown());
        Assert.False(CategoryItemsCache.CategoryIdToCategoryViews["buildings"].gameObject.activeSelf);
        Do("type //filterInput \" hou \"");
        Assert.Equal(new[] { "house" }, Shown());
        // Typing nothing brings back all four tiles and the hidden category.
        Do("type //filterInput");
        Assert.Equal(new[] { "airplane", "ship", "tower", "house" }, Shown());
        Assert.True(CategoryItemsCache.CategoryIdToCategoryViews["buildings"].gameObject.activeSelf);

        var tower = CategoryItemsCache.CategoryItems["tower"];
        // A click tints the tile and enables select; a second click moves the tint to the new
        // tile, and closing the browser clears the tint, disables select and hides the canvas.
        UIHost.Click(ship.gameObject);
        Assert.NotEqual(Color.white, ship.GetComponent<Image>().color);
        Assert.True(view._selectBtn.interactable);
        UIHost.Click(tower.gameObject);
        Assert.Equal(Color.white, ship.GetComponent<Image>().color);
        Assert.NotEqual(Color.white, tower.GetComponent<Image>().color);
        Do("click //ObjectBrowserView/_closeBtn");
        Assert.Equal(Color.white, tower.GetComponent<Image>().color);
        Assert.False(view._selectBtn.interactable);
        Assert.False(view.GetComponent<Canvas>().enabled);
        Runner.Quit();
    }

    // The tile of an item, by its name, among the tiles the search field leaves.
    private static string Tile(string name)
    {
        var shown = Tree.Find("//ObjectBrowserView/Scroll/Content").GetComponentsInChildren<ItemView>().ToList();
        return $"//Content/ItemView(Clone)[{shown.FindIndex(t => t.ItemName == name)}]";
    }

    /// <summary>
    /// Only children named "Model(Clone)" count, so other ArcGisObjectMovement objects under
    /// Objects3D are left out.
    /// </summary>
    private static ArcGisObjectMovement[] Models() => Tree.Find("ArcGISMap/SceneEntities/Objects3D")
        .GetComponentsInChildren<ArcGisObjectMovement>().Where(m => m.name == "Model(Clone)").ToArray();

    /// <summary>
    /// The cast assumes every model's context table is an ObjectTable.
    /// </summary>
    private static string ModelOf(ArcGisObjectMovement model) => ((ObjectTable)model.GetComponent<Object3D>().Context.Table).PrefabId;

    [Fact]
    public void TheMapMenuOpensTheBrowserForANewModelAtTheClickedSpotAndItsPanelSwapsTheModelInPlace()
    {
        MenuTests.StartWithANewEvent(_dir);
        var browser = Tree.Find("//ObjectBrowserView").GetComponent<Canvas>();
        Assert.True(Runner.Until(() => Tree.Find("//Content/ItemView(Clone)[3]") != null));
        MenuTests.Choose("mapclick 6.62 46.5 right", "New 3D-object");
        MenuTests.Answer("continueButton");
        Assert.True(browser.enabled);
        Do("type //ObjectBrowserView/filterInput mast");
        Assert.Equal(new[] { "Tower" }, Tree.Find("//ObjectBrowserView/Scroll/Content").GetComponentsInChildren<ItemView>().Select(t => t.ItemName));
        Do("type //ObjectBrowserView/filterInput");
        Do($"click {Tile("Tower")}", "click //ObjectBrowserView/_selectBtn");
        // The model is built asynchronously, so the test waits for exactly one to appear before
        // reading its place.
        Assert.True(Runner.Until(() => Models().Length == 1));
        Assert.False(browser.enabled);
        var position = Models()[0].GetComponent<ArcGISLocationComponent>().Position;
        // Coordinates are rounded to 4 decimals, so a clicked 6.62, 46.5 still matches after
        // conversion.
        Assert.Equal(("tower", 6.62, 46.5), (ModelOf(Models()[0]), Math.Round(position.X, 4), Math.Round(position.Y, 4)));
        Assert.Single(Tree.Find("//EventPanel/entities").GetComponentsInChildren<EntityStringInfo>());
        Assert.Equal("Tower", Tree.Find("//EventPanel/entities/EntityRow(Clone)/nameText/displayText").GetComponent<TMP_Text>().text);

        // Double-clicking the row opens the panel, and its target button reopens the browser for
        // this object.
        Do("dclick //EventPanel/entities/EntityRow(Clone)", "click //MainSection/_targetButton");
        MenuTests.Answer("continueButton");
        Do($"dclick {Tile("House")}");
        Assert.True(Runner.Until(() => Models().Length == 1 && ModelOf(Models()[0]) == "house"));
        // The swapped model keeps the tower's longitude to 9 decimals, and the event still lists
        // one entity, so the tower is replaced rather than a second object added.
        Assert.Equal(position.X, Models()[0].GetComponent<ArcGISLocationComponent>().Position.X, 9);
        Assert.Single(Tree.Find("//EventPanel/entities").GetComponentsInChildren<EntityStringInfo>());
        // The save is written later, so the test waits until the saved list holds only the house.
        Assert.True(Runner.Until(() => MenuTests.SavedObjects(_dir).Select(o => o.PrefabId).SequenceEqual(new[] { "house" })));
        var saved = MenuTests.SavedObjects(_dir).Single();
        Assert.Equal((ObjectType.Object3D, 6.62, 46.5), (saved.ObjectType, Math.Round(saved.Longitude, 4), Math.Round(saved.Latitude, 4)));
        Runner.Quit();
    }

    [Fact]
    public void ApplyWithNoTileSelectedOnlySaysSo()
    {
        OpenedBrowser();
        var console = Console.Out;
        var log = new StringWriter();
        // Console output is captured to read the logged error, and is restored in finally so later
        // tests print normally even when Pub throws.
        Console.SetOut(log);
        try
        {
            Dispatcher.Default.Pub(new ApplyObjectMsg());
            Host.RunFrame();
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("[error] Не выбран объект для добавления", log.ToString());
        // The logged error must come alone, with no exception text beside it.
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void AModelsBundleIsKeptInTheCacheFolderAndLoadsFromThere()
    {
        var client = HttpClientsHolder.Instance.ServerClient;
        // The cache folder is new for each test, so nothing is cached for "tower" at first.
        Assert.Null(Await(AssetBundleCache.LoadFromCache("tower")));
        var bytes = Await(client.GetByteArrayAsync("api/bundle/tower_mac"));
        AssetBundleCache.SaveToCache("tower", bytes);

        // SaveToCache keeps the bytes unchanged in AssetBundles/<name> under the data folder.
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(_dir, "AssetBundles", "tower")));
        var bundle = Await(AssetBundleCache.LoadFromCache("tower"));
        Assert.NotNull(bundle.LoadAssetAsync<GameObject>("Model").asset);
        // A bundle the server lacks answers 404.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, Await(client.GetAsync("api/bundle/nothing_mac")).StatusCode);
    }

    [Fact]
    public void ANewObjectTakesTheProgramsDefaultsWhileTheServerKeepsNoneForItsPrefab()
    {
        var context = Await(new Object3DContextBuilder().Build("", "house", new GeoPoint(7, 46, 12), 3, 4));

        // Build's arguments fill the table in order: "" and "house", then the point (7, 46, 12) as
        // longitude, latitude and altitude, then 3 as EventTableId and 4 as Order.
        Assert.Equal((ObjectType.Object3D, "house", 7.0, 46.0, 12.0, 3, 4), (context.Table.ObjectType, context.Table.PrefabId,
            context.Table.Longitude, context.Table.Latitude, context.Table.Altitude, context.Table.EventTableId, context.Table.Order));
        var properties = context.PropertyObjectTable;
        Assert.Equal((0.1f, 1f, 1000f, 90f, 180f, true), (properties.ObjectSize, properties.Opacity, properties.Height,
            properties.RotationXDeg, properties.RotationZDeg, properties.HMovementKeepAboveGround));
        // The sections compare against the server's empty answer.
        Assert.Equal(0f, ((MainData)Await(PropertiesDataStorage.GetDefaultData<MainData>("house"))).ObjectSize);
    }

    [Fact]
    public void AnOperatorPublishesTheCatalogueDataOfAModelAndTheServerServesItBack()
    {
        // An operator places a tower and opens its panel, which then shows the operator's section; size and levitation
        // are set in the other sections.
        UserHolder.UserInfo.IsOperator = true;
        MenuTests.StartWithANewEvent(_dir);
        Assert.True(Runner.Until(() => Tree.Find("//ObjectBrowserView/Scroll/Content/ItemView(Clone)[3]") != null));
        MenuTests.Choose("mapclick 6.62 46.5 right", "New 3D-object");
        Do($"click {Tile("Tower")}", "click //ObjectBrowserView/_selectBtn");
        Assert.True(Runner.Until(() => Models().Length == 1));
        Do("dclick //EventPanel/entities/EntityRow(Clone)", "type //Object3DProperties/MainSection/Content/ContentRoot/ObjectSizeInput 250",
            "set //Object3DProperties/LevitationSection/Content/ContentRoot/LevitationToggle on");

        string icon = Path.Combine(_dir, "icon.png");
        // A 3x3 PNG made by the texture encoder serves as the icon chosen through the "files"
        // step.
        File.WriteAllBytes(icon, new Texture2D(3, 3).EncodeToPNG());
        Do("type //GroupInput transport", "type //SearchInput \"tall mast\"", "type //SortInput 3", "type //SizeInput 2,5",
            "type //AliasInput \"Big tower\"", $"files {icon}", "click //IconBtn",
            "type //FramesInput 2", "type //RotateInput 90", "click //MakeFramesBtn");
        // Half a second passes so the frame making can finish before the upload is started.
        Do("wait 0.5");
        Do("set //UploadToggle on", "click //UploadBtn");
        Assert.True(Runner.Until(() => _server.ItemImages.ContainsKey("tower")));

        // Two image files are uploaded for the tower, each beginning with the ASCII tag RIFF.
        Assert.Equal(new[] { "RIFF", "RIFF" }, _server.ItemImages["tower"].Select(f => Encoding.ASCII.GetString(f, 0, 4)));
        // Cleared so the values checked next do not come from data cached while the tower was
        // placed.
        PropertiesDataStorage.PropertiesData.Clear();
        OpenedBrowser();
        var item = CategoriesHolder.Categories.Single(c => c.Id == "transport").Items.Single(i => i.Id == "tower");
        // The size typed as "2,5" is expected back as 2.5, and the icon comes back as the base64
        // of the file's bytes.
        Assert.Equal(("tall mast", 3, 2.5, "Big tower", Convert.ToBase64String(File.ReadAllBytes(icon))),
            (item.SearchPattern, item.Sort, item.OperatorSize, item.Name, item.Icon));
        // Publishing under the transport group moves the tower out of buildings, where the
        // catalogue first listed it.
        Assert.DoesNotContain(CategoriesHolder.Categories.Single(c => c.Id == "buildings").Items, i => i.Id == "tower");
        var placed = Await(new Object3DContextBuilder().Build("", "tower", new GeoPoint(8, 47, 0), 0, 0)).PropertyObjectTable;
        // A new tower takes the published values: the 250 typed into the size input comes back as
        // 0.25, and levitation is on.
        Assert.Equal((0.25f, true), (placed.ObjectSize, placed.LevitationEnabled));
    }
}
