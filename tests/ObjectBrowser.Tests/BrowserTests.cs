/*
 * Drives the object browser window through the host's Run call, as the host does, with each test
 * as a new session on the installed sample catalogues. Ui.Run gets a script of steps that run
 * while Browser.Run holds the thread: waits on what the window shows, and actions that read tiles,
 * headers and controls into locals and then close the window. The asserts come after Run returns.
 * Every test in the "host" collection shares the one ObjectBrowserClass of the FirstRun fixture.
 * So what the browser keeps between Runs, such as its location and recent models, carries from one
 * Run to the next.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObjectBrowser.UserInterface;
using Xunit;

namespace ObjectBrowser.Tests
{
    /// <summary>
    /// The host's first Run in this process, with no catalogue registered. Every later Run shows
    /// the same form again, as the host does each time its command is given.
    /// </summary>
    public class FirstRun
    {
        /// <summary>
        /// The browser every test of the collection shares; Session changes only its registration
        /// and working dir, so a later Run opens the same object again.
        /// </summary>
        public readonly ObjectBrowserClass Browser = new ObjectBrowserClass();
        /// <summary>
        /// Read once, when the fixture is built, for the test that checks the first Run.
        /// </summary>
        public readonly string Alert, Failed;

        public FirstRun()
        {
            HostExports.Load();
            // No catalogue may be registered for this Run, so the browser shows its alert instead
            // of its pages.
            Registration.Clear();
            // Set before Run, in the same order Host.NewBrowser sets them.
            Browser.SetWorkingDir(Samples.NewFolder());
            Browser.SetVersion(1);
            string alert = null;
            Ui.Run(() =>
            {
                // Waits until an alert shows, keeping its text, then closes it; with no
                // catalogues, Browser.Run returns once the alert is gone.
                Ui.Script(() => (alert = Ui.Alert()) != null, Ui.Do(Ui.CloseAlert));
                Browser.Run();
            });
            Alert = alert;
            Failed = Ui.Failed;
        }
    }

    /// <summary>
    /// xUnit builds FirstRun once for all classes in this collection and runs their tests one after
    /// another, so the first Run happens before any test and no two Runs overlap.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<FirstRun> { }

    /// <summary>The browser window as the host opens it.</summary>
    [Collection("host")]
    public class BrowserTests
    {
        private readonly FirstRun _host;

        public BrowserTests(FirstRun host)
        {
            _host = host;
        }

        /// <summary>Installs the sample catalogues with a new working folder, as a new host session.</summary>
        private string Session()
        {
            // Clearing first leaves only the freshly installed samples registered, whatever an
            // earlier test installed.
            Registration.Clear();
            string folder = Samples.Install();
            // The browser's own files go under this folder; the cache test finds data.pkg there.
            _host.Browser.SetWorkingDir(folder + "work/");
            return folder;
        }

        private void Run(params Func<bool>[] steps)
        {
            Ui.Run(() =>
            {
                Ui.Script(steps);
                _host.Browser.Run();
            });
            // A step that fails inside the UI loop is kept in Ui.Failed; asserting it here makes
            // the test fail with it after the window has closed.
            Assert.Null(Ui.Failed);
        }

        private static Func<bool> Close()
        {
            // Used as the last step so that Browser.Run returns and Run can end.
            return Ui.Do(() => Ui.Browser().Close());
        }

        [Fact]
        public void WithoutCataloguesTheAlertShowsAndTheWindowCloses()
        {
            // The text the fixture caught on its Run with no catalogues registered.
            Assert.Equal("There aren't any model databases installed!", _host.Alert);
            Assert.Null(_host.Failed);
        }

        [Fact]
        public void StartPageShowsBrandsVersionAndTheHostsInfoLink()
        {
            string folder = Session();
            string opened = folder + "opened.txt";
            // The script stands in for the desktop's browser: it appends the URL it is given to
            // opened.txt, which the later File.Exists step waits for.
            File.WriteAllText(folder + "browser.sh", "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            System.Environment.SetEnvironmentVariable("BROWSER", "sh " + folder + "browser.sh");
            string[] brands = null;
            LinkLabel info = null;
            string version = null;
            // Screen 1 must be the start page before its controls are read.
            Run(Ui.Shows(1, ob => Ui.Header(ob) == "Recent models:"),
                Ui.Do(() =>
                {
                    BrowserForm f = Ui.Browser();
                    // The brand view's header followed by its tile texts; the expected value has
                    // two tiles with empty text after "Number of Brands: 2".
                    brands = new[] { Ui.Header(f.LayoutManager.BrowserAt(0)) }.Concat(Ui.Tiles(f.LayoutManager.BrowserAt(0))).ToArray();
                    info = Ui.All<LinkLabel>(f).Single();
                    // The only label starting "1." is the version, compared with the assembly's
                    // file version below.
                    version = Ui.All<Label>(f).Single(l => l.Text.StartsWith("1.")).Text;
                    // the Info link clicked: xdg-open hands it to the desktop's browser
                    typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(info, new object[] { new LinkLabelLinkClickedEventArgs(info.Links[0]) });
                }),
                () => File.Exists(opened),
                Close());

            Assert.Equal(new[] { "Number of Brands: 2", "", "" }, brands);
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(ObjectBrowserClass).Assembly.Location).FileVersion, version);
            Assert.Equal("Info", info.Text);
            Assert.Equal("http://localhost/objectbrowser-host-stand-in/info.html", info.Links[0].LinkData);
            Assert.Equal("http://localhost/objectbrowser-host-stand-in/info.html\n", File.ReadAllText(opened));
        }

        [Fact]
        public void BrandCollectionsThenModelsOverTwoPagesThenTheDataSheet()
        {
            Session();
            string[] collections = null, page1 = null, page2 = null;
            string header = null;
            string[][] sheet = null;
            // Waits for the two brand tiles before clicking.
            Run(Ui.Shows(0, ob => Ui.Tiles(ob).Length == 2),
                // the DRAMETRO brand: the second tile (Excel catalogues come first)
                Ui.Do(() => Ui.Click(View(), 1)),
                Ui.Shows(0, ob => Ui.Tiles(ob).Length == 3),
                Ui.Do(() =>
                {
                    ctrlObjectBrowser ob = View();
                    collections = Ui.Tiles(ob);
                    Ui.Click(ob, 0);
                }),
                Ui.Shows(0, ob => Ui.Header(ob).EndsWith("(14 results)")),
                Ui.Do(() =>
                {
                    ctrlObjectBrowser ob = View();
                    header = Ui.Header(ob);
                    page1 = Ui.Tiles(ob);
                    // The button tagged "+" turns to the next page.
                    Ui.All<Button>(ob).Single(b => "+".Equals(b.Tag)).PerformClick();
                }),
                Ui.Shows(0, ob => Ui.Header(ob).StartsWith("Current page: 2 / 2")),
                Ui.Do(() =>
                {
                    ctrlObjectBrowser ob = View();
                    page2 = Ui.Tiles(ob);
                    Ui.Click(ob, 0);
                }),
                () => Ui.All<EditableListView>(Ui.Browser()).Any(),
                Ui.Do(() => sheet = Ui.All<EditableListView>(Ui.Browser()).Single().Items.Cast<ListViewItem>()
                    .Select(i => new[] { i.SubItems[0].Text, i.SubItems[1].Text }).ToArray()),
                Close());

            Assert.Equal(new[] { "Nordholz|Stühle|14 model", "Nordholz|Tische|3 model", "Nordholz|Schränke|3 model" }, collections);
            Assert.Equal("Current page: 1 / 2 (14 results)", header);
            Assert.Equal(12, page1.Length);
            Assert.Equal("Nordholz|Stuhl Alpha|NH-1001", page1[0]);
            Assert.Equal(2, page2.Length);
            Assert.Equal(new[] { "Brand", "Nordholz" }, sheet[0]);
            Assert.Equal(new[] { "Collection name", "Stühle" }, sheet[1]);
            // Row 3 is the relative height, the row the download test edits.
            Assert.Equal("Relative height", sheet[3][0]);
        }

        private static ctrlObjectBrowser View(int i = 0)
        {
            return Ui.Browser().LayoutManager.BrowserAt(i);
        }

        /// <summary>Types a pattern into the search bar and presses Search, with the target chosen.</summary>
        private static Func<bool> Search(string pattern, int target = 0)
        {
            return Ui.Do(() =>
            {
                SearchBar bar = Ui.All<SearchBar>(Ui.Browser()).Single();
                Ui.All<ComboBox>(bar).Single().SelectedIndex = target;
                Ui.All<TextBox>(bar).Single().Text = pattern;
                // pressed from the message loop, not from the script's timer: an alert it opens
                // runs the next steps in its own loop
                bar.BeginInvoke(new Action(Ui.All<Button>(bar).Single().PerformClick));
            });
        }

        [Fact]
        public void SearchFindsModelsAndCollectionsAndKeepsThePatterns()
        {
            Session();
            string alert = null;
            string[] models = null, sofas = null, collections = null, suggestions = null;
            // "ab" has two characters, one fewer than the minimum, so the search stops at the
            // alert.
            Run(Ui.Shows(0, ob => Ui.Tiles(ob).Length == 2),
                Search("ab"),
                () => (alert = Ui.Alert()) != null,
                Ui.Do(Ui.CloseAlert),
                Search("alpha"),
                Ui.Shows(0, ob => Ui.Header(ob).StartsWith("Current page:")),
                Ui.Do(() => models = Ui.Tiles(View())),
                Search("Sofa"),
                Ui.Shows(0, ob => Ui.Header(ob).EndsWith("(2 results)")),
                Ui.Do(() => sofas = Ui.Tiles(View())),
                Search("tisch", 1),
                Ui.Shows(0, ob => Ui.Tiles(ob).All(t => !t.Contains("Sofa"))),
                Ui.Do(() =>
                {
                    collections = Ui.Tiles(View());
                    // Patterns are kept newest first, and the rejected "ab" is not among them.
                    suggestions = Ui.All<TextBox>(Ui.Browser()).Single().AutoCompleteCustomSource.Cast<string>().ToArray();
                }),
                Close());

            Assert.Equal("Pattern must be at least 3 characters long!", alert);
            Assert.Equal(new[] { "Nordholz|Stuhl Alpha|NH-1001" }, models);
            Assert.Equal(new[] { "Sofa Bergen|Holzform.xls|HF-S01", "Sofa Malmö|Holzform.xls|HF-S02" }, sofas);
            Assert.Equal(new[] { "Nordholz|Tische|3 model" }, collections);
            Assert.Equal(new[] { "tisch", "Sofa", "alpha" }, suggestions);
        }

        [Fact]
        public void DownloadHandsTheEditedModelToTheHostAndKeepsItAsRecent()
        {
            Session();
            string description = null;
            string[] recent = null;
            // Captures what the host exports print during this Run, which the download hands the
            // model to.
            string printed = HostExports.Printed(() => Run(
                Ui.Shows(0, ob => Ui.Tiles(ob).Length == 2),
                Ui.Do(() => Ui.Click(View(), 1)),
                Ui.Shows(0, ob => Ui.Tiles(ob).Length == 3),
                Ui.Do(() => Ui.Click(View(), 2)),
                Ui.Shows(0, ob => Ui.Tiles(ob).Length == 3 && Ui.Tiles(ob)[2].Contains("Orion")),
                Ui.Do(() => Ui.Click(View(), 2)),
                () => Ui.All<EditableListView>(Ui.Browser()).Any(),
                Ui.Do(() =>
                {
                    ModelPreviewPanel panel = Ui.All<ModelPreviewPanel>(Ui.Browser()).Single();
                    description = Ui.All<Label>(panel).Single(l => l.Name == "_descriptionText").Text;
                    // Sets the relative height to 1.25, which shows up in the printed line as
                    // relheight=1.25, then presses the panel's only button to download.
                    Ui.All<EditableListView>(panel).Single().Items[3].SubItems[1].Text = "1.25";
                    Ui.All<Button>(panel).Single().PerformClick();
                })));
            // A second Run on the same browser: its second view now lists the downloaded model as
            // recent.
            Run(Ui.Shows(1, ob => Ui.Tiles(ob).Length == 1),
                Ui.Do(() => recent = Ui.Tiles(View(1))),
                Close());

            Assert.Equal("Wandregal Orion", description);
            Assert.Contains("name=\"Wandregal Orion\" code=\"NH-1021\" description=\"Schränke\" value=\"Nordholz\" relheight=1.25 exists=yes", printed);
            Assert.Contains("EXPORT", printed);
            Assert.Equal(new[] { "Nordholz|Wandregal Orion|NH-1021" }, recent);
        }

        [Fact]
        public void TilesGetTheEnginesPicturesKeptInTheCache()
        {
            string folder = Session();
            Color[][] tiles = null;
            // The items behind the tiles of view 0, read from each ListViewItem's Tag.
            Func<IItem[]> shown = () => Ui.All<ListView>(View()).Single().Items.Cast<ListViewItem>().Select(i => (IItem)i.Tag).ToArray();
            Run(Ui.Shows(0, ob => Ui.Tiles(ob).Length == 2),
                Ui.Do(() => Ui.Click(View(), 1)),
                Ui.Shows(0, ob => Ui.Tiles(ob).Length == 3),
                Ui.Do(() => Ui.Click(View(), 0)),
                Ui.Shows(0, ob => Ui.Tiles(ob).Length == 12),
                () => shown().All(i => ((IHasPreview)i).PreviewExists),
                Ui.Do(() => tiles = shown().Select(i =>
                {
                    using (Bitmap b = new Bitmap(100, 100))
                    {
                        using (Graphics g = Graphics.FromImage(b))
                            i.Draw(g, new Rectangle(0, 0, 100, 100));
                        // Three pixels across the middle row; equal colours tell a plain picture
                        // from the striped placeholder.
                        return new[] { b.GetPixel(20, 50), b.GetPixel(50, 50), b.GetPixel(80, 50) };
                    }
                }).ToArray()),
                Close());

            // the engine stand-in's pictures are plain, the logo placeholder is striped
            Assert.All(tiles, t => Assert.True(t[0] == t[1] && t[1] == t[2]));
            // Single: the cache is written once under the session's work folder.
            string cache = Directory.GetFiles(folder + "work", "data.pkg", SearchOption.AllDirectories).Single();
            Assert.True(new FileInfo(cache).Length > 0);
        }

        [Fact]
        public void OpenedAgainItReloadsAddedCataloguesAndComesBackWhereItWas()
        {
            string folder = Session();
            string brands = null;
            Run(Ui.Shows(0, ob => Ui.Header(ob) == "Number of Brands: 2"),
                Ui.Do(() => Ui.Browser().Location = new Point(150, 120)),
                Close());

            // A third catalogue added to the same folder while the browser is closed.
            Samples.Install(folder, "drametro2");
            Point where = Point.Empty;
            // Waits only until the second view exists; the brand count is then read from the
            // first.
            Run(Ui.Shows(1, ob => true),
                Ui.Do(() =>
                {
                    brands = Ui.Header(View());
                    where = Ui.Browser().Location;
                }),
                Close());

            Assert.Equal("Number of Brands: 3", brands);
            Assert.Equal(new Point(150, 120), where);
        }
    }
}
