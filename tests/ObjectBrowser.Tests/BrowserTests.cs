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
    /// The host's first Run in this process, with no catalogue registered (job 2). Every later Run
    /// shows the same form again, as the host does each time its command is given.
    /// </summary>
    public class FirstRun
    {
        public readonly ObjectBrowserClass Browser = new ObjectBrowserClass();
        public readonly string Alert, Failed;

        public FirstRun()
        {
            HostExports.Load();
            Registration.Clear();
            Browser.SetWorkingDir(Samples.NewFolder());
            Browser.SetVersion(1);
            string alert = null;
            Ui.Run(() =>
            {
                Ui.Script(() => (alert = Ui.Alert()) != null, Ui.Do(Ui.CloseAlert));
                Browser.Run();
            });
            Alert = alert;
            Failed = Ui.Failed;
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<FirstRun> { }

    /// <summary>Jobs 1-9 and 12-14: the browser window as the host opens it.</summary>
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
            string folder = Samples.Install();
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
            Assert.Null(Ui.Failed);
        }

        private static Func<bool> Close()
        {
            return Ui.Do(() => Ui.Browser().Close());
        }

        [Fact]
        public void WithoutCataloguesTheAlertShowsAndTheWindowCloses()
        {
            Assert.Equal("There aren't any model databases installed!", _host.Alert);
            Assert.Null(_host.Failed);
        }

        [Fact]
        public void StartPageShowsBrandsVersionAndTheHostsInfoLink()
        {
            string folder = Session();
            string[] brands = null;
            LinkLabel info = null;
            string version = null;
            Run(Ui.Shows(1, ob => Ui.Header(ob) == "Recent models:"),
                Ui.Do(() =>
                {
                    BrowserForm f = Ui.Browser();
                    brands = new[] { Ui.Header(f.LayoutManager.BrowserAt(0)) }.Concat(Ui.Tiles(f.LayoutManager.BrowserAt(0))).ToArray();
                    info = Ui.All<LinkLabel>(f).Single();
                    version = Ui.All<Label>(f).Single(l => l.Text.StartsWith("1.")).Text;
                }),
                Close());

            Assert.Equal(new[] { "Number of Brands: 2", "", "" }, brands);
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(ObjectBrowserClass).Assembly.Location).FileVersion, version);
            Assert.Equal("Info", info.Text);
            Assert.Equal("http://localhost/objectbrowser-host-stand-in/info.html", info.Links[0].LinkData);
        }

        [Fact]
        public void BrandCollectionsThenModelsOverTwoPagesThenTheDataSheet()
        {
            Session();
            string[] collections = null, page1 = null, page2 = null;
            string header = null;
            string[][] sheet = null;
            Run(Ui.Shows(0, ob => Ui.Tiles(ob).Length == 2),
                // the DRAMETRO brand: the second tile (Excel catalogues come first)
                Ui.Do(() => Ui.Click(Ui.Browser().LayoutManager.BrowserAt(0), 1)),
                Ui.Shows(0, ob => Ui.Tiles(ob).Length == 3),
                Ui.Do(() =>
                {
                    ctrlObjectBrowser ob = Ui.Browser().LayoutManager.BrowserAt(0);
                    collections = Ui.Tiles(ob);
                    Ui.Click(ob, 0);
                }),
                Ui.Shows(0, ob => Ui.Header(ob).EndsWith("(14 results)")),
                Ui.Do(() =>
                {
                    ctrlObjectBrowser ob = Ui.Browser().LayoutManager.BrowserAt(0);
                    header = Ui.Header(ob);
                    page1 = Ui.Tiles(ob);
                    Ui.All<Button>(ob).Single(b => "+".Equals(b.Tag)).PerformClick();
                }),
                Ui.Shows(0, ob => Ui.Header(ob).StartsWith("Current page: 2 / 2")),
                Ui.Do(() =>
                {
                    ctrlObjectBrowser ob = Ui.Browser().LayoutManager.BrowserAt(0);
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
            Assert.Equal("Relative height", sheet[3][0]);
        }
    }
}
