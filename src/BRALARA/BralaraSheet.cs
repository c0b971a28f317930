/*
 * Represents one worksheet as a browsable collection, showing its name, "Bralara" and the row
 * count found by the catalog's constructor scan. Clicking it queues the sheet's models and then
 * shows the form with paging.
 */
using System.Windows.Forms;

namespace ObjectBrowser.BRALARA
{
    class BralaraSheet : Collection<BralaraCatalog>
    {
        string _sheetname;
        int _itemCount;

        public BralaraSheet(BralaraCatalog catalog, string sheetname, int itemCount)
            : base(catalog)
        {
            _sheetname = sheetname;
            _itemCount = itemCount;

            Properties.Add(new MajorPropertyData(_sheetname));
            Properties.Add(new MinorPropertyData("Bralara"));
            Properties.Add(new MinorPropertyData(_itemCount.ToString()));
        }

        /// <summary>
        /// Returns the count from the constructor scan; the sheet is not reread.
        /// </summary>
        public override int GetElementCount()
        {
            return _itemCount;
        }


        public override void Clicked(UserInterface.BrowserForm f)
        {
            // Models are queued before the form is shown.
            DataProvider.ExtractSheet(_sheetname);
            f.ShowWithPagerNavigation();
        }
    }
}
