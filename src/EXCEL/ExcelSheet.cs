/*
 * Represents one worksheet of an Excel catalog as a browsable collection. Both its ID and its name
 * are the sheet name, and its element count is fixed at construction. Clicking it makes the
 * catalog extract that sheet and then shows the form with pager navigation.
 */
namespace ObjectBrowser.EXCEL
{
	class ExcelSheet : Collection<ExcelCatalog>
	{
		public ExcelSheet(ExcelCatalog catalog, string sheetname, int itemCount)
			: base(catalog)
		{
			_sheetname = sheetname;
			_itemCount = itemCount;
			Properties.Add(new MajorPropertyData(DataProvider.ThreadName));
			Properties.Add(new MinorPropertyData(_sheetname));
			Properties.Add(new MinorPropertyData(_itemCount.ToString()));
        }
        public override string GetID()
        {
            return _sheetname;
        }
        public override string GetName()
        {
            return _sheetname;
        }
		public override int GetElementCount()
		{
			return _itemCount;
		}

		public override void Clicked(UserInterface.BrowserForm f)
		{
			DataProvider.ExtractSheet(_sheetname);
			f.ShowWithPagerNavigation();
		}
		
		private string _sheetname; 

		private int _itemCount;
	}
}
