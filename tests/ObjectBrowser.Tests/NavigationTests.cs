/*
 * These tests check how a ctrlObjectBrowser pages its tiles in Pager and SimpleArrows modes, and
 * how BrowserForm's CommandManager replays views and page turns on back and forward. Every step
 * runs through Ui.Run on the single UI thread. Browser builds a view by calling Add for each tile,
 * then FinishAdding, RefreshNavigationLabels and RefreshHeader. Shown reads the displayed tiles
 * back through each list item's Tag. The history test records every call of the view function, so
 * the length of that record shows when an undo or redo drew a view again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObjectBrowser;
using ObjectBrowser.UserInterface;
using Xunit;

namespace ObjectBrowser.Tests
{
    /// <summary>
    /// Paging of a browser view and the back/forward history of the form.
    /// </summary>
    public class NavigationTests
    {
        public NavigationTests()
        {
            // the form keeps its recent models and logs in the plug-in's working folder
            new ObjectBrowserClass().SetWorkingDir(Samples.NewFolder());
        }

        /// <summary>
        /// A minimal item. AddToListView stores the tile itself in Tag, which is what lets Shown
        /// cast back to it. Every other member does nothing, so only the names are compared.
        /// </summary>
        private sealed class Tile : IItem
        {
            public readonly string Name;
            public Tile(string name) { Name = name; }
            public List<PropertyData> Properties { get; } = new List<PropertyData>();
            public void RemoveFromListView() { }
            public void AddToListView(ListView view) { view.Items.Add(new ListViewItem(Name) { Tag = this }); }
            public void Draw(Graphics g, Rectangle r) { }
            public void Clicked(BrowserForm f) { }
        }

        private static string[] Shown(ctrlObjectBrowser ob)
        {
            // Single assumes that the view contains exactly one ListView.
            return Ui.All<ListView>(ob).Single().Items.Cast<ListViewItem>().Select(i => ((Tile)i.Tag).Name).ToArray();
        }

        /// <summary>
        /// The tiles are named "t0" to "t&lt;count-1&gt;", in the order they are added.
        /// </summary>
        private static ctrlObjectBrowser Browser(BrowserForm form, int perPage, int count, ObjectBrowserNavigationMode mode)
        {
            ctrlObjectBrowser ob = new ctrlObjectBrowser(perPage, form, "");
            ob.NavigationMode = mode;
            for (int i = 0; i < count; i++)
                ob.Add(new Tile("t" + i));
            ob.FinishAdding();
            ob.RefreshNavigationLabels();
            ob.RefreshHeader();
            return ob;
        }

        [Fact]
        public void CollectionModelsArePagedTwelveAPage()
        {
            Ui.Run(() =>
            {
                using (BrowserForm form = new BrowserForm())
                {
                    // 14 tiles at 12 per page make two pages: the first shows 12 tiles and the
                    // second shows the remaining 2.
                    ctrlObjectBrowser ob = Browser(form, 12, 14, ObjectBrowserNavigationMode.Pager);
                    Assert.Equal("Current page: 1 / 2 (14 results)", Ui.Header(ob));
                    Assert.Equal(12, Shown(ob).Length);
                    Assert.Equal(new[] { "1", "2" }, Ui.All<NaviLabel>(ob).Select(l => l.Text).ToArray());
                    // Only buttons with a Tag are compared: "+" on the first page, and "-" on the
                    // last page at 426.
                    Assert.Equal(new[] { "+" }, Ui.All<Button>(ob).Where(b => b.Tag != null).Select(b => b.Tag.ToString()).ToArray());

                    ob.NavigateToPage(2);
                    Assert.Equal("Current page: 2 / 2 (14 results)", Ui.Header(ob));
                    Assert.Equal(new[] { "t12", "t13" }, Shown(ob));
                    Assert.Equal(new[] { "-" }, Ui.All<Button>(ob).Where(b => b.Tag != null).Select(b => b.Tag.ToString()).ToArray());
                }
            });
        }

        [Fact]
        public void StartPageArrowsShiftTheListAroundItsEnd()
        {
            Ui.Run(() =>
            {
                using (BrowserForm form = new BrowserForm())
                {
                    // The view has 10 tiles with 8 visible at a time.
                    ctrlObjectBrowser ob = Browser(form, 8, 10, ObjectBrowserNavigationMode.SimpleArrows);
                    Button right = Ui.All<Button>(ob).Single(b => b.Name == "RightPager");
                    Button left = Ui.All<Button>(ob).Single(b => b.Name == "LeftPager");
                    Assert.Equal(8, Shown(ob).Length);

                    right.PerformClick();
                    // A right click moves the start by a full page and wraps around the end: 8, 9,
                    // then 0 to 5.
                    Assert.Equal(new[] { "t8", "t9", "t0", "t1", "t2", "t3", "t4", "t5" }, Shown(ob));
                    left.PerformClick();
                    Assert.Equal(Enumerable.Range(0, 8).Select(i => "t" + i), Shown(ob));

                    ctrlObjectBrowser few = Browser(form, 8, 3, ObjectBrowserNavigationMode.SimpleArrows);
                    Ui.All<Button>(few).Single(b => b.Name == "RightPager").PerformClick();
                    // With fewer tiles than a page, the arrow leaves the view unchanged.
                    Assert.Equal(new[] { "t0", "t1", "t2" }, Shown(few));
                }
            });
        }

        [Fact]
        public void BackAndForwardReplayViewsAndPageTurns()
        {
            Ui.Run(() =>
            {
                using (BrowserForm form = new BrowserForm())
                {
                    CommandManager cm = form.CommandManager;
                    List<string> shown = new List<string>();
                    // Each call records its name and replaces the managed view with a new one. "A"
                    // has 30 tiles, which at 12 per page makes 3 pages, and "B" has 5 tiles on a
                    // single page.
                    Action<string> show = name =>
                    {
                        shown.Add(name);
                        form.LayoutManager.DisposeManagedBrowsers();
                        form.LayoutManager.ManageBrowser(Browser(form, 12, name == "A" ? 30 : 5, ObjectBrowserNavigationMode.Pager));
                    };
                    Func<string> header = () => Ui.Header(form.LayoutManager.BrowserAt(0));

                    cm.ExecuteMainCommand(new MainCommand_Function(show, "A"));
                    // The page turn acts on the view that was current when the command was
                    // executed.
                    cm.ExecuteSubCommand(new SubCommand_TurnPage(2, form.LayoutManager.BrowserAt(0)));
                    Assert.Equal("Current page: 2 / 3 (30 results)", header());
                    cm.ExecuteMainCommand(new MainCommand_Function(show, "B"));

                    // back to the page turn: its own view A is shown again first, then turned
                    cm.Undo();
                    Assert.Equal(new[] { "A", "B", "A" }, shown);
                    Assert.Equal("Current page: 2 / 3 (30 results)", header());

                    // The second undo leaves A on its first page.
                    cm.Undo();
                    Assert.Equal("Current page: 1 / 3 (30 results)", header());
                    cm.Undo();
                    // After the third undo, A has been drawn four times in all: A, B, A, A.
                    Assert.Equal(4, shown.Count);
                    // the back and forward buttons tell whether there is a step to go to
                    SplitContainer history = Ui.All<SplitContainer>(Ui.All<BrowseHistoryButton>(form).Single()).Single();
                    Control[] backForward = { history.Panel1.Controls[0], history.Panel2.Controls[0] };
                    // Back is disabled and forward is enabled, so there is no earlier step left to
                    // return to.
                    Assert.Equal(new[] { false, true }, backForward.Select(b => b.Enabled));

                    // The first redo brings back the page turn without drawing the view again.
                    cm.Redo();
                    Assert.Equal("Current page: 2 / 3 (30 results)", header());
                    cm.Redo();
                    Assert.Equal("B", shown.Last());
                    Assert.Equal("Current page: 1 / 1 (5 results)", header());
                    cm.Redo();
                    // The third redo draws nothing, because B is already the newest step. After
                    // it, only back is enabled.
                    Assert.Equal(5, shown.Count);
                    Assert.Equal(new[] { true, false }, backForward.Select(b => b.Enabled));
                }
            });
        }
    }
}
